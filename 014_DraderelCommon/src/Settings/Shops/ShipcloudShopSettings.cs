/*
 * Adds a string list plus four account detail settings. NnIban and NnBic pass the true flag, while
 * NnInhaber and NnBank do not.
 */
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Settings.Attributes;

namespace Draderel.Common.Settings.Shops
{
	public class ShipcloudShopSettings : ShopSettings
	{
		
		public List<string> LogistikerWithUserManagedAccounts
		{
			get
			{
				// The stored list holds objects. Cast<string> throws InvalidCastException if any
				// element is not a string.
				return GetListSetting("LogistikerWithUserManagedAccounts").Cast<string>().ToList();
			}
			set
			{
				// There is no IsAllowed check here, unlike the other setters in this class. A null
				// list makes Cast throw ArgumentNullException.
				SetListSetting("LogistikerWithUserManagedAccounts", value.Cast<object>().ToList());
			}
		}
		public string NnInhaber
		{
			get { return GetSetting("NnInhaber"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("NnInhaber", value);
			}

		}

		public string NnBank
		{
			get { return GetSetting("NnBank"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("NnBank", value);
			}

		}


		public string NnIban
		{
			get { return GetSetting("NnIban", true); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("NnIban", value, true);
			}

		}

		public string NnBic
		{
			get { return GetSetting("NnBic", true); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("NnBic", value, true);
			}

		}
	}
}
