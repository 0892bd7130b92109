// Stand-in of the platform (Welririx.Core.Data.Paging), not the platform: only what the module calls.
using System;
using System.Collections.Generic;
using System.Data;

namespace Welririx.Core.Data.Paging
{
	/// <summary>
	/// One result table, its columns named as the query named them.
	/// </summary>
	[Serializable]
	public class DataTablePager : DataTable
	{
		public DataTablePager()
		{
		}
	}

	/// <summary>
	/// The tables a query returned.
	/// </summary>
	[Serializable]
	public class DataSetPager
	{
		private readonly List<DataTablePager> m_Tables = new List<DataTablePager>();

		public List<DataTablePager> Tables
		{
			get { return m_Tables; }
		}
	}
}
