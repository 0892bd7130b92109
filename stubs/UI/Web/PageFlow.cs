// Stand-in of the platform (Welririx.UI.Web page flow), not the platform: what happens on each
// request to an applet's page.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using WebPage = Welririx.UI.Web.Controls.Page;

namespace Welririx.UI.Web
{
	/// <summary>
	/// The request flow of an applet's page: find the applet, restore loaded contents and contained
	/// applets, post values, call the clicked control's method, first-load, redirect or bind, apply
	/// commands and show messages.
	/// </summary>
	public static class PageFlow
	{
		#region Request flow

		/// <summary>
		/// Runs the host flow for the page (called from the page's OnLoad).
		/// </summary>
		public static void Process(WebPage page)
		{
			if (page.IsStandalone)
			{
				return;
			}
			string id = page.Request.QueryString[AppletHost.AppletQueryKey];
			VisualApplet applet = AppletHost.Find(id);
			if (applet == null)
			{
				AppletHost.AddMessage("The window " + (id ?? "") + " is not open (it was closed or the session ended).", CmdShowMessageBox.MessageBoxType.Warning);
				Redirect(page, AppletHost.MessagePage);
				return;
			}
			page.HostApplet = applet;
			AppletHost.RequestState state = AppletHost.BeginRequest();
			try
			{
				Wake(applet, page);
				foreach (Command c in applet.HostTakePendingCommands())
				{
					page.Commands.Add(c);
				}
				page.HostPrepare(applet);
				RestoreContents(page);
				page.HostTracking = true;
				bool isPost = page.Request.HttpMethod == "POST";
				List<VisualApplet> contained = EnsureContained(page);
				if (isPost)
				{
					FirstLoadNew(contained);
					PostValues(page);
					RunEvent(page, page.Request.Form[AppletHost.EventField]);
					FirstLoadNew(EnsureContained(page));
				}
				else
				{
					SeedCheckBoxes(page);
					// A window that comes back from a child or a dialog is not loaded again.
					if (applet.HostShown.Add(page.AppRelativeVirtualPath))
					{
						Guard(applet, delegate { return applet.HostInitialLoad(); });
						page.HostFirstLoad(applet);
					}
					contained.AddRange(EnsureContained(page));
					FirstLoadNew(contained);
					FirstLoadNew(EnsureContained(page));
				}
				if (state.WindowChanged)
				{
					string target = state.NextWindow == null
						? (AppletHost.PeekMessages().Count > 0 ? AppletHost.MessagePage : AppletHost.HomePage)
						: AppletHost.UrlOf(state.NextWindow);
					if (!IsCurrentPage(page, target))
					{
						// A dialog closed back to its applet's window: what it queued goes there.
						if (state.NextWindow == applet && !applet.HostClosed && applet.CurrentWindowUrl != page.AppRelativeVirtualPath)
						{
							applet.HostKeepCommands(page.Commands);
						}
						Redirect(page, target);
						return;
					}
				}
				Show(page, isPost);
				int applied = page.Commands.Count;
				if (LoadShownTabs(page))
				{
					for (int i = 0; i < applied; i++)
					{
						page.Commands.RemoveAt(0);
					}
					Show(page, isPost);
				}
				ShowHeaderAndMessages(page, applet);
			}
			finally
			{
				page.HostTracking = false;
				AppletHost.EndRequest();
			}
		}

		/// <summary>
		/// Clears the live page from the applets of the request once the page is done.
		/// </summary>
		public static void Release(WebPage page)
		{
			VisualApplet applet = page.HostApplet;
			if (applet == null)
			{
				return;
			}
			foreach (VisualApplet a in AppletsOf(page))
			{
				if (a.VContext != null && a.VContext.Page == page)
				{
					a.VContext.Page = null;
				}
			}
		}

		/// <summary>
		/// Applies the queued commands and binds the controls.
		/// </summary>
		private static void Show(WebPage page, bool isPost)
		{
			ApplyCommands(page, true);
			BindControls(page, !isPost);
			foreach (VisualApplet a in AppletsOf(page))
			{
				a.PerformToWindow = true;
			}
			ApplyCommands(page, false);
		}

		/// <summary>
		/// Loads, as a click would, the tab each pane shows when it has no content yet (its tabs
		/// before it hidden); true when one was loaded.
		/// </summary>
		private static bool LoadShownTabs(WebPage page)
		{
			List<TabPage> empty = new List<TabPage>();
			Walk(page, delegate(Control c)
			{
				TabPage shown = c is TabPane ? ((TabPane)c).ShownTab() : null;
				if (shown != null && !string.IsNullOrEmpty(shown.Method) && !IsLoaded(shown))
				{
					empty.Add(shown);
				}
			});
			foreach (TabPage tab in empty)
			{
				RunEvent(page, tab.UniqueID);
				FirstLoadNew(EnsureContained(page));
			}
			return empty.Count > 0;
		}

		private static bool IsLoaded(Control container)
		{
			return container.Controls.Count == 1 && container.Controls[0].ID == container.ID + "_c";
		}

		private static void Wake(VisualApplet applet, WebPage page)
		{
			AppletHost.Activate(applet);
			applet.VContext.Page = page;
			applet.VContext.SourceID = null;
		}

		private static bool IsCurrentPage(WebPage page, string target)
		{
			string current = page.AppRelativeVirtualPath + "?" + AppletHost.AppletQueryKey + "=" + HttpUtility.UrlEncode(page.HostApplet.AppletID);
			return string.Equals(current, target, StringComparison.OrdinalIgnoreCase);
		}

		private static void Redirect(WebPage page, string url)
		{
			page.HostRedirectUrl = url;
			page.Response.Redirect(url, false);
			HttpContext.Current.ApplicationInstance.CompleteRequest();
		}

		/// <summary>
		/// Runs an applet call; an exception goes to the error box.
		/// </summary>
		private static Result Guard(VisualApplet applet, Func<Result> call)
		{
			try
			{
				return call() ?? Result.Success;
			}
			catch (Exception e)
			{
				Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				applet.OpenErrorBox(inner);
				return new Result(7300080, ResultSeverity.Error, inner.Message, inner);
			}
		}

		#endregion

		#region Owners, lookups

		private static string Key(System.Web.UI.Page page, Control c)
		{
			return page.AppRelativeVirtualPath + "|" + c.ClientID;
		}

		/// <summary>
		/// The applet a control belongs to: the contained applet of the nearest container, the
		/// applet a tab page names, else the page's applet.
		/// </summary>
		public static VisualApplet OwnerOf(Control control)
		{
			WebPage page = control.Page as WebPage;
			VisualApplet pageApplet = page == null ? null : page.HostApplet;
			if (pageApplet == null)
			{
				return null;
			}
			for (Control c = control.Parent; c != null && c != page; c = c.Parent)
			{
				if (c is UserControlContainer)
				{
					string id;
					if (pageApplet.HostContained.TryGetValue(Key(page, c), out id))
					{
						VisualApplet a = AppletHost.Find(id);
						if (a != null)
						{
							return a;
						}
					}
				}
				TabPage tab = c as TabPage;
				if (tab != null && !string.IsNullOrEmpty(tab.AppletId))
				{
					VisualApplet a = AppletHost.Find(tab.AppletId);
					if (a != null)
					{
						return a;
					}
				}
			}
			return pageApplet;
		}

		/// <summary>
		/// The page's applet and its contained applets.
		/// </summary>
		private static List<VisualApplet> AppletsOf(WebPage page)
		{
			List<VisualApplet> list = new List<VisualApplet>();
			if (page.HostApplet == null)
			{
				return list;
			}
			list.Add(page.HostApplet);
			foreach (KeyValuePair<string, string> p in page.HostApplet.HostContained)
			{
				VisualApplet a = AppletHost.Find(p.Value);
				if (a != null && !list.Contains(a))
				{
					list.Add(a);
				}
			}
			return list;
		}

		/// <summary>
		/// The state of the grid in its owner's ControlValues (made and kept there when missing).
		/// </summary>
		public static GridState GridStateOf(Grid grid)
		{
			if (grid.Page == null)
			{
				return null;
			}
			VisualApplet owner = OwnerOf(grid);
			if (owner == null)
			{
				return null;
			}
			string key = grid.ClientID;
			GridState gs = owner.VContext.ControlValues[key] as GridState;
			if (gs == null)
			{
				gs = new GridState(key);
				owner.VContext.ControlValues[key] = gs;
			}
			return gs;
		}

		/// <summary>
		/// The control whose ID, ClientID or UniqueID is the id, searched depth-first below root.
		/// </summary>
		public static Control FindRecursive(Control root, string id)
		{
			if (root == null || string.IsNullOrEmpty(id))
			{
				return null;
			}
			foreach (Control c in root.Controls)
			{
				if (c.ID != null && (c.ID == id || c.ClientID == id || c.UniqueID == id))
				{
					return c;
				}
			}
			foreach (Control c in root.Controls)
			{
				Control found = FindRecursive(c, id);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>
		/// The control with the ClientID (or UniqueID) on the page.
		/// </summary>
		public static Control FindByClientId(Control root, string clientId)
		{
			if (root == null || clientId == null)
			{
				return null;
			}
			foreach (Control c in root.Controls)
			{
				if (c.ID != null && (c.ClientID == clientId || c.UniqueID == clientId))
				{
					return c;
				}
				Control found = FindByClientId(c, clientId);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private static void Walk(Control root, Action<Control> action)
		{
			List<Control> children = new List<Control>();
			foreach (Control c in root.Controls)
			{
				children.Add(c);
			}
			foreach (Control c in children)
			{
				action(c);
				Walk(c, action);
			}
		}

		#endregion

		#region Contents, tabs and contained applets

		/// <summary>
		/// Loads the user control into the container (replacing its content) and records it so
		/// that later requests load it again.
		/// </summary>
		public static Result LoadInto(VisualApplet applet, Control container, string url)
		{
			Result res = Result.Success;
			WebPage page = container.Page as WebPage;
			if (page == null || page.HostApplet == null)
			{
				return new Result(7300090, ResultSeverity.Error, "No page to load " + url + " into.");
			}
			Control uc;
			try
			{
				uc = page.LoadControl(AppletHost.NormalizeUrl(url));
			}
			catch (HttpException e)
			{
				AppletHost.AddMessage("The view " + url + " could not be loaded: " + e.Message, CmdShowMessageBox.MessageBoxType.Error);
				return new Result(7300094, ResultSeverity.Error, e.Message, e);
			}
			uc.ID = container.ID + "_c";
			container.Controls.Clear();
			container.Controls.Add(uc);
			page.HostApplet.HostContents[Key(page, container)] = AppletHost.NormalizeUrl(url);
			if (applet != null && applet != page.HostApplet && container.ClientID == applet.HostContainerId)
			{
				applet.HostDecorPrefix = uc.ClientID + "_";
			}
			return res;
		}

		/// <summary>
		/// Loads a user control into a tab page; the tab's applet's InitialLoad(tab id) follows.
		/// </summary>
		public static Result LoadContent(TabPage tab, string url)
		{
			Result res = Result.Success;
			WebPage page = tab.Page as WebPage;
			if (page == null)
			{
				return new Result(7300091, ResultSeverity.Error, "The tab " + tab.ID + " is on no page.");
			}
			VisualApplet owner = (!string.IsNullOrEmpty(tab.AppletId) ? AppletHost.Find(tab.AppletId) : null) ?? OwnerOf(tab);
			res = LoadInto(owner, tab, url);
			if (res.IsSuccess && owner != null)
			{
				res += Guard(owner, delegate { return owner.HostInitialLoad(tab.ID); });
			}
			return res;
		}

		/// <summary>
		/// Loads the user control into the tab of the pane, makes it current, and calls the
		/// applet's InitialLoad(tab id).
		/// </summary>
		public static Result FillTab(VisualApplet applet, string paneId, string tabId, string url)
		{
			Result res = Result.Success;
			TabPane pane = applet.FindControl(paneId) as TabPane;
			TabPage tab = pane == null ? null : FindRecursive(pane, tabId) as TabPage;
			if (tab == null)
			{
				return new Result(7300092, ResultSeverity.Error, "No tab " + tabId + " in " + paneId + " on the page.");
			}
			res = LoadInto(applet, tab, url);
			if (res.IsSuccess)
			{
				tab.Visible = true;
				res += SetCurrentTab(applet, pane.ClientID, tab.ID);
				res += Guard(applet, delegate { return applet.HostInitialLoad(tab.ID); });
			}
			return res;
		}

		/// <summary>
		/// Makes the tab the current one of the pane, now and on later requests.
		/// </summary>
		public static Result SetCurrentTab(VisualApplet applet, string paneId, string tabId)
		{
			Result res = Result.Success;
			TabPane pane = applet.FindControl(paneId) as TabPane;
			WebPage page = pane == null ? null : pane.Page as WebPage;
			if (pane == null || page == null || page.HostApplet == null)
			{
				return new Result(7300093, ResultSeverity.Error, "No tab pane " + paneId + " on the page.");
			}
			TabPage tab = FindRecursive(pane, tabId) as TabPage;
			string tid = tab == null ? tabId : tab.ID;
			pane.CurrentTab = tid;
			page.HostApplet.HostCurrentTabs[Key(page, pane)] = tid;
			return res;
		}

		/// <summary>
		/// Loads again the user controls recorded for the page's containers and sets the panes'
		/// current tabs.
		/// </summary>
		private static void RestoreContents(WebPage page)
		{
			VisualApplet applet = page.HostApplet;
			// Each pass loads every container still missing its content; content loaded in one pass
			// may hold containers of its own for the next.
			for (int pass = 0; pass < 10; pass++)
			{
				List<Control> missing = new List<Control>();
				Walk(page, delegate(Control c)
				{
					if (c.ID != null && applet.HostContents.ContainsKey(Key(page, c)) && !IsLoaded(c))
					{
						missing.Add(c);
					}
				});
				if (missing.Count == 0)
				{
					break;
				}
				foreach (Control c in missing)
				{
					VisualApplet owner = OwnerOf(c);
					string containedId;
					if (c is UserControlContainer && applet.HostContained.TryGetValue(Key(page, c), out containedId))
					{
						owner = AppletHost.Find(containedId) ?? owner;
					}
					if (LoadInto(owner, c, applet.HostContents[Key(page, c)]).HasFailed)
					{
						applet.HostContents.Remove(Key(page, c));
					}
				}
			}
			Walk(page, delegate(Control c)
			{
				TabPane pane = c as TabPane;
				string tab;
				if (pane != null && applet.HostCurrentTabs.TryGetValue(Key(page, pane), out tab))
				{
					pane.CurrentTab = tab;
				}
			});
			// What the applets set on the window's controls stays so on later requests.
			string prefix = page.AppRelativeVirtualPath + "|";
			foreach (KeyValuePair<string, object> setting in applet.HostSettings)
			{
				int bar = setting.Key.LastIndexOf('|');
				Control c = setting.Key.StartsWith(prefix) ? FindByClientId(page, setting.Key.Substring(prefix.Length, bar - prefix.Length)) : null;
				if (c != null)
				{
					SetAttribute(c, setting.Key.Substring(bar + 1), setting.Value);
				}
			}
		}

		/// <summary>
		/// Wakes the contained applets of the page's containers, creating (InitViewEx) the ones
		/// not there yet; answers the new ones.
		/// </summary>
		private static List<VisualApplet> EnsureContained(WebPage page)
		{
			VisualApplet applet = page.HostApplet;
			List<VisualApplet> created = new List<VisualApplet>();
			List<UserControlContainer> containers = new List<UserControlContainer>();
			Walk(page, delegate(Control c)
			{
				UserControlContainer ucc = c as UserControlContainer;
				if (ucc != null && !string.IsNullOrEmpty(ucc.Moniker))
				{
					containers.Add(ucc);
				}
			});
			foreach (UserControlContainer ucc in containers)
			{
				string key = Key(page, ucc);
				string id;
				VisualApplet child = applet.HostContained.TryGetValue(key, out id) ? AppletHost.Find(id) : null;
				if (id == "")
				{
					// Its moniker was already found to be outside the module.
					continue;
				}
				if (child != null)
				{
					if (child.VContext.Page != page)
					{
						Wake(child, page);
						child.HostContainerId = ucc.ClientID;
					}
					continue;
				}
				VisualApplet owner = OwnerOf(ucc);
				ContainedVisualApplet created1 = AppletHost.Create(ucc.Moniker, owner, null) as ContainedVisualApplet;
				if (created1 == null)
				{
					AppletHost.AddMessage("The applet " + AppletHost.DescribeCall(ucc.Moniker, new object[0]) + " is not part of this module.", CmdShowMessageBox.MessageBoxType.Warning);
					applet.HostContained[key] = "";
					continue;
				}
				applet.HostContained[key] = created1.AppletID;
				Wake(created1, page);
				created1.HostContainerId = ucc.ClientID;
				object containedKey = ContainedKey(owner, ucc);
				Guard(created1, delegate { return created1.InitViewEx(containedKey, ucc); });
				created.Add(created1);
			}
			return created;
		}

		private static object ContainedKey(VisualApplet owner, UserControlContainer ucc)
		{
			if (!string.IsNullOrEmpty(ucc.KeyBind))
			{
				return Binder.GetValue(owner, ucc.KeyBind);
			}
			object key = owner.GetStateValue(InfoViewerApplet.InitValState);
			object[] arr = key as object[];
			return arr != null && arr.Length == 1 ? arr[0] : key;
		}

		private static void FirstLoadNew(List<VisualApplet> created)
		{
			foreach (VisualApplet c in created)
			{
				VisualApplet child = c;
				Guard(child, delegate { return child.HostInitialLoad(); });
			}
		}

		#endregion

		#region Posted values and events

		/// <summary>
		/// Copies posted values into the owners' ControlValues (and the page applet's) by ClientID,
		/// and into the bound component properties.
		/// </summary>
		private static void PostValues(WebPage page)
		{
			VisualApplet pageApplet = page.HostApplet;
			Walk(page, delegate(Control c)
			{
				IPostingControl pc = c as IPostingControl;
				if (pc == null || c.ID == null)
				{
					return;
				}
				object value;
				if (!pc.ReadPost(page.Request, out value))
				{
					return;
				}
				VisualApplet owner = OwnerOf(c);
				owner.VContext.ControlValues[c.ClientID] = value;
				if (owner != pageApplet)
				{
					pageApplet.VContext.ControlValues[c.ClientID] = value;
				}
				PostEditorRecord(owner, c.ClientID, value as GridState);
				BoundControl bc = c as BoundControl;
				if (bc != null && !string.IsNullOrEmpty(bc.Bind) && owner.PerformToWindow && Binder.CanResolve(owner, bc.Bind))
				{
					bc.HostKeepPosted = !Binder.SetValue(owner, bc.Bind, value);
				}
			});
		}

		/// <summary>
		/// Posts the editor record of a grid (its first selected row) cell by cell, as text under
		/// "gridClientID!column", the column named by its bind (or its id when it has none).
		/// </summary>
		private static void PostEditorRecord(VisualApplet owner, string gridId, GridState gs)
		{
			if (gs == null)
			{
				return;
			}
			foreach (object key in new ArrayList(owner.VContext.ControlValues.Keys))
			{
				if (key.ToString().StartsWith(gridId + "!"))
				{
					owner.VContext.ControlValues.Remove(key);
				}
			}
			if (gs.SelectedRows.Count == 0)
			{
				return;
			}
			foreach (GridState.GridCell cell in gs.SelectedRows[0].Cells)
			{
				string name = string.IsNullOrEmpty(cell.Column.Bind) ? cell.Column.ID : cell.Column.Bind;
				owner.VContext.ControlValues[gridId + "!" + name] = Binder.ToDisplay(cell.Value);
			}
		}

		/// <summary>
		/// Before the first load, an unbound check box that has no value yet takes the one of its
		/// markup, so the applet reads a tick it did not set as the page shows it.
		/// </summary>
		private static void SeedCheckBoxes(WebPage page)
		{
			Walk(page, delegate(Control c)
			{
				Welririx.UI.Web.Controls.CheckBox cb = c as Welririx.UI.Web.Controls.CheckBox;
				VisualApplet owner = cb == null || cb.ID == null || !string.IsNullOrEmpty(cb.Bind) ? null : OwnerOf(cb);
				if (owner != null && !owner.VContext.ControlValues.ContainsKey(cb.ClientID))
				{
					owner.VContext.ControlValues[cb.ClientID] = cb.Checked;
				}
			});
		}

		/// <summary>
		/// Calls the method the clicked control names: a button's Method, a tab's Method with the
		/// tab page id, a grid's row action with the row key, zoom, add and delete.
		/// </summary>
		private static void RunEvent(WebPage page, string eventValue)
		{
			if (string.IsNullOrEmpty(eventValue))
			{
				return;
			}
			VisualApplet pageApplet = page.HostApplet;
			if (page.HostEvent(pageApplet, eventValue))
			{
				return;
			}
			string[] parts = eventValue.Split('|');
			Control source = FindByClientId(page, parts[0]);
			if (source == null)
			{
				return;
			}
			Grid grid = source as Grid;
			if (grid != null && parts.Length > 1)
			{
				RunGridEvent(grid, parts);
				return;
			}
			TabPage tab = source as TabPage;
			if (tab != null)
			{
				TabPane pane = tab.Parent as TabPane;
				VisualApplet owner = (!string.IsNullOrEmpty(tab.AppletId) ? AppletHost.Find(tab.AppletId) : null) ?? OwnerOf(tab);
				AppletHost.Activate(owner);
				if (pane != null)
				{
					owner.VContext.SourceID = pane.ClientID;
					pane.CurrentTab = tab.ID;
					pageApplet.HostCurrentTabs[Key(page, pane)] = tab.ID;
				}
				// A tab whose content is loaded already (the first tab, loaded by InitialLoad) just
				// becomes current when its applet has no method of that name.
				object[] tabArgs;
				if (!string.IsNullOrEmpty(tab.Method) && (!IsLoaded(tab) || AppletHost.ChooseMethod(owner.GetType(), tab.Method, new object[] { tab.ID }, out tabArgs) != null))
				{
					Call(owner, tab.Method, new object[] { tab.ID });
				}
				return;
			}
			BoundControl bc = source as BoundControl;
			if (bc != null && !string.IsNullOrEmpty(bc.Method))
			{
				VisualApplet owner = OwnerOf(bc);
				owner.VContext.SourceID = bc.ClientID;
				InfoViewerApplet viewer = owner as InfoViewerApplet;
				if (viewer != null && (bc.Method == "InfoNextButtonClicked" || bc.Method == "InfoPreviousButtonClicked"))
				{
					bool next = bc.Method == "InfoNextButtonClicked";
					object key = null;
					Guard(owner, delegate { key = viewer.GetNeighbourKey(next); return Result.Success; });
					if (key == null)
					{
						owner.OpenMessageBox(next ? "There is no next record." : "There is no previous record.");
					}
					else
					{
						Call(owner, bc.Method, new object[] { key, false });
					}
					return;
				}
				if (viewer != null && bc.Method == "InfoEditButtonClicked")
				{
					Call(owner, bc.Method, new object[] { bc.ID });
					return;
				}
				Call(owner, bc.Method, new object[0]);
			}
		}

		private static void RunGridEvent(Grid grid, string[] parts)
		{
			VisualApplet owner = OwnerOf(grid);
			owner.VContext.SourceID = grid.ClientID;
			grid.SyncState();
			GridState gs = grid.State;
			string action = parts[1];
			int row = parts.Length > 2 ? ParseInt(parts[2]) : -1;
			if (action == "row" && row >= 0 && row < gs.Rows.Count && !string.IsNullOrEmpty(grid.Method))
			{
				gs.SelectRow(gs.Rows[row]);
				Call(owner, grid.Method, new object[] { gs.Rows[row].Key });
			}
			else if (action == "zoom" && row >= 0 && row < gs.Rows.Count && parts.Length > 3)
			{
				int col = ParseInt(parts[3]);
				if (col >= 0 && col < gs.Columns.Count && !string.IsNullOrEmpty(gs.Columns[col].Zoom))
				{
					GridStateColumn gc = gs.Columns[col];
					GridState.GridRow r = gs.Rows[row];
					gs.SelectRow(r);
					string keyId = string.IsNullOrEmpty(gc.ZoomColumn) ? gc.ID : gc.ZoomColumn;
					GridState.GridCell cell = r.Cells.GetByInternalColumnID(keyId) ?? r.Cells[keyId];
					object key = cell == null ? r.Key : cell.Value;
					if (key is long && (long)key <= int.MaxValue && (long)key >= int.MinValue)
					{
						key = (int)(long)key;
					}
					Guard(owner, delegate { return owner.CallChildApplet(gc.Zoom, null, key); });
				}
			}
			else if (action == "delete")
			{
				if (!string.IsNullOrEmpty(grid.DeleteMethod))
				{
					Call(owner, grid.DeleteMethod, new object[] { gs });
				}
				else
				{
					Guard(owner, delegate { return owner.HostDeleteGridRows(gs); });
				}
			}
			else if (action == "add" && !string.IsNullOrEmpty(grid.AddMethod))
			{
				Call(owner, grid.AddMethod, new object[0]);
			}
		}

		private static int ParseInt(string s)
		{
			int i;
			return int.TryParse(s, out i) ? i : -1;
		}

		internal static void Call(VisualApplet applet, string method, object[] args)
		{
			AppletHost.Activate(applet);
			int before = AppletHost.PeekMessages().Count;
			Result res = Guard(applet, delegate
			{
				bool found;
				Result r = AppletHost.AsResult(AppletHost.Invoke(applet, method, args, out found));
				if (!found)
				{
					applet.OpenMessageBox("The applet has no method " + method + ".", CmdShowMessageBox.MessageBoxType.Error);
				}
				return r;
			});
			if (res.HasFailed && res.Description.Length > 0 && AppletHost.PeekMessages().Count == before)
			{
				applet.OpenMessageBox(res.Description, CmdShowMessageBox.MessageBoxType.Error);
			}
			// Methods named by CloseModalView run after the event that closed the modal.
			for (object[] next = AppletHost.TakeDeferred(); next != null; next = AppletHost.TakeDeferred())
			{
				Call((VisualApplet)next[0], (string)next[1], (object[])next[2]);
			}
		}

		#endregion

		#region Binding, commands, messages

		/// <summary>
		/// Copies component values into the bound controls and control values into the unbound
		/// ones; grids bound to collections are read again on first load or when refreshed.
		/// </summary>
		private static void BindControls(WebPage page, bool firstLoad)
		{
			Walk(page, delegate(Control c)
			{
				if (c.ID == null)
				{
					return;
				}
				VisualApplet owner = OwnerOf(c);
				if (owner == null)
				{
					return;
				}
				Grid grid = c as Grid;
				if (grid != null)
				{
					grid.SyncState();
					if (!string.IsNullOrEmpty(grid.Bind) && (firstLoad || grid.State.NeedsRefresh || grid.State.Rows.Count == 0))
					{
						grid.LoadFromBind(owner);
					}
					return;
				}
				AttachmentsCtl attachments = c as AttachmentsCtl;
				if (attachments != null)
				{
					if (!string.IsNullOrEmpty(attachments.Bind) && Binder.CanResolve(owner, attachments.Bind))
					{
						attachments.Items = Binder.GetValue(owner, attachments.Bind) as IEnumerable;
					}
					return;
				}
				BoundControl bc = c as BoundControl;
				if (bc == null)
				{
					return;
				}
				object value;
				// PerformToWindow false: the controls keep the values set for them (a lookup's choice).
				if (!string.IsNullOrEmpty(bc.Bind) && !bc.HostKeepPosted && (owner.PerformToWindow || !owner.VContext.ControlValues.ContainsKey(c.ClientID)) && Binder.CanResolve(owner, bc.Bind))
				{
					value = Binder.GetValue(owner, bc.Bind);
					owner.VContext.ControlValues[c.ClientID] = value is bool ? value : (object)Binder.ToDisplay(value);
				}
				else if (owner.VContext.ControlValues.ContainsKey(c.ClientID))
				{
					value = owner.VContext.ControlValues[c.ClientID];
				}
				else
				{
					return;
				}
				Show(bc, value);
			});
		}

		private static void Show(Control c, object value)
		{
			EditBox eb = c as EditBox;
			if (eb != null)
			{
				eb.Text = value is string ? (string)value : Binder.ToDisplay(value);
				return;
			}
			Welririx.UI.Web.Controls.CheckBox cb = c as Welririx.UI.Web.Controls.CheckBox;
			if (cb != null)
			{
				object b;
				cb.Checked = value is bool ? (bool)value : (Binder.TryConvert(value, typeof(bool), out b) && (bool)b);
				return;
			}
			string text = value is string ? (string)value : Binder.ToDisplay(value);
			HTMLComments hc = c as HTMLComments;
			if (hc != null)
			{
				hc.Text = text;
				return;
			}
			Welririx.UI.Web.Controls.Label lb = c as Welririx.UI.Web.Controls.Label;
			if (lb != null)
			{
				lb.Text = text;
				return;
			}
			TextTemplate tt = c as TextTemplate;
			if (tt != null)
			{
				tt.Text = text;
			}
		}

		/// <summary>
		/// Shows a value set by SetControlValue in the live control; a bound control keeps showing
		/// it in this render instead of its bound property (the next post writes it there).
		/// </summary>
		public static void SetShownValue(VisualApplet applet, string id, object value)
		{
			Control c = applet.FindControl(id);
			if (c != null && !(value is GridState))
			{
				Show(c, value);
				BoundControl bc = c as BoundControl;
				if (bc != null)
				{
					bc.HostKeepPosted = true;
				}
			}
		}

		/// <summary>
		/// Applies the queued commands: SwapView first (before binding), the others after.
		/// </summary>
		private static void ApplyCommands(WebPage page, bool swaps)
		{
			foreach (Command cmd in new List<Command>(page.Commands))
			{
				CmdSwapView swap = cmd as CmdSwapView;
				if (swaps != (swap != null))
				{
					continue;
				}
				if (swap != null)
				{
					Control container = FindByClientId(page, swap.ContainerId) ?? FindRecursive(page, swap.ContainerId);
					if (container != null)
					{
						LoadInto(OwnerOf(container), container, swap.Url);
						FirstLoadNew(EnsureContained(page));
					}
					continue;
				}
				Apply(page, cmd);
			}
		}

		private static Control Target(WebPage page, string id)
		{
			if (id == null)
			{
				return null;
			}
			Control c = FindByClientId(page, id) ?? FindRecursive(page, id);
			if (c == null && id.EndsWith("_Outer"))
			{
				c = Target(page, id.Substring(0, id.Length - "_Outer".Length));
			}
			return c;
		}

		private static void Apply(WebPage page, Command cmd)
		{
			CmdShowTab showTab = cmd as CmdShowTab;
			if (showTab != null)
			{
				Control pane = Target(page, showTab.PaneId);
				Control tab = pane == null ? Target(page, showTab.TabId) : FindRecursive(pane, showTab.TabId);
				if (tab != null)
				{
					tab.Visible = showTab.Visible;
				}
				return;
			}
			CmdSetControlAttribute attr = cmd as CmdSetControlAttribute;
			if (attr != null)
			{
				Control c = Target(page, attr.ControlId);
				if (c != null)
				{
					SetAttribute(c, attr.Attribute, attr.Value);
					Remember(c, attr.Attribute, attr.Value);
				}
				return;
			}
			CmdSetValidationMsg msg = cmd as CmdSetValidationMsg;
			if (msg != null)
			{
				Control c = Target(page, msg.ControlId);
				if (c != null)
				{
					SetAttribute(c, "ValidationMessage", msg.Message);
				}
				else
				{
					AppletHost.AddMessage(msg.Message, CmdShowMessageBox.MessageBoxType.Warning);
				}
				return;
			}
			CmdShowMessageBox box = cmd as CmdShowMessageBox;
			if (box != null)
			{
				AppletHost.AddMessage(box.Text, box.Type);
				return;
			}
			CmdSetInternalButtonDisabled dis = cmd as CmdSetInternalButtonDisabled;
			if (dis != null)
			{
				Control bar = dis.NavigationBarId == null ? null : Target(page, dis.NavigationBarId);
				Control b = bar == null ? Target(page, dis.ButtonId) : (FindRecursive(bar, dis.ButtonId) ?? Target(page, dis.ButtonId));
				WebControlEnable(b, !dis.Disabled);
				return;
			}
			CmdSetActionButtonCommandsVisibility vis = cmd as CmdSetActionButtonCommandsVisibility;
			if (vis != null)
			{
				Control b = Target(page, vis.ButtonId);
				if (b != null)
				{
					b.Visible = vis.ButtonVisible;
				}
				Control item = b == null ? Target(page, vis.CommandId) : (FindRecursive(b, vis.CommandId) ?? Target(page, vis.CommandId));
				if (item != null)
				{
					item.Visible = vis.CommandVisible;
				}
				return;
			}
			CmdInvokeMethod inv = cmd as CmdInvokeMethod;
			if (inv != null)
			{
				Control c = Target(page, inv.ControlId);
				if (c != null)
				{
					bool found;
					AppletHost.Invoke(c, inv.Method, new object[0], out found);
				}
				return;
			}
			if (cmd is CmdUpdateRecordSuccess)
			{
				page.HostRecordSaved = true;
			}
		}

		private static void WebControlEnable(Control c, bool enabled)
		{
			System.Web.UI.WebControls.WebControl wc = c as System.Web.UI.WebControls.WebControl;
			if (wc != null)
			{
				wc.Enabled = enabled;
			}
		}

		/// <summary>
		/// Sets a property of the control by name (Visible, Required, Enabled, CanAdd ...); an
		/// unknown one becomes an HTML attribute.
		/// </summary>
		public static void SetAttribute(Control c, string name, object value)
		{
			PropertyInfo pi = c.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
			if (pi != null && pi.CanWrite)
			{
				object typed;
				if (Binder.TryConvert(value, pi.PropertyType, out typed))
				{
					pi.SetValue(c, typed, null);
				}
				if (c is Grid && pi.Name.StartsWith("Can"))
				{
					((Grid)c).SyncState();
				}
				return;
			}
			System.Web.UI.WebControls.WebControl wc = c as System.Web.UI.WebControls.WebControl;
			if (wc != null)
			{
				wc.Attributes[name] = Convert.ToString(value);
			}
		}

		/// <summary>
		/// Keeps what an applet set on a control of its window for the later requests of that window.
		/// </summary>
		internal static void Remember(Control c, string name, object value)
		{
			WebPage page = c.Page as WebPage;
			if (page == null || !page.HostTracking || c.ID == null)
			{
				return;
			}
			// Only a control in the page's tree has its final ClientID.
			for (Control p = c; p != page; p = p.Parent)
			{
				if (p == null)
				{
					return;
				}
			}
			page.HostApplet.HostSettings[Key(page, c) + "|" + name] = value;
		}

		/// <summary>
		/// Puts the title, the "record saved" line and the pending message boxes at the top of the
		/// page's form.
		/// </summary>
		private static void ShowHeaderAndMessages(WebPage page, VisualApplet applet)
		{
			Control host = (Control)page.Form ?? page;
			StringBuilder sb = new StringBuilder();
			string title = page.HeaderTitle ?? applet.HostWindowTitle;
			if (!string.IsNullOrEmpty(title))
			{
				sb.Append("<h1 class=\"title\">" + HttpUtility.HtmlEncode(title) + "</h1>");
			}
			if (page.HostRecordSaved)
			{
				sb.Append("<div class=\"saved\" id=\"RecordSaved\">The record was saved.</div>");
			}
			sb.Append(MessageBoxHtml(AppletHost.TakeMessages()));
			sb.Append("<input type=\"hidden\" name=\"" + AppletHost.AppletQueryKey + "\" value=\"" + HttpUtility.HtmlAttributeEncode(applet.AppletID) + "\" />");
			host.Controls.AddAt(0, new LiteralControl(sb.ToString()));
		}

		/// <summary>
		/// The HTML of message boxes: one div per message, class msgbox and the box type.
		/// </summary>
		public static string MessageBoxHtml(IList<CmdShowMessageBox> messages)
		{
			StringBuilder sb = new StringBuilder();
			foreach (CmdShowMessageBox m in messages)
			{
				sb.Append("<div class=\"msgbox " + m.Type.ToString().ToLowerInvariant() + "\" role=\"alert\">");
				sb.Append("<strong>" + (m.Type == CmdShowMessageBox.MessageBoxType.Error ? "Error" : m.Type == CmdShowMessageBox.MessageBoxType.Ok ? "Message" : m.Type.ToString()) + ":</strong> ");
				sb.Append(HttpUtility.HtmlEncode(m.Text).Replace("\n", "<br />"));
				sb.Append("</div>");
			}
			return sb.ToString();
		}

		#endregion

		#region Validation

		/// <summary>
		/// Checks the boxes the applet owns (all boxes for the page's applet): required ones
		/// filled, dates and numbers that parse; marks each failing box.
		/// </summary>
		public static bool Validate(VisualApplet applet)
		{
			WebPage page = applet.VContext.Page as WebPage;
			if (page == null)
			{
				return true;
			}
			bool ok = true;
			Walk(page, delegate(Control c)
			{
				BoundControl bc = c as BoundControl;
				if (bc == null || !(c is IPostingControl) || !bc.Visible || !bc.Enabled)
				{
					return;
				}
				VisualApplet owner = OwnerOf(c);
				if (applet != page.HostApplet && owner != applet)
				{
					return;
				}
				object posted = owner.VContext.ControlValues[c.ClientID];
				string text = posted is string ? ((string)posted).Trim() : (posted == null ? null : posted.ToString());
				string message = null;
				if (bc.Required && string.IsNullOrEmpty(text))
				{
					message = "A value is required.";
				}
				else if (!string.IsNullOrEmpty(text))
				{
					Type t = ExpectedType(owner, bc);
					object converted;
					if (t != null && t != typeof(string) && !Binder.TryConvert(text, t, out converted))
					{
						message = (t == typeof(DateTime) ? "Not a date: " : "Not a number: ") + text;
					}
				}
				if (message != null)
				{
					ok = false;
					bc.ValidationMessage = message;
				}
			});
			return ok;
		}

		private static Type ExpectedType(VisualApplet owner, BoundControl bc)
		{
			EditBox eb = bc as EditBox;
			if (eb != null && !string.IsNullOrEmpty(eb.DataType))
			{
				string dt = eb.DataType.ToLowerInvariant();
				if (dt.StartsWith("date"))
				{
					return typeof(DateTime);
				}
				if (dt == "number" || dt == "long" || dt == "int")
				{
					return typeof(long);
				}
				if (dt == "double" || dt == "decimal")
				{
					return typeof(decimal);
				}
			}
			if (string.IsNullOrEmpty(bc.Bind))
			{
				return null;
			}
			string rest;
			object root = Binder.GetRoot(owner, bc.Bind, out rest);
			if (root == null || string.IsNullOrEmpty(rest))
			{
				return null;
			}
			int dot = rest.LastIndexOf('.');
			object parent = dot < 0 ? root : Binder.GetPath(root, rest.Substring(0, dot));
			if (parent == null)
			{
				return null;
			}
			PropertyInfo pi = parent.GetType().GetProperty(dot < 0 ? rest : rest.Substring(dot + 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
			if (pi == null)
			{
				return null;
			}
			Type t = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
			if (t == typeof(DateTime))
			{
				return t;
			}
			if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(double) || t == typeof(decimal) || t == typeof(float))
			{
				return t;
			}
			return null;
		}

		#endregion
	}
}
