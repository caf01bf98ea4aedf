// JSON answers of the Shopgate merchant API (names as the API writes them).
namespace Draderel.Marketplace.Shopgate.Json_Objects
{
    /// <summary>
    /// An error of the API: its code, text and, for item calls, the item number it concerns.
    /// </summary>
    public class Error
    {
        public long error { get; set; }
        public string error_text { get; set; }
        public string item_number { get; set; }
    }

    public class ErrorResponse
    {
        public int error { get; set; }
        public string error_text { get; set; }
        public Error[] errors { get; set; } = new Error[0];
    }
}

namespace Draderel.Marketplace.Shopgate.Json_Objects.Categories
{
    public class Category
    {
        public string category_number { get; set; }
        public string parent_category_number { get; set; }
        public string name { get; set; }
        public int order_index { get; set; }
        public string url_image { get; set; }
        public int is_active { get; set; }
    }

    public class Get_categories
    {
        public int error { get; set; }
        public Category[] categories { get; set; } = new Category[0];
    }
}

namespace Draderel.Marketplace.Shopgate.Json_Objects.Orders
{
    public class Get_orders_offset
    {
        public int has_more_results { get; set; }
        public int offset { get; set; }
    }

    public class Get_orders
    {
        public int error { get; set; }
        public Order[] orders { get; set; } = new Order[0];
    }

    public class Address
    {
        public string gender { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string company { get; set; }
        public string street_1 { get; set; }
        public string street_2 { get; set; }
        public string zipcode { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string country { get; set; }
        public string birthday { get; set; }
    }

    public class Payment_infos
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string payer_email { get; set; }
        public string address_street { get; set; }
        public string address_zip { get; set; }
        public string address_city { get; set; }
        public string address_state { get; set; }
        public string address_country { get; set; }
        public string bank_name { get; set; }
        public string bank_account_holder { get; set; }
        public string bank_account_number { get; set; }
        public string bank_code { get; set; }
        public string iban { get; set; }
        public string bic { get; set; }
    }

    public class Shipping_infos
    {
        public string name { get; set; }
        public string display_name { get; set; }
    }

    public class Option
    {
        public string option_number { get; set; }
        public string name { get; set; }
        public string value_number { get; set; }
        public string value { get; set; }
        public double additional_amount_with_tax { get; set; }
    }

    public class Input
    {
        public string input_number { get; set; }
        public string label { get; set; }
        public string user_input { get; set; }
        public double additional_amount_with_tax { get; set; }
    }

    public class Item
    {
        public string item_number { get; set; }
        public string item_number_public { get; set; }
        public string name { get; set; }
        public string internal_order_info { get; set; }
        public int quantity { get; set; }
        public double unit_amount_with_tax { get; set; }
        public string tax_percent { get; set; }
        public Option[] options { get; set; } = new Option[0];
        public Input[] inputs { get; set; } = new Input[0];
    }

    public class Order
    {
        public string order_number { get; set; }
        public string customer_number { get; set; }
        public string external_customer_id { get; set; }
        public string created_time { get; set; }
        public string mail { get; set; }
        public string phone { get; set; }
        public string mobile { get; set; }
        public string currency { get; set; }
        public string payment_group { get; set; }
        public string payment_transaction_number { get; set; }
        public double amount_complete { get; set; }
        public double amount_shipping { get; set; }
        public double amount_shop_payment { get; set; }
        public double amount_shopgate_payment { get; set; }
        public int is_paid { get; set; }
        public int is_shipping_completed { get; set; }
        public int is_storno { get; set; }
        public Address invoice_address { get; set; }
        public Address delivery_address { get; set; }
        public Payment_infos payment_infos { get; set; }
        public Shipping_infos shipping_infos { get; set; }
        public Item[] items { get; set; } = new Item[0];
    }
}
