<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:Grid id="gViolatedCode" runat="server" Caption="Code violations of the case" Bind="Review.CurrentCaseCodeViolations" KeyColumn="CaseInspectionCodeViolationKey" MultiSelect="true">
	<w:GridColumn id="CaseInspectionCodeViolationKey" runat="server" HeaderText="Key" Bind="CaseInspectionCodeViolationKey" HideAlways="true" />
	<w:GridColumn id="gcCode" runat="server" HeaderText="Code" Bind="Code" />
	<w:GridColumn id="gcDescription" runat="server" HeaderText="Description" Bind="Description" />
	<w:GridColumn id="gcStatus" runat="server" HeaderText="Status" Bind="ViolationStatus.Code" />
	<w:GridColumn id="gcStatusDateTime" runat="server" HeaderText="Status Date" Bind="StatusDateTime" />
	<w:GridColumn id="gcComments" runat="server" HeaderText="Comments" Bind="Comments" />
</w:Grid>
<w:Label id="lblUpdateStatus" runat="server" Text="Update status of the selected violations" Method="OnClickUpdateStatus" />
