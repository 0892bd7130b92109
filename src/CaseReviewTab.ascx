<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:GroupBox id="gbReview" runat="server" Text="Review">
	<w:EditBox id="ebCaseNumber" runat="server" Caption="Case" Bind="Review.Case.CaseNumber" ReadOnly="true" />
	<w:TextButton id="btCaseViewer" runat="server" Text="Case viewer" Method="OnCaseViewer" />
	<br />
	<w:EditBox id="ebReviewNo" runat="server" Caption="Review No." Bind="Review.ReviewKey" ReadOnly="true" />
	<w:EditBox id="ebReviewType" runat="server" Caption="Review Type" Bind="Review.ReviewType.Code" ReadOnly="true" />
	<w:EditBox id="ebReviewTypeDesc" runat="server" Caption="Description" Bind="Review.ReviewType.Description" ReadOnly="true" />
	<w:EditBox id="ebReviewTypeNo" runat="server" Caption="Type No." Bind="Review.ReviewTypeNumber" ReadOnly="true" />
	<br />
	<w:EditBox id="ebAssignedTo" runat="server" Caption="Assigned To" Bind="Review.AssignedTo.EmployeeID" ReadOnly="true" />
	<w:EditBox id="ebDepartment" runat="server" Caption="Department" Bind="Review.Department.Code" ReadOnly="true" />
	<w:EditBox id="ebScheduledBy" runat="server" Caption="Scheduled By" Bind="Review.ScheduledBy.EmployeeID" ReadOnly="true" />
	<br />
	<w:EditBox id="ebIssuedDateTime" runat="server" Caption="Issued" Bind="Review.IssuedDateTime" ReadOnly="true" />
	<w:EditBox id="ebScheduledDateTime" runat="server" Caption="Scheduled" Bind="Review.ScheduledDateTime" DataType="Date" />
	<w:EditBox id="ebDueDate" runat="server" Caption="Due" Bind="Review.DueDate" DataType="Date" />
	<br />
	<w:HTMLComments id="hcReviewComments" runat="server" Caption="Comments" Bind="Review.Comments" />
</w:GroupBox>
