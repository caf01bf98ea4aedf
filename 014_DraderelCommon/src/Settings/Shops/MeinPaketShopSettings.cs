/*
 * Adds one boolean option, written only when IsAllowed passes.
 */
namespace Draderel.Common.Settings.Shops
{
	public class MeinPaketShopSettings : ShopSettings
	{
		
		public bool HideInsteadDelete
		{
			get { return GetBoolSetting("HideInsteadDelete"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("HideInsteadDelete", value);
			}
		}
	}
}
