/*
 * Deletes a batch of auctions in one request and reports the outcome to each queued task. Articles
 * are queued with AddArtikel, and ToXml writes one auctionID per queued article. SetSuccess
 * reports each article's ShopId and ParseResponse reports null, and both empty the queue
 * afterwards. OnError turns the server's error text into ItemError lists and leaves the queue as
 * it is.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;

namespace Draderel.Marketplace.Hood.Requests
{
    class AuctionDelete : HoodRequest
    {
        public override string FunctionName =>"auctionDelete";

        private readonly List<ResultTask<Artikel>> artikelIds = new List<ResultTask<Artikel>>();
        public void AddArtikel(ResultTask<Artikel> artikel) => artikelIds.Add(artikel);

        protected override XmlDocument ToXml(Common.Database.Unicorn.UShop shop)
        {
            var requestContent = CreateApiContainer();
            var auctionsElement = basisContainer.CreateElement("auctions");
            foreach (var task in artikelIds)
            {
                var artikel = task.Item;
                var auctionElement = basisContainer.CreateElement("auction");
                var auctionIdElement = basisContainer.CreateElement("auctionID");
                auctionIdElement.InnerText = artikel.ShopId;
                auctionElement.AppendChild(auctionIdElement);

                auctionsElement.AppendChild(auctionElement);
                // Counts each auction written; with nothing queued the auctions element stays
                // empty and the count does not change.
                AuctionsCount++;
            }

            requestContent.AppendChild(auctionsElement);
            basisContainer.AppendChild(requestContent);

            return basisContainer;
        }
        protected override void SetSuccess()
        {
            try
            {
                foreach (var task in artikelIds)
                {
                    try
                    {
                        // Each article is wrapped on its own, so an exception from one article or
                        // its callback does not stop the others from being reported.
                        var artikel = task.Item;
                        task.OnSuccess(artikel.ShopId);
                    }
                    catch { }
                }
                artikelIds.Clear();
            }
            catch { }
        }
        protected override void ParseResponse(XmlDocument responseFromServer)
        {
            foreach (var task in artikelIds) task.OnSuccess(null);
            artikelIds.Clear();
        }
        protected override void OnError(string error, string query)
        {
            foreach (var task in artikelIds)
            {
                // The branches are tried in order, so a message that holds both a known phrase and
                // a pipe gets the single mapped error, not a split list.
                if (error.Contains("No auctions found in Request"))
                {
                    task.OnError((ItemError.Sonstiges.Kommunikation.NoProductsInRequest).ToList());
                }
                else if (error.Contains("wurde bereits gelöscht") || error.Contains("wurde nicht gefunden") || error.Contains("exestiert nicht") || error.Contains("#xf6;scht"))
                {
                    // Several phrasings of already deleted or not found, one of them with an
                    // entity-escaped character, all map to ArticleNotFound.
                    task.OnError(ItemError.Artikel.Allgemeines.ArticleNotFound.ToList());
                }
                else if (error.Contains("auctionID not numeric"))
                {
                    task.OnError(ItemError.Artikel.Allgemeines.ShopIdIsInvalid.ToList());
                }
                else if (error.Contains("|"))
                {
                    try
                    {
                        // Pipe-separated text becomes one ItemError per part, so "A|B" gives
                        // errors "A" and "B"; if building them throws, the whole text is reported
                        // as one error.
                        var errors = new List<ItemError>();
                        foreach (var item in error.Split('|')) errors.Add(new ItemError(item));
                        task.OnError(errors);
                    }
                    catch
                    {
                        task.OnError((new ItemError(error)).ToList());
                    }
                }
                else
                {
                    task.OnError((new ItemError(error)).ToList());
                }
            }
        }
    }
}
