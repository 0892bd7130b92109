/*
 * Drives three host pages (the review search, the to-do list and the create-review page) through
 * posts, then compares grid row keys and database values. Grid rows are identified by their
 * data-key attributes, and a key's position in that list is the row index that $sel posts expect.
 * Search posts the criteria boxes and names a criteria button as the clicked control. Create posts
 * every create field with btSave as the event. Several tests leave the starting page for record
 * results, the re-review modal or the host message page, and then check CurrentUrl to follow where
 * control goes and returns.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace Welririx.CDR.CodeEnforcement.Tests
{
	public class SearchAndCreateTests : IClassFixture<PageHostFixture>
	{
		/// <summary>
		/// The search grid's UniqueID; its $on and $sel field names are built from it.
		/// </summary>
		private const string G = "uccCriteria_c$gCaseReviews";
		private readonly PageHost m_Host;

		public SearchAndCreateTests(PageHostFixture fixture)
		{
			m_Host = fixture.Host;
		}

		/// <summary>
		/// Returns data-key values in page order, so a key's index here is the row index to post as
		/// $sel.
		/// </summary>
		private static List<string> Rows(string body)
		{
			List<string> keys = new List<string>();
			foreach (Match m in Regex.Matches(body, "<tr class=\"row\" data-key=\"([^\"]*)\""))
			{
				keys.Add(m.Groups[1].Value);
			}
			return keys;
		}

		/// <summary>
		/// Posts the reviewer, case number and an empty group name on every call, so typed criteria
		/// replace earlier ones; the button name is appended to uccCriteria_c$, so "button1" posts
		/// uccCriteria_c$button1.
		/// </summary>
		private static PageResponse Search(Browser b, string reviewer, string caseNo, string button, params string[] more)
		{
			List<string> f = new List<string> { G + "$on", "1", "uccCriteria_c$ebReviewer", reviewer, "uccCriteria_c$ebCaseNumber", caseNo,
				"uccCriteria_c$ebGroupName", "", "__hostevent", "uccCriteria_c$" + button };
			f.AddRange(more);
			return b.PostBack(f.ToArray());
		}

		/// <summary>
		/// A null case number leaves ebCaseNumber out of the post, as on a page opened with a case
		/// number, where that box is rendered disabled.
		/// </summary>
		private static PageResponse Create(Browser b, string caseNo, string type, string result, string actual)
		{
			List<string> f = new List<string> { "ebReviewType", type, "ebReviewDescription", "", "ebAssignedTo", "", "ebDepartment", "",
				"ebDueDate", "", "ebReviewResult", result, "ebResultBy", "", "ebReviewActualTime", actual, "hcComments", "", "__hostevent", "btSave" };
			if (caseNo != null)
			{
				f.AddRange(new string[] { "ebCaseNumber", caseNo });
			}
			return b.PostBack(f.ToArray());
		}

		#region The review search

		[Fact]
		public void SearchOpensWithDefaultsAndFindsTypedReviewsWithoutResult()
		{
			Browser b = m_Host.Open("search", "", "/Host/Search.aspx?applet=CaseReviewRecordResultSearchApplet_");
			List<string> rows = Rows(b.Last.Body);
			Assert.Contains("6", rows);
			Assert.Contains("7", rows);
			Assert.DoesNotContain("2", rows);
			Assert.DoesNotContain("4", rows);
			Assert.DoesNotContain("9", rows);
			// Typed criteria replace the default reviewer; reviews with a result stay out.
			Assert.Equal(new List<string> { "4" }, Rows(Search(b, "BJONES", "", "button1").Body));
			rows = Rows(Search(b, "", "CE-2022-0050", "button1").Body);
			Assert.Empty(rows);
			// The case number is given as a pattern ending in %, and review 6 is still found with
			// it.
			rows = Rows(Search(b, "JSMITH", "CE-2024-000%", "button1").Body);
			Assert.Contains("6", rows);
			Assert.DoesNotContain("2", rows);

			// From a case: limited to that case.
			b = m_Host.Open("search", "4", "/Host/Search.aspx?applet=CaseReviewRecordResultSearchApplet_");
			// Passing "4" as the second argument opens the search for one case; its reviews come
			// back as 5 then 6.
			Assert.Equal(new List<string> { "5", "6" }, Rows(b.Last.Body));
		}

		[Fact]
		public void RecordResultsOpensOneOrGroupOrSaysNoneSelected()
		{
			Browser b = m_Host.Open("search", "", "/Host/Search.aspx?applet=CaseReviewRecordResultSearchApplet_");
			string url = b.CurrentUrl;
			// Record Results with nothing selected returns the message, and the grid is still in
			// that body, so its rows are read from it.
			Assert.Contains("No reviews are selected in the grid.", Search(b, "", "", "button2").Body);
			List<string> rows = Rows(b.Last.Body);
			// Row indexes come from the keys, so the selection does not depend on row order; two
			// rows open the group page.
			Search(b, "", "", "button2", G + "$sel", rows.IndexOf("6").ToString(), G + "$sel", rows.IndexOf("7").ToString());
			Assert.StartsWith("/CaseReviewRecordResultGroup.aspx?applet=CaseReviewRecordResultGroupApplet_", b.CurrentUrl);

			// Loads the search page again before selecting a single row.
			b.Get(url);
			rows = Rows(b.Last.Body);
			Search(b, "", "", "button2", G + "$sel", rows.IndexOf("7").ToString());
			Assert.StartsWith("/CaseReviewRecordResult.aspx?applet=CaseReviewRecordResultApplet_", b.CurrentUrl);
		}

		[Fact]
		public void SavedResultRunsTheSearchAgainAndClearsTheSelection()
		{
			Browser b = m_Host.Open("search", "", "/Host/Search.aspx?applet=CaseReviewRecordResultSearchApplet_");
			string url = b.CurrentUrl;
			// Selects review 3 and opens its record results; the next post saves PASS from that
			// page.
			Search(b, "", "", "button2", G + "$sel", Rows(b.Last.Body).IndexOf("3").ToString());
			PageResponse r = b.PostBack("tpgDetails_c$ebReviewResult", "PASS", "__hostevent", "btnSaveClose");
			Assert.Equal(url, b.CurrentUrl);
			Assert.DoesNotContain("msgbox", r.Body);
			// Review 3 now has a result, so the search that runs again leaves it out, and no
			// checked box remains.
			Assert.DoesNotContain("3", Rows(r.Body));
			Assert.DoesNotContain("checked", r.Body);
		}

		[Fact]
		public void SearchLookupsAreOutsideTheModule()
		{
			Browser b = m_Host.Open("search", "", "/Host/Search.aspx?applet=CaseReviewRecordResultSearchApplet_");
			// Each lookup returns a message naming the applet call; &quot;&quot; is an empty
			// string argument, HTML-encoded.
			Assert.Contains("Welririx.CDR.CodeEnforcement.CodeEnforcementPopupApplet(True) is not part of this module.", Search(b, "", "", "button4").Body);
			Assert.Contains("Welririx.CDR.ApplicationGroupPopupApplet(True, CodeEnforcement, &quot;&quot;) is not part of this module.", Search(b, "", "", "button3").Body);
		}

		#endregion

		#region The to-do list

		[Fact]
		public void ToDoListShowsOwnOpenReviewsWithAddressesAndKeepsTheReviewerAfterRecording()
		{
			Browser b = m_Host.Open("todo", "", "/Host/ToDo.aspx?applet=CaseReviewCheckToDoListApplet_");
			List<string> rows = Rows(b.Last.Body);
			Assert.Contains("6", rows);
			// 7 is on an expired case, 2 has a result, 4 is someone else's.
			Assert.DoesNotContain("7", rows);
			Assert.DoesNotContain("2", rows);
			Assert.DoesNotContain("4", rows);
			Assert.Contains("<th>A/P #</th>", b.Last.Body);
			Assert.Contains(">17 Elm Ct<", b.Last.Body);
			// Reload with BJONES as reviewer replaces the default reviewer's list.
			PageResponse r = b.PostBack("gToDoList$on", "1", "ebReviewer", "BJONES", "__hostevent", "btReload");
			Assert.Equal(new List<string> { "4" }, Rows(r.Body));

			// Record Results on the selected review, back to the reviewer's list, reloaded, after.
			string url = b.CurrentUrl;
			// The to-do list's record-result event is posted with row 0 selected.
			b.PostBack("gToDoList$on", "1", "ebReviewer", "BJONES", "gToDoList$sel", "0", "__hostevent", "todo|OnRecordResult");
			Assert.StartsWith("/CaseReviewRecordResult.aspx?applet=CaseReviewRecordResultApplet_", b.CurrentUrl);
			b.PostBack("tpgDetails_c$ebReviewResult", "PASS", "__hostevent", "btnSaveClose");
			Assert.Equal(url, b.CurrentUrl);
			// The list is empty after the save, because review 4 now has a result and the list
			// kept BJONES as the reviewer.
			Assert.Empty(Rows(b.Last.Body));
		}

		#endregion

		#region Create a case review

		[Fact]
		public void CreateFromACaseAddsTheReviewAndClosesWithTheStatusMessage()
		{
			// The count is taken before creating, so the check after the save can expect one more.
			string before = m_Host.Sql("SELECT COUNT(*) FROM CASEREVIEW WHERE APCASEKEY = 4 AND REVIEWTYPEKEY = 5");
			Browser b = m_Host.Open("create", "CE-2024-0003", "/CreateCaseReview.aspx?applet=CreateCaseReviewApplet_");
			Assert.Contains("value=\"CE-2024-0003\" disabled=\"disabled\"", b.Last.Body);
			// The case box comes from opening the page, so no case number is posted.
			PageResponse r = Create(b, null, "SITE", "", "");
			// The highest review key is taken as the review just created.
			string key = m_Host.Sql("SELECT MAX(APCASEREVIEWKEY) FROM CASEREVIEW");
			Assert.Equal("/Host/Message.aspx", b.CurrentUrl);
			// The message body holds the status applet call HTML-encoded, so the expected text is
			// encoded the same way.
			Assert.Contains(HttpUtility.HtmlEncode("Welririx.CDR.CodeEnforcement.CodeEnforcementStatusApplet(True, True, 4, \"Successfully created Review #\", \"" + key + "\""), r.Body);
			Assert.Equal((int.Parse(before) + 1).ToString(), m_Host.Sql("SELECT COUNT(*) FROM CASEREVIEW WHERE APCASEKEY = 4 AND REVIEWTYPEKEY = 5"));
			Assert.Equal("JSMITH", m_Host.Sql("SELECT SCHEDULEDBY FROM CASEREVIEW WHERE APCASEREVIEWKEY = " + key));
		}

		[Fact]
		public void CreateRefusesWhatTheChecksRefuseAndSavesNothing()
		{
			string count = m_Host.Sql("SELECT COUNT(*) FROM CASEREVIEW");
			Browser b = m_Host.Open("create", "", "/CreateCaseReview.aspx?applet=CreateCaseReviewApplet_");
			// Each refused post keeps the browser on the create page, so the same browser tries
			// the next case.
			Assert.Contains("The actual time cannot be negative.", Create(b, "CE-2024-0001", "INIT", "", "-1").Body);
			PageResponse r = Create(b, "CE-2024-0001", "INIT", "INFO", "");
			Assert.Contains("This result code is not allowed for this review type.", r.Body);
			Assert.Contains("value=\"Initial inspection\"", r.Body);
			Assert.Contains("This review type is not a review type of the case&#39;s case type.", Create(b, "CE-2024-0001", "SITE", "", "").Body);
			Assert.Contains("You do not have the rights to create reviews of this type for this case status.", Create(b, "CE-2024-0003", "COMPL", "", "").Body);
			Assert.Contains("You do not have the rights to record results for this review type or case status.", Create(b, "CE-2024-0003", "PATROL", "PASS", "").Body);
			Assert.StartsWith("/CreateCaseReview.aspx?applet=", b.CurrentUrl);
			// No refused post added a review.
			Assert.Equal(count, m_Host.Sql("SELECT COUNT(*) FROM CASEREVIEW"));
		}

		[Fact]
		public void CreateWithAResultRecordsItAndMovesTheCase()
		{
			string state = m_Host.Sql("SELECT PROCESSSTATEKEY FROM CECASE WHERE APCASEKEY = 3");
			Browser b = m_Host.Open("create", "", "/CreateCaseReview.aspx?applet=CreateCaseReviewApplet_");
			Create(b, "CE-2024-0002", "INIT", "PASS", "");
			Assert.Equal("/Host/Message.aspx", b.CurrentUrl);
			string key = m_Host.Sql("SELECT MAX(APCASEREVIEWKEY) FROM CASEREVIEW");
			Assert.Equal("PASS|JSMITH|3", m_Host.Sql("SELECT RESULT || '|' || RESULTBY || '|' || APCASEKEY FROM CASEREVIEW WHERE APCASEREVIEWKEY = " + key));
			// Recording PASS at creation moves the case's process state up by one.
			Assert.Equal((int.Parse(state) + 1).ToString(), m_Host.Sql("SELECT PROCESSSTATEKEY FROM CECASE WHERE APCASEKEY = 3"));
		}

		[Fact]
		public void CreateWithAReReviewResultSavesThroughTheReReviewModal()
		{
			Browser b = m_Host.Open("create", "CE-2024-0001", "/CreateCaseReview.aspx?applet=CreateCaseReviewApplet_");
			// The applet id is kept because the re-review modal must open with the same id.
			string id = b.AppletId;
			Create(b, null, "INIT", "VIOL", "");
			Assert.Equal("/CaseReReview.aspx?applet=" + id, b.CurrentUrl);
			b.PostBack("ebIssuedDate", "", "ebDueDate", "2030-01-15", "ebDepartment", "", "ebAssign", "MLEE", "hcComments", "Come back.", "__hostevent", "btnReReviewOk");
			Assert.Equal("/Host/Message.aspx", b.CurrentUrl);
			// The review created with the VIOL result is the highest VIOL key for case 2.
			string key = m_Host.Sql("SELECT MAX(APCASEREVIEWKEY) FROM CASEREVIEW WHERE APCASEKEY = 2 AND RESULT = 'VIOL'");
			Assert.Contains("&quot;" + key + "&quot;", b.Last.Body);
			// The modal adds a follow-up review after it, assigned to MLEE, whose result is a
			// single space.
			Assert.Equal("1", m_Host.Sql("SELECT COUNT(*) FROM CASEREVIEW WHERE APCASEKEY = 2 AND ASSIGNEDTO = 'MLEE' AND RESULT = ' ' AND APCASEREVIEWKEY > " + key));
		}

		[Fact]
		public void CreateLookups()
		{
			Browser b = m_Host.Open("create", "CE-2024-0001", "/CreateCaseReview.aspx?applet=CreateCaseReviewApplet_");
			Assert.Contains("Welririx.CDR.CodeEnforcement.CodeEnforcementPopupApplet(True) is not part of this module.", b.PostBack("__hostevent", "btCaseLookup").Body);
			Assert.Contains("Welririx.CDR.CodeEnforcement.CaseReviewTypePopupApplet(True, ", b.PostBack("ebReviewType", "IN%", "__hostevent", "btReviewTypeLookup").Body);
		}

		[Fact]
		public void CreateResultLookupFillsTheResultBox()
		{
			Browser b = m_Host.Open("create", "CE-2024-0001", "/CreateCaseReview.aspx?applet=CreateCaseReviewApplet_");
			string page = b.CurrentUrl;
			// Posting the result box as the clicked control opens the result code popup.
			b.PostBack("ebReviewResult", "P", "__hostevent", "ebReviewResult");
			Assert.StartsWith("/CaseReviewResultCodePopup.aspx?applet=CaseReviewResultCodePopupApplet_", b.CurrentUrl);
			// Row 1 of the popup is selected, and the browser then returns to the same create
			// page, where the result box reads PASS.
			PageResponse r = b.PostBack("gReviewResult$on", "1", "gReviewResult$sel", "1", "__hostevent", "btSelect");
			Assert.Equal(page, b.CurrentUrl);
			Assert.Equal("PASS", Markup.Box(r.Body, "ebReviewResult"));
		}

		#endregion
	}
}
