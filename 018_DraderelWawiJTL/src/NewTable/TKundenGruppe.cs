/*
 * Maps rows of the tKundenGruppe table onto a WawiTable subclass and offers static queries over
 * customer groups. The Columns enum names each column slot, RegisterColumns binds each slot to its
 * database column name, and the typed properties read and write through the base class by that
 * same slot. The static helpers query through a DatabaseConnector using Select, Where and Execute
 * or ExecuteFirst. Convert reduces a row to a Kundengruppe holding only its key and name.
 */
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{  
    public sealed class TKundenGruppe : WawiTable,ITransformable<Kundengruppe>
    { 
        #region Konstruktoren
          
        public TKundenGruppe() : base(typeof (Columns))
        {
        }
          
        #endregion
          
        #region Tabellen Info
          
        public override string TableName
        {
            get { return "tKundenGruppe"; }
        }
  

        /// <summary>
        /// Each member is cast to int wherever a slot number is needed, so ID is slot 0 and
        /// KundenDrucktext is slot 6.
        /// </summary>
        public enum Columns
        {
            ID, 
            Name, 
            Standard, 
            ShopLogin, 
            NettoPreise, 
            Rabatt, 
            KundenDrucktext
        }

        protected override void RegisterColumns()
        {
            RegisterColumn( (int) Columns.ID, "kKundenGruppe");
            RegisterColumn( (int) Columns.Name, "cName");
            RegisterColumn( (int) Columns.Standard, "nStandard");
            RegisterColumn( (int) Columns.ShopLogin, "nShopLogin");
            RegisterColumn( (int) Columns.NettoPreise, "nNettoPreise");
            RegisterColumn( (int) Columns.Rabatt, "fRabatt");
            RegisterColumn( (int) Columns.KundenDrucktext, "kKundenDrucktext");
        }
        #endregion

        #region Getter/Setter für Eigenschaften
          
        public string Name
        {
            get { return base[TKundenGruppe.Columns.Name]; }
            set { base[TKundenGruppe.Columns.Name] = value; }
        }

        /// <summary>
        /// Standard is read as a byte, and GetStandard selects the row where this column equals 1.
        /// </summary>
        public byte Standard
        {
            get { return base.GetByte( (int) TKundenGruppe.Columns.Standard); }
            set { base[TKundenGruppe.Columns.Standard] = value; }
        }

        public byte ShopLogin
        {
            get { return base.GetByte( (int) TKundenGruppe.Columns.ShopLogin); }
            set { base[TKundenGruppe.Columns.ShopLogin] = value; }
        }

        public byte NettoPreise
        {
            get { return base.GetByte( (int) TKundenGruppe.Columns.NettoPreise); }
            set { base[TKundenGruppe.Columns.NettoPreise] = value; }
        }

        public decimal Rabatt
        {
            get { return base.GetDecimal( (int) TKundenGruppe.Columns.Rabatt); }
            set { base[TKundenGruppe.Columns.Rabatt] = value; }
        }

        public int KundenDrucktext
        {
            get { return base.GetInt32( (int) TKundenGruppe.Columns.KundenDrucktext); }
            set { base[TKundenGruppe.Columns.KundenDrucktext] = value; }
        }
          
        #endregion

        #region Methoden

        /// <summary>
        /// Adds to artikel.KundenGruppen every customer group that has no TArtikelSichtbarkeit row
        /// for this article. The first loop only collects group keys, so a second row for the same
        /// group just overwrites the first and does not change the result. For example, with groups
        /// 1, 2 and 3 and a visibility row for group 2 only, groups 1 and 3 are added. Entries
        /// already in artikel.KundenGruppen are neither removed nor checked.
        /// </summary>
        public static void AddKundenGruppen(DatabaseConnector wawi, Artikel artikel)
        {
            Dictionary<long, TArtikelSichtbarkeit> sichtbarkeiten = new Dictionary<long, TArtikelSichtbarkeit>();
            foreach (TArtikelSichtbarkeit artikelSichtbarkeit in wawi.Select<TArtikelSichtbarkeit>().Where(TArtikelSichtbarkeit.Columns.Artikel, artikel.WawiId).Execute())
            {
                sichtbarkeiten[artikelSichtbarkeit.KundenGruppe] = artikelSichtbarkeit;
            }

            foreach (TKundenGruppe kundenGroup in wawi.Select<TKundenGruppe>().Execute())
            {
                if (!sichtbarkeiten.ContainsKey(kundenGroup.Id))
                {
                    artikel.KundenGruppen.Add(new Kundengruppe()
                    {
                        WawiId = kundenGroup.Id,
                        Name = kundenGroup.Name
                    });
                }
            }
        }

        /// <summary>
        /// Looks up the group whose ID equals the shop setting PreisAusKundengruppe. If that query
        /// yields null, the result of GetStandard is returned instead.
        /// </summary>
        public static TKundenGruppe Get(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            var shopEinstellungen = SettingsConnector.LoadSettings(unicorn, shop, false);
            return wawi.Select<TKundenGruppe>().Where(Columns.ID, shopEinstellungen.PreisAusKundengruppe).ExecuteFirst() ?? GetStandard(wawi, unicorn);
        }
        /// <summary>
        /// When several groups have Standard set to 1, the row that ExecuteFirst delivers first is
        /// returned.
        /// </summary>
        public static TKundenGruppe GetStandard(DatabaseConnector wawi, DatabaseConnector unicorn)
        {
            return wawi.Select<TKundenGruppe>().Where(Columns.Standard, 1).ExecuteFirst();
        }

        /// <summary>
        /// Only Id and Name are copied; Standard, Rabatt and the other columns do not reach the
        /// Kundengruppe.
        /// </summary>
        public Kundengruppe Convert()
        {
            return new Kundengruppe()
            {
                WawiId = Id,
                Name = Name,
            };
        }
        #endregion
    }
}
