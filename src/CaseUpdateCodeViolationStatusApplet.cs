using System;

using Welririx.Core;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Modal popup asking a new status code, status date and comments for the selected code
	/// violations; it closes with the three values, in that order, for the caller's callback.
	/// </summary>
	public class CaseUpdateCodeViolationStatusApplet : ChildVisualApplet
	{
		#region Constants

		/// <summary>
		/// The popup title.
		/// </summary>
		private const string POPUPTITLE = "Update Code Violation Status";

		#endregion

		#region Properties

		/// <summary>Gets the URL of the page used by this applet.</summary>
		protected override string PageUrl
		{
			get { return PagePath + "/CaseUpdateCodeViolationStatus.aspx"; }
		}

		#endregion

		#region Initialization

		/// <summary>
		/// Opens the popup.
		/// </summary>
		public override Result InitView()
		{
			Result res = Result.Success;

			try
			{
				res = OpenModalWindow(PageUrl, 500, 336, POPUPTITLE);
			}
			catch (Exception ex)
			{
				OpenErrorBox(ex);
			}
			return res;
		}

		#endregion

		#region Event Methods

		/// <summary>
		/// Closes with the status code, the status date and the comments; a box left empty is
		/// passed as its NullDefault value, so the caller leaves that field unchanged.
		/// </summary>
		public Result OnUpdateStatusOkay()
		{
			Result res = Result.Success;

			if (ValidatePageControls())
			{
				string statusCode = Converter.CastToString(GetControlValueContaining("ebStatusCode")).Trim();
				string comments = Converter.CastToString(GetControlValueContaining("hcComments")).Trim();
				DateTime statusDate = NullDefault.DateTimeDefault;
				string dateText = Converter.CastToString(GetControlValueContaining("ebStatusDateTime")).Trim();

				if (dateText.Length > 0 && !DateTime.TryParse(dateText, out statusDate))
				{
					res = SetValidationMessage(GetDecoratedName("ebStatusDateTime"), "Enter a valid date.");
				}
				else
				{
					res = CloseModalView(statusCode, statusDate, comments);
				}
			}
			return res;
		}

		/// <summary>
		/// Closes without values, so nothing is updated.
		/// </summary>
		public Result OnUpdateStatusCancel()
		{
			return CloseModalView();
		}

		#endregion
	}
}
