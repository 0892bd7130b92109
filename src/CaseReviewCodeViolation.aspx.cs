using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web.Controls;


namespace Welririx.CDR.CodeEnforcement
{
    /// <summary>
    /// Summary description for CaseReviewCodeViolation.
    /// </summary>
    public class CaseReviewCodeViolation : Welririx.UI.Web.Controls.Page
    {
        /// <summary>
        /// These fields are bound to server controls of the same id in the markup; renaming a field
        /// without its control leaves it null.
        /// </summary>
        protected Welririx.UI.Web.Controls.HTMLComments HTMLComments2;
        protected Welririx.UI.Web.Controls.GroupBox GroupBox5;
        protected Welririx.UI.Web.Controls.EditBox ebCodeViolStatusDateTime;
        protected Welririx.UI.Web.Controls.EditBox ebCodeViolStatus;
        protected Welririx.UI.Web.Controls.EditBox ebCodeViolDateTime;
        protected Welririx.UI.Web.Controls.EditBox ebCodeViolation;
        protected Welririx.UI.Web.Controls.EditBox ebLocation;
        protected Welririx.UI.Web.Controls.NavigationBar NBBldgConditions;

        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// The designer wiring has to run before base.OnInit, so that Page_Load is attached before
        /// the page's load events fire.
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
            this.Load += new System.EventHandler(Page_Load);
        }
    }
}
