/*
 * Exposes one market account's login and provider data as properties, each one mapping to a single
 * settings key through the inherited GetSetting and SetSetting helpers.
 */
namespace Draderel.Common.Settings.Access
{
	/// <summary>
	/// Username, password and provider password are protected; the other provider fields are plain.
	/// </summary>
	public class AuvitoAccess : MarketAccess
	{
		public string Username
		{
			get { return GetSetting("username", true); }
			set { SetSetting("username", value, true); }
		}

		public string Password
		{
			get { return GetSetting("password", true); }
			set { SetSetting("password", value, true); }
		}

		public string Provider
		{
			get { return GetSetting("provider"); }
			set { SetSetting("provider", value); }
		}

		public string ProviderUserId
		{
			get { return GetSetting("providerUserId"); }
			set { SetSetting("providerUserId", value); }
		}

		/// <summary>
		/// The getter and setter both pass true. Keep them matched when changing either one.
		/// </summary>
		public string ProviderPassword
		{
			get { return GetSetting("providerPassword", true); }
			set { SetSetting("providerPassword", value, true); }
		}
	}
}
