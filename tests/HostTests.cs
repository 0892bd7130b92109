/*
 * Checks the applet host's rules with small test-only applets and pages, and the review-detail log
 * page. HostFixture writes four extra pages into the hosted web root. HostTestOpenPage hands the
 * moniker query value to AppletHost.OpenFromStart and redirects to the URL it returns, which is
 * how OpenParent reaches the parent applet. The parent keeps a HostTestThing under the ID "Thing"
 * in CompList for its pages to bind to. Its callbacks write into Thing.Result, so a bound label
 * shows what arrived. The overload classes go straight to AppletHost.ChooseMethod and Invoke, with
 * no page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Xunit;
using static Welririx.CDR.CodeEnforcement.Tests.Markup;

namespace Welririx.CDR.CodeEnforcement.Tests
{
	#region Test-only applets, component and pages

	/// <summary>
	/// A component the test pages bind to.
	/// </summary>
	[Serializable]
	public class HostTestThing : Component
	{
		public string Name { get; set; }
		public int Count { get; set; }
		public string Result { get; set; }
	}

	/// <summary>
	/// Parent applet of the host tests: a box bound to Thing.Name, a child, an own modal.
	/// </summary>
	[Serializable]
	public class HostTestParentApplet : ChildVisualApplet
	{
		private HostTestThing Thing
		{
			// The component is looked up on each access, so it is always the instance that the
			// bound controls read and write.
			get { return (HostTestThing)CompList.GetByID("Thing"); }
		}

		protected override Result SetDefaultValues()
		{
			Result res = base.SetDefaultValues();
			// It is registered as "Thing", the first part of every Bind path on the parent page,
			// such as Thing.Name.
			CompList.Add(new HostTestThing(), "Thing");
			return res;
		}

		public override Result InitView()
		{
			return OpenWindow(PagePath + "/HostTestParent.aspx", 600, 400);
		}

		public Result OpenChild()
		{
			// The 7 reaches the child's InitView(int). ChildClosed then receives the values the
			// child passes to CloseView.
			return CallChildApplet("Welririx.CDR.CodeEnforcement.Tests.HostTestChildApplet", new EventDelegate(ChildClosed), 7);
		}

		public Result ChildClosed(params object[] values)
		{
			List<string> parts = new List<string>();
			foreach (object v in values)
			{
				parts.Add(Convert.ToString(v));
			}
			// For the child's CloseView("ok", 7), the values join to "ok,7", so the label shows
			// "child:ok,7".
			Thing.Result = "child:" + string.Join(",", parts.ToArray());
			return Result.Success;
		}

		public Result OpenOwnModal()
		{
			// The modal belongs to this same applet, so its URL carries the parent's applet id.
			return OpenModalWindow(PagePath + "/HostTestModal.aspx", 300, 200, "Own modal");
		}

		public Result ModalOk()
		{
			// The host calls the method named here with the remaining values, so ModalDone("x", 5)
			// sets "modal:x5".
			return CloseModalView("ModalDone", "x", 5);
		}

		public Result ModalDone(string text, int number)
		{
			Thing.Result = "modal:" + text + number;
			return Result.Success;
		}

		public Result CallUnknown()
		{
			// No class has this moniker. The test expects the host to render a message with the
			// moniker and arguments and then return here, so the next line still runs.
			Result res = CallChildApplet("Welririx.Nowhere.OtherModuleApplet", null, 3, "a");
			Thing.Result = "went on";
			return res;
		}
	}

	/// <summary>
	/// Child applet: opened with a number, closes with ("ok", number).
	/// </summary>
	[Serializable]
	public class HostTestChildApplet : ChildVisualApplet
	{
		private int m_Number;

		/// <summary>
		/// The number is kept until Done passes it back through CloseView.
		/// </summary>
		public Result InitView(int number)
		{
			m_Number = number;
			return OpenWindow(PagePath + "/HostTestChild.aspx", 300, 200);
		}

		public Result Done()
		{
			return CloseView("ok", m_Number);
		}
	}

	/// <summary>
	/// Overloads for the InitView choice.
	/// </summary>
	public class HostTestOverloadBase : ChildVisualApplet
	{
		/// <summary>
		/// Records which overload ran, so tests can see the host's choice.
		/// </summary>
		public string Called;

		public override Result InitView(object key)
		{
			Called = "base object";
			return Result.Success;
		}
	}

	public class HostTestOverloads : HostTestOverloadBase
	{
		public Result InitView(int key)
		{
			Called = "int";
			return Result.Success;
		}

		public Result InitView(object[] keys)
		{
			Called = "object[] " + keys.Length;
			return Result.Success;
		}

		public Result InitView(int[] keys)
		{
			Called = "int[]";
			return Result.Success;
		}
	}

	public class HostTestHiding : HostTestOverloadBase
	{
		/// <summary>
		/// Hides the base's virtual InitView(object). Invoke with the int 3 is expected to run this
		/// one, and not the base version.
		/// </summary>
		public new Result InitView(object key)
		{
			Called = "new object";
			return Result.Success;
		}
	}

	/// <summary>
	/// Test start page: opens the applet named by ?moniker= through the host.
	/// </summary>
	public class HostTestOpenPage : System.Web.UI.Page
	{
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Passing false and then calling CompleteRequest ends the request after the redirect
			// without aborting the thread, so the rest of the page is skipped.
			Response.Redirect(AppletHost.OpenFromStart(Request.QueryString["moniker"]), false);
			Context.ApplicationInstance.CompleteRequest();
		}
	}

	#endregion

	/// <summary>
	/// The web application hosted once for the host tests, with the test pages added.
	/// </summary>
	public class HostFixture : PageHostFixture
	{
		/// <summary>
		/// Every test page wraps its controls in a server form, so the host can post their fields
		/// back.
		/// </summary>
		private const string Head = "<!DOCTYPE html><html><head runat=\"server\"><title>t</title></head><body><form id=\"form1\" runat=\"server\">";
		private const string Foot = "</form></body></html>";

		public HostFixture()
			: base(Pages())
		{
		}

		private static Dictionary<string, string> Pages()
		{
			Dictionary<string, string> pages = new Dictionary<string, string>();
			pages["HostTestOpen.aspx"] = "<%@ Page Language=\"C#\" Inherits=\"Welririx.CDR.CodeEnforcement.Tests.HostTestOpenPage\" %>";
			// btSave names no method, so posting it only round-trips the bound values through the
			// component.
			pages["HostTestParent.aspx"] = "<%@ Page Language=\"C#\" Inherits=\"Welririx.UI.Web.Controls.Page\" %>" + Head
				+ "<w:EditBox id=\"ebName\" runat=\"server\" Bind=\"Thing.Name\" />"
				+ "<w:EditBox id=\"ebCount\" runat=\"server\" Bind=\"Thing.Count\" />"
				+ "<w:Label id=\"lbName\" runat=\"server\" Bind=\"Thing.Name\" />"
				+ "<w:Label id=\"lbResult\" runat=\"server\" Bind=\"Thing.Result\" />"
				+ "<w:Button id=\"btChild\" runat=\"server\" Method=\"OpenChild\" />"
				+ "<w:Button id=\"btModal\" runat=\"server\" Method=\"OpenOwnModal\" />"
				+ "<w:Button id=\"btUnknown\" runat=\"server\" Method=\"CallUnknown\" />"
				+ "<w:Button id=\"btSave\" runat=\"server\" />" + Foot;
			pages["HostTestChild.aspx"] = "<%@ Page Language=\"C#\" Inherits=\"Welririx.UI.Web.Controls.Page\" %>" + Head
				+ "<w:Button id=\"btDone\" runat=\"server\" Method=\"Done\" />" + Foot;
			pages["HostTestModal.aspx"] = "<%@ Page Language=\"C#\" Inherits=\"Welririx.UI.Web.Controls.Page\" %>" + Head
				+ "<w:Button id=\"btModalOk\" runat=\"server\" Method=\"ModalOk\" />" + Foot;
			return pages;
		}
	}

	public class HostTests : IClassFixture<HostFixture>
	{
		private const string ParentMoniker = "Welririx.CDR.CodeEnforcement.Tests.HostTestParentApplet";
		private readonly PageHost m_Host;

		public HostTests(HostFixture fixture)
		{
			m_Host = fixture.Host;
		}

		private Browser OpenParent()
		{
			Browser b = m_Host.NewBrowser();
			PageResponse r = b.Get("/HostTestOpen.aspx?moniker=" + ParentMoniker);
			Assert.Equal(200, r.Status);
			// The instance id in the URL begins with the applet class name and an underscore.
			Assert.StartsWith("/HostTestParent.aspx?applet=HostTestParentApplet_", b.CurrentUrl);
			return b;
		}

		#region Host rules

		[Fact]
		public void PostedBoxValueReachesTheBoundComponent()
		{
			Browser b = OpenParent();
			PageResponse r = b.PostBack("ebName", "Hello", "ebCount", "42", "__hostevent", "btSave");
			Assert.Equal(200, r.Status);
			// The label is bound to the same property and is filled from the component.
			Assert.Equal("Hello", Span(r.Body, "lbName"));
			// The count box is bound to an int; the posted text "42" reads back as "42" after
			// passing through the component.
			Assert.Equal("42", Box(r.Body, "ebCount"));
			// A later request still shows the component's value.
			r = b.Get(b.CurrentUrl);
			Assert.Equal("Hello", Span(r.Body, "lbName"));
		}

		[Fact]
		public void ChildValuesReachTheParentsCallback()
		{
			Browser b = OpenParent();
			string parentUrl = b.CurrentUrl;
			b.PostBack("__hostevent", "btChild");
			Assert.StartsWith("/HostTestChild.aspx?applet=HostTestChildApplet_", b.CurrentUrl);
			PageResponse r = b.PostBack("__hostevent", "btDone");
			Assert.Equal(parentUrl, b.CurrentUrl);
			Assert.Equal("child:ok,7", Span(r.Body, "lbResult"));
		}

		[Fact]
		public void OwnModalCloseModalViewCallsTheNamedMethod()
		{
			Browser b = OpenParent();
			string parentUrl = b.CurrentUrl;
			string parentId = b.AppletId;
			b.PostBack("__hostevent", "btModal");
			// The own modal reuses the parent's applet id, unlike a child, which gets its own.
			Assert.StartsWith("/HostTestModal.aspx?applet=" + parentId, b.CurrentUrl);
			PageResponse r = b.PostBack("__hostevent", "btModalOk");
			Assert.Equal(parentUrl, b.CurrentUrl);
			Assert.Equal("modal:x5", Span(r.Body, "lbResult"));
		}

		[Fact]
		public void UnknownMonikerShowsAMessageAndTheCallerGoesOn()
		{
			Browser b = OpenParent();
			string parentUrl = b.CurrentUrl;
			PageResponse r = b.PostBack("__hostevent", "btUnknown");
			Assert.Equal(parentUrl, b.CurrentUrl);
			// The string argument is rendered quoted and HTML-encoded, which is why the quotes
			// appear as &quot;.
			Assert.Contains("Welririx.Nowhere.OtherModuleApplet(3, &quot;a&quot;)", r.Body);
			Assert.Equal("went on", Span(r.Body, "lbResult"));
		}

		[Fact]
		public void InitViewOverloadIsChosenByTheArguments()
		{
			object[] callArgs;
			// ChooseMethod returns the chosen method and, through callArgs, the arguments to pass
			// to it.
			Assert.Equal(typeof(int), AppletHost.ChooseMethod(typeof(HostTestOverloads), "InitView", new object[] { 5 }, out callArgs).GetParameters()[0].ParameterType);
			Assert.Equal(typeof(int[]), AppletHost.ChooseMethod(typeof(HostTestOverloads), "InitView", new object[] { new int[] { 1, 2 } }, out callArgs).GetParameters()[0].ParameterType);
			// Three mixed values fit no single-value overload, so they are packed into one array
			// for InitView(object[]), and callArgs[0] holds all 3.
			MethodInfo m = AppletHost.ChooseMethod(typeof(HostTestOverloads), "InitView", new object[] { 1, true, "x" }, out callArgs);
			Assert.Equal(typeof(object[]), m.GetParameters()[0].ParameterType);
			Assert.Equal(3, ((object[])callArgs[0]).Length);
			// Nothing of the most derived class takes a string: its object[] overload gets the array.
			m = AppletHost.ChooseMethod(typeof(HostTestOverloads), "InitView", new object[] { "text" }, out callArgs);
			Assert.Equal(typeof(object[]), m.GetParameters()[0].ParameterType);
			Assert.Single((object[])callArgs[0]);
			// The base's virtual InitView(object) when the class declares nothing that fits.
			Assert.Equal(typeof(HostTestOverloadBase), AppletHost.ChooseMethod(typeof(HostTestHiding).BaseType, "InitView", new object[] { "text" }, out callArgs).DeclaringType);
			HostTestHiding hiding = new HostTestHiding();
			bool found;
			// Invoke reports through found whether any method was called. Here the hiding
			// InitView(object) takes the int, not the base's virtual one.
			AppletHost.Invoke(hiding, "InitView", new object[] { 3 }, out found);
			Assert.True(found);
			Assert.Equal("new object", hiding.Called);
			// With no arguments, a parameterless InitView is chosen over every keyed overload.
			Assert.Empty(AppletHost.ChooseMethod(typeof(HostTestHiding), "InitView", new object[0], out callArgs).GetParameters());
		}

		[Fact]
		public void StartPageShowsTheAnswerOfAnAppletThatOpensNoWindowAndRefusesANonNumberCaseKey()
		{
			// The viewer job with key 99 opens no window, so its answer ends on the message page.
			PageResponse r = m_Host.Open("viewer", "99", "/Host/Message.aspx").Last;
			Assert.Contains("No data found.", r.Body);
			// The search job needs a numeric case key; the text "abc" makes the start page answer
			// with a message.
			r = m_Host.Open("search", "abc", "/Default.aspx").Last;
			Assert.Contains("is not a number", r.Body);
		}

		#endregion

		#region A review detail's log

		[Fact]
		public void DetailLogWithANonNumberKeyShowsTheErrorBox()
		{
			Browser b = m_Host.NewBrowser();
			// Posting job and key to the start page is what Open does, but without its landing
			// check.
			PageResponse r = b.Post("/Default.aspx", "job", "detaillog", "key", "abc");
			Assert.Equal("/Host/Message.aspx", b.CurrentUrl);
			Assert.True(r.Body.Contains("msgbox"), r.Body);
			Assert.Contains("<div class=\"msgbox error\"", r.Body);
			// The number parsing error text appears inside the error box.
			Assert.Contains("Input string was not in a correct format", r.Body);
		}

		[Fact]
		public void DetailLogWithAKeyOfNoDetailShowsAnEmptyPageWithoutLogs()
		{
			Browser b = m_Host.NewBrowser();
			// An unknown detail key still opens the page, with an empty description, no log rows
			// and no message box.
			PageResponse r = b.Post("/Default.aspx", "job", "detaillog", "key", "987654");
			Assert.StartsWith("/CaseReviewDetailLog.aspx?applet=CaseReviewDetailLogApplet_", b.CurrentUrl);
			Assert.Equal(200, r.Status);
			Assert.Equal("", Box(r.Body, "ebDescription"));
			Assert.Contains("<div class=\"norows\">No rows.</div>", r.Body);
			Assert.DoesNotContain("msgbox", r.Body);
		}

		[Fact]
		public void DetailLogShowsTheDetailAndItsLogRows()
		{
			// This picks the detail with the most log rows, breaking ties by the lowest key, so
			// the row count below covers as many rows as the seed has.
			string key = m_Host.Sql("SELECT REVIEWDETAILKEY FROM CEREVIEWDETAILLOG GROUP BY REVIEWDETAILKEY ORDER BY COUNT(*) DESC, REVIEWDETAILKEY LIMIT 1");
			// Sql returns null when the query yields no row.
			Assert.True(key != null, "The seed has no review detail with log entries.");
			string description = m_Host.Sql("SELECT t.DESCRIPTION FROM CEREVIEWDETAIL d JOIN CEREVIEWDETAILTYPE t ON t.APCASEREVDTLTYPEKEY = d.APCASEREVDTLTYPEKEY WHERE d.REVIEWDETAILKEY = " + key);
			int count = int.Parse(m_Host.Sql("SELECT COUNT(*) FROM CEREVIEWDETAILLOG WHERE REVIEWDETAILKEY = " + key));
			string firstLog = m_Host.Sql("SELECT DESCRIPTION FROM CEREVIEWDETAILLOG WHERE REVIEWDETAILKEY = " + key + " ORDER BY DETAILLOGKEY LIMIT 1");

			Browser b = m_Host.NewBrowser();
			PageResponse r = b.Post("/Default.aspx", "job", "detaillog", "key", key);
			Assert.StartsWith("/CaseReviewDetailLog.aspx?applet=CaseReviewDetailLogApplet_", b.CurrentUrl);
			Assert.DoesNotContain("msgbox", r.Body);
			Assert.Equal(description, Box(r.Body, "ebDescription"));
			// Each log row renders as one table row, so the counts must agree.
			Assert.Equal(count, Regex.Matches(r.Body, "<tr class=\"row\"").Count);
			// The log text is encoded before searching, because the page renders it HTML-encoded.
			Assert.Contains(System.Web.HttpUtility.HtmlEncode(firstLog), r.Body);

			// Close goes back to the start page.
			b.PostBack("__hostevent", "button1");
			// Close returns to the start page.
			Assert.Equal("/Default.aspx", b.CurrentUrl);
		}

		#endregion
	}
}
