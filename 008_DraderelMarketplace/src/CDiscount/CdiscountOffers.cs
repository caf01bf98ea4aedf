using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using CDiscountAPI;

namespace Draderel.Marketplace.CDiscount
{
    public class CdiscountOffers
    {
        /// <summary>
        /// Offer creation mode to be used by the Cdiscount offer creation API
        /// </summary>
        public enum OfferCreationModeEnum
        {
            /// <summary>
            /// Submit Products(SKU),Stocks,Prices (Warning : associated with PURGE&REPLACE tag set to "false" it will impact only SKUs in the pack - that include Products,Stocks and Prices).<br></br>
            /// </summary>
            StockAndPrice = 0,

            /// <summary>
            /// Just Delete Products (You should resend the same file header only with Products concerned for SupprArt integration mode and not all the catalog - that include Products,Stocks,Prices<br></br>
            /// </summary>
            Delete = 1,

            /// <summary>
            /// Submit Products(SKU),Stocks,Prices (Warning : associated with PURGE&REPLACE tag set to "false" it will impact only SKUs in the pack - that include Products,Stocks and Prices) + Optimisation set (see DiscountCode and DiscountCode node)<br></br>
            /// </summary>
            AddSet = 2,
        }

        /// <summary>
        /// Purge the complete catalog of an Cdiscount Shop
        /// </summary>
        /// <param name="unicorn"></param>
        /// <param name="client"></param>
        /// <param name="header"></param>
        /// <param name="licenceKey"></param>
        /// <param name="shop"></param>
        public static void PurgeShop(DatabaseConnector unicorn, MarketplaceAPIServiceClient client, HeaderMessage header, string licenceKey, UShop shop)
        {
            // Set Shipping
            List<XElement> shippingInformationListXElements = new List<XElement>();
            // Registered mail
            shippingInformationListXElements.Add(new XElement("ShippingInformation",
                new XAttribute("AdditionalShippingCharges", "99"),
                new XAttribute("DeliveryMode", "Registered"),
                new XAttribute("ShippingCharges", "99")));
            // Tracked mail
            shippingInformationListXElements.Add(new XElement("ShippingInformation",
                new XAttribute("AdditionalShippingCharges", "99"),
                new XAttribute("DeliveryMode", "Tracked"),
                new XAttribute("ShippingCharges", "99")));

            // The purge sends a single placeholder offer with zero stock and valid prices. With
            // the Purge package type this replaces the catalog, leaving nothing buyable.
            List<XElement> offersList = new List<XElement>();
            XElement offerXElement = new XElement("Offer",
                new XAttribute("SellerProductId", "0001"), // Sku
                new XAttribute("ProductEan", "8006529299101"), // Ean of the Product
                new XAttribute("Price", "9999.99"), //Product offer Price (VAT include)
                new XAttribute("Stock", "0"), // Number of products in stock for this offer
                new XAttribute("ProductCondition", "5"), // Product condition (1 : Neuf,2 : Comme neuf,3 : TrÃ¨s bon Ã©tat,4 : Bon Ã©tat,5 : Etat moyen)
                new XAttribute("EcoPart", "0"), // Product  Ecotax fees amount to be submit only if higher than 0 (for Feance the declare VAT included)
                new XAttribute("DeaTax", "0"), // Product Environmental tax amount to be submit only if higher than 0 (for Feance the declare VAT included)
                new XAttribute("Vat", "0"), // Product  VAT amount to be submit only if higher than 0 and should contain max 2 decimals (ie : 55.00) !!!
                new XAttribute("StrikedPrice", "10000"), //The highest product offer Price (VAT include)
                new XAttribute("Comment", "DO NOT BUY!"), // l’état réel des Produit pour accompagner la condition déclarée. 160 Char Max
                new XAttribute("PreparationTime", "10"), // Product preparation time in days (max 15 days)
                new XElement("Offer.ShippingInformationList",
                    new XElement("ShippingInformationList",
                        new XAttribute("Capacity", string.Format("{0}", 1)),
                        shippingInformationListXElements)));
            // An empty task list is passed, so no product gets a package id recorded for a purge.
            offersList.Add(offerXElement);

            // Create zip package and upload
            // The Zero products in stock, but with valid prices requirement
            if (CdiscountUpload.CreateUploadDirectories(CdiscountUpload.PackageTypeEnum.Purge)) CdiscountUpload.CreateAndUploadZipPackage(unicorn, client, header, new List<ResultTask<Artikel>>(), licenceKey, shop, offersList, CdiscountUpload.PackageTypeEnum.Purge);
        }

        /// <summary>
        /// Send offer creation request to Cdiscount Client
        /// </summary>
        /// <param name="unicorn"></param>
        /// <param name="client"></param>
        /// <param name="header"></param>
        /// <param name="licenceKey"></param>
        /// <param name="shop"></param>
        /// <param name="createOfferList"></param>
        /// <param name="offerCreationMode"></param>
        public static bool SendOfferCreationRequest(DatabaseConnector unicorn, MarketplaceAPIServiceClient client, HeaderMessage header, string licenceKey, UShop shop, List<ResultTask<Artikel>> createOfferList, OfferCreationModeEnum offerCreationMode)
        {
            // Stays false when the upload directories cannot be created. In that case nothing is
            // uploaded.
            bool returnValue = false;
            List<XElement> offersList = new List<XElement>();

            CdiscountUpload.PackageTypeEnum packageType;
            // Delete offers travel in a StockAndPrice package, since deleting means setting zero
            // stock and a high price. Only AddSet, and any other value, uses a full Offers
            // package.
            switch (offerCreationMode)
            {
                case OfferCreationModeEnum.StockAndPrice:
                case OfferCreationModeEnum.Delete:
                    packageType = CdiscountUpload.PackageTypeEnum.StockAndPrice;
                    break;
                default:
                    packageType = CdiscountUpload.PackageTypeEnum.Offers;
                    break;
            }

            // Convert artikel to XElement offer list
            foreach (ResultTask<Artikel> artikel in createOfferList)
            {
                // Offers are built in the same order as createOfferList, so the package content
                // lines up with the task list handed to the upload.
                offersList.Add(CreateXElementOfferFromArtikel(artikel.Item, offerCreationMode));
            }

            // Create zip package and upload
            if (CdiscountUpload.CreateUploadDirectories(packageType))
                returnValue = CdiscountUpload.CreateAndUploadZipPackage(unicorn, client, header, createOfferList, licenceKey, shop, offersList, packageType);

            return returnValue;
        }

        /// <summary>
        /// Returns the package id where the artikel is stored in 
        /// </summary>
        /// <param name="unicorn"></param>
        /// <param name="shop"></param>
        /// <param name="artikel"></param>
        /// <returns></returns>
        public static long GetOffersPackageId(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            // -1 is returned whenever the stored option is missing, not numeric, or reading it
            // throws. Callers must treat -1 as "no package".
            long offerPackageId = -1;
            bool success = false;

            try
            {
                string tryParseString = UArtikel.GetOption(unicorn, shop, artikel, UArtikel.OptionNumber.Eigenschaft1);
                // An empty option leaves success false, so it also logs the format warning.
                if (!String.IsNullOrEmpty(tryParseString)) success = Int64.TryParse(tryParseString, out offerPackageId);
                if (!success) Log.Warning(string.Format("Incorrect Cdiscount Offers PackageId format: {0}", tryParseString), artikel);
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            return offerPackageId;
        }

        /// <summary>
        /// Checks if all the offers in the sellerProductIds list are active
        /// </summary>
        /// <param name="client"></param>
        /// <param name="header"></param>
        /// <param name="sellerProductIds"></param>
        /// <param name="offerCreationMode"></param>
        /// <returns></returns>
        public static bool OffersAreActive(MarketplaceAPIServiceClient client, HeaderMessage header, List<string> sellerProductIds, OfferCreationModeEnum offerCreationMode)
        {
            bool returnValue = true;

            // Define filter settings
            OfferFilter offerFilter = new OfferFilter {SellerProductIdList = sellerProductIds.ToArray()};
            OfferListMessage offerListMessage = client.GetOfferList(header, offerFilter);

            // Check if the offers are online
            if (offerListMessage == null)
            {
                Log.Warning("Cdiscount OfferListMessage was null!");
                return false;
            }

            OfferStateEnum offerStateToCheckFor = OfferStateEnum.Active;
            // Delete is confirmed by the offer reaching Archived state. The other modes expect
            // Active.
            switch (offerCreationMode)
            {
                case OfferCreationModeEnum.StockAndPrice:
                case OfferCreationModeEnum.AddSet:
                    offerStateToCheckFor = OfferStateEnum.Active;
                    break;
                case OfferCreationModeEnum.Delete:
                    offerStateToCheckFor = OfferStateEnum.Archived;
                    break;
            }

            // Every requested id must come back from the API. An id that comes back missing makes
            // the result false, and each returned offer must be in the expected state.
            foreach (string sellerProductId in sellerProductIds)
            {
                if (!offerListMessage.OfferList.Any(o => o.SellerProductId == sellerProductId))
                {
                    Log.Warning(String.Format("Cdiscount offer {0} is offline!", sellerProductId));
                    returnValue = false;
                }
            }

            foreach (Offer offer in offerListMessage.OfferList)
            {
                if (offer.OfferState == offerStateToCheckFor)
                {
                    Log.Verbose(String.Format("Cdiscount offer {0} is online.", offer.SellerProductId));
                }
                else
                {
                    Log.Warning(String.Format("Cdiscount offer {0} is offline!", offer.SellerProductId));
                    returnValue = false;
                }
            }
            
            return returnValue;
        }

        /// <summary>
        /// Create a Cdiscount offer XElement from an Artikel
        /// </summary>
        /// <param name="artikel"></param>
        /// <param name="offerCreationMode"></param>
        /// <returns></returns>
        private static XElement CreateXElementOfferFromArtikel(Artikel artikel, OfferCreationModeEnum offerCreationMode)
        {
            // Convert artikel to cdiscount artikel element
            CdiscountArtikel cdiscountArtikel = CdiscountConnector.AutoMapArtikelToCDiscountArtikel(artikel);
            List<XElement> shippingInformationListXElement = CdiscountConnector.GetShippingInformationAsList(cdiscountArtikel);
            XElement discountInformationXElement = CdiscountConnector.GetDiscountInformationAsXElement(cdiscountArtikel);

            // Initialize new dummy xml element
            XElement element = new XElement("Dummy");

            // Get prices
            decimal preis;
            decimal uvp;
            // A reduced price counts only when it is more than one cent below the regular price.
            // For example, Preis 20.00 with PreisReduziert 19.99 is not a reduction, so the code
            // falls through to the UVP check. Preis 20.00 with PreisReduziert 15.00 gives Price
            // 15.00 and StrikedPrice 20.00.
            if (cdiscountArtikel.PreisReduziert > 0)
            {
                if (cdiscountArtikel.PreisReduziert + new decimal(0.01) < cdiscountArtikel.Preis)
                {
                    uvp = cdiscountArtikel.Preis;
                    preis = cdiscountArtikel.PreisReduziert;
                }
                else if (cdiscountArtikel.PreisUvp > 0)
                {
                    // A UVP counts only when it exceeds Preis by more than one cent. Otherwise
                    // StrikedPrice equals Price, which means no strike-through is shown.
                    if(cdiscountArtikel.PreisUvp > cdiscountArtikel.Preis + new decimal(0.01))
                    {
                        uvp = cdiscountArtikel.PreisUvp;
                        preis = cdiscountArtikel.Preis;
                    }
                    else
                    {
                        preis = cdiscountArtikel.Preis;
                        uvp = cdiscountArtikel.Preis;
                    }
                }
                else
                {
                    preis = cdiscountArtikel.Preis;
                    uvp = cdiscountArtikel.Preis;
                }
            }
            else if (cdiscountArtikel.PreisUvp > 0)
            {
                if (cdiscountArtikel.PreisUvp > cdiscountArtikel.Preis + new decimal(0.01))
                {
                    uvp = cdiscountArtikel.PreisUvp;
                    preis = cdiscountArtikel.Preis;
                }
                else
                {
                    uvp = cdiscountArtikel.Preis;
                    preis = cdiscountArtikel.Preis;
                }
            }
            else
            {
                uvp = cdiscountArtikel.Preis;
                preis = cdiscountArtikel.Preis;
            }
            
            // The three modes send different attribute sets. StockAndPrice and Delete send only
            // sku, ean, price, stock and striked price, while AddSet sends the full offer. Any
            // unknown enum value leaves the "Dummy" element in place, and that element would then
            // be uploaded as is.
            switch (offerCreationMode)
            {
                case OfferCreationModeEnum.StockAndPrice:
                    element = new XElement("Offer",
                    new XAttribute("SellerProductId", $"{cdiscountArtikel.WawiId}"), // Sku
                    new XAttribute("ProductEan", $"{cdiscountArtikel.Ean}"), // Ean of the Product
                    new XAttribute("Price", $"{preis:F2}".Replace(',', '.')), //Product offer Price (VAT include)
                    new XAttribute("Stock", $"{(int) cdiscountArtikel.Lagerbestand}".Replace(',', '.')), // Number of products in stock
                    new XAttribute("StrikedPrice", $"{uvp:F2}".Replace(',', '.'))); // The highest product offer Price (VAT include)
                    break;
                // A delete is expressed as zero stock with a deliberately unattractive price. The
                // same 9999.99 and 10000.00 values are used in PurgeShop.
                case OfferCreationModeEnum.Delete:
                    element = new XElement("Offer",
                    new XAttribute("SellerProductId", $"{cdiscountArtikel.WawiId}"), // Sku
                    new XAttribute("ProductEan", $"{cdiscountArtikel.Ean}"), // Ean of the Product
                    new XAttribute("Price", "9999.99"), //Product offer Price (VAT include)
                    new XAttribute("Stock", "0"), // Number of products in stock
                    new XAttribute("StrikedPrice", "10000.00")); // The highest product offer Price (VAT include)
                    break;
                case OfferCreationModeEnum.AddSet:
                    element = new XElement("Offer",
                    new XAttribute("SellerProductId", $"{cdiscountArtikel.WawiId}"), // Sku
                    new XAttribute("ProductEan", $"{cdiscountArtikel.Ean}"), // Ean of the Product
                    new XAttribute("ProductCondition", (int) CdiscountConverters.ConvertProductCondition(cdiscountArtikel.Condition)), // Product condition (1 : Neuf,2 : Comme neuf,3 : Trés bon état,4 : Bon état,5 : Etat moyen)
                    new XAttribute("Price", $"{preis:F2}".Replace(',', '.')), //Product offer Price (VAT include)
                    new XAttribute("EcoPart", $"{cdiscountArtikel.EcoTax.Satz}".Replace(',', '.')), // Product  Ecotax fees amount to be submit only if higher than 0 (for France the declare VAT included)
                    new XAttribute("DeaTax", $"{cdiscountArtikel.DeaTax.Satz}".Replace(',', '.')), // Product Environmental tax amount to be submit only if higher than 0 (for France the declare VAT included)
                    new XAttribute("Vat", $"{cdiscountArtikel.MwSt.Satz}".Replace(',', '.')), // Product  VAT amount to be submit only if higher than 0 and should contain max 2 decimals (ie : 55.00) !!!
                    new XAttribute("Stock", $"{(int) cdiscountArtikel.Lagerbestand}".Replace(',', '.')), // Number of products in stock
                    new XAttribute("StrikedPrice", $"{uvp:F2}".Replace(',', '.')), // The highest product offer Price (VAT include)
                    new XAttribute("Comment", cdiscountArtikel.Anmerkung), // l’état réel des Produit pour accompagner la condition déclarée. 160 Char Max
                    new XAttribute("PreparationTime", $"{cdiscountArtikel.PreparationTime}"), // Product preparation time in days (max 15 days)
                    new XElement("Offer.ShippingInformationList",
                        new XElement("ShippingInformationList",
                            new XAttribute("Capacity", $"{shippingInformationListXElement.Count}"),
                            shippingInformationListXElement)));
                    break;
            }

            // Discount information if available
            if (discountInformationXElement != null) element.Add(new XElement("Offer.PriceAndDiscountList",
                new XElement("DiscountComponentList",
                    new XAttribute("Capacity", "1"),
                    discountInformationXElement)));

            return element;
        }

        /// <summary>
        /// Create a complete xml offer file
        /// </summary>
        /// <param name="offersList"></param>
        /// <param name="tempPath"></param>
        public static void CreateXmlOffersFile(List<XElement> offersList, string tempPath)
        {
            // Without a path nothing is written. The caller only sees the log entry, because no
            // exception is raised.
            if (String.IsNullOrEmpty(tempPath))
            {
                Log.Warning("Ciscount Error: File path null or empty.");
                return;
            }

            XNamespace pivotNamespace = XNamespace.Get("clr-namespace:Cdiscount.Service.OfferIntegration.Pivot;assembly=Cdiscount.Service.OfferIntegration");
            XNamespace xNamespace = XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml");
            XDocument xDoc = new XDocument(
                new XElement(pivotNamespace + "OfferPackage",
                    new XAttribute("Name", "OfferPackage"),
                    new XAttribute("PackageType", "Full"),
                    new XAttribute("PurgeAndReplace", "false"),
                    new XAttribute(XNamespace.Xmlns + "x", xNamespace),
                    new XElement("OfferPackage.Offers",
                        new XElement("OfferCollection",
                            new XAttribute("Capacity", $"{offersList.Count}"),
                            offersList))));

            try
            {
                // Save failures are logged and swallowed, so the caller cannot tell whether the
                // file exists.
                if (xDoc.Root != null)
                {
                    // Only unqualified descendants are moved into the parent's namespace. Because
                    // Descendants() walks in document order, each parent has already been renamed
                    // when its children are reached, so the root's pivot namespace spreads down
                    // the whole tree. Without this step the children would serialize with xmlns=""
                    // and sit outside the pivot namespace.
                    foreach (XElement element in xDoc.Root.Descendants().Where(n => n.Name.NamespaceName == ""))
                    {
                        element.Attributes("xmlns").Remove();
                        if (element.Parent != null) element.Name = element.Parent.Name.Namespace + element.Name.LocalName;
                    }
                }
                
                // Save to file as xml
                xDoc.Save(tempPath, SaveOptions.OmitDuplicateNamespaces);
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Create a complete xml stock and price file
        /// </summary>
        /// <param name="stockPriceList"></param>
        /// <param name="tempPath"></param>
        public static void CreateXmlStockAndPriceFile(List<XElement> stockPriceList, string tempPath)
        {
            XNamespace pivotNamespace = XNamespace.Get("clr-namespace:Cdiscount.Service.OfferIntegration.Pivot;assembly=Cdiscount.Service.OfferIntegration");
            XNamespace xNamespace = XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml");

            XDocument xDoc = new XDocument(
                new XElement(pivotNamespace + "OfferPackage",
                    new XAttribute("Name", "OffersCreation"),
                    new XAttribute("PackageType", "StockAndPrice"),
                    new XAttribute("PurgeAndReplace", "false"),
                    new XAttribute(XNamespace.Xmlns + "x", xNamespace),
                    new XElement("OfferPackage.Offers",
                        new XElement("OfferCollection",
                            new XAttribute("Capacity", $"{stockPriceList.Count}"),
                            stockPriceList))));

            try
            {
                if (xDoc.Root != null)
                {
                    // Same namespace propagation as in CreateXmlOffersFile. Document order
                    // guarantees each parent is renamed before its children, so every element ends
                    // up in the pivot namespace.
                    foreach (XElement element in xDoc.Root.Descendants().Where(n => n.Name.NamespaceName == ""))
                    {
                        element.Attributes("xmlns").Remove();
                        if (element.Parent != null) element.Name = element.Parent.Name.Namespace + element.Name.LocalName;
                    }
                }

                // Save to file as xml
                xDoc.Save(tempPath, SaveOptions.OmitDuplicateNamespaces);
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Returns if offer for artikel exists
        /// </summary>
        /// <param name="client"></param>
        /// <param name="header"></param>
        /// <param name="artikel"></param>
        /// <returns></returns>
        internal static bool OfferExists(MarketplaceAPIServiceClient client, HeaderMessage header, Artikel artikel)
        {
            // Define filter settings
            OfferFilter offerFilter = new OfferFilter { SellerProductIdList = new[] { artikel.WawiId.ToString() } };
            OfferListMessage offerListMessage = client.GetOfferList(header, offerFilter);
            // Both OperationSuccess and at least one matching offer are required. A failed call
            // counts as "does not exist".
            return offerListMessage.OperationSuccess && offerListMessage.OfferList.Length > 0;
        }

        /// <summary>
        /// Stores the package id the artikel was sent in
        /// </summary>
        /// <param name="unicorn"></param>
        /// <param name="shop"></param>
        /// <param name="artikel"></param>
        /// <param name="packageId"></param>
        public static void SetOfferPackageId(DatabaseConnector unicorn, UShop shop, List<ResultTask<Artikel>> artikel, long packageId)
        {
            // Each product is written separately, so one failure is logged and the loop moves on.
            // Products may therefore end up with mixed package ids.
            foreach (ResultTask<Artikel> artikelResultTask in artikel)
            {
                try
                {
                    UArtikel.SetOption(unicorn, shop, artikelResultTask.Item, UArtikel.OptionNumber.Eigenschaft1, packageId.ToString());
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            }
        }

        /// <summary>
        /// Check the offer transmission status
        /// e.g. check if the offer was correctly processed or if there was an error
        /// </summary>
        /// <param name="client"></param>
        /// <param name="header"></param>
        /// <param name="packageId"></param>
        /// <returns></returns>
        public static bool CheckOfferTransmissionStatus(MarketplaceAPIServiceClient client, HeaderMessage header, long packageId)
        {
            PackageFilter packageFilter = new PackageFilter() { PackageID = packageId };
            OfferIntegrationReportMessage responseMessage = client.GetOfferPackageSubmissionResult(header, packageFilter);
            // Only the error count decides the result. A package that is still processing with no
            // errors yet returns true.
            if (responseMessage.NumberOfErrors > 0)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append($"Ciscount Offer Package Submission Error for package '{packageId}':");
                foreach (Error error in responseMessage.ErrorList)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(error.Message);
                }
                // TrimEnd removes any trailing newline left by the final error message.
                Log.Warning(sb.ToString().TrimEnd('\r', '\n'));
                return false;
            }

            // No errors reported
            return true;
        }
    }
}
