<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewDetailLog" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Review Detail Log</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<h1 class="title">Review Detail Log</h1>
	<w:GroupBox id="GroupBox1" runat="server" Text="Review Detail">
		<w:EditBox id="ebDescription" runat="server" Caption="Description" ReadOnly="true" Bind="ReviewDetail.ReviewDetailType.Description" />
		<w:TextTemplate id="ttValue" runat="server" Caption="Value" Bind="ReviewDetail.Value" />
	</w:GroupBox>
	<w:Grid id="gDetailsLog" runat="server" Caption="Log" Bind="ReviewDetailLog" KeyColumn="ReviewDetailLogKey">
		<w:GridColumn id="gridColumn1" runat="server" HeaderText="Date" Bind="ReviewDetailLog.LogDateTime" />
		<w:GridColumn id="gridColumn2" runat="server" HeaderText="Employee" Bind="ReviewDetailLog.Employee.EmployeeID" />
		<w:GridColumn id="gridColumn3" runat="server" HeaderText="Description" Bind="ReviewDetailLog.Description" />
	</w:Grid>
	<w:NavigationBar id="nbDetail" runat="server">
		<w:Button id="button1" runat="server" Text="Close" Method="CloseView" />
	</w:NavigationBar>
</form>
</body>
</html>
