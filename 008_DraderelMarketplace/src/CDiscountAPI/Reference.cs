namespace CDiscountAPI {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SupplyOrderReportRequest", Namespace="http://www.cdiscount.com")]
    [System.SerializableAttribute()]
    public partial class SupplyOrderReportRequest : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.DateTime> BeginCreationDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int[] DepositIdListField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Nullable<System.DateTime> EndCreationDateField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int PageNumberField;
        
        private int PageSizeField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> BeginCreationDate {
            get {
                return this.BeginCreationDateField;
            }
            set {
                if ((this.BeginCreationDateField.Equals(value) != true)) {
                    this.BeginCreationDateField = value;
                    this.RaisePropertyChanged("BeginCreationDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int[] DepositIdList {
            get {
                return this.DepositIdListField;
            }
            set {
                if ((object.ReferenceEquals(this.DepositIdListField, value) != true)) {
                    this.DepositIdListField = value;
                    this.RaisePropertyChanged("DepositIdList");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> EndCreationDate {
            get {
                return this.EndCreationDateField;
            }
            set {
                if ((this.EndCreationDateField.Equals(value) != true)) {
                    this.EndCreationDateField = value;
                    this.RaisePropertyChanged("EndCreationDate");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PageNumber {
            get {
                return this.PageNumberField;
            }
            set {
                if ((this.PageNumberField.Equals(value) != true)) {
                    this.PageNumberField = value;
                    this.RaisePropertyChanged("PageNumber");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int PageSize {
            get {
                return this.PageSizeField;
            }
            set {
                if ((this.PageSizeField.Equals(value) != true)) {
                    this.PageSizeField = value;
                    this.RaisePropertyChanged("PageSize");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

namespace CDiscountAPI {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class MarketplaceAPIServiceClient : System.ServiceModel.ClientBase<IMarketplaceAPIService>, IMarketplaceAPIService {
        
        public MarketplaceAPIServiceClient() : 
                base(DefaultBinding(), DefaultEndpoint()) {
        }
        
        public MarketplaceAPIServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public MarketplaceAPIServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MarketplaceAPIServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public MarketplaceAPIServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public ProductListMessage GetProductList(HeaderMessage headerMessage, ProductFilter productFilter) {
            return base.Channel.GetProductList(headerMessage, productFilter);
        }
        
        public System.Threading.Tasks.Task<ProductListMessage> GetProductListAsync(HeaderMessage headerMessage, ProductFilter productFilter) {
            return base.Channel.GetProductListAsync(headerMessage, productFilter);
        }
        
        public ProductIntegrationReportMessage SubmitProductPackage(HeaderMessage headerMessage, ProductPackageRequest productPackageRequest) {
            return base.Channel.SubmitProductPackage(headerMessage, productPackageRequest);
        }
        
        public System.Threading.Tasks.Task<ProductIntegrationReportMessage> SubmitProductPackageAsync(HeaderMessage headerMessage, ProductPackageRequest productPackageRequest) {
            return base.Channel.SubmitProductPackageAsync(headerMessage, productPackageRequest);
        }
        
        public ProductIntegrationReportMessage GetProductPackageSubmissionResult(HeaderMessage headerMessage, PackageFilter productPackageFilter) {
            return base.Channel.GetProductPackageSubmissionResult(headerMessage, productPackageFilter);
        }
        
        public System.Threading.Tasks.Task<ProductIntegrationReportMessage> GetProductPackageSubmissionResultAsync(HeaderMessage headerMessage, PackageFilter productPackageFilter) {
            return base.Channel.GetProductPackageSubmissionResultAsync(headerMessage, productPackageFilter);
        }
        
        public ProductMatchingFileMessage GetProductPackageProductMatchingFileData(HeaderMessage headerMessage, PackageFilter productPackageFilter) {
            return base.Channel.GetProductPackageProductMatchingFileData(headerMessage, productPackageFilter);
        }
        
        public System.Threading.Tasks.Task<ProductMatchingFileMessage> GetProductPackageProductMatchingFileDataAsync(HeaderMessage headerMessage, PackageFilter productPackageFilter) {
            return base.Channel.GetProductPackageProductMatchingFileDataAsync(headerMessage, productPackageFilter);
        }
        
        public CategoryTreeMessage GetAllowedCategoryTree(HeaderMessage headerMessage) {
            return base.Channel.GetAllowedCategoryTree(headerMessage);
        }
        
        public System.Threading.Tasks.Task<CategoryTreeMessage> GetAllowedCategoryTreeAsync(HeaderMessage headerMessage) {
            return base.Channel.GetAllowedCategoryTreeAsync(headerMessage);
        }
        
        public CategoryTreeMessage GetAllAllowedCategoryTree(HeaderMessage headerMessage) {
            return base.Channel.GetAllAllowedCategoryTree(headerMessage);
        }
        
        public System.Threading.Tasks.Task<CategoryTreeMessage> GetAllAllowedCategoryTreeAsync(HeaderMessage headerMessage) {
            return base.Channel.GetAllAllowedCategoryTreeAsync(headerMessage);
        }
        
        public ProductModelListMessage GetModelList(HeaderMessage headerMessage, ModelFilter modelFilter) {
            return base.Channel.GetModelList(headerMessage, modelFilter);
        }
        
        public System.Threading.Tasks.Task<ProductModelListMessage> GetModelListAsync(HeaderMessage headerMessage, ModelFilter modelFilter) {
            return base.Channel.GetModelListAsync(headerMessage, modelFilter);
        }
        
        public ProductModelListMessage GetAllModelList(HeaderMessage headerMessage) {
            return base.Channel.GetAllModelList(headerMessage);
        }
        
        public System.Threading.Tasks.Task<ProductModelListMessage> GetAllModelListAsync(HeaderMessage headerMessage) {
            return base.Channel.GetAllModelListAsync(headerMessage);
        }
        
        public BrandListMessage GetBrandList(HeaderMessage headerMessage) {
            return base.Channel.GetBrandList(headerMessage);
        }
        
        public System.Threading.Tasks.Task<BrandListMessage> GetBrandListAsync(HeaderMessage headerMessage) {
            return base.Channel.GetBrandListAsync(headerMessage);
        }
        
        public ProductListByIdentifierMessage GetProductListByIdentifier(HeaderMessage headerMessage, IdentifierRequest identifierRequest) {
            return base.Channel.GetProductListByIdentifier(headerMessage, identifierRequest);
        }
        
        public System.Threading.Tasks.Task<ProductListByIdentifierMessage> GetProductListByIdentifierAsync(HeaderMessage headerMessage, IdentifierRequest identifierRequest) {
            return base.Channel.GetProductListByIdentifierAsync(headerMessage, identifierRequest);
        }
        
        public OfferIntegrationReportMessage SubmitOfferPackage(HeaderMessage headerMessage, OfferPackageRequest offerPackageRequest) {
            return base.Channel.SubmitOfferPackage(headerMessage, offerPackageRequest);
        }
        
        public System.Threading.Tasks.Task<OfferIntegrationReportMessage> SubmitOfferPackageAsync(HeaderMessage headerMessage, OfferPackageRequest offerPackageRequest) {
            return base.Channel.SubmitOfferPackageAsync(headerMessage, offerPackageRequest);
        }
        
        public OfferIntegrationReportMessage GetOfferPackageSubmissionResult(HeaderMessage headerMessage, PackageFilter offerPackageFilter) {
            return base.Channel.GetOfferPackageSubmissionResult(headerMessage, offerPackageFilter);
        }
        
        public System.Threading.Tasks.Task<OfferIntegrationReportMessage> GetOfferPackageSubmissionResultAsync(HeaderMessage headerMessage, PackageFilter offerPackageFilter) {
            return base.Channel.GetOfferPackageSubmissionResultAsync(headerMessage, offerPackageFilter);
        }
        
        public OfferListMessage GetOfferList(HeaderMessage headerMessage, OfferFilter offerFilter) {
            return base.Channel.GetOfferList(headerMessage, offerFilter);
        }
        
        public System.Threading.Tasks.Task<OfferListMessage> GetOfferListAsync(HeaderMessage headerMessage, OfferFilter offerFilter) {
            return base.Channel.GetOfferListAsync(headerMessage, offerFilter);
        }
        
        public OfferListPaginatedMessage GetOfferListPaginated(HeaderMessage headerMessage, OfferFilterPaginated offerFilter) {
            return base.Channel.GetOfferListPaginated(headerMessage, offerFilter);
        }
        
        public System.Threading.Tasks.Task<OfferListPaginatedMessage> GetOfferListPaginatedAsync(HeaderMessage headerMessage, OfferFilterPaginated offerFilter) {
            return base.Channel.GetOfferListPaginatedAsync(headerMessage, offerFilter);
        }
        
        public SellerMessage GetSellerInformation(HeaderMessage headerMessage) {
            return base.Channel.GetSellerInformation(headerMessage);
        }
        
        public System.Threading.Tasks.Task<SellerMessage> GetSellerInformationAsync(HeaderMessage headerMessage) {
            return base.Channel.GetSellerInformationAsync(headerMessage);
        }
        
        public SellerIndicatorsMessage GetSellerIndicators(HeaderMessage headerMessage) {
            return base.Channel.GetSellerIndicators(headerMessage);
        }
        
        public System.Threading.Tasks.Task<SellerIndicatorsMessage> GetSellerIndicatorsAsync(HeaderMessage headerMessage) {
            return base.Channel.GetSellerIndicatorsAsync(headerMessage);
        }
        
        public OrderListMessage GetOrderList(HeaderMessage headerMessage, OrderFilter orderFilter) {
            return base.Channel.GetOrderList(headerMessage, orderFilter);
        }
        
        public System.Threading.Tasks.Task<OrderListMessage> GetOrderListAsync(HeaderMessage headerMessage, OrderFilter orderFilter) {
            return base.Channel.GetOrderListAsync(headerMessage, orderFilter);
        }
        
        public ValidationResultMessage ValidateOrderList(HeaderMessage headerMessage, ValidateOrderListMessage validateOrderListMessage) {
            return base.Channel.ValidateOrderList(headerMessage, validateOrderListMessage);
        }
        
        public System.Threading.Tasks.Task<ValidationResultMessage> ValidateOrderListAsync(HeaderMessage headerMessage, ValidateOrderListMessage validateOrderListMessage) {
            return base.Channel.ValidateOrderListAsync(headerMessage, validateOrderListMessage);
        }
        
        public ManageParcelResultMessage ManageParcel(HeaderMessage headerMessage, ManageParcelRequest manageParcelRequest) {
            return base.Channel.ManageParcel(headerMessage, manageParcelRequest);
        }
        
        public System.Threading.Tasks.Task<ManageParcelResultMessage> ManageParcelAsync(HeaderMessage headerMessage, ManageParcelRequest manageParcelRequest) {
            return base.Channel.ManageParcelAsync(headerMessage, manageParcelRequest);
        }
        
        public SellerRefundResultMessage CreateRefundVoucherAfterShipment(HeaderMessage headerMessage, SellerRefundRequestMessage request) {
            return base.Channel.CreateRefundVoucherAfterShipment(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<SellerRefundResultMessage> CreateRefundVoucherAfterShipmentAsync(HeaderMessage headerMessage, SellerRefundRequestMessage request) {
            return base.Channel.CreateRefundVoucherAfterShipmentAsync(headerMessage, request);
        }
        
        public CreateRefundVoucherMessage CreateRefundVoucher(HeaderMessage headerMessage, CreateRefundVoucherRequest request) {
            return base.Channel.CreateRefundVoucher(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<CreateRefundVoucherMessage> CreateRefundVoucherAsync(HeaderMessage headerMessage, CreateRefundVoucherRequest request) {
            return base.Channel.CreateRefundVoucherAsync(headerMessage, request);
        }
        
        public GlobalConfigurationMessage GetGlobalConfiguration(HeaderMessage headerMessage) {
            return base.Channel.GetGlobalConfiguration(headerMessage);
        }
        
        public System.Threading.Tasks.Task<GlobalConfigurationMessage> GetGlobalConfigurationAsync(HeaderMessage headerMessage) {
            return base.Channel.GetGlobalConfigurationAsync(headerMessage);
        }
        
        public DiscussionMailGuidCreationResultMessage GenerateDiscussionMailGuid(HeaderMessage headerMessage, DiscussionMailGuidCreationRequestMessage request) {
            return base.Channel.GenerateDiscussionMailGuid(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<DiscussionMailGuidCreationResultMessage> GenerateDiscussionMailGuidAsync(HeaderMessage headerMessage, DiscussionMailGuidCreationRequestMessage request) {
            return base.Channel.GenerateDiscussionMailGuidAsync(headerMessage, request);
        }
        
        public RelaysFileDepositMessage SubmitRelaysFile(HeaderMessage headerMessage, RelaysFileIntegrationRequest relaysFileRequest) {
            return base.Channel.SubmitRelaysFile(headerMessage, relaysFileRequest);
        }
        
        public System.Threading.Tasks.Task<RelaysFileDepositMessage> SubmitRelaysFileAsync(HeaderMessage headerMessage, RelaysFileIntegrationRequest relaysFileRequest) {
            return base.Channel.SubmitRelaysFileAsync(headerMessage, relaysFileRequest);
        }
        
        public RelayIntegrationReportMessage GetRelaysFileSubmissionResult(HeaderMessage headerMessage, RelaysFileFilter relaysFileFilter) {
            return base.Channel.GetRelaysFileSubmissionResult(headerMessage, relaysFileFilter);
        }
        
        public System.Threading.Tasks.Task<RelayIntegrationReportMessage> GetRelaysFileSubmissionResultAsync(HeaderMessage headerMessage, RelaysFileFilter relaysFileFilter) {
            return base.Channel.GetRelaysFileSubmissionResultAsync(headerMessage, relaysFileFilter);
        }
        
        public ParcelShopListMessage GetParcelShopList(HeaderMessage headerMessage) {
            return base.Channel.GetParcelShopList(headerMessage);
        }
        
        public System.Threading.Tasks.Task<ParcelShopListMessage> GetParcelShopListAsync(HeaderMessage headerMessage) {
            return base.Channel.GetParcelShopListAsync(headerMessage);
        }
        
        public CloseDiscussionResultMessage CloseDiscussionList(HeaderMessage headerMessage, CloseDiscussionRequest closeDiscussionRequest) {
            return base.Channel.CloseDiscussionList(headerMessage, closeDiscussionRequest);
        }
        
        public System.Threading.Tasks.Task<CloseDiscussionResultMessage> CloseDiscussionListAsync(HeaderMessage headerMessage, CloseDiscussionRequest closeDiscussionRequest) {
            return base.Channel.CloseDiscussionListAsync(headerMessage, closeDiscussionRequest);
        }
        
        public OrderClaimListMessage GetOrderClaimList(HeaderMessage headerMessage, OrderClaimFilter orderClaimFilter) {
            return base.Channel.GetOrderClaimList(headerMessage, orderClaimFilter);
        }
        
        public System.Threading.Tasks.Task<OrderClaimListMessage> GetOrderClaimListAsync(HeaderMessage headerMessage, OrderClaimFilter orderClaimFilter) {
            return base.Channel.GetOrderClaimListAsync(headerMessage, orderClaimFilter);
        }
        
        public OrderQuestionListMessage GetOrderQuestionList(HeaderMessage headerMessage, OrderQuestionFilter orderQuestionFilter) {
            return base.Channel.GetOrderQuestionList(headerMessage, orderQuestionFilter);
        }
        
        public System.Threading.Tasks.Task<OrderQuestionListMessage> GetOrderQuestionListAsync(HeaderMessage headerMessage, OrderQuestionFilter orderQuestionFilter) {
            return base.Channel.GetOrderQuestionListAsync(headerMessage, orderQuestionFilter);
        }
        
        public OfferQuestionListMessage GetOfferQuestionList(HeaderMessage headerMessage, OfferQuestionFilter offerQuestionFilter) {
            return base.Channel.GetOfferQuestionList(headerMessage, offerQuestionFilter);
        }
        
        public System.Threading.Tasks.Task<OfferQuestionListMessage> GetOfferQuestionListAsync(HeaderMessage headerMessage, OfferQuestionFilter offerQuestionFilter) {
            return base.Channel.GetOfferQuestionListAsync(headerMessage, offerQuestionFilter);
        }
        
        public DiscussionMailListMessage GetDiscussionMailList(HeaderMessage headerMessage, GetDiscussionMailListRequest request) {
            return base.Channel.GetDiscussionMailList(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<DiscussionMailListMessage> GetDiscussionMailListAsync(HeaderMessage headerMessage, GetDiscussionMailListRequest request) {
            return base.Channel.GetDiscussionMailListAsync(headerMessage, request);
        }
        
        public OrderIntegrationMessage CreateExternalOrder(HeaderMessage headerMessage, OrderIntegrationRequest request) {
            return base.Channel.CreateExternalOrder(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<OrderIntegrationMessage> CreateExternalOrderAsync(HeaderMessage headerMessage, OrderIntegrationRequest request) {
            return base.Channel.CreateExternalOrderAsync(headerMessage, request);
        }
        
        public OrderStatusMessage GetExternalOrderStatus(HeaderMessage headerMessage, OrderStatusRequest request) {
            return base.Channel.GetExternalOrderStatus(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<OrderStatusMessage> GetExternalOrderStatusAsync(HeaderMessage headerMessage, OrderStatusRequest request) {
            return base.Channel.GetExternalOrderStatusAsync(headerMessage, request);
        }
        
        public ProductStockListMessage GetProductStockList(HeaderMessage headerMessage, FulfilmentProductRequest request) {
            return base.Channel.GetProductStockList(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<ProductStockListMessage> GetProductStockListAsync(HeaderMessage headerMessage, FulfilmentProductRequest request) {
            return base.Channel.GetProductStockListAsync(headerMessage, request);
        }
        
        public FulfilmentActivationReportMessage GetFulfilmentActivationReportList(HeaderMessage headerMessage, FulfilmentActivationReportRequest request) {
            return base.Channel.GetFulfilmentActivationReportList(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<FulfilmentActivationReportMessage> GetFulfilmentActivationReportListAsync(HeaderMessage headerMessage, FulfilmentActivationReportRequest request) {
            return base.Channel.GetFulfilmentActivationReportListAsync(headerMessage, request);
        }
        
        public FulfilmentOrderLineListToSupplyMessage GetFulfilmentOrderListToSupply(HeaderMessage headerMessage, FulfilmentOnDemandOrderLineFilter request) {
            return base.Channel.GetFulfilmentOrderListToSupply(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<FulfilmentOrderLineListToSupplyMessage> GetFulfilmentOrderListToSupplyAsync(HeaderMessage headerMessage, FulfilmentOnDemandOrderLineFilter request) {
            return base.Channel.GetFulfilmentOrderListToSupplyAsync(headerMessage, request);
        }
        
        public SupplyOrderReportMessage SubmitFulfilmentSupplyOrder(HeaderMessage headerMessage, FulfilmentSupplyOrderRequest request) {
            return base.Channel.SubmitFulfilmentSupplyOrder(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<SupplyOrderReportMessage> SubmitFulfilmentSupplyOrderAsync(HeaderMessage headerMessage, FulfilmentSupplyOrderRequest request) {
            return base.Channel.SubmitFulfilmentSupplyOrderAsync(headerMessage, request);
        }
        
        public SupplyOrderReportMessage SubmitFulfilmentOnDemandSupplyOrder(HeaderMessage headerMessage, FulfilmentOnDemandSupplyOrderRequest request) {
            return base.Channel.SubmitFulfilmentOnDemandSupplyOrder(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<SupplyOrderReportMessage> SubmitFulfilmentOnDemandSupplyOrderAsync(HeaderMessage headerMessage, FulfilmentOnDemandSupplyOrderRequest request) {
            return base.Channel.SubmitFulfilmentOnDemandSupplyOrderAsync(headerMessage, request);
        }
        
        public FulfilmentDeliveryDocumentMessage GetFulfilmentDeliveryDocument(HeaderMessage headerMessage, FulfilmentDeliveryDocumentRequest request) {
            return base.Channel.GetFulfilmentDeliveryDocument(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<FulfilmentDeliveryDocumentMessage> GetFulfilmentDeliveryDocumentAsync(HeaderMessage headerMessage, FulfilmentDeliveryDocumentRequest request) {
            return base.Channel.GetFulfilmentDeliveryDocumentAsync(headerMessage, request);
        }
        
        public OfferStateReportMessage SubmitOfferStateAction(HeaderMessage headerMessage, OfferStateActionRequest offerStateRequest) {
            return base.Channel.SubmitOfferStateAction(headerMessage, offerStateRequest);
        }
        
        public System.Threading.Tasks.Task<OfferStateReportMessage> SubmitOfferStateActionAsync(HeaderMessage headerMessage, OfferStateActionRequest offerStateRequest) {
            return base.Channel.SubmitOfferStateActionAsync(headerMessage, offerStateRequest);
        }
        
        public SupplyOrderMessage GetFulfilmentSupplyOrder(HeaderMessage headerMessage, SupplyOrderRequest request) {
            return base.Channel.GetFulfilmentSupplyOrder(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<SupplyOrderMessage> GetFulfilmentSupplyOrderAsync(HeaderMessage headerMessage, SupplyOrderRequest request) {
            return base.Channel.GetFulfilmentSupplyOrderAsync(headerMessage, request);
        }
        
        public FulfilmentActivationMessage SubmitFulfilmentActivation(HeaderMessage headerMessage, FulfilmentActivationRequest request) {
            return base.Channel.SubmitFulfilmentActivation(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<FulfilmentActivationMessage> SubmitFulfilmentActivationAsync(HeaderMessage headerMessage, FulfilmentActivationRequest request) {
            return base.Channel.SubmitFulfilmentActivationAsync(headerMessage, request);
        }
        
        public SupplyOrderReportListMessage GetFulfilmentSupplyOrderReportList(HeaderMessage headerMessage, SupplyOrderReportRequest request) {
            return base.Channel.GetFulfilmentSupplyOrderReportList(headerMessage, request);
        }
        
        public System.Threading.Tasks.Task<SupplyOrderReportListMessage> GetFulfilmentSupplyOrderReportListAsync(HeaderMessage headerMessage, SupplyOrderReportRequest request) {
            return base.Channel.GetFulfilmentSupplyOrderReportListAsync(headerMessage, request);
        }
    }
}
