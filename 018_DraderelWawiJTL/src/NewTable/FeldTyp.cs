namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Field types of a Wawi attribute (tAttribut.kFeldTyp). 4 is the checkbox whose value is
    /// WertInt 1 or 0, as TArtikelAttribut reads it.
    /// </summary>
    public enum FeldTyp
    {
        FT_NUMMER = 1,
        FT_DECIMAL = 2,
        FT_TEXT = 3,
        FT_BOOL = 4,
        FT_DATUM = 5,
        FT_AUSWAHL = 6,
        FT_MEHRFACHAUSWAHL = 7,
        FT_WAEHRUNG = 8,
        FT_SONDERPREIS = 9,
        FT_SELECTEDMANUFACTURER = 10,
        FT_NUMMERNKREIS = 11,
        FT_NUMMERNKREIS_OHNE_MEHRSPRACHIGKEIT = 12
    }
}
