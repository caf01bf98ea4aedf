/*
 * Stores a market account's user and password, each accessed with the true flag.
 */
namespace Draderel.Common.Settings.Access
{
	public class PriceMinisterAccess : MarketAccess
	{
		public string User
		{
			get { return GetSetting("user", true); }
			set { SetSetting("user", value, true); }
		}

		public string Password
		{
			get { return GetSetting("password", true); }
			set { SetSetting("password", value, true); }
		}
	}
}
