/*
 * Builds a to-do list of code enforcement case reviews that are assigned to an employee, have a
 * ReviewResult of a single space, and belong to a case whose expiry is after today or not set. The
 * host calls InitializeToDoListGrid to define the columns and fill the grid, and
 * UpdateToDoListGrid to refresh a GridState. The "Record Results" command reaches OnRecordResult,
 * which opens a child applet for the selected review; when that applet closes, ReloadReview2
 * reloads the list. Every load goes through ReturnDataTable, which builds the select list, the
 * filters and the schema, then runs one query. The grid ID and reviewer ID are kept in applet
 * state between calls, and CleanUpStateSettings removes them.
 */
using System;
using System.Collections.Specialized;
using System.Linq.Expressions;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Resources;
using Welririx.Property;

namespace Welririx.CDR.CodeEnforcement
{
    /// <summary>
    /// Code Enforcement case review to do list applet.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.GuidAttribute("59500169-DBE6-4815-B8BB-F6B304B9376A")]
    public class CaseReviewCheckToDoListApplet : VisualApplet, IToDoList
	{
        #region Constant Variables
        /// <summary>
        /// Name used both when adding the default review component to CompList and for the page
        /// item in GetMainBusObjPageCollection.
        /// </summary>
        private const string m_REV = "Review";
        /// <summary>
        /// State key for the display grid ID; m_DispGridId reads and writes under it, and
        /// CleanUpStateSettings clears it.
        /// </summary>
        private const string m_REV_GRID_ID = "gCaseReview";
        #endregion

        #region Member Variables

        #endregion

        #region Properties
        /// <summary>
        /// Set only by SetToDoListGridId and null until then; in that case LoadDataTableToGridState
        /// falls back to the "GridID" value saved by InitializeToDoListGrid.
        /// </summary>
        private string m_DispGridId
        {
            get { return GetStateValue(m_REV_GRID_ID) as string; }
            set { SaveStateValue(m_REV_GRID_ID, value); }
        }
        #endregion 

        #region Applet Methods

        /// <summary>
        /// Resets CompList to hold one new review assigned to the current user's employee. Each
        /// step runs only if the previous one succeeded; an exception shows the error box and
        /// returns the result set before the throw.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            try
            {
                result = base.SetDefaultValues();
                if (result.IsSuccess)
                {
                    result = CompList.Clear();
                    if (result.IsSuccess)
                    {
                        // If creation returns null, CompList stays empty and the method still
                        // returns the success result of Clear.
                        IReview review = (IReview)ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.Review", null, CurrentUser);
                        if (review != null)
                        {
                            review.AssignedTo.EmployeeID = CurrentUser.Employee.EmployeeID;
                            CompList.Add(review, m_REV);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                OpenErrorBox(ex);
            }
            return result;
        }

        /// <summary>
        /// Removes the state keys this applet writes ("GridID", "ReviewerID" and the display grid
        /// ID), plus "CurrentPage", so a later use starts without stale grid references.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            ClearStateValue(m_REV_GRID_ID);
            ClearStateValue("CurrentPage");
            ClearStateValue("ReviewerID");
            ClearStateValue("GridID");
        }

        /// <summary>
        /// Registers one page, keyed by the same "Review" name that SetDefaultValues uses for
        /// CompList.
        /// </summary>
        public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
        {
            BusObjColl = new BusObjPageCollection();
            BusObjColl.Add(new BusObjPageItem("CaseReviewCheckToDoList.aspx", "Welririx.CDR.CodeEnforcement", m_REV));
            return Result.Success;
        }

        public Result InitView(object key)
        {
            return Result.Success;
        }

        /// <summary>
        /// gridId and parameters are not used; the query runs for the passed user's employee, not
        /// for the reviewer saved in state. If the query fails or gstate is null, the grid state is
        /// left as it was.
        /// </summary>
        public Result UpdateToDoListGrid(string gridId, GridState gstate, IAccessUser user, StringDictionary parameters)
        {
            DataTablePager pager = null;
            Result res = ReturnDataTable(user.Employee.EmployeeID, out pager);

            if (res.IsSuccess && gstate != null)
            {
                gstate.AddData(pager, false);
            }

            return res;
        }

        public Result SetToDoListGridId(string gridId)
        {
            m_DispGridId = gridId;
            return Result.Success;
        }

        /// <summary>
        /// Rebuilds every column on each call, so columns added elsewhere are lost. Column keys
        /// must match the columns in the table from ReturnDataTable, because the data is bound by
        /// those names.
        /// </summary>
        public Result InitializeToDoListGrid(Grid grid, IAccessUser user, StringDictionary parameters)
        {
            Grid workingGrid = grid;

            // Clean up existing columns.
            workingGrid.Columns.Clear();
            workingGrid.UseBindForId = true;
            workingGrid.MultiSelect = false;
            // Default sort on the due date column, which is defined below as "SUSPDT".
            workingGrid.SortColumn = "SUSPDT";

            // Saved so that LoadDataTableToGridState can find this grid when no display grid ID
            // has been set.
            SaveStateValue("GridID", grid.ID);
            string sEmployeeID = user.Employee.EmployeeID;
            SaveStateValue("ReviewerID", sEmployeeID);

            DataTablePager dt = null;
            // A failed query does not stop the column setup; the grid still gets its columns but
            // no rows, and the failure is returned.
            Result res = ReturnDataTable(user.Employee.EmployeeID, out dt);

            // Grid criteria for reviewer to do list columns        
            // Review Number
            GridColumn gridCol = new GridColumn("APCASEREVIEWKEY", "Review #", "Review.ReviewKey");
            gridCol.DataType = DataType.Long;
            // The zoom passes this column's value to the review viewer applet named in Zoom.
            gridCol.ZoomColumn = "APCASEREVIEWKEY";
            gridCol.DecimalPlaces = 0;
            gridCol.Moniker = "Welririx.CDR.CodeEnforcement.Review";
            gridCol.Zoom = "Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet";
            workingGrid.Columns.Add(gridCol);

            // Address
            gridCol = new GridColumn("ADDRKEY", "Address", "Review.Case.Address");
            // The address cell is drawn by the address columns applet in compact form, using the
            // address columns that GetSearchParams adds in ReturnDataTable.
            gridCol.SourceMoniker = "Welririx.Property.AddressColumnsApplet";
            gridCol.SourceMode = "Compact";
            gridCol.Moniker = "Welririx.CDR.CodeEnforcement.Review";
            workingGrid.Columns.Add(gridCol);

            //Review Type
            gridCol = new GridColumn("REVIEWTYPE", "Review Type", "Review.ReviewType.Code");
            gridCol.Moniker = "Welririx.CDR.CodeEnforcement.Review";
            workingGrid.Columns.Add(gridCol);    
    
            // Review # 
            gridCol = new GridColumn("TYPENO", "#", "Review.ReviewTypeNumber");
            gridCol.Moniker = "Welririx.CDR.CodeEnforcement.Review";
            workingGrid.Columns.Add(gridCol);

            // Case Number 
            gridCol = new GridColumn("APNO", "A/P #", "Review.Case.CaseNumber");
            // Zooming to the case viewer reads APCASEKEY, so the hidden case key column below must
            // stay in the grid.
            gridCol.ZoomColumn = "APCASEKEY";
            gridCol.Zoom = "Welririx.CDR.CodeEnforcement.CaseViewerApplet";
            gridCol.Moniker = "Welririx.CDR.CodeEnforcement.Review";
            gridCol.Width = System.Web.UI.WebControls.Unit.Pixel(100);
            workingGrid.Columns.Add(gridCol);

            // Case Type
            gridCol = new GridColumn("CASETYPE", "CASE Type", "Review.Case.CaseType.CaseType");
            gridCol.Moniker = "Welririx.CDR.CodeEnforcement.Review";
            workingGrid.Columns.Add(gridCol);

            // Issue Date 
            gridCol = new GridColumn("ISSDTTM", "Issued", "Review.IssuedDateTime");
            gridCol.Moniker = "Welririx.CDR.CodeEnforcement.Review";
            workingGrid.Columns.Add(gridCol);

            // Due Date
            gridCol = new GridColumn("SUSPDT", "Due Date", "Review.DueDate");
            gridCol.Moniker = "Welririx.CDR.CodeEnforcement.Review";
            workingGrid.Columns.Add(gridCol);

            // CaseKey
            gridCol = new GridColumn("APCASEKEY", "", "Review.Case.CaseKey");
            // Never shown, but still needed as the zoom key for the case number column.
            gridCol.HideAlways = true;
            gridCol.Moniker = "Welririx.CDR.CodeEnforcement.Review";
            workingGrid.Columns.Add(gridCol);

            // Selections report this column's value, which OnRecordResult converts to int.
            workingGrid.KeyColumn = "APCASEREVIEWKEY";

            if (res.IsSuccess)
            {
                // Data is added only after all columns and the key column are set, so rows bind to
                // the final column set.
                workingGrid.AddData(dt);
            }

            return res;
        }

        public Result PopulateToDoListActionCommands(MenuCommandCollection commands)
        {
            // The command name must match the OnRecordResult method, which receives the grid ID.
            commands.Add(new MenuCommand("Record Results", "OnRecordResult"));
            return Result.Success;
        }

        /// <summary>
        /// sGridId must name an existing GridState, because the result is used without a null
        /// check. With no selection the key stays 0; for example, a selected key of 57 opens the
        /// record-result applet with 57.
        /// </summary>
        public Result OnRecordResult(string sGridId)
        {
            Result result = Result.Success;
            GridState grid = GetControlValue(sGridId) as GridState;
            object selectedKeyObj = grid.SelectedKey;
            int selectedKey = 0;
            if (selectedKeyObj != null)
            {
                // The key column is a long column, so the key may arrive boxed as a long.
                selectedKey = Converter.CastToInt(selectedKeyObj);
            }
            // Only keys greater than 1 open the child applet; a key of 0 or 1 returns success
            // without doing anything.
            if (selectedKey > 1)
            {
                // When the child applet closes, ReloadReview2 runs and the list is queried again,
                // so reviews that no longer match drop off.
                CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet", new EventDelegate(ReloadReview2), selectedKey);
            }
            return result;
        }

        public Result OnValidate()
        {
            return Result.Success;
        }

        /// <summary>
        /// Uses the value of the ebReviewer control as the employee ID when there is one; when it
        /// is null, LoadNotResolvedReview uses the current user.
        /// </summary>
        public Result ReloadReview()
        {
            Result result = Result.Success;
            try
            {
                object reviewer = GetControlValue("ebReviewer");
                string sReviewerID = null;
                if (reviewer != null)
                {
                    sReviewerID = reviewer.ToString();
                }

                result = LoadNotResolvedReview(sReviewerID);
            }
            catch (System.Exception ex)
            {
                OpenErrorBox(ex);
            }
            return result;

        }

        /// <summary>
        /// Adapter with the params signature that EventDelegate callbacks use; it ignores its
        /// arguments.
        /// </summary>
        public Result ReloadReview2(params object[] obj)
        {
            return ReloadReview();
        }

        public Result ReviewerPopupSearch()
        {
            // Opens the employee search popup; SystemPopupClosed handles the result when it
            // closes.
            return CallChildApplet("Welririx.Resources.InspectorPopupApplet", new Welririx.UI.Web.Events.EventDelegate(this.SystemPopupClosed), true, true, "Welririx.Resources.Employee", "Employee.EmployeeID");
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Runs the query, then loads the rows into the live Grid control on a view page, or into
        /// the GridState otherwise.
        /// </summary>
        private Result LoadNotResolvedReview(string sEmployeeID)
        {
            Result result = Result.Success;
            try
            {
                bool isOnViewPage = this.InViewPage;

                result = Result.Success;
                DataTablePager tablePager = null;

                // With no reviewer given, the list falls back to the current user's own reviews.
                if (sEmployeeID == null)
                {
                    sEmployeeID = CurrentUser.Employee.EmployeeID;
                }

                result = ReturnDataTable(sEmployeeID, out tablePager);

                if (result.IsSuccess)
                {
                    if (isOnViewPage)
                    {
                        result = LoadDataTableToGrid(tablePager, m_DispGridId);
                    }
                    else
                    {
                        result = LoadDataTableToGridState(tablePager, m_DispGridId);
                    }
                }
                
            }
            catch (System.Exception ex)
            {
                OpenErrorBox(ex);
            }
            return result;
        }

        /// <summary>
        /// Looks up the Grid control by name and returns error 32004 if either the table or the
        /// grid is missing. An exception shows the error box, and the result is returned as it
        /// stood.
        /// </summary>
        private Result LoadDataTableToGrid(DataTablePager table, string sGridName)
        {
            Result result = Result.Success;
            try
            {

                Grid grid = (Grid)FindControl(sGridName);
                if (table != null && grid != null)
                {
                    result = grid.AddData(table);
                }
                else {
                    result = new Result(32004L, ResultSeverity.Error, "Invalid data table or grid found while loading search results.");
                }
            }
            catch (System.Exception ex)
            {
                OpenErrorBox(ex);
            }
            return result;        
        }

        private Result LoadDataTableToGridState(DataTablePager table, string sGridName)
        {
            Result result = Result.Success;
            try
            {
                // A null name means SetToDoListGridId was never called, so the ID saved by
                // InitializeToDoListGrid is used.
                if (sGridName == null)
                {
                    sGridName = (string)GetStateValue("GridID");
                }

                // The "as" cast gives null for a missing or non-GridState value, which leads to
                // the 32004 error below.
                GridState grid = GetControlValue(sGridName) as GridState;

                if (table != null && grid != null)
                {
                    result = grid.AddData(table);
                }
                else
                {
                    result = new Result(32004L, ResultSeverity.Error, "Invalid data table or grid found while loading search results.");
                }
            }
            catch (System.Exception ex)
            {
                OpenErrorBox(ex);
            }
            return result;
        }
 
        /// <summary>
        /// Builds and runs the to-do query. On any failure, dt stays null and the error result is
        /// returned; an exception also shows the error box.
        /// </summary>
        private Result ReturnDataTable(string sEmployeeID, out DataTablePager dt)
        {
            Result result = Result.Success;
            dt = null;

            try
            {
                // Select list; each entry names a review field by common ID, and these produce the
                // table columns that the grid column keys refer to.
                DBOperativeCollection reviewOpColl = new DBOperativeCollection();
                reviewOpColl.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.ReviewKey"));
                reviewOpColl.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.ReviewType.Code"));
                reviewOpColl.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.ReviewTypeNumber"));
                reviewOpColl.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.DueDate"));
                reviewOpColl.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.IssuedDateTime"));
                reviewOpColl.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.Case.CaseNumber"));
                reviewOpColl.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.Case.CaseType.CaseType"));
                reviewOpColl.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.Case.CaseKey"));

                IAddress addr = (IAddress)ServerApplication.NewComponent("Welririx.Property.Address", null, CurrentUser);
                // The address component appends its own address columns to reviewOpColl for the
                // "Review.Case.Address" path.
                result = addr.GetSearchParams("CDR.CodeEnforcement", "Review.Case.Address", reviewOpColl, null, null, false, false);

                //Where clauses -- Search Criteria
                DBOperativeCollection opColl = new DBOperativeCollection();
                // Where clause: reviews assigned to the given employee whose ReviewResult equals a
                // single space.
                opColl.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.AssignedTo", ComparisonOperator.EqualTo, sEmployeeID));
                opColl.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.ReviewResult", ComparisonOperator.EqualTo, " "));

                DBOperativeCollection expiryOpColl = new DBOperativeCollection();
                // Strict comparison: a case expiring today is left out, while one expiring
                // tomorrow is kept.
                expiryOpColl.Add<IReview>(x => x.Case.ExpireDateTime > ServerApplication.GetDateToday());
                expiryOpColl.Add<IReview>(x => x.Case.ExpireDateTime == (System.DateTime?)null);
                // The two expiry tests are joined with OR, and the group is then ANDed with the
                // filters above, so a case is kept when its expiry is after today or null.
                opColl.Add(new IDOpNestCollection(expiryOpColl, Concatinator.Or, Concatinator.And));

                // Data source to retrieve data
                DataSource ds = new DataSource();
                if (ds != null)
                {
                    SchemaLoader schemaloader = ServerApplication.GetSchemaLoader(CurrentUser.GetProvider());
                    CDBSchema schema = null;

                    // Generate Case Schema
                    result = schemaloader.GenerateSchemaByCommonID("CDR.CodeEnforcement", "Review.Case", ref schema);
                    if (!result.IsSuccess)
                    {
                        return result;
                    }
                    result = schemaloader.AddToSchemaByCommonID("CDR.CodeEnforcement", "Review.Case.CaseType", ref schema);
                    if (!result.IsSuccess)
                    {
                        return result;
                    }               
                    result = addr.AddTablesToSchema(schemaloader, "CDR.CodeEnforcement", "Review.Case.Address", ref schema);
                    if (!result.IsSuccess)
                    {
                        return result;
                    }
                    result = schemaloader.AddToSchemaByCommonID("CDR.CodeEnforcement", "Review.ReviewType", ref schema);
                    if (!result.IsSuccess)
                    {
                        return result;
                    }

                    result = ds.Init(schema, CurrentUser.GetProvider());
                    if (result.IsSuccess)
                    {
                        DataSetPager pager = null;
                        // The joined result comes back as one table, and its first table becomes
                        // dt.
                        result = ds.Select_AsSingleTable(reviewOpColl, opColl, null, ref pager);
                        if (result.IsSuccess)
                        {
                            dt = pager.Tables[0];
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                OpenErrorBox(ex);
                // The exception becomes an error result, so callers that check IsSuccess treat it
                // as a failed load.
                result = new Result(-1, ResultSeverity.Error, ex.Message, ex);
            }
            return result;
        }
        #endregion



	}
}
