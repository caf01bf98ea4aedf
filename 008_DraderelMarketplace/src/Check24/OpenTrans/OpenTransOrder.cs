using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Draderel.Marketplace.Exchange.OpenTrans.v2._1
{
    /// <summary>
    /// The parts of an openTRANS 2.1 ORDER document (with its BMEcat 2005 elements) that the
    /// Check24 import reads. Elements are matched by local name, so either namespace prefix works.
    /// </summary>
    public class Order
    {
        public string Id { get; set; }
        public DateTime? OrderDate { get; set; }
        /// <summary>REMARKS of ORDER_INFO by their type attribute; null when the order has none.</summary>
        public Remarks Remarks { get; set; }
        public Payment Payment { get; set; }
        public List<Party> Parties { get; set; } = new List<Party>();
        public List<OrderItem> OrderItems { get; set; } = new List<OrderItem>();
        /// <summary>TOTAL_AMOUNT of ORDER_SUMMARY as written.</summary>
        public string TotalAmount { get; set; }

        public static Order Load(Stream stream)
        {
            return Load(XDocument.Load(stream));
        }

        public static Order Load(XDocument document)
        {
            var root = document.Root;
            var info = root.El("ORDER_HEADER").El("ORDER_INFO");
            var order = new Order
            {
                Id = info.Val("ORDER_ID"),
                OrderDate = Xml.Date(info.Val("ORDER_DATE")),
                Remarks = Remarks.From(info),
                TotalAmount = root.El("ORDER_SUMMARY").Val("TOTAL_AMOUNT")
            };
            var payment = info.El("PAYMENT");
            if (payment != null)
            {
                order.Payment = new Payment
                {
                    Card = payment.El("CARD") == null ? null : new Card
                    {
                        Number = payment.El("CARD").Val("CARD_NUM"),
                        AuthCode = payment.El("CARD").Val("CARD_AUTH_CODE"),
                        RefNumber = payment.El("CARD").Val("CARD_REF_NUM"),
                        Holder = payment.El("CARD").Val("CARD_HOLDER_NAME")
                    },
                    Account = payment.El("ACCOUNT") == null ? null : new Account
                    {
                        Holder = payment.El("ACCOUNT").Val("HOLDER"),
                        BankAccount = payment.El("ACCOUNT").Val("BANK_ACCOUNT"),
                        BankCode = payment.El("ACCOUNT").Val("BANK_CODE"),
                        BankName = payment.El("ACCOUNT").Val("BANK_NAME")
                    },
                    Cash = payment.El("CASH") == null ? null : new PaymentTermHolder { PaymentTerm = payment.El("CASH").Val("PAYMENT_TERM") },
                    Check = payment.El("CHECK") == null ? null : new PaymentTermHolder { PaymentTerm = payment.El("CHECK").Val("PAYMENT_TERM") },
                    Debit = payment.El("DEBIT") == null ? null : new PaymentTermHolder { PaymentTerm = payment.El("DEBIT").Val("PAYMENT_TERM") }
                };
            }
            foreach (var party in info.El("PARTIES").Els("PARTY"))
            {
                var address = party.El("ADDRESS");
                var contact = address.El("CONTACT_DETAILS");
                order.Parties.Add(new Party
                {
                    Id = party.Val("PARTY_ID"),
                    Roles = party.Els("PARTY_ROLE").Select(r => r.Value.Trim()).ToList(),
                    Name = address.Val("NAME"),
                    Name2 = address.Val("NAME2"),
                    Name3 = address.Val("NAME3"),
                    Street = address.Val("STREET"),
                    Zip = address.Val("ZIP"),
                    City = address.Val("CITY"),
                    Country = address.Val("COUNTRY"),
                    CountryCode = address.Val("COUNTRY_CODED") ?? string.Empty,
                    VATId = address.Val("VAT_ID"),
                    TaxNumber = address.Val("TAX_NUMBER"),
                    Phone = address.Val("PHONE"),
                    Remarks = address.Val("ADDRESS_REMARKS"),
                    ContactDetails = contact == null ? null : new ContactDetails
                    {
                        Name = contact.Val("CONTACT_SURNAME"),
                        FirstName = contact.Val("FIRST_NAME"),
                        AcademicTitle = contact.Val("ACADEMIC_TITLE"),
                        ContactName = contact.Val("CONTACT_ID"),
                        EmailAddresses = contact.Descendants().Where(e => e.Name.LocalName == "EMAIL").Select(e => e.Value.Trim()).ToList()
                    }
                });
            }
            foreach (var item in root.El("ORDER_ITEM_LIST").Els("ORDER_ITEM"))
            {
                var price = item.El("PRODUCT_PRICE_FIX");
                var tax = price.El("TAX_DETAILS_FIX");
                order.OrderItems.Add(new OrderItem
                {
                    ProductId = new ProductId
                    {
                        SupplierPId = item.El("PRODUCT_ID").Val("SUPPLIER_PID"),
                        SupplierIdRef = item.El("PRODUCT_ID").Val("SUPPLIER_IDREF")
                    },
                    Quantity = Xml.Dec(item.Val("QUANTITY")),
                    PriceAmount = Xml.Dec(price.Val("PRICE_AMOUNT")),
                    PriceLineAmount = Xml.Dec(item.Val("PRICE_LINE_AMOUNT")),
                    Remarks = Remarks.From(item),
                    TaxDetailsFix = tax == null ? null : new TaxDetailsFix
                    {
                        Tax = Xml.Dec(tax.Val("TAX")),
                        TaxCategory = Xml.Category(tax.Val("TAX_CATEGORY"))
                    }
                });
            }
            return order;
        }
    }

    /// <summary>
    /// REMARKS elements by type; a type that is absent reads as null.
    /// </summary>
    public class Remarks
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string this[string type]
        {
            get { return values.TryGetValue(type, out var value) ? value : null; }
            set { values[type] = value; }
        }

        public bool ContainsKey(string type)
        {
            return values.ContainsKey(type);
        }

        internal static Remarks From(XElement parent)
        {
            var remarks = parent.Els("REMARKS").ToList();
            if (remarks.Count == 0) return null;
            var result = new Remarks();
            foreach (var remark in remarks)
                result[(string)remark.Attribute("type") ?? string.Empty] = remark.Value.Trim();
            return result;
        }
    }

    public class Party
    {
        public string Id { get; set; }
        public List<string> Roles { get; set; } = new List<string>();
        public string Name { get; set; }
        public string Name2 { get; set; }
        public string Name3 { get; set; }
        public ContactDetails ContactDetails { get; set; }
        public string Street { get; set; }
        public string Zip { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string VATId { get; set; }
        public string TaxNumber { get; set; }
        public string Phone { get; set; }
        public string Remarks { get; set; }
    }

    public class ContactDetails
    {
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string AcademicTitle { get; set; }
        public string ContactName { get; set; }
        public List<string> EmailAddresses { get; set; } = new List<string>();
    }

    public class Payment
    {
        public Card Card { get; set; }
        public Account Account { get; set; }
        public PaymentTermHolder Cash { get; set; }
        public PaymentTermHolder Check { get; set; }
        public PaymentTermHolder Debit { get; set; }
    }

    public class Card
    {
        public string Number { get; set; }
        public string AuthCode { get; set; }
        public string RefNumber { get; set; }
        public string Holder { get; set; }
    }

    public class Account
    {
        public string Holder { get; set; }
        public string BankAccount { get; set; }
        public string BankCode { get; set; }
        public string BankName { get; set; }
    }

    public class PaymentTermHolder
    {
        public string PaymentTerm { get; set; }
    }

    public class ProductId
    {
        public string SupplierPId { get; set; }
        public string SupplierIdRef { get; set; }
    }

    public class OrderItem
    {
        public ProductId ProductId { get; set; }
        public decimal? Quantity { get; set; }
        public decimal? PriceAmount { get; set; }
        public decimal? PriceLineAmount { get; set; }
        public Remarks Remarks { get; set; }
        public TaxDetailsFix TaxDetailsFix { get; set; }
    }

    public class TaxDetailsFix
    {
        /// <summary>The rate as written, e.g. 0.19 or 19.</summary>
        public decimal? Tax { get; set; }
        public TaxCategory TaxCategory { get; set; }
    }

    /// <summary>BMEcat TAX_CATEGORY values.</summary>
    public enum TaxCategory
    {
        Unknown,
        Exemption,
        Zero_Rate,
        Reduced_Rate,
        Standard_Rate,
        Free_Export_Item,
        Vat_Reverse_Charge
    }

    internal static class Xml
    {
        internal static XElement El(this XElement parent, string name)
        {
            return parent?.Elements().FirstOrDefault(e => e.Name.LocalName == name);
        }

        internal static IEnumerable<XElement> Els(this XElement parent, string name)
        {
            return parent == null ? Enumerable.Empty<XElement>() : parent.Elements().Where(e => e.Name.LocalName == name);
        }

        internal static string Val(this XElement parent, string name)
        {
            return parent.El(name)?.Value.Trim();
        }

        internal static decimal? Dec(string value)
        {
            return decimal.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : (decimal?)null;
        }

        internal static DateTime? Date(string value)
        {
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : (DateTime?)null;
        }

        internal static TaxCategory Category(string value)
        {
            return Enum.TryParse(value ?? string.Empty, true, out TaxCategory c) ? c : TaxCategory.Unknown;
        }
    }
}
