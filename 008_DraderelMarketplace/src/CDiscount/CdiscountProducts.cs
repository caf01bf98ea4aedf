/*
 * Turns articles into Cdiscount product-creation XML and reports on submitted product packages.
 * SendProductCreationRequest maps each article to a Product element and passes the list to
 * CdiscountUpload, which writes it through CreateXmlProductsFile, zips it, submits it and stores
 * the returned package id on every article through SetProductPackageId. The other public methods
 * query the Cdiscount client afterwards: ProductExists looks up an article by EAN, and
 * LogProductCreationStatus and CheckProductTransmissionStatus read a package's submission result.
 * Most failures are logged as warnings rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CDiscountAPI;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Marketplace.CDiscount
{
    public partial class CdiscountProducts
    {
        /// <summary>
        /// Builds every Product element before any directory or file work starts, so a mapping
        /// exception escapes this method uncaught. The same artikelList goes on to the upload so
        /// the package id can be stored for each article. The result is false if the staging
        /// folders cannot be created, and otherwise whatever the zip, upload and submit step
        /// returns.
        /// </summary>
        public static bool SendProductCreationRequest(DatabaseConnector unicorn, MarketplaceAPIServiceClient client,
            HeaderMessage header, List<ResultTask<Artikel>> artikelList, string licenceKey, UShop shop)
        {
            bool result = false;
            var elements = new List<XElement>();
            foreach (var art in artikelList)
            {
                elements.Add(CreateXElementProductFromArtikel(art.Item));
            }

            // CreateUploadDirectories must run first: the content and _rels folders must exist
            // before the package files are written into them.
            if (CdiscountUpload.CreateUploadDirectories(CdiscountUpload.PackageTypeEnum.Products))
            {
                result = CdiscountUpload.CreateAndUploadZipPackage(unicorn, client, header, artikelList, licenceKey,
                    shop,
                    elements, CdiscountUpload.PackageTypeEnum.Products);
            }

            return result;
        }

        /// <summary>
        /// Maps the article to its Cdiscount form once, then nests the EAN, model property and
        /// picture collections as child elements named in "Product.X" property-element style.
        /// </summary>
        private static XElement CreateXElementProductFromArtikel(Artikel artikel)
        {
            var cArt = CdiscountConnector.AutoMapArtikelToCDiscountArtikel(artikel);
            var eanList = GetEanList(cArt);
            var modelProts = GetModelProperties(cArt);
            var pics = GetPictures(cArt);

            // SellerProductFamily, SellerProductColorName, Size and Model pass the whole mapped
            // article, as no field of it holds them. The Size value swaps commas for dots, so a
            // value such as "42,5" is sent as "42.5". SellerProductId is the WawiId, the same id
            // the offers are sent with.
            return new XElement("Product",
                new XAttribute("BrandName", $"{cArt.Hersteller}"),
                new XAttribute("SellerProductFamily", $"{cArt}"),
                new XAttribute("SellerProductColorName", cArt),
                new XAttribute("Size", $"{cArt}".Replace(',', '.')),
                new XAttribute("Description", $"{cArt.Beschreibung}"),
                new XAttribute("LongLabel", $"{cArt.Name}"),
                new XAttribute("Model", $"{cArt}"),
                new XAttribute("ProductKind", $"{cArt.ProductNature}"),
                new XAttribute("CategoryCode", $"{cArt.CategoryCode}"),
                new XAttribute("SellerProductId", cArt.WawiId),
                new XAttribute("ShortLabel", $"{cArt.KurzBeschreibung}"),
                new XAttribute("EncodedMarketingDescription", $"{cArt.Beschreibung}"),
                new XElement("Product.EanList", eanList),
                new XElement("Product.ModelProperties", modelProts),
                new XElement("Product.Pictures", pics));
        }

        /// <summary>
        /// Searches by the article's single EAN. The result is true only when the call succeeds and
        /// no returned entry has HasError set. A successful call with an empty product list also
        /// gives true, because Any finds nothing. A failed call gives false.
        /// </summary>
        public static bool ProductExists(MarketplaceAPIServiceClient client, HeaderMessage header, Artikel artikel)
        {
            var idReq = new IdentifierRequest
            {
                IdentifierType = IdentifierTypeEnum.EAN,
                ValueList = new[] { artikel.Ean }
            };

            var result = client.GetProductListByIdentifier(header, idReq);
            if (result.OperationSuccess)
                return !result.ProductListByIdentifier.Any(p => p.HasError);
            return false;
        }

        public static void LogProductCreationStatus(MarketplaceAPIServiceClient client, HeaderMessage header,
            long packageId,
            Artikel artikel)
        {
            // A negative id means no package is known; GetProductPackageId returns -1 when the
            // stored option is empty or unreadable. The method returns here without calling the
            // service.
            if (packageId < 0)
            {
                return;
            }

            var status = GetProductCreationStatus(client, header, packageId);
            Log.Verbose($"Status of Cdiscount package {packageId}: {status}", artikel);
        }

        /// <summary>
        /// Logs the service's error message and its error list as warnings, then returns the
        /// integration status text whatever the errors were, so the caller always gets a status to
        /// log.
        /// </summary>
        private static string GetProductCreationStatus(MarketplaceAPIServiceClient client,
            HeaderMessage header, long packageId)
        {
            var filter = new PackageFilter { PackageID = packageId };
            var response = client.GetProductPackageSubmissionResult(header, filter);

            if (!string.IsNullOrEmpty(response.ErrorMessage))
            {
                Log.Warning(response.ErrorMessage);
            }

            if (response.ErrorList.Length > 0)
            {
                var sb = new System.Text.StringBuilder();
                sb.Append($"Cdiscount Product Package Submission Error for package '{packageId}':");
                foreach (Error error in response.ErrorList)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(error.Message);
                }

                // Trailing CR/LF characters are trimmed so that a message ending in a line break
                // does not add a blank line to the warning.
                Log.Warning(sb.ToString().TrimEnd('\r', '\n'));
            }

            return response.PackageIntegrationStatus;
        }

        /// <summary>
        /// Writes the products document to tempPath. The package root is in the Cdiscount pivot
        /// namespace, and the "x" prefix is bound to the XAML namespace. Capacity records how many
        /// Product elements the collection holds.
        /// </summary>
        public static void CreateXmlProductsFile(List<XElement> productsList, string tempPath)
        {
            var path = tempPath;
            XNamespace unNs =
                XNamespace.Get(
                    "clr-namespace:Cdiscount.Service.ProductIntegration.Pivot;assembly=Cdiscount.Service.ProductIntegration");
            XNamespace xaNs = XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml");

            var doc = new XDocument(
                new XElement(unNs + "ProductPackage",
                    new XAttribute("Name", "ProductCreation"),
                    new XAttribute(XNamespace.Xmlns + "x", xaNs),
                    new XElement("ProductPackage.Products",
                        new XElement("ProductCollection",
                            new XAttribute("Capacity", $"{productsList.Count}"),
                            productsList))));

            try
            {
                // Descendants are visited in document order, so each parent is already renamed
                // before its children are checked. For example, ProductPackage.Products takes the
                // root's namespace, then ProductCollection takes it from ProductPackage.Products,
                // and so on down to each Product. In the end, every element sits in the root
                // namespace instead of the empty one.
                if (doc.Root != null)
                    foreach (var xElem in doc.Root.Descendants().Where(
                        n => n.Name.NamespaceName == ""))
                    {
                        xElem.Attributes("xmlns").Remove();
                        if (xElem.Parent != null)
                            xElem.Name = xElem.Parent.Name.Namespace + xElem.Name.LocalName;
                    }

                // A failure to save is only logged. The caller then carries on and zips whatever
                // the content folder holds.
                doc.Save(path, SaveOptions.OmitDuplicateNamespaces);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Returns false and logs each error when the submission result reports any errors.
        /// Otherwise it returns true without looking at the integration status.
        /// </summary>
        internal static bool CheckProductTransmissionStatus(MarketplaceAPIServiceClient client, HeaderMessage header,
            long packageId)
        {
            var filter = new PackageFilter { PackageID = packageId };
            var response = client.GetProductPackageSubmissionResult(header, filter);

            if (response.NumberOfErrors > 0)
            {
                var sb = new System.Text.StringBuilder();
                sb.Append($"Ciscount Product Package Submission Error for package '{packageId}':");
                foreach (Error error in response.ErrorList)
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(error);
                }

                Log.Warning(sb.ToString().TrimEnd('\r', '\n'));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the package id stored on the article. An empty option keeps the -1 default. A
        /// non-numeric value leaves 0, because TryParse sets its out value to 0 on failure. Both
        /// cases log a warning. If reading the option throws, the exception is logged and -1 is
        /// returned.
        /// </summary>
        private static long GetProductPackageId(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            long packageId = -1;
            bool success = false;
            try
            {
                var packageIdString = UArtikel.GetOption(unicorn, shop, artikel,
                    UArtikel.OptionNumber.CdiscountImportId);
                if (!string.IsNullOrEmpty(packageIdString))
                {
                    success = long.TryParse(packageIdString, out packageId);
                }

                if (!success)
                {
                    Log.Warning($"Incorrect Cdiscount Product PackageId format: {packageIdString}", artikel);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            return packageId;
        }

        /// <summary>
        /// Every article in the batch gets the same package id, stored as text. A failure for one
        /// article is logged and the loop moves on to the next.
        /// </summary>
        public static void SetProductPackageId(DatabaseConnector unicorn, UShop shop,
            List<ResultTask<Artikel>> artikel,
            long packageId)
        {
            foreach (var art in artikel)
            {
                try
                {
                    UArtikel.SetOption(unicorn, shop, art.Item, UArtikel.OptionNumber.CdiscountImportId,
                        packageId.ToString());
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }
            }
        }
    }
}
