// Stand-in of the platform (Welririx.UI.Web.Controls), not the platform: plain server controls
// that render plain HTML inside the page's form and post their values to the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.UI.Web;

namespace Welririx.UI.Web.Controls
{
	/// <summary>
	/// A page of an applet. The host finds the applet by the "applet" query value, sends posted
	/// values and the clicked control's method to it, binds the controls, applies the queued
	/// commands and renders, or redirects when the window changed.
	/// </summary>
	public class Page : System.Web.UI.Page
	{
		private readonly List<Command> m_Commands = new List<Command>();

		/// <summary>
		/// The title shown at the top of the page.
		/// </summary>
		public string HeaderTitle { get; set; }

		/// <summary>
		/// The commands queued for this render.
		/// </summary>
		public IList<Command> Commands
		{
			get { return m_Commands; }
		}

		/// <summary>
		/// Queues a command that changes what this render shows.
		/// </summary>
		public Result AddCommand(Command command)
		{
			Result res = Result.Success;
			if (command == null)
			{
				return new Result(7300070, ResultSeverity.Error, "No command.");
			}
			m_Commands.Add(command);
			return res;
		}

		/// <summary>
		/// The applet this page shows (set by the host for the request).
		/// </summary>
		public VisualApplet HostApplet { get; internal set; }

		/// <summary>
		/// The URL the host sends the browser to instead of rendering; null to render.
		/// </summary>
		public string HostRedirectUrl { get; internal set; }

		/// <summary>
		/// Set by CmdUpdateRecordSuccess: the page says the record was saved.
		/// </summary>
		public bool HostRecordSaved { get; internal set; }

		/// <summary>
		/// True while the host runs the applets for the request: what they set on controls is kept.
		/// </summary>
		internal bool HostTracking { get; set; }

		/// <summary>
		/// True for host pages that show no applet (the message page).
		/// </summary>
		protected internal virtual bool IsStandalone
		{
			get { return false; }
		}

		/// <summary>
		/// Lets a host page build its controls once the applet is known, before values are posted.
		/// </summary>
		protected internal virtual void HostPrepare(VisualApplet applet)
		{
		}

		/// <summary>
		/// Lets a host page handle an event value of its own; true when handled.
		/// </summary>
		protected internal virtual bool HostEvent(VisualApplet applet, string eventValue)
		{
			return false;
		}

		/// <summary>
		/// Lets a host page do its first-load work after the applet's InitialLoad.
		/// </summary>
		protected internal virtual void HostFirstLoad(VisualApplet applet)
		{
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			PageFlow.Process(this);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (HostRedirectUrl != null)
			{
				return;
			}
			base.Render(writer);
		}

		protected override void OnUnload(EventArgs e)
		{
			PageFlow.Release(this);
			base.OnUnload(e);
		}
	}

	/// <summary>
	/// A page showing one record with Next, Previous and Edit (buttons whose Method is
	/// InfoNextButtonClicked, InfoPreviousButtonClicked, InfoEditButtonClicked). A page with an
	/// Edit button shows the record read-only until the applet is in edit mode; a saved record
	/// (CmdUpdateRecordSuccess) leaves edit mode.
	/// </summary>
	public class InfoViewerPage : Page
	{
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			InfoViewerApplet viewer = HostApplet as InfoViewerApplet;
			if (viewer == null || HostRedirectUrl != null)
			{
				return;
			}
			if (HostRecordSaved)
			{
				viewer.ClearStateValue(InfoViewerApplet.EditModeState);
			}
			List<BoundControl> boxes = new List<BoundControl>();
			bool hasEdit = false;
			CollectBoxes(this, viewer, boxes, ref hasEdit);
			if (!hasEdit || viewer.InEditMode)
			{
				return;
			}
			foreach (BoundControl box in boxes)
			{
				EditBox eb = box as EditBox;
				if (eb != null)
				{
					eb.ReadOnly = true;
				}
				else
				{
					box.Enabled = false;
				}
			}
		}

		private static void CollectBoxes(Control root, VisualApplet viewer, List<BoundControl> boxes, ref bool hasEdit)
		{
			foreach (Control c in root.Controls)
			{
				Button b = c as Button;
				if (b != null && b.Method == "InfoEditButtonClicked")
				{
					hasEdit = true;
				}
				if (c is IPostingControl && c is BoundControl && PageFlow.OwnerOf(c) == viewer)
				{
					boxes.Add((BoundControl)c);
				}
				CollectBoxes(c, viewer, boxes, ref hasEdit);
			}
		}
	}

	/// <summary>
	/// A control that posts a value (string, bool or GridState) to the host.
	/// </summary>
	public interface IPostingControl
	{
		/// <summary>
		/// Reads the control's value from the posted form; false when the form did not carry it.
		/// </summary>
		bool ReadPost(HttpRequest request, out object value);
	}

	/// <summary>
	/// Base of the module's controls: Bind names "CompListId.Path", Method the applet method a
	/// click calls, Required a box that must be filled. Child controls in markup are kept as
	/// children (containers: GroupBox, NavigationBar, TabPane, TabPage, UserControlContainer).
	/// </summary>
	[ParseChildren(false)]
	[PersistChildren(true)]
	public abstract class BoundControl : WebControl
	{
		/// <summary>
		/// The property path the control shows: "CompListId.Property.Path".
		/// </summary>
		public string Bind { get; set; }

		/// <summary>
		/// The applet method a click calls.
		/// </summary>
		public string Method { get; set; }

		/// <summary>
		/// True when the box must be filled.
		/// </summary>
		public bool Required { get; set; }

		/// <summary>
		/// The label shown before the control.
		/// </summary>
		public string Caption { get; set; }

		/// <summary>
		/// A validation message shown beside the control.
		/// </summary>
		public string ValidationMessage { get; set; }

		/// <summary>
		/// Set when the posted text could not be written to the bound property.
		/// </summary>
		internal bool HostKeepPosted { get; set; }

		/// <summary>
		/// Shown or hidden; what the applet sets holds on the later requests of its window.
		/// </summary>
		public override bool Visible
		{
			get { return base.Visible; }
			set
			{
				base.Visible = value;
				PageFlow.Remember(this, "Visible", value);
			}
		}

		/// <summary>
		/// Enabled or locked; what the applet sets holds on the later requests of its window.
		/// </summary>
		public override bool Enabled
		{
			get { return base.Enabled; }
			set
			{
				base.Enabled = value;
				PageFlow.Remember(this, "Enabled", value);
			}
		}

		protected void RenderCaption(HtmlTextWriter writer)
		{
			if (!string.IsNullOrEmpty(Caption))
			{
				writer.Write("<label for=\"" + ClientID + "\">" + HttpUtility.HtmlEncode(Caption) + "</label> ");
			}
		}

		protected void RenderValidation(HtmlTextWriter writer)
		{
			if (Required)
			{
				writer.Write("<span class=\"required\">*</span>");
			}
			if (!string.IsNullOrEmpty(ValidationMessage))
			{
				writer.Write(" <span class=\"validation\" id=\"" + ClientID + "_Msg\">" + HttpUtility.HtmlEncode(ValidationMessage) + "</span>");
			}
		}

		protected string Attr(string name, string value)
		{
			return value == null ? "" : " " + name + "=\"" + HttpUtility.HtmlAttributeEncode(value) + "\"";
		}
	}

	/// <summary>
	/// A text box; Rows above 1 makes it multi-line; DataType asks for a date or a number; with a
	/// Method it is a lookup box whose button calls that method.
	/// </summary>
	public class EditBox : BoundControl, IPostingControl
	{
		/// <summary>
		/// The text shown.
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Lines of a multi-line box.
		/// </summary>
		public int Rows { get; set; }

		/// <summary>
		/// The kind of value the box takes ("Date", "Number" or empty for text).
		/// </summary>
		public string DataType { get; set; }

		/// <summary>
		/// True for a box that shows its value without taking input.
		/// </summary>
		public bool ReadOnly { get; set; }

		/// <summary>
		/// Reads the box's text from the form.
		/// </summary>
		public bool ReadPost(HttpRequest request, out object value)
		{
			value = request.Form[UniqueID];
			return value != null && Enabled && !ReadOnly;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<span class=\"field\" id=\"" + ClientID + "_Outer\">");
			RenderCaption(writer);
			string state = (!Enabled ? " disabled=\"disabled\"" : "") + (ReadOnly ? " readonly=\"readonly\"" : "");
			if (Rows > 1)
			{
				writer.Write("<textarea id=\"" + ClientID + "\" name=\"" + UniqueID + "\" rows=\"" + Rows + "\"" + state + ">" + HttpUtility.HtmlEncode(Text ?? "") + "</textarea>");
			}
			else
			{
				writer.Write("<input type=\"text\" id=\"" + ClientID + "\" name=\"" + UniqueID + "\"" + Attr("value", Text ?? "") + state + " />");
			}
			if (!string.IsNullOrEmpty(Method))
			{
				// A lookup box: its button calls Method with the box as the source control.
				writer.Write(" <button type=\"submit\" class=\"lookup\" id=\"" + ClientID + "_Lookup\" name=\"" + AppletHost.EventField + "\"" + Attr("value", UniqueID) + (!Enabled || ReadOnly ? " disabled=\"disabled\"" : "") + ">...</button>");
			}
			RenderValidation(writer);
			writer.Write("</span>");
		}
	}

	/// <summary>
	/// A check box; posts a bool.
	/// </summary>
	public class CheckBox : BoundControl, IPostingControl
	{
		/// <summary>
		/// True when ticked.
		/// </summary>
		public bool Checked { get; set; }

		/// <summary>
		/// The text beside the box.
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Reads the box from the form (a hidden field tells that it was on the form).
		/// </summary>
		public bool ReadPost(HttpRequest request, out object value)
		{
			value = null;
			if (request.Form[UniqueID + "$on"] == null || !Enabled)
			{
				return false;
			}
			value = request.Form[UniqueID] != null;
			return true;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<span class=\"field\" id=\"" + ClientID + "_Outer\">");
			writer.Write("<input type=\"hidden\" name=\"" + UniqueID + "$on\" value=\"1\" />");
			writer.Write("<input type=\"checkbox\" id=\"" + ClientID + "\" name=\"" + UniqueID + "\" value=\"on\"" + (Checked ? " checked=\"checked\"" : "") + (!Enabled ? " disabled=\"disabled\"" : "") + " />");
			string label = Text ?? Caption;
			if (!string.IsNullOrEmpty(label))
			{
				writer.Write(" <label for=\"" + ClientID + "\">" + HttpUtility.HtmlEncode(label) + "</label>");
			}
			RenderValidation(writer);
			writer.Write("</span>");
		}
	}

	/// <summary>
	/// A multi-line comments box.
	/// </summary>
	public class HTMLComments : BoundControl, IPostingControl
	{
		/// <summary>
		/// The text shown.
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Reads the text from the form.
		/// </summary>
		public bool ReadPost(HttpRequest request, out object value)
		{
			value = request.Form[UniqueID];
			return value != null && Enabled;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<span class=\"field\" id=\"" + ClientID + "_Outer\">");
			RenderCaption(writer);
			writer.Write("<textarea id=\"" + ClientID + "\" name=\"" + UniqueID + "\" rows=\"4\"" + (!Enabled ? " disabled=\"disabled\"" : "") + ">" + HttpUtility.HtmlEncode(Text ?? "") + "</textarea>");
			RenderValidation(writer);
			writer.Write("</span>");
		}
	}

	/// <summary>
	/// A text that can be bound.
	/// </summary>
	public class Label : BoundControl
	{
		/// <summary>
		/// The text shown.
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Same as Visible.
		/// </summary>
		public bool IsVisible
		{
			get { return Visible; }
			set { Visible = value; }
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if (!string.IsNullOrEmpty(Method))
			{
				// A label with a Method is a link: a click calls that method.
				writer.Write("<button type=\"submit\" class=\"textbutton\" id=\"" + ClientID + "\" name=\"" + AppletHost.EventField + "\"" + Attr("value", UniqueID) + ">" + HttpUtility.HtmlEncode(Text ?? ID) + "</button>");
				return;
			}
			writer.Write("<span class=\"label\" id=\"" + ClientID + "\">");
			RenderCaption(writer);
			writer.Write(HttpUtility.HtmlEncode(Text ?? ""));
			writer.Write("</span>");
		}
	}

	/// <summary>
	/// A bound text shown as it is.
	/// </summary>
	public class TextTemplate : BoundControl
	{
		/// <summary>
		/// The text shown.
		/// </summary>
		public string Text { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<span class=\"text\" id=\"" + ClientID + "\">");
			RenderCaption(writer);
			writer.Write(HttpUtility.HtmlEncode(Text ?? ""));
			writer.Write("</span>");
		}
	}

	/// <summary>
	/// A button; a click posts the form and calls the applet's Method.
	/// </summary>
	public class Button : BoundControl
	{
		/// <summary>
		/// The button's text.
		/// </summary>
		public string Text { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<button type=\"submit\" class=\"" + (this is TextButton ? "textbutton" : "button") + "\" id=\"" + ClientID + "\" name=\"" + AppletHost.EventField + "\"" + Attr("value", UniqueID) + (!Enabled ? " disabled=\"disabled\"" : "") + ">" + HttpUtility.HtmlEncode(Text ?? ID) + "</button>");
			RenderValidation(writer);
		}
	}

	/// <summary>
	/// A button shown as a link.
	/// </summary>
	public class TextButton : Button
	{
	}

	/// <summary>
	/// A bar of buttons.
	/// </summary>
	public class NavigationBar : BoundControl
	{
		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div class=\"navbar\" id=\"" + ClientID + "\">");
			RenderChildren(writer);
			writer.Write("</div>");
		}
	}

	/// <summary>
	/// A framed group of controls with a title.
	/// </summary>
	public class GroupBox : BoundControl
	{
		/// <summary>
		/// The title.
		/// </summary>
		public string Text { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<fieldset class=\"groupbox\" id=\"" + ClientID + "\">");
			if (!string.IsNullOrEmpty(Text))
			{
				writer.Write("<legend>" + HttpUtility.HtmlEncode(Text) + "</legend>");
			}
			RenderChildren(writer);
			writer.Write("</fieldset>");
		}
	}

	/// <summary>
	/// Tabs: a strip of the visible TabPage children and the current tab's content.
	/// </summary>
	public class TabPane : BoundControl
	{
		/// <summary>
		/// The id of the current tab; the host sets it from the applet's state.
		/// </summary>
		public string CurrentTab { get; set; }

		/// <summary>
		/// The visible tab pages in order.
		/// </summary>
		public List<TabPage> TabPages
		{
			get
			{
				List<TabPage> list = new List<TabPage>();
				foreach (Control c in Controls)
				{
					TabPage t = c as TabPage;
					if (t != null)
					{
						list.Add(t);
					}
				}
				return list;
			}
		}

		/// <summary>
		/// The tab the pane shows: the current one when visible, else the first visible one.
		/// </summary>
		internal TabPage ShownTab()
		{
			List<TabPage> tabs = TabPages;
			TabPage current = null;
			foreach (TabPage t in tabs)
			{
				if (t.Visible && t.ID == CurrentTab)
				{
					current = t;
				}
			}
			foreach (TabPage t in tabs)
			{
				if (current == null && t.Visible)
				{
					current = t;
				}
			}
			return current;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			List<TabPage> tabs = TabPages;
			TabPage current = ShownTab();
			writer.Write("<div class=\"tabpane\" id=\"" + ClientID + "\"><div class=\"tabstrip\">");
			foreach (TabPage t in tabs)
			{
				if (!t.Visible)
				{
					continue;
				}
				writer.Write("<button type=\"submit\" class=\"tab" + (t == current ? " current" : "") + "\" id=\"" + t.ClientID + "_Tab\" name=\"" + AppletHost.EventField + "\"" + Attr("value", t.UniqueID) + ">" + HttpUtility.HtmlEncode(t.Text ?? t.ID) + "</button>");
			}
			writer.Write("</div>");
			foreach (TabPage t in tabs)
			{
				if (!t.Visible)
				{
					continue;
				}
				t.IsCurrent = t == current;
				t.RenderControl(writer);
			}
			writer.Write("</div>");
		}
	}

	/// <summary>
	/// A tab of a TabPane; a click calls its Method on the applet named by AppletId (or the
	/// page's applet) with the tab page id as the first argument.
	/// </summary>
	public class TabPage : BoundControl
	{
		/// <summary>
		/// Moniker of the applet the tab belongs to.
		/// </summary>
		public string Moniker { get; set; }

		/// <summary>
		/// Instance id of the applet whose Method the tab calls.
		/// </summary>
		public string AppletId { get; set; }

		/// <summary>
		/// The tab's title.
		/// </summary>
		public string Text { get; set; }

		internal bool IsCurrent { get; set; }

		/// <summary>
		/// Loads the user control into the tab (replacing its content); the applet's
		/// InitialLoad(tab id) follows.
		/// </summary>
		public Result LoadContent(string url)
		{
			return PageFlow.LoadContent(this, url);
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div class=\"tabpage\" id=\"" + ClientID + "\"" + (IsCurrent ? "" : " style=\"display:none\"") + ">");
			RenderChildren(writer);
			writer.Write("</div>");
		}
	}

	/// <summary>
	/// The attachments area; the host shows what the access attributes allow.
	/// </summary>
	public class AttachmentsCtl : BoundControl
	{
		/// <summary>
		/// Access id for viewing.
		/// </summary>
		public int ViewAccessId { get; set; }

		/// <summary>
		/// Access id for deleting.
		/// </summary>
		public int DeleteAccessId { get; set; }

		/// <summary>
		/// Access id for adding.
		/// </summary>
		public int AddAccessId { get; set; }

		/// <summary>
		/// True when the user may see the attachments.
		/// </summary>
		public bool CanView { get; set; }

		/// <summary>
		/// True when the user may add attachments.
		/// </summary>
		public bool CanAdd { get; set; }

		/// <summary>
		/// True when the user may delete attachments.
		/// </summary>
		public bool CanDelete { get; set; }

		/// <summary>
		/// The attachments the Bind path gives, each shown by its FileName and Description.
		/// </summary>
		public System.Collections.IEnumerable Items { get; set; }

		private bool m_Refreshed;

		/// <summary>
		/// Applies the access attributes to the area's buttons.
		/// </summary>
		public void RefreshButtonAccess()
		{
			m_Refreshed = true;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<fieldset class=\"attachments\" id=\"" + ClientID + "\"><legend>Attachments</legend>");
			if (ViewAccessId == -1 || (m_Refreshed && !CanView))
			{
				writer.Write("<span class=\"noaccess\">No access to attachments.</span>");
			}
			else
			{
				System.Text.StringBuilder list = new System.Text.StringBuilder();
				foreach (object item in Items ?? new object[0])
				{
					list.Append("<li>" + HttpUtility.HtmlEncode(Binder.ToDisplay(Binder.GetItemValue(item, "FileName")))
						+ " - " + HttpUtility.HtmlEncode(Binder.ToDisplay(Binder.GetItemValue(item, "Description"))) + "</li>");
				}
				writer.Write(list.Length > 0 ? "<ul>" + list + "</ul>" : "<span>No attachments.</span>");
			}
			writer.Write("</fieldset>");
		}
	}

	/// <summary>
	/// Holds a contained applet's user control: with Moniker, the host creates that applet as a
	/// child of the page's applet and calls InitViewEx(key, container); the key is the value at
	/// KeyBind ("CompListId.Path") when given, else the page applet's record key.
	/// </summary>
	public class UserControlContainer : BoundControl
	{
		/// <summary>
		/// Moniker of the contained applet.
		/// </summary>
		public string Moniker { get; set; }

		/// <summary>
		/// Path of the key handed to the contained applet.
		/// </summary>
		public string KeyBind { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div class=\"container\" id=\"" + ClientID + "\">");
			RenderChildren(writer);
			writer.Write("</div>");
		}
	}

	/// <summary>
	/// One entry of an action menu.
	/// </summary>
	[Serializable]
	public class MenuCommand
	{
		/// <summary>
		/// An entry with its text and the applet method it calls.
		/// </summary>
		public MenuCommand(string text, string method)
		{
			Text = text;
			Method = method;
		}

		/// <summary>
		/// The entry's text.
		/// </summary>
		public string Text { get; private set; }

		/// <summary>
		/// The applet method the entry calls.
		/// </summary>
		public string Method { get; private set; }
	}

	/// <summary>
	/// The entries of an action menu.
	/// </summary>
	[Serializable]
	public class MenuCommandCollection : List<MenuCommand>
	{
	}
}
