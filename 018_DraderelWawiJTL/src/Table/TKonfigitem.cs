/*
 * Maps one row of the tkonfigitem table onto typed properties. Each property reads through a typed
 * getter of WawiTable (GetInt32, GetByte, GetSingle, GetDouble or DecodeIntBool) and writes
 * through the indexer. Both always address the column by the integer value of its Columns member.
 * RegisterColumns pairs those same values with the database column names, so the enum, the
 * registrations and the properties only line up while all three name the same members.
 */
using System;
using System.Linq;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TKonfigitem : WawiTable
    {
        /// <summary>
        /// The base class receives typeof(Columns), the enum whose integer values index every
        /// column read or written below.
        /// </summary>
        public TKonfigitem() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tkonfigitem"; }
        }

        public int Konfiggruppe
        {
            get { return GetInt32((int)Columns.Konfiggruppe); }
            set { this[(int)Columns.Konfiggruppe] = value; }
        }

        public int Artikel
        {
            get { return GetInt32((int)Columns.Artikel); }
            set { this[(int)Columns.Artikel] = value; }
        }

        public int PosTyp
        {
            get { return GetInt32((int)Columns.PosTyp); }
            set { this[(int)Columns.PosTyp] = value; }
        }

        public byte Selektiert
        {
            get { return GetByte((int)Columns.Selektiert); }
            set { this[(int)Columns.Selektiert] = value; }
        }

        public byte Empfohlen
        {
            get { return GetByte((int)Columns.Empfohlen); }
            set { this[(int)Columns.Empfohlen] = value; }
        }

        /// <summary>
        /// Name and Preis go through DecodeIntBool and EncodeIntBool instead of the raw GetByte
        /// used by flags such as Selektiert or Rabatt, so callers get and set a bool rather than a
        /// number.
        /// </summary>
        public bool Name
        {
            get { return DecodeIntBool((int)Columns.Name); }
            set { EncodeIntBool((int)Columns.Name, value); }
        }

        public bool Preis
        {
            get { return DecodeIntBool((int)Columns.Preis); }
            set { EncodeIntBool((int)Columns.Preis, value); }
        }

        public int Sort
        {
            get { return GetInt32((int)Columns.Sort); }
            set { this[(int)Columns.Sort] = value; }
        }

        public byte Rabatt
        {
            get { return GetByte((int)Columns.Rabatt); }
            set { this[(int)Columns.Rabatt] = value; }
        }

        public byte Zuschlag
        {
            get { return GetByte((int)Columns.Zuschlag); }
            set { this[(int)Columns.Zuschlag] = value; }
        }

        /// <summary>
        /// Min, Max and Initial are read as float through GetSingle, while Standardpreis below is
        /// read as double through GetDouble.
        /// </summary>
        public float Min
        {
            get { return GetSingle((int)Columns.Min); }
            set { this[(int)Columns.Min] = value; }
        }

        public float Max
        {
            get { return GetSingle((int)Columns.Max); }
            set { this[(int)Columns.Max] = value; }
        }

        public float Initial
        {
            get { return GetSingle((int)Columns.Initial); }
            set { this[(int)Columns.Initial] = value; }
        }

        public double Standardpreis
        {
            get { return GetDouble((int)Columns.Standardpreis); }
            set { this[(int)Columns.Standardpreis] = value; }
        }

        public byte IgnoreMultiplier
        {
            get { return GetByte((int)Columns.IgnoreMultiplier); }
            set { this[(int)Columns.IgnoreMultiplier] = value; }
        }

        /// <summary>
        /// ID is registered to kKonfigitem but has no property in this class. Every other member is
        /// paired with the column that carries its own name behind a one-letter prefix.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kKonfigitem");
            RegisterColumn((int)Columns.Konfiggruppe, "kKonfiggruppe");
			RegisterColumn((int)Columns.Artikel, "kArtikel");
            RegisterColumn((int)Columns.PosTyp, "nPosTyp");
            RegisterColumn((int)Columns.Selektiert, "bSelektiert");
            RegisterColumn((int)Columns.Empfohlen, "bEmpfohlen");
            RegisterColumn((int)Columns.Name, "bName");
            RegisterColumn((int)Columns.Preis, "bPreis");
            RegisterColumn((int)Columns.Sort, "nSort");
            RegisterColumn((int)Columns.Rabatt, "bRabatt");
            RegisterColumn((int)Columns.Zuschlag, "bZuschlag");
            RegisterColumn((int)Columns.Min, "fMin");
            RegisterColumn((int)Columns.Max, "fMax");
            RegisterColumn((int)Columns.Initial, "fInitial");
            RegisterColumn((int)Columns.Standardpreis, "fStandardpreis");
            RegisterColumn((int)Columns.IgnoreMultiplier, "bIgnoreMultiplier");
        }

        /// <summary>
        /// Values are implicit, running from 0 for ID to 15 for IgnoreMultiplier. Adding a member
        /// anywhere but the end renumbers every later column index.
        /// </summary>
        public enum Columns
        {
            ID,
            Konfiggruppe,
            Artikel,
            PosTyp,
            Selektiert,
            Empfohlen,
            Name,
            Preis,
            Sort,
            Rabatt,
            Zuschlag,
            Min,
            Max,
            Initial,
            Standardpreis,
            IgnoreMultiplier
        }
    }
}
