namespace CDiscountAPI {
    
    /// <summary>
    /// Service contract of the marketplace API (wsvc.cdiscount.com/MarketplaceAPIService.svc): every operation
    /// MarketplaceAPIServiceClient forwards, sync and task-based.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.cdiscount.com", ConfigurationName="CDiscountAPI.IMarketplaceAPIService")]
    public interface IMarketplaceAPIService {
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetProductList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetProductListResponse")]
        ProductListMessage GetProductList(HeaderMessage headerMessage, ProductFilter productFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetProductList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetProductListResponse")]
        System.Threading.Tasks.Task<ProductListMessage> GetProductListAsync(HeaderMessage headerMessage, ProductFilter productFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitProductPackage", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitProductPackageResponse")]
        ProductIntegrationReportMessage SubmitProductPackage(HeaderMessage headerMessage, ProductPackageRequest productPackageRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitProductPackage", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitProductPackageResponse")]
        System.Threading.Tasks.Task<ProductIntegrationReportMessage> SubmitProductPackageAsync(HeaderMessage headerMessage, ProductPackageRequest productPackageRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetProductPackageSubmissionResult", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetProductPackageSubmissionResultResponse")]
        ProductIntegrationReportMessage GetProductPackageSubmissionResult(HeaderMessage headerMessage, PackageFilter productPackageFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetProductPackageSubmissionResult", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetProductPackageSubmissionResultResponse")]
        System.Threading.Tasks.Task<ProductIntegrationReportMessage> GetProductPackageSubmissionResultAsync(HeaderMessage headerMessage, PackageFilter productPackageFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetProductPackageProductMatchingFileData", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetProductPackageProductMatchingFileDataResponse")]
        ProductMatchingFileMessage GetProductPackageProductMatchingFileData(HeaderMessage headerMessage, PackageFilter productPackageFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetProductPackageProductMatchingFileData", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetProductPackageProductMatchingFileDataResponse")]
        System.Threading.Tasks.Task<ProductMatchingFileMessage> GetProductPackageProductMatchingFileDataAsync(HeaderMessage headerMessage, PackageFilter productPackageFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetAllowedCategoryTree", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetAllowedCategoryTreeResponse")]
        CategoryTreeMessage GetAllowedCategoryTree(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetAllowedCategoryTree", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetAllowedCategoryTreeResponse")]
        System.Threading.Tasks.Task<CategoryTreeMessage> GetAllowedCategoryTreeAsync(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetAllAllowedCategoryTree", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetAllAllowedCategoryTreeResponse")]
        CategoryTreeMessage GetAllAllowedCategoryTree(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetAllAllowedCategoryTree", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetAllAllowedCategoryTreeResponse")]
        System.Threading.Tasks.Task<CategoryTreeMessage> GetAllAllowedCategoryTreeAsync(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetModelList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetModelListResponse")]
        ProductModelListMessage GetModelList(HeaderMessage headerMessage, ModelFilter modelFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetModelList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetModelListResponse")]
        System.Threading.Tasks.Task<ProductModelListMessage> GetModelListAsync(HeaderMessage headerMessage, ModelFilter modelFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetAllModelList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetAllModelListResponse")]
        ProductModelListMessage GetAllModelList(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetAllModelList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetAllModelListResponse")]
        System.Threading.Tasks.Task<ProductModelListMessage> GetAllModelListAsync(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetBrandList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetBrandListResponse")]
        BrandListMessage GetBrandList(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetBrandList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetBrandListResponse")]
        System.Threading.Tasks.Task<BrandListMessage> GetBrandListAsync(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetProductListByIdentifier", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetProductListByIdentifierResponse")]
        ProductListByIdentifierMessage GetProductListByIdentifier(HeaderMessage headerMessage, IdentifierRequest identifierRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetProductListByIdentifier", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetProductListByIdentifierResponse")]
        System.Threading.Tasks.Task<ProductListByIdentifierMessage> GetProductListByIdentifierAsync(HeaderMessage headerMessage, IdentifierRequest identifierRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitOfferPackage", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitOfferPackageResponse")]
        OfferIntegrationReportMessage SubmitOfferPackage(HeaderMessage headerMessage, OfferPackageRequest offerPackageRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitOfferPackage", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitOfferPackageResponse")]
        System.Threading.Tasks.Task<OfferIntegrationReportMessage> SubmitOfferPackageAsync(HeaderMessage headerMessage, OfferPackageRequest offerPackageRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferPackageSubmissionResult", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferPackageSubmissionResultResponse")]
        OfferIntegrationReportMessage GetOfferPackageSubmissionResult(HeaderMessage headerMessage, PackageFilter offerPackageFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferPackageSubmissionResult", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferPackageSubmissionResultResponse")]
        System.Threading.Tasks.Task<OfferIntegrationReportMessage> GetOfferPackageSubmissionResultAsync(HeaderMessage headerMessage, PackageFilter offerPackageFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferListResponse")]
        OfferListMessage GetOfferList(HeaderMessage headerMessage, OfferFilter offerFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferListResponse")]
        System.Threading.Tasks.Task<OfferListMessage> GetOfferListAsync(HeaderMessage headerMessage, OfferFilter offerFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferListPaginated", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferListPaginatedResponse")]
        OfferListPaginatedMessage GetOfferListPaginated(HeaderMessage headerMessage, OfferFilterPaginated offerFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferListPaginated", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferListPaginatedResponse")]
        System.Threading.Tasks.Task<OfferListPaginatedMessage> GetOfferListPaginatedAsync(HeaderMessage headerMessage, OfferFilterPaginated offerFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetSellerInformation", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetSellerInformationResponse")]
        SellerMessage GetSellerInformation(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetSellerInformation", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetSellerInformationResponse")]
        System.Threading.Tasks.Task<SellerMessage> GetSellerInformationAsync(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetSellerIndicators", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetSellerIndicatorsResponse")]
        SellerIndicatorsMessage GetSellerIndicators(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetSellerIndicators", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetSellerIndicatorsResponse")]
        System.Threading.Tasks.Task<SellerIndicatorsMessage> GetSellerIndicatorsAsync(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOrderList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOrderListResponse")]
        OrderListMessage GetOrderList(HeaderMessage headerMessage, OrderFilter orderFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOrderList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOrderListResponse")]
        System.Threading.Tasks.Task<OrderListMessage> GetOrderListAsync(HeaderMessage headerMessage, OrderFilter orderFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/ValidateOrderList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/ValidateOrderListResponse")]
        ValidationResultMessage ValidateOrderList(HeaderMessage headerMessage, ValidateOrderListMessage validateOrderListMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/ValidateOrderList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/ValidateOrderListResponse")]
        System.Threading.Tasks.Task<ValidationResultMessage> ValidateOrderListAsync(HeaderMessage headerMessage, ValidateOrderListMessage validateOrderListMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/ManageParcel", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/ManageParcelResponse")]
        ManageParcelResultMessage ManageParcel(HeaderMessage headerMessage, ManageParcelRequest manageParcelRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/ManageParcel", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/ManageParcelResponse")]
        System.Threading.Tasks.Task<ManageParcelResultMessage> ManageParcelAsync(HeaderMessage headerMessage, ManageParcelRequest manageParcelRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/CreateRefundVoucherAfterShipment", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/CreateRefundVoucherAfterShipmentResponse")]
        SellerRefundResultMessage CreateRefundVoucherAfterShipment(HeaderMessage headerMessage, SellerRefundRequestMessage request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/CreateRefundVoucherAfterShipment", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/CreateRefundVoucherAfterShipmentResponse")]
        System.Threading.Tasks.Task<SellerRefundResultMessage> CreateRefundVoucherAfterShipmentAsync(HeaderMessage headerMessage, SellerRefundRequestMessage request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/CreateRefundVoucher", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/CreateRefundVoucherResponse")]
        CreateRefundVoucherMessage CreateRefundVoucher(HeaderMessage headerMessage, CreateRefundVoucherRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/CreateRefundVoucher", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/CreateRefundVoucherResponse")]
        System.Threading.Tasks.Task<CreateRefundVoucherMessage> CreateRefundVoucherAsync(HeaderMessage headerMessage, CreateRefundVoucherRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetGlobalConfiguration", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetGlobalConfigurationResponse")]
        GlobalConfigurationMessage GetGlobalConfiguration(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetGlobalConfiguration", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetGlobalConfigurationResponse")]
        System.Threading.Tasks.Task<GlobalConfigurationMessage> GetGlobalConfigurationAsync(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GenerateDiscussionMailGuid", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GenerateDiscussionMailGuidResponse")]
        DiscussionMailGuidCreationResultMessage GenerateDiscussionMailGuid(HeaderMessage headerMessage, DiscussionMailGuidCreationRequestMessage request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GenerateDiscussionMailGuid", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GenerateDiscussionMailGuidResponse")]
        System.Threading.Tasks.Task<DiscussionMailGuidCreationResultMessage> GenerateDiscussionMailGuidAsync(HeaderMessage headerMessage, DiscussionMailGuidCreationRequestMessage request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitRelaysFile", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitRelaysFileResponse")]
        RelaysFileDepositMessage SubmitRelaysFile(HeaderMessage headerMessage, RelaysFileIntegrationRequest relaysFileRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitRelaysFile", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitRelaysFileResponse")]
        System.Threading.Tasks.Task<RelaysFileDepositMessage> SubmitRelaysFileAsync(HeaderMessage headerMessage, RelaysFileIntegrationRequest relaysFileRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetRelaysFileSubmissionResult", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetRelaysFileSubmissionResultResponse")]
        RelayIntegrationReportMessage GetRelaysFileSubmissionResult(HeaderMessage headerMessage, RelaysFileFilter relaysFileFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetRelaysFileSubmissionResult", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetRelaysFileSubmissionResultResponse")]
        System.Threading.Tasks.Task<RelayIntegrationReportMessage> GetRelaysFileSubmissionResultAsync(HeaderMessage headerMessage, RelaysFileFilter relaysFileFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetParcelShopList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetParcelShopListResponse")]
        ParcelShopListMessage GetParcelShopList(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetParcelShopList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetParcelShopListResponse")]
        System.Threading.Tasks.Task<ParcelShopListMessage> GetParcelShopListAsync(HeaderMessage headerMessage);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/CloseDiscussionList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/CloseDiscussionListResponse")]
        CloseDiscussionResultMessage CloseDiscussionList(HeaderMessage headerMessage, CloseDiscussionRequest closeDiscussionRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/CloseDiscussionList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/CloseDiscussionListResponse")]
        System.Threading.Tasks.Task<CloseDiscussionResultMessage> CloseDiscussionListAsync(HeaderMessage headerMessage, CloseDiscussionRequest closeDiscussionRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOrderClaimList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOrderClaimListResponse")]
        OrderClaimListMessage GetOrderClaimList(HeaderMessage headerMessage, OrderClaimFilter orderClaimFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOrderClaimList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOrderClaimListResponse")]
        System.Threading.Tasks.Task<OrderClaimListMessage> GetOrderClaimListAsync(HeaderMessage headerMessage, OrderClaimFilter orderClaimFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOrderQuestionList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOrderQuestionListResponse")]
        OrderQuestionListMessage GetOrderQuestionList(HeaderMessage headerMessage, OrderQuestionFilter orderQuestionFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOrderQuestionList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOrderQuestionListResponse")]
        System.Threading.Tasks.Task<OrderQuestionListMessage> GetOrderQuestionListAsync(HeaderMessage headerMessage, OrderQuestionFilter orderQuestionFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferQuestionList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferQuestionListResponse")]
        OfferQuestionListMessage GetOfferQuestionList(HeaderMessage headerMessage, OfferQuestionFilter offerQuestionFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferQuestionList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetOfferQuestionListResponse")]
        System.Threading.Tasks.Task<OfferQuestionListMessage> GetOfferQuestionListAsync(HeaderMessage headerMessage, OfferQuestionFilter offerQuestionFilter);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetDiscussionMailList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetDiscussionMailListResponse")]
        DiscussionMailListMessage GetDiscussionMailList(HeaderMessage headerMessage, GetDiscussionMailListRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetDiscussionMailList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetDiscussionMailListResponse")]
        System.Threading.Tasks.Task<DiscussionMailListMessage> GetDiscussionMailListAsync(HeaderMessage headerMessage, GetDiscussionMailListRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/CreateExternalOrder", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/CreateExternalOrderResponse")]
        OrderIntegrationMessage CreateExternalOrder(HeaderMessage headerMessage, OrderIntegrationRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/CreateExternalOrder", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/CreateExternalOrderResponse")]
        System.Threading.Tasks.Task<OrderIntegrationMessage> CreateExternalOrderAsync(HeaderMessage headerMessage, OrderIntegrationRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetExternalOrderStatus", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetExternalOrderStatusResponse")]
        OrderStatusMessage GetExternalOrderStatus(HeaderMessage headerMessage, OrderStatusRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetExternalOrderStatus", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetExternalOrderStatusResponse")]
        System.Threading.Tasks.Task<OrderStatusMessage> GetExternalOrderStatusAsync(HeaderMessage headerMessage, OrderStatusRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetProductStockList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetProductStockListResponse")]
        ProductStockListMessage GetProductStockList(HeaderMessage headerMessage, FulfilmentProductRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetProductStockList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetProductStockListResponse")]
        System.Threading.Tasks.Task<ProductStockListMessage> GetProductStockListAsync(HeaderMessage headerMessage, FulfilmentProductRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentActivationReportList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentActivationReportListResponse")]
        FulfilmentActivationReportMessage GetFulfilmentActivationReportList(HeaderMessage headerMessage, FulfilmentActivationReportRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentActivationReportList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentActivationReportListResponse")]
        System.Threading.Tasks.Task<FulfilmentActivationReportMessage> GetFulfilmentActivationReportListAsync(HeaderMessage headerMessage, FulfilmentActivationReportRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentOrderListToSupply", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentOrderListToSupplyResponse")]
        FulfilmentOrderLineListToSupplyMessage GetFulfilmentOrderListToSupply(HeaderMessage headerMessage, FulfilmentOnDemandOrderLineFilter request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentOrderListToSupply", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentOrderListToSupplyResponse")]
        System.Threading.Tasks.Task<FulfilmentOrderLineListToSupplyMessage> GetFulfilmentOrderListToSupplyAsync(HeaderMessage headerMessage, FulfilmentOnDemandOrderLineFilter request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitFulfilmentSupplyOrder", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitFulfilmentSupplyOrderResponse")]
        SupplyOrderReportMessage SubmitFulfilmentSupplyOrder(HeaderMessage headerMessage, FulfilmentSupplyOrderRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitFulfilmentSupplyOrder", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitFulfilmentSupplyOrderResponse")]
        System.Threading.Tasks.Task<SupplyOrderReportMessage> SubmitFulfilmentSupplyOrderAsync(HeaderMessage headerMessage, FulfilmentSupplyOrderRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitFulfilmentOnDemandSupplyOrder", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitFulfilmentOnDemandSupplyOrderResponse")]
        SupplyOrderReportMessage SubmitFulfilmentOnDemandSupplyOrder(HeaderMessage headerMessage, FulfilmentOnDemandSupplyOrderRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitFulfilmentOnDemandSupplyOrder", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitFulfilmentOnDemandSupplyOrderResponse")]
        System.Threading.Tasks.Task<SupplyOrderReportMessage> SubmitFulfilmentOnDemandSupplyOrderAsync(HeaderMessage headerMessage, FulfilmentOnDemandSupplyOrderRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentDeliveryDocument", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentDeliveryDocumentResponse")]
        FulfilmentDeliveryDocumentMessage GetFulfilmentDeliveryDocument(HeaderMessage headerMessage, FulfilmentDeliveryDocumentRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentDeliveryDocument", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentDeliveryDocumentResponse")]
        System.Threading.Tasks.Task<FulfilmentDeliveryDocumentMessage> GetFulfilmentDeliveryDocumentAsync(HeaderMessage headerMessage, FulfilmentDeliveryDocumentRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitOfferStateAction", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitOfferStateActionResponse")]
        OfferStateReportMessage SubmitOfferStateAction(HeaderMessage headerMessage, OfferStateActionRequest offerStateRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitOfferStateAction", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitOfferStateActionResponse")]
        System.Threading.Tasks.Task<OfferStateReportMessage> SubmitOfferStateActionAsync(HeaderMessage headerMessage, OfferStateActionRequest offerStateRequest);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentSupplyOrder", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentSupplyOrderResponse")]
        SupplyOrderMessage GetFulfilmentSupplyOrder(HeaderMessage headerMessage, SupplyOrderRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentSupplyOrder", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentSupplyOrderResponse")]
        System.Threading.Tasks.Task<SupplyOrderMessage> GetFulfilmentSupplyOrderAsync(HeaderMessage headerMessage, SupplyOrderRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitFulfilmentActivation", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitFulfilmentActivationResponse")]
        FulfilmentActivationMessage SubmitFulfilmentActivation(HeaderMessage headerMessage, FulfilmentActivationRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/SubmitFulfilmentActivation", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/SubmitFulfilmentActivationResponse")]
        System.Threading.Tasks.Task<FulfilmentActivationMessage> SubmitFulfilmentActivationAsync(HeaderMessage headerMessage, FulfilmentActivationRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentSupplyOrderReportList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentSupplyOrderReportListResponse")]
        SupplyOrderReportListMessage GetFulfilmentSupplyOrderReportList(HeaderMessage headerMessage, SupplyOrderReportRequest request);
        [System.ServiceModel.OperationContractAttribute(Action="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentSupplyOrderReportList", ReplyAction="http://www.cdiscount.com/IMarketplaceAPIService/GetFulfilmentSupplyOrderReportListResponse")]
        System.Threading.Tasks.Task<SupplyOrderReportListMessage> GetFulfilmentSupplyOrderReportListAsync(HeaderMessage headerMessage, SupplyOrderReportRequest request);
    }
}
