<%@ Control Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewLogGrid" %>
<w:Grid id="gEventLog" runat="server" Caption="Log" Bind="Review.CurrentLog" KeyColumn="CaseEventLogKey" Method="OnLogChange" AddMethod="OnLogAdd" DeleteMethod="OnLogDelete">
	<w:GridColumn id="gdDate" runat="server" HeaderText="Date" Bind="Log.LogDateTime" />
	<w:GridColumn id="gdEmployee" runat="server" HeaderText="Employee" Bind="Log.Employee.EmployeeID" />
	<w:GridColumn id="gdDescription" runat="server" HeaderText="Description" Bind="Log.Description" />
</w:Grid>
