namespace CDiscountAPI {
    
    /// <summary>
    /// Binding and endpoint of the parameterless client, set in code because no program config
    /// carries a system.serviceModel client section (and Mono reads none).
    /// </summary>
    public partial class MarketplaceAPIServiceClient {
        
        public const string EndpointUrl = "https://wsvc.cdiscount.com/MarketplaceAPIService.svc";
        
        private static System.ServiceModel.Channels.Binding DefaultBinding() {
            // Order and offer lists come back large, so the message and reader limits are raised.
            var binding = new System.ServiceModel.BasicHttpBinding(System.ServiceModel.BasicHttpSecurityMode.Transport) {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                SendTimeout = System.TimeSpan.FromMinutes(5),
                ReceiveTimeout = System.TimeSpan.FromMinutes(5)
            };
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            return binding;
        }
        
        private static System.ServiceModel.EndpointAddress DefaultEndpoint() {
            return new System.ServiceModel.EndpointAddress(EndpointUrl);
        }
    }
}
