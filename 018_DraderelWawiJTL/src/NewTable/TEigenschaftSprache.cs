/*
 * Stores the localized name of a property for each language in tEigenschaftSprache and writes it
 * through InsertOrUpdateEigenschaftTitel. The method first maps the caller's language to the entry
 * the Wawi database knows. It then looks for the row keyed by property id and that language's
 * WawiId, and inserts a new row if none is found.
 */
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Log = Draderel.Common.Logging.Log;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TEigenschaftSprache : WawiTable
    {
        public TEigenschaftSprache() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tEigenschaftSprache"; }
        }

        /// <summary>
        /// No id column is registered; a row is identified by the Eigenschaft and Sprache pair,
        /// which is how the lookup below finds it.
        /// </summary>
        public override bool HasId => false;

        public int Eigenschaft
        {
            get { return GetInt32((int) Columns.Eigenschaft); }
            set { this[(int) Columns.Eigenschaft] = value; }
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
        /// The numeric values are the slot indexes the properties read and write, and they must
        /// match the indexes passed to RegisterColumn.
        /// </summary>
        public enum Columns
        {
            Eigenschaft = 0,
            Sprache = 1,
            Name = 2
        }

        protected override void RegisterColumns()
        {
            RegisterColumn(0, "kEigenschaft");
            RegisterColumn(1, "kSprache");
            RegisterColumn(2, "cName");
        }

        public static void InsertOrUpdateEigenschaftTitel(DatabaseConnector wawi, int tEigenschaftId, Sprache sprache, string text, bool allowUpdate = false)
        {
            try
            {
                // The result replaces the caller's object, so the WawiId used below comes from the
                // database's language entry; if the lookup returns null, the next line throws and
                // the catch below logs it.
                sprache = TSpracheUsed.FindByIso(wawi, sprache);

                var eigenschaftSprache = wawi.Select<TEigenschaftSprache>()
                    .Where(Columns.Eigenschaft, tEigenschaftId)
                    .Where(Columns.Sprache, sprache.WawiId)
                    .ExecuteFirst();

                if (eigenschaftSprache != null)
                {
                    // The new text is only persisted when allowUpdate is true; otherwise the
                    // stored name stays as it was and only this in-memory copy changes.
                    eigenschaftSprache.Name = text;

                    if (allowUpdate)
                        wawi.Update(eigenschaftSprache).Execute();
                }
                else
                {
                    eigenschaftSprache = new TEigenschaftSprache
                    {
                        Eigenschaft = tEigenschaftId,
                        Sprache = System.Convert.ToInt32(sprache.WawiId),
                        Name = text
                    };

                    wawi.Insert(eigenschaftSprache);
                }
            }
            catch (System.Exception e)
            {
                // Any failure, including one from the insert, is logged as a warning and
                // swallowed, so callers get no sign that nothing was written.
                Log.Warning(e);
            }
        }
    }
}
