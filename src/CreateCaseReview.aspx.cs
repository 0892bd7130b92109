/*
 * Creates a review for a code enforcement case and saves it onto the case. SetDefaultValues puts
 * four components into the applet's component list: Review, Case, ReReview and ReviewProblem.
 * SaveCaseReview then reads the page fields, checks them through Validate and adds the review with
 * the Case component's AddReview. Each popup first stores the ID of the requesting control in
 * session under SessionPopupSource, and PopupClosed writes the picked value back into that
 * control. Saving a review that schedules a re-review takes two passes. The first opens a modal
 * window. OnReReviewOkay sets the "SaveReview" state value to "true", and the next SaveCaseReview
 * then skips validation and records the re-review. The small page class at the end only declares
 * result controls and wires an empty load handler.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Core.AccessControl;
using Welririx.Resources;
using Welririx.CDR;
using System.Web.UI.WebControls.WebParts;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// This is an Applet to create a case review.
	/// </summary>	
    public class CreateCaseReviewApplet : ChildVisualApplet
    {
        //Internal Variables
        private const string m_REVIEW = "Review";
        /// <summary>
        /// Component-list ID of the review that holds the re-review details. OnReReviewOkay edits
        /// it and ScheduleReReview passes it to RecordReviewResult.
        /// </summary>
        private const string m_CaseReReview = "ReReview";
        /// <summary>
        /// Component-list ID of the IViolatedCode component that ScheduleReReview passes as
        /// resolution info.
        /// </summary>
        private const string m_CaseResolutionInfo = "ReviewProblem";
        /// <summary>
        /// Replaced in InitialLoad by the page's ebReviewActualTime box and carried between
        /// requests through state. SaveCaseReview uses its ID to attach the negative-time message.
        /// </summary>
        private EditBox ebActualTime = new EditBox();

        #region Constructor

        public CreateCaseReviewApplet()
        {
        }

        #endregion //Constructor
    
        /// <summary>
        /// Points to the same page that both InitView overloads display.
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                return PagePath + "/CreateCaseReview.aspx";
            }
        }


        /// <summary>
        /// The key joins this applet's instance ID with a suffix. The popup source ID stored under
        /// it therefore belongs to this instance and is not shared with another applet's session
        /// entry.
        /// </summary>
        protected string SessionPopupSource
        {
            get
            {
                return VContext.InstanceId + "_SOURCE";
            }
        }

        #region Initializations

        /// <summary>
        /// Shows the page with no preset case, so the case number box stays editable.
        /// </summary>
        public override Result InitView()
        {
            return SetViewPage( PagePath + "/CreateCaseReview.aspx" );
        }

        /// <summary>
        /// If InitView(object) stored a non-empty case number, the case number box is disabled so
        /// the preset case can't be changed. The stored number is then cleared in every case, so it
        /// affects only this first load.
        /// </summary>
        protected override Result InitialLoad()
        {
            Result res = base.InitialLoad();
            EditBox control = FindControl("ebCaseNumber") as EditBox;
            string strInitCase = GetStateValue("InitialCaseNo") as string;
            if ( control != null && strInitCase != null && strInitCase.Length > 0 )
            {
                control.Enabled = false;
            }
            ClearStateValue("InitialCaseNo");

           // The edit box found on the page is saved to state right away. RetrieveStateSettings
           // can then restore it on later requests, before SaveCaseReview needs its ID.
           ebActualTime = FindControl<EditBox>("ebReviewActualTime");
           SaveStateValue( "ebActualTime",ebActualTime);
            return res;
        }

        // This method initializes this Applet with a case, using its case number.
        public Result InitView( ICase comp )
        {
            // Passes the case's number to the key overload, which does the actual setup.
            return InitView( comp.CaseNumber );
        }	

        // This method initializes this Applet with a case number.
        public Result InitView( object objKey )
        {
            Result res = Result.Success;
           
            // The key must be a string or null. Any other type makes this cast throw
            // InvalidCastException.
            string strCaseNo = ( string )objKey;

            // Save the given key to use it later in the initial value setting.
            SaveStateValue( "InitialCaseNo", objKey );

            // Opens an 800 by 636 window. The components are filled after the open call, and that
            // happens only when a number was given.
            res = OpenWindow( PagePath + "/CreateCaseReview.aspx", 800, 636 );
            if ( strCaseNo != null )
            {
                // The number is written both into the review's own case and into the separate Case
                // component. SaveCaseReview later reloads the first one and calls AddReview on the
                // second.
                IReview objReview = ( IReview )CompList.GetByID( m_REVIEW );
                objReview.Case.CaseNumber = strCaseNo;
                ICase oCase = ( ICase )CompList.GetByID( "Case" );
                if ( oCase != null )
                {
                    oCase.CaseNumber = strCaseNo;
                }
            }
            return res;
        }
        #endregion

        /// <summary>
        /// Runs only if the base defaults succeed. It adds each of the four working components only
        /// when its ID is not yet in the list, so components that already exist keep their current
        /// data.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result res = base.SetDefaultValues();
            if( res.IsSuccess )
            {
                // Add a new Review object and a new Case object to the list of components,
                // unless they already exist.
                if( CompList.GetByID( m_REVIEW ) == null )
                {
                    CompList.Add( "Welririx.CDR.CodeEnforcement.Review", m_REVIEW );
                }
                if( CompList.GetByID( "Case" ) == null )
                {
                    CompList.Add( "Welririx.CDR.CodeEnforcement.Case", "Case" );
                }

                // Add new Review objects for Re-Review and Case Resolution Information, unless
                // they already exist.
                IReview reReview = ServerApplication.NewComponent<IReview>( CurrentUser );
                // The re-review component is created before the check. When the ID is already
                // taken, the new object is not added and the existing one is kept.
                if( CompList.GetByID( m_CaseReReview ) == null )
                {
                    CompList.Add( reReview, m_CaseReReview );
                }
                // Same pattern as above, but for the resolution info that ScheduleReReview passes
                // on.
                IViolatedCode resolutionInfo = ServerApplication.NewComponent< IViolatedCode >( CurrentUser );
                if( CompList.GetByID( m_CaseResolutionInfo ) == null )
                {

                    CompList.Add( resolutionInfo, m_CaseResolutionInfo );
                }
            }
            return res;
        }

        /// <summary>
        /// Registers one page item that joins this page to the Case type name and the Review
        /// component ID.
        /// </summary>
        public override Result GetMainBusObjPageCollection( out BusObjPageCollection BusObjColl )
        {
            // create page collection list
            BusObjColl = new BusObjPageCollection();

            // Get the main object page.

            BusObjColl.Add( new BusObjPageItem( @"CreateCaseReview.aspx", "Welririx.CDR.CodeEnforcement.Case", m_REVIEW ) );

            return Result.Success;
        }
        /// <summary>
        /// Removes every state value this applet sets, plus the popup source entry in session.
        /// Leftover values would otherwise change the next load or save, for example by disabling
        /// the case box or skipping validation.
        /// </summary>
        protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue("InitialCaseNo");
            if (VContext.Session[SessionPopupSource] != null)
                VContext.Session.Remove(SessionPopupSource);
            ClearStateValue("SaveReview");
            ClearStateValue("ebActualTime");
        }

        /// <summary>
        /// Works as a pair with RetrieveStateSettings, so the actual-time edit box survives between
        /// requests.
        /// </summary>
        protected override void SaveStateSettings()
        {
            base.SaveStateSettings();
            SaveStateValue("ebActualTime", ebActualTime);
        }

        /// <summary>
        /// Restores the box saved above. If nothing was saved, the cast yields null.
        /// </summary>
        protected override Result RetrieveStateSettings()
        {
            Result res = base.RetrieveStateSettings();
            ebActualTime = (EditBox)GetStateValue("ebActualTime");
            return res;
        }

        #region Routine To Save Case Review

        /// <summary> 
        /// Save the review to the database.
        /// </summary>
        /// <returns> The Result of the save operation. Result.Success if the save is
        /// successful. </returns>
        public Result SaveCaseReview()
        {
            Result res = Result.Success;
            bool failed = false;
            // Stays empty unless OnReReviewOkay stored "true". Any value other than "true" means
            // the first pass: the review type lookup and Validate both run.
            string rereview = "";
            if (GetStateValue("SaveReview") != null)
            {
                rereview = (string)GetStateValue("SaveReview");
            }

            // Any actual time that contains a minus sign is rejected before anything else happens.
            // For example, "-5" sets the "NegativeActualTime" validation message and returns
            // without saving. Any other text containing a hyphen is rejected the same way.
            string sActualTime = Welririx.Core.Converter.CastToString(base.GetControlValueContaining("ebReviewActualTime"));
            if ( sActualTime.Length > 0 && sActualTime.Contains("-"))
            {
                string key = "NegativeActualTime";
                Page.AddCommand(new CmdSetValidationMsg(ebActualTime.ID, LoadLocalString(key, key)));
            }
            else
            {
                // Nothing is saved unless both the Review and the Case components exist. Otherwise
                // res stays Success and the method ends without any message.
                IReview oComponent = (IReview)CompList.GetByID(m_REVIEW);
                ICase oCase = (ICase)CompList.GetByID("Case");

                if (oComponent != null && oCase != null)
                {
                    if (rereview.CompareTo("true") != 0)
                    {
                        String reviewtype = "";
                        String reviewdesc = "";
                        reviewtype = (String)base.GetControlValContaining("ebReviewType");
                        reviewdesc = (String)base.GetControlValContaining("ebReviewDescription");

                        // Reloads the review's case from the number in the case box. The case's
                        // type key is then copied into the review type, so that review type
                        // lookups and checks are scoped to that case type.
                        oComponent.Case.CaseNumber = (string)GetControlValue("ebCaseNumber");
                        oComponent.Case.LoadByID();
                        oComponent.ReviewType.CaseType.CaseTypeKey = oComponent.Case.CaseType.CaseTypeKey;
                        // Runs only when the description is empty. It loads the review types whose
                        // case type matches and whose code is Like the typed text.
                        if (reviewdesc == "")
                        {
                            IReviewTypeCollection oReviewTypeCollection = NewComponent<IReviewTypeCollection>();
                            DBOperativeCollection oReviewFilterCollection = new DBOperativeCollection();
                            oReviewFilterCollection.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "ReviewType.CaseType", ComparisonOperator.Equal, oComponent.Case.CaseType.CaseTypeKey));
                            oReviewFilterCollection.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "ReviewType.Code", ComparisonOperator.Like, reviewtype));
                            oReviewTypeCollection.Load(oReviewFilterCollection);
                            // Several matches open the review type popup so the user can choose
                            // one, and the save stops here. One match fills in the description. No
                            // match changes nothing, and validation decides.
                            if (oReviewTypeCollection.Count > 1)
                            {
                                res = res + CaseReviewTypePopup();
                                return res;
                            }
                            else if (oReviewTypeCollection.Count == 1)
                            {
                                // Loads the single matching review type by its typed code and case
                                // type key to get its description.
                                IReviewType oReviewType = NewComponent<IReviewType>();
                                oReviewType.Code = reviewtype;
                                oReviewType.CaseType.CaseTypeKey = oComponent.Case.CaseType.CaseTypeKey;
                                oReviewType.Load();
                                res = res + SetControlValueContaining("ebReviewDescription", oReviewType.Description);
                            }
                        }

                        // Validate reports blocking problems through failed. Its messages come
                        // back merged into res.
                        res = res + Validate(oComponent, oCase, out failed);
                    }


                    // Goes on only when there is no failure, no no-data-found result and no
                    // validation failure.
                    if (res.IsSuccess && !res.IsNoDataFound && !failed)
                    {
                        // On the first pass, a result whose action is ScheduleReReview opens the
                        // re-review modal and returns without saving. The save then runs again
                        // after the modal's OK button sets "SaveReview".
                        if (rereview.CompareTo("true") != 0 && oComponent.ReviewResult.ResultAction == CaseReviewResultAction.ScheduleReReview)
                        {
                            res = res + OpenModalWindow(PagePath + "/CaseReReview.aspx", 700, 636, "Schedule Re-Review");
                            return res;
                        }
                        else
                        {
                            // When a scheduled date is already set, AddReview is skipped and res
                            // is left as it was.
                            if (oComponent.ScheduledDateTime == NullDefault.DateTimeDefault)// check whether review has been scheduled
                            {              
                                // The current user's employee is recorded as the one who scheduled
                                // the review.
                                oComponent.ScheduledBy.EmployeeID = CurrentUser.Employee.EmployeeID;
                                res = res + oCase.AddReview(oComponent);
                            }
                            if (res.HasFailed)
                            {
                                // Only the invalid review type rule has a message of its own. That
                                // message is shown on the review type box.
                                if (res.Code == BusinessRules.InvalidReviewType)
                                    res = res + DisplayMessage("InvalidReviewType", "ebReviewType");
                            }
                            else if (res.IsSuccess)
                            {	
                                // On the second pass, the re-review and resolution info collected
                                // by the modal are recorded against this review.
                                if (rereview.CompareTo("true") == 0)
		                        {
                                    res = res + ScheduleReReview(oComponent);
		                        }
                                if (res.IsSuccess)
                                {
                                    // Only a review with a non-blank result code moves the case on
                                    // to its next state.
                                    if (oComponent.ReviewResult.Code.Trim() != "")
                                    {
                                        res = res + oCase.ProcessNextState();
                                    }
                                    if (res.IsSuccess)
                                    {
                                        // The keys are read after the save, so ReviewKey holds the
                                        // new review's number for the "Successfully created Review
                                        // #" message.
                                        int caseKey = oComponent.Case.CaseKey;
                                        string reviewKey = oComponent.ReviewKey.ToString();
                                        int intReviewkey = oComponent.ReviewKey;
                                        // there is a caller applet
                                        if (ParentDelegate != null)
                                        {
                                            // When another applet opened this one, the view closes
                                            // back to it and passes the case key, the success
                                            // message and the review viewer with the review key.
                                            CloseView(caseKey, null, true, true, caseKey, "Successfully created Review #", reviewKey, "", "Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet", intReviewkey);
                                        }
                                        else
                                        {
                                            // With no caller, the user goes to the home page and
                                            // the status applet opens with the same success
                                            // message and viewer arguments.
                                            ReturnToHomePage();
                                            CallChildApplet("Welririx.CDR.CodeEnforcement.CodeEnforcementStatusApplet", null, true, true, caseKey, "Successfully created Review #", reviewKey, "", "Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet", intReviewkey);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return res;
        }
        #endregion

        #region Validate
        /// <summary>
        /// Returns the messages in res and sets failed when a rule blocks saving. A null review or
        /// case returns Success with failed false.
        /// </summary>
        public Result Validate(IReview objReview, ICase oCase, out bool failed)
        {
            Result res = Result.Success;
            failed = false;
            if (objReview != null && oCase != null)
            {
                // The review type is validated only when a type key of at least 1 is set and the
                // code is neither empty nor a single space.
                if (objReview != null && oCase != null && objReview.ReviewType.ReviewTypeKey >= 1
                            && objReview.ReviewType.Code.Length > 0
                            && objReview.ReviewType.Code.CompareTo(" ") != 0)
                {
                    objReview.ReviewType.ValidateReviewType();
                }
                // if review result is empty clear result info
                if (objReview.ReviewResult.Code.Trim().Equals(NullDefault.StringDefault))
                {
                    // Clears the result and the result-by employee when the trimmed result code
                    // equals the string default, so that no partial result is saved.
                    objReview.ReviewResult.Clear();
                    objReview.ResultBy.Clear();
                }

                // Run the standard server-side validation on the data.
                if (ValidatePageControls() && res.IsSuccess)
                {
                    // The order matters. The page controls must validate first. Then both security
                    // paths must resolve to access IDs, and after that the user must hold access
                    // to both of them.
                    Result resReviewType, resReviewStatus;
                    String strCaseType = objReview.Case.CaseType.CaseType;
                    String strReviewType = objReview.ReviewType.Code;
                    // One path is for creating a review of this case type and review type. The
                    // other is for creating a review in the case's current status.
                    String[] strReviewTypeSecID = new String[] { "CDR", "Code Enforcement", "Case Types", strCaseType, m_REVIEW, strReviewType, "Create Review","Create Review" };
                    String[] strStatusReviewSecID = new String[] { "CDR", "Code Enforcement", "Status Codes",m_REVIEW,"Create Review","Status",objReview.Case.CaseInfoStatus.Code};
                    CurrentUser.GetAccessId(strReviewTypeSecID, out resReviewType);
                    CurrentUser.GetAccessId(strStatusReviewSecID, out resReviewStatus);
                    if (resReviewType.IsSuccess && resReviewStatus.IsSuccess)
                    {
                        if (CurrentUser.HasAccess(strReviewTypeSecID) && CurrentUser.HasAccess(strStatusReviewSecID))
                        {

                            // Fills a blank or single-space number on the Case component from the
                            // review's case, so AddReview works on the same case.
                            if (oCase.CaseNumber.Length == 0 || oCase.CaseNumber.CompareTo(" ") == 0)
                                oCase.CaseNumber = objReview.Case.CaseNumber;

                            // Record Review Result
                            strReviewTypeSecID = new String[] { "CDR", "Code Enforcement", "Case Types", strCaseType, m_REVIEW, strReviewType, "Record Review Results","Record Review Results" };
                            // The record-results paths are checked only when a result code was
                            // entered. A review with no result skips these checks.
                            strStatusReviewSecID = new String[] { "CDR", "Code Enforcement", "Status Codes", m_REVIEW, "Record Review Results", "View", "Status", objReview.Case.CaseInfoStatus.Code };
                            if (objReview.ReviewResult.Code.Trim() != "")
                            {
                                if (!CurrentUser.HasAccess(strReviewTypeSecID) || !CurrentUser.HasAccess(strStatusReviewSecID))
                                {
                                    res = res + DisplayMessage("InvalidResultsAccess", "ebReviewResult");
                                    failed = true;
                                }
                                else
                                {
                                    // The result code must be allowed by the review result filter
                                    // for this review type. Otherwise a message is shown, but the
                                    // result-by default below still runs.
                                    if (!CDRUtils.ValidateFilterCode(CDRProductFamily.CodeEnforcement, CDRFilterCodeGroupType.ReviewResult, objReview.ReviewType.ReviewTypeKey, objReview.ReviewResult.Code, CurrentUser))
                                    {
                                        res = res + DisplayMessage("InvalidResult", "ebReviewResult");
                                        failed = true;
                                    }

                                    // A blank or single-space result-by employee defaults to the
                                    // current user's employee.
                                    if (objReview.ResultBy.EmployeeID.CompareTo(" ") == 0 || objReview.ResultBy.EmployeeID.Length <= 0)
                                        objReview.ResultBy.EmployeeID = CurrentUser.Employee.EmployeeID;
                                }
                            }
                        }
                        else
                        {
                            // Both access IDs resolved, but the user lacks at least one of the two
                            // rights.
                            res = res + DisplayMessage("InvalidUserAccessReviewType", "ebReviewType");
                            failed = true;
                        }
                    }
                    else
                    {
                        // At least one of the two security paths could not be resolved to an
                        // access ID.
                        res = res + DisplayMessage("InvalidReviewTypeAccess", "ebReviewType");
                        failed = true;
                    }
                }
                else
                {
                    // The page-control validation failed. No message is added here, so the save is
                    // blocked without a message from this method.
                    failed = true;
                }
            }
            return res;
        }
        #endregion

        #region Schedule Re-Review

        /// <summary>
        /// Records the re-review result only when the review, the re-review and the resolution info
        /// all exist. Otherwise it returns Success and records nothing.
        /// </summary>
        public Result ScheduleReReview(IReview objReview)
        {
            Result res = Result.Success;
            IReview reReview = ( IReview )CompList.GetByID( m_CaseReReview );
	
	        IViolatedCode resolutioninfo = ( IViolatedCode )CompList.GetByID( m_CaseResolutionInfo );

	        if( objReview != null && reReview != null && resolutioninfo != null )
	        {
		        res = res + objReview.RecordReviewResult( reReview, resolutioninfo );
	        }
	
	        return res;
        }
        #endregion

        /// <summary>
        /// Open Message Box.
        /// </summary>
        /// <param name="strControlID"> Control need to notify. </param>
        /// <returns></returns>
        private Result DisplayMessage(string p_strMsgID, string p_strControlID)
        {
            // If the local string fails to load, nothing is shown and the failure goes back in
            // res.
            Result res = Result.Success;

            String theMsg = NullDefault.StringDefault;
            res = res + ServerApplication.Strings.LoadLocalString(ref theMsg, this, p_strMsgID);
            if (res.IsSuccess)
            {
                // A control ID equal to the string default shows an error message box instead of a
                // message on a control.
                if (p_strControlID.Equals(NullDefault.StringDefault))
                {
                    res = res + OpenMessageBox(theMsg, CmdShowMessageBox.MessageBoxType.Error);
                }
                else
                {
                    res = res + SetValidationMessage(p_strControlID, theMsg);
                }
            }

            return res;
        }

        #region Case Popup Window
        /// <summary>
        /// Stores the calling control's ID so that PopupClosed knows which box gets the picked case
        /// number. The popup receives a single true argument.
        /// </summary>
        public Result CasesPopup()
        {
            Result res = Result.Success;
            object[] List = new object[1];
            List[0] = true;
            VContext.Session[SessionPopupSource] = VContext.SourceID;
            res = CallChildApplet("Welririx.CDR.CodeEnforcement.CodeEnforcementPopupApplet", new EventDelegate(PopupClosed), List);

            return res;
        }

        /// <summary>
        /// Reloads the review's case from the case number box before opening the popup. The popup
        /// then receives the review with the case's type, together with the typed review type and
        /// description.
        /// </summary>
        public Result CaseReviewTypePopup()
        {
            Result res = Result.Success;

            String reviewtype = "";
			String reviewdesc = "";
			reviewtype = ( String )base.GetControlValContaining( "ebReviewType" );
			reviewdesc = ( String )base.GetControlValContaining( "ebReviewDescription" );
			IReview objReview = ( IReview )CompList.GetByID( m_REVIEW );
            if (objReview != null)
            {
                objReview.Case.CaseNumber = (string)GetControlValue("ebCaseNumber");
                objReview.Case.LoadByID();
            }
            VContext.Session[SessionPopupSource] = VContext.SourceID;
			res = CallChildApplet( "Welririx.CDR.CodeEnforcement.CaseReviewTypePopupApplet", new EventDelegate( PopupClosed ), true, objReview, true, reviewtype, reviewdesc );
            
            return res;
        }

        /// <summary>
        /// Handles two callback shapes. A GridState writes the selected cells into the source
        /// control. Any other first element is converted to text and written there.
        /// </summary>
        public Result PopupClosed(params object[] info)
        {
        //called back from the cases code enforcement popup window
            if ( info != null && info.Length > 0 && info[ 0 ] is GridState )
            {
                // The session key is removed before any value is written, so a later callback
                // can't reuse a stale source control.
                if ( VContext.Session[ SessionPopupSource ] != null )
                {
                    string strPopupSource = ( string )VContext.Session[ SessionPopupSource ];
                    VContext.Session.Remove( SessionPopupSource );
                    // The picked value shows in the source box instead of the bound component's.
                    PerformToWindow = false;

                    // Every matching column goes into the same source control, so the last
                    // matching cell wins. For example, a row with the code cell before the
                    // description cell leaves the description in the box.
                    GridState m_objSelected = info[ 0 ] as GridState;
                    if ( m_objSelected != null && m_objSelected.SelectedRows.Count > 0 )
                    {
                        foreach ( GridState.GridRow oRow in m_objSelected.SelectedRows )
                        {
                            foreach ( GridState.GridCell cell in oRow.Cells )
                            {
                                if ( cell.Column.ID != null )
                                {
                                    if ( cell.Column.Bind.CompareTo( "ReviewType.Code" ) == 0 )
                                    {
                                        //set reviewtype
                                        SetControlValue( strPopupSource, cell.Value.ToString() );
                                    }
                                    else if ( cell.Column.Bind.CompareTo( "ReviewType.Description" ) == 0 )
                                    {
                                        //set description
                                        SetControlValue( strPopupSource, cell.Value.ToString() );
                                    }
                                    else if ( cell.Column.Bind.CompareTo( "ReviewType.ReviewTypeKey" ) == 0 )
                                    {
                                        // int.Parse throws FormatException if the cell value is
                                        // not an integer.
                                        int intReviewTypeKey = int.Parse( cell.Value.ToString() );
                                        // Only keys above 1 are applied. A key of 1 or less leaves
                                        // the review's current type key in place.
                                        if ( intReviewTypeKey > 1 )
                                        {
                                            IReview objReview = ( IReview )CompList.GetByID( m_REVIEW );
                                            if ( objReview != null )
                                            {
                                                objReview.ReviewType.ReviewTypeKey = intReviewTypeKey;
                                            }
                                        }
                                    }
                                    else if (cell.Column.Bind.CompareTo("Case.CaseNumber") == 0 || cell.Column.Bind.CompareTo("Code") == 0)
                                    {
                                        SetControlValue(strPopupSource, cell.Value.ToString());
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if ( info != null && info.Length > 0 && VContext.Session[ SessionPopupSource ] != null )
            {
                // Handles a popup that returns a plain value. That value's text goes into the
                // control that opened the popup.
                string strPopupSource = ( string )VContext.Session[ SessionPopupSource ];
                VContext.Session.Remove( SessionPopupSource );
                SetControlValue( strPopupSource, info[ 0 ].ToString() );
            }
            // Always returns Success, so a callback never reports a failure to the caller.
            return Result.Success;
        }

        /// <summary>
        /// Opens the result code popup only when the Review component exists. The popup receives a
        /// new result component that holds the code currently in the result box.
        /// </summary>
        public Result OnResultCodePopup()
        {
            Result res = Result.Success;
            IReviewResult oReviewResult = ( IReviewResult )ServerApplication.NewComponent( "Welririx.CDR.CodeEnforcement.ReviewResult", null, CurrentUser );
            if ( oReviewResult != null )
            {
                // If the component is not created, the next call reads oReviewResult.Code and throws.
                oReviewResult.Code = (string)GetControlValueContaining( "ebReviewResult" );
            }
            IReview objReview = ( IReview )CompList.GetByID( m_REVIEW );
            if (objReview != null)
            {
                VContext.Session[SessionPopupSource] = VContext.SourceID;
                res = CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewResultCodePopupApplet", new EventDelegate(PopupClosed), oReviewResult);
            }

            return res;
        }

        #endregion

        #region Button Actions

        /// <summary>
        /// Runs in the re-review modal. Nothing happens unless the page controls validate and the
        /// re-review component exists.
        /// </summary>
        public Result OnReReviewOkay()
        {
            Result res = Result.Success;
            if( ValidatePageControls() )
            {
		        IReview reReview = ( IReview )CompList.GetByID( m_CaseReReview );
		        if( reReview != null )
		        {
			        // The re-review counts as assigned only when its assigned employee ID is
			        // neither empty nor a single space.
			        if( reReview.AssignedTo != null && reReview.AssignedTo.EmployeeID.Length > 0 
				        && reReview.AssignedTo.EmployeeID.CompareTo( " " ) != 0 )
			        {
				        reReview.IsAssigned = true;
			        }
			        else
			        {
				        reReview.IsAssigned = false;
			        }
                    // The modal is closed with "SaveCaseReview". Then "SaveReview" is set to
                    // "true", so the next SaveCaseReview skips validation and schedules the
                    // re-review.
                    res = CloseModalView("SaveCaseReview");
                    SaveStateValue("SaveReview", "true");
                }			
            }
            return res;
        }
        public Result OnCancelClick()
        {
            // Closes the modal without setting "SaveReview". The pending review therefore stays on
            // its first pass.
            return CloseModalView(false);
        }
        #endregion
    }

    /// <summary>
    /// Page for recording case review results.
    /// </summary>
    public class CaseReviewRecordResultGroup : Welririx.UI.Web.Controls.Page
    {
        /// <summary>
        /// Controls for recording review results. This class's own code reads none of them.
        /// </summary>
        protected UserControlContainer uccSwap;
        protected GroupBox gbMain;
        protected EditBox ebInspStartedDate;
        protected EditBox ebInspComplDate;
        protected EditBox ebInspResultDate;
        protected EditBox ebActualTime;
        protected EditBox ebRevResult;
        protected NavigationBar nbReviewResults;

        #region Page_Load

        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        #endregion

        #region Web Form Designer generated code
        /// <summary>
        /// InitializeComponent runs before base.OnInit, so the Load handler is attached before the
        /// page's Load event fires.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion

        private void ebInspResultDate_TextChanged(object sender, EventArgs e)
        {

        }

    }
}
