using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// The start page: one form per top-level job; a posted job opens its applet through the host
	/// and the browser goes to the applet's window (or to the message page when it opened none).
	/// </summary>
	public class StartPage : System.Web.UI.Page
	{
		#region Monikers

		private const string ViewerMoniker = "Welririx.CDR.CodeEnforcement.CaseReviewViewerApplet";
		private const string RecordMoniker = "Welririx.CDR.CodeEnforcement.CaseReviewRecordResultApplet";
		private const string RecordGroupMoniker = "Welririx.CDR.CodeEnforcement.CaseReviewRecordResultGroupApplet";
		private const string AssignMoniker = "Welririx.CDR.CodeEnforcement.CaseReviewAssignToApplet";
		private const string CreateMoniker = "Welririx.CDR.CodeEnforcement.CreateCaseReviewApplet";
		private const string SearchMoniker = "Welririx.CDR.CodeEnforcement.CaseReviewRecordResultSearchApplet";
		private const string ToDoMoniker = "Welririx.CDR.CodeEnforcement.CaseReviewCheckToDoListApplet";
		private const string DetailLogMoniker = "Welririx.CDR.CodeEnforcement.CaseReviewDetailLogApplet";

		#endregion

		protected System.Web.UI.WebControls.Literal litMessages;

		override protected void OnInit(EventArgs e)
		{
			this.Load += new System.EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			if (Request.HttpMethod == "POST" && Request.Form["job"] != null)
			{
				string url = OpenJob(Request.Form["job"], (Request.Form["key"] ?? "").Trim());
				if (url != null)
				{
					Response.Redirect(url, false);
					Context.ApplicationInstance.CompleteRequest();
					return;
				}
			}
			litMessages.Text = PageFlow.MessageBoxHtml(AppletHost.TakeMessages());
		}

		/// <summary>
		/// Opens the job's applet with the typed key(s); answers the URL to go to, or null to stay
		/// on the start page with a message.
		/// </summary>
		private string OpenJob(string job, string key)
		{
			switch (job)
			{
				case "viewer":
					return AppletHost.OpenFromStart(ViewerMoniker, IntOrText(key));
				case "record":
					return AppletHost.OpenFromStart(RecordMoniker, IntOrText(key));
				case "recordgroup":
				{
					List<int> keys = ParseKeys(key);
					return keys == null ? null : AppletHost.OpenFromStart(RecordGroupMoniker, keys.ToArray());
				}
				case "assign":
				{
					List<int> keys = ParseKeys(key);
					return keys == null ? null : AppletHost.OpenFromStart(AssignMoniker, new ArrayList(keys));
				}
				case "create":
					return key.Length == 0 ? AppletHost.OpenFromStart(CreateMoniker) : AppletHost.OpenFromStart(CreateMoniker, key);
				case "search":
				{
					List<int> keys = key.Length == 0 ? new List<int>() : ParseKeys(key);
					return keys == null ? null : keys.Count == 0 ? AppletHost.OpenFromStart(SearchMoniker) : AppletHost.OpenFromStart(SearchMoniker, keys[0]);
				}
				case "todo":
					return AppletHost.OpenFromStart(ToDoMoniker);
				case "detaillog":
					return AppletHost.OpenFromStart(DetailLogMoniker, key);
			}
			AppletHost.AddMessage("Unknown job " + job + ".", CmdShowMessageBox.MessageBoxType.Error);
			return null;
		}

		/// <summary>
		/// The key as an int when it is a whole number, else the text as typed (the applet decides).
		/// </summary>
		private static object IntOrText(string key)
		{
			int n;
			return int.TryParse(key, out n) ? (object)n : key;
		}

		/// <summary>
		/// Comma-separated keys as ints; null (with a message) when one is not a number or
		/// none is given.
		/// </summary>
		private static List<int> ParseKeys(string text)
		{
			List<int> keys = new List<int>();
			foreach (string part in text.Split(new char[] { ',', ' ', ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int n;
				if (!int.TryParse(part, out n))
				{
					AppletHost.AddMessage("The key \"" + part + "\" is not a number.", CmdShowMessageBox.MessageBoxType.Error);
					return null;
				}
				keys.Add(n);
			}
			if (keys.Count == 0)
			{
				AppletHost.AddMessage("Type at least one review key.", CmdShowMessageBox.MessageBoxType.Error);
				return null;
			}
			return keys;
		}
	}
}
