/*
 * Adds nothing to ShopSettings; all options are inherited.
 */
using Draderel.Common.Settings;

namespace Draderel.Common.Settings.Shops
{
	public class FyndiqShopSettings : ShopSettings
	{
	}
}
