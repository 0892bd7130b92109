<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewLogGridUpdate" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Log Entry</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="Form1" runat="server">
	<w:GroupBox id="GroupBox1" runat="server" Text="Log entry">
		<w:EditBox id="ebLogFromDate" runat="server" Caption="Date" Bind="Log.LogDateTime" DataType="Date" />
		<w:EditBox id="ebStartedBy" runat="server" Caption="Employee" Bind="Log.Employee.EmployeeID" />
		<w:Button id="btEmployee" runat="server" Text="Find employee" Method="OnEmployeePopup" />
		<w:HTMLComments id="HTMLComments1" runat="server" Caption="Description" Bind="Log.Description" />
	</w:GroupBox>
	<w:NavigationBar id="NavigationBar1" runat="server">
		<w:Button id="btSave" runat="server" Text="Save" Method="OnClickSaveEventLog" />
		<w:TextButton id="btCancel" runat="server" Text="Cancel" Method="OnCloseLogGrid" />
	</w:NavigationBar>
</form>
</body>
</html>
