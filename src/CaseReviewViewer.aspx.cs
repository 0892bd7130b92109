/*
 * Code-behind for the review viewer page: it sets the header title and attaches an empty Load
 * handler, with its tab pane and navigation bar declared as fields.
 */
using System;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Review viewer page; CaseReviewViewerApplet loads its tab pane and tabs.
	/// </summary>
	public class CaseReviewViewer : InfoViewerPage
	{
		protected TabPane tpReviewCaseInfo;
		protected NavigationBar nbReviewViewer;

		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		#region Web Form Designer generated code

		override protected void OnInit(EventArgs e)
		{
			// Title and Load handler are set before the base initialization runs.
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.HeaderTitle = "Case Review Viewer";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
