/*
 * Article model that holds names, identifiers, prices, stock, images, links and free-form function
 * attributes, and derives the values shown to callers from them. The constructor builds the active
 * flag from a default of true and a lookup of the "aktiv" function attribute, then calls
 * Init(null) to create empty collections. Init with a source instead copies that source's fields,
 * sharing its collection instances. LookUp resolves function attributes for the active flag and
 * the stock buffer. Assert checks selected fields and feeds each error message into
 * InactiveReason, which collects distinct reasons separated by " | ".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Common
{
    using Utils;

    [System.Serializable]
    public class ArtikelBase : MappingObject, Initializable<ArtikelBase>
    {
        /// <summary>
        /// Created once in the constructor with default true and a lookup of the "aktiv" attribute;
        /// ValueUser is the nullable user override that the properties below read and write.
        /// </summary>
        private readonly MultiStructValue<bool> _aktiv;

        public virtual bool Aktiv => this.MultiAktiv.Value;
        public MultiStructValue<bool> MultiAktiv => _aktiv;
        public virtual AktivStates AktivState
        {
            get
            {
                // An explicit user override reports a permanent state; without one the state
                // follows the computed Value.
                if (this.MultiAktiv.ValueUser.HasValue)
                {
                    return this.MultiAktiv.ValueUser.Value ? AktivStates.PermanentAktiv : AktivStates.PermanentInaktiv;
                }
                return this.MultiAktiv.Value ? AktivStates.Aktiv : AktivStates.Inaktiv;
            }
        }

        public bool UserAktiv
        {
            get
            {
                if (this.MultiAktiv.ValueUser.HasValue)
                    return this.MultiAktiv.ValueUser.Value;
                return false;
            }
            // Assigning false clears the override to null instead of storing false, so UserAktiv =
            // false leaves the article on its computed state; only UserInAktiv = true stores an
            // explicit false.
            set { MultiAktiv.ValueUser = value ? true : new Nullable<bool>();  }
        }

        public bool UserInAktiv
        {
            get
            {
                if (this.MultiAktiv.ValueUser.HasValue)
                    return !this.MultiAktiv.ValueUser.Value;
                return false;
            }
            // Mirror of UserAktiv: assigning false here also clears the override rather than
            // forcing the article active.
            set { MultiAktiv.ValueUser = value ? false : new Nullable<bool>(); }
        }

        public virtual bool Schreibschutz => false;
        public virtual string Name { get; set; }
        public bool InternalSchreibschutz { get; set; }
        public virtual string ArtikelNummer { get; set; }

        private decimal _finalPreis;

        public decimal FinalPreis
        {
            get
            {
                // A stored price of 0.01 or less counts as unset and the price is derived instead:
                // with Preis 20 and PreisReduziert 15, the result is 15 while SonderpreisDatum is
                // null or still in the future, and 20 once that date has passed. SonderpreisStart
                // and SonderpreisEnde are not consulted here.
                if (_finalPreis <= 0.01M)
                {
                    if (this.PreisReduziert > 0 && this.PreisReduziert < Preis && (!this.SonderpreisDatum.HasValue || System.DateTime.Now < this.SonderpreisDatum.Value))
                    {
                        return this.PreisReduziert;
                    }
                    return Preis;
                }
                return _finalPreis;
            }
            set { _finalPreis = value; }
        }
        private decimal _preis;

        public decimal Preis
        {
            get { return _preis; }
            set
            {
                _preis = value;
            }
        }
        public decimal VersandKosten { get; set; }
        public decimal? OriginalPreis { get; set; }
        public bool PreisBerechnet { get; set; }
        private Waehrung? _originalWaehrung;

        public Waehrung OriginalWaehrung
        {
            get
            {
                var t = this._originalWaehrung;
                // An unset currency reads as EURO, so the getter never reports a missing currency.
                if (!t.HasValue)
                {
                    return Waehrung.EURO;
                }
                return t.GetValueOrDefault();
            }
            set { this._originalWaehrung = value; }
        }

        /// <summary>
        /// Only Init assigns this; copying from a source shares that source's dictionary instance
        /// rather than cloning it.
        /// </summary>
        public Dictionary<Waehrung, decimal> Preise { get; private set; }
        public Dictionary<int, decimal> StaffelPreise { get; set; }
        public Dictionary<int, decimal> OriginalStaffelPreise { get; set; }
        public decimal PreisReduziert { get; set; }
        public decimal? OriginalPreisReduziert { get; set; }
        public Dictionary<Waehrung, decimal> PreiseReduziert { get; private set; }
        public DateTime? SonderpreisDatum { get; set; }
        public DateTime? SonderpreisStart { get; set; }
        public DateTime? SonderpreisEnde { get; set; }
        public decimal PreisUvp { get; set; }
        public string Isbn { get; set; }
        public string Ean { get; set; }
        public string Mpn { get; set; }
        public string Asin { get; set; }
        public virtual Grundpreis Grundpreis { get; set; }

        private string _inactiveReason = null;
        public string InactiveReason
        {
            // Never returns null; an unset reason reads as an empty string.
            get { return this._inactiveReason ?? string.Empty; }
            set
            {
                // Values for which HasContent is false leave the stored reasons untouched, so this
                // setter can only append and never clear.
                if (value != null && value.HasContent())
                {
                    if (this._inactiveReason == null)
                    {
                        this._inactiveReason = string.Empty;
                    }
                    // Each '|'-separated part is appended only if its trimmed lower-case form is
                    // not already a substring of the whole existing text. Example: starting empty,
                    // "A|B" gives "A | B"; then "a" is skipped, and "Preis" is also skipped if
                    // "Kein Preis" is already present.
                    var inActiveReasons = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (inActiveReasons.Length > 0)
                    {
                        foreach (var reason in inActiveReasons)
                        {
                            if (!this._inactiveReason.ToLower().Trim().Contains(reason.ToLower().Trim()))
                            {
                                this._inactiveReason += string.Format("{0}{1}", this._inactiveReason.HasContent() ? " | " : string.Empty, reason);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The lock object must exist before Init(null) runs, because Init assigns ArtikelBilder
        /// and that setter locks on it; locking on null would throw ArgumentNullException.
        /// </summary>
        public ArtikelBase()
        {
            this.artikelBilderLocker = new object();
            this._aktiv = new MultiStructValue<bool>(true, () => LookUpBool("aktiv"));
            this.Init(null);
        }

        public void Init(ArtikelBase artikelBase)
        {
            // Base fields are initialised first, in both the copy case and the empty case.
            base.Init(artikelBase);
            if (artikelBase != null)
            {
                Name = artikelBase.Name;
                ArtikelNummer = artikelBase.ArtikelNummer;
                Preis = artikelBase.Preis;
                PreisReduziert = artikelBase.PreisReduziert;
                PreisUvp = artikelBase.PreisUvp;
                Isbn = artikelBase.Isbn;
                Ean = artikelBase.Ean;
                Mpn = artikelBase.Mpn;
                Asin = artikelBase.Asin;
                Grundpreis = artikelBase.Grundpreis;

                LagerbestandWawi = artikelBase.LagerbestandWawi;
                LagerAktiv = artikelBase.LagerAktiv;
                Lieferzeit = artikelBase.Lieferzeit;
                // AddRange appends to the list the getter returns, so the MaxArtikelBilderCount
                // cap that the setter enforces is not applied to copied images.
                ArtikelBilder.AddRange(artikelBase.ArtikelBilder);
                ArtikelLinks.AddRange(artikelBase.ArtikelLinks);
                LastCheck = artikelBase.LastCheck;
                LastChange = artikelBase.LastChange;
                KundenGruppe = artikelBase.KundenGruppe;
                // Reference-type members such as Shops, the language and currency lists and the
                // attribute dictionaries are assigned by reference, so changes through either
                // article affect both.
                Shops = artikelBase.Shops;
                InternalSchreibschutz = artikelBase.InternalSchreibschutz;

                SupportedLanguages = artikelBase.SupportedLanguages;
                SupportedWaehrungen = artikelBase.SupportedWaehrungen;
                this.Preise = artikelBase.Preise;
                this.PreiseReduziert = artikelBase.PreiseReduziert;
                this.FunktionsAttribute = artikelBase.FunktionsAttribute;
                this.FunktionsAttributeMultiLanguage = artikelBase.FunktionsAttributeMultiLanguage;
                Taric = artikelBase.Taric;
                Herkunftsland = artikelBase.Herkunftsland;

                this.SonderpreisDatum = artikelBase.SonderpreisDatum;
                this.SonderpreisStart = artikelBase.SonderpreisStart;
                this.SonderpreisEnde = artikelBase.SonderpreisEnde;
            }
            else
            {
                this.Preis = 0;
                this.ArtikelNummer = string.Empty;
                // The placeholder name combines ShopId with a constant suffix.
                this.Name = this.ShopId + " " + Constants.NameFolgt;
                // This assignment goes through the ArtikelBilder setter, which stores a new empty
                // list.
                ArtikelBilder = new List<ArtikelBild>();
                ArtikelLinks = new List<ArtikelLink>();
                KundenGruppe = new List<long>();
                VersandKlasse = default(int);
                this.SupportedLanguages = new List<Sprache>();
                this.SupportedWaehrungen = new List<Waehrung>();
                this.Preise = new Dictionary<Waehrung, decimal>();
                this.PreiseReduziert = new Dictionary<Waehrung, decimal>();
                this.Shops = new List<WawiShop>();

                this.FunktionsAttribute = new Dictionary<string, string>();
                this.FunktionsAttributeMultiLanguage = new Dictionary<Sprache, Dictionary<string, string>>();
            }
            // Runs in both branches, so free-text properties are always reset and never copied
            // from a source.
            this.FreitextEigenschaften = new List<FreitextEigenschaft>();
        }

        public virtual bool? LookUpBool(string key)
        {
            return LookUp(key).DecodeBool();
        }

        public virtual long? LookUpInt(string key)
        {
            var s = LookUp(key);
            if (s != null)
            {
                // A string that fails to parse yields the supplied null fallback instead of an
                // exception.
                return TextUtils.CatchParseErrors(s, n => long.Parse(n), (long?) null);
            }
            return null;
        }

        /// <summary>
        /// FunktionsAttribute must be non-null here, or ContainsKey throws.
        /// </summary>
        public virtual string LookUp(string key)
        {
            // The exact key is tried first, then its lower-case form, and the language
            // dictionaries only when neither form exists in FunktionsAttribute. Because these are
            // else-if branches, an exact key that holds null returns null without trying the
            // lower-case key or the language dictionaries.
            if (FunktionsAttribute.ContainsKey(key))
            {
                var val = FunktionsAttribute[key];
                if (val != null)
                {
                    return val;
                }
            }
            else if (FunktionsAttribute.ContainsKey(key.ToLower()))
            {
                var val = FunktionsAttribute[key.ToLower()];
                if (val != null)
                {
                    return val;
                }
            }
            else if(this.FunktionsAttributeMultiLanguage != null && this.FunktionsAttributeMultiLanguage.Count > 0)
            {
                // The language dictionaries are searched in enumeration order, and the first
                // non-null match wins.
                foreach (var item in this.FunktionsAttributeMultiLanguage)
                {
                    if(item.Value != null && item.Value.Count > 0 )
                    {
                        if (item.Value.ContainsKey(key))
                        {
                            var val = item.Value[key];
                            if (val != null)
                            {
                                return val;
                            }
                        }
                        else if (item.Value.ContainsKey(key.ToLower()))
                        {
                            var val = item.Value[key.ToLower()];
                            if (val != null)
                            {
                                return val;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Stock after subtracting the global and the article buffers, floored at zero. Example: 10
        /// - 2 - 3 gives 5, while 3 - 2 - 3 gives 0. ArtikelPuffer is read twice, so a lookup-based
        /// buffer is resolved twice.
        /// </summary>
        public decimal Lagerbestand => LagerbestandWawi - GlobalPuffer - (ArtikelPuffer ?? 0M) < 0M ? 0M : LagerbestandWawi - GlobalPuffer - (ArtikelPuffer ?? 0M);

        public decimal LagerbestandWawi { get; set; }

        /// <summary>
        /// 0 means no buffer is stored, which hands the value over to the "puffer" attribute.
        /// </summary>
        private long Puffer { get; set; }

        public long GlobalPuffer { get; set; }

        public virtual long? ArtikelPuffer
        {
            get
            {
                // Only a positive stored buffer wins. Zero or a negative value falls back to the
                // "puffer" attribute, and assigning null stores 0, which has the same effect.
                if (this.Puffer > 0)
                {
                    return this.Puffer;
                }
                return LookUpInt("puffer");
            }
            set { this.Puffer = value ?? 0; }
        }
        public bool LagerAktiv { get; set; }
        public virtual int VersandKlasse { get; set; }
        public int Lieferzeit { get; set; }
        public virtual string Lieferstatus { get; set; }

        private int _maxArtikelBilderCount;

        public int MaxArtikelBilderCount
        {
            get
            {
                // Any value of 0 or below reads as the limit of 10.
                if (this._maxArtikelBilderCount > 0)
                {
                    return this._maxArtikelBilderCount;
                }
                return 10;
            }
            set { this._maxArtikelBilderCount = value; }
        }

        private List<ArtikelBild> _artikelBilder;
        private object artikelBilderLocker { get; set; }

        public virtual List<ArtikelBild> ArtikelBilder
        {
            get
            {
                // Returns a new throwaway list while no backing list exists, so items added to
                // that list would not be kept.
                return this._artikelBilder ?? new List<ArtikelBild>();
            }
            set
            {
                // Compares against the literal 10, independent of MaxArtikelBilderCount, and only
                // marks LastCheck.
                if (value != null && value.Count > 10)
                {
                    LastCheck = DateTime.Now;
                }

                if (this._artikelBilder == null)
                {
                    this._artikelBilder = new List<ArtikelBild>();
                }

                // A null assignment keeps the current images.
                if (value == null)
                {
                    return;
                }

                // A new list is built and swapped in under the lock, keeping the first
                // MaxArtikelBilderCount images in their given order. With 12 images and the
                // default limit, images 11 and 12 are dropped.
                lock(this.artikelBilderLocker)
                { 
                    var artikelBilder = new List<ArtikelBild>();
                    foreach (var artikelBild in value)
                    {
                        if (artikelBilder.Count < this.MaxArtikelBilderCount)
                        {
                            artikelBilder.Add(artikelBild);
                        }
                    }
                    this._artikelBilder = artikelBilder;
                }
            }
        }

        public virtual List<ArtikelLink> ArtikelLinks { get; set; }
        /// <summary>
        /// Newtonsoft.Json skips the check and change timestamps when serializing.
        /// </summary>
        [JsonIgnore]
        public DateTime? LastCheck { get; set; }
        [JsonIgnore]
        public DateTime? LastChange { get; set; }

        public virtual List<long> KundenGruppe { get; set; }
        public virtual List<WawiShop> Shops { get; set; }
        public virtual List<Sprache> SupportedLanguages { get; set; }
        public virtual List<Waehrung> SupportedWaehrungen { get; set; }

        public virtual Dictionary<string, string> FunktionsAttribute
        {
            get;
            set;
        }

        public virtual Dictionary<Sprache, Dictionary<string, string>> FunktionsAttributeMultiLanguage
        {
            get;
            set;
        }
        public List<FreitextEigenschaft> FreitextEigenschaften { get; set; }
        public virtual string Taric { get; set; }
        public virtual string Herkunftsland { get; set; }

        /// <summary>
        /// Each requested field is checked through an Assert overload with its own error code.
        /// Fields not handled by the switch are ignored, and stock is floored before the check, so
        /// 0.7 counts as 0.
        /// </summary>
        public List<ItemError> Assert(List<ArtikelBaseFields> fields)
        {
            var errs = new List<ItemError>();
            foreach (var field in fields)
            {
                switch (field)
                {
                    case ArtikelBaseFields.Ean:
                        Assert(errs, ItemError.Artikel.Allgemeines.ArticleHasNoEan, this.Ean);
                        break;

                    case ArtikelBaseFields.Lagerbestand:
                        Assert(errs, ItemError.Artikel.Allgemeines.ArticleHasNoStock, Math.Floor(this.Lagerbestand));
                        break;

                    case ArtikelBaseFields.Name:
                        Assert(errs, ItemError.Artikel.Allgemeines.ArticleHasNoName, this.Name);
                        break;

                    case ArtikelBaseFields.Preis:
                        Assert(errs, ItemError.Artikel.Allgemeines.ArticleHasNoPrice, this.Preis);
                        break;

                    case ArtikelBaseFields.Taric:
                        Assert(errs, ItemError.Artikel.Allgemeines.ArticleHasNoTaric, this.Taric);
                        break;

                    // The manufacturer-country check reads Herkunftsland.
                    case ArtikelBaseFields.Herstellungsland:
                        Assert(errs, ItemError.Artikel.Allgemeines.ArticleHasNoManufacturerCountry, this.Herkunftsland);
                        break;
                }
            }
            foreach (var err in errs)
            {
                // Each message goes through the InactiveReason setter, so messages containing '|'
                // are split and ones already recorded are not repeated.
                this.InactiveReason = err.Message;
            }
            return errs;
        }
    }
}
