using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Utils;

namespace Draderel.Common.Interface
{
	/// <summary>
	/// Delivery note of an order: the articles it holds and the parcels (VersandInfo) sent for it.
	/// </summary>
	public class LieferscheinVersandInfo : WawiObject
	{
		public LieferscheinVersandInfo()
		{
			VersandInfos = new List<VersandInfo>();
			Artikel = new List<Artikel>();
		}

		public List<VersandInfo> VersandInfos { get; private set; }
		public List<Artikel> Artikel { get; private set; }
		public string LieferscheinNr { get; set; }
		public string Hinweis { get; set; }
		public DateTime? Erstellt { get; set; }
		public DateTime? Gedruckt { get; set; }
		public DateTime? MailVersand { get; set; }
		public bool IstFulfillment { get; set; }
		public int LieferantenBestellung { get; set; }

		/// <summary>
		/// The first parcel of the delivery note that has a tracking number, else its first parcel,
		/// else an empty one.
		/// </summary>
		public VersandInfo GetSomeVersandInfo(LieferscheinVersandInfo info)
		{
			return info.VersandInfos.FirstOrDefault(versandInfo => versandInfo.TrackingNummer.HasContent())
				?? info.VersandInfos.FirstOrDefault()
				?? new VersandInfo { TrackingNummer = string.Empty };
		}
	}
}
