<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewViewer" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Case Review Viewer</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<w:NavigationBar id="nbReviewViewer" runat="server">
		<w:Button id="btPrevious" runat="server" Text="Previous" Method="InfoPreviousButtonClicked" />
		<w:Button id="btNext" runat="server" Text="Next" Method="InfoNextButtonClicked" />
		<w:Button id="btEdit" runat="server" Text="Edit" Method="InfoEditButtonClicked" />
		<w:Button id="btSave" runat="server" Text="Save" Method="UpdateRule" />
		<w:Button id="btReports" runat="server" Text="Reports" />
		<w:TextButton id="btClose" runat="server" Text="Close" Method="CloseView" />
	</w:NavigationBar>
	<w:NavigationBar id="btAction" runat="server">
		<w:TextButton id="mcCaseRecordResults" runat="server" Text="Record Results" Method="OnCaseRecordResults" />
	</w:NavigationBar>
	<%-- Only tab pages may sit in the pane (the applet casts every child), so no space between them. --%>
	<w:TabPane id="tpReviewCaseInfo" runat="server"><w:TabPage id="tabPage1" runat="server" Text="Review" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet" Method="Rule_swpReview"
		/><w:TabPage id="tabPage2" runat="server" Text="Case Information" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet" Method="Rule_swpInfo"
		/><w:TabPage id="tabPage3" runat="server" Text="Site" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet" Method="Rule_swpSite"
		/><w:TabPage id="tabPage4" runat="server" Text="Result" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet" Method="Rule_swpResults"
		/><w:TabPage id="tabPage5" runat="server" Text="Code Violations" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet" Method="Rule_swpCodeViol"
		/><w:TabPage id="tabPage6" runat="server" Text="Attachments" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet" Method="Rule_swpAttachments"
		/><w:TabPage id="tabPage7" runat="server" Text="Log" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet" Method="Rule_swpLog"
		/><w:TabPage id="tabHistory" runat="server" Text="History" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet" Method="Rule_swHistory"
		/><w:TabPage id="tpgCaseDetailsPage" runat="server" Text="Case Details" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet" Method="Rule_swpCaseDetails"
		/><w:TabPage id="tpgReviewDetailsPage" runat="server" Text="Review Details" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet" Method="Rule_swpReviewDetails"
		/><w:TabPage id="tabPageHidden" runat="server" Text="No Access" Visible="false" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet" Method="Rule_swpPermission"
	/></w:TabPane>
</form>
</body>
</html>
