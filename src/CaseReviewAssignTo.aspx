<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.UI.Web.Controls.Page" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Assign Reviews</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<w:GroupBox id="gbAssignTo" runat="server" Text="Assign the selected reviews">
		<w:CheckBox id="cbAssignToEmp" runat="server" Text="Assign to employee" />
		<w:EditBox id="ebAssignedTo" runat="server" Caption="Employee" Bind="Review.AssignedTo.EmployeeID" />
		<w:CheckBox id="cbAssignToDepartment" runat="server" Text="Assign to department" />
		<w:EditBox id="ebDepartment" runat="server" Caption="Department" Bind="Review.Department.Code" />
	</w:GroupBox>
	<w:NavigationBar id="nbAssignTo" runat="server">
		<w:Button id="btSave" runat="server" Text="Save" Method="OnAssignToSave" />
		<w:TextButton id="btCancel" runat="server" Text="Cancel" Method="OnAssignToCancel" />
	</w:NavigationBar>
</form>
</body>
</html>
