// Stand-in of the platform (the host's own pages), not the platform: the message page, the
// to-do page and the search page that src/Host/*.aspx inherit.
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.Search;
using Welririx.UI.Web.Controls;
using WebPage = Welririx.UI.Web.Controls.Page;

namespace Welririx.UI.Web.Host
{
	/// <summary>
	/// Shows the pending message boxes and a link back to the start page.
	/// </summary>
	public class MessagePage : WebPage
	{
		protected internal override bool IsStandalone
		{
			get { return true; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Control host = (Control)Form ?? this;
			string html = "<h1 class=\"title\">Message</h1>"
				+ PageFlow.MessageBoxHtml(AppletHost.TakeMessages())
				+ "<p><a id=\"BackHome\" href=\"" + ResolveUrl(AppletHost.HomePage) + "\">Back to the start page</a></p>";
			host.Controls.Add(new LiteralControl(html));
		}
	}

	/// <summary>
	/// The to-do page of an IToDoList applet: a grid the applet fills and one button per action
	/// the applet offers; an action calls its method with the grid id.
	/// </summary>
	public class ToDoPage : WebPage
	{
		/// <summary>
		/// The id of the to-do grid.
		/// </summary>
		public const string GridId = "gToDoList";

		/// <summary>
		/// The id of the box whose employee the list shows (the signed-in one at first); its
		/// Reload button calls the applet's ReloadReview.
		/// </summary>
		public const string ReviewerId = "ebReviewer";

		private Grid m_Grid;

		protected internal override void HostPrepare(VisualApplet applet)
		{
			IToDoList todo = applet as IToDoList;
			Control host = (Control)Form ?? this;
			m_Grid = new Grid();
			m_Grid.ID = GridId;
			// The grid is made anew on each request: it keeps the key column the applet gave it.
			GridState kept = applet.VContext.ControlValues[GridId] as GridState;
			if (kept != null)
			{
				m_Grid.KeyColumn = kept.KeyColumn;
			}
			host.Controls.Add(new LiteralControl("<h1 class=\"title\">To-do list</h1>"));
			EditBox reviewer = new EditBox();
			reviewer.ID = ReviewerId;
			reviewer.Caption = "Reviewer";
			host.Controls.Add(reviewer);
			Welririx.UI.Web.Controls.Button reload = new Welririx.UI.Web.Controls.Button();
			reload.ID = "btReload";
			reload.Text = "Reload";
			reload.Method = "ReloadReview";
			host.Controls.Add(reload);
			host.Controls.Add(m_Grid);
			if (todo == null)
			{
				return;
			}
			MenuCommandCollection commands = new MenuCommandCollection();
			todo.PopulateToDoListActionCommands(commands);
			System.Text.StringBuilder sb = new System.Text.StringBuilder("<div class=\"navbar\" id=\"ToDoActions\">");
			foreach (MenuCommand mc in commands)
			{
				sb.Append("<button type=\"submit\" class=\"button\" name=\"" + AppletHost.EventField + "\" value=\""
					+ HttpUtility.HtmlAttributeEncode("todo|" + mc.Method) + "\">" + HttpUtility.HtmlEncode(mc.Text) + "</button> ");
			}
			sb.Append("<a href=\"" + ResolveUrl(AppletHost.HomePage) + "\">Start page</a></div>");
			host.Controls.Add(new LiteralControl(sb.ToString()));
		}

		protected internal override void HostFirstLoad(VisualApplet applet)
		{
			IToDoList todo = applet as IToDoList;
			if (todo == null)
			{
				return;
			}
			if (!applet.VContext.ControlValues.ContainsKey(ReviewerId))
			{
				applet.VContext.ControlValues[ReviewerId] = applet.CurrentUser.Employee.EmployeeID;
			}
			Result res = todo.SetToDoListGridId(m_Grid.ClientID);
			res += todo.InitializeToDoListGrid(m_Grid, applet.CurrentUser, new StringDictionary());
			if (res.HasFailed && res.Description.Length > 0)
			{
				applet.OpenMessageBox(res.Description, CmdShowMessageBox.MessageBoxType.Error);
			}
		}

		protected internal override bool HostEvent(VisualApplet applet, string eventValue)
		{
			if (!eventValue.StartsWith("todo|"))
			{
				return false;
			}
			string method = eventValue.Substring(5);
			applet.VContext.SourceID = m_Grid.ClientID;
			PageFlow.Call(applet, method, new object[] { m_Grid.ClientID });
			return true;
		}
	}

	/// <summary>
	/// The search page of a SearchApplet: its criteria control (which holds the result grid, else
	/// the page's own grid) and, when the control has none, a Search button calling PerformSearch.
	/// </summary>
	public class SearchPage : WebPage
	{
		/// <summary>
		/// The id of the page's own result grid, used when the criteria control has none.
		/// </summary>
		public const string GridId = "gSearchResults";

		protected internal override void HostPrepare(VisualApplet applet)
		{
			Control host = (Control)Form ?? this;
			host.Controls.Add(new LiteralControl("<h1 class=\"title\">Search</h1>"));
			UserControlContainer criteria = new UserControlContainer();
			criteria.ID = "uccCriteria";
			host.Controls.Add(criteria);
			string url = applet.GetStateValue(SearchApplet.SearchControlState) as string;
			Grid grid = null;
			if (!string.IsNullOrEmpty(url))
			{
				PageFlow.LoadInto(applet, criteria, url);
				grid = FirstGrid(criteria);
			}
			if (!HasSearchButton(criteria))
			{
				NavigationBar bar = new NavigationBar();
				bar.ID = "nbSearch";
				Welririx.UI.Web.Controls.Button search = new Welririx.UI.Web.Controls.Button();
				search.ID = "btSearch";
				search.Text = "Search";
				search.Method = "PerformSearch";
				bar.Controls.Add(search);
				host.Controls.Add(bar);
			}
			if (grid == null)
			{
				grid = new Grid();
				grid.ID = GridId;
				host.Controls.Add(grid);
			}
			grid.SyncState();
			applet.VContext.ControlValues[SearchApplet.EditBoxGridName] = grid.ClientID;
			host.Controls.Add(new LiteralControl("<p><a href=\"" + ResolveUrl(AppletHost.HomePage) + "\">Start page</a></p>"));
		}

		protected internal override void HostFirstLoad(VisualApplet applet)
		{
			SearchApplet search = applet as SearchApplet;
			object onLoad = applet.GetStateValue(SearchApplet.SearchOnLoadState);
			if (search != null && onLoad is bool && (bool)onLoad)
			{
				Result res = search.PerformSearch();
				if (res.HasFailed)
				{
					applet.OpenMessageBox(res.Description, CmdShowMessageBox.MessageBoxType.Error);
				}
			}
		}

		private static bool HasSearchButton(Control root)
		{
			foreach (Control c in root.Controls)
			{
				Welririx.UI.Web.Controls.Button b = c as Welririx.UI.Web.Controls.Button;
				if ((b != null && b.Method == "PerformSearch") || HasSearchButton(c))
				{
					return true;
				}
			}
			return false;
		}

		private static Grid FirstGrid(Control root)
		{
			foreach (Control c in root.Controls)
			{
				Grid g = c as Grid ?? FirstGrid(c);
				if (g != null)
				{
					return g;
				}
			}
			return null;
		}
	}
}
