<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Create Case Review</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<h1 class="title">Create Case Review</h1>
	<w:GroupBox id="gbReview" runat="server" Text="Review">
		<w:EditBox id="ebCaseNumber" runat="server" Caption="Case #" Bind="Case.CaseNumber" Required="true" />
		<w:Button id="btCaseLookup" runat="server" Text="Case..." Method="CasesPopup" />
		<br />
		<w:EditBox id="ebReviewType" runat="server" Caption="Review Type" Bind="Review.ReviewType.Code" Required="true" />
		<w:Button id="btReviewTypeLookup" runat="server" Text="Type..." Method="CaseReviewTypePopup" />
		<w:EditBox id="ebReviewDescription" runat="server" Caption="Description" />
		<br />
		<w:EditBox id="ebAssignedTo" runat="server" Caption="Assigned To" Bind="Review.AssignedTo.EmployeeID" />
		<w:EditBox id="ebDepartment" runat="server" Caption="Department" Bind="Review.Department.Code" />
		<w:EditBox id="ebDueDate" runat="server" Caption="Due" Bind="Review.DueDate" DataType="Date" />
	</w:GroupBox>
	<w:GroupBox id="gbResult" runat="server" Text="Result">
		<w:EditBox id="ebReviewResult" runat="server" Caption="Result" Bind="Review.ReviewResult.Code" Method="OnResultCodePopup" />
		<w:EditBox id="ebResultBy" runat="server" Caption="Result By" Bind="Review.ResultBy.EmployeeID" />
		<w:EditBox id="ebReviewActualTime" runat="server" Caption="Actual Time" Bind="Review.ActualTime" />
		<br />
		<w:HTMLComments id="hcComments" runat="server" Caption="Comments" Bind="Review.Comments" />
	</w:GroupBox>
	<w:NavigationBar id="nbCreateReview" runat="server">
		<w:Button id="btSave" runat="server" Text="Save" Method="SaveCaseReview" />
		<w:TextButton id="btCancel" runat="server" Text="Cancel" Method="CloseView" />
	</w:NavigationBar>
</form>
</body>
</html>
