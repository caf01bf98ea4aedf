using System;

namespace Draderel.Common.Exchange
{
    /// <summary>
    /// Price rule of <see cref="FilterArtikel" />: adds a fixed surcharge and a percentage in the given order, then rounds
    /// to whole cents or, with smoothing on, to the nearest price ending in the given cents.
    /// </summary>
    public static class Preisanpassung
    {
        /// <param name="preis">Starting price</param>
        /// <param name="aufschlag">Fixed surcharge</param>
        /// <param name="prozent">Surcharge in percent</param>
        /// <param name="reihenfolge">"fix,prozent" adds the fixed surcharge first, "prozent,fix" the percentage first</param>
        /// <param name="glaetten">Smooth the price to a fixed cent ending</param>
        /// <param name="cent">Cent ending for smoothing, e.g. 99 gives x.99</param>
        /// <param name="runden">"commercial" (nearest), "aufrunden" (up) or "abrunden" (down)</param>
        public static decimal berechnen(double preis, double aufschlag, double prozent, string reihenfolge, bool glaetten, int cent, string runden)
        {
            decimal fix = Convert.ToDecimal(aufschlag), faktor = 1 + Convert.ToDecimal(prozent) / 100;
            decimal ergebnis = reihenfolge == "prozent,fix" ? Convert.ToDecimal(preis) * faktor + fix : (Convert.ToDecimal(preis) + fix) * faktor;

            if (!glaetten)
            {
                if (runden == "aufrunden") return Math.Ceiling(ergebnis * 100) / 100;
                if (runden == "abrunden") return Math.Floor(ergebnis * 100) / 100;
                return Math.Round(ergebnis, 2, MidpointRounding.AwayFromZero);
            }

            // The two prices with the wanted ending that enclose the result: unten <= ergebnis < oben.
            decimal ende = cent / 100m;
            decimal unten = Math.Floor(ergebnis - ende) + ende;
            decimal oben = unten + 1;
            if (unten == ergebnis || runden == "abrunden") return unten;
            if (runden == "aufrunden") return oben;
            return ergebnis - unten < oben - ergebnis ? unten : oben;
        }
    }
}
