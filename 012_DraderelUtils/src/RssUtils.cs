using Draderel.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Xml;

namespace Draderel.Utils
{
	/// <summary>
	/// All state is static. Each GetFeed call clears and refills the same collection, so an earlier
	/// result changes with later calls.
	/// </summary>
	public static class RssUtils
	{
		private static string _feedTitle;
		private static string _feedDescription;

		public static Collection<Rss.Items> RssItems
		{
			get { return _rssItems; }
		}

		public static string FeedTitle
		{
			get { return _feedTitle; }
		}

		public static string FeedDescription
		{
			get { return _feedDescription; }
		}

		static Collection<Rss.Items> _rssItems = new Collection<Rss.Items>();
		
		/// <summary>
		/// Takes the URL of a RSS feed and gets returns a collection containing all items of the feed
		/// </summary>
		/// <param name="Url">The URL of the RSS feed</param>
		/// <returns>A collection of Items deriving from the feed</returns>
		public static Collection<Rss.Items> GetFeed(string Url)
		{

		    // Sends a GET request with a fixed user agent.
		    var request = (HttpWebRequest) HttpWebRequest.Create(Url);
		    
		    request.Proxy = ProxyUtils.DefaultProxy;
		    request.Method = "GET";
		    request.UserAgent = "Mozilla/5.0";
		    
                    // A null XmlResolver means no external resources are fetched; an inline DTD is
                    // still parsed.
                    XmlReaderSettings settings = new XmlReaderSettings();
                    settings.XmlResolver = null;
                    settings.DtdProcessing = DtdProcessing.Parse;

                    using (WebResponse response = request.GetResponse())
                    using (System.IO.Stream xmlStream = response.GetResponseStream())
                    using (XmlReader reader = XmlReader.Create( xmlStream, settings ))
                    {
                        XmlDocument xmlDoc = new XmlDocument();

                        //Loads the XML
                        xmlDoc.Load(reader);

                        //Gets the title and decription of the feed
                        ParseDocElements(xmlDoc.SelectSingleNode("//channel"), "title", out _feedTitle);
                        // "//channel" finds the first channel anywhere, while items are read only
                        // from "rss/channel/item" under the document root.
                        ParseDocElements(xmlDoc.SelectSingleNode("//channel"), "description", out _feedDescription);

                        //Parses the XML document
                        ParseRssItems(xmlDoc);

                        //Returns the collection
                        return _rssItems;
                    }
		}

		/// <summary>
		/// Takes a XmlDocument and parses it as a RSS feed
		/// </summary>
		/// <param name="xmlDoc">The XmlDocument of the feed</param>
		static void ParseRssItems(XmlDocument xmlDoc)
		{
			// Clearing first means a feed without items leaves the collection empty.
			_rssItems.Clear();
			//Selects all item elements of the rss document
			foreach (XmlNode node in xmlDoc.SelectNodes("rss/channel/item"))
			{
				Rss.Items details; //New feed object
				details = new Rss.Items();

				ParseDocElements(node, "title", out details.Title);
				ParseDocElements(node, "description", out details.Description);
				ParseDocElements(node, "link", out details.Link);

				string date = null;
				ParseDocElements(node, "pubDate", out date);

				// A failed parse, including of the "Unresolvable" placeholder, leaves
				// DateTime.MinValue.
				DateTime.TryParse(date, out details.Date);

				//Adds this object to the collection
				_rssItems.Add(details);
			}

		}

		//Helper function for the parse functions.  
		/// <summary>
		/// Parses out a single item of an XmlNode and puts it in the reference.
		/// </summary>
		/// <param name="parent">Parent node of the element to parse.</param>
		/// <param name="xPath">The XPath (probably just the name of an Node to find... i.e. "link")</param>
		/// <param name="property">Reference to the property that gets assigned this value</param>
		static void ParseDocElements(XmlNode parent, string xPath, out string property)
		{
			// parent must not be null; GetFeed passes the channel lookup through unchecked.
			XmlNode valueExtract = parent.SelectSingleNode(xPath);
			// A missing element yields the text "Unresolvable", never null.
			property = (valueExtract != null) ? valueExtract.InnerText : "Unresolvable";
		}
	}
}
