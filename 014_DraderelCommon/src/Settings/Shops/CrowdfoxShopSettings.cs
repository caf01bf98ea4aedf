/*
 * Adds no options of its own; every setting comes from ShopSettings.
 */
using Draderel.Common.Settings;

namespace Draderel.Common.Settings.Shops
{
	public class CrowdfoxShopSettings : ShopSettings
	{
	}
}
