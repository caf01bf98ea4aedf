namespace Draderel.Common.Enums
{
    /// <summary>
    /// Aktiv 0
    /// Inaktiv 1
    /// PermanentAktiv 2
    /// PermanentInaktiv 3
    /// </summary>
    public enum AktivStates
    {
        /// <summary>
        /// The values are fixed from 0 to 3, matching the summary. Keep the numbers stable if they
        /// are stored.
        /// </summary>
        Aktiv = 0,
        Inaktiv = 1,
        PermanentAktiv = 2,
        PermanentInaktiv = 3
    }
}
