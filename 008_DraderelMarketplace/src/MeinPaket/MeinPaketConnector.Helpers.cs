/*
 * Helper members of the MeinPaket connector. It keeps a static table that maps German shipping
 * class names to upper-case MeinPaket codes and a list of permitted HTML tag names. Its small
 * steps load the marketplace settings and load and order an article's images. The image steps work
 * on the article in place: LoadImages fills data into the existing image objects, while SortImages
 * swaps the whole list for the one TArtikelBildContent.SortImages returns. Settings loading
 * overwrites the marketplaceSettings field each time it runs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Newtonsoft.Json;
using RestSharp;
using Draderel.Common.Database;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Settings.Access;
using Draderel.Common.Utils;
using Draderel.Common.Settings;
using Draderel.Marketplace.MeinPaket.Xml;
using Draderel.Marketplace.MeinPaket.Xml.Requests;
using Draderel.Marketplace.MeinPaket.Xml.Requests.Upload;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using TArtikelBildContent = Draderel.Wawi.JTL.Table.TArtikelBildContent;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Marketplace.MeinPaket
{
    public partial class MeinPaketConnector : BatchMarketplaceConnector
    {
        /// <summary>
        /// Keys use the default case-sensitive string comparer, so a lookup only matches exact
        /// spelling, such as "Paket" but not "paket". The dictionary is a public static field, so
        /// one instance is shared by every connector.
        /// </summary>
        public static Dictionary<string, string> VersandklassenDic = new Dictionary<string, string>
            {
                {"Paket", "PAKET"},
                {"Sperrgut", "BULK_GOODS"},
                {"Speditionsware", "FORWARDING_AGENCY"},
                {"Büchersendung", "BOOK_RATE"},
                {"Warensendung", "CONSIGNMENT_OF_GOODS"},
                {"Download", "DOWNLOAD"},
                {"E-Mail", "EMAIL"},
                {"Standardbrief D. Post", "LETTER"}
            };

        /// <summary>
        /// Tag names are stored in lowercase, and List.Contains uses ordinal equality, so "B" or
        /// "BR" would not match.
        /// </summary>
        private static readonly List<string> onlyAllowedTags = new List<string> { "b", "br", "p", "ul", "ol", "li", "hr" };

        private bool IsShopInsteadOfTrigger(WawiShop artikelshop)
        {
            // True only when the shop's WawiId equals the ShopInsteadOfTrigger value held by re.
            return artikelshop.WawiId == re.ShopInsteadOfTrigger;
        }

        private void LoadMarketplaceSettings()
        {
            marketplaceSettings = SettingsConnector.LoadSettings(unicorn, Shop.Marketplace);
        }

        /// <summary>
        /// Loads the data of the article's images from the inventory system, each image in its own
        /// guarded call, as SetVako does.
        /// </summary>
        private void LoadImages(Common.Artikel artikel)
        {
            artikel.ArtikelBilder.ForEach(b => ExceptionUtils.DoCatched(() => TArtikelBildContent.LoadImageData(wawi, Shop, b, true, re.RemoveTransparency)));
        }

        private void SortImages(Common.Artikel artikel)
        {
            // The list returned by the call replaces the article's list, so any reference to the
            // earlier list no longer reflects the article.
            artikel.ArtikelBilder = TArtikelBildContent.SortImages(wawi, Shop, re, artikel.ArtikelBilder, artikel);
        }

        public enum ValueType
        {
            Number, Text
        }
    }
}
