/*
 * Sends a "shopCategoriesUpdate" request that renames an existing category and reports the outcome
 * through the ResultTask it was built with. The category comes from task.Item and is identified by
 * its ShopId; the new name is shortened and stripped of HTML. The prodCatID in the response is
 * passed to task.OnSuccess, while an empty ID or an error string goes to task.OnError.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Exceptions;
using Draderel.Utils;

namespace Draderel.Marketplace.Hood.Requests
{
    internal class ShopCategoriesUpdate : HoodRequest
    {
        private readonly ResultTask<Kategorie> task;
        private readonly Kategorie kategorie;

        /// <summary>
        /// Keeps the task for reporting and its Item as the category to rename.
        /// </summary>
        internal ShopCategoriesUpdate(ResultTask<Kategorie> task)
        {
            this.task = task;
            this.kategorie = task.Item;
        }

        public override string FunctionName
        {
            get { return "shopCategoriesUpdate"; }
        }

        protected override XmlDocument ToXml(UShop shop)
        {
            var data = CreateApiContainer();

            // With an empty ShopId neither the ID nor the name is sent, leaving only the API
            // container.
            if (kategorie.ShopId != string.Empty)
            {
                var prodCatIDNode = basisContainer.CreateElement("prodCatID");
                prodCatIDNode.InnerText = kategorie.ShopId;

                var prodCatNameNode = basisContainer.CreateElement("prodCatName");
                // The name is shortened with TextUtils.Cut (limit 30, trailing dots) and then
                // stripped of HTML.
                prodCatNameNode.InnerText = HtmlUtils.StripHtml(TextUtils.Cut(kategorie.Name, 30, Points.TRAILING_DOTS, true), false);

                data.AppendChild(prodCatIDNode);
                data.AppendChild(prodCatNameNode);

            }

            basisContainer.AppendChild(data);
            return basisContainer;
        }

        protected override void SetSuccess()
        {
        }

        protected override void ParseResponse(XmlDocument responseFromServer)
        {
            // The category ID is read back from the prodCatID node that FindNode returns.
            var id = FindNode(responseFromServer, "prodCatID").InnerText;

            // An ID with no content is reported as an error, not as success.
            if (TextUtils.HasContent(id))
                task.OnSuccess(id);
            else
                task.OnError(new ItemError("Hood returned no id").ToList());

        }

        /// <summary>
        /// Text containing '|' becomes one ItemError per part; otherwise, or if building that list
        /// throws, the whole text is a single ItemError.
        /// </summary>
        protected override void OnError(string error, string query)
        {
            if (error.Contains("|"))
            {
                try
                {
                    var errorlist = new List<ItemError>();
                    foreach (string e in error.Split('|'))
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
