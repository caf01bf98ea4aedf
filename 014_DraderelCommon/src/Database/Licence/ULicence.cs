/*
 * Maps one row of the tLicence table in the LICENCE database onto typed properties through the
 * UnicornTable base class. The constructor hands the Columns enum to the base, RegisterColumns
 * binds each enum value to a database column name, and every property reads or writes the base
 * indexer at the slot whose number equals its enum value. Every property, whatever its column
 * prefix, returns its value by casting the stored value to string, so a null slot reads as null.
 */
namespace Draderel.Common.Database.Licence
{
    public sealed class ULicence : Unicorn.UnicornTable
    {
        /// <summary>
        /// Passing typeof(Columns) gives the base class the slot layout; the enum's members
        /// determine which indices this[...] may address.
        /// </summary>
        public ULicence() : base(typeof (Columns))
        {
        }

        /// <summary>
        /// Table name the base class uses when building queries for this row type.
        /// </summary>
        public override string TableName => "tLicence";

        /// <summary>
        /// Slot 1 is Columns.LicenceKey; the literal index here and in every property below must
        /// stay equal to its enum value, or reads and writes land in another column.
        /// </summary>
        public string LicenceKey
        {
            get => (string) this[1];
            set => this[1] = value;
        }

        public string KdNr
        {
            get => (string) this[2];
            set => this[2] = value;
        }

        public string Inhaber
        {
            get => (string) this[3];
            set => this[3] = value;
        }

        public string Firma
        {
            get => (string) this[4];
            set => this[4] = value;
        }

        public string EMail
        {
            get => (string) this[5];
            set => this[5] = value;
        }

        public string Active
        {
            get => (string) this[6];
            set => this[6] = value;
        }

        public string Trial
        {
            get => (string) this[7];
            set => this[7] = value;
        }

        public string Startup
        {
            get => (string) this[8];
            set => this[8] = value;
        }

        public string Marktplace
        {
            get => (string) this[9];
            set => this[9] = value;
        }

        public string Brandfree
        {
            get => (string) this[10];
            set => this[10] = value;
        }

        public string Multishop
        {
            get => (string) this[11];
            set => this[11] = value;
        }

        public string TextSpinning
        {
            get => (string) this[12];
            set => this[12] = value;
        }

        public string komBASSerial
        {
            get => (string) this[13];
            set => this[13] = value;
        }

        public string Katalogdaten
        {
            get => (string) this[14];
            set => this[14] = value;
        }

        public string EANVerwaltung
        {
            get => (string) this[15];
            set => this[15] = value;
        }

        public string Benachrichtigung
        {
            get => (string) this[16];
            set => this[16] = value;
        }

        public string Preisanpassung
        {
            get => (string) this[17];
            set => this[17] = value;
        }

        public string InactiveReason
        {
            get => (string) this[18];
            set => this[18] = value;
        }

        public string LastValidate
        {
            get => (string) this[19];
            set => this[19] = value;
        }

        public string SyncFailure
        {
            get => (string) this[20];
            set => this[20] = value;
        }

        public string Pruefsumme
        {
            get => (string) this[21];
            set => this[21] = value;
        }

        /// <summary>
        /// Each call pairs an enum slot with its database column; the key column is registered as
        /// "id", not "kId" as in the other Unicorn tables. Adding a column needs three matching
        /// edits: a new enum member, a RegisterColumn line and a property using the same index.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "id");
            RegisterColumn((int) Columns.LicenceKey, "cLicenceKey");
            RegisterColumn((int) Columns.KdNr, "cKdNr");
            RegisterColumn((int) Columns.Inhaber, "cInhaber");
            RegisterColumn((int) Columns.Firma, "cFirma");
            RegisterColumn((int) Columns.EMail, "cEMail");
            RegisterColumn((int) Columns.Active, "bActive");
            RegisterColumn((int) Columns.Trial, "bTrial");
            RegisterColumn((int) Columns.Startup, "bStartup");
            // The enum member is spelled Marktplace but the column it binds to is cMarketplace;
            // queries go through the enum, so only the string here has to match the database.
            RegisterColumn((int) Columns.Marktplace, "cMarketplace");
            RegisterColumn((int) Columns.Brandfree, "bBrandfree");
            RegisterColumn((int) Columns.Multishop, "bMultishop");
            RegisterColumn((int) Columns.TextSpinning, "bTextSpinning");
            RegisterColumn((int) Columns.komBASSerial, "ckomBASSerial");
            RegisterColumn((int) Columns.Katalogdaten, "bKatalogdaten");
            RegisterColumn((int) Columns.EANVerwaltung, "bEANVerwaltung");
            RegisterColumn((int) Columns.Benachrichtigung, "bBenachrichtigung");
            RegisterColumn((int) Columns.Preisanpassung, "bPreisanpassung");
            RegisterColumn((int) Columns.InactiveReason, "cInactiveReason");
            RegisterColumn((int) Columns.LastValidate, "dLastValidate");
            RegisterColumn((int) Columns.SyncFailure, "kSyncFailure");
            RegisterColumn((int) Columns.Pruefsumme, "kPruefsumme");
        }

        #region Columns enum

        /// <summary>
        /// Member order defines the numeric slot indices, starting at ID = 0; inserting a member in
        /// the middle shifts every later index and breaks the literal indices used by the
        /// properties.
        /// </summary>
        public enum Columns
        {
            ID,
            LicenceKey,
            KdNr,
            Inhaber,
            Firma,
            EMail,
            Active,
            Trial,
            Startup,
            Marktplace,
            Brandfree,
            Multishop,
            TextSpinning,
            komBASSerial,
            Katalogdaten,
            EANVerwaltung,
            Benachrichtigung,
            Preisanpassung,
            InactiveReason,
            LastValidate,
            SyncFailure,
            Pruefsumme
        }

        #endregion Columns enum
    }
}
