/*
 * Sends an "auctionSearch" request for searchString and collects the IDs of auctions whose names
 * are the search string followed only by digits and separator characters. For example, with
 * searchString "Shirt", the name "Shirt (12)" leaves "12" after cleanup and its ID is kept, while
 * "Shirt red" leaves "red" and is dropped. A name equal to the search string leaves an empty
 * remainder, which IsDigitsOnly accepts, so that auction is kept too.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Utils;

namespace Draderel.Marketplace.Hood.Requests
{
    internal class AuctionSearch : HoodRequest
    {
        public string searchString { get; set; }

        public List<string> responseAuctionId { get; set; }

        public override string FunctionName
        {
            get { return "auctionSearch"; }
        }

        protected override XmlDocument ToXml(UShop shop)
        {
            // With no search text the method returns null instead of a document.
            if (TextUtils.HasContent(searchString))
            {
                var data = CreateApiContainer();

                var auctionIDNode = basisContainer.CreateElement("searchString");
                auctionIDNode.InnerText = searchString;
                data.AppendChild(auctionIDNode);

                basisContainer.AppendChild(data);
                return basisContainer;
            }

            return null;
        }

        /// <summary>
        /// True when every character is an ASCII digit 0 to 9; an empty string passes.
        /// </summary>
        private bool IsDigitsOnly(string str)
        {
            foreach (var c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }

            return true;
        }

        protected override void SetSuccess()
        {
        }

        protected override void ParseResponse(XmlDocument responseFromServer)
        {
            // Each parse starts a new list, so earlier results are discarded; a failure partway
            // through leaves the IDs found until then.
            responseAuctionId = new List<string>();

            try
            {
                foreach (XmlNode node in responseFromServer.SelectNodes("/response/auctions/auction"))
                {
                    var data = node.SelectSingleNode("auctionID").InnerText;
                    var nameNode = node.SelectSingleNode("auctionName").InnerText;

                    // Only names beginning with the search string qualify; a match later in the
                    // name is rejected.
                    if (nameNode.Contains(searchString) && nameNode.IndexOf(searchString) == 0)
                    {
                        // The match sits at index 0, so this is simply the length of the search
                        // string, where the remainder starts.
                        int nameNodeLength = nameNode.IndexOf(searchString) + searchString.Length;
                        var nameEnd = nameNode.Substring(nameNodeLength);
                         
                        // Spaces, brackets, slashes, commas and dots are removed so suffixes such
                        // as " [3]" or " (1.2)" reduce to digits.
                        nameEnd = nameEnd.Replace(" ", "");
                        nameEnd = nameEnd.Replace("[", "");
                        nameEnd = nameEnd.Replace("]", "");
                        nameEnd = nameEnd.Replace("(", "");
                        nameEnd = nameEnd.Replace(")", "");
                        nameEnd = nameEnd.Replace("/", "");
                        nameEnd = nameEnd.Replace("\\", "");
                        nameEnd = nameEnd.Replace(",", "");
                        nameEnd = nameEnd.Replace(".", "");

                        if (IsDigitsOnly(nameEnd))
                            responseAuctionId.Add(data);
                    }
                }
            }
            catch
            {
            }
        }

        protected override void OnError(string error, string query)
        {
        }
    }
}
