/*
 * Adds one boolean option. Its setter writes only when IsAllowed passes and otherwise drops the
 * value without error.
 */
namespace Draderel.Common.Settings.Shops
{
	public class DaWandaShopSettings : ShopSettings
	{
		public bool ExcluseNotConfirmedOrdersWithComment
		{
			get { return GetBoolSetting("ExcluseNotConfirmedOrdersWithComment"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("ExcluseNotConfirmedOrdersWithComment", value);
			}
		}
}
}
