/*
 * Contracts for the code-enforcement module: the case, its reviews, details, violated codes and
 * the lookup types they point to, each an IComponent loaded and saved by key. Case, Review and the
 * detail classes implement them, and their business methods reach one another through these
 * members. A case adds reviews through AddReview. A review records its result and may add a
 * re-review by loading a new case component and calling that same AddReview. Collections load by
 * the parent key their implementations mark.
 */
using System;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.AssetManagement;
using Welririx.CDR;
using Welririx.Property;
using Welririx.Resources;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// What a result code asks for when it is recorded.
	/// </summary>
	public enum CaseReviewResultAction
	{
		/// <summary>
		/// With Reschedule, ScheduleReReview or ReReviewIsRequired, recording a result adds the
		/// given re-review. With Comply, it applies the result's automatic violation status when no
		/// compliance status is given. None does neither unless the group form's reschedule or
		/// comply flag asks for it.
		/// </summary>
		None = 0,
		Reschedule = 1,
		Comply = 2,
		ScheduleReReview = 3,
		ReReviewIsRequired = 4
	}

	/// <summary>
	/// A case review: one review of a case, of a review type, with its result.
	/// </summary>
	public interface IReview : IComponent
	{
		/// <summary>
		/// A key of 1 or less counts as not stored, so assigning or recording a result then fails
		/// with 7310005.
		/// </summary>
		int ReviewKey { get; set; }
		ICase Case { get; set; }
		IReviewType ReviewType { get; set; }
		/// <summary>
		/// Case.AddReview sets this to one more than the highest number of that type on the case;
		/// with 1 and 2 stored, the new review gets 3.
		/// </summary>
		int ReviewTypeNumber { get; set; }
		IReviewResult ReviewResult { get; set; }
		IEmployee AssignedTo { get; set; }
		IDepartment Department { get; set; }
		IEmployee ResultBy { get; set; }
		IEmployee ScheduledBy { get; set; }
		/// <summary>
		/// AddReview and both assign methods recompute this as true when the employee or the
		/// department is non-blank.
		/// </summary>
		bool IsAssigned { get; set; }
		string Comments { get; set; }
		double ActualTime { get; set; }
		DateTime IssuedDateTime { get; set; }
		DateTime ScheduledDateTime { get; set; }
		DateTime DueDate { get; set; }
		DateTime StartDateTime { get; set; }
		DateTime CompletedDateTime { get; set; }
		DateTime ResultDateTime { get; set; }
		DateTime LastModifiedDateTime { get; set; }
		IReviewDetailCollection ReviewDetails { get; }
		IReviewAttachmentCollection ReviewAttachments { get; }
		IReviewCodeViolationCollection ReviewCodeViolations { get; }
		ILogCollection Log { get; }
		/// <summary>
		/// A blank employee clears the assignment; an ID that does not load fails with 7310006
		/// before the row is updated.
		/// </summary>
		Result AssignReview(IEmployee employee);
		Result AssignDepartment(IDepartment department);
		Result RecordReviewResult();
		Result RecordReviewResult(IReview reReview, IViolatedCode complianceInfo);
		/// <summary>
		/// Unless the template is this review itself, its code is copied first, along with a
		/// non-blank recorder, any set times, positive hours and non-blank comments.
		/// </summary>
		Result RecordReviewResult(IReview template, IViolatedCode complianceInfo, IReview reReview, bool comply, bool reschedule);
		/// <summary>
		/// Counts the case's violated codes whose status is null or blank, and gives 0 when the
		/// case key is 1 or less.
		/// </summary>
		int GetOpenCodeViolationCount();
	}

	public interface IReviewCollection : IComponentCollection
	{
	}

	/// <summary>
	/// What every CDR case has: its status.
	/// </summary>
	public interface ICaseBase : IComponent
	{
		ICaseInfoStatus CaseInfoStatus { get; set; }
	}

	/// <summary>
	/// A code-enforcement case.
	/// </summary>
	public interface ICase : ICaseBase
	{
		/// <summary>
		/// A value of 1 or less means no case: AddReview then loads by CaseNumber, and
		/// ProcessNextState fails with 7310003.
		/// </summary>
		int CaseKey { get; set; }
		string CaseNumber { get; set; }
		ICaseType CaseType { get; set; }
		IProcessState ProcessState { get; set; }
		IAddress Address { get; set; }
		IParcel Parcel { get; set; }
		IProperty Property { get; set; }
		IAsset Asset { get; set; }
		double LinearFromFeet { get; set; }
		double LinearToFeet { get; set; }
		DateTime ExpireDateTime { get; set; }
		ICaseDetailCollection Details { get; }
		IReviewCollection Reviews { get; }
		IViolatedCodeCollection CodeViolations { get; }
		Result LoadByID();
		Result AddReview(IReview review);
		/// <summary>
		/// With states ordered by SEQ as A, B, C: from B the case moves to C, from C nothing
		/// changes, and from a state not in the list it goes to A.
		/// </summary>
		Result ProcessNextState();
	}

	public interface ICaseType : IComponent
	{
		int CaseTypeKey { get; set; }
		string CaseType { get; set; }
	}

	public interface ICaseInfoStatus : IComponent
	{
		string Code { get; set; }
	}

	/// <summary>
	/// A milestone of a case type; a case passes its case type's states in Sequence order.
	/// </summary>
	public interface IProcessState : IComponent
	{
		int ProcessStateKey { get; set; }
	}

	public interface IReviewType : IComponent
	{
		int ReviewTypeKey { get; set; }
		string Code { get; set; }
		string Description { get; set; }
		/// <summary>
		/// AddReview overwrites this key with the case's case type before calling
		/// ValidateReviewType, and returns a failed result from it unchanged.
		/// </summary>
		ICaseType CaseType { get; set; }
		Result ValidateReviewType();
	}

	public interface IReviewTypeCollection : IComponentCollection
	{
	}

	public interface IViolationStatus : IComponent
	{
		string Code { get; set; }
	}

	public interface IReviewResult : IComponent
	{
		/// <summary>
		/// A blank result is stored as one space; recording trims the code and fails with 7310002
		/// when it does not load.
		/// </summary>
		string Code { get; set; }
		string Description { get; set; }
		CaseReviewResultAction ResultAction { get; set; }
		/// <summary>
		/// Used only when the compliance information carries no status.
		/// </summary>
		IViolationStatus AutoComplianceCodeViolationStatus { get; set; }
	}

	public interface IReviewResultCollection : IComponentCollection
	{
	}

	public interface IFilterGroup : IComponent
	{
		int FilterGroupKey { get; set; }
		string Name { get; set; }
		bool ShowAllCode { get; set; }
	}

	public interface IFilterGroupCollection : IComponentCollection
	{
	}

	/// <summary>
	/// Links a filter group to a review type it serves.
	/// </summary>
	public interface IFilterGroupReviewTypeLink : IComponent
	{
	}

	public interface IFilterGroupReviewTypeLinkCollection : IComponentCollection
	{
	}

	public interface IReviewResultGroupLink : IComponent
	{
		IReviewResult ReviewResult { get; set; }
	}

	public interface IReviewResultGroupLinkCollection : IComponentCollection
	{
	}

	public interface IAccessItem : IComponent
	{
		int AccessId { get; set; }
	}

	public interface IReviewDetailType : IComponent
	{
		int ReviewDetailTypeKey { get; set; }
		IReviewType ReviewType { get; set; }
		string Description { get; set; }
		IAccessItem AccessItem { get; set; }
	}

	public interface IReviewDetail : IComponent
	{
		int ReviewDetailKey { get; set; }
		IReviewDetailType ReviewDetailType { get; set; }
		IReview Review { get; set; }
		/// <summary>
		/// Fails with 7310007 when the review key or type key is 1 or less, or the type is already
		/// on the review; on success the type is reloaded.
		/// </summary>
		Result AddReviewDetail();
	}

	public interface IReviewDetailCollection : IComponentCollection
	{
	}

	/// <summary>
	/// One entry of a review detail's history.
	/// </summary>
	public interface IReviewDetailLog : IComponent
	{
	}

	public interface IReviewDetailLogCollection : IComponentCollection
	{
		int ReviewDetail { get; set; }
	}

	public interface ICaseDetailType : IComponent
	{
		int CaseDetailTypeKey { get; set; }
		string Description { get; set; }
		IAccessItem AccessItem { get; set; }
	}

	public interface ICaseDetail : IComponent
	{
		int CaseDetailKey { get; set; }
		ICaseDetailType CaseDetailType { get; set; }
		ICase Case { get; set; }
		/// <summary>
		/// Makes the same checks against the case, also failing with 7310007.
		/// </summary>
		Result AddCaseDetail();
	}

	public interface ICaseDetailCollection : IComponentCollection
	{
	}

	/// <summary>
	/// A file attached to a review.
	/// </summary>
	public interface IReviewAttachment : IComponent
	{
	}

	public interface IReviewAttachmentCollection : IComponentCollection
	{
	}

	public interface IViolatedCode : IComponent
	{
		int CaseInspectionCodeViolationKey { get; set; }
		ICase Case { get; set; }
		IViolationStatus ViolationStatus { get; set; }
		/// <summary>
		/// As compliance information, the status date is StatusDateTime, else ViolationDateTime,
		/// else the current time.
		/// </summary>
		DateTime ViolationDateTime { get; set; }
		DateTime StatusDateTime { get; set; }
		/// <summary>
		/// Appended to each open code's comments after a double break, with any double break
		/// already in them collapsed to one.
		/// </summary>
		string Comments { get; set; }
	}

	public interface IViolatedCodeCollection : IComponentCollection
	{
		int Case { get; set; }
	}

	public interface IReviewCodeViolationCollection : IComponentCollection
	{
		int ReviewKey { get; set; }
	}

	public interface IConstraint : IComponent
	{
		CDRConstraintsEnum Setting { get; set; }
	}

	public interface ILog : IComponent
	{
		int CaseEventLogKey { get; set; }
		IReview Review { get; set; }
		ICase Case { get; set; }
		string Description { get; set; }
		Result AddLog();
		Result UpdateLog();
	}

	public interface ILogCollection : IComponentCollection
	{
		int Review { get; set; }
	}
}
