/*
 * Holds the connector's static lookup tables and its API key check. The tables cover character
 * replacements, two lists of HTML tag names, display names for shipping providers and attribute
 * names to exclude. ValidateCredentials stores the given key in the shared apiKey field, then
 * requests key information from the "misc/getKeyInfo" endpoint. A local flag is set by the success
 * and error callbacks, and its final value is returned. Any exception is logged as a warning with
 * the shop and results in false.
 */
using AutoMapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using Newtonsoft.Json.Linq;

namespace Draderel.Marketplace.Rakuten
{
    public partial class RakutenConnector : BatchMarketplaceConnector
    {
        /// <summary>
        /// Each key found in a string is replaced by its value. For example, "10 €™" becomes "10
        /// EUR". Quotes and the trademark and registered signs are removed.
        /// </summary>
        private static readonly Dictionary<string, string> variantTitelStringsToReplace = new Dictionary<string, string>
        {
            { "€", "EUR" },
            { "™", string.Empty },
            { "®", string.Empty },
            { "\"",string.Empty },
            { "'",string.Empty }
        };

        /// <summary>
        /// Tag names listed as not allowed. This includes script, style, form and frame elements.
        /// </summary>
        private static readonly List<string> disallowedTags = new List<string> {
            "applet",
            "button",
            "fieldset",
            "form",
            "frame",
            "frameset",
            "iframe",
            "input",
            "select",
            "script",
            "style",
            "textarea",
            "xmp"
        };

        /// <summary>
        /// Tag names listed as allowed, covering text formatting, lists, tables, links, images and
        /// embedded objects.
        /// </summary>
        private static readonly List<string> onlyAllowedTags = new List<string> {
            "a",
            "b",
            "blockquote",
            "br",
            "caption",
            "col",
            "colgroup",
            "div",
            "em",
            "font",
            "h1",
            "h2",
            "h3",
            "h4",
            "h5",
            "h6",
            "hr",
            "i",
            "img",
            "label",
            "li",
            "link",
            "param",
            "object",
            "ol",
            "p",
            "q",
            "s",
            "small",
            "span",
            "strike",
            "strong",
            "table",
            "tbody",
            "td",
            "th",
            "thead",
            "title",
            "tr",
            "u",
            "ul",
        };

        /// <summary>
        /// Maps six shipping providers to the carrier names written for this marketplace. A
        /// provider that is not a key here has no name in this table.
        /// </summary>
        private static readonly Dictionary<VersandDienstleister, string> allowedLogistiker = new Dictionary<VersandDienstleister, string>
        {
            // 0 DHL
            // 1 UPS
            // 2 DPD
            // 3 GLS
            // 4 Hermes
            // 5 Post

            { VersandDienstleister.Dhl, "DHL" },
            { VersandDienstleister.Hermes, "Hermes" },
            { VersandDienstleister.Ups, "UPS" },
            { VersandDienstleister.Dpd, "DPD" },
            { VersandDienstleister.Gls, "GLS" },
            { VersandDienstleister.Post, "Post" },
        };

        /// <summary>
        /// Attribute names to exclude: energy-label fields listed under both their German and
        /// English names.
        /// </summary>
        private static List<string> disallowedAttributes = new List<string>
        {
            "Produktgruppe",
            "Energielabel",
            "Energielabel Bis",
            "Energielabel Von",
            "Energielabel Bild",

            "energy_product_group",
            "energy_class_to",
            "energy_class_from",
            "energy_class_label",
        };

        /// <summary>
        /// Only param1 is read, as the API key; the other parameters are ignored.
        /// </summary>
        public override bool ValidateCredentials(object param1, object param2 = null, object param3 = null, object param4 = null)
        {
            try
            {
                // The dynamic cast makes the HasContent overload be chosen from param1's runtime
                // type.
                if (!TextUtils.HasContent((dynamic)param1))
                {
                    return false;
                }

                // The key is stored on the connector before it is checked, so apiKey keeps this
                // value even when the method returns false.
                apiKey = ((dynamic)param1).ToString();

                // Starts as true, so the result stays true unless a callback sets it to false.
                bool succeeded = true;
                // The request has no parameters. The first callback handles a parsed key-info
                // response, and the second receives errors.
                RequestJson("misc/getKeyInfo", new Dictionary<string, object> { }, success =>
                {
                    try
                    {
                        if (success.Key != null)
                        {
                            try
                            {
                                if (success.Key.Active == 1)
                                {
                                    try
                                    {
                                        if (success.Key.Permission != null)
                                        {
                                            try
                                            {
                                                // All three permissions must read "write" after
                                                // lowercasing and trimming. For example, " Write "
                                                // passes but "read" fails the whole check.
                                                if (success.Key.Permission.Orders.HasContent()
                                                    && success.Key.Permission.Orders.ToLower().Trim().Equals("write")
                                                    && success.Key.Permission.Products.HasContent()
                                                    && success.Key.Permission.Products.ToLower().Trim().Equals("write")
                                                    && success.Key.Permission.Categories.HasContent()
                                                    && success.Key.Permission.Categories.ToLower().Trim().Equals("write"))
                                                {
                                                    succeeded = true;
                                                    return;
                                                }
                                            }
                                            catch (Exception e) { Log.Warning(e, this.Shop); };
                                        }
                                    }
                                    catch (Exception e) { Log.Warning(e, this.Shop); };
                                }
                            }
                            catch (Exception e) { Log.Warning(e, this.Shop); };
                        }
                    }
                    catch (Exception e) { Log.Warning(e, this.Shop); };

                    // Reached when the key is missing, is not active (Active other than 1), or has
                    // no permission block. It is also reached when any permission is not write, or
                    // when a check throws.
                    succeeded = false;
                }, (errors, message, parameter) =>
                {
                    try
                    {
                        if (errors != null)
                        {
                            // Only the listed error codes set the flag to false. Any other error
                            // code leaves it unchanged.
                            foreach (var e in errors.Errors)
                            {
                                // ein fehlerhafter Schlüssel ist eingegeben worden
                                // Fehler: Authentifizierung fehlgeschlagen, da entweder der Webservice Key fehlerhaft ist, oder die Verbindung zum Webservice funktioniert
                                if (e.Code == 15 || e.Code == 16 || e.Code == 18 || e.Code == 37 || e.Code == 38)
                                {
                                    succeeded = false;
                                }
                            }
                        }
                    }
                    catch (Exception e) { Log.Warning(e, this.Shop); };
                });

                // Returns whatever the callbacks left in the flag. If neither callback assigned
                // it, the result is true.
                return succeeded;
            }
            catch (Exception e) { Log.Warning(e, this.Shop); }

            // Reached only when an exception escapes to the outer catch.
            return false;
        }
    }
}
