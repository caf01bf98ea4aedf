using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Draderel.Installer;
using Draderel.Installer.Views;
using Draderel.Tests.Logistican;
using Xunit;

namespace Draderel.Tests.Installer
{
	public class DatabaseInitPageTests
	{
		// WinForms needs an X display; FormLogisticanTests starts an Xvfb server when none is set.
		static DatabaseInitPageTests()
		{
			RuntimeHelpers.RunClassConstructor(typeof(FormLogisticanTests).TypeHandle);
		}

		private static T Find<T>(Form form, string name) where T : Control => (T) form.Controls.Find(name, true)[0];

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

		[Fact]
		public void UserName_GivenASpaceAfterAValidName_DisablesStart()
		{
			using (var form = new MainForm(false))
			using (var closeMessages = new Timer { Interval = 200 })
			{
				form.Show();
				Application.DoEvents();
				Find<TextBox>(form, "txtInstance").Text = @"sqlhost\SQLEXPRESS";
				Find<TextBox>(form, "txtSaPass").Text = "Secret1!";
				Find<Button>(form, "nextButton").PerformClick();
				Find<TextBox>(form, "txtUser").Text = "shopuser";
				Find<TextBox>(form, "txtPass").Text = "Secret1!x";
				Assert.True(Find<Button>(form, "startButton").Enabled);

				// The name check shows a message box, which is closed again here.
				closeMessages.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != form).ToList().ForEach(f => f.Close());
				closeMessages.Start();
				Find<TextBox>(form, "txtUser").Text = "shop user";

				Assert.False(Find<Button>(form, "startButton").Enabled);
			}
		}
	}
}
