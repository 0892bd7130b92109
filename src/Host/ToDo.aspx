<%@ Page Language="C#" Inherits="Welririx.UI.Web.Host.ToDoPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>To-do list</title><link rel="stylesheet" href="Host.css" /></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
