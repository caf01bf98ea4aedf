/*
 * Maps every column of tArtikelBild, from kArtikelBild through kMainArtikelBild, to typed
 * properties that read and write the row's values by index. This serves code that needs the image
 * metadata along with the bytes. The Columns enum names each index for filters and adds IdArtikel
 * and Position as aliases of Artikel and Nr.
 */
using System;
using System.Linq.Expressions;

using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
    /// <summary>
    /// Same table as TArtikelBildContent, but with all eleven columns registered, so a select
    /// through this class also fetches the pict bytes.
    /// </summary>
    public sealed class TArtikelBildFull : WawiTable
    {
        public TArtikelBildFull()
         : base(typeof (Columns))
        {
        }

        public override string TableName
        {
            get
            {
                return "tArtikelBild";
            }
        }

        public int Artikel
        {
            get
            {
                return this.GetInt32(1);
            }
            set
            {
                this[1] = value;
            }
        }

        public string Path
        {
            get
            {
                return (String)this[2];
            }
            set
            {
                this[2] = value;
            }
        }

        public byte[] Pict
        {
            get
            {
                return (byte[])this[3];
            }
            set
            {
                this[3] = value;
            }
        }

        public int Size
        {
            get
            {
                return this.GetInt32(4);
            }
            set
            {
                this[4] = value;
            }
        }

        public string DelInet
        {
            get
            {
                return (String)this[5];
            }
            set
            {
                this[5] = value;
            }
        }

        public string Inet
        {
            get
            {
                return (String)this[6];
            }
            set
            {
                this[6] = value;
            }
        }

        /// <summary>
        /// Read as a byte through GetByte, so this position property can only hold 0 to 255.
        /// </summary>
        public byte Nr
        {
            get
            {
                return this.GetByte(7);
            }
            set
            {
                this[7] = value;
            }
        }

        public string InetPict
        {
            get
            {
                return (String)this[8];
            }
            set
            {
                this[8] = value;
            }
        }

        public String Mod
        {
            get
            {
                return (String)this[9];
            }
            set
            {
                this[9] = value;
            }
        }

        public int MainArtikelBild
        {
            get
            {
                return this.GetInt32(10);
            }
            set
            {
                this[10] = value;
            }
        }

        /// <summary>
        /// The index registered here is the one the properties pass to the indexer and to GetInt32
        /// or GetByte, and it matches the Columns enum value of the same name.
        /// </summary>
        protected override void RegisterColumns()
        {
            base.RegisterColumn(0, "kArtikelBild");
            base.RegisterColumn(1, "kArtikel");
            base.RegisterColumn(2, "cPath");
            base.RegisterColumn(3, "pict");
            base.RegisterColumn(4, "nSize");
            base.RegisterColumn(5, "cDelInet");
            base.RegisterColumn(6, "cInet");
            base.RegisterColumn(7, "nNr");
            base.RegisterColumn(8, "cInetPict");
            base.RegisterColumn(9, "dMod");
            base.RegisterColumn(10, "kMainArtikelBild");
        }

        public enum Columns
        {
            ID,
            Artikel,
            Path,
            Pict,
            Size,
            DelInet,
            Inet,
            Nr,
            InetPict,
            Mod,
            MainArtikelBild,
            /// <summary>
            /// The aliases share the values of Artikel (1) and Nr (7), so a filter on IdArtikel or
            /// on Position targets kArtikel or nNr.
            /// </summary>
            IdArtikel = Artikel, Position = Nr
        }
    }
}
