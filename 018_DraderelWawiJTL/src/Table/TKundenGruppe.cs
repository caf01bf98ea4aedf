/*
 * Maps rows of tKundenGruppe and offers lookups for the customer groups an article gets, the group
 * named in a shop's settings, and the standard group. Each lookup queries the wawi connector. Get
 * also loads settings through the unicorn connector and falls back to GetStandard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TKundenGruppe : WawiTable, ITransformable<Kundengruppe>
    {
        public TKundenGruppe() : base(typeof(Columns))
        {
        }

        public override string TableName
        {
            get { return "tKundenGruppe"; }
        }

        public string Name
        {
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
        }

        public byte Standard
        {
            get { return GetByte((int)Columns.Standard); }
            set { this[(int)Columns.Standard] = value; }
        }

        public byte ShopLogin
        {
            get { return GetByte((int)Columns.ShopLogin); }
            set { this[(int)Columns.ShopLogin] = value; }
        }

        public byte NettoPreise
        {
            get { return GetByte((int)Columns.NettoPreise); }
            set { this[(int)Columns.NettoPreise] = value; }
        }

        public float Rabatt
        {
            get { return GetSingle((int)Columns.Rabatt); }
            set { this[(int)Columns.Rabatt] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kKundenGruppe");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Standard, "nStandard");
            RegisterColumn((int)Columns.ShopLogin, "nShopLogin");
            RegisterColumn((int)Columns.NettoPreise, "nNettoPreise");
            RegisterColumn((int)Columns.Rabatt, "fRabatt");
        }

        public enum Columns
        {
            ID,
            Name,
            Standard,
            ShopLogin,
            NettoPreise,
            Rabatt
        }

        /// <summary>
        /// Adds to artikel.KundenGruppen every group that has no TArtikelSichtbarkeit row for the
        /// article. Example: groups 1, 2 and 3 with one such row for group 2 add two entries, for 1
        /// and 3. The dictionary only records presence, so several rows for one group count once.
        /// artikel.KundenGruppen is appended to, not cleared.
        /// </summary>
        public static void AddKundenGruppen(DatabaseConnector wawi, Common.Artikel artikel)
        {
            var dict = new Dictionary<long, TArtikelSichtbarkeit>();
            foreach (TArtikelSichtbarkeit artikelSichtbarkeit in wawi.Select<TArtikelSichtbarkeit>()
                .Where(TArtikelSichtbarkeit.Columns.Artikel, artikel.WawiId).Execute())
            {
                dict[artikelSichtbarkeit.KundenGruppe] = artikelSichtbarkeit;
            }
            foreach (TKundenGruppe gruppe in wawi.Select<TKundenGruppe>().Execute())
            {
                if (!dict.ContainsKey(gruppe.Id))
                {
                    artikel.KundenGruppen.Add(new Kundengruppe() {WawiId = gruppe.Id, Name = gruppe.Name});
                }
            }
        }

        /// <summary>
        /// Uses the group whose ID equals the settings' PreisAusKundengruppe. If no such row
        /// exists, it returns the standard group, or null when that is missing too.
        /// </summary>
        public static TKundenGruppe Get(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Common.Artikel artikel)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop, false);
            return wawi.Select<TKundenGruppe>().Where(Columns.ID, settings.PreisAusKundengruppe).ExecuteFirst() 
                   ?? GetStandard(wawi, unicorn);
        }

        /// <summary>
        /// Takes the first row with Standard equal to 1. If several rows match, the pick depends on
        /// the order the query returns them in.
        /// </summary>
        public static TKundenGruppe GetStandard(DatabaseConnector wawi, DatabaseConnector unicorn)
        {
            return wawi.Select<TKundenGruppe>().Where(Columns.Standard, 1).ExecuteFirst();
        }

        /// <summary>
        /// Copies only Id and Name. Standard, ShopLogin, NettoPreise and Rabatt are not carried
        /// over.
        /// </summary>
        public Kundengruppe Convert()
        {
            Kundengruppe kundengruppe = new Kundengruppe();
            kundengruppe.WawiId = Id;
            kundengruppe.Name = Name;
            return kundengruppe;
        }
    }
}
