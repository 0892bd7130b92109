using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Resources;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// A case review: one review of a case, of a review type, with its assignment and result.
	/// </summary>
	[Serializable]
	[Table("CASEREVIEW")]
	public class Review : Component, IReview
	{
		#region Mapped properties

		/// <summary>The review key.</summary>
		[Column("APCASEREVIEWKEY", Key = true, Identity = true)]
		public int ReviewKey { get; set; }

		/// <summary>The case reviewed.</summary>
		[Column("APCASEKEY")]
		public ICase Case { get; set; }

		/// <summary>The review type.</summary>
		[Column("REVIEWTYPEKEY")]
		public IReviewType ReviewType { get; set; }

		/// <summary>The review's number among the reviews of its type on the case.</summary>
		[Column("TYPENO")]
		public int ReviewTypeNumber { get; set; }

		/// <summary>The recorded result; a single space while unresolved.</summary>
		[Column("RESULT")]
		public IReviewResult ReviewResult { get; set; }

		/// <summary>The employee the review is assigned to.</summary>
		[Column("ASSIGNEDTO")]
		public IEmployee AssignedTo { get; set; }

		/// <summary>The department the review is assigned to.</summary>
		[Column("DEPTCODE")]
		public IDepartment Department { get; set; }

		/// <summary>Who recorded the result.</summary>
		[Column("RESULTBY")]
		public IEmployee ResultBy { get; set; }

		/// <summary>Who scheduled the review.</summary>
		[Column("SCHEDULEDBY")]
		public IEmployee ScheduledBy { get; set; }

		/// <summary>True when an employee or a department is assigned.</summary>
		[Column("ISASSIGNED")]
		public bool IsAssigned { get; set; }

		/// <summary>Comments on the review.</summary>
		[Column("COMMENTS")]
		public string Comments { get; set; } = NullDefault.StringDefault;

		/// <summary>Hours spent on the review.</summary>
		[Column("ACTUALTIME")]
		public double ActualTime { get; set; }

		/// <summary>When the review was issued.</summary>
		[Column("ISSDTTM")]
		public DateTime IssuedDateTime { get; set; }

		/// <summary>When the review is scheduled.</summary>
		[Column("SCHEDDTTM")]
		public DateTime ScheduledDateTime { get; set; }

		/// <summary>When the review is due.</summary>
		[Column("SUSPDT")]
		public DateTime DueDate { get; set; }

		/// <summary>When the review started.</summary>
		[Column("STARTDTTM")]
		public DateTime StartDateTime { get; set; }

		/// <summary>When the review was completed.</summary>
		[Column("COMPLDTTM")]
		public DateTime CompletedDateTime { get; set; }

		/// <summary>When the result was recorded.</summary>
		[Column("RESULTDTTM")]
		public DateTime ResultDateTime { get; set; }

		/// <summary>When the review was last changed.</summary>
		[Column("LASTMODDTTM")]
		public DateTime LastModifiedDateTime { get; set; }

		/// <summary>The review's details.</summary>
		[Collection("Review")]
		public IReviewDetailCollection ReviewDetails { get; set; }

		/// <summary>The review's attachments.</summary>
		[Collection("Review")]
		public IReviewAttachmentCollection ReviewAttachments { get; set; }

		/// <summary>The code violations recorded on this review.</summary>
		[Collection("ReviewKey")]
		public IReviewCodeViolationCollection ReviewCodeViolations { get; set; }

		/// <summary>The review's log entries.</summary>
		[Collection("Review")]
		public ILogCollection Log { get; set; }

		#endregion

		#region Lists the viewers' grids show

		/// <summary>The case's details, read again from the database.</summary>
		public ICaseDetailCollection CurrentCaseDetails
		{
			get { return Reloaded(Case.Details); }
		}

		/// <summary>The review's details, read again from the database.</summary>
		public IReviewDetailCollection CurrentReviewDetails
		{
			get { return Reloaded(ReviewDetails); }
		}

		/// <summary>The reviews of the review's case, read again from the database.</summary>
		public IReviewCollection CurrentCaseReviews
		{
			get { return Reloaded(Case.Reviews); }
		}

		/// <summary>The code violations of the review's case, read again from the database.</summary>
		public IViolatedCodeCollection CurrentCaseCodeViolations
		{
			get { return Reloaded(Case.CodeViolations); }
		}

		/// <summary>The code violations recorded on this review, read again from the database.</summary>
		public IReviewCodeViolationCollection CurrentReviewCodeViolations
		{
			get { return Reloaded(ReviewCodeViolations); }
		}

		/// <summary>The review's attachments, read again from the database.</summary>
		public IReviewAttachmentCollection CurrentReviewAttachments
		{
			get { return Reloaded(ReviewAttachments); }
		}

		/// <summary>The review's log entries, read again from the database.</summary>
		public ILogCollection CurrentLog
		{
			get { return Reloaded(Log); }
		}

		/// <summary>
		/// Empties the collection and loads it again by its parent key.
		/// </summary>
		private static T Reloaded<T>(T collection) where T : class, IComponentCollection
		{
			if (collection != null)
			{
				collection.Clear();
				collection.Load();
			}
			return collection;
		}

		#endregion

		#region Assigning

		/// <summary>
		/// Assigns the review to the employee (a blank one removes the employee) and saves it.
		/// </summary>
		public Result AssignReview(IEmployee employee)
		{
			Result res = Result.Success;
			if (ReviewKey <= 1)
			{
				return BusinessRules.Fail(BusinessRules.NotStored, "No stored review to assign.");
			}
			string id = employee != null ? employee.EmployeeID : NullDefault.StringDefault;
			AssignedTo.EmployeeID = BusinessRules.Stored(id);
			if (!BusinessRules.IsBlank(id))
			{
				res = AssignedTo.LoadByKey();
				if (res.HasFailed || res.IsNoDataFound)
				{
					return BusinessRules.Fail(BusinessRules.UnknownAssignee, "No employee " + id + ".");
				}
			}
			res = Save();
			return res;
		}

		/// <summary>
		/// Assigns the review to the department (a blank one removes the department) and saves it.
		/// </summary>
		public Result AssignDepartment(IDepartment department)
		{
			Result res = Result.Success;
			if (ReviewKey <= 1)
			{
				return BusinessRules.Fail(BusinessRules.NotStored, "No stored review to assign.");
			}
			string code = department != null ? department.Code : NullDefault.StringDefault;
			Department.Code = BusinessRules.Stored(code);
			if (!BusinessRules.IsBlank(code))
			{
				res = Department.LoadByKey();
				if (res.HasFailed || res.IsNoDataFound)
				{
					return BusinessRules.Fail(BusinessRules.UnknownAssignee, "No department " + code + ".");
				}
			}
			res = Save();
			return res;
		}

		/// <summary>
		/// Marks the assignment and the change time, then updates the row.
		/// </summary>
		private Result Save()
		{
			IsAssigned = !BusinessRules.IsBlank(AssignedTo.EmployeeID) || !BusinessRules.IsBlank(Department.Code);
			LastModifiedDateTime = ServerApplication.GetDateNow();
			return Update();
		}

		#endregion

		#region Recording results

		/// <summary>
		/// Records the review's result code with its date and who recorded it, and saves. A Comply
		/// result with an automatic violation status gives that status to the case's open violated
		/// codes.
		/// </summary>
		public Result RecordReviewResult()
		{
			return Record(null, null, null, false, false);
		}

		/// <summary>
		/// Records the result as RecordReviewResult() does. When the result asks for a re-review
		/// (Reschedule, ScheduleReReview, ReReviewIsRequired) the re-review is added to the case,
		/// assigned when its employee is given; when the compliance information holds a violation
		/// status, the case's open violated codes get that status and date, and its comments are
		/// added to theirs.
		/// </summary>
		public Result RecordReviewResult(IReview reReview, IViolatedCode complianceInfo)
		{
			return Record(null, complianceInfo, reReview, false, false);
		}

		/// <summary>
		/// The group form: takes the result fields (code, times, comments, who) from the template
		/// review, then records as above. reschedule adds the re-review whatever the result's action;
		/// comply applies the compliance information.
		/// </summary>
		public Result RecordReviewResult(IReview template, IViolatedCode complianceInfo, IReview reReview, bool comply, bool reschedule)
		{
			return Record(template, complianceInfo, reReview, comply, reschedule);
		}

		/// <summary>
		/// The number of the case's violated codes that are still open (status blank).
		/// </summary>
		public int GetOpenCodeViolationCount()
		{
			int caseKey = Case != null ? Case.CaseKey : 0;
			if (caseKey <= 1)
			{
				return 0;
			}
			return Converter.CastToInt(GetProvider().Scalar(
				"SELECT COUNT(*) FROM CEVIOLATEDCODE WHERE APCASEKEY = @p0 AND (STATUS IS NULL OR TRIM(STATUS) = '')", caseKey));
		}

		/// <summary>
		/// Records the result in one transaction: the review row, the re-review and the compliance
		/// of the open violated codes.
		/// </summary>
		private Result Record(IReview template, IViolatedCode complianceInfo, IReview reReview, bool comply, bool reschedule)
		{
			Result res = Result.Success;
			if (ReviewKey <= 1)
			{
				return BusinessRules.Fail(BusinessRules.NotStored, "No stored review to record a result for.");
			}
			if (template != null && !ReferenceEquals(template, this))
			{
				CopyResultFields(template);
			}
			if (BusinessRules.IsBlank(ReviewResult.Code))
			{
				return BusinessRules.Fail(BusinessRules.NoResultCode, "No result code to record.");
			}

			// The result code's action and automatic status decide what else happens.
			string code = ReviewResult.Code.Trim();
			ReviewResult.Code = code;
			res = ReviewResult.LoadByKey();
			if (res.HasFailed || res.IsNoDataFound)
			{
				return BusinessRules.Fail(BusinessRules.UnknownResultCode, "No result code " + code + ".");
			}
			CaseReviewResultAction action = ReviewResult.ResultAction;

			DateTime now = ServerApplication.GetDateNow();
			res = BeginTransaction("RecordReviewResult");
			if (res.HasFailed)
			{
				return res;
			}
			try
			{
				if (!BusinessRules.IsSet(ResultDateTime))
				{
					ResultDateTime = now;
				}
				if (BusinessRules.IsBlank(ResultBy.EmployeeID))
				{
					ResultBy.EmployeeID = BusinessRules.EmployeeIdOf(this);
				}
				AssignedTo.EmployeeID = BusinessRules.Stored(AssignedTo.EmployeeID);
				Department.Code = BusinessRules.Stored(Department.Code);
				LastModifiedDateTime = now;
				res += Update();

				// The re-review.
				bool wantsReReview = action == CaseReviewResultAction.Reschedule
					|| action == CaseReviewResultAction.ScheduleReReview
					|| action == CaseReviewResultAction.ReReviewIsRequired;
				if (res.IsSuccess && reReview != null && (reschedule || wantsReReview))
				{
					res += AddReReview(reReview);
				}

				// The compliance of the open violated codes.
				string status = NullDefault.StringDefault;
				string comments = NullDefault.StringDefault;
				DateTime statusDate = now;
				if (complianceInfo != null && !BusinessRules.IsBlank(complianceInfo.ViolationStatus.Code))
				{
					status = complianceInfo.ViolationStatus.Code.Trim();
					comments = complianceInfo.Comments;
					if (BusinessRules.IsSet(complianceInfo.StatusDateTime))
					{
						statusDate = complianceInfo.StatusDateTime;
					}
					else if (BusinessRules.IsSet(complianceInfo.ViolationDateTime))
					{
						statusDate = complianceInfo.ViolationDateTime;
					}
				}
				else if ((comply || action == CaseReviewResultAction.Comply) && !BusinessRules.IsBlank(ReviewResult.AutoComplianceCodeViolationStatus.Code))
				{
					status = ReviewResult.AutoComplianceCodeViolationStatus.Code.Trim();
				}
				if (res.IsSuccess && status.Length > 0)
				{
					// The comments are added as the code-violation status update adds its comments.
					GetProvider().Execute(
						"UPDATE CEVIOLATEDCODE SET STATUS = @p0, STATUSDTTM = @p1, COMMENTS = CASE WHEN IFNULL(COMMENTS, '') = '' THEN @p3 WHEN @p3 = '' THEN COMMENTS"
						+ " ELSE REPLACE(COMMENTS, '<br><br>', '<br>') || '<br><br>' || @p3 END WHERE APCASEKEY = @p2 AND (STATUS IS NULL OR TRIM(STATUS) = '')",
						status, statusDate, Case.CaseKey, comments);
				}
			}
			catch (Exception ex)
			{
				res += new Result(BusinessRules.NotStored, ResultSeverity.Error, ex.Message, ex);
			}

			if (res.IsSuccess)
			{
				res += CommitTransaction("RecordReviewResult");
			}
			else
			{
				RollBackTransaction("RecordReviewResult");
			}
			return res;
		}

		/// <summary>
		/// Takes the result fields of the template: code, times, comments and who recorded it.
		/// </summary>
		private void CopyResultFields(IReview template)
		{
			ReviewResult.Code = template.ReviewResult.Code;
			if (!BusinessRules.IsBlank(template.ResultBy.EmployeeID))
			{
				ResultBy.EmployeeID = template.ResultBy.EmployeeID;
			}
			if (BusinessRules.IsSet(template.ResultDateTime))
			{
				ResultDateTime = template.ResultDateTime;
			}
			if (BusinessRules.IsSet(template.StartDateTime))
			{
				StartDateTime = template.StartDateTime;
			}
			if (BusinessRules.IsSet(template.CompletedDateTime))
			{
				CompletedDateTime = template.CompletedDateTime;
			}
			if (template.ActualTime > 0)
			{
				ActualTime = template.ActualTime;
			}
			if (!BusinessRules.IsBlank(template.Comments))
			{
				Comments = template.Comments;
			}
		}

		/// <summary>
		/// Adds a new review to this review's case, with the schedule, assignment and comments of
		/// the given re-review and the re-review's type (this review's type when it has none).
		/// </summary>
		private Result AddReReview(IReview source)
		{
			Result res = Result.Success;
			IReview next = BusinessRules.New<IReview>(this);
			ICase cse = BusinessRules.New<ICase>(this);
			cse.CaseKey = Case.CaseKey;
			res = cse.LoadByKey();
			if (res.HasFailed)
			{
				return res;
			}

			next.ReviewType.ReviewTypeKey = source.ReviewType != null && source.ReviewType.ReviewTypeKey > 1
				? source.ReviewType.ReviewTypeKey
				: ReviewType.ReviewTypeKey;
			next.IssuedDateTime = source.IssuedDateTime;
			next.ScheduledDateTime = source.ScheduledDateTime;
			next.DueDate = source.DueDate;
			next.Comments = source.Comments ?? NullDefault.StringDefault;
			next.AssignedTo.EmployeeID = source.AssignedTo != null ? source.AssignedTo.EmployeeID : NullDefault.StringDefault;
			next.Department.Code = source.Department != null ? source.Department.Code : NullDefault.StringDefault;
			next.ScheduledBy.EmployeeID = BusinessRules.EmployeeIdOf(this);
			res = cse.AddReview(next);
			return res;
		}

		#endregion
	}

	/// <summary>
	/// Reviews: of one case (by Case), or by operatives.
	/// </summary>
	[Serializable]
	public class ReviewCollection : ComponentCollection<IReview>, IReviewCollection
	{
		/// <summary>The key of the case whose reviews load.</summary>
		[ParentKey("APCASEKEY")]
		public int Case { get; set; }
	}
}
