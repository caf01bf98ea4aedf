/*
 * Models a shop article and derives marketplace-facing values from its attributes, categories and
 * parent article. Many getters resolve a value through a fixed fallback chain: the article's own
 * data via the base LookUp, then its categories ordered deepest first, then the Parent article;
 * portal id and name, stock policy and function attributes are found this way. FSK, USK and PEGI
 * age ratings are parsed lazily from attribute titles and values, cached in nullable fields, and
 * fill each other in when one is missing. The item condition is resolved from manual,
 * per-marketplace, textual and attribute sources in a fixed priority order. Init either copies
 * another article or sets defaults, and CheckRoot, Assert, EnrichPrice and the picture helpers
 * change the article in place.
 */
#region Imports

using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Utils;
using Constants = Draderel.Common.Interface.Constants;
using HashUtils = Draderel.Utils.HashUtils;

#endregion Imports

namespace Draderel.Common
{
    /// <summary>
    /// Article entity that layers portal, rating and condition resolution on ArtikelBase; a variant
    /// article reaches its parent's data through Parent, which most lookups fall back to when the
    /// article itself has no value.
    /// </summary>
    [Serializable]
    public class Artikel : ArtikelBase, Initializable<Artikel>
    {
        public static readonly int QuickPrioLimit = 5;
        /// <summary>
        /// Together with ArticlePrefix, forms the default ShopId for an article that has no
        /// explicit shop id.
        /// </summary>
        public readonly static string RawPrefix = "Uni2Raw-";
        public readonly static string ArticlePrefix = "Artikel-";
        public readonly static string EmulatedVakoChilds = "emulatedVakoChilds";
        public readonly static string EmulatedPrefix = "Emulated-";
        
        //either portal value or WawiID of that root category
        public string PortalFallbackId;

        /// <summary>
        /// Lazy holders for the portal id and name; their factories are set in the constructor, and
        /// MultiPortalId and MultiPortalName fall back to the parent's holders when these are null.
        /// </summary>
        private MultiValue<string> _portalId;
        private MultiValue<string> _portalName;
        
        // Caching of Kategorie.OrderByDepthDesc
        private List<Kategorie> _kategorienSortedbyDepthDesc;

        //Cache of StockPolicyWawi
        private bool _stockPolicywawi;

        /// <summary>
        /// Backing value for ArtikelType; a new article starts at 1 until a caller sets another
        /// type.
        /// </summary>
        private int artikelType = 1;

        public bool IsGlättung { get; set; }

        /// <summary>
        /// The MultiValue holders must be created here because their lambdas call LookUp and
        /// FindPortalId, which read Kategorien; Init(null) then gives Kategorien an empty list, so
        /// the lambdas have data to read once they run.
        /// </summary>
        public Artikel()
        {
            // The factory runs LookUp("portal") first, which already searches the article, its
            // categories deepest first and the parent; only when that yields null does it search
            // categories for a portal id, active ones first.
            _portalId = new MultiValue<string>(() => LookUp("portal") ?? FindPortalId(true));
            _portalName = new MultiValue<string>(() => LookUp("portal") ?? FindPortalName(true));
            Init(null);
        }

        /// <summary>
        /// Fallback chain: own portal value, then the parent's, then PortalFallbackId here, then
        /// the parent's fallback id; the first non-null wins, so an empty string from an earlier
        /// step still stops the chain.
        /// </summary>
        public string PortalId => MultiPortalId.Value ?? Parent?.MultiPortalId.Value ?? PortalFallbackId ?? Parent?.PortalFallbackId;

        /// <summary>
        /// Returns the parent's holder only when this article's own holder is null; since the
        /// constructor always sets _portalId, the parent fallback for the value itself happens in
        /// PortalId.
        /// </summary>
        public MultiValue<string> MultiPortalId { get { return _portalId ?? Parent?._portalId; }  }

        /// <summary>
        /// Unlike PortalId, there is no fallback id here; when neither this article nor its parent
        /// yields a name, the result is null.
        /// </summary>
        public string PortalName => MultiPortalName.Value ?? Parent?.MultiPortalName.Value;

        public MultiValue<string> MultiPortalName { get { return _portalName ?? Parent?._portalName; } }

        /// <summary>
        /// Searches the first category in kat.OrderByDepthDesc that has an 'internetshop' attribute and returns it's value.
        /// </summary>
        /// <returns>Portal Id, if found otherwise 'null'</returns>
        public string FindPortalId(bool onlyActive = false)
        {
            // Categories are visited deepest first, so a portal id set on a specific subcategory
            // wins over one set higher up the tree.
            foreach (Kategorie kat in KategorienSortedbyDepthDesc)
            {
                // In the first pass, inactive categories are skipped entirely when only active
                // ones are wanted.
                if (onlyActive && !kat.Aktiv)
                {
                    continue;
                }
                
                string id = kat.FindPortalId(onlyActive);
                if (id.HasContent())
                {
                    return id;
                }
            }
            
            // Second pass: if no active category carries a portal id, any category is accepted,
            // active or not, so an article in inactive categories can still get an id rather than
            // none.
            if (onlyActive)
            {
                foreach (Kategorie kat in KategorienSortedbyDepthDesc)
                {
                    string id = kat.FindPortalId();
                    if (id.HasContent())
                    {
                        return id;
                    }
                }
            }
            

            // As a last resort the parent article is searched with the same flag; with no parent
            // the result is null.
            return Parent?.FindPortalId(onlyActive);
        }
        
        /// <summary>
        /// Same two-pass search as FindPortalId, but it never consults the parent article; a
        /// variant without its own categories gets its name through MultiPortalName instead.
        /// </summary>
        private string FindPortalName(bool onlyActive = false)
        {
            foreach (Kategorie kat in KategorienSortedbyDepthDesc)
            {
                if (onlyActive && !kat.Aktiv)
                {
                    continue;
                }
                
                string name = kat.FindPortalName(onlyActive);
                if (name.HasContent())
                {
                    return name;
                }
            }
            
            if (onlyActive)
            {
                foreach (Kategorie kat in KategorienSortedbyDepthDesc)
                {
                    string name = kat.FindPortalName();
                    if (name.HasContent())
                    {
                        return name;
                    }
                }
            }

            // No category carried a name in either pass.
            return null;
        }


        public override string ShopId
        {
            get
            {
                // Without an explicit shop id one is built from the two prefixes and the WawiId,
                // e.g. WawiId 42 gives "Uni2Raw-Artikel-42".
                return shopId ?? $"{RawPrefix}{ArticlePrefix}{WawiId}";
            }
            set { shopId = value; }
        }

        /// <summary>
        /// Copies another article into this one or, for null, sets defaults; the base class is
        /// initialised first so the fields set here are not overwritten by it.
        /// </summary>
        public void Init(Artikel artikel)
        {
            base.Init(artikel);

            if (artikel != null)
            {
                // Dictionaries and lists are copied into new containers so adding or removing
                // entries here leaves the source untouched, but the elements themselves are shared
                // with the source article.
                FunktionsAttribute = new Dictionary<string, string>(artikel.FunktionsAttribute);
                FunktionsAttributeMultiLanguage = new Dictionary<Sprache, Dictionary<string, string>>(artikel.FunktionsAttributeMultiLanguage);
                
                


                ArtikelQuerverkaufe = new List<CrossSelling>(artikel.ArtikelQuerverkaufe);
                ArtikelAttribute = new List<ArtikelAttribut>(artikel.ArtikelAttribute);
                EigeneFelder = new List<ArtikelAttribut>(artikel.EigeneFelder);
                ArtikelMerkmale = new List<ArtikelAttribut>(artikel.ArtikelMerkmale);

                Kategorien = new List<Kategorie>(artikel.Kategorien);

                KundenGruppen = new List<Kundengruppe>(artikel.KundenGruppen);

                Menge = artikel.Menge;
                // The total is derived here rather than copied, e.g. Menge 3 and Preis 9.99 give
                // GesamtPreis 29.97.
                GesamtPreis = artikel.Menge * artikel.Preis;
                Hersteller = artikel.Hersteller;
                StockPolicyWawi = artikel.StockPolicyWawi;
                // The source's Lagerbestand becomes this article's Wawi stock value.
                LagerbestandWawi = artikel.Lagerbestand;
                MindestBestellMenge = artikel.MindestBestellMenge;
                Staffelung = artikel.Staffelung;
                MwSt = artikel.MwSt;
                Homepage = artikel.Homepage;
                Beschreibung = artikel.Beschreibung;
                KurzBeschreibung = artikel.KurzBeschreibung;
                Anmerkung = artikel.Anmerkung;
                ArtikelGewicht = artikel.ArtikelGewicht;
                VersandGewicht = artikel.VersandGewicht;
                Suchbegriffe = artikel.Suchbegriffe;
                EAMapping = artikel.EAMapping;
                OrderItemId = artikel.OrderItemId;
                Hinweis = artikel.Hinweis;
                ErrorMessages = artikel.ErrorMessages;
                HatDropshippingLieferant = artikel.HatDropshippingLieferant;
                EkNetto = artikel.EkNetto;
                Lager = artikel.Lager;                
                IsKonfiguratorartikel = artikel.IsKonfiguratorartikel;
                Rabatt = artikel.Rabatt;
                Bearbeitungszeit = artikel.Bearbeitungszeit;

                // The private rating caches are copied too, so a rating already worked out on the
                // source is not parsed again; a null cache means it is still computed on first
                // read.
                this._fsk = artikel._fsk;
                this.usk = artikel.usk;
                ArtikelUrls = artikel.ArtikelUrls;
            }
            else
            {
                // Default state: no Wawi stock policy, undefined tax, a manufacturer marked with
                // WawiId -1, placeholder description texts and empty collections, so later code
                // can read them without null checks.
                StockPolicyWawi = false;

                MwSt = Steuer.Undefined;
                Hersteller = new Hersteller() { WawiId = -1 };
                Beschreibung = Constants.BeschreibungFolgt;
                Beschreibungen = new Dictionary<Sprache, string>();
                KurzBeschreibung = Constants.KurzBeschreibungFolgt;
                KurzBeschreibungen = new Dictionary<Sprache, string>();
                Bezeichnungen = new Dictionary<Sprache, string>();
                

                FunktionsAttribute = new Dictionary<string, string>();
                FunktionsAttributeMultiLanguage = new Dictionary<Sprache, Dictionary<string, string>>();

                ArtikelQuerverkaufe = new List<CrossSelling>();
                ArtikelAttribute = new List<ArtikelAttribut>();
                EigeneFelder = new List<ArtikelAttribut>();
                ArtikelMerkmale = new List<ArtikelAttribut>();

                Kategorien = new List<Kategorie>();

                KundenGruppen = new List<Kundengruppe>();
                
                Hinweis = string.Empty;
                ErrorMessages = string.Empty;
                Suchbegriffe = string.Empty;
                IsKonfiguratorartikel = false;
                Bearbeitungszeit = 0;
                // Null rating caches mean Fsk and Usk are worked out from the attributes on their
                // first read.
                _fsk = null;
                usk = null;

                ArtikelUrls = new List<string>();
            }

            // Both branches end here, so a copied article never takes over the source's variants
            // or property names; they start empty and must be filled again by the caller.
            VakoArtikel = new List<VakoArtikel>();
            EigenschaftenNamen = new List<EigenschaftBase>();
        }

        public virtual List<CrossSelling> ArtikelQuerverkaufe
        {
            get;
            set;
        }
        public virtual List<ArtikelAttribut> ArtikelAttribute
        {
            get;
            set;
        }
        public virtual List<ArtikelAttribut> EigeneFelder
        {
            get;
            set;
        }
        public virtual List<ArtikelAttribut> ArtikelMerkmale
        {
            get;
            set;
        }
        public List<Kategorie> Kategorien { get; set; }
        /// <summary>
        /// Sorted copy of Kategorien, deepest first, built by Kategorie.OrderByDepthDesc and cached
        /// in _kategorienSortedbyDepthDesc.
        /// </summary>
        public List<Kategorie> KategorienSortedbyDepthDesc
        {
            get 
            {
                // A null or empty Kategorien is returned as it is, without caching.
                if (Kategorien == null || Kategorien.Count == 0)
                {
                    return Kategorien;
                }

                // The cache is rebuilt only when missing or shorter than Kategorien; adding
                // categories triggers a rebuild, but a list that keeps or lowers its count keeps
                // the cached order.
                if (_kategorienSortedbyDepthDesc == null || _kategorienSortedbyDepthDesc.Count < Kategorien.Count)
                {
                    _kategorienSortedbyDepthDesc = Kategorie.OrderByDepthDesc(Kategorien);
                }
                
                return _kategorienSortedbyDepthDesc; 
            }
        }

        public virtual List<Kundengruppe> KundenGruppen { get; set; }

        public long Menge { get; set; }
        public decimal GesamtPreis { get; set; }

        public virtual Hersteller Hersteller { get; set; }
        public virtual bool StockPolicy
        {
            // A "bestandsverwaltung" function attribute, when present, overrides the Wawi flag;
            // when LookUpBool yields null the Wawi value is used.
            get { return StockPolicyFunktion ?? StockPolicyWawi; }
        }
        public virtual bool StockPolicyWawi
        {
            get { return _stockPolicywawi; }
            set { _stockPolicywawi = value; }
        }
        public virtual bool? StockPolicyFunktion
        {
            // Resolved through LookUp, so the value may come from the article, one of its
            // categories or the parent.
            get { return LookUpBool("bestandsverwaltung"); }
        }
        public double MindestBestellMenge
        {
            get;
            set;
        }
        public double Staffelung { get; set; }
        public virtual Steuer MwSt
        {
            get;
            set;
        }
        public Boolean Homepage { get; set; }
        public virtual string Beschreibung
        {
            get;
            set;
        }
        public virtual string BeschreibungOriginal
        {
            get;
            set;
        }
        public virtual Dictionary<Sprache, string> Beschreibungen
        {
            get;
            set;
        }
        public virtual string KurzBeschreibung
        {
            get;
            set;
        }
        public virtual Dictionary<Sprache, string> KurzBeschreibungen
        {
            get;
            set;
        }
        public virtual Dictionary<Sprache, string> Bezeichnungen
        {
            get;
            set;
        }
        [JsonIgnore]
        public virtual string Anmerkung
        {
            get;
            set;
        }
        [JsonIgnore]
        public virtual string WawiAnmerkung
        {
            get;
            set;
        }
        public float ArtikelGewicht { get; set; }
        public float VersandGewicht { get; set; }
        public virtual string Suchbegriffe
        {
            get;
            set;
        }
        public virtual string EAMapping
        {
            get;
            set;
        }
        public virtual bool Unverkaeuflich
        {
            // Missing or unparseable "unverkaeuflich" values count as sellable.
            get { return LookUpBool("unverkaeuflich") ?? false; }
        }
        [JsonIgnore]
        public virtual DateTime? ErscheinungsDatum
        {
            get;
            set;
        }
        public string OrderItemId { get; set; }
        public string Hinweis { get; set; }
        public bool HatDropshippingLieferant { get; set; }
        public virtual List<int> Lager
        {
            get;
            set;
        }
        public virtual Dictionary<Land, decimal> LagerbestandByLand { get; set; }
        public virtual decimal EkNetto
        {
            get;
            set;
        }
        public string ErrorMessages { get; set; }
        public bool PicturesChanged { get; set; }
        public bool IsUploaded
        {
            get;
            set;
        }

        #region Condition

        /// <summary>
        /// These setters are public but the getters private: callers feed raw condition data in,
        /// and only Condition reads it back, applying its priority order.
        /// </summary>
        public string ZustandStringDe { private get; set; }
        public string ZustandStringEn { private get; set; }
        public string ZustandSuffix { private get; set; }
        public Condition ZustandAmazon { private get; set; }
        public Condition ZustandEbay { private get; set; }
        public Condition ZustandGoogle { private get; set; }

        #endregion

        public bool Emulated
        {
            // Any variant article, or any article with a parent, counts as emulated.
            get { return this is VakoArtikel || Parent != null; }
        }

        [JsonIgnore]
        public List<string> ArtikelUrls { get; set; }

        public int ArtikelType
        {
            get
            {
                return artikelType;
            }
            set
            {
                artikelType = value;
            }
        }

        /// <summary>
        /// Nullable cache for the FSK rating: null means not yet computed, -1 means computed with
        /// no rating found, otherwise one of 0, 6, 12, 16 or 18.
        /// </summary>
        [JsonIgnore]
        private int? _fsk { get; set; }
        /// <summary>
        /// FSK age rating worked out on first read from attributes, then from USK and PEGI; each
        /// read after that returns the cached value, -1 meaning none.
        /// </summary>
        [JsonIgnore]
        public int Fsk
        {
            get
            {
                // Once computed, even as -1, the cached value is returned without searching again.
                if (_fsk != null)
                {
                    if (_fsk != null)
                        return (int)_fsk;
                    return -1;
                }

                // Marking the cache as computed before searching lets Usk and Pegi read Fsk during
                // this computation and get the current value back instead of recursing into it
                // again.
                _fsk = -1;
                // A title containing "FSK 18" (or "FSK18", via the space-free retry in
                // FindAttribute) with a yes-style value such as "Ja", "x" or "true" settles the
                // rating at 18 at once.
                string val = FindAttribute("FSK 18");
                if (val.HasContent())
                {
                    string lowerVal = val.ToLower().Replace(" ", string.Empty);
                    if (lowerVal.Equals("ja") || lowerVal.Equals("yes") || lowerVal.Equals("j") || lowerVal.Equals("y") || lowerVal.Equals("true") || lowerVal.Equals("x") || lowerVal.Equals("erforderlich") || lowerVal.Equals("necessary"))
                    {
                        _fsk = 18;
                        return (int)_fsk;
                    }
                }

                // FindAttribute matches titles by substring, so "FSK" also matches titles such as
                // "FSK 18" or "FSK/USK", taking the first match in attribute order.
                val = FindAttribute("FSK");
                int fsk = -1;
                if (val.HasContent())
                {
                    // Only the first run of digits is parsed, e.g. "ab 12 Jahren" gives 12 and
                    // "FSK 6/12" gives 6; without digits the value parses as -1.
                    string fvnum = Regex.Match(val, @"\d+").Value;
                    int.TryParse(fvnum.HasContent() ? fvnum : "-1", out fsk);
                    // The checks run from the highest band down, so the last true one wins and a
                    // number is rounded up to the next band: 14 gives 18, then 16, ending at 16;
                    // 12 ends at 12; values above 18 leave -1.
                    if (fsk >= 0 && fsk <= 18) _fsk = 18;
                    if (fsk >= 0 && fsk <= 16) _fsk = 16;
                    if (fsk >= 0 && fsk <= 12) _fsk = 12;
                    if (fsk >= 0 && fsk <= 6) _fsk = 6;
                    if (fsk == 0) _fsk = 0;

                    // Text fallbacks only apply when no number matched; "nicht erforderlich" is
                    // tested before "erforderlich" because it contains that word, so it maps to 0
                    // rather than 18.
                    if (_fsk < 0 && val.ToLower().Contains("nicht erforderlich")) _fsk = 0;
                    if (_fsk < 0 && val.ToLower().Contains("lehr")) _fsk = 0;
                    if (_fsk < 0 && val.ToLower().Contains("info")) _fsk = 0;
                    if (_fsk < 0 && val.ToLower().Contains("erforderlich")) _fsk = 18;
                }
                
                // USK kann unter FSK gefunden werden ohne dass USK hinten als G, PG, 12, 16 und 18 steht
                // fallback, falls FSK gefunden wurde kopieren wir es in USK wenn FSK nichts enthaelt
                if (_fsk < 0)
                {
                    // Combined "FSK/USK" titles are tried only when neither "FSK 18" nor a plain
                    // "FSK" title gave a rating, using the same banding.
                    val = FindAttribute("FSK/USK");
                    int tfsk = -1;
                    
                    if (val.HasContent())
                    {
                        string fvnum = Regex.Match(val, @"\d+").Value;
                        int.TryParse(fvnum.HasContent() ? fvnum : "-1", out tfsk);
                        if (tfsk >= 0 && tfsk <= 18) _fsk = 18;
                        if (tfsk >= 0 && tfsk <= 16) _fsk = 16;
                        if (tfsk >= 0 && tfsk <= 12) _fsk = 12;
                        if (tfsk >= 0 && tfsk <= 6) _fsk = 6;
                        if (tfsk == 0) _fsk = 0;

                        if (_fsk < 0 && val.ToLower().Contains("nicht erforderlich")) _fsk = 0;
                        if (_fsk < 0 && val.ToLower().Contains("lehr")) _fsk = 0;
                        if (_fsk < 0 && val.ToLower().Contains("info")) _fsk = 0;
                        if (_fsk < 0 && val.ToLower().Contains("erforderlich")) _fsk = 18;
                    }
                }

                // USK kann unter FSK gefunden werden ohne dass USK hinten als G, PG, 12, 16 und 18 steht
                // fallback, falls FSK gefunden wurde kopieren wir es in USK wenn FSK nichts enthaelt
                if (_fsk < 0)
                {
                    // Same as the previous step but for titles written with spaces around the
                    // slash.
                    val = FindAttribute("FSK / USK");
                    int tfsk = -1;
                    
                    if (val.HasContent())
                    {
                        
                        string fvnum = Regex.Match(val, @"\d+").Value;
                        int.TryParse(fvnum.HasContent() ? fvnum : "-1", out tfsk);
                        if (tfsk >= 0 && tfsk <= 18) _fsk = 18;
                        if (tfsk >= 0 && tfsk <= 16) _fsk = 16;
                        if (tfsk >= 0 && tfsk <= 12) _fsk = 12;
                        if (tfsk >= 0 && tfsk <= 6) _fsk = 6;
                        if (tfsk == 0) _fsk = 0;
                        if (_fsk < 0 && val.ToLower().Contains("nicht erforderlich")) _fsk = 0;
                        if (_fsk < 0 && val.ToLower().Contains("lehr")) _fsk = 0;
                        if (_fsk < 0 && val.ToLower().Contains("info")) _fsk = 0;
                        if (_fsk < 0 && val.ToLower().Contains("erforderlich")) _fsk = 18;
                    }
                }

                // A found FSK is copied into USK when USK has none; the right-hand Usk read is
                // only made when _fsk is already set.
                if (_fsk >= 0 && Usk < 0)
                    usk = _fsk;

                // Reading Usk here may run the USK search, which can itself assign _fsk from the
                // USK it finds; a positive USK is then taken as the FSK.
                if (_fsk < 0 && Usk > 0)
                    _fsk = usk;

                // Fallback: Setze beide auf 18, sofern nichts anderes gefunden wird und PEGI irgendwo gefunden wird
                if (_fsk < 0 && usk < 0)
                    if (Pegi >= 0)
                    {
                        // With neither rating found, any PEGI value, even 0, sets both FSK and USK
                        // to 18.
                        _fsk = 18;
                        usk = 18;
                    }

                // The cache is non-null at this point, so the value is returned; the -1 branch is
                // only reached if it were null.
                if (_fsk != null)
                    return (int)_fsk;
                return -1;
            }
        }

        /// <summary>
        /// Nullable cache for the USK rating, with the same null, -1 and 0 to 18 meaning as _fsk.
        /// </summary>
        [JsonIgnore]
        private int? usk { get; set; }
        /// <summary>
        /// USK rating found the same way as Fsk, searching "USK 18", "USK", "USK/FSK" and "USK /
        /// FSK" titles, then filling in from Fsk and falling back on Pegi.
        /// </summary>
        [JsonIgnore]
        public int Usk
        {
            get
            {
                if (usk != null)
                {
                    if (usk != null)
                        return (int)usk;
                    return -1;
                }

                // Marks the cache as computed before Fsk and Pegi are read below, so a nested read
                // of Usk from their computation returns this value instead of recursing.
                usk = -1;
                // A yes-style value under a "USK 18" title gives 18 at once, skipping the FSK and
                // PEGI cross-checks below.
                string val = FindAttribute("USK 18");
                if (val.HasContent())
                {
                    string lowerVal = val.ToLower().Replace(" ", string.Empty);
                    if (lowerVal.Equals("ja") || lowerVal.Equals("yes") || lowerVal.Equals("j") || lowerVal.Equals("y") || lowerVal.Equals("true") || lowerVal.Equals("x") || lowerVal.Equals("erforderlich") || lowerVal.Equals("necessary"))
                    {
                        usk = 18;
                        return (int)usk;
                    }
                }
                val = FindAttribute("USK");
                int fsk = -1;
                if (val.HasContent())
                {
                    // Digits and bands work as in Fsk, e.g. "USK ab 16" gives 16 and "10" is
                    // rounded up to 12.
                    string fvnum = Regex.Match(val, @"\d+").Value;
                    int.TryParse(fvnum.HasContent() ? fvnum : "-1", out fsk);
                    if (fsk >= 0 && fsk <= 18) usk = 18;
                    if (fsk >= 0 && fsk <= 16) usk = 16;
                    if (fsk >= 0 && fsk <= 12) usk = 12;
                    if (fsk >= 0 && fsk <= 6) usk = 6;
                    if (fsk == 0) usk = 0;

                    if (usk < 0 && val.ToLower().Contains("nicht erforderlich")) usk = 0;
                    if (usk < 0 && val.ToLower().Contains("lehr")) usk = 0;
                    if (usk < 0 && val.ToLower().Contains("info")) usk = 0;
                    if (usk < 0 && val.ToLower().Contains("erforderlich")) usk = 18;
                }
                // USK kann unter FSK gefunden werden ohne dass USK hinten als G, PG, 12, 16 und 18 steht
                // fallback, falls FSK gefunden wurde kopieren wir es in USK wenn FSK nichts enthaelt
                if (usk < 0)
                {
                    // "USK/FSK" and "USK / FSK" titles are only tried while no rating has been
                    // found.
                    val = FindAttribute("USK/FSK");
                    int tfsk = -1;

                    if (val.HasContent())
                    {
                        string fvnum = Regex.Match(val, @"\d+").Value;
                        int.TryParse(fvnum.HasContent() ? fvnum : "-1", out tfsk);

                        if (tfsk >= 0 && tfsk <= 18) usk = 18;
                        if (tfsk >= 0 && tfsk <= 16) usk = 16;
                        if (tfsk >= 0 && tfsk <= 12) usk = 12;
                        if (tfsk >= 0 && tfsk <= 6) usk = 6;
                        if (tfsk == 0) usk = 0;

                        if (usk < 0 && val.ToLower().Contains("nicht erforderlich")) usk = 0;
                        if (usk < 0 && val.ToLower().Contains("lehr")) usk = 0;
                        if (usk < 0 && val.ToLower().Contains("info")) usk = 0;
                        if (usk < 0 && val.ToLower().Contains("erforderlich")) usk = 18;
                    }
                }

                // USK kann unter FSK gefunden werden ohne dass USK hinten als G, PG, 12, 16 und 18 steht
                // fallback, falls FSK gefunden wurde kopieren wir es in USK wenn FSK nichts enthaelt
                if (usk < 0)
                {
                    val = FindAttribute("USK / FSK");
                    int tfsk = -1;

                    if (val.HasContent())
                    {
                        string fvnum = Regex.Match(val, @"\d+").Value;
                        int.TryParse(fvnum.HasContent() ? fvnum : "-1", out tfsk);

                        if (tfsk >= 0 && tfsk <= 18) usk = 18;
                        if (tfsk >= 0 && tfsk <= 16) usk = 16;
                        if (tfsk >= 0 && tfsk <= 12) usk = 12;
                        if (tfsk >= 0 && tfsk <= 6) usk = 6;
                        if (tfsk == 0) usk = 0;

                        if (usk < 0 && val.ToLower().Contains("nicht erforderlich")) usk = 0;
                        if (usk < 0 && val.ToLower().Contains("lehr")) usk = 0;
                        if (usk < 0 && val.ToLower().Contains("info")) usk = 0;
                        if (usk < 0 && val.ToLower().Contains("erforderlich")) usk = 18;
                    }
                }

                //USK darf nie kleiner Fsk sein, Fsk kann nicht groesser Usk sein

                if (usk >= 0 && Fsk < 0)
                    _fsk = usk;

                // Sofern Fsk nicht gesetzt, muss Usk == Fsk

                if (usk < 0 && Fsk > 0)
                    usk = _fsk;

                // Fallback: Setze beide auf 18, sofern nichts anderes gefunden wird und PEGI irgendwo gefunden wird
                if (usk < 0 && _fsk < 0)
                    if (Pegi >= 0)
                    {
                        // With neither rating found, any PEGI value sets both to 18, as in Fsk.
                        usk = 18;
                        _fsk = 18;
                    }

                if (usk != null)
                    return (int)usk;
                return -1;
            }
        }

        /// <summary>
        /// Nullable cache for the PEGI rating: null not yet computed, -1 none found, otherwise one
        /// of 0, 3, 7, 12, 16 or 18.
        /// </summary>
        [JsonIgnore]
        private int? pegi { get; set; }
        /// <summary>
        /// PEGI rating parsed like Fsk but with the PEGI bands 3, 7, 12, 16 and 18; a found PEGI
        /// also sets FSK and USK to 18 when both are missing.
        /// </summary>
        [JsonIgnore]
        public int Pegi
        {
            get
            {
                if (pegi != null)
                {
                    if (pegi != null)
                        return (int)pegi;
                    return -1;
                }

                // Set before the FSK and USK reads below, whose own PEGI fallback reads Pegi and
                // then gets this value instead of recursing.
                pegi = -1;
                string val = FindAttribute("PEGI 18");
                if (val.HasContent())
                {
                    string lowerVal = val.ToLower().Replace(" ", string.Empty);
                    if (lowerVal.Equals("ja") || lowerVal.Equals("yes") || lowerVal.Equals("j") || lowerVal.Equals("y") || lowerVal.Equals("true") || lowerVal.Equals("x") || lowerVal.Equals("erforderlich") || lowerVal.Equals("necessary"))
                    {
                        pegi = 18;
                        return (int)pegi;
                    }
                }
                val = FindAttribute("PEGI");
                int tpegi = -1;
                if (val.HasContent())
                {
                    string fvnum = Regex.Match(val, @"\d+").Value;
                    int.TryParse(fvnum.HasContent() ? fvnum : "-1", out tpegi);
                    // PEGI bands round up as in Fsk, but to 3 and 7 instead of 6: e.g. 5 gives 7
                    // and 2 gives 3.
                    if (tpegi >= 0 && tpegi <= 18) pegi = 18;
                    if (tpegi >= 0 && tpegi <= 16) pegi = 16;
                    if (tpegi >= 0 && tpegi <= 12) pegi = 12;
                    if (tpegi >= 0 && tpegi <= 7) pegi = 7;
                    if (tpegi >= 0 && tpegi <= 3) pegi = 3;
                    if (tpegi == 0) pegi = 0;

                    if (pegi < 0 && val.ToLower().Contains("nicht erforderlich")) pegi = 0;
                    if (pegi < 0 && val.ToLower().Contains("lehr")) pegi = 0;
                    if (pegi < 0 && val.ToLower().Contains("info")) pegi = 0;
                    if (pegi < 0 && val.ToLower().Contains("erforderlich")) pegi = 18;
                }


                // Fallback: Falls PEGI gefunden wird, sowohl FSK als auch USK auf 18 setzen
                if (pegi >= 0)
                    if (Fsk < 0 && Usk < 0)
                    {
                        // Any PEGI, even 0, forces both missing age ratings to 18.
                        _fsk = 18;
                        usk = 18;
                    }

                if (pegi != null)
                    return (int)pegi;
                return -1;
            }
        }

        /// <summary>
        /// German display text for Condition; values not listed in the switch, such as
        /// gemäßBeschreibung, fall through to "Neu".
        /// </summary>
        public string ConditionText
        {
            get
            {
                try
                {
                    switch (Condition)
                    {
                        case Condition.neu:
                            return "Neu";
                        case Condition.wieNeu:
                            return "Wie neu";
                        case Condition.sehrGut:
                            return "Sehr gut";
                        case Condition.gut:
                            return "Gut";
                        case Condition.akzeptabel:
                            return "Akzeptabel";
                        case Condition.antik:
                            return "Antik";
                        case Condition.defekt:
                            return "Defekt";
                        case Condition.überholt:
                            return "Überholt";
                        case Condition.bWare:
                            return "B-Ware";
                        case Condition.verpackungschaden:
                            return "Verpackungsschaden";
                        case Condition.demoWare:
                            return "Demoware";
                    }
                }
                catch
                {
                }
                return "Neu";
            }
        }

        public Condition? ManualCondition { get; set; }

        /// <summary>
        /// Resolves the condition by priority: manual override, then the Amazon, eBay and Google
        /// values unless they are the dummy marker, then the German, English and suffix texts, then
        /// function attributes, then article attributes, with neu as the final default.
        /// </summary>
        public Enums.Condition Condition
        {
            get
            {
                // A set ManualCondition always wins; the wieNeu fallback cannot apply because the
                // value is known to be non-null here.
                if (ManualCondition != null)
                    return ManualCondition ?? Enums.Condition.wieNeu;

                // Per-marketplace values use the dummy member as "not set"; each marketplace is
                // checked in turn, and the first set value wins.
                if (ZustandAmazon != Enums.Condition.dummy)
                    return ZustandAmazon;

                if (ZustandEbay != Enums.Condition.dummy)
                    return ZustandEbay;

                if (ZustandGoogle != Enums.Condition.dummy)
                    return ZustandGoogle;

                // A text that GetConditionFromString does not recognise is passed over, and the
                // next source is tried.
                if (ZustandStringDe.HasContent())
                {
                    Condition? zustand = GetConditionFromString(ZustandStringDe);
                    if (zustand != null)
                    {
                        return zustand ?? Enums.Condition.wieNeu;
                    }
                }

                if (ZustandStringEn.HasContent())
                {
                    Condition? zustand = GetConditionFromString(ZustandStringEn);
                    if (zustand != null)
                    {
                        return zustand ?? Enums.Condition.wieNeu;
                    }
                }

                if (ZustandSuffix.HasContent())
                {
                    Condition? zustand = GetConditionFromString(ZustandSuffix);
                    if (zustand != null)
                    {
                        return zustand ?? Enums.Condition.wieNeu;
                    }
                }

                // Function attribute keys are tried as "zustand", then "artikelzustand", then
                // "condition"; the first key present is used even if its value is empty, in which
                // case the attribute search below runs.
                string zustandVal = string.Empty;
                if (FunktionsAttribute.ContainsKey("zustand"))
                {
                    zustandVal = FunktionsAttribute["zustand"];
                }
                else if (FunktionsAttribute.ContainsKey("artikelzustand"))
                {
                    zustandVal = FunktionsAttribute["artikelzustand"];
                }
                else if (FunktionsAttribute.ContainsKey("condition"))
                {
                    zustandVal = FunktionsAttribute["condition"];
                }

                if (!zustandVal.HasContent())
                {
                    // Attribute titles are matched by substring, so "Zustand" also matches a title
                    // like "Artikelzustand"; a null result leaves zustandVal null, which
                    // GetConditionFromString turns into null and so neu.
                    zustandVal = FindAttribute("Zustand") ?? FindAttribute("Artikelzustand") ?? FindAttribute("Condition");
                }

                // An unrecognised or empty text ends at neu, e.g. "Unbekannt" gives neu.
                Condition? cond = GetConditionFromString(zustandVal);
                return cond ?? Condition.neu;
            }
        }

        /// <summary>
        /// Maps a free-text condition to the enum after lowering case and removing spaces, e.g.
        /// "Gebraucht - Sehr gut" becomes "gebraucht-sehrgut" and gives sehrGut; returns null for
        /// empty or unknown text.
        /// </summary>
        public Condition? GetConditionFromString(string value)
        {
            if (!value.HasContent())
                return null;

            switch (value.ToLower().Replace(" ", string.Empty))
            {
                // Numeric codes are accepted both as short and as hundreds form, e.g. "3" and
                // "300" both give sehrGut.
                case "new":
                case "neu":
                case "100":
                case "1":
                    return Enums.Condition.neu;
                // A bare "used" or "gebraucht" counts as wieNeu, the best used grade.
                case "used":
                case "gebraucht":
                case "gebraucht-wieneu":
                case "gebrauchtwieneu":
                case "used-asnew":
                case "usedasnew":
                case "asnew":
                case "wieneu":
                case "200":
                case "2":
                    return Enums.Condition.wieNeu;
                case "gebraucht-sehrgut":
                case "gebrauchtsehrgut":
                case "used-verygood":
                case "usedverygood":
                case "verygood":
                case "sehrgut":
                case "300":
                case "3":
                    return Enums.Condition.sehrGut;
                case "gebraucht-gut":
                case "gebrauchtgut":
                case "used-good":
                case "usedgood":
                case "good":
                case "gut":
                case "400":
                case "4":
                    return Enums.Condition.gut;
                case "gebraucht-akzeptabel":
                case "gebrauchtakzeptabel":
                case "used-acceptable":
                case "usedacceptable":
                case "acceptable":
                case "akzeptabel":
                case "500":
                case "5":
                    return Enums.Condition.akzeptabel;
                // From here on, names and umlaut spellings such as "ü" and "ue" are listed
                // separately, since only spaces are normalised, not umlauts or hyphens.
                case "antik":
                case "ancient":
                case "antique":
                case "antiquely":
                    return Enums.Condition.antik;
                case "defekt":
                case "kaputt":
                case "bastler":
                case "fürbastler":
                case "fuerbastler":
                case "nurfürbastler":
                case "nurfuerbastler":
                case "damaged":
                    return Enums.Condition.defekt;
                case "refurbished":
                case "generalüberholt":
                case "überholt":
                case "generalueberholt":
                case "ueberholt":
                case "general-überholt":
                case "general-ueberholt":
                    return Enums.Condition.überholt;
                case "gebraucht-b-ware":
                case "gebrauchtb-ware":
                case "gebraucht-bware":
                case "gebrauchtbware":
                case "b-ware":
                case "b ware":
                case "b -ware":
                case "b- ware":
                case "b - ware":
                case "bware":
                case "b-wahre":
                case "b wahre":
                case "b -wahre":
                case "b- wahre":
                case "b - wahre":
                case "bwahre":
                    return Enums.Condition.bWare;
                case "verpackungsschäden":
                case "verpackung":
                case "verpackungsschaden":
                case "schaden":
                case "schaeden":
                case "verpackungsschaeden":
                case "verpackungs-schaden":
                case "verpackungs-schaeden":
                    return Enums.Condition.verpackungschaden;
                case "demo":
                case "demoware":
                case "demo-ware":
                case "demogerät":
                case "demo-gerät":
                case "demogeraet":
                case "demo-geraet":
                case "vorführ":
                case "vorfür":
                case "vorfuehr":
                case "vorfuer":
                case "vorführgerät":
                case "vorfürgerät":
                case "vorführ-gerät":
                case "vorfür-gerät":
                case "vorfuehrgerät":
                case "vorfuergerät":
                case "vorfuehr-gerät":
                case "vorfuer-gerät":
                case "vorführgeraet":
                case "vorfürgeraet":
                case "vorführ-geraet":
                case "vorfür-geraet":
                case "vorfuehrgeraet":
                case "vorfuergeraet":
                case "vorfuehr-geraet":
                case "vorfuer-geraet":
                    return Enums.Condition.demoWare;
                case "gemäßbeschreibung":
                case "gemässbeschreibung":
                case "gemäß-beschreibung":
                case "gemäss-beschreibung":
                case "gemaeßbeschreibung":
                case "gemaessbeschreibung":
                case "gemaeß-beschreibung":
                case "gemaess-beschreibung":
                case "beschreibung":
                case "siehebeschreibung":
                case "siehe-beschreibung":
                    return Enums.Condition.gemäßBeschreibung;
                default:
                    break;
            }
            return null;
        }

        public decimal Rabatt { get; set; }

        [JsonIgnore]
        public bool PicturesLoaded { get; set; }
        [JsonIgnore]
        public bool VakoDetailsLoaded { get; set; }

        public bool IsKonfiguratorartikel
        {
            get;
            set;
        }

        /// <summary>
        /// Bearbeitungszeit in Millisekunden
        /// </summary>
        public virtual long Bearbeitungszeit { get; set; }

        /// <summary>
        /// Checks every category against the given root; categories outside it are marked inactive
        /// with a reason, and the article is deactivated if neither it nor its parent has a
        /// category under the root.
        /// </summary>
        public void CheckRoot(Kategorie root)
        {
            bool hasActiveRoot = false;
            if (Kategorien != null)
            {
                try
                {
                    // Iterates over a copied array, so changes to Kategorien while the loop runs
                    // cannot break enumeration.
                    foreach (Kategorie kat in Kategorien.ToArray())
                    {
                        // Passing true asks the category check to mark a result, and any single
                        // category inside the root is enough to keep the article active.
                        if (kat.CheckRoot(root, true))
                        {
                            hasActiveRoot = true;
                        }
                        else
                        {
                            kat.InaktivGrund = string.Format("Artikel Zeile 491 (Artikel: {0} (kArtikel {1}, Artikelnummer: {4}), Kategorie: {2} (kKategorie: {3}))", Name, WawiId, kat.Name, kat.WawiId, ArtikelNummer);
                            // Only the Wawi value of the category's active flag is cleared; the
                            // category object is shared, so every article holding it sees the
                            // change.
                            kat.MultiAktiv.ValueWawi = false;
                        }
                    }
                }
                catch
                {
                }
            }
            // A variant without its own category under the root falls back to the parent's
            // categories, which are marked the same way.
            if (Parent != null && !hasActiveRoot)
            {
                if (Parent.Kategorien != null)
                {
                    try
                    {
                        foreach (Kategorie kat in Parent.Kategorien.ToArray())
                        {
                            if (kat.CheckRoot(root, true))
                            {
                                hasActiveRoot = true;
                            }
                            else
                            {
                                kat.InaktivGrund = "Artikel Zeile 505";
                                kat.MultiAktiv.ValueWawi = false;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            // An exception inside either loop is swallowed and leaves hasActiveRoot at whatever it
            // had reached, so a failure before any match deactivates the article.
            if (!hasActiveRoot)
            {
                MultiAktiv.ValueWawi = false;
                InactiveReason = "Artikel außerhalb Wurzelkategorie";
            }
            else
            {
                // Only articles that passed the check have the root removed via
                // Kategorie.RemoveRoot.
                Kategorie.RemoveRoot(this, root);
            }
        }

        #region VakoArtikel
        
        public bool IsVako
        {
            get
            {
                // An article counts as a variant article if it has property names, has variants,
                // or is itself a variant of a parent with a positive WawiId.
                return EigenschaftenNamen.Count > 0 || VakoArtikel.Count > 0 || (Parent != null && Parent.WawiId > 0);
            }
        }

        /// <summary>
        /// Must be set by vako connector
        /// </summary>
        public List<Draderel.Common.Interface.VakoArtikel> VakoArtikel
        {
            get;
            set;
        }

        public List<EigenschaftBase> EigenschaftenNamen
        {
            get;
            set;
        }

        /// <summary>
        /// Hash over the variant property names, null when there are none; it depends on name
        /// order, so the same names in another order give another hash.
        /// </summary>
        public string VariantDefinitionHash
        {
            get
            {
                string rehash = null;
                if (EigenschaftenNamen.Count > 0)
                {
                    string[] rehashes = new string[EigenschaftenNamen.Count];
                    for (int i = 0; i < EigenschaftenNamen.Count; i++)
                    {
                        // Each name gets a "!" suffix before hashing, e.g. "Größe" and "Farbe"
                        // become "Größe!" and "Farbe!".
                        rehashes[i] = EigenschaftenNamen[i].Name + "!";
                    }
                    rehash = HashUtils.CalculateUnicornHash(rehashes);
                }
                return rehash;
            }
        }
        #endregion
        
        /// <summary>
        /// Orders the pictures by their Sort number (used when SortImages is set).
        /// </summary>
        public void Sort()
        {
            // List.Sort is not stable, so pictures with equal Sort values may change their
            // relative order.
            ArtikelBilder.Sort((a, b) => a.Sort.CompareTo(b.Sort));
        }

        /// <summary>
        /// Sets picture descriptions from function attributes; a write-protected article is left
        /// unchanged.
        /// </summary>
        public void ApplyArtikelBildAttributes()
        {
            if (Schreibschutz) return;
            // A "bildname" value numbers all pictures from 1, e.g. "Jacke" gives "Jacke 1", "Jacke
            // 2"; per-picture notes below run afterwards and override these.
            if (FunktionsAttribute.ContainsKey("bildname"))
            {
                string name = FunktionsAttribute["bildname"];
                for (int i = 0; i < ArtikelBilder.Count; i++)
                {
                    ArtikelBilder[i].Beschreibung = string.Format("{0} {1}", name, i + 1);
                }
            }
            foreach (string key in FunktionsAttribute.Keys)
            {
                string value = FunktionsAttribute[key];

                // Per-picture keys hold the index between "bild" and "anmerkung", e.g.
                // "xbild2anmerkung" sets the description of ArtikelBilder[2], the third picture,
                // since the number is used zero-based.
                if (key.Contains("bild") && key.Contains("anmerkung"))
                {
                    if (ArtikelBilder.Count > 0)
                    {
                        int posa = key.IndexOf("bild");
                        int posb = key.IndexOf("anmerkung");
                        // posa > 0 means the key must have at least one character before "bild"; a
                        // key that starts with "bild" is skipped.
                        if (posa > 0 && posb > 0 && posb > posa)
                        {
                            try
                            {
                                // Text between the markers that is not a number, or is too large
                                // for an int, is ignored through the catch blocks below.
                                int x = int.Parse(key.Substring(posa + 4, posb - (posa + 4)));
                                // Indices at or beyond the picture count are skipped.
                                if (x < ArtikelBilder.Count)
                                {
                                    ArtikelBilder[x].Beschreibung = value;
                                }
                            }
                            catch (FormatException)
                            {
                                // ignore
                            }
                            catch (OverflowException)
                            {
                                // ignore
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolution order: the article's own values via the base class, then each category
        /// deepest first, then the parent article; the first non-null result wins.
        /// </summary>
        public override string LookUp(string key)
        {
            // Try myself first
            
            string res = base.LookUp(key);
                
            // if not found, try children (Kategories):
            if (res != null)
            {
                return res;
            }

            foreach (Kategorie cat in KategorienSortedbyDepthDesc)
            {
                try
                {
                    // A category that throws is skipped, and the search goes on with the next one.
                    string sret = cat.LookUp(key);
                    if (sret != null)
                    {
                        return sret;
                    }
                }
                catch (Exception)
                {
                    // don't care!
                }
                
            }

            if (Parent != null)
            {
                return Parent.LookUp(key);
            }
            return null;
        }


        public string FindAttribute(string key)
        {
            return FindAttribute(key, null);
        }

        /// <summary>
        /// Finds an attribute by case-insensitive substring match on its title, searching
        /// ArtikelAttribute, then ArtikelMerkmale, then EigeneFelder, and falls back to LookUp when
        /// nothing usable is found.
        /// </summary>
        public string FindAttribute(string key, Sprache sprache = null)
        {
            string lkey = key.ToLower();
            ArtikelAttribut at = null;
            try
            {
                // The first title containing the key wins, so "FSK" may match "FSK 18" if that
                // attribute comes first in the list.
                at = ArtikelAttribute.Find(a => a.Titel != null && a.Titel.ToLower().Contains(lkey)) ??
                        ArtikelMerkmale.Find(a => a.Titel != null && a.Titel.ToLower().Contains(lkey));
                if (at == null && EigeneFelder != null && EigeneFelder.Count > 0)
                    at = EigeneFelder.Find(a => a.Titel != null && a.Titel.ToLower().Contains(lkey));

                // Keys with spaces get a second search with spaces removed on both sides, e.g.
                // "USK 18" then matches a title "USK18".
                if (at == null && lkey.Contains(" "))
                {
                    string ltkey = key.ToLower().Replace(" ", string.Empty);
                        at = ArtikelAttribute.Find(a => a.Titel != null && a.Titel.ToLower().Replace(" ", string.Empty).Contains(ltkey)) ??
                            ArtikelMerkmale.Find(a => a.Titel != null && a.Titel.ToLower().Replace(" ", string.Empty).Contains(ltkey));
                    if (at == null && EigeneFelder != null && EigeneFelder.Count > 0)
                        at = EigeneFelder.Find(a => a.Titel != null && a.Titel.ToLower().Replace(" ", string.Empty).Contains(ltkey));
                }
            }
            catch (Exception)
            {
                // don't care!
            }

            if (at != null)
            {
                // A value in the requested language is preferred; without one the language-neutral
                // Wert is used.
                if (sprache != null && at.Werte != null && at.Werte.ContainsKey(sprache))
                {
                    return at.Werte[sprache];
                }
                // An attribute with an empty value does not end the search; LookUp below is still
                // tried.
                if (at.Wert.HasContent()) return at.Wert;
            }
            // Here the key is passed with its original casing, not lowered.
            return LookUp(key);
        }



        /// <summary>
        /// Checks the requested fields, collects an ItemError for each failed check, and returns
        /// the list, which is empty when all pass.
        /// </summary>
        public List<ItemError> Assert(List<ArtikelFields> fields)
        {
            List<ItemError> result = new List<ItemError>();

            foreach (ArtikelFields af in fields)
            {
                switch (af)
                {
                    case ArtikelFields.Beschreibung:
                        Common.Interface.MappingObject.Assert(result, ItemError.Artikel.Allgemeines.ArticleHasNoDescription, Beschreibung);
                        break;
                    case ArtikelFields.KategorienMax30:
                        //Kategorien dürfen nie null sein. Wenn sie das sind hat wohl eine Vorindividualisierung nicht geklappt.
                        if (Kategorien == null)
                        {
                            result.Add(ItemError.Artikel.Allgemeines.AtLeastOneShopCategoryIsNeeded);
                        }
                        else
                        {
                            // MappingObject.Assert is given 30 as the limit on the number of
                            // categories.
                            Common.Interface.MappingObject.Assert(result, Kategorien, 30);
                        }
                        break;
                    case ArtikelFields.PortalId:
                        // PortalId runs its full fallback chain here, so the check passes if the
                        // parent or fallback id supplies a value.
                        Common.Interface.MappingObject.Assert(result, ItemError.Artikel.Allgemeines.ArticleHasNoPortalKat, PortalId);
                        break;
                    case ArtikelFields.Gewicht:
                        Common.Interface.MappingObject.Assert(result, ItemError.Artikel.Allgemeines.ArticleHasNoWeight, ArtikelGewicht, VersandGewicht);
                        break;
                    default:
                        break;
                }
            }

            // Each error overwrites InactiveReason, so the article keeps the message of the last
            // error in the list.
            foreach (ItemError ie in result)
            {
                InactiveReason = ie.Message;
            }

            return result;
        }

        /// <summary>
        /// True when the article or any of its variants has a positive regular or reduced price.
        /// </summary>
        public bool HasPrice
        {
            get
            {
                if (Preis > 0.0m || PreisReduziert > 0.0m)
                {
                    return true;
                }

                return VakoArtikel.Exists(vakoArtikel => vakoArtikel.Preis > 0.0m || vakoArtikel.PreisReduziert > 0.0m);
            }
        }

        /// <summary>
        /// A variant without a price of its own takes the article's price, special price and its
        /// date; variants with a price keep theirs.
        /// </summary>
        public void EnrichPrice()
        {
            // Only variants with neither a positive price nor a positive reduced price are
            // changed; a variant with just a reduced price keeps its own values.
            foreach (var vakoArtikel in VakoArtikel.Where(vako => vako.Preis <= 0.0m && vako.PreisReduziert <= 0.0m))
            {
                vakoArtikel.Preis = Preis;
                vakoArtikel.PreisReduziert = PreisReduziert;
                vakoArtikel.SonderpreisDatum = SonderpreisDatum;
            }
        }

        /// <summary>
        /// Reads the property whose name equals the enum member's name via reflection, so the
        /// member name must match a public property of Artikel exactly, or GetProperty yields null.
        /// </summary>
        public string ToString(Enum property)
        {
            return TextUtils.ToString<object>(typeof(Artikel).GetProperty(property.ToString()).GetValue(this, null));
        }

        /// <summary>
        /// Formats as "Artikel Name(WawiId, ArtikelNummer, ShopId)" and, for variant articles, adds
        /// the property names in braces, e.g. "{Größe; Farbe}".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder buffi = new System.Text.StringBuilder("Artikel ");

            buffi.Append(this.Name);
            buffi.Append("(");
            buffi.Append(this.WawiId);
            buffi.Append(", ");
            buffi.Append(this.ArtikelNummer);
            buffi.Append(", ");
            buffi.Append(this.ShopId);
            buffi.Append(")");

            if (this.IsVako)
            {
                // The flag keeps a separator from being written before the first name.
                bool first = true;
                buffi.Append("{");
                foreach (EigenschaftBase eiw in EigenschaftenNamen)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        buffi.Append("; ");
                    }
                    buffi.Append(string.Format("{0}", eiw.Name));
                }
                buffi.Append("}");
            }
            return buffi.ToString();
        }



        /// <summary>
        /// Builds a filled sample article with prices, pictures, links, attributes, cross-selling
        /// entries and variant property names for preview use.
        /// </summary>
        public static Artikel CreateDummyArtikel()
        {
            Artikel dummy = new Artikel();
            dummy.Name = "Testartikel";
            dummy.ArtikelNummer = "0123-AB:0001";
            dummy.Hersteller = new Hersteller() { Name = "Testhersteller", Homepage = "http://www.testhersteller.de", Beschreibung = "Perfekter Hersteller von 1A Testartikeln!" };
            dummy.Mpn = "TH-Test-0001";
            dummy.Ean = "1234567890123";
            dummy.Isbn = "123-4-5678-9012-3";
            // Converted from double literals to decimal, giving 99.99, 74.99 and 114.99.
            dummy.Preis = Convert.ToDecimal(99.99);
            dummy.PreisReduziert = Convert.ToDecimal(74.99);
            dummy.PreisUvp = Convert.ToDecimal(114.99);
            dummy.MwSt = Steuer.MwSt19;
            dummy.Grundpreis = Grundpreis.Create("ml", 400.0);
            dummy.MindestBestellMenge = 2;
            dummy.Anmerkung = "Das ist nur ein Testartikel - ein Verkauf oder Versand findet nicht statt.";
            dummy.ArtikelGewicht = (float)0.62;
            dummy.KurzBeschreibung = "Testartikel für Template Vorschau";
            dummy.Lieferzeit = 3;
            dummy.Suchbegriffe = "Testen Vorschau Template Dummy";

            ArtikelBild a = new ArtikelBild() { Url = "http://download.telmevik-software.example/sonstiges/Testartikel_1.jpg", Beschreibung = "Artikel als Qualle." };
            ArtikelBild b = new ArtikelBild() { Url = "http://download.telmevik-software.example/sonstiges/Testartikel_2.jpg", Beschreibung = "Artikel als Tulpe." };
            ArtikelBild c = new ArtikelBild() { Url = "http://download.telmevik-software.example/sonstiges/Testartikel_3.jpg", Beschreibung = "Artikel als Pinguin." };
            ArtikelBild d = new ArtikelBild() { Url = "http://download.telmevik-software.example/sonstiges/Testartikel_4.jpg", Beschreibung = "Artikel als Hortensie." };
            ArtikelBild e = new ArtikelBild() { Url = "http://download.telmevik-software.example/sonstiges/Testartikel_5.jpg", Beschreibung = "Artikel als Koala." };
            dummy.ArtikelBilder = new List<ArtikelBild> { a, b, c, d, e };

            ArtikelLink f = new ArtikelLink() { Url = "http://www.google.de", Name = "Testlink 1 (Google)" };
            ArtikelLink g = new ArtikelLink() { Url = "http://www.telmevik-software.example", Name = "Testlink 2 (telmevik software)" };
            ArtikelLink h = new ArtikelLink() { Url = "http://www.jtl-software.de", Name = "Testlink 3 (JTL-Software)" };
            ArtikelLink i = new ArtikelLink() { Url = "http://www.facebook.com", Name = "Testlink 4 (Facebook)" };
            ArtikelLink j = new ArtikelLink() { Url = "http://www.youtube.com", Name = "Testlink 5 (Youtube)" };
            dummy.ArtikelLinks = new List<ArtikelLink> { f, g, h, i, j };

            ArtikelAttribut k = new ArtikelAttribut() { Titel = "Konsistenz", Wert = "knackig" };
            ArtikelAttribut l = new ArtikelAttribut() { Titel = "Frische", Wert = "max. 1 Woche" };
            ArtikelAttribut m = new ArtikelAttribut() { Titel = "Allergene", Wert = "nein" };
            ArtikelAttribut n = new ArtikelAttribut() { Titel = "Geschmack", Wert = "süßlich" };
            ArtikelAttribut o = new ArtikelAttribut() { Titel = "Herkunft", Wert = "Südafrika" };
            dummy.ArtikelMerkmale = new List<ArtikelAttribut> { k, l, m, n, o };

            CrossSelling r = new CrossSelling() { ArtikelNummer = "Xsell:0001" };
            CrossSelling s = new CrossSelling() { ArtikelNummer = "Xsell:0002" };
            CrossSelling t = new CrossSelling() { ArtikelNummer = "Xsell:0003" };
            CrossSelling u = new CrossSelling() { ArtikelNummer = "Xsell:0004" };
            CrossSelling v = new CrossSelling() { ArtikelNummer = "Xsell:0005" };
            dummy.ArtikelQuerverkaufe = new List<CrossSelling> { r, s, t, u, v };

            EigenschaftBase w = new EigenschaftBase() { Name = "Größe" };
            EigenschaftBase x = new EigenschaftBase() { Name = "Farbe" };
            EigenschaftBase y = new EigenschaftBase() { Name = "Gewicht" };
            EigenschaftBase z = new EigenschaftBase() { Name = "Volumen" };
            EigenschaftBase aa = new EigenschaftBase() { Name = "Verpackung" };
            dummy.EigenschaftenNamen = new List<EigenschaftBase> { w, x, y, z, aa };

            // Builds a three-level category chain linked through OberKategorie; only the deepest
            // category is put into Kategorien, and the levels above are reached through its
            // OberKategorie links.
            Kategorie padre = new Kategorie() { ShopId = "kat-0-1", OberKategorie = null };
            padre.MultiName.ValueWawi = "Kategorie 0 - 1";
            Kategorie parent = new Kategorie() { ShopId = "kat-1-1", OberKategorie = padre };
            parent.MultiName.ValueWawi = "Kategorie 1 - 1";
            Kategorie child = new Kategorie() { ShopId = "kat-2-1", OberKategorie = parent };
            child.MultiName.ValueWawi = "Kategorie 2 - 1";

            Kategorie a2 = new Kategorie() { ShopId = "kat-0-2", OberKategorie = null };
            a2.MultiName.ValueWawi = "Kategorie 0 - 2";

            Kategorie a3 = new Kategorie() { ShopId = "kat-0-3", OberKategorie = null };
            a3.MultiName.ValueWawi = "Kategorie 0 - 3";
            Kategorie b3 = new Kategorie() { ShopId = "kat-1-3", OberKategorie = a3 };
            b3.MultiName.ValueWawi = "Kategorie 1 - 3";

            // Replaces the empty list that Init created with one holding only the leaf category.
            dummy.Kategorien = new List<Kategorie>();
            dummy.Kategorien.Add(child);

            return dummy;
        }
    }
}
