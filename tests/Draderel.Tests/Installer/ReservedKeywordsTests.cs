using Draderel.Installer;
using Xunit;

namespace Draderel.Tests.Installer
{
	public class ReservedKeywordsTests
	{
		[Fact]
		public void IsAllowed_RejectsSqlServerKeywordsInAnyCase()
		{
			Assert.False(ReservedKeywords.IsAllowed("select"));
			Assert.False(ReservedKeywords.IsAllowed("Identity_Insert"));
			Assert.False(ReservedKeywords.IsAllowed("WITHIN GROUP"));
			Assert.True(ReservedKeywords.IsAllowed("shopuser"));
			Assert.True(ReservedKeywords.IsAllowed("Selection1"));
		}
	}
}
