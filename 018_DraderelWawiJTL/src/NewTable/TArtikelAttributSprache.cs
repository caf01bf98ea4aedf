/*
 * Maps rows of tArtikelAttributSprache, where each row is keyed by attribute and language columns
 * and has four typed value columns, and offers a static helper that writes a text value for one
 * attribute and language. Properties read and write the base row by the ordinal of the Columns
 * enum, and RegisterColumns binds the same ordinals to the SQL column names, so the two must stay
 * in step.
 */
#region

using System;
using Draderel.Common.Database;

#endregion

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TArtikelAttributSprache : WawiTable
    {
        /// <summary>
        /// Ordinals 0 to 5 are the indexes used by every property and by RegisterColumns; adding or
        /// reordering a member needs a matching RegisterColumn call.
        /// </summary>
        public enum Columns
        {
            ArtikelAttribut,
            Sprache,
            WertVarchar,
            WertInt,
            WertDecimal,
            WertDateTime
        }

        public TArtikelAttributSprache()
            : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tArtikelAttributSprache"; }
        }

        /// <summary>
        /// There is no own id column; the helper below finds a row by the pair of attribute and
        /// language.
        /// </summary>
        public override bool HasId
        {
            get { return false; }
        }

        public int ArtikelAttribut
        {
            get { return GetInt32((int) Columns.ArtikelAttribut); }
            set { this[(int) Columns.ArtikelAttribut] = value; }
        }

        public int Sprache
        {
            get { return GetInt32((int) Columns.Sprache); }
            set { this[(int) Columns.Sprache] = value; }
        }

        public string WertVarchar
        {
            get { return (string) this[(int) Columns.WertVarchar]; }
            set { this[(int) Columns.WertVarchar] = value; }
        }

        public int WertInt
        {
            get { return GetInt32((int) Columns.WertInt); }
            set { this[(int) Columns.WertInt] = value; }
        }

        public decimal WertDecimal
        {
            get { return GetDecimal((int) Columns.WertDecimal); }
            set { this[(int) Columns.WertDecimal] = value; }
        }

        public DateTime? WertDateTime
        {
            get { return (DateTime?) this[(int) Columns.WertDateTime]; }
            set { this[(int) Columns.WertDateTime] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ArtikelAttribut, "kArtikelAttribut");
            RegisterColumn((int) Columns.Sprache, "kSprache");
            RegisterColumn((int) Columns.WertVarchar, "cWertVarchar");
            RegisterColumn((int) Columns.WertInt, "nWertInt");
            RegisterColumn((int) Columns.WertDecimal, "fWertDecimal");
            RegisterColumn((int) Columns.WertDateTime, "dWertDateTime");
        }

        /// <summary>
        /// Finds the row for the attribute and language, then stores text in the varchar slot and
        /// resets the other value slots to 0, zero or null. An existing row is only written back
        /// when allowUpdate is true; otherwise the changes stay on the loaded object and are
        /// dropped. A missing row is always inserted, with WertDateTime left unset.
        /// </summary>
        public static void InsertOrUpdateArtikelAttributText(DatabaseConnector wawi, TArtikelAttribut tArtikelAttribut,
            int spracheUsedId, string text, bool allowUpdate = false)
        {
            try
            {
                var attributSprache = wawi.Select<TArtikelAttributSprache>()
                    .Where(Columns.ArtikelAttribut, tArtikelAttribut.Id)
                    .Where(Columns.Sprache, spracheUsedId)
                    .ExecuteFirst();

                if (attributSprache != null)
                {
                    attributSprache.WertVarchar = text;
                    attributSprache.WertInt = 0;
                    attributSprache.WertDecimal = decimal.Zero;
                    attributSprache.WertDateTime = null;
                    if (allowUpdate)
                    {
                        wawi.Update(attributSprache).Execute();
                    }
                }
                else
                {
                    // Convert.ToInt32 throws when Id cannot be turned into an int; like any
                    // database error, this ends in the catch below.
                    attributSprache = new TArtikelAttributSprache
                    {
                        ArtikelAttribut = Convert.ToInt32(tArtikelAttribut.Id),
                        Sprache = spracheUsedId,
                        WertVarchar = text,
                        WertInt = 0,
                        WertDecimal = decimal.Zero
                    };
                    wawi.Insert(attributSprache);
                }
            }
            catch (Exception e)
            {
                // Failures are only logged as warnings and not rethrown, so callers cannot tell
                // whether the write happened.
                Common.Logging.Log.Warning(e);
            }
        }
    }
}
