using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Xml.Serialization;

#pragma warning disable 1591

namespace CDiscountAPI {
    
    
    /// <summary>
    /// Cdiscount.Framework.Core.Communication.Messages.Authorization
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="Authorization", Namespace="http://schemas.datacontract.org/2004/07/Cdiscount.Framework.Core.Communication.Mess" +
        "ages")]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum Authorization {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
    }
    
    /// <summary>
    /// CDiscountAPI.AcceptationStateEnum
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="AcceptationStateEnum", Namespace="http://www.cdiscount.com")]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum AcceptationStateEnum {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AcceptedBySeller = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RefusedBySeller = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ShippedBySeller = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RefundedAfterShipping = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ShipmentRefusedBySeller = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RefundedAfterShipmentRefused = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CancelledBeforeNotificationByCustomer = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CancelledBeforePaymentByCustomer = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CancellationRequestPending = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CancelledAfterPaymentByCustomer = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RefundedAfterCustomerCancellation = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PaymentRefused = 12,
    }
    
    /// <summary>
    /// CDiscountAPI.AskingForReturnType
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="AskingForReturnType", Namespace="http://www.cdiscount.com")]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum AskingForReturnType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AskingForReturn = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AskingForReturnAndRemoval = 1,
    }
    
    /// <summary>
    /// CDiscountAPI.Civility
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="Civility", Namespace="http://www.cdiscount.com")]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum Civility {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        None = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MR = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MISS = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MRS = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DR = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PHD = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PR = 6,
    }
    
    /// <summary>
    /// CDiscountAPI.ClaimType
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ClaimType", Namespace="http://www.cdiscount.com")]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum ClaimType {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PackageNotReceived = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IncompletePackage = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MissingAccessories = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DamagedProduct = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WrongProductReference = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WrongRefundAmount = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RefundNotReceived = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductNotWorking = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Other = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductCanceling = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OrderCanceling = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WishToWithdraw = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OrderNotShipped = 12,
    }
    
    /// <summary>
    /// CDiscountAPI.CloseDiscussionStatus
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="CloseDiscussionStatus", Namespace="http://www.cdiscount.com")]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    public enum CloseDiscussionStatus {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DiscussionClosed = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DiscussionNotFound = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnauthorizedCancelPending = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnauthorizedLastAnswer = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AlreadyClosed = 4,
    }
}

#pragma warning restore 1591
