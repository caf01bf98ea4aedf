/*
 * Reports whether writing one order succeeded. Its WawiId is not stored separately but forwarded
 * to the wrapped Bestellung.
 */
using System;
using Draderel.Common.Logging;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Informationen zur geschriebenen Bestellung.
	/// </summary>
	[Serializable]
	public class BestellungsInfo : MappingObject
	{
		/// <summary>
		/// Reads and writes go straight to Bestellung.WawiId, so a null Bestellung makes either
		/// access throw.
		/// </summary>
		public override long WawiId
		{ 
			get { return Bestellung.WawiId; }
			set { Bestellung.WawiId = value; }
		}
		public Bestellung Bestellung { get; private set; }
		public bool Success { get; set; }

		public BestellungsInfo(Bestellung bestellung)
		{
			Bestellung = bestellung;
		}
	}
}
