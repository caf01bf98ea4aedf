/*
 * Request classes for creating a shipcloud shipment. Their lower-case and underscored property
 * names are the JSON field names Newtonsoft writes by default, so renaming a property changes the
 * field that is sent. CreateLabel fills Create with the carrier, service, recipient address and
 * package. It adds declared_value only for insured DHL or UPS parcels. It adds additional_services
 * only for cash on delivery. Otherwise both stay null.
 */
namespace Draderel.Logistican.shipcloud
{
    public class Address
    {
        public string company { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string care_of { get; set; }
        public string street { get; set; }
        public string street_no { get; set; }
        public string city { get; set; }
        public string zip_code { get; set; }
        public string country { get; set; }
    }

    public class Package
    {
        public int width { get; set; }
        public int height { get; set; }
        public int length { get; set; }

        public double weight { get; set; }

        public DeclaredValue declared_value { get; set; }
    }

    public class DeclaredValue
    {
        public decimal amount { get; set; }
        public string currency { get; set; }
    }

    public class Create
    {
        public Carrier carrier { get; set; }

        public Service service { get; set; }

        public string reference_number { get; set; }

        public bool create_shipping_label { get; set; }

        public Address to { get; set; }

        public Package package { get; set; }

        public Additional_services[] additional_services { get; set; }
    }

    public class Additional_services
    {
        public string name { get; set; }
        public Properties properties { get; set; }
    }

    public class Properties
    {
        public double amount { get; set; }
        public string currency { get; set; }
        public string bank_account_holder { get; set; }
        public string bank_name { get; set; }
        public string bank_account_number { get; set; }
        public string bank_code { get; set; }
    }
}
