<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:Grid id="grdViolatedCode" runat="server" Caption="Open code violations" Bind="ViolatedCodes" KeyColumn="CaseInspectionCodeViolationKey" MultiSelect="true">
	<w:GridColumn id="CaseInspectionCodeViolationKey" runat="server" Bind="ViolatedCodes.CaseInspectionCodeViolationKey" HideAlways="true" />
	<w:GridColumn id="gcCaseNumber" runat="server" HeaderText="Case" Bind="ViolatedCodes.Case.CaseNumber" />
	<w:GridColumn id="gcCode" runat="server" HeaderText="Code" Bind="ViolatedCodes.Code" />
	<w:GridColumn id="gcDescription" runat="server" HeaderText="Description" Bind="ViolatedCodes.Description" />
	<w:GridColumn id="gcViolationDate" runat="server" HeaderText="Violation date" Bind="ViolatedCodes.ViolationDateTime" />
	<w:GridColumn id="gcComments" runat="server" HeaderText="Comments" Bind="ViolatedCodes.Comments" />
</w:Grid>
