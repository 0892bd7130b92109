/*
 * Runs a modal popup where a user searches, picks and deletes case review result codes, and
 * attaches re-review condition formulas to a result row. Callers open it through one of the
 * InitView overloads. Each overload copies the search code and description into the registered
 * ReviewResult component, and some also store a review key or rebuild the filter-group list. The
 * initial load and the search handler then call LoadFilterCode. It loads either the results linked
 * to the filter groups or, when the group list is empty, all result codes that match the criteria.
 * Selecting a row closes the popup and hands the grid state back to the caller, and a delete goes
 * ahead only when no case review still references the code. Components are shared through CompList
 * under the IDs registered in SetDefaultValues, so that setup must run before the other methods
 * look them up.
 */
namespace 
Welririx.CDR.CodeEnforcement {
  using 
  System;
  
using Welririx.Core;
using 
  Welririx.Core.Data;
  
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web;
using 
  Welririx.CDR.CodeEnforcement;
  


      
/// <summary>
/// CaseReviewResultCodePopupApplet Class
/// </summary>
public class CaseReviewResultCodePopupApplet : Welririx.UI.Web.ChildVisualApplet {
    /// <summary>
    /// DeleteGridRows shows this whenever the in-use check does not come back as success with no
    /// data found, including when the grid or its deleted keys are missing.
    /// </summary>
    private const 
        string CODEINUSE =        "The result code cannot be deleted because it is currently in use.";
      
        /// <summary>
        /// Component ID of the filter group collection; SetDefaultValues registers it, and InitView
        /// and LoadFilterCode look it up by this same ID.
        /// </summary>
        private const string filterGroup="FilterGroupCollection";
      /// <summary>
/// CaseReviewResultCodePopupApplet constructor.
/// </summary>
      public 
    CaseReviewResultCodePopupApplet() {
    
    }

      
/// <summary>
/// Overrides abstract property of base class ApplicationBase.
/// </summary>
      protected override string PageUrl
        {
        get {
                  return 
base.PagePath + "/CaseReviewResultCodePopup.aspx";
        }
      }

    /// <summary>
    /// Session key unique to this applet instance, e.g. instance ID "abc" gives "abc_SOURCE", so
    /// two open popups keep separate stored source IDs.
    /// </summary>
    protected string SessionPopupSource
    {
        get { return ((Context)VContext).InstanceId + "_SOURCE"; }
    }
    
      protected override Welririx.Core.Result DeleteGridRows(Welririx.UI.Web.Controls.GridState gs, string comp)
      {
        Welririx.Core.Result res = Welririx.Core.Result.Success;

        // OnReviewResultDelete queries case reviews whose RESULT equals the first deleted key;
        // rows are removed only when that query succeeds and finds nothing.
        res = OnReviewResultDelete();

        if (res.IsSuccess == true && res.IsNoDataFound == true)
        {
            res = base.DeleteGridRows(gs, comp);//actually deletes records
            
            // refresh the form
            IReviewResultCollection objResColl = (IReviewResultCollection)CompList.GetByID(comp);
            // After the delete the collection is reloaded and its load result is added to the
            // delete result.
            if (objResColl != null)
            {
                res += objResColl.Load();
            }
        }
        else
        {
            // refresh the form
            gs.Refresh(true);

            //Show delete error message box
            OpenMessageBox(CODEINUSE);
        }
        return res;
    }
   
    /// <summary>
    /// The IDs given here are the ones every GetByID call in this class uses; nothing is registered
    /// if the base setup fails.
    /// </summary>
    protected override Welririx.Core.Result SetDefaultValues()
    {
        Welririx.Core.Result res = base.SetDefaultValues();

        if (res.IsSuccess)
        {
            CompList.Add("Welririx.CDR.CodeEnforcement.ReviewResult", "ReviewResult");
            CompList.Add("Welririx.CDR.CodeEnforcement.ReviewResultCollection", "ReviewResults");
            CompList.Add("Welririx.CDR.CodeEnforcement.FilterGroupCollection", filterGroup);
        }

        return res;

    }

    protected override Welririx.Core.Result InitialLoad(){
        Welririx.Core.Result res = Welririx.Core.Result.Success;
        
        // ReviewResult holds the search code and description that InitView copied in, so the first
        // grid load already reflects the caller's criteria.
        res += base.InitialLoad();
        
        IReviewResult objCaseRevRes = (IReviewResult)CompList.GetByID("ReviewResult");

        res += LoadFilterCode(objCaseRevRes);
        
        return res;

    }
    
        //Initialize ResultCodePopup
    public 
      Welririx.Core.Result InitView(IReviewResult oReviewRes) {
      Welririx.Core.Result res = Welririx.Core.Result.Success;

      this.IsClean = true;

      IReviewResult oSrchRes = (IReviewResult)CompList.GetByID("ReviewResult");
      // Only code and description are copied; the registered component then serves as the criteria
      // holder that LoadFilterCode reads.
      oSrchRes.Code = oReviewRes.Code;
      oSrchRes.Description = oReviewRes.Description;
      
      // The popup opens at a fixed 800 by 536 size, and the result of opening it is what this
      // overload returns.
      res = OpenModalWindow(PageUrl, 800, 536, "Result Code Popup");
        

      return res;
    }
    protected override void CleanUpStateSettings() {
      
      base.CleanUpStateSettings();
      // ReviewKey is cleared with the rest of the state, so a later open through an overload that
      // stores no key makes OnAddConditionFormula fall back to review key 1.
      this.ClearStateValue("ReviewKey");
    }

      //Initialize ResultCodePopup
    public 
      Welririx.Core.Result InitView(IReviewResult oReviewRes, int nReviewKey) {
      Welririx.Core.Result res = Welririx.Core.Result.Success;

      this.IsClean = true;

      IReviewResult oSrchRes = (IReviewResult)CompList.GetByID("ReviewResult");
      oSrchRes.Code = oReviewRes.Code;
      oSrchRes.Description = oReviewRes.Description;
      
      res = OpenModalWindow(PageUrl, 800, 536, "Result Code Popup");
      // Stored after the window opens; OnAddConditionFormula reads it to load the review whose
      // case type and review type shape the access-right paths.
      this.SaveStateValue("ReviewKey", nReviewKey);

      return res;
    }
    /// <summary>
    /// Narrows the popup to result codes allowed by the filter groups tied to the single review
    /// type of the supplied reviews; in every other case the group list ends empty and the search
    /// is unfiltered.
    /// </summary>
    public 
      Welririx.Core.Result InitView(IReviewResult oReviewRes, IReviewCollection objReviews) {
      Welririx.Core.Result res = Welririx.Core.Result.Success;

      this.IsClean = true;
      int nId = 0;
      if(res.IsSuccess){
        IReviewResult oSrchRes = (IReviewResult)CompList.GetByID("ReviewResult");
        oSrchRes.Code = oReviewRes.Code;
        oSrchRes.Description = oReviewRes.Description;
  
  
        // blank marks a review type with no filter groups and showAll one whose group allows every
        // code; either one clears the merged group list at the end.
        bool blank = false;
        bool showAll = false;
        //Check the filter group to see if any of the review type has it set to [show all]
        IFilterGroupCollection grpColl = (IFilterGroupCollection)CompList.GetByID(filterGroup);
        IReviewTypeCollection revTyCollection = (IReviewTypeCollection)NewComponent("Welririx.CDR.CodeEnforcement.ReviewTypeCollection", CurrentUser.UserInfo);
        if (grpColl != null && revTyCollection != null)
        {
            // Distinct review types are gathered, skipping keys of 1 or less; e.g. type keys 5, 5
            // and 9 add 5, find it again, then add 9, and the count of 2 clears the collection.
            foreach (IReview objRev in objReviews)
            {
                nId = Converter.CastToInt((objRev.ReviewType.ReviewTypeKey));
                //find all unique review types accociated with the reviews
                if (nId > 1)
                {
                    IReviewType revTy = null;
                        revTyCollection.FindByKey(nId,ref revTy);
                        
                    if (revTy == null)
                    {
                        revTyCollection.Add(objRev.ReviewType);
                    }
                    //if we have 2 different review types then stop the loop
                    //we don't need to show the review result code at all
                    if (revTyCollection.Count > 1)
                    {
                       // Clearing here leaves no review type to process, so grpColl ends empty and
                       // LoadFilterCode lists all result codes.
                       revTyCollection.Clear();
                       break;
                    }
                }
            }
            // The registered group list is emptied before rebuilding, so groups from an earlier
            // open don't carry over.
            grpColl.Clear();
            //verify the filter group for each type to determine what should be displayed
            foreach (IReviewType ty in revTyCollection)
            {
                // Each review type gets its own query: groups of type CDRFilterCodeGroupType.Type
                // that link to that review type.
                DBOperativeCollection co = new DBOperativeCollection();
                IFilterGroupCollection grps = (IFilterGroupCollection)NewComponent("Welririx.CDR.CodeEnforcement.FilterGroupCollection", CurrentUser.UserInfo);

                if (grpColl != null && grps != null)
                {
                    co.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "FilterGroup.GroupType", 
                        ComparisonOperator.Equal, CDRFilterCodeGroupType.Type));
                    co.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "FilterGroup.ReviewTypeLinks.ReviewType", 
                        ComparisonOperator.Equal, ty.ReviewTypeKey));
                    res += grps.Load(co);
                    if (grps.Count == 0)
                    {
                        //if we don't have any groups then there is a problem, we cannot continue
                        blank = true;
                        // A review type with no groups stops the loop, and blank then clears the
                        // merged list.
                        break;
                    }

                    foreach (IFilterGroup grp in grps)
                    {
                        // A single ShowAllCode group ends both loops and leads to an empty group
                        // list.
                        if (grp.ShowAllCode)
                        {
                            showAll = true;
                            break;
                        }
                        else
                        {
                            IFilterGroup tmpgrp = null;
                            // Groups already in the merged list are skipped, so each
                            // FilterGroupKey appears once.
                            grpColl.FindByKey(grp.FilterGroupKey, ref tmpgrp);
                            if (tmpgrp == null)
                            {
                                //merge them
                                res += grpColl.Add(grp);
                            }
                        }
                    }
                    if (showAll)
                    {
                        break;
                    }
                }
            }
            if (showAll || blank)
            {
                res += grpColl.Clear();
            }
        }

        // The value returned is the result of opening the window; results gathered from the loads
        // above are replaced here.
        res = OpenModalWindow(PageUrl, 800, 536, "Result Code Popup");
      }
      return res;
    }
    /// <summary>
    /// Opens the condition-formula child popup for the grid row unless its Result Action is
    /// ReReviewIsRequired, in which case a message box is shown instead.
    /// </summary>
    public Welririx.Core.Result OnAddConditionFormula()
    {
        Welririx.Core.Result res = Welririx.Core.Result.Success;
        String sResultAction = GetControlValue("gReviewResult!ResultAction") as String;
        IReview objReview =
                (IReview)ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.Review", null, base.CurrentUser);
        if (objReview != null && sResultAction!=CaseReviewResultAction.ReReviewIsRequired.ToString())
        {
            objReview.ReviewKey = 1;

            //used this way to check if it's a new record, since another 
            //page also calls this & doesn't have ReviewKey stored on state
            if (GetStateValue("ReviewKey") != null)
            {
                objReview.ReviewKey = int.Parse(GetStateValue("ReviewKey").ToString());
            }
            // The loaded review supplies the case type, review type code and case status used in
            // the access-right checks below.
            objReview.LoadByKey();

            String sCaseType = objReview.Case.CaseType.CaseType;
            String sReviewCode = objReview.ReviewType.Code;
            // The source ID is stored in session under this instance's key before control passes
            // to the child applet.
            VContext.Session[SessionPopupSource] = VContext.SourceID;
            // For case type T and review code R, the Add check uses ".../Case
            // Types/T/Review/R/Record Review Result/Add On Condition Formula/Add" alongside the
            // status path ending in "Add" plus the case status code.
            String sAccessRight = "CDR/Code Enforcement/Case Types/" + sCaseType + "/Review/" + sReviewCode + 
                    "/Record Review Result/Add On Condition Formula/";
            String statusAR = "CDR/Code Enforcement/Status Codes/Review/Record Review Result/Add On Condition Formula/";
            // The code of the current row is kept in state under SelectedGridKey before the child
            // popup opens.
            SaveStateValue("SelectedGridKey", GetControlValue("gReviewResult!Code").ToString());
        // ConditionFormulaPopupClosed receives the child's result; the three booleans passed last
        // are the Add, Update and Delete rights, in that order.
        res = CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReReviewFrmlaPopupApplet", new EventDelegate(ConditionFormulaPopupClosed), 
            new object[] { true, "Welririx.CDR.CodeEnforcement.Case", "AddFollowUpReviewFormula", -1, "Formula Popup", 
            CurrentUser.HaveAccRight(sAccessRight + "Add", statusAR + "Add"+ objReview.Case.CaseInfoStatus.Code), 
            CurrentUser.HaveAccRight(sAccessRight + "Update", statusAR + "Update" + objReview.Case.CaseInfoStatus.Code), 
            CurrentUser.HaveAccRight(sAccessRight + "Delete", statusAR + "Delete" + objReview.Case.CaseInfoStatus.Code)});
        }
        else
        {
        OpenMessageBox("Cannot add a ReReview Condition Formula if the Result Action is set to ReReviewIsRequired");
        }
        return res;
    }
    public Result ConditionFormulaPopupClosed(params object[] val)
    {
        Result res = Result.Success;
        GridState objGridSource = GetControlValueContaining("gReviewResult") as GridState;
        if (val != null && objGridSource!=null)
        {
            // val[0] is expected to be the formula grid's state; only keys above 1 are applied, so
            // a key of 1 or less leaves the row unchanged.
            int nFormulaKey = int.Parse(((GridState)val[0]).SelectedKey.ToString());
            if (nFormulaKey > 1)
            {
                // The formula name from the first selected row goes to the handler-key control,
                // while the numeric key is written into column index 7 of the row being edited.
                SetControlValue("gReviewResult!AddFollowUpReviewFormula.HandlerKey", ((GridState)val[0]).SelectedRows[0].Cells.GetByInternalColumnID("FormulaName").Value.ToString());
                objGridSource.SetCellValue("_EDITOR_RECORD_", objGridSource.Columns[7], nFormulaKey);
                objGridSource.GridCommand.PostData = false;
            }
        }
        return res;
    }

    /// <summary>
    /// Clear the search criteria on Result Code Popup page
    /// </summary>
    /// <returns></returns>
    public Welririx.Core.Result OnClearSearchCriteria()
    {
        Welririx.Core.Result res = Welririx.Core.Result.Success;
        
        // Keys are collected first and values set in a second loop, so the control dictionary is
        // not changed while it is being enumerated.
        System.Collections.IDictionaryEnumerator control_values = VContext.ControlValues.GetEnumerator();
        System.Collections.ArrayList control_list = new System.Collections.ArrayList();
        while (control_values.MoveNext())
        {
            // Matching by suffix catches these controls whatever prefix their full names carry.
            if (control_values.Key.ToString().EndsWith("ebResultCode") || control_values.Key.ToString().EndsWith("ebCodeDesc"))
            {
                control_list.Add(control_values.Key.ToString());
            }
        }
        foreach (object ctrlName in control_list)
        {
            if (((string)ctrlName).Length > 0)
            {
                res = SetControlValue((string)ctrlName, "");
            }

            // The loop stops at the first failed SetControlValue, leaving later fields uncleared
            // and returning that failure.
            if (res.IsSuccess == false)
                break;
        }

        return res;
    }

    public 
      Welririx.Core.Result OnReviewResultSearch() {
      Welririx.Core.Result res = Welririx.Core.Result.Success;

      // The search reruns LoadFilterCode with the criteria currently held by the ReviewResult
      // component.
      IReviewResult oReviewRes = (IReviewResult)CompList.GetByID("ReviewResult");

      if (oReviewRes != null) { 
        res = LoadFilterCode(oReviewRes);
      }

      return res;
    }

    public 
      Welririx.Core.Result OnReviewResultSelect() {
      Welririx.Core.Result res = Welririx.Core.Result.Success;
      string strGridId = "gReviewResult";

      if (strGridId != null) {
        GridState grdReviewRes = GetControlValue(strGridId) as GridState;
        
        // Nothing happens when no row is selected; otherwise the grid state is handed back to the
        // code that opened the popup.
        if (grdReviewRes != null && grdReviewRes.SelectedRows.Count > 0) {
          CloseModalView(new object[] { grdReviewRes });
        }
      }

      return res;
    }

    /// <summary>
    /// Closes modal dialog
    /// </summary>
    /// <returns></returns>
    public void OnReviewResultClose() {
      // Closes without passing any value back, so the caller receives no selected row.
      CloseModalView();
    }

    /// <summary>
    /// Fills the ReviewResults collection for the grid in one of two ways. With filter groups
    /// present, it loads group links that match any group name and the criteria, then loads each
    /// linked result by code. With no groups, it queries the CASEREVIEWRESULT table directly,
    /// ordered by code. Both paths skip blank criteria (empty or a single space) and apply the
    /// effective-date window when the effective-only box is checked or cannot be found.
    /// </summary>
    private 
    Welririx.Core.Result LoadFilterCode(IReviewResult objCaseRevResult)
    {
      Welririx.Core.Result res = Welririx.Core.Result.Success;
      IReviewResultCollection objResColl = (IReviewResultCollection) CompList.GetByID("ReviewResults");
      IFilterGroupCollection objFilterGroups = (IFilterGroupCollection) CompList.GetByID(filterGroup);
      DBOperativeCollection coAnd = new DBOperativeCollection();
      if (res.IsSuccess && objFilterGroups!=null && objResColl!=null && res.IsSuccess){
        string strFirstColumn = "ReviewResultGroupLink";
        string strSecondColumn = "ReviewResult";
        if (res.IsSuccess ) {
            // The collection is cleared before either load so results from an earlier search don't
            // remain.
            objResColl.Clear();
        }
        //First find all the results linked to the selected groups
        GridState gridView = (GridState)GetControlValueContaining("gReviewResult");
        //Load components
        if (objFilterGroups.Count > 0){
           if (objResColl != null) {
            IReviewResultGroupLinkCollection objGroupLinkColl = (IReviewResultGroupLinkCollection)NewComponent("Welririx.CDR.CodeEnforcement.ReviewResultGroupLinkCollection", base.CurrentUser);
            DBOperativeCollection opCollection = new DBOperativeCollection();
            opCollection = new DBOperativeCollection();
            foreach (IFilterGroup objFilterGroup in objFilterGroups) {
              opCollection.Add (new IDOperativeByCommonID("CDR.CodeEnforcement", strFirstColumn + ".FilterGroup.Name", ComparisonOperator.Equal, 
                      objFilterGroup.Name));
            }
            // Group names are ORed inside one nest, which is then ANDed with the code, description
            // and date conditions.
            coAnd.Add(new IDOpNestCollection(opCollection, Concatinator.Or, Concatinator.And));

            if (objCaseRevResult != null && objCaseRevResult.Code.Length > 0 && !objCaseRevResult.Code.Equals(" ")) {
             coAnd.Add (new IDOperativeByCommonID("CDR.CodeEnforcement", strFirstColumn + "." + strSecondColumn+".Code", ComparisonOperator.Like, objCaseRevResult.Code));
            }
            
            if (objCaseRevResult.Description != null && objCaseRevResult.Description.Length > 0 && !objCaseRevResult.Description.Equals(" ")) {
              coAnd.Add (new IDOperativeByCommonID("CDR.CodeEnforcement", strFirstColumn + "." + strSecondColumn + ".Description", ComparisonOperator.Like, objCaseRevResult.Description));
            }
            
            string effectiveOnlyCtrl = GetDecoratedName("cbEffectiveOnly");
            // A checkbox name that cannot be resolved counts as checked, so the date window
            // applies by default.
            if (  effectiveOnlyCtrl == null 
                || ((bool)GetControlValue(effectiveOnlyCtrl))   )
            {
                // A row qualifies when EffectiveDate is null or on or before today, and ExpireDate
                // is null or on or after today; e.g. a code effective last week that expired
                // yesterday is excluded.
                DBOperativeCollection subNest = new DBOperativeCollection();
                subNest.Add (new IDOperativeByCommonID("CDR.CodeEnforcement", strFirstColumn + "." + strSecondColumn + ".EffectiveDate", ComparisonOperator.IsNull, "null"));
                subNest.Add (new IDOperativeByCommonID("CDR.CodeEnforcement", strFirstColumn + "." + strSecondColumn + ".EffectiveDate", ComparisonOperator.LessOrEqual, ServerApplication.GetDateToday()));
                coAnd.Add(new IDOpNestCollection(subNest, Concatinator.Or, Concatinator.And));
                //ExpireDate >= GetDateToday() or ExpireDate is null...ExpireDate has no time portion
                subNest = new DBOperativeCollection();
                subNest.Add (new IDOperativeByCommonID("CDR.CodeEnforcement", strFirstColumn + "." + strSecondColumn + ".ExpireDate", ComparisonOperator.IsNull, "null"));
                subNest.Add (new IDOperativeByCommonID("CDR.CodeEnforcement", strFirstColumn + "." + strSecondColumn + ".ExpireDate", ComparisonOperator.GreaterOrEqual, ServerApplication.GetDateToday()));
                coAnd.Add(new IDOpNestCollection(subNest, Concatinator.Or, Concatinator.And));
            }
                
              res = objGroupLinkColl.Load(coAnd);
              // One result code can be linked to several groups, so FindByKey keeps only the first
              // copy added.
              foreach (IReviewResultGroupLink objFilterGroupLink in objGroupLinkColl) {
                IReviewResult objResult = (IReviewResult)NewComponent("Welririx.CDR.CodeEnforcement.ReviewResult", base.CurrentUser);
                objResult.Code = objFilterGroupLink.ReviewResult.Code;
                res += objResult.LoadByKey();
                if (res.IsSuccess==true && res.IsNoDataFound==false) {
                  IReviewResult tmpResult = null;
                  
                  objResColl.FindByKey(objResult.Code, ref tmpResult);
                  if (tmpResult == null) {
                    res = objResColl.Add(objResult);
                  }
                }
              }
           }
        }else {
          DBOperativeCollection colFirst = new DBOperativeCollection();
          colFirst.Add(new IDOperative("CDR.CodeEnforcement", "CASEREVIEWRESULT"));

          if (objCaseRevResult != null && objCaseRevResult.Code.Length > 0 && !objCaseRevResult.Code.Equals(" ")) {
              coAnd.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "ReviewResult.Code", ComparisonOperator.Like, objCaseRevResult.Code));
          }

          if (objCaseRevResult.Description != null && objCaseRevResult.Description.Length > 0 && !objCaseRevResult.Description.Equals(" ")) {
            coAnd.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "ReviewResult.Description", ComparisonOperator.Like, objCaseRevResult.Description));
          }

          // This branch reads the control named ckEffectiveOnly and compares dates against
          // GetDateNow rather than GetDateToday.
          string effectiveOnlyCtrl = GetDecoratedName("ckEffectiveOnly");
          if (  effectiveOnlyCtrl == null 
                || ((bool)GetControlValue(effectiveOnlyCtrl))   )
          {
              DBOperativeCollection subNest = new DBOperativeCollection();
              DBOperativeCollection subNest2 = new DBOperativeCollection();
              subNest.Add (new IDOperativeByCommonID("CDR.CodeEnforcement", "ReviewResult.EffectiveDate", ComparisonOperator.IsNull, "null"));
              subNest.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "ReviewResult.EffectiveDate", ComparisonOperator.LessOrEqual, ServerApplication.GetDateNow()));
              coAnd.Add(new IDOpNestCollection(subNest, Concatinator.Or, Concatinator.And));
              subNest2.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "ReviewResult.ExpireDate", ComparisonOperator.IsNull, "null"));
              subNest2.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "ReviewResult.ExpireDate", ComparisonOperator.GreaterOrEqual, ServerApplication.GetDateNow()));
              coAnd.Add(new IDOpNestCollection(subNest2, Concatinator.Or, Concatinator.And));
          }

          DBOperativeCollection opOrder = new DBOperativeCollection();
          opOrder.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "ReviewResult.Code"));
          
          // Loaded with the table operand, the criteria and an order by ReviewResult.Code.
          res = objResColl.Load(colFirst, coAnd, opOrder);
        }
        
        if (gridView != null) {
          // The grid is refreshed after either load so it shows the new collection contents.
          gridView.Refresh(true);
        }    
      }
      return res;
    }
    /// <summary>
    /// Checks whether any case review still uses the first deleted result code. It returns an error
    /// result when the grid or its deleted keys are missing, and it returns Success untouched when
    /// that key is empty or a single space.
    /// </summary>
    public 
      Welririx.Core.Result OnReviewResultDelete() {
      Welririx.Core.Result res = Welririx.Core.Result.Success;

      GridState gridView = (GridState)GetControlValueContaining("gReviewResult");

      if (gridView == null || gridView.DeletedKeys.Count == 0)
      {
          return new Welririx.Core.Result(100, Welririx.Core.ResultSeverity.Error, "Could not find grid or grids deleted keys in control list");
      }
      string sReviewResult = (string)gridView.DeletedKeys[0];
        if (sReviewResult != null && sReviewResult.Length > 0 && sReviewResult.CompareTo(" ") != 0)
        {
            IReviewCollection objRevs = (IReviewCollection)NewComponent("Welririx.CDR.CodeEnforcement.ReviewCollection");
            if (objRevs != null)
            {
                DBOperativeCollection coFirstColumns = new DBOperativeCollection();

                DBOperativeCollection coAnd = new DBOperativeCollection();
                if (coFirstColumns != null && coAnd != null)
                {
                    coFirstColumns.Add(new IDOperative("CDR.CodeEnforcement", "CASEREVIEW"));
                    // Apostrophes are doubled before the code is placed inside the quoted SQL
                    // literal, e.g. A'B becomes 'A''B'.
                    coAnd.Add(new IDOpFreeForm(" CASEREVIEW.RESULT = '" + sReviewResult.Replace("'", "''") + "'"));
                    res = objRevs.Load(coFirstColumns, coAnd);
                }
            }
        }
      return res;
    }
}
}
