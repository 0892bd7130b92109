<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:HTMLComments id="hcComments" runat="server" Caption="Comments" Bind="Review.Comments" />
