using System;
 
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Info viewer page for recording a case review result.
	/// </summary>
	public class CaseReviewRecordResult : Welririx.UI.Web.Controls.InfoViewerPage
		
	{
		#region UI Variables
		/// <summary>
		/// Controls on the info viewer page for recording a review result; each field name must
		/// match a control id in the page markup.
		/// </summary>
		protected Welririx.UI.Web.Controls.GroupBox GroupBox1;
		protected Welririx.UI.Web.Controls.TabPane tpResultInfo;
		protected Welririx.UI.Web.Controls.TabPage tpgCodeViolations;
		protected Welririx.UI.Web.Controls.EditBox ebInspectionNo;
		protected Welririx.UI.Web.Controls.NavigationBar nbUseInspectionRecordResult;
		protected Welririx.UI.Web.Controls.EditBox ebReviewNo;
		protected Welririx.UI.Web.Controls.EditBox ebReviewType;
		protected Welririx.UI.Web.Controls.Button button1;
		protected Welririx.UI.Web.Controls.Button button2;
		protected Welririx.UI.Web.Controls.TabPage tpgAttachments;
		protected Welririx.UI.Web.Controls.EditBox ebReviewTypeNo;
		protected Welririx.UI.Web.Controls.TabPage tpgDetails;
		protected Welririx.UI.Web.Controls.TabPage tpgReviewDetailsPage;
		protected Welririx.UI.Web.Controls.NavigationBar nbCaseReviewRecordResult;
		protected Welririx.UI.Web.Controls.EditBox ebCaseNumber;
		protected Welririx.UI.Web.Controls.EditBox ebInspectionType;
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
		
		}

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent runs before base.OnInit so the title, ID and Load handler are set
		/// before the base class initializes the page.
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
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.HeaderTitle	= "Case Review - Record Result InfoViewer";
			this.ID	= "CaseReviewRecordResult";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}

}
