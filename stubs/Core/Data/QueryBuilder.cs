// Stand-in of the platform (Welririx.Core.Data), not the platform: turns common IDs and
// operatives into one parameterised SELECT over the component tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Welririx.Core.Business;
using Welririx.Core.Data.Paging;

namespace Welririx.Core.Data
{
	/// <summary>
	/// A common ID resolved to SQL: the aliased column and the name its result column takes.
	/// </summary>
	internal class ResolvedColumn
	{
		public string Sql;
		public string Name;
	}

	/// <summary>
	/// Builds a SELECT from a root component class, joins along common-ID paths (LEFT JOIN on
	/// foreign keys and on collections' parent keys), WHERE from operatives and ORDER BY.
	/// Values only ever go in as parameters; free-form SQL goes in as given.
	/// </summary>
	internal class QueryBuilder
	{
		private readonly List<string> m_Joins = new List<string>();
		private readonly Dictionary<string, string> m_AliasByPath = new Dictionary<string, string>(StringComparer.Ordinal);
		private readonly HashSet<string> m_Aliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly List<object> m_Args = new List<object>();
		private readonly List<ResolvedColumn> m_Select = new List<ResolvedColumn>();
		private readonly List<string> m_Order = new List<string>();
		private string m_Where = "";

		public ComponentMap Root { get; private set; }
		public string RootAlias { get; private set; }

		/// <summary>
		/// Starts a query at the component class (its table under its own name).
		/// </summary>
		public QueryBuilder(Type rootClass)
		{
			Root = ComponentMap.For(rootClass);
			if (Root.Table == null)
			{
				throw new DataLayerException("The class " + rootClass.FullName + " has no [Table].");
			}
			RootAlias = NewAlias(Root.Table);
		}

		/// <summary>
		/// The class a common ID starts at: "Review.Case" in family "CDR.CodeEnforcement" is the
		/// class Welririx.CDR.CodeEnforcement.Review.
		/// </summary>
		public static Type ClassOfCommonId(string family, string commonId)
		{
			string first = commonId.Split('.')[0].Trim();
			List<string> spaces = new List<string>();
			if (!string.IsNullOrEmpty(family))
			{
				if (!family.StartsWith("Welririx", StringComparison.Ordinal))
				{
					spaces.Add("Welririx." + family);
				}
				spaces.Add(family);
			}
			spaces.Add("Welririx.Core");
			foreach (string ns in spaces)
			{
				Type t = ServerApplication.FindType(ns + "." + first);
				if (t != null) return t;
			}
			throw new DataLayerException("No component class " + first + " in the family " + family + " (common ID " + commonId + ").");
		}

		/// <summary>
		/// Starts a query at the class that a common ID starts at.
		/// </summary>
		public static QueryBuilder ForCommonId(string family, string commonId)
		{
			return new QueryBuilder(ClassOfCommonId(family, commonId));
		}

		private string NewAlias(string table)
		{
			string alias = table;
			for (int i = 2; m_Aliases.Contains(alias); i++)
			{
				alias = table + "_" + i;
			}
			m_Aliases.Add(alias);
			return alias;
		}

		private void CheckStart(string family, string[] parts, string commonId)
		{
			if (parts[0] == Root.Type.Name)
			{
				return;
			}
			Type t = ClassOfCommonId(family, commonId);
			if (t.IsAssignableFrom(Root.Type) || Root.Type.IsAssignableFrom(t) || ComponentMap.For(t).Table == Root.Table)
			{
				return;
			}
			throw new DataLayerException("The common ID " + commonId + " does not start at " + Root.Type.Name + ".");
		}

		/// <summary>
		/// Joins the tables along the path; when it ends in a scalar, only the tables before it.
		/// </summary>
		public void AddTable(string family, string commonId)
		{
			string[] parts = commonId.Split('.');
			CheckStart(family, parts, commonId);
			ComponentMap map = Root;
			string alias = RootAlias;
			string path = parts[0];
			for (int i = 1; i < parts.Length; i++)
			{
				MappedProperty m = map.Find(parts[i]);
				if (m == null)
				{
					throw new DataLayerException("The class " + map.Type.Name + " maps no property " + parts[i] + " (common ID " + commonId + ").");
				}
				if (!m.IsSubComponent && !m.IsCollection)
				{
					return;
				}
				path += "." + parts[i];
				Join(map, alias, m, path, out map, out alias);
			}
		}

		private void Join(ComponentMap owner, string ownerAlias, MappedProperty m, string path, out ComponentMap target, out string targetAlias)
		{
			if (m.IsSubComponent)
			{
				Type cls = ComponentMap.ClassOf(m.Property.PropertyType);
				if (cls == null)
				{
					throw new DataLayerException("No class behind " + m.Property.PropertyType.FullName + " (" + path + ").");
				}
				target = ComponentMap.For(cls);
				if (target.Table == null || target.Key == null)
				{
					throw new DataLayerException("The class " + cls.FullName + " has no table or key (" + path + ").");
				}
				if (!m_AliasByPath.TryGetValue(path, out targetAlias))
				{
					targetAlias = NewAlias(target.Table);
					m_AliasByPath[path] = targetAlias;
					m_Joins.Add(" LEFT JOIN " + target.Table + " " + targetAlias + " ON " + targetAlias + "." + target.Key.Column + " = " + ownerAlias + "." + m.Column);
				}
				return;
			}
			Type collClass = ComponentMap.ClassOf(m.Property.PropertyType);
			ComponentMap collMap = collClass != null ? ComponentMap.For(collClass) : null;
			if (collMap == null || collMap.ItemType == null)
			{
				throw new DataLayerException("No collection class behind " + m.Property.PropertyType.FullName + " (" + path + ").");
			}
			MappedProperty parentKey = collMap.ParentKeys.Find(p => p.Name == m.CollectionParentProperty);
			if (parentKey == null && collMap.ParentKeys.Count > 0)
			{
				parentKey = collMap.ParentKeys[0];
			}
			Type itemClass = ComponentMap.ClassOf(collMap.ItemType);
			target = itemClass != null ? ComponentMap.For(itemClass) : null;
			if (parentKey == null || target == null || target.Table == null || owner.Key == null)
			{
				throw new DataLayerException("The collection " + path + " has no parent key, item table or owner key.");
			}
			if (!m_AliasByPath.TryGetValue(path, out targetAlias))
			{
				targetAlias = NewAlias(target.Table);
				m_AliasByPath[path] = targetAlias;
				m_Joins.Add(" LEFT JOIN " + target.Table + " " + targetAlias + " ON " + targetAlias + "." + parentKey.Column + " = " + ownerAlias + "." + owner.Key.Column);
			}
		}

		/// <summary>
		/// The column a common ID names, joining what it passes through. A path ending in a
		/// sub-component names its foreign-key column; one ending in a sub-component's key
		/// ("Review.Case.CaseKey") names that same foreign-key column, under the key's column name.
		/// </summary>
		public ResolvedColumn Resolve(string family, string commonId)
		{
			string[] parts = commonId.Split('.');
			if (parts.Length < 2)
			{
				throw new DataLayerException("The common ID " + commonId + " names no column.");
			}
			CheckStart(family, parts, commonId);
			ComponentMap map = Root;
			string alias = RootAlias;
			string path = parts[0];
			for (int i = 1; i < parts.Length; i++)
			{
				MappedProperty m = map.Find(parts[i]);
				if (m == null)
				{
					throw new DataLayerException("The class " + map.Type.Name + " maps no property " + parts[i] + " (common ID " + commonId + ").");
				}
				bool last = i == parts.Length - 1;
				if (!m.IsSubComponent && !m.IsCollection)
				{
					if (!last)
					{
						throw new DataLayerException(parts[i] + " is a column, not a table (common ID " + commonId + ").");
					}
					return new ResolvedColumn { Sql = alias + "." + m.Column, Name = m.Column };
				}
				if (m.IsSubComponent && last)
				{
					return new ResolvedColumn { Sql = alias + "." + m.Column, Name = m.Column };
				}
				if (m.IsSubComponent && i == parts.Length - 2)
				{
					Type cls = ComponentMap.ClassOf(m.Property.PropertyType);
					ComponentMap sub = cls != null ? ComponentMap.For(cls) : null;
					if (sub != null && sub.Key != null && sub.Key.Name == parts[i + 1])
					{
						return new ResolvedColumn { Sql = alias + "." + m.Column, Name = sub.Key.Column };
					}
				}
				if (m.IsCollection && last)
				{
					throw new DataLayerException("The common ID " + commonId + " ends in a collection.");
				}
				path += "." + parts[i];
				Join(map, alias, m, path, out map, out alias);
			}
			throw new DataLayerException("The common ID " + commonId + " names no column.");
		}

		/// <summary>
		/// Adds a result column named by its database column; a clash takes a suffix _2, _3, ...
		/// </summary>
		public void AddSelect(string family, string commonId)
		{
			ResolvedColumn c = Resolve(family, commonId);
			string name = c.Name;
			for (int i = 2; m_Select.Exists(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); i++)
			{
				name = c.Name + "_" + i;
			}
			m_Select.Add(new ResolvedColumn { Sql = c.Sql, Name = name });
		}

		/// <summary>
		/// Adds the select columns of a list: every common-ID operative; tables named directly add nothing.
		/// </summary>
		public void AddSelect(DBOperativeCollection ops)
		{
			foreach (IDOperativeByCommonID c in CommonIds(ops))
			{
				AddSelect(c.Family, c.CommonID);
			}
		}

		/// <summary>
		/// Joins what the "first" list of a collection load names: common IDs join their tables;
		/// a table named directly adds nothing.
		/// </summary>
		public void AddTables(DBOperativeCollection ops)
		{
			foreach (IDOperativeByCommonID c in CommonIds(ops))
			{
				AddTable(c.Family, c.CommonID);
			}
		}

		/// <summary>
		/// Adds ORDER BY columns, each ascending.
		/// </summary>
		public void AddOrder(DBOperativeCollection ops)
		{
			foreach (IDOperativeByCommonID c in CommonIds(ops))
			{
				m_Order.Add(Resolve(c.Family, c.CommonID).Sql);
			}
		}

		/// <summary>
		/// The common-ID operatives of a list (none for null); tables named directly are left out.
		/// </summary>
		private static IEnumerable<IDOperativeByCommonID> CommonIds(DBOperativeCollection ops)
		{
			if (ops == null) yield break;
			foreach (DBOperative op in ops)
			{
				IDOperativeByCommonID c = op as IDOperativeByCommonID;
				if (c != null)
				{
					yield return c;
				}
			}
		}

		/// <summary>
		/// Sets the WHERE clause from the operatives (top-level terms are ANDed).
		/// </summary>
		public void SetWhere(DBOperativeCollection ops)
		{
			m_Where = ops == null ? "" : Terms(ops, Concatinator.And);
		}

		private string Terms(DBOperativeCollection ops, Concatinator inner)
		{
			string sql = "";
			foreach (DBOperative op in ops)
			{
				string term;
				string connector = inner == Concatinator.Or ? "OR" : "AND";
				bool negate = inner == Concatinator.Not;
				IDOpNestCollection nest = op as IDOpNestCollection;
				if (nest != null)
				{
					term = nest.Operatives == null ? "" : Terms(nest.Operatives, nest.Inner);
					connector = nest.Outer == Concatinator.Or ? "OR" : "AND";
					negate = nest.Outer == Concatinator.Not;
				}
				else
				{
					term = Condition(op);
				}
				if (term.Length == 0)
				{
					continue;
				}
				term = negate ? "NOT (" + term + ")" : "(" + term + ")";
				sql = sql.Length == 0 ? term : "(" + sql + " " + connector + " " + term + ")";
			}
			return sql;
		}

		private string Param(object value)
		{
			m_Args.Add(value);
			return "@p" + (m_Args.Count - 1);
		}

		private string Condition(DBOperative op)
		{
			IDOpFreeForm free = op as IDOpFreeForm;
			if (free != null)
			{
				return free.Sql == null ? "" : free.Sql.Trim();
			}
			IDOperativeByCommonID c = op as IDOperativeByCommonID;
			if (c == null)
			{
				return "";
			}
			if (c.Operator == ComparisonOperator.None)
			{
				AddTable(c.Family, c.CommonID);
				return "";
			}
			string col = Resolve(c.Family, c.CommonID).Sql;
			object value = c.Value;
			bool isNull = DBProvider.ToDb(value) is DBNull;
			switch (c.Operator)
			{
				case ComparisonOperator.Equal:
				case ComparisonOperator.Equals:
				case ComparisonOperator.EqualTo:
				case ComparisonOperator.Equality:
					return isNull ? col + " IS NULL" : col + " = " + Param(value);
				case ComparisonOperator.NotEqual:
					return isNull ? col + " IS NOT NULL" : col + " <> " + Param(value);
				case ComparisonOperator.LessThan:
					return col + " < " + Param(value);
				case ComparisonOperator.LessOrEqual:
					return col + " <= " + Param(value);
				case ComparisonOperator.GreaterThan:
					return col + " > " + Param(value);
				case ComparisonOperator.GreaterOrEqual:
					return col + " >= " + Param(value);
				case ComparisonOperator.Like:
					{
						string pattern = Convert.ToString(DBProvider.ToDb(value), System.Globalization.CultureInfo.InvariantCulture);
						if (pattern.IndexOf('%') < 0 && pattern.IndexOf('_') < 0)
						{
							pattern += "%";
						}
						return col + " LIKE " + Param(pattern);
					}
				case ComparisonOperator.IsNull:
					return col + " IS NULL";
				case ComparisonOperator.IsNotNull:
					return col + " IS NOT NULL";
				case ComparisonOperator.NotInTbl:
					{
						List<string> names = new List<string>();
						IEnumerable values = value as IEnumerable;
						if (value is string || values == null)
						{
							if (!isNull) names.Add(Param(value));
						}
						else
						{
							foreach (object v in values)
							{
								names.Add(Param(v));
							}
						}
						return names.Count == 0 ? "" : col + " NOT IN (" + string.Join(", ", names.ToArray()) + ")";
					}
			}
			throw new DataLayerException("Unsupported comparison " + c.Operator + " (common ID " + c.CommonID + ").");
		}

		/// <summary>
		/// The SQL of the query: the select columns, or every column of the root table when none.
		/// </summary>
		public string ToSql(int limit)
		{
			StringBuilder sql = new StringBuilder("SELECT ");
			if (m_Select.Count == 0)
			{
				sql.Append(RootAlias).Append(".*");
			}
			else
			{
				for (int i = 0; i < m_Select.Count; i++)
				{
					if (i > 0) sql.Append(", ");
					sql.Append(m_Select[i].Sql).Append(" AS \"").Append(m_Select[i].Name).Append("\"");
				}
			}
			sql.Append(" FROM ").Append(Root.Table).Append(" ").Append(RootAlias);
			foreach (string join in m_Joins)
			{
				sql.Append(join);
			}
			if (m_Where.Length > 0)
			{
				sql.Append(" WHERE ").Append(m_Where);
			}
			if (m_Order.Count > 0)
			{
				sql.Append(" ORDER BY ").Append(string.Join(", ", m_Order.ToArray()));
			}
			else if (Root.Key != null)
			{
				sql.Append(" ORDER BY ").Append(RootAlias).Append(".").Append(Root.Key.Column);
			}
			if (limit > 0)
			{
				sql.Append(" LIMIT ").Append(limit);
			}
			return sql.ToString();
		}

		/// <summary>
		/// Runs the query on the provider.
		/// </summary>
		public DataTable Run(DBProvider provider, int limit)
		{
			return (provider ?? DBProvider.Current).Query(ToSql(limit), m_Args.ToArray());
		}

		/// <summary>
		/// Runs the query and gives the rows as one result table, integer columns as Int32.
		/// </summary>
		public DataSetPager RunPaged(DBProvider provider)
		{
			DataSetPager pager = new DataSetPager();
			pager.Tables.Add(ToPagerTable(Run(provider, 0)));
			return pager;
		}

		/// <summary>
		/// Copies a result into a DataTablePager, turning 64-bit integer columns into Int32 where
		/// every value fits (SQLite hands back Int64; keys are int).
		/// </summary>
		public static DataTablePager ToPagerTable(DataTable source)
		{
			DataTablePager result = new DataTablePager();
			foreach (DataColumn col in source.Columns)
			{
				Type type = col.DataType;
				if (type == typeof(long))
				{
					bool fits = true;
					foreach (DataRow row in source.Rows)
					{
						object v = row[col];
						if (!(v is DBNull) && ((long)v > int.MaxValue || (long)v < int.MinValue))
						{
							fits = false;
							break;
						}
					}
					if (fits) type = typeof(int);
				}
				result.Columns.Add(col.ColumnName, type);
			}
			foreach (DataRow row in source.Rows)
			{
				object[] values = row.ItemArray;
				for (int i = 0; i < values.Length; i++)
				{
					if (result.Columns[i].DataType == typeof(int) && values[i] is long)
					{
						values[i] = (int)(long)values[i];
					}
				}
				result.Rows.Add(values);
			}
			result.AcceptChanges();
			return result;
		}
	}

	/// <summary>
	/// A common ID or operative the data layer cannot turn into SQL.
	/// </summary>
	public class DataLayerException : Exception
	{
		public DataLayerException(string message)
			: base(message)
		{
		}
	}
}
