/*
 * Runs the web window for recording a result on a code enforcement review. It loads the review and
 * its case, shows tabbed areas for case and review details, attachments, conditions, log and code
 * violations, and saves the result code the user picks. The component list holds three entries
 * created in SetDefaultValues, and handlers look them up by the Review, ReReview and ViolatedCode
 * ids instead of keeping fields. Saving starts in OnRecordResultSave, which either records the
 * result at once or opens a re-review or compliance modal whose OK handler closes back into
 * SaveReview. Popups report back through callbacks that read the initiating control id from an
 * instance-prefixed session key, and user rights built from case type, review type and case status
 * decide which tabs, grids, buttons and links are usable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.CDR;


namespace Welririx.CDR.CodeEnforcement
{
    #region Information Viewer Applet

    /// <summary>
    /// Keeps its working business objects in CompList and its flags in applet state values, so
    /// every handler rereads from those stores; nothing about the current review survives in
    /// instance fields between requests.
    /// </summary>
    public class CaseReviewRecordResultApplet : InfoViewerApplet
    {
		#region Constants

        /// <summary>
        /// CompList ids: m_Review is the review being resulted, m_CaseReReview a second review
        /// object that carries follow-up data, and m_CaseComplianceInfo a violation entry;
        /// SaveReview hands the last two to RecordReviewResult after a modal closes.
        /// </summary>
        private const string m_Review = "Review";
        private const string m_CaseReReview = "ReReview";
        private const string m_CaseComplianceInfo = "ViolatedCode";
        /// <summary>
        /// State key for the flag passed to the opener when this window closes: SetDefaultValues
        /// sets it false, successful saves and modal OK handlers set it true, and OnClose and
        /// OnCancelClick read it with a bool cast.
        /// </summary>
        private const string UPDATED = "Updated";
        /// <summary>
        /// Monikers for the add-detail popups and for the detail components created when a popup
        /// returns a type key or when grid rows are deleted.
        /// </summary>
        private const string CaseDetailsPopupAppletMoniker = "Welririx.CDR.CodeEnforcement.CaseDetailsPopupApplet";
        private const string ReviewDetailsPopupAppletMoniker = "Welririx.CDR.CodeEnforcement.CaseReviewDetailsPopupApplet";
        private const string CaseDetailMoniker = "Welririx.CDR.CodeEnforcement.CaseDetail";
        private const string ReviewDetailMoniker = "Welririx.CDR.CodeEnforcement.ReviewDetail";

        /// <summary>
        /// Result codes attached to the error Results built by UpdateCodeViolationStatus,
        /// RefreshComplist, DisplayMessage and SetAccessOnUpdateStatusLink so callers can tell
        /// those failures apart.
        /// </summary>
        public struct ResultCodesApplet
        {
            public static long NOTBEGINTransaction = 0,
                FAILEDOperation = 1,
                UNABLEToReadResource = 2,
                NULLComplist = 3;
        }

		#endregion

		#region Constructor

        public CaseReviewRecordResultApplet()
        {
        }

		#endregion

		#region Private Properties

        protected override string PageUrl
        {
            // Page the info viewer uses for this applet; InitView opens the same path and
            // InitialLoad compares the stored CurrentPage against this file name.
            get { return (this.PagePath + "/CaseReviewRecordResult.aspx"); }
        }

        /// <summary>
        /// The key that is used for storage in SessionState for passing 'SourceID' during popup.
        /// </summary>
        protected string SessionPopupSource
        {
            // Prefixing with the instance id keeps two open copies of this window from reading
            // each other's popup source; OnResultCodePopup, OnAddCaseDetail and OnAddReviewDetail
            // write it, PopupClosed consumes it.
            get { return VContext.InstanceId + "_SOURCE"; }
        }

        protected string CurrentRevType
        {
            // Returns an empty string when nothing is stored, so callers can compare or split
            // without a null check; SetAccessFromReviewType is the only writer and stores it as
            // caseType + "/" + revType.
            get { return (this.GetStateValue("CurrentRevType") == null ? "" : (string)this.GetStateValue("CurrentRevType")); }
            set { this.SaveStateValue("CurrentRevType", value); }
        }

		#endregion

		#region Public Properties

        public string AccessType
        {
            // Fixed access type name for this window, independent of the loaded review.
            get { return "ReviewRecordResult"; }
        }

        public string BaseAccessPath
        {
            get
            {
                // Rebuilds the access root from the stored pair: "Housing/Initial" splits into
                // "Housing" and "Initial" and yields "CDR/Code Enforcement/Case
                // Types/Housing/Review/Initial/Record Review Results/". Before any pair is stored
                // the result is null.
                if (!string.IsNullOrEmpty(CurrentRevType))
                {
                    string caseType = CurrentRevType.Split('/')[0];
                    string revType = CurrentRevType.Split('/')[1];

                    return "CDR/Code Enforcement/Case Types/" + caseType + "/Review/" + revType + "/Record Review Results/";
                }
                return null;
            }
        }

        /// <summary>
        /// using an Initial Value Session variable to enable the zoom into this window
        /// </summary>
        private string InitialValue
        {
            // These session keys share the instance-id prefix; CleanUpStateSettings removes them
            // together with the similarly named state values that InitInfoViewer stores, which
            // live in a separate store.
            get { return VContext.InstanceId + "_InfoViewerInitVal"; }
        }

        /// <summary>
        /// using a Component Name Session variable to enable the zoom into this window
        /// </summary>
        public string ComponentName
        {
            get { return VContext.InstanceId + "_InfoViewerComponentName"; }
        }

        /// <summary>
        /// GridName Accessor
        /// </summary>
        private string GridName
        {
            get { return VContext.InstanceId + "_InfoViewerGridName"; }
        }

        /// <summary>
        /// The key that is used for storage in SessionState for the last zoom column.
        /// </summary>
        private string ZoomColumn
        {
            get { return VContext.InstanceId + "_LastZoomColumn"; }
        }

		#endregion

		#region Public Method

        protected override Result RetrieveStateSettings()
        {
            return base.RetrieveStateSettings();
        }

        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);
        }

        protected override void CleanUpStateSettings()
        {
            // Runs the base cleanup first, then drops the state values and session keys this
            // applet writes, so a later window reusing the instance id starts with no stale
            // CurrentPage, CurrentRevType, zoom flag or pending popup source.
            base.CleanUpStateSettings();
            this.ClearStateValue("CurrentPage");
            this.ClearStateValue("CurrentRevType");
            this.ClearStateValue("InfoViewerGridName");
            this.ClearStateValue("InfoViewerInitVal");
            this.ClearStateValue("LastZoomColumn");
            this.ClearStateValue("InOriginalInitialLoad");
            this.ClearStateValue("InfoViewerComponentName");
            this.ClearStateValue("IsZoomView");
            this.ClearStateValue(UPDATED);
            this.ClearStateValue("CurrentAction");
            VContext.Session.Remove(this.SessionPopupSource);
            VContext.Session.Remove(this.GridName);
            VContext.Session.Remove(this.ZoomColumn);
            VContext.Session.Remove(this.ComponentName);
            VContext.Session.Remove(this.InitialValue);
            this.ClearStateValue(SessionPopupSource);
        }

		#endregion

		#region SubVisualApplet Override Methods

        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;

            // Default values are filled without page validation, since the freshly created
            // components are empty and would otherwise trip required-field checks.
            PageValidationMode = Welririx.UI.Web.PageValidationMode.NoValidation;

            try
            {
                result = base.SetDefaultValues();

                // Clearing before adding keeps each id present once; repeated default passes would
                // otherwise stack extra Review or ViolatedCode entries under the same ids.
                if (CompList != null)
                {
                    CompList.Clear();
                }
                // Both review entries come from the same business type: the first is later loaded
                // by key in InitView, the second stays unsaved and collects the re-review input
                // from the modal page.
                IReview newRev = ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.Review", null, CurrentUser) as IReview;
                if (newRev != null)
                {
                    CompList.Add(newRev, m_Review);
                }
                IReview newReReview = ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.Review", null, CurrentUser) as IReview;
                if (newReReview != null)
                {
                    CompList.Add(newReReview, m_CaseReReview);
                }
                // A component that fails to be created is simply not added, so later GetByID
                // lookups for that id return whatever CompList gives for a missing id, and
                // handlers check for null before use.
                IViolatedCode newComplianceInfo = ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.ViolatedCode", null, CurrentUser) as IViolatedCode;
                if (newComplianceInfo != null)
                {
                    CompList.Add(newComplianceInfo, m_CaseComplianceInfo);
                }
                // Starts each window with no saved changes, so cancelling immediately reports
                // false to the opener.
                SaveStateValue(UPDATED, false);
            }
            catch (System.Exception ex)
            {
                OpenErrorBox(ex);
            }

            return result;
        }

        public override Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
        {
            // Binds this page to the Case business object under the Review id, which is the
            // component list entry the rest of the applet reads.
            BusObjColl = new BusObjPageCollection();
            BusObjColl.Add(new BusObjPageItem("CaseReviewRecordResult.aspx", "Welririx.CDR.CodeEnforcement.Case", m_Review));
            return Result.Success;
        }

        private Result DisableSaveButton(bool Disabled)
        {
            Result result = Result.Success;
            // Queues client commands on the nbCaseReviewRecordResult navigation bar; passing true
            // disables both the assign and save-and-close buttons, false enables them. The two
            // command results are combined into one.
            result += Page.AddCommand(new CmdSetInternalButtonDisabled("nbCaseReviewRecordResult", "btnAssignReview", Disabled));
            result += Page.AddCommand(new CmdSetInternalButtonDisabled("nbCaseReviewRecordResult", "btnSaveClose", Disabled));
            return result;
        }

        private NavigationBar findNavBar(Control cont)
        {
            // Depth-first search through the control tree, returning the first NavigationBar found
            // in document order or null when the subtree has none.
            if (cont is NavigationBar)
            {
                return cont as NavigationBar;
            }
            else
            {
                if (cont.HasControls())
                {
                    for (int i = 0; i < cont.Controls.Count; i++)
                    {
                        NavigationBar navBar = findNavBar(cont.Controls[i]);
                        if (navBar != null)
                        {
                            return navBar;
                        }
                    }
                }
            }
            return null;
        }

        public override Result InitView(object objKey)
        {
            Result result = Result.Success;

            try
            {
                // The key must be a boxed int; any other type throws here and lands in the error
                // box below, with result still Success.
                int reviewKey = (int)objKey;

                // Only sets the zoom flag when InitView(object[]) has not already stored one, so a
                // caller's explicit value is kept.
                if (this.GetStateValue("IsZoomView") == null)
                {
                    this.SaveStateValue("IsZoomView", false);
                }

                // Records the grid name, key, component id and zoom column before loading, so the
                // viewer's previous/next paging works from the first page.
                InitInfoViewer(reviewKey, m_Review);

                IReview review = (IReview)CompList.GetByID(m_Review);
                review.ReviewKey = reviewKey;
                // Loading recursively brings in the review's collections with it, which the detail
                // grids and tabs read without further loads.
                review.ProcessCollectionsRecursively = true;
                result = review.LoadByKey();

                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    // The case is loaded separately only for keys above 1; for other keys the
                    // review's case is left as the review load produced it.
                    if (review.Case.CaseKey > 1)
                    {
                        review.Case.LoadByKey();
                    }
                    // The window is opened only after a load that found data; CurrentPage then
                    // marks it so InitialLoad fills its tabs when the page first loads.
                    result = OpenWindow(this.PagePath + "/CaseReviewRecordResult.aspx", 800, 636);

                    this.SaveStateValue("CurrentPage", "CaseReviewRecordResult.aspx");
                }
                else
                {
                    // A failed or empty load is turned into an exception so it reaches the error box
                    // below instead of silently opening an empty window.
                    throw new Exception(result.Description);
                }
            }
            catch (System.Exception ex)
            {
                this.OpenErrorBox(ex);
            }

            return result;
        }

        public Result InitView(object[] oParam)
        {
            Result result = Result.Success;

            if (oParam != null)
            {
                // Expects oParam[0] to be a boxed int review key; a two-element array also carries
                // the zoom flag as a bool.
                int reviewKey = (int)oParam[0];

                if (oParam.Length == 2)
                {
                    //reviewKey, isZoomView
                    this.SaveStateValue("IsZoomView", (bool)oParam[1]);
                }

                // Stores the zoom flag first so the single-key InitView sees it and leaves it
                // unchanged.
                result = InitView((object)reviewKey);
            }
            else if (oParam != null && oParam.Length == 3)
            {
                this.SaveStateValue("IsZoomView", (bool)oParam[1]);
            }
            else
            {
                // A null parameter array produces an error Result instead of opening anything.
                result = new Result(7310002, ResultSeverity.Error, "No Review Key Provided");
            }

            return result;
        }

        protected override Result InitialLoad()
        {
            Result r = Result.Success;

            // While this flag is set, the InitialLoad(string) overload skips its tab-swap access
            // step; it is cleared again at the end of this method.
            this.SaveStateValue("InOriginalInitialLoad", true);

            string strCurrentPage = "";
            strCurrentPage = (string)this.GetStateValue("CurrentPage");

            // Only the main result page, marked by InitView, gets its tabs loaded here; the
            // re-review and compliance modal pages store their own CurrentPage names and skip this
            // block.
            if (
                strCurrentPage.Length > 0 &&
                strCurrentPage.CompareTo("CaseReviewRecordResult.aspx") == 0)
            {

                CaseReviewRecordResult page = VContext.Page as CaseReviewRecordResult;

                TabPane tabPane = (TabPane)page.FindControl("tpResultInfo");

                // Each child of tpResultInfo is treated as a TabPage; only tabs owned by this
                // applet get the instance id, and the results tab gets its user control loaded up
                // front.
                foreach (Control c in tabPane.Controls)
                {
                    TabPage tabPage = c as TabPage;

                    if (tabPage.Moniker == "Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet")
                    {
                        tabPage.AppletId = VContext.InstanceId;
                        switch (tabPage.Method)
                        {
                            case "Rule_swpResults":
                                r = tabPage.LoadContent(this.PagePath + "/CaseReviewRecResultsTabResults.ascx");
                                break;
                        }
                    }
                }

                // Base loading runs after the results tab content is in place, then access is
                // applied with false because this is not previous/next paging.
                r = base.InitialLoad();
                r += SetAccessFromReviewType(false);
            }

            ClearStateValue("InOriginalInitialLoad");

            return r;
        }

        protected override Result InitialLoad(string id)
        {
            Result result = Result.Success;

            // Runs the base load for the given id and applies tab-swap access only when called
            // outside the original InitialLoad.
            result += base.InitialLoad(id);

            if (GetStateValue("InOriginalInitialLoad") == null)
            {
                result += SetAccessOnTabSwap();
            }

            return result;
        }

        public override Result InitInfoViewer(object key, string componentName)
        {
            // Stores the viewer grid name, the initial key, the component id and the column used
            // for zoom; the grid name is decorated so it matches this instance's rendered control.
            this.SaveStateValue("InfoViewerGridName", this.GetDecoratedName("gCaseReviews"));
            this.SaveStateValue("InfoViewerInitVal", key);
            this.SaveStateValue("InfoViewerComponentName", componentName);
            this.SaveStateValue("LastZoomColumn", "Review.ReviewKey");

            return Result.Success;
        }

        public Result Rule_swpCaseDetails(params object[] keys)
        {
            Result result = Result.Success;

            // keys[0] is the tab page id; the user control is loaded into that page of the tab
            // pane that raised the event, and grid access is applied only after a successful fill.
            result = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewCaseDetails.ascx");

            if (result.IsSuccess)
            {
                result = SetAccessOnCaseDetailArea();
            }

            return result;
        }

        public Result Rule_swpReviewDetails(params object[] keys)
        {
            Result result = Result.Success;

            result = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewReviewDetails.ascx");

            if (result.IsSuccess)
            {
                result = SetAccessOnReviewDetailArea();
            }

            return result;
        }

        public Result Rule_swpComments(params object[] keys)
        {
            Result result = Result.Success;

            result = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewRecResultsTabComments.ascx");

            return result;
        }

        public Result ReloadCodeViolGrid()
        {
            Result result = Result.Success;

            // Forwards a reload to each child applet of the code violation grid type, passing
            // true, so the grid shows violations recorded by the last save.
            foreach (VisualDelegate child in ChildDelegates)
            {
                if (child.Moniker.Equals("Welririx.CDR.CodeEnforcement.CaseReviewCodeViolationGridApplet"))
                {
                    result += VisualApplet.CallEventProc(new VisualContext(VContext.InstanceId, VContext.Page, null, child.AppletID, child.Moniker, null, null), "ReloadCodeViolGrid", null, new object[] { true });
                }
            }
            return result;
        }

        private Result ReloadAttachments()
        {
            Result result = Result.Success;

            // Refills the attachments tab by fixed pane and page ids rather than the event source.
            result = FillTab("tpResultInfo", "tpgAttachments", PagePath + "/CaseReviewAttachmentsTab.ascx");

            return result;
        }

        public Result Rule_swpAttachments(params object[] keys)
        {
            Result result = Result.Success;

            result = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewAttachmentsTab.ascx");

            if (result.IsSuccess)
            {
                // Attachment button access depends on the now-loaded control, so it runs only
                // after a successful fill.
                SetAccessOnAttachmentArea();
            }

            return result;
        }

        public Result Rule_swpLog(params object[] keys)
        {
            Result result = Result.Success;

            result = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewRecResultsTabLog.ascx");

            return result;
        }

        public Result Rule_swpCodeViol(params object[] keys)
        {
            Result result = Result.Success;

            result = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewRecResultsTabCodeViols.ascx");

			// The update-status link visibility is set even when the fill fails; its Result is not
			// merged into the returned value.
			SetAccessOnUpdateStatusLink();

            return result;
        }

        public Result Rule_swpConditions(params object[] keys)
        {
            Result result = Result.Success;

            result = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewRecResultsTabConditions.ascx");

            return result;
        }

        public Result OnResultCodePopup()
        {
            Result r = Result.Success;

            IReview reviewComponent = (IReview)CompList.GetByID(m_Review);
            if (reviewComponent != null)
            {
                int reviewkey = reviewComponent.ReviewKey;
            }
            // A new ReviewResult is seeded with the code currently typed into the review result
            // box so the popup can open on that code.
            IReviewResult reviewResult = ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.ReviewResult", null, CurrentUser) as IReviewResult;
            if (reviewResult != null)
            {
                reviewResult.Code = (string)GetControlValueContaining("ebReviewResult");
            }

            IReview reviewComponent1 = (IReview)CompList.GetByID(m_Review);
            if (reviewComponent1 != null)
            {
                // Remembers which control raised the popup; PopupClosed writes the chosen value
                // back into it.
                VContext.Session[this.SessionPopupSource] = VContext.SourceID;

                // The result-code popup is seeded with the code currently typed in and keeps the
                // review key for its condition formulas.
                r = CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewResultCodePopupApplet",
                        new EventDelegate(PopupClosed),
                        reviewResult, reviewComponent1.ReviewKey);
            }
            return r;
        }

        public Result PopupClosed(params object[] info)
        {
            // The popup can answer in two shapes: a GridState whose SelectedKey becomes the
            // control value, or any other first element turned into text.
            if (info != null && info.Length > 0 && info[0] is GridState)
            {
                if (VContext.Session[SessionPopupSource] != null)
                {
                    // The session key is removed before the value is written, so a later unrelated
                    // popup close finds no source and changes nothing.
                    PerformToWindow = false;
                    string source = (string)VContext.Session[SessionPopupSource];

                    VContext.Session.Remove(SessionPopupSource);
                    GridState state = info[0] as GridState;
                    if (state.SelectedKey != null)
                    {
                        // A GridState with no selected key leaves the source control untouched,
                        // although the session key is already gone.
                        return SetControlValue(source, Converter.CastToString(state.SelectedKey));
                    }
                }
            }
            else if (info != null && info.Length > 0 && VContext.Session[SessionPopupSource] != null)
            {
                string source = (string)VContext.Session[SessionPopupSource];

                VContext.Session.Remove(SessionPopupSource);

                SetControlValue(source, info[0].ToString());
            }
            return Result.Success;
        }

        public void OnRecordResultCancel()
        {
            // Drops all components before closing so nothing loaded here is kept for a later save.
            CompList.Clear();
            CloseView();
        }

        public override Result InfoPreviousButtonClicked(object val, bool windowClosed)
        {
            Result result = Result.Success;

            // A non-string value is the next review's int key; the review is reloaded in place and
            // tab and save access recomputed with true, because the new review's case status can
            // differ.
            if (val is string == false)
            {
                IReview review = (IReview)CompList.GetByID(m_Review);
                if (review != null)
                {
                    review.ReviewKey = (int)val;
                    review.LoadByKey();
                }

                result += SetAccessFromReviewType(true);
            }

            // After the base viewer moves, the attachment, case-detail and review-detail areas are
            // reset for the new review; each later step runs only if the previous Result
            // succeeded.
            result = base.InfoPreviousButtonClicked(val, windowClosed);

            if (result.IsSuccess)
            {
                this.SetAccessOnAttachmentArea();
            }

            if (result.IsSuccess)
            {
                result = SetAccessOnCaseDetailArea();
            }

            if (result.IsSuccess)
            {
                result = SetAccessOnReviewDetailArea();
            }

            return result;
        }

        public override Result InfoNextButtonClicked(object val, bool windowClosed)
        {
            Result result = Result.Success;
            // Same sequence as InfoPreviousButtonClicked, applied when paging forward.
            if (val is string == false)
            {
                IReview review = (IReview)CompList.GetByID(m_Review);
                if (review != null)
                {
                    review.ReviewKey = (int)val;
                    review.LoadByKey();
                }

                result += SetAccessFromReviewType(true);
            }

            result = base.InfoNextButtonClicked(val, windowClosed);

            if (result.IsSuccess)
            {
                this.SetAccessOnAttachmentArea();
            }

            if (result.IsSuccess)
            {
                result = SetAccessOnCaseDetailArea();
            }

            if (result.IsSuccess)
            {
                result = SetAccessOnReviewDetailArea();
            }

            return result;
        }

        public Result OnCancelClick()
        {
            // The cast requires the UPDATED state value to be set, which SetDefaultValues does;
            // the flag tells the opener whether anything was saved before cancelling.
            Boolean bUpdate = (bool)this.GetStateValue(UPDATED);

            return this.CloseModalView(bUpdate, new object[0]);
        }

        public Result OnReReviewOkay()
        {
            Result result = Result.Success;

            if (ValidatePageControls())
            {
                IReview reviewCompRe = (IReview)CompList.GetByID(m_CaseReReview);
                if (reviewCompRe != null)
                {
                    // The re-review counts as assigned only when AssignedTo holds an employee id
                    // that is neither empty nor a single space; an id of " " sets IsAssigned
                    // false.
                    if (reviewCompRe.AssignedTo != null && reviewCompRe.AssignedTo.EmployeeID.Length > 0 && reviewCompRe.AssignedTo.EmployeeID.CompareTo(" ") != 0)
                    {
                        reviewCompRe.IsAssigned = true;
                    }
                    else
                    {
                        reviewCompRe.IsAssigned = false;
                    }

                    // Marks the window as changed and closes the modal, naming SaveReview with two
                    // false arguments so the re-review is recorded with the main review.
                    this.SaveStateValue(UPDATED, true);

                    result = CloseModalView("SaveReview", false, false);
                }
            }
            return result;
        }

        public Result OnResolveOkay()
        {
            Result result = Result.Success;

            if (ValidatePageControls())
            {
                // Same close path as the re-review and comply OK handlers: after page validation
                // passes, the UPDATED flag is set and the modal hands control to SaveReview.
                this.SaveStateValue(UPDATED, true);

                result = CloseModalView("SaveReview", false, false);
            }
            return result;
        }

        public Result SaveReview(bool bUseDefault, bool bClose)
        {
            Result result = Result.Success;

            IReview reviewComponent = (IReview)CompList.GetByID(m_Review);
            IReview reviewCompRe = (IReview)CompList.GetByID(m_CaseReReview);
            IViolatedCode violCompInfo = (IViolatedCode)CompList.GetByID(m_CaseComplianceInfo);

            // Saving needs all three CompList entries; if any is missing nothing is recorded and
            // Success is returned.
            if (reviewComponent != null && reviewCompRe != null && violCompInfo != null)
            {
                try
                {
                    // Records the main review's result together with the re-review and violation
                    // entries filled by the modal pages.
                    result = reviewComponent.RecordReviewResult(reviewCompRe, violCompInfo);

                    if (result.IsSuccess)
                    {
                        // Pushes the saved state to child applets only after the record call
                        // succeeds.
                        result = base.ToChildApplets();
                    }

                    // CurrentAction was stored by OnRecordResultSave before the modal opened;
                    // "Save&Close" closes this window once the modal path has saved.
                    if (result.IsSuccess && this.GetStateValue("CurrentAction") != null)
                    {
                        string action = Converter.CastToString(this.GetStateValue("CurrentAction"));
                        if (action.Equals("Save&Close"))
                        {
                            this.SaveStateValue(UPDATED, true);
                            result += OnClose();
                        }
                    }
                }
                catch (System.Exception exp)
                {
                    OpenErrorBox(exp);
                }
            }

            return result;
        }

        public Result OnClickRecordCodeViolationSaveAndClose()
        {
            Result result = Result.Success;

            result += OnRecordResultSave("Save&Close");

            return result;
        }

        public Result OnRecordResultSave(params object[] objValues)
        {
            Result result = Result.Success;

            // Resource id of the success message shown when saving without closing.
            string strSuccessMsgID = "RecordResultSuccess";
            IReview reviewComponent = (IReview)CompList.GetByID(m_Review);

            if (reviewComponent != null)
            {
                bool _bCodeIsValid = true;

                // A non-blank result code is checked against the review result filter for this
                // review type; a failing code gets a validation message on ebReviewResult and
                // blocks the save below.
                if (reviewComponent.ReviewResult.Code.Trim() != "" && !CDRUtils.ValidateFilterCode(CDRProductFamily.CodeEnforcement, CDRFilterCodeGroupType.ReviewResult,
                        reviewComponent.ReviewType.ReviewTypeKey, reviewComponent.ReviewResult.Code, CurrentUser))
                {
                    result += SetValidationMessage(GetDecoratedName("ebReviewResult"), "Invalid Review Result");
                    _bCodeIsValid = false;
                }

                if (ValidatePageControls())
                {
                    // Saving needs page validation, a valid code and a code that is neither empty
                    // nor a single space; otherwise nothing is recorded and the accumulated Result
                    // is returned.
                    if (_bCodeIsValid && reviewComponent.ReviewResult.Code.Length > 0 && reviewComponent.ReviewResult.Code.CompareTo(" ") != 0)
                    {
                        string action = NullDefault.StringDefault;

                        // Without arguments, action stays at its default and CurrentAction keeps
                        // whatever an earlier call stored, so modal paths close the window only
                        // when the first argument was "Save&Close".
                        if (objValues != null && objValues.Length > 0)
                        {
                            action = Converter.CastToString(objValues[0]);

                            if (action.Equals("Save&Close"))
                            {
                                this.SaveStateValue("CurrentAction", "Save&Close");
                            }
                            else
                            {
                                this.SaveStateValue("CurrentAction", "Save");
                            }
                        }

                        bool isOpenViol = false;

                        // Counted before the result is recorded, since the comply path needs to
                        // know whether open violations remain.
                        if (reviewComponent.GetOpenCodeViolationCount() > 0)
                        {
                            isOpenViol = true;
                        }

                        // if there is no one assigned the review result task, then assign it to myself.
                        if (string.IsNullOrWhiteSpace(reviewComponent.ResultBy.EmployeeID))
                        {
                            reviewComponent.ResultBy.EmployeeID = CurrentUser.Employee.EmployeeID;
                        }

                        // Loads the full result definition for the entered code, which supplies
                        // its ResultAction and auto compliance status.
                        result = reviewComponent.ReviewResult.LoadByKey();
                        // A reschedule result does not save here: it opens the re-review modal and
                        // returns, and saving happens later through OnReReviewOkay and SaveReview.
                        if (result.IsSuccess && reviewComponent.ReviewResult.ResultAction == CaseReviewResultAction.Reschedule)
                        {
                            result = OpenModalWindow(PagePath + "/CaseReReview.aspx", 500, 636, "Schedule Re-Review");
                            this.SaveStateValue("CurrentPage", "CaseReReview.aspx");

                            return result;
                        }
                        else if (result.IsSuccess && reviewComponent.ReviewResult.ResultAction == CaseReviewResultAction.Comply)
                        {
                            // When the result carries no auto compliance status and open
                            // violations exist, the user must supply compliance data in a modal;
                            // saving again happens through OnComplyOkay and SaveReview.
                            if (string.IsNullOrEmpty(reviewComponent.ReviewResult.AutoComplianceCodeViolationStatus.Code.Trim()) && isOpenViol)
                            {
                                result = OpenModalWindow(PagePath + "/CaseReviewComplianceInfo.aspx", 500, 336, "Compliance Information");
                                this.SaveStateValue("CurrentPage", "CaseReviewComplianceInfo.aspx");

                                return result;
                            }

                            // Otherwise a new violation entry carries the automatic compliance
                            // status stamped with the current time, and the review is recorded
                            // with no re-review.
                            IViolatedCode viol = base.NewComponent<IViolatedCode>();
                            if (viol != null)
                            {
                                viol.ViolationStatus.Code = reviewComponent.ReviewResult.AutoComplianceCodeViolationStatus.Code;
                                viol.ViolationDateTime = DateTime.Now;
                                result = reviewComponent.RecordReviewResult(null, viol);

                                if (result.IsSuccess)
                                {
                                    this.IsClean = true;
                                    this.SaveStateValue(UPDATED, true);

                                    // "Save&Close" closes the window; plain save shows the success
                                    // message and reloads the violation grid to show the new
                                    // statuses.
                                    if (action.Equals("Save&Close"))
                                    {
                                        result = OnClose();
                                    }
                                    else
                                    {
                                        base.OpenMessageBox(base.LoadLocalString(strSuccessMsgID));
                                        result = ReloadCodeViolGrid();
                                    }
                                }
                            }
                            else
                            {
                                result = OpenMessageBox("Cannot create ReviewProblem Component");
                            }
                        }
                        else if (result.IsSuccess)
                        {
                            // Any other result action records the review result alone, then either
                            // closes or shows the success message.
                            result = reviewComponent.RecordReviewResult();

                            if (result.IsSuccess)
                            {
                                if (this.GetStateValue("IsZoomView") != null)
                                {
                                    bool isZoomView = (bool)this.GetStateValue("IsZoomView");
                                }

                                this.IsClean = true;
                                this.SaveStateValue(UPDATED, true);

                                if (action.Equals("Save&Close"))
                                {
                                    result += OnClose();
                                }
                                else
                                {
                                    base.OpenMessageBox(base.LoadLocalString(strSuccessMsgID));
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        public Result OnApplicationViewer()
        {
            Result result = Result.Success;

            IReview reviewComponent = (IReview)CompList.GetByID(m_Review);
            // The case viewer opens only for case keys above 1, passing that key; its result is
            // not checked.
            if (reviewComponent != null && reviewComponent.Case.CaseKey > 1)
            {
                CallChildApplet("Welririx.CDR.CodeEnforcement.CaseViewerApplet", null, reviewComponent.Case.CaseKey);
            }

            return result;
        }

        public Result OnClose()
        {
            // Closes with the UPDATED flag so the opener knows whether to refresh; the cast needs
            // that state value set.
            return CloseView(true, (bool)this.GetStateValue(UPDATED));
        }

        public Result ReloadInfoViewer(params object[] val)
        {
            Result result = Result.Success;

            IReview reviewComponent = (IReview)CompList.GetByID(m_Review);

            // Clearing before reloading drops collections from the earlier load; the key is saved
            // and reapplied because Clear resets it. Reviews with keys of 1 or less are not
            // reloaded.
            if (reviewComponent != null && reviewComponent.ReviewKey > 1)
            {
                int rKey = reviewComponent.ReviewKey;
                reviewComponent.Clear();
                reviewComponent.ReviewKey = rKey;
                result = reviewComponent.LoadByKey();
            }

            if (result.IsSuccess)
            {
                UpdateGridStates();
            }

            return result;
        }

        public Result ReloadCaseCodeViolationsGrid(params object[] val)
        {
            Result result = Result.Success;

            IReview reviewComponent = (IReview)CompList.GetByID(m_Review);

            if (reviewComponent != null && result.IsSuccess)
            {
                // Reloads only the case's code violation collection, leaving the review as it is,
                // then refreshes grid states when the load succeeded.
                result += reviewComponent.Case.CodeViolations.Load();
            }
            if (result.IsSuccess)
            {
                UpdateGridStates();
            }
            return result;
        }

        public Result OnComplyOkay()
        {
            Result result = Result.Success;

            if (ValidatePageControls())
            {
                // Same close path as the re-review and resolve handlers.
                this.SaveStateValue(UPDATED, true);
                result = CloseModalView("SaveReview", false, false);
            }
            return result;
        }

        private GridState FindGridState(string sGridID)
        {
            // Matches a control value whose key equals the grid id or contains "_" plus the id, so
            // "x1_gridCaseDetails" matches "gridCaseDetails"; the first match the enumerator
            // yields is returned.
            string _search_val = "_" + sGridID;

            System.Collections.IDictionaryEnumerator _enum = VContext.ControlValues.GetEnumerator();

            while (_enum.MoveNext())
            {
                if (_enum.Key.ToString() == sGridID || _enum.Key.ToString().IndexOf(_search_val) != -1)
                {
                    // Only values whose runtime type is exactly GridState are accepted, so a
                    // same-named non-grid value is passed over.
                    if (_enum.Value.GetType().FullName == "Welririx.UI.Web.Controls.GridState")
                    {
                        return (GridState)_enum.Value;
                    }
                }
            }

            return null;
        }

        public Result UpdateDetailsGrid(params object[] val)
        {
            Result result = Result.Success;

            GridState gState = FindGridState("gridCaseDetails");

            if (gState != null)
            {
                // Refreshes the case detail grid after the case detail applet closes; a missing
                // grid state leaves nothing to do.
                gState.Refresh(true);
            }

            return result;
        }

        public Result OnAddCaseDetail()
        {
            Result r = Result.Success;

            ICase cse = ((IReview)CompList.GetByID(m_Review)).Case;

            if (cse != null)
            {
                // Stores the event source before opening the popup; the popup gets the case type
                // key and true, and OnCaseDetailPopupClosed receives its answer.
                VContext.Session[this.SessionPopupSource] = VContext.SourceID;
                r = CallChildApplet(CaseDetailsPopupAppletMoniker,
                    new EventDelegate(OnCaseDetailPopupClosed),
                    cse.CaseType.CaseTypeKey, true);
            }

            return r;
        }

        public Result OnAddReviewDetail()
        {
            Result r = Result.Success;

            IReviewType revType = ((IReview)CompList.GetByID(m_Review)).ReviewType;

            if (revType != null)
            {
                VContext.Session[this.SessionPopupSource] = VContext.SourceID;
                r = CallChildApplet(ReviewDetailsPopupAppletMoniker,
                    new EventDelegate(OnReviewDetailPopupClosed),
                    revType.ReviewTypeKey, true);
            }
            return r;
        }

        public Result OnCaseDetailPopupClosed(params object[] val)
        {
            Result result = Result.Success;
            GridState gState = FindGridState("gridCaseDetails");

            // The popup answer must have at least three elements, with the chosen case detail type
            // key in val[2]; an empty third element adds nothing, and non-numeric text makes
            // int.Parse throw.
            if (gState != null && val.Length > 2)
            {
                int caseDetailTypeKey;

                if (val[2].ToString().Length > 0)
                {
                    bool bExists = false;

                    caseDetailTypeKey = int.Parse(val[2].ToString());

                    ICase cse = ((IReview)CompList.GetByID(m_Review)).Case;

                    // A case keeps one detail per detail type: if the type already exists the
                    // popup answer is ignored.
                    foreach (ICaseDetail detail in cse.Details)
                    {
                        if (detail.CaseDetailType.CaseDetailTypeKey == caseDetailTypeKey)
                        {
                            bExists = true;
                            break;
                        }
                    }

                    // The new detail is saved first and added to the in-memory collection only
                    // when the save succeeds, so the grid refresh shows stored rows only.
                    if (!bExists)
                    {
                        ICaseDetail cseDetail = (ICaseDetail)NewComponent(CaseDetailMoniker);
                        cseDetail.CaseDetailType.CaseDetailTypeKey = caseDetailTypeKey;
                        cseDetail.Case.CaseKey = cse.CaseKey;
                        result = cseDetail.AddCaseDetail();

                        if (result.IsSuccess)
                        {
                            cse.Details.Add(cseDetail);
                            gState.Refresh(true);
                        }
                    }
                }
            }

            return result;
        }

        public Result OnReviewDetailPopupClosed(params object[] val)
        {
            Result result = Result.Success;
            GridState gState = FindGridState("gridReviewDetails");

            // Mirrors OnCaseDetailPopupClosed for review details: the type key in val[2] is added
            // once per review, saved first, then added to the collection and grid.
            if (gState != null && val.Length > 2)
            {
                int reviewDetailTypeKey;

                if (val[2].ToString().Length > 0)
                {
                    bool bExists = false;

                    reviewDetailTypeKey = int.Parse(val[2].ToString());

                    IReview review = (IReview)CompList.GetByID(m_Review);

                    foreach (IReviewDetail detail in review.ReviewDetails)
                    {
                        if (detail.ReviewDetailType.ReviewDetailTypeKey == reviewDetailTypeKey)
                        {
                            bExists = true;
                            break;
                        }
                    }

                    if (!bExists)
                    {
                        IReviewDetail revDetail = (IReviewDetail)NewComponent(ReviewDetailMoniker);
                        revDetail.ReviewDetailType.ReviewDetailTypeKey = reviewDetailTypeKey;
                        revDetail.Review.ReviewKey = review.ReviewKey;
                        result = revDetail.AddReviewDetail();

                        if (result.IsSuccess)
                        {
                            review.ReviewDetails.Add(revDetail);
                            gState.Refresh(true);
                        }
                    }
                }
            }

            return result;
        }

        public Result OnEditCaseDetail()
        {
            Result r = Result.Success;

            ICase cse = ((IReview)CompList.GetByID(m_Review)).Case;
            if (cse != null)
            {
                // Opens the case detail applet for the current case; when it closes,
                // UpdateDetailsGrid refreshes the case detail grid.
                CallChildApplet("Welririx.CDR.CodeEnforcement.CaseDetailApplet", new EventDelegate(UpdateDetailsGrid), cse);
            }
            return r;
        }

        public Result OnCaseViewer()
        {
            Result result = Result.Success;

            IReview reviewComponent = (IReview)CompList.GetByID(m_Review);
            if (reviewComponent != null && reviewComponent.Case.CaseKey > 1)
            {
                CallChildApplet("Welririx.CDR.CodeEnforcement.CaseViewerApplet", null, reviewComponent.Case.CaseKey);
            }

            return result;
        }

        protected override Result DeleteGridRows(GridState gs, string compID)
        {
            Welririx.Core.Result result = Result.Success;
            // Grid ids are matched by substring, so decorated ids such as "x1_gridCaseDetails"
            // take this branch.
            if (gs.ID.IndexOf("gridCaseDetails") != -1)
            {
                foreach (int k in gs.DeletedKeys)
                {
                    ICaseDetail cseDetail = (ICaseDetail)NewComponent(CaseDetailMoniker);
                    cseDetail.CaseDetailKey = k;
                    result = cseDetail.LoadByKey();

                    if (result.IsSuccess)
                    {
                        // Each deleted row is reloaded to find its detail type's access id; ids 0
                        // and 1 get a validation message and are not deleted.
                        int accessID = cseDetail.CaseDetailType.AccessItem.AccessId;
                        if (accessID != 0 && accessID != 1)
                        {
                            string accPath = "";
                            result = this.CurrentUser.GetAccPath(accessID, ref accPath);
                            if (result.IsSuccess)
                            {
                                // The last path segment is cut off and "/Delete" appended: "A/B/C"
                                // gives index 3, Remove(3, 2) leaves "A/B", and the right checked
                                // is "A/B/Delete".
                                int index = accPath.LastIndexOf("/");
                                accPath = accPath.Remove(index, accPath.Length - index);
                                // Deletion also needs the status-based right for the case's
                                // current status code; rows failing either check stay and get a
                                // validation message on the grid.
                                if (this.CurrentUser.HaveAccRight(accPath + "/Delete",
                                    "CDR/Code Enforcement/Status Codes/Case Detail/Delete/Status/" + cseDetail.Case.CaseInfoStatus.Code))
                                {
                                    // Only this allowed detail is deleted.
                                    result += cseDetail.Delete();
                                }
                                else
                                {
                                    base.SetValidationMessage(gs.ID, "User does not have access to delete "
                                        + cseDetail.CaseDetailType.Description + " case details.");
                                }
                            }
                            else
                            {
                                base.OpenMessageBox("There was an error getting the access path from the access id.");
                            }
                        }
                        else
                        {
                            base.SetValidationMessage(gs.ID, "User does not have access to delete "
                                        + cseDetail.CaseDetailType.Description + " case details.");
                        }
                    }
                }
                // The grid is refreshed once after all deleted keys are processed, so rows that
                // could not be deleted reappear.
                gs.Refresh(true);
            }
            else if (gs.ID.IndexOf("gridReviewDetails") != -1)
            {
                // Same checks as for case details, with the status path taken from the review's
                // case.
                foreach (int k in gs.DeletedKeys)
                {
                    IReviewDetail revDetail = (IReviewDetail)NewComponent(ReviewDetailMoniker);
                    revDetail.ReviewDetailKey = k;
                    result = revDetail.LoadByKey();

                    if (result.IsSuccess)
                    {
                        int accessID = revDetail.ReviewDetailType.AccessItem.AccessId;
                        if (accessID != 0 && accessID != 1)
                        {
                            string accPath = "";
                            result = this.CurrentUser.GetAccPath(accessID, ref accPath);
                            if (result.IsSuccess)
                            {
                                int index = accPath.LastIndexOf("/");
                                accPath = accPath.Remove(index, accPath.Length - index);
                                if (this.CurrentUser.HaveAccRight(accPath + "/Delete",
                                    "CDR/Code Enforcement/Status Codes/Review/Review Detail/Delete/Status/" + revDetail.Review.Case.CaseInfoStatus.Code))
                                {
                                    result += revDetail.Delete();
                                }
                                else
                                {
                                    base.SetValidationMessage(gs.ID, "User does not have access to delete "
                                        + revDetail.ReviewDetailType.Description + " review details.");
                                }
                            }
                            else
                            {
                                base.OpenMessageBox("There was an error getting the access path from the access id.");
                            }
                        }
                        else
                        {
                            base.SetValidationMessage(gs.ID, "User does not have access to delete "
                                        + revDetail.ReviewDetailType.Description + " review details.");
                        }
                    }
                }
                gs.Refresh(true);
            }
            else
            {
                // Grids other than the two detail grids use the base deletion.
                result = base.DeleteGridRows(gs, compID);
            }
            return result;
        }

        /// <summary>
        /// open the status update popup for the selected code violations, or show a message if no grid row has been selected
        /// </summary>
        /// <returns>the operation result</returns>
        public Result OnClickUpdateStatus()
        {
            Result result = Result.Success;

            // The status popup opens only when the violation grid has selected rows; otherwise a
            // localized message is attached to the grid.
            GridState grdCodeViolationState = base.GetControlValue(base.GetDecoratedName("gViolatedCode")) as GridState;
			if (grdCodeViolationState != null && grdCodeViolationState.SelectedRows.Count > 0)
			{
				result = base.CallChildApplet("Welririx.CDR.CodeEnforcement.CaseUpdateCodeViolationStatusApplet", 
					new EventDelegate(UpdateCodeViolationStatus));
			}
			else
			{
				result += DisplayMessage("GridEntryMustBeSelected", GetDecoratedName("gViolatedCode"));
			}
				
            return result;
        }

		public Result UpdateCodeViolationStatus(params object[] obj)
		{
            Result result = Result.Success;

			// The popup is expected to return three elements: status code, status DateTime and
			// comments; a DateTime that is not in obj[1] throws on the cast.
			if (obj != null && obj.Length > 0)
			{
				GridState grdCodeViolationState = base.GetControlValue(base.GetDecoratedName("gViolatedCode")) as GridState;
				if (grdCodeViolationState != null && grdCodeViolationState.SelectedRows.Count > 0)
				{
                    GridState.GridRowCollection gridRowColl = grdCodeViolationState.SelectedRows;
                    string comments = NullDefault.StringDefault;

					// One component is reused for every selected row inside a single transaction,
					// cleared and reloaded by key per row.
					IViolatedCode violCode = (IViolatedCode)base.NewComponent("Welririx.CDR.CodeEnforcement.ViolatedCode", base.CurrentUser);
					if (violCode != null)
					{
						string tran = "UpdateCodeViolStatus";

                        result += violCode.BeginTransaction(tran);
                        if (result.IsSuccess)
                        {
                            foreach (GridState.GridRow gridrow in gridRowColl)
                            {
                                // Once any step fails, later rows are skipped and the transaction
                                // is rolled back below.
                                if (result.IsSuccess)
                                {
                                    result += violCode.Clear();
                                    // The row key comes from the grid's
                                    // CaseInspectionCodeViolationKey column.
                                    violCode.CaseInspectionCodeViolationKey = Converter.CastToInt(gridrow.Cells.GetByInternalColumnID("CaseInspectionCodeViolationKey").Value);

                                    result += violCode.LoadByKey();
                                    if (result.IsSuccess)
                                    {
                                        string strViolatedCodeStatus = Converter.CastToString(obj[0]);
                                        DateTime viewStatusDateTime = (DateTime)obj[1];
                                        string strComments = Converter.CastToString(obj[2]);

                                        // Fields whose popup value equals the default are left
                                        // unchanged, so the user can update only status, only date
                                        // or only comments.
                                        if (!strViolatedCodeStatus.Equals(NullDefault.StringDefault))
                                        {
                                            violCode.ViolationStatus.Code = strViolatedCodeStatus;
                                        }
                                        if (!viewStatusDateTime.Equals(NullDefault.DateTimeDefault))
                                        {
                                            violCode.StatusDateTime = viewStatusDateTime;
                                        }

                                        // New comments are appended to existing ones with a blank
                                        // line: existing "A<br><br>B" plus "C" gives
                                        // "A<br>B<br><br>C", since earlier double breaks collapse
                                        // first. With no existing comments the popup text replaces
                                        // the field.
                                        if (!violCode.Comments.Equals(NullDefault.StringDefault))
                                        {
                                            if (!strComments.Equals(NullDefault.StringDefault))
                                            {
                                                violCode.Comments = violCode.Comments.Replace("<br><br>", "<br>") + "<br><br>" + strComments;
                                            }
                                        }
                                        else
                                        {
                                            violCode.Comments = strComments;
                                        }
                                        result += violCode.Update();
                                    }
                                }
                            }
                            // Commit happens only if every row updated; the case's next state is
                            // then processed for the last loaded violation's case and the grids
                            // refreshed.
                            if (result.IsSuccess)
                            {
                                result += violCode.CommitTransaction(tran);
                                if (result.IsSuccess)
                                {
                                    result += violCode.Case.ProcessNextState();
                                    if (result.IsSuccess)
                                    {
                                        result += RefreshGrids(grdCodeViolationState);
                                    }
                                }
                            }
                            else
                            {
                                result += violCode.RollBackTransaction(tran);
                            }
                        }
                        else
                        {
                            result += new Result(ResultCodesApplet.NOTBEGINTransaction,ResultSeverity.Error,"Fail to begin transaction in UpdateCodeViolationStatus() function");
                        }
					}
				}
			}

			return result;
		}
		
		private Result RefreshGrids(GridState grdCodeViolationState)
		{
            Result result = Result.Success;

			// The review is reloaded first so the grid and child applets read the updated
			// violations.
			result += this.RefreshComplist();

			if (result.IsSuccess)
			{
				result += grdCodeViolationState.Refresh(true);

				if (result.IsSuccess)
				{
					foreach (VisualDelegate child in this.ChildDelegates)
					{
						// Each violation grid child applet reloads its collection, passing true.
						if (child.Moniker.Equals("Welririx.CDR.CodeEnforcement.ViolatedCodeGridApplet"))
						{
							result += VisualApplet.CallEventProc(new VisualContext(this.VContext.InstanceId, this.VContext.Page, null, child.AppletID,
								child.Moniker, null, null), "ReloadViolatedCodeCollection", null, new object[] { true });
						}
					}
				}
			}
			
			return result;
		}
		
		private Result RefreshComplist()
		{
			Result result = Result.Success;
			IReview review = (IReview)this.CompList.GetByID(m_Review);
            if (review != null)
            {
                // Reviews with keys of 1 or less are left as they are; a missing review returns an
                // error Result.
                if (review.ReviewKey > 1)
                {
                    int revKey = review.ReviewKey;
                    review.Clear();
                    review.ReviewKey = revKey;

                    result += review.LoadByKey();
                }
            }
            else
            {
            	result += new Result(ResultCodesApplet.NULLComplist,ResultSeverity.Error,"Unable to retrive Review object from the complist in RefreshComplist()");
            }
			
			return result;
		}

		private Result DisplayMessage (string p_strMsgID, string p_strControlID)
		{
			Result result = Result.Success;
			
			string loadLocalString = NullDefault.StringDefault;

			// The message text is read from localized resources by id; failure to read it returns
			// the resource error code.
			result += ServerApplication.Strings.LoadLocalString(ref loadLocalString, this, p_strMsgID);

			if (result.IsSuccess)
			{
				// A control id equal to the default string shows a warning box; any other id puts
				// the text as a validation message on that control.
				if (p_strControlID.Equals(NullDefault.StringDefault))
				{
					result += OpenMessageBox(loadLocalString,CmdShowMessageBox.MessageBoxType.Warning);
				}
				else
				{
					result += Page.AddCommand(new CmdSetValidationMsg(p_strControlID, loadLocalString));
				}

				if (!result.IsSuccess)
				{
					result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "DisplayMessage() failed.");
				}
			}
			else
			{
				result += new Result(this, ResultCodesApplet.UNABLEToReadResource, ResultSeverity.Error, "Unable to read resource file in DisplayMessage().");
			}

			return result;
		}

        private Result SetAccessOnAttachmentArea()
        {
            Result result = Result.Success;

            string caseType = "";
            string revType = "";
            string revStatus = "";

            IReview reviewComp = (IReview)CompList.GetByID(m_Review);

            if (reviewComp != null)
            {
                caseType = reviewComp.Case.CaseType.CaseType;
                revType = reviewComp.ReviewType.Code;
                revStatus = reviewComp.Case.CaseInfoStatus.Code;
            }

            // Access is set only when case type, review type and case status are all non-blank;
            // otherwise the control keeps its current state.
            if (!string.IsNullOrEmpty(caseType.Trim()) && !string.IsNullOrEmpty(revType.Trim()) && !string.IsNullOrEmpty(revStatus.Trim()))
            {
                // Each right combines the case-type path and the status path with a
                // non-short-circuit &, so both checks run and both must pass.
                bool checkViewAccess = this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", caseType,
                    "Review", revType, "Record Review Results", "View Attachments", "View Attachments")
                    & this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", "Review",
                      "Record Review Results", "View Attachments", "View", "Status", revStatus);

                bool checkDeleteAccess = this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", caseType,
                    "Review", revType, "Record Review Results", "View Attachments", "Delete")
                    & this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", "Review",
                      "Record Review Results", "View Attachments", "Delete", "Status", revStatus);

                bool checkAddAccess = this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", caseType,
                    "Review", revType, "Record Review Results", "View Attachments", "Add")
                    & this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", "Review",
                      "Record Review Results", "View Attachments", "Add", "Status", revStatus);

                AttachmentsCtl attach = (AttachmentsCtl)this.FindControl(GetDecoratedName("AttachmentsCtl1"));

                // When the control exists on the server, access ids are set directly (0 allowed,
                // -1 denied); otherwise client commands set CanView, CanDelete and CanAdd and ask
                // the control to refresh its buttons.
                if (attach != null)
                {
                    attach.ViewAccessId = checkViewAccess ? 0 : -1;
                    attach.DeleteAccessId = checkDeleteAccess ? 0 : -1;
                    attach.AddAccessId = checkAddAccess ? 0 : -1;
                }
                else
                {
                    result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("AttachmentsCtl1"), "CanView", checkViewAccess));
                    result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("AttachmentsCtl1"), "CanDelete", checkDeleteAccess));
                    result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("AttachmentsCtl1"), "CanAdd", checkAddAccess));
                    result += Page.AddCommand(new CmdInvokeMethod(GetDecoratedName("AttachmentsCtl1"), "RefreshButtonAccess"));
                }
            }

            return result;
        }

        private Result SetAccessOnCaseDetailArea()
        {
            Result result = Result.Success;

            string caseType = "";
            string revType = "";
            string revStatus = "";

            IReview reviewComp = (IReview)CompList.GetByID(m_Review);

            if (reviewComp != null)
            {
                caseType = reviewComp.Case.CaseType.CaseType;
                revType = reviewComp.ReviewType.Code;
                revStatus = reviewComp.Case.CaseInfoStatus.Code;
            }

            if (!string.IsNullOrEmpty(caseType.Trim()) && !string.IsNullOrEmpty(revType.Trim()) && !string.IsNullOrEmpty(revStatus.Trim()))
            {
                // The case-type path uses "View Application Details" while the status path uses
                // "View Case Details"; both must pass for each right.
                bool checkViewAccess = this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", caseType,
                    "Review", revType, "Record Review Results", "View Application Details", "View Application Details")
                    & this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", "Review",
                      "Record Review Results", "View Case Details", "View", "Status", revStatus);

                bool checkDeleteAccess = this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", caseType,
                    "Review", revType, "Record Review Results", "View Application Details", "Delete")
                    & this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", "Review",
                      "Record Review Results", "View Case Details", "Delete", "Status", revStatus);

                bool checkAddAccess = this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", caseType,
                    "Review", revType, "Record Review Results", "View Application Details", "Add")
                    & this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", "Review",
                      "Record Review Results", "View Case Details", "Add", "Status", revStatus);

                string gridID = "gridCaseDetails";

                Grid gridControl = (Grid)FindControl(GetDecoratedName(gridID));

                // A server-side grid gets access ids; otherwise the grid state gets add and delete
                // flags and its outer container is shown or hidden by the view right.
                if (gridControl != null)
                {
                    gridControl.ViewAccessID = checkViewAccess ? 0 : -1;
                    gridControl.DeleteAccessID = checkDeleteAccess ? 0 : -1;
                    gridControl.AddAccessID = checkAddAccess ? 0 : -1;
                }

                else
                {
                    GridState gsControl = GetControlValueContaining<GridState>(GetDecoratedName(gridID));

                    if (gsControl != null)
                    {
                        gsControl.CanDelete = checkDeleteAccess;
                        gsControl.CanAdd = checkAddAccess;
                        result += base.ShowControl(GetDecoratedName(gridID) + "_Outer", checkViewAccess);
                    }
                }
            }

            return result;
        }

        private Result SetAccessOnReviewDetailArea()
        {
            Result result = Result.Success;

            string caseType = "";
            string revType = "";
            string revStatus = "";

            IReview reviewComp = (IReview)CompList.GetByID(m_Review);

            if (reviewComp != null)
            {
                caseType = reviewComp.Case.CaseType.CaseType;
                revType = reviewComp.ReviewType.Code;
                revStatus = reviewComp.Case.CaseInfoStatus.Code;
            }

            if (!string.IsNullOrEmpty(caseType.Trim()) && !string.IsNullOrEmpty(revType.Trim()) && !string.IsNullOrEmpty(revStatus.Trim()))
            {
                // Same pattern as the case detail area, using "View Review Details" in both paths.
                bool checkViewAccess = this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", caseType,
                    "Review", revType, "Record Review Results", "View Review Details", "View Review Details")
                    & this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", "Review",
                      "Record Review Results", "View Review Details", "View", "Status", revStatus);

                bool checkDeleteAccess = this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", caseType,
                    "Review", revType, "Record Review Results", "View Review Details", "Delete")
                    & this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", "Review",
                      "Record Review Results", "View Review Details", "Delete", "Status", revStatus);

                bool checkAddAccess = this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", caseType,
                    "Review", revType, "Record Review Results", "View Review Details", "Add")
                    & this.CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", "Review",
                      "Record Review Results", "View Review Details", "Add", "Status", revStatus);

                string gridID = "gridReviewDetails";

                Grid gridControl = (Grid)FindControl(GetDecoratedName(gridID));

                if (gridControl != null)
                {
                    gridControl.ViewAccessID = checkViewAccess ? 0 : -1;
                    gridControl.DeleteAccessID = checkDeleteAccess ? 0 : -1;
                    gridControl.AddAccessID = checkAddAccess ? 0 : -1;
                }

                else
                {
                    GridState gsControl = GetControlValueContaining<GridState>(GetDecoratedName(gridID));

                    if (gsControl != null)
                    {
                        gsControl.CanDelete = checkDeleteAccess;
                        gsControl.CanAdd = checkAddAccess;
                        result += base.ShowControl(GetDecoratedName(gridID) + "_Outer", checkViewAccess);
                    }
                }
            }

            return result;
        }

        private Result SetAccessFromReviewType(bool cameFromNextPrevious)
        {
            Result result = Result.Success;

            IReview reviewComp = (IReview)this.CompList.GetByID(m_Review);

            if (reviewComp != null)
            {
                // The case type is taken from the review type, not from the case, and the pair is
                // compared with CurrentRevType, which starts empty so the first call always
                // computes.
                string caseType = reviewComp.ReviewType.CaseType.CaseType;
                string revType = reviewComp.ReviewType.Code;

                // Tab access is recomputed only when the case/review type pair changes. Paging to
                // a review of the same type checks save again, since its case status can differ.
                if (CurrentRevType == null || CurrentRevType != (caseType + "/" + revType))
                {
                    CurrentRevType = caseType + "/" + revType;

                    result += this.SetAccessOnTabPanes(caseType, revType);

                    // check whether has access to save/close button
                    bool bSaveDisabled = !CurrentUser.HaveAccRight("CDR/Code Enforcement/Case Types/" + caseType + "/Review/" + revType + "/Record Review Results/Record Review Results",
                        "CDR/Code Enforcement/Status Codes/Review/Record Review Results/View/Status/" + reviewComp.Case.CaseInfoStatus.Code);

                    this.DisableSaveButton(bSaveDisabled);
                }
                else if (cameFromNextPrevious)
                {
                    // Same review type while paging: tabs stay as they are, but save access is
                    // rechecked for the new review's status.
                    this.DisableSaveButton(!CurrentUser.HaveAccRight("CDR/Code Enforcement/Case Types/" + caseType + "/Review/" + revType + "/Record Review Results/Record Review Results",
                        "CDR/Code Enforcement/Status Codes/Review/Record Review Results/View/Status/" + reviewComp.Case.CaseInfoStatus.Code));
                }

                // The update-status link is rechecked on every call, whichever branch ran.
                result += SetAccessOnUpdateStatusLink();
            }

            return result;
        }

        private Result SetAccessOnTabSwap()
        {
            Result result = Result.Success;

            return result;
        }

        private Result SetAccessGridItems(string caseType, string revType)
        {
            Result result = Result.Success;

            return result;
        }

        private Result SetAccessGridItemsInOnLoad(string caseType, string revType)
        {
            Result result = Result.Success;

            return result;
        }

        private Result SetAccessOnTabPanes(string caseType, string revType)
        {
            Result result = Result.Success;
            bool access;

            // Tab rights hang under this root; for "Housing" and "Initial" the review details
            // check is "CDR/Code Enforcement/Case Types/Housing/Review/Initial/Record Review
            // Results/View Review Details/View Review Details".
            string basePath = "CDR/Code Enforcement/Case Types/" + caseType + "/Review/" + revType + "/Record Review Results/";

            ICase cse = ((IReview)CompList.GetByID(m_Review)).Case;

            // Each of the six tabs in tpResultInfo is shown or hidden by a client command, based
            // on its case-type right and its status right for the case's status code.
            access = CurrentUser.HaveAccRight(basePath + "View Review Details/View Review Details",
                "CDR/Code Enforcement/Status Codes/Review/Record Review Results/View Review Details/View/Status/"
                + cse.CaseInfoStatus.Code);
            result += base.Page.AddCommand(new CmdShowTab("tpResultInfo", "tpgReviewDetailsPage", access));

            access = CurrentUser.HaveAccRight(basePath + "View Application Details/View Application Details",
                "CDR/Code Enforcement/Status Codes/Review/Record Review Results/View Case Details/View/Status/"
                + cse.CaseInfoStatus.Code);
            result += base.Page.AddCommand(new CmdShowTab("tpResultInfo", "tpgCaseDetailsPage", access));

            access = CurrentUser.HaveAccRight(basePath + "View Attachments/View Attachments",
                "CDR/Code Enforcement/Status Codes/Review/Record Review Results/View Attachments/View/Status/"
                + cse.CaseInfoStatus.Code);
            result += base.Page.AddCommand(new CmdShowTab("tpResultInfo", "tpgAttachments", access));

            // The conditions and log paths repeat their segment three times, unlike the other
            // tabs.
            access = CurrentUser.HaveAccRight(basePath + "View Conditions/View Conditions/View Conditions",
                "CDR/Code Enforcement/Status Codes/Review/Record Review Results/View Conditions/View Conditions/View/Status/"
                + cse.CaseInfoStatus.Code);
            result += base.Page.AddCommand(new CmdShowTab("tpResultInfo", "tpgConditions", access));

            access = CurrentUser.HaveAccRight(basePath + "View Log/View Log/View Log",
                "CDR/Code Enforcement/Status Codes/Review/Record Review Results/View Log/View Log/View/Status/"
                + cse.CaseInfoStatus.Code);
            result += base.Page.AddCommand(new CmdShowTab("tpResultInfo", "tpgLog", access));

            access = CurrentUser.HaveAccRight(basePath + "View Code Violations/View Code Violations",
                "CDR/Code Enforcement/Status Codes/Review/Record Review Results/View Code Violations/View/Status/"
                + cse.CaseInfoStatus.Code);
            result += base.Page.AddCommand(new CmdShowTab("tpResultInfo", "tpgCodeViolations", access));

            return result;
        }

		private Result SetAccessOnUpdateStatusLink()
		{
			Result result = Result.Success;
            IReview reviewComp = (IReview)CompList.GetByID(m_Review);
			
            if (reviewComp != null)
			{
                string[] access = { "CDR", "Code Enforcement", "Case Types", reviewComp.Case.CaseType.CaseType, "Review", reviewComp.ReviewType.Code,
					"Record Review Results", "View Code Violations", "Update" };
                string[] status = { "CDR", "Code Enforcement", "Status Codes", "Review", "Record Review Results", 
                                          "View Code Violations", "Update", "Status", reviewComp.Case.CaseInfoStatus.Code };

				// Update access needs both the case-type path and the status path; && skips the
				// status check when the first fails.
				bool hasUpdateAccess = this.CurrentUser.HasAccess(access) && this.CurrentUser.HasAccess(status);
                
                // When the label exists on the server its visibility is set directly; otherwise
                // the full control name is found among the posted control values and a Visible
                // attribute command is sent.
                Label lblCtl = (Label)this.FindControl("lblUpdateStatus");
                if ( lblCtl != null)
                {
                    lblCtl.IsVisible = hasUpdateAccess;
                }
                else
                {
                	string fullName = GetControlName("lblUpdateStatus");

                	if (!fullName.Equals(NullDefault.StringDefault))
                	{
                    	result += base.SetControlAttribute (fullName, "Visible", hasUpdateAccess);
                	}
                }
			}
			else
			{
				result += new Result(ResultCodesApplet.NULLComplist, ResultSeverity.Error,"Unable to retrive Inspection object from the complist in SetAccessOnUpdateStatusLink()");
			}
			
			return result;
		}

        private string GetControlName(string sName)
        {
            string sFullName = "";

            // Returns the first control value key ending in sName, or an empty string when none
            // matches; enumeration order decides between several matches.
            System.Collections.IDictionaryEnumerator _enum = base.VContext.ControlValues.GetEnumerator();

            if (_enum != null)
            {
                while (_enum.MoveNext())
                {
                    if (_enum.Key.ToString().EndsWith(sName))
                    {
                        sFullName = _enum.Key.ToString();
                        break;
                    }
                }
            }
            return sFullName;
        }
        
		#endregion
    }
    #endregion

}
