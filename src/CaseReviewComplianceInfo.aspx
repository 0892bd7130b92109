<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewComplianceInfo" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Compliance Information</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<w:GroupBox id="gbComplianceInfo" runat="server" Text="Compliance">
		<w:TextTemplate id="ttComplianceInfo" runat="server" Text="The open code violations of the case get this status." />
		<br />
		<w:EditBox id="EBViolationStatus" runat="server" Caption="Violation Status" Bind="ViolatedCode.ViolationStatus.Code" />
		<w:EditBox id="EBStatusDateTime" runat="server" Caption="Status Date" Bind="ViolatedCode.StatusDateTime" DataType="Date" />
		<w:NavigationBar id="NBCaseComplianceInfo" runat="server">
			<w:Button id="btnComplyOk" runat="server" Text="OK" Method="OnComplyOkay" />
		</w:NavigationBar>
	</w:GroupBox>
	<w:GroupBox id="gbResolveInfo" runat="server" Text="Resolve">
		<w:TextTemplate id="ttResolveInfo" runat="server" Text="Record the result with the status above and a resolution." />
		<br />
		<w:EditBox id="EBResolution" runat="server" Caption="Resolution" Bind="ViolatedCode.Comments" />
		<w:EditBox id="EBResolveDateTime" runat="server" Caption="Resolved" Bind="ViolatedCode.ViolationDateTime" DataType="Date" />
		<w:NavigationBar id="NBCaseResolveInfo" runat="server">
			<w:Button id="btnResolveOk" runat="server" Text="OK" Method="OnResolveOkay" />
			<w:Button id="btnCancel" runat="server" Text="Cancel" Method="OnCancelClick" />
		</w:NavigationBar>
	</w:GroupBox>
</form>
</body>
</html>
