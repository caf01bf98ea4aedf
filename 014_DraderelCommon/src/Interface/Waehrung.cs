/*
 * Lists thirty-six currencies by name, EURO first at 0 and Unbekannt last at 35. Because EURO is
 * the default value, an unset Waehrung reads as EURO rather than Unbekannt; inserting a currency
 * before Unbekannt moves it off 35.
 */
namespace Draderel.Common.Interface
{
    public enum Waehrung
    {
        EURO,
        USDOLLAR,
        POUND,
        SWISSFRANC,
        WIREURO,
        WIRFRANC,
        DANISHKRONE,
        WON,
        MEXPESO,
        NORWEGIANKRONE,
        ZLOTY,
        ROMANIANLEU,
        RUSSIANROUBLE,
        LIRA,
        FORINT,
        YEN,
        YUAN,
        SWEDISHKRONA,
        LEV,
        CZECHKORUNA,
        LITAS,
        CROATIANKUNA,
        AUSTRALIANDOLLAR,
        BRASILIANREAL,
        CANADIANDOLLAR,
        HONGKONGDOLLAR,
        INDONESIANRUPIAH,
        SHEKEL,
        INDIANRUPEE,
        MALAYSIANRINGGIT,
        NEWZEALANDDOLLAR,
        PHILLIPINEPESO,
        SINGAPOREDOLLAR,
        BAHT,
        RAND,
        Unbekannt,
    }
}
