using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Draderel.Utils;

namespace Draderel.Logistican
{
    /// <summary>
    /// Label wizard: the pages LabelInfo asks for (articles in this parcel, parcel size, weight),
    /// in that order. Finishing writes the amounts, the chosen parcel, the weight in grams and the
    /// goods value back and sets WizardCompleted; closing it any other way sets Aborted.
    /// </summary>
    public class FormLogistican : Form
    {
        private readonly LabelInfo labelInfo;
        private readonly List<Panel> pages = new List<Panel>();
        private readonly Dictionary<LabelArticle, NumericUpDown> amounts = new Dictionary<LabelArticle, NumericUpDown>();
        private readonly Label labelTitle = new Label { Dock = DockStyle.Top, Height = 28, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        private readonly Button buttonBack = new Button { Name = "buttonBack", Text = "< Zurück", Size = new Size(90, 26) };
        private readonly Button buttonNext = new Button { Name = "buttonNext", Size = new Size(90, 26) };
        private readonly Button buttonCancel = new Button { Name = "buttonCancel", Text = "Abbrechen", Size = new Size(90, 26) };
        private readonly NumericUpDown numericWeight = new NumericUpDown { Name = "numericWeight", Maximum = 1000000, Location = new Point(20, 40), Width = 120 };
        private Parcel selectedParcel;
        private int pageIndex;

        public FormLogistican(ref LabelInfo labelInfo)
        {
            this.labelInfo = labelInfo;
            selectedParcel = labelInfo.Parcels?.FirstOrDefault(p => p.Active && p.Chosen);

            Text = $"Label erstellen: {labelInfo.ReferenzNummer} ({labelInfo.Logistiker?.Name} {labelInfo.Versandart})";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;
            ClientSize = new Size(600, 420);

            var host = new Panel { Dock = DockStyle.Fill, Padding = new Padding(10) };
            if (labelInfo.ShowArticle)
                pages.Add(CreateArticlePage());
            if (labelInfo.ShowParcel)
                pages.Add(CreateParcelPage());
            if (labelInfo.ShowWeight)
                pages.Add(CreateWeightPage());
            foreach (var page in pages)
                host.Controls.Add(page);

            var hinweis = string.Join(Environment.NewLine,
                new[] { labelInfo.HinweisLieferschein, labelInfo.HinweisPaket }.Where(h => h.HasContent()));
            var labelHinweis = new Label { Name = "labelHinweis", Dock = DockStyle.Top, Height = hinweis.HasContent() ? 40 : 0, ForeColor = Color.DarkRed, Text = hinweis };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(5) };
            buttons.Controls.AddRange(new Control[] { buttonCancel, buttonNext, buttonBack });

            Controls.Add(host);
            Controls.Add(labelHinweis);
            Controls.Add(labelTitle);
            Controls.Add(buttons);

            buttonBack.Click += (s, e) => ShowPage(pageIndex - 1);
            buttonNext.Click += (s, e) =>
            {
                if (pageIndex < pages.Count - 1)
                    ShowPage(pageIndex + 1);
                else
                    Finish();
            };
            buttonCancel.Click += (s, e) => Close();
            FormClosing += (s, e) =>
            {
                if (!this.labelInfo.WizardCompleted)
                    this.labelInfo.Aborted = true;
            };
            AcceptButton = buttonNext;
            CancelButton = buttonCancel;

            ShowPage(0);
        }

        private Panel CreateArticlePage()
        {
            var page = new Panel { Name = "pageArticles", Dock = DockStyle.Fill, Tag = "Welche Artikel kommen in dieses Paket?" };
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, ColumnCount = 3 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
            foreach (var article in labelInfo.Articles ?? new List<LabelArticle>())
            {
                var max = Math.Max(0, article.MaxPossibleAmount);
                var numeric = new NumericUpDown { Maximum = max, Value = Math.Max(0, Math.Min(max, article.AmountInParcel)), Width = 80 };
                amounts[article] = numeric;
                table.Controls.Add(new Label { Text = $"{article.Artikel?.ArtikelNummer} {article.Artikel?.Name}", AutoSize = true, Margin = new Padding(3, 6, 3, 3) });
                table.Controls.Add(new Label { Text = $"von {max}", AutoSize = true, Margin = new Padding(3, 6, 3, 3) });
                table.Controls.Add(numeric);
            }
            page.Controls.Add(table);
            return page;
        }

        private Panel CreateParcelPage()
        {
            var page = new Panel { Name = "pageParcel", Dock = DockStyle.Fill, Tag = "Welche Paketgröße wird verwendet?" };
            var flow = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            foreach (var parcel in (labelInfo.Parcels ?? new Parcel[0]).Where(p => p.Active))
            {
                var radio = new RadioButton
                {
                    Appearance = Appearance.Button,
                    Size = new Size(130, 120),
                    Image = parcel.Picture,
                    ImageAlign = ContentAlignment.TopCenter,
                    TextAlign = ContentAlignment.BottomCenter,
                    Text = $"{parcel.Description}{Environment.NewLine}{parcel.Length} x {parcel.Width} x {parcel.Height} cm",
                    Checked = parcel == selectedParcel
                };
                radio.CheckedChanged += (s, e) =>
                {
                    if (radio.Checked)
                        selectedParcel = parcel;
                    UpdateButtons();
                };
                flow.Controls.Add(radio);
            }
            page.Controls.Add(flow);
            return page;
        }

        private Panel CreateWeightPage()
        {
            var page = new Panel { Name = "pageWeight", Dock = DockStyle.Fill, Tag = "Wie schwer ist das Paket?" };
            page.Controls.Add(new Label { Text = labelInfo.Verwiegepflicht ? "Gewicht in Gramm (Verwiegepflicht):" : "Gewicht in Gramm:", Location = new Point(20, 15), AutoSize = true });
            page.Controls.Add(numericWeight);
            numericWeight.ValueChanged += (s, e) => UpdateButtons();
            return page;
        }

        private void ShowPage(int index)
        {
            if (index < 0 || index >= pages.Count)
                return;
            // the weight page (always the last) starts with the weight of what was chosen so far,
            // or empty if asked, when reached going forward or when it is the only page
            if (pages[index].Name == "pageWeight" && (index > pageIndex || index == 0))
                numericWeight.Value = labelInfo.ClearWeight ? 0 : Math.Min(numericWeight.Maximum, CalculateWeight());
            pageIndex = index;
            for (var i = 0; i < pages.Count; i++)
                pages[i].Visible = i == index;
            labelTitle.Text = pages[index].Tag as string;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            var last = pageIndex >= pages.Count - 1;
            buttonBack.Enabled = pageIndex > 0;
            buttonNext.Text = last ? "Fertig" : "Weiter >";
            var page = pages.Count > 0 ? pages[pageIndex].Name : null;
            buttonNext.Enabled = !(page == "pageParcel" && selectedParcel == null)
                                 && !(page == "pageWeight" && labelInfo.Verwiegepflicht && numericWeight.Value <= 0);
        }

        private void Finish()
        {
            foreach (var pair in amounts)
                pair.Key.AmountInParcel = Convert.ToInt32(pair.Value.Value);

            // without the parcel page there is only one active parcel: that one is used
            var chosen = selectedParcel ?? labelInfo.Parcels?.FirstOrDefault(p => p.Active);
            foreach (var parcel in labelInfo.Parcels ?? new Parcel[0])
                parcel.Chosen = parcel == chosen;

            labelInfo.Weight = labelInfo.ShowWeight ? Convert.ToInt32(numericWeight.Value) : CalculateWeight();
            labelInfo.Warenwert = labelInfo.Articles?.Where(a => a.AmountInParcel > 0).Sum(a => a.Artikel.Preis) ?? decimal.Zero;
            labelInfo.WizardCompleted = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Grams, as the connector counts them: extra weight of the shipping method, each article
        /// line's shipping weight (or article weight) times its amount rounded up, and the chosen
        /// parcel's own weight.
        /// </summary>
        private int CalculateWeight()
        {
            var weight = Convert.ToInt32(labelInfo.Zusatzgewicht * 1000);
            foreach (var article in labelInfo.Articles ?? new List<LabelArticle>())
            {
                var amount = amounts.TryGetValue(article, out var numeric) ? Convert.ToInt32(numeric.Value) : article.AmountInParcel;
                if (amount <= 0)
                    continue;
                var unitWeight = article.Artikel.VersandGewicht > 0 ? article.Artikel.VersandGewicht : article.Artikel.ArtikelGewicht;
                weight += Convert.ToInt32(Math.Ceiling(unitWeight * 1000 * amount));
            }
            var parcel = selectedParcel ?? (labelInfo.ShowParcel ? null : labelInfo.Parcels?.FirstOrDefault(p => p.Active));
            return weight + (parcel?.Weight ?? 0);
        }
    }
}
