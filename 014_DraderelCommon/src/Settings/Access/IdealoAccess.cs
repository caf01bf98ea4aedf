/*
 * Keeps a shop id, a name and a token for one account. All three are accessed with the true flag,
 * the name included.
 */
namespace Draderel.Common.Settings.Access
{
	// ReSharper disable once InconsistentNaming
	public class IdealoAccess : MarketAccess
	{
		public string ShopId
		{
			get { return GetSetting("ShopId", true); }
			set { SetSetting("ShopId", value, true); }
		}

		public string Name
		{
			get { return GetSetting("Name", true); }
			set { SetSetting("Name", value, true); }
		}

		public string Token
		{
			get { return GetSetting("Token", true); }
			set { SetSetting("Token", value, true); }
		}
	}
}
