// Stand-in of the platform (Welririx.Core.Data), not the platform: only what the module calls.
using System;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace Welririx.Core.Data
{
	/// <summary>
	/// The one database: SQLite in memory, made fresh from App_Data/schema.sql and seed.sql.
	/// Every component shares its connection, so transactions span them.
	/// </summary>
	public class DBProvider
	{
		private static DBProvider m_Current;
		private static readonly object m_Lock = new object();
		private SqliteConnection m_Connection;
		private SqliteTransaction m_Transaction;
		private int m_TransactionDepth;

		/// <summary>
		/// The shared provider; made on first use.
		/// </summary>
		public static DBProvider Current
		{
			get
			{
				lock (m_Lock)
				{
					if (m_Current == null)
					{
						m_Current = new DBProvider();
						m_Current.Open();
					}
					return m_Current;
				}
			}
		}

		/// <summary>
		/// Drops the database so that the next use makes it fresh from schema and seed.
		/// </summary>
		public static void Reset()
		{
			lock (m_Lock)
			{
				if (m_Current != null)
				{
					m_Current.m_Connection.Dispose();
					m_Current = null;
				}
			}
		}

		public object SyncRoot
		{
			get { return m_Lock; }
		}

		private void Open()
		{
			m_Connection = new SqliteConnection("Data Source=:memory:");
			m_Connection.Open();
			foreach (string file in new string[] { "schema.sql", "seed.sql" })
			{
				string path = Path.Combine(ServerApplication.AppDataDirectory ?? ".", file);
				if (File.Exists(path))
				{
					using (SqliteCommand cmd = new SqliteCommand(File.ReadAllText(path), m_Connection))
					{
						cmd.ExecuteNonQuery();
					}
				}
			}
		}

		private SqliteCommand NewCommand(string sql, object[] args)
		{
			SqliteCommand cmd = new SqliteCommand(sql, m_Connection);
			cmd.Transaction = m_Transaction;
			for (int i = 0; args != null && i < args.Length; i++)
			{
				cmd.Parameters.Add(new SqliteParameter("@p" + i, ToDb(args[i])));
			}
			return cmd;
		}

		/// <summary>
		/// A value as the database stores it: unset dates as NULL, enums as numbers.
		/// </summary>
		public static object ToDb(object value)
		{
			if (value == null) return DBNull.Value;
			if (value is DateTime)
			{
				DateTime d = (DateTime)value;
				return d == NullDefault.DateTimeDefault ? (object)DBNull.Value : d.ToString("yyyy-MM-dd HH:mm:ss");
			}
			if (value is Enum) return Convert.ToInt32(value);
			if (value is bool) return (bool)value ? 1 : 0;
			return value;
		}

		/// <summary>
		/// Runs a query whose values are passed as @p0, @p1, ...
		/// </summary>
		public DataTable Query(string sql, params object[] args)
		{
			lock (m_Lock)
			{
				using (SqliteCommand cmd = NewCommand(sql, args))
				using (SqliteDataAdapter adapter = new SqliteDataAdapter(cmd))
				{
					DataTable table = new DataTable();
					adapter.Fill(table);
					return table;
				}
			}
		}

		public int Execute(string sql, params object[] args)
		{
			lock (m_Lock)
			{
				using (SqliteCommand cmd = NewCommand(sql, args))
				{
					return cmd.ExecuteNonQuery();
				}
			}
		}

		public object Scalar(string sql, params object[] args)
		{
			lock (m_Lock)
			{
				using (SqliteCommand cmd = NewCommand(sql, args))
				{
					return cmd.ExecuteScalar();
				}
			}
		}

		/// <summary>
		/// Starts a transaction, or joins the one already open.
		/// </summary>
		public Result BeginTransaction()
		{
			lock (m_Lock)
			{
				if (m_TransactionDepth == 0)
				{
					m_Transaction = m_Connection.BeginTransaction();
				}
				m_TransactionDepth++;
				return Result.Success;
			}
		}

		public Result CommitTransaction()
		{
			lock (m_Lock)
			{
				if (m_TransactionDepth == 0)
				{
					return new Result(1, ResultSeverity.Error, "No transaction to commit.");
				}
				m_TransactionDepth--;
				if (m_TransactionDepth == 0)
				{
					m_Transaction.Commit();
					m_Transaction = null;
				}
				return Result.Success;
			}
		}

		/// <summary>
		/// Rolls the whole open transaction back, whatever depth it was joined at.
		/// </summary>
		public Result RollBackTransaction()
		{
			lock (m_Lock)
			{
				if (m_TransactionDepth == 0)
				{
					return new Result(1, ResultSeverity.Error, "No transaction to roll back.");
				}
				m_Transaction.Rollback();
				m_Transaction = null;
				m_TransactionDepth = 0;
				return Result.Success;
			}
		}

		public int GetInt(object value)
		{
			return Converter.CastToInt(value);
		}
	}
}
