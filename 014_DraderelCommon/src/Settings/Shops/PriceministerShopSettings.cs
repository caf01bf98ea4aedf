/*
 * Adds no options; this market uses only ShopSettings.
 */
using Draderel.Common.Settings;

namespace Draderel.Common.Settings.Shops
{
	public class PriceministerShopSettings : ShopSettings
	{
		
	}
}
