/*
 * Maps tMedienDatei rows, the media files attached to an article, and turns them into links on an
 * article for one shop. AddMedienDateien walks the article's media rows in Sort order. A row with
 * a Pfad becomes a URL under the shop's web server, while a row with only a URL uses that URL as
 * it is. In both cases the name comes from TMedienDateiSprache.GetLanguage and reachability comes
 * from ULinkCache or from a checkURL probe that is then cached. Only reachable links whose name
 * and URL are not already present are added to artikel.ArtikelLinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table {
    public sealed class TMedienDatei : WawiTable {
        public enum Columns {
            ID,
            Artikel,
            Pfad,
            URL,
            Kategorie,
            Typ,
            Sort
        }

        public TMedienDatei() : base(typeof(Columns)) {
        }

        public override string TableName => "tMedienDatei";

        public int Artikel {
            get => GetInt32((int) Columns.Artikel);
            set => this[(int) Columns.Artikel] = value;
        }

        public string Pfad {
            get => (string) this[(int) Columns.Pfad];
            set => this[(int) Columns.Pfad] = value;
        }

        public string URL {
            get => (string) this[(int) Columns.URL];
            set => this[(int) Columns.URL] = value;
        }

        public string Kategorie {
            get => (string) this[(int) Columns.Kategorie];
            set => this[(int) Columns.Kategorie] = value;
        }

        public string Typ {
            get => (string) this[(int) Columns.Typ];
            set => this[(int) Columns.Typ] = value;
        }

        /// <summary>
        /// Sort sets the order in which AddMedienDateien adds links.
        /// </summary>
        public short Sort {
            get => GetInt16((int) Columns.Sort);
            set => this[(int) Columns.Sort] = value;
        }

        protected override void RegisterColumns() {
            RegisterColumn((int) Columns.ID, @"kMedienDatei");
            RegisterColumn((int) Columns.Artikel, @"kArtikel");
            RegisterColumn((int) Columns.Pfad, @"cPfad");
            RegisterColumn((int) Columns.URL, @"cURL");
            RegisterColumn((int) Columns.Kategorie, @"cKategorie");
            RegisterColumn((int) Columns.Typ, @"cTyp");
            RegisterColumn((int) Columns.Sort, @"nSort");
        }

        /// <summary>
        /// Changes artikel.ArtikelLinks in place. wawi supplies the media data, and unicorn holds
        /// the link cache and the shop settings. Links are added in Sort order and later duplicates
        /// are dropped, so an earlier media file wins when two files share a name or URL.
        /// </summary>
        public static void AddMedienDateien(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, ArtikelBase artikel) {
            foreach (TMedienDatei tMedienDatei in wawi.Select<TMedienDatei>().Where(Columns.Artikel, artikel.WawiId).OrderBy(Columns.Sort).Execute()) {
                // Pfad is tested first, so a row that has both a Pfad and a URL is handled only as
                // a local file.
                if (tMedienDatei.Pfad != null) {
                    // The file is published only if a tMedienDateiShop row links it to this shop
                    // with Inet equal to y; otherwise the row is skipped.
                    TMedienDateiShop tMedienDateiShop = wawi.Select<TMedienDateiShop>().Where(TMedienDateiShop.Columns.MedienDatei, tMedienDatei.Id).Where(TMedienDateiShop.Columns.Shop, shop.Id).Where(TMedienDateiShop.Columns.Inet, "y").ExecuteFirst();
                    if (tMedienDateiShop != null) {
                        TShop tShop = wawi.Select<TShop>().Where(TShop.Columns.ID, tMedienDateiShop.Shop).ExecuteFirst();
                        if (tShop != null) {
                            StringBuilder stringBuilder = new StringBuilder();
                            stringBuilder.Append(tShop.ServerWeb.Trim());
                            // A slash is added only if it is missing, and then mediafiles and Pfad
                            // follow with no separator between them. For example, ServerWeb 'host
                            // ' and Pfad '/a.pdf' give 'host/mediafiles/a.pdf'.
                            if (!stringBuilder.ToString().EndsWith(@"/"))
                                stringBuilder.Append(@"/");
                            stringBuilder.Append(@"mediafiles");
                            stringBuilder.Append(tMedienDatei.Pfad);
                            // If no name exists in the shop language or the standard language, the
                            // file produces no link.
                            TMedienDateiSprache tMedienDateiSprache = TMedienDateiSprache.GetLanguage(wawi, unicorn, shop, tMedienDatei);
                            if (tMedienDateiSprache != null) {
                                string url = stringBuilder.ToString();
                                bool? online = ULinkCache.IsOnline(unicorn, url);
                                // A null from the cache means the URL was never checked. The live
                                // result is stored, with null saved as false, so later calls skip
                                // the probe.
                                if (!online.HasValue) {
                                    online = HtmlUtils.checkURL(url, true);
                                    ULinkCache.AddUrl(unicorn, url, online.HasValue ? online.GetValueOrDefault() : false);
                                }
                                if (online ?? false) {
                                    ArtikelLink artikelLink = new ArtikelLink {Name = tMedienDateiSprache.Name, Url = url, WawiId = tMedienDatei.Id};
                                    bool isDuplicate = false;
                                    foreach (ArtikelLink existingLink in artikel.ArtikelLinks) {
                                        // A match on the name alone or on the URL alone counts as
                                        // a duplicate, and the loop stops at the first match.
                                        if (existingLink.Name.Equals(artikelLink.Name))
                                            isDuplicate = true;
                                        if (existingLink.Url.Equals(artikelLink.Url))
                                            isDuplicate = true;
                                        if (isDuplicate)
                                            break;
                                    }
                                    if (!isDuplicate)
                                        artikel.ArtikelLinks.Add(artikelLink);
                                }
                            }
                        }
                    }
                } else if (tMedienDatei.URL != null) {
                    TMedienDateiSprache tMedienDateiSprache = TMedienDateiSprache.GetLanguage(wawi, unicorn, shop, tMedienDatei);
                    if (tMedienDateiSprache != null && TextUtils.HasContent(tMedienDatei.URL, false)) {
                        string url = tMedienDatei.URL;
                        bool? online = ULinkCache.IsOnline(unicorn, url);
                        if (!online.HasValue) {
                            online = HtmlUtils.checkURL(url, true);
                            ULinkCache.AddUrl(unicorn, url, online ?? false);
                        }
                        if (online ?? false) {
                            ArtikelLink artikelLink = new ArtikelLink {Name = tMedienDateiSprache.Name, Url = tMedienDatei.URL, WawiId = tMedienDatei.Id};
                            bool isDuplicate = false;
                            foreach (ArtikelLink existingLink in artikel.ArtikelLinks) {
                                if (existingLink.Name.Equals(artikelLink.Name))
                                    isDuplicate = true;
                                if (existingLink.Url.Equals(artikelLink.Url))
                                    isDuplicate = true;
                                if (isDuplicate)
                                    break;
                            }
                            if (!isDuplicate)
                                artikel.ArtikelLinks.Add(artikelLink);
                        }
                    }
                }
            }
        }
    }
}
