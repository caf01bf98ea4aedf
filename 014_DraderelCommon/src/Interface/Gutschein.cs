using System;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Voucher or coupon redeemed in an order.
	/// </summary>
	[Serializable]
	public class Gutschein
	{
		public string Code { get; set; }
		public string GutscheinNummer { get; set; }
		public decimal Rabatt { get; set; }
		public string Bemerkung { get; set; }
	}
}
