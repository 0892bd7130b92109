// Stand-in of the platform (Welririx.Core), not the platform: only what the module calls.
using System;
using System.Globalization;

namespace Welririx.Core
{
	/// <summary>
	/// How bad a result is; Error and above count as failed.
	/// </summary>
	public enum ResultSeverity
	{
		Success,
		Debug,
		Error
	}

	/// <summary>
	/// Outcome of an operation; results add up with +, the worst one decides.
	/// </summary>
	[Serializable]
	public class Result
	{
		private readonly long m_Code;
		private readonly ResultSeverity m_Severity;
		private readonly string m_Description;
		private readonly bool m_NoDataFound;

		/// <summary>
		/// A plain success.
		/// </summary>
		public static Result Success
		{
			get { return new Result(0, ResultSeverity.Success, ""); }
		}

		/// <summary>
		/// A success that found no data.
		/// </summary>
		public static Result NoDataFound
		{
			get { return new Result(0, ResultSeverity.Success, "No data found.", true); }
		}

		public Result(long code, ResultSeverity severity, string description)
			: this(code, severity, description, false)
		{
		}

		public Result(long code, ResultSeverity severity, string description, Exception exception)
			: this(code, severity, description, false)
		{
		}

		public Result(object source, long code, ResultSeverity severity, string description)
			: this(code, severity, description, false)
		{
		}

		private Result(long code, ResultSeverity severity, string description, bool noData)
		{
			m_Code = code;
			m_Severity = severity;
			m_Description = description ?? "";
			m_NoDataFound = noData;
		}

		public long Code { get { return m_Code; } }
		public string Description { get { return m_Description; } }
		public bool HasFailed { get { return m_Severity >= ResultSeverity.Error; } }
		public bool IsSuccess { get { return !HasFailed; } }
		public bool IsNoDataFound { get { return m_NoDataFound; } }

		/// <summary>
		/// Joins two results: the more severe one gives code and text, "no data" sticks.
		/// </summary>
		public static Result operator +(Result a, Result b)
		{
			if (a == null) return b;
			if (b == null) return a;
			Result worst = b.m_Severity > a.m_Severity ? b : a;
			return new Result(worst.m_Code, worst.m_Severity, worst.m_Description, a.m_NoDataFound || b.m_NoDataFound);
		}

		public override string ToString()
		{
			return m_Severity + " " + m_Code + ": " + m_Description;
		}
	}

	/// <summary>
	/// Values that stand for "not set".
	/// </summary>
	public static class NullDefault
	{
		public const string StringDefault = "";
		public static readonly DateTime DateTimeDefault = DateTime.MinValue;
	}

	/// <summary>
	/// Lenient conversions used on posted and stored values.
	/// </summary>
	public static class Converter
	{
		public static int CastToInt(object value)
		{
			if (value == null || value is DBNull) return 0;
			if (value is int) return (int)value;
			int result;
			string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
			if (int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out result)) return result;
			double d;
			if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out d)) return (int)d;
			return 0;
		}

		public static string CastToString(object value)
		{
			if (value == null || value is DBNull) return NullDefault.StringDefault;
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Splits a moniker "Welririx.Family.Part.Component" into family and component name.
	/// </summary>
	public static class Moniker
	{
		public static string GetFamilyName(string moniker)
		{
			if (string.IsNullOrEmpty(moniker)) return "";
			string name = moniker.StartsWith("Welririx.") ? moniker.Substring(9) : moniker;
			int last = name.LastIndexOf('.');
			return last < 0 ? "" : name.Substring(0, last);
		}

		public static string GetCompName(string moniker)
		{
			if (string.IsNullOrEmpty(moniker)) return "";
			return moniker.Substring(moniker.LastIndexOf('.') + 1);
		}
	}
}
