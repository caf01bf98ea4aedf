/*
 * Defines typed row classes for the tKategorieRabatt, tKategorieSprache, tkonfigitem,
 * tkonfigitempreis, tkonfigitemsprache, tkontodaten and tkunde tables. Each class passes its
 * Columns enum type to the WawiTable base constructor. RegisterColumns pairs each enum ordinal
 * with a database column name, and every property reads or writes its cell by that same ordinal,
 * so the enum, the registrations and the accessors must stay in step. Two static helpers query
 * through a DatabaseConnector: one returns the largest category discount for a customer group, the
 * other finds an item's text row in the shop language with a fallback to the standard language.
 * The customer row also converts itself, alone or in collections, into delete, insert and update
 * input objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;

namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Row for tKategorieRabatt, keyed by category, customer group and shop with one decimal
    /// discount. The static GetRabatt reduces such rows for a list of categories to a single
    /// maximum.
    /// </summary>
    public sealed class TKategorieRabatt : WawiTable
    {
        /// <summary>
        /// The numeric values are the ordinals that the accessors, RegisterColumns and the Where
        /// filters in GetRabatt all use. A new member needs its own RegisterColumn call and
        /// property with the same ordinal, or reads and writes hit an unregistered cell.
        /// </summary>
        public enum Columns
        {
            Kategorie = 0,
            KundenGruppe = 1,
            Shop = 2,
            Rabatt = 3
        }

        /// <summary>
        /// The enum type handed to the base is the same Columns type whose ordinals RegisterColumns
        /// registers below.
        /// </summary>
        public TKategorieRabatt() : base(typeof(Columns))
        {
        }

        public override string TableName => "tKategorieRabatt";

        /// <summary>
        /// The Columns enum here has no ID member, and this override tells the base class the table
        /// has no separate identity column.
        /// </summary>
        public override bool HasId => false;

        public int Kategorie
        {
            get => GetInt32((int) Columns.Kategorie);
            set => this[(int) Columns.Kategorie] = value;
        }

        public int KundenGruppe
        {
            get => GetInt32((int) Columns.KundenGruppe);
            set => this[(int) Columns.KundenGruppe] = value;
        }

        public int Shop
        {
            get => GetInt32((int) Columns.Shop);
            set => this[(int) Columns.Shop] = value;
        }

        /// <summary>
        /// Read through GetDecimal, so the comparisons in GetRabatt work on decimal values rather
        /// than boxed objects.
        /// </summary>
        public decimal Rabatt
        {
            get => GetDecimal((int) Columns.Rabatt);
            set => this[(int) Columns.Rabatt] = value;
        }

        /// <summary>
        /// Each call ties one enum ordinal to the column name that queries use. GetRabatt filters
        /// by enum member, so its Where clauses depend on the names registered here.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Kategorie, "kKategorie");
            RegisterColumn((int) Columns.KundenGruppe, "kKundenGruppe");
            RegisterColumn((int) Columns.Shop, "kShop");
            RegisterColumn((int) Columns.Rabatt, "fRabatt");
        }

        /// <summary>
        /// Returns the highest discount stored for any of the given categories in the given
        /// customer group, looking only at rows with shop 0. Example: categories whose rows hold 5,
        /// no row, and 12.5 give 12.5. A list of only unmatched categories gives 0. The connector
        /// runs one query per category with a positive WawiId.
        /// </summary>
        public static decimal GetRabatt(DatabaseConnector wawi, List<Kategorie> kategorien,
            TKundenGruppe tKundenGruppe)
        {
            // Starting at 0 means the result is never below 0. A negative stored discount can
            // never win, and an empty list returns 0.
            decimal max = 0;

            // The loop sits outside the try block. A null kategorien list therefore throws
            // NullReferenceException to the caller instead of being logged.
            foreach (var kategorie in kategorien)
            {
                // The try block is per category, so one failing query or bad entry skips only that
                // category. If tKundenGruppe is null, reading its Id throws inside the try on
                // every pass, each failure is logged, and the method returns 0.
                try
                {
                    // Categories with no positive WawiId are skipped before any query is sent.
                    if (kategorie.WawiId <= 0)
                    {
                        continue;
                    }

                    // The filter is fixed to shop 0 and uses the group's Id. ExecuteFirst takes a
                    // single row, so further rows for the same key are never compared.
                    var tKategorieRabatt = wawi.Select<TKategorieRabatt>()
                        .Where(Columns.Kategorie, kategorie.WawiId)
                        .Where(Columns.Shop, 0)
                        .Where(Columns.KundenGruppe, tKundenGruppe.Id)
                        .ExecuteFirst();

                    // A null result adds nothing to the maximum and the loop moves on to the next
                    // category.
                    if (tKategorieRabatt is null)
                    {
                        continue;
                    }

                    // Strictly greater means a tie keeps the earlier value. A category with
                    // discount 0 never changes the result.
                    if (tKategorieRabatt.Rabatt > max)
                    {
                        max = tKategorieRabatt.Rabatt;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged as a warning and swallowed. The caller sees only the
                    // maximum over the categories that succeeded.
                    Log.Warning(ex);
                }
            }

            return max;
        }
    }

    /// <summary>
    /// Row for tKategorieSprache, holding per-language and per-shop texts for a category, such as
    /// name, description, URL path and meta tags. The class has only accessors and no query
    /// helpers.
    /// </summary>
    public sealed class TKategorieSprache : WawiTable
    {
        /// <summary>
        /// The ten ordinals 0 to 9 must match the ten RegisterColumn calls below one for one.
        /// </summary>
        public enum Columns
        {
            Kategorie = 0,
            Sprache = 1,
            Name = 2,
            Beschreibung = 3,
            Plattform = 4,
            Shop = 5,
            UrlPfad = 6,
            TitleTag = 7,
            MetaDescription = 8,
            MetaKeywords = 9
        }

        public TKategorieSprache() : base(typeof(Columns))
        {
        }

        public override string TableName => "tKategorieSprache";

        /// <summary>
        /// No ID member exists in Columns, so the base is told the table has no identity column.
        /// </summary>
        public override bool HasId => false;

        public int Kategorie
        {
            get => GetInt32((int) Columns.Kategorie);
            set => this[(int) Columns.Kategorie] = value;
        }

        public int Sprache
        {
            get => GetInt32((int) Columns.Sprache);
            set => this[(int) Columns.Sprache] = value;
        }

        /// <summary>
        /// The string properties cast the stored object directly. A null cell gives null, but a
        /// cell holding a non-string value makes the cast throw InvalidCastException.
        /// </summary>
        public string Name
        {
            get => (string) this[(int) Columns.Name];
            set => this[(int) Columns.Name] = value;
        }

        public string Beschreibung
        {
            get => (string) this[(int) Columns.Beschreibung];
            set => this[(int) Columns.Beschreibung] = value;
        }

        /// <summary>
        /// Plattform and Shop are plain integers read through GetInt32, with no lookup of the
        /// referenced rows.
        /// </summary>
        public int Plattform
        {
            get => GetInt32((int) Columns.Plattform);
            set => this[(int) Columns.Plattform] = value;
        }

        public int Shop
        {
            get => GetInt32((int) Columns.Shop);
            set => this[(int) Columns.Shop] = value;
        }

        public string UrlPfad
        {
            get => (string) this[(int) Columns.UrlPfad];
            set => this[(int) Columns.UrlPfad] = value;
        }

        public string TitleTag
        {
            get => (string) this[(int) Columns.TitleTag];
            set => this[(int) Columns.TitleTag] = value;
        }

        public string MetaDescription
        {
            get => (string) this[(int) Columns.MetaDescription];
            set => this[(int) Columns.MetaDescription] = value;
        }

        public string MetaKeywords
        {
            get => (string) this[(int) Columns.MetaKeywords];
            set => this[(int) Columns.MetaKeywords] = value;
        }

        /// <summary>
        /// The order of these calls follows the enum, but the pairing comes from the ordinal
        /// passed, not from the position of the call.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Kategorie, "kKategorie");
            RegisterColumn((int) Columns.Sprache, "kSprache");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.Beschreibung, "cBeschreibung");
            RegisterColumn((int) Columns.Plattform, "kPlattform");
            RegisterColumn((int) Columns.Shop, "kShop");
            RegisterColumn((int) Columns.UrlPfad, "cUrlPfad");
            RegisterColumn((int) Columns.TitleTag, "cTitleTag");
            RegisterColumn((int) Columns.MetaDescription, "cMetaDescription");
            RegisterColumn((int) Columns.MetaKeywords, "cMetaKeywords");
        }
    }

    /// <summary>
    /// Row for tkonfigitem, with an identity column registered as kKonfigitem. GetLanguage in
    /// TKonfigitemsprache filters by this row's Id.
    /// </summary>
    public sealed class TKonfigitem : WawiTable
    {
        public enum Columns
        {
            /// <summary>
            /// No property wraps the ID ordinal in this class. GetLanguage reads tKonfigitem.Id, a
            /// member not declared here.
            /// </summary>
            ID = 0,
            Konfiggruppe = 1,
            Artikel = 2,
            PosTyp = 3,
            Selektiert = 4,
            Empfohlen = 5,
            Name = 6,
            Preis = 7,
            Sort = 8,
            Rabatt = 9,
            Zuschlag = 10,
            Min = 11,
            Max = 12,
            Initial = 13,
            Standardpreis = 14,
            IgnoreMultiplier = 15
        }

        public TKonfigitem() : base(typeof(Columns))
        {
        }

        public override string TableName => "tkonfigitem";

        public int Konfiggruppe
        {
            get => GetInt32((int) Columns.Konfiggruppe);
            set => this[(int) Columns.Konfiggruppe] = value;
        }

        public int Artikel
        {
            get => GetInt32((int) Columns.Artikel);
            set => this[(int) Columns.Artikel] = value;
        }

        public int PosTyp
        {
            get => GetInt32((int) Columns.PosTyp);
            set => this[(int) Columns.PosTyp] = value;
        }

        /// <summary>
        /// Selektiert, Empfohlen, Rabatt, Zuschlag and IgnoreMultiplier are exposed as raw bytes
        /// through GetByte, with no conversion to bool.
        /// </summary>
        public byte Selektiert
        {
            get => GetByte((int) Columns.Selektiert);
            set => this[(int) Columns.Selektiert] = value;
        }

        public byte Empfohlen
        {
            get => GetByte((int) Columns.Empfohlen);
            set => this[(int) Columns.Empfohlen] = value;
        }

        /// <summary>
        /// Unlike the byte flags above, Name and Preis are typed as bool and go through
        /// DecodeIntBool and EncodeIntBool rather than the indexer. Callers therefore see true or
        /// false, not the stored value.
        /// </summary>
        public bool Name
        {
            get => DecodeIntBool((int) Columns.Name);
            set => EncodeIntBool((int) Columns.Name, value);
        }

        public bool Preis
        {
            get => DecodeIntBool((int) Columns.Preis);
            set => EncodeIntBool((int) Columns.Preis, value);
        }

        public int Sort
        {
            get => GetInt32((int) Columns.Sort);
            set => this[(int) Columns.Sort] = value;
        }

        public byte Rabatt
        {
            get => GetByte((int) Columns.Rabatt);
            set => this[(int) Columns.Rabatt] = value;
        }

        public byte Zuschlag
        {
            get => GetByte((int) Columns.Zuschlag);
            set => this[(int) Columns.Zuschlag] = value;
        }

        /// <summary>
        /// Min, Max, Initial and Standardpreis are decimals read through GetDecimal. No rule
        /// between Min and Max is enforced here.
        /// </summary>
        public decimal Min
        {
            get => GetDecimal((int) Columns.Min);
            set => this[(int) Columns.Min] = value;
        }

        public decimal Max
        {
            get => GetDecimal((int) Columns.Max);
            set => this[(int) Columns.Max] = value;
        }

        public decimal Initial
        {
            get => GetDecimal((int) Columns.Initial);
            set => this[(int) Columns.Initial] = value;
        }

        public decimal Standardpreis
        {
            get => GetDecimal((int) Columns.Standardpreis);
            set => this[(int) Columns.Standardpreis] = value;
        }

        public byte IgnoreMultiplier
        {
            get => GetByte((int) Columns.IgnoreMultiplier);
            set => this[(int) Columns.IgnoreMultiplier] = value;
        }

        /// <summary>
        /// Sixteen registrations, one for each enum member from ID 0 to IgnoreMultiplier 15.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kKonfigitem");
            RegisterColumn((int) Columns.Konfiggruppe, "kKonfiggruppe");
            RegisterColumn((int) Columns.Artikel, "kArtikel");
            RegisterColumn((int) Columns.PosTyp, "nPosTyp");
            RegisterColumn((int) Columns.Selektiert, "bSelektiert");
            RegisterColumn((int) Columns.Empfohlen, "bEmpfohlen");
            RegisterColumn((int) Columns.Name, "bName");
            RegisterColumn((int) Columns.Preis, "bPreis");
            RegisterColumn((int) Columns.Sort, "nSort");
            RegisterColumn((int) Columns.Rabatt, "bRabatt");
            RegisterColumn((int) Columns.Zuschlag, "bZuschlag");
            RegisterColumn((int) Columns.Min, "fMin");
            RegisterColumn((int) Columns.Max, "fMax");
            RegisterColumn((int) Columns.Initial, "fInitial");
            RegisterColumn((int) Columns.Standardpreis, "fStandardpreis");
            RegisterColumn((int) Columns.IgnoreMultiplier, "bIgnoreMultiplier");
        }
    }

    /// <summary>
    /// Row for tkonfigitempreis, linking a configuration item to a customer group, tax class and
    /// shop with a decimal price and a byte type.
    /// </summary>
    public sealed class TKonfigitempreis : WawiTable
    {
        /// <summary>
        /// The enum has no ID member. The six ordinals 0 to 5 pair with the six registrations
        /// below.
        /// </summary>
        public enum Columns
        {
            Konfigitem = 0,
            Kundengruppe = 1,
            Steuerklasse = 2,
            Preis = 3,
            Shop = 4,
            Typ = 5
        }

        public TKonfigitempreis() : base(typeof(Columns))
        {
        }

        public override string TableName => "tkonfigitempreis";

        public int Konfigitem
        {
            get => GetInt32((int) Columns.Konfigitem);
            set => this[(int) Columns.Konfigitem] = value;
        }

        public int Kundengruppe
        {
            get => GetInt32((int) Columns.Kundengruppe);
            set => this[(int) Columns.Kundengruppe] = value;
        }

        public int Steuerklasse
        {
            get => GetInt32((int) Columns.Steuerklasse);
            set => this[(int) Columns.Steuerklasse] = value;
        }

        public decimal Preis
        {
            get => GetDecimal((int) Columns.Preis);
            set => this[(int) Columns.Preis] = value;
        }

        public int Shop
        {
            get => GetInt32((int) Columns.Shop);
            set => this[(int) Columns.Shop] = value;
        }

        /// <summary>
        /// Typ is kept as a raw byte, and its values are not interpreted here.
        /// </summary>
        public byte Typ
        {
            get => GetByte((int) Columns.Typ);
            set => this[(int) Columns.Typ] = value;
        }

        /// <summary>
        /// The column names here differ from the property names only by their prefix, for example
        /// Preis maps to fPreis.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Konfigitem, "kKonfigitem");
            RegisterColumn((int) Columns.Kundengruppe, "kKundengruppe");
            RegisterColumn((int) Columns.Steuerklasse, "kSteuerklasse");
            RegisterColumn((int) Columns.Preis, "fPreis");
            RegisterColumn((int) Columns.Shop, "kShop");
            RegisterColumn((int) Columns.Typ, "nTyp");
        }
    }

    /// <summary>
    /// Row for tkonfigitemsprache, holding a name and description per configuration item and
    /// language. The static GetLanguage picks the row to show for a shop.
    /// </summary>
    public sealed class TKonfigitemsprache : WawiTable
    {
        public enum Columns
        {
            Konfigitem = 0,
            Sprache = 1,
            Name = 2,
            Beschreibung = 3
        }

        public TKonfigitemsprache() : base(typeof(Columns))
        {
        }

        public override string TableName => "tkonfigitemsprache";

        /// <summary>
        /// Columns has no ID member, so the base is told there is no identity column.
        /// </summary>
        public override bool HasId => false;

        /// <summary>
        /// Unlike the integer keys elsewhere, this key is exposed as text. The getter returns null
        /// for a null cell and otherwise the value's ToString form, so a stored 42 reads as "42".
        /// The setter stores the string as given.
        /// </summary>
        public string Konfigitem
        {
            get => this[(int) Columns.Konfigitem]?.ToString();
            set => this[(int) Columns.Konfigitem] = value;
        }

        public int Sprache
        {
            get => GetInt32((int) Columns.Sprache);
            set => this[(int) Columns.Sprache] = value;
        }

        public string Name
        {
            get => (string) this[(int) Columns.Name];
            set => this[(int) Columns.Name] = value;
        }

        public string Beschreibung
        {
            get => (string) this[(int) Columns.Beschreibung];
            set => this[(int) Columns.Beschreibung] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Konfigitem, "kKonfigitem");
            RegisterColumn((int) Columns.Sprache, "kSprache");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.Beschreibung, "cBeschreibung");
        }

        /// <summary>
        /// Looks up the text row for the item in the language from the shop's settings. If that
        /// language is missing or has no row, it retries with the standard language. It returns
        /// null when neither lookup finds a row. The unicorn connector is used only to load
        /// settings, and every row query goes through wawi.
        /// </summary>
        public static TKonfigitemsprache GetLanguage(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
            TKonfigitem tKonfigitem)
        {
            TKonfigitemsprache tKonfigitemsprache = null;

            // Settings come from the unicorn connector for this shop. The third argument is passed
            // as false.
            var settings = SettingsConnector.LoadSettings(unicorn, shop, false);
            var language = settings.Language;

            // A shop without a configured language skips its query and goes straight to the
            // standard-language fallback.
            if (language != null)
            {
                // Filters by the item's Id and the language's WawiId, and takes only the first
                // matching row.
                tKonfigitemsprache = wawi.Select<TKonfigitemsprache>()
                    .Where(Columns.Konfigitem, tKonfigitem.Id)
                    .Where(Columns.Sprache, language.WawiId)
                    .ExecuteFirst();
            }

            // A row in the shop language wins, and the fallback query is not run.
            if (tKonfigitemsprache != null)
            {
                return tKonfigitemsprache;
            }

            // The standard language can be the same one already tried. In that case the second
            // query repeats the first and finds nothing new.
            language = TSpracheUsed.GetStandard(wawi);

            // If no standard language exists, the null from the first attempt is kept.
            if (language != null)
            {
                tKonfigitemsprache = wawi.Select<TKonfigitemsprache>()
                    .Where(Columns.Konfigitem, tKonfigitem.Id)
                    .Where(Columns.Sprache, language.WawiId)
                    .ExecuteFirst();
            }


            // Null here means neither the shop language nor the standard language had a row for
            // this item.
            return tKonfigitemsprache;
        }
    }

    /// <summary>
    /// Row for tkontodaten, with an identity column and references to a customer or supplier. Every
    /// bank and card field is stored and returned as a string, with no format checks in this class.
    /// </summary>
    public sealed class TKontodaten : WawiTable
    {
        public enum Columns
        {
            ID = 0,
            Kunde = 1,
            Lieferant = 2,
            BankName = 3,
            BLZ = 4,
            KontoNr = 5,
            KartenNr = 6,
            Gueltigkeit = 7,
            CVV = 8,
            KartenTyp = 9,
            Inhaber = 10,
            IBAN = 11,
            BIC = 12
        }

        public TKontodaten() : base(typeof(Columns))
        {
        }

        public override string TableName => "tkontodaten";

        /// <summary>
        /// Kunde and Lieferant are plain integer references read through GetInt32. Nothing here
        /// requires exactly one of them to be set.
        /// </summary>
        public int Kunde
        {
            get => GetInt32((int) Columns.Kunde);
            set => this[(int) Columns.Kunde] = value;
        }

        public int Lieferant
        {
            get => GetInt32((int) Columns.Lieferant);
            set => this[(int) Columns.Lieferant] = value;
        }

        public string BankName
        {
            get => (string) this[(int) Columns.BankName];
            set => this[(int) Columns.BankName] = value;
        }

        public string BLZ
        {
            get => (string) this[(int) Columns.BLZ];
            set => this[(int) Columns.BLZ] = value;
        }

        public string KontoNr
        {
            get => (string) this[(int) Columns.KontoNr];
            set => this[(int) Columns.KontoNr] = value;
        }

        public string KartenNr
        {
            get => (string) this[(int) Columns.KartenNr];
            set => this[(int) Columns.KartenNr] = value;
        }

        /// <summary>
        /// Gueltigkeit is kept as a string, not a date, so no parsing or validation takes place.
        /// </summary>
        public string Gueltigkeit
        {
            get => (string) this[(int) Columns.Gueltigkeit];
            set => this[(int) Columns.Gueltigkeit] = value;
        }

        public string CVV
        {
            get => (string) this[(int) Columns.CVV];
            set => this[(int) Columns.CVV] = value;
        }

        public string KartenTyp
        {
            get => (string) this[(int) Columns.KartenTyp];
            set => this[(int) Columns.KartenTyp] = value;
        }

        public string Inhaber
        {
            get => (string) this[(int) Columns.Inhaber];
            set => this[(int) Columns.Inhaber] = value;
        }

        public string IBAN
        {
            get => (string) this[(int) Columns.IBAN];
            set => this[(int) Columns.IBAN] = value;
        }

        public string BIC
        {
            get => (string) this[(int) Columns.BIC];
            set => this[(int) Columns.BIC] = value;
        }

        /// <summary>
        /// Thirteen registrations, one for each enum member from ID 0 to BIC 12.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kKontoDaten");
            RegisterColumn((int) Columns.Kunde, "kKunde");
            RegisterColumn((int) Columns.Lieferant, "kLieferant");
            RegisterColumn((int) Columns.BankName, "cBankName");
            RegisterColumn((int) Columns.BLZ, "cBLZ");
            RegisterColumn((int) Columns.KontoNr, "cKontoNr");
            RegisterColumn((int) Columns.KartenNr, "cKartenNr");
            RegisterColumn((int) Columns.Gueltigkeit, "cGueltigkeit");
            RegisterColumn((int) Columns.CVV, "cCVV");
            RegisterColumn((int) Columns.KartenTyp, "cKartenTyp");
            RegisterColumn((int) Columns.Inhaber, "cInhaber");
            RegisterColumn((int) Columns.IBAN, "cIBAN");
            RegisterColumn((int) Columns.BIC, "cBIC");
        }
    }

    /// <summary>
    /// Row for tkunde with fifty columns, plus conversions into the delete, insert and update input
    /// objects. The collection forms map each row through the matching single-row method.
    /// </summary>
    public sealed class TKunde : WawiTable
    {
        /// <summary>
        /// Ordinals run from ID 0 to Mahnrhytmus 49. The ID ordinal is registered as kKunde but has
        /// no property in this class.
        /// </summary>
        public enum Columns
        {
            ID = 0,
            InetKunde = 1,
            KundenKategorie = 2,
            KundenNr = 3,
            Firma = 4,
            Anrede = 5,
            Titel = 6,
            Vorname = 7,
            Name = 8,
            Strasse = 9,
            PLZ = 10,
            Ort = 11,
            Land = 12,
            Tel = 13,
            Fax = 14,
            EMail = 15,
            Anmerkung = 16,
            Erstellt = 17,
            Aktiv = 18,
            Mobil = 19,
            Haendler = 20,
            Rabatt = 21,
            USTID = 22,
            Newsletter = 23,
            Zusatz = 24,
            ZHaenden = 25,
            EbayName = 26,
            Buyer = 27,
            AdressZusatz = 28,
            Geburtstag = 29,
            WWW = 30,
            Sperre = 31,
            PostID = 32,
            KundenGruppe = 33,
            Drittland = 34,
            Zahlungsziel = 35,
            Sprache = 36,
            ISO = 37,
            Bundesland = 38,
            Herkunft = 39,
            KassenKunde = 40,
            Status = 41,
            HRNr = 42,
            Zahlungsart = 43,
            Debitorennr = 44,
            SteuerNr = 45,
            Kreditlimit = 46,
            KundenDrucktext = 47,
            Mahnstopp = 48,
            Mahnrhytmus = 49
        }

        public TKunde() : base(typeof(Columns))
        {
        }

        public override string TableName => "tkunde";

        public int InetKunde
        {
            get => GetInt32((int) Columns.InetKunde);
            set => this[(int) Columns.InetKunde] = value;
        }

        public int KundenKategorie
        {
            get => GetInt32((int) Columns.KundenKategorie);
            set => this[(int) Columns.KundenKategorie] = value;
        }

        public string KundenNr
        {
            get => (string) this[(int) Columns.KundenNr];
            set => this[(int) Columns.KundenNr] = value;
        }

        public string Firma
        {
            get => (string) this[(int) Columns.Firma];
            set => this[(int) Columns.Firma] = value;
        }

        public string Anrede
        {
            get => (string) this[(int) Columns.Anrede];
            set => this[(int) Columns.Anrede] = value;
        }

        public string Titel
        {
            get => (string) this[(int) Columns.Titel];
            set => this[(int) Columns.Titel] = value;
        }

        public string Vorname
        {
            get => (string) this[(int) Columns.Vorname];
            set => this[(int) Columns.Vorname] = value;
        }

        public string Name
        {
            get => (string) this[(int) Columns.Name];
            set => this[(int) Columns.Name] = value;
        }

        public string Strasse
        {
            get => (string) this[(int) Columns.Strasse];
            set => this[(int) Columns.Strasse] = value;
        }

        public string PLZ
        {
            get => (string) this[(int) Columns.PLZ];
            set => this[(int) Columns.PLZ] = value;
        }

        public string Ort
        {
            get => (string) this[(int) Columns.Ort];
            set => this[(int) Columns.Ort] = value;
        }

        public string Land
        {
            get => (string) this[(int) Columns.Land];
            set => this[(int) Columns.Land] = value;
        }

        public string Tel
        {
            get => (string) this[(int) Columns.Tel];
            set => this[(int) Columns.Tel] = value;
        }

        public string Fax
        {
            get => (string) this[(int) Columns.Fax];
            set => this[(int) Columns.Fax] = value;
        }

        public string EMail
        {
            get => (string) this[(int) Columns.EMail];
            set => this[(int) Columns.EMail] = value;
        }

        public string Anmerkung
        {
            get => (string) this[(int) Columns.Anmerkung];
            set => this[(int) Columns.Anmerkung] = value;
        }

        /// <summary>
        /// The cast is an unboxing conversion. The cell must hold a DateTime or null, and any other
        /// boxed type throws InvalidCastException.
        /// </summary>
        public DateTime? Erstellt
        {
            get => (DateTime?) this[(int) Columns.Erstellt];
            set => this[(int) Columns.Erstellt] = value;
        }

        /// <summary>
        /// Aktiv, Haendler, Newsletter, Sperre and KassenKunde are plain strings, so no conversion
        /// is applied when they are read or written.
        /// </summary>
        public string Aktiv
        {
            get => (string) this[(int) Columns.Aktiv];
            set => this[(int) Columns.Aktiv] = value;
        }

        public string Mobil
        {
            get => (string) this[(int) Columns.Mobil];
            set => this[(int) Columns.Mobil] = value;
        }

        public string Haendler
        {
            get => (string) this[(int) Columns.Haendler];
            set => this[(int) Columns.Haendler] = value;
        }

        /// <summary>
        /// The customer's own discount is read through GetDecimal. It is independent of the
        /// category discounts computed in TKategorieRabatt.
        /// </summary>
        public decimal Rabatt
        {
            get => GetDecimal((int) Columns.Rabatt);
            set => this[(int) Columns.Rabatt] = value;
        }

        public string USTID
        {
            get => (string) this[(int) Columns.USTID];
            set => this[(int) Columns.USTID] = value;
        }

        public string Newsletter
        {
            get => (string) this[(int) Columns.Newsletter];
            set => this[(int) Columns.Newsletter] = value;
        }

        public string Zusatz
        {
            get => (string) this[(int) Columns.Zusatz];
            set => this[(int) Columns.Zusatz] = value;
        }

        public string ZHaenden
        {
            get => (string) this[(int) Columns.ZHaenden];
            set => this[(int) Columns.ZHaenden] = value;
        }

        public string EbayName
        {
            get => (string) this[(int) Columns.EbayName];
            set => this[(int) Columns.EbayName] = value;
        }

        public int Buyer
        {
            get => GetInt32((int) Columns.Buyer);
            set => this[(int) Columns.Buyer] = value;
        }

        public string AdressZusatz
        {
            get => (string) this[(int) Columns.AdressZusatz];
            set => this[(int) Columns.AdressZusatz] = value;
        }

        /// <summary>
        /// Geburtstag is a string column, not a date like Erstellt, so it is never parsed.
        /// </summary>
        public string Geburtstag
        {
            get => (string) this[(int) Columns.Geburtstag];
            set => this[(int) Columns.Geburtstag] = value;
        }

        public string WWW
        {
            get => (string) this[(int) Columns.WWW];
            set => this[(int) Columns.WWW] = value;
        }

        public string Sperre
        {
            get => (string) this[(int) Columns.Sperre];
            set => this[(int) Columns.Sperre] = value;
        }

        public string PostID
        {
            get => (string) this[(int) Columns.PostID];
            set => this[(int) Columns.PostID] = value;
        }

        public int KundenGruppe
        {
            get => GetInt32((int) Columns.KundenGruppe);
            set => this[(int) Columns.KundenGruppe] = value;
        }

        /// <summary>
        /// Drittland and Mahnstopp are raw bytes. Zahlungsziel, Kreditlimit and Mahnrhytmus are
        /// integers, and none of them are range-checked here.
        /// </summary>
        public byte Drittland
        {
            get => GetByte((int) Columns.Drittland);
            set => this[(int) Columns.Drittland] = value;
        }

        public int Zahlungsziel
        {
            get => GetInt32((int) Columns.Zahlungsziel);
            set => this[(int) Columns.Zahlungsziel] = value;
        }

        public int Sprache
        {
            get => GetInt32((int) Columns.Sprache);
            set => this[(int) Columns.Sprache] = value;
        }

        public string ISO
        {
            get => (string) this[(int) Columns.ISO];
            set => this[(int) Columns.ISO] = value;
        }

        public string Bundesland
        {
            get => (string) this[(int) Columns.Bundesland];
            set => this[(int) Columns.Bundesland] = value;
        }

        public string Herkunft
        {
            get => (string) this[(int) Columns.Herkunft];
            set => this[(int) Columns.Herkunft] = value;
        }

        public string KassenKunde
        {
            get => (string) this[(int) Columns.KassenKunde];
            set => this[(int) Columns.KassenKunde] = value;
        }

        public string Status
        {
            get => (string) this[(int) Columns.Status];
            set => this[(int) Columns.Status] = value;
        }

        public string HRNr
        {
            get => (string) this[(int) Columns.HRNr];
            set => this[(int) Columns.HRNr] = value;
        }

        public int Zahlungsart
        {
            get => GetInt32((int) Columns.Zahlungsart);
            set => this[(int) Columns.Zahlungsart] = value;
        }

        public int Debitorennr
        {
            get => GetInt32((int) Columns.Debitorennr);
            set => this[(int) Columns.Debitorennr] = value;
        }

        public string SteuerNr
        {
            get => (string) this[(int) Columns.SteuerNr];
            set => this[(int) Columns.SteuerNr] = value;
        }

        public int Kreditlimit
        {
            get => GetInt32((int) Columns.Kreditlimit);
            set => this[(int) Columns.Kreditlimit] = value;
        }

        public int KundenDrucktext
        {
            get => GetInt32((int) Columns.KundenDrucktext);
            set => this[(int) Columns.KundenDrucktext] = value;
        }

        public byte Mahnstopp
        {
            get => GetByte((int) Columns.Mahnstopp);
            set => this[(int) Columns.Mahnstopp] = value;
        }

        public int Mahnrhytmus
        {
            get => GetInt32((int) Columns.Mahnrhytmus);
            set => this[(int) Columns.Mahnrhytmus] = value;
        }

        /// <summary>
        /// Each call pairs an enum ordinal with its column name. The Mahnrhytmus member maps to a
        /// column spelled nMahnrhythmus, so renaming either side must keep this pairing as written.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kKunde");
            RegisterColumn((int) Columns.InetKunde, "kInetKunde");
            RegisterColumn((int) Columns.KundenKategorie, "kKundenKategorie");
            RegisterColumn((int) Columns.KundenNr, "cKundenNr");
            RegisterColumn((int) Columns.Firma, "cFirma");
            RegisterColumn((int) Columns.Anrede, "cAnrede");
            RegisterColumn((int) Columns.Titel, "cTitel");
            RegisterColumn((int) Columns.Vorname, "cVorname");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.Strasse, "cStrasse");
            RegisterColumn((int) Columns.PLZ, "cPLZ");
            RegisterColumn((int) Columns.Ort, "cOrt");
            RegisterColumn((int) Columns.Land, "cLand");
            RegisterColumn((int) Columns.Tel, "cTel");
            RegisterColumn((int) Columns.Fax, "cFax");
            RegisterColumn((int) Columns.EMail, "cEMail");
            RegisterColumn((int) Columns.Anmerkung, "cAnmerkung");
            RegisterColumn((int) Columns.Erstellt, "dErstellt");
            RegisterColumn((int) Columns.Aktiv, "cAktiv");
            RegisterColumn((int) Columns.Mobil, "cMobil");
            RegisterColumn((int) Columns.Haendler, "cHaendler");
            RegisterColumn((int) Columns.Rabatt, "fRabatt");
            RegisterColumn((int) Columns.USTID, "cUSTID");
            RegisterColumn((int) Columns.Newsletter, "cNewsletter");
            RegisterColumn((int) Columns.Zusatz, "cZusatz");
            RegisterColumn((int) Columns.ZHaenden, "cZHaenden");
            RegisterColumn((int) Columns.EbayName, "cEbayName");
            RegisterColumn((int) Columns.Buyer, "kBuyer");
            RegisterColumn((int) Columns.AdressZusatz, "cAdressZusatz");
            RegisterColumn((int) Columns.Geburtstag, "cGeburtstag");
            RegisterColumn((int) Columns.WWW, "cWWW");
            RegisterColumn((int) Columns.Sperre, "cSperre");
            RegisterColumn((int) Columns.PostID, "cPostID");
            RegisterColumn((int) Columns.KundenGruppe, "kKundenGruppe");
            RegisterColumn((int) Columns.Drittland, "nDrittland");
            RegisterColumn((int) Columns.Zahlungsziel, "nZahlungsziel");
            RegisterColumn((int) Columns.Sprache, "kSprache");
            RegisterColumn((int) Columns.ISO, "cISO");
            RegisterColumn((int) Columns.Bundesland, "cBundesland");
            RegisterColumn((int) Columns.Herkunft, "cHerkunft");
            RegisterColumn((int) Columns.KassenKunde, "cKassenKunde");
            RegisterColumn((int) Columns.Status, "cStatus");
            RegisterColumn((int) Columns.HRNr, "cHRNr");
            RegisterColumn((int) Columns.Zahlungsart, "kZahlungsart");
            RegisterColumn((int) Columns.Debitorennr, "nDebitorennr");
            RegisterColumn((int) Columns.SteuerNr, "cSteuerNr");
            RegisterColumn((int) Columns.Kreditlimit, "nKreditlimit");
            RegisterColumn((int) Columns.KundenDrucktext, "kKundenDrucktext");
            RegisterColumn((int) Columns.Mahnstopp, "nMahnstopp");
            RegisterColumn((int) Columns.Mahnrhytmus, "nMahnrhythmus");
        }

        /// <summary>
        /// The null-conditional operator passes a null list through as null. Otherwise it returns a
        /// new list with one delete input per row, in the same order.
        /// </summary>
        public static List<JtlDbType_spKundeDelete_Input> ConvertToSpKundeDelete_Input(List<TKunde> tKundeList)
        {
            return tKundeList?.Select(tKunde => tKunde.ConvertToSpKundeDelete_Input()).ToList();
        }

        /// <summary>
        /// The input object is built from this row instance. Which columns it reads is decided by
        /// the constructor of that input type.
        /// </summary>
        public JtlDbType_spKundeDelete_Input ConvertToSpKundeDelete_Input()
        {
            return new JtlDbType_spKundeDelete_Input(this);
        }

        /// <summary>
        /// Each dictionary key becomes the internal id of its input. For example, entries 7 and 9
        /// give two inputs with internal ids 7 and 9, in the dictionary's enumeration order. This
        /// version has no null check, so a null dictionary makes Enumerable.Select throw
        /// ArgumentNullException.
        /// </summary>
        public static List<JtlDbType_spKundeInsert_Input> ConvertToSpKundeInsert_Input(
            Dictionary<int, TKunde> tInternalIdKundeList)
        {
            return tInternalIdKundeList.Select(tKunde => tKunde.Value.ConvertToSpKundeInsert_Input(tKunde.Key))
                .ToList();
        }

        /// <summary>
        /// A single row converted without an explicit id gets internal id 1. Collections should go
        /// through the dictionary overload so that each row keeps its own key.
        /// </summary>
        public JtlDbType_spKundeInsert_Input ConvertToSpKundeInsert_Input(int internalId = 1)
        {
            return new JtlDbType_spKundeInsert_Input(internalId, this);
        }

        /// <summary>
        /// Like the delete conversion, a null list returns null and each row maps to one update
        /// input in order.
        /// </summary>
        public static List<JtlDbType_spKundeUpdate_Input> ConvertToSpKundeUpdate_Input(List<TKunde> tKundeList)
        {
            return tKundeList?.Select(tKunde => tKunde.ConvertToSpKundeUpdate_Input()).ToList();
        }

        public JtlDbType_spKundeUpdate_Input ConvertToSpKundeUpdate_Input()
        {
            return new JtlDbType_spKundeUpdate_Input(this);
        }
    }
}
