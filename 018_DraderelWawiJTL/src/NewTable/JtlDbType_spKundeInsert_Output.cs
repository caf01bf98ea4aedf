/*
 * Holds one row of the customer insert result. bSuccess has no setter and is true only when kKunde
 * is above zero, so a kKunde of 0 reads as failure.
 */
namespace Draderel.Wawi.JTL.NewTable
{
    using static Draderel.Common.Database.CustomTypeGeneration;

    [SqlType("TYPE_spkundeInsertOutput", "Daten")]
    public class JtlDbType_spKundeInsert_Output
    {
        #region Getter/Setter für Eigenschaften
        public int kInternalId { get; set; }
        public int kKunde { get; set; }
        public bool bSuccess
        {
            get { return kKunde > 0; }
        }
        public int? kErrorCode { get; set; }
        public string cErrorMessage { get; set; }
        #endregion
    }
}
