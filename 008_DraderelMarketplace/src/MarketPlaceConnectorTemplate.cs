/*
 * A skeleton connector driven one item at a time: each write method gets a single Artikel,
 * ArtikelBild, ArtikelAttribut, VakoArtikel, Kategorie or order record plus an onSuccess and an
 * onError callback, where BatchMarketplaceConnectorTemplate takes a list of ResultTask instead.
 * None of the overrides here invokes either callback, so a caller waiting for one gets no answer.
 * The constructor registers the same six feature flags as the batch template, and the query
 * members return fresh empty lists.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;

namespace Draderel.Marketplace
{

    public class MarketPlaceConnectorTemplate : MarketplaceConnector
    {
        /// <summary>
        /// Uses the same flag set as BatchMarketplaceConnectorTemplate, only under this class's
        /// name.
        /// </summary>
        public MarketPlaceConnectorTemplate(UShop shop) : base(shop,
            "MarketPlaceConnectorTemplate", Features.CrossSellings | Features.Attributes | Features.Bilder | Features.NativeVako | Features.VakoBilder | Features.Kategorien)
        {
        }

        /// <summary>
        /// Returns a new empty list each call.
        /// </summary>
        public override List<ArtikelBaseFields> AssertBase()
        {
            return new List<ArtikelBaseFields>()
            {

            };
        }

        public override List<ArtikelFields> AssertArtikel()
        {
            return new List<ArtikelFields>()
            {

            };
        }

        public override List<KategorieFields> AssertKategorien()
        {
            return new List<KategorieFields>()
            {

            };
        }

        /// <summary>
        /// onSuccess takes a string and onError a list of ItemError; this override calls neither,
        /// so the article is reported neither as done nor as failed.
        /// </summary>
        public override void AddArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        public override void SetArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        public override void DeleteArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        /// <summary>
        /// Handles one CrossSelling entry of the given article per call, where the batch form takes
        /// a list.
        /// </summary>
        public override void AddCrossselling(Artikel artikel, CrossSelling crossArtikel, Action<string> onSuccess,
            Action<List<ItemError>> onError)
        {
        }

        public override void DeleteCrossselling(Artikel artikel, CrossSelling crossArtikel, Action<string> onSuccess,
            Action<List<ItemError>> onError)
        {
        }

        public override void AddArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess,
            Action<List<ItemError>> onError)
        {
        }

        public override void SetArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess,
            Action<List<ItemError>> onError)
        {
        }

        public override void DeleteArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess,
            Action<List<ItemError>> onError)
        {
        }

        public override void AddArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        public override void SetArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        public override void DeleteArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        /// <summary>
        /// The VakoArtikel comes alongside its parent Artikel, and AddVakoBild adds an ArtikelBild
        /// as a third level.
        /// </summary>
        public override void AddVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        public override void SetVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        public override void DeleteVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        public override void AddVakoBild(Artikel artikel, VakoArtikel vakoArtikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        public override void SetVakoBild(Artikel artikel, VakoArtikel vakoArtikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        public override void DeleteVakoBild(Artikel artikel, VakoArtikel vakoArtikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        public override void AddKategorie(Kategorie kategorie, Action<string> onSuccess,
            Action<List<ItemError>> onError)
        {
        }

        public override void SetKategorie(Kategorie kategorie, Action<string> onSuccess,
            Action<List<ItemError>> onError)
        {
        }

        public override void DeleteKategorie(Kategorie kategorie, Action<string> onSuccess,
            Action<List<ItemError>> onError)
        {
        }

        /// <summary>
        /// Returns without calling onKategorie; reverse is not read.
        /// </summary>
        public override void GetKategorie(Action<Kategorie> onKategorie, bool reverse)
        {
            return;
        }

        public override void AddKategorieLink(Artikel artikel, Kategorie kategorie, Action<string> onSuccess,
            Action<List<ItemError>> onError)
        {
        }

        public override void DeleteKategorieLink(Artikel artikel, Kategorie kategorie, Action<string> onSuccess,
            Action<List<ItemError>> onError)
        {
        }

        /// <summary>
        /// A new empty order list on each read.
        /// </summary>
        public override List<Bestellung> Bestellungen => new List<Bestellung>();

        /// <summary>
        /// Unlike the other write methods, onSuccess here takes a VersandInfo rather than a string;
        /// neither callback is invoked.
        /// </summary>
        public override void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess,
            Action<List<ItemError>> onError)
        {
        }

        public override void SetBezahlt(BestellungsInfo info, Action<string> onSuccess,
            Action<List<ItemError>> onError)
        {
        }


        /// <summary>
        /// days is ignored and a new empty list is returned.
        /// </summary>
        public override List<Storno> GetStorno(int days)
        {
            return new List<Storno>();
        }

        public override void SetStorno(Storno info, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        /// <summary>
        /// An empty list, so this connector offers no shipping classes, unlike the five of the
        /// batch template.
        /// </summary>
        public override List<string> VersandKlassen => new List<string>() { };
    }

}
