/*
 * Maps one row of the tartikel table to typed properties and turns such rows into Artikel objects
 * for a shop, with price, tax, stock, texts, images, children and messages from the unicorn side.
 * Entry points such as CreateArtikel, CreateMinimumArtikel and LoadVakos read from the wawi
 * connection and from unicorn settings. AddBasicProperties fills the shared fields first.
 * AddChildren then builds child articles from real child rows, from property value combinations or
 * from configurator groups. Static helpers check EAN, UPC and ISBN check digits, resolve special
 * prices, map shop articles back to row ids and pick tax rates by delivery country.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;
using System.Linq;
using Draderel.Common.Enums;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Each instance holds one tartikel row. Every accessor reads or writes through the base
    /// indexer, using a Columns value cast to int as the position, so the enum values and the
    /// RegisterColumns calls must stay in step.
    /// </summary>
    public class TArtikel2 : WawiTable
    {
        #region Schema
        /// <summary>
        /// Hands the Columns enum type to the base constructor; all accessors below index by
        /// members of that enum.
        /// </summary>
        public TArtikel2() : base(typeof(Columns))
        {
        }

        /// <summary>
        /// Physical table name for this row type.
        /// </summary>
        public override string TableName
        {
            get { return "tartikel"; }
        }

        /// <summary>
        /// Article number. LoadMapping compares it after trimming and lower-casing when several
        /// rows share a barcode, and also looks rows up by exact ArtNr, using both the shop article
        /// number and the shop id.
        /// </summary>
        public string ArtNr
        {
            get { return (string)this[(int)Columns.ArtNr]; }
            set { this[(int)Columns.ArtNr] = value; }
        }

        /// <summary>
        /// Name column. LoadMapping uses it as an exact-match fallback, and AddKonfigartikel may
        /// overwrite it in memory with a language name.
        /// </summary>
        public string Name
        {
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
        }

        /// <summary>
        /// Description HTML. AddLinks scans it for links, and AddBasicProperties prefers it over
        /// KurzBeschreibung.
        /// </summary>
        public string Beschreibung
        {
            get { return (string)this[(int)Columns.Beschreibung]; }
            set { this[(int)Columns.Beschreibung] = value; }
        }

        /// <summary>
        /// Gross sales price. A parent's shop price is normally derived from VKNetto, and this
        /// value is used directly only when the tax rate cannot be settled. Children in LoadVakos
        /// and configurator items take it as their gross price.
        /// </summary>
        public double VKBrutto
        {
            get { return GetDouble((int)Columns.VKBrutto); }
            set { this[(int)Columns.VKBrutto] = value; }
        }

        /// <summary>
        /// Net sales price, the base from which the gross shop price is computed with the resolved
        /// tax rate.
        /// </summary>
        public double VKNetto
        {
            get { return GetDouble((int)Columns.VKNetto); }
            set { this[(int)Columns.VKNetto] = value; }
        }

        /// <summary>
        /// Recommended retail price as decimal. The shop setting NoUvp or the keinuvp function
        /// attribute zero it on the built Artikel.
        /// </summary>
        public decimal UVP
        {
            get { return GetDecimal((int)Columns.UVP); }
            set { this[(int)Columns.UVP] = value; }
        }

        public string Anmerkung
        {
            get { return (string)this[(int)Columns.Anmerkung]; }
            set { this[(int)Columns.Anmerkung] = value; }
        }

        public string Preisliste
        {
            get { return (string)this[(int)Columns.Preisliste]; }
            set { this[(int)Columns.Preisliste] = value; }
        }

        /// <summary>
        /// Active flag stored in a string column. Queries in this file select active rows by
        /// comparing this column to "Y", and the decoded bool feeds MultiAktiv.ValueWawi.
        /// </summary>
        public bool Aktiv
        {
            get { return DecodeStringBool((int)Columns.Aktiv); }
            // The setter encodes the bool through EncodeStringBool as the other string flags do.
            set { EncodeStringBool((int)Columns.Aktiv, value); }
        }

        public float Lagerbestand
        {
            get { return GetSingle((int)Columns.Lagerbestand); }
            set { this[(int)Columns.Lagerbestand] = value; }
        }

        /// <summary>
        /// Tax rate as a float. Callers cast it to decimal before Steuer.GetSteuer, and
        /// GetDefaultSteuer falls back to this column.
        /// </summary>
        public float MwSt
        {
            get { return GetSingle((int)Columns.MwSt); }
            set { this[(int)Columns.MwSt] = value; }
        }

        public string Einheit
        {
            get { return (string)this[(int)Columns.Einheit]; }
            set { this[(int)Columns.Einheit] = value; }
        }

        /// <summary>
        /// Copied into MindestBestellMenge on the built Artikel.
        /// </summary>
        public double Mindestbestellmaenge
        {
            get { return GetDouble((int)Columns.Mindestbestellmaenge); }
            set { this[(int)Columns.Mindestbestellmaenge] = value; }
        }

        /// <summary>
        /// The getter passes the stored value through CheckEan, so a code with a wrong check digit
        /// or an unsupported digit count reads as null. For example, a stored 13-digit code whose
        /// last digit does not match the computed one comes back as null.
        /// </summary>
        public string Barcode
        {
            get
            {
                var barcode = (string)this[(int)Columns.Barcode];
                if (!CheckEan(barcode))
                {
                    return null;
                }
                return barcode;
            }
            // Invalid input is turned into null before it is stored, so setting a bad code clears
            // the column instead of keeping the old value.
            set { this[(int)Columns.Barcode] = CheckEan(value) ? value : null; }
        }

        public string Erloeskonto
        {
            get { return (string)this[(int)Columns.Erloeskonto]; }
            set { this[(int)Columns.Erloeskonto] = value; }
        }

        public float VKHaendlerBrutto
        {
            get { return GetSingle((int)Columns.VKHaendlerBrutto); }
            set { this[(int)Columns.VKHaendlerBrutto] = value; }
        }

        public float VKHaendlerNetto
        {
            get { return GetSingle((int)Columns.VKHaendlerNetto); }
            set { this[(int)Columns.VKHaendlerNetto] = value; }
        }

        /// <summary>
        /// String flag that is copied to Artikel.Homepage.
        /// </summary>
        public bool TopArtikel
        {
            get { return DecodeStringBool((int)Columns.TopArtikel); }
            set { EncodeStringBool((int)Columns.TopArtikel, value); }
        }

        public string Inet
        {
            get { return (string)this[(int)Columns.Inet]; }
            set { this[(int)Columns.Inet] = value; }
        }

        public string DelInet
        {
            get { return (string)this[(int)Columns.DelInet]; }
            set { this[(int)Columns.DelInet] = value; }
        }

        public float Gewicht
        {
            get { return GetSingle((int)Columns.Gewicht); }
            set { this[(int)Columns.Gewicht] = value; }
        }

        public string Neu
        {
            get { return (string)this[(int)Columns.Neu]; }
            set { this[(int)Columns.Neu] = value; }
        }

        public string KurzBeschreibung
        {
            get { return (string)this[(int)Columns.KurzBeschreibung]; }
            set { this[(int)Columns.KurzBeschreibung] = value; }
        }

        public string LagerArtikel
        {
            get { return (string)this[(int)Columns.LagerArtikel]; }
            set { this[(int)Columns.LagerArtikel] = value; }
        }

        public string Teilbar
        {
            get { return (string)this[(int)Columns.Teilbar]; }
            set { this[(int)Columns.Teilbar] = value; }
        }

        /// <summary>
        /// String flag. Together with LagerKleinerNull it sets stock policy as LagerAktiv
        /// &amp;&amp; !LagerKleinerNull, so an article that may go below zero counts as not
        /// stock-limited.
        /// </summary>
        public bool LagerAktiv
        {
            get { return DecodeStringBool((int)Columns.LagerAktiv); }
            set { EncodeStringBool((int)Columns.LagerAktiv, value); }
        }

        /// <summary>
        /// When this flag is set, stock policy is off, and variation values carry the parent's
        /// stock instead of their own.
        /// </summary>
        public bool LagerKleinerNull
        {
            get { return DecodeStringBool((int)Columns.LagerKleinerNull); }
            set { EncodeStringBool((int)Columns.LagerKleinerNull, value); }
        }

        public double Midestbestand
        {
            get { return GetDouble((int)Columns.Midestbestand); }
            set { this[(int)Columns.Midestbestand] = value; }
        }

        /// <summary>
        /// Net purchase price, copied as decimal into EkNetto. Generated children take it from the
        /// parent when their own value is not positive.
        /// </summary>
        public float EKNetto
        {
            get { return GetSingle((int)Columns.EKNetto); }
            set { this[(int)Columns.EKNetto] = value; }
        }

        /// <summary>
        /// Manufacturer key that is passed to THersteller.GetHersteller.
        /// </summary>
        public string Hersteller
        {
            get { return (string)this[(int)Columns.Hersteller]; }
            set { this[(int)Columns.Hersteller] = value; }
        }

        public decimal EbayPreis
        {
            get { return GetDecimal((int)Columns.EbayPreis); }
            set { this[(int)Columns.EbayPreis] = value; }
        }

        /// <summary>
        /// When set, and LagerKleinerNull is not, each property value carries the stock from its
        /// own value row.
        /// </summary>
        public bool LagerVariation
        {
            get { return DecodeStringBool((int)Columns.LagerVariation); }
            set { EncodeStringBool((int)Columns.LagerVariation, value); }
        }

        public byte Delete
        {
            get { return GetByte((int)Columns.Delete); }
            set { this[(int)Columns.Delete] = value; }
        }

        /// <summary>
        /// Last change time. The setter never stores null and writes DateTime.Now in its place.
        /// </summary>
        public DateTime? Mod
        {
            get { return (DateTime?)this[(int)Columns.Mod]; }
            set { this[(int)Columns.Mod] = value ?? DateTime.Now; }
        }

        public float Packeinheit
        {
            get { return GetSingle((int)Columns.Packeinheit); }
            set { this[(int)Columns.Packeinheit] = value; }
        }

        /// <summary>
        /// Decoded with the int helpers rather than the string-flag ones. When true,
        /// AddBasicProperties builds a Grundpreis from VPEEinheit and VPEWert.
        /// </summary>
        public bool VPE
        {
            get { return DecodeIntBool((int)Columns.VPE); }
            set { EncodeIntBool((int)Columns.VPE, value); }
        }

        public float VPEWert
        {
            get { return GetSingle((int)Columns.VPEWert); }
            set { this[(int)Columns.VPEWert] = value; }
        }

        public string VPEEinheit
        {
            get { return (string)this[(int)Columns.VPEEinheit]; }
            set { this[(int)Columns.VPEEinheit] = value; }
        }

        /// <summary>
        /// Delivery status text. When it has content it is the key into the app settings'
        /// Lieferzeit table.
        /// </summary>
        public string Lieferstatus
        {
            get { return (string)this[(int)Columns.Lieferstatus]; }
            set { this[(int)Columns.Lieferstatus] = value; }
        }

        public string Suchbegriffe
        {
            get { return (string)this[(int)Columns.Suchbegriffe]; }
            set { this[(int)Columns.Suchbegriffe] = value; }
        }

        /// <summary>
        /// Customs tariff number, copied to the Artikel unless the shop sets NoTaric.
        /// </summary>
        public string Taric
        {
            get { return (string)this[(int)Columns.Taric]; }
            set { this[(int)Columns.Taric] = value; }
        }

        public string Herkunftsland
        {
            get { return (string)this[(int)Columns.Herkunftsland]; }
            set { this[(int)Columns.Herkunftsland] = value; }
        }

        /// <summary>
        /// Tax class id. GetSteuer combines it with the delivery country's tax zone.
        /// </summary>
        public int Steuerklasse
        {
            get { return GetInt32((int)Columns.Steuerklasse); }
            set { this[(int)Columns.Steuerklasse] = value; }
        }

        public DateTime? Erstelldatum
        {
            get { return (DateTime?)this[(int)Columns.Erstelldatum]; }
            set { this[(int)Columns.Erstelldatum] = value; }
        }

        public string Seo
        {
            get { return (string)this[(int)Columns.Seo]; }
            set { this[(int)Columns.Seo] = value; }
        }

        /// <summary>
        /// Release date. It is copied only when the app setting CheckArticleReleaseDate is on and
        /// the shop does not set NoErscheinungsdatum.
        /// </summary>
        public DateTime? Erscheinungsdatum
        {
            get { return (DateTime?)this[(int)Columns.Erscheinungsdatum]; }
            set { this[(int)Columns.Erscheinungsdatum] = value; }
        }

        /// <summary>
        /// Order key for child rows in LoadVakos and AddVakos.
        /// </summary>
        public int Sort
        {
            get { return GetInt32((int)Columns.Sort); }
            set { this[(int)Columns.Sort] = value; }
        }

        public int Versandklasse
        {
            get { return GetInt32((int)Columns.Versandklasse); }
            set { this[(int)Columns.Versandklasse] = value; }
        }

        /// <summary>
        /// Article weight, copied to ArtikelGewicht. The Gewicht column becomes the shipping
        /// weight.
        /// </summary>
        public float ArtGewicht
        {
            get { return GetSingle((int)Columns.ArtGewicht); }
            set { this[(int)Columns.ArtGewicht] = value; }
        }

        /// <summary>
        /// Mapped to the Artikel's Mpn unless the shop sets NoHan.
        /// </summary>
        public string HAN
        {
            get { return (string)this[(int)Columns.HAN]; }
            set { this[(int)Columns.HAN] = value; }
        }

        public string Serie
        {
            get { return (string)this[(int)Columns.Serie]; }
            set { this[(int)Columns.Serie] = value; }
        }

        /// <summary>
        /// Same pattern as Barcode, but the check is CheckIsbn, which accepts 10- or 13-character
        /// ISBNs. A failing value reads and stores as null.
        /// </summary>
        public string ISBN
        {
            get
            {
                var isbn = (string)this[(int)Columns.ISBN];
                if (!CheckIsbn(isbn))
                {
                    return null;
                }
                return isbn;
            }
            set { this[(int)Columns.ISBN] = CheckIsbn(value) ? value : null; }
        }

        public string UNNummer
        {
            get { return (string)this[(int)Columns.UNNummer]; }
            set { this[(int)Columns.UNNummer] = value; }
        }

        public string Gefahrnr
        {
            get { return (string)this[(int)Columns.Gefahrnr]; }
            set { this[(int)Columns.Gefahrnr] = value; }
        }

        /// <summary>
        /// Copied to Asin without any shop switch, unlike EAN, ISBN and MPN.
        /// </summary>
        public string ASIN
        {
            get { return (string)this[(int)Columns.ASIN]; }
            set { this[(int)Columns.ASIN] = value; }
        }

        /// <summary>
        /// Key of the property combination a child row stands for. Its TEigenschaftKombiWert rows
        /// give the child's value for each parent property.
        /// </summary>
        public int EigenschaftKombi
        {
            get { return GetInt32((int)Columns.EigenschaftKombi); }
            set { this[(int)Columns.EigenschaftKombi] = value; }
        }

        /// <summary>
        /// Parent row id. Rows whose VaterArtikel equals another row's Id are that row's children.
        /// </summary>
        public long VaterArtikel
        {
            get { return GetInt64((int)Columns.VaterArtikel); }
            set { this[(int)Columns.VaterArtikel] = value; }
        }

        public byte IstVater
        {
            get { return GetByte((int)Columns.IstVater); }
            set { this[(int)Columns.IstVater] = value; }
        }

        public byte IstMindestbestand
        {
            get { return GetByte((int)Columns.IstMindestbestand); }
            set { this[(int)Columns.IstMindestbestand] = value; }
        }

        /// <summary>
        /// Order step, copied to Staffelung unless the shop sets NoAbnahmeintervall.
        /// </summary>
        public double Abnahmeintervall
        {
            get { return GetDouble((int)Columns.Abnahmeintervall); }
            set { this[(int)Columns.Abnahmeintervall] = value; }
        }

        public int Stueckliste
        {
            get { return GetInt32((int)Columns.Stueckliste); }
            set { this[(int)Columns.Stueckliste] = value; }
        }

        /// <summary>
        /// When the stored UPC fails CheckEan, the getter falls back to the Barcode getter, so it
        /// yields a valid code or null. The setter, unlike Barcode's, stores the value unchecked.
        /// </summary>
        public string UPC
        {
            get
            {
                var upc = (string)this[(int)Columns.UPC];
                if (!CheckEan(upc))
                {
                    return Barcode;
                }
                return upc;
            }
            set { this[(int)Columns.UPC] = value; }
        }

        public int Warengruppe
        {
            get { return GetInt32((int)Columns.Warengruppe); }
            set { this[(int)Columns.Warengruppe] = value; }
        }

        public string EPID
        {
            get { return (string)this[(int)Columns.EPID]; }
            set { this[(int)Columns.EPID] = value; }
        }

        public byte MHD
        {
            get { return GetByte((int)Columns.MHD); }
            set { this[(int)Columns.MHD] = value; }
        }

        public byte Charge
        {
            get { return GetByte((int)Columns.Charge); }
            set { this[(int)Columns.Charge] = value; }
        }

        public byte NichtBestellbar
        {
            get { return GetByte((int)Columns.NichtBestellbar); }
            set { this[(int)Columns.NichtBestellbar] = value; }
        }

        public decimal AmazonVK
        {
            get { return GetDecimal((int)Columns.AmazonVK); }
            set { this[(int)Columns.AmazonVK] = value; }
        }

        public byte PufferTyp
        {
            get { return GetByte((int)Columns.PufferTyp); }
            set { this[(int)Columns.PufferTyp] = value; }
        }

        /// <summary>
        /// Article buffer, widened to long for ArtikelPuffer.
        /// </summary>
        public int Puffer
        {
            get { return GetInt32((int)Columns.Puffer); }
            set { this[(int)Columns.Puffer] = value; }
        }

        public byte ProzentualePreisStaffelAktiv
        {
            get { return GetByte((int)Columns.ProzentualePreisStaffelAktiv); }
            set { this[(int)Columns.ProzentualePreisStaffelAktiv] = value; }
        }

        public byte SeriennummernVerfolgung
        {
            get { return GetByte((int)Columns.SeriennummernVerfolgung); }
            set { this[(int)Columns.SeriennummernVerfolgung] = value; }
        }

        /// <summary>
        /// Binds each Columns value to its physical column name. A new property needs both an enum
        /// member and a registration here with the same index.
        /// </summary>
        protected override void RegisterColumns()
        {
            // Key column. Every Columns.ID filter in this file matches against it.
            RegisterColumn((int)Columns.ID, "kArtikel");
            RegisterColumn((int)Columns.ArtNr, "cArtNr");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Beschreibung, "cBeschreibung");
            RegisterColumn((int)Columns.VKBrutto, "fVKBrutto");
            RegisterColumn((int)Columns.VKNetto, "fVKNetto");
            RegisterColumn((int)Columns.UVP, "fUVP");
            RegisterColumn((int)Columns.Anmerkung, "cAnmerkung");
            RegisterColumn((int)Columns.Preisliste, "cPreisliste");
            RegisterColumn((int)Columns.Aktiv, "cAktiv");
            RegisterColumn((int)Columns.Lagerbestand, "nLagerbestand");
            RegisterColumn((int)Columns.MwSt, "fMwSt");
            RegisterColumn((int)Columns.Einheit, "cEinheit");
            RegisterColumn((int)Columns.Mindestbestellmaenge, "nMindestbestellmaenge");
            RegisterColumn((int)Columns.Barcode, "cBarcode");
            RegisterColumn((int)Columns.Erloeskonto, "cErloeskonto");
            RegisterColumn((int)Columns.VKHaendlerBrutto, "fVKHaendlerBrutto");
            RegisterColumn((int)Columns.VKHaendlerNetto, "fVKHaendlerNetto");
            RegisterColumn((int)Columns.TopArtikel, "cTopArtikel");
            RegisterColumn((int)Columns.Inet, "cInet");
            RegisterColumn((int)Columns.DelInet, "cDelInet");
            RegisterColumn((int)Columns.Gewicht, "fGewicht");
            RegisterColumn((int)Columns.Neu, "cNeu");
            RegisterColumn((int)Columns.KurzBeschreibung, "cKurzBeschreibung");
            RegisterColumn((int)Columns.LagerArtikel, "cLagerArtikel");
            RegisterColumn((int)Columns.Teilbar, "cTeilbar");
            RegisterColumn((int)Columns.LagerAktiv, "cLagerAktiv");
            RegisterColumn((int)Columns.LagerKleinerNull, "cLagerKleinerNull");
            RegisterColumn((int)Columns.Midestbestand, "nMidestbestand");
            RegisterColumn((int)Columns.EKNetto, "fEKNetto");
            RegisterColumn((int)Columns.Hersteller, "cHersteller");
            RegisterColumn((int)Columns.EbayPreis, "fEbayPreis");
            RegisterColumn((int)Columns.LagerVariation, "cLagerVariation");
            RegisterColumn((int)Columns.Delete, "nDelete");
            RegisterColumn((int)Columns.Mod, "dMod");
            RegisterColumn((int)Columns.Packeinheit, "fPackeinheit");
            RegisterColumn((int)Columns.VPE, "nVPE");
            RegisterColumn((int)Columns.VPEWert, "fVPEWert");
            RegisterColumn((int)Columns.VPEEinheit, "cVPEEinheit");
            RegisterColumn((int)Columns.Lieferstatus, "cLieferstatus");
            RegisterColumn((int)Columns.Suchbegriffe, "cSuchbegriffe");
            RegisterColumn((int)Columns.Taric, "cTaric");
            RegisterColumn((int)Columns.Herkunftsland, "cHerkunftsland");
            RegisterColumn((int)Columns.Steuerklasse, "kSteuerklasse");
            RegisterColumn((int)Columns.Erstelldatum, "dErstelldatum");
            RegisterColumn((int)Columns.Seo, "cSeo");
            RegisterColumn((int)Columns.Erscheinungsdatum, "dErscheinungsdatum");
            RegisterColumn((int)Columns.Sort, "nSort");
            RegisterColumn((int)Columns.Versandklasse, "kVersandklasse");
            RegisterColumn((int)Columns.ArtGewicht, "fArtGewicht");
            RegisterColumn((int)Columns.HAN, "cHAN");
            RegisterColumn((int)Columns.Serie, "cSerie");
            RegisterColumn((int)Columns.ISBN, "cISBN");
            RegisterColumn((int)Columns.UNNummer, "cUNNummer");
            RegisterColumn((int)Columns.Gefahrnr, "cGefahrnr");
            RegisterColumn((int)Columns.ASIN, "cASIN");
            RegisterColumn((int)Columns.EigenschaftKombi, "kEigenschaftKombi");
            RegisterColumn((int)Columns.VaterArtikel, "kVaterArtikel");
            RegisterColumn((int)Columns.IstVater, "nIstVater");
            RegisterColumn((int)Columns.IstMindestbestand, "nIstMindestbestand");
            RegisterColumn((int)Columns.Abnahmeintervall, "fAbnahmeintervall");
            RegisterColumn((int)Columns.Stueckliste, "kStueckliste");
            RegisterColumn((int)Columns.UPC, "cUPC");
            RegisterColumn((int)Columns.Warengruppe, "kWarengruppe");
            RegisterColumn((int)Columns.EPID, "cEPID");
            RegisterColumn((int)Columns.MHD, "nMHD");
            RegisterColumn((int)Columns.Charge, "nCharge");
            RegisterColumn((int)Columns.NichtBestellbar, "nNichtBestellbar");
            RegisterColumn((int)Columns.AmazonVK, "fAmazonVK");
            RegisterColumn((int)Columns.PufferTyp, "nPufferTyp");
            RegisterColumn((int)Columns.Puffer, "nPuffer");
            RegisterColumn((int)Columns.ProzentualePreisStaffelAktiv, "nProzentualePreisStaffelAktiv");
            RegisterColumn((int)Columns.SeriennummernVerfolgung, "nSeriennummernVerfolgung");
        }

        /// <summary>
        /// One position from 0 to 72 for each registration.
        /// </summary>
        public enum Columns : int
        {
            ID = 0,
            ArtNr = 1,
            Name = 2,
            Beschreibung = 3,
            VKBrutto = 4,
            VKNetto = 5,
            UVP = 6,
            Anmerkung = 7,
            Preisliste = 8,
            Aktiv = 9,
            Lagerbestand = 10,
            MwSt = 11,
            Einheit = 12,
            Mindestbestellmaenge = 13,
            Barcode = 14,
            Erloeskonto = 15,
            VKHaendlerBrutto = 16,
            VKHaendlerNetto = 17,
            TopArtikel = 18,
            Inet = 19,
            DelInet = 20,
            Gewicht = 21,
            Neu = 22,
            KurzBeschreibung = 23,
            LagerArtikel = 24,
            Teilbar = 25,
            LagerAktiv = 26,
            LagerKleinerNull = 27,
            Midestbestand = 28,
            EKNetto = 29,
            Hersteller = 30,
            EbayPreis = 31,
            LagerVariation = 32,
            Delete = 33,
            Mod = 34,
            Packeinheit = 35,
            VPE = 36,
            VPEWert = 37,
            VPEEinheit = 38,
            Lieferstatus = 39,
            Suchbegriffe = 40,
            Taric = 41,
            Herkunftsland = 42,
            Steuerklasse = 43,
            Erstelldatum = 44,
            Seo = 45,
            Erscheinungsdatum = 46,
            Sort = 47,
            Versandklasse = 48,
            ArtGewicht = 49,
            HAN = 50,
            Serie = 51,
            ISBN = 52,
            UNNummer = 53,
            Gefahrnr = 54,
            ASIN = 55,
            EigenschaftKombi = 56,
            VaterArtikel = 57,
            IstVater = 58,
            IstMindestbestand = 59,
            Abnahmeintervall = 60,
            Stueckliste = 61,
            UPC = 62,
            Warengruppe = 63,
            EPID = 64,
            MHD = 65,
            Charge = 66,
            NichtBestellbar = 67,
            AmazonVK = 68,
            PufferTyp = 69,
            Puffer = 70,
            ProzentualePreisStaffelAktiv = 71,
            SeriennummernVerfolgung = 72,
            /// <summary>
            /// Aliases that share the value of ID, so any of these spellings addresses the key
            /// column without adding a column.
            /// </summary>
            Id = ID, KArtikel = ID, kArtikel = ID
        }
        #endregion

        /// <summary>
        /// For every child of artikel, refreshes each property's name and each value's text from
        /// the wawi property and value rows found by their WawiIds. A row that is not found leaves
        /// the existing text. The method walks artikel.VakoArtikel directly, so that list must be
        /// non-null.
        /// </summary>
        public static void Update(DatabaseConnector wawi, UShop shop, Artikel artikel)
        {
            foreach(var vako in artikel.VakoArtikel)
            {
                foreach(var eigenschaft in vako.Eigenschaften)
                {
                    var eigenschaftTmp = wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.ID, eigenschaft.WawiId).ExecuteFirst();
                    if (eigenschaftTmp != null)
                    {
                        eigenschaft.Name = eigenschaftTmp.Name;
                    }
                    var eigenschaftsWertTmp = wawi.Select<TEigenschaftwert>().Where(TEigenschaftwert.Columns.ID, eigenschaft.Wert.WawiId)
                                                .ExecuteFirst();
                    if (eigenschaftsWertTmp != null)
                    {
                        eigenschaft.Wert.Wert = eigenschaftsWertTmp.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the row for artikel.WawiId and maps it to UPC or Barcode depending on
        /// UseUpcInsteadEan. Both getters return only codes that pass CheckEan, and UPC falls back
        /// to Barcode.
        /// </summary>
        public static Option<string> GetEan(DatabaseConnector wawi, Artikel artikel, ShopSettings settings)
        {
            if (settings.UseUpcInsteadEan)
            {
                return Option<TArtikel2>.Create(wawi.Select<TArtikel2>().Where(Columns.ID, artikel.WawiId).ExecuteFirst())
                    .Map(tArtikel => tArtikel.UPC);
            }
            return Option<TArtikel2>.Create(wawi.Select<TArtikel2>().Where(Columns.ID, artikel.WawiId).ExecuteFirst()).Map(tArtikel => tArtikel.Barcode);
        }


        /// <summary>
        /// Delegates to the instance CreateMinimumArtikel, so a change article is built the same
        /// light way as a minimum article, including the image cap.
        /// </summary>
        public static Artikel CreateChangeArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, TArtikel2 artikel, List<Sprache> supportedLanguages, List<Features> supportedFeatures, int maxPictures)
        {
            return artikel.CreateMinimumArtikel(wawi, unicorn, shop, supportedLanguages, supportedFeatures, maxPictures);
        }

        /// <summary>
        /// Builds a fresh Artikel from AddBasicProperties alone. Without a filter list, shops are
        /// loaded, and the dropshipping and warehouse lookups are skipped.
        /// </summary>
        public Artikel CreateChangeArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages, List<Features> supportedFeatures)
        {
            var artikel = new Artikel();

            AddBasicProperties(wawi, unicorn, shop, artikel, supportedLanguages, supportedFeatures);

            return artikel;
        }

        /// <summary>
        /// Static wrapper that runs the instance CreateMinimumArtikel on the given row.
        /// </summary>
        public static Artikel CreateMinimumArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, TArtikel2 artikel, List<Sprache> supportedLanguages, List<Features> supportedFeatures, int maxPictures)
        {
            return artikel.CreateMinimumArtikel(wawi, unicorn, shop, supportedLanguages, supportedFeatures, maxPictures);
        }

        /// <summary>
        /// Builds an Artikel without loading full child or image data: children and images appear
        /// only as empty placeholder objects counted from wawi rows. Prices, stock, filters,
        /// settings and unicorn messages are filled in fully. The steps run in a fixed order
        /// because later ones read what earlier ones set: the price uses MwSt, the stock checks
        /// read stock policy, and message merging reads the InactiveReason already on the object.
        /// </summary>
        public Artikel CreateMinimumArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages, List<Features> supportedFeatures, int maxPictures)
        {
            // Shop-level settings that are not yet specific to this article. Article-specific
            // settings are loaded later from the filled object.
            var optionalShopSettings = SettingsConnector.LoadSettings(unicorn, shop, false);
            // Ean comes from UPC or Barcode, both already filtered by CheckEan.
            var artikelBasic = new Artikel {
                WawiId = Id,
                ArtikelNummer = ArtNr,
                Name = Name,
                Hersteller = THersteller.GetHersteller(wawi, Hersteller),
                Taric = Taric,
                Herkunftsland = Herkunftsland,
                ArtikelGewicht = ArtGewicht,
                VersandGewicht = Gewicht,
                VersandKlasse = Versandklasse,
                StockPolicyWawi = (LagerAktiv && !LagerKleinerNull),
                Ean = (optionalShopSettings.UseUpcInsteadEan)
                        ? UPC
                        : Barcode,
                Isbn = ISBN,
                Mpn = HAN,
                Lieferstatus = Lieferstatus,
                MwSt = Steuer.GetSteuer((decimal)MwSt),
                MaxArtikelBilderCount = maxPictures
            };
            var artikel = artikelBasic;
            // Runs on the new object before prices and stock are set, so the fields assigned below
            // replace whatever this call puts there.
            UArtikel.UpdateFromWawiId(unicorn, shop, artikel);
            var artikelFilter = UFilterArtikel.Get(unicorn, shop);

            // First price estimate: the net price grossed up with the rate from the MwSt column.
            artikel.Preis = JtlConnector.CalcBrutto((decimal)VKNetto, artikel.MwSt);
            // A failure to read the default currency only logs a warning and leaves
            // OriginalWaehrung unchanged.
            try
            {
                var waehrung = TWaehrung.GetDefault(wawi);
                if (waehrung != null)
                {
                    artikel.OriginalWaehrung = WaehrungsUtil.MapFromIso(waehrung.EAMapping);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            // The rate is recomputed when none was found, or when the row claims no tax while
            // gross exceeds net. For example, net 10 and gross 11.9 with the column resolving to
            // no tax lets CalcSteuer derive the rate from the two prices. If the recomputed rate
            // is still unusable, the stored gross price is taken as the price.
            if ((artikel.MwSt == Steuer.Undefined) ||
                ((artikel.MwSt == Steuer.NoMwSt) && (VKBrutto > VKNetto)))
            {
                artikel.MwSt = JtlConnector.CalcSteuer(VKNetto, VKBrutto);

                artikel.Preis = JtlConnector.CalcBrutto((decimal)VKNetto, artikel.MwSt);
                if ((artikel.MwSt == Steuer.Undefined) ||
                    ((artikel.MwSt == Steuer.NoMwSt) && (VKBrutto > VKNetto)))
                {
                    artikel.Preis = (decimal)VKBrutto;
                }
            }
            // Categories and the wawi price rules are applied after the base price exists.
            TKategorie2.AddKategorien(wawi, unicorn, artikel, shop);
            TPreise.SetPreis(wawi, unicorn, shop, artikel);
            // Shop assignments are loaded when there is no filter list, or when a shop filter or
            // an inverted shop filter needs them.
            if ((artikelFilter == null) ||
                (artikelFilter.Any(filter => filter.Type == FilterArtikel.WawiShop) ||
                 artikelFilter.Any(filter => filter.Type == FilterArtikel.WawiShopInvert)))
            {
                artikel.Shops = TArtikelShop.GetShops(wawi, artikel);
            }
            TArtikelText.UpdateBeschreibung(wawi, artikel, supportedLanguages);
            TArtikelSprache.UpdateBeschreibung(wawi, artikel, supportedLanguages);

            // Stock as reported by the stock view for this article id. A negative value is clamped
            // to zero further down.
            var lagerBestand = VLagerbestandEx.GetLagerbestand(wawi, artikel);
            TLiefartikel lagerLieferant = null;
            // Counts this article's active property rows ("Y") and adds that many empty child
            // placeholders, each linked to the parent and to the inherit setting. No property
            // values are read here.
            var vakoCount = wawi.AggregateFunction<TEigenschaft>()
                                            .Count(TEigenschaft.Columns.ID)
                                            .Where(TEigenschaft.Columns.Artikel, artikel.WawiId)
                                            .Where(TEigenschaft.Columns.Aktiv, "Y")
                                            .ExecuteInt64();
            if(vakoCount > 0)
            {
                if(artikel.VakoArtikel == null)
                {
                    artikel.VakoArtikel = new List<VakoArtikel>();
                }
                for(int i = 0; i < vakoCount; i++)
                {
                    artikel.VakoArtikel.Add(new VakoArtikel(artikel, optionalShopSettings.InheritAttributeToParent));
                }
            }
            // The image row count is used in the same way, to create empty ArtikelBild entries
            // limited by maxPictures. No image data is loaded here.
            var imgCount = wawi.AggregateFunction<TArtikelBild>().Count(TArtikelBild.Columns.ID).Where(TArtikelBild.Columns.Artikel, "=", artikel.WawiId).ExecuteInt64();
            if (imgCount > 0)
            {
                if(artikel.ArtikelBilder == null)
                {
                    artikel.ArtikelBilder = new List<ArtikelBild>();
                }
                for (var i = 0; i < imgCount; i++)
                {
                    if (i > maxPictures)
                    {
                        break;
                    }
                    artikel.ArtikelBilder.Add(new ArtikelBild());
                }
            }
            // Dropshipping is looked up only when a dropshipping filter is configured. With stock
            // policy, only a dropshipping supplier that still has stock counts; without it, any
            // dropshipping supplier does.
            if (artikelFilter != null)
            {
                if (artikelFilter.Any(filter => filter.Type == FilterArtikel.Dropshipping))
                {
                    if (artikel.StockPolicy)
                    {
                        lagerLieferant = wawi.Select<TLiefartikel>().Where(TLiefartikel.Columns.ArtikelKArtikel, artikel.WawiId)
                                             .Where(TLiefartikel.Columns.DropShipping, 1)
                                             .Where(TLiefartikel.Columns.Lagerbestand, ">", 0)
                                             .ExecuteFirst();
                    }
                    else
                    {
                        lagerLieferant = wawi.Select<TLiefartikel>().Where(TLiefartikel.Columns.ArtikelKArtikel, artikel.WawiId)
                                             .Where(TLiefartikel.Columns.DropShipping, 1)
                                             .ExecuteFirst();
                    }
                }
            }
            // Clamp: a stock view value of -3 becomes 0.
            artikel.LagerbestandWawi = lagerBestand > 0 ? lagerBestand : 0;
            artikel.HatDropshippingLieferant = (lagerLieferant != null);
            // A child without its own dropshipping supplier takes the flag from its parent. An
            // error here only logs a warning.
            try
            {
                if ((!artikel.HatDropshippingLieferant) && (artikel is VakoArtikel) &&
                    (artikel.Parent != null))
                {
                    artikel.HatDropshippingLieferant = artikel.Parent.HatDropshippingLieferant;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            // Lager is non-null from here on, even when no warehouse filter adds entries.
            if (artikel.Lager == null)
            {
                artikel.Lager = new List<int>();
            }
            if (artikelFilter != null)
            {
                // With a warehouse filter, each storage place row of the article is resolved to
                // its warehouse. The warehouse is added when it holds positive stock for the
                // article, and any failure for one row skips only that row.
                if (artikelFilter.Any(filter => filter.Type == FilterArtikel.Lager))
                {
                    var wawiWarenLagerPlatzArtikels = wawi.Select<TWarenLagerPlatzArtikel>().Where(TWarenLagerPlatzArtikel.Columns.Artikel, artikel.WawiId)
                                                          .Execute();
                    if (wawiWarenLagerPlatzArtikels != null)
                    {
                        foreach (var wawiWarenLagerPlatzArtikel in wawiWarenLagerPlatzArtikels)
                        {
                            try
                            {
                                var wawiWarenLagerPlatz = wawi.Select<TWarenLagerPlatz>().Where(TWarenLagerPlatz.Columns.ID, wawiWarenLagerPlatzArtikel.Id)
                                                              .ExecuteFirst();
                                if (VLagerbestandProLager.GetLagerbestand(wawi, artikel, wawiWarenLagerPlatz.WarenLager) > 0)
                                {
                                    artikel.Lager.Add(wawiWarenLagerPlatz.WarenLager);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            // Stock per country comes from the per-warehouse view.
            artikel.LagerbestandByLand = VLagerbestandProLager.GetLagerbestandByLand(wawi, artikel);

            artikel.EkNetto = (decimal)EKNetto;
            artikel.FunktionsAttribute = TArtikelAttribute.GetAttributes(wawi, shop.Marketplace, artikel.WawiId);

            // Each configured filter adjusts the article now, after all the data it may look at
            // has been set.
            foreach (var filter in artikelFilter)
            {
                filter.Apply(artikel);
            }

            // Article-specific settings are loaded using the filled object and applied on top of
            // the filters.
            SettingsConnector.LoadSettings(unicorn, shop, artikel).Apply(artikel);
            // Error, assert and inactive records kept on the unicorn side for this article and its
            // variants are merged into two texts. hintMessage collects errors and warnings, and
            // inactiveReason collects reasons for being inactive.
            var artikelInError = UArtikel.GetAllErrorFromWawiId(unicorn, shop, artikel);
            var artikelInWarning = UArtikel.GetAllAssertsFromWawiId(unicorn, shop, artikel);
            var variantInError = UVariant.GetAllErrorFromWawiId(unicorn, shop, artikel);
            var variantInWarning = UVariant.GetAllAssertsFromWawiId(unicorn, shop, artikel);
            var artikelInactive = UArtikel.GetAllInactiveFromWawiId(unicorn, shop, artikel);
            var variantsInactive = UVariant.GetAllInactiveFromWawiId(unicorn, shop, artikel);
            var hintMessage = string.Empty;
            var inactiveReason = string.Empty;

            // A message is taken when it has content and contains neither WasSuppressed nor
            // NotFound. It is skipped when hintMessage already contains it as a substring, and
            // accepted messages are joined by newlines.
            foreach (var uArtikel in artikelInError)
            {
                if ((TextUtils.HasContent(uArtikel.Message)) && (!uArtikel.Message.Contains("WasSuppressed"))
                    && (!uArtikel.Message.Contains("NotFound")) && (!uArtikel.Message.Contains("NotFound")))
                {
                    if (!hintMessage.Contains(uArtikel.Message))
                    {
                        hintMessage += (TextUtils.HasContent(hintMessage) ? Environment.NewLine : string.Empty) + uArtikel.Message;
                    }
                }
            }
            foreach (var uArtikel in artikelInWarning)
            {
                if ((TextUtils.HasContent(uArtikel.Message)) && (!uArtikel.Message.Contains("WasSuppressed"))
                    && (!uArtikel.Message.Contains("NotFound")) && (!uArtikel.Message.Contains("NotFound")))
                {
                    if (!hintMessage.Contains(uArtikel.Message))
                    {
                        hintMessage += (TextUtils.HasContent(hintMessage) ? Environment.NewLine : string.Empty) + uArtikel.Message;
                    }
                }
            }
            // Inactive reasons are stored as a '|'-separated list. Each trimmed part is kept only
            // if it is new to both the collected text and the article's existing InactiveReason.
            // For "A | B|A" with nothing existing, the result is "A" and "B" on separate lines.
            foreach (var uArtikel in artikelInactive)
            {
                if (TextUtils.HasContent(uArtikel.InactiveReason))
                {
                    var reasons = uArtikel.InactiveReason.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (reasons != null)
                    {
                        foreach (var inactiveReasonSplitted in reasons)
                        {
                            if (TextUtils.HasContent(inactiveReasonSplitted.Trim()) && (!inactiveReason.Contains(inactiveReasonSplitted.Trim()))
                                && (!artikel.InactiveReason.Contains(inactiveReasonSplitted.Trim())))
                            {
                                inactiveReason += (TextUtils.HasContent(inactiveReason) ? Environment.NewLine : string.Empty) +
                                                  inactiveReasonSplitted.Trim();
                            }
                        }
                    }
                }
            }
            // Variant errors and warnings pass through the same filter and substring
            // de-duplication as the article's own messages.
            foreach (var uVariant in variantInError)
            {
                if ((TextUtils.HasContent(uVariant.Message)) && (!uVariant.Message.Contains("WasSuppressed"))
                    && (!uVariant.Message.Contains("NotFound")) && (!uVariant.Message.Contains("NotFound")))
                {
                    if (!hintMessage.Contains(uVariant.Message))
                    {
                        hintMessage += (TextUtils.HasContent(hintMessage) ? Environment.NewLine : string.Empty) + uVariant.Message;
                    }
                }
            }
            foreach (var uVariant in variantInWarning)
            {
                if ((TextUtils.HasContent(uVariant.Message)) && (!uVariant.Message.Contains("WasSuppressed"))
                    && (!uVariant.Message.Contains("NotFound")) && (!uVariant.Message.Contains("NotFound")))
                {
                    if (!hintMessage.Contains(uVariant.Message))
                    {
                        hintMessage += (TextUtils.HasContent(hintMessage) ? Environment.NewLine : string.Empty) + uVariant.Message;
                    }
                }
            }
            // Variant inactive reasons are split, trimmed and de-duplicated in the same way as the
            // article's.
            foreach (var uVariant in variantsInactive)
            {
                if (TextUtils.HasContent(uVariant.InactiveReason))
                {
                    var reasons = uVariant.InactiveReason.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (reasons != null)
                    {
                        foreach (var inactiveReasonSplitted in reasons)
                        {
                            if (TextUtils.HasContent(inactiveReasonSplitted.Trim()) && (!inactiveReason.Contains(inactiveReasonSplitted.Trim()))
                                && (!artikel.InactiveReason.Contains(inactiveReasonSplitted.Trim())))
                            {
                                inactiveReason += (TextUtils.HasContent(inactiveReason) ? Environment.NewLine : string.Empty) +
                                                  inactiveReasonSplitted.Trim();
                            }
                        }
                    }
                }
            }

            // The new texts are appended to whatever settings and filters left. A newline
            // separates the two parts only when both have content, so an empty hint leaves
            // ErrorMessages unchanged.
            artikel.ErrorMessages = artikel.ErrorMessages + (TextUtils.HasContent(artikel.ErrorMessages) && TextUtils.HasContent(hintMessage) ? Environment.NewLine : string.Empty) + hintMessage;
            artikel.InactiveReason = artikel.InactiveReason + (TextUtils.HasContent(artikel.InactiveReason) && TextUtils.HasContent(inactiveReason) ? Environment.NewLine : string.Empty) + inactiveReason;

            // The wawi active flag is set before the stock checks, which may then force ValueFinal
            // off.
            artikel.MultiAktiv.ValueWawi = Aktiv;
            // Without stock policy, a stock that floors to zero, such as 0.7, is replaced by the
            // shop setting NoStockPolicyDefaultStock.
            if (!(artikel.StockPolicy) && ((long)Math.Floor(artikel.Lagerbestand)) == 0)
            {
                artikel.LagerbestandWawi = optionalShopSettings.NoStockPolicyDefaultStock;
            }
            // A fakebestand function attribute overrides the stock with its number and turns stock
            // policy on. A value that does not convert to decimal is ignored, and the earlier
            // stock stays.
            if (artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("fakebestand"))
            {
                try
                {
                    artikel.LagerbestandWawi = Convert.ToDecimal(artikel.FunktionsAttribute["fakebestand"]);
                    artikel.StockPolicyWawi = true;
                }
                catch
                {
                }
            }
            // An article with stock policy and no stock is forced inactive, unless the platform
            // manages child stock itself or the row has child rows. For example, stock 0, no
            // SupportsVakoStockManagement and no children give ValueFinal false.
            if (artikel.StockPolicy && (artikel.Lagerbestand <= 0) && 
                !supportedFeatures.Contains(Features.SupportsVakoStockManagement) && !HasVakos(wawi))
            {
                artikel.MultiAktiv.ValueFinal = false;
            }
            // Children receive the parent's categories last, after filters and settings may have
            // changed them.
            InheritCategories(artikel);
            return artikel;
        }

        /// <summary>
        /// True when at least one row names this row as its parent, whatever that child's active
        /// flag is.
        /// </summary>
        private bool HasVakos(DatabaseConnector wawi)
        {
            return wawi.Select<TArtikel2>().Where(Columns.VaterArtikel, Id).ExecuteFirst() != null;
        }

        /// <summary>
        /// Adds each parent category to every child that does not already hold one with the same
        /// WawiId. The same Kategorie objects are shared, not copied. Nothing happens when the
        /// parent has no children list or no categories.
        /// </summary>
        public static void InheritCategories(Artikel artikel)
        {
            if (artikel.VakoArtikel == null || artikel.Kategorien == null || artikel.Kategorien.Count <= 0)
            {
                return;
            }

            foreach (var vakoArtikel in artikel.VakoArtikel)
            {
                if (vakoArtikel.Kategorien == null)
                {
                    vakoArtikel.Kategorien = new List<Kategorie>();
                }
                foreach (var kategorie in artikel.Kategorien)
                {
                    if (vakoArtikel.Kategorien.All(k => k.WawiId != kategorie.WawiId))
                    {
                        vakoArtikel.Kategorien.Add(kategorie);
                    }
                }
            }
        }

        /// <summary>
        /// Starts a fresh knownArtikel dictionary, so separate calls never share built objects.
        /// </summary>
        public static Artikel CreateArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, TArtikel2 artikel, List<Sprache> supportedLanguages, List<Features> supportedFeatures)
        {
            return artikel.CreateArtikel(wawi, unicorn, shop, supportedLanguages, new Dictionary<long, Artikel>(), supportedFeatures);
        }

        /// <summary>
        /// Same as the static overload, called on the row itself.
        /// </summary>
        public Artikel CreateArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages, List<Features> supportedFeatures)
        {
            return CreateArtikel(wawi, unicorn, shop, supportedLanguages, new Dictionary<long, Artikel>(), supportedFeatures);
        }

        /// <summary>
        /// Memoized by row Id within one knownArtikel dictionary. The new object is stored before
        /// UpdateArtikel fills it, so any lookup with the same dictionary during the fill gets this
        /// same instance instead of starting a second build.
        /// </summary>
        private Artikel CreateArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages, Dictionary<long, Artikel> knownArtikel, List<Features> supportedFeatures)
        {
            if (knownArtikel.ContainsKey(Id))
            {
                Log.Verbose("Returning artikel for {0}", this);
                return knownArtikel[Id];
            }
            Log.Verbose("Creating artikel for {0}", this);

            var artikel = new Artikel();
            knownArtikel[Id] = artikel;

            UpdateArtikel(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, supportedFeatures);

            return artikel;
        }

        /// <summary>
        /// Fills an existing Artikel using a fresh knownArtikel dictionary.
        /// </summary>
        public void UpdateArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages,
            Artikel artikel, List<Features> supportedFeatures)
        {
            UpdateArtikel(wawi, unicorn, shop, supportedLanguages, new Dictionary<long, Artikel>(), artikel, supportedFeatures);
        }

        /// <summary>
        /// Full build, in order: basic fields, then related wawi data, then children, then filters
        /// and settings. Children are built before filters and settings so that the settings can
        /// afterwards be applied to each child, and categories are inherited at the very end.
        /// </summary>
        private void UpdateArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages,
            Dictionary<long, Artikel> knownArtikel, Artikel artikel, List<Features> supportedFeatures)
        {
            var optionalShopSettings = SettingsConnector.LoadSettings(unicorn, shop, false);
            // The filter list goes to AddBasicProperties, which turns its shop, dropshipping and
            // warehouse lookups on or off from it.
            var artikelFilter = UFilterArtikel.Get(unicorn, shop);
            AddBasicProperties(wawi, unicorn, shop, artikel, supportedLanguages, supportedFeatures, artikelFilter);
            if (artikelFilter != null)
            {
                // Customer groups are loaded only when a customer filter exists.
                if (artikelFilter.Any(filter => filter.Type == FilterArtikel.Customer))
                {
                    TKundenGruppe.AddKundenGruppen(wawi, artikel);
                }
            }
            TMedienDatei.AddMedienDateien(wawi, unicorn, shop, artikel);
            TKategorie2.AddKategorien(wawi, unicorn, artikel, shop);
            // keinuvp with the value ja, in any letter case, zeroes the UVP, and so does the shop
            // setting NoUvp.
            if(artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("keinuvp") && artikel.FunktionsAttribute["keinuvp"].ToLower().Equals("ja"))
            {
                artikel.PreisUvp = 0;
            }
            if(optionalShopSettings != null && optionalShopSettings.NoUvp)
            {
                artikel.PreisUvp = 0;
            }
            TArtikelBild.AddImages(unicorn, wawi, artikel);
            AddLinks(wawi, artikel);
            // Cross-selling stubs are added only when none exist yet.
            AddQuerverweise(wawi, unicorn, shop, supportedLanguages, artikel, knownArtikel);
            TAttribut.AddAttribute(wawi, unicorn, artikel, supportedLanguages);
            // Features (Merkmale) load by default when there are no settings.
            if ((optionalShopSettings == null) || optionalShopSettings.LoadMerkmale)
            {
                TArtikelMerkmal.AddMerkmale(wawi, unicorn, shop, artikel);
            }
            // Children come from one of three sources, chosen in AddChildren.
            AddChildren(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, supportedFeatures, optionalShopSettings);

            // Once children exist, the parent price can be adjusted from its variants, and image
            // attributes are applied.
            UVariant.AssumeMinPriceFromVariant(artikel);
            artikel.ApplyArtikelBildAttributes();
            foreach (var filter in artikelFilter)
            {
                filter.Apply(artikel);
            }
            var shopSettings = SettingsConnector.LoadSettings(unicorn, shop, artikel);
            shopSettings.Apply(artikel);
            // The same article-level settings object is applied to every child as well.
            artikel.VakoArtikel.ForEach(shopSettings.Apply);
            InheritCategories(artikel);

        }

        /// <summary>
        /// Builds one VakoArtikel per active child row of artikel, in Sort order, and hands each to
        /// onVako. Unlike AddVakos, a child is not built through UpdateArtikel; only property
        /// values, media, images, stock, prices and a few codes are set. ISBN, EAN and MPN come
        /// from the parent, while price, UVP and Taric come from the child row.
        /// </summary>
        public static void LoadVakos(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel, Action<VakoArtikel> onVako, 
            List<Features> supportedFeatures, ShopSettings shopSettings)
        {
            var artikels = wawi.Select<TArtikel2>()
                                                   .Where(TArtikel2.Columns.VaterArtikel, artikel.WawiId)
                                                   .Where(TArtikel2.Columns.Aktiv, "Y")
                                                   .OrderBy(TArtikel2.Columns.Sort)
                                                   .Execute();
            // With no active children, onVako is never called.
            if (artikels.Count == 0)
            {
                return;
            }
            foreach (var artikelVako in artikels)
            {
                // Indexes the child's combination values by property id, so each parent property
                // can look up the value this child has for it.
                var assoc = wawi.Select<TEigenschaftKombiWert>().Where(TEigenschaftKombiWert.Columns.EigenschaftKombi, artikelVako.EigenschaftKombi).Execute()
                                .Assoc(value => value.Eigenschaft);

                // Each child is linked to the parent, using the shop's InheritAttributeToParent
                // setting.
                var vako = new VakoArtikel(artikel, shopSettings.InheritAttributeToParent);

                // A property that has no value in the combination, or whose value converts to a
                // null text, is left off the child. A name that is already present is not added
                // twice.
                foreach (var eigenschaftName in artikel.EigenschaftenNamen)
                {
                    var wertEigenschaft = eigenschaftName as WertEigenschaft;
                    var freitextEigenschaft = eigenschaftName as FreitextEigenschaft;
                    if (wertEigenschaft != null)
                    {
                        if (assoc.ContainsKey(eigenschaftName.WawiId))
                        {
                            var eigenschaftKombiWert = assoc[eigenschaftName.WawiId];
                            var tEigenschaftwert = wawi.Select<TEigenschaftwert>().Where(TEigenschaftwert.Columns.ID, eigenschaftKombiWert.EigenschaftWert)
                                                        .ExecuteFirst();
                            if (tEigenschaftwert != null)
                            {
                                var wert = tEigenschaftwert.ConvertWithImage(unicorn, wawi, eigenschaftName);
                                if (wert.Wert != null)
                                {
                                    var wertEigenschaftAdd = new WertEigenschaft(eigenschaftName, wert);
                                    if (!vako.Eigenschaften.Any(we => we.Name.Equals(wertEigenschaftAdd.Name)))
                                    {
                                        vako.Eigenschaften.Add(wertEigenschaftAdd);
                                    }
                                }
                            }
                        }
                    }
                    if (freitextEigenschaft != null)
                    {
                        vako.FreitextEigenschaften.Add(freitextEigenschaft);
                    }
                }

                // WawiId is set only after the properties, so the media, image and stock calls
                // below work on the child's own id.
                vako.WawiId = (int)artikelVako.Id;
                vako.Name = artikelVako.Name;
                TMedienDatei.AddMedienDateien(wawi, unicorn, shop, vako);
                TArtikelBild.AddImages(unicorn, wawi, vako);
                // Stock must be set before GetNettoSonderpreis, which checks a quantity-bound
                // special price against LagerbestandWawi.
                vako.LagerbestandWawi = VLagerbestandEx.GetLagerbestand(wawi, vako);
                var nettoSonderpreis = GetNettoSonderpreis(wawi, unicorn, shop, vako);
                // The special price end date is looked up only when a special price applies.
                vako.SonderpreisDatum = nettoSonderpreis > 0 ? GetSonderpreisDatum(wawi, vako) : null;
                if(!shopSettings.NoTaric)
                {
                    vako.Taric = artikelVako.Taric;
                }
                if(!shopSettings.NoHerkunftsland)
                {
                    vako.Herkunftsland = artikelVako.Herkunftsland;
                }
                vako.MultiAktiv.ValueWawi = artikelVako.Aktiv;
                // The child's own gross price is used directly, with no tax recomputation.
                vako.Preis = (decimal)artikelVako.VKBrutto;
                try
                {
                    var waehrung = TWaehrung.GetDefault(wawi);
                    if (waehrung != null)
                    {
                        vako.OriginalWaehrung = WaehrungsUtil.MapFromIso(waehrung.EAMapping);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }
                // The reduced price is the net special price grossed up with the parent's tax
                // rate; zero means there is none.
                vako.PreisReduziert = nettoSonderpreis > 0 ? CalcBrutto(nettoSonderpreis, Steuer.GetSteuer(artikel.MwSt.Satz)) : 0.0m;
                // UVP is copied when there is no keinuvp attribute or when it says nein. Any other
                // value, such as ja, leaves the child's UVP as it was.
                if(artikel.FunktionsAttribute == null || !artikel.FunktionsAttribute.ContainsKey("keinuvp") || artikel.FunktionsAttribute["keinuvp"].ToLower().Equals("nein"))
                {
                    vako.PreisUvp = artikelVako.UVP;
                }
                if (shopSettings != null && shopSettings.NoUvp)
                {
                    vako.PreisUvp = 0;
                }
                // Tier prices are read through a temporary Artikel that carries only the child's
                // id.
                vako.StaffelPreise = TPreise.GetStaffelpreise(wawi, unicorn, shop, new Artikel { WawiId = artikelVako.Id });

                if(!shopSettings.NoIsbn)
                {
                    vako.Isbn = artikel.Isbn;
                }
                if(!shopSettings.NoEan)
                {
                    vako.Ean = artikel.Ean;
                }
                if(!shopSettings.NoHan)
                {
                    vako.Mpn = artikel.Mpn;
                }
                vako.Asin = artikel.Asin;
                // LastCheck takes the child row's TimeStamp, and LastChange takes its Mod column.
                vako.LastCheck = artikelVako.TimeStamp;
                vako.LastChange = artikelVako.Mod;
                vako.StockPolicyWawi = (artikelVako.LagerAktiv && !artikelVako.LagerKleinerNull);
                // Without platform-side child stock handling, a child with stock policy and no
                // stock gets a false wawi active flag.
                if(!supportedFeatures.Contains(Features.SupportsVakoStockManagement))
                {
                    vako.MultiAktiv.ValueWawi = artikelVako.Aktiv && !(vako.StockPolicy && vako.Lagerbestand <= 0);
                }
                onVako(vako);
            }
        }

        /// <summary>
        /// Fills the fields shared by all build paths from this row, the wawi side tables and the
        /// shop settings. filterArtikelList gates the shop, dropshipping and warehouse lookups:
        /// null loads shops but skips the other two. Order matters: stock is clamped before the
        /// special price check, the tax rate is settled before prices, and the final stock checks
        /// read the stock policy and fake stock set just before them.
        /// </summary>
        public void AddBasicProperties(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel, List<Sprache> supportedLanguages, List<Features> supportedFeatures,
                                       List<FilterArtikel> filterArtikelList = null)
        {
            artikel.WawiId = Id;
            artikel.ArtikelPuffer = (long)Puffer;
            TKategorie2.AddKategorien(wawi, unicorn, artikel, shop);
            // appSettings supplies the global buffer, the delivery time table and the release date
            // switch. shopSettings holds the per-shop switches that suppress single fields.
            var appSettings = SettingsConnector.LoadSettings(unicorn);
            var shopSettings = SettingsConnector.LoadSettings(unicorn, shop, false);

            Grundpreis grundPreis = null;

            // A base price is built only when the VPE flag is set.
            if (VPE)
            {
                grundPreis = Grundpreis.Create(VPEEinheit, VPEWert);
            }

            // The global buffer comes from app settings, and both timestamps come from the row.
            artikel.GlobalPuffer = appSettings.GlobalPuffer;
            artikel.LastCheck = TimeStamp;
            artikel.LastChange = Mod;
            if ((filterArtikelList == null) ||
                (filterArtikelList.Any(filter => filter.Type == FilterArtikel.WawiShop) ||
                filterArtikelList.Any(filter => filter.Type == FilterArtikel.WawiShopInvert)))                
            {
                artikel.Shops = TArtikelShop.GetShops(wawi, artikel);
            }
            artikel.ArtikelNummer = ArtNr;
            // A null name column keeps the existing name.
            artikel.Name = Name ?? artikel.Name;

            if(!shopSettings.NoTaric)
            {
                artikel.Taric = Taric;
            }
            if(!shopSettings.NoHerkunftsland)
            {
                artikel.Herkunftsland = Herkunftsland;
            }
            // Stock is read using the WawiId set above and is clamped before it is stored.
            var lagerBestand = VLagerbestandEx.GetLagerbestand(wawi, artikel);
            artikel.MwSt = Steuer.GetSteuer((decimal)MwSt);
            artikel.Preis = JtlConnector.CalcBrutto((decimal)VKNetto, artikel.MwSt);
            // waehrung is declared outside the try so that its EAMapping can be copied near the
            // end.
            TWaehrung waehrung = null;
            try
            {
                waehrung = TWaehrung.GetDefault(wawi);
                if (waehrung != null)
                {
                    artikel.OriginalWaehrung = WaehrungsUtil.MapFromIso(waehrung.EAMapping);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            // Same rate repair as in CreateMinimumArtikel: recompute from net and gross, else fall
            // back to the stored gross price.
            if ((artikel.MwSt == Steuer.Undefined) ||
                ((artikel.MwSt == Steuer.NoMwSt) && (VKBrutto > VKNetto)))
            {
                artikel.MwSt = JtlConnector.CalcSteuer(VKNetto, VKBrutto);

                artikel.Preis = JtlConnector.CalcBrutto((decimal)VKNetto, artikel.MwSt);
                if ((artikel.MwSt == Steuer.Undefined) ||
                    ((artikel.MwSt == Steuer.NoMwSt) && (VKBrutto > VKNetto)))
                {
                    artikel.Preis = (decimal)VKBrutto;
                }
            }
            artikel.PreisUvp = UVP;
            if(shopSettings != null && shopSettings.NoUvp)
            {
                artikel.PreisUvp = 0;
            }

            artikel.LagerbestandWawi = lagerBestand > 0 ? lagerBestand : 0;
            // The special price check reads LagerbestandWawi, so the clamped stock must be stored
            // first. A quantity-bound special price with Anzahl 5 is dropped while the stock is 3.
            var nettoSonderpreis = GetNettoSonderpreis(wawi, unicorn, shop, artikel);
            artikel.SonderpreisDatum = nettoSonderpreis > 0 ? GetSonderpreisDatum(wawi, artikel) : null;
            // Grossed up with the rate from the MwSt column, not with any rate recomputed above.
            artikel.PreisReduziert = nettoSonderpreis > 0 ? CalcBrutto(nettoSonderpreis, Steuer.GetSteuer((decimal)MwSt)) : 0.0m;
            artikel.StaffelPreise = TPreise.GetStaffelpreise(wawi, unicorn, shop, artikel);
            artikel.Hersteller = THersteller.GetHersteller(wawi, Hersteller);
            // NoHersteller replaces the manufacturer with an empty object rather than null.
            if(shopSettings.NoHersteller)
            {
                artikel.Hersteller = new Hersteller();
            }
            // Stock policy is set before the dropshipping lookup below, which reads
            // artikel.StockPolicy.
            artikel.StockPolicyWawi = (LagerAktiv && !LagerKleinerNull);
            // Function attributes are loaded per marketplace. processingtime and fakebestand are
            // read below, and keinuvp in UpdateArtikel.
            artikel.FunktionsAttribute = TArtikelAttribute.GetAttributes(wawi, shop.Marketplace, artikel.WawiId);
            artikel.Lieferstatus = Lieferstatus;
            // The delivery time comes from the app table keyed by Lieferstatus, with 0 as default.
            // A processingtime attribute then adds days, and a value that is not an integer is
            // ignored.
            if(TextUtils.HasContent(Lieferstatus))
            {
                artikel.Lieferzeit = (int)appSettings.Lieferzeit.Get(Lieferstatus, 0);
            }
            if(artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("processingtime"))
            {
                try
                {
                    artikel.Lieferzeit += Convert.ToInt32(artikel.FunktionsAttribute["processingtime"]);
                }
                catch
                {
                }
            }

            var lagerLieferant = wawi.Select<TLiefartikel>().Where(TLiefartikel.Columns.ArtikelKArtikel, artikel.WawiId).Where(TLiefartikel.Columns.Standard, 1)
                                     .ExecuteFirst();
            // The standard supplier adds its delivery time when IncreaseDeliveryTimeOnLowStock is
            // on; the current stock is not consulted here. Math.Round rounds halves to even, so an
            // average of 4.5 days counts as 4 and 5.5 as 6.
            if(lagerLieferant != null && appSettings.IncreaseDeliveryTimeOnLowStock)
            {
                artikel.Lieferzeit += MathUtils.MinGreaterZero(lagerLieferant.Lieferzeit, (int) Math.Round(lagerLieferant.DurchschnittlicheLieferzeit));
            }

            // Cleared so that only the dropshipping lookup below decides HatDropshippingLieferant.
            lagerLieferant = null;
            if (filterArtikelList != null)
            {
                if (filterArtikelList.Any(filter => filter.Type == FilterArtikel.Dropshipping))
                {
                    if (artikel.StockPolicy)
                    {
                        lagerLieferant = wawi.Select<TLiefartikel>().Where(TLiefartikel.Columns.ArtikelKArtikel, artikel.WawiId)
                                             .Where(TLiefartikel.Columns.DropShipping, 1)
                                             .Where(TLiefartikel.Columns.Lagerbestand, ">", 0)
                                             .ExecuteFirst();
                    }
                    else
                    {
                        lagerLieferant = wawi.Select<TLiefartikel>().Where(TLiefartikel.Columns.ArtikelKArtikel, artikel.WawiId)
                                             .Where(TLiefartikel.Columns.DropShipping, 1)
                                             .ExecuteFirst();
                    }
                }
            }
            artikel.LagerbestandWawi = lagerBestand > 0 ? lagerBestand : 0;
            artikel.HatDropshippingLieferant = (lagerLieferant != null);
            try
            {
                if ((!artikel.HatDropshippingLieferant) && (artikel is VakoArtikel) &&
                    (artikel.Parent != null))
                {
                    artikel.HatDropshippingLieferant = artikel.Parent.HatDropshippingLieferant;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            // Lager is non-null after this point, with warehouses added only under a warehouse
            // filter.
            if (artikel.Lager == null)
            {
                artikel.Lager = new List<int>();
            }
            if (filterArtikelList != null)
            {
                if (filterArtikelList.Any(filter => filter.Type == FilterArtikel.Lager))
                {
                    var wawiWarenLagerPlatzArtikels = wawi.Select<TWarenLagerPlatzArtikel>().Where(TWarenLagerPlatzArtikel.Columns.Artikel, artikel.WawiId).Execute();
                    if (wawiWarenLagerPlatzArtikels != null)
                    {
                        foreach (var wawiWarenLagerPlatzArtikel in wawiWarenLagerPlatzArtikels)
                        {
                            try
                            {
                                var wawiWarenLagerPlatz = wawi.Select<TWarenLagerPlatz>().Where(TWarenLagerPlatz.Columns.ID, wawiWarenLagerPlatzArtikel.Id)
                                                              .ExecuteFirst();
                                if (VLagerbestandProLager.GetLagerbestand(wawi, artikel, wawiWarenLagerPlatz.WarenLager) > 0)
                                {
                                    artikel.Lager.Add(wawiWarenLagerPlatz.WarenLager);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            // Purchase price, Lager flag, shipping class and minimum order quantity are copied
            // after the lookups.
            artikel.EkNetto = (decimal)EKNetto;
            artikel.LagerAktiv = LagerAktiv;
            artikel.VersandKlasse = Versandklasse;
            artikel.MindestBestellMenge = Mindestbestellmaenge;

            if(!shopSettings.NoAbnahmeintervall)
            {
                artikel.Staffelung = Abnahmeintervall;
            }
            artikel.Grundpreis = grundPreis;
            artikel.Homepage = TopArtikel;
            // With NoEan, the Ean is left as it was. Otherwise UseUpcInsteadEan picks UPC, or an
            // empty string when NoUpc is set, and the default is Barcode.
            if(!shopSettings.NoEan)
            {
                artikel.Ean = (shopSettings.UseUpcInsteadEan)
                    ? (!shopSettings.NoUpc)
                          ? UPC
                          : string.Empty
                    : Barcode;
            }
            if(!shopSettings.NoIsbn)
            {
                artikel.Isbn = ISBN;
            }
            if(!shopSettings.NoHan)
            {
                artikel.Mpn = HAN;
            }
            artikel.Asin = ASIN;
            // The description falls back to the short text and then to any existing value. The
            // short text keeps an existing value when its column is null.
            artikel.Beschreibung = Beschreibung ?? KurzBeschreibung ?? artikel.Beschreibung;
            artikel.KurzBeschreibung = KurzBeschreibung ?? artikel.KurzBeschreibung;
            // The colons in the time part are escaped so they print literally rather than as the
            // culture's time separator.
            artikel.Anmerkung = string.Format("kArtikel:{0}   letztes Update: {1:dd.MM.yyyy HH\\:mm\\:ss}", Id, DateTime.Now);
            artikel.Suchbegriffe = Suchbegriffe;
            artikel.ArtikelGewicht = ArtGewicht;
            artikel.VersandGewicht = Gewicht;
            // The release date needs both the app switch and the absence of the shop's
            // NoErscheinungsdatum.
            if (appSettings.CheckArticleReleaseDate) {
                if (!shopSettings.NoErscheinungsdatum)
                {
                    artikel.ErscheinungsDatum = Erscheinungsdatum;
                }                
            }
            TArtikelText.UpdateBeschreibung(wawi, artikel, supportedLanguages);
            TArtikelSprache.UpdateBeschreibung(wawi, artikel, supportedLanguages);
            // EAMapping is copied only when the currency lookup succeeded.
            if (waehrung != null)
            {
                artikel.EAMapping = waehrung.EAMapping;
            }
            // Wawi price rules run after the base, reduced and tier prices are set.
            TPreise.SetPreis(wawi, unicorn, shop, artikel);
            artikel.MultiAktiv.ValueWawi = Aktiv;
            // Same stock rules as in CreateMinimumArtikel: default stock without stock policy,
            // then the fakebestand override, then the forced inactive check.
            if (!(artikel.StockPolicy) && ((long)Math.Floor(artikel.Lagerbestand)) == 0)
            {
                artikel.LagerbestandWawi = shopSettings.NoStockPolicyDefaultStock;
            }
            if (artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("fakebestand"))
            {
                try
                {
                    artikel.LagerbestandWawi = Convert.ToDecimal(artikel.FunktionsAttribute["fakebestand"]);
                    artikel.StockPolicyWawi = true;
                }
                catch
                {
                }
            }
            if (artikel.StockPolicy && (artikel.Lagerbestand <= 0) && 
                !supportedFeatures.Contains(Features.SupportsVakoStockManagement) && !HasVakos(wawi))
            {
                artikel.MultiAktiv.ValueFinal = false;
            }
        }

        /// <summary>
        /// Adds each link found in the description HTML whose URL answers as online. The unicorn
        /// link cache avoids repeated checks: an unknown URL is checked once and the result is
        /// stored, with no answer stored as offline.
        /// </summary>
        public void AddLinks(DatabaseConnector wawi, Artikel artikel)
        {
            if ((Beschreibung != null) && (Beschreibung.Length > 0))
            {
                var linkList = HtmlUtils.ExtractHtmlLinks(Beschreibung);
                // Running number used as the name of links without text. Two unnamed links become
                // "0" and "1", and a named link does not advance the number.
                var linkIndex = 0;
                foreach (var link in linkList)
                {
                    if (TextUtils.HasContent(link.Url))
                    {
                        bool? online = null;
                        DatabaseConnector.DoWithUnicorn(
                            delegate(DatabaseConnector unicorn)
                            {
                                online = ULinkCache.IsOnline(unicorn, link.Url);
                                if (!online.HasValue)
                                {
                                    online = HtmlUtils.checkURL(link.Url, true);
                                    ULinkCache.AddUrl(unicorn, link.Url, online.HasValue ? online.Value : false);
                                }
                            }
                        );
                        // online stays null if the delegate did not set it, and such links are
                        // skipped like offline ones.
                        if (online.HasValue && online.Value)
                        {
                            var artikellink = new ArtikelLink {
                                Name = (TextUtils.HasContent(link.Name) ? link.Name : (linkIndex++).ToString()),
                                Url = link.Url,
                            };
                            // shouldAdd turns true when an existing link has the same name or the
                            // same URL, and the link is added only while it stays false.
                            bool shouldAdd = false;
                            foreach (var tmpLink in artikel.ArtikelLinks)
                            {
                                if (tmpLink.Name.Equals(artikellink.Name))
                                {
                                    shouldAdd = true;
                                }
                                if (tmpLink.Url.Equals(artikellink.Url))
                                {
                                    shouldAdd = true;
                                }
                                if (shouldAdd)
                                {
                                    break;
                                }
                            }
                            if (!shouldAdd)
                            {
                                artikel.ArtikelLinks.Add(artikellink);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each TXSell row of this article, adds a cross-selling entry that holds only the
        /// target row's id. This happens only when the article has none yet, so repeated calls do
        /// not duplicate entries.
        /// </summary>
        public void AddQuerverweise(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages, Artikel artikel,
                                    Dictionary<long, Artikel> knownArtikel)
        {
            if (artikel.ArtikelQuerverkaufe.Count == 0)
            {
                Log.Verbose("Add crosssellings to {0}", artikel);
                var tXSell = wawi.Select<TXSell>().Where(TXSell.Columns.Artikel, Id).Execute();
                foreach (var tXSellItem in tXSell)
                {
                    artikel.ArtikelQuerverkaufe.Add(new CrossSelling { WawiId = tXSellItem.XSellArtikel });
                }
            }
        }

        /// <summary>
        /// then it's a child in wawi variation
        /// otherwise it is a konfigurator article
        /// </summary>
        public void UpdateChild(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages, Dictionary<long, Artikel> knownArtikel,
             Artikel artikel, VakoArtikel vako, List<Features> supportedFeatures, ShopSettings shopSettings)
        {
            // When this article has property rows, the vako is either a real child row, whose
            // properties are rebuilt, or a generated combination without its own row, whose stock
            // and shared fields are refreshed. Without property rows, the configurator path runs.
            if (wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.Artikel, Id).ExecuteFirst() != null)
            {
                var tArtikelKind = wawi.Select<TArtikel2>().Where(TArtikel2.Columns.ID, vako.WawiId)
                    .ExecuteFirst();
                if (tArtikelKind != null)
                {
                    // Old properties are cleared so that UpdateVako rebuilds them from the child's
                    // combination alone.
                    vako.Eigenschaften.Clear();
                    UpdateVako(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, vako, tArtikelKind, supportedFeatures);
                }
                else
                {
                    // No row exists for the vako's id, so it is a generated combination.
                    AddVariationsEigenschaften(unicorn, wawi, artikel, vako);
                }
            }
            else
            {
                // With no property rows, the configurator groups, if any, define the children.
                AddKonfigartikel(wawi, unicorn, shop, artikel, supportedFeatures, shopSettings);
            }
        }


        /// <summary>
        /// Refreshes stock on a generated combination. Each value's stock is re-read from its value
        /// row when LagerVariation is set and LagerKleinerNull is not; otherwise it is the parent
        /// article's stock.
        /// </summary>
        private void AddVariationsEigenschaften(DatabaseConnector unicorn, DatabaseConnector wawi, Artikel artikel, VakoArtikel vako)
        {
            foreach (var item in new List<WertEigenschaft>(vako.Eigenschaften))
            {
                if (item.Wert != null)
                {
                    var tEigenschaft = wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.ID, item.WawiId)
                                .ExecuteFirst();
                    if (tEigenschaft != null)
                    {
                        var basic = tEigenschaft.Convert();
                        var we = basic as WertEigenschaft;
                        if (we != null)
                        {
                            var tEigenschaftwert = wawi.Select<TEigenschaftwert>().Where(TEigenschaftwert.Columns.ID, item.Wert.WawiId)
                                                                         .ExecuteFirst();
                            if (tEigenschaftwert != null)
                            {
                                var wert = tEigenschaftwert.ConvertWithImage(unicorn, wawi, basic);
                                wert.Lagerbestand = (LagerVariation && !LagerKleinerNull) ? (decimal)tEigenschaftwert.Lagerbestand : artikel.Lagerbestand;
                                item.Wert.Lagerbestand = wert.Lagerbestand;
                            }
                        }
                    }
                }
            }
                                    
            // Finds the first existing child whose every property name and value text also appears
            // on vako, and copies prices, names, categories and other shared fields from it. A
            // child with no properties matches at once. Errors only log a warning.
            try
            {
                VakoArtikel newParent = null;
                foreach (var child in artikel.VakoArtikel)
                {
                    var match = true;
                    foreach (var childVakoArtikel in child.Eigenschaften)
                    {
                        var cname = childVakoArtikel.Name;
                        var cwert = childVakoArtikel.Wert.Wert;

                        if (!vako.Eigenschaften.Any(we => we.Name == cname && we.Wert.Wert == cwert))
                        {
                            match = false;
                            break;
                        }
                    }

                    if (match)
                    {
                        newParent = child;
                        break;
                    }
                }
                if (newParent != null)
                {
                    vako.Kategorien = newParent.Kategorien;
                    vako.Preis = newParent.Preis;
                    vako.PreisReduziert = newParent.PreisReduziert;
                    vako.SonderpreisDatum = newParent.SonderpreisDatum;
                    vako.EigenschaftenNamen = newParent.EigenschaftenNamen;
                    vako.VakoArtikel = newParent.VakoArtikel;
                    vako.LagerAktiv = newParent.LagerAktiv;
                    vako.Name = newParent.Name;
                    vako.PreisUvp = newParent.PreisUvp;
                    vako.ArtikelPuffer = newParent.ArtikelPuffer;
                    vako.GlobalPuffer = newParent.GlobalPuffer;
                    vako.OriginalWaehrung = newParent.OriginalWaehrung;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            // Every value of the vako is marked active at the end, whether or not a match was
            // found.
            foreach (var child in vako.Eigenschaften)
            {
                if (child.Wert != null)
                {
                    child.Wert.Aktiv = true;
                }
            }
        }

        /// <summary>
        /// Chooses how children are built. Property rows plus child rows give real child articles;
        /// property rows without child rows give generated combinations; no property rows lead to
        /// the configurator path.
        /// </summary>
        public void AddChildren(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages,
            Dictionary<long, Artikel> knownArtikel, Artikel artikel, List<Features> supportedFeatures, ShopSettings shopSettings)
        {
            if (wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.Artikel, Id).ExecuteFirst() != null)
            {
                if (wawi.Select<TArtikel2>().Where(TArtikel2.Columns.VaterArtikel, Id).ExecuteFirst() != null)
                {
                    AddVakos(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, supportedFeatures, shopSettings);
                }
                else
                {
                    AddVariationsEigenschaften(unicorn, wawi, shop, artikel, supportedFeatures);
                }
            }
            else
            {
                AddKonfigartikel(wawi, unicorn, shop, artikel, supportedFeatures, shopSettings);
            }
        }

        /// <summary>
        /// Collects the active values of each active value property into a list whose index matches
        /// the property added to EigenschaftenNamen. A value property with no active values is left
        /// out of both, which keeps the two lists the same length, as GenerateVakosFromVariation
        /// requires.
        /// </summary>
        private void AddVariationsEigenschaften(DatabaseConnector unicorn, DatabaseConnector wawi, UShop shop, Artikel artikel,
            List<Features> supportedFeatures)
        {
            var eigenschaftWerte = new List<List<Eigenschaftswert>>();
            var eigenschaftenList = wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.Artikel, Id).Where(TEigenschaft.Columns.Aktiv, "Y").Execute();
            if (eigenschaftenList.Count > 0)
            {
                foreach (var eigenschaft in eigenschaftenList)
                {
                    var eigenschaftBasic = eigenschaft.Convert();
                    var wertEigenschaft = eigenschaftBasic as WertEigenschaft;
                    var freitextEigenschaft = eigenschaftBasic as FreitextEigenschaft;
                    if (wertEigenschaft != null)
                    {
                        var eigenschaftWerteTmp = new List<Eigenschaftswert>();
                        var eigenschaftsWerteList =
                            wawi.Select<TEigenschaftwert>().Where(TEigenschaftwert.Columns.Eigenschaft, wertEigenschaft.WawiId)
                                .Where(TEigenschaftwert.Columns.Aktiv, "Y").Execute();
                        if (eigenschaftsWerteList.Count > 0)
                        {
                            foreach (var wert in eigenschaftsWerteList)
                            {
                                var eigenschaftswert = wert.ConvertWithImage(unicorn, wawi, eigenschaftBasic);
                                // A value's stock is its own row stock only with LagerVariation
                                // set and LagerKleinerNull unset; otherwise every value carries
                                // the parent's stock.
                                eigenschaftswert.Lagerbestand = (LagerVariation && !LagerKleinerNull) ? (decimal)wert.Lagerbestand : artikel.Lagerbestand;
                                eigenschaftWerteTmp.Add(eigenschaftswert);
                            }
                            eigenschaftWerte.Add(eigenschaftWerteTmp);
                            artikel.EigenschaftenNamen.Add(wertEigenschaft);
                            // continue skips the free-text branch for value properties that were
                            // used.
                            continue;
                        }
                    }
                    // Free-text properties stay on the parent.
                    if(freitextEigenschaft != null)
                    {
                        artikel.FreitextEigenschaften.Add(freitextEigenschaft);
                    }
                }
                artikel.VakoArtikel.AddRange(GenerateVakosFromVariation(unicorn, wawi, shop, artikel, eigenschaftWerte, supportedFeatures));
            }
        }

        /// <summary>
        /// Turns lists of property values into one child per combination; list i belongs to
        /// EigenschaftenNamen[i]. A single property takes a simple loop with stock capped by the
        /// parent. Several properties go through the Cartesian product, where stock, GTIN and
        /// article number come from the values and prices add every surcharge. An exception while
        /// building logs a warning and returns the children made so far.
        /// </summary>
        private static List<VakoArtikel> GenerateVakosFromVariation(DatabaseConnector unicorn, DatabaseConnector wawi, UShop shop, Artikel artikel, List<List<Eigenschaftswert>> eigenschaftWerte,
            List<Features> supportedFeatures)
        {
            // The counts must match, since index i in both lists has to describe the same
            // property.
            if (artikel.EigenschaftenNamen.Count != eigenschaftWerte.Count)
            {
                throw new ArgumentException("Eigenschaften count must be equals to EigenschaftWerte count");
            }
            var combinationCount = eigenschaftWerte.Combinations();

            // More than 10000 combinations, as reported by Combinations(), are refused before
            // anything is built.
            if (combinationCount > 10000)
            {
                throw new NotSupportedException("Artikel has to many variations(" + combinationCount + ")");
            }
            var resultVako = new List<VakoArtikel>();
            TArtikel2 tArtikel = null;
            // The row is optional. A failed lookup leaves tArtikel null, and the stock policy
            // refinement below is then skipped.
            ExceptionUtils.DoCatched(() =>
                                 {
                                     tArtikel = wawi.Select<TArtikel2>().Where(Columns.ID, artikel.WawiId).ExecuteFirst();
                                 });
            var shopSettings = SettingsConnector.LoadSettings(unicorn, shop, false);

            try
            {
                if (artikel.EigenschaftenNamen.Count > 0)
                {
                    var stock = int.MaxValue;
                    string gtin = null;
                    string artnummer = null;

                    // Single-property path: one child per value.
                    if (artikel.EigenschaftenNamen.Count == 1)
                    {
                        foreach (var ev in eigenschaftWerte[0])
                        {
                            var vakoEigenschaften = new List<WertEigenschaft>
                                                        {
                                                            new WertEigenschaft(artikel.EigenschaftenNamen[0], ev)
                                                        };
                            // OriginalPreis and OriginalPreisReduziert are captured once from the
                            // parent, so every value's surcharge is added to the same base price.
                            if (artikel.OriginalPreis == null)
                            {
                                artikel.OriginalPreis = artikel.Preis;
                            }
                            if (artikel.OriginalPreisReduziert == null)
                            {
                                artikel.OriginalPreisReduziert = artikel.PreisReduziert;
                            }
                            // The price is base plus surcharge, but 0 when the base is not
                            // positive or the sum is not positive. Base 20 with surcharge -5 gives
                            // 15, surcharge -25 gives 0, and base 0 gives 0 whatever the
                            // surcharge. Stock is the smaller of parent and value stock.
                            var vako = new VakoArtikel(artikel, vakoEigenschaften, shopSettings.InheritAttributeToParent)
                                           {
                                               Name = artikel.Name,
                                               LastCheck = artikel.LastCheck,
                                               LastChange = artikel.LastChange,
                                               ArtikelNummer = ev.ArtNr == null ? artikel.ArtikelNummer : ev.ArtNr,
                                               Preis = (artikel.OriginalPreis ?? artikel.Preis) > 0 && (artikel.OriginalPreis ?? artikel.Preis) + ev.Aufpreis > 0 ? (artikel.OriginalPreis ?? artikel.Preis) + ev.Aufpreis : 0,
                                               OriginalWaehrung = artikel.OriginalWaehrung,
                                               Isbn = (shopSettings.NoIsbn) ? String.Empty : artikel.Isbn,
                                               Ean = ev.Ean,
                                               Mpn = (shopSettings.NoHan) ? String.Empty : artikel.Mpn,
                                               Asin = artikel.Asin,
                                               PreisReduziert = (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) > 0 && (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) + ev.Aufpreis > 0 ? (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) + ev.Aufpreis : 0,
                                               Grundpreis = artikel.Grundpreis,
                                               LagerbestandWawi = Math.Min(artikel.LagerbestandWawi, ev.Lagerbestand),
                                               Lieferzeit = artikel.Lieferzeit,
                                               VersandKlasse = artikel.VersandKlasse,
                                               Hersteller = (shopSettings.NoHersteller) ? new Hersteller() : artikel.Hersteller,
                                               Shops = artikel.Shops,
                                               FunktionsAttribute = artikel.FunktionsAttribute,
                                               OriginalPreis = (artikel.OriginalPreis ?? artikel.Preis) > 0 && (artikel.OriginalPreis ?? artikel.Preis) + ev.Aufpreis > 0 ? (artikel.OriginalPreis ?? artikel.Preis) + ev.Aufpreis : 0,
                                               OriginalPreisReduziert = (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) > 0 && (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) + ev.Aufpreis > 0 ? (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) + ev.Aufpreis : 0,
                                               OriginalStaffelPreise = artikel.OriginalStaffelPreise,
                                               HatDropshippingLieferant = artikel.HatDropshippingLieferant,
                                               EkNetto = artikel.EkNetto,
                                               MwSt = artikel.MwSt,
                                               Lieferstatus = artikel.Lieferstatus,
                                               Lager = artikel.Lager,
                                               Menge = artikel.Menge,
                                               ArtikelPuffer = artikel.ArtikelPuffer,
                                               LagerAktiv = artikel.LagerAktiv,
                                               PreisUvp = artikel.PreisUvp,
                                               GlobalPuffer = artikel.GlobalPuffer
                                           };
                            if (shopSettings != null && shopSettings.NoUvp)
                            {
                                vako.PreisUvp = 0;
                            }
                            vako.KundenGruppen.AddRange(artikel.KundenGruppen);
                            // Categories are copied through ClassUtils.DeepCopy rather than shared
                            // with the parent.
                            vako.Kategorien.AddRange(artikel.Kategorien.Map(ClassUtils.DeepCopy));
                            vako.EigenschaftenNamen.AddRange(artikel.EigenschaftenNamen);
                            // A child tracks stock only if the parent does, and the row has
                            // per-value stock without allowing negative stock.
                            if (tArtikel != null)
                            {
                                vako.StockPolicyWawi = (artikel.StockPolicy && !tArtikel.LagerKleinerNull && tArtikel.LagerVariation);
                            }
                            vako.MultiAktiv.ValueWawi = artikel.Aktiv;
                            if (!(artikel.StockPolicy) && ((long)Math.Floor(vako.Lagerbestand)) == 0)
                            {
                                vako.LagerbestandWawi = shopSettings.NoStockPolicyDefaultStock; 
                            }
                            if (artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("fakebestand"))
                            {
                                try
                                {
                                    vako.LagerbestandWawi = Convert.ToDecimal(artikel.FunktionsAttribute["fakebestand"]);
                                    vako.StockPolicyWawi = true;
                                }
                                catch
                                {
                                }
                            }
                            // Unlike the parent's check, this one has no exception for rows with
                            // children.
                            if (artikel.StockPolicy && (vako.Lagerbestand <= 0) && 
                                !supportedFeatures.Contains(Features.SupportsVakoStockManagement))
                            {
                                vako.MultiAktiv.ValueFinal = false;
                            }
                            resultVako.Add(vako);
                        }
                        return resultVako;
                    }
                    // Multi-property path: each combination picks one value per property, in
                    // EigenschaftenNamen order.
                    var eigenschaftWerteCombinations = eigenschaftWerte.CartesianProduct();
                    foreach (var eigenschaftWerteSubList in eigenschaftWerteCombinations)
                    {
                        // The accumulators are reset at the start of each combination.
                        stock = int.MaxValue;
                        gtin = null;
                        artnummer = null;
                        var gtinMismatch = false;
                        var artnummerMismatch = false;
                        var vakoEigenschaften = new List<WertEigenschaft>();
                        var hasPreisReduziert = artikel.PreisReduziert > 0;
                        var preis = artikel.Preis;
                        var preisReduziert = artikel.PreisReduziert;
                        for (var i = 0; i < eigenschaftWerteSubList.Count; i++)
                        {
                            // Stock is the smallest value stock, each truncated to int, so values
                            // with 2.9 and 5 give 2.
                            stock = Math.Min(stock, (int)(eigenschaftWerteSubList[i].Lagerbestand));
                            // Surcharges add up, so base 20 with surcharges 3 and -1 gives 22. The
                            // reduced price collects surcharges only when the parent has one.
                            preis += eigenschaftWerteSubList[i].Aufpreis;
                            if (hasPreisReduziert)
                            {
                                preisReduziert += eigenschaftWerteSubList[i].Aufpreis;
                            }
                            // A GTIN is taken over only when every value in the combination has
                            // the same EAN. One differing value clears it for good, and later
                            // values do not set it again.
                            if (gtin == null && !gtinMismatch)
                            {
                                gtin = eigenschaftWerteSubList[i].Ean;
                            }
                            else if (gtin != null && !gtin.Equals(eigenschaftWerteSubList[i].Ean))
                            {
                                gtin = null;
                                gtinMismatch = true;
                            }
                            // The article number follows the GTIN rule. Values "A-1" and "A-1"
                            // give "A-1", while "A-1" and "A-2" fall back to the parent's number.
                            // A leading null does not count as a difference, so null followed by
                            // "A-1" still gives "A-1".
                            if (artnummer == null && !artnummerMismatch)
                            {
                                artnummer = eigenschaftWerteSubList[i].ArtNr;
                            }
                            else if (artnummer != null && !artnummer.Equals(eigenschaftWerteSubList[i].ArtNr))
                            {
                                artnummer = null;
                                artnummerMismatch = true;
                            }
                            vakoEigenschaften.Add(new WertEigenschaft(artikel.EigenschaftenNamen[i], eigenschaftWerteSubList[i]));
                        }
                        // Here the price is clamped only at zero, so a base of 0 plus surcharges
                        // does give a positive price. Ean prefers the parent's Ean and uses the
                        // shared GTIN only when the parent's is null, unless NoEan blanks it.
                        var vako = new VakoArtikel(artikel, vakoEigenschaften, shopSettings.InheritAttributeToParent)
                        {
                            Name = artikel.Name,
                            LastCheck = artikel.LastCheck,
                            LastChange = artikel.LastChange,
                            Isbn = (shopSettings.NoIsbn) ? string.Empty : artikel.Isbn,
                            Mpn = (shopSettings.NoHan) ? string.Empty : artikel.Mpn,
                            Asin = artikel.Asin,
                            Grundpreis = artikel.Grundpreis,
                            Lieferzeit = artikel.Lieferzeit,
                            Preis = preis >= 0 ? preis : 0,
                            OriginalWaehrung = artikel.OriginalWaehrung,
                            PreisReduziert = preisReduziert >= 0 ? preisReduziert : 0,
                            ArtikelNummer = artnummer == null ? artikel.ArtikelNummer : artnummer,
                            Ean = shopSettings.NoEan ? string.Empty : artikel.Ean ?? gtin,
                            LagerbestandWawi = stock,
                            VersandKlasse = artikel.VersandKlasse,
                            Menge = artikel.Menge,
                            ArtikelPuffer = artikel.ArtikelPuffer,
                            LagerAktiv = artikel.LagerAktiv,
                            PreisUvp = artikel.PreisUvp,
                            GlobalPuffer = artikel.GlobalPuffer
                        };
                        if (shopSettings != null && shopSettings.NoUvp)
                        {
                            vako.PreisUvp = 0;
                        }
                        vako.Kategorien.AddRange(artikel.Kategorien.Map(ClassUtils.DeepCopy));
                        vako.EigenschaftenNamen.AddRange(artikel.EigenschaftenNamen);
                        if (tArtikel != null)
                        {
                            vako.StockPolicyWawi = (artikel.StockPolicy && !tArtikel.LagerKleinerNull && tArtikel.LagerVariation);
                        }
                        vako.MultiAktiv.ValueWawi = artikel.Aktiv;
                        if (!(artikel.StockPolicy) && ((long)Math.Floor(vako.Lagerbestand)) == 0)
                        {
                            vako.LagerbestandWawi = shopSettings.NoStockPolicyDefaultStock;
                        }
                        if (artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("fakebestand"))
                        {
                            try
                            {
                                vako.LagerbestandWawi = Convert.ToDecimal(artikel.FunktionsAttribute["fakebestand"]);
                                vako.StockPolicyWawi = true;
                            }
                            catch
                            {
                            }
                        }
                        if (artikel.StockPolicy && (vako.Lagerbestand <= 0) && 
                            !supportedFeatures.Contains(Features.SupportsVakoStockManagement))
                        {
                            vako.MultiAktiv.ValueFinal = false;
                        }
                        // Fills shared fields the initializer left empty from the parent:
                        // manufacturer, customer groups, shops, dropshipping, purchase price,
                        // categories, delivery status, warehouses and shipping class. A failure
                        // here logs a warning, and the child is still added.
                        try
                        {
                            if (vako.Hersteller == null)
                            {
                                vako.Hersteller = new Hersteller();
                            }
                            if (!TextUtils.HasContent(vako.Hersteller.Name) && artikel.Hersteller != null)
                            {
                                vako.Hersteller.Name = artikel.Hersteller.Name;
                                vako.Hersteller.Beschreibung = artikel.Hersteller.Beschreibung;
                                vako.Hersteller.Homepage = artikel.Hersteller.Homepage;
                            }
                            if(shopSettings.NoHersteller)
                            {
                                vako.Hersteller = new Hersteller();
                            }
                            if (vako.KundenGruppen == null)
                            {
                                vako.KundenGruppen = new List<Kundengruppe>();
                            }
                            if (vako.KundenGruppen.Count == 0 && artikel.KundenGruppen != null && artikel.KundenGruppen.Count > 0)
                            {
                                vako.KundenGruppen.AddRange(artikel.KundenGruppen);
                            }
                            if (vako.Shops == null)
                            {
                                vako.Shops = new List<WawiShop>();
                            }
                            if (vako.Shops.Count == 0 && artikel.Shops != null && artikel.Shops.Count > 0)
                            {
                                vako.Shops.AddRange(artikel.Shops);
                            }
                            if (artikel.HatDropshippingLieferant)
                            {
                                vako.HatDropshippingLieferant = true;
                            }
                            if (vako.EkNetto <= 0 && artikel.EkNetto > 0)
                            {
                                vako.EkNetto = artikel.EkNetto;
                            }
                            if (vako.Kategorien == null)
                            {
                                vako.Kategorien = new List<Kategorie>();
                            }
                            if (vako.Kategorien.Count == 0 && artikel.Kategorien != null && artikel.Kategorien.Count > 0)
                            {
                                vako.Kategorien.AddRange(artikel.Kategorien);
                            }
                            if (!TextUtils.HasContent(vako.Lieferstatus) && TextUtils.HasContent(artikel.Lieferstatus))
                            {
                                vako.Lieferstatus = artikel.Lieferstatus;
                            }
                            if (vako.Lager == null)
                            {
                                vako.Lager = new List<int>();
                            }
                            if (vako.Lager.Count == 0 && artikel.Lager != null && artikel.Lager.Count > 0)
                            {
                                vako.Lager.AddRange(artikel.Lager);
                            }
                            if (vako.VersandKlasse <= 0 && artikel.VersandKlasse > 0)
                            {
                                vako.VersandKlasse = artikel.VersandKlasse;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex);
                        }
                        resultVako.Add(vako);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return resultVako;
        }

        /// <summary>
        /// Builds real children from active child rows in Sort order. First, all active properties
        /// of the parent are registered as EigenschaftenNamen in Sort order. More than 10000 active
        /// children throw NotSupportedException before any child is built.
        /// </summary>
        public static void AddVakos(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages,
            Dictionary<long, Artikel> knownArtikel, Artikel artikel, List<Features> supportedFeatures, ShopSettings shopSettings)
        {
            var artikelVakoCount = wawi.AggregateFunction<TArtikel2>()
                                                   .Count(TArtikel2.Columns.ID)
                                                   .Where(TArtikel2.Columns.VaterArtikel, artikel.WawiId)
                                                   .Where(TArtikel2.Columns.Aktiv, "Y")
                                                   .ExecuteInt64();
            if (artikelVakoCount > 10000)
            {
                throw new NotSupportedException("Artikel has to many vakos(" + artikelVakoCount + ")");
            }

            var eigenschaftenList = wawi.Select<TEigenschaft>().Where(TEigenschaft.Columns.Artikel, artikel.WawiId).Where(TEigenschaft.Columns.Aktiv, "Y")
                                        .OrderBy(TEigenschaft.Columns.Sort).Execute();
            if (eigenschaftenList.Count > 0)
            {
                foreach (var eigenschaft in eigenschaftenList)
                {
                    artikel.EigenschaftenNamen.Add(eigenschaft.Convert());
                }
            }

            foreach (var artikelVako in wawi.Select<TArtikel2>().Where(TArtikel2.Columns.VaterArtikel, artikel.WawiId)
                                            .Where(TArtikel2.Columns.Aktiv, "Y")
                                            .OrderBy(TArtikel2.Columns.Sort)
                                            .Execute())
            {
                var vako = new VakoArtikel(artikel, shopSettings.InheritAttributeToParent);
                UpdateVako(wawi, unicorn, shop, supportedLanguages, knownArtikel, artikel, vako, artikelVako, supportedFeatures);
                // The child is added to the parent only after UpdateVako has filled it.
                artikel.VakoArtikel.Add(vako);
            }
        }

        /// <summary>
        /// Copies the parent's categories and property names onto the child, then runs the child
        /// row's own full UpdateArtikel with the shared knownArtikel, which can build that row's
        /// own children too. Afterwards the child's combination values become WertEigenschaft
        /// entries, one per parent property with a non-null value, skipping names already present.
        /// Free-text properties are added as they are.
        /// </summary>
        private static void UpdateVako(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages,
            Dictionary<long, Artikel> knownArtikel, Artikel artikel, VakoArtikel vakoArtikel,
            TArtikel2 tArtikelKind, List<Features> supportedFeatures)
        {
            vakoArtikel.Kategorien.AddRange(artikel.Kategorien.Map(ClassUtils.DeepCopy));
            vakoArtikel.EigenschaftenNamen.AddRange(artikel.EigenschaftenNamen);
            // The parent's categories and names are added first, and the child's own build then
            // adds the child's categories as well.
            tArtikelKind.UpdateArtikel(wawi, unicorn, shop, supportedLanguages, knownArtikel, vakoArtikel, supportedFeatures);

            var assoc = wawi.Select<TEigenschaftKombiWert>()
                                 .Where(TEigenschaftKombiWert.Columns.EigenschaftKombi, tArtikelKind.EigenschaftKombi).Execute()
                                 .Assoc(value => value.Eigenschaft);

            foreach (var eigenschaftName in artikel.EigenschaftenNamen)
            {
                var wertEigenschaft = eigenschaftName as WertEigenschaft;
                var freitextEigenschaft = eigenschaftName as FreitextEigenschaft;
                if (wertEigenschaft != null)
                {
                    if (assoc.ContainsKey(eigenschaftName.WawiId))
                    {
                        var eigenschaftKombiWert = assoc[eigenschaftName.WawiId];
                        var tEigenschaftwert = wawi.Select<TEigenschaftwert>().Where(TEigenschaftwert.Columns.ID, eigenschaftKombiWert.EigenschaftWert)
                                                    .ExecuteFirst();
                        if (tEigenschaftwert != null)
                        {
                            var wert = tEigenschaftwert.ConvertWithImage(unicorn, wawi, eigenschaftName);
                            if (wert.Wert != null)
                            {
                                var wertEigenschaftAdd = new WertEigenschaft(eigenschaftName, wert);
                                if (!vakoArtikel.Eigenschaften.Any(we => we.Name.Equals(wertEigenschaftAdd.Name)))
                                {
                                    vakoArtikel.Eigenschaften.Add(wertEigenschaftAdd);
                                }
                            }
                        }
                    }
                }
                if (freitextEigenschaft != null)
                {
                    vakoArtikel.FreitextEigenschaften.Add(freitextEigenschaft);
                }
            }
        }

        /// <summary>
        /// Treats configurator groups as properties and their items as values, so
        /// GenerateVakosFromVariation builds one child per combination of items. NotSupported mode
        /// throws, OnlyFather returns without changes, and otherwise the article is flagged as a
        /// configurator article.
        /// </summary>
        private void AddKonfigartikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel, List<Features> supportedFeatures,
            ShopSettings shopSettings)
        {
            var eigenschaftWerte = new List<List<Eigenschaftswert>>();
            var artikelComponents = wawi.Select<TArtikelkonfiggruppe>().Where(TArtikelkonfiggruppe.Columns.Artikel, Id).Execute();
            if ((artikelComponents != null) && (artikelComponents.Count > 0))
            {
                if ((artikel != null) && (shopSettings.KonfigartikelMode == ShopSettings.KonfigartikelModeEnum.NotSupported))
                {
                    throw new ArgumentException("Konfigartikel not supported");
                }
                if ((artikel != null) && (shopSettings.KonfigartikelMode == ShopSettings.KonfigartikelModeEnum.OnlyFather))
                {
                    return;
                }
                artikel.IsKonfiguratorartikel = true;
                foreach (var tArtikelkonfiggruppe in artikelComponents)
                {
                    // A group without a language row is skipped entirely.
                    var tKonfiggruppesprache = TKonfiggruppesprache.GetLanguage(wawi, unicorn, shop, tArtikelkonfiggruppe);
                    if (tKonfiggruppesprache != null)
                    {
                        var wertEigenschaft = new WertEigenschaft { WawiId = tArtikelkonfiggruppe.Id, Name = tKonfiggruppesprache.Name };
                        var neuerWert = new List<Eigenschaftswert>();
                        foreach (var tKonfigitem in wawi.Select<TKonfigitem>().Where(TKonfigitem.Columns.Konfiggruppe, tArtikelkonfiggruppe.Konfiggruppe)
                                                        .OrderBy(TKonfigitem.Columns.Sort)
                                                        .Execute())
                        {
                            var tArtikel = wawi.Select<TArtikel2>().Where(TArtikel2.Columns.ID, tKonfigitem.Artikel).Where(TArtikel2.Columns.Aktiv, "Y")
                                               .ExecuteFirst();
                            if (tArtikel != null)
                            {
                                // An item's surcharge starts at its article's gross price.
                                var zuschlag = tArtikel.VKBrutto;
                                if (!tKonfigitem.Name)
                                {
                                    var tKonfigitemsprache = TKonfigitemsprache.GetLanguage(wawi, unicorn, shop, tKonfigitem);
                                    if (tKonfigitemsprache != null)
                                    {
                                        if (TextUtils.HasContent(tKonfigitemsprache.Name))
                                        {
                                            // This renames only the in-memory component row, using
                                            // the item's language name, when the item does not
                                            // carry its own name flag. Nothing is written back to
                                            // the database.
                                            tArtikel.Name = tKonfigitemsprache.Name;
                                        }
                                    }
                                }
                                // With the item's price flag set, the customer group's net item
                                // price is grossed up with the rate for tax zone 1 and the price's
                                // tax class, then added. A gross price of 10 plus a net price of 5
                                // at 19 percent gives 10 + 5.95 = 15.95.
                                if (tKonfigitem.Preis)
                                {
                                    var kundenGruppe = TKundenGruppe.Get(wawi, unicorn, shop, artikel);
                                    if (kundenGruppe != null)
                                    {
                                        var preis = wawi.Select<TKonfigitempreis>().Where(TKonfigitempreis.Columns.Konfigitem, tKonfigitem.Id).Where(TKonfigitempreis.Columns.Kundengruppe, kundenGruppe.Id)
                                                        .ExecuteFirst();
                                        if(preis != null)
                                        {
                                            var steuerSatz = wawi.Select<TSteuersatz>().Where(TSteuersatz.Columns.Steuerzone, 1).Where(TSteuersatz.Columns.Steuerklasse, preis.Steuerklasse)
                                                                    .ExecuteFirst();
                                            if(steuerSatz != null)
                                            {
                                                var aufpreis = preis.Preis * (1 + steuerSatz.Steuersatz / 100f);
                                                zuschlag += aufpreis;
                                            }
                                        }
                                    }
                                }
                                // The item becomes a value named after its article, with that
                                // article's active flag and the total surcharge as Aufpreis.
                                neuerWert.Add(new Eigenschaftswert { WawiId = tKonfigitem.Id, Wert = tArtikel.Name, Aktiv = tArtikel.Aktiv, Aufpreis = (decimal)zuschlag });
                            }
                        }
                        // Groups with no active items are left out of both lists, which keeps
                        // their indexes aligned.
                        if (neuerWert.Count > 0)
                        {
                            artikel.EigenschaftenNamen.Add(wertEigenschaft);
                            eigenschaftWerte.Add(neuerWert);
                        }
                    }
                }
                artikel.VakoArtikel.AddRange(GenerateVakosFromVariation(unicorn, wawi, shop, artikel, eigenschaftWerte, supportedFeatures));
            }
        }

        /// <summary>
        /// The rate comes from the row's MwSt column, or MwSt19 when the row is missing.
        /// </summary>
        public static Steuer GetDefaultSteuer(DatabaseConnector wawi, Artikel artikel)
        {
            var tArtikel = wawi.Select<TArtikel2>().Where(Columns.ID, artikel.WawiId).ExecuteFirst();
            if (tArtikel != null)
            {
                return Steuer.GetSteuer((decimal)tArtikel.MwSt);
            }
            return Steuer.MwSt19;
        }

        /// <summary>
        /// Used in verbose logs. A row named Foo with Id 5 and ArtNr A1 prints "Foo (ID:5,
        /// ArtNr:A1)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} (ID:{1}, ArtNr:{2})", Name, Id, ArtNr);
        }

        /// <summary>
        /// Keeps only the characters that Char.IsNumber accepts, so "40-06 38" becomes "400638".
        /// Null, empty input or input without digits gives an empty string.
        /// </summary>
        private static string ExtractNumbers(string strValue)
        {
            var ret = string.Empty;
            if (strValue == null)
            {
                return string.Empty;
            }
            if (strValue.Length == 0)
            {
                return string.Empty;
            }
            foreach (char chr in strValue.ToCharArray())
            {
                if (Char.IsNumber(chr))
                {
                    ret += chr.ToString();
                }
            }
            if (ret.Equals(String.Empty))
            {
                return string.Empty;
            }
            return ret;
        }

        /// <summary>
        /// Upper-cases first so that a lower-case x counts: "3-16-14841-x" becomes "31614841X".
        /// </summary>
        private static string ExtractNumbersAndX(string strValue)
        {
            var ret = string.Empty;
            if (strValue == null)
            {
                return string.Empty;
            }
            strValue = strValue.ToUpper();
            if (strValue.Length == 0)
            {
                return string.Empty;
            }
            foreach (var chr in strValue.ToCharArray())
            {
                if (Char.IsNumber(chr) || (chr == 'X'))
                {
                    ret += chr.ToString();
                }
            }
            if (ret.Equals(String.Empty))
            {
                return string.Empty;
            }
            return ret;
        }

        private static int BuildEan8Checksum(string ean)
        {
            var tmp = ExtractNumbers(ean);
            // Returns 99 when the data part is not 7 digits. A real check digit is 0 to 9, so the
            // comparison in CheckEan then fails.
            if (tmp.Length != 7)
            {
                return 99;
            }
            var sum = 0;
            for (var i = 0; i < 7; i++)
            {
                // The weight is 3 at even positions and 1 at odd ones. For "0000001" only position
                // 6 carries a digit, with weight 3, so the sum is 3 and the check digit is (10 -
                // 3) % 10 = 7.
                sum += ((((i % 2) == 0) ? 3 : 1) * (int)Char.GetNumericValue(tmp[i]));
            }
            // The outer % 10 maps a sum ending in 0 to check digit 0 rather than 10: a sum of 40
            // gives 0, and 37 gives 3.
            sum = (10 - (sum % 10)) % 10;
            return sum;
        }

        private static int BuildUpc12Checksum(string upc)
        {
            var tmp = ExtractNumbers(upc);
            // The same 99 result applies when the data part is not 11 digits.
            if (tmp.Length != 11)
            {
                return 99;
            }
            var sum = 0;
            for (var i = 0; i < 11; i++)
            {
                // UPC weights run the other way from the EAN-13 builder: 3 at even positions and 1
                // at odd ones. For "00000000001" the last digit sits at position 10 with weight 3,
                // so the sum is 3 and the check digit is 7.
                sum += (((i % 2) == 0) ? 3 : 1) * (int)Char.GetNumericValue(tmp[i]);
            }
            sum = (10 - (sum % 10)) % 10;
            return sum;
        }

        private static int BuildEan13Checksum(string ean)
        {
            var tmp = ExtractNumbers(ean);
            if (tmp.Length != 12)
            {
                return 99;
            }
            var sum = 0;
            for (var i = 0; i < 12; i++)
            {
                // The weight is 1 at even positions and 3 at odd ones. For "000000000001", the 1
                // at position 11 has weight 3, so the sum is 3 and the check digit is 7.
                sum += ((((i % 2) * 2) + 1) * (int)Char.GetNumericValue(tmp[i]));
            }
            sum = (10 - (sum % 10)) % 10;
            return sum;
        }

        private static int BuildEan14Checksum(string ean)
        {
            // Returns 99 when the data part is not 13 digits.
            var tmp = ExtractNumbers(ean);
            if (tmp.Length != 13)
            {
                return 99;
            }
            var sum = 0;
            for (var i = 0; i < 13; i++)
            {
                // The weight is 3 at even positions and 1 at odd ones, so the last data digit
                // gets weight 3 as in EAN-13.
                sum += ((((i % 2) == 0) ? 3 : 1) * (int)Char.GetNumericValue(tmp[i]));
            }
            sum = (10 - (sum % 10)) % 10;
            return sum;
        }

        /// <summary>
        /// Strips non-digits, then picks the scheme by digit count: 8 for EAN-8, 12 for UPC, 13 for
        /// EAN-13 and 14 for EAN-14. Any other count, or an empty value, fails. The data digits
        /// yield a check digit that is compared with the last digit, so "0000000000017" passes.
        /// </summary>
        private static bool CheckEan(string ean)
        {
            if (!TextUtils.HasContent(ean))
            {
                return false;
            }
            var tmp = ExtractNumbers(ean);
            switch (tmp.Length)
            {
                case 8:
                    return BuildEan8Checksum(tmp.Substring(0, 7)) == Char.GetNumericValue(tmp[7]);
                case 12:
                    return BuildUpc12Checksum(tmp.Substring(0, 11)) == Char.GetNumericValue(tmp[11]);
                case 13:
                    return BuildEan13Checksum(tmp.Substring(0, 12)) == Char.GetNumericValue(tmp[12]);
                case 14:
                    return BuildEan14Checksum(tmp.Substring(0, 13)) == Char.GetNumericValue(tmp[13]);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Takes the last decimal digit of the weighted sum and subtracts it from 10, writing 10 as
        /// 0: a sum of 89 gives "1", and a sum of 90 gives "0". Input that is not 12 digits yields
        /// an empty string, which never equals a check character.
        /// </summary>
        private static string BuildIsbn13Checksum(string isbn)
        {
            var tmp = ExtractNumbers(isbn).ToUpper();
            if (tmp.Length != 12)
            {
                return string.Empty;
            }
            var sum = 0;
            for (var i = 0; i < 12; i++)
            {
                sum += ((((i % 2) * 2) + 1) * (int)Char.GetNumericValue(tmp[i]));
            }
            var sumstr = sum.ToString();
            var lastDigit = (int)Char.GetNumericValue(sumstr[sumstr.Length - 1]);
            var remainder = 10 - lastDigit;
            if (remainder != 10)
            {
                return remainder.ToString();
            }
            return "0";
        }

        /// <summary>
        /// Weights the nine data digits by 1 to 9 and takes the sum mod 11, writing 10 as "X".
        /// "030640615" sums to 145, and 145 mod 11 is 2, so the check character is "2".
        /// </summary>
        private static string BuildIsbn10Checksum(string isbn)
        {
            var tmp = ExtractNumbersAndX(isbn).ToUpper();
            if (tmp.Length != 9)
            {
                return string.Empty;
            }
            var sum = 0;
            for (var i = 0; i < 9; i++)
            {
                sum += ((i + 1) * (int)Char.GetNumericValue(tmp[i]));
            }
            var remainder = sum % 11;
            if (remainder != 10)
            {
                return remainder.ToString();
            }
            return "X";
        }

        /// <summary>
        /// Keeps digits and X, upper-cased, then checks 13 characters as ISBN-13 and 10 as ISBN-10.
        /// A 13-character value whose check fails or that contains an X returns false, as does
        /// every other length.
        /// </summary>
        private static bool CheckIsbn(string isbn)
        {
            if (!TextUtils.HasContent(isbn))
            {
                return false;
            }
            var tmp = ExtractNumbersAndX(isbn).ToUpper();

            if (tmp.Length == 13)
            {
                if (BuildIsbn13Checksum(tmp.Substring(0, 12)).Equals(tmp[12].ToString()))
                {
                    return true;
                }
            }
            if (tmp.Length == 10)
            {
                return BuildIsbn10Checksum(tmp.Substring(0, 9)).Equals(tmp[9].ToString());
            }
            return false;
        }

        /// <summary>
        /// Returns the last second of the end day for an active, started, date-bound special price
        /// of this article; an end at midnight becomes 23:59:59 that day. Every other case gives
        /// null. Expiry is not checked here; callers call this only after GetNettoSonderpreis
        /// returned a positive price, which does check it.
        /// </summary>
        public static DateTime? GetSonderpreisDatum(DatabaseConnector wawi, Artikel artikel)
        {
            var tArtikelSonderpreis =
                wawi.Select<TArtikelSonderpreis>().Where(TArtikelSonderpreis.Columns.Artikel, artikel.WawiId).ExecuteFirst();
            if (tArtikelSonderpreis == null || !tArtikelSonderpreis.Aktiv || tArtikelSonderpreis.Start == null ||
                            tArtikelSonderpreis.Start > DateTime.Now)
            {
                return null;
            }
            if (!tArtikelSonderpreis.IstDatum)
            {
                return null;
            }
            if (tArtikelSonderpreis.Ende == null)
            {
                return null;
            }
            return tArtikelSonderpreis.Ende.Value.AddDays(1).AddSeconds(-1);
        }

        /// <summary>
        /// Returns the net special price for the article's customer group, or 0 when there is none
        /// or it does not apply now; callers treat 0 as no special price. Validity needs the row
        /// active and started, not past the end of its end day when date-bound, and, when
        /// quantity-bound, LagerbestandWawi at least Anzahl. Stock must therefore be set first.
        /// </summary>
        public static decimal GetNettoSonderpreis(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            var sonderpreisValid = true;
            var tArtikelSonderpreis = wawi.Select<TArtikelSonderpreis>().Where(TArtikelSonderpreis.Columns.Artikel, artikel.WawiId).ExecuteFirst();
            if (tArtikelSonderpreis == null)
            {
                return 0.0m;
            }
            if (tArtikelSonderpreis.Aktiv)
            {
                if ((tArtikelSonderpreis.Start == null) || (tArtikelSonderpreis.Start > DateTime.Now))
                {
                    sonderpreisValid = false;
                }
                else
                {
                    if (tArtikelSonderpreis.IstDatum)
                    {
                        if ((tArtikelSonderpreis.Ende != null) &&
                            (((DateTime)tArtikelSonderpreis.Ende).AddDays(1).AddSeconds(-1) < DateTime.Now))
                        {
                            sonderpreisValid = false;
                        }
                    }
                    if (tArtikelSonderpreis.IstAnzahl)
                    {
                        // With Anzahl 5, a stock of 3 makes the price invalid, while a stock of 5
                        // keeps it.
                        var i = tArtikelSonderpreis.Anzahl;
                        if (artikel.LagerbestandWawi < i)
                        {
                            sonderpreisValid = false;
                        }
                    }
                }
            }
            else
            {
                sonderpreisValid = false;
            }
            if (sonderpreisValid)
            {
                var tKundenGruppe = TKundenGruppe.Get(wawi, unicorn, shop, artikel);
                if (tKundenGruppe == null)
                {
                    return 0.0m;
                }
                // The price row must match the special price id, shop 0 and the article's customer
                // group.
                var tSonderpreise = wawi.Select<TSonderpreise>()
                                           .Where(TSonderpreise.Columns.ID, tArtikelSonderpreis.Id)
                                           .Where(TSonderpreise.Columns.Shop, 0)
                                           .Where(TSonderpreise.Columns.KundenGruppe, tKundenGruppe.Id)
                                           .ExecuteFirst();
                if (tSonderpreise == null)
                {
                    return 0.0m;
                }
                return tSonderpreise.NettoPreis;
            }
            return 0.0m;
        }

        /// <summary>
        /// Net times (rate / 100 + 1). Special prices use this helper, while list prices use
        /// JtlConnector.CalcBrutto.
        /// </summary>
        private static decimal CalcBrutto(decimal netto, Steuer steuer)
        {
            var steuervon1 = (((steuer.Satz) / 100) + 1);
            return netto * steuervon1;
        }

        /// <summary>
        /// Tries to give a shop-side Artikel the id of its row and fills in a missing name or EAN.
        /// A positive WawiId only refreshes name and EAN. A negative WawiId with a positive parent
        /// id takes the parent's id. Otherwise the search stops at the first hit: barcode, then a
        /// unique match on ArtikelNummer, ShopId as ArtNr, exact name, and finally a name prefix
        /// when the name ends with "...". With no hit, WawiId stays as it was.
        /// </summary>
        public static void LoadMapping(DatabaseConnector wawi, Artikel artikel)
        {
            if (artikel.WawiId <= 0)
            {
                // WawiId 0 does not take this branch even when the parent has an id; it goes
                // through the search below.
                if ((artikel.WawiId < 0) && (artikel.Parent != null) && (artikel.Parent.WawiId > 0))
                {
                    artikel.WawiId = artikel.Parent.WawiId;
                    if ((!TextUtils.HasContent(artikel.Name)) || artikel.Name.Contains(Artikel.RawPrefix))
                    {
                        var tArtikel = wawi.Select<TArtikel2>().Where(Columns.ID, artikel.WawiId).ExecuteFirst();
                        if (tArtikel != null)
                        {
                            artikel.Name = tArtikel.Name;
                        }
                    }
                    // EAN is filled from the Barcode getter, which yields null for an invalid
                    // code, and any error is swallowed.
                    if (!TextUtils.HasContent(artikel.Ean, true))
                    {
                        var tArtikelForEan = wawi.Select<TArtikel2>().Where(Columns.ID, artikel.WawiId).ExecuteFirst();
                        if (tArtikelForEan != null)
                        {
                            ExceptionUtils.DoCatched(() => { artikel.Ean = tArtikelForEan.Barcode; });
                        }
                    }
                    return;
                }
                if (TextUtils.HasContent(artikel.Ean, true))
                {
                    List<TArtikel2> tArtikelFallback = null;
                    try
                    {
                        tArtikelFallback = wawi.Select<TArtikel2>().Where(Columns.Barcode, artikel.Ean).Execute();
                    }
                    catch
                    {
                    }
                    // When several rows share the barcode, the one whose ArtNr equals the article
                    // number after trimming and lower-casing wins; otherwise the first row
                    // returned is used.
                    if ((tArtikelFallback != null) && (tArtikelFallback.Count > 0))
                    {
                        if (tArtikelFallback.Count > 1)
                        {
                            foreach (var tArtikel in tArtikelFallback)
                            {
                                if (tArtikel.ArtNr.ToLower().Trim().Equals(artikel.ArtikelNummer.ToLower().Trim()))
                                {
                                    artikel.WawiId = tArtikel.Id;
                                    artikel.Name = tArtikel.Name;
                                    return;
                                }
                            }
                        }
                        artikel.WawiId = tArtikelFallback[0].Id;
                        artikel.Name = tArtikelFallback[0].Name;
                        return;
                    }                    
                }
                // The article number and shop id lookups accept exactly one match; zero or several
                // rows move on to the next rule.
                var tArtikelFallbackArtNr = wawi.Select<TArtikel2>().Where(Columns.ArtNr, artikel.ArtikelNummer).Execute();
                if ((tArtikelFallbackArtNr != null) && (tArtikelFallbackArtNr.Count == 1))
                {
                    artikel.WawiId = tArtikelFallbackArtNr[0].Id;
                    artikel.Name = tArtikelFallbackArtNr[0].Name;
                    if (!TextUtils.HasContent(artikel.Ean, true))
                    {
                        ExceptionUtils.DoCatched(() => { artikel.Ean = tArtikelFallbackArtNr[0].Barcode; });
                    }
                    return;
                }
                tArtikelFallbackArtNr = wawi.Select<TArtikel2>().Where(Columns.ArtNr, artikel.ShopId).Execute();
                if ((tArtikelFallbackArtNr != null) && (tArtikelFallbackArtNr.Count == 1))
                {
                    artikel.WawiId = tArtikelFallbackArtNr[0].Id;
                    artikel.Name = tArtikelFallbackArtNr[0].Name;
                    if (!TextUtils.HasContent(artikel.Ean, true))
                    {
                        ExceptionUtils.DoCatched(() => { artikel.Ean = tArtikelFallbackArtNr[0].Barcode; });
                    }
                    return;
                }
                // A name match sets only the id, because the name already matches.
                var tArtikelFallbackArtName = wawi.Select<TArtikel2>().Where(Columns.Name, artikel.Name).Execute();
                if ((tArtikelFallbackArtName != null) && (tArtikelFallbackArtName.Count == 1))
                {
                    artikel.WawiId = tArtikelFallbackArtName[0].Id;
                    if (!TextUtils.HasContent(artikel.Ean, true))
                    {
                        ExceptionUtils.DoCatched(() => { artikel.Ean = tArtikelFallbackArtName[0].Barcode; });
                    }
                    return;
                }
                // A name shortened with "..." is searched as a prefix, so "Red shoe..." looks for
                // names starting with "Red shoe". Single quotes are doubled inside the literal,
                // and again only a single match counts.
                if (artikel.Name.EndsWith("..."))
                {
                    var tArtikelFallbackArtNamePoints =
                        wawi.Select<TArtikel2>().WhereRaw(Columns.Name, "LIKE '" + artikel.Name.Replace("...", string.Empty).Replace("'", "''") + "%'").Execute();
                    if ((tArtikelFallbackArtNamePoints != null) && (tArtikelFallbackArtNamePoints.Count == 1))
                    {
                        artikel.WawiId = tArtikelFallbackArtNamePoints[0].Id;
                        if (!TextUtils.HasContent(artikel.Ean, true))
                        {
                            ExceptionUtils.DoCatched(() => { artikel.Ean = tArtikelFallbackArtNamePoints[0].Barcode; });
                        }
                        return;
                    }
                }                
            }
            else
            {
                var tArtikelFallback = wawi.Select<TArtikel2>().Where(Columns.ID, artikel.WawiId).ExecuteFirst();
                if(tArtikelFallback != null)
                {
                    // The row name replaces the article name when the article name is empty,
                    // carries the raw prefix, or is shorter than the row name, as with a shortened
                    // shop name.
                    if ((!TextUtils.HasContent(artikel.Name)) || (artikel.Name.Contains(Artikel.RawPrefix) || artikel.Name.Length < tArtikelFallback.Name.Length))
                    {
                        artikel.Name = tArtikelFallback.Name;
                    }
                    if (!TextUtils.HasContent(artikel.Ean, true))
                    {
                        ExceptionUtils.DoCatched(() =>
                        {
                            artikel.Ean = tArtikelFallback.Barcode;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Picks the rate for the delivery country: its tax zone with the row's tax class, or, when
        /// the row is missing, with the standard tax class or class 1. A zone of 0 or less, or no
        /// matching rate, falls back to GetDefaultSteuer, which uses the MwSt column or MwSt19.
        /// </summary>
        public static Steuer GetSteuer(DatabaseConnector wawi, UShop shop, Land lieferland, Artikel artikel)
        {
            // Tax zone for the delivery country; 0 or less goes straight to the default.
            var steuerzone = TSteuerzoneLand2.GetSteuerzone(wawi, lieferland);
            if (steuerzone > 0)
            {
                var tArtikel = wawi.Select<TArtikel2>().Where(Columns.ID, artikel.WawiId).ExecuteFirst();
                if (tArtikel != null)
                {
                    var tSteuerSatz = wawi.Select<TSteuersatz>().Where(TSteuersatz.Columns.Steuerzone, steuerzone).Where(TSteuersatz.Columns.Steuerklasse, tArtikel.Steuerklasse).ExecuteFirst();
                    if (tSteuerSatz != null)
                    {
                        return Steuer.GetSteuer(Convert.ToDecimal(tSteuerSatz.Steuersatz));
                    }
                }
                else
                {
                    // Without the article row, the standard tax class is used, or class 1 when
                    // none is marked standard.
                    var steuerklasse = wawi.Select<TSteuerklasse>().Where(TSteuerklasse.Columns.Standard, true).ExecuteFirst();
                    TSteuersatz steuersatz = null;
                    if (steuerklasse != null)
                    {
                        steuersatz = wawi.Select<TSteuersatz>().Where(TSteuersatz.Columns.Steuerzone, steuerzone).Where(TSteuersatz.Columns.Steuerklasse, steuerklasse.Id)
                                         .ExecuteFirst();
                    }
                    else
                    {
                        steuersatz = wawi.Select<TSteuersatz>().Where(TSteuersatz.Columns.Steuerzone, steuerzone).Where(TSteuersatz.Columns.Steuerklasse, 1)
                                         .ExecuteFirst();
                    }
                    if (steuersatz != null)
                    {
                        return Steuer.GetSteuer(Convert.ToDecimal(steuersatz.Steuersatz));
                    }
                }
            }
            return GetDefaultSteuer(wawi, artikel);
        }
    }
}
