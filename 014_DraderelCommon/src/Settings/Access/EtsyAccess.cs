/*
 * Stores a permanent token and its secret as two settings, both read and written with the true
 * flag.
 */
namespace Draderel.Common.Settings.Access
{
	public class EtsyAccess : MarketAccess
	{
		public string PermanentToken
		{
			get { return GetSetting("PermanentToken", true); }
			set { SetSetting("PermanentToken", value, true); }
		}

		public string PermanentSecret
		{
			get { return GetSetting("PermanentSecret", true); }
			set { SetSetting("PermanentSecret", value, true); }
		}
	}
}
