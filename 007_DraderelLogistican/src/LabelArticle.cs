using Draderel.Common;

namespace Draderel.Logistican
{
    /// <summary>
    /// One article of the delivery note and how many of it go into this parcel.
    /// </summary>
    public class LabelArticle
    {
        public Artikel Artikel { get; set; }
        public long LieferscheinPos { get; set; }
        public int MaxPossibleAmount { get; set; }
        public int AmountInParcel { get; set; }
    }
}
