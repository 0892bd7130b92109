// Stand-in of the platform (Welririx.UI.Web applet host), not the platform: a plain host
// that keeps applets in the session, opens and closes them and routes the browser.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Web;
using Welririx.Core;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
	/// <summary>
	/// The applet host: the applets of the session by instance id, opening by moniker, closing
	/// with the parent's callback, the window the browser goes to next and the pending messages.
	/// </summary>
	public static class AppletHost
	{
		#region Constants

		/// <summary>
		/// Query parameter naming the applet instance a page shows.
		/// </summary>
		public const string AppletQueryKey = "applet";

		/// <summary>
		/// Form field a host button posts: the UniqueID of the control that raised the event.
		/// </summary>
		public const string EventField = "__hostevent";

		/// <summary>
		/// The start page.
		/// </summary>
		public const string HomePage = "~/Default.aspx";

		/// <summary>
		/// The host's message page (shows pending messages, links back to the start page).
		/// </summary>
		public const string MessagePage = "~/Host/Message.aspx";

		/// <summary>
		/// The host's to-do page for IToDoList applets.
		/// </summary>
		public const string ToDoPage = "~/Host/ToDo.aspx";

		/// <summary>
		/// The host's search page for SearchApplet applets.
		/// </summary>
		public const string SearchPage = "~/Host/Search.aspx";

		private const string AppletsKey = "Welririx.UI.Web.Applets";
		private const string MessagesKey = "Welririx.UI.Web.Messages";
		private const string RequestKey = "Welririx.UI.Web.Request";

		#endregion

		#region Fields

		private static readonly Hashtable m_DetachedApplets = new Hashtable();
		private static readonly List<CmdShowMessageBox> m_DetachedMessages = new List<CmdShowMessageBox>();
		[ThreadStatic]
		private static RequestState m_DetachedRequest;
		private static int m_Counter;

		#endregion

		#region Session store

		/// <summary>
		/// The applets of the session by instance id (a process-wide table when there is no session).
		/// </summary>
		public static Hashtable Applets
		{
			get
			{
				HttpContext ctx = HttpContext.Current;
				if (ctx == null || ctx.Session == null)
				{
					return m_DetachedApplets;
				}
				Hashtable table = ctx.Session[AppletsKey] as Hashtable;
				if (table == null)
				{
					table = new Hashtable();
					ctx.Session[AppletsKey] = table;
				}
				return table;
			}
		}

		/// <summary>
		/// The applet with the instance id; null when it is not open.
		/// </summary>
		public static VisualApplet Find(string appletId)
		{
			return appletId == null ? null : Applets[appletId] as VisualApplet;
		}

		/// <summary>
		/// The applet a delegate names; null when it is not open.
		/// </summary>
		public static VisualApplet Find(VisualDelegate target)
		{
			return target == null ? null : Find(target.AppletID);
		}

		#endregion

		#region Messages

		private static List<CmdShowMessageBox> MessageList
		{
			get
			{
				HttpContext ctx = HttpContext.Current;
				if (ctx == null || ctx.Session == null)
				{
					return m_DetachedMessages;
				}
				List<CmdShowMessageBox> list = ctx.Session[MessagesKey] as List<CmdShowMessageBox>;
				if (list == null)
				{
					list = new List<CmdShowMessageBox>();
					ctx.Session[MessagesKey] = list;
				}
				return list;
			}
		}

		/// <summary>
		/// Queues a message box for the next page the browser shows.
		/// </summary>
		public static Result AddMessage(string text, CmdShowMessageBox.MessageBoxType type)
		{
			Result res = Result.Success;
			MessageList.Add(new CmdShowMessageBox(text, type));
			return res;
		}

		/// <summary>
		/// The queued messages without taking them.
		/// </summary>
		public static IList<CmdShowMessageBox> PeekMessages()
		{
			return MessageList.ToArray();
		}

		/// <summary>
		/// Takes the queued messages; they are shown once.
		/// </summary>
		public static IList<CmdShowMessageBox> TakeMessages()
		{
			List<CmdShowMessageBox> list = MessageList;
			CmdShowMessageBox[] taken = list.ToArray();
			list.Clear();
			return taken;
		}

		#endregion

		#region Request scope

		/// <summary>
		/// What one request did: the applets it woke, the window to show next.
		/// </summary>
		internal class RequestState
		{
			public readonly List<VisualApplet> Active = new List<VisualApplet>();
			public bool WindowChanged;
			public readonly List<object[]> Deferred = new List<object[]>();
			public VisualApplet NextWindow;
			public int Depth;
		}

		internal static RequestState Current
		{
			get
			{
				HttpContext ctx = HttpContext.Current;
				if (ctx == null)
				{
					return m_DetachedRequest;
				}
				return ctx.Items[RequestKey] as RequestState;
			}
			set
			{
				HttpContext ctx = HttpContext.Current;
				if (ctx == null)
				{
					m_DetachedRequest = value;
				}
				else
				{
					ctx.Items[RequestKey] = value;
				}
			}
		}

		/// <summary>
		/// Starts a host operation (a page request, an open from the start page); nested calls join it.
		/// </summary>
		/// <summary>
		/// Queues a call of the applet's method for when the event being handled has returned;
		/// outside a request it runs at once.
		/// </summary>
		internal static Result Defer(VisualApplet applet, string method, object[] args)
		{
			RequestState state = Current;
			if (state == null)
			{
				bool found;
				return AsResult(Invoke(applet, method, args, out found));
			}
			state.Deferred.Add(new object[] { applet, method, args });
			return Result.Success;
		}

		/// <summary>
		/// The next queued call (applet, method, arguments), taken off the queue; null when none.
		/// </summary>
		internal static object[] TakeDeferred()
		{
			RequestState state = Current;
			if (state == null || state.Deferred.Count == 0)
			{
				return null;
			}
			object[] next = state.Deferred[0];
			state.Deferred.RemoveAt(0);
			return next;
		}

		internal static RequestState BeginRequest()
		{
			RequestState state = Current;
			if (state == null)
			{
				state = new RequestState();
				Current = state;
			}
			state.Depth++;
			return state;
		}

		/// <summary>
		/// Ends a host operation: the outermost end saves the state settings of every applet it woke.
		/// </summary>
		internal static void EndRequest()
		{
			RequestState state = Current;
			if (state == null)
			{
				return;
			}
			state.Depth--;
			if (state.Depth <= 0)
			{
				foreach (VisualApplet a in state.Active.ToArray())
				{
					if (!a.HostClosed)
					{
						a.HostSaveStateSettings(false);
					}
				}
				Current = null;
			}
		}

		/// <summary>
		/// Wakes an applet for this request: RetrieveStateSettings once, SaveStateSettings at the end.
		/// </summary>
		internal static void Activate(VisualApplet applet)
		{
			RequestState state = Current;
			if (applet == null || state == null || state.Active.Contains(applet))
			{
				return;
			}
			state.Active.Add(applet);
			applet.HostRetrieveStateSettings();
		}

		/// <summary>
		/// Records that the browser should show the applet's current window next (null: the start page).
		/// </summary>
		internal static void SetNextWindow(VisualApplet applet)
		{
			RequestState state = Current;
			if (state != null)
			{
				state.WindowChanged = true;
				state.NextWindow = applet;
			}
		}

		#endregion

		#region Opening and closing

		/// <summary>
		/// A new instance id: the applet's class name and a number, unique in the process.
		/// </summary>
		private static string NewInstanceId(Type type)
		{
			int n = System.Threading.Interlocked.Increment(ref m_Counter);
			return type.Name + "_" + n.ToString() + "_" + Guid.NewGuid().ToString("N").Substring(0, 6);
		}

		/// <summary>
		/// Text naming a moniker and its arguments, for the message about an applet not in this module.
		/// </summary>
		public static string DescribeCall(string moniker, object[] args)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(moniker);
			sb.Append("(");
			for (int i = 0; args != null && i < args.Length; i++)
			{
				if (i > 0)
				{
					sb.Append(", ");
				}
				sb.Append(DescribeValue(args[i]));
			}
			sb.Append(")");
			return sb.ToString();
		}

		private static string DescribeValue(object value)
		{
			if (value == null)
			{
				return "null";
			}
			if (value is string)
			{
				return "\"" + value + "\"";
			}
			if (value is IEnumerable)
			{
				List<string> parts = new List<string>();
				foreach (object o in (IEnumerable)value)
				{
					parts.Add(DescribeValue(o));
				}
				return "[" + string.Join(", ", parts.ToArray()) + "]";
			}
			return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Creates the applet named by the moniker, keeps it in the session and wires it to its
		/// parent; SetDefaultValues and RetrieveStateSettings run, InitView does not.
		/// Null when the moniker names no applet class of the loaded assemblies.
		/// </summary>
		public static VisualApplet Create(string moniker, VisualApplet parent, EventDelegate callback)
		{
			Type type = ServerApplication.FindType(moniker);
			if (type == null || !typeof(VisualApplet).IsAssignableFrom(type))
			{
				return null;
			}
			VisualApplet applet = (VisualApplet)Activator.CreateInstance(type, true);
			string id = NewInstanceId(type);
			applet.AppletID = id;
			applet.HostMoniker = moniker;
			applet.HostCallback = callback;
			applet.VContext = new VisualContext(id, null, parent != null ? parent.VContext.SourceID : null, id, moniker);
			if (parent != null)
			{
				applet.ParentDelegate = new VisualDelegate(parent.AppletID, parent.HostMoniker);
				parent.ChildDelegates.Add(new VisualDelegate(id, moniker));
			}
			Applets[id] = applet;
			BeginRequest();
			try
			{
				Activate(applet);
				applet.HostSetDefaultValues();
			}
			finally
			{
				EndRequest();
			}
			return applet;
		}

		/// <summary>
		/// Opens an applet: create by moniker, SetDefaultValues, then the InitView overload that fits
		/// the arguments. A moniker naming no loaded class queues a message naming it and its
		/// arguments, and the caller goes on (the result is a success with no data).
		/// </summary>
		public static Result Open(string moniker, VisualApplet parent, EventDelegate callback, object[] args, out VisualApplet applet)
		{
			Result res = Result.Success;
			applet = null;
			BeginRequest();
			try
			{
				applet = Create(moniker, parent, callback);
				if (applet == null)
				{
					AddMessage("The applet " + DescribeCall(moniker, args) + " is not part of this module.", CmdShowMessageBox.MessageBoxType.Warning);
					res = Result.NoDataFound;
				}
				else
				{
					bool found;
					try
					{
						res = AsResult(Invoke(applet, "InitView", args ?? new object[0], out found));
						if (!found)
						{
							res = new Result(7300020, ResultSeverity.Error, "No InitView of " + moniker + " takes " + DescribeCall("", args) + ".");
							AddMessage(res.Description, CmdShowMessageBox.MessageBoxType.Error);
						}
					}
					catch (TargetInvocationException e)
					{
						Exception inner = e.InnerException ?? e;
						applet.OpenErrorBox(inner);
						res = new Result(7300021, ResultSeverity.Error, inner.Message, inner);
					}
				}
			}
			finally
			{
				EndRequest();
			}
			return res;
		}

		/// <summary>
		/// Opens an applet from the start page and answers the URL the browser goes to: its window,
		/// the host's to-do or search page, or the message page when it opened no window.
		/// </summary>
		public static string OpenFromStart(string moniker, params object[] args)
		{
			string url = MessagePage;
			BeginRequest();
			try
			{
				VisualApplet applet;
				Result res = Open(moniker, null, null, args, out applet);
				if (applet != null && !applet.HostClosed)
				{
					if (applet.CurrentWindowUrl == null && applet is IToDoList)
					{
						applet.SetViewPage(ToDoPage);
					}
					if (applet.CurrentWindowUrl != null)
					{
						url = UrlOf(applet);
					}
					else
					{
						Discard(applet);
						if (PeekMessages().Count == 0)
						{
							AddMessage(res.Description, res.HasFailed ? CmdShowMessageBox.MessageBoxType.Error : CmdShowMessageBox.MessageBoxType.Warning);
						}
					}
				}
				else if (applet != null && applet.HostClosed)
				{
					url = PeekMessages().Count > 0 ? MessagePage : HomePage;
				}
			}
			finally
			{
				EndRequest();
			}
			return url;
		}

		/// <summary>
		/// Removes an applet that opened no window, with its children, without calling back.
		/// </summary>
		internal static void Discard(VisualApplet applet)
		{
			CloseApplet(applet, false, null);
		}

		/// <summary>
		/// Closes an applet: SaveStateSettings(true), CleanUpStateSettings, its children too; the
		/// browser goes back to the parent's window (or the start page); then the parent's callback
		/// gets the values.
		/// </summary>
		internal static Result CloseApplet(VisualApplet applet, bool callBack, object[] values)
		{
			Result res = Result.Success;
			if (applet == null || applet.HostClosed)
			{
				return res;
			}
			BeginRequest();
			try
			{
				foreach (VisualDelegate child in applet.ChildDelegates.ToArray())
				{
					VisualApplet c = Find(child);
					if (c != null)
					{
						CloseApplet(c, false, null);
					}
				}
				Activate(applet);
				applet.HostClosed = true;
				applet.HostSaveStateSettings(true);
				applet.HostCleanUpStateSettings();
				Applets.Remove(applet.AppletID);
				VisualApplet parent = Find(applet.ParentDelegate);
				if (parent != null)
				{
					parent.ChildDelegates.RemoveAll(d => d.AppletID == applet.AppletID);
				}
				if (callBack)
				{
					RequestState state = Current;
					bool wasShown = state == null || !state.WindowChanged || state.NextWindow == applet;
					if (wasShown || applet.CurrentWindowUrl != null)
					{
						SetNextWindow(WindowOwner(parent));
					}
					if (applet.HostCallback != null)
					{
						if (parent != null)
						{
							Activate(parent);
						}
						res = AsResult(applet.HostCallback(values ?? new object[0]));
					}
				}
			}
			finally
			{
				EndRequest();
			}
			return res;
		}

		/// <summary>
		/// The applet whose window shows the given one: itself when it has a window, else its parent's.
		/// </summary>
		internal static VisualApplet WindowOwner(VisualApplet applet)
		{
			VisualApplet a = applet;
			while (a != null && a.CurrentWindowUrl == null)
			{
				a = Find(a.ParentDelegate);
			}
			return a;
		}

		/// <summary>
		/// The URL of the applet's current window with its instance id in the query.
		/// </summary>
		public static string UrlOf(VisualApplet applet)
		{
			VisualApplet owner = WindowOwner(applet);
			if (owner == null)
			{
				return HomePage;
			}
			string url = owner.CurrentWindowUrl;
			return url + (url.Contains("?") ? "&" : "?") + AppletQueryKey + "=" + HttpUtility.UrlEncode(owner.AppletID);
		}

		/// <summary>
		/// A page path as the host keeps it: app-relative ("~/X.aspx").
		/// </summary>
		public static string NormalizeUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return url;
			}
			if (url.StartsWith("~/"))
			{
				return url;
			}
			if (url.StartsWith("/"))
			{
				string root = HttpRuntime.AppDomainAppVirtualPath ?? "/";
				if (root != "/" && url.StartsWith(root))
				{
					url = url.Substring(root.Length);
				}
				return "~/" + url.TrimStart('/');
			}
			return "~/" + url;
		}

		#endregion

		#region Invoking by reflection

		/// <summary>
		/// Turns a method's return value into a Result (void and others: success).
		/// </summary>
		internal static Result AsResult(object value)
		{
			Result r = value as Result;
			return r ?? Result.Success;
		}

		/// <summary>
		/// Calls the method with the name that fits the arguments, looking at the most derived
		/// declarations first: the same count of assignable parameters (the most specific one),
		/// else a single object[] parameter that receives the whole argument array, else a
		/// parameterless one. found tells whether a method was called.
		/// </summary>
		public static object Invoke(object target, string name, object[] args, out bool found)
		{
			found = false;
			if (target == null || string.IsNullOrEmpty(name))
			{
				return null;
			}
			object[] callArgs;
			MethodInfo m = ChooseMethod(target.GetType(), name, args ?? new object[0], out callArgs);
			if (m == null)
			{
				return null;
			}
			found = true;
			return m.Invoke(target, callArgs);
		}

		/// <summary>
		/// Finds the method that fits the arguments (see Invoke) and the arguments to pass it.
		/// </summary>
		public static MethodInfo ChooseMethod(Type type, string name, object[] args, out object[] callArgs)
		{
			callArgs = null;
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				MethodInfo best = null;
				MethodInfo arrayOne = null;
				MethodInfo noArgs = null;
				foreach (MethodInfo m in t.GetMethods(flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
					{
						continue;
					}
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == args.Length && Fits(ps, args))
					{
						if (best == null || MoreSpecific(ps, best.GetParameters()))
						{
							best = m;
						}
					}
					if (ps.Length == 1 && ps[0].ParameterType == typeof(object[]))
					{
						arrayOne = m;
					}
					if (ps.Length == 0)
					{
						noArgs = m;
					}
				}
				if (best != null)
				{
					callArgs = args;
					return best;
				}
				if (arrayOne != null)
				{
					callArgs = new object[] { args };
					return arrayOne;
				}
				if (noArgs != null && args.Length > 0 && name != "InitView")
				{
					callArgs = new object[0];
					return noArgs;
				}
			}
			return null;
		}

		private static bool Fits(ParameterInfo[] ps, object[] args)
		{
			for (int i = 0; i < ps.Length; i++)
			{
				Type pt = ps[i].ParameterType;
				if (pt.IsByRef)
				{
					return false;
				}
				if (args[i] == null)
				{
					if (pt.IsValueType && Nullable.GetUnderlyingType(pt) == null)
					{
						return false;
					}
				}
				else if (!pt.IsInstanceOfType(args[i]))
				{
					return false;
				}
			}
			return true;
		}

		private static bool MoreSpecific(ParameterInfo[] a, ParameterInfo[] b)
		{
			bool better = false;
			for (int i = 0; i < a.Length; i++)
			{
				Type ta = a[i].ParameterType;
				Type tb = b[i].ParameterType;
				if (ta == tb)
				{
					continue;
				}
				if (tb.IsAssignableFrom(ta))
				{
					better = true;
				}
				else if (ta.IsAssignableFrom(tb))
				{
					return false;
				}
			}
			return better;
		}

		#endregion
	}
}
