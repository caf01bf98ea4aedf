using System;
using System.Linq;
using System.Reflection;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Logistican
{
    /// <summary>
    /// Picks the connector of a logistics shop by type name: the marketplace name plus
    /// "connector", ignoring case (Shipcloud gives ShipcloudConnector).
    /// </summary>
    public static class LogisticanConnectors
    {
        public static LogisticanConnector Create(UShop shop)
        {
            var name = $"{shop.Marketplace}connector".ToLower();
            var type = Assembly.GetExecutingAssembly().GetTypes()
                .FirstOrDefault(t => t.Name.ToLower().Equals(name) && typeof(LogisticanConnector).IsAssignableFrom(t));
            if (type == null)
                throw new NotSupportedException($"No logistican connector for {shop.Marketplace}");
            return (LogisticanConnector)Activator.CreateInstance(type, shop);
        }
    }
}
