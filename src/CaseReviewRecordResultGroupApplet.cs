/*
 * Records one review result across a group of case reviews at once and manages the open code
 * violations on their cases. InitView loads each requested review into a shared review collection
 * and opens the group page. On that page, InitialLoad fills the violation list and sets the save
 * button from the user's access. OnRecordResultSave applies the single entered "Review" to every
 * review in the collection, or first routes to a reschedule or compliance page whose okay handlers
 * finish the recording. Components are shared through CompList IDs and state values (current page,
 * cached case keys, violation flag, Updated flag), and status changes to violations run in one
 * transaction before each affected case's state is advanced.
 */
using System;
using System.Collections;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.AccessControl;
using Welririx.CDR;


namespace Welririx.CDR.CodeEnforcement
{
    /// <summary>
    ///     Business layer for CaseReviewRecordResultGroup Applet
    /// </summary>
    public class CaseReviewRecordResultGroupApplet : ChildVisualApplet
    {
        /// <summary>
        /// Numeric codes carried by the error Results this class builds: NOTBEGINTransaction when
        /// UpdateCodeViolationStatus cannot begin its transaction, FAILEDOperation and
        /// UNABLEToReadResource from DisplayMessage.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static long NOTBEGINTransaction = 0;
            public static long FAILEDOperation = 1;
            public static long UNABLEToReadResource = 2;
        }
        #region Constants
        /// <summary>
        /// Component type names passed to NewComponent or ServerApplication.NewComponent to create
        /// the business objects this applet works with.
        /// </summary>
        private const string REVIEWCOLLECTIONMONIKER = "Welririx.CDR.CodeEnforcement.ReviewCollection";
        private const string REVIEWMONIKER = "Welririx.CDR.CodeEnforcement.Review";
        private const string REVIEWCODEVIOLATIONMONIKER = "Welririx.CDR.CodeEnforcement.ViolatedCode";
        private const string REVIEWCODEVIOLATIONCOLLECTIONMONIKER = "Welririx.CDR.CodeEnforcement.ViolatedCodeCollection";
        /// <summary>
        /// CompList IDs under which SetDefaultValues registers components; every later GetByID must
        /// use the same string or it gets null and the handler skips its work. "Review" also
        /// appears as a path element in the access checks.
        /// </summary>
        private const string m_CASEREVIEWS = "Reviews";
        private const string m_CASEREVIEW = "Review";
        private const string m_CASEREREVIEW = "ReReview";
        private const string m_CASECOMPLIANCEINFO = "ViolatedCode";
        /// <summary>
        /// Keys of values kept in applet state across requests; CleanUpStateSettings clears all
        /// four.
        /// </summary>
        private const string M_SVARRCASEKEYS = "ArrCaseKeys";
        private const string M_SVCURRENTPAGE = "CurrentPage";
        private const string M_SVISVIOLATION = "IsViolation";
        private const string m_CASEREVIEWCODEVIOLATIONINFO = "ViolatedCodes";
        /// <summary>
        /// State flag that becomes true once any result or violation status has been saved; cancel
        /// and close pass it back to the caller so it knows whether data changed.
        /// </summary>
        private const string UPDATED = "Updated";

        #endregion Constants

        #region Public

        #region Public Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public CaseReviewRecordResultGroupApplet() : base() {}

        #endregion Public Constructors

        #endregion Public Delegates and Events

        #region Protected

        #region Protected Properties

        /// <summary>
        /// Session key scoped to this applet instance; for instance id 7 the key is "7_SOURCE". It
        /// holds the id of the control that opened the result code popup until PopupClosed consumes
        /// it.
        /// </summary>
        protected string SessionPopupSource
        {
            get
            {
                return "" + VContext.InstanceId + "_SOURCE";
            }
        }

        /// <summary>
        /// Unboxes the stored value, so LoadCodeViolationCollection must have saved it before
        /// InitialLoad reads it; that method sets it to false first, so it has a value even when
        /// loading fails.
        /// </summary>
        private bool DisplayViolations
        {
            get
            {
                return (bool)GetStateValue(M_SVISVIOLATION);
            }
            set
            {
                SaveStateValue(M_SVISVIOLATION, value);
            }
        }

        #endregion Protected Properties

        #region Protected Constructors

        #endregion Protected Constructors

        #region Protected Methods

        protected override Result RetrieveStateSettings()
        {
            return base.RetrieveStateSettings();
        }

        /// <summary>
        /// Clears every state value this class saves and the popup session entry, so a later open
        /// of the applet starts without stale page names, case keys or flags.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();

            ClearStateValue(M_SVISVIOLATION);
            ClearStateValue(M_SVCURRENTPAGE);
            ClearStateValue(M_SVARRCASEKEYS);
            ClearStateValue(UPDATED);
            VContext.Session.Remove(SessionPopupSource);
        }

        /// <summary>
        /// Sends a client command that disables or enables the nbSave button inside the
        /// nbReviewResults button bar; true disables it.
        /// </summary>
        private Result DisableSaveButton(bool Disable)
        {
            Result res = Result.Success;

            string result = (string)GetControlValueContaining("ebRevResult");

            res += Page.AddCommand(new CmdSetInternalButtonDisabled("nbReviewResults", "nbSave", Disable));

            return res;
        }

        /// <summary>
        /// Registers empty components in CompList after the base defaults succeed. Each handler
        /// later fetches them by ID and does nothing if one is missing, so a failed creation here
        /// silently disables the matching feature.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result res = Result.Success;
            res += base.SetDefaultValues();

            if (res.IsSuccess)
            {
                // Seeds the Updated flag so OnCancelClick and CloseGroupView can unbox it even
                // when nothing was saved.
                SaveStateValue(UPDATED, false);

                //CaseReReview
                IReview reReview  = ServerApplication.NewComponent(
								REVIEWMONIKER, null, CurrentUser) as IReview;
						if (reReview != null)
						{
							CompList.Add(reReview, m_CASEREREVIEW);	
						}

                // Single violation record filled on the compliance info page and passed to
                // RecordReviewResult by OnComplyOkay.
                IViolatedCode violateCode = ServerApplication.NewComponent(
                                REVIEWCODEVIOLATIONMONIKER, null, CurrentUser) as IViolatedCode;
                if (violateCode != null)
                {
                    CompList.Add(violateCode, m_CASECOMPLIANCEINFO);
                }

                // Collection bound to the violation grid; LoadCodeViolationCollection clears and
                // refills it.
                IViolatedCodeCollection violateCodes = ServerApplication.NewComponent(
                                        REVIEWCODEVIOLATIONCOLLECTIONMONIKER, null, CurrentUser) as IViolatedCodeCollection;
                if (violateCodes != null)
                {
                    CompList.Add(violateCodes, m_CASEREVIEWCODEVIOLATIONINFO);
                }

                // Receives one loaded review per key in InitView; every save handler iterates it.
                IReviewCollection reviews = NewComponent(REVIEWCOLLECTIONMONIKER) as IReviewCollection;
                if (reviews != null)
                {
                    CompList.Add(reviews, m_CASEREVIEWS);
                }

                // Holds the result values entered on the group page; it is the source whose result
                // is applied to each review in the collection.
                IReview review = NewComponent(REVIEWMONIKER) as IReview;
                if (review != null)
                {
				    CompList.Add(review, m_CASEREVIEW);	
                }
            }
            return res;
        }

        /// <summary>
        /// Converts each key with Converter.CastToInt and delegates to the int[] overload.
        /// </summary>
        public Result InitView(object[] ReviewKeys)
        {
            System.Collections.Generic.IList<int> intReviewKeys = new System.Collections.Generic.List<int>();
            foreach (object reviewKey in ReviewKeys)
            {
                intReviewKeys.Add(Converter.CastToInt(reviewKey));
            }
            return InitView(intReviewKeys.ToArray());
        }

        /// <summary>
        /// Loads every key into a new review and adds it to the shared collection, then opens the
        /// group page only if all loads worked. For keys {101, 102} where 102 has no data, review
        /// 101 is added, the LoadFailedMSG text formatted with 102 is shown, and no window opens.
        /// </summary>
        public Result InitView(int[] ReviewKeys)
        {
            Result res1 = Result.Success;

            try
            {
                IReviewCollection reviewInfos = CompList.GetByID(m_CASEREVIEWS) as IReviewCollection;
                IReview review = CompList.GetByID(m_CASEREVIEW) as IReview;

                // valid key to open view
                bool valid = true;

                // Get all review data into collection
                if (reviewInfos != null && review != null)
                {
                    for (int i = 0; i < ReviewKeys.Length; i++)
                    {
                        IReview CaseReview = NewComponent(REVIEWMONIKER) as IReview;
                        if (CaseReview != null)
                        {
                            CaseReview.ReviewKey = ReviewKeys[i];
                            res1 += CaseReview.LoadByKey();

                            // A no-data result counts as a failure here, so a key that loads
                            // nothing stops the group from opening.
                            if (!res1.IsSuccess || res1.IsNoDataFound)
                            {
                                string err = NullDefault.StringDefault;
                                res1 += ServerApplication.Strings.LoadLocalString(ref err, this, "LoadFailedMSG");

                                if (!res1.IsSuccess)
                                {
                                    // If even the message text cannot be loaded, the loop moves
                                    // on, but res1 now holds the failure, so the window is not
                                    // opened.
                                    continue;
                                }

                                err = String.Format(err, ReviewKeys[i].ToString());

                                OpenMessageBox(err, CmdShowMessageBox.MessageBoxType.Stop);
                                valid = false;
                                break;
                            }

                            reviewInfos.Add(CaseReview);
                        }
                    }

                    // Both checks are needed: res1 can stay successful after a no-data break,
                    // where only valid is false.
                    if (res1.IsSuccess)
                    {
                        if (valid)
                        {
                            // InitialLoad compares against this page name to know it is loading
                            // the group page.
                            SaveStateValue(M_SVCURRENTPAGE, "CaseReviewRecordResultGroup.aspx");

                            res1 = OpenWindow(PagePath + "/CaseReviewRecordResultGroup.aspx", 800, 514);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown in an error box; the method still returns whatever res1
                // held before the throw.
                OpenErrorBox(ex);
            }

            return res1;
        }

        /// <summary>
        /// Enables save if the user may record results for at least one review. disable starts true
        /// and is ANDed with "not permitted" per review. Two reviews, first denied and second
        /// allowed: true &amp; true = true, then true &amp; false = false, so the button is
        /// enabled. An empty collection leaves it disabled. Always returns success.
        /// </summary>
        private Result SetAccessFromReviewType()
        {
            Result res1 = Result.Success;

            IReviewCollection reviewInfos = CompList.GetByID(m_CASEREVIEWS) as IReviewCollection;
            if (reviewInfos != null)
            {
                bool disable = true;
                foreach (IReview rv in reviewInfos)
                {
                    string caseType = rv.ReviewType.CaseType.CaseType;
                    string reviewType = rv.ReviewType.Code;

                    // Permission needs both the record right for the case type and review type and
                    // the view right for the case's current status code.
                    disable &= !(CurrentUser.HasAccess(new String[]{
                                                                      "CDR", "Code Enforcement",
											                          "Case Types", caseType, m_CASEREVIEW,
											                          reviewType, "Record Review Results", "Record Review Results"}) &&
                                CurrentUser.HasAccess(new string[]{
                                                                     "CDR", "Code Enforcement", "Status Codes",
                                                                     m_CASEREVIEW, "Record Review Results", "View",
                                                                     "Status", rv.Case.CaseInfoStatus.Code}));
                }

                DisableSaveButton(disable);
            }
            return res1;
        }

        /// <summary>
        /// Only on the group page does it switch validation mode, load violations and pick the
        /// violation view; the save button access is set on every load.
        /// </summary>
        protected override Result InitialLoad()

        {
            Result res1 = Result.Success;
            string pageName = "";
            pageName = (string)GetStateValue(M_SVCURRENTPAGE);
            // The cached page name changes when the reschedule or compliance modal opens, so those
            // pages skip the violation load.
            if (pageName.Length > 0 && pageName.CompareTo("CaseReviewRecordResultGroup.aspx") == 0)
            {
                PageValidationMode = PageValidationMode.To;
                res1 += LoadCodeViolationCollection();

                if (res1.IsSuccess)
                {
                    if (DisplayViolations)
                    {
                        CmdSwapView swapCmd;
                        // Replaces the uccSwap placeholder with the grid of open violations, or
                        // with the empty control when the list has none.
                        SwapView("uccSwap", PagePath + "/CaseReviewRecordResultCodeViolationGrid.ascx", out swapCmd);
                    }
                    else
                    {
                        CmdSwapView swapCmd;
                        SwapView("uccSwap", PagePath + "/NoCaseReviewCodeViolationGrid.ascx", out swapCmd);
                    }
                }
            }

            res1 += SetAccessFromReviewType();

            return res1;
        }

        /// <summary>
        /// Opens the result code popup seeded with the code currently in the control whose id
        /// contains ebRevResult, together with all loaded reviews. The source control id goes into
        /// session first because PopupClosed needs it to know where to write the chosen code.
        /// </summary>
        public Result OnResultCodePopup()
        {
            Result res1 = Result.Success;

            IReviewCollection reviewInfos = CompList.GetByID(m_CASEREVIEWS) as IReviewCollection;
            IReviewResult currentResult = ServerApplication.NewComponent(
            "Welririx.CDR.CodeEnforcement.ReviewResult", null, CurrentUser) as IReviewResult;
            if (currentResult != null)
            {
                currentResult.Code = GetControlValueContaining("ebRevResult") as string;
            }
            
            VContext.Session[SessionPopupSource] = VContext.SourceID;
            res1 = CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewResultCodePopupApplet",
                                      new EventDelegate(PopupClosed), currentResult, reviewInfos);

            return res1;
        }

        /// <summary>
        /// Applies the entered result to every loaded review after page validation. Reschedule and
        /// some comply results leave to a modal page and save nothing here; otherwise each review
        /// is filtered and access-checked, recorded, and the group view closes when recording
        /// succeeded.
        /// </summary>
        public Result OnRecordResultSave()
        {
            Result res1 = Result.Success;
            // validate page controls
            if (ValidatePageControls())
            {
                System.Collections.Generic.HashSet<string> unAuthorizedList = new System.Collections.Generic.HashSet<string>();
                bool unAuthorized = false;
                bool pendingInspections = false;

                IReviewCollection reviewInfos = CompList.GetByID(m_CASEREVIEWS) as IReviewCollection;
                IReview review = CompList.GetByID(m_CASEREVIEW) as IReview;
                if (reviewInfos != null && review != null)
                {
                    // update the user 
                    foreach (IReview rv in reviewInfos)
                    {
                        //Set the user to the current user if not specified while recording results
                        if (String.IsNullOrWhiteSpace(review.ResultBy.EmployeeID))
                        {
                            rv.ResultBy.EmployeeID = CurrentUser.Employee.EmployeeID;
                        }
                    }

                    // An empty or single-space code counts as no selection: nothing is saved and
                    // success is returned without closing.
                    if (review.ReviewResult.Code.Length > 0 && review.ReviewResult.Code.CompareTo(" ") != 0)
                    {

                        // Reschedule records nothing yet; OnReReviewOkay finishes once the modal
                        // is confirmed. The page name is saved so InitialLoad skips the violation
                        // view for the modal.
                        if (review.ReviewResult.ResultAction == CaseReviewResultAction.Reschedule)
                        {
                            res1 = OpenModalWindow(PagePath + "/CaseReReview.aspx", 500, 636, "Reschedule Review");
                            SaveStateValue(M_SVCURRENTPAGE, "CaseReReview.aspx");
                            return res1;
                        }

                        // Comply sends the user to the compliance page only when some review still
                        // has open violations and the result has no automatic compliance status;
                        // otherwise recording goes on directly below.
                        if (review.ReviewResult.ResultAction == CaseReviewResultAction.Comply)
                        {
                            foreach (IReview rv in reviewInfos)
                            {
                                if (rv.GetOpenCodeViolationCount() > 0)
                                {
                                    pendingInspections = true;
                                    break;
                                }
                            }

                            if (pendingInspections)
                            {
                                if (review.ReviewResult.AutoComplianceCodeViolationStatus.Code.Length == 0 || 
                                    review.ReviewResult.AutoComplianceCodeViolationStatus.Code.CompareTo(" ") == 0)
                                {
                                    res1 = OpenModalWindow(PagePath + "/CaseReviewComplianceInfo.aspx", 500, 336, "Resolve Information");
                                    SaveStateValue(M_SVCURRENTPAGE, "CaseReviewComplianceInfo.aspx");
                                    return res1;
                                }
                            }
                        }

                        // Each review must pass the result code filter for its review type and the
                        // access check. Denied reviews are collected and skipped, and the first
                        // failing RecordReviewResult stops the loop, leaving later reviews
                        // unrecorded.
                        string invalidReviews = "";
                        foreach (IReview rv in reviewInfos)
                        {
                            rv.ProcessCollectionsRecursively = true;

                            if (CDRUtils.ValidateFilterCode(CDRProductFamily.CodeEnforcement,
                                                        CDRFilterCodeGroupType.ReviewTypeResult,
                                                        rv.ReviewType.ReviewTypeKey, review.ReviewResult.Code,
                                                        CurrentUser))
                            {
                                // Validate user has access to do the User Security - Record CEM Review Results
                                // security For TPTEST-19722

                                string caseType = rv.ReviewType.CaseType.CaseType;
                                string reviewType = rv.ReviewType.Code;

                                bool CaseTypeAccess = (CurrentUser.HasAccess(new String[]{
                                                                                            "CDR", "Code Enforcement", "Case Types", caseType, m_CASEREVIEW, 
                                                                                            reviewType, "Record Review Results", "Record Review Results"}) &&
                                                       (CurrentUser.HasAccess(new string[]{"CDR", "Code Enforcement", "Status Codes", m_CASEREVIEW,
                                                                                    "Record Review Results", "View", "Status",
                                                                                    rv.Case.CaseInfoStatus.Code})));

                                if (CaseTypeAccess == false)
                                {
                                    // A HashSet keeps each review key once in the message.
                                    unAuthorizedList.Add(rv.ReviewKey.ToString());
                                    unAuthorized = true;
                                    continue;
                                }

                                res1 = rv.RecordReviewResult(review, null, null, false, false);
                                if (!res1.IsSuccess)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                invalidReviews += "Review#" + " " + rv.ReviewKey + "\n";
                            }
                        }

                        // Lists the denied keys joined by commas, e.g. "101, 205", in the
                        // localized access message.
                        if (unAuthorized)
                        {
                            string[] strArray = new string[unAuthorizedList.Count];
                            unAuthorizedList.CopyTo(strArray);

                            OpenMessageBox(LoadLocalString("RecordResultsInsufficientAccessRights",
                                                             String.Join(", ", strArray)));
                        }

                        // Filter-rejected reviews are listed one per line, e.g. "Review# 101".
                        if (invalidReviews != "")
                        {
                            OpenMessageBox("Following Reveiw(s) do not allow result code (" + review.ReviewResult.Code + ") \n\n" + invalidReviews);
                        }
                            
                        // Denied or filtered reviews do not block closing; only a failed
                        // RecordReviewResult keeps the view open.
                        if (res1.IsSuccess)
                        {
                            SaveStateValue(UPDATED, true);

                            if (res1.IsSuccess)
                            {
                                res1 = CloseGroupView();
                            }
                        }

                    }
                }
            }

            return res1;
        }

        /// <summary>
        /// Handles the okay button of the reschedule page. It marks the reschedule as assigned when
        /// an employee id other than empty or a single space is set, then records the entered
        /// result on every permitted review with the reschedule details. Afterwards it closes the
        /// modal.
        /// </summary>
        public Result OnReReviewOkay()
        {
            Result res1 = Result.Success;
            bool validReview = true;

            if (ValidatePageControls())
            {
                System.Collections.Generic.HashSet<string> unAuthorizedList = new System.Collections.Generic.HashSet<string>();
                bool unAuthorized = false;

                IReview reReview = CompList.GetByID(m_CASEREREVIEW) as IReview;
                if (reReview != null)
                {
                    // auto assigned when user selected
                    if (reReview.AssignedTo != null &&
                         reReview.AssignedTo.EmployeeID.Length > 0 &&
                        reReview.AssignedTo.EmployeeID.CompareTo(" ") != 0)
                    {
                        reReview.IsAssigned = true;
                    }
                    else
                    {
                        reReview.IsAssigned = false;
                    }

                    if (validReview)
                    {
                        IReview review = CompList.GetByID(m_CASEREVIEW) as IReview;
                        IReviewCollection reviewInfos = CompList.GetByID(m_CASEREVIEWS) as IReviewCollection;
                        if (review != null && reReview != null && reviewInfos != null)
                        {
                            string invalidReviews = "";
                            foreach (IReview rv in reviewInfos)
                            {
                                rv.ProcessCollectionsRecursively = true;
                                if (CDRUtils.ValidateFilterCode(CDRProductFamily.CodeEnforcement,
                                                        CDRFilterCodeGroupType.ReviewTypeResult,
                                                        rv.ReviewType.ReviewTypeKey, review.ReviewResult.Code,
                                                        CurrentUser))
                                {
                                    // Validate user has access to do the User Security - Record CEM Review Results
                                    // security For TPTEST-19722

                                    string caseType = rv.ReviewType.CaseType.CaseType;
                                    string reviewType = rv.ReviewType.Code;

                                    bool CaseTypeAccess = (CurrentUser.HasAccess(new String[]{
                                                                                    "CDR", "Code Enforcement", "Case Types", caseType, m_CASEREVIEW, 
                                                                                    reviewType, "Record Review Results", "Record Review Results"}) &&
                                                       (CurrentUser.HasAccess(new string[]{"CDR", "Code Enforcement", "Status Codes", m_CASEREVIEW,
                                                                                    "Record Review Results", "View", "Status",
                                                                                    rv.Case.CaseInfoStatus.Code})));

                                    if (CaseTypeAccess == false)
                                    {
                                        unAuthorizedList.Add(rv.ReviewKey.ToString());
                                        unAuthorized = true;
                                        continue;
                                    }

                                    // Same recording as OnRecordResultSave, but with the
                                    // reschedule review as the third argument and the last flag
                                    // set.
                                    res1 = rv.RecordReviewResult(review, null, reReview, false, true);
                                    if (!res1.IsSuccess)
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    invalidReviews += "Review#" + " " + rv.ReviewKey + "\n";
                                    continue;
                                }
                            }

                            if (unAuthorized)
                            {
                                string[] strArray = new string[unAuthorizedList.Count];
                                unAuthorizedList.CopyTo(strArray);

                                OpenMessageBox(LoadLocalString("RecordResultsInsufficientAccessRights",
                                                                 String.Join(", ", strArray)));
                            }

                            if (invalidReviews != "")
                            {
                                OpenMessageBox("Following Reveiw(s) do not allow result code (" + review.ReviewResult.Code + ") \n\n" + invalidReviews);
                            }

                            if (res1.IsSuccess)
                            {

                                SaveStateValue(UPDATED, true);
                                // Closing only happens when the last recording succeeded, so a
                                // failure keeps the modal open with Updated unchanged.
                                res1 = CloseModalView("SaveReview", false, false);
                            }
                        }
                    }
                }
            }

            return res1;
        }

        /// <summary>
        /// Handles the okay button of the compliance page. Requires the entered review, the review
        /// collection and the compliance violation record, then records the result on each filtered
        /// and permitted review with that record and the fourth flag set. Denials and filter
        /// rejections are reported the same way as in OnRecordResultSave.
        /// </summary>
        public Result OnComplyOkay()
        {
            Result res1 = Result.Success;

            if (ValidatePageControls())
            {
                IReviewCollection reviewInfos = CompList.GetByID(m_CASEREVIEWS) as IReviewCollection;
                IReview review = CompList.GetByID(m_CASEREVIEW) as IReview;
                IViolatedCode codeInfo = CompList.GetByID(m_CASECOMPLIANCEINFO) as IViolatedCode;
                if (review != null && reviewInfos != null && codeInfo != null)
                {
                    System.Collections.Generic.HashSet<string> unAuthorizedList = new System.Collections.Generic.HashSet<string>();
                    bool unAuthorized = false;
                    string invalidReviews = "";
                    foreach (IReview rv in reviewInfos)
                    {
                        rv.ProcessCollectionsRecursively = true;

                        if (CDRUtils.ValidateFilterCode(CDRProductFamily.CodeEnforcement,
                                                    CDRFilterCodeGroupType.ReviewTypeResult,
                                                    rv.ReviewType.ReviewTypeKey, review.ReviewResult.Code,
                                                    CurrentUser))
                        {
                            string caseType = rv.ReviewType.CaseType.CaseType;
                            string reviewType = rv.ReviewType.Code;

                            bool CaseTypeAccess = (CurrentUser.HasAccess(new String[]{
                                                                            "CDR", "Code Enforcement", "Case Types", caseType, m_CASEREVIEW, 
                                                                            reviewType, "Record Review Results", "Record Review Results"}) &&
                                               (CurrentUser.HasAccess(new string[]{"CDR", "Code Enforcement", "Status Codes", m_CASEREVIEW,
                                                                            "Record Review Results", "View", "Status",
                                                                            rv.Case.CaseInfoStatus.Code})));

                            if (CaseTypeAccess == false)
                            {
                                unAuthorizedList.Add(rv.ReviewKey.ToString());
                                unAuthorized = true;
                                continue;
                            }

                            res1 = rv.RecordReviewResult(review, codeInfo, null, true, false);
                            if (!res1.IsSuccess)
                            {
                                break;
                            }
                        }
                        else
                        {
                            invalidReviews += "Review#" + " " + rv.ReviewKey + "\n";
                        }
                    }

                    if (unAuthorized)
                    {
                        string[] strArray = new string[unAuthorizedList.Count];
                        unAuthorizedList.CopyTo(strArray);

                        OpenMessageBox(LoadLocalString("RecordResultsInsufficientAccessRights",
                                                         String.Join(", ", strArray)));
                    }

                    if (invalidReviews != "")
                    {
                        OpenMessageBox("Following Reveiw(s) do not allow result code (" + review.ReviewResult.Code + ") \n\n" + invalidReviews);
                    }

                    if (res1.IsSuccess)
                    {
                        SaveStateValue(UPDATED, true);

                        res1 = CloseModalView("SaveReview", false, false);
                    }
                }
            }

            return res1;
        }

        /// <summary>
        /// Ignores both parameters and only disables the save button; it always returns success.
        /// </summary>
        public Result SaveReview(bool bCaseDefault, bool bCloseStatus)
        {
            Result res1 = Result.Success;


            DisableSaveButton(true);

            return res1;
        }

        /// <summary>
        /// Runs when the result code popup closes. It acts only when the first argument is a
        /// GridState and a source control id is in session. The session entry is removed before
        /// use, so a repeated callback does nothing. A selected key is written as a string into the
        /// source control; no selection leaves the control unchanged.
        /// </summary>
        public Result PopupClosed(params object[] info)
        {
            if (info != null && info.Length > 0 && info[0] is GridState && VContext.Session[SessionPopupSource] != null)
            {
                PerformToWindow = false;
                string targetPrefix = (string)VContext.Session[SessionPopupSource];
                VContext.Session.Remove(SessionPopupSource);
                GridState state = info[0] as GridState;
                if (state.SelectedKey != null)
                {
                    return SetControlValue(targetPrefix, Converter.CastToString(state.SelectedKey));
                }
            }
            return Result.Success;
        }

        /// <summary>
        /// Prepares and returns a cancel record command
        /// </summary>
        /// <returns>Result</returns>
        public Result OnCancelClick()
        {
            // Updated was seeded in SetDefaultValues, so the cast has a value; the flag tells the
            // caller whether anything was saved before cancelling.
            bool updated = (bool)GetStateValue(UPDATED);
            return CloseModalView(updated);
        }

        /// <summary>
        /// Closes the group view and reports whether any result was recorded.
        /// </summary>
        public Result CloseGroupView()
        {
            bool updated = (bool)GetStateValue(UPDATED);
            return CloseView(true, updated);
        }

        #region CodeViolation Grid Events

        /// <summary>
        /// Requires at least one selected row in the grdViolatedCode grid. Without one,
        /// GridEntryMustBeSelected is shown as a validation message on that grid; with one, the
        /// status applet opens and calls UpdateCodeViolationStatus.
        /// </summary>
        public Result OnClickUpdateStatus()
        {
            Result res1 = Result.Success;

            GridState grdCodeViolationState = GetControlValue(GetDecoratedName("grdViolatedCode")) as GridState;
            if (grdCodeViolationState != null && grdCodeViolationState.SelectedRows.Count > 0)
            {
                res1 = CallChildApplet("Welririx.CDR.CodeEnforcement.CaseUpdateCodeViolationStatusApplet",
                                              new EventDelegate(UpdateCodeViolationStatus));
            }
            else
            {
                res1 += DisplayMessage("GridEntryMustBeSelected", GetDecoratedName("grdViolatedCode"));
            }

            return res1;
        }

        /// <summary>
        /// Applies the status applet's values to every selected violation in one transaction. obj
        /// holds status code, status date and comment at indexes 0, 1 and 2; a default value leaves
        /// that field unchanged. After commit, each distinct affected case is loaded and moved to
        /// its next state, then the grid is reloaded. Any failure before commit rolls back all
        /// rows.
        /// </summary>
        public Result UpdateCodeViolationStatus(params object[] obj)
        {
            Result res1 = Result.Success;

            if (obj != null && obj.Length > 0)
            {
                GridState grdCodeViolationState = GetControlValue(GetDecoratedName("grdViolatedCode")) as GridState;
                if (grdCodeViolationState != null && grdCodeViolationState.SelectedRows.Count > 0)
                {
                    GridState.GridRowCollection selectedRecords = grdCodeViolationState.SelectedRows;

                    string status = NullDefault.StringDefault;
                    ArrayList caseKeys = new ArrayList();
                    {
                        // One component is reused for every row, so Clear is needed before loading
                        // the next key or values from the previous row would carry over.
                        IViolatedCode codeViol = NewComponent(REVIEWCODEVIOLATIONMONIKER, CurrentUser) as IViolatedCode;
                        if (codeViol != null)
                        {
                            res1 += codeViol.BeginTransaction();

                            if (res1.IsSuccess)
                            {
                                foreach (GridState.GridRow updateRec in selectedRecords)
                                {
                                    // Stops at the first row whose load or update failed, so the
                                    // rollback below covers everything written so far.
                                    if (!res1.IsSuccess)
                                    {
                                        break;
                                    }

                                    res1 += codeViol.Clear();
                                    codeViol.CaseInspectionCodeViolationKey =
                                        Converter.CastToInt(updateRec.Cells.GetByInternalColumnID("CaseInspectionCodeViolationKey").Value);
                                    res1 += codeViol.LoadByKey();

                                    if (res1.IsSuccess)
                                    {
                                        string statusCode = Converter.CastToString(obj[0]);
                                        DateTime statusDate = (DateTime)obj[1];
                                        string comment = Converter.CastToString(obj[2]);

                                        if (!statusCode.Equals(NullDefault.StringDefault))
                                        {
                                            codeViol.ViolationStatus.Code = statusCode;
                                        }

                                        if (!statusDate.Equals(NullDefault.DateTimeDefault))
                                        {
                                            codeViol.StatusDateTime = statusDate;
                                        }

                                        // A new comment is appended after existing text, with
                                        // earlier double breaks collapsed: "A<br><br>B" plus "C"
                                        // becomes "A<br>B<br><br>C". With no existing comment the
                                        // new one replaces it.
                                        if (!codeViol.Comments.Equals(NullDefault.StringDefault))
                                        {
                                            if (!comment.Equals(NullDefault.StringDefault))
                                            {
                                                codeViol.Comments = codeViol.Comments.Replace("<br><br>", "<br>") + "<br><br>" + comment;
                                            }
                                        }
                                        else
                                        {
                                            codeViol.Comments = comment;
                                        }

                                        res1 += codeViol.Update();
                                        // Keys are kept distinct so each case is advanced once,
                                        // however many of its violations were updated.
                                        if (!caseKeys.Contains(codeViol.Case.CaseKey))
                                        {
                                            caseKeys.Add(codeViol.Case.CaseKey);
                                        }
                                    }
                                }

                                if (res1.IsSuccess)
                                {
                                    res1 += codeViol.CommitTransaction();

                                    if (res1.IsSuccess)
                                    {
                                        // Fire case status update event for each case of the
                                        // updated violations
                                        foreach (int caseKey in caseKeys)
                                        {
                                            codeViol.Case.CaseKey = caseKey;
                                            res1 += codeViol.Case.LoadByKey();
                                            res1 += codeViol.Case.ProcessNextState();
                                        }

                                        if (res1.IsSuccess)
                                        {
                                            res1 += RefreshGrids(grdCodeViolationState);
                                        }
                                    }
                                }
                                else
                                {
                                    res1 += codeViol.RollBackTransaction();
                                }
                            }
                            else
                            {
                                // Reported with the NOTBEGINTransaction code; no row is touched in
                                // this case.
                                res1 += new Result(ResultCodesApplet.NOTBEGINTransaction, ResultSeverity.Error, "Fail to begin transaction in UpdateCodeViolationStatus() function");
                            }
                        }
                    }
                }
            }
            return res1;
        }

        /// <summary>
        /// Rebuilds the violation collection from the cached case keys, then refreshes the grid
        /// only if that load succeeded.
        /// </summary>
        private Result RefreshGrids(GridState grdCodeViolationState)
        {
            Result res1 = Result.Success;

            // reload compliance grid
            res1 += LoadCodeViolationCollection();
            if (res1.IsSuccess)
            {
                res1 += grdCodeViolationState.Refresh(true);
            }

            return res1;
        }

        #endregion CodeViolation Grid Events

        /// <summary>
        /// Loads the localized text for p_strMsgID. An empty control id shows it in a stop message
        /// box; otherwise it becomes a validation message on that control. A failed display adds
        /// FAILEDOperation, an unreadable string adds UNABLEToReadResource.
        /// </summary>
        private Result DisplayMessage(string p_strMsgID, string p_strControlID)
        {
            Result res1 = Result.Success;
            string dispStr = NullDefault.StringDefault;

            res1 += ServerApplication.Strings.LoadLocalString(ref dispStr, this, p_strMsgID);

            if (res1.IsSuccess)
            {
                if (p_strControlID.Equals(NullDefault.StringDefault))
                {
                    res1 += OpenMessageBox(dispStr, CmdShowMessageBox.MessageBoxType.Stop);
                }
                else
                {
                    res1 += Page.AddCommand(new CmdSetValidationMsg(p_strControlID, dispStr));
                }

                if (!res1.IsSuccess)
                {
                    res1 += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "DisplayMessage() failed.");
                }
            }
            else
            {
                res1 += new Result(this, ResultCodesApplet.UNABLEToReadResource, ResultSeverity.Error, "Unable to read resource file in DisplayMessage().");
            }

            return res1;
        }

        /// <summary>
        /// Refills the violation grid collection from every case behind the loaded reviews. Case
        /// keys are derived once and cached in state, so later calls, such as after a status
        /// update, reuse the same list; reviews on cases 10, 10 and 12 give keys [10, 12].
        /// DisplayViolations is reset first and becomes true only when loading succeeded and at
        /// least one violation was added.
        /// </summary>
        private Result LoadCodeViolationCollection()
        {
            Result res1 = Result.Success;

            ArrayList arrCaseKeys = new ArrayList();
            DisplayViolations = false;

            IReviewCollection reviewInfos = CompList.GetByID(m_CASEREVIEWS) as IReviewCollection;
            IViolatedCodeCollection violateCodes = CompList.GetByID(m_CASEREVIEWCODEVIOLATIONINFO) as IViolatedCodeCollection;
            if (reviewInfos != null && violateCodes != null)
            {
                res1 += violateCodes.Clear();

                if (res1.IsSuccess)
                {
                    object savedCaseKeys = GetStateValue(M_SVARRCASEKEYS);
                    if (savedCaseKeys != null)
                    {
                        arrCaseKeys = (ArrayList)GetStateValue(M_SVARRCASEKEYS);
                    }
                    else
                    {
                        foreach (IReview rv in reviewInfos)
                        {
                            if (!arrCaseKeys.Contains(rv.Case.CaseKey))
                            {
                                arrCaseKeys.Add(rv.Case.CaseKey);
                            }
                        }

                        SaveStateValue(M_SVARRCASEKEYS, arrCaseKeys);
                    }

                    // load all open violations using case keys
                    if (arrCaseKeys.Count > 0)
                    {
                        for (int i = 0; i < arrCaseKeys.Count; i++)
                        {
                            IViolatedCodeCollection codeInfos = ServerApplication.NewComponent(
                                REVIEWCODEVIOLATIONCOLLECTIONMONIKER, null, CurrentUser) as IViolatedCodeCollection;
                            if (codeInfos != null)
                            {
                                codeInfos.Case = Converter.CastToInt(arrCaseKeys[i]);
                                // A failed load of one case stops the outer loop; the error
                                // remains in res1.
                                res1 += codeInfos.Load();

                                if (!(res1.IsSuccess))
                                {
                                    break;
                                }

                                foreach (IViolatedCode codeInfo in codeInfos)
                                {
                                    if (codeInfo != null)
                                    {
                                        // don't show complied or closed codes
                                        if (codeInfo.ViolationStatus == null ||
                                             codeInfo.ViolationStatus.Code.CompareTo(" ") == 0)
                                        {
                                            res1 += violateCodes.Add(codeInfo);
                                            // This break leaves only the inner loop; the next case
                                            // is still loaded, but res1 keeps the failure.
                                            if (res1.HasFailed)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (res1.IsSuccess && violateCodes.Count > 0)
                    {
                        DisplayViolations = true;
                    }
                }
            }
            return res1;
        }
        #endregion Protected Methods

        #endregion Protected
    }

    /// <summary>
    /// User control shown when there are no open code violations.
    /// </summary>
    public class NoCaseReviewCodeViolationGrid : System.Web.UI.UserControl
    {
        #region Protected Methods

        /// <summary>
        /// Does no work on load; the control is only swapped in by InitialLoad when the list of
        /// open violations is empty.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
        }

        #endregion
    }
}
