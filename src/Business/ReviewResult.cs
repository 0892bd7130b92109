using System;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.CDR.CodeEnforcement
{
	/// <summary>
	/// A result code: what it asks for when recorded, its automatic violation status, its
	/// follow-up formula and when it is in effect.
	/// </summary>
	[Serializable]
	[Table("CASEREVIEWRESULT")]
	public class ReviewResult : Component, IReviewResult
	{
		/// <summary>The result code.</summary>
		[Column("CODE", Key = true)]
		public string Code { get; set; } = NullDefault.StringDefault;

		/// <summary>What the result means.</summary>
		[Column("DESCRIPTION")]
		public string Description { get; set; } = NullDefault.StringDefault;

		/// <summary>What recording the result asks for.</summary>
		[Column("RESULTACTION")]
		public CaseReviewResultAction ResultAction { get; set; }

		/// <summary>The status a Comply result gives open violated codes without asking.</summary>
		[Column("AUTOSTATUS")]
		public IViolationStatus AutoComplianceCodeViolationStatus { get; set; }

		/// <summary>The formula that decides a follow-up review.</summary>
		[Column("FORMULAKEY")]
		public IEventHandler AddFollowUpReviewFormula { get; set; }

		/// <summary>From when the code may be used.</summary>
		[Column("EFFDT")]
		public DateTime EffectiveDate { get; set; }

		/// <summary>Until when the code may be used.</summary>
		[Column("EXPDT")]
		public DateTime ExpireDate { get; set; }
	}

	/// <summary>
	/// Result codes, loaded by operatives.
	/// </summary>
	[Serializable]
	public class ReviewResultCollection : ComponentCollection<IReviewResult>, IReviewResultCollection
	{
	}

	/// <summary>
	/// A violation status code; a blank status is an open violation.
	/// </summary>
	[Serializable]
	[Table("CEVIOLSTATUS")]
	public class ViolationStatus : Component, IViolationStatus
	{
		/// <summary>The status code.</summary>
		[Column("CODE", Key = true)]
		public string Code { get; set; } = NullDefault.StringDefault;

		/// <summary>What the status means.</summary>
		[Column("DESCRIPTION")]
		public string Description { get; set; } = NullDefault.StringDefault;
	}

	/// <summary>
	/// A filter group: a set of result codes offered to the review types it is linked to, or all
	/// codes when ShowAllCode is set.
	/// </summary>
	[Serializable]
	[Table("CEFILTERGROUP")]
	public class FilterGroup : Component, IFilterGroup
	{
		/// <summary>The filter group key.</summary>
		[Column("FILTERGROUPKEY", Key = true, Identity = true)]
		public int FilterGroupKey { get; set; }

		/// <summary>The group's name.</summary>
		[Column("NAME")]
		public string Name { get; set; } = NullDefault.StringDefault;

		/// <summary>True when the group offers every code.</summary>
		[Column("SHOWALL")]
		public bool ShowAllCode { get; set; }

		/// <summary>The kind of group.</summary>
		[Column("GROUPTYPE")]
		public CDRFilterCodeGroupType GroupType { get; set; }

		/// <summary>The review types the group serves.</summary>
		[Collection("FilterGroup")]
		public IFilterGroupReviewTypeLinkCollection ReviewTypeLinks { get; set; }
	}

	/// <summary>
	/// Filter groups, loaded by operatives.
	/// </summary>
	[Serializable]
	public class FilterGroupCollection : ComponentCollection<IFilterGroup>, IFilterGroupCollection
	{
	}

	/// <summary>
	/// Links a filter group to a review type.
	/// </summary>
	[Serializable]
	[Table("CEFILTERGROUPREVTYPE")]
	public class FilterGroupReviewTypeLink : Component, IFilterGroupReviewTypeLink
	{
		/// <summary>The link key.</summary>
		[Column("LINKKEY", Key = true, Identity = true)]
		public int LinkKey { get; set; }

		/// <summary>The filter group key.</summary>
		[Column("FILTERGROUPKEY")]
		public int FilterGroup { get; set; }

		/// <summary>The review type key.</summary>
		[Column("REVIEWTYPEKEY")]
		public int ReviewType { get; set; }
	}

	/// <summary>
	/// The review-type links of one filter group.
	/// </summary>
	[Serializable]
	public class FilterGroupReviewTypeLinkCollection : ComponentCollection<IFilterGroupReviewTypeLink>, IFilterGroupReviewTypeLinkCollection
	{
		/// <summary>The key of the filter group whose links load.</summary>
		[ParentKey("FILTERGROUPKEY")]
		public int FilterGroup { get; set; }
	}

	/// <summary>
	/// Links a result code to a filter group that holds it.
	/// </summary>
	[Serializable]
	[Table("CEFILTERGROUPRESULT")]
	public class ReviewResultGroupLink : Component, IReviewResultGroupLink
	{
		/// <summary>The link key.</summary>
		[Column("LINKKEY", Key = true, Identity = true)]
		public int LinkKey { get; set; }

		/// <summary>The filter group.</summary>
		[Column("FILTERGROUPKEY")]
		public IFilterGroup FilterGroup { get; set; }

		/// <summary>The result code.</summary>
		[Column("RESULT")]
		public IReviewResult ReviewResult { get; set; }
	}

	/// <summary>
	/// Result-code links, loaded by operatives.
	/// </summary>
	[Serializable]
	public class ReviewResultGroupLinkCollection : ComponentCollection<IReviewResultGroupLink>, IReviewResultGroupLinkCollection
	{
	}
}
