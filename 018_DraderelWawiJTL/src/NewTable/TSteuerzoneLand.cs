/*
 * Maps tSteuerzoneLand, which links a tax zone to a country ISO code and a state short code, and
 * looks up the tax zone for a country. The lookup depends on the Wawi version reported by TVersion
 * for the given shop.
 */
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TSteuerzoneLand : WawiTable
    {
        public TSteuerzoneLand() : base(typeof (Columns))
        {
        }

        public override string TableName => "tSteuerzoneLand";

        /// <summary>
        /// The enum has no id member, and the three members take indexes 0 to 2 in the order
        /// registered below.
        /// </summary>
        public enum Columns
        {
            Steuerzone,
            Iso,
            KürzelBundesland
        }

        public int Steuerzone
        {
            get => GetInt32((int)Columns.Steuerzone);
            set => this[(int)Columns.Steuerzone] = value;
        }

        public string Iso
        {
            get => (string)this[(int)Columns.Iso];
            set => this[(int)Columns.Iso] = value;
        }

        public string KürzelBundesland
        {
            get => (string)this[(int)Columns.KürzelBundesland];
            set => this[(int)Columns.KürzelBundesland] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.Steuerzone, "kSteuerzone");
            RegisterColumn((int) Columns.Iso, "cISO");
            RegisterColumn((int) Columns.KürzelBundesland, "cKuerzelBundesland");
        }


        /// <summary>
        /// For Wawi versions below JtlConnector.MinVersion the lookup is handed to
        /// TSteuerzoneLand2. Otherwise rows are matched on the country's Iso2, limited to
        /// erlaubteSteuerzonen through WhereOr only when that list has entries, and the first match
        /// is used.
        /// </summary>
        public static long GetSteuerzone(DatabaseConnector wawi, UShop shop, Land land, List<long> erlaubteSteuerzonen)
        {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion) return TSteuerzoneLand2.GetSteuerzone(wawi, land);

            var builder = wawi.Select<TSteuerzoneLand>()
                    .Where(Columns.Iso, land.Iso2)
                ;

            if (erlaubteSteuerzonen != null && erlaubteSteuerzonen.Count > 0) builder.WhereOr(Columns.Steuerzone, erlaubteSteuerzonen.ToArray());

            var steuerzone = builder.ExecuteFirst();

            // When nothing matches, a placeholder row is given Id -1, so the method returns -1
            // instead of null.
            if (steuerzone == null)
            {
                steuerzone = new TSteuerzoneLand();
                steuerzone.Id = -1;
            }
            // The returned value is the row's base Id, not its Steuerzone property.
            return steuerzone.Id;
        }
    }
}
