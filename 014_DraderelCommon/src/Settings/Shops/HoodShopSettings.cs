/*
 * Adds a shop mode, free-shipping thresholds per region and listing limits. The mode and the five
 * shipping values are guarded by IsAllowed, while NoShopLimit, LastValidate and MaxArticle are
 * written unconditionally.
 */
using System;


namespace Draderel.Common.Settings.Shops
{
	public class HoodShopSettings : ShopSettings
	{
		public enum ShopModeEnum { Silber, Gold, Platin, ShopProducts, DefaultListing }
		public ShopModeEnum ShopMode
		{
			// Read through GetEnumSetting with no explicit default.
			get { return GetEnumSetting<ShopModeEnum>("ShopMode"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("ShopMode", value);
			}
		}

		public bool NoShopLimit
		{
			get { return GetBoolSetting("NoShopLimit"); }
			set
			{
				// Unlike the guarded setters, this one always writes.
				SetSetting("NoShopLimit", value);
			}
		}

		public DateTime LastValidate
		{
			// Reads as seven days before the current time while unset, recomputed on every read.
			get { return GetDateTimeSettings("LastValidate", DateTime.Now.AddDays(-7)); }
			set { SetSetting("LastValidate", value); }
		}

		public long MaxArticle
		{
			// Falls back to 10,000,000 when nothing is stored.
			get { return GetIntSetting("MaxArticle", 10000000); }
			set { SetSetting("MaxArticle", value); }
		}

		public double ShippingCostFreeNat
		{
			// Read with no default argument, like the other four shipping thresholds.
			get { return GetDoubleSetting("ShippingCostFreeNat"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("ShippingCostFreeNat", value);
			}
		}


		public double ShippingCostFreeEu
		{
			get { return GetDoubleSetting("ShippingCostFreeEu"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("ShippingCostFreeEu", value);
			}
		}

		public double ShippingCostFreeAt
		{
			get { return GetDoubleSetting("ShippingCostFreeAt"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("ShippingCostFreeAt", value);
			}
		}

		public double ShippingCostFreeCh
		{
			get { return GetDoubleSetting("ShippingCostFreeCh"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("ShippingCostFreeCh", value);
			}
		}

		public double ShippingCostFreeInt
		{
			get { return GetDoubleSetting("ShippingCostFreeInt"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("ShippingCostFreeInt", value);
			}
		}
	}
}
