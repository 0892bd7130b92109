<%@ Page Language="C#" Inherits="Welririx.UI.Web.Host.SearchPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Search</title><link rel="stylesheet" href="Host.css" /></head>
<body>
<form id="form1" runat="server">
</form>
</body>
</html>
