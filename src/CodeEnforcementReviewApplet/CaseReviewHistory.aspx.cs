/*
 * Declares a user control made of a label and a grid, named historyGrid, with one column field for
 * each shown value. The values run from review number and type, through result, department,
 * assignment, due, schedule, issue, start and completion details, to comments. ASP.NET binds each
 * field to the markup control with the same ID. The control holds no logic, since Page_Load is
 * empty.
 */
namespace CodeEnforcementReviewApplet
{
	using System;
	using System.Web;
	using System.Web.SessionState;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Welririx.Core;
	using Welririx.Core.Business;
	using Welririx.UI.Web;
    using Welririx.UI.Web.Controls;
    using Welririx.CDR.CodeEnforcement;

	public class CaseReviewHistory : System.Web.UI.UserControl
	{
        protected Welririx.UI.Web.Controls.Label recordResultsLink;
        protected Welririx.UI.Web.Controls.Grid historyGrid;
        protected Welririx.UI.Web.Controls.GridColumn gcReviewNo;
        protected Welririx.UI.Web.Controls.GridColumn gcReviewType;
        protected Welririx.UI.Web.Controls.GridColumn gcReviewTypeNo;
        protected Welririx.UI.Web.Controls.GridColumn gcReviewResult;
        protected Welririx.UI.Web.Controls.GridColumn gcResultDate;
        protected Welririx.UI.Web.Controls.GridColumn gcResultBy;
        protected Welririx.UI.Web.Controls.GridColumn gcDepartment;
        /// <summary>
        /// This field breaks the gc prefix. It must still match the column's ID in the markup, so
        /// rename both together or neither.
        /// </summary>
        protected Welririx.UI.Web.Controls.GridColumn gdAssignedTo;
        protected Welririx.UI.Web.Controls.GridColumn gcDueDate;
        protected Welririx.UI.Web.Controls.GridColumn gcScheduleDate;
        protected Welririx.UI.Web.Controls.GridColumn gcScheduledBy;
        protected Welririx.UI.Web.Controls.GridColumn gcIssuedDateTime;
        protected Welririx.UI.Web.Controls.GridColumn gcIssuedBy;
        protected Welririx.UI.Web.Controls.GridColumn gcStartDateTime;
        protected Welririx.UI.Web.Controls.GridColumn gcStartedBy;
        protected Welririx.UI.Web.Controls.GridColumn gcCompletedDateTime;
        protected Welririx.UI.Web.Controls.GridColumn gcCompletedBy;
        protected Welririx.UI.Web.Controls.GridColumn gcComments;
        

		
        protected void Page_Load(object sender, System.EventArgs e)
		{
        }

	}
}
