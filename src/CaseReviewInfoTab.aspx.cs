using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Review info tab; it holds read-only case fields that are bound by the framework.
	/// </summary>
	public abstract class CaseReviewInfoTab : System.Web.UI.UserControl
	{
        protected EditBox ebCaseGroup;
        protected EditBox ebResolutionCode;
        protected EditBox ebSource;
        protected EditBox ebCaseName;
        protected EditBox ebPriorityDesc;
        protected EditBox ebCaseNo;
        protected EditBox ebCaseType;
        protected EditBox ebPriority;

		private void Page_Load(object sender, EventArgs e)
		{
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// The Load handler is wired before the base OnInit call, as in the other pages.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
