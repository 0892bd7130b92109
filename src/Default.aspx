<%@ Page Language="C#" AutoEventWireup="false" Inherits="Welririx.CDR.CodeEnforcement.StartPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Code Enforcement - Case Reviews</title>
	<link rel="stylesheet" href="Host/Host.css" />
</head>
<body>
	<h1 class="title">Code Enforcement - Case Reviews</h1>
	<asp:Literal id="litMessages" runat="server" />
	<p>Each entry opens one job of the module through the applet host.</p>

	<form method="post" action="Default.aspx" id="jobViewer">
		<input type="hidden" name="job" value="viewer" />
		<fieldset><legend>Review viewer</legend>
			<label for="viewerKey">Review key</label> <input type="text" id="viewerKey" name="key" />
			<button type="submit">Open</button>
		</fieldset>
	</form>

	<form method="post" action="Default.aspx" id="jobRecord">
		<input type="hidden" name="job" value="record" />
		<fieldset><legend>Record a review result</legend>
			<label for="recordKey">Review key</label> <input type="text" id="recordKey" name="key" />
			<button type="submit">Open</button>
		</fieldset>
	</form>

	<form method="post" action="Default.aspx" id="jobRecordGroup">
		<input type="hidden" name="job" value="recordgroup" />
		<fieldset><legend>Record one result for several reviews</legend>
			<label for="groupKeys">Review keys (comma separated)</label> <input type="text" id="groupKeys" name="key" />
			<button type="submit">Open</button>
		</fieldset>
	</form>

	<form method="post" action="Default.aspx" id="jobAssign">
		<input type="hidden" name="job" value="assign" />
		<fieldset><legend>Assign reviews</legend>
			<label for="assignKeys">Review keys (comma separated)</label> <input type="text" id="assignKeys" name="key" />
			<button type="submit">Open</button>
		</fieldset>
	</form>

	<form method="post" action="Default.aspx" id="jobCreate">
		<input type="hidden" name="job" value="create" />
		<fieldset><legend>Create a case review</legend>
			<label for="caseNumber">Case number (optional)</label> <input type="text" id="caseNumber" name="key" />
			<button type="submit">Open</button>
		</fieldset>
	</form>

	<form method="post" action="Default.aspx" id="jobSearch">
		<input type="hidden" name="job" value="search" />
		<fieldset><legend>Search reviews to record</legend>
			<label for="searchCase">Case key (optional)</label> <input type="text" id="searchCase" name="key" />
			<button type="submit">Open</button>
		</fieldset>
	</form>

	<form method="post" action="Default.aspx" id="jobToDo">
		<input type="hidden" name="job" value="todo" />
		<fieldset><legend>Review to-do list</legend>
			<button type="submit">Open</button>
		</fieldset>
	</form>

	<form method="post" action="Default.aspx" id="jobDetailLog">
		<input type="hidden" name="job" value="detaillog" />
		<fieldset><legend>Review detail log</legend>
			<label for="detailKey">Review detail key</label> <input type="text" id="detailKey" name="key" />
			<button type="submit">Open</button>
		</fieldset>
	</form>
</body>
</html>
