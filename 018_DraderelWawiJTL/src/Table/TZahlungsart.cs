using System;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Logging;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>The zahlungsart table object.</summary>
    public sealed class TZahlungsart : WawiTable
    {
        /// <summary>Initializes a new instance of the <see cref="TZahlungsart"/> class.</summary>
        public TZahlungsart()
            : base(typeof(Columns))
        {
        }

        /// <summary>Gets the table name.</summary>
        public override string TableName => "tZahlungsart";

        /// <summary>Gets or sets the name.</summary>
        public string Name
        {
            get => (string)this[(int)Columns.Name];
            set => this[(int)Columns.Name] = value;
        }

        /// <summary>Gets or sets the prt string.</summary>
        public string PrtString
        {
            get => (string)this[(int)Columns.PrtString];
            set => this[(int)Columns.PrtString] = value;
        }

        /// <summary>Gets or sets the lastschrift.</summary>
        public byte Lastschrift
        {
            get => GetByte((int)Columns.Lastschrift);
            set => this[(int)Columns.Lastschrift] = value;
        }

        /// <summary>Gets or sets the prt string vor.</summary>
        public string PrtStringVor
        {
            get => (string)this[(int)Columns.PrtStringVor];
            set => this[(int)Columns.PrtStringVor] = value;
        }

        /// <summary>Gets or sets the payment option.</summary>
        public string PaymentOption
        {
            get => (string)this[(int)Columns.PaymentOption];
            set => this[(int)Columns.PaymentOption] = value;
        }

        /// <summary>Gets or sets the konto.</summary>
        public string Konto
        {
            get => (string)this[(int)Columns.Konto];
            set => this[(int)Columns.Konto] = value;
        }

        /// <summary>Gets or sets the ausliefern vor zahlung.</summary>
        public byte AusliefernVorZahlung
        {
            get => GetByte((int)Columns.AusliefernVorZahlung);
            set => this[(int)Columns.AusliefernVorZahlung] = value;
        }

        /// <summary>Registers the columns.</summary>
        protected override void RegisterColumns()
        {
            // *** Order matters for select statements ***
            // Add columns in the same order as the
            // referenced table to select all with 'TABLE.*'

            RegisterColumn((int)Columns.ID, "kZahlungsart"); // PK
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.PrtString, "cPrtString");
            RegisterColumn((int)Columns.Lastschrift, "nLastschrift");
            RegisterColumn((int)Columns.PrtStringVor, "cPrtStringVor");
            RegisterColumn((int)Columns.PaymentOption, "cPaymentOption");
            RegisterColumn((int)Columns.Konto, "cKonto");
            RegisterColumn((int)Columns.AusliefernVorZahlung, "nAusliefernVorZahlung");
        }

        /// <summary>Gets the zahlungsart.</summary>
        /// <param name="wawi">The wawi.</param>
        /// <param name="zahlungsartId">The zahlungsart id.</param>
        /// <returns>The zahlungsart.</returns>
        public static Zahlungsart GetZahlungsart(DatabaseConnector wawi, int zahlungsartId)
        {
            // Unknown is returned whenever the row is missing, the query fails or the name does
            // not parse.
            var zahlungsart = Zahlungsart.Unknown;

            TZahlungsart wawiZahlungsart = null;

            try
            {
                wawiZahlungsart = wawi.Select<TZahlungsart>()
                    .Where(Columns.ID, zahlungsartId)
                    .ExecuteFirst();
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            if (wawiZahlungsart == null)
            {
                return zahlungsart;
            }

            try
            {
                // The stored payment name must match a Zahlungsart enum member, ignoring letter
                // case. A number held as text is also accepted by Enum.Parse, even when no member
                // has that value.
                zahlungsart = (Zahlungsart)Enum.Parse(typeof(Zahlungsart), wawiZahlungsart.Name, true);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            return zahlungsart;
        }

        /// <summary>The columns.</summary>
        public enum Columns
        {
            /// <summary>The id.</summary>
            ID,

            /// <summary>The name.</summary>
            Name,

            /// <summary>The prt string.</summary>
            PrtString,

            /// <summary>The lastschrift.</summary>
            Lastschrift,

            /// <summary>The prt string vor.</summary>
            PrtStringVor,

            /// <summary>The payment option.</summary>
            PaymentOption,

            /// <summary>The konto.</summary>
            Konto,

            /// <summary>The ausliefern vor zahlung.</summary>
            AusliefernVorZahlung,
            kZahlungsart = ID
        }
    }
}
