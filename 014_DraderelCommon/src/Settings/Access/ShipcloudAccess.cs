/*
 * Stores a single API key with the true flag.
 */
using System.Security.Policy;


namespace Draderel.Common.Settings.Access
{
	public class ShipcloudAccess : MarketAccess
	{
		public string ApiKey
		{
			get { return GetSetting("apiKey", true); }
			set { SetSetting("apiKey", value, true); }
		}
	}
}
