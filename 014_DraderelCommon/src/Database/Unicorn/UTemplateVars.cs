/*
 * Maps the tTemplateVars table, which holds per-shop template variables as a name and a value, to
 * TemplateVar exchange objects and back. Each static helper takes a DatabaseConnector and a UShop.
 * Find and Load query rows by shop id and copy Id, Variable and Wert into new TemplateVar objects.
 * Create adds a row only when the wrapped name is absent for that shop, while the Save overloads
 * and Delete write or remove rows. Each instance is one row whose values sit in the base indexer,
 * keyed by Columns ordinals that RegisterColumns ties to database column names.
 */
using System.Collections.Generic;
using Draderel.Common.Exchange;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn
{
    public sealed class UTemplateVars : UnicornTable
    {
        public static TemplateVar Find(DatabaseConnector unicorn, UShop shop, string like)
        {
            // Stays null when no row matches, so callers must handle a null result.
            TemplateVar templateVar = null;

            // The pattern goes to LIKE unchanged, so callers supply any wildcards; with several
            // matches only the first returned row is used.
            var templateVarRow = unicorn.Select<UTemplateVars>().Where(Columns.ShopId, shop.Id).Where(Columns.Variable, "LIKE", like).ExecuteFirst();
            if (templateVarRow != null)
            {
                templateVar = new TemplateVar()
                {
                    Id = (int)templateVarRow.Id,
                    Variable = templateVarRow.Variable,
                    Wert = templateVarRow.Wert,
                };
            }

            return templateVar;
        }

        public static bool Create(DatabaseConnector unicorn, UShop shop, string var, string val)
        {
            // Matches the name in the wrapped form "$#name#$" that a new row stores.
            var templateVarRow = unicorn.Select<UTemplateVars>().Where(Columns.ShopId, shop.Id).Where(Columns.Variable, "$#" + var + "#$").ExecuteFirst();
            // Returns true only after a new row is saved; an existing row with the same shop and
            // wrapped name is left untouched and false is returned.
            if (templateVarRow == null)
            {
                templateVarRow = new UTemplateVars()
                {
                    Variable = "$#" + var + "#$",
                    Wert = val,
                    ShopId = (int)shop.Id,
                };

                unicorn.Save(templateVarRow);

                return true;
            }

            return false;
        }

        public static List<TemplateVar> Load(DatabaseConnector unicorn, UShop shop)
        {
            // Each row of the shop becomes one TemplateVar with its Id, Variable and Wert copied.
            var templateVarList = unicorn.Select<UTemplateVars>().Where(Columns.ShopId, shop.Id).Execute().Map(uvar =>
            {
                return new TemplateVar()
                {
                    Id = (int)uvar.Id,
                    Variable = uvar.Variable,
                    Wert = uvar.Wert,
                };
            });

            return templateVarList;
        }

        public static void Save(DatabaseConnector unicorn, UShop shop, List<TemplateVar> templateVarList)
        {
            // Items are saved one at a time, in list order, through the single-item overload.
            templateVarList.ForEach(delegate (TemplateVar templateVar)
            {
                Save(unicorn, shop, templateVar);
            });
        }

        public static void Save(DatabaseConnector unicorn, UShop shop, TemplateVar templateVar)
        {
            // The row takes the caller's Id, so which record gets written depends on that Id and
            // the connector's Save; the shop id comes from the shop argument, not from the
            // TemplateVar.
            var templateVarRow = new UTemplateVars()
            {
                Id = templateVar.Id,
                ShopId = (int)shop.Id,
                Variable = templateVar.Variable,
                Wert = templateVar.Wert,
            };
            unicorn.Save(templateVarRow);
        }

        public static void Delete(DatabaseConnector unicorn, UShop shop, TemplateVar templateVar)
        {
            // The filter uses Id alone.
            unicorn.Delete<UTemplateVars>().Where(Columns.ID, templateVar.Id).Execute();
        }

        public UTemplateVars() : base(typeof(Columns)) { }

        public override string TableName => "tTemplateVars";

        protected override void RegisterColumns()
        {
            // Each enum ordinal is bound to a column name; for example Columns.Wert, ordinal 3,
            // maps to cWert.
            RegisterColumn((int)Columns.ID, "kId");
            RegisterColumn((int)Columns.ShopId, "kShopId");
            RegisterColumn((int)Columns.Variable, "cVariable");
            RegisterColumn((int)Columns.Wert, "cWert");
        }

        /// <summary>
        /// Write-only, so the shop id of a loaded row is not readable through this class.
        /// </summary>
        private int ShopId { set { base[(int)Columns.ShopId] = value; } }
        private string Variable
        {
            get
            {
                return (string)base[(int)Columns.Variable];
            }
            set
            {
                base[(int)Columns.Variable] = value;
            }
        }
        private string Wert
        {
            get
            {
                return (string)base[(int)Columns.Wert];
            }
            set
            {
                base[(int)Columns.Wert] = value;
            }
        }

        /// <summary>
        /// Member order sets the ordinals used as indexer keys, so reordering changes which column
        /// each property reads and writes.
        /// </summary>
        public enum Columns
        {
            ID, ShopId, Variable, Wert
        }
    }
}
