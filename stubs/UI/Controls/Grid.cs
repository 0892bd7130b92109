// Stand-in of the platform (Welririx.UI.Web.Controls), not the platform: only what the module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A grid column: its id, header and the bind (component path or data column) it shows.
	/// </summary>
	public class GridColumn : WebControl
	{
		public GridColumn()
		{
		}

		public GridColumn(string id, string header, string bind)
		{
			ID = id;
			HeaderText = header;
			Bind = bind;
		}

		public string HeaderText { get; set; }
		public string Bind { get; set; }
		public DataType DataType { get; set; }
		public string ZoomColumn { get; set; }
		public int DecimalPlaces { get; set; }
		public string Moniker { get; set; }
		public string Zoom { get; set; }
		public string SourceMoniker { get; set; }
		public string SourceMode { get; set; }
		public bool HideAlways { get; set; }
	}

	/// <summary>
	/// A grid of rows bound to a collection path or filled by AddData.
	/// </summary>
	public class Grid : WebControl
	{
		private readonly List<GridColumn> m_Columns = new List<GridColumn>();
		private GridState m_State;

		public List<GridColumn> Columns
		{
			get { return m_Columns; }
		}

		public string Bind { get; set; }
		public string KeyColumn { get; set; }
		public string SortColumn { get; set; }
		public bool UseBindForId { get; set; }
		public bool MultiSelect { get; set; }
		public bool CanAdd { get; set; }
		public bool CanEdit { get; set; }
		public bool CanDelete { get; set; }
		public int AddAccessID { get; set; }
		public int EditAccessID { get; set; }
		public int DeleteAccessID { get; set; }
		public int ViewAccessID { get; set; }

		/// <summary>
		/// The grid's state, kept between requests.
		/// </summary>
		public GridState State
		{
			get
			{
				if (m_State == null)
				{
					m_State = new GridState(ClientID);
				}
				return m_State;
			}
			set { m_State = value; }
		}

		public Result AddData(DataTable table)
		{
			return State.AddData(table);
		}
	}

	/// <summary>
	/// The posted state of a grid: its rows, the selected, deleted, added and updated ones.
	/// </summary>
	[Serializable]
	public class GridState
	{
		private readonly List<GridStateColumn> m_Columns = new List<GridStateColumn>();
		private readonly GridRowCollection m_Rows = new GridRowCollection();
		private readonly GridRowCollection m_SelectedRows = new GridRowCollection();
		private readonly GridRowCollection m_AddedRows = new GridRowCollection();
		private readonly GridRowCollection m_UpdatedRows = new GridRowCollection();
		private readonly ArrayList m_DeletedKeys = new ArrayList();
		private readonly GridCommandInfo m_GridCommand = new GridCommandInfo();

		public GridState(string id)
		{
			ID = id;
		}

		public string ID { get; set; }
		public string KeyColumn { get; set; }
		public bool CanAdd { get; set; }
		public bool CanEdit { get; set; }
		public bool CanDelete { get; set; }
		public bool NeedsRefresh { get; set; }

		public List<GridStateColumn> Columns
		{
			get { return m_Columns; }
		}

		public GridRowCollection Rows
		{
			get { return m_Rows; }
		}

		public GridRowCollection SelectedRows
		{
			get { return m_SelectedRows; }
		}

		public GridRowCollection AddedRows
		{
			get { return m_AddedRows; }
		}

		public GridRowCollection UpdatedRows
		{
			get { return m_UpdatedRows; }
		}

		public ArrayList DeletedKeys
		{
			get { return m_DeletedKeys; }
		}

		public GridCommandInfo GridCommand
		{
			get { return m_GridCommand; }
		}

		/// <summary>
		/// Keys of the selected rows.
		/// </summary>
		public object[] SelectedKeys
		{
			get
			{
				object[] keys = new object[m_SelectedRows.Count];
				for (int i = 0; i < keys.Length; i++)
				{
					keys[i] = m_SelectedRows[i].Key;
				}
				return keys;
			}
		}

		/// <summary>
		/// Key of the first selected row; null when none is selected.
		/// </summary>
		public object SelectedKey
		{
			get { return m_SelectedRows.Count > 0 ? m_SelectedRows[0].Key : null; }
		}

		/// <summary>
		/// Marks the grid to be read again from its bind before the next render.
		/// </summary>
		public Result Refresh(bool reload)
		{
			NeedsRefresh = reload;
			return Result.Success;
		}

		public Result AddData(DataTable table)
		{
			return AddData(table, true);
		}

		/// <summary>
		/// Replaces the rows with the table's rows; a column per table column unless columns exist.
		/// </summary>
		public Result AddData(DataTable table, bool keepSelection)
		{
			if (table == null)
			{
				return new Result(32004L, ResultSeverity.Error, "No data for the grid.");
			}
			if (m_Columns.Count == 0)
			{
				foreach (DataColumn c in table.Columns)
				{
					m_Columns.Add(new GridStateColumn(c.ColumnName, c.ColumnName, c.ColumnName));
				}
			}
			m_Rows.Clear();
			foreach (DataRow r in table.Rows)
			{
				GridRow row = new GridRow();
				foreach (GridStateColumn c in m_Columns)
				{
					string source = table.Columns.Contains(c.ID) ? c.ID : (table.Columns.Contains(c.Bind ?? "") ? c.Bind : null);
					row.Cells.Add(new GridCell(c, source == null || r[source] is DBNull ? null : r[source]));
				}
				if (KeyColumn != null && table.Columns.Contains(KeyColumn) && !(r[KeyColumn] is DBNull))
				{
					row.Key = r[KeyColumn];
				}
				m_Rows.Add(row);
			}
			if (!keepSelection)
			{
				m_SelectedRows.Clear();
			}
			return Result.Success;
		}

		public Result ClearSelections()
		{
			m_SelectedRows.Clear();
			return Result.Success;
		}

		/// <summary>
		/// Sets a cell of the row with the id (the editor row is "_EDITOR_RECORD_").
		/// </summary>
		public Result SetCellValue(string rowId, GridStateColumn column, object value)
		{
			GridRow row = m_Rows.Find(rowId);
			if (row == null)
			{
				row = new GridRow();
				row.Id = rowId;
				m_Rows.Add(row);
			}
			GridCell cell = row.Cells.GetByInternalColumnID(column.ID);
			if (cell == null)
			{
				row.Cells.Add(new GridCell(column, value));
			}
			else
			{
				cell.Value = value;
			}
			return Result.Success;
		}

		[Serializable]
		public class GridCommandInfo
		{
			public GridCommandInfo()
			{
				PostData = true;
			}

			public bool PostData { get; set; }
		}

		[Serializable]
		public class GridRowCollection : IEnumerable
		{
			private readonly List<GridRow> m_Rows = new List<GridRow>();

			public int Count
			{
				get { return m_Rows.Count; }
			}

			public GridRow this[int index]
			{
				get { return m_Rows[index]; }
			}

			public void Add(GridRow row)
			{
				m_Rows.Add(row);
			}

			public void Clear()
			{
				m_Rows.Clear();
			}

			public GridRow Find(string id)
			{
				return m_Rows.Find(r => r.Id == id);
			}

			public IEnumerator GetEnumerator()
			{
				return m_Rows.GetEnumerator();
			}
		}

		[Serializable]
		public class GridRow
		{
			private readonly GridCellCollection m_Cells = new GridCellCollection();

			public string Id { get; set; }
			public object Key { get; set; }

			public GridCellCollection Cells
			{
				get { return m_Cells; }
			}
		}

		[Serializable]
		public class GridCellCollection : IEnumerable
		{
			private readonly List<GridCell> m_Cells = new List<GridCell>();

			public void Add(GridCell cell)
			{
				m_Cells.Add(cell);
			}

			/// <summary>
			/// The cell whose column bind or id is the name.
			/// </summary>
			public GridCell this[string name]
			{
				get { return m_Cells.Find(c => c.Column.Bind == name) ?? GetByInternalColumnID(name); }
			}

			public GridCell GetByInternalColumnID(string id)
			{
				return m_Cells.Find(c => c.Column.ID == id);
			}

			public IEnumerator GetEnumerator()
			{
				return m_Cells.GetEnumerator();
			}
		}

		[Serializable]
		public class GridCell
		{
			public GridCell(GridStateColumn column, object value)
			{
				Column = column;
				Value = value;
			}

			public GridStateColumn Column { get; private set; }
			public object Value { get; set; }
		}
	}

	/// <summary>
	/// A column as the grid state keeps it.
	/// </summary>
	[Serializable]
	public class GridStateColumn
	{
		public GridStateColumn(string id, string header, string bind)
		{
			ID = id;
			HeaderText = header;
			Bind = bind;
		}

		public string ID { get; private set; }
		public string HeaderText { get; private set; }
		public string Bind { get; private set; }
	}
}
