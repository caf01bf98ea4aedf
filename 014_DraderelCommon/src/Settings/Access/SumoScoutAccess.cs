/*
 * Maps one marketplace's user and password onto named settings entries, both passing the true
 * flag.
 */
namespace Draderel.Common.Settings.Access
{
	public class SumoScoutAccess : MarketAccess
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
