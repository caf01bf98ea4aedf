/*
 * A skeleton batch connector: every write operation receives a whole list of ResultTask items in
 * one call, and each override here leaves that list as received. The constructor registers the
 * connector under its own name with six feature flags. Queries return fresh empty lists, except
 * the shipping-class list, which holds five fixed entries.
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

    public class BatchMarketplaceConnectorTemplate : BatchMarketplaceConnector
    {
        /// <summary>
        /// Passes the shop, the connector's name and the ORed Features flags to the base, so adding
        /// or dropping a capability means editing this one expression.
        /// </summary>
        public BatchMarketplaceConnectorTemplate(UShop shop) : base(shop,
            "BatchMarketplaceConnectorTemplate", Features.CrossSellings | Features.Attributes | Features.Bilder | Features.NativeVako | Features.VakoBilder | Features.Kategorien)
        {
        }
        
        /// <summary>
        /// Returns a new empty list on each call, so a caller that adds to it does not change what
        /// later calls return.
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
        /// Gets all articles of one batch at once; as written it neither reaches the marketplace
        /// nor changes any ResultTask, so each task keeps the state the caller gave it.
        /// </summary>
        public override void AddArtikel(List<ResultTask<Artikel>> artikelList)
        {
        }

        public override void SetArtikel(List<ResultTask<Artikel>> artikelList)
        {
        }

        public override void DeleteArtikel(List<ResultTask<Artikel>> artikelList)
        {
        }



        /// <summary>
        /// Takes the article separately from the task list, unlike AddArtikel, so one call covers
        /// the entries of one article.
        /// </summary>
        public override void AddCrossselling(Artikel artikel, List<ResultTask<Artikel>> artikelList)
        {
        }

        public override void DeleteCrossselling(Artikel artikel, List<ResultTask<Artikel>> artikelList)
        {
        }



        public override void AddArtikelAttribut(Artikel artikel, List<ResultTask<ArtikelAttribut>> attributList)
        {
        }

        public override void SetArtikelAttribut(Artikel artikel, List<ResultTask<ArtikelAttribut>> attributList)
        {
        }

        public override void DeleteArtikelAttribut(Artikel artikel, List<ResultTask<ArtikelAttribut>> attributList)
        {
        }



        public override void AddArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBildList)
        {
        }

        public override void SetArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBildList)
        {
        }

        public override void DeleteArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBildList)
        {
        }



        public override void AddVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
        {
        }

        public override void SetVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
        {
        }

        public override void DeleteVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList)
        {
        }



        /// <summary>
        /// Images here are addressed through both the Artikel and its VakoArtikel, one level deeper
        /// than AddArtikelBild.
        /// </summary>
        public override void AddVakoBild(Artikel artikel, VakoArtikel vakoArtikel, List<ResultTask<ArtikelBild>> artikelBildList)
        {
        }

        public override void SetVakoBild(Artikel artikel, VakoArtikel vakoArtikel, List<ResultTask<ArtikelBild>> artikelBildList)
        {
        }

        public override void DeleteVakoBild(Artikel artikel, VakoArtikel vakoArtikel, List<ResultTask<ArtikelBild>> artikelBildList)
        {
        }


        public override void AddKategorie(List<ResultTask<Kategorie>> kategorieList)
        {
        }

        public override void SetKategorie(List<ResultTask<Kategorie>> kategorieList)
        {
        }

        public override void DeleteKategorie(List<ResultTask<Kategorie>> kategorieList)
        {
        }

        /// <summary>
        /// Never invokes onKategorie, so a caller walking categories receives nothing; reverse is
        /// not read.
        /// </summary>
        public override void GetKategorie(Action<Kategorie> onKategorie, bool reverse)
        {
            return;
        }



        public override void AddKategorieLink(Artikel artikel, List<ResultTask<Kategorie>> kategorieList)
        {
        }

        public override void DeleteKategorieLink(Artikel artikel, List<ResultTask<Kategorie>> kategorieList)
        {
        }



        /// <summary>
        /// A new empty order list is built on every read.
        /// </summary>
        public override List<Bestellung> Bestellungen => new List<Bestellung>();

        /// <summary>
        /// Each task has three type arguments: BestellVersandInfo, VersandInfo and a list of
        /// ItemError. This override leaves all of them as received.
        /// </summary>
        public override void SetVersendet(List<ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>> infos)
        {
        }

        public override void SetBezahlt(List<ResultTask<BestellungsInfo>> infos)
        {
        }

        public override void SetStorno(List<ResultTask<Storno>> infos)
        {
        }

        /// <summary>
        /// days is not read; the result is always a new empty list.
        /// </summary>
        public override List<Storno> GetStorno(int days)
        {
            return new List<Storno>();
        }

        /// <summary>
        /// Five fixed entries, "1" to "5", rebuilt as a new list on each read.
        /// </summary>
        public override List<string> VersandKlassen => new List<string>() {"1","2","3","4","5"};
    }

}
