using System.Collections.Generic;

using Draderel.Common;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Request context sent by an adapter.
	/// </summary>
	public class Access
	{
		public Access()
		{
			// Created here with a private setter, so callers add entries but never replace the
			// dictionary.
			Variables = new Dictionary<string, Var>();
		}

		/// <summary>
		/// Der LicenceKey gibt an, auf welches unicorn zugegriffen wird.
		/// </summary>
		public string LicenceKey { get; set; }

		/// <summary>
		/// Hiermit kann der Adapter wichtige Parameter angeben.
		/// Zum Beispiel bei Jtl wird hier der Wawi1Ordner angegeben.
		/// </summary>
		public Dictionary<string, Var> Variables { get; private set; }
	}
}
