/*
 * Maps tMedienDateiSprache rows, the name and description of a media file in one language, onto
 * typed properties. It also chooses which of these rows to use for a shop. GetLanguage is the
 * lookup that TMedienDatei.AddMedienDateien uses to name the links it builds.
 */
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table {
    public sealed class TMedienDateiSprache : WawiTable {
        public enum Columns {
            MedienDatei,
            Sprache,
            Name,
            Beschreibung
        }

        public TMedienDateiSprache() : base(typeof(Columns)) {
        }

        public override string TableName => "tMedienDateiSprache";

        public override bool HasId => false;

        public int MedienDatei {
            get => GetInt32((int) Columns.MedienDatei);
            set => this[(int) Columns.MedienDatei] = value;
        }

        public int Sprache {
            get => GetInt32((int) Columns.Sprache);
            set => this[(int) Columns.Sprache] = value;
        }

        public string Name {
            get => (string) this[(int) Columns.Name];
            set => this[(int) Columns.Name] = value;
        }

        public string Beschreibung {
            get => (string) this[(int) Columns.Beschreibung];
            set => this[(int) Columns.Beschreibung] = value;
        }

        protected override void RegisterColumns() {
            RegisterColumn((int) Columns.MedienDatei, @"kMedienDatei");
            RegisterColumn((int) Columns.Sprache, @"kSprache");
            RegisterColumn((int) Columns.Name, @"cName");
            RegisterColumn((int) Columns.Beschreibung, @"cBeschreibung");
        }

        /// <summary>
        /// Tries the language from the shop's settings in unicorn first, then the standard language
        /// from TSpracheUsed.GetStandard. For example, if the shop language has no row for this
        /// file but the standard language does, the standard row is returned. If neither language
        /// is set or has a row, the result is null and the caller adds no link.
        /// </summary>
        public static TMedienDateiSprache GetLanguage(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, TMedienDatei tMedienDatei) {
            TMedienDateiSprache tMedienDateiSprache = null;
            Sprache sprache = SettingsConnector.LoadSettings(unicorn, shop, false).Language;
            if (sprache != null)
                tMedienDateiSprache = wawi.Select<TMedienDateiSprache>().Where(Columns.MedienDatei, tMedienDatei.Id).Where(Columns.Sprache, sprache.WawiId).ExecuteFirst();
            // The fallback also runs when the shop settings give no language at all, because the
            // variable is still null at this point.
            if (tMedienDateiSprache == null) {
                sprache = TSpracheUsed.GetStandard(wawi);
                if (sprache != null)
                    tMedienDateiSprache = wawi.Select<TMedienDateiSprache>().Where(Columns.MedienDatei, tMedienDatei.Id).Where(Columns.Sprache, sprache.WawiId).ExecuteFirst();
            }
            return tMedienDateiSprache;
        }
    }
}
