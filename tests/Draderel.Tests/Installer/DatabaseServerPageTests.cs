using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Draderel.Installer;
using Draderel.Installer.ViewModels;
using Draderel.Tests.Logistican;
using Xunit;

namespace Draderel.Tests.Installer
{
	public class DatabaseServerPageTests
	{
		// WinForms needs an X display; FormLogisticanTests starts an Xvfb server when none is set.
		static DatabaseServerPageTests()
		{
			RuntimeHelpers.RunClassConstructor(typeof(FormLogisticanTests).TypeHandle);
		}

		private static T Find<T>(Form form, string name) where T : Control => (T) form.Controls.Find(name, true)[0];

		[Fact]
		public void Next_HandsTypedServerAndSaPasswordToTheDatabasePage()
		{
			Settings.DBHost = Settings.DBSaPass = null;
			using (var form = new MainForm(false))
			{
				form.Show();
				Application.DoEvents();
				Find<TextBox>(form, "txtInstance").Text = @"sqlhost\SQLEXPRESS";
				Assert.False(Find<Button>(form, "nextButton").Enabled);
				Find<TextBox>(form, "txtSaPass").Text = "Secret1!";
				Assert.Null(Settings.DBHost);

				Find<Button>(form, "nextButton").PerformClick();

				Assert.IsType<DatabaseInitPageViewModel>(form.CurrentPage);
				Assert.Equal(@"sqlhost\SQLEXPRESS", Settings.DBHost);
				Assert.Equal("Secret1!", Settings.DBSaPass);
				// The database page's Start connects with these logins.
				Assert.Equal(@"sqlhost\SQLEXPRESS", Settings.MasterLogin.Instance);
				Assert.Equal("Secret1!", Settings.UnicornMasterLogin.Password);
			}
		}
	}
}
