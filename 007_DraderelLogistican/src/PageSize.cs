namespace Draderel.Logistican
{

    /// <summary>
    /// Die Page-Größe des Labels
    /// </summary>
    public enum PageSize
    {
        /// <summary>
        /// DIN A4
        /// </summary>
        A4,

        /// <summary>
        /// DIN A5
        /// </summary>
        A5,

        /// <summary>
        /// DIN A6
        /// </summary>
        A6
    }

}
