/*
 * Checks an account with a request that carries only the API header. It then passes the account's
 * maxProducts value, as raw text, to the callback given at construction.
 */
using System;
using System.Xml;

namespace Draderel.Marketplace.Hood.Requests
{
    class AccountValidate : HoodRequest
    {
        Action<string> onSuccess;
        public AccountValidate(Action<string> onSuccess)
        {
            this.onSuccess = onSuccess;
        }

        public override string FunctionName => "accountValidate";

        protected override XmlDocument ToXml(Common.Database.Unicorn.UShop shop)
        {
            XmlElement apiHeader = CreateApiContainer();
            basisContainer.AppendChild(apiHeader);

            return basisContainer;
        }

        protected override void SetSuccess() { }
        protected override void ParseResponse(XmlDocument responseFromServer)
        {
            try
            {
                // If the node is missing, SelectSingleNode returns null, InnerText throws, and the
                // catch below ends the call without invoking onSuccess.
                var productCount = responseFromServer.SelectSingleNode("/response/account/maxProducts").InnerText;
                onSuccess(productCount);
            }
            catch { }
        }

        protected override void OnError(string error, string query) { }
    }
}
