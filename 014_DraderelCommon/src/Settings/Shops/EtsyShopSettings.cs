/*
 * Shop settings for this market with only the inherited options.
 */
using Draderel.Common.Settings;

namespace Draderel.Common.Settings.Shops
{
	public class EtsyShopSettings : ShopSettings
	{
	}
}
