namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Represents an enum type defined in the JTL database
    /// </summary>
    public enum AdresseTyp
    {
        /// <summary>
        /// Values are stored in the database, so they must not be renumbered.
        /// </summary>
        Lieferadresse = 0,
        Rechnungsadresse = 1,
        SonstigeAdresse = 2
    }

    /// <summary>
    /// Represents an enum type defined in the JTL database
    /// </summary>
    public enum ArtikelAttributType
    {
        Titel = 0,
        Wert = 1,
        WAWIFIELD1 = Titel,
        WAWIATTRIBUTE = Wert
    }

    /// <summary>
    /// Represents an enum type defined in the JTL database
    /// </summary>
    public enum ArtikelBeschreibungType
    {
        /// <summary>
        /// Starts at 1, not 0; casting a stored 0 gives no named member.
        /// </summary>
        Name = 1,
        Beschreibung = 2,
        KurzBeschreibung = 3,
        NAME = Name,
        BESCREIBUNG = Beschreibung,
        KURZBESCHREIBUNG = KurzBeschreibung
    }

    /// <summary>
    /// Represents an enum type defined in the JTL database
    /// </summary>
    public enum BestellungDokumentTyp
    {
        /// <summary>
        /// Starts at 1; the number is what the database holds.
        /// </summary>
        Lieferschein = 1,
        Rechnung = 2
    }

    /// <summary>
    /// Represents an enum type defined in the JTL database
    /// </summary>
    public enum UStFrei
    {
        /// <summary>
        /// The gaps between values come from the database and must be kept as they are.
        /// </summary>
        NichtUstFrei = 0,

        /// <summary>
        /// Innengemeinschaftliche Lieferung
        /// </summary>
        Igl = 10,

        ReverseCharge = 15,

        /// <summary>
        /// Ausserhalb EU Lieferung
        /// </summary>
        AusserhalbEu = 20,
    }
}
