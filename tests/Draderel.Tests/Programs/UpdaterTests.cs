using System;
using Draderel.Utils;
using Xunit;

namespace Draderel.Tests.Updater
{
	public class UpdaterTests
	{
		[Fact]
		public void VersionComparison_TakesHigherOrEqualPackages()
		{
			// The updater keeps a package's version when the installed version is lower or equal; unset parts count
			// as lower, so 2.4 is below an installed 2.4.0.
			Assert.True(VersionComparer.IsVersionHigherOrEqual(new Version(2, 3, 1), new Version(2, 4)));
			Assert.True(VersionComparer.IsVersionHigherOrEqual(new Version(2, 4), new Version(2, 4)));
			Assert.False(VersionComparer.IsVersionHigherOrEqual(new Version(2, 4, 0), new Version(2, 4)));
		}
	}
}
