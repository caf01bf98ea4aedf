/*
 * Turns a list of categories into one "categories" element with a "category" child per entry, in
 * list order. Each child carries the category's ShopId as its code, a name and a short
 * description, and a parent reference when there is a higher category. The returned list holds
 * only the wrapper element, since every category node hangs beneath it. With no categories, an
 * empty "categories" element is still returned.
 */
using System.Collections.Generic;
using System.Xml;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Utils;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Upload
{
    public class CategoriesRequest : IContentElement
    {
        public List<ResultTask<Kategorie>> Kategorien { get; private set; }

        public CategoriesRequest()
        {
            this.Kategorien = new List<ResultTask<Kategorie>>();
        }

        public List<XmlNode> CreateContentNodes(XmlDocument document, DatabaseConnector unicorn, UShop shop)
        {
            var nodes = new List<XmlNode>();

            var categoriesNode = document.CreateElement("categories");
            nodes.Add(categoriesNode);

            foreach (var rt in Kategorien)
            {
                // Only the Item of each ResultTask is read here, and the task object itself is not
                // changed.
                var kategorie = rt.Item;
                var categoryNode = document.CreateElement("category");

                // create mandatory
                categoryNode.SetAttribute("code", kategorie.ShopId);
                // Name and description both go through TextUtils.Cut with a limit of 100 before
                // they are written.
                XmlUtils.AddSimpleElement(categoryNode, document, "name", TextUtils.Cut(kategorie.Name, 100, Points.Three, true), false);
                XmlUtils.AddSimpleElement(categoryNode, document, "shortDescription", TextUtils.Cut(kategorie.Beschreibung, 100, Points.Three, true), false);

                // create optional

                // parent node
                if (kategorie.OberKategorie != null)
                {
                    var parentNode = document.CreateElement("parent");
                    parentNode.SetAttribute("code", kategorie.OberKategorie.ShopId);
                    categoryNode.AppendChild(parentNode);
                }

                categoriesNode.AppendChild(categoryNode);
            }

            return nodes;
        }
    }
}
