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

		/// <summary>
		/// An empty schema of the family (e.g. "CDR.CodeEnforcement").
		/// </summary>
		public CDBSchema(string family)
		{
			Family = family;
		}

		/// <summary>
		/// The family its common IDs start in.
		/// </summary>
		public string Family { get; private set; }

		/// <summary>
		/// The table paths, the first one naming the root class.
		/// </summary>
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
		public SchemaLoader(DBProvider provider)
		{
		}

		/// <summary>
		/// Starts a schema whose root is the class the common ID starts at; the path's tables join.
		/// </summary>
		public Result GenerateSchemaByCommonID(string family, string commonId, ref CDBSchema schema)
		{
			Result res = Check(family, commonId, commonId);
			if (res.IsSuccess)
			{
				schema = new CDBSchema(family);
				schema.CommonIDs.Add(commonId);
			}
			return res;
		}

		/// <summary>
		/// Adds the tables along the common ID to the schema (starts one when there is none).
		/// </summary>
		public Result AddToSchemaByCommonID(string family, string commonId, ref CDBSchema schema)
		{
			if (schema == null)
			{
				return GenerateSchemaByCommonID(family, commonId, ref schema);
			}
			Result res = Check(schema.Family, schema.CommonIDs.Count > 0 ? schema.CommonIDs[0] : commonId, commonId);
			if (res.IsSuccess)
			{
				schema.CommonIDs.Add(commonId);
			}
			return res;
		}

		/// <summary>
		/// Fails when the common ID cannot be joined from the root's class.
		/// </summary>
		private static Result Check(string family, string root, string commonId)
		{
			Result res = Result.Success;
			try
			{
				QueryBuilder query = QueryBuilder.ForCommonId(family, root);
				query.AddTable(family, commonId);
			}
			catch (DataLayerException ex)
			{
				res = new Result(7300103, ResultSeverity.Error, ex.Message);
			}
			return res;
		}
	}

	/// <summary>
	/// Runs a select over a schema.
	/// </summary>
	public class DataSource
	{
		private CDBSchema m_Schema;
		private DBProvider m_Provider;

		/// <summary>
		/// Sets the schema and database the selects run on.
		/// </summary>
		public Result Init(CDBSchema schema, DBProvider provider)
		{
			m_Schema = schema;
			m_Provider = provider;
			return Result.Success;
		}

		/// <summary>
		/// Selects the columns of selectOps where whereOps hold, ordered by orderOps (may be null),
		/// as one table: FROM the table of the schema's first common ID's class, joined along the
		/// schema's other common IDs and along the paths the operatives name. Result columns are
		/// named by their database columns (a clash takes _2, _3, ...); integer columns are Int32.
		/// </summary>
		public Result Select_AsSingleTable(DBOperativeCollection selectOps, DBOperativeCollection whereOps, DBOperativeCollection orderOps, ref DataSetPager pager)
		{
			Result res = Result.Success;
			if (m_Schema == null || m_Schema.CommonIDs.Count == 0)
			{
				return new Result(7300101, ResultSeverity.Error, "The data source has no schema.");
			}
			try
			{
				QueryBuilder query = QueryBuilder.ForCommonId(m_Schema.Family, m_Schema.CommonIDs[0]);
				foreach (string commonId in m_Schema.CommonIDs)
				{
					query.AddTable(m_Schema.Family, commonId);
				}
				query.AddSelect(selectOps);
				query.SetWhere(whereOps);
				query.AddOrder(orderOps);
				pager = query.RunPaged(m_Provider);
			}
			catch (Exception ex)
			{
				res = new Result(7300101, ResultSeverity.Error, "The query failed: " + ex.Message, ex);
			}
			return res;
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

		/// <summary>
		/// Forgets the tables, columns, conditions and order of an earlier query.
		/// </summary>
		public void InitializeQuery()
		{
			m_Tables.Clear();
			m_Select.Clear();
			m_Order.Clear();
			m_Where = new DBOperativeCollection();
		}

		/// <summary>
		/// Replaces the where operatives.
		/// </summary>
		public void SetAllWhereOperatives(DBOperativeCollection where)
		{
			m_Where = where;
		}

		/// <summary>
		/// Adds a table path to join; the first one added is the root of the query.
		/// </summary>
		public void AddTableToQuery(string family, string commonId)
		{
			m_Tables.Add(new IDOperativeByCommonID(family, commonId));
		}

		/// <summary>
		/// Adds a result column named by its common ID.
		/// </summary>
		public void AddSelectColumn(string family, string commonId)
		{
			m_Select.Add(new IDOperativeByCommonID(family, commonId));
		}

		/// <summary>
		/// Adds an ORDER BY column (ascending) named by its common ID.
		/// </summary>
		public void AddOrderBy(string family, string commonId)
		{
			m_Order.Add(new IDOperativeByCommonID(family, commonId));
		}

		/// <summary>
		/// Runs the query: FROM the class of the first table's common ID, joined along every
		/// table added, with the select columns (every root column when none), the where
		/// operatives and the order. One result table, named as Select_AsSingleTable names it.
		/// </summary>
		public Result ExecuteSql(out DataSetPager pager)
		{
			Result res = Result.Success;
			pager = new DataSetPager();
			if (m_Tables.Count == 0)
			{
				return new Result(7300102, ResultSeverity.Error, "The query names no table.");
			}
			try
			{
				QueryBuilder query = QueryBuilder.ForCommonId(m_Tables[0].Family, m_Tables[0].CommonID);
				foreach (IDOperativeByCommonID table in m_Tables)
				{
					query.AddTable(table.Family, table.CommonID);
				}
				query.AddSelect(m_Select);
				query.SetWhere(m_Where);
				query.AddOrder(m_Order);
				pager = query.RunPaged(m_Provider);
			}
			catch (Exception ex)
			{
				res = new Result(7300102, ResultSeverity.Error, "The query failed: " + ex.Message, ex);
			}
			return res;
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
