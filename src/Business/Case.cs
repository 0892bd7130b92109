using System;
using System.Data;
using Welririx.AssetManagement;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Property;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// A code-enforcement case: its type, status, milestone, site, details, reviews and violated codes.
	/// </summary>
	[Serializable]
	[Table("CECASE")]
	public class Case : Component, ICase
	{
		#region Mapped properties

		/// <summary>The case key.</summary>
		[Column("APCASEKEY", Key = true, Identity = true)]
		public int CaseKey { get; set; }

		/// <summary>The case number users type.</summary>
		[Column("APNO")]
		public string CaseNumber { get; set; } = NullDefault.StringDefault;

		/// <summary>The case's name.</summary>
		[Column("CASENAME")]
		public string CaseName { get; set; } = NullDefault.StringDefault;

		/// <summary>The case type.</summary>
		[Column("CASETYPEKEY")]
		public ICaseType CaseType { get; set; }

		/// <summary>The case status.</summary>
		[Column("STATUS")]
		public ICaseInfoStatus CaseInfoStatus { get; set; }

		/// <summary>The milestone the case is at.</summary>
		[Column("PROCESSSTATEKEY")]
		public IProcessState ProcessState { get; set; }

		/// <summary>The site address.</summary>
		[Column("ADDRKEY")]
		public IAddress Address { get; set; }

		/// <summary>The site parcel.</summary>
		[Column("PARCELKEY")]
		public IParcel Parcel { get; set; }

		/// <summary>The site property.</summary>
		[Column("PROPERTYKEY")]
		public IProperty Property { get; set; }

		/// <summary>The asset the case is about, if any.</summary>
		[Column("ASSETKEY")]
		public IAsset Asset { get; set; }

		/// <summary>Start of a linear site, in feet.</summary>
		[Column("LINEARFROM")]
		public double LinearFromFeet { get; set; }

		/// <summary>End of a linear site, in feet.</summary>
		[Column("LINEARTO")]
		public double LinearToFeet { get; set; }

		/// <summary>When the case expires.</summary>
		[Column("EXPDTTM")]
		public DateTime ExpireDateTime { get; set; }

		/// <summary>The case's details.</summary>
		[Collection("Case")]
		public ICaseDetailCollection Details { get; set; }

		/// <summary>The case's reviews.</summary>
		[Collection("Case")]
		public IReviewCollection Reviews { get; set; }

		/// <summary>The case's violated codes.</summary>
		[Collection("Case")]
		public IViolatedCodeCollection CodeViolations { get; set; }

		#endregion

		#region Business methods

		/// <summary>
		/// Loads the case whose case number is CaseNumber; no data found when there is none.
		/// </summary>
		public Result LoadByID()
		{
			Result res = Result.Success;
			if (BusinessRules.IsBlank(CaseNumber))
			{
				return Result.NoDataFound;
			}
			object key = GetProvider().Scalar("SELECT APCASEKEY FROM CECASE WHERE APNO = @p0 ORDER BY APCASEKEY LIMIT 1", CaseNumber.Trim());
			if (key == null || key is DBNull)
			{
				res = Result.NoDataFound;
			}
			else
			{
				CaseKey = Converter.CastToInt(key);
				res = LoadByKey();
			}
			return res;
		}

		/// <summary>
		/// Adds a new review to this case: its type must be a review type of the case's case type
		/// (else a failed result with code 7310004). The review is issued and scheduled now unless
		/// those dates are given, numbered within its type on the case, and saved.
		/// </summary>
		public Result AddReview(IReview review)
		{
			Result res = Result.Success;
			if (review == null)
			{
				return BusinessRules.Fail(BusinessRules.NotStored, "No review to add.");
			}

			// The case itself: by key, or by its number when only that is known.
			if (CaseKey <= 1 && !BusinessRules.IsBlank(CaseNumber))
			{
				res = LoadByID();
			}
			else if (CaseKey > 1 && !IsLoaded)
			{
				res = LoadByKey();
			}
			if (res.HasFailed || CaseKey <= 1)
			{
				return BusinessRules.Fail(BusinessRules.NoCase, "The case " + CaseNumber + " was not found.");
			}

			// The review type: by key, or by code within the case's case type.
			IReviewType type = review.ReviewType;
			if (type == null)
			{
				return BusinessRules.Fail(BusinessRules.InvalidReviewType, "The review has no review type.");
			}
			type.CaseType.CaseTypeKey = CaseType.CaseTypeKey;
			Result resType = type.ValidateReviewType();
			if (resType.HasFailed)
			{
				return resType;
			}

			DateTime now = ServerApplication.GetDateNow();
			review.Case.CaseKey = CaseKey;
			review.Case.CaseNumber = CaseNumber;
			review.ReviewTypeNumber = 1 + Converter.CastToInt(GetProvider().Scalar(
				"SELECT COALESCE(MAX(TYPENO), 0) FROM CASEREVIEW WHERE APCASEKEY = @p0 AND REVIEWTYPEKEY = @p1", CaseKey, type.ReviewTypeKey));
			if (!BusinessRules.IsSet(review.IssuedDateTime))
			{
				review.IssuedDateTime = now;
			}
			if (!BusinessRules.IsSet(review.ScheduledDateTime))
			{
				review.ScheduledDateTime = now;
			}
			if (BusinessRules.IsBlank(review.ScheduledBy.EmployeeID))
			{
				review.ScheduledBy.EmployeeID = BusinessRules.EmployeeIdOf(this);
			}

			// A result given with the new review is recorded with it.
			if (!BusinessRules.IsBlank(review.ReviewResult.Code))
			{
				if (!BusinessRules.IsSet(review.ResultDateTime))
				{
					review.ResultDateTime = now;
				}
				if (BusinessRules.IsBlank(review.ResultBy.EmployeeID))
				{
					review.ResultBy.EmployeeID = BusinessRules.EmployeeIdOf(this);
				}
			}
			review.ReviewResult.Code = BusinessRules.Stored(review.ReviewResult.Code);
			review.ResultBy.EmployeeID = BusinessRules.Stored(review.ResultBy.EmployeeID);
			review.AssignedTo.EmployeeID = BusinessRules.Stored(review.AssignedTo.EmployeeID);
			review.Department.Code = BusinessRules.Stored(review.Department.Code);
			review.IsAssigned = !BusinessRules.IsBlank(review.AssignedTo.EmployeeID) || !BusinessRules.IsBlank(review.Department.Code);
			review.LastModifiedDateTime = now;

			res = review.Add();
			if (res.IsSuccess && Reviews != null)
			{
				Reviews.Add(review);
			}
			return res;
		}

		/// <summary>
		/// Moves the case to the next process state of its case type, in sequence order. A case
		/// with no state goes to the first one; a case at the last state stays there.
		/// </summary>
		public Result ProcessNextState()
		{
			Result res = Result.Success;
			if (CaseKey <= 1)
			{
				return BusinessRules.Fail(BusinessRules.NoCase, "No case to move to its next state.");
			}
			DBProvider db = GetProvider();
			int current = Converter.CastToInt(db.Scalar("SELECT PROCESSSTATEKEY FROM CECASE WHERE APCASEKEY = @p0", CaseKey));
			DataTable states = db.Query(
				"SELECT PROCESSSTATEKEY FROM CEPROCESSSTATE WHERE CASETYPEKEY = (SELECT CASETYPEKEY FROM CECASE WHERE APCASEKEY = @p0) ORDER BY SEQ, PROCESSSTATEKEY",
				CaseKey);
			int next = 0;
			bool found = false;
			foreach (DataRow row in states.Rows)
			{
				int key = Converter.CastToInt(row[0]);
				if (found)
				{
					next = key;
					break;
				}
				found = key == current;
			}
			if (!found && states.Rows.Count > 0)
			{
				next = Converter.CastToInt(states.Rows[0][0]);
			}
			if (next > 1)
			{
				db.Execute("UPDATE CECASE SET PROCESSSTATEKEY = @p0 WHERE APCASEKEY = @p1", next, CaseKey);
				if (ProcessState != null)
				{
					ProcessState.ProcessStateKey = next;
					res += ProcessState.LoadByKey();
				}
			}
			return res;
		}

		#endregion
	}

	/// <summary>
	/// The columns of a case type. They sit in a base class because C# does not let the class
	/// CaseType declare the property CaseType that the common ID "Case.CaseType.CaseType" names.
	/// </summary>
	[Serializable]
	public abstract class CaseTypeColumns : Component
	{
		/// <summary>The case type key.</summary>
		[Column("CASETYPEKEY", Key = true, Identity = true)]
		public int CaseTypeKey { get; set; }

		/// <summary>The case type code.</summary>
		[Column("CASETYPE")]
		public string CaseType { get; set; } = NullDefault.StringDefault;

		/// <summary>What the case type is.</summary>
		[Column("DESCRIPTION")]
		public string Description { get; set; } = NullDefault.StringDefault;
	}

	/// <summary>
	/// A kind of case, which owns its review types and process states.
	/// </summary>
	[Serializable]
	[Table("CECASETYPE")]
	public class CaseType : CaseTypeColumns, ICaseType
	{
	}

	/// <summary>
	/// A case status code.
	/// </summary>
	[Serializable]
	[Table("CECASESTATUS")]
	public class CaseInfoStatus : Component, ICaseInfoStatus
	{
		/// <summary>The status code.</summary>
		[Column("CODE", Key = true)]
		public string Code { get; set; } = NullDefault.StringDefault;

		/// <summary>What the status means.</summary>
		[Column("DESCRIPTION")]
		public string Description { get; set; } = NullDefault.StringDefault;
	}

	/// <summary>
	/// A milestone of a case type.
	/// </summary>
	[Serializable]
	[Table("CEPROCESSSTATE")]
	public class ProcessState : Component, IProcessState
	{
		/// <summary>The process state key.</summary>
		[Column("PROCESSSTATEKEY", Key = true, Identity = true)]
		public int ProcessStateKey { get; set; }

		/// <summary>The key of the case type the state belongs to.</summary>
		[Column("CASETYPEKEY")]
		public int CaseType { get; set; }

		/// <summary>The state's name.</summary>
		[Column("NAME")]
		public string Name { get; set; } = NullDefault.StringDefault;

		/// <summary>The state's place in its case type's order.</summary>
		[Column("SEQ")]
		public int Sequence { get; set; }
	}
}
