// Stand-in of the platform (Welririx.Core.Business), not the platform: only what the module calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
	/// <summary>
	/// Base of every business component: maps the class to its table through [Table] and
	/// [Column], creates its sub-components and collections, and loads and stores its row.
	/// </summary>
	[Serializable]
	public abstract class Component : IComponent
	{
		/// <summary>The code of a failed data operation.</summary>
		public const long DataErrorCode = 7300100;

		[ThreadStatic]
		private static List<Type> t_Constructing;

		private UserInfo m_UserInfo = new UserInfo();
		private bool m_IsLoaded;
		private object m_PrimaryKey;
		private Component m_Owner;
		private string m_OwnerParentProperty;

		/// <summary>
		/// Creates the component with blank strings and every sub-component and collection made.
		/// </summary>
		protected Component()
		{
			InitializeMembers();
		}

		internal ComponentMap Map
		{
			get { return ComponentMap.For(GetType()); }
		}

		private void InitializeMembers()
		{
			ComponentMap map = Map;
			foreach (MappedProperty s in map.Scalars)
			{
				if (s.Property.PropertyType == typeof(string) && s.Property.CanWrite && s.Property.GetValue(this, null) == null)
				{
					s.Property.SetValue(this, NullDefault.StringDefault, null);
				}
			}
			if (t_Constructing == null)
			{
				t_Constructing = new List<Type>();
			}
			t_Constructing.Add(GetType());
			try
			{
				foreach (PropertyInfo p in map.SubComponentProperties)
				{
					CreateMember(p);
				}
				foreach (PropertyInfo p in map.CollectionProperties)
				{
					CreateMember(p);
				}
				foreach (MappedProperty m in map.Collections)
				{
					Component coll = m.Property.GetValue(this, null) as Component;
					if (coll != null)
					{
						coll.m_Owner = this;
						coll.m_OwnerParentProperty = m.CollectionParentProperty;
					}
				}
			}
			finally
			{
				t_Constructing.RemoveAt(t_Constructing.Count - 1);
			}
		}

		private void CreateMember(PropertyInfo p)
		{
			if (p.GetValue(this, null) != null)
			{
				return;
			}
			Type cls = ComponentMap.ClassOf(p.PropertyType);
			if (cls == null || t_Constructing.Contains(cls))
			{
				return;
			}
			object member = ServerApplication.NewComponent(cls.FullName, this, m_UserInfo);
			if (member != null && p.PropertyType.IsInstanceOfType(member))
			{
				p.SetValue(this, member, null);
			}
		}

		/// <summary>
		/// Who the component works for.
		/// </summary>
		public UserInfo UserInfo
		{
			get { return m_UserInfo; }
		}

		/// <summary>
		/// Sets the user from an IAccessUser or a UserInfo, here and in every sub-component and
		/// collection.
		/// </summary>
		public virtual void SetUser(object user)
		{
			if (user is UserInfo)
			{
				m_UserInfo = (UserInfo)user;
			}
			else if (user is IAccessUser)
			{
				m_UserInfo = ((IAccessUser)user).UserInfo;
			}
			foreach (Component member in Members())
			{
				member.SetUser(user);
			}
		}

		/// <summary>
		/// The sub-components and collections this component holds.
		/// </summary>
		private IEnumerable<Component> Members()
		{
			ComponentMap map = Map;
			foreach (PropertyInfo p in map.SubComponentProperties)
			{
				Component c = p.GetValue(this, null) as Component;
				if (c != null) yield return c;
			}
			foreach (PropertyInfo p in map.CollectionProperties)
			{
				Component c = p.GetValue(this, null) as Component;
				if (c != null) yield return c;
			}
		}

		/// <summary>
		/// The shared database.
		/// </summary>
		public DBProvider GetProvider()
		{
			return DBProvider.Current;
		}

		/// <summary>
		/// The value of the [Key] property (converted to its type when set); a class without one
		/// keeps the value itself.
		/// </summary>
		public virtual object PrimaryKey
		{
			get
			{
				MappedProperty key = Map.Key;
				return key != null ? key.Property.GetValue(this, null) : m_PrimaryKey;
			}
			set
			{
				MappedProperty key = Map.Key;
				if (key != null)
				{
					key.Property.SetValue(this, ComponentMap.FromDb(value, key.Property.PropertyType), null);
				}
				else
				{
					m_PrimaryKey = value;
				}
			}
		}

		/// <summary>
		/// Same as PrimaryKey.
		/// </summary>
		public object Key
		{
			get { return PrimaryKey; }
		}

		/// <summary>
		/// True once the row was read or stored.
		/// </summary>
		public bool IsLoaded
		{
			get { return m_IsLoaded; }
			protected set { m_IsLoaded = value; }
		}

		/// <summary>
		/// When true, loading also loads the collections (and their items' collections).
		/// </summary>
		public bool ProcessCollectionsRecursively { get; set; }

		#region Loading

		/// <summary>
		/// Loads the row of the primary key, then the sub-components by their keys and the
		/// collections' parent keys (and the collections with ProcessCollectionsRecursively).
		/// A key of 1 or below, a blank key or a missing row gives NoDataFound.
		/// </summary>
		public virtual Result LoadByKey()
		{
			Result res = Result.Success;
			ComponentMap map = Map;
			if (map.Table == null || map.Key == null)
			{
				return DataFailure("The class " + GetType().FullName + " maps no table or key.", null);
			}
			object key = PrimaryKey;
			if (!ComponentMap.IsValidKey(key))
			{
				m_IsLoaded = false;
				return Result.NoDataFound;
			}
			try
			{
				DataTable table = GetProvider().Query("SELECT * FROM " + map.Table + " WHERE " + map.Key.Column + " = @p0 LIMIT 1", key);
				if (table.Rows.Count == 0)
				{
					m_IsLoaded = false;
					res = Result.NoDataFound;
				}
				else
				{
					res = Fill(table.Rows[0]);
				}
			}
			catch (Exception ex)
			{
				res = DataFailure("Loading " + map.Table + " failed: " + ex.Message, ex);
			}
			return res;
		}

		/// <summary>
		/// Loads the first row (by key) matching every mapped property that is set: numbers not 0,
		/// strings not empty, dates set, true flags, sub-components with a valid key.
		/// </summary>
		public virtual Result Load()
		{
			Result res = Result.Success;
			ComponentMap map = Map;
			if (map.Table == null)
			{
				return DataFailure("The class " + GetType().FullName + " maps no table.", null);
			}
			List<string> terms = new List<string>();
			List<object> args = new List<object>();
			foreach (MappedProperty s in map.Scalars)
			{
				object value = s.Property.GetValue(this, null);
				if (ComponentMap.IsSet(value))
				{
					terms.Add(s.Column + " = @p" + args.Count);
					args.Add(value);
				}
			}
			foreach (MappedProperty f in map.ForeignKeys)
			{
				IComponent sub = f.Property.GetValue(this, null) as IComponent;
				if (sub != null && ComponentMap.IsValidKey(sub.PrimaryKey))
				{
					terms.Add(f.Column + " = @p" + args.Count);
					args.Add(sub.PrimaryKey);
				}
			}
			string sql = "SELECT * FROM " + map.Table;
			if (terms.Count > 0)
			{
				sql += " WHERE " + string.Join(" AND ", terms.ToArray());
			}
			if (map.Key != null)
			{
				sql += " ORDER BY " + map.Key.Column;
			}
			try
			{
				DataTable table = GetProvider().Query(sql + " LIMIT 1", args.ToArray());
				if (table.Rows.Count == 0)
				{
					m_IsLoaded = false;
					res = Result.NoDataFound;
				}
				else
				{
					res = Fill(table.Rows[0]);
				}
			}
			catch (Exception ex)
			{
				res = DataFailure("Loading " + map.Table + " failed: " + ex.Message, ex);
			}
			return res;
		}

		/// <summary>
		/// Loads the first row (by key) where the operatives hold; NoDataFound when none does.
		/// </summary>
		public virtual Result Load(DBOperativeCollection where)
		{
			Result res = Result.Success;
			try
			{
				QueryBuilder query = new QueryBuilder(GetType());
				query.SetWhere(where);
				DataTable table = query.Run(GetProvider(), 1);
				if (table.Rows.Count == 0)
				{
					m_IsLoaded = false;
					res = Result.NoDataFound;
				}
				else
				{
					res = Fill(table.Rows[0]);
				}
			}
			catch (Exception ex)
			{
				res = DataFailure("Loading " + GetType().Name + " failed: " + ex.Message, ex);
			}
			return res;
		}

		/// <summary>
		/// Takes the values of a row of the component's table: scalars, then each sub-component
		/// by its key, then the collections' parent keys (and the collections themselves with
		/// ProcessCollectionsRecursively). Only failures of the parts fail the whole.
		/// </summary>
		protected internal virtual Result Fill(DataRow row)
		{
			Result res = Result.Success;
			ComponentMap map = Map;
			DataColumnCollection columns = row.Table.Columns;
			foreach (MappedProperty s in map.Scalars)
			{
				if (columns.Contains(s.Column) && s.Property.CanWrite)
				{
					s.Property.SetValue(this, ComponentMap.FromDb(row[s.Column], s.Property.PropertyType), null);
				}
			}
			m_IsLoaded = true;
			foreach (MappedProperty f in map.ForeignKeys)
			{
				IComponent sub = f.Property.GetValue(this, null) as IComponent;
				if (sub == null || !columns.Contains(f.Column))
				{
					continue;
				}
				object value = row[f.Column];
				sub.Clear();
				if (sub.PrimaryKey is string && (value is DBNull || Convert.ToString(value, CultureInfo.InvariantCulture).Trim().Length == 0))
				{
					value = " ";
				}
				sub.PrimaryKey = value is DBNull ? null : value;
				if (ComponentMap.IsValidKey(sub.PrimaryKey))
				{
					Result subRes = sub.LoadByKey();
					if (subRes.HasFailed)
					{
						res += subRes;
					}
				}
			}
			res += SetCollectionKeys(ProcessCollectionsRecursively);
			return res;
		}

		/// <summary>
		/// Gives every collection the component's key as its parent key; loads them when asked.
		/// </summary>
		protected Result SetCollectionKeys(bool load)
		{
			Result res = Result.Success;
			object key = PrimaryKey;
			foreach (MappedProperty m in Map.Collections)
			{
				IComponentCollection coll = m.Property.GetValue(this, null) as IComponentCollection;
				if (coll == null)
				{
					continue;
				}
				PropertyInfo parent = coll.GetType().GetProperty(m.CollectionParentProperty, BindingFlags.Public | BindingFlags.Instance);
				if (parent != null && parent.CanWrite)
				{
					parent.SetValue(coll, ComponentMap.FromDb(key, parent.PropertyType), null);
				}
				if (load)
				{
					coll.ProcessCollectionsRecursively = true;
					Result collRes = coll.Load();
					if (collRes.HasFailed)
					{
						res += collRes;
					}
				}
			}
			return res;
		}

		#endregion

		#region Storing

		/// <summary>
		/// The values of the mapped columns as stored: scalars as DBProvider.ToDb makes them,
		/// sub-components by their key (a blank string key as " ", a number key of 0 or below as NULL).
		/// </summary>
		private void ColumnValues(List<string> names, List<object> values)
		{
			ComponentMap map = Map;
			foreach (MappedProperty s in map.Scalars)
			{
				names.Add(s.Column);
				values.Add(s.Property.GetValue(this, null));
			}
			foreach (MappedProperty f in map.ForeignKeys)
			{
				names.Add(f.Column);
				values.Add(ForeignKeyValue(f, f.Property.GetValue(this, null) as IComponent));
			}
		}

		private static object ForeignKeyValue(MappedProperty f, IComponent sub)
		{
			Type keyType = null;
			Type cls = ComponentMap.ClassOf(f.Property.PropertyType);
			if (cls != null && ComponentMap.For(cls).Key != null)
			{
				keyType = ComponentMap.For(cls).Key.Property.PropertyType;
			}
			object key = sub != null ? sub.PrimaryKey : null;
			if (keyType == typeof(string) || key is string)
			{
				string text = key as string;
				return text == null || text.Trim().Length == 0 ? " " : text;
			}
			if (key == null)
			{
				return DBNull.Value;
			}
			return ComponentMap.IsSet(key) && Convert.ToInt64(DBProvider.ToDb(key), CultureInfo.InvariantCulture) > 0 ? key : DBNull.Value;
		}

		/// <summary>
		/// Inserts the row. An identity key takes the next number (max + 1, at least 2) and is
		/// set back; any other key is stored as given.
		/// </summary>
		public virtual Result Add()
		{
			Result res = Result.Success;
			ComponentMap map = Map;
			if (map.Table == null)
			{
				return DataFailure("The class " + GetType().FullName + " maps no table.", null);
			}
			try
			{
				lock (GetProvider().SyncRoot)
				{
					if (map.Key != null && map.Key.IsIdentity && map.Key.Property.PropertyType != typeof(string))
					{
						object next = GetProvider().Scalar("SELECT COALESCE(MAX(" + map.Key.Column + "), 1) + 1 FROM " + map.Table);
						PrimaryKey = Convert.ToInt64(next, CultureInfo.InvariantCulture);
					}
					List<string> names = new List<string>();
					List<object> values = new List<object>();
					ColumnValues(names, values);
					string[] parameters = new string[names.Count];
					for (int i = 0; i < parameters.Length; i++)
					{
						parameters[i] = "@p" + i;
					}
					GetProvider().Execute("INSERT INTO " + map.Table + " (" + string.Join(", ", names.ToArray()) + ") VALUES (" + string.Join(", ", parameters) + ")", values.ToArray());
				}
				m_IsLoaded = true;
				res = SetCollectionKeys(false);
			}
			catch (Exception ex)
			{
				res = DataFailure("Adding to " + map.Table + " failed: " + ex.Message, ex);
			}
			return res;
		}

		/// <summary>
		/// Updates the row of the key; NoDataFound when there is none.
		/// </summary>
		public virtual Result Update()
		{
			Result res = Result.Success;
			ComponentMap map = Map;
			if (map.Table == null || map.Key == null)
			{
				return DataFailure("The class " + GetType().FullName + " maps no table or key.", null);
			}
			object key = PrimaryKey;
			if (!ComponentMap.IsValidKey(key))
			{
				return Result.NoDataFound;
			}
			try
			{
				List<string> names = new List<string>();
				List<object> values = new List<object>();
				ColumnValues(names, values);
				List<string> sets = new List<string>();
				for (int i = 0; i < names.Count; i++)
				{
					sets.Add(names[i] + " = @p" + i);
				}
				values.Add(key);
				int rows = GetProvider().Execute("UPDATE " + map.Table + " SET " + string.Join(", ", sets.ToArray()) + " WHERE " + map.Key.Column + " = @p" + (values.Count - 1), values.ToArray());
				if (rows == 0)
				{
					res = Result.NoDataFound;
				}
				else
				{
					m_IsLoaded = true;
					res = SetCollectionKeys(false);
				}
			}
			catch (Exception ex)
			{
				res = DataFailure("Updating " + map.Table + " failed: " + ex.Message, ex);
			}
			return res;
		}

		/// <summary>
		/// Deletes the row of the key; NoDataFound when there is none.
		/// </summary>
		public virtual Result Delete()
		{
			Result res = Result.Success;
			ComponentMap map = Map;
			if (map.Table == null || map.Key == null)
			{
				return DataFailure("The class " + GetType().FullName + " maps no table or key.", null);
			}
			object key = PrimaryKey;
			if (!ComponentMap.IsValidKey(key))
			{
				return Result.NoDataFound;
			}
			try
			{
				int rows = GetProvider().Execute("DELETE FROM " + map.Table + " WHERE " + map.Key.Column + " = @p0", key);
				res = rows == 0 ? Result.NoDataFound : Result.Success;
				m_IsLoaded = false;
			}
			catch (Exception ex)
			{
				res = DataFailure("Deleting from " + map.Table + " failed: " + ex.Message, ex);
			}
			return res;
		}

		/// <summary>
		/// Puts every mapped scalar back to its default (0, "", false, unset date), clears the
		/// sub-components, empties the collections and marks the component not loaded.
		/// </summary>
		public virtual Result Clear()
		{
			Result res = Result.Success;
			ComponentMap map = Map;
			foreach (MappedProperty s in map.Scalars)
			{
				if (s.Property.CanWrite)
				{
					s.Property.SetValue(this, ComponentMap.DefaultOf(s.Property.PropertyType), null);
				}
			}
			if (map.Key == null)
			{
				m_PrimaryKey = null;
			}
			foreach (PropertyInfo p in map.SubComponentProperties)
			{
				IComponent sub = p.GetValue(this, null) as IComponent;
				if (sub != null)
				{
					res += sub.Clear();
				}
			}
			foreach (PropertyInfo p in map.CollectionProperties)
			{
				IComponent coll = p.GetValue(this, null) as IComponent;
				if (coll != null)
				{
					res += coll.Clear();
				}
			}
			if (map.Collections.Count > 0)
			{
				res += SetCollectionKeys(false);
			}
			m_IsLoaded = false;
			return res;
		}

		#endregion

		#region Transactions

		/// <summary>
		/// Starts a transaction on the shared connection, or joins the open one.
		/// </summary>
		public Result BeginTransaction()
		{
			return DBProvider.Current.BeginTransaction();
		}

		/// <summary>
		/// Same as BeginTransaction(); the name only labels it.
		/// </summary>
		public Result BeginTransaction(string name)
		{
			return DBProvider.Current.BeginTransaction();
		}

		/// <summary>
		/// Commits when the outermost begin commits.
		/// </summary>
		public Result CommitTransaction()
		{
			return DBProvider.Current.CommitTransaction();
		}

		/// <summary>
		/// Same as CommitTransaction(); the name only labels it.
		/// </summary>
		public Result CommitTransaction(string name)
		{
			return DBProvider.Current.CommitTransaction();
		}

		/// <summary>
		/// Rolls the whole open transaction back.
		/// </summary>
		public Result RollBackTransaction()
		{
			return DBProvider.Current.RollBackTransaction();
		}

		/// <summary>
		/// Same as RollBackTransaction(); the name only labels it.
		/// </summary>
		public Result RollBackTransaction(string name)
		{
			return DBProvider.Current.RollBackTransaction();
		}

		#endregion

		/// <summary>
		/// A failed data operation.
		/// </summary>
		protected static Result DataFailure(string message, Exception ex)
		{
			return new Result(DataErrorCode, ResultSeverity.Error, message, ex);
		}

		/// <summary>
		/// For a collection made by its owner: the owner's key becomes the parent key before a load.
		/// </summary>
		internal void TakeOwnerKey()
		{
			if (m_Owner == null || m_OwnerParentProperty == null)
			{
				return;
			}
			object key = m_Owner.PrimaryKey;
			if (!ComponentMap.IsValidKey(key))
			{
				return;
			}
			PropertyInfo parent = GetType().GetProperty(m_OwnerParentProperty, BindingFlags.Public | BindingFlags.Instance);
			if (parent != null && parent.CanWrite)
			{
				parent.SetValue(this, ComponentMap.FromDb(key, parent.PropertyType), null);
			}
		}
	}

	/// <summary>
	/// Base of every component collection: its items are components of the interface T, loaded
	/// by the [ParentKey] properties that are set, or by operatives.
	/// </summary>
	[Serializable]
	public abstract class ComponentCollection<T> : Component, IComponentCollection, IEnumerable<T> where T : class, IComponent
	{
		private readonly List<T> m_Items = new List<T>();

		/// <summary>
		/// How many items the collection holds.
		/// </summary>
		public int Count
		{
			get { return m_Items.Count; }
		}

		/// <summary>
		/// The item at the index.
		/// </summary>
		public IComponent this[int index]
		{
			get { return m_Items[index]; }
		}

		/// <summary>
		/// Adds an item (in memory only).
		/// </summary>
		public Result Add(IComponent item)
		{
			m_Items.Add((T)item);
			return Result.Success;
		}

		/// <summary>
		/// Empties the collection; its parent keys stay.
		/// </summary>
		public override Result Clear()
		{
			m_Items.Clear();
			return base.Clear();
		}

		/// <summary>
		/// Finds the item whose primary key reads the same as the key.
		/// </summary>
		public Result FindByKey<TItem>(object key, ref TItem item)
		{
			foreach (T candidate in m_Items)
			{
				if (candidate.PrimaryKey != null && Convert.ToString(candidate.PrimaryKey) == Convert.ToString(key))
				{
					item = (TItem)(object)candidate;
					return Result.Success;
				}
			}
			return Result.NoDataFound;
		}

		/// <summary>
		/// Same as Load().
		/// </summary>
		public override Result LoadByKey()
		{
			return Load();
		}

		/// <summary>
		/// Loads the items whose [ParentKey] columns equal the parent-key properties that are set
		/// (numbers above 1, non-blank strings); every row when the class has no parent key.
		/// NoDataFound when nothing comes back or no parent key is set.
		/// </summary>
		public override Result Load()
		{
			Result res = Result.Success;
			TakeOwnerKey();
			ComponentMap map = Map;
			List<MappedProperty> used = new List<MappedProperty>();
			foreach (MappedProperty p in map.ParentKeys)
			{
				if (ComponentMap.IsValidKey(p.Property.GetValue(this, null)))
				{
					used.Add(p);
				}
			}
			if (map.ParentKeys.Count > 0 && used.Count == 0)
			{
				m_Items.Clear();
				IsLoaded = false;
				return Result.NoDataFound;
			}
			try
			{
				QueryBuilder query = new QueryBuilder(ItemClass());
				List<string> terms = new List<string>();
				List<object> args = new List<object>();
				foreach (MappedProperty p in used)
				{
					terms.Add(query.RootAlias + "." + p.Column + " = @p" + args.Count);
					args.Add(p.Property.GetValue(this, null));
				}
				string sql = query.ToSql(0);
				if (terms.Count > 0)
				{
					int order = sql.IndexOf(" ORDER BY ", StringComparison.Ordinal);
					string whereSql = " WHERE " + string.Join(" AND ", terms.ToArray());
					sql = order < 0 ? sql + whereSql : sql.Substring(0, order) + whereSql + sql.Substring(order);
				}
				res = FillItems(GetProvider().Query(sql, args.ToArray()));
			}
			catch (Exception ex)
			{
				res = DataFailure("Loading " + GetType().Name + " failed: " + ex.Message, ex);
			}
			return res;
		}

		/// <summary>
		/// Loads the items where the operatives hold.
		/// </summary>
		public override Result Load(DBOperativeCollection where)
		{
			return Load(null, where, null);
		}

		/// <summary>
		/// Loads the items where the operatives hold; first names the tables to read (the item
		/// table, or common IDs whose tables are joined).
		/// </summary>
		public virtual Result Load(DBOperativeCollection first, DBOperativeCollection where)
		{
			return Load(first, where, null);
		}

		/// <summary>
		/// Loads the items where the operatives hold, ordered by the common IDs of order
		/// (by key when none).
		/// </summary>
		public virtual Result Load(DBOperativeCollection first, DBOperativeCollection where, DBOperativeCollection order)
		{
			Result res = Result.Success;
			try
			{
				QueryBuilder query = new QueryBuilder(ItemClass());
				query.AddTables(first);
				query.SetWhere(where);
				query.AddOrder(order);
				res = FillItems(query.Run(GetProvider(), 0));
			}
			catch (Exception ex)
			{
				res = DataFailure("Loading " + GetType().Name + " failed: " + ex.Message, ex);
			}
			return res;
		}

		/// <summary>
		/// Adds every item's row.
		/// </summary>
		public override Result Add()
		{
			Result res = Result.Success;
			foreach (T item in m_Items)
			{
				res += item.Add();
			}
			return res;
		}

		/// <summary>
		/// Updates every item's row.
		/// </summary>
		public override Result Update()
		{
			Result res = Result.Success;
			foreach (T item in m_Items)
			{
				res += item.Update();
			}
			return res;
		}

		/// <summary>
		/// Deletes every item's row and empties the collection.
		/// </summary>
		public override Result Delete()
		{
			Result res = Result.Success;
			foreach (T item in m_Items)
			{
				res += item.Delete();
			}
			m_Items.Clear();
			return res;
		}

		private Type ItemClass()
		{
			Type cls = ComponentMap.ClassOf(typeof(T));
			if (cls == null)
			{
				throw new DataLayerException("No class behind " + typeof(T).FullName + ".");
			}
			return cls;
		}

		private Result FillItems(DataTable table)
		{
			Result res = Result.Success;
			m_Items.Clear();
			Type cls = ItemClass();
			foreach (DataRow row in table.Rows)
			{
				T item = ServerApplication.NewComponent(cls.FullName, this, UserInfo) as T;
				if (item == null)
				{
					return DataFailure("Cannot make an item of " + cls.FullName + ".", null);
				}
				item.ProcessCollectionsRecursively = ProcessCollectionsRecursively;
				Result itemRes = ((Component)(object)item).Fill(row);
				if (itemRes.HasFailed)
				{
					res += itemRes;
				}
				m_Items.Add(item);
			}
			IsLoaded = true;
			if (m_Items.Count == 0 && res.IsSuccess)
			{
				res = Result.NoDataFound;
			}
			return res;
		}

		/// <summary>
		/// Enumerates the items.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_Items.GetEnumerator();
		}
	}

	/// <summary>
	/// The components an applet works on, each under its id.
	/// </summary>
	[Serializable]
	public class ComponentList : IEnumerable<IComponent>
	{
		private readonly List<KeyValuePair<string, IComponent>> m_Items = new List<KeyValuePair<string, IComponent>>();
		private readonly object m_User;

		public ComponentList(object user)
		{
			m_User = user;
		}

		public int Count
		{
			get { return m_Items.Count; }
		}

		public IComponent this[int index]
		{
			get { return m_Items[index].Value; }
		}

		/// <summary>
		/// Adds the component under the id, replacing one already there.
		/// </summary>
		public Result Add(IComponent component, string id)
		{
			Remove(id);
			m_Items.Add(new KeyValuePair<string, IComponent>(id, component));
			return Result.Success;
		}

		/// <summary>
		/// Creates the component named by the moniker and adds it under the id.
		/// </summary>
		public Result Add(string moniker, string id)
		{
			IComponent comp = ServerApplication.NewComponent(moniker, null, m_User) as IComponent;
			if (comp == null)
			{
				return new Result(7300010, ResultSeverity.Error, "No component " + moniker + ".");
			}
			return Add(comp, id);
		}

		public void Remove(string id)
		{
			m_Items.RemoveAll(p => p.Key == id);
		}

		public object GetByID(string id)
		{
			foreach (KeyValuePair<string, IComponent> p in m_Items)
			{
				if (p.Key == id) return p.Value;
			}
			return null;
		}

		public T GetById<T>(string id) where T : class
		{
			return GetByID(id) as T;
		}

		public Result Clear()
		{
			m_Items.Clear();
			return Result.Success;
		}

		public IEnumerator<IComponent> GetEnumerator()
		{
			foreach (KeyValuePair<string, IComponent> p in m_Items) yield return p.Value;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
