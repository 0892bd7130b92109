<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewResultCodePopup" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Result Codes</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<w:EditBox id="ebResultCode" runat="server" Caption="Code" Bind="ReviewResult.Code" />
	<w:EditBox id="ebCodeDesc" runat="server" Caption="Description" Bind="ReviewResult.Description" />
	<w:CheckBox id="ckEffectiveOnly" runat="server" Text="Effective only" Checked="true" />
	<%-- The filter-group search reads cbEffectiveOnly: it always keeps to codes in force. --%>
	<w:CheckBox id="cbEffectiveOnly" runat="server" Checked="true" Visible="false" />
	<w:Grid id="gReviewResult" runat="server" Caption="Result codes" Bind="ReviewResults" KeyColumn="Code" CanDelete="true">
		<w:GridColumn id="gcCode" runat="server" HeaderText="Code" Bind="Code" />
		<w:GridColumn id="gcDescription" runat="server" HeaderText="Description" Bind="Description" />
		<w:GridColumn id="gcResultAction" runat="server" HeaderText="Result action" Bind="ResultAction" />
		<w:GridColumn id="gcAutoStatus" runat="server" HeaderText="Automatic status" Bind="AutoComplianceCodeViolationStatus.Code" />
		<w:GridColumn id="gcEffective" runat="server" HeaderText="Effective" Bind="EffectiveDate" />
		<w:GridColumn id="gcExpire" runat="server" HeaderText="Expires" Bind="ExpireDate" />
		<w:GridColumn id="gcFormulaName" runat="server" HeaderText="Condition formula" Bind="AddFollowUpReviewFormula.HandlerDisplayName" />
		<w:GridColumn id="gcFormulaKey" runat="server" HeaderText="Formula key" Bind="AddFollowUpReviewFormula.HandlerKey" />
	</w:Grid>
	<w:NavigationBar id="NBCaseReviewResultCodePopup" runat="server">
		<w:Button id="btSearch" runat="server" Text="Search" Method="OnReviewResultSearch" />
		<w:Button id="btClear" runat="server" Text="Clear" Method="OnClearSearchCriteria" />
		<w:Button id="btSelect" runat="server" Text="Select" Method="OnReviewResultSelect" />
		<w:Button id="btFormula" runat="server" Text="Add condition formula" Method="OnAddConditionFormula" />
		<w:TextButton id="btClose" runat="server" Text="Close" Method="OnReviewResultClose" />
	</w:NavigationBar>
</form>
</body>
</html>
