<%@ Control Language="C#" AutoEventWireup="false" Inherits="System.Web.UI.UserControl" %>
<w:Label id="lblCaseStatus" runat="server" Caption="Case Status" Bind="Review.Case.CaseInfoStatus.Description" />
<w:Label id="lblMilestone" runat="server" Caption="Milestone" Bind="Review.Case.ProcessState.Name" />
