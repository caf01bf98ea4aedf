/*
 * Reads stock amounts from the vLagerbestandProLager view and sums them per country.
 * GetLagerbestand returns the fBestand of the first row matching an article and a warehouse, or 0
 * when none exists. GetLagerbestandByLand takes the warehouses grouped by country from
 * TWarenLager.GetWarenLagerByLand and adds up GetLagerbestand for each one, running one query per
 * warehouse.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public class VLagerbestandProLager : WawiTable
    {
        public VLagerbestandProLager()
         : base(typeof (Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "vLagerbestandProLager";
            }
        }

        /// <summary>
        /// The column properties are private, so callers reach the data only through the static
        /// methods.
        /// </summary>
        private long Artikel
        {
            get
            {
                return this.GetInt64(0);
            }
            set
            {
                this[0] = value;
            }
        }

        private decimal Bestand
        {
            get
            {
                return this.GetDecimal(1);
            }
            set
            {
                this[1] = value;
            }
        }

        private long Warenlager
        {
            get
            {
                return this.GetInt64(2);
            }
            set
            {
                this[2] = value;
            }
        }

        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kArtikel");
            base.RegisterColumn(1, "fBestand");
            base.RegisterColumn(2, "kWarenlager");
        }

        /// <summary>
        /// A missing row counts as a stock of 0, which lets the per-country sum add warehouses
        /// without rows.
        /// </summary>
        public static decimal GetLagerbestand(DatabaseConnector wawi, Artikel artikel, long warenlager)
        {
            var vlager = wawi
                .Select<VLagerbestandProLager>()
                .Where(Columns.Artikel, artikel.WawiId)
                .Where(Columns.Warenlager, warenlager)
                .ExecuteFirst();

            if (vlager == null)
            {
                return 0;
            }

            return vlager.Bestand;
        }

        /// <summary>
        /// Any exception is logged as a warning, and the dictionary built so far is returned
        /// instead of throwing. Example: a country whose warehouses hold 3 and 2.5 maps to 5.5, and
        /// one whose warehouses have no rows maps to 0.
        /// </summary>
        public static Dictionary<Land, decimal> GetLagerbestandByLand(DatabaseConnector wawi, Artikel artikel)
        {
            Dictionary<Land, decimal> dictionary = new Dictionary<Land, decimal>();
            try
            {
                foreach (KeyValuePair<Land, List<WarenLager>> keyValuePair in TWarenLager.GetWarenLagerByLand(wawi))
                {
                    Land key = keyValuePair.Key;
                    decimal lagerbestand = 0m;
                    foreach (WarenLager current in keyValuePair.Value)
                    {
                        lagerbestand += VLagerbestandProLager.GetLagerbestand(wawi, artikel, current.WawiId);
                    }
                    // A country is stored only after all its warehouses are summed, so a failure
                    // partway leaves that country out.
                    dictionary[key] = lagerbestand;
                }
            }
            catch (Exception ex)
            {
                Draderel.Common.Logging.Log.Warning(ex);
            }
            return dictionary;
        }

        public enum Columns
        {
            Artikel,
            Bestand,
            Warenlager
        }
    }
}
