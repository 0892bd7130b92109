<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewCodeViolation" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Code Violation</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<w:GroupBox id="GroupBox5" runat="server" Text="Code violation">
		<w:EditBox id="ebCodeViolation" runat="server" Caption="Code" ReadOnly="true" />
		<w:EditBox id="ebLocation" runat="server" Caption="Location" ReadOnly="true" />
		<w:EditBox id="ebCodeViolDateTime" runat="server" Caption="Violation date" ReadOnly="true" DataType="Date" />
		<w:EditBox id="ebCodeViolStatus" runat="server" Caption="Status" ReadOnly="true" />
		<w:EditBox id="ebCodeViolStatusDateTime" runat="server" Caption="Status date" ReadOnly="true" DataType="Date" />
		<w:HTMLComments id="HTMLComments2" runat="server" Caption="Comments" />
	</w:GroupBox>
	<w:NavigationBar id="NBBldgConditions" runat="server" />
</form>
</body>
</html>
