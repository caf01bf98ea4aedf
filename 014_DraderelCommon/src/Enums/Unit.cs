/*
 * Thirty measurement units by position: metric volume, mass, length, area and cubic units, then
 * Stück (20) and imperial and other units. MilliMeter (7) and Millimeter_einfach (29) are distinct
 * members, so code treating them alike must test both.
 */
namespace Draderel.Common.Enums
{
    public enum Unit
    {
        Milliliter,
        ZentiLiter,
        DeziLiter,
        Liter,
        MilliGramm,
        Gramm,
        KiloGramm,
        MilliMeter,
        ZentiMeter,
        Dezimeter,
        Meter,
        KiloMeter,
        QuadratMilliMeter,
        QuadratZentiMeter,
        QuadratDeziMeter,
        QuadratMeter,
        KubikMilliMeter,
        KubikZentiMeter,
        KubikDeziMeter,
        KubikMeter,
        Stück,
        Yard,
        Oz,
        Lbs,
        Floz,
        Gal,
        Zoll,
        Pfund,
        Tonne,
        Millimeter_einfach,
    }

}
