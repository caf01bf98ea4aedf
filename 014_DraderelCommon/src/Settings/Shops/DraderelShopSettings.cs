using Draderel.Common.Settings;

namespace Draderel.Common.Settings.Shops
{
	/// <summary>
	/// Draderel shops use only the options common to all shops.
	/// </summary>
	public class DraderelShopSettings : ShopSettings
	{
	}
}
