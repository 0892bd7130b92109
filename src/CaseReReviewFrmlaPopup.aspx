<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReReviewFrmlaPopup" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Formulas</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<w:Grid id="CalcGrid" runat="server" Caption="Formulas" KeyColumn="intName" Method="EditCalculation" DeleteMethod="OnDeleteCalculation">
		<w:GridColumn id="FormulaName" runat="server" HeaderText="Formula" Bind="dispName" />
		<w:GridColumn id="intName" runat="server" HeaderText="Key" Bind="intName" />
	</w:Grid>
	<w:NavigationBar id="PageNavBar" runat="server">
		<w:Button id="button1" runat="server" Text="Select" Method="OnNavSelect" />
		<w:Button id="button2" runat="server" Text="New" Method="CodeNewCalculation" />
		<w:Button id="button3" runat="server" Text="Delete" Method="OnDeleteCalculation" />
	</w:NavigationBar>
</form>
</body>
</html>
