using System;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Customer of an order: the contact and address of Anschrift plus the customer numbers.
	/// </summary>
	[Serializable]
	public class Kunde : Anschrift
	{
		public long WawiId { get; set; }
		public string Kundennummer { get; set; }
		public string MarktplatzKundennummer { get; set; }
		public int Debitorennummer { get; set; }
		public string Benutzername { get; set; }
		public string Geburtstag { get; set; }
	}
}
