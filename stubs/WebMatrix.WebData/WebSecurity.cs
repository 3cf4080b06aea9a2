// Stands in for SimpleMembership (WebMatrix.WebData, not served): signs in against the users and webpages_Membership
// sections of the JSON data file that the Entity Framework stand-in keeps.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Hosting;
using System.Web.Security;
using Newtonsoft.Json.Linq;

namespace WebMatrix.WebData
{
	public static class WebSecurity
	{
		static string connectionStringName, userTableName;
		internal static string UserIdColumn, UserNameColumn;

		/// <summary>
		/// autoCreateTables is ignored and nothing is created or checked here, whereas
		/// SimpleMembership creates its membership tables when it is true.
		/// </summary>
		public static void InitializeDatabaseConnection(string connectionStringName, string userTableName, string userIdColumn, string userNameColumn, bool autoCreateTables)
		{
			WebSecurity.connectionStringName = connectionStringName;
			WebSecurity.userTableName = userTableName;
			UserIdColumn = userIdColumn;
			UserNameColumn = userNameColumn;
		}

		public static int CurrentUserId
		{
			get
			{
				var user = HttpContext.Current?.User;
				if (user == null || !user.Identity.IsAuthenticated)
					return -1;
				var row = FindUser(ReadData(), user.Identity.Name);
				return row == null ? -1 : (int)row[UserIdColumn];
			}
		}

		public static bool Login(string userName, string password, bool persistCookie = false)
		{
			var data = ReadData();
			var user = FindUser(data, userName);
			var membership = user == null ? null : data["webpages_Membership"].FirstOrDefault(m => (int)m["UserId"] == (int)user[UserIdColumn]);
			// Unlike SimpleMembership, this stub neither requires a confirmed account nor records
			// failed password attempts.
			if (membership == null || !Crypto.VerifyHashedPassword((string)membership["Password"], password))
				return false;
			FormsAuthentication.SetAuthCookie(userName, persistCookie);
			return true;
		}

		public static void Logout()
		{
			FormsAuthentication.SignOut();
		}

		internal static JObject ReadData()
		{
			string dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? HostingEnvironment.MapPath("~/App_Data") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
			string file = ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString.Replace("|DataDirectory|", "");
			return JObject.Parse(File.ReadAllText(Path.Combine(dir, file)));
		}

		internal static JToken FindUser(JObject data, string userName)
		{
			return data[userTableName].FirstOrDefault(u => string.Equals((string)u[UserNameColumn], userName, StringComparison.OrdinalIgnoreCase));
		}
	}
}
