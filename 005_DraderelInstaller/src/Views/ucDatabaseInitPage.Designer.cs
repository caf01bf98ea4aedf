namespace Draderel.Installer.Views
{
    partial class ucDatabaseInitPage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucDatabaseInitPage));
            this.simpleLabelItem1 = new DevExpress.XtraLayout.SimpleLabelItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            this.simpleLabelItem2 = new DevExpress.XtraLayout.SimpleLabelItem();
            this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.simpleLabelItem3 = new DevExpress.XtraLayout.SimpleLabelItem();
            this.lblDBHosting = new System.Windows.Forms.Label();
            this.lblCreateTable = new System.Windows.Forms.Label();
            this.lblHost = new System.Windows.Forms.Label();
            this.lblPass = new System.Windows.Forms.Label();
            this.txtPass = new DevExpress.XtraEditors.TextEdit();
            this.txtUser = new DevExpress.XtraEditors.TextEdit();
            this.lblInstallDB = new System.Windows.Forms.Label();
            this.pBCreate = new DevExpress.XtraEditors.ProgressBarControl();
            this.startButton = new DevExpress.XtraEditors.SimpleButton();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.backgroundWorker2 = new System.ComponentModel.BackgroundWorker();
            this.picLoginWait = new DevExpress.XtraEditors.PictureEdit();
            this.picIsPass = new DevExpress.XtraEditors.PictureEdit();
            this.picIsUser = new DevExpress.XtraEditors.PictureEdit();
            this.picMissPass = new DevExpress.XtraEditors.PictureEdit();
            this.picMissUser = new DevExpress.XtraEditors.PictureEdit();
            this.picLoginSuccess = new DevExpress.XtraEditors.PictureEdit();
            this.picCreateTableSuccess = new DevExpress.XtraEditors.PictureEdit();
            this.picCreateTabel = new DevExpress.XtraEditors.PictureEdit();
            this.picLogin = new DevExpress.XtraEditors.PictureEdit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPass.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtUser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBCreate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLoginWait.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picIsPass.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picIsUser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMissPass.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMissUser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLoginSuccess.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCreateTableSuccess.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCreateTabel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLogin.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // simpleLabelItem1
            // 
            this.simpleLabelItem1.AllowHotTrack = false;
            this.simpleLabelItem1.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI Semibold", 15.75F, System.Drawing.FontStyle.Bold);
            this.simpleLabelItem1.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItem1.CustomizationFormText = "Options:";
            this.simpleLabelItem1.Location = new System.Drawing.Point(0, 0);
            this.simpleLabelItem1.Name = "simpleLabelItem1";
            this.simpleLabelItem1.Size = new System.Drawing.Size(860, 40);
            this.simpleLabelItem1.Text = Translator.GetText("txtOptions") + ":";
            this.simpleLabelItem1.TextSize = new System.Drawing.Size(171, 30);
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            this.emptySpaceItem1.CustomizationFormText = "emptySpaceItem1";
            this.emptySpaceItem1.Location = new System.Drawing.Point(0, 500);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(860, 10);
            this.emptySpaceItem1.Text = "emptySpaceItem1";
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 14F);
            this.layoutControlItem2.AppearanceItemCaption.Options.UseFont = true;
            this.layoutControlItem2.ControlAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.layoutControlItem2.CustomizationFormText = "layoutControlItem2";
            this.layoutControlItem2.Location = new System.Drawing.Point(0, 80);
            this.layoutControlItem2.Name = "layoutControlItem2";
            this.layoutControlItem2.Padding = new DevExpress.XtraLayout.Utils.Padding(80, 80, 80, 80);
            this.layoutControlItem2.Size = new System.Drawing.Size(860, 210);
            this.layoutControlItem2.Text = Translator.GetText("txtInstallationFolder") + ":";
            this.layoutControlItem2.TextLocation = DevExpress.Utils.Locations.Right;
            this.layoutControlItem2.TextSize = new System.Drawing.Size(171, 25);
            this.layoutControlItem2.TextToControlDistance = 5;
            this.layoutControlItem2.TrimClientAreaToControl = false;
            // 
            // simpleLabelItem2
            // 
            this.simpleLabelItem2.AllowHotTrack = false;
            this.simpleLabelItem2.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI Semibold", 15.75F, System.Drawing.FontStyle.Bold);
            this.simpleLabelItem2.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItem2.CustomizationFormText = "Options:";
            this.simpleLabelItem2.Location = new System.Drawing.Point(0, 40);
            this.simpleLabelItem2.Name = "simpleLabelItem1";
            this.simpleLabelItem2.Size = new System.Drawing.Size(860, 40);
            this.simpleLabelItem2.Text = Translator.GetText("txtOptions") + ":";
            this.simpleLabelItem2.TextSize = new System.Drawing.Size(171, 30);
            // 
            // emptySpaceItem2
            // 
            this.emptySpaceItem2.AllowHotTrack = false;
            this.emptySpaceItem2.CustomizationFormText = "emptySpaceItem1";
            this.emptySpaceItem2.Location = new System.Drawing.Point(0, 250);
            this.emptySpaceItem2.Name = "emptySpaceItem1";
            this.emptySpaceItem2.Size = new System.Drawing.Size(780, 52);
            this.emptySpaceItem2.Text = "emptySpaceItem1";
            this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 14F);
            this.layoutControlItem1.AppearanceItemCaption.Options.UseFont = true;
            this.layoutControlItem1.ControlAlignment = System.Drawing.ContentAlignment.TopCenter;
            this.layoutControlItem1.CustomizationFormText = "layoutControlItem2";
            this.layoutControlItem1.Location = new System.Drawing.Point(0, 290);
            this.layoutControlItem1.Name = "layoutControlItem2";
            this.layoutControlItem1.Padding = new DevExpress.XtraLayout.Utils.Padding(80, 80, 80, 80);
            this.layoutControlItem1.Size = new System.Drawing.Size(860, 210);
            this.layoutControlItem1.Text = Translator.GetText("txtInstallationFolder") + ":";
            this.layoutControlItem1.TextLocation = DevExpress.Utils.Locations.Right;
            this.layoutControlItem1.TextSize = new System.Drawing.Size(171, 25);
            this.layoutControlItem1.TextToControlDistance = 5;
            this.layoutControlItem1.TrimClientAreaToControl = false;
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.CustomizationFormText = "layoutControlGroup1";
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem2,
            this.simpleLabelItem1,
            this.simpleLabelItem2,
            this.emptySpaceItem1,
            this.layoutControlItem1});
            this.layoutControlGroup1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Padding = new DevExpress.XtraLayout.Utils.Padding(40, 40, 0, 40);
            this.layoutControlGroup1.Size = new System.Drawing.Size(860, 510);
            this.layoutControlGroup1.Text = "Root";
            this.layoutControlGroup1.TextVisible = false;
            // 
            // simpleLabelItem3
            // 
            this.simpleLabelItem3.AllowHotTrack = false;
            this.simpleLabelItem3.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI Semibold", 15.75F, System.Drawing.FontStyle.Bold);
            this.simpleLabelItem3.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItem3.CustomizationFormText = "Options:";
            this.simpleLabelItem3.Location = new System.Drawing.Point(0, 0);
            this.simpleLabelItem3.Name = "simpleLabelItem1";
            this.simpleLabelItem3.Size = new System.Drawing.Size(780, 34);
            this.simpleLabelItem3.Text = Translator.GetText("txtOptions") + ":";
            this.simpleLabelItem3.TextSize = new System.Drawing.Size(171, 30);
            // 
            // lblDBHosting
            // 
            this.lblDBHosting.AutoSize = true;
            this.lblDBHosting.Font = new System.Drawing.Font("Segoe UI Semibold", 15.75F, System.Drawing.FontStyle.Bold);
            this.lblDBHosting.Location = new System.Drawing.Point(38, 8);
            this.lblDBHosting.Name = "lblDBHosting";
            this.lblDBHosting.Size = new System.Drawing.Size(117, 30);
            this.lblDBHosting.TabIndex = 2;
            this.lblDBHosting.Text = Translator.GetText("txtDatabase");
            // 
            // lblCreateTable
            // 
            this.lblCreateTable.AutoSize = true;
            this.lblCreateTable.Location = new System.Drawing.Point(43, 42);
            this.lblCreateTable.Name = "lblCreateTable";
            this.lblCreateTable.Size = new System.Drawing.Size(155, 13);
            this.lblCreateTable.TabIndex = 18;
            this.lblCreateTable.Text = Translator.GetText("txtCreateUserAndTables");
            // 
            // lblHost
            // 
            this.lblHost.AutoSize = true;
            this.lblHost.Location = new System.Drawing.Point(126, 87);
            this.lblHost.Name = "lblHost";
            this.lblHost.Size = new System.Drawing.Size(54, 13);
            this.lblHost.TabIndex = 13;
            this.lblHost.Text = Translator.GetText("txtUser") + ":";
            // 
            // lblPass
            // 
            this.lblPass.AutoSize = true;
            this.lblPass.Location = new System.Drawing.Point(125, 129);
            this.lblPass.Name = "lblPass";
            this.lblPass.Size = new System.Drawing.Size(55, 13);
            this.lblPass.TabIndex = 15;
            this.lblPass.Text = Translator.GetText("txtPasswort") + ":";
            // 
            // txtPass
            // 
            this.txtPass.EditValue = string.Empty;
            this.txtPass.Location = new System.Drawing.Point(210, 126);
            this.txtPass.Name = "txtPass";
            this.txtPass.Properties.PasswordChar = '*';
            this.txtPass.Properties.UseSystemPasswordChar = true;
            this.txtPass.Size = new System.Drawing.Size(317, 20);
            this.txtPass.TabIndex = 17;
            this.txtPass.TextChanged += new System.EventHandler(this.txtPass_TextChanged);
            this.txtPass.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtPass_KeyDown);
            // 
            // txtUser
            // 
            this.txtUser.EditValue = string.Empty;
            this.txtUser.Location = new System.Drawing.Point(210, 84);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new System.Drawing.Size(317, 20);
            this.txtUser.TabIndex = 12;
            this.txtUser.TextChanged += new System.EventHandler(this.txtUser_TextChanged);
            this.txtUser.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtUser_KeyDown);
            // 
            // lblInstallDB
            // 
            this.lblInstallDB.AutoSize = true;
            this.lblInstallDB.Location = new System.Drawing.Point(125, 174);
            this.lblInstallDB.Name = "lblInstallDB";
            this.lblInstallDB.Size = new System.Drawing.Size(88, 13);
            this.lblInstallDB.TabIndex = 8;
            this.lblInstallDB.Text = Translator.GetText("txtCreateTables");
            // 
            // pBCreate
            // 
            this.pBCreate.Location = new System.Drawing.Point(128, 200);
            this.pBCreate.Name = "pBCreate";
            this.pBCreate.Size = new System.Drawing.Size(729, 33);
            this.pBCreate.TabIndex = 7;
            // 
            // startButton
            // 
            this.startButton.Enabled = false;
            this.startButton.Location = new System.Drawing.Point(128, 285);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(110, 28);
            this.startButton.TabIndex = 5;
            this.startButton.Text = Translator.GetText("txtStart");
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerReportsProgress = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker1_ProgressChanged);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // backgroundWorker2
            // 
            this.backgroundWorker2.WorkerReportsProgress = true;
            this.backgroundWorker2.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker2_DoWork);
            this.backgroundWorker2.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorker2_ProgressChanged);
            this.backgroundWorker2.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker2_RunWorkerCompleted);
            // 
            // picLoginWait
            // 
            this.picLoginWait.EditValue = global::Draderel.Installer.Properties.Resources.wait;
            this.picLoginWait.Location = new System.Drawing.Point(55, 100);
            this.picLoginWait.Name = "picLoginWait";
            this.picLoginWait.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.picLoginWait.Properties.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Zoom;
            this.picLoginWait.Size = new System.Drawing.Size(39, 34);
            this.picLoginWait.TabIndex = 24;
            this.picLoginWait.Visible = false;
            // 
            // picIsPass
            // 
            this.picIsPass.EditValue = resources.GetObject("picIsPass.EditValue");
            this.picIsPass.Location = new System.Drawing.Point(533, 122);
            this.picIsPass.Name = "picIsPass";
            this.picIsPass.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.picIsPass.Size = new System.Drawing.Size(26, 24);
            this.picIsPass.TabIndex = 23;
            this.picIsPass.Visible = false;
            // 
            // picIsUser
            // 
            this.picIsUser.EditValue = resources.GetObject("picIsUser.EditValue");
            this.picIsUser.Location = new System.Drawing.Point(533, 82);
            this.picIsUser.Name = "picIsUser";
            this.picIsUser.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.picIsUser.Size = new System.Drawing.Size(26, 24);
            this.picIsUser.TabIndex = 22;
            this.picIsUser.Visible = false;
            // 
            // picMissPass
            // 
            this.picMissPass.EditValue = resources.GetObject("picMissPass.EditValue");
            this.picMissPass.Location = new System.Drawing.Point(530, 123);
            this.picMissPass.Name = "picMissPass";
            this.picMissPass.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.picMissPass.Size = new System.Drawing.Size(26, 24);
            this.picMissPass.TabIndex = 21;
            // 
            // picMissUser
            // 
            this.picMissUser.EditValue = resources.GetObject("picMissUser.EditValue");
            this.picMissUser.Location = new System.Drawing.Point(530, 82);
            this.picMissUser.Name = "picMissUser";
            this.picMissUser.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.picMissUser.Size = new System.Drawing.Size(26, 24);
            this.picMissUser.TabIndex = 20;
            // 
            // picLoginSuccess
            // 
            this.picLoginSuccess.EditValue = resources.GetObject("picLoginSuccess.EditValue");
            this.picLoginSuccess.Location = new System.Drawing.Point(43, 87);
            this.picLoginSuccess.Name = "picLoginSuccess";
            this.picLoginSuccess.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.picLoginSuccess.Size = new System.Drawing.Size(60, 59);
            this.picLoginSuccess.TabIndex = 19;
            this.picLoginSuccess.Visible = false;
            // 
            // picCreateTableSuccess
            // 
            this.picCreateTableSuccess.EditValue = resources.GetObject("picCreateTableSuccess.EditValue");
            this.picCreateTableSuccess.Location = new System.Drawing.Point(43, 189);
            this.picCreateTableSuccess.Name = "picCreateTableSuccess";
            this.picCreateTableSuccess.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.picCreateTableSuccess.Size = new System.Drawing.Size(60, 59);
            this.picCreateTableSuccess.TabIndex = 11;
            this.picCreateTableSuccess.Visible = false;
            // 
            // picCreateTabel
            // 
            this.picCreateTabel.EditValue = resources.GetObject("picCreateTabel.EditValue");
            this.picCreateTabel.Location = new System.Drawing.Point(43, 189);
            this.picCreateTabel.Name = "picCreateTabel";
            this.picCreateTabel.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.picCreateTabel.Size = new System.Drawing.Size(60, 59);
            this.picCreateTabel.TabIndex = 9;
            // 
            // picLogin
            // 
            this.picLogin.EditValue = resources.GetObject("picLogin.EditValue");
            this.picLogin.Location = new System.Drawing.Point(43, 87);
            this.picLogin.Name = "picLogin";
            this.picLogin.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.picLogin.Size = new System.Drawing.Size(60, 59);
            this.picLogin.TabIndex = 6;
            // 
            // ucDatabaseInitPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.picLoginWait);
            this.Controls.Add(this.picIsPass);
            this.Controls.Add(this.picIsUser);
            this.Controls.Add(this.picMissPass);
            this.Controls.Add(this.picMissUser);
            this.Controls.Add(this.picLoginSuccess);
            this.Controls.Add(this.lblCreateTable);
            this.Controls.Add(this.txtPass);
            this.Controls.Add(this.lblPass);
            this.Controls.Add(this.lblHost);
            this.Controls.Add(this.txtUser);
            this.Controls.Add(this.picCreateTableSuccess);
            this.Controls.Add(this.picCreateTabel);
            this.Controls.Add(this.lblInstallDB);
            this.Controls.Add(this.pBCreate);
            this.Controls.Add(this.picLogin);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.lblDBHosting);
            this.Name = "ucDatabaseInitPage";
            this.Size = new System.Drawing.Size(860, 400);
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtPass.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtUser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pBCreate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLoginWait.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picIsPass.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picIsUser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMissPass.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMissUser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLoginSuccess.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCreateTableSuccess.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picCreateTabel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picLogin.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItem1;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItem2;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItem3;
        private System.Windows.Forms.Label lblDBHosting;
        private System.Windows.Forms.Label lblCreateTable;
        private System.Windows.Forms.Label lblHost;
        private System.Windows.Forms.Label lblPass;
        private DevExpress.XtraEditors.TextEdit txtPass;
        private DevExpress.XtraEditors.TextEdit txtUser;
        private DevExpress.XtraEditors.PictureEdit picLogin;
        private DevExpress.XtraEditors.PictureEdit picLoginSuccess;
        private DevExpress.XtraEditors.PictureEdit picCreateTabel;
        private DevExpress.XtraEditors.PictureEdit picCreateTableSuccess;
        private System.Windows.Forms.Label lblInstallDB;
        private DevExpress.XtraEditors.ProgressBarControl pBCreate;
        private DevExpress.XtraEditors.SimpleButton startButton;
        private DevExpress.XtraEditors.PictureEdit picMissUser;
        private DevExpress.XtraEditors.PictureEdit picMissPass;
        private DevExpress.XtraEditors.PictureEdit picIsUser;
        private DevExpress.XtraEditors.PictureEdit picIsPass;
        private System.ComponentModel.BackgroundWorker backgroundWorker1;
        private System.ComponentModel.BackgroundWorker backgroundWorker2;
        private DevExpress.XtraEditors.PictureEdit picLoginWait;
    }
}
