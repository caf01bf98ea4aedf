/*
 * Collects articles and categories to delete and writes them as one "deletions" element. Every
 * productDeletion comes first, then every categoryDeletion, whatever order the items were added
 * in. An article is identified by a productId element in the common namespace with prefix
 * "common". A category is identified by a code attribute. Empty lists still yield an empty
 * "deletions" element.
 */
using System.Collections.Generic;
using System.Xml;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Utils;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Upload
{
    public class DeletionsRequest : IContentElement
    {
        public List<ResultTask<Common.Artikel>> Artikel { get; private set; }
        public List<ResultTask<Kategorie>> Kategorien { get; private set; }

        public DeletionsRequest()
        {
            this.Artikel = new List<ResultTask<Common.Artikel>>();
            this.Kategorien = new List<ResultTask<Kategorie>>();
        }

        public List<XmlNode> CreateContentNodes(XmlDocument document, DatabaseConnector unicorn, UShop shop)
        {
            var nodes = new List<XmlNode>();

            var deletionsNode = document.CreateElement("deletions");
            nodes.Add(deletionsNode);

            // artikel
            foreach (var rt in Artikel)
            {
                var artikel = rt.Item;
                var deletionNode = document.CreateElement("productDeletion");

                // The element is written with the prefix and namespace URI given here, and the
                // article's ShopId is its text.
                XmlUtils.AddSimpleElement(deletionNode, document, "productId", "common", "http://www.meinpaket.de/xsd/dietmar/1.0/common", artikel.ShopId, false);

                deletionsNode.AppendChild(deletionNode);
            }

            // kategorien
            foreach (var rt in Kategorien)
            {
                var kategorie = rt.Item;
                var deletionNode = document.CreateElement("categoryDeletion");

                // A category is addressed only by its ShopId, in the same code attribute used when
                // categories are uploaded.
                deletionNode.SetAttribute("code", kategorie.ShopId);

                deletionsNode.AppendChild(deletionNode);
            }

            return nodes;
        }
    }
}
