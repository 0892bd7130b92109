/*
 * Drives the review pages end to end through the hosted application: each test asks the start page
 * for a job such as assign or recordgroup with comma-separated review keys. It then posts form
 * fields back through a Browser, which keeps one session and follows redirects. Each test checks
 * both the page the browser ended on and the database rows read through PageHost.Sql. Messages
 * extracts the text of rendered message boxes so assertions can match wording, and Review reads
 * one column of one CASEREVIEW row. The class fixture hosts the application once, so every test
 * runs against the same application and database.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace Welririx.CDR.CodeEnforcement.Tests
{
	/// <summary>
	/// Recording one result for several reviews and assigning several reviews, through
	/// the start page and the real pages. Each test uses reviews whose rows the others leave alone.
	/// </summary>
	public class GroupAndAssignTests : IClassFixture<PageHostFixture>
	{
		/// <summary>
		/// OpenGroup passes this prefix to Open, which asserts the landing URL, so a test fails at
		/// once if the start page opened a different page.
		/// </summary>
		private const string GroupPage = "/CaseReviewRecordResultGroup.aspx?applet=";
		private readonly PageHost m_Host;

		public GroupAndAssignTests(PageHostFixture fixture)
		{
			m_Host = fixture.Host;
		}

		private string Review(int key, string column)
		{
			// The column name is concatenated into the SQL, so it must be a plain column name. An
			// unset column in these rows reads back as a single space, which is why blank checks
			// compare with " ".
			return m_Host.Sql("SELECT " + column + " FROM CASEREVIEW WHERE APCASEREVIEWKEY = " + key);
		}

		private static string Messages(PageResponse r)
		{
			string text = "";
			// The lazy match stops at the first closing div after each box. The result is an empty
			// string when the page has no message box.
			foreach (Match m in Regex.Matches(r.Body, "<div class=\"msgbox [^\"]*\"[^>]*>(.*?)</div>"))
			{
				// Line breaks are replaced before HTML-decoding, so an encoded &lt;br /&gt; in
				// message text stays literal and only real breaks become newlines.
				text += System.Web.HttpUtility.HtmlDecode(m.Groups[1].Value.Replace("<br />", "\n")) + "\n";
			}
			return text;
		}

		private Browser OpenGroup(string keys)
		{
			return m_Host.Open("recordgroup", keys, GroupPage);
		}

		#region Assign

		[Fact]
		public void AssignGivesEveryReviewTheEmployeeAndTheDepartmentAndCloses()
		{
			// A null page skips Open's landing check; the next line checks the prefix itself.
			Browser b = m_Host.Open("assign", "4,9", null);
			Assert.StartsWith("/CaseReviewAssignTo.aspx?applet=", b.CurrentUrl);
			// Each box is sent both as its $on marker and with the value on. The next test posts
			// only the markers, and both boxes count as unticked there, so the on values are what
			// tick them.
			PageResponse r = b.PostBack("cbAssignToEmp$on", "1", "cbAssignToEmp", "on", "ebAssignedTo", "MLEE",
				"cbAssignToDepartment$on", "1", "cbAssignToDepartment", "on", "ebDepartment", "BLDG", "__hostevent", "btSave");
			Assert.Equal("/Host/Message.aspx", b.CurrentUrl);
			Assert.Contains("Reviews assigned successfully", Messages(r));
			// The same employee, department and assigned flag must reach every review in the
			// group.
			foreach (int key in new int[] { 4, 9 })
			{
				Assert.Equal("MLEE", Review(key, "ASSIGNEDTO"));
				Assert.Equal("BLDG", Review(key, "DEPTCODE"));
				Assert.Equal("1", Review(key, "ISASSIGNED"));
			}
		}

		[Fact]
		public void AssignWithNeitherBoxTickedSavesNothingAndStays()
		{
			Browser b = m_Host.Open("assign", "5,6", null);
			string url = b.CurrentUrl;
			PageResponse r = b.PostBack("cbAssignToEmp$on", "1", "cbAssignToDepartment$on", "1",
				"ebAssignedTo", "BJONES", "ebDepartment", "BLDG", "__hostevent", "btSave");
			// Staying on the same URL with no message box means the save was refused without
			// leaving the page. The reads below confirm that the earlier values of reviews 5 and 6
			// were kept.
			Assert.Equal(url, b.CurrentUrl);
			Assert.DoesNotContain("msgbox", r.Body);
			Assert.Equal("JSMITH", Review(5, "ASSIGNEDTO"));
			Assert.Equal("CODE", Review(5, "DEPTCODE"));
			Assert.Equal(" ", Review(6, "DEPTCODE"));
		}

		#endregion

		#region Record one result for several reviews

		[Fact]
		public void GroupWithAKeyOfNoReviewStopsWithTheLoadFailedMessage()
		{
			// Review 3 exists but 987 does not; a single missing key stops the whole group before
			// its page opens.
			Browser b = m_Host.Open("recordgroup", "3,987", null);
			Assert.Equal("/Host/Message.aspx", b.CurrentUrl);
			Assert.Contains("Review 987 could not be loaded.", Messages(b.Last));
		}

		[Fact]
		public void GroupSaveRecordsTheReviewsWhoseTypeAllowsTheCodeAndListsTheOthers()
		{
			// INFO: SITE (5, show-all group) and FINAL (7, no group) take it, INIT (4) refuses it.
			Browser b = OpenGroup("5,7,4");
			// The save still finishes on the message page when only part of the group accepts the
			// code, and it names the refused reviews there.
			PageResponse r = b.PostBack("ebRevResult", "INFO", "ebActualTime", "2", "__hostevent", "nbSave");
			Assert.Equal("/Host/Message.aspx", b.CurrentUrl);
			Assert.Contains("do not allow result code (INFO)", Messages(r));
			Assert.Contains("Review# 4", Messages(r));
			Assert.Equal("INFO", Review(5, "RESULT"));
			Assert.Equal("INFO", Review(7, "RESULT"));
			Assert.Equal("2", Review(7, "ACTUALTIME"));
			// RESULTBY is not posted; the save fills it from the session's user.
			Assert.Equal("JSMITH", Review(7, "RESULTBY"));
			Assert.Equal(" ", Review(4, "RESULT"));
		}

		[Fact]
		public void GroupSaveSkipsReviewsWithoutTheGrantsAndAppliesTheAutomaticStatus()
		{
			// COMPLY (automatic status COMPLIED): FOLLOW (3) is granted, COMPL (6) is not.
			Browser b = OpenGroup("3,6");
			PageResponse r = b.PostBack("ebRevResult", "COMPLY", "__hostevent", "nbSave");
			Assert.Equal("/Host/Message.aspx", b.CurrentUrl);
			Assert.Contains("You do not have the rights to record results for these reviews: 6", Messages(r));
			Assert.Equal("COMPLY", Review(3, "RESULT"));
			Assert.Equal(" ", Review(6, "RESULT"));
			// This shows the automatic status reached the case's violations: none of case 2's
			// violations is left with a blank status.
			Assert.Equal("0", m_Host.Sql("SELECT COUNT(*) FROM CEVIOLATEDCODE WHERE APCASEKEY = 2 AND TRIM(STATUS) = ''"));
		}

		[Fact]
		public void GroupRescheduleResultRecordsEachReviewWithTheReReview()
		{
			// The count is taken first because confirming the re-review adds exactly one review to
			// case 3.
			string before = m_Host.Sql("SELECT COUNT(*) FROM CASEREVIEW WHERE APCASEKEY = 3");
			Browser b = OpenGroup("9");
			string groupUrl = b.CurrentUrl;
			b.PostBack("ebRevResult", "NOACC", "__hostevent", "nbSave");
			Assert.StartsWith("/CaseReReview.aspx?applet=", b.CurrentUrl);
			// Nothing is recorded until the re-review page is confirmed.
			Assert.Equal(" ", Review(9, "RESULT"));
			b.PostBack("ebIssuedDate", "2024-05-01", "ebDueDate", "2024-05-20", "ebAssign", "BJONES", "__hostevent", "btnReReviewOk");
			Assert.Equal(groupUrl, b.CurrentUrl);
			Assert.Equal("NOACC", Review(9, "RESULT"));
			Assert.Equal((int.Parse(before) + 1).ToString(), m_Host.Sql("SELECT COUNT(*) FROM CASEREVIEW WHERE APCASEKEY = 3"));
			// The highest key is taken as the review the re-review created.
			Assert.Equal("BJONES", m_Host.Sql("SELECT ASSIGNEDTO FROM CASEREVIEW WHERE APCASEKEY = 3 ORDER BY APCASEREVIEWKEY DESC LIMIT 1"));
			// The re-review OK's SaveReview disabled Save on the group page.
			Assert.Contains("disabled", Regex.Match(b.Last.Body, "<[^>]* id=\"nbSave\"[^>]*>").Value);
			// Cancel closes the window (with the updated flag set).
			b.PostBack("__hostevent", "btCancel");
			Assert.Equal("/Default.aspx", b.CurrentUrl);
		}

		[Fact]
		public void GroupComplyResultWithoutAutomaticStatusAsksTheComplianceInformation()
		{
			// PARTIAL has no automatic status; case 4 (review 5) has an open violation.
			Browser b = OpenGroup("5");
			// With no automatic status, the save opens the compliance page instead of recording.
			// The result and the violation status are written only when that page's OK is posted.
			b.PostBack("ebRevResult", "PARTIAL", "__hostevent", "nbSave");
			Assert.StartsWith("/CaseReviewComplianceInfo.aspx?applet=", b.CurrentUrl);
			b.PostBack("EBViolationStatus", "REFERRED", "EBStatusDateTime", "2024-06-01", "__hostevent", "btnComplyOk");
			Assert.Equal("PARTIAL", Review(5, "RESULT"));
			Assert.Equal("REFERRED", m_Host.Sql("SELECT STATUS FROM CEVIOLATEDCODE WHERE VIOLATIONKEY = 5"));
		}

		[Fact]
		public void GroupShowsTheOpenViolationsOfTheCasesOrTheEmptyControl()
		{
			Browser b = OpenGroup("7");
			Assert.Contains("PMC 605.1", b.Last.Body);
			// Exactly one rendered row, so only the open violations of review 7's case are listed.
			Assert.Single(Regex.Matches(b.Last.Body, "<tr class=\"row\""));
			b = OpenGroup("9");
			// When a case has no open violation, the grid is not rendered at all, and a text
			// stands in its place.
			Assert.DoesNotContain("uccSwap_c_grdViolatedCode", b.Last.Body);
			Assert.Contains("no open code violations", b.Last.Body);
		}

		[Fact]
		public void GroupUpdatesTheStatusOfTheSelectedViolations()
		{
			Browser b = OpenGroup("7");
			string groupUrl = b.CurrentUrl;
			// The $on marker without any $sel field means no row is selected, so the page answers
			// with a prompt and stays put.
			PageResponse r = b.PostBack("uccSwap_c$grdViolatedCode$on", "1", "__hostevent", "btUpdateStatus");
			Assert.Contains("Select at least one row in the list first.", r.Body);
			// The $sel value is a row index; 0 selects the first listed violation.
			b.PostBack("uccSwap_c$grdViolatedCode$on", "1", "uccSwap_c$grdViolatedCode$sel", "0", "__hostevent", "btUpdateStatus");
			Assert.StartsWith("/CaseUpdateCodeViolationStatus.aspx?applet=", b.CurrentUrl);
			r = b.PostBack("ebStatusCode", "VOIDED", "ebStatusDateTime", "2024-06-01", "hcComments", "Rewired.", "__hostevent", "btOk");
			Assert.Equal(groupUrl, b.CurrentUrl);
			Assert.Equal("VOIDED", m_Host.Sql("SELECT STATUS FROM CEVIOLATEDCODE WHERE VIOLATIONKEY = 6"));
			Assert.Equal("Rewired.", m_Host.Sql("SELECT COMMENTS FROM CEVIOLATEDCODE WHERE VIOLATIONKEY = 6"));
			// The grid is read again: the violation is no longer open.
			Assert.DoesNotContain("PMC 605.1", r.Body);

			// Violations of two cases (70 and 71, at intake): each case moves to its next state.
			m_Host.Sql("INSERT INTO CECASE (APCASEKEY, APNO, CASETYPEKEY, STATUS, PROCESSSTATEKEY, ADDRKEY, EXPDTTM) VALUES (70, 'CE-2024-0070', 2, 'OPEN', 2, 2, '2030-12-31 00:00:00'), (71, 'CE-2024-0071', 2, 'OPEN', 2, 3, '2030-12-31 00:00:00')");
			// The fresh cases and reviews use keys that no other test in this class touches, so
			// the state change can be checked without interference.
			m_Host.Sql("INSERT INTO CASEREVIEW (APCASEREVIEWKEY, APCASEKEY, REVIEWTYPEKEY, TYPENO) VALUES (70, 70, 2, 1), (71, 71, 2, 1)");
			m_Host.Sql("INSERT INTO CEVIOLATEDCODE (VIOLATIONKEY, APCASEKEY, APCASEREVIEWKEY, CODE) VALUES (70, 70, 70, 'PMC 304.1'), (71, 71, 71, 'PMC 308.1')");
			b = OpenGroup("70,71");
			// Repeating the $sel field name selects both rows, one from each case, in a single
			// update.
			b.PostBack("uccSwap_c$grdViolatedCode$on", "1", "uccSwap_c$grdViolatedCode$sel", "0", "uccSwap_c$grdViolatedCode$sel", "1", "__hostevent", "btUpdateStatus");
			b.PostBack("ebStatusCode", "VOIDED", "__hostevent", "btOk");
			// Both cases were inserted at state 2, and group_concat joins the two values with a
			// comma. Both must now read 3.
			Assert.Equal("3,3", m_Host.Sql("SELECT group_concat(PROCESSSTATEKEY) FROM CECASE WHERE APCASEKEY IN (70, 71)"));
		}

		[Fact]
		public void GroupLookupFillsTheResultCodeAndCancelCloses()
		{
			Browser b = OpenGroup("5");
			string groupUrl = b.CurrentUrl;
			// Posting __hostevent with the box's own name fires its lookup, using PA% as the
			// search pattern.
			b.PostBack("ebRevResult", "PA%", "__hostevent", "ebRevResult");
			Assert.StartsWith("/CaseReviewResultCodePopup.aspx?applet=", b.CurrentUrl);
			PageResponse r = b.Last;
			// The radio's name and value are read from the PARTIAL row, so the grid id and the row
			// index are not hard-coded.
			Match row = Regex.Match(r.Body, "<tr class=\"row\" data-key=\"PARTIAL\"><td class=\"sel\"><input type=\"radio\" name=\"([^\"]*)\" value=\"(\\d+)\"");
			Assert.True(row.Success, r.Body);
			// Removing $sel from the radio's name gives the grid prefix for the $on and $sel
			// fields.
			string grid = row.Groups[1].Value.Replace("$sel", "");
			r = b.PostBack(grid + "$on", "1", grid + "$sel", row.Groups[2].Value, "__hostevent", "btSelect");
			Assert.Equal(groupUrl, b.CurrentUrl);
			Assert.Contains("id=\"ebRevResult\" name=\"ebRevResult\" value=\"PARTIAL\"", r.Body);
			b.PostBack("__hostevent", "btCancel");
			Assert.Equal("/Default.aspx", b.CurrentUrl);
		}

		#endregion
	}
}
