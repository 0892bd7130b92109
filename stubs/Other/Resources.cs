// Stand-in of the platform (Welririx.Resources, Welririx.Property, Welririx.AssetManagement),
// not the platform: only what the module calls.
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Resources
{
	public interface IEmployee : IComponent
	{
		string EmployeeID { get; set; }
	}

	public interface IDepartment : IComponent
	{
		string Code { get; set; }
	}

	[Serializable]
	[Table("EMPLOYEE")]
	public class Employee : Component, IEmployee
	{
		[Column("EMPLOYEEID", Key = true)]
		public string EmployeeID { get; set; }

		[Column("NAME")]
		public string Name { get; set; }
	}

	[Serializable]
	[Table("DEPARTMENT")]
	public class Department : Component, IDepartment
	{
		[Column("DEPTCODE", Key = true)]
		public string Code { get; set; }

		[Column("DESCRIPTION")]
		public string Description { get; set; }
	}
}

namespace Welririx.Property
{
	public interface IAddress : IComponent
	{
		int AddressKey { get; set; }
		Result GetSearchParams(string family, string commonId, DBOperativeCollection selectOps, object criteria, object extra, bool compact, bool withKey);
		Result AddTablesToSchema(SchemaLoader loader, string family, string commonId, ref CDBSchema schema);
	}

	public interface IParcel : IComponent
	{
		int ParcelKey { get; set; }
	}

	public interface IProperty : IComponent
	{
		int PropertyKey { get; set; }
	}

	[Serializable]
	[Table("ADDRESS")]
	public class Address : Component, IAddress
	{
		[Column("ADDRKEY", Key = true, Identity = true)]
		public int AddressKey { get; set; }

		[Column("FULLADDRESS")]
		public string FullAddress { get; set; }

		/// <summary>
		/// Adds the address columns under the common ID to the select operatives.
		/// </summary>
		public Result GetSearchParams(string family, string commonId, DBOperativeCollection selectOps, object criteria, object extra, bool compact, bool withKey)
		{
			selectOps.Add(new IDOperativeByCommonID(family, commonId + ".AddressKey"));
			selectOps.Add(new IDOperativeByCommonID(family, commonId + ".FullAddress"));
			return Result.Success;
		}

		/// <summary>
		/// Adds the address table under the common ID to the schema.
		/// </summary>
		public Result AddTablesToSchema(SchemaLoader loader, string family, string commonId, ref CDBSchema schema)
		{
			return loader.AddToSchemaByCommonID(family, commonId, ref schema);
		}
	}

	[Serializable]
	[Table("PARCEL")]
	public class Parcel : Component, IParcel
	{
		[Column("PARCELKEY", Key = true, Identity = true)]
		public int ParcelKey { get; set; }

		[Column("PARCELNO")]
		public string ParcelNumber { get; set; }
	}

	[Serializable]
	[Table("PROPERTY")]
	public class Property : Component, IProperty
	{
		[Column("PROPERTYKEY", Key = true, Identity = true)]
		public int PropertyKey { get; set; }

		[Column("PROPERTYID")]
		public string PropertyID { get; set; }
	}
}

namespace Welririx.AssetManagement
{
	public interface IAsset : IComponent
	{
		int AssetKey { get; set; }
	}

	[Serializable]
	[Table("ASSET")]
	public class Asset : Component, IAsset
	{
		[Column("ASSETKEY", Key = true, Identity = true)]
		public int AssetKey { get; set; }

		[Column("ASSETID")]
		public string AssetID { get; set; }
	}
}
