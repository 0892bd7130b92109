using System;
using System.Data;
using System.Web;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.CodeEnforcement
{
    /// <summary>
    /// This class is used when the system needs to view a Formula.
    /// For the aspx filename, use the name of the applet with the Applet portion at the end removed.
    /// </summary>
    public class CaseReReviewFrmlaPopupApplet : ChildVisualApplet
    {
        public CaseReReviewFrmlaPopupApplet()
            : base()
        {
        }

        #region Applet Specific Properties

        // The aspx filename.
        protected override string PageUrl
        {
            // The page name must match the applet name with "Applet" removed.
            get { return base.PagePath + "/CaseReReviewFrmlaPopup.aspx"; }
        }

        #endregion

        #region Session Functions/Properties

        // Returns previously saved data.
        protected override Result RetrieveStateSettings()
        {
            return base.RetrieveStateSettings();
        }

        // Saves your data before processFlow() is returned.
        protected override void SaveStateSettings(bool final)
        {
            base.SaveStateSettings(final);
        }

        //Clean up the session values
        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
            // Every state key set by any InitView overload is cleared here, so a later open of the
            // popup cannot inherit the previous caller's owner, event or access settings.
            ClearStateValue("owner");
            ClearStateValue("event");
            ClearStateValue("selIdent");
            ClearStateValue("AddAccess");
            ClearStateValue("UpdAccess");
            ClearStateValue("DelAccess");
            ClearStateValue("BoolAddAccess");
            ClearStateValue("BoolUpdAccess");
            ClearStateValue("BoolDelAccess");
        }

        #endregion

        #region Child Applet specific methods


        // This is a built-in hook to set a value for fields when this applet is first loaded.
        protected override Result SetDefaultValues()
        {
            Result res = Result.Success;

            try
            {
                res = base.SetDefaultValues();
            }
            catch (Exception e)
            {
                base.OpenErrorBox(e);
            }

            return res;
        }


        // USAGES

        // It is generally discourage to have both 'InitView' and 'InitViewWithSelection'.  
        // Why confuse the user? If you take out selIdent, you could remove all references to it from the code.
        // Also, the preference is that a selIdent of '-1' is a passed value for 'NONE', while '0' is acceptable to some components.
        // Sneaky Loop holes like passing a '0' instead of a '-1' just lead to confusion

        public Result InitView(string owner, string evtName)
        {
            // -1 is passed as selIdent to mean no selection, because 0 is a valid key for some
            // components.
            return InitView(false, owner, evtName, -1, "");
        }

        public Result InitView(string owner, string evtName, String sPopupTitle)
        {
            return InitView(true, owner, evtName, -1, sPopupTitle);
        }

        public Result InitView(bool bUseTitle,string owner, string evtName, int selectedIdent, string sPopupTitle)
        {
            Result res = Result.Success;

            try
            {
                if (bUseTitle)
                {
                    // The dialog is always 600 by 286; only the title changes.
                    res = base.OpenModalWindow(PageUrl, 600, 286, sPopupTitle);
                }
                else
                {
                    res = base.OpenModalWindow(PageUrl, 600, 286, "Formula Popup");
                }

                //save in a session the parameter passed by the other applet.
                SaveStateValue("owner", owner);
                // These values are saved after the window opens; InitialLoad reads them back, so
                // all three must be set on every path.
                SaveStateValue("event", evtName);
                SaveStateValue("selIdent", selectedIdent);
            }
            catch (Exception e)
            {
                base.OpenErrorBox(e);
            }

            return res;
        }
        public Result InitView(string owner, string evtName, string sPopupTitle, int nAddAccess, int nUpdAccess, int nDelAccess)
        {
            Result res = Result.Success;
            // The access IDs are saved before the shared overload runs, and their presence is what
            // later switches the grid to access-ID mode.
            SaveStateValue("AddAccess", nAddAccess);
            SaveStateValue("UpdAccess", nUpdAccess);
            SaveStateValue("DelAccess", nDelAccess);

            res = InitView(true, owner, evtName, -1, sPopupTitle);

            return res;
        }
        /// <summary>
        /// Takes integer access IDs. If AddAccess is saved, the integer branch in InitialLoad wins
        /// even when Bool keys are also present.
        /// </summary>
        public Result InitView(bool bUseTitle, string owner, string evtName, int selectedIdent, string sPopupTitle, int nAddAccess, int nUpdAccess, int nDelAccess)
        {
            Result res = Result.Success;

            try
            {
                if (bUseTitle)
                {
                    res = base.OpenModalWindow(PageUrl, 600, 286, sPopupTitle);
                }
                else
                {
                    res = base.OpenModalWindow(PageUrl, 600, 286, "Formula Popup");
                }

                //save in a session the parameter passed by the other applet.
                SaveStateValue("owner", owner);
                SaveStateValue("event", evtName);
                SaveStateValue("selIdent", selectedIdent);
                SaveStateValue("AddAccess", nAddAccess);
                SaveStateValue("UpdAccess", nUpdAccess);
                SaveStateValue("DelAccess", nDelAccess);
            }
            catch (Exception e)
            {
                base.OpenErrorBox(e);
            }

            return res;
        }
        public Result InitView(string owner, string evtName, string sPopupTitle, bool bAddAccess, bool bUpdAccess, bool bDelAccess)
        {
            Result res = Result.Success;
            // The flags are saved before delegating. InitialLoad uses them only when no AddAccess
            // key exists.
            SaveStateValue("BoolAddAccess", bAddAccess);
            SaveStateValue("BoolUpdAccess", bUpdAccess);
            SaveStateValue("BoolDelAccess", bDelAccess);

            res = InitView(true, owner, evtName, -1, sPopupTitle);

            return res;
        }
        public Result InitView(bool bUseTitle, string owner, string evtName, int selectedIdent, string sPopupTitle, bool bAddAccess, bool bUpdAccess, bool bDelAccess)
        {
            Result res = Result.Success;

            try
            {
                if (bUseTitle)
                {
                    res = base.OpenModalWindow(PageUrl, 600, 286, sPopupTitle);
                }
                else
                {
                    res = base.OpenModalWindow(PageUrl, 600, 286, "Formula Popup");
                }

                //save in a session the parameter passed by the other applet.
                SaveStateValue("owner", owner);
                SaveStateValue("event", evtName);
                SaveStateValue("selIdent", selectedIdent);
                SaveStateValue("BoolAddAccess", bAddAccess);
                SaveStateValue("BoolUpdAccess", bUpdAccess);
                SaveStateValue("BoolDelAccess", bDelAccess);
            }
            catch (Exception e)
            {
                base.OpenErrorBox(e);
            }

            return res;
        }


        // This method is used to gather data 
        protected override Result InitialLoad()
        {
            Result res = Result.Success;

            // Pass through with the owner and event name so you can mimick the state for doing the work
            string sOwner = (string)GetStateValue("owner");
            string sEventName = (string)GetStateValue("event");

            // We are passing back a selected key, so that you may highlight the grid item retrieved.
            int selectedIdent = (int)GetStateValue("selIdent");


            // stores the add/update/delete access id.
            int intAddAccess = 0;
            int intUpdAccess = 0;
            int intDelAccess = 0;
            bool boolAddAccess = false;
            bool boolUpdAccess = false;
            bool boolDelAccess = false;
            // True means use the plain CanAdd, CanEdit and CanDelete flags; false means use access
            // IDs. When neither set of keys exists, all three flags stay false.
            bool bUseLimit = true;

            // Get the access restrictions    
            if (GetStateValue("AddAccess") != null)
            {
                // Only AddAccess is checked for null, so the update and delete keys must be saved
                // along with it.
                intAddAccess = (int)GetStateValue("AddAccess");
                intUpdAccess = (int)GetStateValue("UpdAccess");
                intDelAccess = (int)GetStateValue("DelAccess");
                bUseLimit = false; //false if using the Access ID.
            }
            else if (GetStateValue("BoolAddAccess") != null)
            {
                boolAddAccess = (bool)GetStateValue("BoolAddAccess");
                boolUpdAccess = (bool)GetStateValue("BoolUpdAccess");
                boolDelAccess = (bool)GetStateValue("BoolDelAccess");
            }

            // Obtain the page that was launched
            CaseReReviewFrmlaPopup frmlaPopUp = Page as CaseReReviewFrmlaPopup;

            // GridView layout
            DataTable gvDt = new DataTable();
            gvDt.Columns.Add("dispName");
            gvDt.Columns.Add("intName");

            IWelririxEvent evt = (IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", null, CurrentUser);
            // The owner moniker supplies both the product family and the business object name of
            // the event to load.
            evt.ProductFamilyName = Moniker.GetFamilyName(sOwner);
            evt.BusinessObjectName = Moniker.GetCompName(sOwner);
            evt.Name = sEventName;
            res = evt.Load();
            if (res.IsSuccess)
            {
                // Each associated handler becomes one grid row, keyed by HandlerKey.
                evt.AssociatedEvents.Load();
                foreach (IEventHandler ehBase in evt.AssociatedEvents)
                {
                    DataRow dtrow = gvDt.NewRow();
                    dtrow["intName"] = ehBase.HandlerKey;
                    dtrow["dispName"] = ehBase.HandlerDisplayName;
                    gvDt.Rows.Add(dtrow);
                }

                frmlaPopUp.SelectionGrid.AddData(gvDt);
                // The key column must be intName, because the delete handler parses the deleted
                // key as an int.
                frmlaPopUp.SelectionGrid.KeyColumn = "intName";

                if (bUseLimit == true)
                {
                    frmlaPopUp.SelectionGrid.CanAdd = boolAddAccess;
                    frmlaPopUp.SelectionGrid.CanEdit = boolUpdAccess;
                    frmlaPopUp.SelectionGrid.CanDelete = boolDelAccess;
                }
                else
                {
                    frmlaPopUp.SelectionGrid.AddAccessID = intAddAccess; // The code may honor this sys_id access limit
                    frmlaPopUp.SelectionGrid.EditAccessID = intUpdAccess;
                    frmlaPopUp.SelectionGrid.DeleteAccessID = intDelAccess;
                }
            }

            return res;
        }

        public Result EditCalculation(string methodName)
        {
            Result res = Result.Success;

            // Pass through with the owner and event name
            string sOwner = (string)GetStateValue("owner");
            string sEventName = (string)GetStateValue("event");

            GridState gsData = (GridState)GetControlValue("CalcGrid");

            // The child applet calls RefreshGrid when it finishes, so the edited formula shows up
            // without a reload.
            res = CallChildApplet("Welririx.EventMaintenance.CodeEventApplet",
                new EventDelegate(this.RefreshGrid),
                sOwner, sEventName, "component", "", methodName);

            return res;
        }

        public Result CodeNewCalculation()
        {
            Result res = Result.Success;

            // Pass through with the owner and event name
            string sOwner = (string)GetStateValue("owner");
            string sEventName = (string)GetStateValue("event");

            res = CallChildApplet("Welririx.EventMaintenance.CodeEventApplet",
                new EventDelegate(this.RefreshGrid),
                sOwner, sEventName, "component");

            return res;
        }

        public Result OnNavSelect()
        {
            GridState gsData = (GridState)GetControlValue("CalcGrid");

            // Returns the grid state to the calling applet as the selection result.
            return CloseModalView(gsData);
        }

        public Result OnDeleteCalculation()
        {
            // Pass through with the owner and event name
            string sOwner = (string)GetStateValue("owner");
            string sEventName = (string)GetStateValue("event");

            GridState gsData = (GridState)GetControlValue("CalcGrid");
            // Only the first deleted key is processed, and it must parse as an int; an empty
            // DeletedKeys throws.
            int handlerKey = int.Parse(gsData.DeletedKeys[0].ToString());

            IEventHandler handler = (IEventHandler)ServerApplication.NewComponent("Welririx.Core.EventHandler", null, CurrentUser);
            handler.HandlerKey = handlerKey;
            Result res = handler.Load();

            if (res.IsSuccess)
            {
                // The transaction starts only after the load succeeds. It is committed only when
                // every step succeeded, and rolled back otherwise.
                res += handler.BeginTransaction();
                try
                {
                    res += handler.Delete();
                    if (res.IsSuccess)
                    {
                        handler.CommitTransaction();
                    }
                    else
                    {
                        handler.RollBackTransaction();
                    }
                }
                catch (Exception ex)
                {
                    // The failure is kept in res after the rollback.
                    handler.RollBackTransaction();
                    res += new Result(-1, ResultSeverity.Error, ex.Message, ex);
                }
            }

            return res;
        }
        #endregion

        #region Child Event Handlers

        /// <summary>
        /// Rebuilds the rows just as InitialLoad does but leaves the access settings alone. If the
        /// event fails to load, an empty table is still pushed to the grid.
        /// </summary>
        public Result RefreshGrid(params object[] parms)
        {
            Result res = Result.Success;

            // Pass through with the owner and event name
            string sOwner = (string)GetStateValue("owner");
            string sEventName = (string)GetStateValue("event");

            // We are passing back a selected key, so that you may highlight the grid item retrieved.
            int selectedIdent = (int)GetStateValue("selIdent");

            GridState gsData = (GridState)GetControlValue("CalcGrid");

            // GridView layout
            DataTable gvDt = new DataTable();
            gvDt.Columns.Add("dispName");
            gvDt.Columns.Add("intName");

            IWelririxEvent evt = (IWelririxEvent)ServerApplication.NewComponent("Welririx.Core.WelririxEvent", null, CurrentUser);
            evt.ProductFamilyName = Moniker.GetFamilyName(sOwner);
            evt.BusinessObjectName = Moniker.GetCompName(sOwner);
            evt.Name = sEventName;
            res = evt.Load();
            if (res.IsSuccess)
            {
                evt.AssociatedEvents.Load();
                foreach(IEventHandler ehBase in evt.AssociatedEvents)
                {
                    DataRow dtrow = gvDt.NewRow();
				    dtrow["intName"] = ehBase.HandlerKey;
				    dtrow["dispName"] = ehBase.HandlerDisplayName;
				    gvDt.Rows.Add(dtrow);
                }
        	}
            gsData.AddData(gvDt, false);

            return res;
        }

        #endregion
    }
}
