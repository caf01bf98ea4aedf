namespace Draderel.Marketplace.Auvito {
    using System;
    using System.ServiceModel;
    using System.Xml.Serialization;

    /// <summary>
    /// The Auvito SOAP service (rpc/encoded, namespace "auvito"): only the operations the connector calls.
    /// </summary>
    [ServiceContract(Namespace="auvito", ConfigurationName="Auvito.serverPortType")]
    public interface serverPortType {

        [OperationContract(Action="auvito#addItem", ReplyAction="*")]
        [XmlSerializerFormat(Style=OperationFormatStyle.Rpc, Use=OperationFormatUse.Encoded, SupportFaults=true)]
        AddItemResponseType addItem(out ResultType Result, LoginInformation Login, AddItemRequestType AddItemRequest);

        [OperationContract(Action="auvito#deleteItem", ReplyAction="*")]
        [XmlSerializerFormat(Style=OperationFormatStyle.Rpc, Use=OperationFormatUse.Encoded, SupportFaults=true)]
        DeleteItemResponseType deleteItem(out ResultType Result, LoginInformation Login, DeleteItemRequestType DeleteItemRequest);

        [OperationContract(Action="auvito#getShopCategories", ReplyAction="*")]
        [XmlSerializerFormat(Style=OperationFormatStyle.Rpc, Use=OperationFormatUse.Encoded, SupportFaults=true)]
        ShopCategoriesResponseType getShopCategories(out ResultType Result, LoginInformation Login, ShopCategoriesRequestType ShopCategoriesRequest);

        [OperationContract(Action="auvito#setShopCategory", ReplyAction="*")]
        [XmlSerializerFormat(Style=OperationFormatStyle.Rpc, Use=OperationFormatUse.Encoded, SupportFaults=true)]
        AddShopCategoryResponseType setShopCategory(out ResultType Result, LoginInformation Login, AddShopCategoryRequestType AddShopCategoryRequest);

        [OperationContract(Action="auvito#getTransactionsOnItem", ReplyAction="*")]
        [XmlSerializerFormat(Style=OperationFormatStyle.Rpc, Use=OperationFormatUse.Encoded, SupportFaults=true)]
        TransactionsResponseType getTransactionsOnItem(out ResultType Result, LoginInformation Login, TransactionsRequestType TransactionsRequest);
    }

    /// <summary>
    /// Client of the Auvito service. Binding and endpoint are set in code (there is no app.config),
    /// so the parameterless constructor works on Mono too.
    /// </summary>
    public partial class serverPortTypeClient : ClientBase<serverPortType>, serverPortType {

        public const string EndpointUrl = "https://www.auvito.de/soap/server.php";

        public serverPortTypeClient() : base(new BasicHttpBinding(BasicHttpSecurityMode.Transport) { MaxReceivedMessageSize = 16 * 1024 * 1024 }, new EndpointAddress(EndpointUrl)) {
        }

        public AddItemResponseType addItem(out ResultType Result, LoginInformation Login, AddItemRequestType AddItemRequest) {
            return Channel.addItem(out Result, Login, AddItemRequest);
        }

        public DeleteItemResponseType deleteItem(out ResultType Result, LoginInformation Login, DeleteItemRequestType DeleteItemRequest) {
            return Channel.deleteItem(out Result, Login, DeleteItemRequest);
        }

        public ShopCategoriesResponseType getShopCategories(out ResultType Result, LoginInformation Login, ShopCategoriesRequestType ShopCategoriesRequest) {
            return Channel.getShopCategories(out Result, Login, ShopCategoriesRequest);
        }

        public AddShopCategoryResponseType setShopCategory(out ResultType Result, LoginInformation Login, AddShopCategoryRequestType AddShopCategoryRequest) {
            return Channel.setShopCategory(out Result, Login, AddShopCategoryRequest);
        }

        public TransactionsResponseType getTransactionsOnItem(out ResultType Result, LoginInformation Login, TransactionsRequestType TransactionsRequest) {
            return Channel.getTransactionsOnItem(out Result, Login, TransactionsRequest);
        }
    }

    [SoapType(Namespace="auvito")]
    public partial class ResultType {
        public int Code { get; set; }
        public string Message { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class PaymentType {
        public bool PayWithCreditCard { get; set; }
        [SoapIgnore] public bool PayWithCreditCardSpecified { get; set; }
        public bool PayWithCash { get; set; }
        [SoapIgnore] public bool PayWithCashSpecified { get; set; }
        public bool PayWithCOD { get; set; }
        [SoapIgnore] public bool PayWithCODSpecified { get; set; }
        public bool PayWithMoneyXfer { get; set; }
        [SoapIgnore] public bool PayWithMoneyXferSpecified { get; set; }
        public bool AcceptEscrow { get; set; }
        [SoapIgnore] public bool AcceptEscrowSpecified { get; set; }
        public bool LookAtDescription { get; set; }
        [SoapIgnore] public bool LookAtDescriptionSpecified { get; set; }
        public bool PayPal { get; set; }
        [SoapIgnore] public bool PayPalSpecified { get; set; }
        public bool Moneybookers { get; set; }
        [SoapIgnore] public bool MoneybookersSpecified { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class PicUploadsType {
        public string[] PicUpload { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class PicUrlsType {
        public string[] PicUrl { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class AddItemRequestType {
        public int AuctionID { get; set; }
        public int Category1 { get; set; }
        public int ShopCategoryID { get; set; }
        [SoapIgnore] public bool ShopCategoryIDSpecified { get; set; }
        public string ItemName { get; set; }
        public string ItemDescription { get; set; }
        public decimal StartPrice { get; set; }
        [SoapIgnore] public bool StartPriceSpecified { get; set; }
        public string ShippingDetails { get; set; }
        public int ItemCount { get; set; }
        [SoapIgnore] public bool ItemCountSpecified { get; set; }
        public bool BuyerPaysShipping { get; set; }
        [SoapIgnore] public bool BuyerPaysShippingSpecified { get; set; }
        public string Currency { get; set; }
        public bool BuyNow { get; set; }
        [SoapIgnore] public bool BuyNowSpecified { get; set; }
        public decimal BuyNowPrice { get; set; }
        [SoapIgnore] public bool BuyNowPriceSpecified { get; set; }
        public decimal ReservePrice { get; set; }
        [SoapIgnore] public bool ReservePriceSpecified { get; set; }
        public bool PrivateAuction { get; set; }
        [SoapIgnore] public bool PrivateAuctionSpecified { get; set; }
        public bool PriceOffer { get; set; }
        [SoapIgnore] public bool PriceOfferSpecified { get; set; }
        public decimal VatRate { get; set; }
        [SoapIgnore] public bool VatRateSpecified { get; set; }
        public PaymentType Payment { get; set; }
        public PicUploadsType PicUploads { get; set; }
        public PicUrlsType PicUrls { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class AddItemResponseType {
        /// <summary>xsd:anyType: 1/"1"/true when the item was listed.</summary>
        public object Success { get; set; }
        public int AuctionID { get; set; }
        public string Fault { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class DeleteItemRequestType {
        public int AuctionID { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class DeleteItemResponseType {
        public bool Success { get; set; }
        public string Fault { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class AddShopCategoryRequestType {
        public string CategoryName { get; set; }
        public int CategoryParent { get; set; }
        [SoapIgnore] public bool CategoryParentSpecified { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class AddShopCategoryResponseType {
        public bool Success { get; set; }
        public int InsertID { get; set; }
        public string Fault { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class ShopCategoriesRequestType {
    }

    [SoapType(Namespace="auvito")]
    public partial class ShopCategoryType {
        public int ID { get; set; }
        public string Name { get; set; }
        public int Parent { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class ShopCategoriesResponseType {
        public ShopCategoryType[] ShopCategoryContainer { get; set; } = new ShopCategoryType[0];
    }

    [SoapType(Namespace="auvito")]
    public partial class TransactionsRequestType {
        public int AuctionID { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class WinnerType {
        public int TransactionID { get; set; }
        public DateTime BuyDate { get; set; }
        public int CountItems { get; set; }
        public MemberDetailsResponseType Buyer { get; set; }
    }

    [SoapType(Namespace="auvito")]
    public partial class TransactionsResponseType {
        public WinnerType[] Winners { get; set; }
    }
}
