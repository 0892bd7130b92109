// Stand-in of the platform (Welririx.UI.Web), not the platform: only what the module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using Welririx.Core;
using Welririx.Core.AccessControl;

namespace Welririx.UI.Web
{
	/// <summary>
	/// What an applet knows of the request it works in.
	/// </summary>
	public class Context
	{
		private Hashtable m_ControlValues = new Hashtable();

		/// <summary>
		/// The applet's instance id in the session.
		/// </summary>
		public string InstanceId { get; set; }

		/// <summary>
		/// The page being built or posted; null between requests.
		/// </summary>
		public System.Web.UI.Page Page { get; set; }

		/// <summary>
		/// Id of the control that raised the event.
		/// </summary>
		public string SourceID { get; set; }

		/// <summary>
		/// Posted values by control id: string, bool or GridState.
		/// </summary>
		public Hashtable ControlValues
		{
			get { return m_ControlValues; }
			set { m_ControlValues = value ?? new Hashtable(); }
		}

		public HttpSessionState Session
		{
			get { return HttpContext.Current != null ? HttpContext.Current.Session : null; }
		}

		public IAccessUser CurrentUser
		{
			get { return AccessUser.Local; }
		}
	}

	/// <summary>
	/// The context of one applet: its instance, page and the applet it addresses.
	/// </summary>
	public class VisualContext : Context
	{
		public VisualContext()
		{
		}

		public VisualContext(string instanceId, System.Web.UI.Page page, string sourceId, string appletId, string moniker)
			: this(instanceId, page, sourceId, appletId, moniker, null, null)
		{
		}

		public VisualContext(string instanceId, System.Web.UI.Page page, string sourceId, string appletId, string moniker, Hashtable controlValues, object extra)
		{
			InstanceId = instanceId;
			Page = page;
			SourceID = sourceId;
			AppletID = appletId;
			Moniker = moniker;
			if (controlValues != null)
			{
				ControlValues = controlValues;
			}
		}

		public string AppletID { get; set; }
		public string Moniker { get; set; }
	}

	/// <summary>
	/// A reference to another applet in the session: its instance id and moniker.
	/// </summary>
	[Serializable]
	public class VisualDelegate
	{
		public VisualDelegate(string appletId, string moniker)
		{
			AppletID = appletId;
			Moniker = moniker;
		}

		public string AppletID { get; private set; }
		public string Moniker { get; private set; }
	}

	/// <summary>
	/// How a page's controls are checked on a postback.
	/// </summary>
	public enum PageValidationMode
	{
		To,
		NoValidation
	}

	/// <summary>
	/// A page of an applet and the component it shows.
	/// </summary>
	[Serializable]
	public class BusObjPageItem
	{
		public BusObjPageItem(string page, string moniker, string componentId)
		{
			PageName = page;
			Moniker = moniker;
			ComponentId = componentId;
		}

		public string PageName { get; private set; }
		public string Moniker { get; private set; }
		public string ComponentId { get; private set; }
	}

	[Serializable]
	public class BusObjPageCollection : List<BusObjPageItem>
	{
	}
}

namespace Welririx.UI.Web.Events
{
	/// <summary>
	/// A callback an applet hands to a child; the child's closing values are its arguments.
	/// </summary>
	public delegate Result EventDelegate(params object[] values);
}
