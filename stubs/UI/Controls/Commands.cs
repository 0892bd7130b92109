// Stand-in of the platform (Welririx.UI.Web.Controls), not the platform: only what the module calls.
using System;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A change an applet asks of the next render of its page.
	/// </summary>
	[Serializable]
	public abstract class Command
	{
	}

	/// <summary>
	/// Shows or hides a tab of a tab pane.
	/// </summary>
	[Serializable]
	public class CmdShowTab : Command
	{
		public CmdShowTab(string paneId, string tabId, bool visible)
		{
			PaneId = paneId;
			TabId = tabId;
			Visible = visible;
		}

		public string PaneId { get; private set; }
		public string TabId { get; private set; }
		public bool Visible { get; private set; }
	}

	/// <summary>
	/// Sets an attribute (Visible, Required, Enabled, CanAdd ...) of a control.
	/// </summary>
	[Serializable]
	public class CmdSetControlAttribute : Command
	{
		public CmdSetControlAttribute(string controlId, string attribute, object value)
		{
			ControlId = controlId;
			Attribute = attribute;
			Value = value;
		}

		public string ControlId { get; private set; }
		public string Attribute { get; private set; }
		public object Value { get; private set; }
	}

	/// <summary>
	/// Shows a validation message beside a control.
	/// </summary>
	[Serializable]
	public class CmdSetValidationMsg : Command
	{
		public CmdSetValidationMsg(string controlId, string message)
		{
			ControlId = controlId;
			Message = message;
		}

		public string ControlId { get; private set; }
		public string Message { get; private set; }
	}

	/// <summary>
	/// Shows a message box.
	/// </summary>
	[Serializable]
	public class CmdShowMessageBox : Command
	{
		public enum MessageBoxType
		{
			Ok,
			Warning,
			Error,
			Stop
		}

		public CmdShowMessageBox(string text, MessageBoxType type)
		{
			Text = text;
			Type = type;
		}

		public string Text { get; private set; }
		public MessageBoxType Type { get; private set; }
	}

	/// <summary>
	/// Disables or enables a button, alone or inside a navigation bar.
	/// </summary>
	[Serializable]
	public class CmdSetInternalButtonDisabled : Command
	{
		public CmdSetInternalButtonDisabled(string buttonId, bool disabled)
			: this(null, buttonId, disabled)
		{
		}

		public CmdSetInternalButtonDisabled(string navigationBarId, string buttonId, bool disabled)
		{
			NavigationBarId = navigationBarId;
			ButtonId = buttonId;
			Disabled = disabled;
		}

		public string NavigationBarId { get; private set; }
		public string ButtonId { get; private set; }
		public bool Disabled { get; private set; }
	}

	/// <summary>
	/// Shows or hides one command of an action button's menu.
	/// </summary>
	[Serializable]
	public class CmdSetActionButtonCommandsVisibility : Command
	{
		public CmdSetActionButtonCommandsVisibility(string buttonId, bool buttonVisible, string commandId, bool commandVisible)
		{
			ButtonId = buttonId;
			ButtonVisible = buttonVisible;
			CommandId = commandId;
			CommandVisible = commandVisible;
		}

		public string ButtonId { get; private set; }
		public bool ButtonVisible { get; private set; }
		public string CommandId { get; private set; }
		public bool CommandVisible { get; private set; }
	}

	/// <summary>
	/// Calls a method of a control.
	/// </summary>
	[Serializable]
	public class CmdInvokeMethod : Command
	{
		public CmdInvokeMethod(string controlId, string method)
		{
			ControlId = controlId;
			Method = method;
		}

		public string ControlId { get; private set; }
		public string Method { get; private set; }
	}

	/// <summary>
	/// Tells the page that the record was saved.
	/// </summary>
	[Serializable]
	public class CmdUpdateRecordSuccess : Command
	{
	}

	/// <summary>
	/// Loads another user control into a container.
	/// </summary>
	[Serializable]
	public class CmdSwapView : Command
	{
		public CmdSwapView(string containerId, string url)
		{
			ContainerId = containerId;
			Url = url;
		}

		public string ContainerId { get; private set; }
		public string Url { get; private set; }
	}
}
