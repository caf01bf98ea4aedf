/*
 * Implements the marketplace connector contract as a no-op. Every article, variant, image,
 * shipping and cancellation call only writes a verbose log line, and every query returns a fresh
 * empty list. None of the operations invokes its onSuccess or onError callback, so a caller that
 * waits on a callback gets no answer from this connector. No state is kept between calls, so they
 * may come in any order.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Logging;
using Draderel.Common.Interface;

namespace Draderel.Marketplace.Dummy
{
    public class DummyConnector : MarketplaceConnector
    {
        /// <summary>
        /// Passes the shop to the base class together with the fixed name "SumoScout" and the
        /// Articles and Orders feature flags; no other setup is done.
        /// </summary>
        public DummyConnector(UShop shop) : base(shop, "SumoScout", Features.Articles, Features.Orders)
        {
        }

        /// <summary>
        /// Only logs the article and calls neither callback. Every Set, Delete, Vako and Bild
        /// method below behaves the same way.
        /// </summary>
        public override void AddArtikel(Artikel artikel, Action<String> onSuccess, Action<List<ItemError>> onError)
        {
            Log.Verbose("Added artikel {0}", artikel);
        }

        public override void SetArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Log.Verbose("Set artikel {0}", artikel);
        }

        public override void DeleteArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Log.Verbose("Deleted artikel {0}", artikel);
        }

        public override void AddVako(Artikel artikel, VakoArtikel vako, Action<String> onSuccess, Action<List<ItemError>> onError)
        {
            Log.Verbose("Added vako {0}::{1}", artikel, vako);
        }

        public override void SetVako(Artikel artikel, VakoArtikel vako, Action<String> onSuccess, Action<List<ItemError>> onError)
        {
            Log.Verbose("Updated vako {0}::{1}", artikel, vako);
        }

        public override void DeleteVako(Artikel artikel, VakoArtikel vako, Action<String> onSuccess, Action<List<ItemError>> onError)
        {
            Log.Verbose("Deleted vako {0}::{1}", artikel, vako);
        }

        public override void AddArtikelBild(Artikel artikel, ArtikelBild bild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Log.Verbose("Added bild {0}::{1}", artikel, bild);
        }

        public override void SetArtikelBild(Artikel artikel, ArtikelBild bild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Log.Verbose("Updated bild {0}::{1}", artikel, bild);
        }

        public override void DeleteArtikelBild(Artikel artikel, ArtikelBild bild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Log.Verbose("Deleted bild {0}::{1}", artikel, bild);
        }

        public override void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError)
        {
            // Reads info.Bestellung for the log line, so a null info throws here rather than being
            // ignored.
            Log.Verbose("Set {0} versendet", info.Bestellung);
        }

        public override void SetStorno(Storno info, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Log.Verbose("Set {0} storniert", info.Bestellung);
        }

        /// <summary>
        /// Builds a new empty list on every read, so anything a caller adds to the returned list is
        /// gone on the next access.
        /// </summary>
        public override List<Bestellung> Bestellungen => new List<Bestellung>();

        /// <summary>
        /// Returns an empty list, and AssertArtikel and AssertKategorien below do the same.
        /// </summary>
        public override List<ArtikelBaseFields> AssertBase()
        {
            return new List<ArtikelBaseFields>();
        }

        public override List<ArtikelFields> AssertArtikel()
        {
            return new List<ArtikelFields>();
        }

        public override List<KategorieFields> AssertKategorien()
        {
            return new List<KategorieFields>();
        }
    }
}
