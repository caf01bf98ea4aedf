/*
 * Holds per-shop delivery and warranty notes, order-split limits and relisting switches. Every
 * setter in this class checks IsAllowed first and silently drops the value when the check fails,
 * so a denied write leaves the stored value untouched.
 */
namespace Draderel.Common.Settings.Shops
{
	public class RicardoShopSettings : ShopSettings
	{
		public string RicardoGlobalDeliveryNotes
		{
			// No default is passed for the string settings, unlike the split limits below.
			get { return GetSetting("RicardoGlobalDeliveryNotes"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("RicardoGlobalDeliveryNotes", value);
			}
		}

		public string RicardoGlobalWarrantyNotes
		{
			get { return GetSetting("RicardoGlobalWarrantyNotes"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("RicardoGlobalWarrantyNotes", value);
			}
		}

		public bool OnlyArticleWithoutStockPolicy
		{
			get { return GetBoolSetting("OnlyArticleWithoutStockPolicy"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("OnlyArticleWithoutStockPolicy", value);
			}
		}

		public bool RicardoOrderSplit
		{
			// Defaults to true, as do AllowRelistOnFailure and ConsiderPriceHysteria.
			get { return GetBoolSetting("RicardoOrderSplit", true); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("RicardoOrderSplit", value);
			}
		}

		public double RicardoSplitValueLimit
		{
			// Falls back to 62.50 when nothing is stored. The value is a double, not a decimal.
			get { return GetDoubleSetting("RicardoSplitValueLimit", 62.50); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("RicardoSplitValueLimit", value);
			}
		}

		public long RicardoSplitAmountLimit
		{
			// Falls back to 4. The value is a long because GetIntSetting returns one.
			get { return GetIntSetting("RicardoSplitAmountLimit", 4); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("RicardoSplitAmountLimit", value);
			}
		}

		public bool HinweisZahlungInEuro
		{
			get { return GetBoolSetting("HinweisZahlungInEuro"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("HinweisZahlungInEuro", value);
			}
		}


		public string VersandGemaessBeschreibung
		{
			get { return GetSetting("VersandGemaessBeschreibung"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("VersandGemaessBeschreibung", value);
			}
		}

		public bool AllowRelistOnFailure
		{
			get { return GetBoolSetting("AllowRelistOnFailure", true); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("AllowRelistOnFailure", value);
			}
		}

		public bool ConsiderPriceHysteria
		{
			get { return GetBoolSetting("ConsiderPriceHysteria", true); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("ConsiderPriceHysteria", value);
			}
		}
	}
}
