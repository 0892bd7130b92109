// Stand-in of the platform (Welririx.UI.Web.Controls), not the platform: the grid control and
// the grid state it posts.
using System;
using System.Collections.Specialized;
using System.Web;
using Welririx.UI.Web;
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
	/// A grid of rows bound to a collection path (Bind = "CompListId.Path") or filled by AddData.
	/// Its state (a GridState) lives in the owning applet's ControlValues under the grid's
	/// ClientID; the form posts selected rows, deleted rows, edited and added cells.
	/// </summary>
	[ParseChildren(false)]
	[PersistChildren(true)]
	public class Grid : WebControl, IPostingControl
	{
		private readonly List<GridColumn> m_Columns = new List<GridColumn>();
		private GridState m_State;

		/// <summary>
		/// The columns in display order (the GridColumn children of the markup, or added by code).
		/// </summary>
		public List<GridColumn> Columns
		{
			get { return m_Columns; }
		}

		/// <summary>
		/// The collection path the rows come from.
		/// </summary>
		public string Bind { get; set; }

		/// <summary>
		/// The column (id or bind, or the item's property) whose value is a row's key.
		/// </summary>
		public string KeyColumn { get; set; }

		/// <summary>
		/// The column the rows are ordered by.
		/// </summary>
		public string SortColumn { get; set; }

		/// <summary>
		/// True when columns are named by their bind.
		/// </summary>
		public bool UseBindForId { get; set; }

		/// <summary>
		/// True when several rows may be selected.
		/// </summary>
		public bool MultiSelect { get; set; }

		private bool? m_CanAdd;
		private bool? m_CanEdit;
		private bool? m_CanDelete;

		/// <summary>
		/// True when the grid offers a row for new entries. Unset in markup and code, the grid
		/// state's value holds (an applet may set the rights there, and they last across requests).
		/// </summary>
		public bool CanAdd
		{
			get { return m_CanAdd ?? State.CanAdd; }
			set { m_CanAdd = value; }
		}

		/// <summary>
		/// True when the cells can be edited (unset: the grid state's value).
		/// </summary>
		public bool CanEdit
		{
			get { return m_CanEdit ?? State.CanEdit; }
			set { m_CanEdit = value; }
		}

		/// <summary>
		/// True when rows can be marked for deletion (unset: the grid state's value).
		/// </summary>
		public bool CanDelete
		{
			get { return m_CanDelete ?? State.CanDelete; }
			set { m_CanDelete = value; }
		}

		/// <summary>
		/// Access set by the applet, kept in the grid state: -1 denies adding, editing, deleting or
		/// viewing the rows.
		/// </summary>
		public int AddAccessID { get { return State.AddAccessID; } set { State.AddAccessID = value; } }
		public int EditAccessID { get { return State.EditAccessID; } set { State.EditAccessID = value; } }
		public int DeleteAccessID { get { return State.DeleteAccessID; } set { State.DeleteAccessID = value; } }
		public int ViewAccessID { get { return State.ViewAccessID; } set { State.ViewAccessID = value; } }

		/// <summary>
		/// The applet method a row's Open button calls with the row's key.
		/// </summary>
		public string Method { get; set; }

		/// <summary>
		/// The applet method the Add button calls (no argument); none: no Add button.
		/// </summary>
		public string AddMethod { get; set; }

		/// <summary>
		/// The applet method the Delete button calls with the grid state; none: the applet's
		/// DeleteGridRows.
		/// </summary>
		public string DeleteMethod { get; set; }

		/// <summary>
		/// The title shown above the grid.
		/// </summary>
		public string Caption { get; set; }

		/// <summary>
		/// A validation message shown above the grid.
		/// </summary>
		public string ValidationMessage { get; set; }

		protected override void AddedControl(Control control, int index)
		{
			base.AddedControl(control, index);
			GridColumn col = control as GridColumn;
			if (col != null && !m_Columns.Contains(col))
			{
				m_Columns.Add(col);
			}
		}

		/// <summary>
		/// The grid's state, kept between requests in the owning applet's ControlValues.
		/// </summary>
		public GridState State
		{
			get
			{
				if (m_State == null)
				{
					m_State = PageFlow.GridStateOf(this);
				}
				if (m_State == null)
				{
					m_State = new GridState(ClientID);
				}
				return m_State;
			}
			set { m_State = value; }
		}

		/// <summary>
		/// Copies the grid's columns, key column and rights into its state.
		/// </summary>
		public void SyncState()
		{
			GridState gs = State;
			gs.ID = ClientID;
			gs.Bind = Bind;
			gs.KeyColumn = KeyColumn;
			gs.SortColumn = SortColumn ?? gs.SortColumn;
			gs.CanAdd = CanAdd && gs.AddAccessID != -1;
			gs.CanEdit = CanEdit && gs.EditAccessID != -1;
			gs.CanDelete = CanDelete && gs.DeleteAccessID != -1;
			m_CanAdd = m_CanEdit = m_CanDelete = null;
			if (m_Columns.Count > 0)
			{
				gs.SetColumns(m_Columns);
			}
		}

		/// <summary>
		/// Fills the grid's rows from the table (columns matched by column id or bind).
		/// </summary>
		public Result AddData(DataTable table)
		{
			SyncState();
			return State.AddData(table);
		}

		/// <summary>
		/// Reads the rows again from the bound collection.
		/// </summary>
		public Result LoadFromBind(VisualApplet owner)
		{
			Result res = Result.Success;
			SyncState();
			if (string.IsNullOrEmpty(Bind))
			{
				return res;
			}
			object value = Binder.GetValue(owner, Bind);
			IEnumerable items = value as IEnumerable;
			State.SetItems(items);
			return res;
		}

		/// <summary>
		/// Reads selected, deleted, edited and added rows from the form into the state.
		/// </summary>
		public bool ReadPost(System.Web.HttpRequest request, out object value)
		{
			value = null;
			if (request.Form[UniqueID + "$on"] == null)
			{
				return false;
			}
			SyncState();
			GridState gs = State;
			gs.ReadPost(request.Form, UniqueID);
			value = gs;
			return true;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			SyncState();
			GridState gs = State;
			if (gs.ViewAccessID == -1)
			{
				return;
			}
			string uid = UniqueID;
			writer.Write("<div class=\"grid\" id=\"" + ClientID + "_Outer\">");
			writer.Write("<input type=\"hidden\" name=\"" + uid + "$on\" value=\"1\" />");
			if (!string.IsNullOrEmpty(Caption))
			{
				writer.Write("<div class=\"gridcaption\">" + HttpUtility.HtmlEncode(Caption) + "</div>");
			}
			if (!string.IsNullOrEmpty(ValidationMessage))
			{
				writer.Write("<div class=\"validation\" id=\"" + ClientID + "_Msg\">" + HttpUtility.HtmlEncode(ValidationMessage) + "</div>");
			}
			List<int> shown = new List<int>();
			for (int j = 0; j < gs.Columns.Count; j++)
			{
				if (!gs.Columns[j].Hidden)
				{
					shown.Add(j);
				}
			}
			writer.Write("<table class=\"grid\" id=\"" + ClientID + "\"><thead><tr><th class=\"sel\"></th>");
			if (CanDelete)
			{
				writer.Write("<th class=\"del\">Delete</th>");
			}
			foreach (int j in shown)
			{
				writer.Write("<th>" + HttpUtility.HtmlEncode(gs.Columns[j].HeaderText ?? "") + "</th>");
			}
			if (!string.IsNullOrEmpty(Method))
			{
				writer.Write("<th></th>");
			}
			writer.Write("</tr></thead><tbody>");
			for (int i = 0; i < gs.Rows.Count; i++)
			{
				GridState.GridRow row = gs.Rows[i];
				bool selected = gs.SelectedRows.Contains(row);
				writer.Write("<tr class=\"row\" data-key=\"" + HttpUtility.HtmlAttributeEncode(Binder.ToDisplay(row.Key)) + "\">");
				writer.Write("<td class=\"sel\"><input type=\"" + (MultiSelect ? "checkbox" : "radio") + "\" name=\"" + uid + "$sel\" value=\"" + i + "\"" + (selected ? " checked=\"checked\"" : "") + " /></td>");
				if (CanDelete)
				{
					writer.Write("<td class=\"del\"><input type=\"checkbox\" name=\"" + uid + "$del\" value=\"" + i + "\" /></td>");
				}
				foreach (int j in shown)
				{
					GridStateColumn sc = gs.Columns[j];
					GridState.GridCell cell = row.Cells.GetByInternalColumnID(sc.ID);
					string text = Binder.ToDisplay(cell == null ? null : cell.Value);
					writer.Write("<td>");
					if (CanEdit)
					{
						writer.Write("<input type=\"text\" name=\"" + uid + "$r" + i + "c" + j + "\" value=\"" + HttpUtility.HtmlAttributeEncode(text) + "\" />");
					}
					else if (!string.IsNullOrEmpty(sc.Zoom))
					{
						writer.Write("<button type=\"submit\" class=\"zoom\" name=\"" + AppletHost.EventField + "\" value=\"" + HttpUtility.HtmlAttributeEncode(uid + "|zoom|" + i + "|" + j) + "\">" + HttpUtility.HtmlEncode(text) + "</button>");
					}
					else
					{
						writer.Write(HttpUtility.HtmlEncode(text));
					}
					writer.Write("</td>");
				}
				if (!string.IsNullOrEmpty(Method))
				{
					writer.Write("<td><button type=\"submit\" class=\"rowaction\" name=\"" + AppletHost.EventField + "\" value=\"" + HttpUtility.HtmlAttributeEncode(uid + "|row|" + i) + "\">Open</button></td>");
				}
				writer.Write("</tr>");
			}
			if (CanAdd)
			{
				writer.Write("<tr class=\"newrow\"><td class=\"sel\">+</td>");
				if (CanDelete)
				{
					writer.Write("<td></td>");
				}
				foreach (int j in shown)
				{
					writer.Write("<td><input type=\"text\" name=\"" + uid + "$newc" + j + "\" value=\"\" /></td>");
				}
				writer.Write("</tr>");
			}
			writer.Write("</tbody></table>");
			if (gs.Rows.Count == 0)
			{
				writer.Write("<div class=\"norows\">No rows.</div>");
			}
			if (CanDelete)
			{
				writer.Write("<button type=\"submit\" class=\"button\" name=\"" + AppletHost.EventField + "\" value=\"" + HttpUtility.HtmlAttributeEncode(uid + "|delete") + "\">Delete marked rows</button> ");
			}
			if (CanAdd && !string.IsNullOrEmpty(AddMethod))
			{
				writer.Write("<button type=\"submit\" class=\"button\" name=\"" + AppletHost.EventField + "\" value=\"" + HttpUtility.HtmlAttributeEncode(uid + "|add") + "\">Add</button>");
			}
			writer.Write("</div>");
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
		private readonly Dictionary<string, object> m_EditorCells = new Dictionary<string, object>();

		/// <summary>
		/// The row id of the editor record: the row being edited, here the first selected row.
		/// </summary>
		public const string EditorRecordId = "_EDITOR_RECORD_";

		public GridState(string id)
		{
			ID = id;
		}

		/// <summary>
		/// The grid's id (its ClientID on the page).
		/// </summary>
		public string ID { get; set; }

		/// <summary>
		/// The collection path the rows come from; empty for a grid filled by AddData.
		/// </summary>
		public string Bind { get; set; }

		/// <summary>
		/// The column whose value is a row's key.
		/// </summary>
		public string KeyColumn { get; set; }

		/// <summary>
		/// The table column AddData orders the rows by.
		/// </summary>
		public string SortColumn { get; set; }
		public int AddAccessID { get; set; }
		public int EditAccessID { get; set; }
		public int DeleteAccessID { get; set; }
		public int ViewAccessID { get; set; }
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
			bool sorted = SortColumn != null && table.Columns.Contains(SortColumn);
			foreach (DataRow r in sorted ? table.Select("", "[" + SortColumn + "]") : table.Select())
			{
				GridRow row = new GridRow();
				row.Id = m_Rows.Count.ToString();
				foreach (GridStateColumn c in m_Columns)
				{
					string source = table.Columns.Contains(c.ID) ? c.ID : (table.Columns.Contains(c.Bind ?? "") ? c.Bind : null);
					row.Cells.Add(new GridCell(c, source == null || r[source] is DBNull ? null : r[source]));
				}
				if (KeyColumn != null && table.Columns.Contains(KeyColumn) && !(r[KeyColumn] is DBNull))
				{
					row.Key = NarrowKey(r[KeyColumn]);
				}
				else if (KeyColumn != null)
				{
					foreach (GridCell cell in row.Cells)
					{
						if (cell.Column.ID == KeyColumn || cell.Column.Bind == KeyColumn)
						{
							row.Key = NarrowKey(cell.Value);
						}
					}
				}
				m_Rows.Add(row);
			}
			ArrayList keep = keepSelection ? new ArrayList(SelectedKeys) : new ArrayList();
			m_SelectedRows.Clear();
			foreach (GridRow r in m_Rows)
			{
				if (r.Key != null && Binder.ContainsKey(keep, r.Key))
				{
					m_SelectedRows.Add(r);
				}
			}
			NeedsRefresh = false;
			return Result.Success;
		}

		/// <summary>
		/// Takes the grid's columns (only when they differ from the ones kept).
		/// </summary>
		public void SetColumns(IList<GridColumn> columns)
		{
			bool same = columns.Count == m_Columns.Count;
			for (int i = 0; same && i < columns.Count; i++)
			{
				same = ColumnId(columns[i]) == m_Columns[i].ID && columns[i].Bind == m_Columns[i].Bind;
			}
			if (!same)
			{
				m_Columns.Clear();
				foreach (GridColumn c in columns)
				{
					m_Columns.Add(new GridStateColumn(ColumnId(c), c.HeaderText, c.Bind));
				}
			}
			for (int i = 0; i < columns.Count; i++)
			{
				m_Columns[i].Zoom = columns[i].Zoom;
				m_Columns[i].ZoomColumn = columns[i].ZoomColumn;
				m_Columns[i].Hidden = columns[i].HideAlways || !columns[i].Visible;
			}
		}

		/// <summary>
		/// The data column a grid column shows: the full address for a column whose source is the
		/// address-columns applet, else its id (or bind).
		/// </summary>
		private static string ColumnId(GridColumn c)
		{
			return c.SourceMoniker == "Welririx.Property.AddressColumnsApplet" ? "FULLADDRESS" : c.ID ?? c.Bind;
		}

		/// <summary>
		/// Replaces the rows with one per item (cells read along the columns' binds); rows that
		/// were selected stay selected when their key is still there.
		/// </summary>
		public Result SetItems(IEnumerable items)
		{
			Result res = Result.Success;
			ArrayList selectedKeys = new ArrayList(SelectedKeys);
			m_Rows.Clear();
			m_SelectedRows.Clear();
			if (items != null)
			{
				int n = 0;
				foreach (object item in items)
				{
					GridRow row = new GridRow();
					row.Id = n.ToString();
					n++;
					foreach (GridStateColumn c in m_Columns)
					{
						row.Cells.Add(new GridCell(c, Binder.GetItemValue(item, c.Bind ?? c.ID)));
					}
					row.Key = KeyOf(item, row);
					m_Rows.Add(row);
					if (row.Key != null && Binder.ContainsKey(selectedKeys, row.Key))
					{
						m_SelectedRows.Add(row);
					}
				}
			}
			// Cells set on the editor record by code stay on it until the next post.
			foreach (KeyValuePair<string, object> e in m_EditorCells)
			{
				GridStateColumn col = m_Columns.Find(c => c.ID == e.Key);
				if (col != null && m_SelectedRows.Count > 0)
				{
					SetCellValue(m_SelectedRows[0].Id, col, e.Value);
				}
			}
			NeedsRefresh = false;
			return res;
		}

		private object KeyOf(object item, GridRow row)
		{
			if (!string.IsNullOrEmpty(KeyColumn))
			{
				foreach (GridCell cell in row.Cells)
				{
					if (cell.Column.ID == KeyColumn || cell.Column.Bind == KeyColumn)
					{
						return cell.Value;
					}
				}
				object v = Binder.GetItemValue(item, KeyColumn);
				if (v != null)
				{
					return v;
				}
			}
			Welririx.Core.Business.IComponent comp = item as Welririx.Core.Business.IComponent;
			return comp == null ? null : comp.PrimaryKey;
		}

		/// <summary>
		/// Reads the posted form of the grid (field names start with its UniqueID): selected rows,
		/// rows marked for deletion (their keys, as typed), edited cells and the new row.
		/// </summary>
		public void ReadPost(NameValueCollection form, string uid)
		{
			m_AddedRows.Clear();
			m_UpdatedRows.Clear();
			m_DeletedKeys.Clear();
			m_SelectedRows.Clear();
			m_EditorCells.Clear();
			foreach (int i in Indexes(form.GetValues(uid + "$sel")))
			{
				m_SelectedRows.Add(m_Rows[i]);
			}
			foreach (int i in Indexes(form.GetValues(uid + "$del")))
			{
				m_DeletedKeys.Add(m_Rows[i].Key);
			}
			for (int i = 0; CanEdit && i < m_Rows.Count; i++)
			{
				GridRow row = m_Rows[i];
				bool changed = false;
				for (int j = 0; j < m_Columns.Count; j++)
				{
					string posted = form[uid + "$r" + i + "c" + j];
					GridCell cell = row.Cells.GetByInternalColumnID(m_Columns[j].ID);
					object old = cell == null ? null : cell.Value;
					if (posted == null || posted == Binder.ToDisplay(old))
					{
						continue;
					}
					object value = posted;
					if (old != null)
					{
						object typed;
						if (Binder.TryConvert(posted, old.GetType(), out typed))
						{
							value = typed;
						}
					}
					SetCellValue(row.Id, m_Columns[j], value);
					changed = true;
				}
				if (changed)
				{
					m_UpdatedRows.Add(row);
				}
			}
			if (CanAdd)
			{
				GridRow added = new GridRow();
				added.Id = "_NEW_";
				bool any = false;
				for (int j = 0; j < m_Columns.Count; j++)
				{
					string posted = form[uid + "$newc" + j];
					if (!string.IsNullOrEmpty(posted))
					{
						any = true;
					}
					added.Cells.Add(new GridCell(m_Columns[j], posted));
				}
				if (any)
				{
					m_AddedRows.Add(added);
				}
			}
		}

		private List<int> Indexes(string[] values)
		{
			List<int> list = new List<int>();
			if (values == null)
			{
				return list;
			}
			foreach (string v in values)
			{
				int i;
				if (int.TryParse(v, out i) && i >= 0 && i < m_Rows.Count && !list.Contains(i))
				{
					list.Add(i);
				}
			}
			return list;
		}

		/// <summary>
		/// Marks the row as the only selected one.
		/// </summary>
		public Result SelectRow(GridRow row)
		{
			m_SelectedRows.Clear();
			if (row != null)
			{
				m_SelectedRows.Add(row);
			}
			return Result.Success;
		}

		/// <summary>
		/// Record keys are ints: a whole number the database gives as a long comes back as an int.
		/// </summary>
		private static object NarrowKey(object key)
		{
			if (key is long && (long)key >= int.MinValue && (long)key <= int.MaxValue)
			{
				return (int)(long)key;
			}
			return key;
		}

		public Result ClearSelections()
		{
			m_SelectedRows.Clear();
			return Result.Success;
		}

		/// <summary>
		/// Sets a cell of the row with the id; the editor record ("_EDITOR_RECORD_") is the first
		/// selected row, and its cell stays set when the rows are read again before the next post.
		/// </summary>
		public Result SetCellValue(string rowId, GridStateColumn column, object value)
		{
			if (rowId == EditorRecordId && column != null && m_SelectedRows.Count > 0)
			{
				m_EditorCells[column.ID] = value;
				rowId = m_SelectedRows[0].Id;
			}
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

			public bool Contains(GridRow row)
			{
				return m_Rows.Contains(row);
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

		/// <summary>
		/// Moniker of the applet a click on the cell opens (with the ZoomColumn cell's value).
		/// </summary>
		public string Zoom { get; set; }

		/// <summary>
		/// The column whose value a zoom passes; none: this column's value.
		/// </summary>
		public string ZoomColumn { get; set; }

		/// <summary>
		/// True for a column kept in the state but not shown.
		/// </summary>
		public bool Hidden { get; set; }
	}
}
