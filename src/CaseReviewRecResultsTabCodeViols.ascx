<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:UserControlContainer id="uccReviewCodeViolations" runat="server" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewCodeViolationGridApplet" KeyBind="Review.ReviewKey" />
<w:Grid id="gViolatedCode" runat="server" Caption="Code violations" Bind="Review.ReviewCodeViolations" KeyColumn="CaseInspectionCodeViolationKey" MultiSelect="true">
	<w:GridColumn id="CaseInspectionCodeViolationKey" runat="server" HeaderText="Key" Bind="ViolatedCode.CaseInspectionCodeViolationKey" HideAlways="true" />
	<w:GridColumn id="gcCode" runat="server" HeaderText="Code" Bind="ViolatedCode.Code" />
	<w:GridColumn id="gcDescription" runat="server" HeaderText="Description" Bind="ViolatedCode.Description" />
	<w:GridColumn id="gcStatus" runat="server" HeaderText="Status" Bind="ViolatedCode.ViolationStatus.Code" />
	<w:GridColumn id="gcStatusDate" runat="server" HeaderText="Status Date" Bind="ViolatedCode.StatusDateTime" />
</w:Grid>
<w:Label id="lblUpdateStatus" runat="server" Text="Update the status of the selected violations" Method="OnClickUpdateStatus" />
