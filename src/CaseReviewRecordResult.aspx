<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewRecordResult" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Record Review Result</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<w:GroupBox id="GroupBox1" runat="server" Text="Review">
		<w:EditBox id="ebCaseNumber" runat="server" Caption="Case" Bind="Review.Case.CaseNumber" ReadOnly="true" />
		<w:EditBox id="ebInspectionNo" runat="server" Caption="Case Name" Bind="Review.Case.CaseName" ReadOnly="true" />
		<br />
		<w:EditBox id="ebReviewNo" runat="server" Caption="Review No." Bind="Review.ReviewKey" ReadOnly="true" />
		<w:EditBox id="ebReviewTypeNo" runat="server" Caption="Type No." Bind="Review.ReviewTypeNumber" ReadOnly="true" />
		<br />
		<w:EditBox id="ebReviewType" runat="server" Caption="Review Type" Bind="Review.ReviewType.Code" ReadOnly="true" />
		<w:EditBox id="ebInspectionType" runat="server" Caption="Description" Bind="Review.ReviewType.Description" ReadOnly="true" />
	</w:GroupBox>
	<w:NavigationBar id="nbUseInspectionRecordResult" runat="server">
		<w:Button id="button1" runat="server" Text="Previous" Method="InfoPreviousButtonClicked" />
		<w:Button id="button2" runat="server" Text="Next" Method="InfoNextButtonClicked" />
		<w:TextButton id="btnCaseViewer" runat="server" Text="Case Viewer" Method="OnCaseViewer" />
	</w:NavigationBar>
	<w:TabPane id="tpResultInfo" runat="server"><w:TabPage id="tpgDetails" runat="server" Text="Result" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet" Method="Rule_swpResults"
		/><w:TabPage id="tpgComments" runat="server" Text="Comments" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet" Method="Rule_swpComments"
		/><w:TabPage id="tpgCodeViolations" runat="server" Text="Code Violations" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet" Method="Rule_swpCodeViol"
		/><w:TabPage id="tpgConditions" runat="server" Text="Conditions" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet" Method="Rule_swpConditions"
		/><w:TabPage id="tpgLog" runat="server" Text="Log" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet" Method="Rule_swpLog"
		/><w:TabPage id="tpgAttachments" runat="server" Text="Attachments" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet" Method="Rule_swpAttachments"
		/><w:TabPage id="tpgCaseDetailsPage" runat="server" Text="Case Details" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet" Method="Rule_swpCaseDetails"
		/><w:TabPage id="tpgReviewDetailsPage" runat="server" Text="Review Details" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet" Method="Rule_swpReviewDetails"
	/></w:TabPane>
	<w:NavigationBar id="nbCaseReviewRecordResult" runat="server">
		<w:Button id="btnAssignReview" runat="server" Text="Save" Method="OnRecordResultSave" />
		<w:Button id="btnSaveClose" runat="server" Text="Save &amp; Close" Method="OnClickRecordCodeViolationSaveAndClose" />
		<w:Button id="btnCancel" runat="server" Text="Cancel" Method="OnCancelClick" />
	</w:NavigationBar>
</form>
</body>
</html>
