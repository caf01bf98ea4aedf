/*
 * Maps rows of tbestellung onto typed properties and turns them into Bestellung objects for the
 * rest of the program. As in the other table classes, Columns gives each value its index,
 * RegisterColumns binds those indices to database names, and the properties go through the
 * inherited indexer and typed helpers. Static helpers query through a DatabaseConnector: one
 * filters on KomplettAusgeliefert, one loads by key and converts, and one tries several
 * InetBestellNr keys built from the shop order number and marketplace. Conversion copies the row's
 * own columns first, then looks up customer, delivery address and payment type in other tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TBestellung : WawiTable
    {
        /// <summary>
        /// Indices follow member order, from ID at 0 to SplitBestellung at 53. KBestellung and
        /// kBestellung are both aliases of ID, so either spelling reaches the kBestellung column.
        /// </summary>
        public enum Columns
        {
            ID,
            Rechnung_kRechnung,
            Benutzer_kBenutzer,
            Adresse_kAdresse,
            Text_kText,
            Kunde_kKunde,
            BestellNr,
            Type,
            Anmerkung,
            Erstellt,
            Zahlungsziel,
            VersandArt_kVersandArt,
            VersandBruttoPreis,
            Rabatt,
            InetBestellung,
            VersandInfo,
            Versandt,
            IdentCode,
            Beschreibung,
            Inet,
            Lieferdatum,
            BestellHinweis,
            Erloeskonto,
            Waehrung,
            Faktor,
            Shop,
            Firma,
            Logistik,
            Platform,
            Sprache,
            Gutschein,
            Gedruckt,
            MailVersandt,
            InetBestellNr,
            ZahlungsArt,
            LieferAdresse,
            RechnungsAdresse,
            IGL,
            UStFrei,
            Status,
            VersandMail,
            ZahlungsMail,
            UserName,
            Verwendungszweck,
            Skonto,
            Color,
            Storno,
            ModulID,
            ZahlungsTyp,
            HatUpload,
            ZusatzGewicht,
            KomplettAusgeliefert,
            Bezahlt,
            SplitBestellung,
            KBestellung = ID, kBestellung = ID
        }

        public TBestellung() : base(typeof (Columns))
        {
        }

        public override string TableName
        {
            get { return "tbestellung"; }
        }

        public long Rechnung_kRechnung
        {
            get { return this.GetInt64((int) Columns.Rechnung_kRechnung); }
            set { this[(int) Columns.Rechnung_kRechnung] = value; }
        }

        public long Benutzer_kBenutzer
        {
            get { return this.GetInt64((int) Columns.Benutzer_kBenutzer); }
            set { this[(int) Columns.Benutzer_kBenutzer] = value; }
        }

        public long Adresse_kAdresse
        {
            get { return this.GetInt64((int) Columns.Adresse_kAdresse); }
            set { this[(int) Columns.Adresse_kAdresse] = value; }
        }

        public long Text_kText
        {
            get { return this.GetInt64((int) Columns.Text_kText); }
            set { this[(int) Columns.Text_kText] = value; }
        }

        public long Kunde_kKunde
        {
            get { return this.GetInt64((int) Columns.Kunde_kKunde); }
            set { this[(int) Columns.Kunde_kKunde] = value; }
        }

        public string BestellNr
        {
            get { return (string) this[(int) Columns.BestellNr]; }
            set { this[(int) Columns.BestellNr] = value; }
        }

        public string Type
        {
            get { return (string) this[(int) Columns.Type]; }
            set { this[(int) Columns.Type] = value; }
        }

        public string Anmerkung
        {
            get { return (string) this[(int) Columns.Anmerkung]; }
            set { this[(int) Columns.Anmerkung] = value; }
        }

        /// <summary>
        /// Date columns are unboxed directly to DateTime?, so a null in the row comes back as a
        /// null date rather than a default date.
        /// </summary>
        public DateTime? Erstellt
        {
            get { return (DateTime?) this[(int) Columns.Erstellt]; }
            set { this[(int) Columns.Erstellt] = value; }
        }

        public byte Zahlungsziel
        {
            get { return this.GetByte((int) Columns.Zahlungsziel); }
            set { this[(int) Columns.Zahlungsziel] = value; }
        }

        public long VersandArt_kVersandArt
        {
            get { return this.GetInt64((int) Columns.VersandArt_kVersandArt); }
            set { this[(int) Columns.VersandArt_kVersandArt] = value; }
        }

        public float VersandBruttoPreis
        {
            get { return this.GetSingle((int) Columns.VersandBruttoPreis); }
            set { this[(int) Columns.VersandBruttoPreis] = value; }
        }

        public float Rabatt
        {
            get { return this.GetSingle((int) Columns.Rabatt); }
            set { this[(int) Columns.Rabatt] = value; }
        }

        /// <summary>
        /// InetBestellung is the long kInetBestellung key. InetBestellNr further down is the text
        /// order number that the shop lookup searches.
        /// </summary>
        public long InetBestellung
        {
            get { return this.GetInt64((int) Columns.InetBestellung); }
            set { this[(int) Columns.InetBestellung] = value; }
        }

        public string VersandInfo
        {
            get { return (string) this[(int) Columns.VersandInfo]; }
            set { this[(int) Columns.VersandInfo] = value; }
        }

        public DateTime? Versandt
        {
            get { return (DateTime?) this[(int) Columns.Versandt]; }
            set { this[(int) Columns.Versandt] = value; }
        }

        public string IdentCode
        {
            get { return (string) this[(int) Columns.IdentCode]; }
            set { this[(int) Columns.IdentCode] = value; }
        }

        public string Beschreibung
        {
            get { return (string) this[(int) Columns.Beschreibung]; }
            set { this[(int) Columns.Beschreibung] = value; }
        }

        public string Inet
        {
            get { return (string) this[(int) Columns.Inet]; }
            set { this[(int) Columns.Inet] = value; }
        }

        public DateTime? Lieferdatum
        {
            get { return (DateTime?) this[(int) Columns.Lieferdatum]; }
            set { this[(int) Columns.Lieferdatum] = value; }
        }

        public int BestellHinweis
        {
            get { return this.GetInt32((int) Columns.BestellHinweis); }
            set { this[(int) Columns.BestellHinweis] = value; }
        }

        public string Erloeskonto
        {
            get { return (string) this[(int) Columns.Erloeskonto]; }
            set { this[(int) Columns.Erloeskonto] = value; }
        }

        public string Waehrung
        {
            get { return (string) this[(int) Columns.Waehrung]; }
            set { this[(int) Columns.Waehrung] = value; }
        }

        public float Faktor
        {
            get { return this.GetSingle((int) Columns.Faktor); }
            set { this[(int) Columns.Faktor] = value; }
        }

        public int Shop
        {
            get { return this.GetInt32((int) Columns.Shop); }
            set { this[(int) Columns.Shop] = value; }
        }

        public int Firma
        {
            get { return this.GetInt32((int) Columns.Firma); }
            set { this[(int) Columns.Firma] = value; }
        }

        public int Logistik
        {
            get { return this.GetInt32((int) Columns.Logistik); }
            set { this[(int) Columns.Logistik] = value; }
        }

        /// <summary>
        /// Platform is a byte from nPlatform, stored as a raw number with no mapping in this class.
        /// </summary>
        public byte Platform
        {
            get { return this.GetByte((int) Columns.Platform); }
            set { this[(int) Columns.Platform] = value; }
        }

        public int Sprache
        {
            get { return this.GetInt32((int) Columns.Sprache); }
            set { this[(int) Columns.Sprache] = value; }
        }

        public float Gutschein
        {
            get { return this.GetSingle((int) Columns.Gutschein); }
            set { this[(int) Columns.Gutschein] = value; }
        }

        public DateTime? Gedruckt
        {
            get { return (DateTime?) this[(int) Columns.Gedruckt]; }
            set { this[(int) Columns.Gedruckt] = value; }
        }

        public DateTime? MailVersandt
        {
            get { return (DateTime?) this[(int) Columns.MailVersandt]; }
            set { this[(int) Columns.MailVersandt] = value; }
        }

        /// <summary>
        /// Each lookup in GetByShopId compares this column with a key built from Bestellung.ShopId,
        /// which may be followed by a space and the marketplace.
        /// </summary>
        public string InetBestellNr
        {
            get { return (string) this[(int) Columns.InetBestellNr]; }
            set { this[(int) Columns.InetBestellNr] = value; }
        }

        public int ZahlungsArt
        {
            get { return this.GetInt32((int) Columns.ZahlungsArt); }
            set { this[(int) Columns.ZahlungsArt] = value; }
        }
        /// <summary>
        /// LieferAdresse and RechnungsAdresse hold int keys from kLieferAdresse and
        /// kRechnungsAdresse, while Adresse_kAdresse is a long.
        /// </summary>
        public int LieferAdresse
        {
            get { return this.GetInt32((int) Columns.LieferAdresse); }
            set { this[(int) Columns.LieferAdresse] = value; }
        }
        public int RechnungsAdresse
        {
            get { return this.GetInt32((int) Columns.RechnungsAdresse); }
            set { this[(int) Columns.RechnungsAdresse] = value; }
        }

        public byte IGL
        {
            get { return this.GetByte((int) Columns.IGL); }
            set { this[(int) Columns.IGL] = value; }
        }

        public byte UStFrei
        {
            get { return this.GetByte((int) Columns.UStFrei); }
            set { this[(int) Columns.UStFrei] = value; }
        }

        public string Status
        {
            get { return (string) this[(int) Columns.Status]; }
            set { this[(int) Columns.Status] = value; }
        }

        public DateTime? VersandMail
        {
            get { return (DateTime?) this[(int) Columns.VersandMail]; }
            set { this[(int) Columns.VersandMail] = value; }
        }

        public DateTime? ZahlungsMail
        {
            get { return (DateTime?) this[(int) Columns.ZahlungsMail]; }
            set { this[(int) Columns.ZahlungsMail] = value; }
        }

        public string UserName
        {
            get { return (string) this[(int) Columns.UserName]; }
            set { this[(int) Columns.UserName] = value; }
        }

        public string Verwendungszweck
        {
            get { return (string) this[(int) Columns.Verwendungszweck]; }
            set { this[(int) Columns.Verwendungszweck] = value; }
        }

        public float Skonto
        {
            get { return this.GetSingle((int) Columns.Skonto); }
            set { this[(int) Columns.Skonto] = value; }
        }

        public int Color
        {
            get { return this.GetInt32((int) Columns.Color); }
            set { this[(int) Columns.Color] = value; }
        }

        public byte Storno
        {
            get { return this.GetByte((int) Columns.Storno); }
            set { this[(int) Columns.Storno] = value; }
        }

        public string ModulID
        {
            get { return (string) this[(int) Columns.ModulID]; }
            set { this[(int) Columns.ModulID] = value; }
        }

        public int ZahlungsTyp
        {
            get { return this.GetInt32((int) Columns.ZahlungsTyp); }
            set { this[(int) Columns.ZahlungsTyp] = value; }
        }

        public int HatUpload
        {
            get { return this.GetInt32((int) Columns.HatUpload); }
            set { this[(int) Columns.HatUpload] = value; }
        }

        public float ZusatzGewicht
        {
            get { return this.GetSingle((int) Columns.ZusatzGewicht); }
            set { this[(int) Columns.ZusatzGewicht] = value; }
        }

        /// <summary>
        /// The column holds an integer, and DecodeIntBool and EncodeIntBool convert between it and
        /// bool. GetNonSent filters on this column with false.
        /// </summary>
        public bool KomplettAusgeliefert
        {
            get { return this.DecodeIntBool((int) Columns.KomplettAusgeliefert); }
            set { this.EncodeIntBool((int) Columns.KomplettAusgeliefert, value); }
        }

        public DateTime? Bezahlt
        {
            get { return (DateTime?) this[(int) Columns.Bezahlt]; }
            set { this[(int) Columns.Bezahlt] = value; }
        }

        public long SplitBestellung
        {
            get { return this.GetInt64((int) Columns.SplitBestellung); }
            set { this[(int) Columns.SplitBestellung] = value; }
        }

        /// <summary>
        /// Registers all 54 non-alias members, each once, under their database column names. The
        /// aliases need no call because they share ID's index 0.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kBestellung");
            RegisterColumn((int) Columns.Rechnung_kRechnung, "tRechnung_kRechnung");
            RegisterColumn((int) Columns.Benutzer_kBenutzer, "tBenutzer_kBenutzer");
            RegisterColumn((int) Columns.Adresse_kAdresse, "tAdresse_kAdresse");
            RegisterColumn((int) Columns.Text_kText, "tText_kText");
            RegisterColumn((int) Columns.Kunde_kKunde, "tKunde_kKunde");
            RegisterColumn((int) Columns.BestellNr, "cBestellNr");
            RegisterColumn((int) Columns.Type, "cType");
            RegisterColumn((int) Columns.Anmerkung, "cAnmerkung");
            RegisterColumn((int) Columns.Erstellt, "dErstellt");
            RegisterColumn((int) Columns.Zahlungsziel, "nZahlungsziel");
            RegisterColumn((int) Columns.VersandArt_kVersandArt, "tVersandArt_kVersandArt");
            RegisterColumn((int) Columns.VersandBruttoPreis, "fVersandBruttoPreis");
            RegisterColumn((int) Columns.Rabatt, "fRabatt");
            RegisterColumn((int) Columns.InetBestellung, "kInetBestellung");
            RegisterColumn((int) Columns.VersandInfo, "cVersandInfo");
            RegisterColumn((int) Columns.Versandt, "dVersandt");
            RegisterColumn((int) Columns.IdentCode, "cIdentCode");
            RegisterColumn((int) Columns.Beschreibung, "cBeschreibung");
            RegisterColumn((int) Columns.Inet, "cInet");
            RegisterColumn((int) Columns.Lieferdatum, "dLieferdatum");
            RegisterColumn((int) Columns.BestellHinweis, "kBestellHinweis");
            RegisterColumn((int) Columns.Erloeskonto, "cErloeskonto");
            RegisterColumn((int) Columns.Waehrung, "cWaehrung");
            RegisterColumn((int) Columns.Faktor, "fFaktor");
            RegisterColumn((int) Columns.Shop, "kShop");
            RegisterColumn((int) Columns.Firma, "kFirma");
            RegisterColumn((int) Columns.Logistik, "kLogistik");
            RegisterColumn((int) Columns.Platform, "nPlatform");
            RegisterColumn((int) Columns.Sprache, "kSprache");
            RegisterColumn((int) Columns.Gutschein, "fGutschein");
            RegisterColumn((int) Columns.Gedruckt, "dGedruckt");
            RegisterColumn((int) Columns.MailVersandt, "dMailVersandt");
            RegisterColumn((int) Columns.InetBestellNr, "cInetBestellNr");
            RegisterColumn((int) Columns.ZahlungsArt, "kZahlungsArt");
            RegisterColumn((int) Columns.LieferAdresse, "kLieferAdresse");
            RegisterColumn((int) Columns.RechnungsAdresse, "kRechnungsAdresse");
            RegisterColumn((int) Columns.IGL, "nIGL");
            RegisterColumn((int) Columns.UStFrei, "nUStFrei");
            RegisterColumn((int) Columns.Status, "cStatus");
            RegisterColumn((int) Columns.VersandMail, "dVersandMail");
            RegisterColumn((int) Columns.ZahlungsMail, "dZahlungsMail");
            RegisterColumn((int) Columns.UserName, "cUserName");
            RegisterColumn((int) Columns.Verwendungszweck, "cVerwendungszweck");
            RegisterColumn((int) Columns.Skonto, "fSkonto");
            RegisterColumn((int) Columns.Color, "kColor");
            RegisterColumn((int) Columns.Storno, "nStorno");
            RegisterColumn((int) Columns.ModulID, "cModulID");
            RegisterColumn((int) Columns.ZahlungsTyp, "nZahlungsTyp");
            RegisterColumn((int) Columns.HatUpload, "nHatUpload");
            RegisterColumn((int) Columns.ZusatzGewicht, "fZusatzGewicht");
            RegisterColumn((int) Columns.KomplettAusgeliefert, "nKomplettAusgeliefert");
            RegisterColumn((int) Columns.Bezahlt, "dBezahlt");
            RegisterColumn((int) Columns.SplitBestellung, "kSplitBestellung");
        }

        /// <summary>
        /// Selects tbestellung rows filtered on KomplettAusgeliefert against false, meaning orders
        /// not marked as fully delivered, and returns all of them as a list without loading related
        /// tables.
        /// </summary>
        public static List<TBestellung> GetNonSent(DatabaseConnector wawi)
        {
            return wawi.Select<TBestellung>().Where(TBestellung.Columns.KomplettAusgeliefert, false).Execute();
        }

        /// <summary>
        /// Loads the row with the given key and converts it, including the related lookups. When no
        /// row matches, a new TBestellung carrying only that Id is converted instead. Callers
        /// therefore still get a Bestellung whose WawiId equals wawiId for an unknown key, with its
        /// other fields taken from the otherwise empty row.
        /// </summary>
        public static Common.Interface.Bestellung GetBestellung(DatabaseConnector wawi, long wawiId)
        {
            TBestellung t = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, wawiId).ExecuteFirst();
            if (t == null)
            {
                t = new TBestellung();
                t.Id = wawiId;
            }
            return t.ToBestellung(wawi);
        }

        /// <summary>
        /// Finds the order row for a shop order by trying InetBestellNr keys in turn and returning
        /// the first hit. The first key depends on the settings: with the AppendToEnd strategy it
        /// is ShopId, a space and the marketplace; otherwise it is ShopId alone. After that, ShopId
        /// alone and then the appended form are tried. If the last key also matches nothing, the
        /// method returns whatever that final ExecuteFirst returns.
        /// </summary>
        public static TBestellung GetByShopId(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop,
            Common.Interface.Bestellung bestellung)
        {
            // Settings come from the unicorn database for this shop, while every order query below
            // goes to wawi.
            var settings = SettingsConnector.LoadSettings(unicorn, shop, false);
            bool useMarketplace = settings.UseMarketplaceOrderId;
            // withMarketplace is true only for the AppendToEnd strategy. Any other strategy value
            // leaves it false, so the first key is the bare ShopId.
            bool withMarketplace = settings.UseMarketplaceOrderIdStrategy == Common.Settings.ShopSettings.UseMarketplaceOrderIdStrategyEnum.AppendToEnd;

            string key;
            if(withMarketplace)
            {
                // For example, ShopId 1001 with marketplace X gives the key "1001 X"; the
                // separator is a single space.
                key = bestellung.ShopId + " " + bestellung.Shop.Marketplace;
            }
            else
            {
                key = bestellung.ShopId;
            }

            var tBestellung = wawi.Select<TBestellung>().Where(Columns.InetBestellNr, key).ExecuteFirst();
            if (tBestellung != null)
            {
                return tBestellung;
            }

            if(useMarketplace)
            {
                if(withMarketplace)
                {
                    key = bestellung.ShopId + " " + bestellung.Shop.Marketplace;
                }
                else
                {
                    key = bestellung.ShopId;
                }
            }
            else
            {
                if (withMarketplace)
                {
                    key = bestellung.ShopId + " " + bestellung.Shop.Marketplace;
                }
                else
                {
                    key = bestellung.ShopId;
                }
            }

            tBestellung = wawi.Select<TBestellung>().Where(Columns.InetBestellNr, key).ExecuteFirst();
            if (tBestellung != null)
            {
                return tBestellung;
            }

            // A fallback that does not depend on the settings: the bare shop order number, for
            // rows stored without a marketplace suffix.
            key = bestellung.ShopId;
            tBestellung = wawi.Select<TBestellung>().Where(Columns.InetBestellNr, key).ExecuteFirst();
            if (tBestellung != null)
            {
                return tBestellung;
            }


            // Last attempt with the marketplace appended, for rows stored in that form when the
            // settings did not ask for it. This result is returned whether or not a row was found.
            key = bestellung.ShopId + " " + bestellung.Shop.Marketplace;
            return wawi.Select<TBestellung>().Where(Columns.InetBestellNr, key).ExecuteFirst();
        }


        /// <summary>
        /// Copies this row's own columns into a new Bestellung without touching the database.
        /// Customer, delivery address and payment type are not set here; the overload that takes a
        /// connector fills them.
        /// </summary>
        public Bestellung ToBestellung()
        {
            var b = new Bestellung();
            b.WawiId = Id;

            // The stored currency text is converted by WaehrungsUtil.MapFromIso into the
            // Bestellung currency value.
            b.Waehrung = WaehrungsUtil.MapFromIso(Waehrung);
            // Float-to-decimal cast: 4.9f becomes 4.9m, but a NaN or infinite shipping price
            // throws OverflowException.
            b.Versandkosten = (decimal) VersandBruttoPreis;
            b.Bestelldatum = Erstellt;
            b.Lieferdatum = Lieferdatum;
            b.Händlerbemerkung = Anmerkung;
            // ShopId is filled from InetBestellNr, the shop's order number that GetByShopId searches.
            b.ShopId = InetBestellNr;

            return b;
        }

        /// <summary>
        /// Runs the plain conversion first because both address lookups take that partly filled
        /// Bestellung as input. The payment type is then resolved from this row's ZahlungsArt key.
        /// </summary>
        public Bestellung ToBestellung(DatabaseConnector wawi)
        {
            var b = ToBestellung();
            b.Kunde = TRechnungsadresse.GetKunde(wawi,b);
            b.Lieferanschrift = TLieferadresse.GetAnschrift(wawi,b);
            b.Zahlungsart = TZahlungsart.GetZahlungsart(wawi, ZahlungsArt);
            return b;
        }
    }
}
