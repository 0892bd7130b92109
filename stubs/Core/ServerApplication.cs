// Stand-in of the platform (Welririx.Core), not the platform: only what the module calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core
{
	/// <summary>
	/// The application: creates components by moniker, tells the date, holds the strings.
	/// </summary>
	public static class ServerApplication
	{
		private static string m_AppDataDirectory;
		private static readonly LocalStrings m_Strings = new LocalStrings();

		/// <summary>
		/// Folder holding schema.sql, seed.sql and strings.txt; the web root's App_Data when hosted.
		/// </summary>
		public static string AppDataDirectory
		{
			get
			{
				if (m_AppDataDirectory == null && HttpRuntime.AppDomainAppPath != null)
				{
					m_AppDataDirectory = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data");
				}
				return m_AppDataDirectory;
			}
			set { m_AppDataDirectory = value; m_Strings.Reset(); }
		}

		public static LocalStrings Strings
		{
			get { return m_Strings; }
		}

		public static DateTime GetDateToday()
		{
			return DateTime.Today;
		}

		public static DateTime GetDateNow()
		{
			return DateTime.Now;
		}

		/// <summary>
		/// Finds the class whose full name is the moniker in the loaded assemblies; null when none.
		/// </summary>
		public static Type FindType(string moniker)
		{
			if (string.IsNullOrEmpty(moniker)) return null;
			foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm.IsDynamic) continue;
				Type t = asm.GetType(moniker, false);
				if (t != null && !t.IsAbstract && !t.IsInterface) return t;
			}
			// Not loaded yet: try the assemblies named by the moniker's namespace prefixes.
			for (int dot = moniker.LastIndexOf('.'); dot > 0; dot = moniker.LastIndexOf('.', dot - 1))
			{
				try
				{
					Type t = System.Reflection.Assembly.Load(moniker.Substring(0, dot)).GetType(moniker, false);
					if (t != null && !t.IsAbstract && !t.IsInterface) return t;
				}
				catch (System.IO.IOException)
				{
				}
				catch (BadImageFormatException)
				{
				}
			}
			return null;
		}

		/// <summary>
		/// Creates the component named by the moniker for the user; null for an unknown moniker.
		/// </summary>
		public static object NewComponent(string moniker, object parent, object user)
		{
			Type t = FindType(moniker);
			if (t == null) return null;
			object comp = Activator.CreateInstance(t);
			Component c = comp as Component;
			if (c != null)
			{
				c.SetUser(user);
			}
			return comp;
		}

		/// <summary>
		/// Creates the class that implements T: the interface name without its leading "I".
		/// </summary>
		public static T NewComponent<T>(object user) where T : class
		{
			return (T)NewComponent(MonikerOf(typeof(T)), null, user);
		}

		public static string MonikerOf(Type type)
		{
			string name = type.Name;
			if (type.IsInterface && name.Length > 1 && name[0] == 'I' && char.IsUpper(name[1]))
			{
				name = name.Substring(1);
			}
			return type.Namespace + "." + name;
		}

		public static SchemaLoader GetSchemaLoader(DBProvider provider)
		{
			return new SchemaLoader(provider);
		}
	}

	/// <summary>
	/// The module's message strings, read from App_Data/strings.txt ("Id=text" lines).
	/// </summary>
	public class LocalStrings
	{
		private Dictionary<string, string> m_Strings;

		internal void Reset()
		{
			m_Strings = null;
		}

		/// <summary>
		/// Looks up the string by id; fails when the id is unknown.
		/// </summary>
		public Result LoadLocalString(ref string text, object applet, string id)
		{
			string found = Find(id);
			if (found == null)
			{
				return new Result(404, ResultSeverity.Error, "No string with the id " + id + ".");
			}
			text = found;
			return Result.Success;
		}

		public string Find(string id)
		{
			if (m_Strings == null)
			{
				Dictionary<string, string> strings = new Dictionary<string, string>();
				string file = Path.Combine(ServerApplication.AppDataDirectory ?? ".", "strings.txt");
				if (File.Exists(file))
				{
					foreach (string line in File.ReadAllLines(file))
					{
						int eq = line.IndexOf('=');
						if (eq > 0 && !line.StartsWith("#"))
						{
							strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
						}
					}
				}
				m_Strings = strings;
			}
			string text;
			return m_Strings.TryGetValue(id, out text) ? text : null;
		}
	}
}
