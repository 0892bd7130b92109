using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Delete confirmation page; it only holds its controls, and its ID is set in
	/// InitializeComponent.
	/// </summary>
	public class CaseReviewDeleteConfirm : Page
	{
        protected NavigationBar NavigationBar1;
        protected GroupBox GroupBox1;
        protected TextButton tbCaseDeleteConfirm;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs first so the page ID and Load handler are in place before
			// base.OnInit.
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.ID = "CaseInspectionDeleteConfirm";
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion


    }
}
