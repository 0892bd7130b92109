// Stand-in of the platform (Welririx.Search), not the platform: only what the module calls.
using System;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;

namespace Welririx.Search
{
	/// <summary>
	/// An applet shown in the host's search page: criteria control above, result grid below.
	/// </summary>
	[Serializable]
	public abstract class SearchApplet : VisualApplet
	{
		/// <summary>
		/// The control value that holds the id of the result grid.
		/// </summary>
		public const string EditBoxGridName = "SearchGridName";

		public Result InitView(bool performSearch, string criteriaControl, DBOperativeCollection criteria)
		{
			return InitView(true, performSearch, criteriaControl, criteria);
		}

		public Result InitView(bool newWindow, bool performSearch, string criteriaControl, DBOperativeCollection criteria)
		{
			SaveStateValue("SearchControl", criteriaControl);
			SaveStateValue("SearchCriteria", criteria);
			return Result.Success;
		}

		public virtual Result PerformSearch()
		{
			return PerformSearchAddingWhereOps(new DBOperativeCollection());
		}

		public Result PerformSearchAddingWhereOps(DBOperativeCollection whereOps)
		{
			return Result.Success;
		}
	}
}
