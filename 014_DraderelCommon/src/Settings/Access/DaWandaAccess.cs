/*
 * Stores a single API key setting, written with the true flag.
 */
namespace Draderel.Common.Settings.Access
{
	public class DaWandaAccess : MarketAccess
	{
		public string  ApiKey
		{
			get { return GetSetting("apiKey", true); }
			set { SetSetting("apiKey", value, true); }
		}
	}
}
