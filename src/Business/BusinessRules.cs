using System;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// Result codes and small rules shared by the module's business components.
	/// </summary>
	public static class BusinessRules
	{
		#region Result codes

		/// <summary>No result code was given to record.</summary>
		public const long NoResultCode = 7310001;

		/// <summary>The result code is not in the result-code table.</summary>
		public const long UnknownResultCode = 7310002;

		/// <summary>The case was not found.</summary>
		public const long NoCase = 7310003;

		/// <summary>The review type is not one of the case's case type.</summary>
		public const long InvalidReviewType = 7310004;

		/// <summary>The component has no stored row to change.</summary>
		public const long NotStored = 7310005;

		/// <summary>The employee or department to assign was not found.</summary>
		public const long UnknownAssignee = 7310006;

		/// <summary>The detail type is already on the case or review, or is not given.</summary>
		public const long InvalidDetail = 7310007;

		#endregion

		#region Helpers

		/// <summary>
		/// True for null, empty and white-space codes and IDs (a stored blank is a single space).
		/// </summary>
		public static bool IsBlank(string value)
		{
			return value == null || value.Trim().Length == 0;
		}

		/// <summary>
		/// The value to store for a code or ID: a blank one becomes a single space.
		/// </summary>
		public static string Stored(string value)
		{
			return IsBlank(value) ? " " : value.Trim();
		}

		/// <summary>
		/// A failed result of the module.
		/// </summary>
		public static Result Fail(long code, string description)
		{
			return new Result(code, ResultSeverity.Error, description);
		}

		/// <summary>
		/// The employee ID of the user a component works for; the local user when none is set.
		/// </summary>
		public static string EmployeeIdOf(IComponent component)
		{
			IAccessUser user = (IAccessUser)UserOf(component);
			return user.Employee != null ? user.Employee.EmployeeID : NullDefault.StringDefault;
		}

		/// <summary>
		/// The user a component works for, for creating further components.
		/// </summary>
		public static object UserOf(IComponent component)
		{
			if (component != null && component.UserInfo != null && component.UserInfo.User != null)
			{
				return component.UserInfo.User;
			}
			return AccessUser.Local;
		}

		/// <summary>
		/// Creates the component that implements T for the user of the given component.
		/// </summary>
		public static T New<T>(IComponent owner) where T : class
		{
			return ServerApplication.NewComponent<T>(UserOf(owner));
		}

		/// <summary>
		/// True when the date is set.
		/// </summary>
		public static bool IsSet(DateTime value)
		{
			return value != NullDefault.DateTimeDefault;
		}

		#endregion
	}
}
