using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Draderel.Marketplace.Ricardo
{
    /// <summary>
    /// Ricardo's security service: a temporary credential the seller validates in the browser,
    /// then exchanged for a token credential.
    /// </summary>
    [ServiceContract(Namespace = "http://ricardo.ch/ricardoapi/SecurityService")]
    public interface ISecurityService
    {
        [OperationContract]
        CreateTemporaryCredentialResult CreateTemporaryCredential(CreateTemporaryCredentialParameter parameter);

        [OperationContract]
        CreateTokenCredentialResult CreateTokenCredential(CreateTokenCredentialParameter parameter);
    }

    /// <summary>
    /// Holds the clients of the Ricardo services, with binding and endpoint in code.
    /// </summary>
    public class ServiceHelper
    {
        public const string SecurityServiceUrl = "https://ws.ricardo.ch/ricardoapi/SecurityService.svc";

        private ISecurityService securityClient;

        public string TokenKey { get; set; }

        public ISecurityService SecurityClient => securityClient ?? (securityClient = new ChannelFactory<ISecurityService>(new BasicHttpBinding(BasicHttpSecurityMode.Transport), new EndpointAddress(SecurityServiceUrl)).CreateChannel());
    }

    [DataContract]
    public class CreateTemporaryCredentialParameter
    {
    }

    [DataContract]
    public class TemporaryCredential
    {
        [DataMember] public Guid TemporaryCredentialKey { get; set; }
        [DataMember] public string ValidationUrl { get; set; }
        [DataMember] public DateTime ExpirationDate { get; set; }
    }

    [DataContract]
    public class CreateTemporaryCredentialResult
    {
        [DataMember] public TemporaryCredential TemporaryCredential { get; set; }
    }

    [DataContract]
    public class CreateTokenCredentialParameter
    {
        [DataMember] public Guid TemporaryCredentialKey { get; set; }
    }

    [DataContract]
    public class TokenCredential
    {
        [DataMember] public Guid TokenCredentialKey { get; set; }
        [DataMember] public DateTime TokenExpirationDate { get; set; }
        [DataMember] public short SessionDuration { get; set; }
    }

    [DataContract]
    public class CreateTokenCredentialResult
    {
        [DataMember] public TokenCredential TokenCredential { get; set; }
    }
}
