// Stand-in of the platform (Welririx.UI.Web), not the platform: only what the module calls.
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
	/// </summary>
	[Serializable]
	public abstract class VisualApplet
	{
		private readonly Hashtable m_State = new Hashtable();
		private readonly List<VisualDelegate> m_ChildDelegates = new List<VisualDelegate>();
		[NonSerialized]
		private VisualContext m_VContext = new VisualContext();
		private ComponentList m_CompList;

		protected VisualApplet()
		{
			m_CompList = new ComponentList(CurrentUser);
		}

		#region Identity and context

		public string AppletID { get; set; }

		public VisualContext VContext
		{
			get { return m_VContext; }
			set { m_VContext = value; }
		}

		public Context Context
		{
			get { return m_VContext; }
		}

		public ComponentList CompList
		{
			get { return m_CompList; }
		}

		public IAccessUser CurrentUser
		{
			get { return AccessUser.Local; }
		}

		public Welririx.UI.Web.Controls.Page Page
		{
			get { return m_VContext == null ? null : m_VContext.Page as Welririx.UI.Web.Controls.Page; }
		}

		/// <summary>
		/// The virtual folder of the module's pages.
		/// </summary>
		public string PagePath
		{
			get { return "~"; }
		}

		protected virtual string PageUrl
		{
			get { return null; }
		}

		public VisualDelegate ParentDelegate { get; set; }

		public List<VisualDelegate> ChildDelegates
		{
			get { return m_ChildDelegates; }
		}

		public bool IsClean { get; set; }
		public bool PerformToWindow { get; set; }
		public PageValidationMode PageValidationMode { get; set; }

		/// <summary>
		/// True while the applet's own window page is being built.
		/// </summary>
		public bool InViewPage
		{
			get { return Page != null; }
		}

		#endregion

		#region Lifecycle hooks

		protected virtual Result SetDefaultValues()
		{
			return Result.Success;
		}

		public virtual Result InitView()
		{
			return Result.Success;
		}

		public virtual Result InitView(object key)
		{
			return Result.Success;
		}

		protected virtual Result InitialLoad()
		{
			return Result.Success;
		}

		protected virtual Result InitialLoad(string id)
		{
			return Result.Success;
		}

		protected virtual Result RetrieveStateSettings()
		{
			return Result.Success;
		}

		protected virtual void SaveStateSettings()
		{
		}

		protected virtual void SaveStateSettings(bool final)
		{
			SaveStateSettings();
		}

		protected virtual void CleanUpStateSettings()
		{
		}

		public virtual Result OnValidate()
		{
			return Result.Success;
		}

		public virtual Result GetMainBusObjPageCollection(out BusObjPageCollection BusObjColl)
		{
			BusObjColl = new BusObjPageCollection();
			return Result.Success;
		}

		#endregion

		#region State values

		public object GetStateValue(string name)
		{
			return m_State[name];
		}

		public void SaveStateValue(string name, object value)
		{
			m_State[name] = value;
		}

		public void ClearStateValue(string name)
		{
			m_State.Remove(name);
		}

		#endregion

		#region Components

		public object NewComponent(string moniker)
		{
			return ServerApplication.NewComponent(moniker, null, CurrentUser);
		}

		public object NewComponent(string moniker, object user)
		{
			return ServerApplication.NewComponent(moniker, null, user ?? CurrentUser);
		}

		public T NewComponent<T>() where T : class
		{
			return ServerApplication.NewComponent<T>(CurrentUser);
		}

		#endregion

		#region Windows and children

		public Result OpenWindow(string url, int width, int height)
		{
			return Result.Success;
		}

		public Result OpenModalWindow(string url, int width, int height, string title)
		{
			return Result.Success;
		}

		public Result SetViewPage(string url)
		{
			return Result.Success;
		}

		public Result CloseView(params object[] values)
		{
			return Result.Success;
		}

		public Result CloseModalView(params object[] values)
		{
			return Result.Success;
		}

		public Result ReturnToHomePage()
		{
			return Result.Success;
		}

		public Result CallChildApplet(string moniker, EventDelegate callback, params object[] args)
		{
			return Result.Success;
		}

		public Result SystemPopupClosed(params object[] values)
		{
			return Result.Success;
		}

		public object GetDelegateProperty(VisualDelegate target, string property)
		{
			return null;
		}

		public static Result CallEventProc(VisualContext context, string method, object source, object[] args)
		{
			return Result.Success;
		}

		public Result ToChildApplets()
		{
			return Result.Success;
		}

		#endregion

		#region Messages

		public Result OpenErrorBox(Exception e)
		{
			return OpenMessageBox(e.Message, CmdShowMessageBox.MessageBoxType.Error);
		}

		public Result OpenMessageBox(string text)
		{
			return OpenMessageBox(text, CmdShowMessageBox.MessageBoxType.Ok);
		}

		public Result OpenMessageBox(string text, CmdShowMessageBox.MessageBoxType type)
		{
			return Result.Success;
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

		public object GetControlValue(string id)
		{
			return id == null ? null : m_VContext.ControlValues[id];
		}

		public object GetControlValueContaining(string part)
		{
			foreach (DictionaryEntry e in m_VContext.ControlValues)
			{
				if (e.Key.ToString().Contains(part)) return e.Value;
			}
			return null;
		}

		public object GetControlValContaining(string part)
		{
			return GetControlValueContaining(part);
		}

		public T GetControlValContaining<T>(string part) where T : class
		{
			foreach (DictionaryEntry e in m_VContext.ControlValues)
			{
				if (e.Key.ToString().Contains(part) && e.Value is T) return (T)e.Value;
			}
			return null;
		}

		public T GetControlValueContaining<T>(string part) where T : class
		{
			return GetControlValContaining<T>(part);
		}

		public Result SetControlValue(string id, object value)
		{
			m_VContext.ControlValues[id] = value;
			return Result.Success;
		}

		public Result SetControlValueContaining(string part, object value)
		{
			foreach (object key in new ArrayList(m_VContext.ControlValues.Keys))
			{
				if (key.ToString().Contains(part)) return SetControlValue(key.ToString(), value);
			}
			return Result.Success;
		}

		public Result SetControlAttribute(string id, string attribute, object value)
		{
			return Result.Success;
		}

		public Result ShowControl(string id, bool visible)
		{
			return SetControlAttribute(id, "Visible", visible);
		}

		public Result SetValidationMessage(string id, string message)
		{
			return Result.Success;
		}

		public string GetDecoratedName(string id)
		{
			return id;
		}

		public Control FindControl(string id)
		{
			return null;
		}

		public T FindControl<T>(string id) where T : Control
		{
			return FindControl(id) as T;
		}

		public bool ValidatePageControls()
		{
			return true;
		}

		public Result UpdateGridStates()
		{
			return Result.Success;
		}

		protected virtual Result DeleteGridRows(GridState gs)
		{
			return Result.Success;
		}

		protected virtual Result DeleteGridRows(GridState gs, string componentId)
		{
			return DeleteGridRows(gs);
		}

		public Result FillTab(string paneId, string tabId, string url)
		{
			return Result.Success;
		}

		public Result SwapView(string containerId, string url, out CmdSwapView command)
		{
			command = new CmdSwapView(containerId, url);
			return Result.Success;
		}

		public Result SetCurrentTab(string paneId, string tabId)
		{
			return Result.Success;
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
		public object PrimaryKey { get; set; }

		public virtual Result InitViewEx(object key, UserControlContainer ucc)
		{
			PrimaryKey = key;
			return Result.Success;
		}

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
		public virtual Result InitInfoViewer(object key, string componentName)
		{
			SaveStateValue("InfoViewerInitVal", key);
			SaveStateValue("InfoViewerComponentName", componentName);
			return Result.Success;
		}

		public virtual Result InfoEditButtonClicked(string editID)
		{
			return Result.Success;
		}

		public virtual Result InfoNextButtonClicked(object val, bool windowClosed)
		{
			return Result.Success;
		}

		public virtual Result InfoPreviousButtonClicked(object val, bool windowClosed)
		{
			return Result.Success;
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
		Result SetToDoListGridId(string gridId);
		Result InitializeToDoListGrid(Grid grid, IAccessUser user, System.Collections.Specialized.StringDictionary parameters);
		Result UpdateToDoListGrid(string gridId, GridState gstate, IAccessUser user, System.Collections.Specialized.StringDictionary parameters);
		Result PopulateToDoListActionCommands(MenuCommandCollection commands);
	}
}
