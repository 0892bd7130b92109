using System;
using System.Collections;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.CDR.CodeEnforcement
{
    /// <summary>
    /// Modal popup listing review detail types for a case type. Rows may be restricted to those the
    /// user can add, and the selection is returned to the caller.
    /// </summary>
    public class CaseReviewDetailsPopupApplet : ChildVisualApplet
    {
        #region Constants

        /// <summary>
        /// The popup title.
        /// </summary>
        private const string POPUPTITLE = "Review Detail Types";

        /// <summary>
        /// The component ID for a ReviewDetailType object.
        /// </summary>
        private const string m_DETAIL = "ReviewDetailType";

        #endregion

        #region Monikers

        /// <summary>
        /// Review Detail Type Moniker
        /// </summary>
        private const string ReviewDetailTypeMoniker = "Welririx.CDR.CodeEnforcement.ReviewDetailType";

        #endregion

        #region GUI Control IDs

        /// <summary>
        /// The navigation bar ID.
        /// </summary>
        private const string NavigationBarID = "PageNavBar";

        /// <summary>
        /// The ID of the Select button in the navigation bar.
        /// </summary>
        private const string NavigationBarSelectButtonID = "NavBarSelectButton";

        /// <summary>
        /// The ID of the grid control containing the ReviewDetailTypes.
        /// </summary>
        private const string ReviewDetailTypeGridID = "ReviewDetailTypeGrid";
        
        #endregion

        #region Override Methods

        /// <summary>
        /// Clean up any state variables created by this applet.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();

            this.ClearStateValue("RestrictResults");
            this.ClearStateValue("SelectBtnDisabled");
        }

        /// <summary>
        /// Reset the values of this applet to their defaults.
        /// </summary>
        /// <returns>Result.Success.</returns>
        protected override Result SetDefaultValues()
        {
            Result r = base.SetDefaultValues();

            if (r.IsSuccess)
                CompList.Add(ReviewDetailTypeMoniker, m_DETAIL);

            return r;
        }
        #endregion

        #region Initialization

        #region Properties

        /// <summary>Gets the URL of the user control used by this applet.</summary>
        protected override string PageUrl
        {
            get { return PagePath + "/CaseReviewDetailsPopup.aspx"; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Initializes the applet.
        /// </summary>
        /// <returns></returns>
        public override Result InitView()
        {
            Result rsltOpen = Result.Success;

            try
            {
                rsltOpen = OpenModalWindow(PageUrl, 625, 296, POPUPTITLE);
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            return rsltOpen;
        }

        /// <summary>
        /// Initializes the applet using a key.
        /// </summary>
        /// <param name="key">The initialization key.</param>
        /// <returns></returns>
        public override Result InitView(object key)
        {
            Result rsltOpen = Result.Success;

            try
            {
                IReviewDetailType reviewDetailType = (IReviewDetailType)this.CompList.GetByID(m_DETAIL);

                if (reviewDetailType != null)
                {
                    // An explicit cast; a key that is not a boxed int throws, and the exception
                    // goes to the error box.
                    reviewDetailType.ReviewType.ReviewTypeKey = (int)key;
                    // Loaded so that InitialLoad can list the types of its case type.
                    reviewDetailType.ReviewType.LoadByKey();
                }

                rsltOpen = OpenModalWindow(PageUrl, 625, 296, POPUPTITLE);
            }
            catch (Exception ex)
            {
                OpenErrorBox(ex);
            }
            return rsltOpen;
        }
        #endregion
        #region MethodsEx
        /// <summary>
        /// Initializes the view ex.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="restrictResults">if set to <c>true</c> [restrict results].</param>
        /// <returns></returns>
        public Result InitView(object key, bool restrictResults)
        {
            // Saved to state before the popup opens, because InitialLoad reads it when the rows
            // are loaded.
            RestrictResults = restrictResults;
            return this.InitView(key);
        }

        #endregion

        #region Restricted Properties
        /// <summary>
        /// Should we restrict the result set to only those objects that are
        /// applicable for the workflow entry point.
        /// </summary>
        protected bool RestrictResults
        {
            get
            {
                // The value is read only when the state entry exists; a missing entry means false.
                return (GetStateValue("RestrictResults") != null
                    && (bool)GetStateValue("RestrictResults"));
            }

            set
            {
                SaveStateValue("RestrictResults", value);
            }
        }
        #endregion

        #region Select Button Properties
        /// <summary>
        /// Indicates whether or not the Select button is disabled.
        /// </summary>
        protected bool SelectBtnDisabled
        {
            get
            {
                return (GetStateValue("SelectBtnDisabled") == null ?
                    false : (bool)GetStateValue("SelectBtnDisabled"));
            }
            set
            {
                SaveStateValue("SelectBtnDisabled", value);
            }
        }
        #endregion
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result += base.InitialLoad();

            // Retrieve the primary component for this applet
            IReviewDetailType reviewDetailType = (IReviewDetailType)CompList.GetByID(m_DETAIL);

            if (reviewDetailType != null)
            {
                result += LoadReviewDetailType(reviewDetailType);
            }

            if (result.IsSuccess)
            {
                // Disable the select button
                SelectBtnDisabled = true;
                result += Page.AddCommand(
                        new CmdSetInternalButtonDisabled(
                        NavigationBarSelectButtonID, true)
                    );
            }

            return result;
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// Change the state of the Select button based on the user's
        /// selections.
        /// </summary>
        public Result OnRowSelected()
        {
            Result result = Result.Success;

            bool newSelectBtnDisabled = false;
            // The grid is found by partial ID, since the control ID carries a prefix.
            GridState gridState = (GridState)GetControlValueContaining(ReviewDetailTypeGridID);

            if (gridState != null)
            {
                newSelectBtnDisabled = (gridState.SelectedRows.Count > 0 ? false : true);
            }

            SelectBtnDisabled = newSelectBtnDisabled;
            result += Page.AddCommand(
                    new CmdSetInternalButtonDisabled(
                    NavigationBarSelectButtonID, newSelectBtnDisabled)
                );

            return result;
        }

        /// <summary>
        /// Pass the selected ReviewDetailType back to the calling applet.
        /// </summary>
        public Result OnGridSelected()
        {
            // Default return values for an empty selection: empty namespace, empty class name and
            // key 1.
            object[] retVal = new object[] { "", "", 1 };
            // The grid is found by partial ID, since the control ID carries a prefix.
            GridState gridState = (GridState)GetControlValueContaining(ReviewDetailTypeGridID);

            // gridState is not null-checked here; this code relies on the grid existing when
            // Select is pressed.
            if (gridState.SelectedRows.Count > 0)
            {
                string className =
                    gridState.SelectedRows[0].Cells["ReviewDetailType.ClassName"].Value.ToString();

                if (className.Length > 0)
                {
                    // The class name is split at its last dot, for example "A.B.C" gives "A.B" and
                    // "C". A name with no dot makes Substring throw.
                    retVal[0] = className.Substring(0, className.LastIndexOf("."));
                    retVal[1] = className.Substring(className.LastIndexOf(".") + 1);
                }

                retVal[2] = gridState.SelectedKey;
            }

            return CloseModalView(retVal);
        }
        #endregion

        /// <summary>
        /// Load the Review Detail Type rows.
        /// </summary>
        /// <param name="reviewDetailType"></param>
        /// <returns></returns>
        private Result LoadReviewDetailType(IReviewDetailType reviewDetailType)
        {
            Result rsltQuery = Result.Success;

            SqlBuilder sqlBuilder = new SqlBuilder(reviewDetailType.UserInfo.UsersDefaultProvider);
            sqlBuilder.InitializeQuery();

            // Start off by defining the WHERE operatives
            DBOperativeCollection operCol = new DBOperativeCollection();

            // IF: CaseTypeKey greater than 1
            if (reviewDetailType.ReviewType.CaseType.CaseTypeKey > 1)
            {
                operCol.Add(
                    new IDOperativeByCommonID(
                    "CDR.CodeEnforcement",
                    "ReviewDetailType.ReviewType.CaseType",
                    ComparisonOperator.Equals,
                    reviewDetailType.ReviewType.CaseType.CaseTypeKey
                    )
                );
            }
            // ELSE: CaseTypeKey is null, set a catch-all
            else
            {
                operCol.Add(
                    new IDOperativeByCommonID(
                    "CDR.CodeEnforcement",
                    "ReviewDetailType.ClassName",
                    ComparisonOperator.IsNull,
                    "null"
                    )
                );
            }
            // END IF

            // If we have given some where operatives, 
            // explicitly set them into the query
            if (operCol.Count > 0)
                sqlBuilder.SetAllWhereOperatives(operCol);

            sqlBuilder.AddTableToQuery("CDR.CodeEnforcement", m_DETAIL);
            sqlBuilder.AddTableToQuery("CDR.CodeEnforcement", "ReviewDetailType.ReviewType.CaseType");
            sqlBuilder.AddTableToQuery("CDR.CodeEnforcement", "ReviewDetailType.AddOnConditionFormula");
            sqlBuilder.AddTableToQuery("CDR.CodeEnforcement", "ReviewDetailType.ReviewType.AddOnProcessState");

            sqlBuilder.AddSelectColumn("CDR.CodeEnforcement", "ReviewDetailType.ReviewDetailTypeKey");
            sqlBuilder.AddSelectColumn("CDR.CodeEnforcement", "ReviewDetailType.Description");
            sqlBuilder.AddSelectColumn("CDR.CodeEnforcement", "ReviewDetailType.AddOnConditionFormula.HandlerDisplayName");
            sqlBuilder.AddSelectColumn("CDR.CodeEnforcement", "ReviewDetailType.DisplayOrder");
            sqlBuilder.AddSelectColumn("CDR.CodeEnforcement", "ReviewDetailType.PagePath");
            sqlBuilder.AddSelectColumn("CDR.CodeEnforcement", "ReviewDetailType.ClassName");
            sqlBuilder.AddSelectColumn("CDR.CodeEnforcement", "ReviewDetailType.AccessItem");

            sqlBuilder.AddOrderBy("CDR.CodeEnforcement", "ReviewDetailType.Description");

            DataSetPager dsPager;
            rsltQuery = sqlBuilder.ExecuteSql(out dsPager);

            // IF: result is success and RestrictResults is set to TRUE
            if (rsltQuery.IsSuccess && this.RestrictResults)
            {
                ArrayList codesToRemove = new ArrayList();

                DataTablePager dtPager = dsPager.Tables[0];

                foreach (System.Data.DataRow row in dtPager.Rows)
                {
                    // Raw column names are used here; they must match what the SqlBuilder produces
                    // for the key and access columns.
                    int reviewDetailTypeKey = Converter.CastToInt(row["APCASEREVDTLTYPEKEY"]);
                    int accessCode = ((IReadOnlyComponent)this.CurrentUser).GetProvider().GetInt(row["ACCESSID"]);

                    // Access IDs of 0 and 1 count as no access item, so those detail types are
                    // always removed.
                    if (accessCode != 0 && accessCode != 1)
                    {
                        string accPath = "";
                        Result rsltPath = this.CurrentUser.GetAccPath(accessCode, ref accPath);

                        if (rsltPath.IsSuccess)
                        {
                            // The last path segment is dropped and "/Add" is checked on the parent
                            // path. For example, "X/Y/View" becomes "X/Y/Add". A path with no "/"
                            // makes Remove throw.
                            int lastIndex = accPath.LastIndexOf("/");
                            accPath = accPath.Remove(lastIndex, accPath.Length - lastIndex);

                            if (!this.CurrentUser.HaveAccRight(accPath + "/Add"))
                            {
                                codesToRemove.Add(reviewDetailTypeKey);
                            }
                        }
                        else
                        {
                            // If the access path cannot be resolved, the row is hidden.
                            codesToRemove.Add(reviewDetailTypeKey);
                        }
                    }
                    else
                    {
                        codesToRemove.Add(reviewDetailTypeKey);
                    }
                }

                // Re-run the DataSetPager fetch with modified WHERE clauses
                if (rsltQuery.IsSuccess && codesToRemove.Count > 0)
                {
                    // The existing filters are kept, and the NOT IN filter on the collected keys
                    // is added to them.
                    operCol.Add(
                        new IDOperativeByCommonID(
                        "CDR.CodeEnforcement",
                        "ReviewDetailType.ReviewDetailTypeKey",
                        ComparisonOperator.NotInTbl,
                        codesToRemove
                        )
                    );

                    sqlBuilder.SetAllWhereOperatives(operCol);

                    // Run the query again to fetch the results
                    rsltQuery = sqlBuilder.ExecuteSql(out dsPager);
                }
            }

            // IF: result is still a success
            if (rsltQuery.IsSuccess)
            {
                // Put this DataTablePager results into the grid
                GridState gridState = (GridState)GetControlValue(ReviewDetailTypeGridID);

                if (dsPager.Tables.Count > 0)
                {
                    DataTablePager dataTablePager = dsPager.Tables[0];

                    if (gridState != null)
                    {
                        gridState.AddData(dataTablePager);
                    }
                    // For backwards compatibility
                    else if (gridState == null)
                    {
                        Grid legacyGrid = (Grid)FindControl(ReviewDetailTypeGridID);

                        if (legacyGrid != null)
                        {
                            legacyGrid.AddData(dataTablePager);
                        }
                    }
                }
            }

            return rsltQuery;
        }
	}
}
