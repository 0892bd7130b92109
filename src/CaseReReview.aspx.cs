/*
 * Code-behind for a web page that sets its header title to "Re-Review" and exposes its markup
 * controls as protected fields. OnInit calls InitializeComponent, which sets the title and
 * attaches Page_Load to the Load event, and then runs base initialization. Page_Load sets the same
 * title again on each load.
 */
using System;
using System.ComponentModel;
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
    public class CaseReReview : Welririx.UI.Web.Controls.Page
    {
        /// <summary>
        /// ASP.NET binds these protected fields to the markup controls with the same IDs, so a
        /// rename here needs the same change in the markup.
        /// </summary>
        protected Welririx.UI.Web.Controls.TextTemplate ttNextSchedInfo;
        protected EditBox ebIssuedDate;
        protected EditBox ebDepartment;
        protected EditBox ebAssign;
        protected EditBox ebDueDate;
        protected Welririx.UI.Web.Controls.HTMLComments hcComments;
        protected Welririx.UI.Web.Controls.NavigationBar NBCaseReReview;
        protected Welririx.UI.Web.Controls.GroupBox Groupbox5;

        private void Page_Load(object sender, System.EventArgs e)
        {            
            this.HeaderTitle = "Re-Review";
        }        
        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.HeaderTitle = "Re-Review";
            this.Load += new System.EventHandler(this.Page_Load);

        }
    }
}
