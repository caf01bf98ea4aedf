/*
 * Stores a client key and a secret key, both kept with the true flag.
 */
namespace Draderel.Common.Settings.Access
{
	public class HitmeisterAccess : MarketAccess
	{
		public string ClientKey
		{
			get { return GetSetting("ClientKey", true); }
			set { SetSetting("ClientKey", value, true); }
		}

		public string SecretKey
		{
			get { return GetSetting("SecretKey", true); }
			set { SetSetting("SecretKey", value, true); }
		}
	}
}
