<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:GroupBox id="gbResult" runat="server" Text="Result">
	<w:EditBox id="ebResult" runat="server" Caption="Result" Bind="Review.ReviewResult.Code" ReadOnly="true" />
	<w:EditBox id="ebResultDesc" runat="server" Caption="Description" Bind="Review.ReviewResult.Description" ReadOnly="true" />
	<br />
	<w:EditBox id="ebResultBy" runat="server" Caption="Result By" Bind="Review.ResultBy.EmployeeID" ReadOnly="true" />
	<w:EditBox id="ebResultDateTime" runat="server" Caption="Result Date" Bind="Review.ResultDateTime" ReadOnly="true" />
	<br />
	<w:EditBox id="ebStartDateTime" runat="server" Caption="Started" Bind="Review.StartDateTime" ReadOnly="true" />
	<w:EditBox id="ebCompletedDateTime" runat="server" Caption="Completed" Bind="Review.CompletedDateTime" ReadOnly="true" />
	<w:EditBox id="ebActualTime" runat="server" Caption="Actual Time" Bind="Review.ActualTime" ReadOnly="true" />
</w:GroupBox>
