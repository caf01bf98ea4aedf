using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Addon;
using Draderel.Addon.Currency;
using Draderel.Addon.TextSpinning.ASW2;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings;
using Xunit;

namespace Draderel.Tests.Addon
{
	public class AddonConnectorTests
	{
		[Fact]
		public void GetAllAddons_ReturnsTheSwitchedOnAddons()
		{
			var settings = new ShopSettings();
			settings.SetData(new Dictionary<string, string> { { "CurrencyConverterActive", "True" }, { "TextSpinning", "True" } });

			var addons = AddonConnector.GetAllAddons(new UShop(), settings);

			Assert.Equal(new[] { typeof(TextSpinner), typeof(Converter) }, addons.Select(a => a.GetType()));
			Assert.Equal("CurrencyConverter", addons[1].Name);
			Assert.True(addons[1].Quick);
			Assert.False(addons[0].Quick);
		}

		[Fact]
		public void TextSpinner_PicksOneChoicePerGroup_TheSameForTheSameSeed()
		{
			const string text = "{Hallo|Guten Tag} {Welt|{Erde|Planet}}! <style>p {color: red}</style>";

			var spun = TextSpinner.Spin(text, new Random(7));

			Assert.Contains(spun, new[] { "Hallo Welt", "Hallo Erde", "Hallo Planet", "Guten Tag Welt", "Guten Tag Erde", "Guten Tag Planet" }
				.Select(s => s + "! <style>p {color: red}</style>"));
			Assert.Equal(spun, TextSpinner.Spin(text, new Random(7)));
		}
	}
}
