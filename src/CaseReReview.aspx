<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReReview" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Re-Review</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<w:GroupBox id="Groupbox5" runat="server" Text="Re-Review">
		<w:TextTemplate id="ttNextSchedInfo" runat="server" Text="The re-review is added to the case when you click OK." />
		<br />
		<w:EditBox id="ebIssuedDate" runat="server" Caption="Issued" Bind="ReReview.IssuedDateTime" DataType="Date" />
		<w:EditBox id="ebDueDate" runat="server" Caption="Due" Bind="ReReview.DueDate" DataType="Date" />
		<br />
		<w:EditBox id="ebDepartment" runat="server" Caption="Department" Bind="ReReview.Department.Code" />
		<w:EditBox id="ebAssign" runat="server" Caption="Assign To" Bind="ReReview.AssignedTo.EmployeeID" />
		<br />
		<w:HTMLComments id="hcComments" runat="server" Caption="Comments" Bind="ReReview.Comments" />
	</w:GroupBox>
	<w:NavigationBar id="NBCaseReReview" runat="server">
		<w:Button id="btnReReviewOk" runat="server" Text="OK" Method="OnReReviewOkay" />
		<w:Button id="btnReReviewCancel" runat="server" Text="Cancel" Method="OnCancelClick" />
	</w:NavigationBar>
</form>
</body>
</html>
