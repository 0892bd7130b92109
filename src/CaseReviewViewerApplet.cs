/*
 * Drives a viewer window for one code-enforcement case review. SetDefaultValues registers review
 * and template-setup components in CompList, the InitView overloads load a review by key and open
 * the window, and the next/previous handlers switch to another key. Tab rule methods fill each tab
 * with a user control and then apply permissions. Each right combines a case-type path and a
 * case-status path for the current review. State values for zoom view, the "caseType/reviewType"
 * pair and the asset flag steer these steps and are cleared in CleanUpStateSettings. Constraint
 * records matched on control type and the case's process state hide or lock fields, and child
 * popups call back into reload methods that refresh the review and its grids.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Collections;
using System.Collections.Generic;
using Welririx.UI.Web;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Property;
using Welririx.CDR;
using Welririx.AssetManagement;


namespace Welririx.CDR.CodeEnforcement
{
	public class CaseReviewViewerApplet : Welririx.UI.Web.InfoViewerApplet
	{
		/// <summary>
		/// Component ID of the review in CompList. The same text is also a segment of every access
		/// path built here, for example ".../Case Types/X/Review/Y/View Review/...", so changing it
		/// changes both the component lookups and the permission checks.
		/// </summary>
		private	const string m_REV	= "Review";
		/// <summary>
		/// Component ID of the template setup; InitView opens the viewer window only when a
		/// component is registered under this ID.
		/// </summary>
		private	const string m_TMPL	= "TemplateSetup";
		private const int m_nActionAdd = 1;
		private const int m_nActionUpd = 2;

		/// <summary>
		/// Resource key of the message OnRecordResult shows when no history rows are selected.
		/// </summary>
		private const string NoSelectedReviewsLocalizedKey = "NoSelectedReviews";
		/// <summary>
		/// Passed to GetControlValContaining in OnRecordResult and OnRecordResultCallback to find
		/// the history grid state.
		/// </summary>
		private const string HistoryGridKey = "historyGrid";

		/// <summary>
		/// Popup applets opened by OnAddCaseDetail and OnAddReviewDetail to pick a detail type;
		/// their close callbacks add the chosen detail.
		/// </summary>
		private	const string CaseDetailsPopupAppletMoniker				= "Welririx.CDR.CodeEnforcement.CaseDetailsPopupApplet";
		private	const string ReviewDetailsPopupAppletMoniker	= "Welririx.CDR.CodeEnforcement.CaseReviewDetailsPopupApplet";
		/// <summary>
		/// Component monikers used to create a single case or review detail, both for deletion
		/// checks and for adding a picked detail type.
		/// </summary>
		private	const string CaseDetailMoniker				= "Welririx.CDR.CodeEnforcement.CaseDetail";
		private	const string ReviewDetailMoniker	= "Welririx.CDR.CodeEnforcement.ReviewDetail";

		//These need to be local constants because the permission will not be tagged as hidden so
		//it will appear in the admin applet permissions section
		private const string m_Asset = "Asset Management";

		/// <summary>
		/// Session key scoped to this applet instance, for example InstanceId "A1" gives
		/// "A1_SOURCE". The parcel, property, address and detail launchers store the caller's
		/// SourceID under it, and CleanUpStateSettings removes it.
		/// </summary>
		protected string SessionPopupSource
		{
			get { return VContext.InstanceId + "_SOURCE"; }
		}

		protected bool HasAsset
		{
			get
			{
				// Computed once and cached in state. The code-enforcement template setup must have
				// ShowAsset on, and the user must hold the server license named by m_Asset. Later
				// reads return the cached bool until CleanUpStateSettings clears it or the setter
				// overwrites it.
				if(GetStateValue("HasAsset") == null)
				{
					Result result = Result.Success;
					ITemplateSetup compTS = NewComponent<ITemplateSetup>();
					compTS.CDRProductFamily = CDRProductFamily.CodeEnforcement;
					compTS.LoadByKey();
					bool bHasAsset = compTS.ShowAsset && CurrentUser.HasPurchasedServerLicense(m_Asset);

					SaveStateValue("HasAsset", bHasAsset);
					return bHasAsset;
				}
				return (bool) GetStateValue("HasAsset");
			}
			set { SaveStateValue("HasAsset", value); }
		}

		protected string CurrentRevType
		{
			get
			{
				// Missing state reads as an empty string, which BaseAccessPath treats as no
				// current review type.
				if(GetStateValue("CurrentRevType") == null)
				{
					return "";
				}
				return (string)GetStateValue("CurrentRevType");
			}
			set
			{
				SaveStateValue("CurrentRevType", value);
			}
		}

		public string AccessType
		{
			get { return "ReviewViewer"; }
		}

		public string BaseAccessPath
		{
			// Builds the permission root from CurrentRevType. For example "X/Y" gives "CDR/Code
			// Enforcement/Case Types/X/Review/Y/View Review/"; with no stored type the result is
			// null.
			get
			{
				//If in the Review then the CurrentRevType will be the review type, in inspection view CurrentRevType will be the inspection type
				if( !string.IsNullOrEmpty(CurrentRevType))
				{
					// Only the first two '/'-separated parts are read: the case type, then the
					// review type.
					string caseType = CurrentRevType.Split('/')[0];
					string revType = CurrentRevType.Split('/')[1];

					return "CDR/Code Enforcement/Case Types/" + caseType + "/Review/" + revType + "/View Review/";
				}
				return null;
			}
		}

		/// <summary>
		///	Overriding the pageURL to make it easier
		/// </summary>
		protected override string PageUrl
		{
			get{return  PagePath + "/CaseReviewViewer.aspx"; }
		}

		public override Result InfoEditButtonClicked(string editID)
		{
			Result res = Result.Success;

			IReview rev = (IReview) CompList.GetByID(m_REV);
			// Editing needs Update on both the case-type path for this review type and the status
			// path for the case's current status. If either check fails, the base edit handler is
			// skipped and the localized "NoEditAccess" message is shown instead.
			bool hasUpdateAccess = true;

			//the update permissions are the ones that will prevent users from accessing the edit screen.
			string[] pathToCheckUpdate = new string[8]
				{ "CDR", "Code Enforcement", "Case Types", rev.Case.CaseType.CaseType, m_REV, rev.ReviewType.Code, "View Review", "Update"};//View Update
			string[] pathToCheckStatusUpdate = new string[8]
				{ "CDR", "Code Enforcement", "Status Codes", m_REV, "View Review", "Update", "Status", rev.Case.CaseInfoStatus.Code};//View Update

			hasUpdateAccess = CurrentUser.HasAccess(pathToCheckUpdate) && CurrentUser.HasAccess(pathToCheckStatusUpdate);

			if (hasUpdateAccess)
				res = base.InfoEditButtonClicked(editID);
			else
			{
				string sMsg = LoadLocalString("NoEditAccess");
				res = OpenMessageBox(sMsg);
			}

			return res;
		}

		/// <summary>
		/// Removes every state key this class writes, plus the session popup source, so the next
		/// use of this instance recomputes zoom mode, review type and the asset flag.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();

			ClearStateValue("CurrentRevType");
			ClearStateValue("InOriginalInitialLoad");
			ClearStateValue("IsZoomView");
			ClearStateValue("IsCheckStatusGrid");

			VContext.Session.Remove(SessionPopupSource);
			ClearStateValue("HasAsset");
		}

		//This is the FillContent()
		protected override Result InitialLoad()
		{
			Result res = Result.Success;
			// The flag lives only for the duration of this method. InitialLoad(string) sees it and
			// skips its tab-swap access step, and it is cleared near the end whatever the result.
			SaveStateValue("InOriginalInitialLoad", true); //used as a flag to avoid resetting access on tabpane during tab swapping

			CaseReviewViewer	loPage	= VContext.Page as CaseReviewViewer;

			// Runs before base.InitialLoad so that CurrentRevType, which BaseAccessPath reads,
			// already holds the loaded review's "caseType/reviewType" and the tab visibility
			// commands are queued first.
			res += SetAccessFromReviewType();
			res += base.InitialLoad();

			// IsCheckStatusGrid is saved by InitView(int) when the caller's SourceID contains
			// "grevStatus", and in that case the next and previous buttons are hidden. The flag is
			// consumed here and cleared whether it was true or false.
			if (res.IsSuccess && GetStateValue("IsCheckStatusGrid") != null)
			{
				if ((bool) GetStateValue("IsCheckStatusGrid"))
				{
					Button btNext = (Button) FindControl("btNext");
					Button btPrevious = (Button) FindControl("btPrevious");
					if(btNext != null)
					{
						btNext.Visible = false;
					}
					if(btPrevious != null)
					{
						btPrevious.Visible = false;
					}
				}
				ClearStateValue("IsCheckStatusGrid");
			}

			if (!res.HasFailed )
			{
				// Walks the tabs of "tpReviewCaseInfo". Tabs bound to this applet's moniker get
				// this instance's ID so their rule calls route back here, and the site and review
				// tabs get their user controls loaded right away.
				TabPane loTabPane = (TabPane)loPage.FindControl("tpReviewCaseInfo");

				foreach (System.Web.UI.Control loTab in loTabPane.Controls)
				{
					TabPage loTabPage = loTab as TabPage;

					if (loTabPage.Moniker == "Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet")
					{
						loTabPage.AppletId = VContext.InstanceId;

						switch(loTabPage.Method)
						{
							case "Rule_swpSite":
								// The site tab's load result replaces res. The asset box is then
								// hidden when HasAsset is false, and the site tab's field
								// constraints are applied on top.
								res = loTabPage.LoadContent(PagePath + "/CaseReviewSiteTab.ascx");

								if(!HasAsset)
								{
									EditBox asset = FindControl<EditBox>(GetDecoratedName("ebAsset"));
									if(asset != null)
									{
										asset.Visible = false;
									}
								}
								res += InitialLoadCheckConstraints("CaseReviewSiteTab");
								break;
							case "Rule_swpReview":
								res = loTabPage.LoadContent(PagePath + "/CaseReviewTab.ascx");
								break;
						}
					}
				}
			}

			ClearStateValue("InOriginalInitialLoad");

			return res;
		}

		/// <summary>
		/// Calls the base load for the given ID, then runs the tab-swap access step only when the
		/// flag set by the parameterless InitialLoad is absent, so that step is not repeated during
		/// the first load.
		/// </summary>
		protected override Result InitialLoad(string id)
		{
			Result res = Result.Success;
			res += base.InitialLoad(id);

			if (GetStateValue("InOriginalInitialLoad") == null)
			{
				res += SetAccessOnTabSwap();
			}

			return res;
		}

		/// <summary>
		/// Opens the viewer page at a fixed 900 by 636 size when the template setup component
		/// exists. Zoom view defaults to false only when no caller has set it.
		/// </summary>
		public override Result InitView()
		{
			Result res = Result.Success;

			ITemplateSetup comTS = (ITemplateSetup) CompList.GetByID(m_TMPL);

			if (comTS != null)
			{
				//Have to pass in width and height.
				res	= OpenWindow(PagePath + "/CaseReviewViewer.aspx", 900, 636);
			}

			if(GetStateValue("IsZoomView") == null)
			{
				SaveStateValue("IsZoomView", false);
			}

			return res;

		}
		/// <summary>
		/// Convert.ToInt32 accepts a numeric string or a boxed number, so after unwrapping, "42"
		/// and 42 both reach InitView(int) as 42.
		/// </summary>
		public override Result InitView(object key)
		{
			key = UnwrapArray(key);
			return InitView(Convert.ToInt32(key));
		}

		/// <summary>
		/// Loads the review by key, and the window opens only when the review is found.
		/// InitView(new object[0]) binds to the params overload, whose empty case opens the window.
		/// IsZoomView is defaulted to true here only if unset, so a value already chosen by the
		/// params overload survives.
		/// </summary>
		public Result InitView(int nAPCaseReviewKey)
		{

			Result res = Result.Success;
			InitInfoViewer(nAPCaseReviewKey, m_REV);
			IReview comReview = (IReview) CompList.GetByID(m_REV);
			if (comReview != null)
			{
				//IF WE GO HERE THEN THIS IS ZOOMED IN VIEW, UNLESS THE CALLER SAID OTHERWISE
				//ONLY IN ZOOMED IN VIEW CAN THE RECORD RESULTS BUTTON BE CLICKED.
				if (GetStateValue("IsZoomView") == null)
				{
					SaveStateValue("IsZoomView", true);
				}

				//Get the project by the key
				comReview.ReviewKey = nAPCaseReviewKey;
				// The LoadByKey result decides the next step: a failed load or IsNoDataFound
				// leaves the window unopened.
				res = comReview.LoadByKey();
			}

			// A found review reopens the window through the parameterless overload. Zoom mode was
			// already saved above.
			if (res.IsSuccess && !res.IsNoDataFound)
			{
				res = InitView(new object[0]);
			}

			// Callers whose SourceID contains "grevStatus" get IsCheckStatusGrid saved;
			// InitialLoad reads and clears it to hide the next and previous buttons.
			if(VContext.SourceID != null)
			{
				if(VContext.SourceID.Contains("grevStatus"))
				{
					SaveStateValue("IsCheckStatusGrid", true);
				}
			}

			return res;
		}

		// Initialize the applet from an external source with a Project Key.
		// 2 parameters can be passed in from the external source. The Review key and a bool for neavigation display
		// Zoom view will display nav controls, otherwise no.
		public Result InitView(params object[] val)
		{
			// The argument count picks the mode. None, or more than two, opens the window in
			// editable mode with zoom defaulting to false. One or two arguments carry a review key
			// (an int or a numeric string) and an optional zoom bool. For example ("42", true)
			// saves IsZoomView true and calls InitView(42), which keeps that value. A null array
			// is retried as an empty one.
			Result res = Result.Success;

			if (val != null)
			{
				switch (val.Length)
				{
				//Initviewer without a key param, this initializes into editable mode
				case 0:
				default:
					if (GetStateValue("IsZoomView") == null)
					{
						SaveStateValue("IsZoomView", false);
					}

					ITemplateSetup comTS = (ITemplateSetup) CompList.GetByID(m_TMPL);

					if (comTS != null)
					{
						//Have to pass in width and height.
						res	= OpenWindow(PagePath + "/CaseReviewViewer.aspx", 900, 636);
					}
					break;
					// initializing view mode with a reviewKey
				case 1:
				case 2:
					int nRevKey;
					// A string key is parsed; any other type is unboxed directly as int.
					if (val[0].GetType() == typeof(string))
					{
						nRevKey = int.Parse((string)val[0]);
					}
					else nRevKey = (int) val[0];

					// The second argument overwrites IsZoomView unconditionally, unlike the
					// null-only defaults elsewhere.
					if (val.Length == 2)
					{
						if ((bool)val[1])
						{
							//IF WE GO HERE THEN THIS IS ZOOMED IN VIEW
							//ONLY IN ZOOMED IN VIEW CAN THE RECORD RESULTS BUTTON BE CLICKED.
							SaveStateValue("IsZoomView", true);
						}
						else SaveStateValue("IsZoomView", false);
					}

					// InitView(int) keeps the zoom mode saved here.
					res = InitView(nRevKey);
					break;
				}
			}
			else res = InitView(new object[0]);

			return res;
		}


		/// <summary>
		///	Overriding SetDefaultValues for creating components and adding in the complist
		/// </summary>
		protected override Result SetDefaultValues()
		{
			// Registers the two components every other method fetches from CompList: the review
			// under m_REV, and the template setup, keyed by the code-enforcement product family,
			// under m_TMPL. Neither is added if NewComponent returns null, and nothing is created
			// when the base defaults fail.
			Result res = base.SetDefaultValues();

			if (res.IsSuccess)
			{
				IReview comReview = (IReview) NewComponent("Welririx.CDR.CodeEnforcement.Review", CurrentUser);
				if (comReview != null)
				{
					CompList.Add(comReview, m_REV);
				}

				ITemplateSetup comTS = (ITemplateSetup) NewComponent("Welririx.CDR.TemplateSetup", Context.CurrentUser);
				if(comTS != null)
				{
					comTS.PrimaryKey = CDRProductFamily.CodeEnforcement;
					comTS.LoadByKey();
					CompList.Add(comTS, m_TMPL);
				}
			}

			return res;
		}

		/// <summary>
		/// A non-string val is the next review's key. The review is loaded and CurrentRevType
		/// refreshed before the base navigation runs. Afterwards access, field constraints and area
		/// permissions are recomputed for the new record, each step running only while res is still
		/// successful.
		/// </summary>
		public override Result InfoNextButtonClicked(object val, bool windowClosed)
		{
			Result res = Result.Success;

			// String values skip the reload and go straight to the base handler with the review as
			// it was.
			if (res.IsSuccess && !(val is string))
			{
				IReview comReview	= (IReview) CompList.GetByID(m_REV);
				if (comReview != null)
				{
					comReview.ReviewKey = (int)val;
					res = comReview.LoadByKey();
					// The case type here comes from the review type, the same source
					// SetAccessFromReviewType uses.
					CurrentRevType = comReview.ReviewType.CaseType.CaseType + "/" + comReview.ReviewType.Code;
				}
			}

			if (res.IsSuccess)
				res = base.InfoNextButtonClicked(val, windowClosed);

			if (res.IsSuccess)
				res += SetAccessFromReviewType();

			if (res.IsSuccess)
				res = InfoNextPrevCheckConstraints();

			if (res.IsSuccess)
				SetAccessOnAttachmentArea();

			if (res.IsSuccess)
				res = SetAccessOnCaseDetailArea();

			if(res.IsSuccess)
				res = SetAccessOnReviewDetailArea();

			return res;
		}

		/// <summary>
		/// Mirrors InfoNextButtonClicked for the previous record: reload by key, base navigation,
		/// then the same access and constraint chain in the same order.
		/// </summary>
		public override Result InfoPreviousButtonClicked(object val, bool windowClosed)
		{
			Result res = Result.Success;

			if (res.IsSuccess && !(val is string))
			{
				IReview comReview	= (IReview) CompList.GetByID(m_REV);
				if (comReview != null)
				{
					comReview.ReviewKey = (int)val;
					res = comReview.LoadByKey();
					CurrentRevType = comReview.ReviewType.CaseType.CaseType + "/" + comReview.ReviewType.Code;
				}
			}

			if (res.IsSuccess)
				res = base.InfoPreviousButtonClicked(val, windowClosed);

			if (res.IsSuccess)
				res += SetAccessFromReviewType();

			if (res.IsSuccess)
				res = InfoNextPrevCheckConstraints();

			if (res.IsSuccess)
				SetAccessOnAttachmentArea();

			if (res.IsSuccess)
				res = SetAccessOnCaseDetailArea();

			if(res.IsSuccess)
				res = SetAccessOnReviewDetailArea();

			return res;
		}

		/// <summary>
		/// Rule method being called in the rule file, update the review
		/// </summary>
		/// <returns></returns>
		public Result UpdateRule()
		{
			// Saves the loaded review and, on success, queues CmdUpdateRecordSuccess on the page.
			// With no review in CompList nothing is saved and res stays successful, so the command
			// is still queued.
			Result res = Result.Success;

			IReview comReview = (IReview) CompList.GetByID(m_REV);
			if (comReview != null)
			{
				res += comReview.Update();

			}

			if (res.IsSuccess)
			{
				Page.AddCommand(new CmdUpdateRecordSuccess());
			}

			return res;
		}

		/// <summary>
		/// Requires at least one selected row in the "gViolatedCode" grid before opening the
		/// status-update child applet, whose answer comes back through UpdateCodeViolationStatus.
		/// Otherwise a "GridEntryMustBeSelected" validation message is attached to that grid.
		/// </summary>
		public Result OnClickUpdateStatus()
		{
			Result res = Result.Success;

			GridState gsViolCd = GetControlValue(GetDecoratedName("gViolatedCode")) as GridState;
			if (gsViolCd != null && gsViolCd.SelectedRows.Count > 0)
			{
				res = CallChildApplet("Welririx.CDR.CodeEnforcement.CaseUpdateCodeViolationStatusApplet", new EventDelegate(UpdateCodeViolationStatus));
			}
			else
				res += DisplayMessage("GridEntryMustBeSelected", GetDecoratedName("gViolatedCode"));

			return res;
		}

		/// <summary>
		/// Expects obj as [status code, DateTime, comments] from the status-update applet. One
		/// violation component is reused for every selected row: it is cleared, keyed from the
		/// row's CaseInspectionCodeViolationKey cell, loaded, changed and updated, all inside one
		/// named transaction. Once res fails, the remaining rows are skipped and the transaction is
		/// rolled back. On success it is committed, the case of the last processed violation moves
		/// to its next state, and the grids refresh.
		/// </summary>
		public Result UpdateCodeViolationStatus(params object[] obj)
		{
			Result res = Result.Success;
			if (obj != null && obj.Length > 0)
			{
				GridState gsViolCd = GetControlValue(GetDecoratedName("gViolatedCode")) as GridState;
				if (gsViolCd != null && gsViolCd.SelectedRows.Count > 0)
				{
					GridState.GridRowCollection grSelected = gsViolCd.SelectedRows;

					string emptyStr = NullDefault.StringDefault;
					IViolatedCode comViolCd = (IViolatedCode)NewComponent("Welririx.CDR.CodeEnforcement.ViolatedCode", CurrentUser);

					if (comViolCd != null)
					{
						// The same name is used to begin, commit and roll back, so all three calls
						// refer to one transaction.
						string tranStr = "UpdateCodeViolStatus";

						res += comViolCd.BeginTransaction(tranStr);

						if (res.IsSuccess)
						{
							foreach (GridState.GridRow row in grSelected)
							{
								if (res.IsSuccess)
								{
									// Clearing before setting the key keeps values from the
									// previous row out of this row's load.
									res += comViolCd.Clear();
									comViolCd.CaseInspectionCodeViolationKey = Converter.CastToInt(row.Cells.GetByInternalColumnID("CaseInspectionCodeViolationKey").Value);
									res += comViolCd.LoadByKey();

									if (res.IsSuccess)
									{
										// An empty status code or the default DateTime leaves the
										// stored value untouched, so the caller can change only
										// some of the three fields.
										string strStatusCode = Converter.CastToString(obj[0]);
										DateTime dtStatusDateTime = (DateTime)obj[1];
										string strComments = Converter.CastToString(obj[2]);

										//update status fields
										if (!strStatusCode.Equals(emptyStr))
											comViolCd.ViolationStatus.Code = strStatusCode;
										if (!dtStatusDateTime.Equals(NullDefault.DateTimeDefault))
											comViolCd.StatusDateTime = dtStatusDateTime;

										//appending of the new comments
										if (!comViolCd.Comments.Equals(emptyStr))
										{
											// New comments are appended to the old ones. Any
											// doubled "<br><br>" in the old text first shrinks to
											// "<br>", then "<br><br>" separates the new entry.
											// Example: old "A<br><br>B" and new "C" give
											// "A<br>B<br><br>C". Empty old comments are simply
											// replaced, and empty new comments leave non-empty old
											// ones unchanged.
											if (!strComments.Equals(emptyStr))
											{
												comViolCd.Comments	= comViolCd.Comments.Replace("<br><br>", "<br>") + "<br><br>" + strComments;
											}
										}
										else comViolCd.Comments = strComments;

										//update
										res += comViolCd.Update();
									}
								}
							}

							if (res.IsSuccess)
							{
								res += comViolCd.CommitTransaction(tranStr);

								if (res.IsSuccess)
								{
									// Advancing the case runs only after the commit succeeded, so
									// a rolled-back update is never followed by a state change.
									res += comViolCd.Case.ProcessNextState();
									if (res.IsSuccess)
									{
										res += RefreshGrids(gsViolCd);
									}
								}
							}
							else res += comViolCd.RollBackTransaction(tranStr);
						}
						else res += new Result(ResultCodesApplet.NOTBEGINTransaction, ResultSeverity.Debug, "Fail to begin transaction in UpdateCodeViolationStatus() function");
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Reloads the review, refreshes the passed violation grid, then asks every child
		/// ViolatedCodeGridApplet to reload its collection. Each stage runs only when the one
		/// before it succeeded.
		/// </summary>
		private Result RefreshGrids(GridState grdCodeViolationState)
		{
			Result res = Result.Success;

			res += RefreshComplist();

			if (res.IsSuccess)
			{
				//Refresh Code violation
				res += grdCodeViolationState.Refresh(true);

				if (res.IsSuccess)
				{
					//Refresh Review Code Violation
					foreach (VisualDelegate vd in ChildDelegates)
					{
						if (vd.Moniker.Equals("Welririx.CDR.CodeEnforcement.ViolatedCodeGridApplet"))
						{
							// CallEventProc targets the child by its applet ID and moniker,
							// invoking "ReloadViolatedCodeCollection" with a single true argument.
							res += VisualApplet.CallEventProc(new VisualContext(VContext.InstanceId, VContext.Page, null, vd.AppletID, vd.Moniker),
								"ReloadViolatedCodeCollection", null, new object[] { true } );
						}
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Sends the same child notification as RefreshGrids, without reloading the review or
		/// touching the violation grid.
		/// </summary>
		private Result RefreshReviewCodeViolationsGrid()
		{
			Result res = Result.Success;

			foreach (VisualDelegate vd in ChildDelegates)
			{
				if (vd.Moniker.Equals("Welririx.CDR.CodeEnforcement.ViolatedCodeGridApplet"))
				{
					res += VisualApplet.CallEventProc(new VisualContext(VContext.InstanceId, VContext.Page, null, vd.AppletID, vd.Moniker),
						"ReloadViolatedCodeCollection", null, new object[] { true } );
				}
			}

			return res;
		}

		private Result RefreshComplist()
		{
			Result res = Result.Success;

			IReview comReview = (IReview) CompList.GetByID(m_REV);
			if (comReview != null)
			{
				// A key of 1 or less counts as no record here, as in the other key checks in this
				// class. The key is saved across Clear so the review reloads from scratch under
				// the same key.
				if (comReview.ReviewKey > 1)
				{
					int reviewKey = comReview.ReviewKey;
					comReview.Clear();
					comReview.ReviewKey = reviewKey;
					res += comReview.LoadByKey();
				}
			}
			else res += new Result(ResultCodesApplet.NULLComplist, ResultSeverity.Debug, "Unable to retrive Review object from the complist in RefreshComplist()");

			return res;
		}

		/// <summary>
		/// Loads the localized text for p_strMsgID. A control ID equal to NullDefault.StringDefault
		/// shows the text in an OK message box; any other ID attaches it as a validation message to
		/// that control. Failures come back as debug-severity results.
		/// </summary>
		private Result DisplayMessage(string p_strMsgID, string p_strControlID)
		{
			Result res = Result.Success;
			string sMsg = NullDefault.StringDefault;

			res += ServerApplication.Strings.LoadLocalString(ref sMsg, this, p_strMsgID);

			if (res.IsSuccess)
			{
				if(p_strControlID.Equals(NullDefault.StringDefault))
					res	+= OpenMessageBox(sMsg, CmdShowMessageBox.MessageBoxType.Ok);
				else res += Page.AddCommand(new CmdSetValidationMsg(p_strControlID, sMsg));

				if (!res.IsSuccess)
					res += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Debug, "DisplayMessage() failed.");
			}
			else res += new Result(this, ResultCodesApplet.UNABLEToReadResource, ResultSeverity.Debug, "Unable to read resource file in DisplayMessage().");

			return res;
		}

		/// <summary>
		/// Pulls the actual int number from the key object which will either be an int or a string value.
		/// </summary>
		/// <param name="key">The key to parse</param>
		/// <returns>An integer value representing an APK</returns>
		private static int ParseKey(object key)
		{
			// A string key is parsed with int.Parse and anything else is unboxed as int, so "15"
			// and 15 both give 15.
			int number;
			if (key.GetType() == typeof(string))
				number = int.Parse((string)key);
			else if (key.GetType() == typeof(int))
				number = (int)key;
			else
				number = (int)key;

			return number;
		}

		/// <summary>
		/// Loads the review when it is not yet loaded, then opens the parcel viewer only for a
		/// parcel key above 1. The caller's SourceID is stored under SessionPopupSource first.
		/// </summary>
		public Result OnParcelInfoViewer()
		{
			Result res = Result.Success;

			IReview comRev = (IReview) CompList.GetByID(m_REV);
			if (comRev == null)
				return res;

			if (!comRev.IsLoaded)
				comRev.LoadByKey();

			object oPK = comRev.Case.Parcel.ParcelKey;
			if (ParseKey(oPK) <= 1)
				return res;

			VContext.Session[SessionPopupSource]	= VContext.SourceID;
			res	= CallChildApplet("Welririx.Property.ParcelViewerApplet", null, oPK);
			return res;
		}

		/// <summary>
		/// Same flow as OnParcelInfoViewer, using the case's property key and the property viewer.
		/// </summary>
		public Result OnPropertyInfoViewer()
		{
			Result res = Result.Success;

			IReview comRev = (IReview) CompList.GetByID(m_REV);
			if (comRev == null)
				return res;

			if (!comRev.IsLoaded)
				comRev.LoadByKey();

			object oPK = comRev.Case.Property.PropertyKey;
			if (ParseKey(oPK) <= 1)
				return res;

			VContext.Session[SessionPopupSource] = VContext.SourceID;
			res	= CallChildApplet("Welririx.Property.PropertyViewerApplet", null, oPK);
			return res;
		}

		/// <summary>
		/// Same flow with the address key, which is already an int; the address viewer also
		/// receives a true flag after the key.
		/// </summary>
		public Result OnAddressInfoViewer()
		{
			Result res = Result.Success;

			IReview comRev = (IReview) CompList.GetByID(m_REV);
			if (comRev == null)
				return res;

			if (!comRev.IsLoaded)
				comRev.LoadByKey();

			int nAPK = comRev.Case.Address.AddressKey;
			if (nAPK <= 1)
				return res;

			VContext.Session[SessionPopupSource] = VContext.SourceID;
			res	= CallChildApplet("Welririx.Property.AddressViewerApplet", null, nAPK, true);
			return res;
		}

		/// <summary>
		/// Opens the record-results child for a review whose key is above 1, with ReloadInfoViewer
		/// as the callback. In zoom view it passes the key with true and false; otherwise it passes
		/// the key alone. IsZoomView is set by the InitView paths.
		/// </summary>
		public Result OnCaseRecordResults()
		{
			Result res = Result.Success;

			IReview comRev = (IReview) CompList.GetByID(m_REV);
			if (comRev != null && comRev.ReviewKey > 1)
			{
				bool isZoomView = (bool) GetStateValue("IsZoomView");

				if (isZoomView)
				{
					CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet", new EventDelegate(ReloadInfoViewer), comRev.ReviewKey, true, false);
				}
				else CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet", new EventDelegate(ReloadInfoViewer), comRev.ReviewKey);
			}

			return res;
		}

		/// <summary>
		/// The component ID is ignored, so both overloads take the same path.
		/// </summary>
		protected override Result DeleteGridRows(GridState gs, string compID)
		{
			return DeleteGridRows(gs);
		}

		/// <summary>
		/// For the case-details and review-details grids, each deleted key is loaded and checked
		/// one by one; any other grid goes to the base handler. A key whose detail fails to load is
		/// passed over. A detail whose type has access ID 0 or 1 gets the no-access message.
		/// Otherwise its access path loses its last segment and gains "/Delete", and that right is
		/// checked together with the status path for the case's current status.
		/// </summary>
		protected override Result DeleteGridRows(GridState gs)
		{
			Result result = Result.Success;

			bool Permission = false;

			if (gs.ID.IndexOf("gridCaseDetails") != -1)
			{
				foreach (int key in gs.DeletedKeys)
				{
					ICaseDetail comCaseDetails = (ICaseDetail)NewComponent(CaseDetailMoniker);
					comCaseDetails.CaseDetailKey = key;
					result = comCaseDetails.LoadByKey();

					if (result.IsSuccess)
					{

						int accessId = comCaseDetails.CaseDetailType.AccessItem.AccessId;

						if (accessId != 0 && accessId != 1)
						{
							string path = "";
							Result pathRes = CurrentUser.GetAccPath(accessId, ref path);

							if (pathRes.IsSuccess)
							{
								// Example: access path "A/B/View" becomes "A/B", so the right
								// checked is "A/B/Delete".
								int location = path.LastIndexOf("/");
								path = path.Remove(location, path.Length-location);

								Permission = CurrentUser.HaveAccRight(path + "/Delete", "CDR/Code Enforcement/Status Codes/Case Detail/Delete/Status/" + comCaseDetails.Case.CaseInfoStatus.Code);

								if (Permission == true)
								{
									// Only this permitted detail is deleted.
									result += comCaseDetails.Delete();
								}
								else
								{
									base.SetValidationMessage(gs.ID, "User does not have access to delete " + comCaseDetails.CaseDetailType.Description
										+ " case details.");
								}
							}
							else
							{
								OpenMessageBox("There was an error getting the access path from the access ID.");
							}
						}
						else
						{
							base.SetValidationMessage(gs.ID, "User does not have access to delete " + comCaseDetails.CaseDetailType.Description
								+ " case details.");
						}
					}
				}
				// The grid is refreshed after the loop whatever each row's outcome.
				gs.Refresh(true);
			}
			else if (gs.ID.IndexOf("gridReviewDetails") != -1)
			{
				// Same per-key flow for review details, with the status path rooted at the review
				// detail area.
				foreach (int key in gs.DeletedKeys)
				{
					IReviewDetail	comRevDetails	= (IReviewDetail)NewComponent(ReviewDetailMoniker);
					comRevDetails.ReviewDetailKey	= key;
					result = comRevDetails.LoadByKey();

					if (result.IsSuccess)
					{

						int accessId = comRevDetails.ReviewDetailType.AccessItem.AccessId;

						if (accessId != 0 && accessId != 1)
						{
							string path = "";
							Result pathRes = CurrentUser.GetAccPath(accessId, ref path);

							if (pathRes.IsSuccess)
							{
								int location = path.LastIndexOf("/");
								path = path.Remove(location, path.Length-location);

								Permission = CurrentUser.HaveAccRight(path + "/Delete", "CDR/Code Enforcement/Status Codes/Review/Review Detail/Delete/Status/" + comRevDetails.Review.Case.CaseInfoStatus.Code);

								if (Permission == true)
								{
									result += comRevDetails.Delete();
								}
								else
								{
									base.SetValidationMessage(gs.ID, "User does not have access to delete " + comRevDetails.ReviewDetailType.Description
										+ " review details.");
								}
							}
							else
							{
								OpenMessageBox("There was an error getting the access path from the access id.");
							}
						}
						else
						{
							base.SetValidationMessage(gs.ID, "User does not have access to delete " + comRevDetails.ReviewDetailType.Description
								+ " review details.");
						}
					}
				}
				gs.Refresh(true);
			}
			else
			{
				result = base.DeleteGridRows(gs);
			}

			return result;
		}

		/// <summary>
		/// Brings the CompList review up to date after a child applet closes. Its child collections
		/// reload in place, stopping at the first failure, and its scalar result fields are copied
		/// from a freshly loaded copy, so the instance in CompList stays the same. Grid states and
		/// child violation grids are then refreshed, and the history grid refresh always runs with
		/// val.
		/// </summary>
		public Result ReloadInfoViewer(params object[] val)
		{
			Result	res	= Result.Success;

			IReview comOrgRev = (IReview) CompList.GetByID(m_REV);
			IReview comRevUpd = (IReview) NewComponent("Welririx.CDR.CodeEnforcement.Review");

			if(comOrgRev != null && comRevUpd != null)
			{
				if (comOrgRev.ReviewKey > 1)
				{
					//CaseDetails
					res = comOrgRev.Case.Details.Load();

					//Review Details
					if(res.IsSuccess)
						res += comOrgRev.ReviewDetails.Load();

					//Review Attachment
					if(res.IsSuccess)
						res += comOrgRev.ReviewAttachments.Load();

					//Review Code Violations
					if(res.IsSuccess)
						res += comOrgRev.ReviewCodeViolations.Load();

					//Case Code Violations
					if(res.IsSuccess)
						res += comOrgRev.Case.CodeViolations.Load();

					//Case Log
					if(res.IsSuccess)
						res += comOrgRev.Log.Load();

					//Get the review information.
					comRevUpd.ReviewKey = comOrgRev.ReviewKey;
					// The fresh copy's load result is not merged into res; if that load fails, the
					// scalar fields keep their old values.
					Result resReview = comRevUpd.LoadByKey();
					if (resReview.IsSuccess)
					{
						comOrgRev.ResultDateTime	= comRevUpd.ResultDateTime;
						comOrgRev.ResultBy			= comRevUpd.ResultBy;
						comOrgRev.StartDateTime		= comRevUpd.StartDateTime;
						comOrgRev.CompletedDateTime	= comRevUpd.CompletedDateTime;
						comOrgRev.ActualTime		= comRevUpd.ActualTime;
						comOrgRev.ReviewResult		= comRevUpd.ReviewResult;
						comOrgRev.Comments			= comRevUpd.Comments;
						comOrgRev.AssignedTo		= comRevUpd.AssignedTo;
						comOrgRev.Department		= comRevUpd.Department;
						comOrgRev.IsAssigned		= comRevUpd.IsAssigned;

						comOrgRev.IssuedDateTime	= comRevUpd.IssuedDateTime;
						comOrgRev.DueDate			= comRevUpd.DueDate;
						comOrgRev.LastModifiedDateTime = comRevUpd.LastModifiedDateTime;
					}
				}
			}

			// Grid refreshes follow only a successful reload, and their results are not added to
			// res.
			if (res.IsSuccess)
			{
				UpdateGridStates();
				RefreshReviewCodeViolationsGrid();
			}

			// Refresh the history grid
			res += OnRecordResultCallback(val);
			return res;
		}

		/// <summary>
		/// Reloads only the case's code violations and then updates grid states. With no review in
		/// CompList it just updates grid states.
		/// </summary>
		public Result ReloadCaseCodeViolationsGrid(params object[] val)
		{
			Result	res	= Result.Success;

			IReview comRev = (IReview) CompList.GetByID(m_REV);

			if (comRev !=null && res.IsSuccess)
			{
				//Case Code Violations
				res += comRev.Case.CodeViolations.Load();
			}
			if (res.IsSuccess)
			{
				UpdateGridStates();
			}

			return res;
		}

		/// <summary>
		/// Opens the case viewer for the review's case when its key is above 1.
		/// </summary>
		public Result OnCaseViewer()
		{
			Result res = Result.Success;

			IReview comRev = (IReview) CompList.GetByID(m_REV);

			if(comRev !=null && comRev.Case.CaseKey > 1)
			{
				CallChildApplet("Welririx.CDR.CodeEnforcement.CaseViewerApplet", null, comRev.Case.CaseKey);
			}
			return res;
		}

		/// <summary>
		/// Tab rule: keys[0] is the tab ID handed to FillTab along with the calling SourceID. After
		/// the case details control loads, its grid access is applied.
		/// </summary>
		public Result Rule_swpCaseDetails(params object[] keys)
		{
			Result res	= Result.Success;
			res			= FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewCaseDetails.ascx");

			if (res.IsSuccess)
			{
				res = SetAccessOnCaseDetailArea();
			}

			return res;
		}

		/// <summary>
		/// Same pattern for the review details tab and its grid access.
		/// </summary>
		public Result Rule_swpReviewDetails(params object[] keys)
		{
			Result	res	= Result.Success;
			res			= FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewReviewDetails.ascx");

			if (res.IsSuccess)
			{
				res = SetAccessOnReviewDetailArea();
			}

			return res;
		}

		/// <summary>
		/// Loads the history tab, then shows the record-results link only if both the case-type
		/// path and the status path grant "Record Results". The status check runs only when the
		/// type check passed.
		/// </summary>
		public Result Rule_swHistory (params object[] keys)
		{
			Result	res	= FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewHistory.ascx");
			IReview rev = CompList.GetById<IReview>(m_REV);
			string revType = rev.ReviewType.Code;
			string caseType = rev.Case.CaseType.CaseType;
			bool hasAccess;

			if (CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", caseType, m_REV, revType, "View Review", "View History", "Record Results"))
			{
				hasAccess = CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", m_REV, "View Review", "View History", "Record Results", "Status", rev.Case.CaseInfoStatus.Code);
			}
			else
			{
				hasAccess = false;
			}

			SetControlAttribute("recordResultsLink", "Visible", hasAccess);

			return res;
		}

		public Result Rule_swpReview(params object[] keys)
		{
			Result res = Result.Success;
			res = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewTab.ascx");

			return res;
		}

		/// <summary>
		/// The info tab also gets its field constraints applied once its control is loaded.
		/// </summary>
		public Result Rule_swpInfo(params object[] keys)
		{
			Result res = Result.Success;
			res = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewInfoTab.ascx");
			if (res.IsSuccess)	res = InitialLoadCheckConstraints("CaseReviewInfoTab");
			return res;
		}

		public Result Rule_swpResults(params object[] keys)
		{
			Result	res	= Result.Success;
			res			= FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewResultsTab.ascx");
			return res;
		}

		public Result Rule_swpAttachments(params object[] keys)
		{
			Result res = Result.Success;
			res = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewAttachmentsTab.ascx");

			// set access for the tab page
			if (res.IsSuccess)
			{
				SetAccessOnAttachmentArea();
			}
			return res;
		}

		public Result Rule_swpLog(params object[] keys)
		{
			Result res = Result.Success;
			res = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewRecResultsTabLog.ascx");
			return res;
		}

		/// <summary>
		/// The update-status link access is reapplied whatever FillTab returned.
		/// </summary>
		public Result Rule_swpCodeViol(params object[] keys)
		{
			Result res = Result.Success;
			res = FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewViewerCodeViolsTab.ascx");
			SetAccessOnUpdateStatusLink();
			return res;
		}

		public Result Rule_swpPermission(params object[] keys)
		{
			Result	res	= Result.Success;
			res			= FillTab(VContext.SourceID, (string)keys[0], PagePath + "/CaseReviewNoAccessTab.ascx");

			return res;
		}

		/// <summary>
		/// Returns the first control value whose key equals sGridID or contains "_" plus sGridID,
		/// and whose runtime type name is exactly GridState; returns null when none match. For
		/// example, a key "x_gridCaseDetails" matches "gridCaseDetails".
		/// </summary>
		private GridState FindGridState (string sGridID)
		{
			string sPrefixedID = "_" + sGridID;

			IDictionaryEnumerator idEnumCV	= VContext.ControlValues.GetEnumerator();

			while (idEnumCV.MoveNext())
			{
				if (idEnumCV.Key.ToString() == sGridID || idEnumCV.Key.ToString().IndexOf(sPrefixedID) != -1)
				{
					if (idEnumCV.Value.GetType().FullName == "Welririx.UI.Web.Controls.GridState")
					{
						return (GridState) idEnumCV.Value;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Callback from the case detail applet; refreshes the case details grid when its state is
		/// found.
		/// </summary>
		public Result UpdateDetailsGrid(params object[] val)
		{
			Result res = Result.Success;

			GridState Gs = FindGridState ("gridCaseDetails");

			if(Gs != null)
			{
				Gs.Refresh (true);
			}
			return res;
		}

		/// <summary>
		/// Passes the case type key and true to the case detail popup, after storing the caller's
		/// SourceID under SessionPopupSource.
		/// </summary>
		public Result OnAddCaseDetail()
		{
			Result res	= Result.Success;
			ICase comCase = ((IReview) CompList.GetByID(m_REV)).Case;
			if (comCase != null)
			{
				VContext.Session[SessionPopupSource] = VContext.SourceID;
				res = CallChildApplet(CaseDetailsPopupAppletMoniker, new EventDelegate(OnCaseDetailPopupClosed), new object[2]{comCase.CaseType.CaseTypeKey, true});
			}
			return res;
		}

		public Result OnAddReviewDetail()
		{
			Result res	= Result.Success;
			IReviewType comRevType = ((IReview) CompList.GetByID(m_REV)).ReviewType;
			if (comRevType != null)
			{
				VContext.Session[SessionPopupSource] = VContext.SourceID;
				res = CallChildApplet(ReviewDetailsPopupAppletMoniker, new EventDelegate(OnReviewDetailPopupClosed), new object[2]{comRevType.ReviewTypeKey, true});
			}
			return res;
		}

		/// <summary>
		/// val[2] carries the picked case detail type key. A type the case already has is ignored.
		/// Otherwise a new detail is added in a transaction, appended to the case's Details, and
		/// the grid refreshed. Example: val[2] "7" with no detail of type 7 adds one; a second call
		/// finds it and adds nothing.
		/// </summary>
		public Result OnCaseDetailPopupClosed(params object[] val)
		{
			Result	res	= Result.Success;

			GridState Gs = FindGridState ("gridCaseDetails");

			if(Gs != null && val.Length > 2 && val[2].ToString().Length > 0)
			{
				bool bFound = false;
				int nSelected = int.Parse(val[2].ToString());

				ICase comCase = ((IReview) CompList.GetByID(m_REV)).Case;
				foreach(ICaseDetail comCD in comCase.Details)
				{
					if(comCD.CaseDetailType.CaseDetailTypeKey == nSelected)
					{
						bFound = true;
						break;
					}
				}

				if(!bFound)
				{
					ICaseDetail comCaseDetail = (ICaseDetail) NewComponent(CaseDetailMoniker);
					comCaseDetail.CaseDetailType.CaseDetailTypeKey = nSelected;
					comCaseDetail.Case.CaseKey = comCase.CaseKey;
					res = comCaseDetail.BeginTransaction();
					// Add runs on a detail that has only its type key and case key set.
					res = comCaseDetail.Add();

					if(res.IsSuccess)
					{
						comCaseDetail.CommitTransaction();
						comCase.Details.Add(comCaseDetail);
						Gs.Refresh(true);
					}
					else
					{
						comCaseDetail.RollBackTransaction();
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Same as OnCaseDetailPopupClosed, for review details. A picked key of 1 or less skips the
		/// duplicate scan, so bFound stays false and an add is attempted with that key.
		/// </summary>
		public Result OnReviewDetailPopupClosed(params object[] val)
		{
			Result	res	= Result.Success;

			GridState Gs = FindGridState ("gridReviewDetails");

			if(Gs != null && val.Length > 2 && val[2].ToString().Length > 0)
			{
				IReview comRev = (IReview) CompList.GetByID(m_REV);

				bool bFound = false;
				int nSelected = int.Parse(val[2].ToString());

				if (nSelected > 1)
				{
					foreach(IReviewDetail comRvwDetail in comRev.ReviewDetails)
					{
						if(comRvwDetail.ReviewDetailType.ReviewDetailTypeKey == nSelected)
						{
							bFound = true;
							break;
						}
					}
				}

				if(!bFound)
				{
					IReviewDetail comReviewDetail = (IReviewDetail) NewComponent(ReviewDetailMoniker);

					comReviewDetail.ReviewDetailType.ReviewDetailTypeKey = nSelected;
					comReviewDetail.Review.ReviewKey = comRev.ReviewKey;
					res = comReviewDetail.BeginTransaction();
					res = comReviewDetail.Add();

					if(res.IsSuccess)
					{
						comReviewDetail.CommitTransaction();
						comRev.ReviewDetails.Add(comReviewDetail);
						Gs.Refresh(true);
					}
					else
					{
						comReviewDetail.RollBackTransaction();
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Opens the case detail applet with the case component; UpdateDetailsGrid refreshes the
		/// grid when it reports back.
		/// </summary>
		public Result OnEditDetail()
		{
			Result res	= Result.Success;
			ICase comCase = ((IReview) CompList.GetByID(m_REV)).Case;
			if(comCase != null)
			{
				CallChildApplet("Welririx.CDR.CodeEnforcement.CaseDetailApplet", new EventDelegate(UpdateDetailsGrid), comCase);
			}
			return res;
		}


		///Access Constraints
		/// <summary>
		/// Method for access rights on attachments tab
		/// </summary>
		private Result SetAccessOnAttachmentArea()
		{
			// Sets view, delete and add rights on the attachments control. Nothing happens unless
			// the case type, review type and status codes are all non-blank.
			Result result = Result.Success;

			string sCaseTypeCode	= "";
			string sReviewTypeCode	= "";
			string sStatus			= "";

			IReview comRev = (IReview) CompList.GetByID(m_REV);

			if(comRev != null)
			{
				sCaseTypeCode = comRev.Case.CaseType.CaseType;
				sReviewTypeCode = comRev.ReviewType.Code;
				sStatus = comRev.Case.CaseInfoStatus.Code;
			}

			// Each right combines the case-type path and the status path with a non-short-circuit
			// &, so both HasAccess calls always run.
			if (sCaseTypeCode.Trim() != "" && sReviewTypeCode.Trim() != "" && sStatus.Trim() != "")
			{
				//View Attchment access
				bool hasAccess	= CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", sCaseTypeCode, m_REV, sReviewTypeCode, "View " + m_REV, "View Attachments", "View Attachments")
					& CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", m_REV, "View " + m_REV, "View Attachments", "View", "Status", sStatus);

				// Displays attachment list
				//Delete access
				bool hasDeleteAccess = CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", sCaseTypeCode, m_REV, sReviewTypeCode, "View " + m_REV, "View Attachments", "Delete")
					& CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", m_REV, "View " + m_REV, "View Attachments", "Delete", "Status", sStatus);

				//Add access
				bool hasAddAccess = CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", sCaseTypeCode, m_REV, sReviewTypeCode, "View " + m_REV, "View Attachments", "Add")
					& CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", m_REV, "View " + m_REV, "View Attachments", "Add", "Status", sStatus);

				AttachmentsCtl attCtl = (AttachmentsCtl) FindControl(GetDecoratedName("AttachmentsCtl1"));
				//This is the local version, where the space and the code is local
				if (attCtl != null)
				{
					// When the control is in the server tree, 0 grants and -1 denies each right.
					// Otherwise the rights go to the client as CanView, CanDelete and CanAdd,
					// followed by RefreshButtonAccess.
					attCtl.ViewAccessId		= hasAccess ? 0 : -1;
					attCtl.DeleteAccessId	= hasDeleteAccess ? 0 : -1;
					attCtl.AddAccessId		= hasAddAccess ? 0 : -1;
				}
				else
				{
					//This is the update access area.
					result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("AttachmentsCtl1"), "CanView", hasAccess));
					result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("AttachmentsCtl1"), "CanDelete", hasDeleteAccess));
					result += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("AttachmentsCtl1"), "CanAdd", hasAddAccess));
					result	+= Page.AddCommand(new CmdInvokeMethod(GetDecoratedName("AttachmentsCtl1"), "RefreshButtonAccess"));
				}
			}

			return result;
		}

		/// <summary>
		/// Method for access rights on case details area
		/// </summary>
		private Result SetAccessOnCaseDetailArea()
		{
			// Same checks as the attachments area, applied to the "gridCaseDetails" grid.
			Result result = Result.Success;

			string sCaseTypeCode	= "";
			string sReviewTypeCode	= "";
			string sStatus			= "";

			IReview comRev = (IReview) CompList.GetByID(m_REV);

			if(comRev != null)
			{
				sCaseTypeCode		= comRev.Case.CaseType.CaseType;
				sReviewTypeCode		= comRev.ReviewType.Code;
				sStatus				= comRev.Case.CaseInfoStatus.Code;
			}

			if (sCaseTypeCode.Trim() != "" && sReviewTypeCode.Trim() != "" && sStatus.Trim() != "")
			{
				//View Case Detail access
				bool hasAccess	= CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", sCaseTypeCode, m_REV, sReviewTypeCode, "View " + m_REV, "View Case Details", "View Case Details")
					& CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", m_REV, "View " + m_REV, "View Case Details", "View", "Status", sStatus);

				// Delete access
				bool hasDeleteAccess = CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", sCaseTypeCode, m_REV, sReviewTypeCode, "View " + m_REV, "View Case Details", "Delete")
					& CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", m_REV, "View " + m_REV, "View Case Details", "Delete", "Status", sStatus);

				// Add access
				bool hasAddAccess = CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", sCaseTypeCode, m_REV, sReviewTypeCode, "View " + m_REV, "View Case Details", "Add")
					& CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", m_REV, "View " + m_REV, "View Case Details", "Add", "Status", sStatus);

				string GridName = "gridCaseDetails";

				Welririx.UI.Web.Controls.Grid grdCaseDetails = (Welririx.UI.Web.Controls.Grid) FindControl(GetDecoratedName(GridName));

				if (grdCaseDetails != null)
				{
					grdCaseDetails.ViewAccessID = hasAccess ? 0 : -1;
					grdCaseDetails.DeleteAccessID = hasDeleteAccess ? 0 : -1;
					grdCaseDetails.AddAccessID = hasAddAccess ? 0 : -1;
				}
				else
				{
					//This is the update access area.
					GridState	gsCaseDetails = GetControlValueContaining<GridState>(GetDecoratedName(GridName));

					// Without a server-side grid, the stored GridState gets the delete and add
					// flags, and the view right shows or hides the grid's "_Outer" wrapper
					// control.
					if (gsCaseDetails != null)
					{
						gsCaseDetails.CanDelete = hasDeleteAccess;
						gsCaseDetails.CanAdd = hasAddAccess;
						result	+= ShowControl(GetDecoratedName(GridName) + "_Outer", hasAccess);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Method for access rights on review details area
		/// </summary>
		private Result SetAccessOnReviewDetailArea()
		{
			// Same as the case detail area, with "View Review Details" path segments built from
			// m_REV and applied to the "gridReviewDetails" grid.
			Result result = Result.Success;

			string sCaseTypeCode	= "";
			string sReviewTypeCode	= "";
			string sStatus			= "";

			IReview comRev = (IReview) CompList.GetByID(m_REV);
			if(comRev != null)
			{
				sCaseTypeCode		= comRev.Case.CaseType.CaseType;
				sReviewTypeCode		= comRev.ReviewType.Code;
				sStatus				= comRev.Case.CaseInfoStatus.Code;
			}

			if (sCaseTypeCode.Trim() != "" && sReviewTypeCode.Trim() != "" && sStatus.Trim() != "")
			{
				//View Review Detail access
				bool hasAccess	= CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", sCaseTypeCode, m_REV, sReviewTypeCode, "View " + m_REV, "View " + m_REV + " Details", "View " + m_REV + " Details")
					& CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", m_REV, "View " + m_REV, "View " + m_REV + " Details", "View", "Status", sStatus);

				// Delete Access
				bool hasDeleteAccess = CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", sCaseTypeCode, m_REV, sReviewTypeCode, "View " + m_REV, "View " + m_REV + " Details", "Delete")
					& CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", m_REV, "View " + m_REV, "View " + m_REV + " Details", "Delete", "Status", sStatus);

				// Add access
				bool hasAddAccess = CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", sCaseTypeCode, m_REV, sReviewTypeCode, "View " + m_REV, "View " + m_REV + " Details", "Add")
					& CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", m_REV, "View " + m_REV, "View " + m_REV + " Details", "Add", "Status", sStatus);

				string GridName = "gridReviewDetails";

				Welririx.UI.Web.Controls.Grid grdReviewDetails = (Welririx.UI.Web.Controls.Grid) FindControl(GetDecoratedName(GridName));

				if (grdReviewDetails != null)
				{
					grdReviewDetails.ViewAccessID	= hasAccess ? 0 : -1;
					grdReviewDetails.DeleteAccessID	= hasDeleteAccess ? 0 : -1;
					grdReviewDetails.AddAccessID		= hasAddAccess ? 0: -1;
				}
				else
				{
					//This is the update access area.
					GridState	gsReviewDetails = GetControlValueContaining<GridState>(GetDecoratedName(GridName));

					if (gsReviewDetails != null)
					{
						gsReviewDetails.CanDelete = hasDeleteAccess;
						gsReviewDetails.CanAdd = hasAddAccess;
						result	+= ShowControl(GetDecoratedName(GridName) + "_Outer", hasAccess);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Method for access rights
		/// </summary>
		private Result SetAccessFromReviewType()
		{
			// Takes both type codes from the review type (its CaseType, not the case's) and stores
			// them as "caseType/reviewType" in CurrentRevType. It then applies tab, action-button
			// and update-status access. With no review nothing changes.
			Result result = Result.Success;

			IReview comRev = (IReview) CompList.GetByID(m_REV);
			if (comRev != null)
			{
				string sCaseType = comRev.ReviewType.CaseType.CaseType;
				string sRevType = comRev.ReviewType.Code;
				CurrentRevType = sCaseType + "/" + sRevType;

				result += SetAccessOnTabPanes(sCaseType, sRevType);
				result += SetAccessOnActionButtons(sCaseType, sRevType);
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
			// Each tab is shown when the user has the right both on the case-type path under
			// sBasePath and on the matching status path for the case's status. Example: case type
			// "X" and review type "Y" give sBasePath "CDR/Code Enforcement/Case
			// Types/X/Review/Y/View Review/".
			Result result = Result.Success;
			bool bVisible;

			string sBasePath		= "CDR/Code Enforcement/Case Types/" + caseType + "/" + m_REV + "/" + revType + "/View " + m_REV + "/";
			// This flag is true when any tab is visible. Only when none is
			// visible is the placeholder tab shown and reports disabled.
			bool bAnyVisible			= false;

			ICase comCase = ((IReview) CompList.GetByID(m_REV)).Case;

			//review details tab view review detail
			bVisible			= CurrentUser.HaveAccRight(
				sBasePath + "View " + m_REV + " Details/View " + m_REV + " Details",
				"CDR/Code Enforcement/Status Codes/" + m_REV + "/View " + m_REV + "/View " + m_REV + " Details/View/Status/" + comCase.CaseInfoStatus.Code);
			result					+= Page.AddCommand(new CmdShowTab("tpReviewCaseInfo", "tpgReviewDetailsPage", bVisible));
			if(bVisible)
				bAnyVisible = true;

			// case details, view case detail
			bVisible			= CurrentUser.HaveAccRight(
				sBasePath + "View Case Details/View Case Details",
				"CDR/Code Enforcement/Status Codes/" + m_REV + "/View " + m_REV + "/View Case Details/View/Status/" + comCase.CaseInfoStatus.Code);
			result					+= Page.AddCommand(new CmdShowTab("tpReviewCaseInfo", "tpgCaseDetailsPage", bVisible));
			if(bVisible)
				bAnyVisible = true;

			// attachments, view attachment
			bVisible			= CurrentUser.HaveAccRight(
				sBasePath + "View Attachments/View Attachments",
				"CDR/Code Enforcement/Status Codes/" + m_REV + "/View " + m_REV + "/View Attachments/View/Status/" + comCase.CaseInfoStatus.Code);
			result					+= Page.AddCommand(new CmdShowTab("tpReviewCaseInfo", "tabPage6", bVisible));
			if(bVisible)
				bAnyVisible = true;

			//Log tab
			bVisible			= CurrentUser.HaveAccRight(
				sBasePath + "View Log/View Log/View Log",
				"CDR/Code Enforcement/Status Codes/" + m_REV + "/View " + m_REV + "/View Log/View Log/View/Status/" + comCase.CaseInfoStatus.Code);
			result					+= Page.AddCommand(new CmdShowTab("tpReviewCaseInfo", "tabPage7", bVisible));
			if(bVisible)
				bAnyVisible = true;

			// tp code violation, view code violation
			bVisible			= CurrentUser.HaveAccRight(
				sBasePath + "View Code Violations/View Code Violations",
				"CDR/Code Enforcement/Status Codes/" + m_REV + "/View " + m_REV + "/View Code Violations/View/Status/" + comCase.CaseInfoStatus.Code);
			result					+= Page.AddCommand(new CmdShowTab("tpReviewCaseInfo", "tabPage5", bVisible));
			if(bVisible)
				bAnyVisible = true;

			// tp result, view res
			bVisible			= CurrentUser.HaveAccRight(
				sBasePath + "View Result/View Result",
				"CDR/Code Enforcement/Status Codes/" + m_REV + "/View " + m_REV + "/View Result/View/Status/" + comCase.CaseInfoStatus.Code);
			result					+= Page.AddCommand(new CmdShowTab("tpReviewCaseInfo", "tabPage4", bVisible));
			if(bVisible)
				bAnyVisible = true;

			// tp site
			//view site prop
			bVisible			= CurrentUser.HaveAccRight(
				sBasePath + "View Site Property/View Site Property",
				"CDR/Code Enforcement/Status Codes/" + m_REV + "/View " + m_REV + "/View Site Property/View/Status/" + comCase.CaseInfoStatus.Code);

			//look if the tab should be displayed or not.
			if (bVisible && comCase.ProcessState.ProcessStateKey > 1)
			{
				// The site tab can still be hidden by a Hide constraint whose control type is the
				// site tab and whose milestone process state matches the case's. Process state
				// keys of 1 or less skip this lookup.
				IConstraint comConstraint = (IConstraint) Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.Constraint", null, CurrentUser);
				if (comConstraint != null)
				{
					DBOperativeCollection operatives = new DBOperativeCollection();
					operatives.Add( new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadCaseReviewSiteTab) );
					operatives.Add( new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comCase.ProcessState.ProcessStateKey) );

					result = comConstraint.Load(operatives);

					if (result.IsSuccess && !result.IsNoDataFound)
					{
						if (comConstraint.Setting == CDRConstraintsEnum.Hide)
							bVisible = false;
					}
				}
			}
			result					+= Page.AddCommand(new CmdShowTab("tpReviewCaseInfo", "tabPage3", bVisible));
			if(bVisible)
				bAnyVisible = true;

			// tp info
			bVisible			= CurrentUser.HaveAccRight(
				sBasePath + "View Case Information/View Case Information",
				"CDR/Code Enforcement/Status Codes/" + m_REV + "/View " + m_REV + "/View Case Information/View/Status/" + comCase.CaseInfoStatus.Code);
			result					+= Page.AddCommand(new CmdShowTab("tpReviewCaseInfo", "tabPage2", bVisible));
			if(bVisible)
				bAnyVisible = true;

			// tp insp
			bVisible			= CurrentUser.HaveAccRight(
				sBasePath + "View Case Review/View Case Review",
				"CDR/Code Enforcement/Status Codes/" + m_REV + "/View " + m_REV + "/View Case Review/View/Status/" + comCase.CaseInfoStatus.Code);
			result					+= Page.AddCommand(new CmdShowTab("tpReviewCaseInfo", "tabPage1", bVisible));
			if(bVisible)
				bAnyVisible = true;

			// The history tab uses HasAccess with separate segments rather than HaveAccRight with
			// joined paths; both checks must pass.
			bool bHistoryVisible	= CurrentUser.HasAccess("CDR", "Code Enforcement", "Case Types", caseType, m_REV, revType, "View " + m_REV, "View History", "View History")
				&& CurrentUser.HasAccess("CDR", "Code Enforcement", "Status Codes", m_REV, "View " + m_REV, "View History", "View", "Status", comCase.CaseInfoStatus.Code);
			result					+= Page.AddCommand(new CmdShowTab("tpReviewCaseInfo", "tabHistory", bHistoryVisible));
			if(bHistoryVisible)
				bAnyVisible = true;

			// hide a build in tab
			if (bAnyVisible)
			{
				// tabPageHidden is a placeholder. It is hidden when any tab is visible; when none
				// is, it is shown and made current, and the reports button is disabled.
				result += Page.AddCommand(new CmdShowTab("tpReviewCaseInfo", "tabPageHidden", false));
			}
			else
			{
				result += Page.AddCommand(new CmdShowTab("tpReviewCaseInfo", "tabPageHidden", true));
				SetCurrentTab(GetDecoratedName("tpReviewCaseInfo"), "tabPageHidden");
				result += Page.AddCommand(new CmdSetInternalButtonDisabled("btReports", true));
			}

			return result;
		}

		private Result SetAccessOnActionButtons(string caseType, string revType)
		{
			Result result = Result.Success;

			// Record Results in the Action menu is shown when both the Action Menu case-type path
			// and its status path grant it.
			string sBasePath = "CDR/Code Enforcement/Case Types/" + caseType + "/" + m_REV + "/" + revType + "/View " + m_REV + "/Action Menu/";

			//Action menu button and sub menu
			bool bVisible;

			ICase comCase = ((IReview) CompList.GetByID(m_REV)).Case;

			// Action menu button
			//record results
			bVisible			= CurrentUser.HaveAccRight(
				sBasePath + "Record Results",
				"CDR/Code Enforcement/Status Codes/" + m_REV + "/View " + m_REV + "/Action Menu/Status/" + comCase.CaseInfoStatus.Code);
			result	+= Page.AddCommand(new CmdSetActionButtonCommandsVisibility( "btAction", true, "mcCaseRecordResults", bVisible));

			return result;
		}

		private Result SetAccessOnUpdateStatusLink()
		{
			Result res = Result.Success;
			IReview comRev = (IReview) CompList.GetByID(m_REV);

			if (comRev != null)
			{
				// Both 9-segment paths must grant Update under View Code Violations for the link
				// to show.
				string[] pathToCheckUpdate = new string[9]
				{ "CDR", "Code Enforcement", "Case Types", comRev.Case.CaseType.CaseType, m_REV, comRev.ReviewType.Code, "View Review", "View Code Violations", "Update"};//View Update
				string[] pathToCheckStatusUpdate = new string[9]
				{ "CDR", "Code Enforcement", "Status Codes", m_REV, "View Review", "View Code Violations", "Update", "Status", comRev.Case.CaseInfoStatus.Code};//View Update	

				bool bVisible	= CurrentUser.HasAccess(pathToCheckUpdate) && CurrentUser.HasAccess(pathToCheckStatusUpdate);

				// A server-side label is set directly. Otherwise the decorated name is looked up
				// among control values and Visible is sent as an attribute, which is skipped when
				// no name is found.
				Label lbUpdate = (Label)FindControl("lblUpdateStatus");
				if (lbUpdate != null)
				{
					lbUpdate.IsVisible = bVisible;
				}
				else
				{
					string sControlName = GetControlName("lblUpdateStatus");
					if (!sControlName.Equals(NullDefault.StringDefault))
					{
						res += SetControlAttribute(sControlName, "Visible", bVisible);
					}
				}
			}
			else res += new Result(ResultCodesApplet.NULLComplist, ResultSeverity.Debug, "Unable to retrive Inspection object from the complist in SetAccessOnUpdateStatusLink()");

			return res;
		}

		/// <summary>
		/// Returns the first control-value key ending with sName, in the enumeration order of
		/// ControlValues, or an empty string when none does.
		/// </summary>
		private string GetControlName(string sName)
		{
			string ControlName = "";

			IDictionaryEnumerator idEnumCV  = VContext.ControlValues.GetEnumerator();

			if (idEnumCV != null)
			{
				while (idEnumCV.MoveNext())
				{
					if (idEnumCV.Key.ToString().EndsWith(sName))
					{
						ControlName = idEnumCV.Key.ToString();
						break;
					}
				}
			}

			return ControlName;
		}


		/// <summary>
		/// Checks constraints for the initial load of Case Info, and Location tabs
		/// </summary>
		/// <param name="loadingPage">Type of initial load page</param>
		/// <returns></returns>
		private Result InitialLoadCheckConstraints(string loadingPage)
		{
			// Runs only when the case's process state key is above 1. For each field, a constraint
			// is loaded by control type and that process state. Hide makes the control invisible,
			// ReadOnly disables it, and Mandatory or no record leaves it as is.
			Result res = Result.Success;
			IReview comRev = (IReview) CompList.GetByID(m_REV);
			if (comRev != null && comRev.Case.ProcessState.ProcessStateKey > 1)
			{
				IConstraint comConstraint = (IConstraint) Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.Constraint", null, CurrentUser);
				if (comConstraint != null)
				{
					DBOperativeCollection operatives = new DBOperativeCollection();

					// The info tab checks seven fields in turn. A fresh operatives collection and
					// Clear on the component before each lookup stop filters and values from the
					// previous field carrying over.
					if (loadingPage == "CaseReviewInfoTab")
					{
						//Case Group
						operatives.Add( new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbCaseGroup) );
						operatives.Add( new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey) );

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting != CDRConstraintsEnum.Mandatory)
							{
								EditBox eb = (EditBox) FindControl(GetDecoratedName("ebCaseGroup"));

								if (eb != null)
								{
									switch (comConstraint.Setting)
									{
										case CDRConstraintsEnum.Hide:
											eb.Visible = false;
											break;
										case CDRConstraintsEnum.ReadOnly:
											eb.Enabled = false;
											break;
									}
								}
							}
						}

						//Resolution Code
						operatives = new DBOperativeCollection();
						comConstraint.Clear();

						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbResolutionCode));
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey));

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting != CDRConstraintsEnum.Mandatory)
							{
								EditBox eb = (EditBox) FindControl(GetDecoratedName("ebResolutionCode"));

								if (eb != null)
								{
									switch (comConstraint.Setting)
									{
										case CDRConstraintsEnum.Hide:
											eb.Visible = false;
											break;
										case CDRConstraintsEnum.ReadOnly:
											eb.Enabled = false;
											break;
									}
								}
							}
						}

						//Source
						operatives = new DBOperativeCollection();
						comConstraint.Clear();
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbSource));
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey));

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting != CDRConstraintsEnum.Mandatory)
							{
								EditBox eb = (EditBox) FindControl(GetDecoratedName("ebSource"));

								if (eb != null)
								{
									switch (comConstraint.Setting)
									{
										case CDRConstraintsEnum.Hide:
											eb.Visible = false;
											break;
										case CDRConstraintsEnum.ReadOnly:
											eb.Enabled = false;
											break;
									}
								}
							}
						}
						//Expire Date Time
						operatives = new DBOperativeCollection();
						comConstraint.Clear();
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbExpireDateTime));
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey));

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting != CDRConstraintsEnum.Mandatory)
							{
								EditBox eb = (EditBox) FindControl(GetDecoratedName("ebExpireDateTime"));

								if (eb != null)
								{
									switch (comConstraint.Setting)
									{
										case CDRConstraintsEnum.Hide:
											eb.Visible = false;
											break;
										case CDRConstraintsEnum.ReadOnly:
											eb.Enabled = false;
											break;
									}
								}
							}
						}

						// Code Case Name
						operatives = new DBOperativeCollection();
						comConstraint.Clear();
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbCaseName));
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey));

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting != CDRConstraintsEnum.Mandatory)
							{
								EditBox eb = (EditBox) FindControl(GetDecoratedName("ebCaseName"));

								if (eb != null)
								{
									switch (comConstraint.Setting)
									{
										case CDRConstraintsEnum.Hide:
											eb.Visible = false;
											break;
										case CDRConstraintsEnum.ReadOnly:
											eb.Enabled = false;
											break;
									}
								}
							}
						}

						//Priority
						operatives = new DBOperativeCollection();
						comConstraint.Clear();
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbPriority));
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey));

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting != CDRConstraintsEnum.Mandatory)
							{
								EditBox eb = (EditBox) FindControl(GetDecoratedName("ebPriority"));
								if (eb != null)
								{
									switch (comConstraint.Setting)
									{
										case CDRConstraintsEnum.Hide:
											eb.Visible = false;
											break;
										case CDRConstraintsEnum.ReadOnly:
											eb.Enabled = false;
											break;
									}
								}

								// With Hide the priority description box is hidden too; ReadOnly
								// leaves it enabled.
								EditBox ebPriDesc = (EditBox) FindControl(GetDecoratedName("ebPriorityDesc"));
								if (ebPriDesc != null && comConstraint.Setting == CDRConstraintsEnum.Hide)
								{
									ebPriDesc.Visible = false;
								}
							}
						}

						//ebComments
						operatives = new DBOperativeCollection();
						comConstraint.Clear();
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbComments));
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey));

						res = comConstraint.Load(operatives);
						if (res.IsSuccess && !res.IsNoDataFound && comConstraint.Setting != CDRConstraintsEnum.Mandatory)
						{
							// Comments use an HTMLComments control instead of an EditBox.
							HTMLComments eb = (HTMLComments) FindControl(GetDecoratedName("ebComments"));
							if (eb != null)
							{
								switch (comConstraint.Setting)
								{
									case CDRConstraintsEnum.Hide:
										eb.Visible = false;
										break;
									case CDRConstraintsEnum.ReadOnly:
										eb.Enabled = false;
										break;
								}
							}
						}
					}
					// Here operatives is still the empty collection created above, since only one
					// of the two page names can match.
					if (loadingPage == "CaseReviewSiteTab")
					{
						//Site
						operatives.Add( new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadCaseReviewSiteTab) );
						operatives.Add( new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey) );

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting != CDRConstraintsEnum.Mandatory)
							{
								EditBox Address = (EditBox) FindControl(GetDecoratedName("ebAddress"));
								EditBox Parcel = (EditBox) FindControl(GetDecoratedName("ebParcel"));
								EditBox PropertyID = (EditBox) FindControl(GetDecoratedName("ebPropertyID"));
								EditBox ApplLocation = (EditBox) FindControl(GetDecoratedName("ebApplLocation"));

								// The four location boxes change only when all four are found; the
								// asset box is optional and is changed when present.
								if (Address != null && Parcel != null && PropertyID != null && ApplLocation != null)
								{
									EditBox Asset = (EditBox) FindControl(GetDecoratedName("ebAsset"));

									switch (comConstraint.Setting)
									{
										case CDRConstraintsEnum.Hide:
											Address.Visible = false;
											Parcel.Visible = false;
											PropertyID.Visible = false;
											ApplLocation.Visible = false;

											if (Asset != null)
											{
												Asset.Visible = false;
											}
											break;
										case CDRConstraintsEnum.ReadOnly:
											Address.Enabled = false;
											Parcel.Enabled = false;
											PropertyID.Enabled = false;
											ApplLocation.Enabled = false;
											if (Asset != null)
											{
												Asset.Enabled = false;
											}
											break;
									}
								}
							}
						}
					}
				}
			}
			// res holds the outcome of the last constraint lookup only.
			return res;
		}

		/// <summary>
		/// Navigation counterpart of InitialLoadCheckConstraints: the controls are already on the
		/// client, so changes go out as page commands. For each field with a constraint, Required
		/// is set false and Visible follows whether the setting is Hide. A field without a
		/// constraint gets no command, so whatever the page last set stays. With a process state
		/// key of 1 or less, every field is shown.
		/// </summary>
		private Result InfoNextPrevCheckConstraints()
		{
			Result res = Result.Success;

			IReview comRev = (IReview) CompList.GetByID(m_REV);
			if (comRev != null)
			{
				if (comRev.Case.ProcessState.ProcessStateKey > 1)
				{
					IConstraint comConstraint = (IConstraint) Welririx.Core.ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.Constraint", null, CurrentUser);
					if (comConstraint != null)
					{
						DBOperativeCollection operatives = new DBOperativeCollection();

						//Case Group
						operatives.Add( new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbCaseGroup) );
						operatives.Add( new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey) );

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							// Any setting other than Hide, ReadOnly included, shows the field
							// here.
							if (comConstraint.Setting == CDRConstraintsEnum.Hide)
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCaseGroup"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCaseGroup"), "Visible", false));
							}
							else
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCaseGroup"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCaseGroup"), "Visible", true));
							}
						}

						//Resolution Code
						operatives = new DBOperativeCollection();
						comConstraint.Clear();

						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbResolutionCode));
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey));

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting == CDRConstraintsEnum.Hide)
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebResolutionCode"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebResolutionCode"), "Visible", false));
							}
							else
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebResolutionCode"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebResolutionCode"), "Visible", true));
							}
						}

						//Source
						operatives = new DBOperativeCollection();
						comConstraint.Clear();
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbSource));
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey));

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting == CDRConstraintsEnum.Hide)
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebSource"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebSource"), "Visible", false));
							}
							else
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebSource"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebSource"), "Visible", true));
							}
						}
						//Expire Date Time
						operatives = new DBOperativeCollection();
						comConstraint.Clear();
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbExpireDateTime));
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey));

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting == CDRConstraintsEnum.Hide)
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebExpireDateTime"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebExpireDateTime"), "Visible", false));
							}
							else
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebExpireDateTime"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebExpireDateTime"), "Visible", true));
							}
						}

						// Code Case Name
						operatives = new DBOperativeCollection();
						comConstraint.Clear();
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbCaseName));
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey));

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting == CDRConstraintsEnum.Hide)
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCaseName"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCaseName"), "Visible", false));
							}
							else
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCaseName"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCaseName"), "Visible", true));
							}
						}

						//Priority
						operatives = new DBOperativeCollection();
						comConstraint.Clear();
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbPriority));
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey));

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting == CDRConstraintsEnum.Hide)
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPriority"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPriority"), "Visible", false));

								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPriorityDesc"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPriorityDesc"), "Visible", false));
							}
							else
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPriority"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPriority"), "Visible", true));

								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPriorityDesc"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPriorityDesc"), "Visible", true));
							}
						}

						//ebComments
						operatives = new DBOperativeCollection();
						comConstraint.Clear();
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadInitialCaseReview_EbComments));
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey));

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if (comConstraint.Setting == CDRConstraintsEnum.Hide)
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebComments"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebComments"), "Visible", false));
							}
							else
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebComments"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebComments"), "Visible", true));
							}
						}

						//ebAddress
						operatives = new DBOperativeCollection();
						comConstraint.Clear();
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadCaseReviewSiteTab) );
						operatives.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, comRev.Case.ProcessState.ProcessStateKey) );

						res = comConstraint.Load(operatives);

						if (res.IsSuccess && !res.IsNoDataFound)
						{
							if(comConstraint.Setting == CDRConstraintsEnum.Hide)
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAddress"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAddress"), "Visible", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebParcel"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebParcel"), "Visible", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPropertyID"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPropertyID"), "Visible", false));

								// The asset box gets commands only when HasAsset is true.
								if(HasAsset)
								{
									res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAsset"), "Required", false));
									res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAsset"), "Visible", false));
								}

								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebApplLocation"), "Visible", false));
							}
							else
							{
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAddress"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAddress"), "Visible", true));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebParcel"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebParcel"), "Visible", true));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPropertyID"), "Required", false));
								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPropertyID"), "Visible", true));

								if(HasAsset)
								{
									res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAsset"), "Required", false));
									res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAsset"), "Visible", true));
								}

								res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebApplLocation"), "Visible", true));
							}
						}
					}
				}
				else
				{
					//Case group
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCaseGroup"), "Required", false));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCaseGroup"), "Visible", true));

					//Res status code
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebResolutionCode"), "Required", false));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebResolutionCode"), "Visible", true));

					//priority
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPriority"), "Required", false));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPriority"), "Visible", true));

					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPriorityDesc"), "Required", false));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPriorityDesc"), "Visible", true));

					//CaseName
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCaseName"), "Required", false));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebCaseName"), "Visible", true));

					//Source
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebSource"), "Required", false));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebSource"), "Visible", true));

					//ExpireDateTime
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebExpireDateTime"), "Required", false));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebExpireDateTime"), "Visible", true));

					//Comments
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebComments"), "Required", false));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebComments"), "Visible", true));

					//Address group
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAddress"), "Required", false));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAddress"), "Visible", true));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebParcel"), "Required", false));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebParcel"), "Visible", true));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPropertyID"), "Required", false));
					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebPropertyID"), "Visible", true));

					if(HasAsset)
					{
						res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAsset"), "Required", false));
						res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebAsset"), "Visible", true));
					}

					res += Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName("ebApplLocation"), "Visible", true));
				}
			}

			return res;
		}

		/// <summary>
		/// Loads the case if needed and opens a viewer only for an asset key above 1. When both
		/// linear from and to feet are 0 or less, the plain asset viewer opens. Otherwise the
		/// roadway viewer gets the key, both feet values and true. Example: from 0 and to 250 open
		/// the roadway viewer.
		/// </summary>
		public Result OnAssetInfoViewer()
		{
			Result result = Result.Success;

			IReview comRev = (IReview) CompList.GetByID(m_REV);
			if(comRev != null)
			{
				if(!comRev.Case.IsLoaded)
				{
					comRev.Case.LoadByKey();
				}

				int iAssetKey = comRev.Case.Asset.AssetKey;
				if(iAssetKey > 1)
				{
					if(comRev.Case.LinearFromFeet <= 0 && comRev.Case.LinearToFeet <= 0)
					{
						result = CallChildApplet("Welririx.AssetManagement.AssetInfoViewerApplet", null, comRev.Case.Asset.AssetKey);
					}
					else
					{
						result = CallChildApplet("Welririx.AssetManagement.Roadway.RoadwayInfoViewerApplet", null, comRev.Case.Asset.AssetKey, comRev.Case.LinearFromFeet, comRev.Case.LinearToFeet, true);
					}
				}
			}

			return result;
		}

		public Result OnRecordResult()
		{
			Result result = Result.Success;

			// Make sure the grid is up to date
			GridState gsGrid = GetControlValContaining<GridState>(HistoryGridKey);
			gsGrid.Refresh(true);

			// One selected row opens the single record-results applet with that row's ReviewKey
			// cell, several rows open the group applet with all selected keys, and none shows
			// NoSelectedReviews. ReloadInfoViewer is the callback in both cases.
			if (gsGrid.SelectedKeys != null && gsGrid.SelectedKeys.Length > 0)
			{
				// open the record results applet. It'll do the rest of the work.
				if (gsGrid.SelectedKeys.Length == 1)
					CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet", new EventDelegate(ReloadInfoViewer), gsGrid.SelectedRows[0].Cells["ReviewKey"].Value);
				else
					CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewRecordResultGroupApplet", new EventDelegate(ReloadInfoViewer), gsGrid.SelectedKeys);
			}
			else OpenMessageBox(LoadLocalString(NoSelectedReviewsLocalizedKey));

			return result;
		}

		/// <summary>
		/// Handles rebinding the history grid to reflect new review changes.
		/// </summary>
		/// <param name="values">First value in the array must be a boolean. If first value == true then rebind the history grid.</param>
		/// <returns>Success if value[0] is a boolean indicating the history grid should be refreshed. Debug if any error occurs along the way.</returns>
		public Result OnRecordResultCallback(params object[] values)
		{
			// Convert.ToBoolean accepts a bool or a string such as "true". The case's reviews
			// reload first, then the history grid refreshes. An exception during the grid lookup
			// or refresh becomes a debug result with code -1, and a missing grid state leaves the
			// review reload result.
			Result result = Result.Success;

			if (values != null && values.Length > 0 && Convert.ToBoolean(values[0]) == true)
			{
				IReview comRev = CompList.GetById<IReview>(m_REV);

				// Load all the reviews which will make sure the case has the newest review
				result = comRev.Case.Reviews.Load();

				if (result.IsSuccess)
				{
					try
					{
						// Refresh the grid
						GridState gsGrid = GetControlValContaining<GridState>(HistoryGridKey);
						if (gsGrid != null)
							result = gsGrid.Refresh(true);
					}
					catch (Exception ex)
					{
						result = new Result(-1, ResultSeverity.Debug, "Could not find history gridstate.", ex);
					}
				}
			}

			return result;
		}
		/// <summary>
		/// Result codes attached to the debug results this class creates.
		/// </summary>
		public struct ResultCodesApplet
		{
			public static long NOTBEGINTransaction= 0;
			public static long FAILEDOperation= 1;
			public static long UNABLEToReadResource= 2;
			public static long NULLComplist= 3;
		}
	}
}
