// Stand-in of the platform (Welririx.UI.Web.Controls), not the platform: only what the module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A page of an applet; commands queued by the applet change its next render.
	/// </summary>
	public class Page : System.Web.UI.Page
	{
		private readonly List<Command> m_Commands = new List<Command>();

		public string HeaderTitle { get; set; }

		public IList<Command> Commands
		{
			get { return m_Commands; }
		}

		public Result AddCommand(Command command)
		{
			m_Commands.Add(command);
			return Result.Success;
		}
	}

	/// <summary>
	/// A page showing one record with Next, Previous and Edit.
	/// </summary>
	public class InfoViewerPage : Page
	{
	}

	/// <summary>
	/// Base of the module's controls: Bind names "CompListId.Path".
	/// </summary>
	public abstract class BoundControl : WebControl
	{
		public string Bind { get; set; }
		public string Method { get; set; }
		public bool Required { get; set; }
	}

	public class EditBox : BoundControl
	{
		public string Text { get; set; }
	}

	public class CheckBox : BoundControl
	{
		public bool Checked { get; set; }
	}

	public class HTMLComments : BoundControl
	{
		public string Text { get; set; }
	}

	public class Label : BoundControl
	{
		public string Text { get; set; }

		public bool IsVisible
		{
			get { return Visible; }
			set { Visible = value; }
		}
	}

	public class TextTemplate : BoundControl
	{
		public string Text { get; set; }
	}

	public class Button : BoundControl
	{
		public string Text { get; set; }
	}

	public class TextButton : Button
	{
	}

	public class NavigationBar : BoundControl
	{
	}

	public class GroupBox : BoundControl
	{
		public string Text { get; set; }
	}

	public class TabPane : BoundControl
	{
	}

	/// <summary>
	/// A tab whose Method the applet named by Moniker loads.
	/// </summary>
	public class TabPage : BoundControl
	{
		public string Moniker { get; set; }
		public string AppletId { get; set; }
		public string Text { get; set; }

		/// <summary>
		/// Loads the user control into the tab.
		/// </summary>
		public Result LoadContent(string url)
		{
			Controls.Add(Page.LoadControl(url));
			return Result.Success;
		}
	}

	public class AttachmentsCtl : BoundControl
	{
		public int ViewAccessId { get; set; }
		public int DeleteAccessId { get; set; }
		public int AddAccessId { get; set; }
	}

	/// <summary>
	/// Holds a contained applet's user control.
	/// </summary>
	public class UserControlContainer : BoundControl
	{
		public string Moniker { get; set; }
	}

	/// <summary>
	/// One entry of an action menu.
	/// </summary>
	[Serializable]
	public class MenuCommand
	{
		public MenuCommand(string text, string method)
		{
			Text = text;
			Method = method;
		}

		public string Text { get; private set; }
		public string Method { get; private set; }
	}

	[Serializable]
	public class MenuCommandCollection : List<MenuCommand>
	{
	}
}
