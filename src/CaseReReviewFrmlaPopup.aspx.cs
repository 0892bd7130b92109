/*
 * Code-behind for the formula popup page. It exposes its grid, CalcGrid, through the public
 * read-only SelectionGrid property so other code can fill and configure it. OnInit attaches the
 * empty Page_Load handler before base initialization.
 */
using System;
using Welririx.UI.Web.Controls;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Events;


namespace Welririx.CDR.CodeEnforcement
{ 
    public class CaseReReviewFrmlaPopup : Welririx.UI.Web.Controls.Page
    {
        protected GridColumn intName;
        protected NavigationBar PageNavBar;
        protected Button button1;
        protected Button button2;
        protected Button button3;
        protected Grid CalcGrid;

        public Grid SelectionGrid
        {
            get
            {
                return CalcGrid;
            }
        }

        private void Page_Load(object sender, System.EventArgs e)
        {            
        }


        protected override void OnInit(EventArgs e)
        {
            InitializeComponent();
            base.OnInit(e);
        }


        private void InitializeComponent()
        {
            this.Load += new System.EventHandler(this.Page_Load);
        }
    }    
}
