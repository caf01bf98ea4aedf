namespace Draderel.Marketplace.DaWanda.Schema {
    using System.Xml.Serialization;

    // Documents of the DaWanda seller API v1.1 (products, orders, categories, shipping profiles),
    // with the elements and attributes the connector reads or writes.

    [XmlRoot("product", Namespace = "http://dawanda.com/api/resources/schemas/v1.1/Product")]
    public partial class product {
        [XmlAttribute] public int id { get; set; }
        [XmlIgnore] public bool idSpecified { get; set; }
        [XmlAttribute] public string sku { get; set; }
        [XmlElement(Namespace = "")] public int category_id { get; set; }
        [XmlIgnore] public bool category_idSpecified { get; set; }
        [XmlElement(Namespace = "")] public int additional_category_id { get; set; }
        [XmlIgnore] public bool additional_category_idSpecified { get; set; }
        [XmlElement(Namespace = "")] public int shop_category_id { get; set; }
        [XmlIgnore] public bool shop_category_idSpecified { get; set; }
        [XmlElement(Namespace = "")] public int shipping_profile_id { get; set; }
        [XmlIgnore] public bool shipping_profile_idSpecified { get; set; }
        [XmlElement(Namespace = "")] public int availability { get; set; }
        [XmlIgnore] public bool availabilitySpecified { get; set; }
        [XmlElement(Namespace = "")] public bool auto_renew_enabled { get; set; }
        [XmlIgnore] public bool auto_renew_enabledSpecified { get; set; }
        [XmlElement(Namespace = "")] public int mailable_in { get; set; }
        [XmlIgnore] public bool mailable_inSpecified { get; set; }
        [XmlElement(Namespace = "")] public string color_1 { get; set; }
        [XmlElement(Namespace = "")] public string color_2 { get; set; }
        [XmlArray(Namespace = ""), XmlArrayItem("product_text", Namespace = "")] public product_text[] product_texts { get; set; }
        [XmlElement(Namespace = "")] public product_images images { get; set; }
        [XmlElement(Namespace = "")] public pricing_information pricing_information { get; set; }
        [XmlArray(Namespace = ""), XmlArrayItem("additional_attribute", Namespace = "")] public additional_attribute[] additional_attributes { get; set; }
    }

    public partial class product_text {
        [XmlAttribute] public string language { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string tags { get; set; }
        public string customization_description { get; set; }
        public string material_description { get; set; }
        public string manufacturing_description { get; set; }
        public string size_description { get; set; }
        public string basic_attributes { get; set; }
    }

    public partial class product_images {
        [XmlAttribute] public bool update_required { get; set; }
        [XmlIgnore] public bool update_requiredSpecified { get; set; }
        [XmlElement("image")] public product_image[] image { get; set; }
    }

    public partial class product_image {
        [XmlAttribute] public bool standard { get; set; }
        [XmlIgnore] public bool standardSpecified { get; set; }
        [XmlAttribute] public string uri { get; set; }
    }

    public partial class pricing_information {
        public int cents { get; set; }
        public string currency { get; set; }
        public base_price_unit base_price_information { get; set; }
    }

    public partial class base_price_unit {
        [XmlAttribute] public string unit { get; set; }
        [XmlAttribute] public int milli_units_per_item { get; set; }
    }

    public partial class additional_attribute {
        [XmlAttribute] public int id { get; set; }
    }

    [XmlRoot("response")]
    public partial class response {
        public string status { get; set; }
        public string message { get; set; }
    }

    [XmlRoot("category_attributes")]
    public partial class category_attributes {
        [XmlElement("category_attribute")] public category_attributesCategory_attribute[] Items { get; set; } = new category_attributesCategory_attribute[0];
    }

    public partial class category_attributesCategory_attribute {
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string title { get; set; }
        [XmlElement("value")] public category_attributesCategory_attributeValue[] value { get; set; } = new category_attributesCategory_attributeValue[0];
    }

    public partial class category_attributesCategory_attributeValue {
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string title { get; set; }
    }

    [XmlRoot("shop_categories")]
    public partial class shop_categories {
        [XmlElement("shop_category")] public shop_categoriesShop_category[] Items { get; set; } = new shop_categoriesShop_category[0];
    }

    public partial class shop_categoriesShop_category {
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string name { get; set; }
    }

    [XmlRoot("shipping_profiles")]
    public partial class shipping_profiles {
        [XmlElement("shipping_profile")] public shipping_profilesShipping_profile[] Items { get; set; } = new shipping_profilesShipping_profile[0];
    }

    public partial class shipping_profilesShipping_profile {
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string name { get; set; }
    }

    [XmlRoot("orders")]
    public partial class orders {
        [XmlElement("order", typeof(ordersOrder))] public object[] Items { get; set; }
    }

    public partial class ordersOrder {
        [XmlAttribute] public string id { get; set; }
        public string created_at { get; set; }
        public string username { get; set; }
        public string user_id { get; set; }
        public string gender { get; set; }
        public string currency { get; set; }
        public int cents_total { get; set; }
        public int cents_total_shipping { get; set; }
        public int adjustment_cents { get; set; }
        [XmlIgnore] public bool adjustment_centsSpecified { get; set; }
        public ordersOrderOrder_status order_status { get; set; }
        public ordersOrderAddress invoice_address { get; set; }
        public ordersOrderAddress shipping_address { get; set; }
        [XmlArrayItem("payment_info")] public ordersOrderPayment_info[] payment_info { get; set; }
        [XmlArrayItem("comment")] public ordersOrderComment[] comments { get; set; } = new ordersOrderComment[0];
        [XmlArrayItem("seller_discount_code")] public ordersOrderSeller_discount_code[] seller_discount_codes { get; set; } = new ordersOrderSeller_discount_code[0];
        [XmlArrayItem("order_item")] public ordersOrderOrder_item[] order_items { get; set; } = new ordersOrderOrder_item[0];
    }

    public partial class ordersOrderOrder_status {
        [XmlAttribute] public string status { get; set; }
        [XmlAttribute] public int marked_as_paid_at { get; set; }
    }

    public partial class ordersOrderAddress {
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string company { get; set; }
        public string street { get; set; }
        public string line { get; set; }
        public string line2 { get; set; }
        public string zip { get; set; }
        public string city { get; set; }
        public string country { get; set; }
        public string email { get; set; }
    }

    public partial class ordersOrderPayment_info {
        public int payment_method_id { get; set; }
        public int paid_cents { get; set; }
        [XmlIgnore] public bool paid_centsSpecified { get; set; }
        public string paypal_email { get; set; }
    }

    public partial class ordersOrderComment {
        public string username { get; set; }
        public int created_at { get; set; }
        public string body { get; set; }
    }

    public partial class ordersOrderSeller_discount_code {
        public string code { get; set; }
        public int discount_amount { get; set; }
        public string type { get; set; }
    }

    public partial class ordersOrderOrder_item {
        public string sku { get; set; }
        public string product_id { get; set; }
        public string product_title { get; set; }
        public int quantity { get; set; }
        public int cents { get; set; }
    }

    /// <summary>The body of an order update; the connector renames its root to "order".</summary>
    public partial class UpdateOrder {
        public Order_status order_status { get; set; }
    }

    [XmlRoot("rating")]
    public partial class order_rating {
        public string rating { get; set; }
        public string comment { get; set; }
    }
}
