// Stand-in of the platform (Welririx.Core.Business), not the platform: only what the module calls.
using System;
using System.Collections;
using System.Collections.Generic;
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
		private UserInfo m_UserInfo = new UserInfo();
		private bool m_IsLoaded;

		public UserInfo UserInfo
		{
			get { return m_UserInfo; }
		}

		/// <summary>
		/// Sets the user from an IAccessUser or a UserInfo, here and in every sub-component.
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
		}

		public DBProvider GetProvider()
		{
			return DBProvider.Current;
		}

		public virtual object PrimaryKey { get; set; }

		public object Key
		{
			get { return PrimaryKey; }
		}

		public bool IsLoaded
		{
			get { return m_IsLoaded; }
			protected set { m_IsLoaded = value; }
		}

		public bool ProcessCollectionsRecursively { get; set; }

		public virtual Result LoadByKey()
		{
			return NotReady();
		}

		public virtual Result Load()
		{
			return NotReady();
		}

		public virtual Result Load(DBOperativeCollection where)
		{
			return NotReady();
		}

		public virtual Result Add()
		{
			return NotReady();
		}

		public virtual Result Update()
		{
			return NotReady();
		}

		public virtual Result Delete()
		{
			return NotReady();
		}

		public virtual Result Clear()
		{
			m_IsLoaded = false;
			return Result.Success;
		}

		public Result BeginTransaction()
		{
			return DBProvider.Current.BeginTransaction();
		}

		public Result BeginTransaction(string name)
		{
			return DBProvider.Current.BeginTransaction();
		}

		public Result CommitTransaction()
		{
			return DBProvider.Current.CommitTransaction();
		}

		public Result CommitTransaction(string name)
		{
			return DBProvider.Current.CommitTransaction();
		}

		public Result RollBackTransaction()
		{
			return DBProvider.Current.RollBackTransaction();
		}

		public Result RollBackTransaction(string name)
		{
			return DBProvider.Current.RollBackTransaction();
		}

		protected static Result NotReady()
		{
			return new Result(9999, ResultSeverity.Error, "The data layer does not store components yet.");
		}
	}

	/// <summary>
	/// Base of every component collection.
	/// </summary>
	[Serializable]
	public abstract class ComponentCollection<T> : Component, IComponentCollection, IEnumerable<T> where T : class, IComponent
	{
		private readonly List<T> m_Items = new List<T>();

		public int Count
		{
			get { return m_Items.Count; }
		}

		public IComponent this[int index]
		{
			get { return m_Items[index]; }
		}

		public Result Add(IComponent item)
		{
			m_Items.Add((T)item);
			return Result.Success;
		}

		public override Result Clear()
		{
			m_Items.Clear();
			return base.Clear();
		}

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

		public virtual Result Load(DBOperativeCollection first, DBOperativeCollection where)
		{
			return NotReady();
		}

		public virtual Result Load(DBOperativeCollection first, DBOperativeCollection where, DBOperativeCollection order)
		{
			return NotReady();
		}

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

		public ComponentList()
		{
		}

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

		/// <summary>
		/// The ids in the order the components were added.
		/// </summary>
		public IEnumerable<string> Ids
		{
			get
			{
				foreach (KeyValuePair<string, IComponent> p in m_Items) yield return p.Key;
			}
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
