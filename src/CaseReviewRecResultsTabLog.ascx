<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:UserControlContainer id="uccLog" runat="server" Moniker="Welririx.CDR.CodeEnforcement.CaseReviewLogGridApplet" KeyBind="Review.ReviewKey" />
