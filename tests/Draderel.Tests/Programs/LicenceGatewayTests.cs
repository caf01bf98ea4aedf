using System.Collections.Generic;
using Draderel.Licence;
using Xunit;

namespace Draderel.Tests.Licence
{
	public class LicenceGatewayTests
	{
		[Fact]
		public void Send_RefusesWhenNoLicenceServerAnswers()
		{
			// The licence hosts cannot be reached here: after its retries the gateway answers success=N and nothing more.
			var answer = Gateway.send(new Dictionary<string, string> { { "action", "validate" }, { "cLicenceKey", "test" } });

			Assert.Equal("N", answer["success"]);
			Assert.False(answer.ContainsKey("active"));
			Assert.NotEqual(OnlineState.Online, Gateway.CheckCommunication());
		}
	}
}
