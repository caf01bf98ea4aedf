using System;
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Special price header of an article (tArtikelSonderpreis): active flag, start, and the
    /// optional end by date or by quantity; the prices per customer group are in tSonderpreise.
    /// </summary>
    public sealed class TArtikelSonderpreis : WawiTable
    {
        public enum Columns
        {
            ID, Artikel, Aktiv, Start, IstAnzahl, Anzahl, IstDatum, Ende
        }

        public TArtikelSonderpreis() : base(typeof(Columns)) {}

        public override string TableName => "tArtikelSonderpreis";

        public int Artikel {
            get => GetInt32((int) Columns.Artikel);
            set => this[(int) Columns.Artikel] = value;
        }
        public bool Aktiv {
            get => DecodeIntBool((int) Columns.Aktiv);
            set => EncodeIntBool((int) Columns.Aktiv, value);
        }
        public DateTime? Start {
            get => (DateTime?) this[(int) Columns.Start];
            set => this[(int) Columns.Start] = value;
        }
        public bool IstAnzahl {
            get => DecodeIntBool((int) Columns.IstAnzahl);
            set => EncodeIntBool((int) Columns.IstAnzahl, value);
        }
        public int Anzahl {
            get => GetInt32((int) Columns.Anzahl);
            set => this[(int) Columns.Anzahl] = value;
        }
        public bool IstDatum {
            get => DecodeIntBool((int) Columns.IstDatum);
            set => EncodeIntBool((int) Columns.IstDatum, value);
        }
        public DateTime? Ende {
            get => (DateTime?) this[(int) Columns.Ende];
            set => this[(int) Columns.Ende] = value;
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kArtikelSonderpreis");
            RegisterColumn((int) Columns.Artikel, "kArtikel");
            RegisterColumn((int) Columns.Aktiv, "nAktiv");
            RegisterColumn((int) Columns.Start, "dStart");
            RegisterColumn((int) Columns.IstAnzahl, "nIstAnzahl");
            RegisterColumn((int) Columns.Anzahl, "nAnzahl");
            RegisterColumn((int) Columns.IstDatum, "nIstDatum");
            RegisterColumn((int) Columns.Ende, "dEnde");
        }
    }
}
