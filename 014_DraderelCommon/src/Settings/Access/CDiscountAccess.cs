/*
 * Holds a market login as three flagged string settings, plus a token expiry that is kept as a
 * DateTime.
 */
using System;


namespace Draderel.Common.Settings.Access
{
	public class CDiscountAccess : MarketAccess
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

		public string AccessToken
		{
			get { return GetSetting("accessToken", true); }
			set { SetSetting("accessToken", value, true); }
		}

		public DateTime ExpiryDate
		{
			// GetDateTimeSettings is called here with no second argument, unlike the date
			// properties of other classes, which pass one.
			get { return GetDateTimeSettings("expiryDate"); }
			set { SetSetting("expiryDate", value); }
		}
	}
}
