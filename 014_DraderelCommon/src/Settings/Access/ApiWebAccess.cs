/*
 * Stores an API key, passed with the true flag, and a plain API URL as market settings.
 */
namespace Draderel.Common.Settings.Access
{
	public class ApiWebAccess : MarketAccess
	{
		public string ApiKey
		{
			get { return GetSetting("apiKey", true); }
			set { SetSetting("apiKey", value, true); }			 
		}

		public string ApiUrl
		{
			get { return GetSetting("apiUrl"); }
			set { SetSetting("apiUrl", value); }
		}
	}
}
