/*
 * Reports order statistics over HTTP: Send reports a new order, SendCancelled a cancelled one, and
 * SendError an error message for a marketplace. Each builds a dictionary of named parameters and
 * posts it through HttpUtils.Post, with Serialize turning each value into text. The result is true
 * only when the reply contains "success", and any exception during the post gives false instead of
 * reaching the caller. Send also adds the destination and source country and postcode, the EAN
 * list and the portal id list. Each of those additions goes through ExceptionUtils.DoCatched or a
 * try block that logs a warning.
 */
namespace Draderel.Common
{
    #region Using

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Web;
    using Utils;

    using Draderel.Utils;

    #endregion

    public static class Statistic
    {
        #region Public methods and operators

        /// <summary>
        /// Sends only the marketplace name and message with action "error"; no order data is
        /// involved.
        /// </summary>
        public static bool SendError(string marketplace, string message)
        {
            var parameters = new Dictionary<string, object>
                                  {
                                      { "key", "YOUR_STATISTIC_KEY" },
                                      { "marktplatz", marketplace },
                                      { "message", message },
                                      { "action", "error" }
                                  };
            try
            {
                // The reply is only searched for the substring "success"; an exception from the
                // post or from this check is swallowed below and reported as false.
                return HttpUtils.Post("http://stats.example/bestellung.php", parameters, Serialize).Contains("success");
            }
            catch
            {
                return false;
            }
        }

        public static bool Send(Draderel.Common.Interface.Bestellung bestellung, string licence, Common.Interface.Land haendlerLand, string haendlerPlz, Common.Database.DatabaseConnector unicorn, Common.Database.Unicorn.UShop ushop)
        {
            // Orders from the Default, Dummy and Shipcloud marketplaces are not posted but still
            // return true, so callers see them as reported.
            if(bestellung.Shop.Marketplace == Interface.Marketplaces.Default || bestellung.Shop.Marketplace == Interface.Marketplaces.Dummy || bestellung.Shop.Marketplace == Interface.Marketplaces.Shipcloud)
                return true;
            
            // The date falls back to the current time when Bestelldatum is null. The total is
            // formatted with two decimals and any comma is turned into a dot, e.g. 12.5 under a
            // comma culture gives "12.50".
            var parameters = new Dictionary<string, object>
                                 {
                                     { "key", "YOUR_STATISTIC_KEY" },
                                     { "marktplatz", bestellung.Shop.Marketplace.ToString() },
                                     { "datum", (bestellung.Bestelldatum ?? DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss") },
                                     { "wert", string.Format("{0:0.00}", bestellung.Gesamtkosten).Replace(',', '.') },
                                     { "orderid", bestellung.ShopId },
                                     { "licencekey", licence },
                                     { "action", "add" }
                                 };
            
            try
            {
                // The destination comes from the delivery address when it has a country, otherwise
                // from the customer address. If the delivery address has no postcode, the
                // customer's postcode is sent alongside the delivery country.
                if(bestellung.Lieferanschrift != null && bestellung.Lieferanschrift.Adresse != null && bestellung.Lieferanschrift.Adresse.Land != null)
                {
                    ExceptionUtils.DoCatched(() => { parameters.Add("nachland", bestellung.Lieferanschrift.Adresse.Land.Iso3); }, false, Common.Logging.Log.LogLevel.Warning);
                    if(bestellung.Lieferanschrift.Adresse.PLZ != null && bestellung.Lieferanschrift.Adresse.PLZ.HasContent(false))
                    {
                        ExceptionUtils.DoCatched(() => { parameters.Add("nachplz", bestellung.Lieferanschrift.Adresse.PLZ.ExtractDigitsToString().Cut(8)); }, false, Common.Logging.Log.LogLevel.Warning);
                    }
                    else
                    {
                        // Kunde and its address are not null-checked on this path; any exception
                        // from the lambda is left to DoCatched.
                        ExceptionUtils.DoCatched(() => { parameters.Add("nachplz", bestellung.Kunde.Adresse.PLZ.ExtractDigitsToString().Cut(8)); }, false, Common.Logging.Log.LogLevel.Warning);
                    }
                }
                else if(bestellung.Kunde != null && bestellung.Kunde.Adresse != null && bestellung.Kunde.Adresse.Land != null)
                {
                    ExceptionUtils.DoCatched(() => { parameters.Add("nachland", bestellung.Kunde.Adresse.Land.Iso3); }, false, Common.Logging.Log.LogLevel.Warning);
                    ExceptionUtils.DoCatched(() => { parameters.Add("nachplz", bestellung.Kunde.Adresse.PLZ.ExtractDigitsToString().Cut(8)); }, false, Common.Logging.Log.LogLevel.Warning);
                }
            }
            catch(Exception ex)
            {
                Common.Logging.Log.Warning(ex);
            }

            // The merchant's origin is added whatever happened to the destination; a null
            // haendlerLand throws inside this lambda rather than here.
            ExceptionUtils.DoCatched(() => { parameters.Add("vonland", haendlerLand.Iso3); }, false, Common.Logging.Log.LogLevel.Warning);
            if(haendlerPlz.HasContent())
            {
                ExceptionUtils.DoCatched(() => { parameters.Add("vonplz", haendlerPlz.ExtractDigitsToString().Cut(8)); }, false, Common.Logging.Log.LogLevel.Warning);
            }

            try
            {
                if(bestellung.Artikel != null)
                {
                    var eans = string.Empty;
                    var produktgruppen = string.Empty;

                    // EANs and portal ids are gathered as comma-separated lists; the separator is
                    // added only once the list has content, so "a" then "b" gives "a,b". Each
                    // article has its own try blocks, so one failing article is logged and the
                    // loop goes on.
                    foreach(var artikel in bestellung.Artikel)
                    {
                        try
                        {
                            if(artikel.Ean.HasContent())
                            {
                                eans += string.Format("{0}{1}", eans.HasContent() ? "," : string.Empty, artikel.Ean);
                            }
                        }
                        catch(Exception ex)
                        {
                            Common.Logging.Log.Warning(ex);
                        }

                        try
                        {
                            // Lookups run only when both the database connector and the shop are
                            // given. They try WawiId (only when above 0), then ShopId, then EAN
                            // (first match taken), then article number. Each lookup first checks
                            // again that PortalId still has no content, and a hit is stored in
                            // PortalFallbackId.
                            if(unicorn != null && ushop != null)
                            {
                                if(!artikel.PortalId.HasContent() && artikel.WawiId > 0)
                                {
                                    var uArtikel = Common.Database.Unicorn.UArtikel.GetFromWawiId(unicorn, ushop, artikel);
                                    if(uArtikel != null)
                                    {
                                        artikel.PortalFallbackId = uArtikel.PortalId;
                                    }
                                }
                                if(!artikel.PortalId.HasContent() && artikel.ShopId.HasContent(false))
                                {
                                    var uArtikel = Common.Database.Unicorn.UArtikel.GetFromShopId(unicorn, ushop, artikel);
                                    if(uArtikel != null)
                                    {
                                        artikel.PortalFallbackId = uArtikel.PortalId;
                                    }
                                }
                                if(!artikel.PortalId.HasContent() && artikel.Ean.HasContent(false))
                                {
                                    var uArtikel = Common.Database.Unicorn.UArtikel.GetFromEan(unicorn, ushop, artikel);
                                    if(uArtikel != null && uArtikel.Count > 0)
                                    {
                                        artikel.PortalFallbackId = uArtikel[0].PortalId;
                                    }
                                }
                                if(!artikel.PortalId.HasContent() && artikel.ArtikelNummer.HasContent(false))
                                {
                                    var uArtikel = Common.Database.Unicorn.UArtikel.GetFromArtNr(unicorn, ushop, artikel);
                                    if(uArtikel != null)
                                    {
                                        artikel.PortalFallbackId = uArtikel.PortalId;
                                    }
                                }
                            }

                            // Only articles whose PortalId has content go into the produktgruppe
                            // list.
                            if(artikel.PortalId.HasContent())
                            {
                                produktgruppen += string.Format("{0}{1}", produktgruppen.HasContent() ? "," : string.Empty, artikel.PortalId);
                            }
                        }
                        catch(Exception ex)
                        {
                            Common.Logging.Log.Warning(ex);
                        }
                    }
                    // The lists are added only when non-empty, so an order without EANs or portal
                    // ids sends neither parameter.
                    if(eans.HasContent())
                    {
                        ExceptionUtils.DoCatched(() => { parameters.Add("ean", eans); }, false, Common.Logging.Log.LogLevel.Warning);
                    }
                    if(produktgruppen.HasContent())
                    {
                        ExceptionUtils.DoCatched(() => { parameters.Add("produktgruppe", produktgruppen); }, false, Common.Logging.Log.LogLevel.Warning);
                    }
                }
            }
            catch(Exception ex)
            {
                Common.Logging.Log.Warning(ex);
            }

            try
            {
                // The same "success" check and swallowing of exceptions as in SendError.
                return HttpUtils.Post("http://stats.example/bestellung.php", parameters, Serialize).Contains("success");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the same order fields as Send with action "delete", but without the marketplace
        /// skip, location data or article lists.
        /// </summary>
        public static bool SendCancelled(Draderel.Common.Interface.Bestellung bestellung, string licence)
        {
            var parameters = new Dictionary<string, object>
                                 {
                                     { "key", "YOUR_STATISTIC_KEY" }, 
                                     { "marktplatz", bestellung.Shop.Marketplace.ToString() }, 
                                     { "datum", (bestellung.Bestelldatum ?? DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss") }, 
                                     { "wert", string.Format("{0:0.00}", bestellung.Gesamtkosten).Replace(',', '.') }, 
                                     { "orderid", bestellung.ShopId }, 
                                     { "licencekey", licence }, 
                                     { "action", "delete" }
                                 };
            try
            {
                return HttpUtils.Post("http://stats.example/bestellung.php", parameters, Serialize).Contains("success");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Converts one parameter value to its posted text; null stays null.
        /// </summary>
        public static string Serialize(object value)
        {
            if(value == null)
                return null;

            // Strings have control characters stripped, are URL-encoded with the system's default
            // encoding, and then pass through FixEncode.
            if(value is string)
                return HtmlUtils.FixEncode(HttpUtility.UrlEncode(HtmlUtils.StripControlCharacters((string)value), Encoding.Default));

            // Booleans become "1" or "0".
            if(value is bool)
                return (bool)value ? "1" : "0";

            if(value is DateTime)
                return string.Format("{0:yyyy-MM-dd HH:mm:ss}", value);

            // Floating and decimal values get two decimals with a dot separator, e.g. 3.456 gives
            // "3.46".
            if(value is float)
                return string.Format("{0:0.00}", value).Replace(',', '.');

            if(value is double)
                return string.Format("{0:0.00}", value).Replace(',', '.');

            if(value is decimal)
                return string.Format("{0:0.00}", value).Replace(',', '.');

            // Enums are sent as their numeric value, e.g. a member with value 2 gives "2", not its
            // name.
            if(value.GetType().IsEnum && value.GetType().IsEnum)
                return Convert.ToInt64(value, Thread.CurrentThread.CurrentCulture).ToString();

            // Any other type falls back to its own ToString.
            return value.ToString();
        }

        #endregion
    }
}
