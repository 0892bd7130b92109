<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Case Detail Types</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<%-- Rows come from a query: a column takes the result column named by its id. --%>
	<w:Grid id="CaseDetailTypeGrid" runat="server" Caption="Select a case detail type" KeyColumn="CASEDETAILTYPEKEY">
		<w:GridColumn id="DESCRIPTION" runat="server" HeaderText="Description" Bind="CaseDetailType.Description" />
		<w:GridColumn id="CLASSNAME" runat="server" HeaderText="Class" Bind="CaseDetailType.ClassName" />
	</w:Grid>
	<w:NavigationBar id="nbCaseDetails" runat="server">
		<w:Button id="btSelect" runat="server" Text="Select" Method="OnGridSelected" />
		<w:TextButton id="btCancel" runat="server" Text="Cancel" Method="OnCancel" />
	</w:NavigationBar>
</form>
</body>
</html>
