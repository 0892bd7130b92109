using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Detail log page; it holds the grid and controls that are filled from the components of
	/// CaseReviewDetailLogApplet.
	/// </summary>
	public class CaseReviewDetailLog : Page
	{
        protected EditBox ebDescription;
        protected NavigationBar nbDetail;
        protected GroupBox GroupBox1;
        protected GridColumn gridColumn1;
        protected GridColumn gridColumn2;
        protected GridColumn gridColumn3;
        protected Button button1;
        protected Grid gDetailsLog;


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
			// The Load handler is attached before base.OnInit, following the designer pattern used
			// across these pages.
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
