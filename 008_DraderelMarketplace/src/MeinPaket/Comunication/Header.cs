/*
 * Carries the credentials block shared by the request types: login, password, language and
 * multiplier id as child elements of the header.
 */
using Draderel.Common.Settings.Access;
using System.Xml.Serialization;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
    [XmlType(TypeName = "header")]
    public class Header
    {
        public Header()
        {
            MultiplierId = "YOUR_MULTIPLIER_ID";
        }

        /// <summary>
        /// Copies user and password from the access settings. Both constructors set the same fixed
        /// multiplier id, and neither sets Language, so it stays null unless assigned.
        /// </summary>
        public Header(MeinPaketAccess access)
        {
            Login = access.User;
            Password = access.Password;
            MultiplierId = "YOUR_MULTIPLIER_ID";
        }

        [XmlElement(ElementName = "login")]
        public string Login
        {
            get;
            set;
        }

        [XmlElement(ElementName = "password")]
        public string Password
        {
            get;
            set;
        }

        [XmlElement(ElementName = "language")]
        public string Language
        {
            get;
            set;
        }

        [XmlElement(ElementName = "multiplierId")]
        public string MultiplierId
        {
            get;
            set;
        }

    }
}
