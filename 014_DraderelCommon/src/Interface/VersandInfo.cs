/*
 * Maps a free-text shipping carrier name onto a VersandDienstleister value by normalizing it and
 * checking it against a table of uppercase aliases for each carrier. The name is read from
 * Versanddienstleister, which sits next to other shipment fields such as tracking data, weight and
 * dates. TryMapVersandDienstleister reads only that property and the alias table, and changes
 * neither. It first looks for an alias equal to the normalized name, then for an alias contained
 * in it. It returns Other when neither pass matches or when an exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Draderel.Utils;

namespace Draderel.Common.Interface
{
    /// <summary>
    /// Inherits WawiId from WawiObject, so equality, hashing and ordering of shipments go by that
    /// id alone, not by carrier or tracking data.
    /// </summary>
    public class VersandInfo : WawiObject
    {
        /// <summary>
        /// Holds one list of uppercase, space-free spellings per carrier. The key compared against
        /// these lists keeps only letters, so an alias containing '+', '&amp;' or '-', such as
        /// "KUEHNE+NAGEL" or "T-O-F", can never match exactly. Such aliases act only in the
        /// substring pass, where they are cut at their first non-letter. An alias listed under two
        /// carriers would make the result depend on which entry is enumerated first.
        /// </summary>
        Dictionary<VersandDienstleister, List<string>> mappings = new Dictionary<VersandDienstleister, List<string>>
        {
            { VersandDienstleister.Dhl, new List<string> { "DHL", "DHLINTERNATIONAL", "DHLNATIONAL", "DHLGMBH", "DHLAG" } },
            { VersandDienstleister.Ups, new List<string> { "UPS", "UNITEDPARCELSERVICE", "UNITEDPARCELSERVICEOFAMERICA" } },
            { VersandDienstleister.Dpd, new List<string> { "DPD", "DEUTSCHERPAKETDIENST", "DYNAMICPARCELDISTRIBUTION" } },
            { VersandDienstleister.Gls, new List<string> { "GLS", "GENERALLOGISTICSSYSTEMS", "GENERALLOGISTICSYSTEM", } },
            { VersandDienstleister.Hermes, new List<string> { "HERMES", "HERMESEUROPE", "HERMESEUROPA", "HERMESVERSAND", "HERMESLOGISTIKGRUPPE" } },
            { VersandDienstleister.Dp, new List<string> { "POST", "POSTDE", "POSTDEUTSCHLAND", "DEUTSCHEPOST", "DP", "DPOST" } },
            { VersandDienstleister.Dhlexpress, new List<string> { "DHLEXPRESS" } },
            { VersandDienstleister.Fedex, new List<string> { "FEDEX", "FEDERALEXPRESS", "FEDEXCORPORATION", "FED", "FDX" } },
            { VersandDienstleister.Hlg, new List<string> { "HLG" } },
            { VersandDienstleister.Tnt, new List<string> { "TNT" } },
            { VersandDienstleister.Tof, new List<string> { "TOF", "TRANS-O-FLEX", "TRANSOFLEX", "TRANSO", "TRANS", "TOFLEX", "FLEX", "TRANSOF", "T-O-F" } },
            { VersandDienstleister.Iloxx, new List<string> { "ILOXX", "ILOX", "DPDILOXX", "DPDILOX" } },
            { VersandDienstleister.Liefery, new List<string> { "LIEFERY", "LIEFERFACTORY", "LIEFERFACTORYGMBH" } },
            { VersandDienstleister.Öp, new List<string> { "POSTAT", "POSTÖSTERREICH", "POSTÖSTEREICH", "POSTOESTERREICH", "POSTOESTEREICH", 
                                                          "ÖSTERREICHERPOST", "ÖSTERREICHISCHEPOST", "OESTERREICHERPOST", "OESTERREICHISCHEPOST", 
                                                          "ÖSTERREICHPOST", "OESTERREICHPOST", "ÖSTEREICHERPOST", "ÖSTEREICHISCHEPOST", 
                                                          "OESTEREICHERPOST", "OESTEREICHISCHEPOST", "ÖSTEREICHPOST", "OESTEREICHPOST", 
                                                          "ÖP", "ÖPOST", "OEPOST" } },
            { VersandDienstleister.Sp, new List<string> { "POSTCH", "POSTSCHWEIZ", "POSTSWISS", "SCHWEIZERPOST", "SCHWEIZERISCHEPOST", "SCHWEIZPOST", "SWISSPOST", "SP", "SPOST" } },
            { VersandDienstleister.Go, new List<string> { "GO", "GOEXPRESS", "GOLOGISTICS", "GOEXPRESSLOGISTICS" } },
            { VersandDienstleister.NoxxsLogistics, new List<string> { "NOXX", "NOXXSLOGISTICS", "AST", "ASTLOGISTICS", "ASTLOGISTICSGMBH" } },
            { VersandDienstleister.Midway, new List<string> { "MIDWAY", "MIDWAYEXPRESS", "MIDWAYGMBH", "MIDWAYEXPRESSGMBH" } },
            { VersandDienstleister.Tomba, new List<string> { "TOMBA", "TOMBAEXPRESS" } },
            { VersandDienstleister.DerCourier, new List<string> { "DERCOURIER", "DERCOURIERLOG", "DERCOURIERGMBH", "DERCOURIERLOGGMBH" } },
            { VersandDienstleister.ComputerUniverse, new List<string> { "COMPUTERUNIVERSE", "COMPUTERUNIVERSEGMBH" } },
            { VersandDienstleister.Dtl, new List<string> { "DTL", "DEUTSCHETEXTILLOGISTIK", "DTLGMBH", "DEUTSCHETEXTILLOGISTIKGMBH", "DTLDEUTSCHETEXTILLOGISTIK", "DTLDEUTSCHETEXTILLOGISTIKGMBH" } },
            { VersandDienstleister.Dachser, new List<string> { "DACHSER", "DACHSERINTELLIGENTLOGISTICS", "DACHSERSE" } },
            { VersandDienstleister.Emons, new List<string> { "EMONS", "EMONSSPEDITION", "EMONSGMBH", "EMONSSPEDITIONGMBH" } },
            { VersandDienstleister.Gel, new List<string> { "GEL", "GELEXPRESS", "GELEXPRESSLOGISTIK" } },
            { VersandDienstleister.Hellmann, new List<string> { "HELLMANN", "HELLMANNWORLDWIDELOGISTICS", "HELLMANNWORLDWIDELOGISTICSGMBH", "HELLMANNWORLDWIDELOGISTICSGMBHCOKG", "HELLMANNWORLDWIDELOGISTICSGMBHUNDCOKG" } },
            { VersandDienstleister.KuehneNagel, new List<string> { "KUEHNENAGEL", "KUEHNE+NAGEL", "KUEHNE&NAGEL", "KUEHNEPLUSNAGEL", "KUEHNEUNDNAGEL", "KUEHNEANDNAGEL", "KUEHNENAGELINTERNATIONAL", "KUEHNE+NAGELINTERNATIONAL", "KUEHNE&NAGELINTERNATIONAL", "KUEHNEPLUSNAGELINTERNATIONAL", "KUEHNEUNDNAGELINTERNATIONAL", "KUEHNEANDNAGELINTERNATIONAL", "KUEHNENAGELAG", "KUEHNE+NAGELAG", "KUEHNE&NAGELAG", "KUEHNEPLUSNAGELAG", "KUEHNEUNDNAGELAG", "KUEHNEANDNAGELAG", "KUEHNENAGELINTERNATIONALAG", "KUEHNE+NAGELINTERNATIONALAG", "KUEHNE&NAGELINTERNATIONALAG", "KUEHNEPLUSNAGELINTERNATIONALAG", "KUEHNEUNDNAGELINTERNATIONALAG", "KUEHNEANDNAGELINTERNATIONALAG" } },
            { VersandDienstleister.Rhenus, new List<string> { "RHENUS", "RHENUSLOGISTICS", "RHENUSSE", "RHENUSLOGISTICSSE", "RHENUSSECOKG", "RHENUSLOGISTICSSECOKG", "RHENUSSEUNDCOKG", "RHENUSLOGISTICSSEUNDCOKG" } },
            { VersandDienstleister.Schenker, new List<string> { "SCHENKER", "DBSCHENKER", "SCHENKERDEUTSCHLAND", "DBSCHENKERDEUTSCHLAND", "SCHENKERINTERNATIONAL", "DBSCHENKERINTERNATIONAL", "SCHENKERAG", "DBSCHENKERAG", "SCHENKERDEUTSCHLANDAG", "DBSCHENKERDEUTSCHLANDAG", "SCHENKERINTERNATIONALAG", "DBSCHENKERINTERNATIONALAG" } },
            { VersandDienstleister.SpeditionGuettler, new List<string> { "GUETTLER", "SPEDITIONGUETTLER", "GUETTLERLOGISTIK", "SPEDITIONGUETTLERLOGISTIK", "GUETTLERGMBH", "SPEDITIONGUETTLERGMBH", "GUETTLERLOGISTIKGMBH", "SPEDITIONGUETTLERLOGISTIKGMBH", "GÜTTLER", "SPEDITIONGÜTTLER", "GÜTTLERLOGISTIK", "SPEDITIONGÜTTLERLOGISTIK", "GÜTTLERGMBH", "SPEDITIONGÜTTLERGMBH", "GÜTTLERLOGISTIKGMBH", "SPEDITIONGÜTTLERLOGISTIKGMBH" } },
            { VersandDienstleister.Hauler, new List<string> { "HAULER" } },
            { VersandDienstleister.Bursped, new List<string> { "BURSPED" } },
            { VersandDienstleister.Cargoline, new List<string> { "CARGOLINE" } },
            { VersandDienstleister.Ids, new List<string> { "IDS" } },
            { VersandDienstleister.PostItaliane, new List<string> { "POSTITALIANE", "ITALIENISCHEPOST", "POSTITALIA", "ITALIAPOST", "ITALIANEPOST" } },
            { VersandDienstleister.TransFm, new List<string> { "TRANSFM" } },
            { VersandDienstleister.Zufall, new List<string> { "ZUFALL" } }
        };

        public bool DhlRahmenvertrag { get; set; }         
        public string Versanddienstleister { get; set; }
        public string TrackingNummer { get; set; }         
        public string TrackingUrl { get; set; }
        public bool Success { get; set; }
        public DateTime? Versanddatum { get; set; }
        public decimal Gewicht { get; set; }
        public bool Express { get; set; }
        public bool VerwiegePflicht { get; set; }
        public bool TrackingIDPflicht { get; set; }
        public string Hinweis { get; set; }
        public DateTime? Erstelldatum { get; set; } 

        public VersandDienstleister TryMapVersandDienstleister()
        {
            // Stays Other unless one of the two passes below assigns a carrier; the catch further
            // down also returns whatever it holds at that point.
            VersandDienstleister retVal = VersandDienstleister.Other;
            try
            {
                if (this.Versanddienstleister.HasContent())
                {
                    // Keeps only the leading run of ASCII letters and umlauts after removing spaces,
                    // so "DHL Express 24" becomes "DHLEXPRESS", and an input starting with a digit
                    // or symbol yields an empty key that no alias equals.
                    var someName = Regex.Match(Versanddienstleister.Replace(" ", String.Empty), @"(?i)^[a-zäöüÄÖÜ]+").ToString().ToUpper();
                    // In this exact pass, the first carrier whose list holds the key wins.
                    // Example: "DHL Express" normalizes to "DHLEXPRESS", which is only in the
                    // Dhlexpress list, so the plain Dhl entry is not chosen even though "DHL" is a
                    // prefix.
                    foreach (var m in mappings)
                    {
                        if (m.Value.Contains(someName))
                        {
                            retVal = m.Key;
                            break;
                        }
                    }

                    // The substring pass runs only when no alias equals the key. Example: "DHL
                    // Paket" gives "DHLPAKET", which is no alias but contains "DHL", so it maps to
                    // Dhl.
                    if (retVal == VersandDienstleister.Other)
                    {
                        foreach (var m in mappings)
                        {
                            // Ends the outer loop once the inner loop has found a match, since the
                            // inner break only leaves the alias list. Carriers are visited in the
                            // dictionary's enumeration order. With short aliases such as "DP",
                            // "GO" or "SP", a longer name can be claimed by whichever carrier
                            // comes first; for example, "DPDKURIER" contains both "DP" and "DPD".
                            if (retVal != VersandDienstleister.Other)
                                break;

                            foreach (string v in m.Value)
                            {
                                // Cuts the alias to its leading ASCII letters, without the umlauts
                                // the key allows: "POSTÖSTERREICH" becomes "POST", "KUEHNE+NAGEL"
                                // becomes "KUEHNE" and "TRANS-O-FLEX" becomes "TRANS".
                                var vv = Regex.Match(v.Replace(" ", String.Empty), @"(?i)^[a-z]+").ToString().ToUpper();
                                // An alias starting with an umlaut gives an empty match, and the
                                // whole uppercased alias is used instead, so "ÖP" and
                                // "ÖSTERREICHISCHEPOST" still take part.
                                if (!vv.HasContent()) vv = v.ToUpper().Replace(" ", String.Empty);
                                // Skips one-letter results, so "T-O-F", cut to "T", never matches
                                // by itself. Two letters are enough, which lets aliases like "DP"
                                // or "GO" match inside many names.
                                if (vv.Length >= 2 && someName.Contains(vv))
                                {
                                    retVal = m.Key;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // nop
            }

            // Returns Other for an unrecognized name or when the lookup throws.
            return retVal;
        }
    }
}
