namespace Draderel.Wawi.JTL.NewTable
{
    using System.Collections.Generic;
    using Common.Database;
    using Common.Interface;
    using Draderel.Wawi.JTL.Procedures;

    /// <seealso cref="Draderel.Common.Database.WawiTable" />
    public sealed class TAttribut : WawiTable
    {
        /// <summary>
        /// An enumeration of Columns.
        /// </summary>
        public enum Columns
        {
            /// <summary>
            /// DimColumnkAttribut
            /// </summary>
            Id,

            /// <summary>
            /// DimColumnnIstMehrsprachig
            /// </summary>
            IstMehrsprachig,

            /// <summary>
            /// DimColumnnIstFreifeld
            /// </summary>
            IstFreifeld,

            /// <summary>
            /// DimColumnsortierung
            /// </summary>
            Sortierung,

            /// <summary>
            /// DimpublicConstColumnBeschreibung
            /// </summary>
            Beschreibung,

            /// <summary>
            /// DimColumnBezugstyp
            /// </summary>
            Bezugstyp,

            /// <summary>
            /// DimColumnnAusgabeweg
            /// </summary>
            Ausgabeweg,

            /// <summary>
            /// DimColumnnIstStandard
            /// </summary>
            IstStandard,

            /// <summary>
            /// DimColumnkFeldTyp
            /// </summary>
            FeldTyp,

            /// <summary>
            /// DimColumncRegEx
            /// </summary>
            RegEx,

            /// <summary>
            /// DimColumncGruppeName
            /// </summary>
            GruppeName,

            /// <summary>
            /// DimColumnReadOnly
            /// </summary>
            ReadOnly
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TAttribut" /> class.
        /// </summary>
        public TAttribut()
                : base(typeof(Columns))
        {
        }

        /// <summary>
        /// Gets the TableName.
        /// </summary>
        public override string TableName
        {
            get { return "tAttribut"; }
        }

        /// <summary>
        /// Gets or Sets IstMehrsprachig.
        /// </summary>
        public byte IstMehrsprachig 
        {
            // Index 1 maps to nIstMehrsprachig. The positions must match RegisterColumns.
            get { return this.GetByte(1); }
            set { this[1] = value; }
        }

        /// <summary>
        /// Gets or Sets IstFreifeld.
        /// </summary>
        public byte IstFreifeld 
        {
            get { return this.GetByte(2); }
            set { this[2] = value; }
        }

        /// <summary>
        /// Gets or Sets Sortierung.
        /// </summary>
        public int Sortierung
        {
            get { return this.GetInt32(3); }
            set { this[3] = value; }
        }

        /// <summary>
        /// Gets or Sets Beschreibung.
        /// </summary>
        public string Beschreibung
        {
            get { return (string)this[4]; }
            set { this[4] = value; }
        }

        /// <summary>
        /// Gets or Sets Bezugstyp.
        /// </summary>
        public byte Bezugstyp
        {
            get { return this.GetByte(5); }
            set { this[5] = value; }
        }

        /// <summary>
        /// Gets or Sets Ausgabeweg.
        /// </summary>
        public byte Ausgabeweg
        {
            get { return this.GetByte(6); }
            set { this[6] = value; }
        }

        /// <summary>
        /// Gets or Sets IstStandard.
        /// </summary>
        public byte IstStandard 
        {
            get { return this.GetByte(7); }
            set { this[7] = value; }
        }

        /// <summary>
        /// Gets or Sets FeldTyp.
        /// </summary>
        public int FeldTyp 
        {
            get { return this.GetInt32(8); }
            set { this[8] = value; }
        }

        /// <summary>
        /// Gets or Sets RegEx.
        /// </summary>
        public string RegEx
        {
            get { return (string)this[9]; }
            set { this[9] = value; }
        }

        /// <summary>
        /// Gets or Sets GruppeName.
        /// </summary>
        public string GruppeName
        {
            get { return (string)this[10]; }
            set { this[10] = value; }
        }

        /// <summary>
        /// Gets or Sets ReadOnly.
        /// </summary>
        public byte ReadOnly
        {
            get { return this.GetByte(11); }
            set { this[11] = value; }
        }

        /// <summary>
        /// Registers the columns.
        /// </summary>
        protected override void RegisterColumns()
        {
            // Positions must stay aligned with the Columns enum and the property indexes above.
            this.RegisterColumn(0, "kAttribut");
            this.RegisterColumn(1, "nIstMehrsprachig");
            this.RegisterColumn(2, "nIstFreifeld");
            this.RegisterColumn(3, "nSortierung");
            this.RegisterColumn(4, "cBeschreibung");
            this.RegisterColumn(5, "nBezugstyp");
            this.RegisterColumn(6, "nAusgabeweg");
            this.RegisterColumn(7, "nIstStandard");
            this.RegisterColumn(8, "kFeldTyp");
            this.RegisterColumn(9, "cRegEx");
            this.RegisterColumn(10, "cGruppeName");
            this.RegisterColumn(11, "nReadOnly");
        }

        /// <summary>
        /// CreateNewWawiAttribute.
        /// </summary>
        /// <param name="wawi">The Wawi interface.</param>
        /// <param name="wawiShop">The Shop or converted shop for which the attribute is relevant.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="beschreibung">The description of the attribute.</param>
        /// <param name="werte">The possible values of the attribute.</param>
        /// <param name="gruppe">The group which the attribute belongs to.</param>
        public static void CreateNewWawiAttribute(
            DatabaseConnector wawi,
            WawiShop wawiShop,
            string name,
            string beschreibung,
            List<string> werte,
            string gruppe = "unicorn 2")
        {
            // The attribute is created through Wawi.AddAttribut first, so the lookup below can
            // find it by group and name.
            Wawi.AddAttribut(wawi, gruppe, name, beschreibung, werte);

            // The shop link is made only for a non-null shop with an id above 0. A shop id of 0
            // creates the attribute without any shop assignment.
            if (null != wawiShop && wawiShop.WawiId > 0)
            {
                // ReSharper disable once UseNullPropagation
                var attrib = wawi.Select<TAttribut>()
                                 .Join(
                                       new TAttributSprache(),
                                       TAttributSprache.Columns.Attribut,
                                       Columns.Id)
                                 .Where(Columns.GruppeName, gruppe)
                                 .Where(Columns.Bezugstyp, 0)
                                 .Where(Columns.IstFreifeld, 0)
                                 .WhereRaw($"AND tAttributSprache.cName = '{name?.Replace("'", "''")}'")
                                 .ExecuteFirst();

                // If the lookup finds nothing, no shop link is created and no error is raised.
                if (attrib != null)
                {
                    // The existence check keeps at most one link per attribute and shop pair when
                    // the method is called again.
                    var attribShop = wawi.Select<TAttributShop>()
                                         .Where(TAttributShop.Columns.Attribut, attrib.Id)
                                         .Where(TAttributShop.Columns.Shop, wawiShop.WawiId)
                                         .ExecuteFirst();

                    if (attribShop == null)
                    {
                        attribShop = new TAttributShop
                        {
                            Attribut = System.Convert.ToInt32(attrib.Id),
                            Shop = System.Convert.ToInt32(wawiShop.WawiId),
                        };

                        wawi.Insert(attribShop);
                    }
                }
            }
        }

        /// <summary>
        /// CreateNewWawiFunktionsAttribute.
        /// </summary>
        /// <param name="wawi">The Wawi interface.</param>
        /// <param name="wawiShop">The Shop or converted shop for which the attribute is relevant.</param>
        /// <param name="name">The name of the attribute.</param>
        /// <param name="beschreibung">The description of the attribute.</param>
        /// <param name="wert">The possible value of the attribute.</param>
        /// <param name="gruppe">The group which the attribute belongs to.</param>
        public static void CreateNewWawiFunktionsAttribute(
            DatabaseConnector wawi,
            WawiShop wawiShop,
            string name,
            string beschreibung,
            string wert,
            string gruppe = "unicorn 2")
        {
            // Only a function attribute is created here; it takes no value list.
            Wawi.AddFunktionsAttribut(wawi, gruppe, name, beschreibung);

            if (null != wawiShop && wawiShop.WawiId > 0)
            {
                // Uses the same lookup as CreateNewWawiAttribute: group name, Bezugstyp 0,
                // IstFreifeld 0 and a matching language name.
                var attrib = GetAttribut(wawi, gruppe, name);

                if (attrib != null)
                {
                    var attribShop = wawi.Select<TAttributShop>()
                                         .Where(TAttributShop.Columns.Attribut, attrib.Id)
                                         .Where(TAttributShop.Columns.Shop, wawiShop.WawiId)
                                         .ExecuteFirst();

                    // The link is inserted only if it is missing, so repeated calls do not add
                    // duplicates.
                    if (attribShop == null)
                    {
                        attribShop = new TAttributShop
                        {
                            Attribut = System.Convert.ToInt32(attrib.Id),
                            Shop = System.Convert.ToInt32(wawiShop.WawiId),
                        };

                        wawi.Insert(attribShop);
                    }
                }
            }
        }

        /// <summary>
        /// GetAttribut.
        /// </summary>
        /// <param name="wawi">The DatabaseConnector.</param>
        /// <param name="gruppe">The Gruppe.</param>
        /// <param name="name">The Name.</param>
        /// <returns>The TAttribut.</returns>
        public static TAttribut GetAttribut(DatabaseConnector wawi, string gruppe, string name)
        {
            // Returns the first match only. If several language rows carry the same name, which
            // one is returned depends on the query. The result is null when nothing matches.
            return wawi.Select<TAttribut>()
                       .Join(
                             new TAttributSprache(),
                             TAttributSprache.Columns.Attribut,
                             Columns.Id)
                       .Where(Columns.GruppeName, gruppe)
                       .Where(Columns.Bezugstyp, 0)
                       .Where(Columns.IstFreifeld, 0)
                       .WhereRaw($"AND tAttributSprache.cName = '{name?.Replace("'", "''")}'")
                       .ExecuteFirst();
        }
    }
}
