/*
 * Holds a token, its expiry and two merchant identifiers as settings, all without the true flag.
 */
using System;

namespace Draderel.Common.Settings.Access
{
	public class WishAccess : MarketAccess
	{
		public DateTime TokenExpirationDate
		{
			// With nothing stored, the expiry reads as one year before the current time, so it is
			// always in the past.
			get { return GetDateTimeSettings("TokenExpirationDate", DateTime.Now.AddYears(-1)); }
			set { SetSetting("TokenExpirationDate", value); }
		}

		public string AccessToken
		{
			get { return GetSetting("AccessToken"); }
			set { SetSetting("AccessToken", value); }
		}


		public string MerchantId
		{
			get { return GetSetting("MerchantId"); }
			set { SetSetting("MerchantId", value); }
		}

		public string MerchantUserId
		{
			get { return GetSetting("MerchantUserId"); }
			set { SetSetting("MerchantUserId", value); }
		}
	}
}
