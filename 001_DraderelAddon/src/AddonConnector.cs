using System.Collections.Generic;
using Draderel.Addon.Currency;
using Draderel.Addon.Katalogdaten.icecat;
using Draderel.Addon.Katalogdaten.openEan;
using Draderel.Addon.Katalogdaten.unicornEAN;
using Draderel.Addon.TextSpinning.ASW2;
using Draderel.Addon.Translator;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings;

namespace Draderel.Addon
{
	/// <summary>
	/// Base of the addons the article sync applies to every article of a shop: OnCreate once
	/// before the run, Apply per article, OnDestroy once after the run.
	/// </summary>
	public abstract class AddonConnector
	{
		protected UShop shop;
		protected ShopSettings shopSettings;

		protected AddonConnector(UShop shop, ShopSettings shopSettings)
		{
			this.shop = shop;
			this.shopSettings = shopSettings;
			Name = GetType().Name;
		}

		/// <summary>
		/// Shown in the sync's log; the type name unless the addon sets its own.
		/// </summary>
		public string Name { get; protected set; }

		/// <summary>
		/// Only addons returning true run in a quick (price and stock) sync.
		/// </summary>
		public virtual bool Quick
		{
			get
			{
				return false;
			}
		}

		public virtual void OnCreate(DatabaseConnector wawi, DatabaseConnector unicorn)
		{
		}

		public abstract void Apply(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel);

		public virtual void OnDestroy(DatabaseConnector wawi, DatabaseConnector unicorn)
		{
		}

		/// <summary>
		/// The addons the shop's settings switch on, in the order they are applied.
		/// </summary>
		public static List<AddonConnector> GetAllAddons(UShop shop, ShopSettings shopSettings)
		{
			var addons = new List<AddonConnector>();
			if (shopSettings.Katalogdaten)
			{
				addons.Add(new UnicornEanConnector(shop, shopSettings));
				addons.Add(new IcecatConnector(shop, shopSettings));
				addons.Add(new OpenEanConnector(shop, shopSettings));
				addons.Add(new EanPortalCollector(shop, shopSettings));
			}
			if (shopSettings.TextSpinning)
			{
				addons.Add(new TextSpinner(shop, shopSettings));
			}
			if (shopSettings.GoogelTranslatorActive)
			{
				addons.Add(new GoogleTranslator(shop, shopSettings));
			}
			if (shopSettings.DeepLActive)
			{
				addons.Add(new DeepL(shop, shopSettings));
			}
			if (shopSettings.CurrencyConverterActive)
			{
				addons.Add(new Converter(shop, shopSettings));
			}
			return addons;
		}
	}
}
