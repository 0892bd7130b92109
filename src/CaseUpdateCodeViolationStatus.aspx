<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Update Code Violation Status</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<w:GroupBox id="gbStatus" runat="server" Text="New status of the selected violations">
		<w:EditBox id="ebStatusCode" runat="server" Caption="Status Code" />
		<w:EditBox id="ebStatusDateTime" runat="server" Caption="Status Date" DataType="Date" />
		<br />
		<w:HTMLComments id="hcComments" runat="server" Caption="Comments" />
	</w:GroupBox>
	<w:NavigationBar id="nbUpdateStatus" runat="server">
		<w:Button id="btOk" runat="server" Text="OK" Method="OnUpdateStatusOkay" />
		<w:TextButton id="btCancel" runat="server" Text="Cancel" Method="OnUpdateStatusCancel" />
	</w:NavigationBar>
</form>
</body>
</html>
