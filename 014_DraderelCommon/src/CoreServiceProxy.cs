using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using System;
using System.Threading;
using Draderel.Utils;

namespace Draderel.Common
{
	/// <summary>
	/// Controls the Windows service per instance. The service name and display name carry the
	/// instance name as a suffix, so several instances can be installed side by side.
	/// </summary>
	public static class CoreServiceProxy
	{
		public const string ServiceName = "draderelcore";
		public const string DisplayName = "unicorn 2 core";
		public const string FileName = "Core.exe";

		/// <summary>
		/// Used until the first successful load from the settings.
		/// </summary>
		private static int threadCountIntern = 8;

		private static DateTime threadCountLastCheck = DateTime.MinValue;

		public static int MinThreadCount = 6;

		public static int MaxThreadCount = 50;

		private static int uploadThreadCountIntern = 3;

		private static DateTime uploadThreadCountLastCheck = DateTime.MinValue;

		public static int MinUploadThreadCount = 1;

		public static int MaxUploadThreadCount = 20;

		public static int ThreadCount
		{
			get
			{
				// Nur aller 5 Sek wirklich neu laden.
				if (CoreServiceProxy.threadCountLastCheck < DateTime.Now.AddSeconds(-5))
				{
					try
					{
                        DatabaseConnector.DoWithUnicorn(unicorn =>
                        {
                            var settings = SettingsConnector.LoadSettings(unicorn);
                            if (settings != null)
                            {
                                CoreServiceProxy.threadCountIntern = Convert.ToInt32(settings.ThreadCount);
                            }
                        });
					}
					catch
					{
					}
					CoreServiceProxy.threadCountLastCheck = DateTime.Now;
				}

				return CoreServiceProxy.threadCountIntern;
			}
		}

		public static int UploadThreadCount
		{
			get
			{
				// Nur aller 5 Sek wirklich neu laden.
				if (CoreServiceProxy.uploadThreadCountLastCheck < DateTime.Now.AddSeconds(-5))
				{
					try
					{
                        DatabaseConnector.DoWithUnicorn(unicorn =>
                        {
                            var settings = SettingsConnector.LoadSettings(unicorn);
                            if (settings != null)
                            {
                                CoreServiceProxy.uploadThreadCountIntern = Convert.ToInt32(settings.UploadThreadCount);
                            }
                        });
					}
					catch
					{
					}
					CoreServiceProxy.uploadThreadCountLastCheck = DateTime.Now;
				}

				return CoreServiceProxy.uploadThreadCountIntern;
			}
		}

		/// <summary>
		/// Prüft ob der Dienst installiert ist.
		/// </summary>
		/// <returns>WAHR wenn der Dienst installiert ist, ansonsten FALSCH</returns>
		public static bool IsInstalled()
		{
			return CoreServiceProxy.IsInstalled(UnicornInstance.InstanceName);
		}

		/// <summary>
		/// Prüft ob der Dienst installiert ist.
		/// </summary>
		/// <param name="instanceFolder">Instanz für den Dienst</param>
		/// <returns>WAHR wenn der Dienst installiert ist, ansonsten FALSCH</returns>
		public static bool IsInstalled(string instanceFolder)
		{
			return ServiceInstaller.ServiceIsInstalled(CoreServiceProxy.GetServiceName(instanceFolder));
		}

		/// <summary>
		/// Installiert den Dienst und startet ihn.
		/// </summary>
		public static void Install()
		{
			CoreServiceProxy.Install(
				System.IO.Path.Combine(UnicornEnvironment.LocalPath, FileName),
				UnicornInstance.InstanceName);
		}

		/// <summary>
		/// Installiert den Dienst und startet ihn.
		/// </summary>
		/// <param name="path">Dienst-Pfad</param>
		/// <param name="instanceFolder">die Instanz</param>
		public static void Install(string path, string instanceFolder)
		{
			ServiceInstaller.InstallAndStart(CoreServiceProxy.GetServiceName(instanceFolder), CoreServiceProxy.GetDisplayName(instanceFolder), path);
		}

		/// <summary>
		/// Gibt an ob der Dienst läuft.
		/// </summary>
		/// <returns>WAHR wenn er gestartet wurde, ansonsten FALSCH</returns>
		public static bool IsRunning()
		{
			return CoreServiceProxy.IsRunning(UnicornInstance.InstanceName);
		}

		/// <summary>
		/// Gibt an ob der Dienst läuft.
		/// </summary>
		/// <param name="instanceFolder">Instanz für den Dienst</param>
		/// <returns>WAHR wenn er gestartet wurde, ansonsten FALSCH</returns>
		public static bool IsRunning(string instanceFolder)
		{
			ServiceState status = CoreServiceProxy.GetStatus(instanceFolder);
			// Pending start and continue states also count as running.
			if (status == ServiceState.StartPending ||
				status == ServiceState.Running ||
				status == ServiceState.ContinuePending)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gibt den Status des Dienstes zurück
		/// </summary>
		/// <returns>Dienst-Status</returns>
		public static ServiceState GetStatus()
		{
			return CoreServiceProxy.GetStatus(UnicornInstance.InstanceName);
		}

		/// <summary>
		/// Gibt den Status des Dienstes zurück
		/// </summary>
		/// <param name="instanceFolder">die Instanz</param>
		/// <returns>Dienst-Status</returns>
		public static ServiceState GetStatus(string instanceFolder)
		{
			return ServiceInstaller.GetServiceStatus(CoreServiceProxy.GetServiceName(instanceFolder));
		}

		/// <summary>
		/// Startet den Dienst falls er nicht läuft.
		/// </summary>
		public static void Start()
		{
			CoreServiceProxy.Start(UnicornInstance.InstanceName);
		}

		/// <summary>
		/// Stoppt den Dienst falls er läuft.
		/// </summary>
		public static void Stop()
		{
			CoreServiceProxy.Stop(UnicornInstance.InstanceName);
		}

		/// <summary>
		/// Startet den Dienst falls er nicht läuft.
		/// </summary>
		/// <param name="instanceFolder">Instanz für den Dienst</param>
		public static void Start(string instanceFolder)
		{
			ServiceInstaller.StartService(CoreServiceProxy.GetServiceName(instanceFolder));
		}

		/// <summary>
		/// Stoppt den Dienst falls er läuft.
		/// </summary>
		/// <param name="instanceFolder">Instanz für den Dienst</param>
		public static void Stop(string instanceFolder)
		{
			ServiceInstaller.StopService(CoreServiceProxy.GetServiceName(instanceFolder));
		}

		/// <summary>
		/// Startet den Dienst erneut.
		/// </summary>
		/// <param name="instanceFolder">Instanz für den Dienst</param>
		public static void Restart(string instanceFolder)
		{
			CoreServiceProxy.Stop(instanceFolder);
			// Warten bis er beendet ist.
			Thread.Sleep(60000);
			CoreServiceProxy.Start(instanceFolder);
		}

		/// <summary>
		/// Deinstalliert den Dienst.
		/// </summary>
		/// <param name="instanceFolder">Instanz für den Dienst</param>
		public static void Deinstall(string instanceFolder)
		{
			ServiceInstaller.Uninstall(CoreServiceProxy.GetServiceName(instanceFolder));
		}

		private static string GetServiceName(string instanceFolder)
		{
			// For example, instance "A" gives "draderelcore A".
			return $"{ServiceName} {instanceFolder}";
		}

		private static string GetDisplayName(string instanceFolder)
		{
			return $"{DisplayName} {instanceFolder}";
		}
	}
}
