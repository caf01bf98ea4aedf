namespace Draderel.Installer.Views
{
    using System;
    using DevExpress.XtraEditors;

    /// <summary>
    /// Wizard page before the database page: asks for the SQL Server instance and its sa password.
    /// The typed values are kept in TempDBHost and TempDBSaPass and become DBHost and DBSaPass when
    /// the page is left with the next button.
    /// </summary>
    public class ucDatabaseServerPage : BaseWizardPage
    {
        private System.Windows.Forms.Label lblDBServer;
        private System.Windows.Forms.Label lblInstance;
        private System.Windows.Forms.Label lblSaPass;
        private TextEdit txtInstance;
        private TextEdit txtSaPass;
        private SimpleButton nextButton;

        public ucDatabaseServerPage()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblDBServer = new System.Windows.Forms.Label();
            this.lblInstance = new System.Windows.Forms.Label();
            this.lblSaPass = new System.Windows.Forms.Label();
            this.txtInstance = new TextEdit();
            this.txtSaPass = new TextEdit();
            this.nextButton = new SimpleButton();
            this.SuspendLayout();
            this.lblDBServer.AutoSize = true;
            this.lblDBServer.Font = new System.Drawing.Font("Segoe UI Semibold", 15.75F, System.Drawing.FontStyle.Bold);
            this.lblDBServer.Location = new System.Drawing.Point(38, 8);
            this.lblDBServer.Name = "lblDBServer";
            this.lblDBServer.Text = Translator.GetText("txtDatabaseServer");
            this.lblInstance.AutoSize = true;
            this.lblInstance.Location = new System.Drawing.Point(126, 87);
            this.lblInstance.Name = "lblInstance";
            this.lblInstance.Text = Translator.GetText("txtSqlServerInstance") + ":";
            this.txtInstance.Location = new System.Drawing.Point(260, 84);
            this.txtInstance.Name = "txtInstance";
            this.txtInstance.Size = new System.Drawing.Size(317, 20);
            this.txtInstance.TabIndex = 0;
            this.txtInstance.TextChanged += new EventHandler(this.txt_TextChanged);
            this.lblSaPass.AutoSize = true;
            this.lblSaPass.Location = new System.Drawing.Point(125, 129);
            this.lblSaPass.Name = "lblSaPass";
            this.lblSaPass.Text = Translator.GetText("txtSaPassword") + ":";
            this.txtSaPass.Location = new System.Drawing.Point(260, 126);
            this.txtSaPass.Name = "txtSaPass";
            this.txtSaPass.Properties.UseSystemPasswordChar = true;
            this.txtSaPass.Size = new System.Drawing.Size(317, 20);
            this.txtSaPass.TabIndex = 1;
            this.txtSaPass.TextChanged += new EventHandler(this.txt_TextChanged);
            this.nextButton.Enabled = false;
            this.nextButton.Location = new System.Drawing.Point(128, 285);
            this.nextButton.Name = "nextButton";
            this.nextButton.Size = new System.Drawing.Size(110, 28);
            this.nextButton.TabIndex = 2;
            this.nextButton.Text = Translator.GetText("txtNext");
            this.nextButton.Click += new EventHandler(this.nextButton_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblDBServer);
            this.Controls.Add(this.lblInstance);
            this.Controls.Add(this.txtInstance);
            this.Controls.Add(this.lblSaPass);
            this.Controls.Add(this.txtSaPass);
            this.Controls.Add(this.nextButton);
            this.Name = "ucDatabaseServerPage";
            this.Size = new System.Drawing.Size(860, 400);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void txt_TextChanged(object sender, EventArgs e)
        {
            Settings.TempDBHost = txtInstance.Text.Trim();
            Settings.TempDBSaPass = txtSaPass.Text;
            nextButton.Enabled = Settings.TempDBHost.Length > 0 && Settings.TempDBSaPass.Length > 0;
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            Settings.DBHost = Settings.TempDBHost;
            Settings.DBSaPass = Settings.TempDBSaPass;
            WizardViewModel.PageCompleted();
        }
    }
}
