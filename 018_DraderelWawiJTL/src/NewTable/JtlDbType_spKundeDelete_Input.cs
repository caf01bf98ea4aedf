/*
 * Wraps one customer key, taken from a TKunde's Id and cast to int, as the single column of the
 * TYPE_spkundeDelete type.
 */
using static Draderel.Common.Database.CustomTypeGeneration;

namespace Draderel.Wawi.JTL.NewTable
{
    [SqlType("TYPE_spkundeDelete", "Daten")]
    public class JtlDbType_spKundeDelete_Input
    {
        #region Konstruktoren
        public JtlDbType_spKundeDelete_Input(TKunde tKunde)
        {
            kKunde = (int)tKunde.Id;                               
        }
        #endregion

        #region Getter/Setter für Eigenschaften
        public int kKunde { get; set; }     
        #endregion
    }
}
