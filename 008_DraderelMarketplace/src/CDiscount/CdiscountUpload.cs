/*
 * Stages one upload package for a given package type in a temporary folder and submits it to
 * Cdiscount. The package holds the content XML, a _rels/.rels relationships part and a
 * [Content_Types].xml part. CreateUploadDirectories must run before CreateAndUploadZipPackage,
 * which writes these files, zips the type's folder, uploads the zip to blob storage and sends its
 * URI to the Cdiscount client. The returned package id is stored on the articles through
 * CdiscountOffers or CdiscountProducts. All package types share one base temp folder, and each
 * build deletes that folder when it finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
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
    public class CdiscountUpload
    {

        /// <summary>
        /// The zip name is one of these prefixes followed by the Unix time of the build and ".zip",
        /// so packages built in different seconds get distinct names.
        /// </summary>
        public const string StockAndPriceFileName = "draderelStockAndPrice";
        public const string OffersZipFileName = "draderelOffersIntegration";
        public const string ProductsZipFileName = "draderelProductsIntegration";
        /// <summary>
        /// Root URI that the submitted zip link is resolved against. It ends in a slash, so
        /// relative paths are appended to it.
        /// </summary>
        private static Uri BlobBasePath = new Uri("https://blobstore.example/cdiscount/");
        private const string ZipExtension = ".zip";

        /// <summary>
        /// Purge builds a full offer package with PurgeAndReplace set. It is zipped under the
        /// offers file name but uploaded under its own "Purge" folder.
        /// </summary>
        public enum PackageTypeEnum
        {
            Offers,
            Products,
            StockAndPrice,
            Purge
        }

        /// <summary>
        /// Selects a level of the temp layout: the shared base folder, the per-type folder that
        /// gets zipped, and the type's _rels and Content subfolders.
        /// </summary>
        public enum TempPathEnum
        {
            Base,
            UploadType,
            Rels,
            Content
        }

        /// <summary>
        /// All package types share one base temp folder. For example, Products content goes to
        /// &lt;temp&gt;/Draderel/Products/Content and its relations to
        /// &lt;temp&gt;/Draderel/Products/_rels.
        /// </summary>
        public static string GetTempPath(TempPathEnum name, PackageTypeEnum type)
        {
            var basePath = Path.Combine(Path.GetTempPath(), "Draderel");

            switch (name)
            {
                case TempPathEnum.Base:
                    return basePath;
                case TempPathEnum.UploadType:
                    return Path.Combine(basePath, type.ToString());
                case TempPathEnum.Rels:
                    return Path.Combine(basePath, type.ToString(), "_rels");
                case TempPathEnum.Content:
                    return Path.Combine(basePath, type.ToString(), "Content");
                default:
                    // Reached only for values outside the enum; CreateAndUploadZipPackage treats
                    // the empty path as an error.
                    return "";
            }
        }

        /// <summary>
        /// Path.CreateDirectory also creates any missing parents, so the per-type folder comes into
        /// being as the parent of Content and _rels. A failure is logged and reported as false
        /// instead of being thrown.
        /// </summary>
        public static bool CreateUploadDirectories(PackageTypeEnum type)
        {
            string basePath = GetTempPath(TempPathEnum.Base, type);
            string contentPath = GetTempPath(TempPathEnum.Content, type);
            string relsPath = GetTempPath(TempPathEnum.Rels, type);

            try
            {
                if (!Directory.Exists(basePath))
                {
                    Directory.CreateDirectory(basePath);
                }

                if (!Directory.Exists(contentPath))
                {
                    Directory.CreateDirectory(contentPath);
                }

                if (!Directory.Exists(relsPath))
                {
                    Directory.CreateDirectory(relsPath);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only if no step throws, the blob upload succeeds and Cdiscount returns a
        /// non-zero package id. The temp base folder is deleted in every case.
        /// </summary>
        public static bool CreateAndUploadZipPackage(DatabaseConnector unicorn, MarketplaceAPIServiceClient client,
            HeaderMessage header, List<ResultTask<Artikel>> artikelList, string licenceKey,
            UShop shop, List<XElement> list,
            PackageTypeEnum type)
        {
            bool success = true;
            var contentPath = GetTempPath(TempPathEnum.Content, type);

            var zipPath = "";
            var uploadContentPath = "";

            // Taken once, so the zip name and the submitted URI both carry the same timestamp.
            string timeUni = TimeUtils.DateTimeToUnix(DateTime.Now).ToString();

            var basePath = GetTempPath(TempPathEnum.Base, type);

            // With a base ending in "/", this gives <base>/<MD5 of licence key>/<shop id>.
            Uri relativeUri =
                new Uri(BlobBasePath, Path.Combine(HashUtils.CalculateMd5Hash(licenceKey), shop.Id.ToString()));

            try
            {
                // Each type writes its own XML into Content and picks a zip name in the base
                // folder. Every type except Products writes Offers.xml. An unknown type leaves
                // both paths empty, and the check below turns that into an exception.
                switch (type)
                {
                    case PackageTypeEnum.Purge:
                        CreatePurgeFile(list, Path.Combine(contentPath, "Offers.xml"));
                        zipPath = Path.Combine(basePath, OffersZipFileName + timeUni + ZipExtension);
                        uploadContentPath = GetTempPath(TempPathEnum.UploadType, type);
                        break;
                    case PackageTypeEnum.Products:
                        CdiscountProducts.CreateXmlProductsFile(list, Path.Combine(contentPath, "Products.xml"));
                        zipPath = Path.Combine(basePath, ProductsZipFileName + timeUni + ZipExtension);
                        uploadContentPath = GetTempPath(TempPathEnum.UploadType, type);
                        break;
                    case PackageTypeEnum.Offers:
                        CdiscountOffers.CreateXmlOffersFile(list, Path.Combine(contentPath, "Offers.xml"));
                        zipPath = Path.Combine(basePath, OffersZipFileName + timeUni + ZipExtension);
                        uploadContentPath = GetTempPath(TempPathEnum.UploadType, type);
                        break;
                    case PackageTypeEnum.StockAndPrice:
                        CdiscountOffers.CreateXmlStockAndPriceFile(list, Path.Combine(contentPath, "Offers.xml"));
                        zipPath = Path.Combine(basePath, StockAndPriceFileName + timeUni + ZipExtension);
                        uploadContentPath = GetTempPath(TempPathEnum.UploadType, type);
                        break;
                }

                // The shop id segment has no trailing slash, so resolving the type and file name
                // against it replaces that segment. The result is <base>/<MD5 of licence
                // key>/<type>/<zip name>. This is the same layout the upload call uses as the blob
                // name.
                relativeUri = new Uri(relativeUri,
                    Path.Combine(Enum.GetName(typeof(PackageTypeEnum), type), Path.GetFileName(zipPath)));

                // The exception is caught below, so the method returns false after cleanup.
                if (string.IsNullOrEmpty(uploadContentPath) || string.IsNullOrEmpty(zipPath))
                {
                    throw new Exception($"File Paths faulty: {uploadContentPath}, {zipPath}");
                }

                // The rels target is /Content/<name>.xml, naming the content file written above.
                CreateRelsFile(type == PackageTypeEnum.Products ? "Products" : "Offers", GetTempPath(TempPathEnum.Rels, type));
                // Written into the per-type folder, beside Content and _rels, so it sits at the
                // root of the zip.
                CreateContentFile(GetTempPath(TempPathEnum.UploadType, type));


                // Zips the per-type folder. The zip itself is written to the base folder, one
                // level up, so it is not included in its own archive.
                Zip.ZipIt(zipPath, "", uploadContentPath);

                // A failed upload only marks the result false. The link is still submitted to
                // Cdiscount afterwards.
                if (!AzureUtils.UploadFileToMarcosstorage1(zipPath, "cdiscount", Path.Combine(HashUtils.CalculateMd5Hash(licenceKey),
                    type.ToString(), Path.GetFileName(zipPath)), true))
                {
                    success = false;
                }

                // The link is sent even if an earlier step only logged a failure. A return of 0
                // means no package id came back.
                var packageId = SendLinkToCdiscount(client, header, relativeUri, type);

                // and save it to the db
                if (packageId != 0)
                {
                    // Offers and StockAndPrice ids are stored through CdiscountOffers and Products
                    // ids through CdiscountProducts. A Purge id is not stored, but it still counts
                    // as success.
                    switch (type)
                    {
                        case PackageTypeEnum.Offers:
                        case PackageTypeEnum.StockAndPrice:
                            CdiscountOffers.SetOfferPackageId(unicorn, shop, artikelList, packageId);
                            break;
                        case PackageTypeEnum.Products:
                            CdiscountProducts.SetProductPackageId(unicorn, shop, artikelList, packageId);
                            break;
                    }
                }
                else
                {
                    success = false;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
                success = false;
            }
            finally
            {
                try
                {
                    // Deleting the base folder recursively removes the zip and the staging folders
                    // of every package type. The next build must call CreateUploadDirectories
                    // again. A failure here is logged and does not change the result.
                    if (Directory.Exists(basePath))
                    {
                        Directory.Delete(basePath, true);
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }

            }

            return success;
        }

        /// <summary>
        /// Writes a full offer package with PurgeAndReplace set. The given elements go into the
        /// OfferCollection as they are, and Capacity is set to their count.
        /// </summary>
        private static void CreatePurgeFile(List<XElement> dummyElement, string path)
        {
            XNamespace unNs =
                XNamespace.Get("clr-namespace:Cdiscount.Service.OfferIntegration.Pivot;assembly=Cdiscount.Service.OfferIntegration");
            XNamespace xaNs = XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml");

            var doc = new XDocument(
                new XElement(unNs + "OfferPackage",
                    new XAttribute("Name", "OfferPackage"),
                    new XAttribute("PackageType", "Full"),
                    new XAttribute("PurgeAndReplace", "true"),
                    new XAttribute(XNamespace.Xmlns + "x", xaNs),
                    new XElement("OfferPackage.Offers",
                        new XElement("OfferCollection",
                            new XAttribute("Capacity", $"{dummyElement.Count}"),
                            dummyElement))));
            try
            {
                // The same renaming pass as for products: unqualified descendants take their
                // parent's namespace in document order, so all of them end up in the pivot
                // namespace.
                if (doc.Root != null)
                    foreach (var xElem in doc.Root.Descendants().Where(
                n => n.Name.NamespaceName == ""))
                    {
                        xElem.Attributes("xmlns").Remove();
                        if (xElem.Parent != null)
                            xElem.Name = xElem.Parent.Name.Namespace + xElem.Name.LocalName;
                    }
                doc.Save(path, SaveOptions.OmitDuplicateNamespaces);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Offers, StockAndPrice and Purge packages go through SubmitOfferPackage, and Products
        /// packages through SubmitProductPackage. A returned error message is only logged; the
        /// response's PackageId is returned either way. Any other type leaves the id at 0.
        /// </summary>
        private static long SendLinkToCdiscount(MarketplaceAPIServiceClient client, HeaderMessage header, Uri uri,
            PackageTypeEnum type)
        {
            long packageId = 0;

            switch (type)
            {
                case PackageTypeEnum.Offers:
                case PackageTypeEnum.StockAndPrice:
                case PackageTypeEnum.Purge:
                    var packageOfferRequest = new OfferPackageRequest();
                    packageOfferRequest.ZipFileFullPath = uri.ToString();

                    OfferIntegrationReportMessage packageOfferResponse =
                        client.SubmitOfferPackage(header, packageOfferRequest);

                    if (!string.IsNullOrEmpty(packageOfferResponse.ErrorMessage))
                    {
                        Log.Warning("Cdiscount OfferIntegrationReportMessage: " + packageOfferResponse.ErrorMessage);
                    }

                    packageId = packageOfferResponse.PackageId;
                    break;
                case PackageTypeEnum.Products:
                    var productPackageRequest = new ProductPackageRequest();
                    productPackageRequest.ZipFileFullPath = uri.ToString();

                    var productPackageResponse = client.SubmitProductPackage(header, productPackageRequest);

                    if (!string.IsNullOrEmpty(productPackageResponse.ErrorMessage))
                    {
                        Log.Warning("Cdiscount ProductsIntegrationReportMessage: " + productPackageResponse.ErrorMessage);
                    }

                    packageId = productPackageResponse.PackageId;
                    break;
            }

            return packageId;
        }


        /// <summary>
        /// Writes the .rels relationships part, whose single relationship points at
        /// /Content/&lt;content&gt;.xml. The Relationship element is moved into the relationships
        /// namespace by the renaming loop.
        /// </summary>
        private static void CreateRelsFile(string content, string tempPath)
        {
            XNamespace root = XNamespace.Get("http://schemas.openxmlformats.org/package/2006/relationships");

            var doc = new XDocument(
                new XElement(root + "Relationships",
                    new XElement("Relationship",
                        new XAttribute("Type", "http://cdiscount.com/uri/document"),
                        new XAttribute("Target", $"/Content/{content}.xml"))));
            try
            {
                if (doc.Root != null)
                    foreach (var xElem in doc.Root.Descendants().Where(
                        n => n.Name.NamespaceName == ""))
                    {
                        xElem.Attributes("xmlns").Remove();
                        if (xElem.Parent != null)
                            xElem.Name = xElem.Parent.Name.Namespace + xElem.Name.LocalName;
                    }

                doc.Save(Path.Combine(tempPath, ".rels"), SaveOptions.OmitDuplicateNamespaces);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Writes [Content_Types].xml, which maps the xml and rels extensions to their content
        /// types so that both parts in the zip have a declared type.
        /// </summary>
        private static void CreateContentFile(string tempPath)
        {
            XNamespace root = XNamespace.Get("http://schemas.openxmlformats.org/package/2006/content-types");

            var doc = new XDocument(
                new XElement(root + "Types",
                    new XElement("Default",
                        new XAttribute("Extension", "xml"),
                        new XAttribute("ContentType", "text/xml")),
                    new XElement("Default",
                        new XAttribute("Extension", "rels"),
                        new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml"))));
            try
            {
                if (doc.Root != null)
                    foreach (var xElem in doc.Root.Descendants().Where(
                        n => n.Name.NamespaceName == ""))
                    {
                        xElem.Attributes("xmlns").Remove();
                        if (xElem.Parent != null)
                            xElem.Name = xElem.Parent.Name.Namespace + xElem.Name.LocalName;
                    }

                doc.Save(Path.Combine(tempPath, "[Content_Types].xml"),
                    SaveOptions.OmitDuplicateNamespaces);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }
    }
}
