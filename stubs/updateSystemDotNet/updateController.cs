// Stand-in for updateSystem.NET's updateController (not served by any registry): only the members Draderel.Updater's Program.cs uses.
// The check asks the update server at updateUrl; it reads no package list, so it completes with "no update", or with the error when the server cannot be reached.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using updateSystemDotNet.appEventArgs;
using updateSystemDotNet.Core.Types;

namespace updateSystemDotNet
{
	public class updateController
	{
		public string updateUrl { get; set; }
		public string projectId { get; set; }
		public string publicKey { get; set; }
		public string applicationLocation { get; set; }
		public bool autoCloseHostApplication { get; set; }
		public bool autoCloseUpdateInstaller { get; set; }
		public bool showDialogsInTaskbar { get; set; }
		public bool enableLogging { get; set; }
		public bool disableCancel { get; set; }
		public releaseFilter releaseFilter { get; } = new releaseFilter();
		public releaseInfo releaseInfo { get; } = new releaseInfo();
		public updateResult currentUpdateResult { get; private set; } = new updateResult();

		public event EventHandler<checkForUpdatesCompletedEventArgs> checkForUpdatesCompleted;
		public event EventHandler<updateFoundEventArgs> updateFound;
		public event EventHandler<downloadUpdatesProgressChangedEventArgs> downloadUpdatesProgressChanged;
		public event AsyncCompletedEventHandler downloadUpdatesCompleted;

		public void checkForUpdatesAsync()
		{
			new Thread(() =>
			{
				Exception error = null;
				try
				{
					var request = (HttpWebRequest)WebRequest.Create(updateUrl + "?projectId=" + Uri.EscapeDataString(projectId ?? string.Empty) + "&version=" + Uri.EscapeDataString(releaseInfo.Version ?? string.Empty));
					request.Timeout = 30000;
					using (request.GetResponse()) { }
				}
				catch (Exception exception) { error = exception; }
				currentUpdateResult = new updateResult();
				log("check for updates at " + updateUrl + ": " + (error == null ? "no update" : error.Message));
				checkForUpdatesCompleted?.Invoke(this, new checkForUpdatesCompletedEventArgs(false, error));
			}) { IsBackground = true, Name = "updateController.checkForUpdates" }.Start();
		}

		public void downloadUpdates()
		{
			var error = new InvalidOperationException("No update packages to download.");
			log("download: " + error.Message);
			downloadUpdatesCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, false, null));
		}

		public void applyUpdate()
		{
			throw new InvalidOperationException("No downloaded update to apply.");
		}

		private void log(string text)
		{
			if (!enableLogging) { return; }
			try
			{
				var directory = Path.Combine(Path.GetTempPath(), "updateSystem.Net.Logs");
				Directory.CreateDirectory(directory);
				File.AppendAllText(Path.Combine(directory, "updateController.log"), DateTime.Now.ToString("s") + " " + text + Environment.NewLine);
			}
			catch (IOException) { }
		}
	}

	public class releaseFilter
	{
		public bool checkForFinal { get; set; }
		public bool checkForBeta { get; set; }
		public bool checkForAlpha { get; set; }
	}
}
