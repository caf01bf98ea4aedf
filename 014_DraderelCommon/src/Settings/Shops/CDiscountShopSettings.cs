/*
 * Market shop settings with no options beyond the shared ShopSettings base.
 */
using Draderel.Common.Settings;

namespace Draderel.Common.Settings.Shops
{
	public class CDiscountShopSettings : ShopSettings
	{
	}
}
