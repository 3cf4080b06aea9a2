// Stands in for SimpleMembership (WebMatrix.WebData, not served): roles from the webpages_Roles and webpages_UsersInRoles
// sections of the JSON data file, for the user table given to WebSecurity.InitializeDatabaseConnection.
using System;
using System.Linq;
using System.Web.Security;

namespace WebMatrix.WebData
{
	public class SimpleRoleProvider : RoleProvider
	{
		public override string[] GetRolesForUser(string username)
		{
			var data = WebSecurity.ReadData();
			var user = WebSecurity.FindUser(data, username);
			if (user == null)
				return new string[0];
			var roleIds = data["webpages_UsersInRoles"].Where(r => (int)r["UserId"] == (int)user[WebSecurity.UserIdColumn]).Select(r => (int)r["RoleId"]).ToList();
			return data["webpages_Roles"].Where(r => roleIds.Contains((int)r["RoleId"])).Select(r => (string)r["RoleName"]).ToArray();
		}

		public override bool IsUserInRole(string username, string roleName)
		{
			return GetRolesForUser(username).Contains(roleName, StringComparer.OrdinalIgnoreCase);
		}

		public override string ApplicationName { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		/// <summary>
		/// Role management throws NotSupportedException in this stub, whereas SimpleMembership's
		/// provider creates, assigns, removes and lists roles in its tables.
		/// </summary>
		public override void AddUsersToRoles(string[] usernames, string[] roleNames) { throw new NotSupportedException(); }
		public override void CreateRole(string roleName) { throw new NotSupportedException(); }
		public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) { throw new NotSupportedException(); }
		public override string[] FindUsersInRole(string roleName, string usernameToMatch) { throw new NotSupportedException(); }
		public override string[] GetAllRoles() { throw new NotSupportedException(); }
		public override string[] GetUsersInRole(string roleName) { throw new NotSupportedException(); }
		public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) { throw new NotSupportedException(); }
		public override bool RoleExists(string roleName) { throw new NotSupportedException(); }
	}
}
