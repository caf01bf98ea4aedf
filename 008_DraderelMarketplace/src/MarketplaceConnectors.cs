/*
 * Picks a connector class for a shop by matching type names in this assembly against the shop's
 * marketplace, falling back to DummyConnector, and keeps one connector per marketplace for feature
 * queries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Marketplace.Dummy;

namespace Draderel.Marketplace
{
    public static class MarketplaceConnectors
    {
        /// <summary>
        /// Filled only by Supports; Create never reads it.
        /// </summary>
        private static readonly Dictionary<Marketplaces, MarketplaceConnector> CachedConnectors = new Dictionary<Marketplaces, MarketplaceConnector>();

        public static MarketplaceConnector Create(UShop shop)
        {
            try
            {
                foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
                {
                    try
                    {
                        // Case-insensitive match: a marketplace value Foo selects a type named
                        // FooConnector, which needs a constructor taking a UShop; a match not
                        // deriving from MarketplaceConnector gives null from the as cast.
                        if (t.Name.ToLower().Equals(string.Format("{0}connector", shop.Marketplace.ToString().ToLower())))
                            return Activator.CreateInstance(t, shop) as MarketplaceConnector;
                    }
                    catch (StackOverflowException ex)
                    {
                        Log.Error("StackOverflowException on load assemblies for connector for {0}", shop.Marketplace, shop);
                        Log.Error(ex, shop);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Could not load connector for {0}", shop.Marketplace, shop);
                Log.Error(ex, shop);
            }

            // Reached when no type matched or when an exception, including one from Activator,
            // escaped the scan.
            return new DummyConnector(shop);
        }

        public static bool Supports(UShop shop, Features feature)
        {
            MarketplaceConnector connector;
            // The first shop seen for a marketplace decides the cached connector; later shops with
            // that marketplace reuse it.
            if (CachedConnectors.ContainsKey(shop.Marketplace))
                connector = CachedConnectors[shop.Marketplace];
            else
            {
                connector = Create(shop);
                CachedConnectors[shop.Marketplace] = connector;
            }
            return connector.Supports(feature);
        }
    }
}
