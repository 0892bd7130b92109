/*
 * Tests the code-enforcement popups and embedded grids by driving a hosted web application through
 * a simulated browser. PopupFixture registers two pages. PopupTestOpen.aspx redirects to a test
 * applet started for the review key in the query string. PopupTestHost.aspx has buttons that call
 * that applet's methods and containers that embed the log and code-violation grid applets bound to
 * Review.ReviewKey. The applet opens each popup as a child with Closed as callback, and Closed
 * writes the returned values to Thing.Result, which the lbResult label shows. Each test opens the
 * host for a review key, posts events named in the __hostevent field, and checks markup and
 * database counts.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Xunit;

namespace Welririx.CDR.CodeEnforcement.Tests
{
	/// <summary>
	/// Opener of the popups and the contained grids, named like the viewer for their access paths.
	/// </summary>
	[Serializable]
	public class PopupTestCaseReviewViewerApplet : ChildVisualApplet
	{
		/// <summary>
		/// Prefix joined with class names to form the monikers given to CompList.Add and
		/// CallChildApplet; the trailing dot makes "Review" become the full name.
		/// </summary>
		private const string Ns = "Welririx.CDR.CodeEnforcement.";

		/// <summary>
		/// Looks the component up by the ID registered in SetDefaultValues, so it only resolves
		/// after that has run.
		/// </summary>
		private HostTestThing Thing
		{
			get { return (HostTestThing)CompList.GetByID("Thing"); }
		}

		private IReview Review
		{
			get { return (IReview)CompList.GetByID("Review"); }
		}

		public string AccessType
		{
			get { return "ReviewViewer"; }
		}

		/// <summary>
		/// Dereferences Review.Case and Review.ReviewType, so the review must be loaded; case type
		/// A and review code B give ".../Case Types/A/Review/B/View Review/".
		/// </summary>
		public string BaseAccessPath
		{
			get { return "CDR/Code Enforcement/Case Types/" + Review.Case.CaseType.CaseType + "/Review/" + Review.ReviewType.Code + "/View Review/"; }
		}

		/// <summary>
		/// Base defaults come first, then the two components under the IDs that the properties and
		/// the page bindings Thing.Result and Review.ReviewKey depend on.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result res = base.SetDefaultValues();
			CompList.Add(new HostTestThing(), "Thing");
			CompList.Add(Ns + "Review", "Review");
			return res;
		}

		/// <summary>
		/// The review is loaded before the host page opens, so the grid containers bound to
		/// Review.ReviewKey see the loaded key when they render.
		/// </summary>
		public Result InitView(int key)
		{
			Review.ReviewKey = key;
			Review.LoadByKey();
			return OpenWindow(PagePath + "/PopupTestHost.aspx", 600, 400);
		}

		/// <summary>
		/// Hands the popup the review key; GroupCodes below instead hands a collection holding just
		/// this review, and the group test shows the popup then lists a narrower set of codes.
		/// </summary>
		public Result Codes()
		{
			return CallChildApplet(Ns + "CaseReviewResultCodePopupApplet", new EventDelegate(Closed), NewComponent<IReviewResult>(), Review.ReviewKey);
		}

		public Result GroupCodes()
		{
			IReviewCollection reviews = NewComponent<IReviewCollection>();
			reviews.Add(Review);
			return CallChildApplet(Ns + "CaseReviewResultCodePopupApplet", new EventDelegate(Closed), NewComponent<IReviewResult>(), reviews);
		}

		/// <summary>
		/// Passes the review type key and true to the details popup; what it returns reaches
		/// Closed.
		/// </summary>
		public Result Details()
		{
			return CallChildApplet(Ns + "CaseReviewDetailsPopupApplet", new EventDelegate(Closed), Review.ReviewType.ReviewTypeKey, true);
		}

		/// <summary>
		/// Loads the blank detail page into the empty uccBlank container; the returned command is
		/// not used.
		/// </summary>
		public Result Blank()
		{
			CmdSwapView cmd;
			return SwapView("uccBlank", PagePath + "/CaseReviewDetailBlankPage.ascx", out cmd);
		}

		/// <summary>
		/// GridState values contribute their SelectedKey and the others their string form, joined
		/// by commas; the values ("Welririx.CDR.CodeEnforcement", "InspectionReportDetail", 40)
		/// give the text the details test expects, and no values give an empty string.
		/// </summary>
		public Result Closed(params object[] values)
		{
			Thing.Result = string.Join(",", Array.ConvertAll(values, v => Convert.ToString(v is GridState ? ((GridState)v).SelectedKey : v)));
			return Result.Success;
		}
	}

	public class PopupTestOpenPage : System.Web.UI.Page
	{
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// int.Parse throws when the key is missing or not numeric; Redirect with false does
			// not end the request, so CompleteRequest below skips the rest of the pipeline.
			Response.Redirect(AppletHost.OpenFromStart(typeof(PopupTestCaseReviewViewerApplet).FullName, int.Parse(Request.QueryString["key"])), false);
			Context.ApplicationInstance.CompleteRequest();
		}
	}

	public class PopupFixture : PageHostFixture
	{
		public PopupFixture()
			: base(Pages())
		{
		}

		private static Dictionary<string, string> Pages()
		{
			Dictionary<string, string> pages = new Dictionary<string, string>();
			pages["PopupTestOpen.aspx"] = "<%@ Page Language=\"C#\" Inherits=\"Welririx.CDR.CodeEnforcement.Tests.PopupTestOpenPage\" %>";
			// Both prefixes end partway through an attribute, so the appended text completes it:
			// bt + "Codes\" Method=\"Codes\" />" becomes button btCodes calling Codes, and ucc
			// plus a class name completes the moniker.
			string bt = "<w:Button runat=\"server\" id=\"bt";
			string ucc = "<w:UserControlContainer runat=\"server\" KeyBind=\"Review.ReviewKey\" Moniker=\"Welririx.CDR.CodeEnforcement.";
			pages["PopupTestHost.aspx"] = "<%@ Page Language=\"C#\" Inherits=\"Welririx.UI.Web.Controls.Page\" %><html><body><form id=\"form1\" runat=\"server\">"
				+ "<w:Label id=\"lbResult\" runat=\"server\" Bind=\"Thing.Result\" />" + bt + "Codes\" Method=\"Codes\" />" + bt + "Group\" Method=\"GroupCodes\" />"
				+ bt + "Details\" Method=\"Details\" />" + bt + "Blank\" Method=\"Blank\" />" + ucc + "CaseReviewLogGridApplet\" id=\"uccLog\" />"
				+ ucc + "CaseReviewCodeViolationGridApplet\" id=\"uccViol\" /><w:UserControlContainer id=\"uccBlank\" runat=\"server\" /></form></body></html>";
			return pages;
		}
	}

	public class PopupTests : IClassFixture<PopupFixture>
	{
		/// <summary>
		/// Form field whose value names the control or event a post fires.
		/// </summary>
		private const string Ev = "__hostevent";
		/// <summary>
		/// Posted name of the log grid inside uccLog; its rendered id uses underscores,
		/// uccLog_c_gEventLog, where the name uses $.
		/// </summary>
		private const string Log = "uccLog_c$gEventLog";
		private readonly PageHost m_Host;

		public PopupTests(PopupFixture fixture)
		{
			m_Host = fixture.Host;
		}

		/// <summary>
		/// Fails the test unless the redirect landed on the host page with an applet parameter.
		/// </summary>
		private Browser Open(int reviewKey)
		{
			Browser b = m_Host.NewBrowser();
			b.Get("/PopupTestOpen.aspx?key=" + reviewKey);
			Assert.StartsWith("/PopupTestHost.aspx?applet=", b.CurrentUrl);
			return b;
		}

		/// <summary>
		/// Cuts the body from the grid's table tag to the next closing table tag and returns the
		/// data-key of each row in page order; a missing grid fails the assertion.
		/// </summary>
		private static List<string> Keys(string body, string grid)
		{
			List<string> keys = new List<string>();
			int at = body.IndexOf("<table class=\"grid\" id=\"" + grid + "\"");
			Assert.True(at >= 0, "No grid " + grid);
			string table = body.Substring(at, body.IndexOf("</table>", at) - at);
			foreach (Match m in Regex.Matches(table, "<tr class=\"row\" data-key=\"([^\"]*)\""))
			{
				keys.Add(m.Groups[1].Value);
			}
			return keys;
		}

		/// <summary>
		/// The query must return one integer value.
		/// </summary>
		private int Count(string sql)
		{
			return int.Parse(m_Host.Sql(sql));
		}

		[Fact]
		public void ResultCodesSearchEffectiveOnlyClearAndSelect()
		{
			// Review 3's default list holds effective codes only: PARTIAL is listed and OLDPASS is
			// not.
			Browser b = Open(3);
			PageResponse r = b.PostBack(Ev, "btCodes");
			Assert.StartsWith("/CaseReviewResultCodePopup.aspx?applet=", b.CurrentUrl);
			List<string> codes = Keys(r.Body, "gReviewResult");
			Assert.Contains("PARTIAL", codes);
			Assert.DoesNotContain("OLDPASS", codes);
			// Searching %PASS with the checkbox field posted lists OLDPASS too, in the order
			// shown.
			r = b.PostBack("ebResultCode", "%PASS", "ckEffectiveOnly$on", "1", Ev, "btSearch");
			Assert.Equal(new List<string> { "OLDPASS", "PASS" }, Keys(r.Body, "gReviewResult"));
			// Clear empties the code box even though P% was posted with it.
			r = b.PostBack("ebResultCode", "P%", Ev, "btClear");
			Assert.Contains("id=\"ebResultCode\" name=\"ebResultCode\" value=\"\"", r.Body);
			// The row index is read from the current page, because selection posts an index, not a
			// key.
			int row = Keys(r.Body, "gReviewResult").IndexOf("PASS");
			r = b.PostBack("gReviewResult$on", "1", "gReviewResult$sel", row.ToString(), Ev, "btSelect");
			Assert.StartsWith("/PopupTestHost.aspx", b.CurrentUrl);
			Assert.Equal("PASS", Markup.Span(r.Body, "lbResult"));
		}

		[Fact]
		public void ResultCodesOfAGroupKeepToTheFilterGroupsAndDeleteOnlyUnusedCodes()
		{
			Browser b = Open(4);
			// The group list keeps to these five codes in this order.
			PageResponse r = b.PostBack(Ev, "btGroup");
			Assert.Equal(new List<string> { "PASS", "NOACC", "VIOL", "COMPLY", "REREQ" }, Keys(r.Body, "gReviewResult"));
			// Each delete recomputes the row index from the latest page, since a delete can shift
			// rows; VIOL is in use, so it is refused and still counted once.
			r = b.PostBack("gReviewResult$on", "1", "gReviewResult$del", Keys(r.Body, "gReviewResult").IndexOf("VIOL").ToString(), Ev, "gReviewResult|delete");
			Assert.Contains("The result code cannot be deleted because it is currently in use.", r.Body);
			Assert.Equal(1, Count("SELECT COUNT(*) FROM CASEREVIEWRESULT WHERE CODE = 'VIOL'"));
			r = b.PostBack("gReviewResult$on", "1", "gReviewResult$del", Keys(r.Body, "gReviewResult").IndexOf("NOACC").ToString(), Ev, "gReviewResult|delete");
			Assert.DoesNotContain("msgbox", r.Body);
			Assert.Equal(0, Count("SELECT COUNT(*) FROM CASEREVIEWRESULT WHERE CODE = 'NOACC'"));
		}

		[Fact]
		public void ConditionFormulaIsRefusedForReReviewRequiredAndItsPickFillsTheFormulaCell()
		{
			Browser b = Open(3);
			PageResponse r = b.PostBack(Ev, "btCodes");
			// Saved so the test can check that picking a formula returns to this popup.
			string codes = b.CurrentUrl;
			r = b.PostBack("gReviewResult$on", "1", "gReviewResult$sel", Keys(r.Body, "gReviewResult").IndexOf("REREQ").ToString(), Ev, "btFormula");
			Assert.Contains("Cannot add a ReReview Condition Formula if the Result Action is set to ReReviewIsRequired", r.Body);
			r = b.PostBack("gReviewResult$on", "1", "gReviewResult$sel", Keys(r.Body, "gReviewResult").IndexOf("PASS").ToString(), Ev, "btFormula");
			Assert.StartsWith("/CaseReReviewFrmlaPopup.aspx?applet=", b.CurrentUrl);
			// The formula grid lists keys 2, 3 and 4, so row index 2 deleted below is key 4 and
			// row index 1 selected later is key 3.
			Assert.Equal(new List<string> { "2", "3", "4" }, Keys(r.Body, "CalcGrid"));

			// New opens the event editor of another module; delete removes the handler.
			r = b.PostBack(Ev, "button2");
			// The event editor is called with HTML-encoded quotes around the case class name.
			Assert.Contains("Welririx.EventMaintenance.CodeEventApplet(&quot;Welririx.CDR.CodeEnforcement.Case&quot;", r.Body);
			b.PostBack("CalcGrid$on", "1", "CalcGrid$del", "2", Ev, "button3");
			Assert.Equal(0, Count("SELECT COUNT(*) FROM WEVENTHANDLER WHERE HANDLERKEY = 4"));

			r = b.PostBack("CalcGrid$on", "1", "CalcGrid$sel", "1", Ev, "button1");
			Assert.Equal(codes, b.CurrentUrl);
			// After the pick, the PASS row's last cell holds 3, the key of the selected formula
			// row.
			Assert.Matches("<tr class=\"row\" data-key=\"PASS\">.*?<td>3</td></tr>", r.Body);
		}

		[Fact]
		public void ReviewDetailTypesOfTheCaseTypeSelectReturnsNamespaceClassAndKey()
		{
			Browser b = Open(2);
			PageResponse r = b.PostBack(Ev, "btDetails");
			// Select starts disabled until a row is clicked.
			Assert.Contains("id=\"NavBarSelectButton\" name=\"__hostevent\" value=\"NavBarSelectButton\" disabled=\"disabled\"", r.Body);
			List<string> keys = Keys(r.Body, "ReviewDetailTypeGrid");
			Assert.Equal(new List<string> { "4", "40", "2", "3" }, keys);
			r = b.PostBack("ReviewDetailTypeGrid$on", "1", Ev, "ReviewDetailTypeGrid|row|1");
			Assert.Contains("value=\"NavBarSelectButton\">Select", r.Body);
			// Row 1 is key 40; Closed joins namespace, class and key with commas.
			r = b.PostBack("ReviewDetailTypeGrid$on", "1", "ReviewDetailTypeGrid$sel", "1", Ev, "NavBarSelectButton");
			Assert.Equal("Welririx.CDR.CodeEnforcement,InspectionReportDetail,40", Markup.Span(r.Body, "lbResult"));
			// COMPL's detail type is left out: the user may not add it.
			Assert.Equal(new List<string> { "6" }, Keys(Open(6).PostBack(Ev, "btDetails").Body, "ReviewDetailTypeGrid"));
		}

		[Fact]
		public void ReviewLogAddChangeAndDeleteThroughTheUpdatePage()
		{
			Browser b = Open(2);
			// The host URL is kept to check that saving the log entry returns here.
			string host = b.CurrentUrl;
			PageResponse r = b.Get(host);
			Assert.Equal(new List<string> { "2", "3" }, Keys(r.Body, "uccLog_c_gEventLog"));
			r = b.PostBack(Log + "$on", "1", Ev, Log + "|add");
			Assert.StartsWith("/CaseReviewLogGridUpdate.aspx?applet=CaseReviewLogGridApplet_", b.CurrentUrl);
			// An empty from-date is accepted; the entry is stored with review key 2 and its case
			// key 2.
			r = b.PostBack("ebLogFromDate", "", "ebStartedBy", "MLEE", "HTMLComments1", "Owner phoned.", Ev, "btSave");
			Assert.Equal(host, b.CurrentUrl);
			Assert.Equal(1, Count("SELECT COUNT(*) FROM CECASEEVENTLOG WHERE APCASEREVIEWKEY = 2 AND APCASEKEY = 2 AND EMPLOYEEID = 'MLEE' AND DESCRIPTION = 'Owner phoned.'"));
			List<string> keys = Keys(r.Body, "uccLog_c_gEventLog");
			Assert.Equal(3, keys.Count);

			// Row 0 is log entry 2, which the edit and the delete below both target.
			r = b.PostBack(Log + "$on", "1", Ev, Log + "|row|0");
			Assert.Contains("Review scheduled.", r.Body);
			r = b.PostBack("ebLogFromDate", "2024-02-02", "ebStartedBy", "MLEE", "HTMLComments1", "Review planned.", Ev, "btSave");
			Assert.Equal(1, Count("SELECT COUNT(*) FROM CECASEEVENTLOG WHERE CASEEVENTLOGKEY = 2 AND DESCRIPTION = 'Review planned.'"));

			r = b.PostBack(Log + "$on", "1", Log + "$del", "0", Ev, Log + "|delete");
			Assert.Equal(0, Count("SELECT COUNT(*) FROM CECASEEVENTLOG WHERE CASEEVENTLOGKEY = 2"));
			// Deleting entry 2 leaves two of the three rows.
			Assert.Equal(2, Keys(r.Body, "uccLog_c_gEventLog").Count);
		}

		[Fact]
		public void LogAndCodeViolationRightsComeFromTheOpener()
		{
			Browser b = Open(2);
			// Fetching the host again renders the grids with the rights granted through the
			// opener.
			PageResponse r = b.Get(b.CurrentUrl);
			Assert.Equal(new List<string> { "2", "3", "4" }, Keys(r.Body, "uccViol_c_gReviewCodeViolations"));
			Assert.Contains("value=\"uccViol_c$gReviewCodeViolations|delete\"", r.Body);
			Assert.Contains("value=\"uccLog_c$gEventLog|add\"", r.Body);
			// A post keeps the rights.
			r = b.PostBack(Ev, "btBlank");
			Assert.Contains("value=\"uccViol_c$gReviewCodeViolations|delete\"", r.Body);
			Assert.Contains("value=\"uccLog_c$gEventLog|delete\"", r.Body);

			// On COMPL reviews the log can only be viewed; the code violations' grant covers its rights.
			r = Open(6).Last;
			Assert.Contains("uccLog_c_gEventLog", r.Body);
			Assert.DoesNotContain("uccLog_c$gEventLog|delete", r.Body);
			Assert.DoesNotContain("uccLog_c$gEventLog|add", r.Body);
			Assert.DoesNotContain("uccLog_c$gEventLog$newc0", r.Body);
			Assert.Contains("uccViol_c$gReviewCodeViolations|delete", r.Body);
		}

		[Fact]
		public void PagesNoAppletOpensRenderUnderAnApplet()
		{
			Browser b = Open(2);
			// The host's applet id is reused to render pages that no applet opens directly.
			string id = b.AppletId;
			Assert.Contains("id=\"tbCaseDeleteConfirm\"", b.Get("/CaseReviewDeleteConfirm.aspx?applet=" + id).Body);
			PageResponse r = b.Get("/CaseReviewCodeViolation.aspx?applet=" + id);
			Assert.Contains("id=\"ebCodeViolation\"", r.Body);
			Assert.Contains("id=\"HTMLComments2\"", r.Body);
			// A direct post to the host with btBlank swaps the blank page into uccBlank with no
			// message box.
			r = b.Post("/PopupTestHost.aspx?applet=" + id, Ev, "btBlank");
			Assert.DoesNotContain("msgbox", r.Body);
			Assert.Contains("<div class=\"container\" id=\"uccBlank\"></div>", r.Body);
		}
	}
}
