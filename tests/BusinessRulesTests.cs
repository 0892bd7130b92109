/*
 * Exercises the code enforcement module's business rules against the seed database: recording
 * review results, assigning reviews, adding reviews to cases, advancing process states, filter
 * codes, details and logs, transactions and recursive loading. Each test acts through components
 * made by ServerApplication.NewComponent for the local user. It then checks the rows directly
 * through the TestDatabase helpers Number and Text, which take @p0-style parameters. The asserted
 * counts tie review 3 to case 2 and reviews 4 and 9 to case 3, and many checks lean on those
 * links.
 */
using System;
using Welririx.CDR;
using Welririx.CDR.CodeEnforcement;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using Welririx.Resources;
using Xunit;

namespace Welririx.CDR.CodeEnforcement.Tests
{
	/// <summary>
	/// The business rules the module's jobs rest on, against the seed data.
	/// </summary>
	public class BusinessRulesTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance of the class for each test, so each test opens its own
		/// TestDatabase and Dispose releases it when that test ends.
		/// </summary>
		private readonly TestDatabase m_Db = new TestDatabase();
		private readonly AccessUser m_User = AccessUser.Local;

		public void Dispose()
		{
			m_Db.Dispose();
		}

		#region Helpers

		private IReview LoadReview(int key)
		{
			IReview review = ServerApplication.NewComponent<IReview>(m_User);
			review.ReviewKey = key;
			Result res = review.LoadByKey();
			// The row must exist as well as the call succeed, because a missing key still loads as
			// a success and only reports IsNoDataFound.
			Assert.True(res.IsSuccess && !res.IsNoDataFound, res.ToString());
			return review;
		}

		private int OpenViolations(int caseKey)
		{
			// A violation counts as open when its STATUS is empty after trimming, so a status of
			// one blank is open too.
			return m_Db.Number("SELECT COUNT(*) FROM CEVIOLATEDCODE WHERE APCASEKEY = @p0 AND TRIM(STATUS) = ''", caseKey);
		}

		private int ReviewCount(int caseKey)
		{
			return m_Db.Number("SELECT COUNT(*) FROM CASEREVIEW WHERE APCASEKEY = @p0", caseKey);
		}

		/// <summary>
		/// Records PARTIAL on review 3 with the compliance status REFERRED, the date and comments.
		/// </summary>
		private void RecordReferred(DateTime statusDate, string comments)
		{
			IReview review = LoadReview(3);
			review.ReviewResult.Code = "PARTIAL";
			IViolatedCode info = ServerApplication.NewComponent<IViolatedCode>(m_User);
			info.ViolationStatus.Code = "REFERRED";
			info.StatusDateTime = statusDate;
			info.Comments = comments;
			// The fresh, unfilled review passed as the re-review adds no review to the case, as
			// the unchanged review count in ComplyWithComplianceInfoGivesItsStatusAndDate shows.
			Result res = review.RecordReviewResult(ServerApplication.NewComponent<IReview>(m_User), info);
			Assert.True(res.IsSuccess, res.ToString());
		}

		#endregion

		#region Recording results

		[Fact]
		public void PlainResultIsRecordedWithDateAndRecorder()
		{
			IReview review = LoadReview(3);
			review.ReviewResult.Code = "PASS";

			Result res = review.RecordReviewResult();

			Assert.True(res.IsSuccess, res.ToString());
			Assert.Equal("PASS", m_Db.Text("SELECT RESULT FROM CASEREVIEW WHERE APCASEREVIEWKEY = 3"));
			// RESULTBY is filled even though the review's recorder was never set.
			Assert.Equal("JSMITH", m_Db.Text("SELECT RESULTBY FROM CASEREVIEW WHERE APCASEREVIEWKEY = 3"));
			// RESULTDTTM is filled although the test sets no date, so recording stamps the time
			// itself.
			Assert.NotEqual("", m_Db.Text("SELECT RESULTDTTM FROM CASEREVIEW WHERE APCASEREVIEWKEY = 3"));
			// A plain result leaves the case's two open violations open and adds no re-review.
			Assert.Equal(2, OpenViolations(2));
			Assert.Equal(2, ReviewCount(2));
		}

		[Fact]
		public void UnknownResultCodeIsRefusedAndNothingChanges()
		{
			IReview review = LoadReview(3);
			review.ReviewResult.Code = "NOSUCH";

			Result res = review.RecordReviewResult();

			Assert.True(res.HasFailed);
			// The refused code leaves RESULT empty, so the code is checked before anything is
			// written.
			Assert.Equal("", m_Db.Text("SELECT RESULT FROM CASEREVIEW WHERE APCASEREVIEWKEY = 3"));
		}

		[Fact]
		public void ComplyWithAutomaticStatusClosesOpenViolations()
		{
			IReview review = LoadReview(3);
			review.ReviewResult.Code = "COMPLY";
			// Case 2 starts with two open violations, read here through the review rather than the
			// table.
			Assert.Equal(2, review.GetOpenCodeViolationCount());

			Result res = review.RecordReviewResult();

			Assert.True(res.IsSuccess, res.ToString());
			Assert.Equal(0, OpenViolations(2));
			// Three rows are COMPLIED afterwards though only two were open, so the case's third
			// violation, which was not open, also ends with that status.
			Assert.Equal(3, m_Db.Number("SELECT COUNT(*) FROM CEVIOLATEDCODE WHERE APCASEKEY = 2 AND STATUS = 'COMPLIED'"));
			// The review's own count agrees with the table once the result is recorded.
			Assert.Equal(0, review.GetOpenCodeViolationCount());
		}

		[Fact]
		public void ComplyWithComplianceInfoGivesItsStatusAndDate()
		{
			RecordReferred(new DateTime(2024, 3, 9, 8, 0, 0), "");

			// Only the two open violations take the given status, and the status date is matched
			// as text in the stored yyyy-MM-dd HH:mm:ss form.
			Assert.Equal(2, m_Db.Number("SELECT COUNT(*) FROM CEVIOLATEDCODE WHERE APCASEKEY = 2 AND STATUS = 'REFERRED' AND STATUSDTTM = '2024-03-09 08:00:00'"));
			Assert.Equal(2, ReviewCount(2));
		}

		[Fact]
		public void ComplianceInfoCommentsAreAddedToTheViolations()
		{
			RecordReferred(new DateTime(2024, 3, 9), "Owner cleared the yard");

			// In violation key order: the first violation's existing comment gets the new text
			// after a <br><br> separator, the second gets the text alone, and the third, which was
			// not open, keeps its own comment.
			Assert.Equal("North wall.<br><br>Owner cleared the yard|Owner cleared the yard|Mowed.", m_Db.Text("SELECT GROUP_CONCAT(COMMENTS, '|') FROM (SELECT COMMENTS FROM CEVIOLATEDCODE WHERE APCASEKEY = 2 ORDER BY VIOLATIONKEY)"));
		}

		[Fact]
		public void RescheduleAddsTheAssignedReReviewToTheCase()
		{
			IReview review = LoadReview(3);
			review.ReviewResult.Code = "NOACC";
			IReview reReview = ServerApplication.NewComponent<IReview>(m_User);
			reReview.AssignedTo.EmployeeID = "BJONES";
			reReview.DueDate = new DateTime(2024, 4, 1);
			IViolatedCode blank = ServerApplication.NewComponent<IViolatedCode>(m_User);

			// NOACC schedules a re-review built from the re-review argument, while the blank
			// compliance info changes no violation.
			Result res = review.RecordReviewResult(reReview, blank);

			Assert.True(res.IsSuccess, res.ToString());
			Assert.Equal(3, ReviewCount(2));
			// The highest review key picks out the row just added, which must hold the assigned
			// employee, ISASSIGNED 1, review type key 3, type number 2 and an empty result.
			int added = m_Db.Number("SELECT MAX(APCASEREVIEWKEY) FROM CASEREVIEW");
			Assert.Equal("BJONES", m_Db.Text("SELECT ASSIGNEDTO FROM CASEREVIEW WHERE APCASEREVIEWKEY = @p0", added));
			Assert.Equal(1, m_Db.Number("SELECT ISASSIGNED FROM CASEREVIEW WHERE APCASEREVIEWKEY = @p0", added));
			Assert.Equal(3, m_Db.Number("SELECT REVIEWTYPEKEY FROM CASEREVIEW WHERE APCASEREVIEWKEY = @p0", added));
			Assert.Equal(2, m_Db.Number("SELECT TYPENO FROM CASEREVIEW WHERE APCASEREVIEWKEY = @p0", added));
			Assert.Equal("", m_Db.Text("SELECT RESULT FROM CASEREVIEW WHERE APCASEREVIEWKEY = @p0", added));
			Assert.Equal(2, OpenViolations(2));
		}

		[Fact]
		public void GroupFormTakesTheTemplatesResultForEachReview()
		{
			IReview template = ServerApplication.NewComponent<IReview>(m_User);
			template.ReviewResult.Code = "COMPLY";
			template.ResultBy.EmployeeID = "MLEE";
			template.Comments = "Checked on one round.";

			// Each loaded review takes the template's result, recorder and comments; the two
			// Results are summed with += so one assert covers both calls.
			Result res = LoadReview(3).RecordReviewResult(template, null, null, false, false);
			res += LoadReview(9).RecordReviewResult(template, null, null, false, false);

			Assert.True(res.IsSuccess, res.ToString());
			Assert.Equal(2, m_Db.Number("SELECT COUNT(*) FROM CASEREVIEW WHERE APCASEREVIEWKEY IN (3, 9) AND RESULT = 'COMPLY' AND RESULTBY = 'MLEE'"));
			// Only review 3 is on case 2; review 9 is on case 3, whose violations this test leaves
			// unchecked.
			Assert.Equal(0, OpenViolations(2));
		}

		[Fact]
		public void GroupRescheduleAddsAReReviewPerCase()
		{
			IReview template = ServerApplication.NewComponent<IReview>(m_User);
			template.ReviewResult.Code = "NOACC";
			IReview reReview = ServerApplication.NewComponent<IReview>(m_User);

			// The same blank re-review component is passed for both cases, yet each case gets its
			// own new review.
			Result res = LoadReview(3).RecordReviewResult(template, null, reReview, false, true);
			res += LoadReview(4).RecordReviewResult(template, null, reReview, false, true);

			Assert.True(res.IsSuccess, res.ToString());
			Assert.Equal(3, ReviewCount(2));
			Assert.Equal(3, ReviewCount(3));
			// The re-review named no employee, and the newest review is expected to be unassigned.
			Assert.Equal(0, m_Db.Number("SELECT ISASSIGNED FROM CASEREVIEW WHERE APCASEREVIEWKEY = (SELECT MAX(APCASEREVIEWKEY) FROM CASEREVIEW)"));
		}

		#endregion

		#region Assigning

		[Fact]
		public void AssigningSetsEmployeeAndDepartment()
		{
			IReview review = LoadReview(9);
			IEmployee employee = ServerApplication.NewComponent<IEmployee>(m_User);
			employee.EmployeeID = "MLEE";
			IDepartment department = ServerApplication.NewComponent<IDepartment>(m_User);
			department.Code = "BLDG";

			Result res = review.AssignReview(employee);
			// The two calls' Results are summed, and the employee column, the department column
			// and ISASSIGNED are each checked afterwards.
			res += review.AssignDepartment(department);

			Assert.True(res.IsSuccess, res.ToString());
			Assert.Equal("MLEE", m_Db.Text("SELECT ASSIGNEDTO FROM CASEREVIEW WHERE APCASEREVIEWKEY = 9"));
			Assert.Equal("BLDG", m_Db.Text("SELECT DEPTCODE FROM CASEREVIEW WHERE APCASEREVIEWKEY = 9"));
			Assert.Equal(1, m_Db.Number("SELECT ISASSIGNED FROM CASEREVIEW WHERE APCASEREVIEWKEY = 9"));
		}

		[Fact]
		public void AssigningAnUnknownEmployeeFails()
		{
			IReview review = LoadReview(9);
			IEmployee employee = ServerApplication.NewComponent<IEmployee>(m_User);
			employee.EmployeeID = "NOBODY";

			Result res = review.AssignReview(employee);

			Assert.True(res.HasFailed);
			// The unknown employee ID leaves ASSIGNEDTO as it was, empty.
			Assert.Equal("", m_Db.Text("SELECT ASSIGNEDTO FROM CASEREVIEW WHERE APCASEREVIEWKEY = 9"));
		}

		#endregion

		#region Cases

		[Fact]
		public void AddingAReviewOfTheCaseTypeIssuesAndNumbersIt()
		{
			ICase cse = ServerApplication.NewComponent<ICase>(m_User);
			// The case is given by its number alone, without a key.
			cse.CaseNumber = "CE-2024-0001";
			IReview review = ServerApplication.NewComponent<IReview>(m_User);
			review.ReviewType.Code = "INIT";

			Result res = cse.AddReview(review);

			Assert.True(res.IsSuccess, res.ToString());
			// AddReview writes the new key back to the review component, which the queries below
			// rely on.
			Assert.True(review.ReviewKey > 1);
			Assert.Equal(2, m_Db.Number("SELECT TYPENO FROM CASEREVIEW WHERE APCASEREVIEWKEY = @p0", review.ReviewKey));
			Assert.Equal("JSMITH", m_Db.Text("SELECT SCHEDULEDBY FROM CASEREVIEW WHERE APCASEREVIEWKEY = @p0", review.ReviewKey));
			Assert.NotEqual("", m_Db.Text("SELECT ISSDTTM FROM CASEREVIEW WHERE APCASEREVIEWKEY = @p0", review.ReviewKey));
			// The scheduled time is set on the component itself as well as in the row.
			Assert.NotEqual(NullDefault.DateTimeDefault, review.ScheduledDateTime);
		}

		[Fact]
		public void AddingAReviewOfAnotherCaseTypeFailsWith7310004()
		{
			ICase cse = ServerApplication.NewComponent<ICase>(m_User);
			cse.CaseNumber = "CE-2024-0001";
			IReview review = ServerApplication.NewComponent<IReview>(m_User);
			// A review type given only by key, and of another case type, is refused with the code
			// asserted below, and case 2 keeps its two reviews.
			review.ReviewType.ReviewTypeKey = 5;

			Result res = cse.AddReview(review);

			Assert.True(res.HasFailed);
			Assert.Equal(7310004, res.Code);
			Assert.Equal(2, ReviewCount(2));
		}

		[Fact]
		public void CaseIsLoadedByItsNumber()
		{
			ICase cse = ServerApplication.NewComponent<ICase>(m_User);
			cse.CaseNumber = "CE-2024-0003";

			Result res = cse.LoadByID();

			Assert.True(res.IsSuccess && !res.IsNoDataFound, res.ToString());
			// Loading by number fills the case key, 4, and the case type sub-component.
			Assert.Equal(4, cse.CaseKey);
			Assert.Equal("ZONING", cse.CaseType.CaseType);
		}

		[Fact]
		public void NextProcessStateFollowsTheCaseTypesOrderAndStopsAtTheLast()
		{
			ICase cse = ServerApplication.NewComponent<ICase>(m_User);
			cse.CaseKey = 3;
			Assert.True(cse.LoadByKey().IsSuccess);

			// One step moves case 3 to state 3, in both the row and the loaded component.
			Result res = cse.ProcessNextState();
			Assert.True(res.IsSuccess, res.ToString());
			Assert.Equal(3, m_Db.Number("SELECT PROCESSSTATEKEY FROM CECASE WHERE APCASEKEY = 3"));
			Assert.Equal(3, cse.ProcessState.ProcessStateKey);

			// Three more calls all succeed and leave state 5, so calls made past the last state in
			// the order do not fail.
			res += cse.ProcessNextState();
			res += cse.ProcessNextState();
			res += cse.ProcessNextState();
			Assert.True(res.IsSuccess, res.ToString());
			Assert.Equal(5, m_Db.Number("SELECT PROCESSSTATEKEY FROM CECASE WHERE APCASEKEY = 3"));
		}

		#endregion

		#region Filter codes and counts

		[Fact]
		public void FilterCodesFollowTheReviewTypesGroups()
		{
			// INIT (2) has a group without INFO; FINAL (4) has no group; SITE (5) has a show-all group.
			Assert.True(CDRUtils.ValidateFilterCode(CDRProductFamily.CodeEnforcement, CDRFilterCodeGroupType.ReviewResult, 2, "VIOL", m_User));
			Assert.False(CDRUtils.ValidateFilterCode(CDRProductFamily.CodeEnforcement, CDRFilterCodeGroupType.ReviewResult, 2, "INFO", m_User));
			Assert.True(CDRUtils.ValidateFilterCode(CDRProductFamily.CodeEnforcement, CDRFilterCodeGroupType.ReviewResult, 4, "INFO", m_User));
			Assert.True(CDRUtils.ValidateFilterCode(CDRProductFamily.CodeEnforcement, CDRFilterCodeGroupType.ReviewTypeResult, 5, "INFO", m_User));
			// An unknown code is refused even for FINAL, the review type with no group that
			// accepts INFO.
			Assert.False(CDRUtils.ValidateFilterCode(CDRProductFamily.CodeEnforcement, CDRFilterCodeGroupType.ReviewResult, 4, "NOSUCH", m_User));
		}

		[Fact]
		public void OpenViolationCountIsPerCase()
		{
			// Each count covers the case of the loaded review, so reviews on different cases give
			// 2, 0 and 1.
			Assert.Equal(2, LoadReview(2).GetOpenCodeViolationCount());
			Assert.Equal(0, LoadReview(4).GetOpenCodeViolationCount());
			Assert.Equal(1, LoadReview(5).GetOpenCodeViolationCount());
		}

		#endregion

		#region Details and log

		[Fact]
		public void DetailsAndLogEntriesAreAddedOnce()
		{
			IReviewDetail detail = ServerApplication.NewComponent<IReviewDetail>(m_User);
			detail.ReviewDetailType.ReviewDetailTypeKey = 4;
			detail.Review.ReviewKey = 9;
			ICaseDetail caseDetail = ServerApplication.NewComponent<ICaseDetail>(m_User);
			caseDetail.CaseDetailType.CaseDetailTypeKey = 2;
			caseDetail.Case.CaseKey = 2;
			ILog log = ServerApplication.NewComponent<ILog>(m_User);
			log.Review.ReviewKey = 9;
			log.Description = "Called the owner.";

			Assert.True(detail.AddReviewDetail().IsSuccess);
			Assert.True(caseDetail.AddCaseDetail().HasFailed);
			Assert.True(log.AddLog().IsSuccess);

			// The log was given only a review, yet its row carries case key 3, the case of review
			// 9.
			Assert.Equal(3, m_Db.Number("SELECT APCASEKEY FROM CECASEEVENTLOG WHERE CASEEVENTLOGKEY = @p0", log.CaseEventLogKey));
		}

		#endregion
		#region Transactions and loading

		[Fact]
		public void RolledBackTransactionLeavesRowsUnchanged()
		{
			IReview review = LoadReview(3);
			review.ReviewResult.Code = "COMPLY";

			// Recording runs inside the caller's named transaction, so rolling that back restores
			// the empty result and both open violations.
			Assert.True(review.BeginTransaction("Outer").IsSuccess);
			Assert.True(review.RecordReviewResult().IsSuccess);
			Assert.True(review.RollBackTransaction("Outer").IsSuccess);

			Assert.Equal("", m_Db.Text("SELECT RESULT FROM CASEREVIEW WHERE APCASEREVIEWKEY = 3"));
			Assert.Equal(2, OpenViolations(2));
		}

		[Fact]
		public void ReviewLoadsWithItsCollectionsAndLookupsLoadByOperatives()
		{
			IReview review = ServerApplication.NewComponent<IReview>(m_User);
			review.ReviewKey = 2;
			// With ProcessCollectionsRecursively set, LoadByKey fills the review's details,
			// attachments, violations and log along with the case and result lookups.
			review.ProcessCollectionsRecursively = true;
			Assert.True(review.LoadByKey().IsSuccess);
			Assert.Equal("HOUSING", review.Case.CaseType.CaseType);
			Assert.Equal(CaseReviewResultAction.ScheduleReReview, review.ReviewResult.ResultAction);
			Assert.Equal(2, review.ReviewDetails.Count);
			Assert.Equal(2, review.ReviewAttachments.Count);
			Assert.Equal(3, review.ReviewCodeViolations.Count);
			Assert.Equal(2, review.Log.Count);

			// Made by full type name and cast to its interface; the collection loads the log of
			// review detail 2 from that key alone.
			IReviewDetailLogCollection detailLog = (IReviewDetailLogCollection)ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.ReviewDetailLogCollection", null, m_User);
			detailLog.ReviewDetail = 2;
			Assert.True(detailLog.Load().IsSuccess);
			Assert.Equal(2, detailLog.Count);

			IFilterGroupCollection groups = (IFilterGroupCollection)ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.FilterGroupCollection", null, m_User);
			DBOperativeCollection ops = new DBOperativeCollection();
			// Filter groups of the Type group type that link to review type 3; exactly one
			// matches.
			ops.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "FilterGroup.GroupType", ComparisonOperator.Equal, CDRFilterCodeGroupType.Type));
			ops.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "FilterGroup.ReviewTypeLinks.ReviewType", ComparisonOperator.Equal, 3));
			Assert.True(groups.Load(ops).IsSuccess);
			Assert.Equal(1, groups.Count);

			IConstraint constraint = (IConstraint)ServerApplication.NewComponent("Welririx.CDR.CodeEnforcement.Constraint", null, m_User);
			ops = new DBOperativeCollection();
			// Loads the constraint for one control type and milestone process state 4, whose
			// Setting must be Hide.
			ops.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.ConstraintControlType", ComparisonOperator.Equality, CDRConstraintControlEnum.LoadCaseReviewSiteTab));
			ops.Add(new IDOperativeByCommonID("CDR.CodeEnforcement", "Constraint.Milestone.ProcessStateKey", ComparisonOperator.Equality, 4));
			Result res = constraint.Load(ops);
			Assert.True(res.IsSuccess && !res.IsNoDataFound, res.ToString());
			Assert.Equal(CDRConstraintsEnum.Hide, constraint.Setting);
		}

		#endregion
	}
}
