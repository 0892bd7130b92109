// Stand-in of the platform (Welririx.CDR), not the platform: only what the module calls.
using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.CDR
{
	public enum CDRProductFamily
	{
		None = 0,
		CodeEnforcement = 2,
		CE = CodeEnforcement
	}

	/// <summary>
	/// The kinds of filter-code groups.
	/// </summary>
	public enum CDRFilterCodeGroupType
	{
		Type = 1,
		ReviewResult = 2,
		ReviewTypeResult = 3
	}

	/// <summary>
	/// The screen fields a milestone constraint can govern.
	/// </summary>
	public enum CDRConstraintControlEnum
	{
		LoadCaseReviewSiteTab = 1,
		LoadInitialCaseReview_EbCaseGroup = 2,
		LoadInitialCaseReview_EbResolutionCode = 3,
		LoadInitialCaseReview_EbSource = 4,
		LoadInitialCaseReview_EbExpireDateTime = 5,
		LoadInitialCaseReview_EbCaseName = 6,
		LoadInitialCaseReview_EbPriority = 7,
		LoadInitialCaseReview_EbComments = 8
	}

	/// <summary>
	/// What a constraint does to its field.
	/// </summary>
	public enum CDRConstraintsEnum
	{
		None = 0,
		Hide = 1,
		ReadOnly = 2,
		Mandatory = 3
	}

	/// <summary>
	/// Settings of a product family.
	/// </summary>
	public interface ITemplateSetup : IComponent
	{
		CDRProductFamily CDRProductFamily { get; set; }
		bool ShowAsset { get; set; }
	}

	[Serializable]
	[Table("TEMPLATESETUP")]
	public class TemplateSetup : Component, ITemplateSetup
	{
		[Column("PRODUCTFAMILY", Key = true)]
		public CDRProductFamily CDRProductFamily { get; set; }

		[Column("SHOWASSET")]
		public bool ShowAsset { get; set; }
	}

	/// <summary>
	/// Checks shared by the CDR products.
	/// </summary>
	public static class CDRUtils
	{
		/// <summary>
		/// A code is valid for a review type when a filter group linked to that type holds it, or
		/// when the type has no filter group or one that shows all codes. The code must be a
		/// result code in force today: no effective date or one on or before today, no expiry date
		/// or one on or after today. Every kind of group (groupType) linked to the type counts: in
		/// this stand-in all groups hold review result codes.
		/// </summary>
		public static bool ValidateFilterCode(CDRProductFamily family, CDRFilterCodeGroupType groupType, int reviewTypeKey, string code, IAccessUser user)
		{
			if (code == null || code.Trim().Length == 0)
			{
				return false;
			}
			DBProvider db = DBProvider.Current;
			string wanted = code.Trim();
			if (Converter.CastToInt(db.Scalar("SELECT COUNT(*) FROM CASEREVIEWRESULT WHERE CODE = @p0 AND (EFFDT IS NULL OR date(EFFDT) <= date(@p1)) AND (EXPDT IS NULL OR date(EXPDT) >= date(@p1))", wanted, ServerApplication.GetDateToday())) == 0)
			{
				return false;
			}
			DataTable groups = db.Query(
				"SELECT G.FILTERGROUPKEY, G.SHOWALL FROM CEFILTERGROUP G JOIN CEFILTERGROUPREVTYPE L ON L.FILTERGROUPKEY = G.FILTERGROUPKEY WHERE L.REVIEWTYPEKEY = @p0",
				reviewTypeKey);
			if (groups.Rows.Count == 0)
			{
				return true;
			}
			foreach (DataRow row in groups.Rows)
			{
				if (Converter.CastToInt(row[1]) != 0)
				{
					return true;
				}
			}
			return Converter.CastToInt(db.Scalar(
				"SELECT COUNT(*) FROM CEFILTERGROUPRESULT R JOIN CEFILTERGROUPREVTYPE L ON L.FILTERGROUPKEY = R.FILTERGROUPKEY WHERE L.REVIEWTYPEKEY = @p0 AND R.RESULT = @p1",
				reviewTypeKey, wanted)) > 0;
		}
	}
}
