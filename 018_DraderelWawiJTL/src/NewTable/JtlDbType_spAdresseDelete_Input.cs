using static Draderel.Common.Database.CustomTypeGeneration;

namespace Draderel.Wawi.JTL.NewTable
{
    /// <summary>
    /// Maps to the table type TYPE_spadresseDelete in schema Daten; only the address key is sent.
    /// </summary>
    [SqlType("TYPE_spadresseDelete", "Daten")]
    public class JtlDbType_spAdresseDelete_Input
    {
        public JtlDbType_spAdresseDelete_Input(TAdresse tAdresse)
        {
            kAdresse = (int)tAdresse.Id;
        }

        public int kAdresse { get; set; }
    }
}
