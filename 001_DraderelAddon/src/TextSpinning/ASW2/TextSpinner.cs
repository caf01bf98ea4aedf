using System;
using System.Text.RegularExpressions;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings;
using Draderel.Utils;

namespace Draderel.Addon.TextSpinning.ASW2
{
    /// <summary>
    /// Spins an article's name, description and short description: every group "{a|b|c}" (nested
    /// groups allowed) is replaced by one of its choices. The choice is seeded by the article, so the
    /// same article gets the same text on every sync.
    /// </summary>
    public class TextSpinner : AddonConnector
    {
        private static readonly Regex group = new Regex(@"\{([^{}]*\|[^{}]*)\}", RegexOptions.Compiled);

        public TextSpinner(UShop shop, ShopSettings shopSettings) : base(shop, shopSettings)
        {
            Name = "TextSpinner";
        }

        public override void Apply(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel)
        {
            if (!shopSettings.TextSpinning)
                return;

            var random = new Random((int)(artikel.WawiId % int.MaxValue));
            artikel.Name = Spin(artikel.Name, random);
            artikel.Beschreibung = Spin(artikel.Beschreibung, random);
            artikel.KurzBeschreibung = Spin(artikel.KurzBeschreibung, random);
        }

        public static string Spin(string text, Random random)
        {
            if (!text.HasContent())
                return text;

            // Innermost groups first, so a chosen outer choice never holds an unspun group.
            string spun;
            while ((spun = group.Replace(text, m =>
            {
                var choices = m.Groups[1].Value.Split('|');
                return choices[random.Next(choices.Length)];
            })) != text)
            {
                text = spun;
            }

            return text;
        }
    }
}
