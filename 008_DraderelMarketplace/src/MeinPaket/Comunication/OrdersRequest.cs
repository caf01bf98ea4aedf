/*
 * Builds the XML body of an order query and converts parts of returned orders into the program's
 * own article and address types. An OrdersRequest gets its header from access data and collects
 * one query entry per Add call. Each entry holds either a date range with an order status or a
 * single order id, and both kinds can be mixed in one request. OrderHelpers maps an order entry
 * onto an article type and an address onto an address record, moving packstation data into the
 * street and house number fields.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Settings.Access;
using Draderel.Utils;

namespace Draderel.Marketplace.MeinPaket.Comunication
{
	[XmlRoot(ElementName = "queryRequest", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/orders")]
	public class OrdersRequest
	{
		/// <summary>
		/// Public parameterless constructor needed by XmlSerializer.
		/// </summary>
		public OrdersRequest()
		{			
		}

		public OrdersRequest(MeinPaketAccess access)
		{
			Header = new Header(access);
		}

		[XmlElement(ElementName = "header", Namespace = "http://www.meinpaket.de/xsd/dietmar/1.0/common")]
		public Header Header { get; set; }

		[XmlElement(ElementName = "orders")]
		public List<Orders> Orders { get; set; }

		/// <summary>
		/// Query by time window and status; OrderIds stays null, so no orderIds element is written.
		/// </summary>
		public void Add(bool getEmail, bool additionalInfos, DateTime dateFrom, DateTime dateTo, string orderStatus)
		{
			if (Orders == null)
			{
				Orders = new List<Orders>();
			}

			Orders.Add(new Orders
			{
				GetEmail = getEmail,
				AdditionalInfos = additionalInfos,
				DateFrom = dateFrom,
				DateTo = dateTo,
				OrderStatus = orderStatus
			});
		}

		/// <summary>
		/// Query for one order id; DateFrom and DateTo stay null, so no date elements are written.
		/// </summary>
		public void Add(bool getEmail, bool additionalInfos, string orderId)
		{
			if (Orders == null)
			{
				Orders = new List<Orders>();
			}

			Orders.Add(new Orders
			{
				GetEmail = getEmail,
				AdditionalInfos = additionalInfos,
				OrderIds = new List<string> { orderId }
			});
		}
	}

	public class Orders
	{
		[XmlAttribute(AttributeName = "getEmail")]
		public bool GetEmail { get; set; } = false;

		[XmlAttribute(AttributeName = "additionalInfos")]
		public bool AdditionalInfos { get; set; } = false;

		[XmlArray(ElementName = "orderIds")]
		[XmlArrayItem(ElementName = "orderId")]
		public List<string> OrderIds { get; set; }

		[XmlElement(ElementName = "dateFrom")]
		public string DateFromFormatted
		{
			// The serializer sees only this string, since DateFrom is ignored. A null date gives
			// null, which drops the element. Otherwise the value is written as year-month-day,
			// "T", then hour:minute:second, with no fraction or time zone.
			get { return DateFrom != null ? $"{DateFrom:yyyy-MM-ddTHH:mm:ss}" : null; }
			set { DateFrom = value.ParseDate("yyyy-MM-ddTHH:mm:ss"); }
		}

		[XmlIgnore]
		public DateTime? DateFrom { get; set; }

		[XmlElement(ElementName = "dateTo")]
		public string DateToFormatted
		{
			get { return DateTo != null ? $"{DateTo:yyyy-MM-ddTHH:mm:ss}" : null; }
			set { DateTo = value.ParseDate("yyyy-MM-ddTHH:mm:ss"); }
		}

		[XmlIgnore]
		public DateTime? DateTo { get; set; }

		[XmlElement(ElementName = "orderStatus")]
		public string OrderStatus { get; set; }
	}

	public static class OrderHelpers
	{
		public static T CreateArtikel<T>(string shopId, OrderEntry orderEntry) where T : Artikel, new()
		{
			// A missing base or total price becomes zero instead of null.
			var artikel = new T
			{
				ShopId = shopId,
				Ean = orderEntry.Ean,
				Name = orderEntry.Name,
				Menge = orderEntry.Quantity,
				Preis = orderEntry.BasePrice != null ? (decimal)orderEntry.BasePrice.Value : decimal.Zero,
				GesamtPreis = orderEntry.TotalPrice != null ? (decimal)orderEntry.TotalPrice.Value : decimal.Zero
			};

			return artikel;
		}

		public static T ToAnschrift<T>(this Address address) where T : Anschrift, new()
		{
			var street = address.Street;
			var number = address.HouseNumber;
			var extra = address.AddressAddition;
			// Runs only when both customer id and packstation id are filled: the customer id
			// becomes the address remark, the station number becomes the house number, and an
			// empty street becomes "Packstation". For example, "Packstation 123" is lowercased,
			// stripped of "packstation" and trimmed to "123" before digits are extracted.
			if (address.CustomerId.HasContent() && address.PackstationId.HasContent())
			{
				if(street.HasContent() == false)
				{
					street = "Packstation";
				}
				try
				{
					// If digit extraction throws, the unprocessed customer id is used.
					extra = address.CustomerId.ExtractNumbers();
				}
				catch
				{
					extra = address.CustomerId;
				}
				try
				{
					number = address.PackstationId.ToLower().Replace("packstation", "").Replace("postfiliale", "").Trim().ExtractNumbers();
				}
				catch
				{
					// If extraction throws, the stripped and trimmed text is used as it is.
					number = address.PackstationId.ToLower().Replace("packstation", "").Replace("postfiliale", "").Trim();
				}
			}

			// A null country is passed to Land.GetLand as an empty string.
			var a = new T
			{
				Anrede = address.Salutation,
				Titel = address.Titel,
				Firma = address.Company,
				Vorname = address.FirstName,
				Nachname = address.LastName,
				Adresse = new Adresse
				{
					Straße = street,
					Hausnummer = number,
					Anmerkung = extra,
					PLZ = address.ZipCode,
					Ort = address.City,
					Land = Land.GetLand(address.Country ?? String.Empty)
				}
			};
			return a;
		}
	}
}
