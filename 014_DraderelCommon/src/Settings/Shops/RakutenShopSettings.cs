/*
 * Adds listing options for one market's shops: boolean switches and a two-member enum. Every
 * setter except HostInPath returns early when IsAllowed fails, so a denied write changes nothing.
 */
namespace Draderel.Common.Settings.Shops
{
	public class RakutenShopSettings : ShopSettings
	{
		public bool ReverseCrossseling
		{
			// Defaults to true, like NoCategoryDescription. The other flags read without a
			// default.
			get { return GetBoolSetting("ReverseCrossseling", true); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("ReverseCrossseling", value);
			}
		}

		public bool Connect
		{
			get { return GetBoolSetting("Connect"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("Connect", value);
			}
		}


		public enum HandleToManyEigenschaftenEnum { TruncateEigenschaften, IgnoreArtikel }
		public HandleToManyEigenschaftenEnum HandleToManyEigenschaften
		{
			// Read through GetEnumSetting with no explicit default.
			get { return GetEnumSetting<HandleToManyEigenschaftenEnum>("HandleToManyEigenschaften"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("HandleToManyEigenschaften", value);
			}
		}

		public bool HostInPath
		{
			get { return GetBoolSetting("HostInPath"); }
			set
			{
				// Always written, with no IsAllowed check.
				SetSetting("HostInPath", value);
			}
		}

		public bool NoManufacturer
		{
			get { return GetBoolSetting("NoManufacturer"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("NoManufacturer", value);
			}
		}

		public bool Max7500DescLength
		{
			get { return GetBoolSetting("Max7500DescLength"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("Max7500DescLength", value);
			}
		}

		public bool UseRakutenProxy
		{
			get { return true; }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("UseRakutenProxy", value);
			}
		}

		public bool NoCategoryDescription
		{
			get { return GetBoolSetting("NoCategoryDescription", true); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("NoCategoryDescription", value);
			}
		}
	}
}
