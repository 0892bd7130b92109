/*
 * Shows and edits the event log entries of a case review inside a parent applet. SetDefaultValues
 * registers a review component and a log component in the component list. InitView, InitViewEx and
 * LoadPrimaryComponent load the review by key, while InitViewEx and InitialLoad collect grid
 * client IDs into a list that is saved to state between requests. The add and change handlers
 * prepare the log component, store an add-or-update flag in state and open a modal page, and
 * OnClickSaveEventLog reads that flag to add or update the entry and then clears it. Access rights
 * read from the parent applet decide whether the event log grid allows add, edit or delete and
 * whether it is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Web.UI;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.CodeEnforcement 
{
	/// <summary>
	/// Contained applet showing the event log of a case review.
	/// </summary>
	/// <remarks>
	/// The Contained Applet does not have its own page. It is the child applet of other applets.
	/// </remarks>
	public class CaseReviewLogGridApplet : Welririx.UI.Web.ContainedVisualApplet
	{
		
		/// <summary>
		/// Component list ID of the review component; the log component is registered under m_Log
		/// the same way.
		/// </summary>
		private const string m_CaseReview = "Review";
		/// <summary>
		/// Action flags for GetGridCellData: 1 reads the grid's AddedRows, and any other value
		/// reads UpdatedRows.
		/// </summary>
		private const int m_nActionAdd = 1;
		private const int m_nActionUpd = 2;
		private const string m_GridNames = "GridNames";
		private const string m_Log = "Log";
		/// <summary>
		/// State key for a bool that OnLogAdd sets to true and OnLogChange sets to false;
		/// OnClickSaveEventLog uses it to choose between adding and updating.
		/// </summary>
		private const string m_STATE_IsAddNotUpdate = "IsAddNotUpdate";
		/// <summary>
		/// Client IDs of grids that GetGridID matches by suffix; it is saved under m_GridNames and
		/// restored on later requests.
		/// </summary>
		private ArrayList m_GridNamesList;


		/// <summary>
		/// Constant for URL to access UserControl for this applet
		/// </summary>
		/// <remarks>
		///UserControl serves as the web page for this contained applet.
		/// </remarks>
		protected override string PageUrl
		{
			get
			{
				return PagePath + "/CaseReviewLogGrid.ascx"; 
			}
		}

		protected string SessionPopupSource
		{
			get
			{
				// Session key built from the instance ID, so each applet instance keeps its own
				// popup source control name.
				return ((Context)VContext).InstanceId + "_SOURCE";
			}
		}
		#region Custom InitView(key)
		/// <summary>
		/// Creates the review and log components used by this applet.
		/// </summary>
		/// <returns></returns>
		protected override Result SetDefaultValues() 
		{
			Result res = base.SetDefaultValues();
			if (res.IsSuccess) 
			{
				// A new list is created here, so any names collected earlier are dropped.
				m_GridNamesList = new ArrayList();
				if (res.IsSuccess)
				{
					// An existing review component is reused if one is registered; a new one is
					// created and added only when none is found.
					IReview CaseReview = (IReview)(CompList.GetByID(m_CaseReview));
					if (CaseReview == null)
					{
						CaseReview = (IReview)NewComponent("Welririx.CDR.CodeEnforcement.Review", CurrentUser);
						if (CaseReview != null)
							CompList.Add(CaseReview, m_CaseReview);
					}
					
					CompList.Add("Welririx.CDR.CodeEnforcement.Log",m_Log);
				}
			}
			return res;
		}

		protected override void CleanUpStateSettings()
		{
			base.CleanUpStateSettings();
			ClearStateValue(m_GridNames);
			ClearStateValue(m_STATE_IsAddNotUpdate);
		}

		protected override Result RetrieveStateSettings()
		{
			Result res = base.RetrieveStateSettings();
			// This is null if nothing was saved, and then the null checks before each Add skip
			// collecting grid names.
			m_GridNamesList = (ArrayList)GetStateValue(m_GridNames);
			return res;
		}

		protected override void SaveStateSettings(bool final)
		{
			base.SaveStateSettings(final);
			SaveStateValue(m_GridNames, m_GridNamesList);
		}

		/// <summary>
		/// Initializes the fields of the view using the new main BO.
		/// </summary>
		///<remarks>
		///This method is generally called by the main applet who passes its own BO main data member as the argument
		///</remarks>
		public override Result InitView(object key)
		{
			Result res = Result.Success;
			res = base.InitView(key);
			// Only an int key greater than 1 loads a review; a null key, a non-int key, 0 or 1
			// leaves the component as it is.
			if (res.IsSuccess && key != null && key is int && (int)key > 1) 
			{
				IReview CaseReview = (IReview)(CompList.GetByID(m_CaseReview));
				// Clearing first keeps fields from a previously loaded review from carrying over
				// into the new load.
				CaseReview.Clear();
				CaseReview.Log.Review = (int)key;
				res = CaseReview.LoadByKey();
			}
			return res;
		}
		
		#endregion
		
		#region Custom InitView(key, ucc)

		/// <summary>
		/// Populate the fields in the user control using the main component
		/// </summary>
		public override Result InitViewEx(object key, UserControlContainer ucc)
		{
			
			Result res = Result.Success;
			res = base.InitViewEx(key, ucc);

			if (res.IsSuccess) 
			{
				if (ucc.Controls.Count > 0) 
				{
					//Gather grid names
					foreach (Control ctrlContainer in ucc.Controls) 
					{
						foreach(Control ctrl in ctrlContainer.Controls)
						{
							if (ctrl != null) 
							{
								Grid grid = ctrl as Grid;
								if (grid != null)
								{
									if (m_GridNamesList != null && grid.ClientID.Length > 0)
									{
										m_GridNamesList.Add(grid.ClientID.ToString());
									}
								}
							}
						}
					}
				}
				// Same key rule as InitView, but here the key is set through ReviewKey before
				// LoadByKey.
				if (key != null && key is int && (int)key > 1) 
				{
					IReview CaseReview = (IReview)(CompList.GetByID(m_CaseReview));
					CaseReview.Clear();
					CaseReview.ReviewKey = (int)key;
					res = CaseReview.LoadByKey();
				}
			}
			return res;
		}
		#endregion
		#region InitailLoad
		/// <summary>
		/// Initializes the user control.
		/// </summary>
		protected override Result InitialLoad()
		{
			Result res = base.InitialLoad();
			string strParentAppletID = this.ParentDelegate.AppletID;
			Grid gEventLog = (Grid)this.FindControl("gEventLog");
			if (gEventLog != null)
			{
				// Case-insensitive substring match on the parent applet ID. For example, an ID
				// containing "CaseReviewViewer" matches the second branch. Parents that match
				// neither branch get no access setup here.
				if (strParentAppletID.ToUpper().IndexOf("CASEREVIEWRECORDRESULT") != -1)
				{
					#region CaseReviewRecordResult
					res += SetAccessIdsFromRevType();
					#endregion
				}
				else if (strParentAppletID.ToUpper().IndexOf("CASEREVIEWVIEWER") != -1)
				{
					#region CaseReviewViewer
					res += SetAccessIdsFromRevType();
					#endregion
				}
				
				if (m_GridNamesList != null && gEventLog.ClientID.Length > 0)
				{
					m_GridNamesList.Add(gEventLog.ClientID.ToString());
				}
				
			}
			
			return res;
		}
		#endregion

		#region "Custom Event Handling"
		#region EventHandler
		/// <summary>
		/// Validate component.
		/// </summary>
		public override Result OnValidate()
		{
			Result res = Result.Success;
			res = base.OnValidate();
			return res;
		}

		public Result OnClickSaveEventLog(params object[] obj)
		{
			Result res = Result.Success;
			// If page validation fails, nothing is saved and the result stays successful.
			if (this.ValidatePageControls())
			{
				ILog logComponent = ((ILog)(CompList.GetByID(m_Log)));
				if(logComponent != null)
				{
					IReview CaseReview = (IReview)(CompList.GetByID(m_CaseReview));
					// When the flag is missing, neither add nor update runs, res stays successful,
					// and the modal is still closed below.
					if (CaseReview != null && GetStateValue(m_STATE_IsAddNotUpdate) != null)
					{
						if (!(bool)GetStateValue(m_STATE_IsAddNotUpdate))
						{
							res += UpdateEventLog(logComponent, CaseReview);
						}
						else
						{
							res += AddEventLog(logComponent, CaseReview);
						}
					}

					// The flag is cleared and the modal closed only on success, so a failed save
					// leaves the window open in the same mode.
					if (res.IsSuccess)
					{
						ClearStateValue(m_STATE_IsAddNotUpdate);
						CloseModalView("UpdateEventLogGrid");
					}
				}
			}
			return res;
		}
		public Result UpdateEventLogGrid(params object[] obj)
		{
			Result res = Result.Success;
			// Reloads the review so the log data is current, then refreshes the event log grid,
			// found by partial control name, only if the reload succeeded.
			IReview CaseReview = (IReview)(CompList.GetByID(m_CaseReview));
			if (CaseReview != null)
			{
				res += CaseReview.LoadByKey();
				if (res.IsSuccess)
				{
					GridState grid = (GridState)GetControlValueContaining("gEventLog");
					if (grid != null)
					{
						res += grid.Refresh(true);
					}
				}
			}
			return res;
		}

		public Result AddEventLog(ILog eventLog, IReview rev)
		{
			Result res = Result.Success;
			// Links the new entry to the current review and its case before AddLog.
			eventLog.Review.ReviewKey = rev.ReviewKey;
			eventLog.Case.CaseKey = rev.Case.CaseKey;
			res += eventLog.AddLog();
			return res;
		}
		public Result UpdateEventLog(ILog eventLog, IReview rev)
		{
			Result res = Result.Success;
			res += eventLog.UpdateLog();
			return res;
		}

		public Result OnCloseLogGrid()
		{
			Result res = Result.Success;
			res = CloseModalView(false, false);
			return res;
		}

		public Result OnLogAdd()
		{
			Result res = Result.Success;
			ILog logComponent = ((ILog)(CompList.GetByID(m_Log)));
			if(logComponent != null)
			{
				// The log component is cleared so the modal page opens with empty fields. The page
				// opens at 620 by 436 and is passed the log component ID.
				res += logComponent.Clear();
				SaveStateValue(m_STATE_IsAddNotUpdate,true);
				res += OpenModalWindow(PagePath + "/CaseReviewLogGridUpdate.aspx",
				620,436,m_Log);
			}
			return res;
		}
		public Result OnLogChange(params object[] obj)
		{
			Result res = Result.Success;
			if (obj != null)
			{
				ILog logComponent = (ILog)(CompList.GetByID(m_Log));
				if(logComponent != null)
				{
					res += logComponent.Clear();
					if(res.IsSuccess)
					{
						GridState grid = (GridState)GetControlValueContaining("gEventLog");
						
						// obj[0] must hold an int key; an empty array or a non-int value throws
						// here.
						logComponent.CaseEventLogKey = (int)obj[0];
						res += logComponent.LoadByKey();
					}
					if(res.IsSuccess)
					{
						// Update mode is stored and the page is opened only after the entry has
						// loaded successfully.
						SaveStateValue(m_STATE_IsAddNotUpdate,false);
						res += OpenModalWindow(PagePath + "/CaseReviewLogGridUpdate.aspx",
						620,436,m_Log);
					}
				}
			}
			return res;
		}
		
		public Result OnLogDelete()
		{
			Result res = Result.Success;
			// A separate log component is used, so the registered one shared with the modal page
			// is left as it is.
			ILog log = (ILog)NewComponent("Welririx.CDR.CodeEnforcement.Log"); 
			string grdName = GetGridID("gEventLog");
			if(grdName != null)
			{
				object o = GetControlValue(grdName);
				if (o is GridState)
				{
					ArrayList rows = ((GridState)o).DeletedKeys;
					// A delete happens only when exactly one key is marked deleted; zero or
					// several keys skip the delete but still reach the reload and refresh below.
					if (rows.Count == 1)
					{
						string key = rows[0].ToString();
						try
						{
							// Converts the string key to an int. A non-numeric key such as "abc"
							// yields error result 1004 with the exception text, which skips the
							// delete.
							log.CaseEventLogKey =
								(int)(System.ComponentModel.TypeDescriptor.GetConverter(typeof(int)).ConvertFromString(key));
						}
						catch (Exception exp)
						{
							res = new Result(1004,ResultSeverity.Error,exp.ToString());
						}
						
						// Keys of 0 or 1 are neither loaded nor deleted.
						if(res.IsSuccess && log.CaseEventLogKey >1)
						{
							res = log.LoadByKey();
							if(res.IsSuccess)
							{
								res = log.Delete();
							}
						}
					}
					IReview CaseReview =((IReview)CompList.GetByID(m_CaseReview));
					// The results of LoadByKey and Refresh are discarded, so res reflects only the
					// conversion, load and delete steps.
					if (CaseReview != null && CaseReview.ReviewKey > 1)
					{
						CaseReview.LoadByKey();
						GridState grid = (GridState)GetControlValue(grdName);
						if (grid != null)
						{
							grid.Refresh(true);
						}
					}
				}
			}
			return res;
		}
		#endregion
		#endregion
		#region generic PopUp event handler
		public Result EmployeePopupClosed(params object[] info)
		{
			Result res = Result.Success;
			//again, we used a generic method to pass back the info
			if (info != null && info.Length > 0 && info[0] is GridState && VContext.Session[SessionPopupSource]!=null)
			{
				//Retrieve the control name from the session state
				string source = VContext.Session[SessionPopupSource].ToString();
				//Clear it from the session state
				VContext.Session.Remove(SessionPopupSource);
				GridState gridState = info[0] as GridState;
				// The selected key is written to the source control as a string; with no
				// selection, the control keeps its value.
				if (gridState.SelectedKey != null)
					res = SetControlValue(source,Converter.CastToString(gridState.SelectedKey));
			}
			return res;	
		}
		public Result OnEmployeePopup()
		{
			Result res = Result.Success;
			//In order to determine how the subsequent popup close event, we store this control
			// name in the session variable space.
			VContext.Session[SessionPopupSource] = VContext.SourceID;
			res += CallChildApplet(@"Welririx.Resources.EmployeePopupIDApplet",
				new EventDelegate(this.EmployeePopupClosed),new object[]{false});
			return res;
		}
		#endregion
		
		#region "Helper Methods"

		
		/// <summary>
		/// Finds the grid by suffix and takes its added or updated rows depending on nActionFlag.
		/// If exactly one row exists, it returns the value of the first cell whose column Bind
		/// equals sBind. It returns "" when the name is empty, the grid is missing, the row count
		/// is not 1, or no column matches.
		/// </summary>
		private string GetGridCellData(string sBind, string sGridName, int nActionFlag)
		{
			string value = "";
			string grdName = "";

			if (sGridName != null && sGridName.Length > 0)
			{
				grdName = GetGridID(sGridName);
				if (grdName != null)
				{
					GridState grid = GetControlValue(grdName) as GridState;
					if (grid != null)
					{
						
						GridState.GridRowCollection rows = null;
						//UPDATE OR ADD
						if (nActionFlag == m_nActionAdd)
						{
							rows = grid.AddedRows;
						}
						else
						{
							rows = grid.UpdatedRows;
						}
						if (rows.Count == 1)
						{
							
							foreach (GridState.GridCell cell in rows[0].Cells)
							{
								if (cell.Column.ID != null && cell.Column.Bind.CompareTo(sBind) == 0)
								{
									value = cell.Value.ToString();
									break;
								}
							}
						}
					}
				}
			}
			return value;
		}

		/// <summary>
		/// Returns the first name ending with sGridID. If none matches, the loop ends on the last
		/// name. For example, with ["x_gA", "x_gB"] and "gEventLog", the result is "x_gB". An empty
		/// list gives "".
		/// </summary>
		private string GetGridID(string sGridID)
		{
			string s = "";

			foreach (object o in m_GridNamesList)
			{
				s = (string)o;
				if (s.EndsWith(sGridID)) break;
			}
			return s;
		}

		
		/// <summary>
		/// Reads BaseAccessPath and AccessType from the parent. Only "ReviewRecordResult" and
		/// "ReviewViewer" map to a tab path; any other type leaves tabName empty.
		/// </summary>
		private Result SetAccessIdsFromRevType()
		{
			Result res = Result.Success;
			if(ParentDelegate != null)
			{
				//========================ACCESS RIGHTS DISPLAY==================================BEGIN
				string basePath = (string) GetDelegateProperty(ParentDelegate,"BaseAccessPath");
				string tabName = "";
				string accessType = (string)GetDelegateProperty(ParentDelegate,"AccessType");
				if(basePath != null && accessType != null)
				{
					bool Add = false;
					bool Update = false;
					bool Delete = false;
					bool View = false;

					switch(accessType)
					{
						case "ReviewRecordResult":
							tabName = "CDR/Code Enforcement/Status Codes/Review/Record Review Results/";
							break;
						case "ReviewViewer":
							tabName = "CDR/Code Enforcement/Status Codes/Review/View Review/";
							break;
					}

					//========================ACCESS RIGHTS DISPLAY==================================END
					ICase cCase = ((IReview)(CompList.GetByID(m_CaseReview))).Case;
					// Without a case, all four rights stay false, so the grid allows no changes
					// and is hidden.
					if (cCase != null)
					{
						// Each right is checked against a pair of paths: the base path and the tab
						// path with the case status code appended. For example, status "C1" checks
						// ".../View Log/View Log/Add/Status/C1".
						Add = CurrentUser.HaveAccRight(basePath + "View Log/View Log/Add",
							tabName + "View Log/View Log/Add/Status/" + cCase.CaseInfoStatus.Code);
						Update = CurrentUser.HaveAccRight(basePath + "View Log/View Log/Update",
							tabName + "View Log/View Log/Update/Status/" + cCase.CaseInfoStatus.Code);
						Delete = CurrentUser.HaveAccRight(basePath + "View Log/View Log/Delete",
							tabName + "View Log/View Log/Delete/Status/" + cCase.CaseInfoStatus.Code);
						View = CurrentUser.HaveAccRight(basePath + "View Log/View Log/View Log",
							tabName + "View Log/View Log/View/Status/" + cCase.CaseInfoStatus.Code);
					}
				
				
				
				
					// tab list
					Grid gEventLog = (Welririx.UI.Web.Controls.Grid)(FindControl(GetDecoratedName("gEventLog")));
						
					//tab logic
					if(gEventLog != null)
					{
						gEventLog.CanAdd = Add;
						gEventLog.CanEdit = Update;
						gEventLog.CanDelete = Delete;
						res += this.ShowControl(GetDecoratedName("gEventLog"), View);
					}
					else
					{
						GridState gsEventLog = GetControlValContaining<GridState>(GetDecoratedName("gEventLog"));
						if(gsEventLog != null)
						{
							gsEventLog.CanAdd = Add;
							gsEventLog.CanEdit = Update;
							gsEventLog.CanDelete = Delete;
							res += this.ShowControl(GetDecoratedName("gEventLog") +"_Outer", View);
						}
					}
				}
			}
			return res;
		}
		#endregion
		#region "Primary Load, if applicable"
		protected override Result LoadPrimaryComponent()
		{
			Result res = Result.Success;
			IReview review = (IReview)(CompList.GetByID(m_CaseReview));
			if (null != review)
			{
				review.Clear();
				// PrimaryKey must be an int. The grid is refreshed even if the load failed, but
				// access rights are applied only after a successful load.
				review.ReviewKey = (int)PrimaryKey;
				res = review.LoadByKey();
				GridState gsEventLog = (GridState)GetControlValueContaining("gEventLog");
				if (gsEventLog != null)
				{
					gsEventLog.Refresh(true);
				}
			}
			if(res.IsSuccess)
			{
				res = SetAccessIdsFromRevType();
			}
			return res;
		}
		#endregion
	}
}
