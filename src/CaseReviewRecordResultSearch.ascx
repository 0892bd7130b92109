<%@ Control Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewRecordResultSearch" %>
<w:GroupBox id="gbSearchCriteria" runat="server" Text="Search criteria">
	<w:EditBox id="ebReviewer" runat="server" Caption="Reviewer" Bind="Review.AssignedTo.EmployeeID" />
	<w:EditBox id="ebCaseNumber" runat="server" Caption="Case #" Bind="Review.Case.CaseNumber" />
	<w:Button id="button4" runat="server" Text="Case..." Method="CasesPopup" />
	<w:EditBox id="ebGroupName" runat="server" Caption="Group name" />
	<w:Button id="button3" runat="server" Text="Group..." Method="OnGroupNamePopup" />
</w:GroupBox>
<w:Grid id="gCaseReviews" runat="server" Caption="Reviews" KeyColumn="Review.ReviewKey" MultiSelect="true">
	<w:GridColumn id="gcReviewKey" runat="server" HeaderText="Review #" Bind="Review.ReviewKey" />
	<w:GridColumn id="gcCaseNumber" runat="server" HeaderText="Case #" Bind="Review.Case.CaseNumber" />
	<w:GridColumn id="gcReviewType" runat="server" HeaderText="Review Type" Bind="Review.ReviewType.Code" />
	<w:GridColumn id="gcReviewTypeNo" runat="server" HeaderText="#" Bind="Review.ReviewTypeNumber" />
	<w:GridColumn id="gcReviewer" runat="server" HeaderText="Reviewer" Bind="Review.AssignedTo.EmployeeID" />
	<w:GridColumn id="gcReviewDueDate" runat="server" HeaderText="Due Date" Bind="Review.DueDate" />
</w:Grid>
<w:NavigationBar id="NavigationBar1" runat="server">
	<w:Button id="button1" runat="server" Text="Search" Method="PerformSearch" />
	<w:Button id="button2" runat="server" Text="Record Results" Method="OnRecordResult" />
	<w:TextButton id="button5" runat="server" Text="Close" Method="CloseView" />
</w:NavigationBar>
