/*
 * Maps rows of tQueue, a list of pending entries per shop with a table name, a value key, an
 * action code, two option keys and a processing flag. The table has no ID column. The static
 * helpers work on one shop at a time: they delete entries of an article or category, collect
 * queued deletions of articles and categories into dictionaries keyed by new Artikel or Kategorie
 * objects, and remove entries whose names begin with zero-width space characters (U+200B). Each
 * database call runs inside its own ExceptionUtils.DoCatched delegate or try block.
 */
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Wawi.JTL.Table;
using System;
using System.Collections.Generic;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TQueue : WawiTable
    {
        public TQueue() : base(typeof(Columns))
        { }

        public override string TableName
        {
            get { return "tQueue"; }
        }

        /// <summary>
        /// No key column is registered; slot 0 is kShop, so rows are addressed only through their
        /// column values.
        /// </summary>
        public override bool HasId
        {
            get { return false; }
        }

        public int Shop
        {
            get { return GetInt32((int)Columns.Shop); }
            set { this[(int)Columns.Shop] = value; }
        }

        public int Plattform
        {
            get { return GetInt32((int)Columns.Plattform); }
            set { this[(int)Columns.Plattform] = value; }
        }

        public string Name
        {
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
        }

        public int Wert
        {
            get { return GetInt32((int)Columns.Wert); }
            set { this[(int)Columns.Wert] = value; }
        }

        public int Action
        {
            get { return GetInt32((int)Columns.Action); }
            set { this[(int)Columns.Action] = value; }
        }

        public int Option1
        {
            get { return GetInt32((int)Columns.Option1); }
            set { this[(int)Columns.Option1] = value; }
        }

        public int Option2
        {
            get { return GetInt32((int)Columns.Option2); }
            set { this[(int)Columns.Option2] = value; }
        }

        /// <summary>
        /// The processing flag is read as a byte via GetByte rather than as a bool.
        /// </summary>
        public byte InBearbeitung
        {
            get { return GetByte((int)Columns.InBearbeitung); }
            set { this[(int)Columns.InBearbeitung] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.Shop, "kShop");
            RegisterColumn((int)Columns.Plattform, "kPlattform");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Wert, "kWert");
            RegisterColumn((int)Columns.Action, "nAction");
            RegisterColumn((int)Columns.Option1, "kOption1");
            RegisterColumn((int)Columns.Option2, "kOption2");
            RegisterColumn((int)Columns.InBearbeitung, "nInBearbeitung");
        }

        /// <summary>
        /// Removes the queue rows of the shop whose Name is "tArtikel"; category and other entries
        /// are kept.
        /// </summary>
        public static void DeleteAllArtikel(DatabaseConnector wawi, TShop tShop)
        {
            ExceptionUtils.DoCatched(delegate()
            {
                // The delete helpers filter by tShop.Id, while the read helpers below filter by
                // wawiShop.WawiId.
                wawi.Delete<TQueue>()
                    .Where(Columns.Shop, tShop.Id)
                    .Where(Columns.Name, "tArtikel")
                    .Execute();
            });
        }

        /// <summary>
        /// Runs three separate deletes with no Name filter. Any row of the shop whose kWert,
        /// kOption1 or kOption2 equals the article's WawiId goes, whatever table name it carries.
        /// For WawiId 42, rows with kWert 42, kOption1 42 or kOption2 42 are all removed.
        /// </summary>
        public static void DeleteArtikel(DatabaseConnector wawi, TShop tShop, Artikel artikel)
        {
            ExceptionUtils.DoCatched(delegate()
            {
                wawi.Delete<TQueue>()
                    .Where(Columns.Shop, tShop.Id)
                    .Where(Columns.Wert, artikel.WawiId)
                    .Execute();
            });
            ExceptionUtils.DoCatched(delegate()
            {
                wawi.Delete<TQueue>()
                    .Where(Columns.Shop, tShop.Id)
                    .Where(Columns.Option1, artikel.WawiId)
                    .Execute();
            });
            ExceptionUtils.DoCatched(delegate()
            {
                wawi.Delete<TQueue>()
                    .Where(Columns.Shop, tShop.Id)
                    .Where(Columns.Option2, artikel.WawiId)
                    .Execute();
            });
        }

        /// <summary>
        /// Like DeleteAllArtikel this only touches rows of one Name, here "tkategorie".
        /// </summary>
        public static void DeleteAllKategorie(DatabaseConnector wawi, TShop tShop)
        {
            ExceptionUtils.DoCatched(delegate()
            {
                wawi.Delete<TQueue>()
                    .Where(Columns.Shop, tShop.Id)
                    .Where(Columns.Name, "tkategorie")
                    .Execute();
            });
        }

        /// <summary>
        /// Unlike DeleteArtikel, this checks only kWert, and only on rows named "tkategorie".
        /// </summary>
        public static void DeleteKategorie(DatabaseConnector wawi, TShop tShop, Kategorie kategorie)
        {
            ExceptionUtils.DoCatched(delegate()
            {
                wawi.Delete<TQueue>()
                    .Where(Columns.Shop, tShop.Id)
                    .Where(Columns.Name, "tkategorie")
                    .Where(Columns.Wert, kategorie.WawiId)
                    .Execute();
            });
        }

        /// <summary>
        /// Collects queue rows of the shop named "tArtikel" whose action is ActionValue.Delete.
        /// Each row becomes one dictionary entry with value ActionValue.Mod. The result is never
        /// null: after a failed query it is empty, or partly filled if the failure came later.
        /// </summary>
        public static Dictionary<Artikel, ActionValue> GetArtikelDeletions(DatabaseConnector wawi, WawiShop wawiShop)
        {
            Dictionary<Artikel, ActionValue> result = new Dictionary<Artikel, ActionValue>();
            try
            {
                List<TQueue> queue = wawi.Select<TQueue>()
                    .Where(Columns.Shop, wawiShop.WawiId)
                    .Where(Columns.Name, "tArtikel")
                    .Where(Columns.Action, (int)ActionValue.Delete)
                    .Execute();
                
                if (queue != null)
                {
                    foreach (TQueue tQueue in queue)
                    {
                        TArtikel parent = null;
                        ExceptionUtils.DoCatched(delegate()
                        {
                            // A row is found only when the article with id Wert has VaterArtikel >
                            // 0. An article without a parent leaves parent null and takes the else
                            // branch.
                            parent = wawi.Select<TArtikel>()
                                .Where(TArtikel.Columns.ID, tQueue.Wert)
                                .Where(TArtikel.Columns.VaterArtikel, ">", 0)
                                .ExecuteFirst();
                        });
                        if (parent != null)
                        {
                            ExceptionUtils.DoCatched(delegate()
                            {
                                // For example, if Wert is 42 and article 42 has VaterArtikel 7,
                                // the key is Artikel 42 with Parent Artikel 7. Dictionary.Add
                                // throws if an equal key is already present; the Add runs inside
                                // DoCatched.
                                result.Add(new Artikel() { WawiId = tQueue.Wert,
                                    Parent = new Artikel() { WawiId = parent.VaterArtikel } }, ActionValue.Mod);
                            });
                        }
                        else
                        {
                            ExceptionUtils.DoCatched(delegate()
                            {
                                result.Add(new Artikel() { WawiId = tQueue.Wert }, ActionValue.Mod);
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures of the queue select are logged as a warning, and the dictionary
                // gathered so far is returned.
                Log.Warning(ex);
            }
            return result;
        }

        /// <summary>
        /// Same flow as GetArtikelDeletions for rows named "tkategorie", but without a parent
        /// lookup: each key is just a Kategorie with WawiId = Wert.
        /// </summary>
        public static Dictionary<Kategorie, ActionValue> GetKategorieDeletions(DatabaseConnector wawi, WawiShop wawiShop)
        {
            Dictionary<Kategorie, ActionValue> result = new Dictionary<Kategorie, ActionValue>();
            try
            {
                List<TQueue> queue = wawi.Select<TQueue>()
                    .Where(Columns.Shop, wawiShop.WawiId)
                    .Where(Columns.Name, "tkategorie")
                    .Where(Columns.Action, (int)ActionValue.Delete)
                    .Execute();

                if (queue != null)
                {
                    foreach (TQueue tQueue in queue)
                    {
                        ExceptionUtils.DoCatched(delegate()
                        {
                            result.Add(new Kategorie() { WawiId = tQueue.Wert }, ActionValue.Mod);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return result;
        }

        /// <summary>
        /// Six independent deletes for the shop. They match only names that carry one or two
        /// leading U+200B characters, so plain rows such as "tkategorie" are left alone. Each
        /// delete sits in its own DoCatched delegate.
        /// </summary>
        public static void ClearUnusedQueueEntries(DatabaseConnector wawi, WawiShop wawiShop)
        {
            ExceptionUtils.DoCatched(delegate()
            {
                wawi.Delete<TQueue>()
                    .Where(Columns.Shop, wawiShop.WawiId)
                    .Where(Columns.Name, "\u200Btkategorie")
                    .Execute();
            });
            ExceptionUtils.DoCatched(delegate()
            {
                wawi.Delete<TQueue>()
                    .Where(Columns.Shop, wawiShop.WawiId)
                    .Where(Columns.Name, "\u200B\u200BtArtikelbildPlattform")
                    .Execute();
            });
            ExceptionUtils.DoCatched(delegate()
            {
                wawi.Delete<TQueue>()
                    .Where(Columns.Shop, wawiShop.WawiId)
                    .Where(Columns.Name, "\u200B\u200BtMerkmal")
                    .Execute();
            });
            ExceptionUtils.DoCatched(delegate()
            {
                wawi.Delete<TQueue>()
                    .Where(Columns.Shop, wawiShop.WawiId)
                    .Where(Columns.Name, "\u200B\u200BtMerkmalwertBildPlattform")
                    .Execute();
            });
            ExceptionUtils.DoCatched(delegate()
            {
                wawi.Delete<TQueue>()
                    .Where(Columns.Shop, wawiShop.WawiId)
                    .Where(Columns.Name, "\u200B\u200BtEigenschaftWertPict")
                    .Execute();
            });
            ExceptionUtils.DoCatched(delegate()
            {
                wawi.Delete<TQueue>()
                    .Where(Columns.Shop, wawiShop.WawiId)
                    .Where(Columns.Name, "\u200B\u200BtXSell")
                    .Execute();
            });
        }

        /// <summary>
        /// Plattform = 1 is written out but equals the implicit value. The members match the
        /// RegisterColumn order, with InBearbeitung = 7.
        /// </summary>
        public enum Columns
        {
            Shop = 0,
            Plattform = 1,
            Name,
            Wert,
            Action,
            Option1,
            Option2,
            InBearbeitung
        }
    }
}
