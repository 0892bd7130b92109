/*
 * Declares the controls of a log page as protected fields: edit boxes, a navigation bar, a group
 * box, a comments control and the form. ASP.NET binds each field to the markup control with the
 * same ID. The page has no behavior of its own, because Page_Load is empty and nothing is
 * overridden.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.CDR.CodeEnforcement;

namespace Welririx.CDR.CodeEnforcement
{
    /// <summary>
    /// The UI for Review Log populated by Grid.
    /// </summary>
    public class CaseReviewLogGridUpdate : Welririx.UI.Web.Controls.Page
    {
        #region Web Controls

        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        /// <summary>
        /// Text box to capture Code Review Log Type.
        /// </summary>
        protected EditBox ebLogType;
        /// <summary>
        /// Each field name must match its control ID in the markup, or the field stays unbound.
        /// </summary>
        protected EditBox ebLogFromDate;
        protected EditBox ebTotalTime;
        protected EditBox ebStartedBy;
        protected EditBox ebStoppedBy;
        protected EditBox ebLogToDate;
        protected NavigationBar NavigationBar1;
        protected GroupBox GroupBox1;
        protected HTMLComments HTMLComments1;

        #endregion

        protected void Page_Load(object sender, System.EventArgs e)
        {
        }

    }
}
