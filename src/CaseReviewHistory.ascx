<%@ Control Language="C#" AutoEventWireup="false" Inherits="CodeEnforcementReviewApplet.CaseReviewHistory" %>
<w:Grid id="historyGrid" runat="server" Caption="Reviews of the case" Bind="Review.CurrentCaseReviews" KeyColumn="ReviewKey" MultiSelect="true">
	<w:GridColumn id="gcReviewNo" runat="server" HeaderText="Review" Bind="ReviewKey" />
	<w:GridColumn id="gcReviewType" runat="server" HeaderText="Type" Bind="ReviewType.Code" />
	<w:GridColumn id="gcReviewTypeNo" runat="server" HeaderText="Type No." Bind="ReviewTypeNumber" />
	<w:GridColumn id="gcReviewResult" runat="server" HeaderText="Result" Bind="ReviewResult.Code" />
	<w:GridColumn id="gcResultDate" runat="server" HeaderText="Result Date" Bind="ResultDateTime" />
	<w:GridColumn id="gcResultBy" runat="server" HeaderText="Result By" Bind="ResultBy.EmployeeID" />
	<w:GridColumn id="gcDepartment" runat="server" HeaderText="Department" Bind="Department.Code" />
	<w:GridColumn id="gdAssignedTo" runat="server" HeaderText="Assigned To" Bind="AssignedTo.EmployeeID" />
	<w:GridColumn id="gcDueDate" runat="server" HeaderText="Due" Bind="DueDate" />
	<w:GridColumn id="gcScheduleDate" runat="server" HeaderText="Scheduled" Bind="ScheduledDateTime" />
	<w:GridColumn id="gcScheduledBy" runat="server" HeaderText="Scheduled By" Bind="ScheduledBy.EmployeeID" />
	<w:GridColumn id="gcIssuedDateTime" runat="server" HeaderText="Issued" Bind="IssuedDateTime" />
	<w:GridColumn id="gcStartDateTime" runat="server" HeaderText="Started" Bind="StartDateTime" />
	<w:GridColumn id="gcCompletedDateTime" runat="server" HeaderText="Completed" Bind="CompletedDateTime" />
	<w:GridColumn id="gcComments" runat="server" HeaderText="Comments" Bind="Comments" />
</w:Grid>
<w:Label id="recordResultsLink" runat="server" Text="Record results of the selected reviews" Method="OnRecordResult" />
