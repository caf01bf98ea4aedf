/*
 * Maps rows of the article filter table to Exchange.FilterArtikel objects and back. Each row
 * stores shop id, position, filter type, active flag and action name, plus two text columns whose
 * meaning depends on the filter type. The constructor that takes a FilterArtikel packs the
 * type-specific Options into those columns, and CreateFilter unpacks them again. The static
 * readers query rows and convert each one through CreateFilter, and Delete builds a row from a
 * filter with the same constructor before deleting it. For price adjustment, several settings are
 * packed into key=value pairs separated by '|'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Exchange;

namespace Draderel.Common.Database.Unicorn
{
    /// <summary>
    /// Option1 and Option2 carry all type-specific settings, so a new filter type needs matching
    /// cases in both the constructor and CreateFilter.
    /// </summary>
    public class UFilterArtikel : UnicornTable
    {
        public UFilterArtikel() : base(typeof(Columns))
        {

        }

        public override string TableName
        {
            get
            {
                return "tFilterArtikel";
            }
        }

        private int ShopId
        {
            get
            {
                return this.GetInt32((int)Columns.ShopId);
            }

            set
            {
                this[(int)Columns.ShopId] = value;
            }
        }

        private int Position
        {
            get
            {
                return this.GetInt32((int)Columns.Position);
            }

            set
            {
                this[(int)Columns.Position] = value;
            }
        }

        private int Filter
        {
            get
            {
                return this.GetInt32((int)Columns.Filter);
            }

            set
            {
                this[(int)Columns.Filter] = value;
            }
        }

        /// <summary>
        /// Stored as text; the base-class helpers DecodeStringBool and EncodeStringBool convert it
        /// to and from bool.
        /// </summary>
        private bool Active
        {
            get
            {
                return DecodeStringBool((int)Columns.Active);
            }

            set
            {
                EncodeStringBool((int)Columns.Active, value);
            }
        }

        /// <summary>
        /// Holds the name of a FilterAction member; CreateFilter parses it back with Enum.Parse.
        /// </summary>
        private string Action
        {
            get
            {
                return (string)this[(int)Columns.Action];
            }

            set
            {
                this[(int)Columns.Action] = value;
            }
        }

        private string Option1
        {
            get
            {
                return (string)this[(int)Columns.Option1];
            }

            set
            {
                this[(int)Columns.Option1] = value;
            }
        }

        private string Option2
        {
            get
            {
                return (string)this[(int)Columns.Option2];
            }

            set
            {
                this[(int)Columns.Option2] = value;
            }
        }

        /// <summary>
        /// Member values are the column indexes registered in RegisterColumns and used by the
        /// properties.
        /// </summary>
        public enum Columns { ID, ShopId, Position, Filter, Active, Action, Option1, Option2 }
        public enum Round { Commercial, Up, Down }
        public enum Even { x00, x00_x50, x99, x99_x49, x95, x95_x45 }
        public enum ExtraSequence { FixFirst, PercentFirst }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kId");
            RegisterColumn((int)Columns.ShopId, "kShopId");
            RegisterColumn((int)Columns.Position, "kPosition");
            RegisterColumn((int)Columns.Filter, "cFilter");
            RegisterColumn((int)Columns.Active, "cActive");
            RegisterColumn((int)Columns.Action, "cAction");
            RegisterColumn((int)Columns.Option1, "cOption1");
            RegisterColumn((int)Columns.Option2, "cOption2");
        }

        /// <summary>
        /// Liest alle Filterkonfigurationen ein
        /// </summary>
        /// <returns>Liste aller Filtereinstellungen</returns>
        public static Dictionary<long, List<Exchange.Filter>> GetAllByShop(DatabaseConnector unicorn)
        {
            // Rows are read in database order, not by Position, and grouped by shop id, with each
            // shop's list created on its first row; rows for shops 3, 7, 3 give key 3 with two
            // filters and key 7 with one.
            Dictionary<long, List<Exchange.Filter>> filters = new Dictionary<long, List<Exchange.Filter>>();

            foreach (var item in unicorn.Select<UFilterArtikel>().Execute())
            {
                if (!filters.ContainsKey(item.ShopId))
                {
                    filters.Add((long)item.ShopId, new List<Exchange.Filter>());
                }

                //Filter erstellen und ID mitgeben
                var filter = item.CreateFilter();
                filter.Id = item.Id;

                //Filter hinzufügen
                filters[(long)item.ShopId].Add(filter);
            }

            return filters;
        }

        /// <summary>
        /// Liest alle Filterkonfigurationen ein
        /// </summary>
        /// <param name="shop">Shop, in den der Artikel gelegt werden soll</param>
        /// <returns>Liste aller Filtereinstellungen</returns>
        public static List<Exchange.FilterArtikel> Get(DatabaseConnector unicorn, UShop shop)
        {
            // Unlike GetAllByShop, this reads one shop and orders the filters by Position.
            return unicorn.Select<UFilterArtikel>()
                          .Where(Columns.ShopId, shop.Id)
                          .OrderBy(Columns.Position)
                          .Execute().Select(uFilterArtikel => uFilterArtikel.CreateFilter())
                          .ToList();
        }

        public static Exchange.FilterArtikel GetPreisanpassungByShop(DatabaseConnector unicorn, UShop shop)
        {
            // Returns the shop's first price adjustment filter, or null when ExecuteFirst yields
            // no row; the type is compared as its byte value.
            return unicorn.Select<UFilterArtikel>()
                          .Where(Columns.ShopId, shop.Id)
                          .Where(Columns.Filter, (byte)Exchange.Filter.FilterType.Preisanpassung)
                          .ExecuteFirst()?.CreateFilter();
        }

        /// <summary>
        /// Encodes a filter into a row; Id is copied so the row carries the filter's identity, and
        /// a type without a case below leaves Option1 and Option2 unset.
        /// </summary>
        public UFilterArtikel(FilterArtikel filterArtikel) : base(typeof(Columns))
        {
            Id = filterArtikel.Id;
            this.ShopId = filterArtikel.ShopId;
            this.Position = filterArtikel.Position;
            this.Filter = filterArtikel.Type;
            this.Active = filterArtikel.IsActive;
            // Enum ToString stores the member name, which CreateFilter turns back into the value
            // with Enum.Parse.
            this.Action = filterArtikel.Action.ToString();

            // Each case copies the Options entries its type uses via ToString; Steuersatz and
            // Kreditkartenzahlung carry no options.
            switch (Filter)
            {
                case (byte)Exchange.Filter.FilterType.Manufacturer:
                    this.Option1 = filterArtikel.Options["Manufacturer"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Price:
                    this.Option1 = filterArtikel.Options["OverUnder"].ToString();
                    this.Option2 = filterArtikel.Options["Price"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Wert:
                    this.Option1 = filterArtikel.Options["OverUnder"].ToString();
                    this.Option2 = filterArtikel.Options["Delta"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Customer:
                    this.Option1 = filterArtikel.Options["Customer"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Preisanpassung:
                    //Option1 beschreiben
                    if (Convert.ToBoolean(filterArtikel.Options["ExtraChargeEnabled"]) || Convert.ToBoolean(filterArtikel.Options["ExtraPercentageEnabled"]))
                    {
                        // Option1 is written only if extra charge or extra percentage is enabled,
                        // and a missing amount is written as "0"; ExtraCharge 2 and
                        // ExtraPercentage 10 give "ExtraCharge=2|ExtraPercentage=10".
                        this.Option1 = string.Format("ExtraCharge={0}|ExtraPercentage={1}", filterArtikel.Options["ExtraCharge"] ?? "0", filterArtikel.Options["ExtraPercentage"] ?? "0");
                    }
                    else
                    {
                        this.Option1 = string.Empty;
                    }

                    //Option2 beschreiben
                    if (Convert.ToBoolean(filterArtikel.Options["SmoothEnabled"]) || Convert.ToBoolean(filterArtikel.Options["ExtraChargeEnabled"]) || Convert.ToBoolean(filterArtikel.Options["ExtraPercentageEnabled"]))
                    {
                        // Option2 holds rounding, smoothing, the three switches and the sequence
                        // whenever any switch is on; bools format as "True" or "False", which
                        // CreateFilter reads back with Convert.ToBoolean. With all switches off
                        // both columns end up empty.
                        this.Option2 = string.Format("Round={0}|Smooth={1}|SmoothEnabled={2}|ExtraChargeEnabled={3}|ExtraPercentageEnabled={4}|Sequence={5}",
                                                     filterArtikel.Options["Round"] ?? "0", filterArtikel.Options["Smooth"] ?? "0",
                                                     Convert.ToBoolean(filterArtikel.Options["SmoothEnabled"] ?? false),
                                                     Convert.ToBoolean(filterArtikel.Options["ExtraChargeEnabled"] ?? false),
                                                     Convert.ToBoolean(filterArtikel.Options["ExtraPercentageEnabled"] ?? false),
                                                     filterArtikel.Options["Sequence"] ?? "0");
                    }
                    else
                    {
                        this.Option2 = string.Empty;
                    }
                    break;
                // Copy and do-not-copy filters store the same WawiShop option in Option1; only the
                // type tells them apart.
                case (byte)Exchange.Filter.FilterType.Kopieren:
                    Option1 = filterArtikel.Options["WawiShop"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Nichtkopieren:
                    Option1 = filterArtikel.Options["WawiShop"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Lagerbestand:
                    Option1 = filterArtikel.Options["OverUnder"].ToString();
                    Option2 = filterArtikel.Options["Stock"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Ruhepreis:
                    Option1 = filterArtikel.Options["OverUnder"].ToString();
                    Option2 = filterArtikel.Options["Count"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Sonderpreis:
                    Option1 = filterArtikel.Options["OverUnder"].ToString();
                    Option2 = filterArtikel.Options["Count"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Merkmal:
                    Option1 = filterArtikel.Options["Property"].ToString();
                    Option2 = filterArtikel.Options["Text"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Lieferzeit:
                    Option1 = filterArtikel.Options["Delivery"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.LagerSchließen:
                    Option1 = filterArtikel.Options["Lager"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Steuersatz:
                    break;
                case (byte)Exchange.Filter.FilterType.Versandklasse:
                    Option1 = filterArtikel.Options["ShippingClass"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Artikelgewicht:
                    Option1 = filterArtikel.Options["OverUnder"].ToString();
                    Option2 = filterArtikel.Options["Artikelgewicht"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Versandgewicht:
                    Option1 = filterArtikel.Options["OverUnder"].ToString();
                    Option2 = filterArtikel.Options["Versandgewicht"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Zustand:
                    Option1 = filterArtikel.Options["Condition"].ToString();
                    break;
                case (byte)Exchange.Filter.FilterType.Kreditkartenzahlung:
                    break;
            }
        }

        /// <summary>
        /// Decodes this row into a new FilterArtikel. Numeric options that do not parse are left
        /// out of Options instead of failing, but an action name that is null or not a FilterAction
        /// member makes Enum.Parse throw.
        /// </summary>
        public Exchange.FilterArtikel CreateFilter()
        {
            //Neuen Filter erstellen
            FilterArtikel filterArtikel = new FilterArtikel()
            {
                Id = Id,
                IsActive = this.Active,
                Action = (Exchange.Filter.FilterAction)Enum.Parse(typeof(Exchange.Filter.FilterAction), this.Action),
                Position = this.Position,
                ShopId = this.ShopId,
                Type = Convert.ToByte(this.Filter)
            };

            //Filterdaten zusammenbauen
            switch (filterArtikel.Type)
            {
                case (byte)Exchange.Filter.FilterType.Manufacturer:
                    // Only numeric text is copied, and it stays a string because the parsed number
                    // is discarded; a null or non-numeric Option1 leaves the key absent.
                    if (long.TryParse(Option1, out _))
                    {
                        filterArtikel.Options["Manufacturer"] = Option1;
                    }
                    break;
                case (byte)Exchange.Filter.FilterType.Price:
                    // OverUnder is always set, with null becoming an empty string; the number in
                    // Option2 is kept only if double.TryParse accepts it, which uses the current
                    // culture.
                    filterArtikel.Options["OverUnder"] = Option1 ?? string.Empty;
                    if (double.TryParse(Option2, out _))
                    {
                        filterArtikel.Options["Price"] = Option2;
                    }
                    break;
                case (byte)Exchange.Filter.FilterType.Wert:
                    filterArtikel.Options["OverUnder"] = Option1 ?? string.Empty;
                    if (double.TryParse(Option2, out _))
                    {
                        filterArtikel.Options["Delta"] = Option2;
                    }
                    break;
                case (byte)Exchange.Filter.FilterType.Customer:
                    if (long.TryParse(Option1, out _))
                    {
                        filterArtikel.Options["Customer"] = Option1;
                    }
                    break;
                case (byte)Exchange.Filter.FilterType.Preisanpassung:
                    // Only two empty strings select the all-off branch; if both columns are null,
                    // the parse branch runs on "|" and adds no keys, switches included.
                    if (!(Option1 == string.Empty && Option2 == string.Empty))
                    {
                        // Both columns are joined so that one loop handles them: Option1
                        // "ExtraCharge=2|ExtraPercentage=10" with Option2 "" gives the parts
                        // "ExtraCharge=2", "ExtraPercentage=10" and an empty one, which is
                        // skipped.
                        foreach (string item in ((Option1 ?? string.Empty) + "|" + (Option2 ?? string.Empty)).Split(new char[] { '|' }))
                        {
                            if (!String.IsNullOrEmpty(item) && item.Contains("="))
                            {
                                // The key is the text before the first '=' and the value the text
                                // up to the second, so a value containing '=' ends at that sign.
                                string key = item.Split('=')[0];
                                string value = item.Split('=')[1];

                                if (!String.IsNullOrEmpty(key) && !String.IsNullOrEmpty(value))
                                {
                                    // The three switches are stored as bool; Convert.ToBoolean
                                    // accepts "True" and "False" in any letter case and throws
                                    // FormatException on other text. All other keys stay strings.
                                    if (key.Equals("SmoothEnabled") || key.Equals("ExtraChargeEnabled") || key.Equals("ExtraPercentageEnabled"))
                                    {
                                        // A key that occurs again later in the joined text
                                        // overwrites the earlier value.
                                        if (filterArtikel.Options.ContainsKey(key))
                                        {
                                            filterArtikel.Options[key] = Convert.ToBoolean(value);
                                        }
                                        else
                                        {
                                            filterArtikel.Options.Add(key, Convert.ToBoolean(value));
                                        }
                                    }
                                    else
                                    {
                                        if (filterArtikel.Options.ContainsKey(key))
                                        {
                                            filterArtikel.Options[key] = value;
                                        }
                                        else
                                        {
                                            filterArtikel.Options.Add(key, value);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // This is what the constructor writes when every switch is off, so such a
                        // filter reads back with explicit false values.
                        filterArtikel.Options["SmoothEnabled"] = false;
                        filterArtikel.Options["ExtraChargeEnabled"] = false;
                        filterArtikel.Options["ExtraPercentageEnabled"] = false;
                    }
                    break;
                // Both copy variants decode the same WawiShop option, kept only if it is integral.
                case (byte)Exchange.Filter.FilterType.Kopieren:
                    if (long.TryParse(Option1, out _))
                    {
                        filterArtikel.Options["WawiShop"] = Option1;
                    }
                    break;
                case (byte)Exchange.Filter.FilterType.Nichtkopieren:
                    if (long.TryParse(Option1, out _))
                    {
                        filterArtikel.Options["WawiShop"] = Option1;
                    }
                    break;
                case (byte)Exchange.Filter.FilterType.Lagerbestand:
                    filterArtikel.Options["OverUnder"] = Option1 ?? string.Empty;
                    if (double.TryParse(Option2, out _))
                    {
                        filterArtikel.Options["Stock"] = Option2;
                    }
                    break;
                case (byte)Exchange.Filter.FilterType.Ruhepreis:
                    filterArtikel.Options["OverUnder"] = Option1 ?? string.Empty;
                    // Count must parse as an int, so text such as "2.5" is dropped.
                    if (int.TryParse(Option2, out _))
                    {
                        filterArtikel.Options["Count"] = Option2;
                    }
                    break;
                case (byte)Exchange.Filter.FilterType.Sonderpreis:
                    filterArtikel.Options["OverUnder"] = Option1 ?? string.Empty;
                    if (int.TryParse(Option2, out _))
                    {
                        filterArtikel.Options["Count"] = Option2;
                    }
                    break;
                case (byte)Exchange.Filter.FilterType.Merkmal:
                    filterArtikel.Options["Property"] = Option1 ?? string.Empty;
                    filterArtikel.Options["Text"] = Option2 ?? string.Empty;
                    break;
                case (byte)Exchange.Filter.FilterType.Lieferzeit:
                    // Copied without validation, so Delivery may be null.
                    filterArtikel.Options["Delivery"] = Option1;
                    break;
                case (byte)Exchange.Filter.FilterType.LagerSchließen:
                    if (long.TryParse(Option1, out _))
                    {
                        filterArtikel.Options["Lager"] = Option1;
                    }
                    break;
                case (byte)Exchange.Filter.FilterType.Versandklasse:
                    if (long.TryParse(Option1, out _))
                    {
                        filterArtikel.Options["ShippingClass"] = Option1;
                    }
                    break;
                // Weight filters follow the Price pattern: OverUnder is always set, and the weight
                // is kept only if it parses as a double.
                case (byte)Exchange.Filter.FilterType.Artikelgewicht:
                    filterArtikel.Options["OverUnder"] = Option1 ?? string.Empty;
                    if (double.TryParse(Option2, out _))
                    {
                        filterArtikel.Options["Artikelgewicht"] = Option2;
                    }
                    break;
                case (byte)Exchange.Filter.FilterType.Versandgewicht:
                    filterArtikel.Options["OverUnder"] = Option1 ?? string.Empty;
                    if (double.TryParse(Option2, out _))
                    {
                        filterArtikel.Options["Versandgewicht"] = Option2;
                    }
                    break;
                case (byte)Exchange.Filter.FilterType.Zustand:
                    if (long.TryParse(Option1, out _))
                    {
                        filterArtikel.Options["Condition"] = Option1;
                    }
                    break;
                // Like types without any case here, this one adds no options.
                case (byte)Exchange.Filter.FilterType.Kreditkartenzahlung:
                    break;
            }

            //Neuen Filter zurückgeben
            return filterArtikel;
        }

        public static void Delete(DatabaseConnector unicorn, UShop shop, Exchange.FilterArtikel filter)
        {
            // The row is built with the encoding constructor, so it carries the filter's Id and
            // reads its type-specific Options as saving does, and is then passed to the
            // connector's delete.
            TableObject item = new UFilterArtikel(filter);
            unicorn.Delete(item).Execute();
        }
    }
}
