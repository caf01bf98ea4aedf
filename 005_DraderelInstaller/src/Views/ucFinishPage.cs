/*
 * Final page of the installer wizard: it shows a success message and a four-item radio group of
 * follow-up actions, and all real work happens when the finish button is clicked. The click
 * handler logs completion, deletes ULastError rows through DatabaseConnector, builds the path to
 * Draderel.exe from Settings.InstallPath, starts whichever action the selected index maps to, and
 * closes the wizard. Texts come from Translator, first in InitializeComponent and again in
 * InitializeLanguage, which the constructor runs afterwards.
 */
namespace Draderel.Installer.Views
{
    using Common.Database;
    using Common.Database.Unicorn;
    using Common.Logging;
    using DevExpress;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    public class ucFinishPage : BaseWizardPage
    {
		/// <summary> 
		/// Variable needed by designer.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Komponenten-Designer generierter Code

        private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucFinishPage));
            this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblFinish = new System.Windows.Forms.Label();
            this.lblChoseFinishAction = new System.Windows.Forms.Label();
            this.radioFinishAction = new DevExpress.XtraEditors.RadioGroup();
            this.groupAnmerkung = new DevExpress.XtraEditors.GroupControl();
            this.lblAnmerkung = new DevExpress.XtraEditors.LabelControl();
            this.finishButton = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioFinishAction.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupAnmerkung)).BeginInit();
            this.groupAnmerkung.SuspendLayout();
            this.SuspendLayout();

            this.emptySpaceItem3.AllowHotTrack = false;

            this.emptySpaceItem3.CustomizationFormText = "emptySpaceItem2";
            this.emptySpaceItem3.Location = new System.Drawing.Point(206, 0);
            this.emptySpaceItem3.Name = "emptySpaceItem2";
            this.emptySpaceItem3.Size = new System.Drawing.Size(882, 406);
            this.emptySpaceItem3.Text = "emptySpaceItem2";
            this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(246)))), ((int)(((byte)(146)))), ((int)(((byte)(30)))));
            this.panel1.BackgroundImage = global::Draderel.Installer.Properties.Resources.Install;
            this.panel1.Location = new System.Drawing.Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(253, 371);
            this.panel1.TabIndex = 6;
            this.lblFinish.AutoSize = true;
            this.lblFinish.Font = new System.Drawing.Font("Segoe UI Semibold", 15.75F, System.Drawing.FontStyle.Bold);
            this.lblFinish.Location = new System.Drawing.Point(304, 12);
            this.lblFinish.Name = "lblFinish";
            this.lblFinish.Size = new System.Drawing.Size(448, 30);
            this.lblFinish.TabIndex = 3;
            this.lblFinish.Text = Draderel.Installer.Translator.GetText("txtInstallWasSuccessfully");
            this.lblChoseFinishAction.AutoSize = true;
            this.lblChoseFinishAction.Location = new System.Drawing.Point(306, 51);
            this.lblChoseFinishAction.Name = "lblChoseFinishAction";
            this.lblChoseFinishAction.Size = new System.Drawing.Size(249, 13);
            this.lblChoseFinishAction.TabIndex = 19;
            this.lblChoseFinishAction.Text = Draderel.Installer.Translator.GetText("txtPleaseChooseNextStep") + ":";
            this.radioFinishAction.EditValue = "Wizard";

            this.radioFinishAction.Location = new System.Drawing.Point(300, 77);
            this.radioFinishAction.Name = "radioFinishAction";
            this.radioFinishAction.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.radioFinishAction.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem("Wizard", Draderel.Installer.Translator.GetText("txtStartInitialConfigWizard")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("Doku", Draderel.Installer.Translator.GetText("txtOpenDocumentation")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("GUI", Draderel.Installer.Translator.GetText("txtOpenGUI")),
            new DevExpress.XtraEditors.Controls.RadioGroupItem("Desktop", Draderel.Installer.Translator.GetText("txtBackToDesktop"))});

            this.radioFinishAction.Size = new System.Drawing.Size(557, 96);
            this.radioFinishAction.TabIndex = 20;
            this.groupAnmerkung.Controls.Add(this.lblAnmerkung);
            this.groupAnmerkung.Location = new System.Drawing.Point(309, 179);
            this.groupAnmerkung.Name = "groupAnmerkung";
            this.groupAnmerkung.Size = new System.Drawing.Size(548, 150);
            this.groupAnmerkung.TabIndex = 21;
            this.groupAnmerkung.Text = Draderel.Installer.Translator.GetText("txtAnnotation");
            this.lblAnmerkung.Location = new System.Drawing.Point(17, 34);
            this.lblAnmerkung.Name = "lblAnmerkung";
            this.lblAnmerkung.Size = new System.Drawing.Size(450, 104);
            this.lblAnmerkung.TabIndex = 0;
            this.lblAnmerkung.Text = Draderel.Installer.Translator.GetText("txtAnnotationLong");
            this.finishButton.Location = new System.Drawing.Point(747, 355);
            this.finishButton.Name = "finishButton";
            this.finishButton.Size = new System.Drawing.Size(110, 28);
            this.finishButton.TabIndex = 22;
            this.finishButton.Text = Draderel.Installer.Translator.GetText("txtFinish");
            this.finishButton.Click += new System.EventHandler(this.finishButton_Click_1);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.finishButton);
            this.Controls.Add(this.groupAnmerkung);
            this.Controls.Add(this.radioFinishAction);
            this.Controls.Add(this.lblChoseFinishAction);
            this.Controls.Add(this.lblFinish);
            this.Controls.Add(this.panel1);
            this.Name = "ucFinishPage";
            this.Size = new System.Drawing.Size(860, 400);
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioFinishAction.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupAnmerkung)).EndInit();
            this.groupAnmerkung.ResumeLayout(false);
            this.groupAnmerkung.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lblFinish;
        private System.Windows.Forms.Label lblChoseFinishAction;
        /// <summary>
        /// The handler checks only SelectedIndex, so the item order matters: 0 starts the config
        /// wizard, 1 opens the documentation, 2 starts the GUI, 3 just closes.
        /// </summary>
        private DevExpress.XtraEditors.RadioGroup radioFinishAction;
        private DevExpress.XtraEditors.GroupControl groupAnmerkung;
        private DevExpress.XtraEditors.LabelControl lblAnmerkung;
        private SimpleButton finishButton;

       

        public ucFinishPage()
        {
            this.InitializeComponent();
            // This must run after InitializeComponent because it writes to the controls created
            // there.
            this.InitializeLanguage();
        }

        private void InitializeLanguage()
        {
            lblFinish.Text = Draderel.Installer.Translator.GetText("txtInstallWasSuccessfully");
            lblChoseFinishAction.Text = Draderel.Installer.Translator.GetText("txtPleaseChooseNextStep") + ":";
            // Clearing first leaves the group with four items; otherwise AddRange would append a
            // second set behind the designer's four and shift nothing but double the list.
            this.radioFinishAction.Properties.Items.Clear();
            this.radioFinishAction.Properties.Items.AddRange(new RadioGroupItem[] {
            new RadioGroupItem("Wizard", Draderel.Installer.Translator.GetText("txtStartInitialConfigWizard")),
            new RadioGroupItem("Doku", Draderel.Installer.Translator.GetText("txtOpenDocumentation")),
            new RadioGroupItem("GUI", Draderel.Installer.Translator.GetText("txtOpenGUI")),
            new RadioGroupItem("Desktop", Draderel.Installer.Translator.GetText("txtBackToDesktop")) });
            this.groupAnmerkung.Text = Draderel.Installer.Translator.GetText("txtAnnotation");
            this.lblAnmerkung.Text = Draderel.Installer.Translator.GetText("txtAnnotationLong");
            this.finishButton.Text = Draderel.Installer.Translator.GetText("txtFinish");
        }

        /// <summary>
        /// Finish the Setup.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void finishButton_Click_1(object sender, EventArgs e)
        {

            Log.Info("=======================================");
            Log.Info("Setup finished");


            Log.Info("Clearing ulasterror");
            try
            {
                // DoWith runs the lambda with the master login from Settings, and the lambda
                // deletes every ULastError row whose Titel is not 2.
                DatabaseConnector.DoWith((unicorn) => {
                    unicorn
                        .Delete<ULastError>()
                        .Where(ULastError.Columns.Titel, "!=", 2)
                        .Execute();
                }, Settings.UnicornMasterLogin);
            }
            catch (KeyNotFoundException ke)
            {
                Log.Error("Could not read unicorn login data from registry");
                Log.Error(ke);
            }
            catch (DatabaseException dbe)
            {
                Log.Error("Could not connect to database");
                Log.Error(dbe);
            }
            catch (Exception ex)
            {
                Log.Error("Could not clear tLastError");
                Log.Error(ex);
            }

            // get instal destination from settings
            String installVerzUnicorn = Settings.InstallPath + (Settings.InstallPath.EndsWith("\\") ? String.Empty : "\\") + "Draderel.exe";
            // Adds a backslash only when InstallPath lacks one, e.g. "C:\\App" and "C:\\App\\"
            // both give "C:\\App\\Draderel.exe".
            Log.Info("unicorn 2 path: {0}", installVerzUnicorn);

            // if selected, start wizard
            if (this.radioFinishAction.SelectedIndex == 0)
            {
                Log.Info("Start initial config wizard");
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = installVerzUnicorn;
                    // The same executable the GUI branch starts, here given the
                    // wizardinitialconfig argument.
                    startInfo.Arguments = "wizardinitialconfig";
                    Process.Start(startInfo);
                }
                catch (Exception ex)
                {
                    Log.Error("Could not start initial config wizard: {0}", ex.Message);
                    Log.Error(ex);
                }
            }

            // if selected, open the documentation
            if (this.radioFinishAction.SelectedIndex == 1)
            {
                Log.Info("Open documentation");
                // The address is passed to Process.Start, which hands it to the shell's default
                // handler.
                Process.Start("http://dokumentation.vendor-software.example");
            }

            // if selected, start unicorn gui
            if (this.radioFinishAction.SelectedIndex == 2)
            {
                try
                {
                    Log.Info("Start unicorn 2 ui");
                    // Starts the executable with no arguments.
                    Process.Start(installVerzUnicorn);
                }
                catch (Exception ex)
                {
                    Log.Error("Could not start unicorn 2 ui: {0}", ex.Message);
                    Log.Error(ex);
                }

            }

            // close setup software
            Log.Info("Close Setup");
            // Reached whichever action was chosen, including when the wizard or GUI launch failed
            // and was logged.
            WizardViewModel.Close(false);
        }
    }
}
