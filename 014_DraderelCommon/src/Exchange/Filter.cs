using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Draderel.Common.Exchange
{
    /// <summary>
    /// Fields start at id -1 and position -1, which mark a rule with no assigned id or order
    /// position yet. Both dictionaries start empty, never null.
    /// </summary>
    public abstract class Filter
    {
        /**
         * Legt fest, ob ein Filter für Artikel, oder Kategorien gilt.
         */
        public enum Target
        {
            Article,
            Category
        };

        /*
         * Entweder wird der Artikel oder die Kategorie aktiviert, oder deaktiviert.
         */
        public enum FilterAction
        {
            Activate,
            Deactivate
        };

        /**
         * Typcodes der Artikelregeln, wie sie in tFilterArtikel stehen; die Werte sind die Konstanten aus FilterArtikel.
         * Wo der Name abweicht, zählen die gleichen Optionen: Ruhepreis/Sonderpreis (OverUnder, Count) = Pictures/VariantenVakos,
         * Merkmal (Property, Text) = DynamischerText, Lieferzeit (Delivery) = Lieferstatus. Steuersatz und Kreditkartenzahlung
         * haben keine Optionen und keine Konstante.
         */
        public enum FilterType : byte
        {
            Manufacturer = FilterArtikel.Manufacturer,
            Customer = FilterArtikel.Customer,
            Price = FilterArtikel.Price,
            Preisanpassung = FilterArtikel.PriceAdaptation,
            Kopieren = FilterArtikel.WawiShop,
            Lagerbestand = FilterArtikel.Stock,
            Wert = FilterArtikel.PreisDifferenz,
            Ruhepreis = FilterArtikel.Pictures,
            Sonderpreis = FilterArtikel.VariantenVakos,
            Merkmal = FilterArtikel.DynamischerText,
            Lieferzeit = FilterArtikel.Lieferstatus,
            LagerSchließen = FilterArtikel.Lager,
            Nichtkopieren = FilterArtikel.WawiShopInvert,
            Versandklasse = FilterArtikel.Versandklasse,
            Artikelgewicht = FilterArtikel.Artikelgewicht,
            Versandgewicht = FilterArtikel.Versandgewicht,
            Zustand = FilterArtikel.Zustand,
            Steuersatz = 20,
            Kreditkartenzahlung = 21
        };

        /**
         * Gibt an welchen Zieltyp der Filter hat.
         */
        Target filterTarget;

        /**
         * Die zugeordnete Id
         */
        protected long id = -1;

        /**
         * Gibt den Typ des Filters an
         */
        protected byte type;

        /**
         * Position des Filters
         */
        protected int position = -1;

        /**
         * Übersetzte Namen für die jeweiligen Filtertypen
         */
        protected Dictionary<byte, string> filterNames = new Dictionary<byte, string>();
        
        /**
         * Aktiviert oder Deaktiviert den Filter
         */
        protected bool isActive;

        /**
         * Filteraktion
         */
        protected FilterAction action;

        /**
         * Zugehörige Shop Id
         */
        protected int shopId;

        /**
         * Zusatzoptionen für Eigenschaften
         */
        protected Dictionary<string, object> options = new Dictionary<string, object>();

        /**
         * Erstellt den passenden Filter pro Typ.
         */
        public static Filter Create(Target target, int shop)
        {
            switch (target)
            {
                case Target.Article:
                case Target.Category:
                    // Both target kinds build the same FilterArtikel, and filterTarget is left at
                    // its default, so the caller has to set FilterTarget after Create. Only shopId
                    // is set here.
                    return new FilterArtikel { shopId = shop};
            }

            // Reached only for a Target value outside the declared members, for example one cast
            // from an int. Callers get null, not an exception.
            return null;
        }

        /**
         * Filter ausführen.
         */
        public abstract void Apply(Artikel artikel);

        /**
         * Zugehörige Id
         */
        public long Id
        {
            get { return id; }
            set { id = value; }
        }

        /**
         * Gibt den Typ des Filters an
         */
        public virtual byte Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /**
         * Filtertarget
         */
        public Target FilterTarget
        {
            get
            {
                return filterTarget;
            }
            set
            {
                filterTarget = value;
            }
        }

        /**
         * Filter aktiviert ? 
         */
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
            }
        }

        /**
         * Filteraktion
         */
        public FilterAction Action
        {
            get
            {
                return action;
            }
            set
            {
                action = value;
            }
        }

        /**
         * Kompatibilität zu alten Versionen.
         */
        public bool Value
        {
            get
            {
                // True only for Activate. Any other action, including a value cast outside the
                // enum, reads as false.
                return this.action == FilterAction.Activate;
            }
        }

        /**
         * Position des Filters
         */
        public int Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        /**
         * Dictionary mit übersetzten Filternamen
         */
        public Dictionary<byte, string> FilterNames
        {
            get
            {
                // Returns the live dictionary, so entries added by callers change this filter's
                // names. There is no setter, so the instance is fixed for the filter's lifetime.
                return filterNames;
            }
        }

        /**
         * Shop Id
         */
        public int ShopId
        {
            get
            {
                return shopId;
            }
            set
            {
                shopId = value;
            }
        }

        /**
         * Optionen des Filters
         */
        public Dictionary<string, object> Options
        {
            get
            {
                return options;
            }
            set
            {
                // The setter accepts null, after which Options returns null. Assigning shares the
                // caller's dictionary, so later changes on either side are seen by both.
                options = value;
            }
        }
    }
}
