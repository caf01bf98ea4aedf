using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Draderel.Common;
using Draderel.Logistican;
using Xunit;

namespace Draderel.Tests.Logistican
{
    public class FormLogisticanTests
    {
        /// <summary>
        /// WinForms needs an X display: without one (CI runs dotnet test without xvfb-run), an
        /// Xvfb server is started for the test run.
        /// </summary>
        static FormLogisticanTests()
        {
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                return;
            var display = ":" + (90 + Process.GetCurrentProcess().Id % 100);
            var xvfb = Process.Start(new ProcessStartInfo("Xvfb", display + " -screen 0 1024x768x24") { UseShellExecute = false });
            EventHandler stop = (s, e) => { if (!xvfb.HasExited) xvfb.Kill(); };
            AppDomain.CurrentDomain.DomainUnload += stop;
            AppDomain.CurrentDomain.ProcessExit += stop;
            Thread.Sleep(1500);
            Environment.SetEnvironmentVariable("DISPLAY", display);
        }

        private static LabelInfo CreateLabelInfo(bool showArticle, bool showParcel, bool showWeight)
        {
            return new LabelInfo
            {
                ShowArticle = showArticle,
                ShowParcel = showParcel,
                ShowWeight = showWeight,
                Zusatzgewicht = 0.2,
                Articles = new List<LabelArticle>
                {
                    new LabelArticle { Artikel = new Artikel { Name = "Teeservice", VersandGewicht = 1.35f, Preis = 49.90m }, MaxPossibleAmount = 2, AmountInParcel = 1 },
                    new LabelArticle { Artikel = new Artikel { Name = "Glas", ArtikelGewicht = 0.25f, Preis = 3.50m }, MaxPossibleAmount = 6, AmountInParcel = 6 }
                },
                Parcels = new[]
                {
                    new Parcel { Active = false, Description = "Alt", Length = 10, Width = 10, Height = 10, Weight = 50 },
                    new Parcel { Active = true, Description = "Klein", Length = 25, Width = 17, Height = 10, Weight = 120 },
                    new Parcel { Active = true, Description = "Mittel", Length = 40, Width = 30, Height = 20, Weight = 300 }
                }
            };
        }

        private static void Click(Form form, string button) => ((Button)form.Controls.Find(button, true)[0]).PerformClick();

        [Fact]
        public void ShowsOnlyThePagesLabelInfoAsksFor()
        {
            var labelInfo = CreateLabelInfo(false, true, true);
            using (var form = new FormLogistican(ref labelInfo))
            {
                form.Show();
                Application.DoEvents();
                Assert.Empty(form.Controls.Find("pageArticles", true));
                var parcelPage = form.Controls.Find("pageParcel", true).Single();
                var weightPage = form.Controls.Find("pageWeight", true).Single();
                Assert.True(parcelPage.Visible);
                Assert.False(weightPage.Visible);
                // two active parcels to choose from; the next page needs a choice
                var choices = parcelPage.Controls[0].Controls.OfType<RadioButton>().ToList();
                Assert.Equal(2, choices.Count);
                Assert.False(form.Controls.Find("buttonNext", true)[0].Enabled);

                choices[1].Checked = true;
                Click(form, "buttonNext");
                Assert.True(weightPage.Visible);
                Click(form, "buttonNext");
            }
            Assert.True(labelInfo.WizardCompleted);
            Assert.False(labelInfo.Aborted);
        }

        [Fact]
        public void ChosenParcelGivesSizeAndWeight()
        {
            // one page only (weight): the parcel is not asked for, so the one active parcel is used
            var labelInfo = CreateLabelInfo(false, false, true);
            labelInfo.Parcels[2].Active = false;
            using (var form = new FormLogistican(ref labelInfo))
            {
                form.Show();
                Application.DoEvents();
                // 200 g extra + 1 x 1350 g + 6 x 250 g + 120 g parcel
                Assert.Equal(3170m, ((NumericUpDown)form.Controls.Find("numericWeight", true)[0]).Value);
                Click(form, "buttonNext");
            }
            Assert.True(labelInfo.WizardCompleted);
            Assert.Equal("Klein", labelInfo.Parcels.Single(p => p.Chosen).Description);
            Assert.Equal(3170, labelInfo.Weight);
            Assert.Equal(53.40m, labelInfo.Warenwert);
        }
    }
}
