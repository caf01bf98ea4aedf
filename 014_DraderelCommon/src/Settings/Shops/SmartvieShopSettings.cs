/*
 * Adds no options; all settings come from ShopSettings.
 */
using Draderel.Common.Settings;

namespace Draderel.Common.Settings.Shops
{
	public class SmartvieShopSettings : ShopSettings
	{
	}
}
