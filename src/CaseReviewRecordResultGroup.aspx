<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.CaseReviewRecordResultGroup" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Record Review Results</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
<form id="form1" runat="server">
	<w:GroupBox id="gbMain" runat="server" Text="Result for the selected reviews">
		<w:EditBox id="ebRevResult" runat="server" Caption="Result code" Bind="Review.ReviewResult.Code" Method="OnResultCodePopup" />
		<w:EditBox id="ebInspStartedDate" runat="server" Caption="Started" Bind="Review.StartDateTime" />
		<w:EditBox id="ebInspComplDate" runat="server" Caption="Completed" Bind="Review.CompletedDateTime" />
		<w:EditBox id="ebInspResultDate" runat="server" Caption="Result date" Bind="Review.ResultDateTime" />
		<w:EditBox id="ebActualTime" runat="server" Caption="Actual time (hours)" Bind="Review.ActualTime" />
		<w:EditBox id="ebResultBy" runat="server" Caption="Result by" Bind="Review.ResultBy.EmployeeID" />
		<w:HTMLComments id="hcComments" runat="server" Caption="Comments" Bind="Review.Comments" />
	</w:GroupBox>
	<w:UserControlContainer id="uccSwap" runat="server" />
	<w:Button id="btUpdateStatus" runat="server" Text="Update status of selected violations" Method="OnClickUpdateStatus" />
	<w:NavigationBar id="nbReviewResults" runat="server">
		<w:Button id="nbSave" runat="server" Text="Save" Method="OnRecordResultSave" />
		<w:TextButton id="btCancel" runat="server" Text="Cancel" Method="OnCancelClick" />
	</w:NavigationBar>
</form>
</body>
</html>
