/*
 * Stores one long setting, written without any IsAllowed check.
 */
namespace Draderel.Common.Settings.Shops
{
	public class WishShopSettings : ShopSettings
	{
		public long PrioVersandart
		{
			get { return GetIntSetting("PrioVersandart"); }
			set { SetSetting("PrioVersandart", value); }
		}
	}
}
