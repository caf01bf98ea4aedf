/*
 * Sends a "shopCategoriesInsert" request that creates a category under its parent and hands the
 * new category's ID to the ResultTask it was built with. The parent is given by the ShopId of
 * OberKategorie, or "0" when there is none. The name sent is shortened and stripped of HTML. A
 * missing or empty prodCatID in the response, or an error string, is reported through
 * task.OnError.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Interface;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Utils;

namespace Draderel.Marketplace.Hood.Requests
{
    internal class ShopCategoriesInsert : HoodRequest
    { 
        private readonly ResultTask<Kategorie> task;
        private readonly Kategorie kategorie;

        /// <summary>
        /// Keeps the task for reporting and its Item as the category to create.
        /// </summary>
        internal ShopCategoriesInsert(ResultTask<Kategorie> task)
        {
            this.task = task;
            this.kategorie = task.Item;
        }

        public override string FunctionName
        {
            get { return "shopCategoriesInsert"; }
        }

        protected override XmlDocument ToXml(UShop shop)
        {
            var data = CreateApiContainer();

            var parentIDNode = basisContainer.CreateElement("parentID");
            // A parent without a ShopId counts as absent, so the category is created at the top
            // level.
            if (kategorie.OberKategorie != null && TextUtils.HasContent(kategorie.OberKategorie.ShopId))
                parentIDNode.InnerText = kategorie.OberKategorie.ShopId;
            else
                parentIDNode.InnerText = "0";//oberste Ebene

            var prodCatNameNode = basisContainer.CreateElement("prodCatName");
            // The name is passed through TextUtils.Cut with a limit of 30 and trailing dots, then
            // HTML is stripped from the result.
            prodCatNameNode.InnerText = HtmlUtils.StripHtml(TextUtils.Cut(kategorie.Name, 30, Points.TRAILING_DOTS, true), false);

            data.AppendChild(parentIDNode);
            data.AppendChild(prodCatNameNode);

            basisContainer.AppendChild(data);


            return basisContainer;
        }

        protected override void SetSuccess()
        {
        }

        protected override void ParseResponse(XmlDocument responseFromServer)
        {
            // The new category's ID is read from the first prodCatID node FindNode returns.
            var id = FindNode(responseFromServer, "prodCatID").InnerText;

            // Text with no content is treated as a failure rather than as success with an empty
            // ID.
            if (TextUtils.HasContent(id))
                task.OnSuccess(id);
            else
                task.OnError(new ItemError("Hood returned no id").ToList());

        }

        /// <summary>
        /// Same handling as the other category requests: text containing '|' is reported as one
        /// ItemError per part, otherwise, or if splitting fails, as a single ItemError.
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
