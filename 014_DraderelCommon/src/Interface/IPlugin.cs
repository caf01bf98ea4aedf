using System;
using System.Collections.Generic;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;

namespace Draderel.Common.Interface
{
    /// <summary>
    /// Contract every marketplace plugin implements. Each method receiving a list of ResultTask is
    /// expected to record the outcome per item in that list.
    /// </summary>
    public interface IPlugin
    {
        string Author { get; }
        string Version { get; }
        string Name { get; }

        /// <summary>
        /// SetAccess hands in the access data. GetAccessFlags returns it.
        /// </summary>
        void SetAccess(Access access);
        Access GetAccessFlags();
        /// <summary>
        /// The result tells whether the licence is valid.
        /// </summary>
        bool CheckLicence();

        /// <summary>
        /// Array of supported features
        /// </summary>
        /// Will return Bilder, Bewertungen
        List<Features> SupportedFeatures { get; }

        /// <summary>
        /// Upload neuer Artikel
        /// </summary>
        /// <param name="artikelList"></param>
        /// Setzen von
        /// artikelList.MarketplaceIdent
        /// artikelList[i].UploadResult = ArtikelResult.Succeed || ArtikelResult.Failed
        /// artikelList[i].UploadErrorMessage
        void AddArtikel(List<ResultTask<Artikel>> artikelList);

        /// <summary>
        /// Upload geänderter Artikel
        /// </summary>
        /// <param name="artikelList"></param>
        void SetArtikel(List<ResultTask<Artikel>> artikelList);

        /// <summary>
        /// Lösche Artikel im Markeplace
        /// </summary>
        /// <param name="artikelList"></param>
        void DeleteArtikel(List<ResultTask<Artikel>> artikelList);

        /// <summary>
        /// Upload neuer Kreuzvaks
        /// </summary>
        /// <param name="artikelList"></param>
        void AddCrossselling(Artikel artikel, List<ResultTask<Artikel>> artikelList);

        /// <summary>
        /// Lösche Artikel im Markeplace
        /// </summary>
        /// <param name="artikelList"></param>
        void DeleteCrossselling(Artikel artikel, List<ResultTask<Artikel>> artikelList);

        /// <summary>
        /// Upload neuer Attribute
        /// </summary>
        /// <param name="attributList"></param>
        void AddArtikelAttribut(Artikel artikel, List<ResultTask<ArtikelAttribut>> attributList);

        /// <summary>
        /// Upload geänderter Attribute
        /// </summary>
        /// <param name="attributList"></param>
        void SetArtikelAttribut(Artikel artikel, List<ResultTask<ArtikelAttribut>> attributList);

        /// <summary>
        /// Lösche Attribute im Markeplace
        /// </summary>
        /// <param name="attributList"></param>
        void DeleteArtikelAttribut(Artikel artikel, List<ResultTask<ArtikelAttribut>> attributList);

        /// <summary>
        /// Upload neuer Bilder
        /// </summary>
        /// <param name="artikelBilder"></param>
        /// Setzen von
        /// bild.UploadResult = BildResult.Succeed || BildResult.Failed
        /// bild.UploadErrorMessage
        void AddArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBilder);

        /// <summary>
        /// Upload geänderter Bilder
        /// </summary>
        /// <param name="artikelBilder"></param>
        /// Setzen von
        /// bild.UploadResult = BildResult.Succeed || BildResult.Failed
        /// bild.UploadErrorMessage
        void SetArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBilder);

        /// <summary>
        /// Lösche Bilder im Markeplace
        /// </summary>
        /// <param name="artikelBilder"></param>
        void DeleteArtikelBild(Artikel artikel, List<ResultTask<ArtikelBild>> artikelBilder);

        /// <summary>
        /// Upload neuer Vakos
        /// </summary>
        /// <param name="vakoArtikelList"></param>
        void AddVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList);

        /// <summary>
        /// Upload geänderter Vakos
        /// </summary>
        /// <param name="vakoArtikelList"></param>
        void SetVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList);

        /// <summary>
        /// Lösche Vakos im Markeplace
        /// </summary>
        /// <param name="vakoArtikelList"></param>
        void DeleteVako(Artikel artikel, List<ResultTask<VakoArtikel>> vakoArtikelList);

        /// <summary>
        /// Upload neuer Bilder
        /// </summary>
        /// <param name="artikelBilder"></param>
        /// Setzen von
        /// bild.UploadResult = BildResult.Succeed || BildResult.Failed
        /// bild.UploadErrorMessage
        void AddVakoBild(Artikel artikel, VakoArtikel vakoArtikel, List<ResultTask<ArtikelBild>> artikelBilder);

        /// <summary>
        /// Upload geänderter Bilder
        /// </summary>
        /// <param name="artikelBilder"></param>
        /// Setzen von
        /// bild.UploadResult = BildResult.Succeed || BildResult.Failed
        /// bild.UploadErrorMessage
        void SetVakoBild(Artikel artikel, VakoArtikel vakoArtikel, List<ResultTask<ArtikelBild>> artikelBilder);

        /// <summary>
        /// Lösche Bilder im Markeplace
        /// </summary>
        /// <param name="artikelBilder"></param>
        void DeleteVakoBild(Artikel artikel, VakoArtikel vakoArtikel, List<ResultTask<ArtikelBild>> artikelBilder);

        /// <summary>
        /// Upload neuer Kategory
        /// </summary>
        /// <param name="kategorien"/>
        void AddKategorie(List<ResultTask<Kategorie>> kategorien);

        /// <summary>
        /// Upload geänderter Kategory im Markeplace
        /// </summary>
        /// <param name="kategorien"/>
        void SetKategorie(List<ResultTask<Kategorie>> kategorien);

        /// <summary>
        /// Löscht Kategory im Markeplace
        /// </summary>
        /// <param name="kategorien"/>
        void DeleteKategorie(List<ResultTask<Kategorie>> kategorien);

        /// <summary>
        /// Liefert die Kategorien im Markeplace
        /// </summary>
        /// <returns></returns>
        List<Kategorie> GetKategorie();

        /// <summary>
        /// Links or unlinks an article with the given categories. The outcome is recorded per
        /// category task.
        /// </summary>
        void AddKategorieLink(Artikel artikel, List<ResultTask<Kategorie>> kategorien);
        void DeleteKategorieLink(Artikel artikel, List<ResultTask<Kategorie>> kategorien);

        /// <summary>
        /// addDays is a DateTime used as a bound, despite its name.
        /// </summary>
        List<Bestellung> GetBestellungen(Bestellstate bestellstate, DateTime addDays);
        /// <summary>
        /// Each task pairs an order's shipment info with the shipment and collects per-item errors.
        /// </summary>
        void SetVersendet(List<ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>> info);
        void SetBezahlt(List<ResultTask<BestellungsInfo>> infos);
        void SetStorno(List<ResultTask<Storno>> infos);

        /// <summary>
        /// days is the look-back window for cancellations.
        /// </summary>
        List<Storno> GetStorno(int days);

        /// <summary>
        /// Returns the names of the shipping classes.
        /// </summary>
        List<string> GetVersandklassen();
    }
}
