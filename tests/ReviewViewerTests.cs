/*
 * Drives the case review viewer page through the fixture's PageHost, then checks the returned HTML
 * and the database rows. A test opens a review by key and posts back with one control named as the
 * clicked one. It then searches the body for element ids and tag attributes, and queries tables
 * through m_Host.Sql. Posted field names use the $-separated UniqueID form, such as
 * tabPage1_c$hcReviewComments, while ids in the markup use the _-separated form, such as
 * tabPage1_c_hcReviewComments. Some clicks move the browser to a popup or another page, so tests
 * check CurrentUrl to follow where control went and came back.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace Welririx.CDR.CodeEnforcement.Tests
{
	/// <summary>
	/// The review viewer's jobs, each opened from the start page's viewer entry. Each test works
	/// on its own reviews and cases, so the order they run in does not matter.
	/// </summary>
	public class ReviewViewerTests : IClassFixture<PageHostFixture>
	{
		/// <summary>
		/// xUnit builds the fixture once for the class and passes it to each test's constructor, so
		/// every test reaches the host through the same fixture.
		/// </summary>
		private readonly PageHost m_Host;

		public ReviewViewerTests(PageHostFixture fixture)
		{
			m_Host = fixture.Host;
		}

		private Browser Open(int reviewKey)
		{
			// The key is passed as text, so Open(5) passes "5"; tests read the first page from
			// Browser.Last.
			return m_Host.Open("viewer", reviewKey.ToString(), "/CaseReviewViewer.aspx?applet=CaseReviewViewerApplet_");
		}

		/// <summary>
		/// Posts the page with the control (by UniqueID) as the clicked one, and more fields.
		/// </summary>
		private static PageResponse Click(Browser b, string uniqueId, params string[] fields)
		{
			// Posted fields are alternating names and values, so the event pair goes last:
			// Click(b, "btSave", "a", "x") posts "a", "x", "__hostevent", "btSave".
			List<string> all = new List<string>(fields);
			all.Add("__hostevent");
			all.Add(uniqueId);
			return b.PostBack(all.ToArray());
		}

		private static bool Shown(PageResponse r, string id)
		{
			// Looks only for the literal text id="..." with its closing quote, so an id that is a
			// prefix of a longer id does not match.
			return r.Body.Contains("id=\"" + id + "\"");
		}

		private static string Tag(PageResponse r, string id)
		{
			// Finds the first input, textarea or button start tag with this id after a space, and
			// returns the whole tag so tests can look for value= or disabled in it; returns null
			// when there is no such tag.
			Match m = Regex.Match(r.Body, "<(input|textarea|button)[^>]* id=\"" + id + "\"[^>]*>");
			return m.Success ? m.Value : null;
		}

		#region Opening, access and constraints

		[Fact]
		public void OpenShowsTheTabsTheGrantsAllowAndNeverTheAssetBox()
		{
			// SITE on case 4 (which has an asset): every tab, the review tab loaded, no asset box.
			PageResponse r = Open(5).Last;
			// A body without msgbox means the page rendered no message box for this open.
			Assert.DoesNotContain("msgbox", r.Body);
			foreach (string tab in new string[] { "tabPage1", "tabPage3", "tabPage5", "tabHistory", "tpgCaseDetailsPage" })
			{
				// Tab headers are found by the tab id plus "_Tab", so this checks the header of
				// each tab.
				Assert.True(Shown(r, tab + "_Tab"), tab);
			}
			Assert.False(Shown(r, "tabPageHidden_Tab"));
			Assert.Contains("value=\"CE-2024-0003\"", Tag(r, "tabPage1_c_ebCaseNumber"));
			Assert.True(Shown(r, "tabPage3_c_ebAddress"));
			Assert.False(Shown(r, "tabPage3_c_ebAsset"));
			Assert.True(Shown(r, "mcCaseRecordResults"));

			// COMPL is granted some view paths only: no review tab, no record results.
			Browser b = Open(6);
			Assert.False(Shown(b.Last, "tabPage1_Tab"));
			Assert.True(Shown(b.Last, "tabPage4_Tab"));
			Assert.False(Shown(b.Last, "mcCaseRecordResults"));
			// The hidden tabs and Record Results stay hidden on later requests.
			r = Click(b, "tabPage4");
			Assert.False(Shown(r, "tabPage1_Tab"));
			Assert.True(Shown(r, "tabPage4_c_ebResult"));
			Assert.False(Shown(r, "mcCaseRecordResults"));

			// NOTICE is granted nothing: only the placeholder tab, loaded, Reports disabled.
			r = Open(20).Last;
			// The pattern matches class="tab" followed by a space or quote, so exactly one tab
			// element must be rendered.
			Assert.Single(Regex.Matches(r.Body, "class=\"tab[ \"]"));
			Assert.Contains("You do not have access to any part", r.Body);
			Assert.Contains("disabled", Tag(r, "btReports"));
		}

		[Fact]
		public void MilestoneConstraintsHideTheSiteTabAndLockTheCaseGroup()
		{
			// Case 5 is at milestone 4: site hidden, case group read-only.
			Browser b = Open(7);
			Assert.False(Shown(b.Last, "tabPage3_Tab"));
			PageResponse r = Click(b, "tabPage2");
			Assert.Contains("disabled", Tag(r, "tabPage2_c_ebCaseGroup"));

			// Case 3 is at milestone 2: nothing constrained.
			b = Open(4);
			Assert.True(Shown(b.Last, "tabPage3_Tab"));
			r = Click(b, "tabPage2");
			Assert.DoesNotContain("disabled", Tag(r, "tabPage2_c_ebCaseGroup"));
			Assert.Contains("value=\"CE-2024-0002\"", Tag(r, "tabPage2_c_ebCaseNo"));
		}

		[Fact]
		public void NextAndPreviousMoveAndReapplyAccessAndConstraints()
		{
			Browser b = Open(6);
			PageResponse r = Click(b, "btPrevious");
			// Previous from review 6 lands on review 5, and review 5's grants bring back the
			// review tab and Record Results.
			Assert.Contains("value=\"5\"", Tag(r, "tabPage1_c_ebReviewNo"));
			Assert.True(Shown(r, "tabPage1_Tab"));
			Assert.True(Shown(r, "mcCaseRecordResults"));

			// Next goes back to review 6, whose grants hide the review tab again.
			r = Click(b, "btNext");
			Assert.False(Shown(r, "tabPage1_Tab"));

			// Review 7's case is at milestone 4: the site tab goes.
			r = Click(b, "btNext");
			Assert.True(Shown(r, "tabPage1_Tab"));
			Assert.Contains("value=\"7\"", Tag(r, "tabPage1_c_ebReviewNo"));
			Assert.False(Shown(r, "tabPage3_Tab"));
		}

		#endregion

		#region Edit and save

		[Fact]
		public void EditWithTheUpdateGrantsSavesTheReviewAndWithoutThemShowsNoEditAccess()
		{
			Browser b = Open(3);
			Assert.Contains("disabled", Tag(b.Last, "tabPage1_c_hcReviewComments"));
			PageResponse r = Click(b, "btEdit");
			Assert.DoesNotContain("msgbox", r.Body);
			Assert.DoesNotContain("disabled", Tag(r, "tabPage1_c_hcReviewComments"));

			// The saved fields are posted under their UniqueIDs together with the Save event.
			r = Click(b, "btSave", "tabPage1_c$hcReviewComments", "Repairs checked.", "tabPage1_c$ebDueDate", "2024-03-09");
			Assert.True(Shown(r, "RecordSaved"));
			Assert.Equal("Repairs checked.", m_Host.Sql("SELECT COMMENTS FROM CASEREVIEW WHERE APCASEREVIEWKEY = 3"));
			// Only the start is compared, because the stored value may carry more text after the
			// date.
			Assert.StartsWith("2024-03-09", m_Host.Sql("SELECT SUSPDT FROM CASEREVIEW WHERE APCASEREVIEWKEY = 3"));
			Assert.Contains("disabled", Tag(r, "tabPage1_c_hcReviewComments"));

			// A fresh browser on review 6 presses Edit without the update grants and gets the
			// refusal text.
			r = Click(Open(6), "btEdit");
			Assert.Contains("You do not have the rights to change this review.", r.Body);
		}

		#endregion

		#region Code violations

		[Fact]
		public void UpdateStatusChangesTheSelectedViolationsAndMovesTheCase()
		{
			Browser b = Open(2);
			PageResponse r = Click(b, "tabPage5");
			// Rows are counted by the row class, here three violations of case 2.
			Assert.Equal(3, Regex.Matches(r.Body, "<tr class=\"row\"").Count);

			// The grid is posted as present ($on) but with no $sel pair, so nothing is selected
			// and the grid's own message appears.
			r = Click(b, "tabPage5_c$lblUpdateStatus", "tabPage5_c$gViolatedCode$on", "1");
			Assert.Contains("id=\"tabPage5_c_gViolatedCode_Msg\">Select at least one row", r.Body);

			// Violations 2 and 3 are the first two rows (by key).
			Click(b, "tabPage5_c$lblUpdateStatus", "tabPage5_c$gViolatedCode$on", "1", "tabPage5_c$gViolatedCode$sel", "0", "tabPage5_c$gViolatedCode$sel", "1");
			Assert.StartsWith("/CaseUpdateCodeViolationStatus.aspx?applet=", b.CurrentUrl);
			r = Click(b, "btOk", "ebStatusCode", "COMPLIED", "ebStatusDateTime", "2024-06-01", "hcComments", "Repaired.");
			Assert.StartsWith("/CaseReviewViewer.aspx?applet=", b.CurrentUrl);
			Assert.Equal("2", m_Host.Sql("SELECT COUNT(*) FROM CEVIOLATEDCODE WHERE APCASEKEY = 2 AND STATUS = 'COMPLIED' AND STATUSDTTM LIKE '2024-06-01%'"));
			// Violation 2 already had a comment, so the new one is appended after <br><br>;
			// violation 3 had none and holds only the new text.
			Assert.Equal("North wall.<br><br>Repaired.", m_Host.Sql("SELECT COMMENTS FROM CEVIOLATEDCODE WHERE VIOLATIONKEY = 2"));
			Assert.Equal("Repaired.", m_Host.Sql("SELECT COMMENTS FROM CEVIOLATEDCODE WHERE VIOLATIONKEY = 3"));
			Assert.Equal("4", m_Host.Sql("SELECT PROCESSSTATEKEY FROM CECASE WHERE APCASEKEY = 2"));
			// The returned body is the reloaded viewer, so its grid shows the saved statuses.
			Assert.Equal(3, Regex.Matches(r.Body, "<td>COMPLIED</td>").Count);
		}

		#endregion

		#region Details

		[Fact]
		public void CaseDetailIsAddedOnceThroughThePopup()
		{
			Browser b = Open(4);
			Click(b, "tpgCaseDetailsPage");
			// The same type (row 0, Occupancy) is added twice; the count check after the loop
			// shows the second add creates nothing.
			for (int i = 0; i < 2; i++)
			{
				Click(b, "tpgCaseDetailsPage_c$btAddCaseDetail");
				Assert.StartsWith("/CaseDetailsPopup.aspx?applet=", b.CurrentUrl);
				Assert.Contains("Occupancy", b.Last.Body);
				Click(b, "btSelect", "CaseDetailTypeGrid$on", "1", "CaseDetailTypeGrid$sel", "0");
				Assert.StartsWith("/CaseReviewViewer.aspx?applet=", b.CurrentUrl);
			}
			Assert.Equal("1", m_Host.Sql("SELECT COUNT(*) FROM CECASEDETAIL WHERE APCASEKEY = 3"));
			Assert.Single(Regex.Matches(b.Last.Body, "<tr class=\"row\""));
		}

		[Fact]
		public void DeletingDetailsNeedsTheDeleteGrantOfTheirType()
		{
			// Housing's owner contact may be deleted.
			Browser b = Open(3);
			PageResponse r = Click(b, "tpgCaseDetailsPage");
			// The event is the grid's UniqueID followed by |delete, and each $del value is a row
			// index; row 1 here is detail 3, so one row is left.
			r = Click(b, "tpgCaseDetailsPage_c$gridCaseDetails|delete", "tpgCaseDetailsPage_c$gridCaseDetails$on", "1", "tpgCaseDetailsPage_c$gridCaseDetails$del", "1");
			Assert.Equal("0", m_Host.Sql("SELECT COUNT(*) FROM CECASEDETAIL WHERE CASEDETAILKEY = 3"));
			Assert.Single(Regex.Matches(r.Body, "<tr class=\"row\""));

			// Zoning's district may not.
			b = Open(5);
			Click(b, "tpgCaseDetailsPage");
			r = Click(b, "tpgCaseDetailsPage_c$gridCaseDetails|delete", "tpgCaseDetailsPage_c$gridCaseDetails$on", "1", "tpgCaseDetailsPage_c$gridCaseDetails$del", "0");
			Assert.Contains("User does not have access to delete Zoning district case details.", r.Body);
			Assert.Equal("1", m_Host.Sql("SELECT COUNT(*) FROM CECASEDETAIL WHERE CASEDETAILKEY = 4"));

			// Without the area's Delete grant (Zoning's COMPL) the grid offers no deleting.
			Assert.Contains("gridCaseDetails|delete", r.Body);
			r = Click(Open(6), "tpgCaseDetailsPage");
			Assert.Contains("tpgCaseDetailsPage_c_gridCaseDetails_Outer", r.Body);
			Assert.DoesNotContain("gridCaseDetails|delete", r.Body);
		}

		[Fact]
		public void DeletingSeveralDetailsKeepsTheOnesWithoutTheGrant()
		{
			// The scenario is static and takes the host and browser, so it does not depend on this
			// test instance.
			DeleteDetailsWithAndWithoutTheGrant(m_Host, Open(7));
		}

		/// <summary>
		/// Case 5 (review 7) gets, beside an occupancy detail and an inspection report, details of
		/// types with no access item, which are never deleted; all are marked for deletion on the
		/// review's page (the viewer or the record page, which show the same grids).
		/// </summary>
		internal static void DeleteDetailsWithAndWithoutTheGrant(PageHost host, Browser b)
		{
			// The new case detail type and review detail type both have ACCESSID 0; detail 70 is
			// of the new type and detail 71 of existing type 2, and review detail 70 is of the new
			// type while 71 is of type 40.
			host.Sql("INSERT INTO CECASEDETAILTYPE (CASEDETAILTYPEKEY, CASETYPEKEY, DESCRIPTION, CLASSNAME, ACCESSID) VALUES (70, 2, 'Legal hold', 'HoldDetail', 0)");
			host.Sql("INSERT INTO CECASEDETAIL (CASEDETAILKEY, CASEDETAILTYPEKEY, APCASEKEY) VALUES (70, 70, 5), (71, 2, 5)");
			host.Sql("INSERT INTO CEREVIEWDETAILTYPE (APCASEREVDTLTYPEKEY, REVIEWTYPEKEY, DESCRIPTION, CLASSNAME, ACCESSID) VALUES (70, 4, 'Legal notes', 'Welririx.CDR.CodeEnforcement.LegalDetail', 0)");
			host.Sql("INSERT INTO CEREVIEWDETAIL (REVIEWDETAILKEY, APCASEREVDTLTYPEKEY, APCASEREVIEWKEY) VALUES (70, 70, 7), (71, 40, 7)");
			const string C = "tpgCaseDetailsPage", R = "tpgReviewDetailsPage";
			Click(b, C);
			// Rows 0 and 1 are both marked for deletion in one post.
			PageResponse r = Click(b, C + "_c$gridCaseDetails|delete", C + "_c$gridCaseDetails$on", "1", C + "_c$gridCaseDetails$del", "0", C + "_c$gridCaseDetails$del", "1");
			Assert.Contains("User does not have access to delete Legal hold case details.", r.Body);
			Click(b, R);
			r = Click(b, R + "_c$gridReviewDetails|delete", R + "_c$gridReviewDetails$on", "1", R + "_c$gridReviewDetails$del", "0", R + "_c$gridReviewDetails$del", "1");
			Assert.Contains("User does not have access to delete Legal notes review details.", r.Body);
			// Joins the remaining case detail keys and review detail keys with |, so "70|70" means
			// each list holds only key 70: both 71s were deleted and both details of the new types
			// were kept.
			Assert.Equal("70|70", host.Sql("SELECT (SELECT group_concat(CASEDETAILKEY) FROM CECASEDETAIL WHERE APCASEKEY = 5) || '|' || group_concat(REVIEWDETAILKEY) FROM CEREVIEWDETAIL WHERE APCASEREVIEWKEY = 7"));
		}

		[Fact]
		public void ReviewDetailIsAddedOnceThroughThePopup()
		{
			Browser b = Open(4);
			Click(b, "tpgReviewDetailsPage");
			for (int i = 0; i < 2; i++)
			{
				Click(b, "tpgReviewDetailsPage_c$btAddReviewDetail");
				// Row index 2 of the type grid is chosen on each pass; the check afterwards
				// expects a single review detail with type key 2.
				Click(b, "NavBarSelectButton", "ReviewDetailTypeGrid$on", "1", "ReviewDetailTypeGrid$sel", "2");
				Assert.StartsWith("/CaseReviewViewer.aspx?applet=", b.CurrentUrl);
			}
			Assert.Equal("2", m_Host.Sql("SELECT group_concat(APCASEREVDTLTYPEKEY) FROM CEREVIEWDETAIL WHERE APCASEREVIEWKEY = 4"));
			Assert.Single(Regex.Matches(b.Last.Body, "<tr class=\"row\""));
		}

		#endregion

		#region Record results and other viewers

		[Fact]
		public void SavedResultReloadsTheReviewAndTheHistory()
		{
			Browser b = Open(9);
			string viewer = b.CurrentUrl;
			Click(b, "tabHistory");
			// Opens Record Results from the viewer; Save and Close must bring the browser back to
			// the same viewer URL.
			Click(b, "mcCaseRecordResults");
			Click(b, "btnSaveClose", "tpgDetails_c$ebReviewResult", "PASS");
			Assert.Equal(viewer, b.CurrentUrl);
			// The history grid now holds review 9's row with the PASS result.
			Assert.Contains("<td>9</td><td>FOLLOW</td><td>1</td><td>PASS</td>", b.Last.Body);
			// Clicking the tab again shows PASS in the result box, so the review itself was
			// reloaded and not only the history.
			Assert.Contains("value=\"PASS\"", Tag(Click(b, "tabPage4"), "tabPage4_c_ebResult"));
		}

		[Fact]
		public void HistoryLinkOpensRecordResultsForOneOrSeveralReviews()
		{
			Browser b = Open(2);
			PageResponse r = Click(b, "tabHistory");
			Assert.Equal(2, Regex.Matches(r.Body, "<tr class=\"row\"").Count);
			string viewer = b.CurrentUrl;

			r = Click(b, "tabHistory_c$recordResultsLink", "tabHistory_c$historyGrid$on", "1");
			// The grid is posted with no selection, so the link refuses.
			Assert.Contains("No reviews are selected.", r.Body);

			Click(b, "tabHistory_c$recordResultsLink", "tabHistory_c$historyGrid$on", "1", "tabHistory_c$historyGrid$sel", "1");
			Assert.StartsWith("/CaseReviewRecordResult.aspx?applet=CaseReviewRecordResultApplet_", b.CurrentUrl);

			// The browser is on the result page, so it returns to the viewer before the two-row
			// try.
			b.Get(viewer);
			Click(b, "tabHistory_c$recordResultsLink", "tabHistory_c$historyGrid$on", "1", "tabHistory_c$historyGrid$sel", "0", "tabHistory_c$historyGrid$sel", "1");
			Assert.StartsWith("/CaseReviewRecordResultGroup.aspx?applet=CaseReviewRecordResultGroupApplet_", b.CurrentUrl);
		}

		[Fact]
		public void SiteAndCaseViewersNameTheAppletAndKeyOrOpenNothing()
		{
			Browser b = Open(3);
			Click(b, "tabPage3");
			// These buttons open nothing; the body names the applet with its arguments, and the
			// check compares the whole argument list.
			Assert.Contains("Welririx.Property.ParcelViewerApplet(2)", Click(b, "tabPage3_c$btParcelViewer").Body);
			Assert.Contains("Welririx.Property.PropertyViewerApplet(2)", Click(b, "tabPage3_c$btPropertyViewer").Body);
			Assert.Contains("Welririx.Property.AddressViewerApplet(2, True)", Click(b, "tabPage3_c$btAddressViewer").Body);
			// Review 3's case has no asset, so the asset button produces no message box.
			Assert.DoesNotContain("msgbox", Click(b, "tabPage3_c$btAssetViewer").Body);
			Assert.Contains("Welririx.CDR.CodeEnforcement.CaseViewerApplet(2)", Click(b, "tabPage1_c$btCaseViewer").Body);

			b = Open(5);
			Click(b, "tabPage3");
			// Case 4 has an asset, so the same button names the roadway viewer with four
			// arguments.
			Assert.Contains("Welririx.AssetManagement.Roadway.RoadwayInfoViewerApplet(2, 120, 180, True)", Click(b, "tabPage3_c$btAssetViewer").Body);
		}

		#endregion
	}
}
