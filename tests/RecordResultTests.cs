/*
 * Tests the record-result applet of a review, reached either through the host's "record" job or as
 * a child of RecordOpenerApplet. The fixture adds RecordOpenerStart.aspx, which starts the applet
 * named by its moniker, and RecordOpener.aspx. That page's button calls OpenRecord, and its label
 * shows RecordOpenerState.Closed. RecordClosed stores the first returned value and the value count
 * there, so a test reads what the child closed with. Tests post the record page's fields, then
 * check messages, the page reached, and the review, violation and detail tables. The class fixture
 * is shared, so database changes carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Xunit;
using static Welririx.CDR.CodeEnforcement.Tests.Markup;

namespace Welririx.CDR.CodeEnforcement.Tests
{
	/// <summary>
	/// What the record-result applet handed back to its opener.
	/// </summary>
	[Serializable]
	public class RecordOpenerState : Component
	{
		/// <summary>
		/// Set by RecordClosed and shown through the Opener.Closed binding on RecordOpener.aspx.
		/// </summary>
		public string Closed { get; set; }
	}

	/// <summary>
	/// Opens the record-result applet for review 8 as a child, as the viewer does, and keeps the
	/// values it closes with.
	/// </summary>
	[Serializable]
	public class RecordOpenerApplet : ChildVisualApplet
	{
		protected override Result SetDefaultValues()
		{
			Result res = base.SetDefaultValues();
			// "Opener" is the ID that RecordClosed and the page binding both look up.
			CompList.Add(new RecordOpenerState(), "Opener");
			return res;
		}

		public override Result InitView()
		{
			return OpenWindow(PagePath + "/RecordOpener.aspx", 600, 400);
		}

		public Result OpenRecord()
		{
			// Opens the record applet for review 8 with RecordClosed as its callback.
			return CallChildApplet("Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet", new EventDelegate(RecordClosed), 8);
		}

		/// <summary>
		/// Writes the first value and the count, so the values (false, x) give "False,2", and no
		/// values give "none".
		/// </summary>
		public Result RecordClosed(params object[] values)
		{
			((RecordOpenerState)CompList.GetByID("Opener")).Closed = values.Length > 0 ? Convert.ToString(values[0]) + "," + values.Length : "none";
			return Result.Success;
		}
	}

	/// <summary>
	/// The web application with the opener's pages.
	/// </summary>
	public class RecordResultFixture : PageHostFixture
	{
		public RecordResultFixture()
			: base(Pages())
		{
		}

		private static Dictionary<string, string> Pages()
		{
			Dictionary<string, string> pages = new Dictionary<string, string>();
			pages["RecordOpenerStart.aspx"] = "<%@ Page Language=\"C#\" Inherits=\"Welririx.CDR.CodeEnforcement.Tests.HostTestOpenPage\" %>";
			pages["RecordOpener.aspx"] = "<%@ Page Language=\"C#\" Inherits=\"Welririx.UI.Web.Controls.Page\" %><html><head runat=\"server\"><title>t</title></head><body><form id=\"form1\" runat=\"server\">"
				+ "<w:Label id=\"lbClosed\" runat=\"server\" Bind=\"Opener.Closed\" /><w:Button id=\"btOpen\" runat=\"server\" Method=\"OpenRecord\" /></form></body></html>";
			return pages;
		}
	}

	public class RecordResultTests : IClassFixture<RecordResultFixture>
	{
		/// <summary>
		/// Posted name of the review result box on the details tab; its rendered id is
		/// tpgDetails_c_ebReviewResult.
		/// </summary>
		private const string Result = "tpgDetails_c$ebReviewResult";
		/// <summary>
		/// The applet parameter of the record page begins with the applet class name and an
		/// underscore.
		/// </summary>
		private const string RecordPage = "/CaseReviewRecordResult.aspx?applet=CaseReviewRecordResultApplet_";
		private readonly PageHost m_Host;

		public RecordResultTests(RecordResultFixture fixture)
		{
			m_Host = fixture.Host;
		}

		private Browser Open(int reviewKey)
		{
			return m_Host.Open("record", reviewKey.ToString(), RecordPage);
		}

		/// <summary>
		/// The disabled attribute must follow the id within the same tag, after a space.
		/// </summary>
		private static bool Disabled(string body, string id)
		{
			return Regex.IsMatch(body, "id=\"" + id + "\" [^>]*disabled=\"disabled\"");
		}

		/// <summary>
		/// Posts the fields that open a popup, then selects the row of the popup's grid.
		/// </summary>
		private static PageResponse Pick(Browser b, string grid, int row, string select, params string[] open)
		{
			// The first post opens the popup from the given fields, which must include the
			// __hostevent entry; the second selects the row and fires the popup's select control.
			b.PostBack(open);
			return b.PostBack(grid + "$on", "1", grid + "$sel", row.ToString(), "__hostevent", select);
		}

		/// <summary>
		/// Saves the code and the other fields on the review's record page: the message shows and
		/// the code is not recorded.
		/// </summary>
		private void Refused(int key, string code, string message, params string[] fields)
		{
			// Result code and the assign event come first, then the caller's extra fields; each
			// call opens a fresh browser on that review.
			List<string> f = new List<string> { Result, code, "__hostevent", "btnAssignReview" };
			f.AddRange(fields);
			Assert.Contains(message, Open(key).PostBack(f.ToArray()).Body);
			Assert.NotEqual(code, m_Host.Sql("SELECT RESULT FROM CASEREVIEW WHERE APCASEREVIEWKEY = " + key));
		}

		#region Jobs

		[Fact]
		public void OpenWithAKeyWithNoReviewShowsTheErrorBox()
		{
			Browser b = m_Host.NewBrowser();
			// Posting the job with a key that has no review ends on the host's message page with
			// an error box.
			PageResponse r = b.Post("/Default.aspx", "job", "record", "key", "999");
			Assert.Equal("/Host/Message.aspx", b.CurrentUrl);
			Assert.Contains("<div class=\"msgbox error\"", r.Body);
		}

		[Fact]
		public void PlainResultIsRecordedWithItsDateAndWho()
		{
			Browser b = Open(9);
			Assert.Equal("CE-2024-0002", Box(b.Last.Body, "ebCaseNumber"));
			// The actual time is posted with PASS; the result, the recording user's ID, a result
			// time and the time 2.5 are then stored.
			PageResponse r = b.PostBack(Result, "PASS", "tpgDetails_c$ebActualTime", "2.5", "__hostevent", "btnAssignReview");
			Assert.Contains("The review result was recorded.", r.Body);
			Assert.Equal("PASS", m_Host.Sql("SELECT RESULT FROM CASEREVIEW WHERE APCASEREVIEWKEY = 9"));
			Assert.Equal("JSMITH", m_Host.Sql("SELECT RESULTBY FROM CASEREVIEW WHERE APCASEREVIEWKEY = 9"));
			Assert.NotNull(m_Host.Sql("SELECT RESULTDTTM FROM CASEREVIEW WHERE APCASEREVIEWKEY = 9"));
			Assert.Equal("2.5", m_Host.Sql("SELECT ACTUALTIME FROM CASEREVIEW WHERE APCASEREVIEWKEY = 9"));
		}

		[Fact]
		public void InvalidOrBlankCodeSavesNothing()
		{
			Browser b = Open(4);
			// INFO is refused with a validation message beside the box.
			PageResponse r = b.PostBack(Result, "INFO", "__hostevent", "btnAssignReview");
			Assert.Contains("<span class=\"validation\" id=\"tpgDetails_c_ebReviewResult_Msg\">Invalid Review Result</span>", r.Body);
			// A blank result with save-and-close stays on the record page with no message box, and
			// the stored result stays a single space.
			r = b.PostBack(Result, " ", "__hostevent", "btnSaveClose");
			Assert.StartsWith(RecordPage, b.CurrentUrl);
			Assert.DoesNotContain("msgbox", r.Body);
			Assert.Equal(" ", m_Host.Sql("SELECT RESULT FROM CASEREVIEW WHERE APCASEREVIEWKEY = 4"));
		}

		[Fact]
		public void TypedDateThatIsNoDateIsShownAndSavesNothing()
		{
			// A start date that is not a date is shown back in its message and blocks the save.
			Refused(5, "PASS", "tpgDetails_c_ebStartDate_Msg\">Not a date: notadate</span>", "tpgDetails_c$ebStartDate", "notadate");
		}

		[Fact]
		public void ExpiredResultCodeIsInvalid()
		{
			// OLDPASS exists but is no longer effective, so it is refused like an unknown code.
			Refused(7, "OLDPASS", "tpgDetails_c_ebReviewResult_Msg\">Invalid Review Result</span>");
		}

		[Fact]
		public void RescheduleRecordsTheResultAndAddsTheAssignedReReview()
		{
			Browser b = Open(5);
			string page = b.CurrentUrl;
			// NOACC first opens the re-review page, and the result is not stored until that page
			// is confirmed.
			b.PostBack(Result, "NOACC", "__hostevent", "btnAssignReview");
			Assert.StartsWith("/CaseReReview.aspx?applet=", b.CurrentUrl);
			Assert.Equal(" ", m_Host.Sql("SELECT RESULT FROM CASEREVIEW WHERE APCASEREVIEWKEY = 5"));
			b.PostBack("ebIssuedDate", "2024-06-01", "ebDueDate", "2024-06-10", "ebDepartment", "CODE", "ebAssign", "BJONES", "hcComments", "Try again", "__hostevent", "btnReReviewOk");
			Assert.Equal(page, b.CurrentUrl);
			Assert.Equal("NOACC", m_Host.Sql("SELECT RESULT FROM CASEREVIEW WHERE APCASEREVIEWKEY = 5"));
			// The new review on case 4 carries the posted assignee, is flagged assigned, and takes
			// the posted due date as its suspense date.
			Assert.Equal("BJONES|1|2024-06-10", m_Host.Sql("SELECT ASSIGNEDTO || '|' || ISASSIGNED || '|' || substr(SUSPDT, 1, 10) FROM CASEREVIEW WHERE APCASEKEY = 4 AND COMMENTS = 'Try again'"));
		}

		[Fact]
		public void ComplyWithoutAutomaticStatusAsksForTheStatus()
		{
			Browser b = Open(3);
			string page = b.CurrentUrl;
			// PARTIAL opens the compliance page, since this code sets no status by itself.
			b.PostBack(Result, "PARTIAL", "__hostevent", "btnAssignReview");
			Assert.StartsWith("/CaseReviewComplianceInfo.aspx?applet=", b.CurrentUrl);
			b.PostBack("EBViolationStatus", "VOIDED", "EBStatusDateTime", "2024-07-01", "__hostevent", "btnComplyOk");
			Assert.Equal(page, b.CurrentUrl);
			Assert.Equal("PARTIAL", m_Host.Sql("SELECT RESULT FROM CASEREVIEW WHERE APCASEREVIEWKEY = 3"));
			// The posted status and date reach two violations of case 2, while violation 4 still
			// reads COMPLIED.
			Assert.Equal("2", m_Host.Sql("SELECT COUNT(*) FROM CEVIOLATEDCODE WHERE APCASEKEY = 2 AND STATUS = 'VOIDED' AND STATUSDTTM LIKE '2024-07-01%'"));
			Assert.Equal("COMPLIED", m_Host.Sql("SELECT STATUS FROM CEVIOLATEDCODE WHERE VIOLATIONKEY = 4"));
		}

		[Fact]
		public void ComplyWithAutomaticStatusSetsItAtOnceAndReloadsTheOpenCodeViolationGrid()
		{
			Browser b = Open(7);
			// The code-violation tab is opened first, so its grid is on the page when COMPLY
			// reloads it.
			b.PostBack("__hostevent", "tpgCodeViolations");
			PageResponse r = b.PostBack(Result, "COMPLY", "__hostevent", "btnAssignReview");
			Assert.StartsWith(RecordPage, b.CurrentUrl);
			Assert.Contains("The review result was recorded.", r.Body);
			Assert.DoesNotContain("msgbox error", r.Body);
			// COMPLY sets the status without another page, and the grid shows it in row 0, column
			// 2.
			Assert.Contains("gReviewCodeViolations$r0c2\" value=\"COMPLIED\"", r.Body);
			Assert.Equal("COMPLY", m_Host.Sql("SELECT RESULT FROM CASEREVIEW WHERE APCASEREVIEWKEY = 7"));
			Assert.Equal("COMPLIED", m_Host.Sql("SELECT STATUS FROM CEVIOLATEDCODE WHERE VIOLATIONKEY = 6"));
		}

		[Fact]
		public void CancelAndSaveAndCloseTellTheOpenerWhetherAnythingChanged()
		{
			Browser b = m_Host.NewBrowser();
			b.Get("/RecordOpenerStart.aspx?moniker=Welririx.CDR.CodeEnforcement.Tests.RecordOpenerApplet");
			string opener = b.CurrentUrl;
			b.PostBack("__hostevent", "btOpen");
			Assert.StartsWith(RecordPage, b.CurrentUrl);
			// Cancel returns two values whose first prints as False; save-and-close below returns
			// True.
			PageResponse r = b.PostBack("__hostevent", "btnCancel");
			Assert.Equal(opener, b.CurrentUrl);
			Assert.Contains(">False,2</span>", r.Body);

			b.PostBack("__hostevent", "btOpen");
			r = b.PostBack(Result, "PASS", "__hostevent", "btnSaveClose");
			Assert.Equal(opener, b.CurrentUrl);
			Assert.Contains(">True,2</span>", r.Body);
			Assert.Equal("PASS", m_Host.Sql("SELECT RESULT FROM CASEREVIEW WHERE APCASEREVIEWKEY = 8"));
		}

		[Fact]
		public void ResultCodeLookupFillsTheResultBox()
		{
			Browser b = Open(4);
			string page = b.CurrentUrl;
			// Posting the box's own name as the event opens the lookup with P%; row 1 is PASS.
			PageResponse r = Pick(b, "gReviewResult", 1, "btSelect", Result, "P%", "__hostevent", Result);
			Assert.Equal(page, b.CurrentUrl);
			Assert.Equal("PASS", Box(r.Body, "tpgDetails_c_ebReviewResult"));
		}

		[Fact]
		public void DetailsAreAddedOnceThroughThePopupsAndDeletedOnlyWithTheGrant()
		{
			const string C = "tpgCaseDetailsPage", R = "tpgReviewDetailsPage";
			Browser b = Open(9);
			b.PostBack("__hostevent", C);
			b.PostBack("__hostevent", R);
			// Each type is added twice, yet only two detail rows show, and the query returns case
			// detail type 2 and review detail type 4.
			for (int i = 0; i < 2; i++)
			{
				Pick(b, "CaseDetailTypeGrid", 0, "btSelect", "__hostevent", C + "_c$btAddCaseDetail");
				Pick(b, "ReviewDetailTypeGrid", 0, "NavBarSelectButton", "__hostevent", R + "_c$btAddReviewDetail");
			}
			Assert.Equal(2, Regex.Matches(b.Last.Body, "<tr class=\"row\"").Count);
			Assert.Equal("2|4", m_Host.Sql("SELECT (SELECT CASEDETAILTYPEKEY FROM CECASEDETAIL WHERE APCASEKEY = 3) || '|' || APCASEREVDTLTYPEKEY FROM CEREVIEWDETAIL WHERE APCASEREVIEWKEY = 9"));
			b.PostBack(R + "_c$gridReviewDetails$on", "1", R + "_c$gridReviewDetails$del", "0", "__hostevent", R + "_c$gridReviewDetails|delete");
			Assert.Equal("0", m_Host.Sql("SELECT COUNT(*) FROM CEREVIEWDETAIL WHERE APCASEREVIEWKEY = 9"));

			// Zoning's district may not be deleted.
			b = Open(5);
			b.PostBack("__hostevent", C);
			// Review 5's Zoning district detail is refused and stays stored.
			PageResponse r = b.PostBack(C + "_c$gridCaseDetails$on", "1", C + "_c$gridCaseDetails$del", "0", "__hostevent", C + "_c$gridCaseDetails|delete");
			Assert.Contains("User does not have access to delete Zoning district case details.", r.Body);
			Assert.Equal("1", m_Host.Sql("SELECT COUNT(*) FROM CECASEDETAIL WHERE CASEDETAILKEY = 4"));
		}

		[Fact]
		public void DeletingSeveralDetailsKeepsTheOnesWithoutTheGrant()
		{
			// The shared helper runs the multi-row delete on review 7's record page.
			ReviewViewerTests.DeleteDetailsWithAndWithoutTheGrant(m_Host, Open(7));
		}

		[Fact]
		public void UpdateStatusChangesTheSelectedViolationsOrAsksForARow()
		{
			const string V = "tpgCodeViolations_c$gViolatedCode", L = "tpgCodeViolations_c$lblUpdateStatus";
			Browser b = Open(5);
			string page = b.CurrentUrl;
			b.PostBack("__hostevent", "tpgCodeViolations");
			// Update status with no row selected asks for one instead of opening the status page.
			Assert.Contains("Select at least one row in the list first.", b.PostBack(V + "$on", "1", "__hostevent", L).Body);
			b.PostBack(V + "$on", "1", V + "$sel", "0", "__hostevent", L);
			Assert.StartsWith("/CaseUpdateCodeViolationStatus.aspx?applet=", b.CurrentUrl);
			PageResponse r = b.PostBack("ebStatusCode", "REFERRED", "ebStatusDateTime", "2024-06-01", "hcComments", "Sent on.", "__hostevent", "btOk");
			Assert.Equal(page, b.CurrentUrl);
			// The posted status and comment are stored on violation 5 and shown in the grid.
			Assert.Equal("REFERRED|Sent on.", m_Host.Sql("SELECT STATUS || '|' || COMMENTS FROM CEVIOLATEDCODE WHERE VIOLATIONKEY = 5"));
			Assert.Contains("<td>REFERRED</td>", r.Body);
		}

		[Fact]
		public void NextAndPreviousMoveAndReapplyAccess()
		{
			Browser b = Open(5);
			Assert.False(Disabled(b.Last.Body, "btnSaveClose"));
			// button2 moves to the next review and button1 back, and each move reapplies that
			// review's access.
			PageResponse r = b.PostBack("__hostevent", "button2");
			Assert.Equal("6", Box(r.Body, "ebReviewNo"));
			// COMPL grants only the view paths: no saving.
			Assert.True(Disabled(r.Body, "btnSaveClose"));
			Assert.True(Disabled(r.Body, "btnAssignReview"));
			r = b.PostBack("__hostevent", "button1");
			Assert.Equal("5", Box(r.Body, "ebReviewNo"));
			Assert.False(Disabled(r.Body, "btnSaveClose"));

			// Reviews 70 and 71 are both HOUSING follow-ups; only OPEN cases' results may be
			// recorded, so paging to 71 (case 5, on hold) disables saving.
			m_Host.Sql("INSERT INTO CASEREVIEW (APCASEREVIEWKEY, APCASEKEY, REVIEWTYPEKEY, TYPENO) VALUES (70, 2, 3, 2), (71, 5, 3, 1)");
			m_Host.Sql("UPDATE USERGRANT SET PATH = 'CDR/Code Enforcement/Status Codes/Review/Record Review Results/View/Status/OPEN' WHERE PATH = 'CDR/Code Enforcement/Status Codes'");
			try
			{
				b = Open(70);
				Assert.False(Disabled(b.Last.Body, "btnSaveClose"));
				r = b.PostBack("__hostevent", "button2");
				Assert.Equal("71", Box(r.Body, "ebReviewNo"));
				Assert.True(Disabled(r.Body, "btnSaveClose"));
			}
			finally
			{
				// Restores the grant path even if an assertion fails, since the shared fixture's
				// later tests read it.
				m_Host.Sql("UPDATE USERGRANT SET PATH = 'CDR/Code Enforcement/Status Codes' WHERE PATH LIKE 'CDR/Code Enforcement/Status Codes/%'");
			}
		}

		#endregion
	}
}
