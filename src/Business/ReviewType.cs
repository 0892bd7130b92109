using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// A review type of a case type.
	/// </summary>
	[Serializable]
	[Table("CEREVIEWTYPE")]
	public class ReviewType : Component, IReviewType
	{
		#region Mapped properties

		/// <summary>The review type key.</summary>
		[Column("REVIEWTYPEKEY", Key = true, Identity = true)]
		public int ReviewTypeKey { get; set; }

		/// <summary>The review type code.</summary>
		[Column("REVIEWTYPE")]
		public string Code { get; set; } = NullDefault.StringDefault;

		/// <summary>What the review type is.</summary>
		[Column("DESCRIPTION")]
		public string Description { get; set; } = NullDefault.StringDefault;

		/// <summary>The case type the review type belongs to.</summary>
		[Column("CASETYPEKEY")]
		public ICaseType CaseType { get; set; }

		/// <summary>The process state the review type is offered at.</summary>
		[Column("ADDONSTATEKEY")]
		public IProcessState AddOnProcessState { get; set; }

		#endregion

		#region Business methods

		/// <summary>
		/// Loads by key when one is set, else by code within the case type when CaseType has a
		/// key; otherwise the first row matching the set properties.
		/// </summary>
		public override Result Load()
		{
			Result res = Result.Success;
			if (ReviewTypeKey > 1)
			{
				res = LoadByKey();
			}
			else if (!BusinessRules.IsBlank(Code))
			{
				int caseTypeKey = CaseType != null ? CaseType.CaseTypeKey : 0;
				object key = caseTypeKey > 1
					? GetProvider().Scalar("SELECT REVIEWTYPEKEY FROM CEREVIEWTYPE WHERE REVIEWTYPE = @p0 AND CASETYPEKEY = @p1 ORDER BY REVIEWTYPEKEY LIMIT 1", Code.Trim(), caseTypeKey)
					: GetProvider().Scalar("SELECT REVIEWTYPEKEY FROM CEREVIEWTYPE WHERE REVIEWTYPE = @p0 ORDER BY REVIEWTYPEKEY LIMIT 1", Code.Trim());
				if (key == null || key is DBNull)
				{
					res = Result.NoDataFound;
				}
				else
				{
					ReviewTypeKey = Converter.CastToInt(key);
					res = LoadByKey();
				}
			}
			else
			{
				res = base.Load();
			}
			return res;
		}

		/// <summary>
		/// Checks that the review type exists and belongs to the case type set in CaseType (when
		/// one is set), loading it. A failed result carries code 7310004.
		/// </summary>
		public Result ValidateReviewType()
		{
			Result res = Result.Success;
			int wantedCaseType = CaseType != null ? CaseType.CaseTypeKey : 0;
			string code = Code;
			Result resLoad = Load();
			if (resLoad.HasFailed || resLoad.IsNoDataFound || ReviewTypeKey <= 1)
			{
				res = BusinessRules.Fail(BusinessRules.InvalidReviewType, "There is no review type " + code + ".");
			}
			else if (wantedCaseType > 1 && CaseType.CaseTypeKey != wantedCaseType)
			{
				res = BusinessRules.Fail(BusinessRules.InvalidReviewType, "The review type " + Code + " is not a review type of the case's case type.");
			}
			return res;
		}

		#endregion
	}

	/// <summary>
	/// Review types, loaded by operatives.
	/// </summary>
	[Serializable]
	public class ReviewTypeCollection : ComponentCollection<IReviewType>, IReviewTypeCollection
	{
	}
}
