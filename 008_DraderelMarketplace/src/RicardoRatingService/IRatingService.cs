namespace Draderel.Marketplace.RicardoRatingService {
    using System.Runtime.Serialization;
    
    /// <summary>
    /// Contract of Ricardo's rating service as RatingServiceClient forwards it. Nothing in the product calls the
    /// client yet, so the parameter and result contracts carry no members.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ricardo.ch/ricardoapi", ConfigurationName="RicardoRatingService.IRatingService")]
    public interface IRatingService {
        
        [System.ServiceModel.OperationContractAttribute()]
        GetRatingsCountersResult GetRatingsCounters(GetRatingsCountersParameter getRatingCountersParameter);
        
        [System.ServiceModel.OperationContractAttribute()]
        GetRatingsOverviewResult GetRatingsOverview(GetRatingsOverviewParameter getRatingOverviewParameter);
        
        [System.ServiceModel.OperationContractAttribute()]
        GetRatingsResult GetRatings(GetRatingsParameter getRatingsParameter);
        
        [System.ServiceModel.OperationContractAttribute()]
        GetRatingsToGiveResult GetRatingsToGive(GetRatingsToGiveParameter getRatingsToGiveParameter);
        
        [System.ServiceModel.OperationContractAttribute()]
        GetRatingsToReceiveResult GetRatingsToReceive(GetRatingsToReceiveParameter getRatingsToReceiveParameter);
        
        [System.ServiceModel.OperationContractAttribute()]
        InsertRatingResult InsertRating(InsertRatingParameter insertRatingParameter);
        
        [System.ServiceModel.OperationContractAttribute()]
        GetDetailedBrandingRatingsResult GetDetailedBrandingRatings(GetDetailedBrandingRatingsParameter getDetailedBrandingRatingsParameter);
        
        [System.ServiceModel.OperationContractAttribute()]
        GetBrandingRatingsResult GetBrandingRatings(GetBrandingRatingsParameter getBrandingRatingsParameter);
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetRatingsCountersParameter {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetRatingsCountersResult {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetRatingsOverviewParameter {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetRatingsOverviewResult {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetRatingsParameter {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetRatingsResult {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetRatingsToGiveParameter {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetRatingsToGiveResult {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetRatingsToReceiveParameter {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetRatingsToReceiveResult {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class InsertRatingParameter {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class InsertRatingResult {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetDetailedBrandingRatingsParameter {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetDetailedBrandingRatingsResult {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetBrandingRatingsParameter {
    }
    
    [DataContract(Namespace="http://ricardo.ch/ricardoapi")]
    public partial class GetBrandingRatingsResult {
    }
}
