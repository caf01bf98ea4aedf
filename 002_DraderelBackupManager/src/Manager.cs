/*
 * Backs up, restores and rolls back an installation. It also starts each of these jobs as a
 * separate process. Main reads a mode, a backup location and an installation path from the command
 * line, stops the services, kills running program processes and runs the chosen job, then restarts
 * the services and the user interface. A backup zip holds the two database backups, the program
 * files and a JSON export of the instance registry values. Restore and Rollup unpack such zips
 * into an installation folder; Rollup also records the new version in the settings database and
 * the registry. Each long operation keeps a step text so that a caught exception can be logged
 * with the step that failed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Mindscape.Raygun4Net.Messages;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Utils;

namespace Draderel.BackupManager {
  public class Manager {
    public static void Main(string[] args) {
      // The handler is registered before anything else, so a crash at any later point is still
      // reported.
      AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
      
      Log.Info("  ");
      Log.Info("  =============================================");
      Log.Info("   STARTING UNICORN 2 BACKUP / ROLLUP - MANAGER ");
      Log.Info("  =============================================");
      Log.Info("  ");
      Log.Info("  by telmevik software");
      Log.Info("  Copyright 2012 - " + DateTime.Now.Year);
      Log.Info("  ");

      Log.Identity("BackupManager");
      
      Verbose(string.Format("Call with: \n{0}", args.Implode("\n")));

      // Arguments are mode, backup location and installation path; with no arguments it backs up
      // the environment path into the backup folder.
      string doWhat = args.Length > 0 ? args[0] : "backup";
      // In restore and rollup mode this argument is a zip file; in backup mode it is the folder
      // the new zip is written to.
      string backup = args.Length > 1 ? args[1] : UnicornEnvironment.BackupFolder;

      string path = args.Length > 2 ? args[2] : UnicornEnvironment.EnvironmentPath;

      if (path.HasContent() && Directory.Exists(path)) {
        try {
          Verbose(string.Format("Starting {0} in 5 seconds...", doWhat));
          // The pause comes before the services are stopped, so the process that started this one
          // has time to react first.
          Thread.Sleep(5000);

          Verbose("Stopping services...");
          StopServices(true);

          // Mode matching is a substring test, so one argument can name several modes. Restore is
          // not exclusive: if the argument also says rollup, a rollup still runs after the restore.
          if (doWhat.Contains(false, "restore")) {
            ProcessUtils.KillProcesses("Core");
            ProcessUtils.KillProcesses("Draderel");
            ProcessUtils.KillProcesses("Updater");
            ProcessUtils.KillProcesses("UpdateService");
            ProcessUtils.KillProcesses("Logistican");
            ProcessUtils.KillProcesses("LogViewer");

            ProcessUtils.KillProcesses("HeidiSQL");
            ProcessUtils.KillProcesses("heidisql");

            ProcessUtils.KillProcesses("prnthlpr");
            ProcessUtils.KillProcesses("SumatraPDF");

            ProcessUtils.KillProcesses("OrderService");
            ProcessUtils.KillProcesses("StockService");
            ProcessUtils.KillProcesses("DeletionService");
            ProcessUtils.KillProcesses("WawiService");
            ProcessUtils.KillProcesses("RessourcesService");

            // The kill list includes BackupManager itself, so the current process id is passed
            // along and only other running copies are ended.
            Process current = Process.GetCurrentProcess();
            if (current != null && current.Id > 0) {
              ProcessUtils.KillProcesses("BackupManager", new List<int> { current.Id });
            }

            ExecuteRestore(backup, path);
          }

          // Rollup and backup are mutually exclusive; any argument without "rollup" or "restore"
          // falls through to a backup.
          if (doWhat.Contains(false, "rollup")) {
            ProcessUtils.KillProcesses("Core");
            ProcessUtils.KillProcesses("Draderel");
            ProcessUtils.KillProcesses("Updater");
            ProcessUtils.KillProcesses("UpdateService");
            ProcessUtils.KillProcesses("Logistican");
            ProcessUtils.KillProcesses("LogViewer");

            ProcessUtils.KillProcesses("HeidiSQL");
            ProcessUtils.KillProcesses("heidisql");

            ProcessUtils.KillProcesses("prnthlpr");
            ProcessUtils.KillProcesses("SumatraPDF");

            ProcessUtils.KillProcesses("OrderService");
            ProcessUtils.KillProcesses("StockService");
            ProcessUtils.KillProcesses("DeletionService");
            ProcessUtils.KillProcesses("WawiService");
            ProcessUtils.KillProcesses("RessourcesService");

            Process current = Process.GetCurrentProcess();
            if (current != null && current.Id > 0) {
              ProcessUtils.KillProcesses("BackupManager", new List<int> { current.Id });
            }

            ExecuteRollup(backup, path);
          } else if (!doWhat.Contains(false, "restore")) {
            ExecuteBackup(backup, path);
          }
            
          // Services are restarted only when the chosen job returns normally. An exception jumps
          // to the catch, which logs the mode and the error and skips the restart.
          Verbose("Starting services...");

          StartServices(true);
        } catch (Exception ex) {
          Log.Error("Error on {0}", doWhat);
          Log.Error(ex);
        }
      } else {
        Verbose(string.Format("\"{0}\" is no a valid path", path));
      }
      // The user interface is launched in every case, even after an invalid path or a failed job.
      // If the environment launcher throws, the program falls back to starting the executable
      // inside the installation path.
      Console.WriteLine();
      Verbose("Starting  UserInterface...");
      Thread.Sleep(3000);
      try {
        UnicornEnvironment.RunApp("Draderel.exe");
      } catch {
        try {
          Process.Start(Path.Combine(path, "Draderel.exe"));
        } catch {
          Verbose("Could not start UserInterface, please start unicorn 2 configuration app");
        }
      }
    }

    /// <summary>
    /// Reporting the crash is attempted even when the licence lookup fails. That lookup is wrapped
    /// in an empty catch, and the send goes through ExceptionUtils.DoCatched.
    /// </summary>
    static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
      try {
        DatabaseConnector.DoWith(licence => {
            // User details are attached only for a licence with a non-empty e-mail. Otherwise the
            // report is sent without setting UserInfo.
            if ((Lic.GetEMail(licence)).HasContent())
            {
              Raygun.Client.UserInfo = new RaygunIdentifierMessage(Lic.GetEMail(licence))
              {
                IsAnonymous = false,
                FullName = string.Format("{0} ({1}), KdNr: {2}", Lic.GetFirma(licence), Lic.GetInhaber(licence), Lic.GetKdNr(licence)),
                Identifier = Lic.GetLicence(licence),
                Email = Lic.GetEMail(licence),
              };
            }
          }, new LicenceLogin());
        
      } catch {}

      ExceptionUtils.DoCatched(() => Raygun.Client.Send(e.ExceptionObject as Exception));
    }

    /// <summary>
    /// Writes each message to the log and to the console, so someone running the tool by hand sees
    /// the same progress text that is logged.
    /// </summary>
    private static void Verbose(string text) { Log.Verbose(text); Console.WriteLine(text); }

    /// <summary>
    /// Resolves both paths to full form first, so relative parts such as ".." cannot escape the
    /// base. Example: base "C:\app" becomes "C:\app\", and the target "C:\app\..\x" becomes "C:\x",
    /// which fails the test. The appended separator keeps "C:\app2\f" from counting as inside
    /// "C:\app". An empty base stands for the current directory, and the comparison ignores case.
    /// </summary>
    private static bool IsWithinFolder(string baseDir, string target) {
      string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
      if (!root.EndsWith(Path.DirectorySeparatorChar.ToString())) {
        root += Path.DirectorySeparatorChar;
      }
      return Path.GetFullPath(target).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    private static void ExecuteBackup(string backup, string path) {
      //Bakcup
      Backup(backup, path);
    }

    /// <summary>
    /// A restore runs only if the file exists and CheckFile found the registry export and both
    /// database backups in it. Otherwise only a console message is written.
    /// </summary>
    private static void ExecuteRestore(string backup, string path) {
      if (backup.HasContent() && File.Exists(backup))
      {
        if (CheckFile(backup))
        {
          Console.WriteLine("Restoring...");
          Restore(backup, path);
          // The pause after restoring gives the console message time to be read before services
          // restart.
          Thread.Sleep(4000);
          Console.WriteLine("Restore complete!");
        }
        else
        {
          Console.WriteLine("Backup file incomplete!");
        }
      }
      else
      {
        Console.WriteLine("No backup called \"{0}\"", backup);
      }
    }

    /// <summary>
    /// Unlike a restore, a rollup zip is not checked with CheckFile; only its existence is
    /// required.
    /// </summary>
    private static void ExecuteRollup(string backup, string path) {
      if (backup.HasContent() && File.Exists(backup))
      {
        Console.WriteLine("Rollup...");
        Rollup(backup, path);
        Thread.Sleep(4000);
        Console.WriteLine("Rollup complete!");
      }
      else
      {
        Console.WriteLine("No rollup called \"{0}\"", backup);
      }
    }

    /// <summary>
    /// The core service is started only for a local run; the update service is started in both
    /// cases. A failure to start either one is ignored.
    /// </summary>
    private static void StartServices(bool local) {
      if (local) {
        Log.Info("Starting core service");

        try {
          CoreServiceProxy.Start(UnicornInstance.InstanceName);
        } catch {}
      }

      Log.Info("Starting update service");

      try {
        UpdateServiceProxy.Start(UnicornInstance.InstanceName);
      } catch {}
    }

    private static bool IsLocal(ApplicationSettings settings) {
      return (settings.Token ?? "noAppToken").Equals(RegistryAccess.Get()["Token"] ?? "noRegToken");
    }

    /// <summary>
    /// Mirrors StartServices. Failures are routed through ExceptionUtils.DoCatched, so a service
    /// that is already stopped does not end the run.
    /// </summary>
    private static void StopServices(bool local) {
      if (local) {
        Log.Info("Stopping core service");
        ExceptionUtils.DoCatched(() => CoreServiceProxy.Stop(UnicornInstance.InstanceName));
      }

      Log.Info("Stopping update service");
      ExceptionUtils.DoCatched(() => UpdateServiceProxy.Stop(UnicornInstance.InstanceName));
    }

    /// <summary>
    /// Lists the remote backup files with explicitly given FTP credentials; the overload below
    /// reads the same values from the stored settings.
    /// </summary>
    public static List<string> GetList(string server, string user, string pass, long port, bool usePassiv) {
      return Ftp.List(server, user, pass, port, usePassiv);
    }

    public static List<string> GetList(DatabaseConnector unicorn) {
      ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);

      return Ftp.List(settings.FtpBackupUrl, settings.FtpBackupUser, settings.FtpBackupPass, settings.FtpBackupPort, settings.FtpBackupUsePassiv);
    }

    /// <summary>
    /// The target folder is chosen in this order: the argument, then the configured AutoBackupPath,
    /// then the default backup folder. Any location setting other than Local sends the backup to
    /// FTP instead.
    /// </summary>
    public static void Backup(DatabaseConnector unicorn, string path = null) {
      ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);

      if (settings.AutoBackupLocation == ApplicationSettings.AutoBackupLocations.Local)
      {
        path = path ?? settings.AutoBackupPath;
        if (path != null) {
          Backup(path);
        } else {
          Log.Error("No backup path set, using default backup folder");
          Backup();
        }
      }
      else
      {
        UploadBackup(unicorn);
      }
    }

    public static void UploadBackup(DatabaseConnector unicorn) {
      ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);

      // The zip is always built in the default backup folder before it is uploaded, so a local
      // copy remains.
      string path = Backup();
      if (path == null) {
        Log.Error("Backup failed, nothing uploaded");
        return;
      }

      List<string> backups = Ftp.List(settings.FtpBackupUrl, settings.FtpBackupUser, settings.FtpBackupPass, settings.FtpBackupPort, settings.FtpBackupUsePassiv);
      // At most one old backup is deleted per run, and only after sorting the names. Example: with
      // 25 files listed, one is deleted, and the upload brings the remote count back to 25.
      if (backups.Count > 24)
      {
        backups.Sort();
        Ftp.Delete(settings.FtpBackupUrl, settings.FtpBackupUser, settings.FtpBackupPass, settings.FtpBackupPort, settings.FtpBackupUsePassiv, backups.First());
      }

      Ftp.Upload(settings.FtpBackupUrl, settings.FtpBackupUser, settings.FtpBackupPass, settings.FtpBackupPort, settings.FtpBackupUsePassiv, path);

      Log.Info("Backup finished");
    }

    /// <summary>
    /// Uses the default backup folder and the environment installation path.
    /// </summary>
    public static string Backup() { return Backup(UnicornEnvironment.BackupFolder); }

    public static string Backup(string zipFolder) { return Backup(zipFolder, UnicornEnvironment.EnvironmentPath); }

    /// <summary>
    /// Returns the zip path, or null when a step failed; the failure details appear only in the
    /// log.
    /// </summary>
    public static string Backup(string zipFolder, string path) {
      // The zip folder is created if it is missing. The zip name is built from the current time,
      // so each call writes a new file.
      Log.Info("Starting backup of {0} to {1}", path, zipFolder);
      string step = "connect to database";

      if (!Directory.Exists(zipFolder)) {
        Directory.CreateDirectory(zipFolder);
      }
      string zipFile = Path.Combine(zipFolder, "Backup-" + DateTime.Now.ToString("yy-MM-dd H.mm.ss") + ".zip");

      try {
        DatabaseConfigurator database = new DatabaseConfigurator();
        // Both database dumps are made and the connection is closed before the zip is opened. The
        // database backup file names stored here are the ones CheckFile and Restore later look
        // for.
        database.Connect(new RegistryMasterLogin());

        step = "backup unicorn database";
        string dbFile = database.Backup(new UnicornLogin());
        step = "backup licence database";
        string dbFileLicence = database.Backup(new LicenceLogin());
        database.Disconnect();

        step = "create zip file";
        ZipOutputStream zip = Zip.Create(zipFile);
        step = "add unicorn database backup file to zip file";
        Zip.AddFile(zip, dbFile);
        step = "add licence database backup file to zip file";
        Zip.AddFile(zip, dbFileLicence);

        step = "add program files to zip file";
        // Every file below the installation path is visited recursively. The step text is updated
        // for each file, so an error log names the exact file that failed.
        foreach (var file in Directory.EnumerateFiles(path, "*.*", SearchOption.AllDirectories)) {
          step = string.Format("add {0} to zip file", file);
          string fileNameNoExt = Path.GetFileNameWithoutExtension(file);
          string fileExt = Path.GetExtension(file);

          // Database server files, anything with "sql" in the extension, paths containing
          // "temp" or "rollup", and the files in the backup folder are left out. The name tests
          // are substrings of the full path, so a folder name alone can exclude a whole tree.
          if (!fileNameNoExt.Contains(false, "dbserver")
            && !fileExt.Contains(false, "sql")
            && !file.Contains(false, "temp")
            && !file.Contains(false, "rollup")
            && !IsWithinFolder(zipFolder, file)) {
            Zip.AddFile(zip, file, path);
          }
        }

        // Registry values are serialized to JSON in memory, and the stream is rewound so the zip
        // reads it from the start. The entry name contains "registry", which is how CheckFile and
        // Restore recognise it.
        step = "backup registry";
        RegistryAccess registry = RegistryAccess.Get(UnicornInstance.InstanceName, false);
        MemoryStream registryStream = new MemoryStream();
        new DataContractJsonSerializer(typeof(Dictionary<string, string>)).WriteObject(registryStream, registry.Export());
        registryStream.Position = 0;

        step = "add registry backup file to zip file";
        Zip.AddStream(zip, registryStream, "registry.json");

        step = "close zip file";
        Zip.Close(zip);
      } catch(Exception e) {
        Log.Error("Could not {0}", step);
        Log.Error(e);
        return null;
      }

      return zipFile;
    }

    /// <summary>
    /// The zip is downloaded into the folder of the running assembly and restored into that same
    /// folder.
    /// </summary>
    public static void RestoreDownload(DatabaseConnector unicorn, string name) {
      ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);

      string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

      Restore(Ftp.DownloadToLocalPath(
        settings.FtpBackupUrl,
        settings.FtpBackupUser,
        settings.FtpBackupPass,
        settings.FtpBackupPort,
        settings.FtpBackupUsePassiv,
        name,
        dir), dir);
    }

    /// <summary>
    /// Unlike the command-line restore path, this kill list omits Draderel and BackupManager. The
    /// restore then runs as a separate BackupManager process started from the local temp location,
    /// so it can replace files in the installation folder while they are not in use.
    /// </summary>
    public static void StartRestoreProcess(string zipFile) {
      ProcessUtils.KillProcesses("Core");
      ProcessUtils.KillProcesses("Updater");
      ProcessUtils.KillProcesses("UpdateService");
      ProcessUtils.KillProcesses("Logistican");
      ProcessUtils.KillProcesses("LogViewer");

      ProcessUtils.KillProcesses("HeidiSQL");
      ProcessUtils.KillProcesses("heidisql");

      ProcessUtils.KillProcesses("prnthlpr");
      ProcessUtils.KillProcesses("SumatraPDF");

      ProcessUtils.KillProcesses("OrderService");
      ProcessUtils.KillProcesses("StockService");
      ProcessUtils.KillProcesses("DeletionService");
      ProcessUtils.KillProcesses("WawiService");
      ProcessUtils.KillProcesses("RessourcesService");
      
      // The two arguments give Main the mode and the backup file. Main's path then defaults to the
      // environment installation path.
      UnicornEnvironment.RunLocalTemp(false, "BackupManager.exe", new ProcessStartInfo() { Arguments = string.Format("restore \"{0}\"", zipFile) });
    }

    /// <summary>
    /// Uses the same kill list as StartRestoreProcess, then relaunches BackupManager from the temp
    /// location with the rollup mode and the zip as arguments.
    /// </summary>
    public static void StartRollupProcess(string zipFile) {
      ProcessUtils.KillProcesses("Core");
      ProcessUtils.KillProcesses("Updater");
      ProcessUtils.KillProcesses("UpdateService");
      ProcessUtils.KillProcesses("Logistican");
      ProcessUtils.KillProcesses("LogViewer");

      ProcessUtils.KillProcesses("HeidiSQL");
      ProcessUtils.KillProcesses("heidisql");

      ProcessUtils.KillProcesses("prnthlpr");
      ProcessUtils.KillProcesses("SumatraPDF");

      ProcessUtils.KillProcesses("OrderService");
      ProcessUtils.KillProcesses("StockService");
      ProcessUtils.KillProcesses("DeletionService");
      ProcessUtils.KillProcesses("WawiService");
      ProcessUtils.KillProcesses("RessourcesService");

      UnicornEnvironment.RunLocalTemp(false, "BackupManager.exe", new ProcessStartInfo() { Arguments = string.Format("rollup \"{0}\"", zipFile) });
    }

    /// <summary>
    /// The installation folder is taken to be the folder of the running assembly.
    /// </summary>
    public static void Restore(string zipFile) {
      string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      Restore(zipFile, dir);
    }

    /// <summary>
    /// Only checks entry names against the backup file names that the database configuration
    /// reports; nothing is extracted or restored. Entries are tested for "registry" first, so a
    /// name matching both counts as the registry export. The result is true only if all three kinds
    /// are found. Any exception is logged with its step and gives false.
    /// </summary>
    public static bool CheckFile(string zipFile) {
      Log.Info("Testing restore of {0}", zipFile);
      string step = "open zip file";
      try {
        ZipInputStream zip = Zip.Open(zipFile);


        step = "connect to database";
        DatabaseConfigurator database = new DatabaseConfigurator();
        database.Connect(new RegistryMasterLogin());
        string dbFileName = database.GetBackupFileName(new UnicornLogin(), false);
        string dbFileNameLicence = database.GetBackupFileName(new LicenceLogin(), false);
          
        ZipEntry zipEntry;
        bool registryExists = false;
        bool dbExists = false;
        bool dbLicenceExists = false;
        step = "iterate over entries";
        while ((zipEntry = zip.GetNextEntry()) != null)
        {
          step = string.Format("extract {0}", zipEntry.Name);
          if (zipEntry.Name.Contains(false, "registry"))
          {
            step = "deserialize registry file";
            new DataContractJsonSerializer(typeof(Dictionary<string, string>));
            registryExists = true;
          }
          else if (zipEntry.Name.Contains(false, dbFileName))
          {
            step = "restore unicorn database";
            dbExists = true;
          }
          else if (zipEntry.Name.Contains(false, dbFileNameLicence))
          {
            step = "restore licence database";
            dbLicenceExists = true;
          }
        }

        if (!registryExists) { Log.Warning("Registry file missing"); }
        if (!dbExists) { Log.Warning("Unicorn db backup missing"); }
        if (!dbLicenceExists) { Log.Warning("Licence db backup missing"); }

        step = "disconnect from database";
        database.Disconnect();
        return registryExists && dbExists && dbLicenceExists;
      } catch (Exception e) {
        Log.Error("Could not {0}", step);
        Log.Error(e);
      }
      return false;
    }

    /// <summary>
    /// Nothing is extracted when the database connection fails, not even the program files. An
    /// exception stops the loop, and entries already extracted stay in place.
    /// </summary>
    public static void Restore(string zipFile, string path) {
      Log.Info("Starting restore of {0}", zipFile);
      string step = "open zip file";
      try {
        ZipInputStream zip = Zip.Open(zipFile);


        step = "connect to database";
        DatabaseConfigurator database = new DatabaseConfigurator();
        database.Connect(new RegistryMasterLogin());

        if (!database.Connected)
        {
          Log.Warning("Could not connect to database");
          return;
        }

        string dbFileName = database.GetBackupFileName(new UnicornLogin(), false);
        string dbFileNameLicence = database.GetBackupFileName(new LicenceLogin(), false);

        ZipEntry zipEntry;
        step = "iterate over entries";
        // Each entry is classified by its name, in the same order as in CheckFile, and its content
        // is read from the zip stream before the next entry is fetched.
        while ((zipEntry = zip.GetNextEntry()) != null)
        {
          step = string.Format("extract {0}", zipEntry.Name);
          if (zipEntry.Name.Contains(false, "registry"))
          {
            step = "deserialize registry file";
            var ser = new DataContractJsonSerializer(typeof(Dictionary<string, string>));

            // The registry values go to the instance derived from the target path, which need not
            // be the one the backup came from. If deserialization yields null, an empty dictionary
            // is imported.
            RegistryAccess.Get(UnicornInstance.InstanceNameFromPath(path), true).Import((ser.ReadObject(zip) as Dictionary<string, string>) ?? new Dictionary<string, string>());
          } 
          else if (zipEntry.Name.Contains(false, dbFileName))
          {
            step = "restore unicorn database";
            // The dump is written to the file path the database server reads from, and only then
            // is the database restored from it.
            Zip.ExtractFile(zip, database.GetBackupFilePath(new UnicornLogin()));
            database.Restore(new UnicornLogin());
          }
          else if (zipEntry.Name.Contains(false, dbFileNameLicence))
          {
            step = "restore licence database";
            Zip.ExtractFile(zip, database.GetBackupFilePath(new LicenceLogin()));
            database.Restore(new LicenceLogin());
          }
          else
          {
            // Plain file entries are placed relative to the target path. Entries resolving outside
            // it are skipped. Example: "..\evil.dll" is skipped.
            string target = Path.Combine(path, zipEntry.Name);
            if (!IsWithinFolder(path, target))
            {
              Log.Warning(string.Format("skip {0}, it lies outside of {1}", zipEntry.Name, path));
              continue;
            }
            Log.Info(string.Format("extract {0} to {1}", zipEntry.Name, target));
            Zip.ExtractFile(zip, target);
          }
        }

        step = "disconnect from database";
        database.Disconnect();
      } catch (Exception e) {
        Log.Error("Could not {0}", step);
        Log.Error(e);
      }
    }

    /// <summary>
    /// The version comes from the zip file name. Example: "2.4.1.ZIP" is lowered and stripped to
    /// "2.4.1", giving Version 2.4.1. A name that does not parse throws before any entry is
    /// touched.
    /// </summary>
    public static void Rollup(string zipFile, string path)
    {
      Version version = new Version(Path.GetFileName(zipFile).ToLower().Replace(".zip", string.Empty));

      // The version currently stored in the settings replaces this starting value, so it is the
      // version left behind that gets added to UpdatesToSkip. If no settings are loaded, the
      // rollup version itself is used.
      Version versionToSkip = version;
      DatabaseConnector.DoWith(unicorn =>
      {
        ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
        versionToSkip = settings.Version;

      }, new Draderel.Common.Database.Unicorn.UnicornLogin());


      Log.Info("Starting rollup to unicorn 2 version: {0}", version);
      Log.Info("Version to skip in future: {0}", versionToSkip);

      string step = "open zip file";
      try
      {
        ZipInputStream zip = Zip.Open(zipFile);

        step = "iterate over entries";
        ZipEntry zipEntry;
        while ((zipEntry = zip.GetNextEntry()) != null)
        {
          // Each entry has its own try, so one file that fails to extract is logged as a warning
          // and the rest are still extracted. Database dumps and the registry export get no
          // special handling here; they are written out as ordinary files.
          try
          {
            string target = Path.Combine(path, zipEntry.Name);
            if (!IsWithinFolder(path, target))
            {
              Log.Warning(string.Format("skip {0}, it lies outside of {1}", zipEntry.Name, path));
              continue;
            }

            Log.Info(string.Format("extract {0} to {1}", zipEntry.Name, target));
            Zip.ExtractFile(zip, target);
          } catch(Exception ex) { Log.Warning(ex); }
        }

        step = "set version to database";

        DatabaseConnector.DoWith(unicorn =>
        {
          ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
          // The existing skip list is copied without duplicates, and the replaced version is
          // appended only if it is not yet present. Example: [2.3, 2.3] plus 2.5 becomes [2.3,
          // 2.5].
          List<Version> toSkip = new List<Version>();
          if (settings.UpdatesToSkip != null)
            foreach (Version skip in settings.UpdatesToSkip)
              try { if (!toSkip.Contains(skip)) toSkip.Add(skip); }
              catch {}

          try{ if (!toSkip.Contains(versionToSkip)) toSkip.Add(versionToSkip); } catch{}
          settings.UpdatesToSkip = toSkip;

          // The settings version is set to the rolled-back version and saved under the
          // "BackupManager.Rollup" source text.
          settings.Version = version;
          SettingsConnector.SaveSettings(unicorn, "BackupManager.Rollup", settings);
        },  new Draderel.Common.Database.Unicorn.UnicornLogin());

        step = "set version to registry";

        // The version is written to both the Windows uninstall entry for this instance and the
        // instance's own registry key. The uninstall key is named after the instance derived from
        // the target path.
        RegistryAccess unicornUninstallRegistry = RegistryAccess.Get(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\telmevik software - unicorn 2 (" + UnicornInstance.InstanceNameFromPath(path) + ")", true, true);
        unicornUninstallRegistry["ApplicationVersion"] = version.ToString();
        unicornUninstallRegistry["DisplayVersion"] = version.ToString();

        RegistryAccess appInfo = RegistryAccess.Get(UnicornInstance.InstanceNameFromPath(path), true);
        appInfo["ApplicationVersion"] = version.ToString();
      } catch(Exception e) {
        Log.Error("Could not {0}", step);
        Log.Error(e);
      }

    }
  }
}
