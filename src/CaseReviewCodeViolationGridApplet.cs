/*
 * Shows the code violations of a case review in a grid. The review is loaded into CompList under
 * the ID "Review", and the grid's add, update and delete rights are set from the user's access
 * paths. SetDefaultValues registers the review and creates the grid-name list; InitView or
 * InitViewEx load the review by key, and InitialLoad then reads it to build the access paths and
 * record the grid's client ID. The grid-name list is carried between requests through
 * SaveStateSettings and RetrieveStateSettings and removed in CleanUpStateSettings.
 * OnCaseCVTypePopup parks the source control ID in session so that PopupClosed can write the
 * chosen key back, and ReloadCodeViolGrid reloads the review before refreshing the grid.
 */
using System;
using System.Collections;

using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;


using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.CDR.CodeEnforcement
{
	public class CaseReviewCodeViolationGridApplet : ContainedVisualApplet
	{
        public struct ResultCodesApplet
        {
            public static long NULLCodeViolation;
        }

        /// <summary>
        /// Result codes raised by this applet; GridStateIsNull is the one SetAccessOnGridState uses
        /// when it is handed no grid state.
        /// </summary>
        public enum CustomResultCodes
        {
            GridStateIsNull,
            ComponentFromCompListIsNull
        }
        #region Constants
        /// <summary>
        /// CompList ID under which SetDefaultValues registers the review and under which every
        /// other method looks it up.
        /// </summary>
        private const string m_CaseReview = "Review";
        /// <summary>
        /// Action flags for GetGridCellData: the add flag picks the grid's added rows, and any
        /// other value picks its updated rows.
        /// </summary>
        private const int m_nActionAdd = 1;
        private const int m_nActionUpd = 2;
        /// <summary>
        /// State key under which the grid-name list is saved, read back and cleared.
        /// </summary>
        private const string m_GridNames = "GridNames";
        #endregion

        #region members

        /// <summary>
        /// Client IDs of the grids found on the page, filled by InitViewEx and InitialLoad and
        /// searched by suffix in GetGridID.
        /// </summary>
        private ArrayList m_GridNamesList;        

        #endregion

        #region properties
        protected override string PageUrl { get { return PagePath + "/CaseReviewCodeViolationGrid.ascx"; } }
        
        /// <summary>
        /// Session key scoped to this applet instance, so that two open instances do not overwrite
        /// each other's popup source.
        /// </summary>
        protected string SessionPopupSource { get { return VContext.InstanceId + "_SOURCE"; } }
        #endregion

        protected override Result SetDefaultValues()
        {
            Result rsltDefaults = base.SetDefaultValues();
            // The list is created before the base result is checked, so it exists even when base
            // setup fails.
            m_GridNamesList = new ArrayList();
            
            if (rsltDefaults.IsSuccess)
            {                
                CompList.Add("Welririx.CDR.CodeEnforcement.Review", m_CaseReview);
                
            }
           
            return rsltDefaults;
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();

            ClearStateValue(m_GridNames);
        }
        protected override Result RetrieveStateSettings()
        {
            Result result = base.RetrieveStateSettings();
            
            // If no value was saved under this key, the list becomes null and the null checks
            // before each Add skip recording grid names.
            m_GridNamesList = (ArrayList)GetStateValue(m_GridNames);

            return result;
        }
        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);

            SaveStateValue(m_GridNames, m_GridNamesList);
        }
        
        public override Result InitView(object key)
        {
            Result result = Result.Success;

            result = base.InitView(key);

            // Only integer keys trigger a load; any other key returns the base result unchanged.
            if (result.IsSuccess && key != null && key is int)
            {
               
                // A key of 0 or 1 skips loading, e.g. InitView(1) returns the base result and
                // leaves the review as it was.
                if ((int)key > 1)
                {
                    IReview rev = (IReview)CompList.GetByID(m_CaseReview);

                    rev.Clear();
                    
                    // Load the Review object
                    rev.ReviewKey = (int)key;
                    // The violations collection gets the same key so it loads with the review;
                    // InitViewEx does not set this.
                    rev.ReviewCodeViolations.ReviewKey = (int)key;
                    result = rev.LoadByKey();

                }

               
            }

            return result;
        }

        public override Result InitViewEx(object key, UserControlContainer ucc)
        {
            Result result = Result.Success;

            result = base.InitViewEx(key, ucc);

            if(result.IsSuccess)
            {
               

                // Loop through the Controls in the grouping and add the Grid name into a list.                
                if (ucc.Controls.Count > 0)
                {
                    // Only two levels are walked, the container's children and their children, so
                    // a grid nested deeper is not recorded.
                    foreach (System.Web.UI.Control ctrl in ucc.Controls)
                    {
                        foreach (System.Web.UI.Control innerCtrl in ctrl.Controls)
                        {
                            if (innerCtrl != null)
                            {
                                Grid grid = innerCtrl as Grid;

                                if (grid != null && m_GridNamesList != null && grid.ClientID.Length > 0)
                                {
                                    m_GridNamesList.Add(grid.ClientID.ToString());
                                }
                            }
                        }
                    }
                }


                // Load the Review object
                if (key != null && key is int)
                {
                    if ((int)key > 1)
                    {
                        IReview rev = (IReview)CompList.GetByID(m_CaseReview);

                        rev.Clear();
                        
                        rev.ReviewKey = (int)key;
                        result = rev.LoadByKey();
                    }
                }
            }

            return result;
        }

        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result = base.InitialLoad();

            // retrieve Review object from components list	
            IReview rev = (IReview)CompList.GetByID(m_CaseReview);

            // The grid is found by its plain ID here, while ReloadCodeViolGrid reads its state
            // through the decorated name.
            Grid grid = (Grid)FindControl("gReviewCodeViolations");

            string appletId = ParentDelegate.AppletID;

            if (grid != null && rev != null)
            {
                // Both lookups dereference the review's case and review type, so the review must
                // already be loaded by InitView or InitViewEx.
                string sCaseType = rev.Case.CaseType.CaseType;
                string sReviewType = rev.ReviewType.Code;

                // Construct the AccessPath
                string sAccPath = "", sAccCodePath = "";
                bool canAdd = false, canUpdate = false, canDelete = false;


                // The applet ID is upper-cased, so the match ignores case; if neither name occurs,
                // both paths stay empty and the rights are checked against the bare action names.
                if (appletId.ToUpper().IndexOf("CASEREVIEWRECORDRESULT") != -1)
                {

                    sAccPath = "CDR/Code Enforcement/Case Types/" + sCaseType + "/Review/" + sReviewType + "/Record Review Results/View Code Violations/View Code Violations/";

                    sAccCodePath = "CDR/Code Enforcement/Status Codes/Review/Record Review Results/View Code Violations/View Code Violations/";

                }
                else if (appletId.ToUpper().IndexOf("CASEREVIEWVIEWER") != -1)
                {

                    sAccPath = "CDR/Code Enforcement/Case Types/" + sCaseType + "/Review/" + sReviewType + "/View Review/View Code Violations/View Code Violations/";
                    sAccCodePath = "CDR/Code Enforcement/Status Codes/Review/View Review/View Code Violations/View Code Violations/";

                }


                // Append the case info status code to the status code access paths.
                canAdd = CurrentUser.HaveAccRight(sAccPath + "Add", sAccCodePath + "Add" + rev.Case.CaseInfoStatus.Code);
                // Each check pairs a case-type path with a status-code path; with a status code X,
                // the update check uses the status path ending in UpdateX.
                canUpdate = CurrentUser.HaveAccRight(sAccPath + "Update", sAccCodePath + "Update" + rev.Case.CaseInfoStatus.Code);
                canDelete = CurrentUser.HaveAccRight(sAccPath + "Delete", sAccCodePath + "Delete" + rev.Case.CaseInfoStatus.Code);


                // Call the SetAccessOnGridState method to set the AccessRights on the Grids/Detail Grids
                SetAccessOnGridState(grid.State, canAdd, canUpdate, canDelete);


                // The grid's client ID is added on every initial load, so the same name can appear
                // more than once in the list.
                if (m_GridNamesList != null && grid.ClientID.Length > 0)
                {
                    m_GridNamesList.Add(grid.ClientID.ToString());
                }
            }
            return result;
        }


        /// <summary>
        /// Adds no checks of its own and returns the base validation result.
        /// </summary>
        public override Result OnValidate()
        {
            Result result = Result.Success;


            result = base.OnValidate();



            return result;

        }

        public Result OnCaseCVTypePopup()
        {
            Result result = Result.Success;

            IReview rev = (IReview)CompList.GetByID(m_CaseReview);

            if (rev != null)
            {
                // save the current GUI (owner) AppInstanceID to session
                VContext.Session[SessionPopupSource] = VContext.SourceID;

                // Opens the violation type popup for the review's case type; PopupClosed is the
                // callback that receives its result.
                result = base.CallChildApplet("Welririx.CDR.CodeEnforcement.CaseCodeViolationTypePopupApplet", PopupClosed, true, "Case", rev.Case.CaseType.CaseTypeKey);
            }
            else
            {
                OpenMessageBox("Unable to load Review component.");
            }

            return result;
        }

        /// <summary>
        /// Called when the CaseCodeViolationType popup closes; writes the selected key back to the source control.
        /// </summary>
        /// <param name="info">The values returned by the popup.</param>
        public Result PopupClosed(params object[] info)
        {
            // Acts only when the popup returned a GridState and a source control was saved;
            // otherwise it returns success without writing.
            if (info != null && info.Length > 0 && info[0] is GridState && VContext.Session[SessionPopupSource] != null)
            {
                string sSource = (string)VContext.Session[SessionPopupSource];
                // The session entry is removed before the value is written, so a second close
                // cannot write to the same control again.
                VContext.Session.Remove(SessionPopupSource);

                GridState gridState = info[0] as GridState;

                if (gridState.SelectedKey != null)
                {
                    // The selected key is converted to a string and set as the value of the
                    // control that opened the popup.
                    return SetControlValue(sSource, Converter.CastToString(gridState.SelectedKey));
                }
            }

            return Result.Success;
        }

        /// <summary>
        /// Get grid cell value stored in GridState from Set CaseInspectionType Grid by its name and grid action,
        /// grid 1-add; 2-update, the grid action name is set by navigation bar button
        /// </summary>
        /// <param name="sBind">column name that holds the cell value</param>
        /// <param name="sGridName"></param>
        /// <param name="nActionFlag"></param>
        /// <returns></returns>
        private string GetGridCellData(string sBind, string sGridName, int nActionFlag)
        {
            string retVal = "";
            string sGridStateName = "";

            if (sGridName != null && sGridName.Length > 0)
            {
                // Resolves the short grid name to a full client ID through the recorded list
                // before reading that control's GridState.
                sGridStateName = GetGridID(sGridName);

                if (sGridStateName != null)
                {
                    GridState gridState = GetControlValue(sGridStateName) as GridState;

                    if (gridState != null)
                    {
                        GridState.GridRowCollection rows = null;

                        if (nActionFlag == m_nActionAdd)
                        {
                            rows = gridState.AddedRows;
                        }
                        else
                        {
                            rows = gridState.UpdatedRows;
                        }

                        // A cell is read only when exactly one row was added or updated; zero or
                        // several rows give an empty string.
                        if (rows.Count == 1)
                        {
                            foreach (GridState.GridCell cell in rows[0].Cells)
                            {
                                // Matches the column by its Bind name and takes the first matching
                                // cell.
                                if (cell.Column.ID != null && cell.Column.Bind.CompareTo(sBind) == 0)
                                {
                                    retVal = cell.Value.ToString();
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets the Grid ID.
        /// </summary>
        /// <param name="sGridID">The s grid ID.</param>
        /// <returns>Grid ID</returns>
        private string GetGridID(string sGridID)
        {
            string retVal = "";

            // Returns the first name ending with the given ID; with no match it returns the last
            // name in the list, and with an empty list it returns an empty string.
            foreach (object obj in m_GridNamesList)
            {
                retVal = (string)obj;
                if (retVal.EndsWith(sGridID))
                {
                    break;
                }
            }

            return retVal;
        }       

        /// <summary>
        /// Sets the GridState access rights.
        /// </summary>
        /// <param name="gridState">State of the grid.</param>
        /// <param name="CanAdd">if set to <c>true</c> [can add].</param>
        /// <param name="CanEdit">if set to <c>true</c> [can edit].</param>
        /// <param name="CanDelete">if set to <c>true</c> [can delete].</param>
        private Result SetAccessOnGridState(GridState gridState, bool CanAdd, bool CanEdit, bool CanDelete)
        {
            Result rsltSetAccess = Result.Success;

            // All three flags are written to the same grid state, so rights granted on a previous
            // load are replaced.
            if (gridState != null)
            {
                gridState.CanAdd = CanAdd;
                gridState.CanDelete = CanDelete;
                gridState.CanEdit = CanEdit;               
                
            }
            else
            {
                // A missing grid state is reported as an error result rather than thrown.
                rsltSetAccess = new Result(this, (int)CustomResultCodes.GridStateIsNull, ResultSeverity.Error,"GridState was null in SetAccessOnGridState()");
            }
            return rsltSetAccess;
        }

        #region Command Capable Methods

        /// <summary>
        /// Reloads the Code Violation Grid.
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <returns></returns>
        public Result ReloadCodeViolGrid(params object[] keys)
        {
            Result appletResult = Result.Success;

            // The grid's state is read through its decorated name; if none is found, nothing is
            // refreshed and success is returned.
            GridState grdCodeViolationsState = GetControlValue(GetDecoratedName("gReviewCodeViolations")) as GridState;

            if (grdCodeViolationsState != null)
            {
                appletResult = RefreshGrids(grdCodeViolationsState);
            }

            return appletResult;
        }

        #endregion

        /// <summary>
        /// Refreshes the grids.
        /// </summary>
        /// <param name="grdCodeViolationsState">The GridState instance containing Review Code Violations Grid information.</param>
        /// <returns></returns>
        private Result RefreshGrids(GridState grdCodeViolationsState)
        {
            Result rsltRefreshGrids = Result.Success;

            // The review is reloaded first, so the grid refresh that follows sees current data.
            rsltRefreshGrids += RefreshComplist();

            // The grid is refreshed only if the reload succeeded.
            if (rsltRefreshGrids.IsSuccess)
            {
                rsltRefreshGrids += grdCodeViolationsState.Refresh(true);
            }

            return rsltRefreshGrids;
        }


        /// <summary>
        /// Refreshes the review kept in CompList, whose code violations the grid shows.
        /// </summary>
        /// <returns></returns>
        private Result RefreshComplist()
        {
            Result rsltRefreshComplist = Result.Success;

            IReview rev = (IReview)CompList.GetByID(m_CaseReview);

            if(rev != null)
            { 
            
                // A review key of 0 or 1 leaves the review untouched and returns success.
                if(rev.ReviewKey > 1 )
                {

                    // The key is copied before Clear and written back afterwards, so LoadByKey
                    // reloads the same review.
                    int nReviewKey = rev.ReviewKey;

                    rsltRefreshComplist += rev.Clear();
                    if(rsltRefreshComplist.IsSuccess)
                    {
                        rev.ReviewKey = nReviewKey;
                        rsltRefreshComplist += rev.LoadByKey();
                    }
                }
            }
            else
            {
                // A missing review component is reported as an error result.
                rsltRefreshComplist += new Result(ResultCodesApplet.NULLCodeViolation, ResultSeverity.Error, "Unable to retrive Code Violation object from the complist in RefreshComplist()");
            }
            return rsltRefreshComplist;
        }      
	}
}
