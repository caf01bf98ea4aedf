// Stand-in for updateSystem.NET's types (not served by any registry): only the members Draderel.Updater's Program.cs uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using updateSystemDotNet.Core.Types;

namespace updateSystemDotNet.Core.Types
{
	public enum releaseTypes
	{
		Final,
		Beta,
		Alpha
	}

	public class releaseInfo
	{
		public string Version { get; set; }
		public releaseTypes Type { get; set; }
		public int Step { get; set; }
	}

	public class updatePackage
	{
		public releaseInfo releaseInfo { get; set; } = new releaseInfo();
		public string ReleaseDate { get; set; }
		public long packageSize { get; set; }
		public bool isServicePack { get; set; }
		public string Description { get; set; }
		public Dictionary<string, string> customFields { get; set; } = new Dictionary<string, string>();
	}

	public class changelogItem
	{
		public string germanChanges { get; set; }
	}

	public class updateResult
	{
		public List<updatePackage> newUpdatePackages { get; } = new List<updatePackage>();
		public Dictionary<updatePackage, changelogItem> Changelogs { get; } = new Dictionary<updatePackage, changelogItem>();
	}
}

namespace updateSystemDotNet.appEventArgs
{
	public class checkForUpdatesCompletedEventArgs : AsyncCompletedEventArgs
	{
		public checkForUpdatesCompletedEventArgs(bool result, Exception error) : base(error, false, null) { Result = result; }

		public bool Result { get; }
	}

	public class updateFoundEventArgs : EventArgs
	{
		public updateFoundEventArgs(updateResult result) { Result = result; }

		public updateResult Result { get; }
	}

	public class downloadUpdatesProgressChangedEventArgs : ProgressChangedEventArgs
	{
		public downloadUpdatesProgressChangedEventArgs(int progressPercentage) : base(progressPercentage, null) { }
	}
}

namespace updateSystemDotNet.appExceptions
{
	public class invalidSignatureException : Exception
	{
		public invalidSignatureException(string message) : base(message) { }
	}
}
