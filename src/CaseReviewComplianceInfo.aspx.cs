using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Compliance information page; it only sets the header title, and its controls are bound by
	/// the framework.
	/// </summary>
	public class CaseReviewComplianceInfo : Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{

			HeaderTitle = "Compliance Information";
		}

		#region Web Form Designer generated code

		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit, so the Load handler is attached before
			// the page load events.
			base.OnInit(e);
		}

		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.HeaderTitle = "Compliance Information";	
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

        protected TextTemplate ttResolveInfo;
        protected EditBox EBResolution;
        protected NavigationBar NBCaseResolveInfo;
        protected NavigationBar NBCaseComplianceInfo;
        protected TextTemplate ttComplianceInfo;
        protected EditBox EBViolationStatus;
        protected EditBox EBStatusDateTime;
        protected EditBox EBResolveDateTime;
    
    }
}
