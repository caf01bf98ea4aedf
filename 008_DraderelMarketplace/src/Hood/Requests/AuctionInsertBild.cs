/*
 * Builds an "auctionUpdate" request that attaches an image to the existing auction of each queued
 * article, then records each updated article in the local database. Callers queue articles with
 * AddArtikel and set unicorn and shop, which ParseResponse and SetSuccess pass to
 * UArtikel.Success. ToXml writes one auction node per non-null article: its auctionID (the
 * article's ShopId), an images node, and a referenceID (the article's WawiId). ParseResponse reads
 * back each auction the server reports as a success, matches it to a queued article by that
 * referenceID, stores the returned auctionID on the article and image, and records it. Both
 * ParseResponse and SetSuccess empty the queue when they finish, so a reused instance starts with
 * no articles.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Interface;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Extension;
using Draderel.Common.Upload;
using Draderel.Common.Exceptions;
using Draderel.Utils;


namespace Draderel.Marketplace.Hood.Requests
{
    internal class AuctionInsertBild : HoodRequest
    {
        /// <summary>
        /// Articles to send, in call order; emptied by ParseResponse and SetSuccess.
        /// </summary>
        private readonly List<Artikel> artikelList = new List<Artikel>();
        /// <summary>
        /// One image shared by every queued article: each AddArtikel(artikel, bild) call replaces
        /// it, so with several articles queued the last image is sent for all of them, and the list
        /// overload keeps whatever image is already set.
        /// </summary>
        private ArtikelBild artikelBild = new ArtikelBild();
        private bool renew = false;
        private bool useSecondCategory = false;
        /// <summary>
        /// Starts as "hide" until IfIsSoldOut is set.
        /// </summary>
        private string ifIsSoldOutOption = "hide";

        private string category;
        private string category2;
        private bool useBold = false;
        private bool useBackground = false;
        private bool useGallery = false;
        private bool useCategory = false;
        private bool useXXLImage = false;
        private bool useHomepage = false;
        private bool useHomepageImage = false;

        private bool usewireTransfer = false;
		private bool usecashOnDelivery = false;
		private bool usecash = false;
		private bool useescrow = false;
		private bool useseeDescription = false;
		private bool useclickAndBuy = false;
		private bool usepayPal = false;
		private bool usemoneyBookers = false;
		private bool usemoneyBookersEscrow = false;

		public bool success { get; set; }

        public string auctionID { get; set; }

        public UShop shop { get; set; }

        public DatabaseConnector unicorn { get; set; }

        /// <summary>
        /// Shipping method names mapped to double values, filled by callers.
        /// </summary>
        public Dictionary<string, double> shipmethodDic = new Dictionary<string, double>();


		public bool WireTransfer
		{
			get { return usewireTransfer; }
			set { usewireTransfer = value; }
		}

		public bool CashOnDelivery
		{
			get { return usecashOnDelivery; }
			set { usecashOnDelivery = value; }
		}

		public bool Cash
		{
			get { return usecash; }
			set { usecash = value; }
		}

		public bool Escrow
		{
			get { return useescrow; }
			set { useescrow = value; }
		}

		public bool SeeDescription
		{
			get { return useseeDescription; }
			set { useseeDescription = value; }
		}

		public bool ClickAndBuy
		{
			get { return useclickAndBuy; }
			set { useclickAndBuy = value; }
		}

		public bool PayPal
		{
			get { return usepayPal; }
			set { usepayPal = value; }
		}

		public bool MoneyBookers
		{
			get { return usemoneyBookers; }
			set { usemoneyBookers = value; }
		}

		public bool MoneyBookersEscrow
		{
			get { return usemoneyBookersEscrow; }
			set { usemoneyBookersEscrow = value; }
		}


        /// <summary>
        /// The API function named in the request; images are added by updating an auction that
        /// already exists, identified by the auctionID written in ToXml.
        /// </summary>
        public override string FunctionName
        {
            get { return "auctionUpdate"; }
        }

        /// <summary>
        /// Queues one article and makes bild the image for every queued article, including ones
        /// added earlier.
        /// </summary>
        public void AddArtikel(Artikel artikel, ArtikelBild bild)
        {
            artikelList.Add(artikel);
            artikelBild = bild;
        }

        /// <summary>
        /// Queues several articles at once without touching the current image.
        /// </summary>
        public void AddArtikel(List<Artikel> artikel)
        {
            artikelList.AddRange(artikel);
        }

        public string IfIsSoldOut
        {
            get { return ifIsSoldOutOption; }
            set { ifIsSoldOutOption = value; }
        }

        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        public string Category2
        {
            get { return category2; }
            set { category2 = value; }
        }

        public bool Renew
        {
            get { return renew; }
            set { renew = value; }
        }

        public bool UseSecondCategory
        {
            get { return useSecondCategory; }
            set { useSecondCategory = value; }
        }
        public bool UseBold
        {
            get { return useBold; }
            set { useBold = value; }
        }
        public bool UseBackground
        {
            get { return useBackground; }
            set { useBackground = value; }
        }
        public bool UseGallery
        {
            get { return useGallery; }
            set { useGallery = value; }
        }
        public bool UseCategory
        {
            get { return useCategory; }
            set { useCategory = value; }
        }
        public bool UseXXLImage
        {
            get { return useXXLImage; }
            set { useXXLImage = value; }
        }
        public bool UseHomepage
        {
            get { return useHomepage; }
            set { useHomepage = value; }
        }
        public bool UseHomepageImage
        {
            get { return useHomepageImage; }
            set { useHomepageImage = value; }
        }
        
        /// <summary>
        /// Appends one auction node per article to an auctions node, places that in the API
        /// container and returns the shared basisContainer document.
        /// </summary>
        protected override XmlDocument ToXml(UShop shop)
        {
            var data = CreateApiContainer();

            var auctionsNode = basisContainer.CreateElement("auctions");

            foreach (var artikel in artikelList)
            {
                // Null entries in the queue are skipped and produce no auction node.
                if (artikel != null)
                {
                    var auctionNode = basisContainer.CreateElement("auction");

                    var autionIDNode = basisContainer.CreateElement("auctionID");
                    // The auction is addressed by the article's ShopId, so the article must
                    // already carry the marketplace's auction ID.
                    autionIDNode.InnerText = artikel.ShopId;

                    var imagesNode = basisContainer.CreateElement("images");
                    // Image bytes take precedence over a URL; when bytes are present but their
                    // type is unknown, the images node stays empty and the URL is not sent either.
                    if (artikelBild.Image != null && artikelBild.Image.Length > 0)
                    {
                        var imageBase64Node = basisContainer.CreateElement("imageBase64");

                        // JPEG is the fallback content type, kept for any recognised type the
                        // switch does not list.
                        var contentType = "image/jpg";
                        var fileType = artikelBild.ToFile().Type;
                        if (fileType != MediaFileType.unknown)
                        {
                            switch (fileType)
                            {
                                case MediaFileType.JPG:
                                    contentType = "image/jpg";
                                    break;
                                case MediaFileType.GIF:
                                    contentType = "image/gif";
                                    break;
                                case MediaFileType.PNG:
                                    contentType = "image/png";
                                    break;
                                case MediaFileType.BMP:
                                    contentType = "image/bmp";
                                    break;
                                default:
                                    break;
                            }

                            // Sent as a data URI, e.g. a PNG becomes "data:image/png;base64,"
                            // followed by the Base64 of the raw bytes.
                            imageBase64Node.InnerText = $"data:{contentType};base64,{Convert.ToBase64String(artikelBild.Image)}";

                            imagesNode.AppendChild(imageBase64Node);
                        }
                    }
                    else if (TextUtils.HasContent(artikelBild.Url))
                    {
                        // Used only when there are no image bytes and the URL has content.
                        var imageURLNode = basisContainer.CreateElement("imageURL");
                        imageURLNode.InnerText = artikelBild.Url;
                        imagesNode.AppendChild(imageURLNode);
                    }

                    // Child order in the auction node is auctionID, images, then referenceID.
                    auctionNode.AppendChild(autionIDNode);
                    auctionNode.AppendChild(imagesNode);

                    var referenceIDNode = basisContainer.CreateElement("referenceID");
                    // The WawiId sent here comes back as referenceID and is how ParseResponse
                    // finds the article again.
                    referenceIDNode.InnerText = artikel.WawiId.ToString();
                    auctionNode.AppendChild(referenceIDNode);
                    auctionsNode.AppendChild(auctionNode);
                }
            }
          
            data.AppendChild(auctionsNode);
            basisContainer.AppendChild(data);

            return basisContainer;
        }

        /// <summary>
        /// Records every queued article as successful without reading any response and without
        /// changing its ShopId, then empties the queue.
        /// </summary>
        protected override void SetSuccess()
        {
            try
            {
                foreach (var artikel in artikelList)
                {
                    try
                    {
                        // A failure for one article is swallowed so the rest are still recorded.
                        var unihash = HashUtils.CalculateUnicornHash(artikel);
                        UArtikel.Success(unicorn, shop, artikel, artikelBild, unihash);
                    }
                    catch
                    {

                    }
                }
                // The queue is emptied only if the loop finishes; an exception outside the
                // per-article catch skips this step.
                artikelList.Clear();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Walks each /response/auction entry; one that fails to parse is skipped by its own catch
        /// while the others are still processed.
        /// </summary>
        protected override void ParseResponse(XmlDocument responseFromServer)
        {
            try
            {
                foreach (XmlNode nd in responseFromServer.SelectNodes("/response/auction"))
                {
                    try
                    {
                        // An entry without a status, referenceID or auctionID node throws on
                        // InnerText and is skipped.
                        if (nd.SelectSingleNode("status").InnerText.Equals("success"))
                        {
                            string hoodId = nd.SelectSingleNode("referenceID").InnerText;
                            string auctionId = nd.SelectSingleNode("auctionID").InnerText;

                            // Every queued article is checked, so several articles sharing one
                            // WawiId are all updated from the same entry.
                            foreach (var artikel in artikelList)
                            {
                                // A referenceID that is not a number throws here, and the catch
                                // then skips only this auction.
                                if (artikel != null && artikel.WawiId == Convert.ToInt64(hoodId))
                                {
                                    // The hash is taken before ShopId is replaced with the
                                    // returned auctionID.
                                    var unihash = HashUtils.CalculateUnicornHash(artikel);
                                    artikel.ShopId = auctionId;
                                    // The shared image gets the ID of the most recently matched
                                    // auction.
                                    artikelBild.ShopId = auctionId;
                                    UArtikel.Success(unicorn, shop, artikel, artikelBild, unihash);
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch { }
            // Runs even when parsing failed, so articles without a matching success entry are
            // dropped from the queue unrecorded.
            artikelList.Clear();
        }

        /// <summary>
        /// Errors are ignored here; the queue is left as it is.
        /// </summary>
        protected override void OnError(string error, string query)
        {

        }
    }
}
