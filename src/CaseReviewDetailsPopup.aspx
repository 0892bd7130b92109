<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewDetailsPopup" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Review Detail Types</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<%-- The rows come from a query: a column takes the result column named by its id. --%>
	<w:Grid id="ReviewDetailTypeGrid" runat="server" Caption="Review detail types" KeyColumn="APCASEREVDTLTYPEKEY" Method="OnRowSelected">
		<w:GridColumn id="APCASEREVDTLTYPEKEY" runat="server" HeaderText="Key" Bind="ReviewDetailType.ReviewDetailTypeKey" HideAlways="true" />
		<w:GridColumn id="DESCRIPTION" runat="server" HeaderText="Description" Bind="ReviewDetailType.Description" />
		<w:GridColumn id="DISPLAYNAME" runat="server" HeaderText="Add-on formula" Bind="ReviewDetailType.AddOnConditionFormula.HandlerDisplayName" />
		<w:GridColumn id="DISPLAYORDER" runat="server" HeaderText="Order" Bind="ReviewDetailType.DisplayOrder" />
		<w:GridColumn id="CLASSNAME" runat="server" HeaderText="Class" Bind="ReviewDetailType.ClassName" />
		<w:GridColumn id="PAGEPATH" runat="server" HeaderText="Page" Bind="ReviewDetailType.PagePath" HideAlways="true" />
		<w:GridColumn id="ACCESSID" runat="server" HeaderText="Access" Bind="ReviewDetailType.AccessItem" HideAlways="true" />
	</w:Grid>
	<w:NavigationBar id="PageNavBar" runat="server">
		<w:Button id="NavBarSelectButton" runat="server" Text="Select" Method="OnGridSelected" />
		<w:TextButton id="button1" runat="server" Text="Cancel" Method="CloseModalView" />
	</w:NavigationBar>
</form>
</body>
</html>
