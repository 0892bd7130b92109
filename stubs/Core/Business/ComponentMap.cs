// Stand-in of the platform (Welririx.Core.Business), not the platform: how a component class
// maps to its table, read once per class from its [Table], [Column], [Collection] and [ParentKey].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
	/// <summary>
	/// One mapped property: a scalar column, a sub-component's foreign-key column or a collection.
	/// </summary>
	internal class MappedProperty
	{
		public PropertyInfo Property;
		public string Column;
		public bool IsIdentity;
		public bool IsSubComponent;
		public bool IsCollection;
		public string CollectionParentProperty;

		public string Name
		{
			get { return Property.Name; }
		}
	}

	/// <summary>
	/// The table, key, columns, sub-components and collections of one component class.
	/// </summary>
	internal class ComponentMap
	{
		private static readonly Dictionary<Type, ComponentMap> m_Cache = new Dictionary<Type, ComponentMap>();
		private static readonly Dictionary<Type, Type> m_Classes = new Dictionary<Type, Type>();
		private static readonly object m_CacheLock = new object();

		private readonly Dictionary<string, MappedProperty> m_ByName = new Dictionary<string, MappedProperty>(StringComparer.Ordinal);

		public Type Type { get; private set; }
		public string Table { get; private set; }
		public MappedProperty Key { get; private set; }

		/// <summary>Scalar columns, the key included.</summary>
		public List<MappedProperty> Scalars { get; private set; }

		/// <summary>Sub-component properties that carry a foreign-key column.</summary>
		public List<MappedProperty> ForeignKeys { get; private set; }

		/// <summary>Every settable component-typed property, with or without a column.</summary>
		public List<PropertyInfo> SubComponentProperties { get; private set; }

		/// <summary>Collection properties that carry [Collection].</summary>
		public List<MappedProperty> Collections { get; private set; }

		/// <summary>Every settable collection-typed property.</summary>
		public List<PropertyInfo> CollectionProperties { get; private set; }

		/// <summary>On a collection class: its [ParentKey] properties.</summary>
		public List<MappedProperty> ParentKeys { get; private set; }

		/// <summary>On a collection class: the item type (an interface or a class).</summary>
		public Type ItemType { get; private set; }

		public static ComponentMap For(Type type)
		{
			lock (m_CacheLock)
			{
				ComponentMap map;
				if (!m_Cache.TryGetValue(type, out map))
				{
					map = new ComponentMap(type);
					m_Cache[type] = map;
				}
				return map;
			}
		}

		private ComponentMap(Type type)
		{
			Type = type;
			Scalars = new List<MappedProperty>();
			ForeignKeys = new List<MappedProperty>();
			SubComponentProperties = new List<PropertyInfo>();
			Collections = new List<MappedProperty>();
			CollectionProperties = new List<PropertyInfo>();
			ParentKeys = new List<MappedProperty>();

			TableAttribute table = (TableAttribute)Attribute.GetCustomAttribute(type, typeof(TableAttribute), true);
			Table = table != null ? table.Name : null;

			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(ComponentCollection<>))
				{
					ItemType = t.GetGenericArguments()[0];
				}
			}

			HashSet<string> seen = new HashSet<string>();
			foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (p.GetIndexParameters().Length > 0 || p.DeclaringType == typeof(Component) || seen.Contains(p.Name))
				{
					continue;
				}
				if (p.DeclaringType.IsGenericType && p.DeclaringType.GetGenericTypeDefinition() == typeof(ComponentCollection<>))
				{
					continue;
				}
				seen.Add(p.Name);
				bool settable = p.CanRead && p.CanWrite && p.GetSetMethod() != null;
				bool isCollection = typeof(IComponentCollection).IsAssignableFrom(p.PropertyType);
				bool isComponent = !isCollection && typeof(IComponent).IsAssignableFrom(p.PropertyType);
				ColumnAttribute col = (ColumnAttribute)Attribute.GetCustomAttribute(p, typeof(ColumnAttribute), true);
				CollectionAttribute coll = (CollectionAttribute)Attribute.GetCustomAttribute(p, typeof(CollectionAttribute), true);
				ParentKeyAttribute parent = (ParentKeyAttribute)Attribute.GetCustomAttribute(p, typeof(ParentKeyAttribute), true);

				if (isCollection)
				{
					if (settable)
					{
						CollectionProperties.Add(p);
					}
					if (coll != null)
					{
						MappedProperty m = new MappedProperty { Property = p, IsCollection = true, CollectionParentProperty = coll.ParentKeyProperty };
						Collections.Add(m);
						m_ByName[p.Name] = m;
					}
				}
				else if (isComponent)
				{
					if (settable)
					{
						SubComponentProperties.Add(p);
					}
					if (col != null)
					{
						MappedProperty m = new MappedProperty { Property = p, Column = col.Name, IsSubComponent = true };
						ForeignKeys.Add(m);
						m_ByName[p.Name] = m;
					}
				}
				else if (col != null)
				{
					MappedProperty m = new MappedProperty { Property = p, Column = col.Name, IsIdentity = col.Identity };
					Scalars.Add(m);
					m_ByName[p.Name] = m;
					if (col.Key && Key == null)
					{
						Key = m;
					}
				}
				if (parent != null)
				{
					ParentKeys.Add(new MappedProperty { Property = p, Column = parent.Column });
				}
			}
		}

		/// <summary>
		/// The mapped property of that name, or null.
		/// </summary>
		public MappedProperty Find(string name)
		{
			MappedProperty m;
			return m_ByName.TryGetValue(name, out m) ? m : null;
		}

		/// <summary>
		/// The class behind a component interface (IX in N -> N.X), or the type itself when it is a class.
		/// </summary>
		public static Type ClassOf(Type type)
		{
			if (type == null) return null;
			if (!type.IsInterface && !type.IsAbstract) return type;
			Type cls;
			lock (m_CacheLock)
			{
				if (m_Classes.TryGetValue(type, out cls)) return cls;
			}
			cls = ServerApplication.FindType(ServerApplication.MonikerOf(type));
			if (cls != null)
			{
				lock (m_CacheLock)
				{
					m_Classes[type] = cls;
				}
			}
			return cls;
		}

		/// <summary>
		/// True for a key that names a record: a number above 1 or a non-blank string.
		/// </summary>
		public static bool IsValidKey(object key)
		{
			if (key == null || key is DBNull) return false;
			if (key is string) return ((string)key).Trim().Length > 0;
			if (key is DateTime) return (DateTime)key != NullDefault.DateTimeDefault;
			try
			{
				return Convert.ToInt64(key, CultureInfo.InvariantCulture) > 1;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		/// <summary>
		/// True when a scalar value differs from its type's default (0, "", false, unset date).
		/// </summary>
		public static bool IsSet(object value)
		{
			if (value == null || value is DBNull) return false;
			if (value is string) return ((string)value).Length > 0;
			if (value is DateTime) return (DateTime)value != NullDefault.DateTimeDefault;
			if (value is bool) return (bool)value;
			if (value is double || value is float || value is decimal) return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0.0;
			if (value is Enum || value is int || value is long || value is short || value is byte) return Convert.ToInt64(value, CultureInfo.InvariantCulture) != 0;
			return true;
		}

		/// <summary>
		/// The default an unset property of the type holds: 0, "", false, the unset date.
		/// </summary>
		public static object DefaultOf(Type type)
		{
			if (type == typeof(string)) return NullDefault.StringDefault;
			if (type == typeof(DateTime)) return NullDefault.DateTimeDefault;
			if (type.IsValueType) return Activator.CreateInstance(type);
			return null;
		}

		/// <summary>
		/// A stored value as the property's type: NULL as the type's default, text dates parsed,
		/// numbers and enums converted.
		/// </summary>
		public static object FromDb(object value, Type type)
		{
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			if (value == null || value is DBNull)
			{
				return DefaultOf(target);
			}
			if (target.IsInstanceOfType(value))
			{
				return value;
			}
			if (target == typeof(string))
			{
				if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			}
			if (target == typeof(DateTime))
			{
				string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
				DateTime d;
				if (text.Length == 0) return NullDefault.DateTimeDefault;
				if (DateTime.TryParseExact(text, new string[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
				{
					return d;
				}
				return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : NullDefault.DateTimeDefault;
			}
			if (target == typeof(bool))
			{
				string text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
				if (string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "Y", StringComparison.OrdinalIgnoreCase)) return true;
				if (string.Equals(text, "false", StringComparison.OrdinalIgnoreCase) || string.Equals(text, "N", StringComparison.OrdinalIgnoreCase)) return false;
				return Converter.CastToInt(value) != 0;
			}
			if (target.IsEnum)
			{
				if (value is string)
				{
					int n;
					if (!int.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
					{
						try
						{
							return Enum.Parse(target, (string)value, true);
						}
						catch (ArgumentException)
						{
							return Enum.ToObject(target, 0);
						}
					}
				}
				return Enum.ToObject(target, Converter.CastToInt(value));
			}
			if (target == typeof(int))
			{
				return Converter.CastToInt(value);
			}
			if (target == typeof(double))
			{
				double d;
				return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : 0.0;
			}
			return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
		}
	}
}
