namespace Draderel.Marketplace.RicardoRatingService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class RatingServiceClient : System.ServiceModel.ClientBase<IRatingService>, IRatingService {
        public RatingServiceClient() {
        }
        public RatingServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        public RatingServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        public RatingServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        public RatingServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        public GetRatingsCountersResult GetRatingsCounters(GetRatingsCountersParameter getRatingCountersParameter) {
            return base.Channel.GetRatingsCounters(getRatingCountersParameter);
        }
        
        public GetRatingsOverviewResult GetRatingsOverview(GetRatingsOverviewParameter getRatingOverviewParameter) {
            return base.Channel.GetRatingsOverview(getRatingOverviewParameter);
        }
        
        public GetRatingsResult GetRatings(GetRatingsParameter getRatingsParameter) {
            return base.Channel.GetRatings(getRatingsParameter);
        }
        
        public GetRatingsToGiveResult GetRatingsToGive(GetRatingsToGiveParameter getRatingsToGiveParameter) {
            return base.Channel.GetRatingsToGive(getRatingsToGiveParameter);
        }
        
        public GetRatingsToReceiveResult GetRatingsToReceive(GetRatingsToReceiveParameter getRatingsToReceiveParameter) {
            return base.Channel.GetRatingsToReceive(getRatingsToReceiveParameter);
        }
        
        public InsertRatingResult InsertRating(InsertRatingParameter insertRatingParameter) {
            return base.Channel.InsertRating(insertRatingParameter);
        }
        
        public GetDetailedBrandingRatingsResult GetDetailedBrandingRatings(GetDetailedBrandingRatingsParameter getDetailedBrandingRatingsParameter) {
            return base.Channel.GetDetailedBrandingRatings(getDetailedBrandingRatingsParameter);
        }
        
        public GetBrandingRatingsResult GetBrandingRatings(GetBrandingRatingsParameter getBrandingRatingsParameter) {
            return base.Channel.GetBrandingRatings(getBrandingRatingsParameter);
        }
    }
}
