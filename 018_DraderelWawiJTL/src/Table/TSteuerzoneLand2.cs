/*
 * Maps tsteuerzoneland rows that pair kSteuerzone with a cISO country code, and looks up the row
 * for a given Land.
 */
using System.Linq;
using System.Linq.Expressions;

using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TSteuerzoneLand2 : WawiTable
    {
        public TSteuerzoneLand2()
         : base (typeof (Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tsteuerzoneland";
            }
        }

        public int Steuerzone
        {
            get
            {
                return GetInt32(0);
            }
            set
            {
                this[0] = value;
            }
        }

        public string Iso
        {
            get
            {
                return (string)this[1];
            }
            set
            {
                this[1] = value;
            }
        }

        protected override void RegisterColumns()
        {
            // The indexes match the Columns enum: Steuerzone is 0 and Iso is 1.
            RegisterColumn(0, "kSteuerzone");
            RegisterColumn(1, "cISO");
        }

        /// <summary>
        /// Filters cISO by land.Iso2 and returns the Id of the first matching row. When nothing
        /// matches, a new instance with Id -1 supplies the result, so an unknown country yields -1
        /// rather than null. land must not be null, since Iso2 is read directly.
        /// </summary>
        public static long GetSteuerzone(DatabaseConnector wawi, Land land)
        {
            TSteuerzoneLand2 zone = wawi.Select<TSteuerzoneLand2>()
                .Where(Columns.Iso, land.Iso2)
                .ExecuteFirst();

            if (zone == null)
            {
                zone = new TSteuerzoneLand2();
                zone.Id = -1;
            }

            return zone.Id;
        }

        public enum Columns
        {
            Steuerzone,
            Iso
        }
    }
}
