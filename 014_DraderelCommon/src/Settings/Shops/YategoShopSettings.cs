/*
 * Shop settings that use only the options common to ShopSettings.
 */
using Draderel.Common.Settings;

namespace Draderel.Common.Settings.Shops
{
	public class YategoShopSettings : ShopSettings
	{
	}
}
