/*
 * Carries one order between the merchandise-management side and the shop side. It holds status
 * flags, payment, shipping and cost values, the customer, addresses, the ordered articles and the
 * vouchers. Derived properties combine the flags and remarks for display, and ToString(Enum) reads
 * any property by name through reflection.
 */
using System;
using System.Collections.Generic;

using Draderel.Common.Enums;
using Draderel.Utils;

namespace Draderel.Common.Interface
{
	[Serializable]
	public class Bestellung : MappingObject, IPropertyObject
	{
		public Status BestellStatus { get; set; }
		public string Rechnungsnummer { get; set; }
		public Waehrung Waehrung { get; set; }
		public Zahlungsart Zahlungsart { get; set; }
		public bool ZahlungsartIstLastschrift { get; set; }
		public bool ZahlungsartIstKreditkarte { get; set; }
		public ZahlungDaten ZahlungDaten { get; set; }
		public decimal Versandkosten { get; set; }
		public string VersandDienstleister { get; set; }
		public decimal Gesamtkosten { get; set; }
		public DateTime? Bestelldatum { get; set; }
		public DateTime? Lieferdatum { get; set; }
		public Kunde Kunde { get; set; }
		public Anschrift Lieferanschrift { get; set; }
		public Anschrift LieferanschriftOriginal { get; set; }
		public string LieferanschriftChanges { get; set; }
		public string MailReOriginal { get; set; }
		public string MailLiOriginal { get; set; }
		public List<Artikel> Artikel { get; set; }
		public string Kundenbemerkung { get; set; }
		public string Händlerbemerkung { get; set; }
		/// <summary>
		/// Joins the customer remark and the merchant remark with one space and trims the result.
		/// For example, "A" and "B" give "A B"; "A" with an empty merchant remark gives "A "
		/// trimmed to "A"; two empty remarks give "".
		/// </summary>
		public string Anmerkung
		{
			get
			{
				string anmerkung = string.Empty;

				if (Kundenbemerkung.HasContent())
				{
					anmerkung = anmerkung + Kundenbemerkung + " ";
				}

				if (Händlerbemerkung.HasContent())
				{
					anmerkung = anmerkung + Händlerbemerkung;
				}

				return anmerkung.Trim();
			}
		}
		public List<Gutschein> Gutscheine { get; set; }

		public decimal Value { get; set; }
		public bool Send { get; set; }
		public bool Paid { get; set; }
		public bool TeilPaid { get; set; }
		public decimal TeilPaidWert { get; set; }
		public bool Canceled { get; set; }
		public bool Finished { get; set; }
		public bool Statistic { get; set; }
		public Storno Storno { get; set; }
		public bool Bezahlt { get; set; }
		public string WawiAuftragsNummer { get; set; }
		public string ZahlungsTransactionId { get; set; }
		public bool IsDownload { get; set; }
		public bool IsExterneRechnung { get; set; }
		public Waehrung OriginalWaehrung { get; set; }
		public decimal OriginalGesamtkosten { get; set; }
		/// <summary>
		/// Die Bestellung verlangt, dass neuerden Weg in die Ware erhaelt. Dieser Wert dient dazu die Prioritaet anzugeben
		/// </summary>
		public int Priorität { get; set; }
		public Anschrift Rechnungsanschrift { get; set; }

		/// <summary>
		/// Zahlungsziel in Tagen
		/// </summary>
		public int ZahlungszielTage { get; set; }
		/// <summary>
		/// NULL wenn keine Zahlung eingegangen ist
		/// </summary>
		public DateTime? ZahlungsDatum { get; set; }
		/// <summary>
		/// NULL wenn nicht bekannt
		/// </summary>
		public int? MaxLiefertage { get; set; }

		public Bestellung()
		{
			Artikel = new List<Artikel>();
			Gutscheine = new List<Gutschein>();
		}

		/// <summary>
		/// The enum member's name must match a public property of Bestellung exactly. GetProperty
		/// returns null for an unknown name, and the following GetValue call then throws.
		/// </summary>
		public string ToString(Enum property)
		{
			return TextUtils.ToString<object>(typeof(Bestellung).GetProperty(property.ToString()).GetValue(this, null));
		}

		public override string ToString()
		{
			// Formats the order as "Bestellung(WawiId, ShopId, Rechnungsnummer)[…]", with the
			// articles combined by Implode using ", ".
			return string.Format("Bestellung({0}, {1}, {2})[{3}]", WawiId, ShopId, Rechnungsnummer, Artikel.Implode(", "));
		}

		/// <summary>
		/// The checks run in priority order. Canceled beats everything, and Finished comes next.
		/// Paid or Bezahlt together with Send also counts as finished. Payment alone gives Bezahlt,
		/// shipping alone gives Versandt, and anything else is Offen. For example, Paid=true with
		/// Send=false yields Bezahlt, and setting Send=true as well yields Abgeschlossen.
		/// </summary>
		public GuiStatus GuiBestellStatus
		{
			get
			{
				if (Canceled) return GuiStatus.Storniert;
				if (Finished) return GuiStatus.Abgeschlossen;
				if ((Paid || Bezahlt) && Send) return GuiStatus.Abgeschlossen;
				if (Paid || Bezahlt) return GuiStatus.Bezahlt;
				if (Send) return GuiStatus.Versandt;
				return GuiStatus.Offen;
			}
		}
	}
}
