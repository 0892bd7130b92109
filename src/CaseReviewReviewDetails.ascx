<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:Grid id="gridReviewDetails" runat="server" Caption="Review details" Bind="Review.CurrentReviewDetails" KeyColumn="ReviewDetailKey" CanDelete="true">
	<w:GridColumn id="gcReviewDetailType" runat="server" HeaderText="Type" Bind="ReviewDetailType.Description" />
	<w:GridColumn id="gcReviewDetailValue" runat="server" HeaderText="Value" Bind="Value" />
	<w:GridColumn id="gcReviewDetailCreated" runat="server" HeaderText="Created" Bind="CreatedDateTime" />
</w:Grid>
<w:Button id="btAddReviewDetail" runat="server" Text="Add review detail" Method="OnAddReviewDetail" />
