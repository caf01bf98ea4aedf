/*
 * Maps tSprachen rows, which hold English and German names, two ISO codes and a culture name.
 * Through ITransformable, Convert turns a row into a Common.Interface.Sprache for the exchange
 * layer, taking the German name and building a CultureInfo from the culture text when it has
 * content.
 */
using Draderel.Common.Database;
using Draderel.Common.Exchange;
using Draderel.Common.Utils;
using Draderel.Utils;
using System;
using System.Globalization;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TSprachen : WawiTable, ITransformable<Common.Interface.Sprache>
    {
        public TSprachen() : base(typeof(Columns))
        { }

        public override string TableName
        {
            get { return "tSprachen"; }
        }

        public string NameEng
        {
            get { return (string)this[(int)Columns.NameEng]; }
            set { this[(int)Columns.NameEng] = value; }
        }

        public string NameDeu
        {
            get { return (string)this[(int)Columns.NameDeu]; }
            set { this[(int)Columns.NameDeu] = value; }
        }

        public string ISO
        {
            get { return (string)this[(int)Columns.ISO]; }
            set { this[(int)Columns.ISO] = value; }
        }

        public string Kultur
        {
            get { return (string)this[(int)Columns.Kultur]; }
            set { this[(int)Columns.Kultur] = value; }
        }

        public string ISO2
        {
            get { return (string)this[(int)Columns.ISO2]; }
            set { this[(int)Columns.ISO2] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kSprache");
            RegisterColumn((int)Columns.NameEng, "cNameEng");
            RegisterColumn((int)Columns.NameDeu, "cNameDeu");
            RegisterColumn((int)Columns.ISO, "cISO");
            RegisterColumn((int)Columns.Kultur, "cKultur");
            RegisterColumn((int)Columns.ISO2, "cISO2");
        }

        /// <summary>
        /// Copies Id, NameDeu, ISO and ISO2 into the result. NameEng is not carried over.
        /// </summary>
        public Common.Interface.Sprache Convert()
        {
            var sprache = new Common.Interface.Sprache()
            {
                WawiId = this.Id,
                Name = this.NameDeu,
                Iso = this.ISO,
                Iso2 = this.ISO2
            };
            // Cultur is set only when Kultur has content; otherwise it keeps whatever a new
            // Sprache holds. Kultur "de-DE" yields the German (Germany) culture. The CultureInfo
            // constructor throws CultureNotFoundException for a name it does not know, and that
            // call runs inside DoCatched, so Cultur stays unset.
            if (TextUtils.HasContent(this.Kultur))
            {
                ExceptionUtils.DoCatched(delegate()
                {
                    sprache.Cultur = new CultureInfo(this.Kultur);
                });
            }
            return sprache;
        }

        /// <summary>
        /// ID = 0 is the key column kSprache. The other members follow the RegisterColumn order up
        /// to ISO2 = 5.
        /// </summary>
        public enum Columns
        {
            ID = 0,
            NameEng,
            NameDeu,
            ISO,
            Kultur,
            ISO2,
        }
    }
}
