/*
 * Maps one delivery-note row to typed properties and turns it into a LieferscheinVersandInfo for
 * shipping. Each accessor reads or writes a base row slot by its Columns index, and
 * RegisterColumns names the database column behind each index. The date columns are nullable, the
 * fulfillment flag is decoded from an integer column, and the keys are read as Int32.
 */
using System;
using Draderel.Common.Interface;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TLieferschein : WawiTable
	{
		/// <summary>
		/// kLieferschein and KLieferschein both alias ID, so the row still has eleven columns with
		/// index 0 as the key.
		/// </summary>
		public enum Columns
		{
			ID,
			Bestellung,
			Benutzer,
			LieferscheinNr,
			Hinweis,
			MailVersand,
			Erstellt,
			Gedruckt,
			Fulfillment,
			LieferantenBestellung,
			SessionId,
			kLieferschein = ID,
			KLieferschein = ID
		}

		public TLieferschein() : base(typeof(Columns)) { }

		public override string TableName => "tLieferschein";

		public int Bestellung
		{
			get { return GetInt32((int)Columns.Bestellung); }
			set { this[(int)Columns.Bestellung] = value; }
		}

		public int Benutzer
		{
			get { return GetInt32((int)Columns.Benutzer); }
			set { this[(int)Columns.Benutzer] = value; }
		}

		public string LieferscheinNr
		{
			get { return (string)this[(int)Columns.LieferscheinNr]; }
			set { this[(int)Columns.LieferscheinNr] = value; }
		}

		public string Hinweis
		{
			get { return (string)this[(int)Columns.Hinweis]; }
			set { this[(int)Columns.Hinweis] = value; }
		}

		public DateTime? MailVersand
		{
			// Casting the slot to DateTime? gives null for an empty date; a slot of any other type
			// throws.
			get { return (DateTime?)this[(int)Columns.MailVersand]; }
			set { this[(int)Columns.MailVersand] = value; }
		}

		public DateTime? Erstellt
		{
			get { return (DateTime?)this[(int)Columns.Erstellt]; }
			set { this[(int)Columns.Erstellt] = value; }
		}
		
		public DateTime? Gedruckt
		{
			get { return (DateTime?)this[(int)Columns.Gedruckt]; }
			set { this[(int)Columns.Gedruckt] = value; }
		}
		
		public bool Fulfillment
		{
			// The getter decodes nFulfillment through DecodeIntBool, while the setter stores the
			// bool value as given.
			get { return DecodeIntBool((int)Columns.Fulfillment); }
			set { this[(int)Columns.Fulfillment] = value; }
		}

		public int LieferantenBestellung
		{
			get { return GetInt32((int)Columns.LieferantenBestellung); }
			set { this[(int)Columns.LieferantenBestellung] = value; }
		}

		public int SessionId
		{
			get { return GetInt32((int)Columns.SessionId); }
			set { this[(int)Columns.SessionId] = value; }
		}
		
		protected override void RegisterColumns()
		{
			RegisterColumn((int)Columns.ID,                    "kLieferschein");
			RegisterColumn((int)Columns.Bestellung,            "kBestellung");
			RegisterColumn((int)Columns.Benutzer,              "kBenutzer");
			RegisterColumn((int)Columns.LieferscheinNr,        "cLieferscheinNr");
			RegisterColumn((int)Columns.Hinweis,               "cHinweis");
			RegisterColumn((int)Columns.MailVersand,           "dMailVersand");
			RegisterColumn((int)Columns.Erstellt,              "dErstellt");
			RegisterColumn((int)Columns.Gedruckt,              "dGedruckt");
			RegisterColumn((int)Columns.Fulfillment,           "nFulfillment");
			RegisterColumn((int)Columns.LieferantenBestellung, "kLieferantenBestellung");
			RegisterColumn((int)Columns.SessionId,             "kSessionId");
		}

		#region Versand

		/// <summary>
		/// Copies the note fields plus the key from the base Id; Bestellung, Benutzer and SessionId
		/// are not passed on.
		/// </summary>
		public LieferscheinVersandInfo ToLieferscheinVersandInfo()
		{
			var result = new LieferscheinVersandInfo();
			result.WawiId              = Id;
			result.Hinweis             = Hinweis;
			result.MailVersand         = MailVersand;
			result.Erstellt            = Erstellt;
			result.Gedruckt            = Gedruckt;
			result.IstFulfillment      = Fulfillment;
			result.LieferantenBestellung = LieferantenBestellung;
			result.LieferscheinNr      = LieferscheinNr;
			return result;
		}
		
		#endregion
	}
}
