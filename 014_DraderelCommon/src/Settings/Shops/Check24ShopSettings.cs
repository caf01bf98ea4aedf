/*
 * Shop settings for this market, adding nothing to ShopSettings.
 */
using Draderel.Common.Settings;

namespace Draderel.Common.Settings.Shops
{
	public class Check24ShopSettings : ShopSettings
	{
	}
}
