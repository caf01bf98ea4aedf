/*
 * Builds quarterly licence orders from a MySQL billing database, reached through a connection
 * string that OnCreate builds from stored shop settings and the four-argument ValidateCredentials
 * overwrites. Reading Bestellungen first loads a payment method per customer from tZahlart, then
 * walks every rechnungsdaten row. For each row it picks tax, prices and discount, asks UBestellung
 * whether orders for the current, previous and pre-previous quarter exist, and adds setup, licence
 * and add-on lines, the add-ons coming from tLicence. GetFirstPrice prorates a monthly price from
 * a start day and CalcBrutto adds tax. A row that throws is logged and skipped, and a row yielding
 * no lines is not returned.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Draderel.Common;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Marketplace.DraderelShop
{
    using Enums = Draderel.Common.Enums;

    /// <summary>
    /// The connectionString field is the state shared by OnCreate, the four-argument
    /// ValidateCredentials and the Bestellungen getter. OnCreate, or a validation call, therefore
    /// has to run before Bestellungen is read, because until one of them runs the field is null.
    /// Every query the class sends is a select, and each call opens and closes its own connections,
    /// so no connection outlives a single member call.
    /// </summary>
    public class DraderelConnector : MarketplaceConnector
    {
        /// <summary>
        /// Holds a MySQL connection string with SERVER, DATABASE, UID and PASSWORD keys. OnCreate
        /// writes it, the four-argument ValidateCredentials writes it again, and Bestellungen reads
        /// it for each of its connections. Whichever writer ran last decides which database the
        /// next read of Bestellungen queries, so a validation call made after OnCreate redirects
        /// later imports to the validated server.
        /// </summary>
        private string connectionString;

        /// <summary>
        /// Maps a discount code, as read from the cRabattcode column, to a factor that multiplies
        /// the net monthly licence price. The default Dictionary comparer matches keys exactly and
        /// case-sensitively, so a code that differs in case or carries surrounding blanks finds no
        /// entry and leaves the price as it is. The single entry halves the price: a net 19.99
        /// becomes 9.995 before tax. The setup price and the add-on prices are not multiplied by
        /// it.
        /// </summary>
        private readonly Dictionary<string, decimal> rabattCodes = new Dictionary<string, decimal>()
        {
            {"9fks2gzv86fe", 0.5M }
        };

        /// <summary>
        /// The connector is registered under the name "Draderel" with the feature flags
        /// KeinAbgleich, ImportAktiv and ImportInaktiv.
        /// </summary>
        public DraderelConnector(Common.Database.Unicorn.UShop shop) : base(shop, "Draderel", Enums.Features.KeinAbgleich | Enums.Features.ImportAktiv | Enums.Features.ImportInaktiv)
        {
            // The inherited list is emptied first so that only the two methods added next are
            // advertised. Bestellungen does not consult this list, so an order can still carry
            // another Zahlungsart if tZahlart names one.
            SupportedZahlungsarten.Clear();
            SupportedZahlungsarten.Add(Zahlungsart.Kreditkarte);
            SupportedZahlungsarten.Add(Zahlungsart.Rechnung);
        }

        /// <summary>
        /// Prepares the connector for reading. base.OnCreate runs first. Then the settings stored
        /// for this Shop are loaded through the unicorn handle, converted to the Draderel access
        /// type, and their Server, Database, Username and Password are written into
        /// connectionString for later calls to Bestellungen.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            // The stored shop settings are converted to the Draderel types before use.
            var setting = Common.Database.Unicorn.SettingsConnector.LoadSettings(unicorn, Shop).To<Common.Settings.Shops.DraderelShopSettings>().Access.To<Common.Settings.Access.DraderelAccess>();
            // The four values are inserted as stored, in the order server, database, user and
            // password. For example, the values db, shop, u and p give
            // SERVER=db;DATABASE=shop;UID=u;PASSWORD=p;. This replaces any string left by an
            // earlier ValidateCredentials call.
            connectionString = string.Format("SERVER={0};DATABASE={1};UID={2};PASSWORD={3};", setting.Server, setting.Database, setting.Username, setting.Password);
        }

        /// <summary>
        /// The result is recomputed on every read. Each access opens one connection for tZahlart,
        /// one for rechnungsdaten and one more per billing row for tLicence, and builds new order
        /// objects. The result depends on the clock through DateTime.Now and on which orders
        /// UBestellung already finds, so two reads can differ. A caller that reads it twice in one
        /// run may therefore get different lines.
        /// </summary>
        public override List<Common.Interface.Bestellung> Bestellungen
        {
            get
            {
                // The first pass reads all of tZahlart into a cache keyed by customer number
                // before the main query starts. The payment method of each billing row can then be
                // looked up in memory instead of through a nested query.
                var con = new MySqlConnection(connectionString);
                var cmd = con.CreateCommand();
                // Only the kKdNr and cZahlart columns of each row are used. Any other columns the
                // table has are fetched but ignored.
                cmd.CommandText = "select * from tZahlart";
                con.Open();
                var reader = cmd.ExecuteReader();
                // Maps each customer number to its payment method. Filling it is not inside any
                // try block. A non-numeric kKdNr or an unknown cZahlart name therefore throws out
                // of the whole getter and ends the import, rather than costing only one order.
                var cache = new Dictionary<int, Zahlungsart>();
                while(reader.Read())
                {
                    // kKdNr is read as text and converted to an integer. The text 00042 becomes
                    // 42, so spellings with and without leading zeros share one cache entry and
                    // are found by the same lookup later.
                    var kdnr = Convert.ToInt32(reader.GetString("kKdNr"));
                    // When tZahlart holds several rows for one customer, the first row the reader
                    // returns wins and the later ones are ignored. The query has no ORDER BY, so
                    // the server decides which row comes first.
                    if (!cache.ContainsKey(kdnr))
                    {
                        // Enum.Parse matches cZahlart against the Zahlungsart member names,
                        // case-sensitively with this overload. It also accepts a numeric string
                        // such as 1, which yields the member with that value. A name that matches
                        // no member throws ArgumentException.
                        var zahlungsart = (Zahlungsart)Enum.Parse(typeof(Zahlungsart), reader.GetString("cZahlart"));
                        cache.Add(kdnr, zahlungsart);
                    }
                }
                // Closing the connection also ends its reader. The values already copied into the
                // cache stay usable for the rest of the getter.
                con.Close();

                // The main billing query runs on its own connection, and its reader stays open for
                // the whole loop. The per-row licence lookups therefore need yet another
                // connection, con3, because a MySQL connection can carry only one open data reader
                // at a time.
                var con2 = new MySqlConnection(connectionString);
                var cmd2 = con2.CreateCommand();
                // Each row becomes at most one order. The columns named in the Bestellung
                // initializer and in the price and date reads below must exist. A read of a
                // missing column throws inside the per-row try, so only that row is lost.
                cmd2.CommandText = "select * from rechnungsdaten";
                con2.Open();
                var reader2 = cmd2.ExecuteReader();
                // Collects only the orders that received at least one line. The test for this is
                // made at the end of each row.
                var retval = new List<Bestellung>();

                // All period boundaries below come from this single clock reading. Every row of
                // one call is therefore billed against the same quarter, even if the loop runs
                // past midnight or past the end of a quarter.
                var now = DateTime.Now;
                // AddMonths keeps the day where it can and clamps it otherwise: from day 31 of
                // month 5, three months back lands on the last day of month 2. Only Month and Year
                // of these shifted values are used, so the clamping never changes which quarter
                // they fall into.
                var vormonate = now.AddMonths(-3);
                var vorvormonate = now.AddMonths(-6);
                // Maps months to quarter numbers 1 to 4 by integer division. Month 1 gives 0/3+1 =
                // 1, month 5 gives 4/3+1 = 2, and month 12 gives 11/3+1 = 4. Every month of one
                // quarter yields the same number.
                var quartal = (now.Month - 1) / 3 + 1;
                // Because vormonate lies three months back, this is always the quarter before the
                // current one. In month 2, vormonate is month 11 of the previous year, so
                // vormonatequartal is 4. The matching year is taken from vormonate later, not from
                // now.
                var vormonatequartal = (vormonate.Month - 1) / 3 + 1;
                // Six months back gives the quarter two before the current one. In month 2 that is
                // month 8 of the previous year, quarter 3. The value feeds only the id shopId3.
                var vorvormonatequartal = (vorvormonate.Month - 1) / 3 + 1;

                // The first month of a quarter is (quartal - 1) * 3 + 1, so quarter 3 starts with
                // month 7. The result is midnight of that day, with no time part. Start dates
                // compared against it with >= and < therefore switch exactly at the start of the
                // day.
                var firstDayOfQuartal = new DateTime(now.Year, (quartal - 1) * 3 + 1, 1);
                // Uses vormonate.Year, so during quarter 1 the previous quarter starts on the
                // first of month 10 of the previous year rather than of the current one.
                var firstDayOfVormonatequartal = new DateTime(vormonate.Year, (vormonatequartal - 1) * 3 + 1, 1);
                var firstDayOfVorvormonatequartal = new DateTime(vorvormonate.Year, (vorvormonatequartal - 1) * 3 + 1, 1);

                // Three months forward from the first day, minus one day, gives the quarter's last
                // day at midnight. For quarter 2 that is day 30 of month 6, and for quarter 4 day
                // 31 of month 12.
                var lastDayOfQuartal = firstDayOfQuartal.AddMonths(3).AddDays(-1);
                // The same month offsets, applied to firstDayOfVormonatequartal, give the matching
                // month boundaries of the previous quarter.
                var lastDayOfVormonatequartal = firstDayOfVormonatequartal.AddMonths(3).AddDays(-1);

                // This is the last day of the quarter's first month. For quarter 3 the quarter
                // starts in month 7; one month later is the first of month 8, and one day before
                // that is day 31 of month 7.
                var lastDayOfMonat = firstDayOfQuartal.AddMonths(1).AddDays(-1);
                var lastDayOfVormonat = firstDayOfVormonatequartal.AddMonths(1).AddDays(-1);

                // This is the start of the quarter's second month. Together with
                // firstDayOfThirdMonat it splits the quarter into the three ranges that the
                // licence and add-on branches test.
                var firstDayOfSecondMonat = firstDayOfQuartal.AddMonths(1);
                var firstDayOfVormonatSecondMonat = firstDayOfVormonatequartal.AddMonths(1);

                // This is the last day of the second month. In quarter 1 that month is month 2, so
                // the value is day 29 in a leap year and day 28 otherwise. The difference reaches
                // the Hinweis text of the second-month line.
                var lastDayOfSecondMonat = firstDayOfSecondMonat.AddMonths(1).AddDays(-1);
                var lastDayOfVormonatSecondMonat = firstDayOfVormonatSecondMonat.AddMonths(1).AddDays(-1);

                // This is the start of the third month. A start date from here up to
                // lastDayOfQuartal is billed only for its prorated remainder, with no whole-month
                // line after it.
                var firstDayOfThirdMonat = firstDayOfQuartal.AddMonths(2);
                var firstDayOfVormonatThirdMonat = firstDayOfVormonatequartal.AddMonths(2);

                var count = 0;
                // Each pass builds one order from one billing row. The try directly inside lets a
                // failing row be logged and skipped while the loop continues with the next row.
                while (reader2.Read())
                {
                    try
                    {
                        count++;

                        // Kept as text so that the customer number enters the ShopIds exactly as
                        // stored, leading zeros included. The payment cache, by contrast, is keyed
                        // by its integer value.
                        var id = reader2.GetString("kKdNr");

                        // The ShopId is Q, the quarter number, a hyphen, the four-digit year, an
                        // underscore and the customer number. Customer 123 in quarter 3 gives Q3-,
                        // then the year, then _123. The fourth placeholder receives an empty
                        // string and adds nothing. This current-quarter id is stored on the order
                        // and is also what the vorm lookup searches for.
                        var shopId = string.Format("Q{0}-{1}_{2}{3}", quartal, now.ToString("yyyy"), id, "");
                        // The ids for the previous and the pre-previous quarter are built the same
                        // way, with the year of the shifted date, so in quarter 1 shopId2 names
                        // quarter 4 of the previous year. They are used only to ask UBestellung
                        // whether such orders already exist.
                        var shopId2 = string.Format("Q{0}-{1}_{2}{3}", vormonatequartal, vormonate.ToString("yyyy"), id, "");
                        var shopId3 = string.Format("Q{0}-{1}_{2}{3}", vorvormonatequartal, vorvormonate.ToString("yyyy"), id, "");

                        // Payment comes from the tZahlart cache when the customer is there.
                        // Otherwise it is Kreditkarte if the upper-cased IBAN contains CH
                        // anywhere, and Rechnung if not. IBAN and BIC are upper-cased with spaces
                        // and hyphens removed, so de12 3456-78 becomes DE12345678. Debitorennummer
                        // puts a 1 in front of the customer number before converting, so 123 gives
                        // 1123. A number of ten or more digits overflows Int32 and drops the row
                        // through the outer catch. Geschlecht is Männlich only for an exact M; m
                        // or an empty value give Weiblich.
                        var bestellung = new Bestellung()
                        {
                            //------------------------------------------------------
                            //Marketplace Datenfelder--------------------------------
                            //------------------------------------------------------
                            Shop = Shop.Convert(),
                            ShopId = shopId,
                            Versandkosten = 0,
                            Lieferdatum = now,
                            Zahlungsart = cache.ContainsKey(Convert.ToInt32(reader2.GetString("kKdNr"))) ? cache[Convert.ToInt32(reader2.GetString("kKdNr"))] : (reader2.GetString("cIBAN").ToUpper().Contains("CH") ? Zahlungsart.Kreditkarte : Zahlungsart.Rechnung),
                            ZahlungsartIstLastschrift = true,
                            ZahlungDaten = new ZahlungDaten()
                            {
                                Bank = reader2.GetString("cBank"),
                                Inhaber = reader2.GetString("cKontoinhaber"),
                                IBAN = reader2.GetString("cIBAN").ToUpper().Replace(" ", "").Replace("-", "").Trim(),
                                BIC = reader2.GetString("cBIC").ToUpper().Replace(" ", "").Replace("-", "").Trim()
                            },
                            Waehrung = Waehrung.EURO,
                            BestellStatus = Enums.Status.Versandfertig,
                            Bezahlt = false,
                            Händlerbemerkung = string.Format("Lizenzkey: {0}", reader2.GetString("cLicenceKey")),
                            Bestelldatum = now,
                            IsDownload = true,
                            //------------------------------------------------------
                            //Kundendaten--------------------------------------------
                            //------------------------------------------------------
                            Kunde = new Kunde()
                            {
                                Kundennummer = string.Format("KD{0}", reader2.GetString("kKdNr")),
                                Debitorennummer = Convert.ToInt32(string.Format("1{0}", reader2.GetString("kKdNr"))),
                                Geschlecht = reader2.GetString("cGeschlecht").Equals("M") ? Enums.Geschlecht.Männlich : Enums.Geschlecht.Weiblich,
                                Anrede = string.Empty,
                                Titel = reader2.GetString("cTitel"),
                                Vorname = reader2.GetString("cVorname"),
                                Nachname = reader2.GetString("cNachname"),
                                Firma = reader2.GetString("cFirma"),
                                Adresse = new Adresse()
                                {
                                    Straße = reader2.GetString("cStrasse"),
                                    Hausnummer = reader2.GetString("cHausnummer"),
                                    Anmerkung = reader2.GetString("cAdresszusatz"),
                                    PLZ = reader2.GetString("cPLZ"),
                                    Ort = reader2.GetString("cOrt"),
                                    Land = Land.GetLand(reader2.GetString("cLand"))
                                },
                                Email = reader2.GetString("cEMail"),
                                UStId = TextUtils.HasContent(reader2.GetString("cUStId")) ? TextUtils.ExceptBlanks(reader2.GetString("cUStId")) : string.Empty
                            },
                            //------------------------------------------------------
                            //Lieferadresse------------------------------------------
                            //------------------------------------------------------
                            Lieferanschrift = new Anschrift()
                            {
                                Geschlecht = reader2.GetString("cGeschlecht").Equals("M") ? Enums.Geschlecht.Männlich : Enums.Geschlecht.Weiblich,
                                Titel = reader2.GetString("cTitel"),
                                Vorname = reader2.GetString("cVorname"),
                                Nachname = reader2.GetString("cNachname"),
                                Firma = reader2.GetString("cFirma"),
                                Adresse = new Adresse()
                                {
                                    Straße = reader2.GetString("cStrasse"),
                                    Hausnummer = reader2.GetString("cHausnummer"),
                                    Anmerkung = reader2.GetString("cAdresszusatz"),
                                    PLZ = reader2.GetString("cPLZ"),
                                    Ort = reader2.GetString("cOrt"),
                                    Land = Land.GetLand(reader2.GetString("cLand"))
                                }
                            }
                        };

                        // Invoice contact data is optional. Any failure inside this block is
                        // logged as a warning, and the order is still built, without a
                        // Rechnungsanschrift.
                        try
                        {
                            string ansprechpartnerRechnung = string.Empty;
                            string eMailRechnung = string.Empty;
                            // Each column is read inside a lambda passed to TryUtils.DoCatched
                            // that assigns the captured local. If the read throws inside the
                            // lambda, the assignment does not happen and the local stays empty. A
                            // null result is turned into an empty string by the ?? operator, so
                            // the HasContent tests below never see null.
                            TryUtils.DoCatched(() => { ansprechpartnerRechnung = reader2.GetString("cAnsprechpartnerRechnung") ?? string.Empty; });
                            TryUtils.DoCatched(() => { eMailRechnung = reader2.GetString("cEMailRechnung") ?? string.Empty; });

                            // A Rechnungsanschrift is created only when at least one of the two
                            // values has content. If both are empty, the property keeps whatever
                            // value Bestellung gives it by default.
                            if (ansprechpartnerRechnung.HasContent() || eMailRechnung.HasContent())
                            {
                                bestellung.Rechnungsanschrift = new Anschrift();
                                if (eMailRechnung.HasContent())
                                {
                                    bestellung.Rechnungsanschrift.Email = eMailRechnung;
                                }
                                if (ansprechpartnerRechnung.HasContent())
                                {
                                    // The value is trimmed, the listed salutation strings are
                                    // removed wherever they occur, and the remainder goes to
                                    // TextUtils.SplitName. Herr Max Muster becomes " Max Muster"
                                    // after the first removal, because trimming happens before the
                                    // removals. The result is then indexed by the keys firstName
                                    // and lastName.
                                    var cuttedName = TextUtils.SplitName(ansprechpartnerRechnung.Trim().Replace("Herr", "").Replace("Frau", "").Replace("Firma", "").Replace("Hr.", "").Replace("Hr", "").Replace("Fr.", "").Replace("Fr", "").Replace("Mr", "").Replace("Mr.", "").Replace("Ms", "").Replace("Ms.", ""));
                                    bestellung.Rechnungsanschrift.Vorname = cuttedName["firstName"];
                                    bestellung.Rechnungsanschrift.Nachname = cuttedName["lastName"];
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // The exception is logged, not rethrown, so a faulty invoice contact
                            // never costs the whole order, which continues with the checks that
                            // follow.
                            Log.Warning(e);
                        }

                        // Rows carrying this one fixed e-mail address are skipped before any tax,
                        // price or licence work, and no order is produced for them. The comparison
                        // is exact and case-sensitive. The invoice contact read above has already
                        // been built at this point and is discarded with the order.
                        if (bestellung.Kunde.Email.Equals("info@vendor.example")) continue;

                        //------------------------------------------------------
                        //Steuer der Bestellung----------------------------------
                        //------------------------------------------------------
                        var steuer = Steuer.MwSt19;
                        // Delivery to DE keeps MwSt19. Delivery to another EU country drops the
                        // tax only when the customer's UStId has content. Delivery outside the EU
                        // drops it in every case. An EU customer outside DE without a UStId is
                        // therefore taxed like a domestic one, while a non-EU customer pays no tax
                        // with or without a UStId.
                        if (bestellung.Lieferanschrift.Adresse.Land != Land.DE)
                        {
                            if (bestellung.Lieferanschrift.Adresse.Land.Eu)
                            {
                                if (TextUtils.HasContent(bestellung.Kunde.UStId))
                                {
                                    steuer = Steuer.NoMwSt;
                                }
                            }
                            else
                            {
                                steuer = Steuer.NoMwSt;
                            }
                        }

                        // cMarketplace decides between the single and the multi licence. Only the
                        // exact values All and Alle select the multi variant; every other value,
                        // including an empty one, selects the single variant.
                        var art = reader2.GetString("cMarketplace");
                        var rabattcode = string.Empty;
                        // cRabattcode is optional. If reading it throws, the empty catch leaves
                        // rabattcode empty and no discount applies, while the row itself continues
                        // normally.
                        try
                        {
                            rabattcode = reader2.GetString("cRabattcode");
                        }
                        catch { }
                        DateTime globalstartdate;
                        // If dMarketplaceStart is not a valid date, the start falls back to four
                        // months ago. That is always before the current quarter's first day, so a
                        // full quarter is billed. An exception while reading the column, however,
                        // is not caught here: it reaches the per-row catch and drops the order.
                        if (!DateTime.TryParse(reader2.GetString("dMarketplaceStart"), out globalstartdate)) globalstartdate = now.AddMonths(-4);
                        DateTime globalstartdate2;
                        // dFullStart gets the same four-month fallback. It is kept separately in
                        // globalstartdate2 because each add-on's start is later raised to it,
                        // while the licence itself starts at the later of the two dates.
                        if (!DateTime.TryParse(reader2.GetString("dFullStart"), out globalstartdate2)) globalstartdate2 = now.AddMonths(-4);
                        // The licence is billed from whichever date is later. For example,
                        // dMarketplaceStart in month 8 and dFullStart in month 9 give a licence
                        // start in month 9, and the date in month 8 plays no further part.
                        if (globalstartdate2 > globalstartdate) globalstartdate = globalstartdate2;

                        DateTime splitdate;
                        // splitdate is parsed from a fixed text with the current culture's rules.
                        // It sets the earliest date a prorated first-month period may begin, and
                        // it is used both in that line's Hinweis text and in its GetFirstPrice
                        // call.
                        DateTime.TryParse("2015-07-15", out splitdate);

                        // The article number, title and default net price follow the same All/Alle
                        // test: multi gives 49.99 and single gives 19.99. The add-on blocks later
                        // reassign these three variables, so every licence line has to be built
                        // before the tLicence loop starts.
                        var artikelnummer = (art.Equals("All") || art.Equals("Alle")) ? "87351291" : "87351290";
                        var titel = (art.Equals("All") || art.Equals("Alle")) ? "unicorn 2 Lizenz: Multi Marketplace" : "unicorn 2 Lizenz: Single Marketplace";
                        var preis = (art.Equals("All") || art.Equals("Alle")) ? 49.99M : 19.99M;
                        // preis1 is the net setup price and is read from fPreisMulti for both
                        // licence kinds. decimal.TryParse sets its out value to 0 when the text
                        // does not parse, so an empty or non-numeric fPreisMulti yields 0. The
                        // 49.99 in the catch applies only when reading the column throws.
                        var preis1 = 49.99M;
                        try
                        {
                            decimal.TryParse(reader2.GetString("fPreisMulti"), out preis1);
                        }
                        catch (Exception)
                        {
                            // This branch is reached only when GetString itself throws, for
                            // example because the column is missing. A value that is present but
                            // not numeric never gets here.
                            preis1 = 49.99M;
                        }
                        try
                        {
                            // The monthly net price comes from fPreisMulti or fPreisSingle to
                            // match the licence kind. As with preis1, unparsable text gives 0. A
                            // read that throws logs a warning and restores the default chosen
                            // above.
                            if ((art.Equals("All") || art.Equals("Alle")) ) decimal.TryParse(reader2.GetString("fPreisMulti"), out preis);
                            else decimal.TryParse(reader2.GetString("fPreisSingle"), out preis);
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                            preis = (art.Equals("All") || art.Equals("Alle")) ? 49.99M : 19.99M;
                        }
                        // The discount applies after the price has been read, and only to preis.
                        // With the code from the table and a single price of 19.99, preis becomes
                        // 9.995, and every licence line below uses that value.
                        if (rabattcode.HasContent() && rabattCodes != null && rabattCodes.ContainsKey(rabattcode))
                        {
                            preis *= rabattCodes[rabattcode];
                        }

                        //------------------------------------------------------
                        //Artikelliste-------------------------------------------
                        //------------------------------------------------------
                        var artikelToInsert = new List<Artikel>();
                        // Lines are collected in three lists, one each for setup, licence and
                        // add-ons. The lists are appended in that order at the end, so a setup
                        // line, when there is one, comes first in the order.
                        var artikelMonat = new List<Artikel>();
                        // This list collects the add-on lines from every tLicence row of the
                        // customer, across all seven add-on kinds.
                        var artikelMonat2 = new List<Artikel>();

                        // Each lookup asks the order store for an existing order with the given
                        // quarter id, and only whether the result is null matters. A new
                        // Bestellung that carries just the ShopId serves as the search key. All
                        // three results feed the setup decision below.
                        var vorm = Common.Database.Unicorn.UBestellung.GetByShopId(unicorn, Shop, new Bestellung() { ShopId = shopId }) != null;
                        var vorm2 = Common.Database.Unicorn.UBestellung.GetByShopId(unicorn, Shop, new Bestellung() { ShopId = shopId2 }) != null;
                        var vorm3 = Common.Database.Unicorn.UBestellung.GetByShopId(unicorn, Shop, new Bestellung() { ShopId = shopId3 }) != null;

                        // A licence that began before the current quarter is billed for the whole
                        // quarter. It gets one line covering the quarter's date range, with Menge
                        // 3, unit price preis and total 3 × preis, both after tax. With a single
                        // price of 19.99 and a Satz of 19, that is 23.7881 per unit and 71.3643 in
                        // total.
                        if (globalstartdate < firstDayOfQuartal || (vorm2 && (globalstartdate >= firstDayOfVormonatequartal && globalstartdate < firstDayOfQuartal)))
                        {
                            // Hinweis shows the quarter's range in dd.MM.yyyy form with literal
                            // dots. For quarter 3 it runs from the first of month 7 to day 30 of
                            // month 9.
                            artikelMonat.Add(new Artikel()
                            {
                                ShopId = artikelnummer,
                                ArtikelNummer = artikelnummer,
                                Name = titel,
                                Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                Menge = 3,
                                Preis = CalcBrutto(preis, steuer),
                                GesamtPreis = CalcBrutto(preis * 3, steuer),
                                MwSt = steuer
                            });
                        }
                        else
                        {
                            // This branch is reached when the licence starts on or after the
                            // current quarter's first day. The setup fee is charged only if no
                            // order exists under any of the three quarter ids. A customer whose
                            // licence began earlier takes the full-quarter branch above and gets
                            // no setup line there.
                            if (!vorm && !vorm2 && !vorm3)
                            {
                                var rabatt = 0;
                                // kRabattprozent is parsed as an integer step; unparsable text
                                // leaves 0. Rabatt becomes the step times 50, so step 1 gives 50
                                // and step 2 gives 100.
                                int.TryParse(reader2.GetString("kRabattprozent"), out rabatt);
                                // Preis shows the full gross setup price, while GesamtPreis
                                // depends on the step: 0 charges preis1, 1 charges half of it, and
                                // any other value charges nothing. With preis1 at 49.99 and a Satz
                                // of 19, step 0 totals 59.4881 and step 1 totals 29.74405.
                                artikelToInsert.Add(new Artikel()
                                {
                                    ShopId = "87351289",
                                    ArtikelNummer = "87351289",
                                    Name = "unicorn 2 Lizenzeinrichtung",
                                    Hinweis = "einmalig",
                                    Menge = 1,
                                    Rabatt = rabatt * 50,
                                    Preis = CalcBrutto(preis1, steuer),
                                    GesamtPreis = CalcBrutto(rabatt == 1 ? preis1 / 2 : (rabatt == 0 ? preis1 : 0), steuer),
                                    MwSt = steuer
                                });
                            }
                            // The licence starts within the quarter's first month. One prorated
                            // line runs from the start, but not earlier than splitdate, to the end
                            // of that month. A second line then covers the second and third months
                            // with Menge 2.
                            if (globalstartdate >= firstDayOfQuartal && globalstartdate < firstDayOfSecondMonat)
                            {
                                // Worked example: single price 19.99 and a start on day 11 of a
                                // 30-day month. GetFirstPrice gives 19.99 / 30 × 20 = 13.3266…,
                                // which CalcBrutto then taxes. Preis and GesamtPreis are equal
                                // because Menge is 1.
                                artikelMonat.Add(new Artikel()
                                {
                                    ShopId = artikelnummer,
                                    ArtikelNummer = artikelnummer,
                                    Name = titel,
                                    Hinweis = string.Format("{0} - {1}", (globalstartdate < splitdate ? splitdate : globalstartdate).ToString("dd.MM.yyyy"), lastDayOfMonat.ToString("dd.MM.yyyy")),
                                    Menge = 1,
                                    Preis = CalcBrutto(GetFirstPrice(preis, globalstartdate < splitdate ? splitdate : globalstartdate), steuer),
                                    GesamtPreis = CalcBrutto(GetFirstPrice(preis, globalstartdate < splitdate ? splitdate : globalstartdate), steuer),
                                    MwSt = steuer
                                });
                                // This line covers the two remaining full months at the unit
                                // price. With 19.99 net and a Satz of 19, the total is 2 × 23.7881
                                // = 47.5762.
                                artikelMonat.Add(new Artikel()
                                {
                                    ShopId = artikelnummer,
                                    ArtikelNummer = artikelnummer,
                                    Name = titel,
                                    Hinweis = string.Format("{0} - {1}", firstDayOfSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                    Menge = 2,
                                    Preis = CalcBrutto(preis, steuer),
                                    GesamtPreis = CalcBrutto(preis * 2, steuer),
                                    MwSt = steuer
                                });
                            }

                            // The licence starts in the second month: a prorated line to the end
                            // of that month, plus one full line for the third month. The splitdate
                            // floor is not applied here, so the start date is used as read.
                            if (globalstartdate >= firstDayOfSecondMonat && globalstartdate < firstDayOfThirdMonat)
                            {
                                // Example: 49.99 net with a start on day 15 of a 31-day month.
                                // Days 15 to 31 are 17 days, so GetFirstPrice gives 49.99 / 31 ×
                                // 17 = 27.4138… before tax.
                                artikelMonat.Add(new Artikel()
                                {
                                    ShopId = artikelnummer,
                                    ArtikelNummer = artikelnummer,
                                    Name = titel,
                                    Hinweis = string.Format("{0} - {1}", globalstartdate.ToString("dd.MM.yyyy"), lastDayOfSecondMonat.ToString("dd.MM.yyyy")),
                                    Menge = 1,
                                    Preis = CalcBrutto(GetFirstPrice(preis, globalstartdate), steuer),
                                    GesamtPreis = CalcBrutto(GetFirstPrice(preis, globalstartdate), steuer),
                                    MwSt = steuer
                                });
                                // The third month is billed as one whole month at the unit price.
                                // Its Hinweis runs from firstDayOfThirdMonat to the last day of
                                // the quarter.
                                artikelMonat.Add(new Artikel()
                                {
                                    ShopId = artikelnummer,
                                    ArtikelNummer = artikelnummer,
                                    Name = titel,
                                    Hinweis = string.Format("{0} - {1}", firstDayOfThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                    Menge = 1,
                                    Preis = CalcBrutto(preis, steuer),
                                    GesamtPreis = CalcBrutto(preis, steuer),
                                    MwSt = steuer
                                });
                            }

                            // The licence starts in the third month, so only the prorated rest of
                            // the quarter is charged. The upper bound is midnight of the last day
                            // and is inclusive, so a start on that day counts as one day. A start
                            // after the quarter's end matches none of these current-quarter tests
                            // and adds no licence line.
                            if (globalstartdate >= firstDayOfThirdMonat && globalstartdate <= lastDayOfQuartal)
                            {
                                // A start on day 30 of a 30-day third month costs 1/30 of preis,
                                // because 30 - 30 + 1 leaves a single day to bill.
                                artikelMonat.Add(new Artikel()
                                {
                                    ShopId = artikelnummer,
                                    ArtikelNummer = artikelnummer,
                                    Name = titel,
                                    Hinweis = string.Format("{0} - {1}", globalstartdate.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                    Menge = 1,
                                    Preis = CalcBrutto(GetFirstPrice(preis, globalstartdate), steuer),
                                    GesamtPreis = CalcBrutto(GetFirstPrice(preis, globalstartdate), steuer),
                                    MwSt = steuer
                                });
                            }

                            if (globalstartdate >= firstDayOfVormonatequartal && globalstartdate < firstDayOfVormonatSecondMonat)
                            {
                                artikelMonat.Add(new Artikel()
                                {
                                    ShopId = artikelnummer,
                                    ArtikelNummer = artikelnummer,
                                    Name = titel,
                                    Hinweis = string.Format("{0} - {1}", (globalstartdate < splitdate ? splitdate : globalstartdate).ToString("dd.MM.yyyy"), lastDayOfVormonat.ToString("dd.MM.yyyy")),
                                    Menge = 1,
                                    Preis = CalcBrutto(GetFirstPrice(preis, globalstartdate < splitdate ? splitdate : globalstartdate), steuer),
                                    GesamtPreis = CalcBrutto(GetFirstPrice(preis, globalstartdate < splitdate ? splitdate : globalstartdate), steuer),
                                    MwSt = steuer
                                });
                                artikelMonat.Add(new Artikel()
                                {
                                    ShopId = artikelnummer,
                                    ArtikelNummer = artikelnummer,
                                    Name = titel,
                                    Hinweis = string.Format("{0} - {1}", firstDayOfVormonatSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                    Menge = 5,
                                    Preis = CalcBrutto(preis, steuer),
                                    GesamtPreis = CalcBrutto(preis * 2, steuer),
                                    MwSt = steuer
                                });
                            }
                            if (globalstartdate >= firstDayOfVormonatSecondMonat && globalstartdate < firstDayOfVormonatThirdMonat)
                            {
                                artikelMonat.Add(new Artikel()
                                {
                                    ShopId = artikelnummer,
                                    ArtikelNummer = artikelnummer,
                                    Name = titel,
                                    Hinweis = string.Format("{0} - {1}", globalstartdate.ToString("dd.MM.yyyy"), lastDayOfVormonatSecondMonat.ToString("dd.MM.yyyy")),
                                    Menge = 1,
                                    Preis = CalcBrutto(GetFirstPrice(preis, globalstartdate), steuer),
                                    GesamtPreis = CalcBrutto(GetFirstPrice(preis, globalstartdate), steuer),
                                    MwSt = steuer
                                });
                                artikelMonat.Add(new Artikel()
                                {
                                    ShopId = artikelnummer,
                                    ArtikelNummer = artikelnummer,
                                    Name = titel,
                                    Hinweis = string.Format("{0} - {1}", firstDayOfVormonatThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                    Menge = 4,
                                    Preis = CalcBrutto(preis, steuer),
                                    GesamtPreis = CalcBrutto(preis, steuer),
                                    MwSt = steuer
                                });
                            }
                            if (globalstartdate >= firstDayOfVormonatThirdMonat && globalstartdate <= lastDayOfVormonatequartal)
                            {
                                artikelMonat.Add(new Artikel()
                                {
                                    ShopId = artikelnummer,
                                    ArtikelNummer = artikelnummer,
                                    Name = titel,
                                    Hinweis = string.Format("{0} - {1}", globalstartdate.ToString("dd.MM.yyyy"), lastDayOfVormonatequartal.ToString("dd.MM.yyyy")),
                                    Menge = 1,
                                    Preis = CalcBrutto(GetFirstPrice(preis, globalstartdate), steuer),
                                    GesamtPreis = CalcBrutto(GetFirstPrice(preis, globalstartdate), steuer),
                                    MwSt = steuer
                                });
                                artikelMonat.Add(new Artikel()
                                {
                                    ShopId = artikelnummer,
                                    ArtikelNummer = artikelnummer,
                                    Name = titel,
                                    Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                    Menge = 3,
                                    Preis = CalcBrutto(preis, steuer),
                                    GesamtPreis = CalcBrutto(preis * 3, steuer),
                                    MwSt = steuer
                                });
                            }
                        }

                        // Add-ons are read per billing row through a query parameterised on the
                        // customer number. The rechnungsdaten reader is still open at this point,
                        // so the query uses its own connection, opened and closed inside each row.
                        var con3 = new MySqlConnection(connectionString);
                        var cmd3 = con3.CreateCommand();
                        cmd3.CommandText = "select * from tLicence where kKdNr = @kKdNr";
                        cmd3.Parameters.AddWithValue("@kKdNr", reader2.GetString("kKdNr"));
                        con3.Open();
                        var reader3 = cmd3.ExecuteReader();
                        // A customer may have several tLicence rows. Each row's flags are checked
                        // on their own and each active flag adds its own lines, so two rows
                        // carrying the same flag bill that add-on twice.
                        while (reader3.Read())
                        {
                            // Each of the seven add-on blocks follows one pattern. The flag must
                            // be exactly Y. The block then sets artikelnummer and titel, reads its
                            // start and end columns, raises the start to dFullStart when that is
                            // later, and bills only if now lies between start and end, both ends
                            // inclusive. Billing repeats the licence schedule with the add-on
                            // price into artikelMonat2.
                            if (reader3.GetString("bBrandfree").Equals("Y"))
                            {
                                // The column names are held in locals that the lambdas below read.
                                // These two names, together with the article number and title, are
                                // the only things that differ between the seven add-on blocks.
                                var startcolumn = "dBrandfreeStart";
                                var endcolumn = "dBrandfreeEnd";
                                artikelnummer = "87351391";
                                titel = "unicorn 2 Zusatzoption: Brandfree";

                                // Defaults: start four months back, end four months ahead. If the
                                // read throws inside the lambda, the assignment is skipped and the
                                // default remains. If the text is present but is not a date,
                                // DateTime.TryParse sets its out value to DateTime.MinValue. For
                                // the start, that value is then lifted to globalstartdate2. For
                                // the end, it makes now <= end false, and the add-on is not
                                // billed.
                                var start = now.AddMonths(-4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(startcolumn), out start); });
                                var end = now.AddMonths(4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(endcolumn), out end); });
                                // dFullStart acts as a floor for every add-on. An add-on whose own
                                // start is in month 2, for a customer with dFullStart in month 4,
                                // is treated as starting in month 4.
                                if (globalstartdate2 > start) start = globalstartdate2;

                                // The add-on is billed only while its window contains now. An
                                // add-on starting tomorrow, or one that ended yesterday, adds
                                // nothing in this run. The main licence has no end date to test.
                                if (start <= now && now <= end)
                                {
                                    // preis is reused as the add-on's net monthly price and
                                    // overwrites the licence price. That is harmless here because
                                    // the licence lines already exist. Unparsable
                                    // fPreisZusatzoption text gives 0, while a read that throws
                                    // logs a warning and keeps 9.99.
                                    preis = 9.99M;

                                    try
                                    {
                                        decimal.TryParse(reader2.GetString("fPreisZusatzoption"), out preis);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                        preis = 9.99M;
                                    }

                                    // The same full-quarter rule as for the licence applies. An
                                    // add-on active since before the quarter's first day gets one
                                    // line with Menge 3: at 9.99 net and a Satz of 19, the total
                                    // is 3 × 11.8881 = 35.6643.
                                    if (start < firstDayOfQuartal || (vorm2 && (start >= firstDayOfVormonatequartal && start < firstDayOfQuartal)))
                                    {
                                        artikelMonat2.Add(new Artikel()
                                        {
                                            ShopId = artikelnummer,
                                            ArtikelNummer = artikelnummer,
                                            Name = titel,
                                            Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                            Menge = 3,
                                            Preis = CalcBrutto(preis, steuer),
                                            GesamtPreis = CalcBrutto(preis * 3, steuer),
                                            MwSt = steuer
                                        });
                                    }
                                    else
                                    {
                                        // The add-on started in the quarter's first month. It gets
                                        // a prorated first line, floored at splitdate, followed by
                                        // the two remaining months. At 9.99 net from day 21 of a
                                        // 31-day month, the first line is 9.99 / 31 × 11 = 3.5448…
                                        // before tax.
                                        if (start >= firstDayOfQuartal && start < firstDayOfSecondMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            // This line covers the remaining two months at the
                                            // full add-on price: 2 × 9.99 = 19.98 net, which is
                                            // 23.7762 gross with a Satz of 19.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 2,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // Started in the second month: a prorated line up to the
                                        // end of that month, then the third month at the full unit
                                        // price.
                                        if (start >= firstDayOfSecondMonat && start < firstDayOfThirdMonat)
                                        {
                                            // Example: active from day 10 of a 30-day second month
                                            // at 9.99 net. That gives 9.99 / 30 × 21 = 6.993
                                            // before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            // One whole third month with Menge 1 at the plain
                                            // add-on price. Its text begins on the first day of
                                            // that month.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // Started in the third month: only the prorated rest of
                                        // the quarter is billed, with no full-month line after it.
                                        if (start >= firstDayOfThirdMonat && start <= lastDayOfQuartal)
                                        {
                                            // A start on day 31 of a 31-day month bills 9.99 / 31
                                            // for a single day, and the text runs from that day to
                                            // the quarter's last day.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        if (start >= firstDayOfVormonatequartal && start < firstDayOfVormonatSecondMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfVormonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 5,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatSecondMonat && start < firstDayOfVormonatThirdMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 4,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatThirdMonat && start <= lastDayOfVormonatequartal)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatequartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 3,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 3, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                    }
                                }
                            }

                            // The Multishop add-on follows the schedule of the block above, with
                            // its own start and end columns deciding the window. The price column
                            // fPreisZusatzoption is shared by all add-ons, so every active add-on
                            // of one customer carries the same net price.
                            if (reader3.GetString("bMultishop").Equals("Y"))
                            {
                                var startcolumn = "dMultishopStart";
                                var endcolumn = "dMultishopEnd";
                                // artikelnummer and titel are overwritten again. The earlier block
                                // has already built its lines with the previous values, so the
                                // change only affects the lines added from here on.
                                artikelnummer = "87351392";
                                titel = "unicorn 2 Zusatzoption: Multishop";

                                // Example: dMultishopStart in month 1, dMultishopEnd in month 12,
                                // and now in month 5. The window test passes, and because month 1
                                // lies before the quarter that starts in month 4, the whole
                                // quarter is billed.
                                var start = now.AddMonths(-4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(startcolumn), out start); });
                                var end = now.AddMonths(4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(endcolumn), out end); });
                                // When dFullStart is later than dMultishopStart, the add-on start
                                // moves to dFullStart. That can push it into the current quarter
                                // and switch billing from the full quarter to a prorated schedule.
                                if (globalstartdate2 > start) start = globalstartdate2;

                                // If now is past dMultishopEnd, nothing is billed for the quarter.
                                // An end in month 4 with now in month 5 adds no Multishop line at
                                // all, not even a prorated one for the days before the end.
                                if (start <= now && now <= end)
                                {
                                    // preis is reset before the read because it still holds the
                                    // licence price or the previous add-on's price. A read that
                                    // throws then falls back to 9.99 rather than to that older
                                    // value.
                                    preis = 9.99M;

                                    try
                                    {
                                        decimal.TryParse(reader2.GetString("fPreisZusatzoption"), out preis);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                        preis = 9.99M;
                                    }

                                    // Example: active since before the quarter, with 12.50 net
                                    // read from fPreisZusatzoption. The line has Menge 3 and a
                                    // total of 37.50 before tax, which is 44.625 with a Satz of
                                    // 19.
                                    if (start < firstDayOfQuartal || (vorm2 && (start >= firstDayOfVormonatequartal && start < firstDayOfQuartal)))
                                    {
                                        artikelMonat2.Add(new Artikel()
                                        {
                                            ShopId = artikelnummer,
                                            ArtikelNummer = artikelnummer,
                                            Name = titel,
                                            Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                            Menge = 3,
                                            Preis = CalcBrutto(preis, steuer),
                                            GesamtPreis = CalcBrutto(preis * 3, steuer),
                                            MwSt = steuer
                                        });
                                    }
                                    else
                                    {
                                        // First-month start. On day 1 of the month, GetFirstPrice
                                        // bills every day of that month, so apart from decimal
                                        // rounding the prorated line equals one full month.
                                        if (start >= firstDayOfQuartal && start < firstDayOfSecondMonat)
                                        {
                                            // The Hinweis start, the price date and the splitdate
                                            // floor all use the same expression. The text and the
                                            // amount therefore always describe the same period.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            // This line covers the second and third months at 2 ×
                                            // preis. At 12.50 net that is 25.00, or 29.75 gross
                                            // with a Satz of 19.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 2,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // Second-month start: a prorated remainder of that month,
                                        // then one full month for the third month.
                                        if (start >= firstDayOfSecondMonat && start < firstDayOfThirdMonat)
                                        {
                                            // Example: 12.50 net from day 16 of a 30-day month.
                                            // That gives 12.50 / 30 × 15 = 6.25 before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            // The third month is billed whole. Its Hinweis runs
                                            // from firstDayOfThirdMonat to the quarter's last day.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // Third-month start: a single prorated line up to the
                                        // quarter's end, and nothing after it.
                                        if (start >= firstDayOfThirdMonat && start <= lastDayOfQuartal)
                                        {
                                            // For a start on day 20 of a 31-day month at 12.50
                                            // net, 12 days remain: 12.50 / 31 × 12 = 4.8387…
                                            // before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        if (start >= firstDayOfVormonatequartal && start < firstDayOfVormonatSecondMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfVormonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 5,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatSecondMonat && start < firstDayOfVormonatThirdMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 4,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatThirdMonat && start <= lastDayOfVormonatequartal)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatequartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 3,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 3, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                    }
                                }  
                            }

                            // The Katalogdaten add-on uses dKatalogdatenStart and dKatalogdatenEnd
                            // with the same window test, price source and quarter schedule as the
                            // other add-ons.
                            if (reader3.GetString("bKatalogdaten").Equals("Y"))
                            {
                                var startcolumn = "dKatalogdatenStart";
                                var endcolumn = "dKatalogdatenEnd";
                                // The article number and title are set here and are used by every
                                // line this block adds, until the next flag block replaces them.
                                artikelnummer = "87351393";
                                titel = "unicorn 2 Zusatzoption: Katalogdaten";

                                // If dKatalogdatenStart cannot be read at all, the start stays
                                // four months back. That is before the quarter's first day, so the
                                // whole quarter is billed unless dFullStart moves the start later.
                                var start = now.AddMonths(-4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(startcolumn), out start); });
                                // If dKatalogdatenEnd holds text that is not a date, end becomes
                                // DateTime.MinValue. The window test then fails, and this add-on
                                // is dropped for the run.
                                var end = now.AddMonths(4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(endcolumn), out end); });
                                // globalstartdate2 is dFullStart, or four months back when that
                                // was not a date, and the licence's marketplace start plays no
                                // part here. A marketplace start after dFullStart therefore does
                                // not delay the add-on.
                                if (globalstartdate2 > start) start = globalstartdate2;

                                // The start must not lie after now: a Katalogdaten start in the
                                // next month adds nothing this time, even though the licence
                                // itself may be billed for the quarter.
                                if (start <= now && now <= end)
                                {
                                    // The default 9.99 stands only when the price read throws. A
                                    // present but non-numeric value leaves 0, which produces
                                    // zero-price lines.
                                    preis = 9.99M;

                                    try
                                    {
                                        decimal.TryParse(reader2.GetString("fPreisZusatzoption"), out preis);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                        preis = 9.99M;
                                    }

                                    // Example at 5.00 net with a start before the quarter: one
                                    // line with Menge 3, 15.00 before tax and 17.85 with a Satz of
                                    // 19.
                                    if (start < firstDayOfQuartal || (vorm2 && (start >= firstDayOfVormonatequartal && start < firstDayOfQuartal)))
                                    {
                                        artikelMonat2.Add(new Artikel()
                                        {
                                            ShopId = artikelnummer,
                                            ArtikelNummer = artikelnummer,
                                            Name = titel,
                                            Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                            Menge = 3,
                                            Preis = CalcBrutto(preis, steuer),
                                            GesamtPreis = CalcBrutto(preis * 3, steuer),
                                            MwSt = steuer
                                        });
                                    }
                                    else
                                    {
                                        // Started in the first month: the prorated line is floored
                                        // at splitdate, then the two remaining months follow as
                                        // one line with Menge 2.
                                        if (start >= firstDayOfQuartal && start < firstDayOfSecondMonat)
                                        {
                                            // At 5.00 net from day 16 of a 30-day month, the
                                            // prorated amount is 5.00 / 30 × 15 = 2.50 before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            // The two remaining months cost 2 × 5.00 = 10.00 net,
                                            // or 11.90 gross with a Satz of 19.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 2,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // Started in the second month: a prorated line to that
                                        // month's end, then a whole third month.
                                        if (start >= firstDayOfSecondMonat && start < firstDayOfThirdMonat)
                                        {
                                            // At 5.00 net from day 21 of a 30-day month, 10 days
                                            // remain: 5.00 / 30 × 10 = 1.666… before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            // The third month is billed whole at 5.00 net, which
                                            // is 5.95 gross with a Satz of 19.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // Started in the third month: one prorated line up to and
                                        // including the quarter's last day.
                                        if (start >= firstDayOfThirdMonat && start <= lastDayOfQuartal)
                                        {
                                            // A start on day 1 of the third month bills, apart
                                            // from decimal rounding, a full month on a single
                                            // prorated line.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        if (start >= firstDayOfVormonatequartal && start < firstDayOfVormonatSecondMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfVormonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 5,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatSecondMonat && start < firstDayOfVormonatThirdMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 4,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatThirdMonat && start <= lastDayOfVormonatequartal)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatequartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 3,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 3, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                    }
                                }
                            }

                            // The EAN-Verwaltung add-on, read from dEANVerwaltungStart and
                            // dEANVerwaltungEnd. It follows the same window test and schedule as
                            // the add-ons above.
                            if (reader3.GetString("bEANVerwaltung").Equals("Y"))
                            {
                                var startcolumn = "dEANVerwaltungStart";
                                var endcolumn = "dEANVerwaltungEnd";
                                // These values replace those set by the Katalogdaten block for
                                // every line added from here on.
                                artikelnummer = "87351394";
                                titel = "unicorn 2 Zusatzoption: EAN-Verwaltung";

                                // If reading dEANVerwaltungStart throws, the start stays four
                                // months back. For a customer whose dFullStart is unset or
                                // earlier, the whole current quarter is then billed.
                                var start = now.AddMonths(-4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(startcolumn), out start); });
                                // With no readable end, the window stays open for four more
                                // months, so the add-on counts as active in this run.
                                var end = now.AddMonths(4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(endcolumn), out end); });
                                // Example: EAN start in month 3 and dFullStart in month 5, with
                                // now in month 6. The start becomes month 5, the second month of
                                // quarter 2, so a prorated line plus the third month are billed.
                                if (globalstartdate2 > start) start = globalstartdate2;

                                // Both bounds are inclusive and compared with the same now used
                                // for the quarter boundaries. The window test and the billing
                                // ranges therefore refer to one moment.
                                if (start <= now && now <= end)
                                {
                                    // Reset, because preis still holds the previous add-on's
                                    // price. Without the reset, a throwing read would fall back to
                                    // that add-on's price.
                                    preis = 9.99M;

                                    try
                                    {
                                        decimal.TryParse(reader2.GetString("fPreisZusatzoption"), out preis);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                        preis = 9.99M;
                                    }

                                    // At 7.50 net with a start before the quarter, the line has
                                    // Menge 3 and a total of 22.50 before tax, which is 26.775
                                    // with a Satz of 19.
                                    if (start < firstDayOfQuartal || (vorm2 && (start >= firstDayOfVormonatequartal && start < firstDayOfQuartal)))
                                    {
                                        artikelMonat2.Add(new Artikel()
                                        {
                                            ShopId = artikelnummer,
                                            ArtikelNummer = artikelnummer,
                                            Name = titel,
                                            Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                            Menge = 3,
                                            Preis = CalcBrutto(preis, steuer),
                                            GesamtPreis = CalcBrutto(preis * 3, steuer),
                                            MwSt = steuer
                                        });
                                    }
                                    else
                                    {
                                        // The first month is prorated from the later of start and
                                        // splitdate, then two full months follow.
                                        if (start >= firstDayOfQuartal && start < firstDayOfSecondMonat)
                                        {
                                            // At 7.50 net from day 21 of a 30-day month, 7.50 / 30
                                            // × 10 = 2.50 before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            // The two remaining months come to 15.00 net, or 17.85
                                            // gross with a Satz of 19.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 2,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // Second-month start, billed as a prorated line to that
                                        // month's end and a full line for the third month.
                                        if (start >= firstDayOfSecondMonat && start < firstDayOfThirdMonat)
                                        {
                                            // At 7.50 net from day 1 of a 31-day second month, the
                                            // prorated line covers all 31 days, about 7.50 before
                                            // tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            // The third month at the full 7.50 net, 8.925 gross
                                            // with a Satz of 19.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // A third-month start gets a prorated line only, up to the
                                        // quarter's last day.
                                        if (start >= firstDayOfThirdMonat && start <= lastDayOfQuartal)
                                        {
                                            // At 7.50 net from day 29 of a 30-day month, 2 days
                                            // remain: 7.50 / 30 × 2 = 0.50 before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        if (start >= firstDayOfVormonatequartal && start < firstDayOfVormonatSecondMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfVormonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 5,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatSecondMonat && start < firstDayOfVormonatThirdMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 4,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatThirdMonat && start <= lastDayOfVormonatequartal)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatequartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 3,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 3, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                    }
                                }
                            }

                            // The Benachrichtigung add-on, using dBenachrichtigungStart and
                            // dBenachrichtigungEnd with the shared add-on schedule.
                            if (reader3.GetString("bBenachrichtigung").Equals("Y"))
                            {
                                var startcolumn = "dBenachrichtigungStart";
                                var endcolumn = "dBenachrichtigungEnd";
                                // The article number and title are set for this add-on's lines
                                // only. The same variables held other values for the lines built
                                // earlier.
                                artikelnummer = "87351395";
                                titel = "unicorn 2 Zusatzoption: Benachrichtigung";

                                // A readable start is used as parsed, and then raised to
                                // dFullStart if that date is later.
                                var start = now.AddMonths(-4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(startcolumn), out start); });
                                var end = now.AddMonths(4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(endcolumn), out end); });
                                // The lift to dFullStart also repairs a start that TryParse set to
                                // DateTime.MinValue. Such a start ends up at dFullStart, or at
                                // four months back when dFullStart was not a date.
                                if (globalstartdate2 > start) start = globalstartdate2;

                                // A start later than now fails this test. An add-on booked for
                                // later in the current quarter is therefore not billed ahead of
                                // time; it is picked up by a later run once its start has passed.
                                if (start <= now && now <= end)
                                {
                                    // The add-on's net price starts at 9.99 and is then replaced
                                    // by fPreisZusatzoption when that column can be read.
                                    preis = 9.99M;

                                    try
                                    {
                                        decimal.TryParse(reader2.GetString("fPreisZusatzoption"), out preis);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                        preis = 9.99M;
                                    }

                                    // At 15.00 net with a start before the quarter: Menge 3, a
                                    // total of 45.00 before tax, and 53.55 with a Satz of 19.
                                    if (start < firstDayOfQuartal || (vorm2 && (start >= firstDayOfVormonatequartal && start < firstDayOfQuartal)))
                                    {
                                        artikelMonat2.Add(new Artikel()
                                        {
                                            ShopId = artikelnummer,
                                            ArtikelNummer = artikelnummer,
                                            Name = titel,
                                            Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                            Menge = 3,
                                            Preis = CalcBrutto(preis, steuer),
                                            GesamtPreis = CalcBrutto(preis * 3, steuer),
                                            MwSt = steuer
                                        });
                                    }
                                    else
                                    {
                                        // First-month start: a prorated line, floored at
                                        // splitdate, plus the second and third months together.
                                        if (start >= firstDayOfQuartal && start < firstDayOfSecondMonat)
                                        {
                                            // At 15.00 net from day 11 of a 30-day month, 15.00 /
                                            // 30 × 20 = 10.00 before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            // The two remaining months at 15.00 each give 30.00
                                            // net, or 35.70 gross with a Satz of 19.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 2,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // Second-month start: prorated to that month's end, then
                                        // the whole third month.
                                        if (start >= firstDayOfSecondMonat && start < firstDayOfThirdMonat)
                                        {
                                            // At 15.00 net from day 15 of a 28-day month, 14 days
                                            // remain: 15.00 / 28 × 14 = 7.50 before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            // The third month is billed whole at 15.00 net, which
                                            // is 17.85 gross with a Satz of 19.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // Third-month start: only the prorated remainder is
                                        // billed.
                                        if (start >= firstDayOfThirdMonat && start <= lastDayOfQuartal)
                                        {
                                            // At 15.00 net from day 16 of a 31-day month, 16 days
                                            // remain: 15.00 / 31 × 16 = 7.7419… before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        if (start >= firstDayOfVormonatequartal && start < firstDayOfVormonatSecondMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfVormonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 5,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatSecondMonat && start < firstDayOfVormonatThirdMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 4,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatThirdMonat && start <= lastDayOfVormonatequartal)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatequartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 3,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 3, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                    }
                                }
                            }

                            // The Preisanpassung add-on, with dPreisanpassungStart and
                            // dPreisanpassungEnd, processed like the add-ons before it.
                            if (reader3.GetString("bPreisanpassung").Equals("Y"))
                            {
                                var startcolumn = "dPreisanpassungStart";
                                var endcolumn = "dPreisanpassungEnd";
                                // This block's article number and title replace the ones from the
                                // Benachrichtigung block for all lines added below.
                                artikelnummer = "87351396";
                                titel = "unicorn 2 Zusatzoption: Preisanpassung";

                                // Default start four months back, default end four months ahead;
                                // both apply only when reading the column throws.
                                var start = now.AddMonths(-4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(startcolumn), out start); });
                                var end = now.AddMonths(4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(endcolumn), out end); });
                                // Example: dPreisanpassungStart unreadable and dFullStart in month
                                // 8, with now in month 9 of quarter 3. The start becomes month 8,
                                // the second month of the quarter, which gives a prorated line
                                // plus one full month.
                                if (globalstartdate2 > start) start = globalstartdate2;

                                // now equal to the end still passes, so an add-on whose end falls
                                // exactly on now, with the same time part, is billed for this
                                // quarter.
                                if (start <= now && now <= end)
                                {
                                    // The same shared add-on price column is read again for this
                                    // block, so the value matches the other add-ons of the same
                                    // billing row.
                                    preis = 9.99M;

                                    try
                                    {
                                        decimal.TryParse(reader2.GetString("fPreisZusatzoption"), out preis);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                        preis = 9.99M;
                                    }

                                    // At 4.99 net with a start before the quarter, the total is 3
                                    // × 4.99 = 14.97 before tax, 17.8143 with a Satz of 19.
                                    if (start < firstDayOfQuartal || (vorm2 && (start >= firstDayOfVormonatequartal && start < firstDayOfQuartal)))
                                    {
                                        artikelMonat2.Add(new Artikel()
                                        {
                                            ShopId = artikelnummer,
                                            ArtikelNummer = artikelnummer,
                                            Name = titel,
                                            Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                            Menge = 3,
                                            Preis = CalcBrutto(preis, steuer),
                                            GesamtPreis = CalcBrutto(preis * 3, steuer),
                                            MwSt = steuer
                                        });
                                    }
                                    else
                                    {
                                        // First-month start, with the splitdate floor applied to
                                        // both the text and the price.
                                        if (start >= firstDayOfQuartal && start < firstDayOfSecondMonat)
                                        {
                                            // At 4.99 net from day 1 of a 28-day month, every day
                                            // is billed, so the prorated line is close to the full
                                            // 4.99.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            // The two remaining months: 9.98 net, 11.8762 gross
                                            // with a Satz of 19.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 2,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // Second-month start, prorated, followed by the third
                                        // month in full.
                                        if (start >= firstDayOfSecondMonat && start < firstDayOfThirdMonat)
                                        {
                                            // At 4.99 net from day 20 of a 31-day month, 12 days
                                            // remain: 4.99 / 31 × 12 = 1.9316… before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            // The third month at 4.99 net, which is 5.9381 gross
                                            // with a Satz of 19.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // A third-month start yields a single prorated line.
                                        if (start >= firstDayOfThirdMonat && start <= lastDayOfQuartal)
                                        {
                                            // At 4.99 net on day 31 of a 31-day month, one day is
                                            // billed: 4.99 / 31 = 0.1609… before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        if (start >= firstDayOfVormonatequartal && start < firstDayOfVormonatSecondMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfVormonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 5,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatSecondMonat && start < firstDayOfVormonatThirdMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 4,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatThirdMonat && start <= lastDayOfVormonatequartal)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatequartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 3,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 3, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                    }
                                }
                            }

                            // The Textspinning add-on, the last of the seven flag blocks. It uses
                            // dTextSpinningStart and dTextSpinningEnd with the same schedule.
                            if (reader3.GetString("bTextSpinning").Equals("Y"))
                            {
                                var startcolumn = "dTextSpinningStart";
                                var endcolumn = "dTextSpinningEnd";
                                // After this block, artikelnummer and titel keep the Textspinning
                                // values, but they are not used again for this row.
                                artikelnummer = "87351397";
                                titel = "unicorn 2 Zusatzoption: Textspinning";

                                // The start defaults to four months back only if the read throws.
                                // Text that is not a date becomes DateTime.MinValue and is then
                                // lifted to dFullStart.
                                var start = now.AddMonths(-4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(startcolumn), out start); });
                                var end = now.AddMonths(4);
                                ExceptionUtils.DoCatched(() => { DateTime.TryParse(reader3.GetString(endcolumn), out end); });
                                // A dFullStart that falls after now makes the start later than
                                // now, so the window test below fails and no Textspinning line is
                                // added.
                                if (globalstartdate2 > start) start = globalstartdate2;

                                // An end before now closes the add-on for the whole quarter, even
                                // if it was active during part of the quarter.
                                if (start <= now && now <= end)
                                {
                                    // The price is reset to its default before the shared add-on
                                    // price column is read.
                                    preis = 9.99M;

                                    try
                                    {
                                        decimal.TryParse(reader2.GetString("fPreisZusatzoption"), out preis);
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                        preis = 9.99M;
                                    }

                                    // At 20.00 net with a start before the quarter: Menge 3, 60.00
                                    // before tax, and 71.40 with a Satz of 19.
                                    if (start < firstDayOfQuartal || (vorm2 && (start >= firstDayOfVormonatequartal && start < firstDayOfQuartal)))
                                    {
                                        artikelMonat2.Add(new Artikel()
                                        {
                                            ShopId = artikelnummer,
                                            ArtikelNummer = artikelnummer,
                                            Name = titel,
                                            Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                            Menge = 3,
                                            Preis = CalcBrutto(preis, steuer),
                                            GesamtPreis = CalcBrutto(preis * 3, steuer),
                                            MwSt = steuer
                                        });
                                    }
                                    else
                                    {
                                        // First-month start, floored at splitdate, then one line
                                        // for the two remaining months.
                                        if (start >= firstDayOfQuartal && start < firstDayOfSecondMonat)
                                        {
                                            // At 20.00 net from day 25 of a 31-day month, 7 days
                                            // remain: 20.00 / 31 × 7 = 4.5161… before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            // The two remaining months: 40.00 net, or 47.60 gross
                                            // with a Satz of 19.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 2,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // Second-month start: prorated to month end, then one more
                                        // whole month.
                                        if (start >= firstDayOfSecondMonat && start < firstDayOfThirdMonat)
                                        {
                                            // At 20.00 net from day 11 of a 30-day month, 20 days
                                            // remain: 20.00 / 30 × 20 = 13.333… before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            // The third month at 20.00 net, which is 23.80 gross
                                            // with a Satz of 19.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        // A third-month start bills only the prorated tail of the
                                        // quarter.
                                        if (start >= firstDayOfThirdMonat && start <= lastDayOfQuartal)
                                        {
                                            // At 20.00 net from day 29 of a 29-day month in a
                                            // leap-year quarter 1, one day is billed: 20.00 / 29 =
                                            // 0.6896… before tax.
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                        }

                                        if (start >= firstDayOfVormonatequartal && start < firstDayOfVormonatSecondMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", (start < splitdate ? splitdate : start).ToString("dd.MM.yyyy"), lastDayOfVormonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start < splitdate ? splitdate : start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatSecondMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 5,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 2, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatSecondMonat && start < firstDayOfVormonatThirdMonat)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatSecondMonat.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfVormonatThirdMonat.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 4,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                        if (start >= firstDayOfVormonatThirdMonat && start <= lastDayOfVormonatequartal)
                                        {
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", start.ToString("dd.MM.yyyy"), lastDayOfVormonatequartal.ToString("dd.MM.yyyy")),
                                                Menge = 1,
                                                Preis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                GesamtPreis = CalcBrutto(GetFirstPrice(preis, start), steuer),
                                                MwSt = steuer
                                            });
                                            artikelMonat2.Add(new Artikel()
                                            {
                                                ShopId = artikelnummer,
                                                ArtikelNummer = artikelnummer,
                                                Name = titel,
                                                Hinweis = string.Format("{0} - {1}", firstDayOfQuartal.ToString("dd.MM.yyyy"), lastDayOfQuartal.ToString("dd.MM.yyyy")),
                                                Menge = 3,
                                                Preis = CalcBrutto(preis, steuer),
                                                GesamtPreis = CalcBrutto(preis * 3, steuer),
                                                MwSt = steuer
                                            });
                                        }
                                    }
                                }
                            }
                        }
                        // Reached once every tLicence row of this customer has been processed, so
                        // the add-on lines are complete here.
                        con3.Close();
                        
                        // The lists are appended in the order setup, licence, add-ons, which is
                        // the order the lines appear in the returned order.
                        bestellung.Artikel.AddRange(artikelToInsert);
                        bestellung.Artikel.AddRange(artikelMonat);
                        bestellung.Artikel.AddRange(artikelMonat2);

                        // Gesamtkosten accumulates the already taxed GesamtPreis of each line. For
                        // a full quarter of a 19.99 single licence plus one 9.99 add-on, at a Satz
                        // of 19, it grows by 71.3643 + 35.6643 = 107.0286.
                        foreach (var art2 in bestellung.Artikel)
                            bestellung.Gesamtkosten += art2.GesamtPreis;

                        // A row that produced no line is left out of the result. One example is a
                        // customer with an existing quarter order whose licence starts after the
                        // current quarter and who has no active add-on.
                        if(bestellung.Artikel.Count>0)
                            retval.Add(bestellung);
                    }
                    catch (Exception e)
                    {
                        // Any exception in the row, such as a bad number, a failing column read or
                        // a failing licence query, is logged here, and the loop continues with the
                        // next billing row.
                        Log.Warning(e);
                    }
                }

                // Closing this connection also ends the rechnungsdaten reader, after all rows have
                // been read.
                con2.Close();

                // Each read of Bestellungen returns a new list of new Bestellung objects; the
                // connector stores none of them between calls.
                return retval;
            }
        }

        /// <summary>
        /// Prorates a monthly price by the days left in the start's month, the start day included:
        /// fullPrice / days × (days - day + 1). Day 1 gives the full price, day 10 of a 30-day
        /// month gives 21/30 of it, and the last day gives 1/days. Year and month come from
        /// startdate, so month 2 of a leap year counts 29 days.
        /// </summary>
        public decimal GetFirstPrice(decimal fullPrice, DateTime startdate)
        {
            // The division comes before the multiplication, so the decimal result can differ from
            // the exact fraction in its last digits. For example, 9.99 over 31 days on day 1 may
            // not return exactly 9.99.
            return fullPrice / DateTime.DaysInMonth(startdate.Year, startdate.Month) * (DateTime.DaysInMonth(startdate.Year, startdate.Month) - startdate.Day + 1);
        }

        /// <summary>
        /// Turns a net amount into a gross one, reading steuer.Satz as a percentage. No rounding is
        /// applied, so 19.99 at a Satz of 19 gives 23.7881 with all four decimals kept.
        /// </summary>
        public static decimal CalcBrutto(decimal netto, Steuer steuer)
        {
            // A Satz of 0 returns the net amount unchanged, which is the path taken for orders
            // whose tax choice removed VAT.
            if (steuer.Satz == 0) return netto;
            // The multiplier is built in decimal, so a Satz of 19 gives exactly 1.19 and 7 gives
            // 1.07, with no binary floating-point error.
            var mwst = steuer.Satz / 100M + 1;
            return netto * mwst;
        }

        /// <summary>
        /// Checks stored settings by converting their Access part to the Draderel access type and
        /// passing its four values to the overload below. A null settings object, or a null from
        /// the conversion, returns false without any database access.
        /// </summary>
        public override bool ValidateCredentials(Common.Settings.ShopSettings shopSettings)
        {
            if (shopSettings == null) return false;
            var settings = shopSettings.Access.To<Common.Settings.Access.DraderelAccess>();
            if (settings == null) return false;
            // The overload replaces connectionString as a side effect, so validating settings also
            // changes which database the next read of Bestellungen uses.
            if (!ValidateCredentials(settings.Server, settings.Database, settings.Username, settings.Password)) return false;
            return true;
        }

        /// <summary>
        /// Expects server, database, user name and password, in that order. All four must have
        /// content, which is checked through dynamic dispatch to TextUtils.HasContent. The values
        /// then become connectionString, and a test query reads rechnungsdaten to the end. Any
        /// exception while connecting or reading is logged and gives false.
        /// </summary>
        public override bool ValidateCredentials(object param1, object param2 = null, object param3 = null, object param4 = null)
        {
            // Returns before connectionString is touched when any argument lacks content, so an
            // incomplete call keeps the previous connection string.
            if (!TextUtils.HasContent((dynamic)param1) || !TextUtils.HasContent((dynamic)param2) || !TextUtils.HasContent((dynamic)param3) || !TextUtils.HasContent((dynamic)param4)) return false;
            // Written before the test query runs and not restored on failure. After a false
            // result, connectionString still holds the rejected values until OnCreate or another
            // call replaces them.
            connectionString = string.Format("SERVER={0};DATABASE={1};UID={2};PASSWORD={3};", param1, param2, param3, param4);

            var retval = false;
            try
            {
                // The test uses a local connection of its own. Nothing is kept open after the
                // method returns.
                var con2 = new MySqlConnection(connectionString);
                var cmd2 = con2.CreateCommand();
                cmd2.CommandText = "select * from rechnungsdaten";
                con2.Open();
                var reader2 = cmd2.ExecuteReader();
                // Reading every row shows that the table exists and that the account may select
                // from it. An empty table still counts as success.
                while (reader2.Read())
                { }
                con2.Close();
                retval = true;
            }
            catch (Exception e)
            {
                // The error is logged rather than rethrown, so a caller only sees false and has to
                // consult the log for the reason.
                Log.Warning(e);
                retval = false;
            }
            return retval;
        }

        /// <summary>
        /// Orders are only read, nothing is uploaded, so no field is required.
        /// </summary>
        public override List<Enums.ArtikelBaseFields> AssertBase()
        {
            // A new empty list is returned on each call, so a caller that adds to it changes
            // nothing inside the connector.
            return new List<Enums.ArtikelBaseFields>();
        }

        /// <summary>
        /// Reports that no article field is required, again as a fresh empty list per call.
        /// </summary>
        public override List<Enums.ArtikelFields> AssertArtikel()
        {
            return new List<Enums.ArtikelFields>();
        }

        /// <summary>
        /// Reports that no category field is required, with a new empty list on each call, like the
        /// other two Assert methods.
        /// </summary>
        public override List<Enums.KategorieFields> AssertKategorien()
        {
            return new List<Enums.KategorieFields>();
        }
    }
}
