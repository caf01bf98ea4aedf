/*
 * Shop settings that add nothing to ShopSettings.
 */
namespace Draderel.Common.Settings.Shops
{
	public class RicardoshopShopSettings : ShopSettings
	{
	}
}
