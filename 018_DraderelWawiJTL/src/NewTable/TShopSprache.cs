/*
 * Maps tShopSprache, the languages enabled for a web shop, and SetSprachenToShop fills it for one
 * shop. Without supportedLanguages, every TSpracheUsed row is linked with its own Standard flag.
 * With them, only the languages that TSpracheUsed.AddLanguage returns are linked, and the first of
 * them is marked as the default.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Common.Logging;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TShopSprache : WawiTable
	{
		public override string TableName
		{
			get
			{
				return "tShopSprache";
			}
		}

		public override bool HasId
		{
			get
			{
				return false;
			}
		}

		public int WebShop
		{
			get
			{
				return this.GetInt32(0);
			}
			set
			{
				this[0] = value;
			}
		}

		public int Sprache
		{
			get
			{
				return this.GetInt32(1);
			}
			set
			{
				this[1] = value;
			}
		}

		public bool Standard
		{
			get
			{
				return this.DecodeIntBool(2);
			}
			set
			{
				this[2] = value;
			}
		}

		public enum Columns
		{
			WebShop,
			Sprache,
			Standard
		}

		public TShopSprache () : base (typeof (Columns))
		{
		}

		protected override void RegisterColumns ()
		{
			RegisterColumn ((int)Columns.WebShop, "kWebShop");
			RegisterColumn ((int)Columns.Sprache, "kSprache");
			RegisterColumn ((int)Columns.Standard, "nStandard");
		}

		public static void SetSprachenToShop (DatabaseConnector wawi,
		                                      TShop tShop, 
		                                      List<Common.Interface.Sprache> supportedLanguages = null)
		{
			if (tShop == null) {
				return;
			}
			var added = false;
			var standard = false;
			var list = wawi.Select<TSpracheUsed>()
				.Execute ();
			// If none of the supported languages can be added, the list is reloaded so all used
			// languages are linked. In that case added stays false, so no default is forced.
			if (supportedLanguages != null && supportedLanguages.Count > 0) {
				list.Clear ();
				foreach (var language in supportedLanguages) {
					var tSpracheUsed = TSpracheUsed.AddLanguage (wawi, language);
					if (tSpracheUsed != null) {
						list.Add (tSpracheUsed);
						added = true;
					}
				}
				if (list.Count == 0) {
					list = wawi.Select<TSpracheUsed>()
						.Execute ();
				}
			}
			if (list != null) {
				foreach (var value in list) {
					try {
						var tShopSprache = new TShopSprache {
							WebShop = Convert.ToInt32 (tShop.Id),
							Sprache = Convert.ToInt32 (value.Id),
							Standard = value.Standard
						}; 
						// Example: German and English are both added. German gets Standard true,
						// and English keeps its stored flag.
						if (!standard && added) {
							tShopSprache.Standard = true;
							standard = true;
						}
						wawi.Insert (tShopSprache);
					} catch (Exception ex) {
						Log.Warning (ex);
					}
				}
			}
		}
	}
}
