using System.Management;

namespace Draderel.Common
{
	public static class GUIUtils
	{
		/// <summary>
		/// True when at least one process named Draderel.exe is found through WMI; any WMI error
		/// yields false.
		/// </summary>
		public static bool IsGuiRunning()
		{
			ManagementObjectSearcher searcher = new ManagementObjectSearcher(string.Format("SELECT ProcessId FROM Win32_Process WHERE Name='{0}'", "Draderel.exe"));
			try
			{
				if (searcher.Get().Count > 0)
				{
					return true;
				}
			}
			catch
			{
			}
			return false;
		}
	}
}
