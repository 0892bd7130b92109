<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewDeleteConfirm" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Delete Review</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<w:GroupBox id="GroupBox1" runat="server" Text="Delete the review?" />
	<w:NavigationBar id="NavigationBar1" runat="server">
		<w:TextButton id="tbCaseDeleteConfirm" runat="server" Text="Delete" />
	</w:NavigationBar>
</form>
</body>
</html>
