/*
 * Stores an ident and an access key, both flagged. AccessKey lives under the short key "key", so
 * renaming the property leaves storage unchanged.
 */
namespace Draderel.Common.Settings.Access
{
	public class HitmeisterAccessDeprecated : MarketAccess
	{
		public string Ident
		{
			get { return GetSetting("ident", true); }
			set { SetSetting("ident", value, true); }
		}

		public string AccessKey
		{
			get { return GetSetting("key", true); }
			set { SetSetting("key", value, true); }
		}
	}
}
