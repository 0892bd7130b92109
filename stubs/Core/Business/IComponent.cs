// Stand-in of the platform (Welririx.Core.Business), not the platform: only what the module calls.
using System;
using System.Collections;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.Business
{
	/// <summary>
	/// Anything that can tell which database it reads.
	/// </summary>
	public interface IReadOnlyComponent
	{
		DBProvider GetProvider();
	}

	/// <summary>
	/// A business component mapped to one table row.
	/// </summary>
	public interface IComponent : IReadOnlyComponent
	{
		UserInfo UserInfo { get; }
		object PrimaryKey { get; set; }
		object Key { get; }
		bool IsLoaded { get; }
		bool ProcessCollectionsRecursively { get; set; }
		Result LoadByKey();
		Result Load();
		Result Load(DBOperativeCollection where);
		Result Add();
		Result Update();
		Result Delete();
		Result Clear();
		Result BeginTransaction();
		Result BeginTransaction(string name);
		Result CommitTransaction();
		Result CommitTransaction(string name);
		Result RollBackTransaction();
		Result RollBackTransaction(string name);
	}

	/// <summary>
	/// A list of components of one kind, loaded by a parent key or by operatives.
	/// </summary>
	public interface IComponentCollection : IComponent, IEnumerable
	{
		int Count { get; }
		IComponent this[int index] { get; }
		Result Add(IComponent item);
		Result FindByKey<T>(object key, ref T item);
		Result Load(DBOperativeCollection first, DBOperativeCollection where);
		Result Load(DBOperativeCollection first, DBOperativeCollection where, DBOperativeCollection order);
	}

	/// <summary>
	/// The table a component class maps to.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class TableAttribute : Attribute
	{
		public TableAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	/// <summary>
	/// The column of a scalar property, or the foreign-key column of a sub-component property.
	/// Key marks the primary key; Identity makes Add take the next number.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ColumnAttribute : Attribute
	{
		public ColumnAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public bool Key { get; set; }
		public bool Identity { get; set; }
	}

	/// <summary>
	/// On a collection property: the collection's parent-key property that gets the owner's key.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class CollectionAttribute : Attribute
	{
		public CollectionAttribute(string parentKeyProperty)
		{
			ParentKeyProperty = parentKeyProperty;
		}

		public string ParentKeyProperty { get; private set; }
	}

	/// <summary>
	/// On a collection's parent-key property: the item table's column it filters on.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ParentKeyAttribute : Attribute
	{
		public ParentKeyAttribute(string column)
		{
			Column = column;
		}

		public string Column { get; private set; }
	}
}
