<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<p class="noaccess">You do not have access to any part of this review.</p>
