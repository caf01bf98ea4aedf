/*
 * Maps the tVersandLabel table, which holds a shipping label and two further documents as binary
 * columns, together with a text hash and an optional timestamp.
 */
using System;
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TVersandLabel : WawiTable
    {
        public TVersandLabel() : base(typeof (Columns))
        {
        }

        public override string TableName => "tVersandLabel";

        public enum Columns
        {
            ID,
            Label,
            Hash,
            Zeitstempel,
            ExportDoc,
            CodDoc
        }

        /// <summary>
        /// The binary columns cast the indexer value directly to byte[]. The setters store the
        /// given array as it is.
        /// </summary>
        public byte[] Label
        {
            get => (byte[])this[(int)Columns.Label];
            set => this[(int)Columns.Label] = value;
        }

        public string Hash
        {
            get => (string)this[(int)Columns.Hash];
            set => this[(int)Columns.Hash] = value;
        }

        /// <summary>
        /// Zeitstempel is a nullable DateTime, so a row can carry no timestamp.
        /// </summary>
        public DateTime? Zeitstempel
        {
            get => (DateTime?)this[(int)Columns.Zeitstempel];
            set => this[(int)Columns.Zeitstempel] = value;
        }

        public byte[] ExportDoc
        {
            get => (byte[])this[(int)Columns.ExportDoc];
            set => this[(int)Columns.ExportDoc] = value;
        }

        public byte[] CodDoc
        {
            get => (byte[])this[(int)Columns.CodDoc];
            set => this[(int)Columns.CodDoc] = value;
        }

        /// <summary>
        /// The b-prefixed names back the three byte[] properties, cHash the text hash and
        /// dZeitstempel the timestamp. The enum order must stay matched to these registrations.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kVersandLabel");
            RegisterColumn((int) Columns.Label, "bLabel");
            RegisterColumn((int) Columns.Hash, "cHash");
            RegisterColumn((int) Columns.Zeitstempel, "dZeitstempel");
            RegisterColumn((int) Columns.ExportDoc, "bExportDoc");
            RegisterColumn((int) Columns.CodDoc, "bCodDoc");
        }
    }
}
