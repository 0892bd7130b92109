using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI.HtmlControls;

using Welririx.UI.Web.Controls;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Popup page listing review detail types for selection; it only holds its controls.
	/// </summary>
	public class CaseReviewDetailsPopup : Page
	{
        protected GridColumn intName;
        protected NavigationBar PageNavBar;
        protected Button button1;
        protected Button button2;
        protected Button button3;
        protected GridColumn gridColumn1;
        protected GridColumn gridColumn2;
        protected GridColumn gridColumn3;
        protected GridColumn gridColumn4;
        protected GridColumn gridColumn5;
        protected Grid ReviewDetailTypeGrid;
        protected GridColumn gridColumn6;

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
			// The designer handler wiring must run before base.OnInit so that Page_Load is called.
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
