<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:Grid id="gridCaseDetails" runat="server" Caption="Case details" Bind="Review.CurrentCaseDetails" KeyColumn="CaseDetailKey" CanDelete="true">
	<w:GridColumn id="gcCaseDetailType" runat="server" HeaderText="Type" Bind="CaseDetailType.Description" />
	<w:GridColumn id="gcCaseDetailValue" runat="server" HeaderText="Value" Bind="Value" />
	<w:GridColumn id="gcCaseDetailCreated" runat="server" HeaderText="Created" Bind="CreatedDateTime" />
</w:Grid>
<w:Button id="btAddCaseDetail" runat="server" Text="Add case detail" Method="OnAddCaseDetail" />
