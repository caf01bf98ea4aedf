namespace CDiscountAPI {
    using System.Runtime.Serialization;
    
    // Data contracts of the marketplace API that MarketplaceAPIServiceClient and the CDiscount connector use,
    // each with only the members the connector reads or sets (the messages the connector never sends or reads stay empty).
    
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class Address {
        [DataMember] public string Address1 { get; set; }
        [DataMember] public string Address2 { get; set; }
        [DataMember] public string ApartmentNumber { get; set; }
        [DataMember] public string Building { get; set; }
        [DataMember] public string City { get; set; }
        [DataMember] public string CompanyName { get; set; }
        [DataMember] public string Country { get; set; }
        [DataMember] public string County { get; set; }
        [DataMember] public string Instructions { get; set; }
        [DataMember] public string PlaceName { get; set; }
        [DataMember] public string RelayId { get; set; }
        [DataMember] public string Street { get; set; }
        [DataMember] public string ZipCode { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class BrandListMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class CategoryTree {
        [DataMember] public CategoryTreeModel[] ChildrenCategoryList { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class CategoryTreeMessage : ServiceBaseMessage {
        [DataMember] public CategoryTree CategoryTree { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class CategoryTreeModel { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class CloseDiscussionRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class CloseDiscussionResultMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Cdiscount.Framework.Core.Communication.Messages")]
    public partial class ContextMessage {
        [DataMember] public int CatalogID { get; set; }
        [DataMember] public string CustomerID { get; set; }
        [DataMember] public int CustomerPoolID { get; set; }
        [DataMember] public int SiteID { get; set; }
    }
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Cdiscount.Framework.Core.Communication.Messages")]
    public enum Country {
        [EnumMember()] Fr = 0,
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class CreateRefundVoucherMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class CreateRefundVoucherRequest { }
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Cdiscount.Framework.Core.Communication.Messages")]
    public enum Currency {
        [EnumMember()] Eur = 0,
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class Customer {
        [DataMember] public Civility Civility { get; set; }
        [DataMember] public string CustomerId { get; set; }
        [DataMember] public string EncryptedEmail { get; set; }
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string LastName { get; set; }
        [DataMember] public string MobilePhone { get; set; }
        [DataMember] public string Phone { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class DiscussionMailGuidCreationRequestMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class DiscussionMailGuidCreationResultMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class DiscussionMailListMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class Error {
        [DataMember] public ErrorTypeEnum ErrorType { get; set; }
        [DataMember] public string Message { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public enum ErrorTypeEnum {
        [EnumMember()] OrderStateIncoherent = 0,
        [EnumMember()] OrderLineIncoherentState = 1,
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class FulfilmentActivationMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class FulfilmentActivationReportMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class FulfilmentActivationReportRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class FulfilmentActivationRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class FulfilmentDeliveryDocumentMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class FulfilmentDeliveryDocumentRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class FulfilmentOnDemandOrderLineFilter { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class FulfilmentOnDemandSupplyOrderRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class FulfilmentOrderLineListToSupplyMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class FulfilmentProductRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class FulfilmentSupplyOrderRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class GetDiscussionMailListRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class GlobalConfigurationMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Cdiscount.Framework.Core.Communication.Messages")]
    public partial class HeaderMessage {
        [DataMember] public ContextMessage Context { get; set; }
        [DataMember] public LocalizationMessage Localization { get; set; }
        [DataMember] public SecurityContext Security { get; set; }
        [DataMember] public string Version { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class IdentifierRequest {
        [DataMember] public IdentifierTypeEnum IdentifierType { get; set; }
        [DataMember] public string[] ValueList { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public enum IdentifierTypeEnum {
        [EnumMember()] EAN = 0,
    }
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Cdiscount.Framework.Core.Communication.Messages")]
    public enum Language {
        [EnumMember()] Fr = 0,
    }
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Cdiscount.Framework.Core.Communication.Messages")]
    public partial class LocalizationMessage {
        [DataMember] public Country Country { get; set; }
        [DataMember] public Currency Currency { get; set; }
        [DataMember] public int DecimalPosition { get; set; }
        [DataMember] public Language Language { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class ManageParcelRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class ManageParcelResultMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class ModelFilter { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class Offer {
        [DataMember] public OfferStateEnum OfferState { get; set; }
        [DataMember] public string SellerProductId { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class OfferFilter {
        [DataMember] public string[] SellerProductIdList { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OfferFilterPaginated { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class OfferIntegrationReportMessage : ServiceBaseMessage {
        [DataMember] public int NumberOfErrors { get; set; }
        [DataMember] public long PackageId { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class OfferListMessage : ServiceBaseMessage {
        [DataMember] public Offer[] OfferList { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OfferListPaginatedMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class OfferPackageRequest {
        [DataMember] public string ZipFileFullPath { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OfferQuestionFilter { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OfferQuestionListMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OfferStateActionRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public enum OfferStateEnum {
        [EnumMember()] Active = 0,
        [EnumMember()] Archived = 1,
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OfferStateReportMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class Order {
        [DataMember] public Address BillingAddress { get; set; }
        [DataMember] public System.DateTime CreationDate { get; set; }
        [DataMember] public Customer Customer { get; set; }
        [DataMember] public OrderLine[] OrderLineList { get; set; }
        [DataMember] public string OrderNumber { get; set; }
        [DataMember] public OrderStateEnum OrderState { get; set; }
        [DataMember] public Address ShippingAddress { get; set; }
        [DataMember] public decimal ValidatedTotalAmount { get; set; }
        [DataMember] public decimal ValidatedTotalShippingCharges { get; set; }
        [DataMember] public Voucher[] VoucherList { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OrderClaimFilter { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OrderClaimListMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class OrderFilter {
        [DataMember] public System.Nullable<System.DateTime> BeginCreationDate { get; set; }
        [DataMember] public System.Nullable<System.DateTime> BeginModificationDate { get; set; }
        [DataMember] public System.Nullable<System.DateTime> EndCreationDate { get; set; }
        [DataMember] public System.Nullable<System.DateTime> EndModificationDate { get; set; }
        [DataMember] public bool FetchOrderLines { get; set; }
        [DataMember] public string[] OrderReferenceList { get; set; }
        [DataMember] public OrderTypeEnum OrderType { get; set; }
        [DataMember] public OrderStateEnum[] States { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OrderIntegrationMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OrderIntegrationRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class OrderLine {
        [DataMember] public AcceptationStateEnum AcceptationState { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string ProductId { get; set; }
        [DataMember] public decimal PurchasePrice { get; set; }
        [DataMember] public int Quantity { get; set; }
        [DataMember] public string SellerProductId { get; set; }
        [DataMember] public string Sku { get; set; }
        [DataMember] public string SkuParent { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class OrderListMessage : ServiceBaseMessage {
        [DataMember] public Order[] OrderList { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OrderQuestionFilter { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OrderQuestionListMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public enum OrderStateEnum {
        [EnumMember()] CancelledByCustomer = 0,
        [EnumMember()] WaitingForSellerAcceptation = 1,
        [EnumMember()] AcceptedBySeller = 2,
        [EnumMember()] PaymentInProgress = 3,
        [EnumMember()] WaitingForShipmentAcceptation = 4,
        [EnumMember()] Shipped = 5,
        [EnumMember()] RefusedBySeller = 6,
        [EnumMember()] AutomaticCancellation = 7,
        [EnumMember()] PaymentRefused = 8,
        [EnumMember()] ShipmentRefusedBySeller = 9,
        [EnumMember()] RefusedNoShipment = 10,
        [EnumMember()] AvailableOnStore = 11,
        [EnumMember()] NonPickedUpByCustomer = 12,
        [EnumMember()] PickedUp = 13,
        [EnumMember()] BeingCancelled = 14,
        [EnumMember()] BlockedAutomaticCds = 15,
        [EnumMember()] BlockedFraudSuspicion = 16,
        [EnumMember()] BlockedFraudSuspicionConfirmation = 17,
        [EnumMember()] BlockedMarketplaceService = 18,
        [EnumMember()] BlockedRepeatedLitigationSuspicion = 19,
        [EnumMember()] BlockedRepeatedLitigationSuspicionConfirmation = 20,
        [EnumMember()] BlockedWaitingForProof = 21,
        [EnumMember()] BlockedWaitingForTreatment = 22,
        [EnumMember()] BeingValidatedFianet = 23,
        [EnumMember()] ValidatedFianet = 24,
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OrderStatusMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class OrderStatusRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public enum OrderTypeEnum {
        [EnumMember()] None = 0,
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class PackageFilter {
        [DataMember] public long PackageID { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class ParcelShopListMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class ProductByIdentifier {
        [DataMember] public bool HasError { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public enum ProductConditionEnum {
        [EnumMember()] None = 0,
        [EnumMember()] LikeNew = 1,
        [EnumMember()] VeryGoodState = 2,
        [EnumMember()] GoodState = 3,
        [EnumMember()] AverageState = 4,
        [EnumMember()] Refurbished = 5,
        [EnumMember()] New = 6,
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class ProductFilter { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class ProductIntegrationReportMessage : ServiceBaseMessage {
        [DataMember] public int NumberOfErrors { get; set; }
        [DataMember] public long PackageId { get; set; }
        [DataMember] public string PackageIntegrationStatus { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class ProductListByIdentifierMessage : ServiceBaseMessage {
        [DataMember] public ProductByIdentifier[] ProductListByIdentifier { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class ProductListMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class ProductMatchingFileMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class ProductModelListMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class ProductPackageRequest {
        [DataMember] public string ZipFileFullPath { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class ProductStockListMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class RefundInformation {
        [DataMember] public decimal Amount { get; set; }
        [DataMember] public int MotiveId { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public enum RefundMotive {
        [EnumMember()] VendorRejection = 131,
        [EnumMember()] ClientCancellation = 132,
        [EnumMember()] VendorRejectionAndClientCancellation = 133,
        [EnumMember()] ClientClaim = 134,
        [EnumMember()] VendorInitiatedRefund = 135,
        [EnumMember()] ClientRetraction = 136,
        [EnumMember()] NoClientWithDrawal = 137,
        [EnumMember()] ProductStockUnavailable = 138,
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class RelayIntegrationReportMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class RelaysFileDepositMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class RelaysFileFilter { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class RelaysFileIntegrationRequest { }
    [DataContract(Namespace="http://schemas.datacontract.org/2004/07/Cdiscount.Framework.Core.Communication.Messages")]
    public partial class SecurityContext {
        [DataMember] public string TokenId { get; set; }
        [DataMember] public string UserName { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class SellerIndicatorsMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class SellerMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class SellerRefundRequestMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class SellerRefundResultMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class ServiceBaseMessage {
        [DataMember] public Error[] ErrorList { get; set; }
        [DataMember] public string ErrorMessage { get; set; }
        [DataMember] public bool OperationSuccess { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class SupplyOrderMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class SupplyOrderReportListMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class SupplyOrderReportMessage : ServiceBaseMessage { }
    [DataContract(Namespace="http://www.cdiscount.com")] public partial class SupplyOrderRequest { }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class ValidateOrder {
        [DataMember] public string CarrierName { get; set; }
        [DataMember] public ValidateOrderLine[] OrderLineList { get; set; }
        [DataMember] public string OrderNumber { get; set; }
        [DataMember] public OrderStateEnum OrderState { get; set; }
        [DataMember] public string TrackingNumber { get; set; }
        [DataMember] public string TrackingUrl { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class ValidateOrderLine {
        [DataMember] public AcceptationStateEnum AcceptationState { get; set; }
        [DataMember] public ProductConditionEnum ProductCondition { get; set; }
        [DataMember] public string SellerProductId { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class ValidateOrderLineResult {
        [DataMember] public Error[] Errors { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class ValidateOrderListMessage {
        [DataMember] public ValidateOrder[] OrderList { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class ValidateOrderResult {
        [DataMember] public Error[] Errors { get; set; }
        [DataMember] public ValidateOrderLineResult[] ValidateOrderLineResults { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class ValidationResultMessage : ServiceBaseMessage {
        [DataMember] public ValidateOrderResult[] ValidateOrderResults { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public partial class Voucher {
        [DataMember] public System.Nullable<System.DateTime> CreateDate { get; set; }
        [DataMember] public RefundInformation RefundInformation { get; set; }
        [DataMember] public System.Nullable<VoucherSourceActor> Source { get; set; }
    }
    [DataContract(Namespace="http://www.cdiscount.com")]
    public enum VoucherSourceActor {
        [EnumMember()] Seller = 0,
        [EnumMember()] Customer = 1,
        [EnumMember()] Cdiscount = 2,
    }
}
