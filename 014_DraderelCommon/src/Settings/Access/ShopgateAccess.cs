/*
 * Maps one marketplace's API key, customer number, shop number, user and password onto named
 * settings entries. Only the API key, user and password are read and written with the extra true
 * flag. Setters store any value, including empty ones.
 */
namespace Draderel.Common.Settings.Access
{
	public class ShopgateAccess : MarketAccess
	{
		public string ApiKey
		{
			get { return GetSetting("apiKey", true); }
			set { SetSetting("apiKey", value, true); }
		}

		public string CustomerNumber
		{
			get { return GetSetting("customerNumber"); }
			set { SetSetting("customerNumber", value); }
		}

		public string ShopNumber
		{
			get { return GetSetting("shopNumber"); }
			set { SetSetting("shopNumber", value); }
		}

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
