namespace Welririx.CDR.CodeEnforcement
{
    using System;

    using Welririx.Core;
    using Welririx.Core.Data;
    using Welririx.UI.Web.Controls;

    /// <summary>
    /// Page shown as the lookup popup for review result codes.
    /// </summary>
    public class CaseReviewResultCodePopup : Welririx.UI.Web.Controls.Page
    {
        protected EditBox ebResultCode;
        protected EditBox ebCodeDesc;
        protected CheckBox ckEffectiveOnly;
        protected NavigationBar NBCaseReviewResultCodePopup;
        protected Grid gReviewResult;

        /// <summary>
        /// On Page load, set the title
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Load(System.Object sender, System.EventArgs e)
        {
            // The title is set again on Load because it may be reset between InitializeComponent
            // and Load.
            this.HeaderTitle = "CodeEnforcementReviewApplet";
        }
        /// <summary>
        /// Init the page
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // Title and Load handler are set up before the base OnInit so they are in place for
            // the rest of the page life cycle.
            InitializeComponent();
            base.OnInit(e);              
        }
        /// <summary>
        /// Initialize the control
        /// </summary>
        private void InitializeComponent()
        {
            this.HeaderTitle = "CodeEnforcementReviewApplet";
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }
}
