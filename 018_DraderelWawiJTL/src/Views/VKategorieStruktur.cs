/*
 * Reads category rows from the draderel_vKategorieStruktur view, with parent, sort order, name,
 * level and active flag. ToTKategorie copies a row into a NewTable.TKategorie. SearchKategorie
 * finds the ids of categories whose name contains a search text.
 */
using System.Collections.Generic;
using Draderel.Common.Database;
using Draderel.Wawi.JTL.Table;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Views
{
    public class VKategorieStruktur : WawiTable
    {
        public VKategorieStruktur() : base(typeof(Columns))
        {
        }

        public enum Columns
        {
            ID,
            OberKategorie,
            UnicornSort,
            Name,
            Ebene,
            Aktiv,
        }

        public override string TableName => "draderel_vKategorieStruktur";

        public int OberKategorie
        {
            get { return GetInt32((int) Columns.OberKategorie); }
            set { this[(int) Columns.OberKategorie] = value; }
        }

        public int UnicornSort
        {
            get { return GetInt32((int) Columns.UnicornSort); }
            set { this[(int) Columns.UnicornSort] = value; }
        }

        public string Name
        {
            get { return (string)this[(int) Columns.Name]; }
            set { this[(int) Columns.Name] = value; }
        }

        public int Ebene
        {
            get { return GetInt32((int) Columns.Ebene); }
            set { this[(int) Columns.Ebene] = value; }
        }

        public string Aktiv
        {
            get { return (string)this[(int) Columns.Aktiv]; }
            set { this[(int) Columns.Aktiv] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kKategorie");
            RegisterColumn((int) Columns.OberKategorie, "kOberKategorie");
            RegisterColumn((int) Columns.UnicornSort, "kUnicornSort");
            RegisterColumn((int) Columns.Name, "cName");
            RegisterColumn((int) Columns.Ebene, "kEbene");
            RegisterColumn((int) Columns.Aktiv, "cAktiv");
        }

        /// <summary>
        /// Copies Id, Aktiv, OberKategorie, UnicornSort and TimeStamp; Name and Ebene are not
        /// carried over.
        /// </summary>
        public NewTable.TKategorie ToTKategorie()
        {
            return new NewTable.TKategorie
            {
                Id = Id,
                Aktiv = Aktiv,
                OberKategorie = OberKategorie,
                UnicornSort = UnicornSort,
                TimeStamp = TimeStamp
            };
        }

        /// <summary>
        /// Returns distinct category ids whose name contains needle. On any error, including a null
        /// needle, it returns the ids gathered so far, which may be none.
        /// </summary>
        public static List<long> SearchKategorie(DatabaseConnector wawi, string needle)
        {
            List<long> list = new List<long>();

            try
            {
                // Percent and underscore are LIKE wildcards, so they are removed before the text
                // is wrapped in percent signs; "50%_off" is searched as "%50off%".
                needle = needle.Replace("%", "").Replace("_", "");

                // A needle left empty after stripping, such as "%", returns no ids rather than
                // matching every row.
                if (!needle.HasContent(false))
                {
                    return list;
                }

                List<VKategorieStruktur> resultArtNr = wawi.Select<VKategorieStruktur>()
                    .Where(Columns.Name, "LIKE", $"%{needle}%")
                    .Execute();

                if (resultArtNr == null)
                {
                    return list;
                }

                foreach (VKategorieStruktur vKategorieStruktur in resultArtNr)
                {
                    try
                    {
                        // Several rows may share an id, so Contains keeps the list free of
                        // duplicates; the ids stay in query-result order.
                        if (!list.Contains(vKategorieStruktur.Id))
                        {
                            list.Add(vKategorieStruktur.Id);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
            return list;
        }
    }
}
