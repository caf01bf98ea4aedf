/*
 * Reads stock quantities from vLagerbestandProLager, with one row per article and warehouse.
 * GetLagerbestand looks up a single article and warehouse pair. GetLagerbestandByLand groups
 * warehouses by country through TWarenLager, calls GetLagerbestand once per warehouse and sums the
 * results. The column properties are private, and only Bestand is read, inside GetLagerbestand.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Logging;

namespace Draderel.Wawi.JTL.NewTable
{
    public class VLagerbestandProLager : WawiTable
    {
        public VLagerbestandProLager() : base(typeof(Columns))
        {
        }

        public override string TableName => "vLagerbestandProLager";

        private long Artikel
        {
            get => GetInt64((int)Columns.Artikel);
            set => this[(int)Columns.Artikel] = value;
        }

        private decimal Bestand
        {
            get => GetDecimal((int)Columns.Bestand);
            set => this[(int)Columns.Bestand] = value;
        }

        private long Warenlager
        {
            get => GetInt64((int)Columns.Warenlager);
            set => this[(int)Columns.Warenlager] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.Artikel, "kArtikel");
            RegisterColumn((int)Columns.Bestand, "fBestand");
            RegisterColumn((int)Columns.Warenlager, "kWarenlager");
        }

        /// <summary>
        /// Takes the first row matching the article's WawiId and the warehouse key. When no row
        /// matches, the result is zero rather than null.
        /// </summary>
        public static decimal GetLagerbestand([NotNull]DatabaseConnector wawi, [NotNull]Artikel artikel, long warenlager)
        {
            var bestand = wawi.Select<VLagerbestandProLager>()
                .Where(Columns.Artikel, artikel.WawiId)
                .Where(Columns.Warenlager, warenlager)
                .ExecuteFirst();

            return bestand?.Bestand ?? decimal.Zero;
        }

        public static Dictionary<Land, decimal> GetLagerbestandByLand([NotNull]DatabaseConnector wawi, [NotNull]Artikel artikel)
        {
            var lagerbestand = new Dictionary<Land, decimal>();

            // Any exception ends the loop and is only logged. Callers then get the countries
            // finished before the failure, possibly an empty dictionary.
            try
            {
                foreach (var land in TWarenLager.GetWarenLagerByLand(wawi))
                {
                    var countryKey = land.Key;
                    var bestand = decimal.Zero;

                    foreach (var warenLager in land.Value)
                    {
                        // Runs one query per warehouse. For example, warehouses holding 3 and 5
                        // units in one country give that country 8.
                        bestand += GetLagerbestand(wawi, artikel, warenLager.WawiId);
                    }

                    lagerbestand[countryKey] = bestand;
                }
            }
            catch (System.Exception ex)
            {
                Log.Warning(ex);
            }

            return lagerbestand;
        }

        public enum Columns
        {
            Artikel,
            Bestand,
            Warenlager,
        }
    }
}
