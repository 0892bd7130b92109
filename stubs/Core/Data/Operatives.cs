// Stand-in of the platform (Welririx.Core.Data), not the platform: only what the module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Welririx.Core.Data
{
	/// <summary>
	/// How an operative compares its column with its value.
	/// </summary>
	public enum ComparisonOperator
	{
		None,
		Equal,
		Equals,
		EqualTo,
		Equality,
		NotEqual,
		LessThan,
		LessOrEqual,
		GreaterThan,
		GreaterOrEqual,
		Like,
		IsNull,
		IsNotNull,
		NotInTbl
	}

	/// <summary>
	/// How a nested collection's terms are joined (inner) and how the nest joins the rest (outer);
	/// Not negates the nest.
	/// </summary>
	public enum Concatinator
	{
		And,
		Or,
		Not
	}

	/// <summary>
	/// One term of a query: a column, a table, a condition or free SQL.
	/// </summary>
	[Serializable]
	public abstract class DBOperative
	{
	}

	/// <summary>
	/// A column named by its common ID (a property path from a component class), with an
	/// optional comparison: a select column, an order-by column or a condition.
	/// </summary>
	[Serializable]
	public class IDOperativeByCommonID : DBOperative
	{
		public IDOperativeByCommonID(string family, string commonId)
			: this(family, commonId, ComparisonOperator.None, null)
		{
		}

		public IDOperativeByCommonID(string family, string commonId, ComparisonOperator op)
			: this(family, commonId, op, null)
		{
		}

		public IDOperativeByCommonID(string family, string commonId, ComparisonOperator op, object value)
		{
			Family = family;
			CommonID = commonId;
			Operator = op;
			Value = value;
		}

		public string Family { get; private set; }
		public string CommonID { get; private set; }
		public ComparisonOperator Operator { get; private set; }
		public object Value { get; private set; }
	}

	/// <summary>
	/// A table named directly.
	/// </summary>
	[Serializable]
	public class IDOperative : DBOperative
	{
		public IDOperative(string family, string table)
		{
		}
	}

	/// <summary>
	/// A condition written in SQL, used as given.
	/// </summary>
	[Serializable]
	public class IDOpFreeForm : DBOperative
	{
		public IDOpFreeForm(string sql)
		{
			Sql = sql;
		}

		public string Sql { get; private set; }
	}

	/// <summary>
	/// A group of conditions joined by Inner, joined to the rest by Outer.
	/// </summary>
	[Serializable]
	public class IDOpNestCollection : DBOperative
	{
		public IDOpNestCollection(DBOperativeCollection operatives, Concatinator inner, Concatinator outer)
		{
			Operatives = operatives;
			Inner = inner;
			Outer = outer;
		}

		public DBOperativeCollection Operatives { get; private set; }
		public Concatinator Inner { get; private set; }
		public Concatinator Outer { get; private set; }
	}

	/// <summary>
	/// An ordered list of operatives.
	/// </summary>
	[Serializable]
	public class DBOperativeCollection : IEnumerable<DBOperative>
	{
		private readonly List<DBOperative> m_Items = new List<DBOperative>();

		public int Count
		{
			get { return m_Items.Count; }
		}

		public void Add(DBOperative operative)
		{
			m_Items.Add(operative);
		}

		/// <summary>
		/// Removes every operative.
		/// </summary>
		public void Clear()
		{
			m_Items.Clear();
		}

		/// <summary>
		/// Adds the condition that a lambda over component T states, e.g.
		/// x => x.Case.ExpireDateTime > date becomes the condition on "T.Case.ExpireDateTime".
		/// </summary>
		public void Add<T>(Expression<Func<T, bool>> condition)
		{
			m_Items.Add(ExpressionOperative.From(typeof(T), condition.Body));
		}

		public IEnumerator<DBOperative> GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}
	}

	/// <summary>
	/// Turns a comparison lambda into a common-ID operative.
	/// </summary>
	internal static class ExpressionOperative
	{
		public static DBOperative From(Type component, Expression body)
		{
			BinaryExpression bin = body as BinaryExpression;
			if (bin == null)
			{
				throw new NotSupportedException("Only comparisons can become operatives: " + body);
			}
			string path = PathOf(bin.Left);
			object value = Expression.Lambda(bin.Right).Compile().DynamicInvoke();
			string moniker = ServerApplication.MonikerOf(component);
			string family = Moniker.GetFamilyName(moniker);
			string name = Moniker.GetCompName(moniker);
			ComparisonOperator op;
			switch (bin.NodeType)
			{
				case ExpressionType.Equal: op = value == null ? ComparisonOperator.IsNull : ComparisonOperator.Equal; break;
				case ExpressionType.NotEqual: op = value == null ? ComparisonOperator.IsNotNull : ComparisonOperator.NotEqual; break;
				case ExpressionType.LessThan: op = ComparisonOperator.LessThan; break;
				case ExpressionType.LessThanOrEqual: op = ComparisonOperator.LessOrEqual; break;
				case ExpressionType.GreaterThan: op = ComparisonOperator.GreaterThan; break;
				case ExpressionType.GreaterThanOrEqual: op = ComparisonOperator.GreaterOrEqual; break;
				default: throw new NotSupportedException("Unsupported comparison " + bin.NodeType);
			}
			return new IDOperativeByCommonID(family, name + "." + path, op, value);
		}

		private static string PathOf(Expression e)
		{
			while (e is UnaryExpression)
			{
				e = ((UnaryExpression)e).Operand;
			}
			MemberExpression m = e as MemberExpression;
			if (m == null)
			{
				throw new NotSupportedException("The left side must be a property path: " + e);
			}
			if (m.Expression is ParameterExpression)
			{
				return m.Member.Name;
			}
			return PathOf(m.Expression) + "." + m.Member.Name;
		}
	}
}
