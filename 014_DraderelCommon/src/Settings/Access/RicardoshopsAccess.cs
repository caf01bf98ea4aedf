/*
 * Keeps a username and password, both with the true flag, under capitalized keys.
 */
namespace Draderel.Common.Settings.Access
{
	public class RicardoshopsAccess : MarketAccess
	{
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
