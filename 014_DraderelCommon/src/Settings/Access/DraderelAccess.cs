/*
 * Holds the parts of a database connection, all passed with the true flag. These keys are
 * capitalized, so they are distinct from the lowercase user and password keys other classes use.
 */
namespace Draderel.Common.Settings.Access
{
	public class DraderelAccess : MarketAccess
	{
		public string Server
		{
			get { return GetSetting("Server", true); }
			set { SetSetting("Server", value, true);}
		}

		public string Database
		{
			get { return GetSetting("Database", true); }
			set { SetSetting("Database", value, true); }
		}

		public string Username
		{
			get { return GetSetting("Username", true); }
			set { SetSetting("Username", value, true); }
		}

		public string Password
		{
			get { return GetSetting("Password", true); }
			set { SetSetting("Password", value, true); }
		}
	}
}
