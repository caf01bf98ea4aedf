using System;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Cancellation of an order with its reason.
	/// </summary>
	[Serializable]
	public class Storno
	{
		public Storno(Bestellung bestellung, StornoReason reason)
		{
			Bestellung = bestellung;
			Reason = reason;
		}

		public Bestellung Bestellung { get; private set; }
		public StornoReason Reason { get; private set; }
		public string ReasonAsString { get { return Reason.ToString(); } }
		public string Bemerkung { get; set; }
	}
}
