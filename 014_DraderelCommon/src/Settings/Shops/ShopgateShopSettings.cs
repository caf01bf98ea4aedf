/*
 * One guarded boolean option, which reads as true while nothing is stored.
 */
namespace Draderel.Common.Settings.Shops
{
	public class ShopgateShopSettings : ShopSettings
	{
		public bool UsePaypalAdress
		{
			get { return GetBoolSetting("UsePaypalAdress", true); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("UsePaypalAdress", value);
			}
		}
	}
}
