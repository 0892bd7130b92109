// Stand-in of the platform (Welririx.UI.Web binding), not the platform: reads and writes the
// property paths that controls bind to ("CompListId.Property.Path"), by reflection.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.UI.Web
{
	/// <summary>
	/// Property paths of controls' binds: read, write, convert and show values.
	/// </summary>
	public static class Binder
	{
		private const BindingFlags PropFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase;

		/// <summary>
		/// The component the bind starts at: the CompList entry named by its first part, looked up
		/// in the applet and then its parents.
		/// </summary>
		public static object GetRoot(VisualApplet applet, string bind, out string rest)
		{
			rest = null;
			if (applet == null || string.IsNullOrEmpty(bind))
			{
				return null;
			}
			int dot = bind.IndexOf('.');
			string id = dot < 0 ? bind : bind.Substring(0, dot);
			rest = dot < 0 ? "" : bind.Substring(dot + 1);
			for (VisualApplet a = applet; a != null; a = AppletHost.Find(a.ParentDelegate))
			{
				object comp = a.CompList.GetByID(id);
				if (comp != null)
				{
					return comp;
				}
			}
			return null;
		}

		/// <summary>
		/// The value at the bind; null when a part of the path is missing or null.
		/// </summary>
		public static object GetValue(VisualApplet applet, string bind)
		{
			string rest;
			object root = GetRoot(applet, bind, out rest);
			return root == null ? null : GetPath(root, rest);
		}

		/// <summary>
		/// True when the bind's path leads to a property of a component of the applet.
		/// </summary>
		public static bool CanResolve(VisualApplet applet, string bind)
		{
			string rest;
			object root = GetRoot(applet, bind, out rest);
			return root != null;
		}

		/// <summary>
		/// Follows the dotted property path from the object; null when a part is missing or null.
		/// </summary>
		public static object GetPath(object obj, string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return obj;
			}
			object cur = obj;
			foreach (string part in path.Split('.'))
			{
				if (cur == null)
				{
					return null;
				}
				PropertyInfo pi = FindProperty(cur.GetType(), part);
				if (pi == null)
				{
					DataRow row = cur as DataRow;
					if (row != null && row.Table.Columns.Contains(part))
					{
						cur = row[part] is DBNull ? null : row[part];
						continue;
					}
					return null;
				}
				cur = pi.GetValue(cur, null);
			}
			return cur;
		}

		/// <summary>
		/// A cell value of a grid row item: the column bind as a path from the item, or without
		/// its first part (the collection's or item's name) when that is not a property of the item.
		/// </summary>
		public static object GetItemValue(object item, string bind)
		{
			if (item == null || string.IsNullOrEmpty(bind))
			{
				return null;
			}
			int dot = bind.IndexOf('.');
			string first = dot < 0 ? bind : bind.Substring(0, dot);
			if (FindProperty(item.GetType(), first) != null)
			{
				return GetPath(item, bind);
			}
			DataRow row = item as DataRow;
			if (row != null && row.Table.Columns.Contains(bind))
			{
				return row[bind] is DBNull ? null : row[bind];
			}
			return dot < 0 ? null : GetItemValue(item, bind.Substring(dot + 1));
		}

		private static PropertyInfo FindProperty(Type type, string name)
		{
			try
			{
				return type.GetProperty(name, PropFlags);
			}
			catch (AmbiguousMatchException)
			{
				foreach (PropertyInfo pi in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					if (pi.Name == name)
					{
						return pi;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Writes the posted text into the bound property, converted to its type. False when the
		/// path does not lead to a writable property or the text does not convert.
		/// </summary>
		public static bool SetValue(VisualApplet applet, string bind, object posted)
		{
			string rest;
			object root = GetRoot(applet, bind, out rest);
			if (root == null || string.IsNullOrEmpty(rest))
			{
				return false;
			}
			int dot = rest.LastIndexOf('.');
			object owner = dot < 0 ? root : GetPath(root, rest.Substring(0, dot));
			string name = dot < 0 ? rest : rest.Substring(dot + 1);
			if (owner == null)
			{
				return false;
			}
			PropertyInfo pi = FindProperty(owner.GetType(), name);
			if (pi == null || !pi.CanWrite)
			{
				return false;
			}
			object value;
			if (!TryConvert(posted, pi.PropertyType, out value))
			{
				return false;
			}
			object before = pi.GetValue(owner, null);
			pi.SetValue(owner, value, null);
			Component sub = owner as Component;
			if (sub != null && owner != root && ComponentMap.IsValidKey(value) && !Equals(before, value))
			{
				// A box bound to a sub-component's key or code picks that record, as a lookup
				// box does: by the key, or by the code alone.
				if (sub.Map.Key != null && sub.Map.Key.Property.Name == pi.Name)
				{
					sub.LoadByKey();
				}
				else
				{
					sub.Clear();
					pi.SetValue(owner, value, null);
					sub.Load();
				}
			}
			return true;
		}

		/// <summary>
		/// Converts a posted value (string or bool) to the type; blank text gives the type's
		/// "not set" value (empty string, unset date, 0, null).
		/// </summary>
		public static bool TryConvert(object posted, Type type, out object value)
		{
			value = null;
			Type t = Nullable.GetUnderlyingType(type) ?? type;
			bool nullable = !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
			if (posted == null)
			{
				value = type.IsValueType && !nullable ? Activator.CreateInstance(type) : null;
				return true;
			}
			if (t.IsInstanceOfType(posted))
			{
				value = posted;
				return true;
			}
			string text = Convert.ToString(posted, CultureInfo.InvariantCulture).Trim();
			if (t == typeof(string))
			{
				value = Convert.ToString(posted, CultureInfo.InvariantCulture);
				return true;
			}
			if (text.Length == 0)
			{
				if (t == typeof(DateTime))
				{
					value = nullable ? null : (object)NullDefault.DateTimeDefault;
				}
				else
				{
					value = nullable ? null : Activator.CreateInstance(t);
				}
				return true;
			}
			try
			{
				if (t == typeof(bool))
				{
					value = text == "1" || text.Equals("on", StringComparison.OrdinalIgnoreCase) || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text.Equals("yes", StringComparison.OrdinalIgnoreCase);
					return true;
				}
				if (t == typeof(DateTime))
				{
					DateTime d;
					if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) || DateTime.TryParse(text, out d))
					{
						value = d;
						return true;
					}
					return false;
				}
				if (t.IsEnum)
				{
					value = Enum.Parse(t, text, true);
					return true;
				}
				if (t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(byte))
				{
					decimal dec;
					if (!decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out dec) || dec != decimal.Truncate(dec))
					{
						return false;
					}
					value = Convert.ChangeType(dec, t, CultureInfo.InvariantCulture);
					return true;
				}
				if (t == typeof(double) || t == typeof(float) || t == typeof(decimal))
				{
					decimal dec;
					if (!decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out dec))
					{
						return false;
					}
					value = Convert.ChangeType(dec, t, CultureInfo.InvariantCulture);
					return true;
				}
				if (t.IsValueType || t == typeof(object))
				{
					value = t == typeof(object) ? (object)text : Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
					return true;
				}
			}
			catch (FormatException)
			{
				return false;
			}
			catch (OverflowException)
			{
				return false;
			}
			catch (InvalidCastException)
			{
				return false;
			}
			catch (ArgumentException)
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// A value as a control shows it: unset dates and nulls blank, dates without a time as the
		/// date, components by their key.
		/// </summary>
		public static string ToDisplay(object value)
		{
			if (value == null || value is DBNull)
			{
				return "";
			}
			if (value is DateTime)
			{
				DateTime d = (DateTime)value;
				if (d == NullDefault.DateTimeDefault)
				{
					return "";
				}
				return d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : d.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
			}
			if (value is bool)
			{
				return (bool)value ? "Yes" : "No";
			}
			IComponent comp = value as IComponent;
			if (comp != null)
			{
				return Convert.ToString(comp.PrimaryKey, CultureInfo.InvariantCulture);
			}
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// True when the list holds a value equal to the key (compared as text).
		/// </summary>
		public static bool ContainsKey(IList keys, object key)
		{
			if (keys == null || key == null)
			{
				return false;
			}
			string k = Convert.ToString(key, CultureInfo.InvariantCulture);
			foreach (object o in keys)
			{
				if (o != null && Convert.ToString(o, CultureInfo.InvariantCulture) == k)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The key next to the given one in the table of the component class ([Table] and the
		/// [Column(Key = true)] property), ordered by key; null when there is none.
		/// </summary>
		public static object NeighbourKey(Type componentType, object key, bool next)
		{
			TableAttribute table = (TableAttribute)Attribute.GetCustomAttribute(componentType, typeof(TableAttribute), true);
			if (table == null)
			{
				return null;
			}
			PropertyInfo keyProp = null;
			string keyColumn = null;
			foreach (PropertyInfo pi in componentType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				ColumnAttribute col = (ColumnAttribute)Attribute.GetCustomAttribute(pi, typeof(ColumnAttribute), true);
				if (col != null && col.Key)
				{
					keyProp = pi;
					keyColumn = col.Name;
					break;
				}
			}
			if (keyProp == null)
			{
				return null;
			}
			string sql = next
				? "SELECT " + keyColumn + " FROM " + table.Name + " WHERE " + keyColumn + " > @p0 ORDER BY " + keyColumn + " LIMIT 1"
				: "SELECT " + keyColumn + " FROM " + table.Name + " WHERE " + keyColumn + " < @p0 ORDER BY " + keyColumn + " DESC LIMIT 1";
			object found = DBProvider.Current.Scalar(sql, key);
			if (found == null || found is DBNull)
			{
				return null;
			}
			object typed;
			return TryConvert(Convert.ToString(found, CultureInfo.InvariantCulture), keyProp.PropertyType, out typed) ? typed : found;
		}
	}
}
