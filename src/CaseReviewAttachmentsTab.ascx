<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:AttachmentsCtl id="AttachmentsCtl1" runat="server" Bind="Review.CurrentReviewAttachments" />
