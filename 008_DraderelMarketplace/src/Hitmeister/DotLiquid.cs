using System;
using System.Linq;
using Draderel.Utils;

namespace Draderel.Marketplace.Hitmeister
{
    /// <summary>
    /// One CSV feed line template (Liquid syntax, rendered by the DotLiquid package) with the feed's
    /// header line; HeaderHash tells a changed header apart from the one stored in the settings.
    /// </summary>
    public class DotLiquid
    {
        private readonly global::DotLiquid.Template template;

        public string Header { get; }

        public string HeaderHash => HashUtils.CalculateMd5Hash(Header);

        public DotLiquid(string template, string header)
        {
            this.template = global::DotLiquid.Template.Parse(template);
            Header = header;
        }

        /// <summary>
        /// Renders the line for an object; the template names its public properties in camelCase
        /// (ListingPrice as listingPrice).
        /// </summary>
        public string Render(object model)
        {
            var hash = new global::DotLiquid.Hash();
            if (model != null)
            {
                foreach (var property in model.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
                {
                    var value = property.GetValue(model);
                    hash[char.ToLowerInvariant(property.Name[0]) + property.Name.Substring(1)] = value is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : value;
                }
            }
            return template.Render(hash);
        }
    }
}
