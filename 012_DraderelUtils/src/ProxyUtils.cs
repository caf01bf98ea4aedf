using System;
using System.Net;

namespace Draderel.Utils
{
	/// <summary>
	/// The proxy that the programs' web requests go through (set from the application settings).
	/// </summary>
	public static class ProxyUtils
	{
		public static IWebProxy DefaultProxy { get; set; }

		private static Uri Address => (DefaultProxy as WebProxy)?.Address;

		/// <summary>The proxy's host, or null when no proxy is set.</summary>
		public static string Host => Address?.Host;

		public static int Port => Address?.Port ?? 0;
	}
}
