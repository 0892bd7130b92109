// Stand-in of the platform (Welririx.UI.Web), not the platform: only what the module calls,
// with a plain host behind it (AppletHost, PageFlow).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
	/// <summary>
	/// Base of every applet: its components, state values, windows, children and controls.
	/// The host (AppletHost, PageFlow) keeps it in the session and drives it.
	/// </summary>
	[Serializable]
	public abstract class VisualApplet
	{
		private readonly Hashtable m_State = new Hashtable();
		private readonly List<VisualDelegate> m_ChildDelegates = new List<VisualDelegate>();
		[NonSerialized]
		private VisualContext m_VContext = new VisualContext();
		private ComponentList m_CompList;
		private string m_MainUrl;
		private readonly List<string> m_ModalUrls = new List<string>();
		private readonly Dictionary<string, string> m_Contents = new Dictionary<string, string>();
		private readonly Dictionary<string, string> m_CurrentTabs = new Dictionary<string, string>();
		private readonly Dictionary<string, object> m_Settings = new Dictionary<string, object>();
		private readonly HashSet<string> m_Shown = new HashSet<string>();
		private readonly Dictionary<string, string> m_Contained = new Dictionary<string, string>();
		[NonSerialized]
		private Welririx.UI.Web.Controls.Page m_DetachedPage;

		protected VisualApplet()
		{
			m_CompList = new ComponentList(CurrentUser);
			PerformToWindow = true;
		}

		#region Identity and context

		/// <summary>
		/// The applet's instance id in the session (its class name and a number).
		/// </summary>
		public string AppletID { get; set; }

		/// <summary>
		/// The applet's context: instance, live page, source control, posted values.
		/// </summary>
		public VisualContext VContext
		{
			get { return m_VContext; }
			set { m_VContext = value; }
		}

		/// <summary>
		/// The applet's context as the base context.
		/// </summary>
		public Context Context
		{
			get { return m_VContext; }
		}

		/// <summary>
		/// The components the applet works on, each under its id.
		/// </summary>
		public ComponentList CompList
		{
			get { return m_CompList; }
		}

		/// <summary>
		/// The signed-in user.
		/// </summary>
		public IAccessUser CurrentUser
		{
			get { return AccessUser.Local; }
		}

		/// <summary>
		/// The page being built for the applet; between pages a detached page whose commands are
		/// applied to the applet's next render.
		/// </summary>
		public Welririx.UI.Web.Controls.Page Page
		{
			get
			{
				Welririx.UI.Web.Controls.Page live = m_VContext == null ? null : m_VContext.Page as Welririx.UI.Web.Controls.Page;
				return live ?? DetachedPage;
			}
		}

		/// <summary>
		/// The page that holds commands queued while no page is live.
		/// </summary>
		private Welririx.UI.Web.Controls.Page DetachedPage
		{
			get
			{
				if (m_DetachedPage == null)
				{
					m_DetachedPage = new Welririx.UI.Web.Controls.Page();
				}
				return m_DetachedPage;
			}
		}

		/// <summary>
		/// The virtual folder of the module's pages.
		/// </summary>
		public string PagePath
		{
			get { return "~"; }
		}

		/// <summary>
		/// The page or user control the applet shows by default.
		/// </summary>
		protected virtual string PageUrl
		{
			get { return null; }
		}

		/// <summary>
		/// The applet that opened this one; null for one opened from the start page.
		/// </summary>
		public VisualDelegate ParentDelegate { get; set; }

		/// <summary>
		/// The applets this one opened and that are still open.
		/// </summary>
		public List<VisualDelegate> ChildDelegates
		{
			get { return m_ChildDelegates; }
		}

		/// <summary>
		/// True when the applet has nothing unsaved.
		/// </summary>
		public bool IsClean { get; set; }

		/// <summary>
		/// False stops the host from sending posted values into the bound components, and on the
		/// next render the controls show the values set for them instead of the components' values;
		/// the host sets it back to true after that render.
		/// </summary>
		public bool PerformToWindow { get; set; }

		/// <summary>
		/// How the page's controls are checked on a postback. The host makes no check of its own,
		/// so every mode leaves the checks to the applet's ValidatePageControls calls.
		/// </summary>
		public PageValidationMode PageValidationMode { get; set; }

		/// <summary>
		/// True while the applet's own window page is being built.
		/// </summary>
		public bool InViewPage
		{
			get { return m_VContext != null && m_VContext.Page != null; }
		}

		#endregion

		#region Host state (used by the host only)

		internal string HostMoniker { get; set; }
		internal EventDelegate HostCallback { get; set; }
		internal bool HostClosed { get; set; }
		internal string HostWindowTitle { get; set; }

		/// <summary>
		/// ClientID of the container a contained applet lives in.
		/// </summary>
		internal string HostContainerId { get; set; }

		/// <summary>
		/// Prefix of the decorated names of the contained applet's controls.
		/// </summary>
		internal string HostDecorPrefix { get; set; }

		/// <summary>
		/// Loaded user controls by "page|container ClientID".
		/// </summary>
		internal Dictionary<string, string> HostContents
		{
			get { return m_Contents; }
		}

		/// <summary>
		/// The current tab of each tab pane by "page|pane ClientID".
		/// </summary>
		internal Dictionary<string, string> HostCurrentTabs
		{
			get { return m_CurrentTabs; }
		}

		/// <summary>
		/// What the applet set on its window's controls (Visible, Enabled, attributes), by
		/// "page|control ClientID|name"; kept for later requests.
		/// </summary>
		internal Dictionary<string, object> HostSettings
		{
			get { return m_Settings; }
		}

		/// <summary>
		/// The pages of the applet's windows that had their first load.
		/// </summary>
		internal HashSet<string> HostShown
		{
			get { return m_Shown; }
		}

		/// <summary>
		/// Contained applet ids by "page|container ClientID".
		/// </summary>
		internal Dictionary<string, string> HostContained
		{
			get { return m_Contained; }
		}

		/// <summary>
		/// Commands queued while no page was live.
		/// </summary>
		internal List<Command> HostTakePendingCommands()
		{
			List<Command> list = new List<Command>();
			if (m_DetachedPage != null)
			{
				list.AddRange(m_DetachedPage.Commands);
				m_DetachedPage.Commands.Clear();
			}
			return list;
		}

		/// <summary>
		/// Keeps commands for the next request of the applet's window.
		/// </summary>
		internal void HostKeepCommands(IEnumerable<Command> commands)
		{
			foreach (Command c in commands)
			{
				DetachedPage.AddCommand(c);
			}
		}

		/// <summary>
		/// The page the applet shows now: its own modal on top, else its main window; null for none.
		/// </summary>
		internal string CurrentWindowUrl
		{
			get { return m_ModalUrls.Count > 0 ? m_ModalUrls[m_ModalUrls.Count - 1] : m_MainUrl; }
		}

		internal Result HostSetDefaultValues()
		{
			return SetDefaultValues();
		}

		internal Result HostRetrieveStateSettings()
		{
			return RetrieveStateSettings();
		}

		internal void HostSaveStateSettings(bool final)
		{
			SaveStateSettings(final);
		}

		internal void HostCleanUpStateSettings()
		{
			CleanUpStateSettings();
		}

		internal Result HostInitialLoad()
		{
			return InitialLoad();
		}

		internal Result HostInitialLoad(string id)
		{
			return InitialLoad(id);
		}

		/// <summary>
		/// A grid's Delete button: the two-argument DeleteGridRows, with the grid's component id.
		/// </summary>
		internal Result HostDeleteGridRows(GridState gs)
		{
			string compId = gs == null || string.IsNullOrEmpty(gs.Bind) ? null : gs.Bind.Split('.')[0];
			return DeleteGridRows(gs, compId);
		}

		internal string HostPageUrl
		{
			get { return PageUrl; }
		}

		#endregion

		#region Lifecycle hooks

		/// <summary>
		/// Called once the applet is created, before InitView: set the components' defaults.
		/// </summary>
		protected virtual Result SetDefaultValues()
		{
			return Result.Success;
		}

		/// <summary>
		/// Opens the applet with no arguments.
		/// </summary>
		public virtual Result InitView()
		{
			return Result.Success;
		}

		/// <summary>
		/// Opens the applet with one argument.
		/// </summary>
		public virtual Result InitView(object key)
		{
			return Result.Success;
		}

		/// <summary>
		/// Called on the first load of the applet's page.
		/// </summary>
		protected virtual Result InitialLoad()
		{
			return Result.Success;
		}

		/// <summary>
		/// Called when a tab page or container of the applet's page gets its content.
		/// </summary>
		protected virtual Result InitialLoad(string id)
		{
			return Result.Success;
		}

		/// <summary>
		/// Called when the applet wakes for a request, before anything else of it runs.
		/// </summary>
		protected virtual Result RetrieveStateSettings()
		{
			return Result.Success;
		}

		/// <summary>
		/// Called at the end of a request the applet took part in.
		/// </summary>
		protected virtual void SaveStateSettings()
		{
		}

		/// <summary>
		/// Called at the end of a request; final when the applet closes.
		/// </summary>
		protected virtual void SaveStateSettings(bool final)
		{
			SaveStateSettings();
		}

		/// <summary>
		/// Called when the applet closes: clear what it kept.
		/// </summary>
		protected virtual void CleanUpStateSettings()
		{
		}

		/// <summary>
		/// Checks the applet's components before a save.
		/// </summary>
		public virtual Result OnValidate()
		{
			return Result.Success;
		}

		/// <summary>
		/// The pages of the applet and the components they show.
		/// </summary>
		public virtual Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
		{
			BusObjColl = new BusObjPageCollection();
			return Result.Success;
		}

		#endregion

		#region State values

		/// <summary>
		/// A value the applet kept under the name; null when none.
		/// </summary>
		public object GetStateValue(string name)
		{
			return m_State[name];
		}

		/// <summary>
		/// Keeps a value under the name for later requests.
		/// </summary>
		public void SaveStateValue(string name, object value)
		{
			m_State[name] = value;
		}

		/// <summary>
		/// Forgets the value kept under the name.
		/// </summary>
		public void ClearStateValue(string name)
		{
			m_State.Remove(name);
		}

		#endregion

		#region Components

		/// <summary>
		/// Creates the component named by the moniker for the current user; null when unknown.
		/// </summary>
		public object NewComponent(string moniker)
		{
			return ServerApplication.NewComponent(moniker, null, CurrentUser);
		}

		/// <summary>
		/// Creates the component named by the moniker for the user; null when unknown.
		/// </summary>
		public object NewComponent(string moniker, object user)
		{
			return ServerApplication.NewComponent(moniker, null, user ?? CurrentUser);
		}

		/// <summary>
		/// Creates the class that implements T.
		/// </summary>
		public T NewComponent<T>() where T : class
		{
			return ServerApplication.NewComponent<T>(CurrentUser);
		}

		#endregion

		#region Windows and children

		/// <summary>
		/// Shows the page as the applet's window; the browser goes there.
		/// </summary>
		public Result OpenWindow(string url, int width, int height)
		{
			Result res = Result.Success;
			m_MainUrl = AppletHost.NormalizeUrl(url);
			m_ModalUrls.Clear();
			AppletHost.SetNextWindow(this);
			return res;
		}

		/// <summary>
		/// Shows the page as a modal window: on top of the applet's own window when it has one
		/// (closed by CloseModalView), else as its window.
		/// </summary>
		public Result OpenModalWindow(string url, int width, int height, string title)
		{
			Result res = Result.Success;
			string page = AppletHost.NormalizeUrl(url);
			if (page == null)
			{
				return new Result(7300030, ResultSeverity.Error, "No page to open.");
			}
			if (m_MainUrl == null && !(this is ContainedVisualApplet))
			{
				m_MainUrl = page;
			}
			else if (CurrentWindowUrl != page)
			{
				m_ModalUrls.Add(page);
			}
			HostWindowTitle = title;
			AppletHost.SetNextWindow(this);
			return res;
		}

		/// <summary>
		/// Replaces the page the applet's window shows.
		/// </summary>
		public Result SetViewPage(string url)
		{
			Result res = Result.Success;
			string page = AppletHost.NormalizeUrl(url);
			if (m_ModalUrls.Count > 0)
			{
				m_ModalUrls[m_ModalUrls.Count - 1] = page;
			}
			else
			{
				m_MainUrl = page;
			}
			AppletHost.SetNextWindow(this);
			return res;
		}

		/// <summary>
		/// Closes the applet; the parent's callback gets the values.
		/// </summary>
		public Result CloseView(params object[] values)
		{
			return AppletHost.CloseApplet(this, true, values);
		}

		/// <summary>
		/// On the applet's own modal window: back to its window, and when the first value names
		/// a method of the applet, that method is called with the other values once the event
		/// being handled has returned. Otherwise the applet closes and the parent's callback gets
		/// the values.
		/// </summary>
		public Result CloseModalView(params object[] values)
		{
			Result res = Result.Success;
			if (m_ModalUrls.Count > 0)
			{
				// A dialog opened again starts afresh.
				string closed = m_ModalUrls[m_ModalUrls.Count - 1];
				m_ModalUrls.RemoveAt(m_ModalUrls.Count - 1);
				m_Shown.Remove(closed);
				foreach (string key in new List<string>(m_Settings.Keys))
				{
					if (key.StartsWith(closed + "|"))
					{
						m_Settings.Remove(key);
					}
				}
				AppletHost.SetNextWindow(AppletHost.WindowOwner(this));
				string method = values != null && values.Length > 0 ? values[0] as string : null;
				if (method != null)
				{
					object[] rest = new object[values.Length - 1];
					Array.Copy(values, 1, rest, 0, rest.Length);
					res = AppletHost.Defer(this, method, rest);
				}
				return res;
			}
			return AppletHost.CloseApplet(this, true, values);
		}

		/// <summary>
		/// Closes the applet and sends the browser to the start page.
		/// </summary>
		public Result ReturnToHomePage()
		{
			Result res = AppletHost.CloseApplet(this, false, null);
			AppletHost.SetNextWindow(null);
			return res;
		}

		/// <summary>
		/// Opens the applet named by the moniker as a child; its closing values go to the callback.
		/// A moniker outside this module shows a message naming it and its arguments.
		/// </summary>
		public Result CallChildApplet(string moniker, EventDelegate callback, params object[] args)
		{
			VisualApplet child;
			Result res = AppletHost.Open(moniker, this, callback, args, out child);
			if (child == null)
			{
				return Result.Success;
			}
			if (!child.HostClosed && child.CurrentWindowUrl == null && !(child is ContainedVisualApplet))
			{
				AppletHost.Discard(child);
			}
			return res;
		}

		/// <summary>
		/// Callback for a lookup popup: the first selected key goes into the control that opened it.
		/// </summary>
		public Result SystemPopupClosed(params object[] values)
		{
			Result res = Result.Success;
			if (values != null && values.Length > 0 && VContext.SourceID != null)
			{
				GridState gs = values[0] as GridState;
				object value = gs != null ? gs.SelectedKey : values[0];
				if (value != null)
				{
					res = SetControlValue(VContext.SourceID, Converter.CastToString(value));
				}
			}
			return res;
		}

		/// <summary>
		/// Reads a property of the applet the delegate names; null when it is not open.
		/// </summary>
		public object GetDelegateProperty(VisualDelegate target, string property)
		{
			VisualApplet a = AppletHost.Find(target);
			if (a == null || property == null)
			{
				return null;
			}
			System.Reflection.PropertyInfo pi = a.GetType().GetProperty(property,
				System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			return pi == null ? a.GetStateValue(property) : pi.GetValue(a, null);
		}

		/// <summary>
		/// Calls the method on the applet the context names (AppletID), with the context's page and
		/// source, by reflection.
		/// </summary>
		public static Result CallEventProc(VisualContext context, string method, object source, object[] args)
		{
			Result res = Result.Success;
			VisualApplet a = AppletHost.Find(context.AppletID ?? context.InstanceId);
			if (a == null)
			{
				return new Result(7300040, ResultSeverity.Error, "No open applet " + context.AppletID + ".");
			}
			AppletHost.BeginRequest();
			try
			{
				AppletHost.Activate(a);
				if (context.Page != null && a.VContext.Page == null)
				{
					a.VContext.Page = context.Page;
				}
				a.VContext.SourceID = context.SourceID;
				bool found;
				res = AppletHost.AsResult(AppletHost.Invoke(a, method, args ?? new object[0], out found));
				if (!found)
				{
					res = new Result(7300041, ResultSeverity.Error, "No method " + method + " on " + a.AppletID + ".");
				}
			}
			finally
			{
				AppletHost.EndRequest();
			}
			return res;
		}

		/// <summary>
		/// Has every contained child reload its primary component.
		/// </summary>
		public Result ToChildApplets()
		{
			Result res = Result.Success;
			foreach (VisualDelegate d in ChildDelegates.ToArray())
			{
				ContainedVisualApplet c = AppletHost.Find(d) as ContainedVisualApplet;
				if (c != null)
				{
					AppletHost.BeginRequest();
					try
					{
						AppletHost.Activate(c);
						res += c.HostLoadPrimaryComponent();
					}
					finally
					{
						AppletHost.EndRequest();
					}
				}
			}
			return res;
		}

		#endregion

		#region Messages

		/// <summary>
		/// Shows the exception's message in an error box.
		/// </summary>
		public Result OpenErrorBox(Exception e)
		{
			return OpenMessageBox(e == null ? "Unknown error." : e.Message, CmdShowMessageBox.MessageBoxType.Error);
		}

		/// <summary>
		/// Shows a message box.
		/// </summary>
		public Result OpenMessageBox(string text)
		{
			return OpenMessageBox(text, CmdShowMessageBox.MessageBoxType.Ok);
		}

		/// <summary>
		/// Shows a message box of the type on the next page the browser shows.
		/// </summary>
		public Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type)
		{
			return AppletHost.AddMessage(text, type);
		}

		/// <summary>
		/// The module string with the id, its {0}.. filled from the arguments; the id when unknown.
		/// </summary>
		public string LoadLocalString(string id, params object[] args)
		{
			string text = ServerApplication.Strings.Find(id) ?? id;
			return args != null && args.Length > 0 ? string.Format(text, args) : text;
		}

		#endregion

		#region Controls

		/// <summary>
		/// The posted (or set) value of the control: string, bool or GridState.
		/// </summary>
		public object GetControlValue(string id)
		{
			return id == null ? null : m_VContext.ControlValues[id];
		}

		/// <summary>
		/// The value of the first control whose id contains the text. A grid's editor-record cells
		/// ("gridClientID!column") are not controls: only a text naming one ("!") finds them.
		/// </summary>
		public object GetControlValueContaining(string part)
		{
			if (part == null)
			{
				return null;
			}
			if (m_VContext.ControlValues.ContainsKey(part))
			{
				return m_VContext.ControlValues[part];
			}
			foreach (DictionaryEntry e in m_VContext.ControlValues)
			{
				string key = e.Key.ToString();
				if (key.Contains(part) && (key.IndexOf('!') < 0 || part.IndexOf('!') >= 0))
				{
					return e.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Same as GetControlValueContaining.
		/// </summary>
		public object GetControlValContaining(string part)
		{
			return GetControlValueContaining(part);
		}

		/// <summary>
		/// The value of the first control whose id contains the text and whose value is a T.
		/// </summary>
		public T GetControlValContaining<T>(string part) where T : class
		{
			if (part == null)
			{
				return null;
			}
			T exact = m_VContext.ControlValues[part] as T;
			if (exact != null)
			{
				return exact;
			}
			foreach (DictionaryEntry e in m_VContext.ControlValues)
			{
				if (e.Key.ToString().Contains(part) && e.Value is T)
				{
					return (T)e.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Same as GetControlValContaining&lt;T&gt;.
		/// </summary>
		public T GetControlValueContaining<T>(string part) where T : class
		{
			return GetControlValContaining<T>(part);
		}

		/// <summary>
		/// Sets the value the control shows on the next render (and the posted value for now).
		/// </summary>
		public Result SetControlValue(string id, object value)
		{
			Result res = Result.Success;
			if (id == null)
			{
				return new Result(7300050, ResultSeverity.Error, "No control id.");
			}
			m_VContext.ControlValues[id] = value;
			PageFlow.SetShownValue(this, id, value);
			return res;
		}

		/// <summary>
		/// Sets the value of the first control whose id contains the text.
		/// </summary>
		public Result SetControlValueContaining(string part, object value)
		{
			foreach (object key in new ArrayList(m_VContext.ControlValues.Keys))
			{
				if (key.ToString().Contains(part))
				{
					return SetControlValue(key.ToString(), value);
				}
			}
			Control c = FindControl(part);
			return c == null ? Result.Success : SetControlValue(c.ClientID, value);
		}

		/// <summary>
		/// Sets an attribute (Visible, Required, Enabled, ...) of a control for the next render.
		/// </summary>
		public Result SetControlAttribute(string id, string attribute, object value)
		{
			return Page.AddCommand(new CmdSetControlAttribute(id, attribute, value));
		}

		/// <summary>
		/// Shows or hides a control.
		/// </summary>
		public Result ShowControl(string id, bool visible)
		{
			return SetControlAttribute(id, "Visible", visible);
		}

		/// <summary>
		/// Shows a validation message beside the control.
		/// </summary>
		public Result SetValidationMessage(string id, string message)
		{
			return Page.AddCommand(new CmdSetValidationMsg(id, message));
		}

		/// <summary>
		/// The id the control has in ControlValues and in commands: its ClientID on the page.
		/// </summary>
		public string GetDecoratedName(string id)
		{
			if (id == null)
			{
				return null;
			}
			Control c = FindControl(id);
			if (c != null)
			{
				return c.ClientID;
			}
			if (HostDecorPrefix != null && !id.StartsWith(HostDecorPrefix))
			{
				return HostDecorPrefix + id;
			}
			// No live page (a child's callback): the ClientID the control had in a loaded control.
			foreach (object key in m_VContext.ControlValues.Keys)
			{
				if (key.ToString().EndsWith("_c_" + id))
				{
					return key.ToString();
				}
			}
			return id;
		}

		/// <summary>
		/// The control with the id (or ClientID) on the current page, searched recursively, inside
		/// the applet's own container first; null when none.
		/// </summary>
		public Control FindControl(string id)
		{
			System.Web.UI.Page page = m_VContext == null ? null : m_VContext.Page;
			if (page == null || id == null)
			{
				return null;
			}
			Control scope = HostContainerId == null ? null : PageFlow.FindByClientId(page, HostContainerId);
			Control found = null;
			if (scope != null)
			{
				found = PageFlow.FindRecursive(scope, id);
			}
			return found ?? PageFlow.FindRecursive(page, id);
		}

		/// <summary>
		/// FindControl as a T; null when none or of another type.
		/// </summary>
		public T FindControl<T>(string id) where T : Control
		{
			return FindControl(id) as T;
		}

		/// <summary>
		/// Checks the page's boxes: required ones filled, dates and numbers that parse; shows a
		/// validation message beside each failing one.
		/// </summary>
		public bool ValidatePageControls()
		{
			return PageFlow.Validate(this);
		}

		/// <summary>
		/// Marks every bound grid to be read again from its components before the next render.
		/// </summary>
		public Result UpdateGridStates()
		{
			Result res = Result.Success;
			foreach (DictionaryEntry e in m_VContext.ControlValues)
			{
				GridState gs = e.Value as GridState;
				if (gs != null && !string.IsNullOrEmpty(gs.Bind))
				{
					res += gs.Refresh(true);
				}
			}
			return res;
		}

		/// <summary>
		/// Deletes the components of the grid's deleted keys from its bound collection.
		/// </summary>
		protected virtual Result DeleteGridRows(GridState gs)
		{
			// Does the work itself: an applet whose two-argument override calls this one would
			// otherwise be called back without end.
			return DeleteBoundRows(gs);
		}

		/// <summary>
		/// Deletes the components of the grid's deleted keys from the bound collection; then the
		/// grid is read again.
		/// </summary>
		protected virtual Result DeleteGridRows(GridState gs, string componentId)
		{
			return DeleteBoundRows(gs);
		}

		/// <summary>
		/// Deletes the components of the grid's deleted keys from its bound collection.
		/// </summary>
		private Result DeleteBoundRows(GridState gs)
		{
			Result res = Result.Success;
			if (gs == null)
			{
				return res;
			}
			IEnumerable items = string.IsNullOrEmpty(gs.Bind) ? null : Binder.GetValue(this, gs.Bind) as IEnumerable;
			if (items != null)
			{
				List<IComponent> doomed = new List<IComponent>();
				foreach (object item in items)
				{
					IComponent comp = item as IComponent;
					if (comp != null && Binder.ContainsKey(gs.DeletedKeys, comp.PrimaryKey))
					{
						doomed.Add(comp);
					}
				}
				foreach (IComponent comp in doomed)
				{
					res += comp.Delete();
				}
			}
			gs.Refresh(true);
			return res;
		}

		/// <summary>
		/// Loads the user control into the tab of the pane and makes the tab current; the applet's
		/// InitialLoad(tab) follows.
		/// </summary>
		public Result FillTab(string paneId, string tabId, string url)
		{
			return PageFlow.FillTab(this, paneId, tabId, url);
		}

		/// <summary>
		/// Loads another user control into a container on the next render.
		/// </summary>
		public Result SwapView(string containerId, string url, out CmdSwapView command)
		{
			command = new CmdSwapView(containerId, url);
			return Page.AddCommand(command);
		}

		/// <summary>
		/// Makes the tab the current one of the pane.
		/// </summary>
		public Result SetCurrentTab(string paneId, string tabId)
		{
			return PageFlow.SetCurrentTab(this, paneId, tabId);
		}

		#endregion
	}

	/// <summary>
	/// An applet opened by another applet or from the start page, in its own window.
	/// </summary>
	[Serializable]
	public abstract class ChildVisualApplet : VisualApplet
	{
	}

	/// <summary>
	/// An applet that lives inside another applet's page, in a UserControlContainer.
	/// </summary>
	[Serializable]
	public abstract class ContainedVisualApplet : VisualApplet
	{
		/// <summary>
		/// The key of the record the applet shows (given to InitViewEx).
		/// </summary>
		public object PrimaryKey { get; set; }

		/// <summary>
		/// Keeps the key and loads the applet's PageUrl control into the container.
		/// </summary>
		public virtual Result InitViewEx(object key, UserControlContainer ucc)
		{
			Result res = Result.Success;
			PrimaryKey = key;
			if (ucc != null)
			{
				HostContainerId = ucc.ClientID;
				if (!string.IsNullOrEmpty(HostPageUrl))
				{
					res = PageFlow.LoadInto(this, ucc, HostPageUrl);
				}
			}
			return res;
		}

		internal Result HostLoadPrimaryComponent()
		{
			return LoadPrimaryComponent();
		}

		/// <summary>
		/// Loads the applet's main component by PrimaryKey.
		/// </summary>
		protected virtual Result LoadPrimaryComponent()
		{
			return Result.Success;
		}
	}

	/// <summary>
	/// An applet showing one record with Next, Previous and Edit.
	/// </summary>
	[Serializable]
	public abstract class InfoViewerApplet : ChildVisualApplet
	{
		/// <summary>
		/// State value holding the key of the record shown.
		/// </summary>
		public const string InitValState = "InfoViewerInitVal";

		/// <summary>
		/// State value holding the CompList id of the component shown.
		/// </summary>
		public const string ComponentNameState = "InfoViewerComponentName";

		/// <summary>
		/// Remembers the record shown and the CompList id of its component.
		/// </summary>
		public virtual Result InitInfoViewer(object key, string componentName)
		{
			SaveStateValue(InitValState, key);
			SaveStateValue(ComponentNameState, componentName);
			return Result.Success;
		}

		/// <summary>
		/// State value set while the record is in edit mode.
		/// </summary>
		public const string EditModeState = "InfoViewerEditMode";

		/// <summary>
		/// True while the record is in edit mode (after Edit, until it is saved or another
		/// record is shown).
		/// </summary>
		public bool InEditMode
		{
			get { return GetStateValue(EditModeState) != null; }
		}

		/// <summary>
		/// Edit was clicked: the record goes to edit mode.
		/// </summary>
		public virtual Result InfoEditButtonClicked(string editID)
		{
			SaveStateValue(EditModeState, true);
			return Result.Success;
		}

		/// <summary>
		/// Next was clicked; the record with the key is now the one shown.
		/// </summary>
		public virtual Result InfoNextButtonClicked(object val, bool windowClosed)
		{
			if (!(val is string))
			{
				SaveStateValue(InitValState, val);
			}
			ClearStateValue(EditModeState);
			return Result.Success;
		}

		/// <summary>
		/// Previous was clicked; the record with the key is now the one shown.
		/// </summary>
		public virtual Result InfoPreviousButtonClicked(object val, bool windowClosed)
		{
			if (!(val is string))
			{
				SaveStateValue(InitValState, val);
			}
			ClearStateValue(EditModeState);
			return Result.Success;
		}

		/// <summary>
		/// The key after (next) or before the one shown in the component's table, ordered by key;
		/// null when there is none.
		/// </summary>
		public object GetNeighbourKey(bool next)
		{
			object key = UnwrapArray(GetStateValue(InitValState));
			string compId = GetStateValue(ComponentNameState) as string;
			object comp = compId == null ? null : CompList.GetByID(compId);
			if (key == null || comp == null)
			{
				return null;
			}
			return Binder.NeighbourKey(comp.GetType(), key, next);
		}

		/// <summary>
		/// The single element of a one-element array, or the value itself.
		/// </summary>
		protected object UnwrapArray(object key)
		{
			object[] arr = key as object[];
			return arr != null && arr.Length == 1 ? arr[0] : key;
		}
	}

	/// <summary>
	/// An applet the host's to-do page shows as a list with actions.
	/// </summary>
	public interface IToDoList
	{
		/// <summary>
		/// Tells the applet the id of the to-do page's grid.
		/// </summary>
		Result SetToDoListGridId(string gridId);

		/// <summary>
		/// Sets the grid's columns and rows for the user.
		/// </summary>
		Result InitializeToDoListGrid(Grid grid, IAccessUser user, System.Collections.Specialized.StringDictionary parameters);

		/// <summary>
		/// Adds the actions the to-do page offers; each names a method that gets the grid id.
		/// </summary>
		Result PopulateToDoListActionCommands(MenuCommandCollection commands);
	}
}
