using System;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Datei fuer Load und Save nach Webserver
	/// </summary>
	public class Binary : MappingObject
	{
		/// <summary>
		/// File data moved to and from the web server.
		/// </summary>
		public byte[] BinaryBytes { get; set; }
		public string Version { get; set; }
		public string Key{get;set;}
	}
}
