/*
 * Shop settings with no options beyond the base class.
 */
namespace Draderel.Common.Settings.Shops
{
	public class IdealoShopSettings : ShopSettings
	{
	}
}
