// file:	Common\Settings\KategorieSettings.cs
//
// summary:	Implements the kategorie settings class
using System;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;

namespace Draderel.Common.Settings
{
    /// <summary>   Kategorie settings. </summary>
    public class KategorieSettings : SettingsBase
    {
        /// <summary>   Gets a copy. </summary>
        ///
        /// <returns>   The copy. </returns>
        public KategorieSettings GetCopy()
        {
            KategorieSettings re = new KategorieSettings();
            // The copy gets its data from GetMappingsCopy rather than sharing this instance's
            // mappings, so setting a value on the copy is meant to leave this instance unchanged.
            re.SetData(this.GetMappingsCopy());
            return re;
        }

        /// <summary>   Gets or sets a value indicating whether the aktiv. </summary>
        ///
        /// <value> True if aktiv, false if not. </value>
        public bool? Aktiv
        {
            // Null when the setting is absent, so callers can tell an unset flag from an explicit
            // false; Apply passes that null on to the category.
            get { return GetBoolSetting("Aktiv", default(bool?)); }
            set { SetSetting("Aktiv", value); }
        }
        /// <summary>   Gets or sets the name. </summary>
        ///
        /// <value> The name. </value>
        public string Name
        {
            get { return GetSetting("Name"); }
            set { SetSetting("Name", value); }
        }
        /// <summary>   Gets or sets a detailed description of the beschreibung. </summary>
        ///
        /// <value> The beschreibung. </value>
        public string Beschreibung
        {
            get { return GetSetting("Beschreibung"); }
            set { SetSetting("Beschreibung", value); }
        }
        /// <summary>   Gets or sets the metas description. </summary>
        ///
        /// <value> Information describing the meta. </value>
        public string MetaInfo
        {
            get { return GetSetting("MetaInfo"); }
            set { SetSetting("MetaInfo", value); }
        }
        /// <summary>   Gets or sets identifier of the portal. </summary>
        ///
        /// <value> The identifier of the portal. </value>
        public string PortalId
        {
            get { return GetSetting("PortalId"); }
            set { SetSetting("PortalId", value); }
        }
        /// <summary>   Gets or sets the name of the portal. </summary>
        ///
        /// <value> The name of the portal. </value>
        public string PortalName
        {
            get { return GetSetting("PortalName"); }
            set { SetSetting("PortalName", value); }
        }
        /// <summary>   Gets or sets the rakuten sichtbar. </summary>
        ///
        /// <value> The rakuten sichtbar. </value>
        public string RakutenSichtbar
        {
            // Falls back to "1" when the setting is absent, so a category with no stored value
            // reads as visible.
            get { return GetSetting("RakutenSichtbar", "1"); }
            set { SetSetting("RakutenSichtbar", value); }
        }
        /// <summary>   Gets or sets the rakuten layout. </summary>
        ///
        /// <value> The rakuten layout. </value>
        public string RakutenLayout
        {
            // Falls back to "child_products" when the setting is absent.
            get { return GetSetting("RakutenLayout", "child_products"); }
            set { SetSetting("RakutenLayout", value); }
        }
        /// <summary>   Gets or sets the rakuten sortieren nach. </summary>
        ///
        /// <value> The rakuten sortieren nach. </value>
        public string RakutenSortierenNach
        {
            // Falls back to "name_asc" when the setting is absent.
            get { return GetSetting("RakutenSortierenNach", "name_asc"); }
            set { SetSetting("RakutenSortierenNach", value); }
        }
        /// <summary>   Gets or sets the name of the mapping shopkategorie. </summary>
        ///
        /// <value> The name of the mapping shopkategorie. </value>
        public string MappingShopkategorieName
        {
            get { return GetSetting("MappingShopkategorieName"); }
            set { SetSetting("MappingShopkategorieName", value); }
        }

        /// <summary>   Sets the kategorie. </summary>
        ///
        /// <param name="kategorie">    The kategorie. </param>
        public void Apply(Kategorie kategorie)
        {
            // Only six of the nine settings reach the category here; RakutenSichtbar,
            // RakutenLayout, RakutenSortierenNach and MappingShopkategorieName stay in these
            // settings and are not written to it.
            kategorie.MultiAktiv.ValueUser = this.Aktiv;
            kategorie.MultiName.ValueUser = this.Name;
            kategorie.MultiBeschreibung.ValueUser = this.Beschreibung;
            // MetaInfo is written to the category's meta title field, not to a description field,
            // and Set reads it back from the same field.
            kategorie.MultiMetaTitle.ValueUser = this.MetaInfo;
            kategorie.MultiPortalId.ValueUser = this.PortalId;
            kategorie.MultiPortalName.ValueUser = this.PortalName;
        }
        /// <summary>   Sets the given kategorie. </summary>
        ///
        /// <param name="kategorie">    The kategorie. </param>
        public void Set(Kategorie kategorie)
        {
            // Reverse of Apply over the same six fields; the Rakuten values and the shop category
            // mapping name keep whatever they held before.
            this.Aktiv = kategorie.MultiAktiv.ValueUser;
            this.Name = kategorie.MultiName.ValueUser;
            this.Beschreibung = kategorie.MultiBeschreibung.ValueUser;
            this.MetaInfo = kategorie.MultiMetaTitle.ValueUser;
            this.PortalId = kategorie.MultiPortalId.ValueUser;
            this.PortalName = kategorie.MultiPortalName.ValueUser;
        }

        /// <summary>   Loads the given shop. </summary>
        ///
        /// <param name="shop">         The shop. </param>
        /// <param name="kategorie">    The kategorie. </param>
        ///
        /// <returns>   A KategorieSettings. </returns>
        public static KategorieSettings Load(UShop shop, Kategorie kategorie)
        {
            // Opens a connection with a new UnicornLogin just for this load; when a connector is
            // already open, the overload that takes it avoids a second connection.
            return DatabaseConnector.DoWith((unicorn) => Load(unicorn, shop, kategorie), new UnicornLogin());
        }

        /// <summary>   Loads. </summary>
        ///
        /// <param name="unicorn">      The unicorn. </param>
        /// <param name="shop">         The shop. </param>
        /// <param name="kategorie">    The kategorie. </param>
        ///
        /// <returns>   A KategorieSettings. </returns>
        public static KategorieSettings Load(DatabaseConnector unicorn, UShop shop, Kategorie kategorie)
        {
            KategorieSettings re = new KategorieSettings();
            // Each call builds a fresh object from the stored mappings of this shop and category,
            // so changes to one loaded instance do not show up in another.
            re.SetData(UEinstellungenKategorie.GetMappings(unicorn, shop, kategorie));
            return re;
        }

        /// <summary>   Updates. </summary>
        ///
        /// <param name="shop">         The shop. </param>
        /// <param name="user">         The user. </param>
        /// <param name="kategorie">    The kategorie. </param>
        /// <param name="setter">       The setter. </param>
        ///
        /// <returns>   A KategorieSettings. </returns>
        public static KategorieSettings Update(UShop shop, string user, Kategorie kategorie, Action<KategorieSettings> setter)
        {
            // Same as the overload that takes a connector, except that the load opens its own
            // connection; the setter runs after that load has returned. The user argument is not
            // read.
            KategorieSettings re = Load(shop, kategorie);
            setter(re);
            return re;
        }
        /// <summary>   Updates. </summary>
        ///
        /// <param name="unicorn">      The unicorn. </param>
        /// <param name="shop">         The shop. </param>
        /// <param name="user">         The user. </param>
        /// <param name="kategorie">    The kategorie. </param>
        /// <param name="setter">       The setter. </param>
        ///
        /// <returns>   A KategorieSettings. </returns>
        public static KategorieSettings Update(DatabaseConnector unicorn, UShop shop, string user, Kategorie kategorie, Action<KategorieSettings> setter)
        {
            // Nothing is written back to the database here: the setter only changes the loaded
            // object, so the returned settings have to be persisted by the caller. The user
            // argument is not read.
            KategorieSettings re = Load(unicorn, shop, kategorie);
            setter(re);
            return re;
        }
    }
}
