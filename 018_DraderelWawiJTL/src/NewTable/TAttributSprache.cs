/*
 * Maps the attribute-language table onto typed properties and writes a text for one attribute in
 * one language. Each row holds a display name and a value list for that attribute and language.
 * The Columns ordinal is the index used by every accessor and by RegisterColumns, which ties each
 * index to a database column name. InsertOrUpdateArtikelAttributText looks up the row by attribute
 * and language. It then either changes the found row or inserts a new one.
 */
using Draderel.Common.Database;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;
using System;
using System.Data;
using System.Linq;
using Draderel.Common.Database.Unicorn;
using System.Security.Cryptography;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TAttributSprache : WawiTable
    {
        public enum Columns
        {
            Attribut,
            Sprache,
            Name,
            WertListe,
        }

        public TAttributSprache()
            : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tAttributSprache";
            }
        }

        /// <summary>
        /// Columns has no ID member, so a row is identified only by the Attribut and Sprache pair.
        /// </summary>
        public override bool HasId
        {
            get
            {
                return false;
            }
        }

        public int Attribut
        {
            get
            {
                return GetInt32((int)Columns.Attribut);
            }
            set
            {
                this[(int)Columns.Attribut] = value;
            }
        }

        public int Sprache
        {
            get
            {
                return GetInt32((int)Columns.Sprache);
            }
            set
            {
                this[(int)Columns.Sprache] = value;
            }
        }

        public string Name
        {
            get
            {
                return (string)this[(int)Columns.Name];
            }
            set
            {
                this[(int)Columns.Name] = value;
            }
        }

        public string WertListe
        {
            get
            {
                return (string)this[(int)Columns.WertListe];
            }
            set
            {
                this[(int)Columns.WertListe] = value;
            }
        }


        /// <summary>
        /// Indexes must equal the Columns ordinals. For example, WertListe is 3, so this[3] reads
        /// and writes cWertListe. Reordering either list would map properties to the wrong columns.
        /// </summary>
        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kAttribut");
            base.RegisterColumn(1, "kSprache");
            base.RegisterColumn(2, "cName");
            base.RegisterColumn(3, "cWertListe");
        }



        /// <summary>
        /// Any exception, including a failed lookup, is logged as a warning and not rethrown, so
        /// the caller cannot tell whether the text was stored.
        /// </summary>
        public static void InsertOrUpdateArtikelAttributText(DatabaseConnector wawi, TAttribut tAttribut, int spracheUsedId, string text, bool allowUpdate = false)
        {
            try
            {
                TAttributSprache attrSprache = wawi.Select<TAttributSprache>()
                    .Where(TAttributSprache.Columns.Attribut, tAttribut.Id)
                    .Where(TAttributSprache.Columns.Sprache, spracheUsedId)
                    .ExecuteFirst();

                // The found row is changed in memory. It is written back only when allowUpdate is
                // true; otherwise the stored text stays as it was.
                if (attrSprache != null)
                {
                    // update tAttributSprache
                    attrSprache.Sprache = spracheUsedId;
                    attrSprache.Name = text;
                    // WertListe is set to null here and in the insert branch, so writing a text
                    // always clears the value list on the row being written.
                    attrSprache.WertListe = null;

                    if (allowUpdate)
                    {
                        wawi.Update(attrSprache).Execute();
                    }
                }
                else
                {
                    // insert new tAttributSprache
                    attrSprache = new TAttributSprache()
                    {
                        Attribut = Convert.ToInt32(tAttribut.Id),
                        Sprache = spracheUsedId,
                        Name = text,
                        WertListe = null
                    };

                    // This branch runs only when no row matched the attribute and language pair,
                    // so each pair gets at most one row from this method.
                    wawi.Insert(attrSprache);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }
    }
}
