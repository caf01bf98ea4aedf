/*
 * Maps rows of the tkategoriepict table to typed properties, with no query or conversion logic.
 * Each property casts or reads one slot of the WawiTable indexer, picked by its Columns value, and
 * RegisterColumns binds each slot to its column name.
 */
using System;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Utils;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TKategoriepict : WawiTable
    {
        public TKategoriepict() : base(typeof (Columns))
        {
            
        }

        #region Abstract Stuff

        public override string TableName { get { return "tkategoriepict"; } }

        /// <summary>
        /// Member names and registered column names differ for several slots, so look up the column
        /// in RegisterColumns rather than inferring it from the member.
        /// </summary>
        public enum Columns { ID, Kategorie_kKategorie, Path, Type, Ict, Ize, ElInet, Net, Mod }

        /// <summary>
        /// Read as a 64-bit value through GetInt64, while Ize goes through GetInt32.
        /// </summary>
        public long Kategorie_kKategorie
        {
            get
            {
                return GetInt64((int)Columns.Kategorie_kKategorie);
            }
            set
            {
                this[(int)Columns.Kategorie_kKategorie] = value;
            }
        }

        public String Path
        {
            get
            {
                return (String) this[(int) Columns.Path];
            }
            set
            {
                this[(int)Columns.Path] = value;
            }
        }

        public String Type
        {
            get
            {
                return (String)this[(int)Columns.Type];
            }
            set
            {
                this[(int)Columns.Type] = value;
            }
        }

        /// <summary>
        /// Returned as a raw byte array by a direct cast of the slot value.
        /// </summary>
        public Byte[] Ict
        {
            get
            {
                return (byte[])this[(int)Columns.Ict];
            }
            set
            {
                this[(int)Columns.Ict] = value;
            }
        }

        public Int32 Ize
        {
            get
            {
                return GetInt32((int) Columns.Ize);
            }
            set
            {
                this[(int)Columns.Ize] = value;
            }
        }

        /// <summary>
        /// ElInet, Net and Mod are read by a direct string cast, like Path and Type.
        /// </summary>
        public String ElInet
        {
            get
            {
                return (String) this[(Int32) Columns.ElInet];
            }
            set
            {
                this[(int)Columns.ElInet] = value;
            }
        }

        public String Net
        {
            get
            {
                return (String)this[(Int32)Columns.Net];
            }
            set
            {
                this[(int)Columns.Net] = value;
            }
        }

        public String Mod
        {
            get
            {
                return (String)this[(Int32)Columns.Mod];
            }
            set
            {
                this[(int)Columns.Mod] = value;
            }
        }

        /// <summary>
        /// Slot indexes follow the Columns enum: ID is 0 and Mod is 8.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kKategoriePict");
            RegisterColumn((int)Columns.Kategorie_kKategorie, "tKategorie_kKategorie");
            RegisterColumn((int)Columns.Path, "cPath");
            RegisterColumn((int)Columns.Type, "cType");
            RegisterColumn((int)Columns.Ict, "pict");
            RegisterColumn((int)Columns.Ize, "size");
            RegisterColumn((int)Columns.ElInet, "DelInet");
            RegisterColumn((int)Columns.Net, "Inet");
            RegisterColumn((int)Columns.Mod, "dMod");
        }

        #endregion
    }
}
