using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Resources;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// A code violated on a case; open while its status is blank.
	/// </summary>
	[Serializable]
	[Table("CEVIOLATEDCODE")]
	public class ViolatedCode : Component, IViolatedCode
	{
		/// <summary>The violated code key.</summary>
		[Column("VIOLATIONKEY", Key = true, Identity = true)]
		public int CaseInspectionCodeViolationKey { get; set; }

		/// <summary>The case.</summary>
		[Column("APCASEKEY")]
		public ICase Case { get; set; }

		/// <summary>The key of the review that found the violation.</summary>
		[Column("APCASEREVIEWKEY")]
		public int ReviewKey { get; set; }

		/// <summary>The code (ordinance section) violated.</summary>
		[Column("CODE")]
		public string Code { get; set; } = NullDefault.StringDefault;

		/// <summary>What the code says.</summary>
		[Column("DESCRIPTION")]
		public string Description { get; set; } = NullDefault.StringDefault;

		/// <summary>The violation's status; blank while open.</summary>
		[Column("STATUS")]
		public IViolationStatus ViolationStatus { get; set; }

		/// <summary>When the violation was found.</summary>
		[Column("VIOLDTTM")]
		public DateTime ViolationDateTime { get; set; }

		/// <summary>When the status was set.</summary>
		[Column("STATUSDTTM")]
		public DateTime StatusDateTime { get; set; }

		/// <summary>Comments on the violation.</summary>
		[Column("COMMENTS")]
		public string Comments { get; set; } = NullDefault.StringDefault;
	}

	/// <summary>
	/// The violated codes of one case.
	/// </summary>
	[Serializable]
	public class ViolatedCodeCollection : ComponentCollection<IViolatedCode>, IViolatedCodeCollection
	{
		/// <summary>The key of the case whose violated codes load.</summary>
		[ParentKey("APCASEKEY")]
		public int Case { get; set; }
	}

	/// <summary>
	/// The violated codes found by one review.
	/// </summary>
	[Serializable]
	public class ReviewCodeViolationCollection : ComponentCollection<IViolatedCode>, IReviewCodeViolationCollection
	{
		/// <summary>The key of the review whose violated codes load.</summary>
		[ParentKey("APCASEREVIEWKEY")]
		public int ReviewKey { get; set; }
	}

	/// <summary>
	/// A milestone constraint: what happens to a screen field while a case is at a process state.
	/// </summary>
	[Serializable]
	[Table("CECONSTRAINT")]
	public class Constraint : Component, IConstraint
	{
		/// <summary>The constraint key.</summary>
		[Column("CONSTRAINTKEY", Key = true, Identity = true)]
		public int ConstraintKey { get; set; }

		/// <summary>The field it governs.</summary>
		[Column("CONTROLTYPE")]
		public CDRConstraintControlEnum ConstraintControlType { get; set; }

		/// <summary>The process state it applies at.</summary>
		[Column("PROCESSSTATEKEY")]
		public IProcessState Milestone { get; set; }

		/// <summary>What it does to the field.</summary>
		[Column("SETTING")]
		public CDRConstraintsEnum Setting { get; set; }
	}

	/// <summary>
	/// An entry of the case event log, about a review.
	/// </summary>
	[Serializable]
	[Table("CECASEEVENTLOG")]
	public class Log : Component, ILog
	{
		/// <summary>The log entry key.</summary>
		[Column("CASEEVENTLOGKEY", Key = true, Identity = true)]
		public int CaseEventLogKey { get; set; }

		/// <summary>The review.</summary>
		[Column("APCASEREVIEWKEY")]
		public IReview Review { get; set; }

		/// <summary>The case.</summary>
		[Column("APCASEKEY")]
		public ICase Case { get; set; }

		/// <summary>When it happened.</summary>
		[Column("LOGDTTM")]
		public DateTime LogDateTime { get; set; }

		/// <summary>Who wrote it.</summary>
		[Column("EMPLOYEEID")]
		public IEmployee Employee { get; set; }

		/// <summary>What happened.</summary>
		[Column("DESCRIPTION")]
		public string Description { get; set; } = NullDefault.StringDefault;

		/// <summary>When the entry was last changed.</summary>
		[Column("LASTMODDTTM")]
		public DateTime LastModifiedDateTime { get; set; }

		/// <summary>
		/// Adds the entry for its review and case, dated now and written by the user unless given.
		/// </summary>
		public Result AddLog()
		{
			Result res = Result.Success;
			int reviewKey = Review != null ? Review.ReviewKey : 0;
			int caseKey = Case != null ? Case.CaseKey : 0;
			if (reviewKey <= 1 && caseKey <= 1)
			{
				return BusinessRules.Fail(BusinessRules.NotStored, "A log entry needs a review or a case.");
			}
			if (caseKey <= 1)
			{
				Case.CaseKey = Converter.CastToInt(GetProvider().Scalar("SELECT APCASEKEY FROM CASEREVIEW WHERE APCASEREVIEWKEY = @p0", reviewKey));
			}
			DateTime now = ServerApplication.GetDateNow();
			if (!BusinessRules.IsSet(LogDateTime))
			{
				LogDateTime = now;
			}
			if (BusinessRules.IsBlank(Employee.EmployeeID))
			{
				Employee.EmployeeID = BusinessRules.EmployeeIdOf(this);
			}
			LastModifiedDateTime = now;
			res = Add();
			return res;
		}

		/// <summary>
		/// Saves the changed entry.
		/// </summary>
		public Result UpdateLog()
		{
			Result res = Result.Success;
			if (CaseEventLogKey <= 1)
			{
				return BusinessRules.Fail(BusinessRules.NotStored, "No stored log entry to update.");
			}
			LastModifiedDateTime = ServerApplication.GetDateNow();
			res = Update();
			return res;
		}
	}

	/// <summary>
	/// The log entries of one review.
	/// </summary>
	[Serializable]
	public class LogCollection : ComponentCollection<ILog>, ILogCollection
	{
		/// <summary>The key of the review whose entries load.</summary>
		[ParentKey("APCASEREVIEWKEY")]
		public int Review { get; set; }
	}
}
