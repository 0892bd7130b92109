using System;
using System.IO;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.CDR.CodeEnforcement.Tests
{
	/// <summary>
	/// Points the application at the module's App_Data (schema, seed, strings) and gives each test
	/// a fresh database made from them; disposing drops it again.
	/// </summary>
	public class TestDatabase : IDisposable
	{
		private readonly string m_OldAppData;

		public TestDatabase()
		{
			m_OldAppData = ServerApplication.AppDataDirectory;
			ServerApplication.AppDataDirectory = FindAppData();
			DBProvider.Reset();
		}

		/// <summary>
		/// src/App_Data, found by walking up from the test assembly's folder to the repository.
		/// </summary>
		public static string FindAppData()
		{
			// The runner may shadow-copy the assembly, so its original place (CodeBase) comes first.
			string[] starts = new string[]
			{
				Path.GetDirectoryName(new Uri(typeof(TestDatabase).Assembly.CodeBase).LocalPath),
				AppDomain.CurrentDomain.BaseDirectory,
				Path.GetDirectoryName(typeof(TestDatabase).Assembly.Location)
			};
			foreach (string start in starts)
			{
				for (string dir = start; !string.IsNullOrEmpty(dir); dir = Path.GetDirectoryName(dir))
				{
					string candidate = Path.Combine(dir, "src", "App_Data");
					if (File.Exists(Path.Combine(candidate, "schema.sql")))
					{
						return candidate;
					}
				}
			}
			throw new DirectoryNotFoundException("src/App_Data was not found above the test assembly.");
		}

		/// <summary>
		/// One value of the database, from parameterized SQL.
		/// </summary>
		public object Scalar(string sql, params object[] args)
		{
			return DBProvider.Current.Scalar(sql, args);
		}

		/// <summary>
		/// A text value of the database, trimmed.
		/// </summary>
		public string Text(string sql, params object[] args)
		{
			return Converter.CastToString(Scalar(sql, args)).Trim();
		}

		/// <summary>
		/// A number of the database.
		/// </summary>
		public int Number(string sql, params object[] args)
		{
			return Converter.CastToInt(Scalar(sql, args));
		}

		public void Dispose()
		{
			DBProvider.Reset();
			ServerApplication.AppDataDirectory = m_OldAppData;
		}
	}
}
