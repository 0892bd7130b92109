/*
 * Drives a search over case reviews that have no result code recorded and opens the forms that
 * record results. InitView preloads criteria for the current employee's reviews, optionally
 * limited to one case, and PerformSearch keeps rows whose result code is null, empty or a space.
 * OnRecordResult and OnRecordResultFromGIS choose the single or the group record-result applet by
 * how many reviews are chosen. Child applets report back through callbacks: OnUpdateGrid reruns
 * the search and clears the selection, OnGroupClosePopup copies a chosen group back, and
 * PopupClosed returns a key to the control whose ID CasesPopup stored in the session under
 * SessionPopupSource.
 */
namespace Welririx.CDR.CodeEnforcement
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.Linq;

    using Welririx.Core;
    using Welririx.Core.AccessControl;
    using Welririx.Core.Business;
    using Welririx.Core.Data;
    using Welririx.CDR;
    using Welririx.UI.Web.Controls;

    using EventDelegate = Welririx.UI.Web.Events.EventDelegate;

    using Welririx.Search;

    /// <summary>
    /// Case review record result search applet.
    /// </summary>
    public class CaseReviewRecordResultSearchApplet : SearchApplet
    {

        /// <summary>
        /// Shown by OnRecordResult when GetMultipleReviewKeys returns null, that is when no grid is
        /// found or no row is selected.
        /// </summary>
        private const string NOREVIEWMSG = "No reviews are selected in the grid.";
        /// <summary>
        /// Initializes a new instance of the CaseReviewRecordResultSearchApplet class
        /// </summary>
        public CaseReviewRecordResultSearchApplet()
        {
        }

        /// <summary>
        /// Session key built from this applet's instance ID. CasesPopup writes the source control
        /// ID under it, and PopupClosed reads it and then removes it.
        /// </summary>
        protected string SessionPopupSource
        {
            get { return this.VContext.InstanceId + "_SOURCE"; }
        }
        #region Applet Methods
        /// <summary>
        /// Initializes the view with the reviews assigned to the current user.
        /// </summary>
        /// <returns>Applet InitView operation result.</returns>
        public override Result InitView()
        {
            DBOperativeCollection searchCriteria = new DBOperativeCollection();
            // Matches reviews whose result code is a single space. The employee filter is added
            // only when the employee ID is something other than a single space; otherwise reviews
            // for every assignee match.
            searchCriteria.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.ReviewResult.Code", ComparisonOperator.Equal, " "));
            if (this.CurrentUser.Employee.EmployeeID != " ")
            {
                searchCriteria.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.AssignedTo.EmployeeID", ComparisonOperator.Equal, this.CurrentUser.Employee.EmployeeID.ToString()));
            }
            return base.InitView(true, this.PagePath + "/CaseReviewRecordResultSearch.ascx", searchCriteria);
        }

        /// <summary>
        /// Overload for a single case: adds a CaseKey match on key to the same filters and uses the
        /// base overload that takes two flags.
        /// </summary>
        public Result InitView(int key)
        {
            DBOperativeCollection searchCriteria = new DBOperativeCollection();
            searchCriteria.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.Case.CaseKey", ComparisonOperator.Equal, key));
            searchCriteria.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.ReviewResult.Code", ComparisonOperator.Equal, " "));
            if (this.CurrentUser.Employee.EmployeeID != " ")
            {
                searchCriteria.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.AssignedTo.EmployeeID", ComparisonOperator.Equal, this.CurrentUser.Employee.EmployeeID.ToString()));
            }
            return base.InitView(false, true, this.PagePath + "/CaseReviewRecordResultSearch.ascx", searchCriteria);
        }

        /// <summary>
        /// Performs a search.
        /// </summary>
        /// <returns>result - SUCCESS or FAILED depending on search result.</returns>
        public override Result PerformSearch()
        {
            Result result = Result.Success;

            // Create a search operative (such as IDOperativeByCommonID)
            DBOperativeCollection searchCriteria = new DBOperativeCollection();
            // These three terms are OR-ed and the group is AND-ed, so the search keeps rows where
            // the code is null, empty or a space (no result recorded).
            DBOperativeCollection notCollection = new DBOperativeCollection();
            notCollection.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.ReviewResult.Code", ComparisonOperator.IsNull));
            notCollection.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.ReviewResult.Code", ComparisonOperator.Equal, ""));
            notCollection.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Review.ReviewResult.Code", ComparisonOperator.Equal, " "));
            searchCriteria.Add(new IDOpNestCollection(notCollection, Concatinator.Or, Concatinator.And));

            // The base class runs the search with these where terms, and its result replaces the
            // Success set above.
            result = PerformSearchAddingWhereOps(searchCriteria);
            return result;
        }


        public Result OnGroupNamePopup()
        {
            Result result = Result.Success;

            // Finds the control whose ID contains ebGroupName and passes its current text to the
            // group popup, which reports back through OnGroupClosePopup.
            String nameEBControl = this.GetControlValueContaining("ebGroupName").ToString();

            result += this.CallChildApplet("Welririx.CDR.ApplicationGroupPopupApplet", new EventDelegate(this.OnGroupClosePopup), true, CDRProductFamily.CE, nameEBControl);
            return result;
        }

        /// <summary>
        /// Callback from the group popup. val[0] is expected to be the popup's GridState; anything
        /// else leaves the form untouched and returns Success.
        /// </summary>
        public Result OnGroupClosePopup(params object[] val)
        {
            Result result = Result.Success;
            if (val != null)
            {
                if (val.Length > 0)
                {
                    if (val[0] is GridState)
                    {
                        GridState gridstate = val[0] as GridState;

                        if (gridstate != null && gridstate.SelectedRows.Count > 0)
                        {
                            // When several rows are selected, each row is applied in turn, so the
                            // last row's key and name win.
                            foreach (GridState.GridRow row in gridstate.SelectedRows)
                            {
                                foreach (GridState.GridCell cell in row.Cells)
                                {
                                    if (cell.Column.ID != null)
                                    {
                                        if (cell.Column.Bind.CompareTo("ApplicationGroup.ApplicationGroupKey") == 0)
                                        {
                                            int APGKey = int.Parse(cell.Value.ToString());
                                            // A parsed key of 1 or less is not saved, so any
                                            // ApGroupKey already in state stays. For example, 7 is
                                            // saved and 1 is skipped.
                                            if (APGKey > 1)
                                            {
                                                this.SaveStateValue ("ApGroupKey", APGKey);
                                            }
                                        }
                                        else if (cell.Column.Bind.CompareTo("ApplicationGroup.ApplicationGroupName") == 0)
                                        {
                                            // The group name is written to the control identified
                                            // by VContext.SourceID.
                                            this.SetControlValue(this.VContext.SourceID, cell.Value.ToString());
                                        }
                                    }
                                } //End foreach(GridCell cell...
                            }//End foreach(Griw rows...
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Pass the selected(s) to the component grid applet. Write back to Search if 1 selection made
        /// </summary>
        /// <returns>Always successful</returns>
        public Result OnRecordResultFromGIS(ComponentList cl)
        {
            Result result = Result.Success;

            // An empty list opens nothing and returns Success.
            if (cl.Count > 0)
            {
                // Each component is cast to IReview to read its ReviewKey.
                IEnumerable<int> reviewKeys =
                    from x in cl
                    select ((IReview)x).ReviewKey;

                int[] selectedComponents = reviewKeys.ToArray();

                if (selectedComponents.Length > 1)
                {
                    // Neither branch registers a callback, so the grid is not refreshed when the
                    // child applet closes.
                    result += this.CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewRecordResultGroupApplet", null, selectedComponents);
                }
                else
                {
                    // With one component, the single applet receives cl[0].Key rather than the
                    // ReviewKey collected above.
                    result += this.CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet", null, cl[0].Key);
                }
            }

            return result;
        }

        /// <summary>
        /// On the normal Record Result form, the user can select 1 Component and click a button for normal Record Result. If the user selects multiple 
        /// components, pass the selected rows to a new form that deals with group selected.
        /// </summary>
        /// <returns></returns>
        public Result OnRecordResult()
        {
            Result result = Result.Success;

            // Null means the grid was not found or nothing is selected.
            int[] selectedComponents = GetMultipleReviewKeys();

            if (selectedComponents != null)
            {
                if (selectedComponents.Length == 1)
                {
                    // The results of CallChildApplet are discarded, so this method returns Success
                    // in every branch. Both applets report back to OnUpdateGrid.
                    this.CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet", new EventDelegate(this.OnUpdateGrid), selectedComponents[0]);
                }
                else
                {
                    this.CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewRecordResultGroupApplet", new EventDelegate(this.OnUpdateGrid), selectedComponents);
                }
            }
            else
            {
                this.OpenMessageBox(NOREVIEWMSG);
            }

            return result;
        }

        /// <summary>
        /// Callback from the record-result applets. vals[0] is cast to bool, and only true triggers
        /// a refresh; false or an empty array returns Success without touching the grid.
        /// </summary>
        public Result OnUpdateGrid(params object[] vals)
        {
            Result result = Result.Success;
            if (vals.Length > 0)
            {
                if ((bool)vals[0] == true)
                {
                    // Rerunning the search drops rows whose result code no longer matches.
                    // Clearing the selection afterwards keeps the old keys from being sent again.
                    result = this.PerformSearch();
                    // Find the grid control.
                    if (result.IsSuccess)
                    {
                        // Here the grid is found by an ID containing gCaseReviews, while
                        // GetMultipleReviewKeys reads the grid name stored under EditBoxGridName.
                        GridState grid = (GridState)this.GetControlValContaining("gCaseReviews");
                        if (grid != null)
                        {
                            result = grid.ClearSelections();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one review key per selected row, in selection order. For example, three selected
        /// rows with keys 12, 40 and 41 give {12, 40, 41}. Returns null when no grid name is
        /// stored, no grid state exists or no row is selected.
        /// </summary>
        private int[] GetMultipleReviewKeys()
        {
            int[] selectedRows = null;
            int i = 0;
            string gridName = this.VContext.ControlValues[SearchApplet.EditBoxGridName] as string;
            if (gridName != null)
            {
                GridState grid = this.GetControlValue(gridName) as GridState;
                if (grid != null)
                {
                    if (grid.SelectedRows.Count > 0)
                    {
                        // The array is sized to the selected count. A row with no cell bound to
                        // Review.ReviewKey does not advance i, so the last slot stays 0.
                        selectedRows = new int[grid.SelectedRows.Count];
                        foreach (GridState.GridRow row in grid.SelectedRows)
                        {
                            foreach (GridState.GridCell cell in row.Cells)
                            {
                                if (cell.Column.ID != null)
                                {
                                    if (cell.Column.Bind.CompareTo("Review.ReviewKey") == 0)
                                    {
                                        selectedRows[i] = int.Parse(cell.Value.ToString());
                                        i++;
                                        break; //out of foreach(... Remember, only 1 Review Key expected here.
                                    }
                                }
                            } //End foreach(GridCell cell...
                        } //End foreach(Griw rows...
                    }
                }
            }
            return selectedRows;
        }

        public Result CasesPopup()
        {
            Result result = Result.Success;

            // The popup receives a single argument, true.
            object[] popupArgs = new object[1];
            popupArgs[0] = true;
            // Save the actual source ControlID before calling the popup
            this.VContext.Session[this.SessionPopupSource] = this.VContext.SourceID;
            // Call the code enforcement popup applet
            result = this.CallChildApplet("Welririx.CDR.CodeEnforcement.CodeEnforcementPopupApplet", new EventDelegate(this.PopupClosed), popupArgs);
            return result;
        }

        /// <summary>
        /// Callback from the code enforcement popup. It acts only when info[0] is a GridState and
        /// CasesPopup stored a source ID in the session; otherwise it returns Success.
        /// </summary>
        public Result PopupClosed(params object[] info)
        {
            if (info != null
                && info.Length > 0
                && info[0] is Welririx.UI.Web.Controls.GridState
                && this.VContext.Session[this.SessionPopupSource] != null)
            {
                string targetControl = (string)this.VContext.Session[this.SessionPopupSource];

                // The entry is removed before SelectedKey is checked, so it is cleared even when
                // nothing was chosen. A later close without a new CasesPopup call then does
                // nothing.
                this.VContext.Session.Remove(this.SessionPopupSource);

                Welririx.UI.Web.Controls.GridState gridState = info[0] as Welririx.UI.Web.Controls.GridState;
                // Get source control ID value from the grid state and set back to the control
                if (gridState.SelectedKey != null)
                {
                    // The selected key is converted to a string, and the result of SetControlValue
                    // is returned in place of Success.
                    return this.SetControlValue(targetControl, Welririx.Core.Converter.CastToString(gridState.SelectedKey));
                }
            }
            return Welririx.Core.Result.Success;
        }
        #endregion
    }
}
