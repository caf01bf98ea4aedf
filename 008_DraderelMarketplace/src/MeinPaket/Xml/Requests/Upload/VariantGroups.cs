/*
 * Content element holding article tasks; CreateContentNodes returns a list with one categories
 * element that gets no children.
 */
using System.Collections.Generic;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;

namespace Draderel.Marketplace.MeinPaket.Xml.Requests.Upload
{
  public class VariantGroups : IContentElement
  {
    /// <summary>
    /// Starts empty; callers add tasks to this list.
    /// </summary>
    public List<ResultTask<Artikel>> Artikel { get; private set; }

    public VariantGroups()
    {
      Artikel = new List<ResultTask<Artikel>>();
    }

    public List<XmlNode> CreateContentNodes(XmlDocument document, DatabaseConnector unicorn, UShop shop)
    {
      List<XmlNode> result = new List<XmlNode>();

      XmlElement categories = document.CreateElement("categories");
      result.Add(categories);
      
      return result;
    }
  }
}
