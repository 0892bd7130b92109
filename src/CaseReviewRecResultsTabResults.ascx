<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:EditBox id="ebReviewResult" runat="server" Caption="Result" Bind="Review.ReviewResult.Code" Method="OnResultCodePopup" />
<w:EditBox id="ebActualTime" runat="server" Caption="Actual Time (hours)" Bind="Review.ActualTime" DataType="double" />
<br />
<w:EditBox id="ebStartDate" runat="server" Caption="Started" Bind="Review.StartDateTime" DataType="Date" />
<w:EditBox id="ebCompletedDate" runat="server" Caption="Completed" Bind="Review.CompletedDateTime" DataType="Date" />
