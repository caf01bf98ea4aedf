/*
 * Stores the localized display text of a property value for each language in
 * tEigenschaftWertSprache. InsertOrUpdateEigenschaftWert resolves the language against the
 * database and looks up the row for the value id and that language's WawiId. It then either
 * updates that row's name, only when allowed, or inserts a new row. TEigenschaftwert.Convert reads
 * this same table to fill Eigenschaftswert.Wert.
 */
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Log = Draderel.Common.Logging.Log;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TEigenschaftWertSprache : WawiTable
    {
        public TEigenschaftWertSprache() : base(typeof(Columns))
        {
            
        }
        
        public override string TableName
        {
            get { return "tEigenschaftWertSprache"; }
        }

        /// <summary>
        /// Rows have no id of their own; the EigenschaftWert and Sprache columns together select
        /// the row.
        /// </summary>
        public override bool HasId => false;

        public int EigenschaftWert
        {
            get { return GetInt32((int) Columns.EigenschaftWert); }
            set { this[(int) Columns.EigenschaftWert] = value; }
        }
        
        public int Sprache
        {
            get { return GetInt32((int) Columns.Sprache); }
            set { this[(int) Columns.Sprache] = value; }
        }
        
        public string Name
        {
            get { return (string) this[(int) Columns.Name]; }
            set { this[(int) Columns.Name] = value; }
        }

        /// <summary>
        /// These indexes are shared by the property accessors and RegisterColumns; reordering one
        /// without the other maps values to the wrong column.
        /// </summary>
        public enum Columns
        {
            EigenschaftWert = 0,
            Sprache = 1,
            Name = 2
        }

        protected override void RegisterColumns()
        {
            RegisterColumn(0, "kEigenschaftWert");
            RegisterColumn(1, "kSprache");
            RegisterColumn(2, "cName");
        }
        
        public static void InsertOrUpdateEigenschaftWert(DatabaseConnector wawi, int tEigenschaftWertId, Sprache sprache, string text, bool allowUpdate = false)
        {
            try
            {
                // After this call sprache holds the database's own entry for the language, and its
                // WawiId is the key stored in kSprache.
                sprache = TSpracheUsed.FindByIso(wawi, sprache);

                var eigenschaftSprache = wawi.Select<TEigenschaftWertSprache>()
                    .Where(Columns.EigenschaftWert, tEigenschaftWertId)
                    .Where(Columns.Sprache, sprache.WawiId)
                    .ExecuteFirst();

                if (eigenschaftSprache != null)
                {
                    eigenschaftSprache.Name = text;

                    // Without allowUpdate an existing row keeps its stored name; the assignment
                    // above only changes the in-memory copy.
                    if (allowUpdate)
                        wawi.Update(eigenschaftSprache).Execute();
                }
                else
                {
                    eigenschaftSprache = new TEigenschaftWertSprache
                    {
                        EigenschaftWert = tEigenschaftWertId, 
                        Sprache = System.Convert.ToInt32(sprache.WawiId),
                        Name = text
                    };

                    wawi.Insert(eigenschaftSprache);
                }
            }
            catch (System.Exception e)
            {
                // Errors are logged as warnings and not rethrown, so a failed insert or update is
                // silent to the caller.
                Log.Warning(e);
            }
        }
    }
}
