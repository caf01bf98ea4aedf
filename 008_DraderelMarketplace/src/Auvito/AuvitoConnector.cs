/*
 * Connects a shop to the Auvito SOAP service for article uploads, deletions, shop categories and
 * order retrieval. OnCreate must run first, because it loads the shop settings into re and fills
 * the shared login that every client call sends. Until then the login fields are unset. AddArtikel
 * and SetArtikel both pass the article to UploadArtikel, which builds one addItem request from the
 * article, its pictures and the payment flags in the settings, then reports back through the
 * callbacks. Orders are fetched per listed article or per VakoArtikel through
 * getTransactionsOnItem, and each winner becomes a Bestellung with its own article copy. Format
 * and overflow errors from parsing stored ids are caught and dropped rather than reported.
 */
namespace Draderel.Marketplace.Auvito
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Common.Database.Unicorn;
    using Common.Enums;
    using Common.Exceptions;
    using Common.Interface;
    using Common.Upload;
    using Common.Settings.Access;
    using Utils;

    public class AuvitoConnector : MarketplaceConnector
    {
        /// <summary>
        /// One service client, reused by every call on this connector instance.
        /// </summary>
        private readonly serverPortTypeClient client = new serverPortTypeClient();
        /// <summary>
        /// Credentials attached to every request. They stay empty until OnCreate fills them.
        /// </summary>
        private readonly LoginInformation login = new LoginInformation();

        public AuvitoConnector(UShop shop) : base(shop, "Auvito", new[]
        {
            Features.Orders,
            Features.Kategorien,
            Features.einstellungen,
            Features.artikel_eigenschaften_schreiben
        })
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // Reads this shop's settings once. Both the access data below and the payment flags
            // used later by UploadArtikel come from re.
            re = SettingsConnector.LoadSettings(unicorn, Shop, false);

            login.AuctionUsername = re.Access.To<AuvitoAccess>().Username;
            // Both passwords are sent as hashes from CalculateMd5Hash rather than as entered.
            login.AuctionPassword = re.Access.To<AuvitoAccess>().Password.CalculateMd5Hash();
            login.ServiceProvider = re.Access.To<AuvitoAccess>().Provider;
            login.ServicePassword = re.Access.To<AuvitoAccess>().ProviderPassword.CalculateMd5Hash();
            // With TestSpecified false, the serializer leaves the Test element out of the request,
            // so Test's value is not sent.
            login.Test = false;
            login.TestSpecified = false;
        }

        public override void AddArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            UploadArtikel(artikel, onSuccess, onError);
        }

        /// <summary>
        /// An update takes the same path as an add. The only difference is that the article's
        /// numeric ShopId is passed on as AuctionID.
        /// </summary>
        public override void SetArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            UploadArtikel(artikel, onSuccess, onError);
        }

        private void UploadArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            // Articles with VakoArtikel entries, or without any category, are skipped and no
            // callback is called. Only the first category is used, and it must already have a shop
            // id.
            if (artikel.VakoArtikel.Count == 0 && artikel.Kategorien.Count > 0)
            {
                var kategorie = artikel.Kategorien[0];

                if (kategorie.HasShopId)
                {
                    try
                    {
                        ResultType resultType;
                        // This default applies only when PortalId is empty. int.TryParse writes 0
                        // on failure, so a PortalId of "abc" gives 0, not 36790, while "1234"
                        // gives 1234.
                        var category1 = 36790;

                        if (artikel.PortalId.HasContent())
                            int.TryParse(artikel.PortalId, out category1);

                        // Stays 0 for an article without ShopId. A numeric ShopId is sent instead,
                        // so ShopId "5511" gives AuctionID 5511, and a non-numeric one also ends
                        // as 0 through TryParse.
                        var parentItemId = 0;

                        if (artikel.HasShopId)
                            int.TryParse(artikel.ShopId, out parentItemId);

                        // int.Parse of the category's ShopId can throw FormatException or
                        // OverflowException. The catch at the end drops either one, and neither
                        // callback is called.
                        var addItemRequestType = new AddItemRequestType
                        {
                            AuctionID = parentItemId,
                            Category1 = category1,
                            ShopCategoryID = int.Parse(kategorie.ShopId),
                            ShopCategoryIDSpecified = true,
                            ItemName = artikel.Name,
                            ItemDescription = artikel.Beschreibung,
                            StartPriceSpecified = true,
                            ShippingDetails =
                                artikel.Lieferzeit > 0 ? $"Lieferbar in ca {artikel.Lieferzeit} Tagen" : null,
                            ItemCount = (int)artikel.Lagerbestand,
                            ItemCountSpecified = true,
                            BuyerPaysShipping = true,
                            BuyerPaysShippingSpecified = true,
                            Currency = "EUR",
                            BuyNow = true,
                            BuyNowSpecified = true,
                            BuyNowPriceSpecified = true,
                            ReservePriceSpecified = true,
                            PrivateAuction = true,
                            PrivateAuctionSpecified = true,
                            PriceOffer = false,
                            PriceOfferSpecified = true,
                            VatRateSpecified = true,
                            Payment = new PaymentType
                            {
                                PayWithCreditCard = re.PaymentCreditCard,
                                PayWithCreditCardSpecified = true,
                                PayWithCash = re.PaymentCash,
                                PayWithCashSpecified = true,
                                PayWithCOD = re.PaymentCashOnDelivery,
                                PayWithCODSpecified = true,
                                PayWithMoneyXfer = re.PaymentWireTransfer,
                                PayWithMoneyXferSpecified = true,
                                AcceptEscrow = re.PaymentEscrow,
                                AcceptEscrowSpecified = true,
                                LookAtDescription = re.PaymentSeeDescription,
                                LookAtDescriptionSpecified = true,
                                PayPal = re.PaymentPayPal,
                                PayPalSpecified = true,
                                Moneybookers = re.PaymentMoneyBookers,
                                MoneybookersSpecified = true
                            }
                        };

                        // Each picture ends up either inline as Base64 in imageData or as an
                        // address in urls. uploadTasks collects pictures that have only bytes and
                        // must be uploaded before they have an address.
                        var imageData = new List<string>();
                        var urls = new List<string>();
                        var uploadTasks = new List<MediaUploadTask>();

                        // With fewer than 7 pictures, inline bytes win over a URL. With 7 or more,
                        // a URL wins, and pictures that have only bytes are queued for upload
                        // instead of being sent inline.
                        if (artikel.ArtikelBilder.Count < 7)
                        {
                            foreach (var artikelBild in artikel.ArtikelBilder)
                            {
                                if (artikelBild.Image != null && artikelBild.Image.Length > 0)
                                {
                                    imageData.Add(Convert.ToBase64String(artikelBild.Image));
                                }
                                else if (artikelBild.Url.HasContent())
                                {
                                    urls.Add(artikelBild.Url);
                                }
                            }
                        }
                        else
                        {
                            foreach (var artikelBild in artikel.ArtikelBilder)
                            {
                                if (artikelBild.Url.HasContent())
                                {
                                    urls.Add(artikelBild.Url);
                                }
                                else if (artikelBild.Image != null &&
                                         artikelBild.Image.Length > 0)
                                {
                                    uploadTasks.Add(new ArtikelBildUploadTask(artikelBild, licenceKey));
                                }
                            }
                        }

                        if (uploadTasks.Count > 0)
                        {
                            // Links the tasks into one node whose Finished flag the loop below
                            // waits on.
                            var uploadTask = LinkedUploadTask.LinkNodes(uploadTasks);

                            UploadManager.Addd(uploadTask);

                            // Blocks the calling thread until the linked task reports Finished.
                            // The item is only submitted after that.
                            while (!uploadTask.Finished)
                            {
                            }

                            // Rebuilt from scratch so that urls reflects each picture's Url after
                            // the uploads. A picture that still has no Url is left out.
                            urls.Clear();

                            foreach (var artikelBild in artikel.ArtikelBilder)
                            {
                                if (artikelBild.Url.HasContent())
                                {
                                    urls.Add(artikelBild.Url);
                                }
                            }
                        }

                        // Inline data and URLs are never sent together: if any picture went
                        // inline, pictures that have only a URL are dropped. For example, 3
                        // pictures, two with bytes and one with only a Url, send two PicUploads
                        // and no PicUrls.
                        if (imageData.Count > 0)
                        {
                            addItemRequestType.PicUploads = new PicUploadsType {PicUpload = imageData.ToArray()};
                        }
                        else
                        {
                            // Without inline data, PicUrls is always set, even to a zero-length
                            // array when no picture has a URL.
                            addItemRequestType.PicUrls = new PicUrlsType {PicUrl = urls.ToArray()};
                        }

                        // resultType is not read here. The outcome comes from the response's
                        // Success and Fault.
                        var addItemResponseType = client.addItem(out resultType, login, addItemRequestType);

                        if (addItemResponseType.Success.DecodeBool())
                        {
                            // DeleteArtikel and Bestellungen read an article's ShopId as this same
                            // kind of AuctionID.
                            onSuccess(addItemResponseType.AuctionID.ToString());
                        }
                        else
                        {
                            // The service's Fault text becomes an error list with a single entry.
                            onError(new ItemError(addItemResponseType.Fault).ToList());
                        }
                    }
                    catch (FormatException)
                    {
                    }
                    catch (OverflowException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Deletes by the article's ShopId, read as an AuctionID. Both callbacks receive null. A
        /// ShopId that is not a number, or is outside the int range, reaches neither callback.
        /// </summary>
        public override void DeleteArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            try
            {
                ResultType resultType;
                var deleteItemRequestType = new DeleteItemRequestType
                {
                    AuctionID = int.Parse(artikel.ShopId)
                };

                if (client.deleteItem(out resultType, login, deleteItemRequestType).Success)
                {
                    onSuccess(null);
                }
                else
                {
                    onError(null);
                }
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
        }

        /// <summary>
        /// Creates a shop category, nested under its parent when the parent's ShopId parses. On
        /// success the new id is written into kategorie.ShopId. onSuccess and onError are not
        /// called, so callers read the result from ShopId afterwards.
        /// </summary>
        public override void AddKategorie(Common.Interface.Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            ResultType resultType;
            var addShopCategoryRequestType = new AddShopCategoryRequestType
            {
                CategoryName = kategorie.Name
            };

            if (kategorie.OberKategorie != null && kategorie.OberKategorie.HasShopId)
            {
                try
                {
                    // If the parent's id fails to parse, CategoryParentSpecified stays false and
                    // the category is created without a parent instead of being abandoned.
                    addShopCategoryRequestType.CategoryParent = int.Parse(kategorie.OberKategorie.ShopId);
                    addShopCategoryRequestType.CategoryParentSpecified = true;
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            var addShopCategoryResponseType = client.setShopCategory(
                out resultType, login, addShopCategoryRequestType);

            if (addShopCategoryResponseType.Success)
            {
                kategorie.ShopId = addShopCategoryResponseType.InsertID.ToString();
            }
        }

        public override void SetKategorie(Common.Interface.Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        /// <summary>
        /// Reports each category returned by the service, in response order, with only ShopId
        /// filled from its ID. Names and parents are not mapped.
        /// </summary>
        public override void GetKategorie(Action<Common.Interface.Kategorie> onKategorie, bool reverse)
        {
            ResultType resultType;
            var shopCategoriesResponseType = client.getShopCategories(out resultType, login, new ShopCategoriesRequestType());

            foreach (var shopCategoryType in shopCategoriesResponseType.ShopCategoryContainer)
            {
                onKategorie(new Common.Interface.Kategorie {ShopId = shopCategoryType.ID.ToString()});
            }
        }

        public override void DeleteKategorie(Common.Interface.Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
        }

        /// <summary>
        /// Queries the service anew on every get: one transactions request per listed item of every
        /// article stored for this shop. All winners are collected as orders.
        /// </summary>
        public override List<Bestellung> Bestellungen
        {
            get
            {
                var bestellungen = new List<Bestellung>();
                var artikels = UArtikel.GetAll(unicorn, Shop, true);

                foreach (var artikel in artikels)
                {
                    // A null ShopId raises ArgumentNullException, and a bad one raises
                    // FormatException or OverflowException. Either way only the rest of this
                    // article is skipped, and orders already added for its earlier VakoArtikel are
                    // kept.
                    try
                    {
                        // An article without VakoArtikel is one listing under its own ShopId.
                        // Otherwise each VakoArtikel is its own listing, queried by its own
                        // ShopId.
                        if (artikel.VakoArtikel.Count == 0)
                        {
                            bestellungen.AddRange(CreateBestellungen(new TransactionsRequestType
                            {
                                AuctionID = int.Parse(artikel.ShopId)
                            }, artikel));
                        }
                        else
                        {
                            foreach (var vakoArtikel in artikel.VakoArtikel)
                            {
                                var transactionsRequestType = new TransactionsRequestType
                                {
                                    AuctionID = int.Parse(vakoArtikel.ShopId)
                                };

                                // Each order line needs an article holding just this one
                                // VakoArtikel, so a fresh copy of the parent gets only that entry
                                // added.
                                var art = new Artikel();
                                art.Init(artikel);
                                art.VakoArtikel.Add(vakoArtikel);

                                bestellungen.AddRange(CreateBestellungen(transactionsRequestType, art));
                            }
                        }
                    }
                    catch (ArgumentNullException)
                    {
                    }
                    catch (FormatException)
                    {
                    }
                    catch (OverflowException)
                    {
                    }
                }

                return bestellungen;
            }
        }

        private List<Bestellung> CreateBestellungen(TransactionsRequestType transactionsRequestType, Artikel artikel)
        {
            var bestellungen = new List<Bestellung>();
            ResultType resultType;
            // A null Winners yields an empty list. Otherwise one Bestellung is created per winner,
            // in response order.
            var transactionsResponseType = client.getTransactionsOnItem(out resultType, login, transactionsRequestType);

            if (transactionsResponseType.Winners != null)
            {
                foreach (var winnerType in transactionsResponseType.Winners)
                {
                    bestellungen.Add(CreateBestellung(winnerType, artikel));
                }
            }

            return bestellungen;
        }

        /// <summary>
        /// Turns one winner into an order: the buyer becomes the customer, the transaction id
        /// becomes ShopId, and the bought count becomes Menge. The buyer's Adress is expected to be
        /// present, while DeliveryAdress may be null.
        /// </summary>
        private Bestellung CreateBestellung(WinnerType winnerType, Artikel artikel)
        {
            var memberDetailsResponseType = winnerType.Buyer;
            var adress = memberDetailsResponseType.Adress;
            var deliveryAdress = memberDetailsResponseType.DeliveryAdress;

            var bestellung = new Bestellung
            {
                Shop = Shop.Convert(),
                ShopId = winnerType.TransactionID.ToString(),
                Zahlungsart = Zahlungsart.Marktplatz,
                Bestelldatum = winnerType.BuyDate,
                Kunde = new Kunde
                {
                    Kundennummer = memberDetailsResponseType.MemberID.ToString(),
                    Vorname = adress.Firstname,
                    Nachname = adress.Lastname,
                    Firma = adress.Company,
                    Email = memberDetailsResponseType.MemberEmail,
                    Adresse = new Common.Interface.Adresse
                    {
                        Straße = adress.Street,
                        Ort = adress.City,
                        PLZ = adress.Zip,
                        Land = Land.GetLand(adress.Country)
                    }
                }
            };

            // Without a separate delivery address, Lieferanschrift stays unset.
            if (deliveryAdress != null)
            {
                bestellung.Lieferanschrift = new Anschrift
                {
                    Vorname = deliveryAdress.Firstname,
                    Nachname = deliveryAdress.Lastname,
                    Firma = deliveryAdress.Company,
                    Adresse = new Common.Interface.Adresse
                    {
                        Straße = deliveryAdress.Street,
                        Ort = deliveryAdress.City,
                        PLZ = deliveryAdress.Zip,
                        Land = Land.GetLand(deliveryAdress.Country)
                    }
                };
            }

            // Each order gets its own copy, so setting Menge to this winner's CountItems leaves
            // the passed artikel and other orders alone. For example, two winners buying 1 and 3
            // produce two lines with Menge 1 and 3.
            var copy = new Artikel();
            copy.Init(artikel);
            copy.VakoArtikel.AddRange(artikel.VakoArtikel);
            copy.Menge = winnerType.CountItems;
            bestellung.Artikel.Add(copy);

            return bestellung;
        }

        /// <summary>
        /// No field checks are defined for this marketplace. Each Assert method returns a new empty
        /// list on every call.
        /// </summary>
        public override List<ArtikelBaseFields> AssertBase()
        {
            return new List<ArtikelBaseFields>();
        }

        public override List<ArtikelFields> AssertArtikel()
        {
            return new List<ArtikelFields>();
        }

        public override List<KategorieFields> AssertKategorien()
        {
            return new List<KategorieFields>();
        }
    }
}
