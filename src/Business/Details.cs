using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Resources;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// An access item: the access path that guards something.
	/// </summary>
	[Serializable]
	[Table("ACCESSITEM")]
	public class AccessItem : Component, IAccessItem
	{
		/// <summary>The access item key.</summary>
		[Column("ACCESSID", Key = true, Identity = true)]
		public int AccessId { get; set; }

		/// <summary>The access path.</summary>
		[Column("PATH")]
		public string Path { get; set; } = NullDefault.StringDefault;
	}

	/// <summary>
	/// A kind of case detail offered for a case type.
	/// </summary>
	[Serializable]
	[Table("CECASEDETAILTYPE")]
	public class CaseDetailType : Component, ICaseDetailType
	{
		/// <summary>The case detail type key.</summary>
		[Column("CASEDETAILTYPEKEY", Key = true, Identity = true)]
		public int CaseDetailTypeKey { get; set; }

		/// <summary>The case type it is offered for.</summary>
		[Column("CASETYPEKEY")]
		public ICaseType CaseType { get; set; }

		/// <summary>What the detail is.</summary>
		[Column("DESCRIPTION")]
		public string Description { get; set; } = NullDefault.StringDefault;

		/// <summary>The class that edits the detail.</summary>
		[Column("CLASSNAME")]
		public string ClassName { get; set; } = NullDefault.StringDefault;

		/// <summary>The access item that guards the detail.</summary>
		[Column("ACCESSID")]
		public IAccessItem AccessItem { get; set; }
	}

	/// <summary>
	/// A detail of a case.
	/// </summary>
	[Serializable]
	[Table("CECASEDETAIL")]
	public class CaseDetail : Component, ICaseDetail
	{
		/// <summary>The case detail key.</summary>
		[Column("CASEDETAILKEY", Key = true, Identity = true)]
		public int CaseDetailKey { get; set; }

		/// <summary>The kind of detail.</summary>
		[Column("CASEDETAILTYPEKEY")]
		public ICaseDetailType CaseDetailType { get; set; }

		/// <summary>The case.</summary>
		[Column("APCASEKEY")]
		public ICase Case { get; set; }

		/// <summary>The detail's value.</summary>
		[Column("DETAILVALUE")]
		public string Value { get; set; } = NullDefault.StringDefault;

		/// <summary>When the detail was added.</summary>
		[Column("CREATEDDTTM")]
		public DateTime CreatedDateTime { get; set; }

		/// <summary>
		/// Adds the detail to its case: case and type must be given and the type not yet on the case.
		/// </summary>
		public Result AddCaseDetail()
		{
			Result res = Result.Success;
			int caseKey = Case != null ? Case.CaseKey : 0;
			int typeKey = CaseDetailType != null ? CaseDetailType.CaseDetailTypeKey : 0;
			if (caseKey <= 1 || typeKey <= 1)
			{
				return BusinessRules.Fail(BusinessRules.InvalidDetail, "A case detail needs a case and a detail type.");
			}
			int existing = Converter.CastToInt(GetProvider().Scalar(
				"SELECT COUNT(*) FROM CECASEDETAIL WHERE APCASEKEY = @p0 AND CASEDETAILTYPEKEY = @p1", caseKey, typeKey));
			if (existing > 0)
			{
				return BusinessRules.Fail(BusinessRules.InvalidDetail, "The case already has that detail.");
			}
			if (!BusinessRules.IsSet(CreatedDateTime))
			{
				CreatedDateTime = ServerApplication.GetDateNow();
			}
			res = Add();
			if (res.IsSuccess)
			{
				res += CaseDetailType.LoadByKey();
			}
			return res;
		}
	}

	/// <summary>
	/// The details of one case.
	/// </summary>
	[Serializable]
	public class CaseDetailCollection : ComponentCollection<ICaseDetail>, ICaseDetailCollection
	{
		/// <summary>The key of the case whose details load.</summary>
		[ParentKey("APCASEKEY")]
		public int Case { get; set; }
	}

	/// <summary>
	/// A kind of review detail offered for a review type.
	/// </summary>
	[Serializable]
	[Table("CEREVIEWDETAILTYPE")]
	public class ReviewDetailType : Component, IReviewDetailType
	{
		/// <summary>The review detail type key.</summary>
		[Column("APCASEREVDTLTYPEKEY", Key = true, Identity = true)]
		public int ReviewDetailTypeKey { get; set; }

		/// <summary>The review type it is offered for.</summary>
		[Column("REVIEWTYPEKEY")]
		public IReviewType ReviewType { get; set; }

		/// <summary>What the detail is.</summary>
		[Column("DESCRIPTION")]
		public string Description { get; set; } = NullDefault.StringDefault;

		/// <summary>The class that edits the detail.</summary>
		[Column("CLASSNAME")]
		public string ClassName { get; set; } = NullDefault.StringDefault;

		/// <summary>The page that shows the detail.</summary>
		[Column("PAGEPATH")]
		public string PagePath { get; set; } = NullDefault.StringDefault;

		/// <summary>Where the detail is listed.</summary>
		[Column("DISPLAYORDER")]
		public int DisplayOrder { get; set; }

		/// <summary>The access item that guards the detail.</summary>
		[Column("ACCESSID")]
		public IAccessItem AccessItem { get; set; }

		/// <summary>The formula that decides whether the detail is added.</summary>
		[Column("FORMULAKEY")]
		public IEventHandler AddOnConditionFormula { get; set; }
	}

	/// <summary>
	/// A detail of a review.
	/// </summary>
	[Serializable]
	[Table("CEREVIEWDETAIL")]
	public class ReviewDetail : Component, IReviewDetail
	{
		/// <summary>The review detail key.</summary>
		[Column("REVIEWDETAILKEY", Key = true, Identity = true)]
		public int ReviewDetailKey { get; set; }

		/// <summary>The kind of detail.</summary>
		[Column("APCASEREVDTLTYPEKEY")]
		public IReviewDetailType ReviewDetailType { get; set; }

		/// <summary>The review.</summary>
		[Column("APCASEREVIEWKEY")]
		public IReview Review { get; set; }

		/// <summary>The detail's value.</summary>
		[Column("DETAILVALUE")]
		public string Value { get; set; } = NullDefault.StringDefault;

		/// <summary>When the detail was added.</summary>
		[Column("CREATEDDTTM")]
		public DateTime CreatedDateTime { get; set; }

		/// <summary>
		/// Adds the detail to its review: review and type must be given and the type not yet on
		/// the review.
		/// </summary>
		public Result AddReviewDetail()
		{
			Result res = Result.Success;
			int reviewKey = Review != null ? Review.ReviewKey : 0;
			int typeKey = ReviewDetailType != null ? ReviewDetailType.ReviewDetailTypeKey : 0;
			if (reviewKey <= 1 || typeKey <= 1)
			{
				return BusinessRules.Fail(BusinessRules.InvalidDetail, "A review detail needs a review and a detail type.");
			}
			int existing = Converter.CastToInt(GetProvider().Scalar(
				"SELECT COUNT(*) FROM CEREVIEWDETAIL WHERE APCASEREVIEWKEY = @p0 AND APCASEREVDTLTYPEKEY = @p1", reviewKey, typeKey));
			if (existing > 0)
			{
				return BusinessRules.Fail(BusinessRules.InvalidDetail, "The review already has that detail.");
			}
			if (!BusinessRules.IsSet(CreatedDateTime))
			{
				CreatedDateTime = ServerApplication.GetDateNow();
			}
			res = Add();
			if (res.IsSuccess)
			{
				res += ReviewDetailType.LoadByKey();
			}
			return res;
		}
	}

	/// <summary>
	/// The details of one review.
	/// </summary>
	[Serializable]
	public class ReviewDetailCollection : ComponentCollection<IReviewDetail>, IReviewDetailCollection
	{
		/// <summary>The key of the review whose details load.</summary>
		[ParentKey("APCASEREVIEWKEY")]
		public int Review { get; set; }
	}

	/// <summary>
	/// One entry of a review detail's history.
	/// </summary>
	[Serializable]
	[Table("CEREVIEWDETAILLOG")]
	public class ReviewDetailLog : Component, IReviewDetailLog
	{
		/// <summary>The log entry key.</summary>
		[Column("DETAILLOGKEY", Key = true, Identity = true)]
		public int ReviewDetailLogKey { get; set; }

		/// <summary>The key of the review detail.</summary>
		[Column("REVIEWDETAILKEY")]
		public int ReviewDetail { get; set; }

		/// <summary>When it happened.</summary>
		[Column("LOGDTTM")]
		public DateTime LogDateTime { get; set; }

		/// <summary>Who did it.</summary>
		[Column("EMPLOYEEID")]
		public IEmployee Employee { get; set; }

		/// <summary>What happened.</summary>
		[Column("DESCRIPTION")]
		public string Description { get; set; } = NullDefault.StringDefault;
	}

	/// <summary>
	/// The history of one review detail.
	/// </summary>
	[Serializable]
	public class ReviewDetailLogCollection : ComponentCollection<IReviewDetailLog>, IReviewDetailLogCollection
	{
		/// <summary>The key of the review detail whose history loads.</summary>
		[ParentKey("REVIEWDETAILKEY")]
		public int ReviewDetail { get; set; }
	}

	/// <summary>
	/// A file attached to a review.
	/// </summary>
	[Serializable]
	[Table("CEREVIEWATTACHMENT")]
	public class ReviewAttachment : Component, IReviewAttachment
	{
		/// <summary>The attachment key.</summary>
		[Column("ATTACHMENTKEY", Key = true, Identity = true)]
		public int ReviewAttachmentKey { get; set; }

		/// <summary>The key of the review.</summary>
		[Column("APCASEREVIEWKEY")]
		public int Review { get; set; }

		/// <summary>The file's name.</summary>
		[Column("FILENAME")]
		public string FileName { get; set; } = NullDefault.StringDefault;

		/// <summary>What the file is.</summary>
		[Column("DESCRIPTION")]
		public string Description { get; set; } = NullDefault.StringDefault;
	}

	/// <summary>
	/// The attachments of one review.
	/// </summary>
	[Serializable]
	public class ReviewAttachmentCollection : ComponentCollection<IReviewAttachment>, IReviewAttachmentCollection
	{
		/// <summary>The key of the review whose attachments load.</summary>
		[ParentKey("APCASEREVIEWKEY")]
		public int Review { get; set; }
	}
}
