using System;
using System.Collections;
using System.Data;

using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Modal popup listing the case detail types of a case type. Rows may be restricted to those
	/// the user can add, and the selection is returned to the caller as namespace, class name and
	/// type key.
	/// </summary>
	public class CaseDetailsPopupApplet : ChildVisualApplet
	{
		#region Constants

		/// <summary>
		/// The popup title.
		/// </summary>
		private const string POPUPTITLE = "Case Detail Types";

		/// <summary>
		/// The ID of the grid control containing the CaseDetailTypes.
		/// </summary>
		private const string CaseDetailTypeGridID = "CaseDetailTypeGrid";

		#endregion

		#region Properties

		/// <summary>Gets the URL of the page used by this applet.</summary>
		protected override string PageUrl
		{
			get { return PagePath + "/CaseDetailsPopup.aspx"; }
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Opens the popup for the case type with the key, keeping only the types the user may
		/// add when restrictResults is set.
		/// </summary>
		public Result InitView(object key, bool restrictResults)
		{
			Result res = Result.Success;

			try
			{
				SaveStateValue("CaseTypeKey", (int)key);
				SaveStateValue("RestrictResults", restrictResults);
				res = OpenModalWindow(PageUrl, 625, 296, POPUPTITLE);
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}
			return res;
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();

			ClearStateValue("CaseTypeKey");
			ClearStateValue("RestrictResults");
		}

		/// <summary>
		/// Loads the case detail types of the case type into the grid.
		/// </summary>
		protected override Result InitialLoad()
		{
			Result res = Result.Success;

			res += base.InitialLoad();

			SqlBuilder sqlBuilder = new SqlBuilder(CurrentUser.GetProvider());
			sqlBuilder.InitializeQuery();

			DBOperativeCollection operCol = new DBOperativeCollection();
			operCol.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "CaseDetailType.CaseType", ComparisonOperator.Equal, (int)GetStateValue("CaseTypeKey")));
			sqlBuilder.SetAllWhereOperatives(operCol);

			sqlBuilder.AddTableToQuery("CDR.CodeEnforcement", "CaseDetailType");
			sqlBuilder.AddSelectColumn("CDR.CodeEnforcement", "CaseDetailType.CaseDetailTypeKey");
			sqlBuilder.AddSelectColumn("CDR.CodeEnforcement", "CaseDetailType.Description");
			sqlBuilder.AddSelectColumn("CDR.CodeEnforcement", "CaseDetailType.ClassName");
			sqlBuilder.AddSelectColumn("CDR.CodeEnforcement", "CaseDetailType.AccessItem");
			sqlBuilder.AddOrderBy("CDR.CodeEnforcement", "CaseDetailType.Description");

			DataSetPager dsPager;
			res += sqlBuilder.ExecuteSql(out dsPager);

			if (res.IsSuccess && dsPager.Tables.Count > 0)
			{
				DataTablePager dtPager = dsPager.Tables[0];

				// A type is kept only when the user may add details under its access path, as in
				// the review detail types popup.
				if ((bool)GetStateValue("RestrictResults"))
				{
					foreach (DataRow row in new ArrayList(dtPager.Rows))
					{
						string accPath = "";
						int accessId = Converter.CastToInt(row["ACCESSID"]);

						if (accessId <= 1 || !CurrentUser.GetAccPath(accessId, ref accPath).IsSuccess
							|| !CurrentUser.HaveAccRight(accPath.Substring(0, Math.Max(accPath.LastIndexOf("/"), 0)) + "/Add"))
						{
							dtPager.Rows.Remove(row);
						}
					}
				}

				Grid grid = FindControl<Grid>(CaseDetailTypeGridID);
				if (grid != null)
				{
					res += grid.AddData(dtPager);
				}
			}

			return res;
		}

		#endregion

		#region Event Methods

		/// <summary>
		/// Passes the selected case detail type back to the calling applet: namespace, class name
		/// and key. Without a selected row the popup stays open.
		/// </summary>
		public Result OnGridSelected()
		{
			Result res = Result.Success;
			GridState gridState = GetControlValueContaining<GridState>(CaseDetailTypeGridID);

			if (gridState != null && gridState.SelectedRows.Count > 0)
			{
				object[] retVal = new object[] { "", "", gridState.SelectedKey };
				string className = Converter.CastToString(gridState.SelectedRows[0].Cells["CaseDetailType.ClassName"].Value);
				int lastDot = className.LastIndexOf(".");

				if (lastDot > 0)
				{
					retVal[0] = className.Substring(0, lastDot);
					retVal[1] = className.Substring(lastDot + 1);
				}
				res = CloseModalView(retVal);
			}

			return res;
		}

		/// <summary>
		/// Closes without a selection.
		/// </summary>
		public Result OnCancel()
		{
			return CloseModalView();
		}

		#endregion
	}
}
