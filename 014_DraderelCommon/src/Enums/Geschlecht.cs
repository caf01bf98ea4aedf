namespace Draderel.Common.Enums
{
    /// <summary>
    /// Neutral is 0 and therefore the default.
    /// </summary>
    public enum Geschlecht
    {
        Neutral,
        Männlich,
        Weiblich,
        Keine = Neutral,
        Unbekannt = Neutral,
        unbekannt = Neutral,
        Mann = Männlich,
        Herr = Männlich,
        männlich = Männlich,
        Frau = Weiblich,
        weiblich = Weiblich,
    }
}
