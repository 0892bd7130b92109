namespace Welririx.CDR.CodeEnforcement
{
    using System;
    using Welririx.Core;

    //The Welririx namespace contains the base classes for the applet framework.
    using Welririx.Core.AccessControl;
    using Welririx.Core.Data;
    
    //This is the Web UI framework
    using Welririx.UI.Web.Controls;    
    using Welririx.UI.Web.Events;

    /// <summary>
    /// Code-behind for the search view that the applet loads by path; its protected fields bind to
    /// the controls of the same ID in the markup.
    /// </summary>
    public abstract class CaseReviewRecordResultSearch : System.Web.UI.UserControl
    {
        protected Grid gUseReviews;
        protected EditBox ebReviewer;
        protected Button button2;
        protected Button button3;
        protected Button button4;
        protected Button button5;
        protected GroupBox gbSearchCriteria;
        protected NavigationBar NavigationBar1;
        protected GridColumn gcReviewDueDate;
        protected GridColumn gcReviewTypeNo;
        protected Grid gCaseReviews;
        protected Button button1;

        protected override void OnInit(EventArgs e)
        {
            // The Load handler is wired here, before the base OnInit runs, so Page_Load is
            // attached before the Load event can fire.
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
        /// <summary>
        /// Handles the Load event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Load(object sender, EventArgs e)
        {
            
        }
    }
}
