<%@ Control Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewInfoTab" %>
<w:GroupBox id="gbCaseInfo" runat="server" Text="Case Information">
	<w:EditBox id="ebCaseNo" runat="server" Caption="Case No." Bind="Review.Case.CaseNumber" ReadOnly="true" />
	<w:EditBox id="ebCaseName" runat="server" Caption="Case Name" Bind="Review.Case.CaseName" ReadOnly="true" />
	<w:EditBox id="ebCaseType" runat="server" Caption="Case Type" Bind="Review.Case.CaseType.CaseType" ReadOnly="true" />
	<br />
	<w:EditBox id="ebCaseGroup" runat="server" Caption="Case Group" ReadOnly="true" />
	<w:EditBox id="ebResolutionCode" runat="server" Caption="Resolution Code" ReadOnly="true" />
	<w:EditBox id="ebSource" runat="server" Caption="Source" ReadOnly="true" />
	<br />
	<w:EditBox id="ebPriority" runat="server" Caption="Priority" ReadOnly="true" />
	<w:EditBox id="ebPriorityDesc" runat="server" Caption="Priority Description" ReadOnly="true" />
	<w:EditBox id="ebExpireDateTime" runat="server" Caption="Expires" Bind="Review.Case.ExpireDateTime" ReadOnly="true" />
	<br />
	<w:HTMLComments id="ebComments" runat="server" Caption="Case Comments" />
</w:GroupBox>
