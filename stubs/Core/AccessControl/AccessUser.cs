// Stand-in of the platform (Welririx.Core.AccessControl), not the platform: a plain stand-in of
// sign-in. The one local user, its employee and its grants are seed rows (APPUSER, USERGRANT,
// ACCESSITEM).
using System;
using System.Collections.Generic;
using System.Data;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Resources;

namespace Welririx.Core.AccessControl
{
	/// <summary>
	/// The signed-in user as the module sees it.
	/// </summary>
	public interface IAccessUser
	{
		IEmployee Employee { get; }
		UserInfo UserInfo { get; }
		bool HasAccess(params string[] pathParts);
		bool HaveAccRight(string path);
		bool HaveAccRight(string path, string statusPath);
		Result GetAccPath(int accessId, ref string path);
		int GetAccessId(string[] pathParts, out Result result);
		DBProvider GetProvider();
		bool HasPurchasedServerLicense(string product);
	}

	/// <summary>
	/// Who a component works for and which database it uses.
	/// </summary>
	[Serializable]
	public class UserInfo
	{
		public IAccessUser User { get; set; }

		public DBProvider UsersDefaultProvider
		{
			get { return DBProvider.Current; }
		}
	}

	/// <summary>
	/// The one local user. A grant covers its path and every path below it.
	/// </summary>
	[Serializable]
	public class AccessUser : IAccessUser, IReadOnlyComponent
	{
		private readonly UserInfo m_UserInfo = new UserInfo();
		private IEmployee m_Employee;

		public AccessUser()
		{
			m_UserInfo.User = this;
		}

		/// <summary>
		/// The local user of this application.
		/// </summary>
		public static AccessUser Local
		{
			get { return new AccessUser(); }
		}

		public IEmployee Employee
		{
			get
			{
				if (m_Employee == null)
				{
					m_Employee = (IEmployee)ServerApplication.NewComponent("Welririx.Resources.Employee", null, this);
					object id = DBProvider.Current.Scalar("SELECT EMPLOYEEID FROM APPUSER LIMIT 1");
					m_Employee.EmployeeID = Converter.CastToString(id);
					m_Employee.LoadByKey();
				}
				return m_Employee;
			}
		}

		public UserInfo UserInfo
		{
			get { return m_UserInfo; }
		}

		public DBProvider GetProvider()
		{
			return DBProvider.Current;
		}

		private static string Normalize(string path)
		{
			return (path ?? "").Trim().Trim('/');
		}

		public bool HasAccess(params string[] pathParts)
		{
			return HaveAccRight(string.Join("/", pathParts));
		}

		/// <summary>
		/// True when a grant is the path or one of its ancestors.
		/// </summary>
		public bool HaveAccRight(string path)
		{
			string wanted = Normalize(path);
			foreach (DataRow row in DBProvider.Current.Query("SELECT PATH FROM USERGRANT").Rows)
			{
				string grant = Normalize(Converter.CastToString(row[0]));
				if (grant.Length > 0 && (wanted == grant || wanted.StartsWith(grant + "/")))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Needs every path granted.
		/// </summary>
		public bool HaveAccRight(string path, string statusPath)
		{
			return HaveAccRight(path) && HaveAccRight(statusPath);
		}

		public Result GetAccPath(int accessId, ref string path)
		{
			object found = DBProvider.Current.Scalar("SELECT PATH FROM ACCESSITEM WHERE ACCESSID = @p0", accessId);
			if (found == null || found is DBNull)
			{
				return new Result(7300001, ResultSeverity.Error, "No access item " + accessId + ".");
			}
			path = Converter.CastToString(found);
			return Result.Success;
		}

		public int GetAccessId(string[] pathParts, out Result result)
		{
			object found = DBProvider.Current.Scalar("SELECT ACCESSID FROM ACCESSITEM WHERE PATH = @p0", string.Join("/", pathParts));
			if (found == null || found is DBNull)
			{
				result = new Result(7300002, ResultSeverity.Error, "No access item for " + string.Join("/", pathParts) + ".");
				return 0;
			}
			result = Result.Success;
			return Converter.CastToInt(found);
		}

		/// <summary>
		/// No server licence is ever purchased here: the check stays in force.
		/// </summary>
		public bool HasPurchasedServerLicense(string product)
		{
			return false;
		}
	}
}
