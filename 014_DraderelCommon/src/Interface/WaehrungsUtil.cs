/*
 * Converts between the Waehrung enum and three-letter ISO 4217 currency codes in both directions.
 * ToIso and MapFromIso share one set of pairs, so each enum value listed in ToIso survives a round
 * trip through MapFromIso; the only many-to-one entry is the won. Neither method throws on unknown
 * input. Both fall back to the euro, so an unmapped value and a real euro look the same to the
 * caller.
 */
using System;

namespace Draderel.Common.Interface
{
    /// <summary>
    /// These are extension methods, so calls read as waehrung.ToIso() and "usd".MapFromIso().
    /// </summary>
    public static class WaehrungsUtil
    {
        public static string ToIso(this Waehrung waehrung)
        {
            // Each code here must match its case in MapFromIso for the round trip to hold.
            switch (waehrung)
            {
                case Waehrung.AUSTRALIANDOLLAR: return "AUD";
                case Waehrung.BAHT: return "THB";
                case Waehrung.BRASILIANREAL: return "BRL";
                case Waehrung.CANADIANDOLLAR: return "CAD";
                case Waehrung.CROATIANKUNA: return "HRK";
                case Waehrung.CZECHKORUNA: return "CZK";
                case Waehrung.DANISHKRONE: return "DKK";
                case Waehrung.EURO: return "EUR";
                case Waehrung.FORINT: return "HUF";
                case Waehrung.HONGKONGDOLLAR: return "HKD";
                case Waehrung.INDIANRUPEE: return "INR";
                case Waehrung.INDONESIANRUPIAH: return "IDR";
                case Waehrung.LEV: return "BGN";
                case Waehrung.LIRA: return "TRY";
                case Waehrung.LITAS: return "LTL";
                case Waehrung.MALAYSIANRINGGIT: return "MYR";
                case Waehrung.MEXPESO: return "MXN";
                case Waehrung.NEWZEALANDDOLLAR: return "NZD";
                case Waehrung.NORWEGIANKRONE: return "NOK";
                case Waehrung.PHILLIPINEPESO: return "PHP";
                case Waehrung.POUND: return "GBP";
                case Waehrung.RAND: return "ZAR";
                case Waehrung.ROMANIANLEU: return "RON";
                case Waehrung.RUSSIANROUBLE: return "RUB";
                case Waehrung.SHEKEL: return "ILS";
                case Waehrung.SINGAPOREDOLLAR: return "SGD";
                case Waehrung.SWEDISHKRONA: return "SEK";
                case Waehrung.SWISSFRANC: return "CHF";
                case Waehrung.USDOLLAR: return "USD";
                case Waehrung.WIREURO: return "CHE";
                case Waehrung.WIRFRANC: return "CHW";
                // Converting back always yields "KRW", even when the value was read from "KPW",
                // because MapFromIso folds both codes into WON.
                case Waehrung.WON: return "KRW";
                case Waehrung.YEN: return "JPY";
                case Waehrung.YUAN: return "CNY";
                case Waehrung.ZLOTY: return "PLN";
            }
            // Writes "EUR" for any Waehrung value without a case above, including a number cast to
            // the enum that names no member.
            return "EUR";
        }

        /// <summary>
        /// Normalizes the text with ToUpper and Trim before matching, so " usd " and "Usd" both
        /// give USDOLLAR.
        /// </summary>
        public static Waehrung MapFromIso(this string iso)
        {
            try
            {
                // A null code skips the switch and falls through to EURO, like an unknown code.
                if (null != iso)
                    switch (iso.ToUpper().Trim())
                    {
                        case "AUD": return Waehrung.AUSTRALIANDOLLAR;
                        case "THB": return Waehrung.BAHT;
                        case "BRL": return Waehrung.BRASILIANREAL;
                        case "CAD": return Waehrung.CANADIANDOLLAR;
                        case "HRK": return Waehrung.CROATIANKUNA;
                        case "CZK": return Waehrung.CZECHKORUNA;
                        case "DKK": return Waehrung.DANISHKRONE;
                        case "EUR": return Waehrung.EURO;
                        case "HUF": return Waehrung.FORINT;
                        case "HKD": return Waehrung.HONGKONGDOLLAR;
                        case "INR": return Waehrung.INDIANRUPEE;
                        case "IDR": return Waehrung.INDONESIANRUPIAH;
                        case "BGN": return Waehrung.LEV;
                        case "TRY": return Waehrung.LIRA;
                        case "LTL": return Waehrung.LITAS;
                        case "MYR": return Waehrung.MALAYSIANRINGGIT;
                        case "MXN": return Waehrung.MEXPESO;
                        case "NZD": return Waehrung.NEWZEALANDDOLLAR;
                        case "NOK": return Waehrung.NORWEGIANKRONE;
                        case "PHP": return Waehrung.PHILLIPINEPESO;
                        case "GBP": return Waehrung.POUND;
                        case "ZAR": return Waehrung.RAND;
                        case "RON": return Waehrung.ROMANIANLEU;
                        case "RUB": return Waehrung.RUSSIANROUBLE;
                        case "ILS": return Waehrung.SHEKEL;
                        case "SGD": return Waehrung.SINGAPOREDOLLAR;
                        case "SEK": return Waehrung.SWEDISHKRONA;
                        case "CHF": return Waehrung.SWISSFRANC;
                        case "USD": return Waehrung.USDOLLAR;
                        case "CHE": return Waehrung.WIREURO;
                        case "CHW": return Waehrung.WIRFRANC;
                        // Both won codes map to WON, so ToIso(MapFromIso("KPW")) returns "KRW"
                        // rather than "KPW".
                        case "KPW":
                        case "KRW": return Waehrung.WON;
                        case "JPY": return Waehrung.YEN;
                        case "CNY": return Waehrung.YUAN;
                        case "PLN": return Waehrung.ZLOTY;
                    }
            }
            catch
            {
            }
            // Reached for null, empty and unknown codes such as "XYZ" alike. Callers that need to
            // tell a genuine "EUR" from a failed lookup must check the input themselves.
            return Waehrung.EURO;
        }
    }
}
