/*
 * Sends a "shopCategoriesDelete" request for one category and reports the outcome through the
 * ResultTask it was built with. The category is taken from task.Item, and its ShopId identifies it
 * to the marketplace. Any response that reaches ParseResponse counts as success, while an error
 * string is passed back as one or more ItemError entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Utils;

namespace Draderel.Marketplace.Hood.Requests
{
    internal class ShopCategoriesDelete : HoodRequest
    {
        private readonly ResultTask<Kategorie> task;
        private readonly Kategorie kategorie;

        /// <summary>
        /// Keeps the task for reporting and its Item as the category to delete.
        /// </summary>
        internal ShopCategoriesDelete(ResultTask<Kategorie> task)
        {
            this.task = task;
            this.kategorie = task.Item;
        }

        public override string FunctionName
        {
            get { return "shopCategoriesDelete"; }
        }

        protected override XmlDocument ToXml(UShop shop)
        {
            var data = CreateApiContainer();

            // An empty ShopId sends the request without a prodCatID; a null ShopId is not equal to
            // string.Empty and still gets a node.
            if (kategorie.ShopId != string.Empty)
            {
                var prodCatIDNode = basisContainer.CreateElement("prodCatID");
                prodCatIDNode.InnerText = kategorie.ShopId;

                data.AppendChild(prodCatIDNode);
            }

            basisContainer.AppendChild(data);
            return basisContainer;
        }

        protected override void SetSuccess()
        {
        }

        protected override void ParseResponse(XmlDocument responseFromServer)
        {
            // Success carries no ID and does not depend on what the response contains.
            task.OnSuccess(null);
        }

        /// <summary>
        /// Reports the error through the task: an error text holding '|' is split into one
        /// ItemError per part, e.g. "a|b" yields two errors, and if building that list throws the
        /// whole text is reported as a single error.
        /// </summary>
        protected override void OnError(string error, string query)
        {
            if(error.Contains("|"))
            {
                try
                {
                    var errorlist = new List<ItemError>();
                    foreach(string e in error.Split('|'))
                        errorlist.Add(new ItemError(e));

                    task.OnError(errorlist);
                }
                catch
                {
                    task.OnError(new ItemError(error).ToList());
                }
            }
            else
            {
                task.OnError(new ItemError(error).ToList());
            }

        }
    }
}
