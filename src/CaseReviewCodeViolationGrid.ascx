<%@ Control Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewCodeViolationGrid" %>
<w:Grid id="gReviewCodeViolations" runat="server" Caption="Code violations" Bind="Review.CurrentReviewCodeViolations" KeyColumn="CaseInspectionCodeViolationKey">
	<w:GridColumn id="gcCode" runat="server" HeaderText="Code" Bind="Code" />
	<w:GridColumn id="gcDescription" runat="server" HeaderText="Description" Bind="Description" />
	<w:GridColumn id="gcStatus" runat="server" HeaderText="Status" Bind="ViolationStatus.Code" />
	<w:GridColumn id="gcViolDate" runat="server" HeaderText="Violation date" Bind="ViolationDateTime" />
	<w:GridColumn id="gcStatusDate" runat="server" HeaderText="Status date" Bind="StatusDateTime" />
	<w:GridColumn id="gcComments" runat="server" HeaderText="Comments" Bind="Comments" />
</w:Grid>
<w:Button id="btViolationType" runat="server" Text="Violation types" Method="OnCaseCVTypePopup" />
