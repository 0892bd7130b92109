// Stand-in of the platform (Welririx.Search), not the platform: only what the module calls,
// with the host's search page (Host/Search.aspx) behind it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Search
{
	/// <summary>
	/// An applet shown in the host's search page: its criteria control (with the result grid)
	/// and a Search button; the search runs the criteria through the data layer into the grid.
	/// </summary>
	[Serializable]
	public abstract class SearchApplet : VisualApplet
	{
		/// <summary>
		/// The control value that holds the id of the result grid.
		/// </summary>
		public const string EditBoxGridName = "SearchGridName";

		/// <summary>
		/// State value: the criteria control's path.
		/// </summary>
		public const string SearchControlState = "SearchControl";

		/// <summary>
		/// State value: the operatives every search adds (unless a box fills the same common ID).
		/// </summary>
		public const string SearchCriteriaState = "SearchCriteria";

		/// <summary>
		/// State value: true when the search page searches when it first loads.
		/// </summary>
		public const string SearchOnLoadState = "SearchOnLoad";

		/// <summary>
		/// Opens the search page in a new window with the criteria control and fixed criteria.
		/// </summary>
		public Result InitView(bool performSearch, string criteriaControl, DBOperativeCollection criteria)
		{
			return InitView(true, performSearch, criteriaControl, criteria);
		}

		/// <summary>
		/// Opens the search page (in a new window or in the current one) with the criteria control
		/// and the fixed criteria; performSearch searches on the first load.
		/// </summary>
		public Result InitView(bool newWindow, bool performSearch, string criteriaControl, DBOperativeCollection criteria)
		{
			Result res = Result.Success;
			SaveStateValue(SearchControlState, criteriaControl);
			SaveStateValue(SearchCriteriaState, criteria ?? new DBOperativeCollection());
			SaveStateValue(SearchOnLoadState, performSearch);
			if (newWindow)
			{
				res = OpenWindow(AppletHost.SearchPage, 800, 600);
			}
			else
			{
				res = SetViewPage(AppletHost.SearchPage);
			}
			return res;
		}

		/// <summary>
		/// Runs the search with the fixed and the typed criteria.
		/// </summary>
		public virtual Result PerformSearch()
		{
			return PerformSearchAddingWhereOps(new DBOperativeCollection());
		}

		/// <summary>
		/// Runs the search with the fixed criteria, the typed criteria (boxes of the criteria
		/// control bound to common IDs) and the given operatives; the rows go to the result grid.
		/// </summary>
		public Result PerformSearchAddingWhereOps(DBOperativeCollection whereOps)
		{
			Result res = Result.Success;
			string gridName = VContext.ControlValues[EditBoxGridName] as string;
			GridState gs = gridName == null ? null : GetControlValue(gridName) as GridState;
			if (gs == null)
			{
				return new Result(32004L, ResultSeverity.Error, "No result grid on the search page.");
			}
			if (gs.Columns.Count == 0)
			{
				return new Result(32005L, ResultSeverity.Error, "The result grid has no columns.");
			}
			string family = Moniker.GetFamilyName(VContext.Moniker ?? GetType().FullName);

			DBOperativeCollection select = new DBOperativeCollection();
			List<GridStateColumn> selected = new List<GridStateColumn>();
			List<string> commonIds = new List<string>();
			foreach (GridStateColumn c in gs.Columns)
			{
				if (!string.IsNullOrEmpty(c.Bind))
				{
					select.Add(new IDOperativeByCommonID(family, c.Bind));
					selected.Add(c);
					commonIds.Add(c.Bind);
				}
			}

			DBOperativeCollection where = new DBOperativeCollection();
			DBOperativeCollection fixedOps = GetStateValue(SearchCriteriaState) as DBOperativeCollection;
			DBOperativeCollection typed = TypedCriteria(family);
			List<string> typedIds = new List<string>();
			foreach (DBOperative op in typed)
			{
				typedIds.Add(((IDOperativeByCommonID)op).CommonID);
			}
			foreach (DBOperativeCollection coll in new DBOperativeCollection[] { fixedOps, whereOps, typed })
			{
				if (coll == null)
				{
					continue;
				}
				foreach (DBOperative op in coll)
				{
					IDOperativeByCommonID byId = op as IDOperativeByCommonID;
					// A box the user filled replaces the fixed criterion on the same common ID.
					if (coll == fixedOps && byId != null && typedIds.Contains(byId.CommonID))
					{
						continue;
					}
					where.Add(op);
					if (byId != null)
					{
						commonIds.Add(byId.CommonID);
					}
				}
			}

			SchemaLoader loader = ServerApplication.GetSchemaLoader(CurrentUser.GetProvider());
			CDBSchema schema = null;
			foreach (string table in TablesOf(commonIds))
			{
				res = schema == null
					? loader.GenerateSchemaByCommonID(family, table, ref schema)
					: loader.AddToSchemaByCommonID(family, table, ref schema);
				if (res.HasFailed)
				{
					return res;
				}
			}
			DataSource ds = new DataSource();
			res = ds.Init(schema, CurrentUser.GetProvider());
			if (res.HasFailed)
			{
				return res;
			}
			DataSetPager pager = null;
			res = ds.Select_AsSingleTable(select, where, null, ref pager);
			if (res.HasFailed || pager == null || pager.Tables.Count == 0)
			{
				return res.HasFailed ? res : new Result(32006L, ResultSeverity.Error, "The search returned no table.");
			}
			DataTable rows = RenameColumns(pager.Tables[0], selected);
			Grid grid = FindControl(gridName) as Grid;
			if (grid != null)
			{
				grid.SyncState();
			}
			res = gs.AddData(rows, false);
			return res;
		}

		/// <summary>
		/// The criteria typed into the criteria control's boxes bound to common IDs: text with
		/// % or * is matched with Like, other text with Equal.
		/// </summary>
		private DBOperativeCollection TypedCriteria(string family)
		{
			DBOperativeCollection ops = new DBOperativeCollection();
			System.Web.UI.Page page = VContext.Page;
			if (page == null)
			{
				return ops;
			}
			Stack<Control> todo = new Stack<Control>();
			todo.Push(page);
			while (todo.Count > 0)
			{
				Control c = todo.Pop();
				foreach (Control child in c.Controls)
				{
					todo.Push(child);
				}
				BoundControl bc = c as BoundControl;
				if (bc == null || !(c is IPostingControl) || string.IsNullOrEmpty(bc.Bind) || Binder.CanResolve(this, bc.Bind))
				{
					continue;
				}
				string text = GetControlValue(c.ClientID) as string;
				if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
				{
					continue;
				}
				text = text.Trim();
				if (text.Contains("%") || text.Contains("*"))
				{
					ops.Add(new IDOperativeByCommonID(family, bc.Bind, ComparisonOperator.Like, text.Replace('*', '%')));
				}
				else
				{
					ops.Add(new IDOperativeByCommonID(family, bc.Bind, ComparisonOperator.Equal, text));
				}
			}
			return ops;
		}

		/// <summary>
		/// The component paths (tables) the common IDs pass through: "Review.Case.CaseType.CaseType"
		/// gives "Review", "Review.Case", "Review.Case.CaseType".
		/// </summary>
		private static List<string> TablesOf(List<string> commonIds)
		{
			List<string> tables = new List<string>();
			foreach (string id in commonIds)
			{
				string[] parts = id.Split('.');
				for (int n = 1; n < parts.Length; n++)
				{
					string t = string.Join(".", parts, 0, n);
					if (!tables.Contains(t))
					{
						tables.Add(t);
					}
				}
			}
			return tables;
		}

		/// <summary>
		/// The result rows with the grid's column ids as column names (by position when the
		/// result has one column per selected column).
		/// </summary>
		private static DataTable RenameColumns(DataTable source, List<GridStateColumn> selected)
		{
			if (source.Columns.Count != selected.Count)
			{
				return source;
			}
			DataTable copy = new DataTable();
			for (int i = 0; i < selected.Count; i++)
			{
				copy.Columns.Add(selected[i].ID, source.Columns[i].DataType);
			}
			foreach (DataRow r in source.Rows)
			{
				copy.Rows.Add(r.ItemArray);
			}
			return copy;
		}
	}
}
