/*
 * Adds market-specific boolean switches and a last-upload timestamp to the shop settings. Every
 * setter checks IsAllowed first and drops the value without error when it fails, leaving the
 * stored value unchanged.
 */
using System;


namespace Draderel.Common.Settings.Shops
{
	public class HitmeisterShopSettings : ShopSettings
	{
		public bool NoCsvListing
		{
			get { return GetBoolSetting("NoCsvListing"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("NoCsvListing", value);
			}
		}

		public bool HideMails
		{
			get { return GetBoolSetting("HideMails"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("HideMails", value);
			}
		}

		public bool UseHitmeisterAsInvoiceAddress
		{
			// Reads as true while nothing is stored, unlike the other switches here, which pass no
			// default.
			get { return GetBoolSetting("UseHitmeisterAsInvoiceAddress", true); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("UseHitmeisterAsInvoiceAddress", value);
			}
		}

		public bool HideHitmeisterReMail
		{
			get { return GetBoolSetting("HideHitmeisterReMail"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("HideHitmeisterReMail", value);
			}
		}

		public bool NoCsvUpdate
		{
			get { return GetBoolSetting("NoCsvUpdate"); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("NoCsvUpdate", value);
			}
		}

		public DateTime LastProductDataUpload
		{
			// With nothing stored, this reads as one month before the current time, recomputed on
			// each read.
			get { return GetDateTimeSettings("LastProductDataUpload", DateTime.Now.AddMonths(-1)); }
			set
			{
				if (!this.IsAllowed())
					return;

				SetSetting("LastProductDataUpload", value);
			}

		}
	}
}
