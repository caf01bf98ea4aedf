/*
 * Collects a database user name and password, checks them as they are typed, and then sets up the
 * databases in two background stages. The start button stores both values in Settings and runs
 * backgroundWorker1, which makes sure the unicorn and licence databases exist and creates the
 * user. When that worker finishes, the UI thread probes the UShop table. A NullReferenceException
 * or DatabaseException from that probe starts backgroundWorker2, which runs the bundled SQL
 * scripts. Both completion paths mark the page view model Finished, confirm with CheckDbFilled
 * that both databases answer queries, and only then call PageCompleted.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking2010.Views.WindowsUI;
using DevExpress.XtraEditors;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Installer.Properties;
using Draderel.Installer.ViewModels;
using Draderel.Utils;

namespace Draderel.Installer.Views
{
    public partial class ucDatabaseInitPage : XtraUserControl, ISupportNavigation
	{
        /// <summary>
        /// Stays null until OnNavigatedTo runs, and holds null if the navigation parameter is not
        /// an IWizardViewModel. PageViewModel and both completion handlers read it, so the page
        /// must be navigated to before start is clicked.
        /// </summary>
        private IWizardViewModel wizardViewModel;
        /// <summary>
        /// RetryCount and WaitTime are passed as the last two arguments to every
        /// ExceptionUtils.Retry call on this page, so changing them changes all connect, create and
        /// user steps at once.
        /// </summary>
        private const int RetryCount = 9;
        private const int WaitTime = 5000;

        public ucDatabaseInitPage()
		{
			InitializeComponent();

			// Sets the captions again after the controls exist, so they show the language that
			// Translator has at construction time.
			InitializeLanguage();
		}

        /// <summary>
        /// Every translated caption is set here; a new translated control must be added here too,
        /// or it keeps whatever text it was built with.
        /// </summary>
        private void InitializeLanguage()
        {
            simpleLabelItem1.Text = Translator.GetText("txtOptions") + ":";
            layoutControlItem2.Text = Translator.GetText("txtInstallationFolder") + ":";
            simpleLabelItem2.Text = Translator.GetText("txtOptions") + ":";
            layoutControlItem1.Text = Translator.GetText("txtInstallationFolder") + ":";
            simpleLabelItem3.Text = Translator.GetText("txtOptions") + ":";
            lblDBHosting.Text = Translator.GetText("txtDatabase");
            lblCreateTable.Text = Translator.GetText("txtCreateUserAndTables");
            lblHost.Text = Translator.GetText("txtUser") + ":";
            lblPass.Text = Translator.GetText("txtPasswort") + ":";
            lblInstallDB.Text = Translator.GetText("txtCreateTables");
            startButton.Text = Translator.GetText("txtStart");
        }

        /// <summary>
        /// The completion handlers cast this to DatabaseInitPageViewModel. The wizard's current
        /// page must therefore still be this page's view model when a worker finishes, or the cast
        /// throws InvalidCastException.
        /// </summary>
        protected IWizardPageViewModel PageViewModel
        {
            get { return WizardViewModel.CurrentPage; }
        }

        protected IWizardViewModel WizardViewModel
        {
            get { return wizardViewModel; }
        }

        void ISupportNavigation.OnNavigatedTo(INavigationArgs args)
        {
            wizardViewModel = args.Parameter as IWizardViewModel;
        }

        void ISupportNavigation.OnNavigatedFrom(INavigationArgs args)
        {

        }

        /// <summary>
        /// Returns true when every character lies between '0' and '9', and also for an empty string
        /// because the loop never runs. Callers pass only the first trimmed character, so in
        /// practice it tests whether the text starts with a digit.
        /// </summary>
        private bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on every keystroke. A name that starts with a digit shows a message and returns
        /// early, leaving picIsUser and the start button as they were. Otherwise the first failing
        /// check, in the order below, hides the user icon and shows its message.
        /// </summary>
        private void txtUser_TextChanged(object sender, EventArgs e)
        {
            if (txtUser.Text.Trim().Length > 0)
            {
                if (IsDigitsOnly(txtUser.Text.Trim()[0].ToString()))
                {
                    MessageBoxUnicorn.Show(Translator.GetText("txtUsernameHasToStartWithAChart"));
                    return;
                }
            }

            // Tested on the untrimmed text, so a trailing space, as in "bob ", is rejected here
            // even though the later checks trim.
            if (txtUser.Text.Contains(" "))
            {
                picIsUser.Visible = false;
                MessageBoxUnicorn.Show(Translator.GetText("txtUsernameHasWhitespaces"));
            }
            else if (txtUser.Text.Contains(".") || txtUser.Text.Contains(",") || txtUser.Text.Contains(":") || txtUser.Text.Contains(";") || txtUser.Text.Contains("-")
                || txtUser.Text.Contains("_") || txtUser.Text.Contains("#") || txtUser.Text.Contains("+") || txtUser.Text.Contains("~") || txtUser.Text.Contains("*")
                || txtUser.Text.Contains("?") || txtUser.Text.Contains("!") || txtUser.Text.Contains("&") || txtUser.Text.Contains("$") || txtUser.Text.Contains("\"")
                || txtUser.Text.Contains("'") || txtUser.Text.Contains("%") || txtUser.Text.Contains("/") || txtUser.Text.Contains("|"))
            {
                picIsUser.Visible = false;
                MessageBoxUnicorn.Show(Translator.GetText("txtUsernameHasSonderzeichen"));
            }
            else if (txtUser.Text.Trim().ToLower().Equals("sa"))
            {
                picIsUser.Visible = false;
                MessageBoxUnicorn.Show(Translator.GetText("txtUsernameCantBeSA"));
            }
            else if (!ReservedKeywords.IsAllowed(txtUser.Text.Trim()))
            {
                picIsUser.Visible = false;
                MessageBoxUnicorn.Show(Translator.GetText("txtUserIsReserved"));
            }
            else if (txtUser.Text.Trim().Length > 0 && !txtUser.Text.Trim().ToLower().Equals("sa"))
            {
                picIsUser.Visible = true;
            }
            else
            {
                picIsUser.Visible = false;
            }

            // picIsPass is set only by the password handlers. A name changed after the password
            // was checked is therefore not compared against the password again until the password
            // changes or start is clicked.
            if (picIsUser.Visible && picIsPass.Visible)
            {
                startButton.Enabled = true;
            }
            else
            {
                startButton.Enabled = false;
            }
        }

        private void txtPass_TextChanged(object sender, EventArgs e)
        {
            // isChecked records only that the strength check ran, not whether it passed.
            // startButton_Click repeats checkPassword and refuses weak passwords.
            bool isChecked = false;
            if (txtPass.Text.Trim().Length > 0)
            {
                if (IsDigitsOnly(txtPass.Text.Trim()[0].ToString()))
                {
                    MessageBoxUnicorn.Show(Translator.GetText("txtPasswordHasToStartWithAChart"));
                    return;
                }
            }

            // A reserved password shows a message and leaves both icons unchanged; isChecked stays
            // false, so start is disabled.
            if (!ReservedKeywords.IsAllowed(txtPass.Text.Trim()))
            {
                MessageBoxUnicorn.Show(Translator.GetText("txtPassIsReserved"));
            }
            else if (txtPass.Text.Trim().Length > 0)
            {
                isChecked = true;
                // The password is compared against the current user name. For example, user "anna"
                // with password "Anna1234X" fails because the password contains the name.
                if (checkPassword(txtUser.Text, txtPass.Text))
                {
                    picIsPass.Visible = true;
                    picMissPass.Visible = false;
                }
                else
                {
                    picIsPass.Visible = false;
                    picMissPass.Visible = true;
                }
            }
            else
            {
                // An empty password shows the missing icon and keeps start disabled.
                picMissPass.Visible = true;
                picIsPass.Visible = false;
            }

            // The non-short-circuit & evaluates both bools; the result is the same as with &&.
            if (picIsUser.Visible & isChecked)
            {
                startButton.Enabled = true;
            }
            else
            {
                startButton.Enabled = false;
            }
        }

        /// <summary>
        /// Runs on the UI thread after backgroundWorker1. Refresh paints the login tick, and
        /// Thread.Sleep then holds the UI for one second before the probe.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            picLoginSuccess.Visible = true;

            // Refresh the form.
            Refresh();

            Thread.Sleep(1000);

            try
            {
                // Probes UShop with the unicorn login. Success means the tables already exist, so
                // the page finishes without running the fill scripts, using the same steps as
                // backgroundWorker2_RunWorkerCompleted.
                DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                {
                    Log.Verbose("Executing select on UShop");
                    unicorn.Select<UShop>().Execute();
                    Log.Verbose("Executing successed");
                }, Settings.UnicornMasterLogin);

                startButton.Enabled = false;

                picCreateTableSuccess.Visible = true;
                pBCreate.EditValue = 100;

                ((DatabaseInitPageViewModel)PageViewModel).Finished = true;

                // Refresh the form.
                Refresh();

                // Wait for update
                Thread.Sleep(250);

                // Finished is already true at this point, so a failed check leaves the page marked
                // finished but without PageCompleted, and the user stays on this page.
                if (!CheckDbFilled())
                {
                    MessageBoxUnicorn.Show(Translator.GetText("txtDBNotFilled"));
                    return;
                }

                WizardViewModel.PageCompleted();
            }
            catch (NullReferenceException nullRefEx)
            {
                // Only NullReferenceException and DatabaseException lead to the fill; any other
                // exception from the probe leaves this handler unhandled.
                Log.Error("Could not execute select on UShop: {0}", nullRefEx.Message);
                Log.Error(nullRefEx);

                // Database does not exist -> create database
                Log.Info("Creating database");
                // The IsBusy guard keeps RunWorkerAsync from throwing InvalidOperationException
                // while a fill is still running.
                if (!backgroundWorker2.IsBusy)
                {
                    backgroundWorker2.RunWorkerAsync();
                }
            }
            catch (DatabaseException dbex)
            {
                Log.Error("Could not execute select on UShop: {0}", dbex.Message);
                Log.Error(dbex);

                // Database does not exist -> create database
                Log.Info("Creating database");
                if (!backgroundWorker2.IsBusy)
                {
                    backgroundWorker2.RunWorkerAsync();
                }
            }

        }

        /// <summary>
        /// Receives 30 to 90 in steps of ten, then 95 and 100, from FillDatabase and
        /// backgroundWorker2_DoWork.
        /// </summary>
        private void backgroundWorker2_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            pBCreate.EditValue = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs even when scripts failed, because FillDatabase and Fill log their errors instead of
        /// throwing. The real outcome is decided by CheckDbFilled below.
        /// </summary>
        private void backgroundWorker2_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Log.Info("Switch panel ...");

            startButton.Enabled = false;

            picCreateTableSuccess.Visible = true;
            pBCreate.EditValue = 100;

            ((DatabaseInitPageViewModel)PageViewModel).Finished = true;

            // Refresh the form.
            Refresh();

            // Wait for update
            Thread.Sleep(250);

            if (!CheckDbFilled())
            {
                MessageBoxUnicorn.Show(Translator.GetText("txtDBNotFilled"));
                return;
            }

            WizardViewModel.PageCompleted();
        }

        /// <summary>
        /// Returns true only if a select on UShop (unicorn login) and one on ULicence (licence
        /// login) both execute. Any exception gives false. Whether the tables hold rows is not
        /// checked.
        /// </summary>
        private bool CheckDbFilled()
        {
            try
            {
                DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                {
                    unicorn.Select<UShop>().Execute();
                }, Settings.UnicornMasterLogin);
                DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                {
                    unicorn.Select<ULicence>().Execute();
                }, Settings.LicenceMasterLogin);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Also reached from the Return key in either text box. Strength and reserved words are
        /// checked again because the start button can be enabled without checkPassword having
        /// passed.
        /// </summary>
        private void startButton_Click(object sender, EventArgs e)
        {
            if (!checkPassword(txtUser.Text, txtPass.Text))
            {
                MessageBoxUnicorn.Show(Translator.GetText("txtPasswordNotSafe"));
                return;
            }

            if (!ReservedKeywords.IsAllowed(txtUser.Text.Trim()))
            {
                MessageBoxUnicorn.Show(Translator.GetText("txtUserIsReserved"));
                return;
            }

            if (!ReservedKeywords.IsAllowed(txtPass.Text.Trim()))
            {
                MessageBoxUnicorn.Show(Translator.GetText("txtPassIsReserved"));
                return;
            }

            // The inputs are locked before the worker starts, so the values copied into Settings
            // below cannot change while CreateUser reads them on the worker thread.
            startButton.Enabled = false;
            txtUser.Enabled = false;
            txtPass.Enabled = false;

            // The untrimmed text is stored, while the checks above use trimmed text.
            Settings.DBUsername = txtUser.Text;
            Settings.DBUserPass = txtPass.Text;

            if (!backgroundWorker1.IsBusy)
            {
                backgroundWorker1.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Refuses a password that contains the user name, ignoring case and surrounding spaces. An
        /// empty user name always fails, since every string contains "". The trimmed length must be
        /// 8 to 128. For example, "Blue7Tiger" with user "anna" has upper, lower and digit, so the
        /// count is 3 and it passes; "blue7tiger" reaches only 2 and fails.
        /// </summary>
        private bool checkPassword(string user, string pass)
        {
            if (pass.Trim().ToLower().Contains(user.Trim().ToLower()))
            {
                return false;
            }
            if (pass.Trim().Length < 8)
            {
                return false;
            }
            if (pass.Trim().Length > 128)
            {
                return false;
            }

            // Counts character classes on the untrimmed password. Only the four listed symbols
            // count as special, so "abcdefg@" scores 1.
            int containers = 0;
            if (pass.Any(char.IsUpper))     // Pass has a uppper case letter  
                containers++;           // Increment counter   

            if (pass.Any(char.IsLower))     // Pass has a lower case letter   
                containers++;            // Increment counter    

            if (pass.Any(char.IsDigit))     // Pass has a number   
                containers++;            // Increment counter   

            if (pass.Contains('!') || pass.Contains('$') || pass.Contains('#') || pass.Contains('%'))
                containers++;  // Increment counter


            if (containers > 2)      // if token has at least 3 out of 4 possbile conditions, allow it through.
                return true;
            else
                return false;
        }

        /// <summary>
        /// DoWork reports 1 at its start and 0 at its end to toggle the wait icon. The 5 to 25
        /// reports from InitializeDatabase match neither branch, so they leave the icon and the
        /// progress bar unchanged.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == 1)
            {
                picLoginWait.Visible = true;
            }

            if (e.ProgressPercentage == 0)
            {
                picLoginWait.Visible = false;
            }
        }

        /// <summary>
        /// Splits the message on single quotes and returns the first piece holding both ":\" and
        /// ".mdf" or ".ldf". For example, "... file 'C:\Data\Draderel_Data.mdf' ..." gives
        /// "C:\Data\Draderel_Data.mdf". Returns an empty string if no piece matches.
        /// </summary>
        private static string ExtractPath(string message)
        {
            string[] parts = message.Split(new[] { '\'' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                if (part.ToLower().Contains(":\\"))
                {
                    if (part.ToLower().Contains(".mdf") || part.ToLower().Contains(".ldf"))
                    {
                        return part;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// A failed move is logged and swallowed, so a missing licence file does not stop the other
        /// renames.
        /// </summary>
        private static void Rename(string pfadAlt, string pfadNeu)
        {
            try
            {
                Log.Verbose("Rename {0} to {1}", pfadAlt, pfadNeu);
                System.IO.File.Move(pfadAlt, pfadNeu);
            }
            catch (Exception ex)
            {
                Log.Error("Could not rename: {0}", ex.Message);
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Runs on a worker thread. Errors are logged and never rethrown, so RunWorkerCompleted
        /// always follows and always goes on to probe UShop.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            ((BackgroundWorker) sender).ReportProgress(1);

            try
            {
                InitializeDatabase(sender);
            }
            catch (Exception ex)
            {
                Log.Error("Could not initialize database: {0}", ex.Message);
                Log.Error(ex);
                Log.Info("Try to rename old files");

                try
                {
                    try
                    {
                        // Renames only if the error message names a file path ending in .mdf or
                        // .ldf. The database setup is then attempted once more.
                        RenameOldDbFiles(ex.Message);
                    }
                    catch (Exception renameException)
                    {
                        Log.Error("Could rename old files: {0}", ex.Message);
                        Log.Error(renameException);
                    }

                    InitializeDatabase(sender);
                }
                catch (Exception retryException)
                {
                    // The logged message text comes from the first failure, while the logged
                    // exception object is the retry's.
                    Log.Error("Could still not initialize database: {0}", ex.Message);
                    Log.Error(retryException);
                }
            }

            try
            {
                // Runs even when database initialisation failed both times.
                CreateUser();
            }
            catch (Exception ex)
            {
                Log.Error("Could not create user: {0}", ex.Message);
                Log.Error(ex);
            }

            ((BackgroundWorker) sender).ReportProgress(0);
        }

        /// <summary>
        /// When the error names an existing data file, this stops the SQL Server service, moves the
        /// four fixed database files aside with a time stamp, and starts the service again. The
        /// files must be free for the move, which is why the service is stopped first.
        /// </summary>
        private static void RenameOldDbFiles(string errorMessage)
        {
            Log.Info("Rename old DB files");

            var pfad = ExtractPath(errorMessage);
            Log.Info("Path: {0}", pfad);

            // Parses the same message again, so the result equals pfad.
            if (!string.IsNullOrEmpty(ExtractPath(errorMessage)))
            {
                Log.Info("Database files exist, but are not properly installed");
                Log.Info("Rename the old files and starte InitializeDatabase again");

                // Drops the file name and keeps the folder, e.g. "C:\Data\Draderel_Data.mdf" gives
                // "C:\Data".
                var segs = pfad.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).RemoveLast();

                var pfadStart = string.Join("\\", segs);
                // The stamp goes down to ten-thousandths of a second, so repeated renames in one
                // run get distinct names.
                string date = DateTime.Now.ToString("yyyyMMddHHmmssffff");

                Log.Info("Stop MSSQL");
                // The service name is built from the part of DBHost after the last backslash, so
                // "PC\SQLEXPRESS" gives "MSSQL$SQLEXPRESS". A host without a backslash gives
                // LastIndexOf of -1, so the whole host string is used.
                ServiceController sqlService = new ServiceController("MSSQL$" + Settings.DBHost.Substring(Settings.DBHost.LastIndexOf("\\") + 1));

                try
                {
                    if ((sqlService.Status.Equals(ServiceControllerStatus.Running)) | (sqlService.Status.Equals(ServiceControllerStatus.ContinuePending)))
                    {
                        try
                        {
                            sqlService.Stop();
                            // WaitForStatus without a timeout blocks this worker until the service
                            // reports Stopped.
                            sqlService.WaitForStatus(ServiceControllerStatus.Stopped);
                            Thread.Sleep(3000);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Could not stop database service: {0}", ex.Message);
                            Log.Error(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not get database service status: {0}", ex.Message);
                    Log.Error(ex);
                }

                // All four files are looked for in the one folder taken from the error message, so
                // licence files that lie elsewhere are not moved.
                Rename(System.IO.Path.Combine(pfadStart, "Draderel_Data.mdf"), System.IO.Path.Combine(pfadStart, string.Format("_old_Draderel_Data_{0}.mdf", date)));
                Rename(System.IO.Path.Combine(pfadStart, "Draderel_Log.ldf"), System.IO.Path.Combine(pfadStart, string.Format("_old_Draderel_Log_{0}.ldf", date)));
                Rename(System.IO.Path.Combine(pfadStart, "License_Data.mdf"), System.IO.Path.Combine(pfadStart, string.Format("_old_License_Data_{0}.mdf", date)));
                Rename(System.IO.Path.Combine(pfadStart, "License_Log.ldf"), System.IO.Path.Combine(pfadStart, string.Format("_old_License_Log_{0}.ldf", date)));

                Log.Info("Start MSSQL");

                try
                {
                    if ((sqlService.Status.Equals(ServiceControllerStatus.Stopped)) | (sqlService.Status.Equals(ServiceControllerStatus.StopPending)))
                    {
                        try
                        {
                            sqlService.Start();
                            sqlService.WaitForStatus(ServiceControllerStatus.Running);
                            Thread.Sleep(3000);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Could not start database service: {0}", ex.Message);
                            Log.Error(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Could not get database service status: {0}", ex.Message);
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Errors are logged and swallowed, so 100 is always reported and RunWorkerCompleted always
        /// runs.
        /// </summary>
        private void backgroundWorker2_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                FillDatabase(sender);
            }
            catch (Exception ex)
            {
                Log.Error("Failed on fill database: {0}", ex.Message);
                Log.Error(ex);
            }

            ((BackgroundWorker) sender).ReportProgress(100);
        }
        /// <summary>
        /// Copies the unicorn login and replaces its user and password with the values stored by
        /// startButton_Click, then creates that login through the master connection. Each attempt
        /// builds a new configurator, and the attempts are repeated through ExceptionUtils.Retry.
        /// </summary>
        private static void CreateUser()
        {
            ExceptionUtils.Retry(count =>
            {
                Log.Info("Creating user (attemp {0})", count);

                DatabaseLogin newMasterLogin = new DatabaseLogin(Settings.UnicornMasterLogin)
                { User = Settings.DBUsername, Password = Settings.DBUserPass };

                var configurator = new DatabaseConfigurator();
                configurator.Connect(Settings.MasterLogin);
                configurator.CreateUser(newMasterLogin);

                // Regex "." replaces each character except newlines with '*', so the log shows
                // only the password length, for example "*****" for five characters.
                Log.Info("Created user {0}/{1} ", newMasterLogin.User, Regex.Replace(newMasterLogin.Password, ".", "*"));
            }, RetryCount, WaitTime);
        }

        /// <summary>
        /// Handles each database in its own Retry block. It first tries to connect with the
        /// database's own login, and only if that fails does it connect to master and create the
        /// database. A failed creation renames leftover files and rethrows, so Retry makes another
        /// attempt with the old files moved aside.
        /// </summary>
        private static void InitializeDatabase(object sender)
        {
            Log.Info("Initialize database");
            ((BackgroundWorker) sender).ReportProgress(5);

            ExceptionUtils.Retry(count =>
            {
                Log.Info("Initialize unicorn database (attemp {0})", count);

                try
                {
                    Log.Info("Test if unicorn database exists");
                    var configurator = new DatabaseConfigurator();
                    configurator.Connect(Settings.UnicornMasterLogin);
                    ((BackgroundWorker) sender).ReportProgress(10);
                }
                catch (Exception ex)
                {
                    Log.Error("Could not connect to unicorn database: {0}", ex.Message);
                    Log.Error(ex);

                    Log.Info("Connecting to master database");
                    var mConfigurator = new DatabaseConfigurator();
                    mConfigurator.Connect(Settings.MasterLogin);
                    ((BackgroundWorker) sender).ReportProgress(10);

                    try
                    {
                        Log.Info("Creating unicorn database");
                        var dataPath = mConfigurator.GetDataPath();
                        var uLogin = Settings.UnicornMasterLogin;
                        ((BackgroundWorker) sender).ReportProgress(15);
                        // DataFileName takes the instance part after the last backslash, e.g.
                        // "PC\SQLEXPRESS" gives "SQLEXPRESS". File names are appended to dataPath
                        // without a separator, so GetDataPath must return a path that ends in one.
                        var db = new Database
                        {
                            DatabaseName = uLogin.Database,
                            DataFileName = uLogin.Instance.Substring(uLogin.Instance.LastIndexOf("\\") + 1),
                            DataPathName = dataPath + "Draderel_Data.mdf",
                            DataFileSize = "5120KB",
                            DataFileGrowth = "1024KB",

                            LogFileName = "Draderel_Log",
                            LogPathName = dataPath + "Draderel_Log.ldf",
                            LogFileSize = "5MB",
                            LogFileGrowth = "5MB"
                        };

                        mConfigurator.CreateDatabase(db);
                    }
                    catch (DatabaseException createException)
                    {
                        Log.Error("Could not create unicorn Database: {0}", createException.Message);
                        Log.Error(createException);

                        // The unicorn block catches only DatabaseException here; the licence block
                        // below catches any Exception.
                        RenameOldDbFiles(createException.Message);

                        throw;
                    }
                }
            }, RetryCount, WaitTime);

            ExceptionUtils.Retry(count =>
            {
                Log.Info("Initialize licence database (attemp {0})", count);

                try
                {
                    var configurator = new DatabaseConfigurator();
                    configurator.Connect(Settings.LicenceMasterLogin);
                    ((BackgroundWorker)sender).ReportProgress(20);
                }
                catch (Exception ex)
                {
                    Log.Error("Could not connect to licence database: {0}", ex.Message);
                    Log.Error(ex);

                    Log.Info("Connecting to master database");
                    var mConfigurator = new DatabaseConfigurator();
                    mConfigurator.Connect(Settings.MasterLogin);
                    ((BackgroundWorker)sender).ReportProgress(20);

                    try
                    {
                        Log.Info("Creating licence Database");
                        var dataPath = mConfigurator.GetDataPath();
                        var db = new Database
                        {
                            DatabaseName = Settings.LicenceMasterLogin.Database,
                            DataFileName = "LICENCE",
                            DataPathName = dataPath + "License_Data.mdf",
                            DataFileSize = "5120KB",
                            DataFileGrowth = "1024KB",

                            LogFileName = "U2License_Log",
                            LogPathName = dataPath + "License_Log.ldf",
                            LogFileSize = "5MB",
                            LogFileGrowth = "5MB"
                        };

                        mConfigurator.CreateDatabase(db);
                    }
                    catch (Exception createException)
                    {
                        Log.Info("Could not create licence Database: {0}", createException.Message);
                        Log.Error(createException);

                        RenameOldDbFiles(createException.Message);

                        throw;
                    }
                }
            }, RetryCount, WaitTime);

            // A fresh token is made on every run; FillDatabase writes it into the stored settings.
            Settings.Token = Guid.NewGuid().ToString();

            ((BackgroundWorker)sender).ReportProgress(25);
        }

        /// <summary>
        /// The unicorn and licence parts each have their own try, so a failure in one does not skip
        /// the other. Progress runs from 30 to 95.
        /// </summary>
        private static void FillDatabase(object sender)
        {
            try
            {
                Log.Info("Fill unicorn Database");

                DatabaseConnector unicorn = new DatabaseConnector();
                ExceptionUtils.Retry(count =>
                {
                    Log.Info("Connecting unicorn database (attemp {0})", count);
                    // Each attempt makes a new connector, so a failed Connect does not leave a
                    // half-connected one behind. The licence part below reuses one connector
                    // across its attempts.
                    unicorn = new DatabaseConnector();
                    unicorn.Connect(Settings.UnicornMasterLogin, false);
                }, RetryCount, WaitTime);

                ((BackgroundWorker) sender).ReportProgress(30);
                // The scripts run in this order, and Fill swallows errors, so a failed script does
                // not stop the later ones.
                Fill(unicorn, "unicorn", Resources.draderel);
                ((BackgroundWorker) sender).ReportProgress(40);
                Fill(unicorn, "namen", Resources.namen);
                ((BackgroundWorker) sender).ReportProgress(50);
                Fill(unicorn, "namen2", Resources.namen2);
                ((BackgroundWorker) sender).ReportProgress(60);
                Fill(unicorn, "namen3", Resources.namen3);
                ((BackgroundWorker) sender).ReportProgress(70);
                Fill(unicorn, "namen4", Resources.namen4);
                ((BackgroundWorker) sender).ReportProgress(80);
                Fill(unicorn, "namen5", Resources.namen5);
                ((BackgroundWorker) sender).ReportProgress(90);
                Fill(unicorn, "namen6", Resources.namen6);

                try
                {
                    // Loads the stored settings, copies in the installer language, and adds the
                    // token only if it has content. It then saves them under the name
                    // "ucDatabaseInitPage".
                    var settings = SettingsConnector.LoadSettings(unicorn);

                    settings.Language = Settings.Language;
                    if (TextUtils.HasContent(Settings.Token, false))
                    {
                        settings.Token = Settings.Token;
                    }
                    SettingsConnector.SaveSettings(unicorn, typeof (ucDatabaseInitPage).Name, settings, false);

                    Log.Info("Saved database token");
                }
                catch (Exception ex)
                {
                    Log.Error("Could not save database token to settings: {0}", ex.Message);
                    Log.Error(ex);
                }

            }
            catch (Exception ex)
            {
                Log.Error("Could not fill unicorn Database: {0}", ex.Message);
                Log.Error(ex);
            }

            try
            {
                Log.Info("Fill licence Database");

                DatabaseConnector unicorn = new DatabaseConnector();
                ExceptionUtils.Retry(count =>
                {
                    Log.Info("Connecting licence database (attemp {0})", count);
                    unicorn.Connect(Settings.LicenceMasterLogin, false);
                }, RetryCount, WaitTime);
                ((BackgroundWorker)sender).ReportProgress(95);
                Fill(unicorn, "licence", Resources.licence);
            }
            catch (Exception ex)
            {
                Log.Error("Could not fill licence Database: {0}", ex.Message);
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Sends the whole script in one Execute call. Errors are logged and not rethrown, so
        /// callers cannot tell whether the script succeeded.
        /// </summary>
        private static void Fill(DatabaseConnector connector, string name, string sql)
        {
            Log.Info("Start creating {0} table", name);

            try
            {
                connector.Execute(sql);
            }
            catch (Exception ex)
            {
                Log.Error("Could not execute sql statement: {0}", ex.Message);
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Return keeps the user icon only if the field is not empty and the name passed the
        /// checks in txtUser_TextChanged.
        /// </summary>
        private void txtUser_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                picIsUser.Visible = picIsUser.Visible && txtUser.Text.Trim().Length > 0;

                if (picIsUser.Visible && picIsPass.Visible)
                {
                    startButton.Enabled = true;
                    // Calls the click handler directly, which repeats the strength and
                    // reserved-word checks before any work starts.
                    startButton_Click(sender, e);
                }
                else
                {
                    startButton.Enabled = false;
                }
            }
        }

        private void txtPass_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // On Return, only a non-empty password is required for the icon; strength is
                // enforced afterwards in startButton_Click.
                picIsPass.Visible = txtPass.Text.Trim().Length > 0;

                if (picIsUser.Visible && picIsPass.Visible)
                {
                    startButton.Enabled = true;
                    startButton_Click(sender, e);
                }
                else
                {
                    startButton.Enabled = false;
                }
            }
            else
            {
                // KeyDown fires before the key changes the text, so this check sees the password
                // as it was before the keystroke. txtPass_TextChanged then checks it again with
                // the new text.
                if (checkPassword(txtUser.Text, txtPass.Text))
                {
                    picIsPass.Visible = true;
                    picMissPass.Visible = false;
                }
                else
                {
                    picIsPass.Visible = false;
                    picMissPass.Visible = true;
                }
            }
        }
	}
}
