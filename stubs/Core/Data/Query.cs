// Stand-in of the platform (Welririx.Core.Data), not the platform: only what the module calls.
using System;
using System.Collections.Generic;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Data
{
	/// <summary>
	/// The tables a query reads, named by common IDs and joined along foreign keys.
	/// </summary>
	[Serializable]
	public class CDBSchema
	{
		private readonly List<string> m_CommonIDs = new List<string>();

		public CDBSchema(string family)
		{
			Family = family;
		}

		public string Family { get; private set; }

		public List<string> CommonIDs
		{
			get { return m_CommonIDs; }
		}
	}

	/// <summary>
	/// Builds schemas from common IDs.
	/// </summary>
	public class SchemaLoader
	{
		private readonly DBProvider m_Provider;

		public SchemaLoader(DBProvider provider)
		{
			m_Provider = provider;
		}

		public Result GenerateSchemaByCommonID(string family, string commonId, ref CDBSchema schema)
		{
			schema = new CDBSchema(family);
			schema.CommonIDs.Add(commonId);
			return Result.Success;
		}

		public Result AddToSchemaByCommonID(string family, string commonId, ref CDBSchema schema)
		{
			if (schema == null)
			{
				return GenerateSchemaByCommonID(family, commonId, ref schema);
			}
			schema.CommonIDs.Add(commonId);
			return Result.Success;
		}
	}

	/// <summary>
	/// Runs a select over a schema.
	/// </summary>
	public class DataSource
	{
		private CDBSchema m_Schema;
		private DBProvider m_Provider;

		public Result Init(CDBSchema schema, DBProvider provider)
		{
			m_Schema = schema;
			m_Provider = provider;
			return Result.Success;
		}

		/// <summary>
		/// Selects the columns of selectOps where whereOps hold, ordered by orderOps, as one table.
		/// </summary>
		public Result Select_AsSingleTable(DBOperativeCollection selectOps, DBOperativeCollection whereOps, DBOperativeCollection orderOps, ref DataSetPager pager)
		{
			return new Result(9999, ResultSeverity.Error, "The data layer does not run queries yet.");
		}
	}

	/// <summary>
	/// Builds a select from tables, columns, conditions and order named by common IDs.
	/// </summary>
	public class SqlBuilder
	{
		private readonly DBProvider m_Provider;
		private readonly List<IDOperativeByCommonID> m_Tables = new List<IDOperativeByCommonID>();
		private readonly DBOperativeCollection m_Select = new DBOperativeCollection();
		private readonly DBOperativeCollection m_Order = new DBOperativeCollection();
		private DBOperativeCollection m_Where = new DBOperativeCollection();

		public SqlBuilder(DBProvider provider)
		{
			m_Provider = provider;
		}

		public void InitializeQuery()
		{
			m_Tables.Clear();
			m_Where = new DBOperativeCollection();
		}

		public void SetAllWhereOperatives(DBOperativeCollection where)
		{
			m_Where = where;
		}

		public void AddTableToQuery(string family, string commonId)
		{
			m_Tables.Add(new IDOperativeByCommonID(family, commonId));
		}

		public void AddSelectColumn(string family, string commonId)
		{
			m_Select.Add(new IDOperativeByCommonID(family, commonId));
		}

		public void AddOrderBy(string family, string commonId)
		{
			m_Order.Add(new IDOperativeByCommonID(family, commonId));
		}

		public Result ExecuteSql(out DataSetPager pager)
		{
			pager = new DataSetPager();
			return new Result(9999, ResultSeverity.Error, "The data layer does not run queries yet.");
		}
	}

	/// <summary>
	/// The data types a grid column shows.
	/// </summary>
	public enum DataType
	{
		String,
		Long,
		Double,
		DateTime,
		Boolean
	}
}
