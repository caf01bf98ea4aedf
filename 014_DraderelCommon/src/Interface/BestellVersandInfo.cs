/*
 * Extends the written-order result with a Complete flag and a list of shipping results per
 * delivery note.
 */
using System.Collections.Generic;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Information zum geschriebenen Bestellversand
	/// </summary>
	public class BestellVersandInfo : BestellungsInfo
	{
		public bool Complete { get; set; }
		public List<LieferscheinVersandInfo> LieferscheinVersandInfos { get; private set; }

		/// <summary>
		/// The list starts empty and only its contents can change, because the setter is private.
		/// </summary>
		public BestellVersandInfo(Bestellung bestellung)
			: base(bestellung)
		{
			LieferscheinVersandInfos = new List<LieferscheinVersandInfo>();
		}
	}
}
