using System.Reflection;
using System.Runtime.Serialization;
using Draderel.Installer.Views;
using Xunit;

namespace Draderel.Tests.Installer
{
	public class DatabaseInitPageTests
	{
		// checkPassword needs no control, so the page is created without running its constructor.
		private static bool CheckPassword(string user, string pass)
		{
			var page = FormatterServices.GetUninitializedObject(typeof(ucDatabaseInitPage));
			var method = typeof(ucDatabaseInitPage).GetMethod("checkPassword", BindingFlags.NonPublic | BindingFlags.Instance);
			return (bool) method.Invoke(page, new object[] {user, pass});
		}

		[Fact]
		public void CheckPassword_NeedsLengthThreeClassesAndNoUserName()
		{
			Assert.True(CheckPassword("shopuser", "Abcdefg1"));
			Assert.True(CheckPassword("shopuser", "abcdefg1!"));
			Assert.False(CheckPassword("shopuser", "abcdefgh"));
			Assert.False(CheckPassword("shopuser", "Abc1!"));
			Assert.False(CheckPassword("shopuser", "xShopUser1!"));
			Assert.False(CheckPassword("shopuser", "Ab1" + new string('c', 126)));
		}
	}
}
