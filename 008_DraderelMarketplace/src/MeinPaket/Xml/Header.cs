/*
 * Builds the header element for a MeinPaket XML request, holding login, password and a fixed
 * multiplierId. The credentials are read from the access object once, in the constructor. Request
 * appends this node as the first child of each request root.
 */
using System.Xml;
using Draderel.Common.Settings.Access;

namespace Draderel.Marketplace.MeinPaket.Xml
{
	public class Header
	{
		private string login;
		private string password;

		private const string multiplierId = "YOUR_MULTIPLIER_ID";

		public Header(MeinPaketAccess access)
		{
			// Only the two strings are kept, not the access object, so later changes to access do
			// not reach headers already built.
			this.login = access.User;
		    this.password = access.Password;
		}

	    public XmlNode CreateXmlNode(XmlDocument document)
	    {
            // create main element
            var header = document.CreateElement("header");
            // The namespace is set as an ordinary attribute, so it appears as xmlns in the
            // serialized output.
            header.SetAttribute("xmlns", "http://www.meinpaket.de/xsd/dietmar/1.0/common");

			// add login
	        var loginElement = document.CreateElement("login");
            // A text node is used, so characters such as & or < in the login are escaped when the
            // document is written.
            loginElement.AppendChild(document.CreateTextNode(login));
            header.AppendChild(loginElement);

	        // add password
	        var passwordElement = document.CreateElement("password");
            passwordElement.AppendChild(document.CreateTextNode(password));
            header.AppendChild(passwordElement);

	        // add partner id
	        var partnerElement = document.CreateElement("multiplierId");
            partnerElement.AppendChild(document.CreateTextNode(multiplierId));
            header.AppendChild(partnerElement);

	        // The node is created but not attached, and the caller must append it into the
	        // document.
	        return header;
	    }
	}
}
