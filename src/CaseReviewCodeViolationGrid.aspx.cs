using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.CDR.CodeEnforcement;
using Welririx.Property;
using Welririx.UI.Web.Events;


namespace Welririx.CDR.CodeEnforcement
{
    /// <summary>
    /// Summary description for CaseReviewCodeViolationGrid.
    /// </summary>
    public abstract class CaseReviewCodeViolationGrid : System.Web.UI.UserControl
    {
        /// <summary>
        /// Bound by id to the grid in the control's markup; the field name must match that id.
        /// </summary>
        protected Welririx.UI.Web.Controls.Grid gReviewCodeViolations;

        private void Page_Load(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// InitializeComponent must run before base.OnInit so the Load handler is attached in time.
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
