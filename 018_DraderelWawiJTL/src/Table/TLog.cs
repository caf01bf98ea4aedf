/*
 * Writes entries into tLog, a log table without an own ID. Every row carries a timestamp, a user
 * ID, the message text, a LogType and a LogAction, each stored as an integer. Write builds and
 * inserts one row and logs any failure as a warning instead of throwing. Each helper below returns
 * without writing when its object or its key text is missing, and otherwise builds a German
 * message, appends an optional annotation after a space, and calls Write.
 */
#region using

using System;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;

#endregion

namespace Draderel.Wawi.JTL.Table
{
	/// <summary>
	/// Wawi-Log
	/// </summary>
	public sealed class TLog : WawiTable
	{
		public TLog() : base(typeof (Columns))
		{
		}

		public override string TableName
		{
			get { return "tLog"; }
		}

		public override bool HasId
		{
			get { return false; }
		}

		public DateTime? Datum
		{
			get { return GetDateTimeOrNull((int) Columns.Datum); }
			// A null value is replaced by the current local time, so a value set through this
			// property is never null.
			set { this[(int) Columns.Datum] = value ?? DateTime.Now; }
		}

		public int Benutzer
		{
			get { return GetInt32((int) Columns.Benutzer); }
			set { this[(int) Columns.Benutzer] = value; }
		}

		public string Log
		{
			get { return (string) this[(int) Columns.Log]; }
			set { this[(int) Columns.Log] = value; }
		}

		public int Typ
		{
			get { return GetInt32((int) Columns.Typ); }
			set { this[(int) Columns.Typ] = value; }
		}

		public int Vorgang
		{
			get { return GetInt32((int) Columns.Vorgang); }
			set { this[(int) Columns.Vorgang] = value; }
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.Datum, "dDatum");
			RegisterColumn((int) Columns.Benutzer, "kBenutzer");
			RegisterColumn((int) Columns.Log, "cLog");
			RegisterColumn((int) Columns.Typ, "nTyp");
			RegisterColumn((int) Columns.Vorgang, "nVorgang");
		}

		#region public methods

		/// <summary>
		/// Messages are shortened through Cut with a limit of 4000 characters before insert. The
		/// user is taken from TBenutzer.GetOrCreateUnicornBenutzer, so that lookup runs on every
		/// write.
		/// </summary>
		public static void Write(DatabaseConnector wawi, string message, LogType type, LogAction action)
		{
			try
			{
				var log = new TLog
				{
					Datum = DateTime.Now,
					Benutzer = Convert.ToInt32(TBenutzer.GetOrCreateUnicornBenutzer(wawi).Id),
					Log = message.Cut(4000, Points.None, true),
					Typ = Convert.ToInt32(type),
					Vorgang = Convert.ToInt32(action)
				};
				wawi.Insert(log);
			}
			catch (Exception e)
			{
				// The fully qualified name is needed because, inside this class, Log refers to the
				// string property of the same name.
				Draderel.Common.Logging.Log.Warning(e);
			}
		}

		public static void ArticleChanged(DatabaseConnector wawi, Artikel artikel, string annotation = null)
		{
			if (artikel == null)
				return;
			if (artikel.Name.HasContent() == false)
				return;

			// Example: Name "Tisch", WawiId 42 and annotation "Preis" give "Artikel geändert:
			// Tisch (42) Preis". With no annotation, nothing is appended.
			string message = $"Artikel geändert: {artikel.Name} ({artikel.WawiId})" +
			                 (annotation.HasContent() ? " " + annotation : string.Empty);

			Write(wawi, message, LogType.Article, LogAction.Change);
		}

		public static void OrderAdded(DatabaseConnector wawi, Bestellung bestellung, string annotation = null)
		{
			if (bestellung == null)
				return;
			if (bestellung.ShopId.HasContent() == false)
				return;

			var message = $"Auftrag erstellt: Auftrag {bestellung.ShopId}" +
			                (annotation.HasContent() ? " " + annotation : string.Empty);

			Write(wawi, message, LogType.Order, LogAction.Create);
		}

		public static void OrderChanged(DatabaseConnector wawi, Bestellung bestellung, string annotation = null)
		{
			if (bestellung == null)
				return;
			if (bestellung.ShopId.HasContent() == false)
				return;

			var message = $"Auftrag geändert: Auftrag {bestellung.ShopId}" +
			                (annotation.HasContent() ? " " + annotation : string.Empty);

			Write(wawi, message, LogType.Order, LogAction.Change);
		}

		public static void OrderRollup(DatabaseConnector wawi, Bestellung bestellung, string annotation = null)
		{
			if (bestellung == null)
				return;
			if (bestellung.ShopId.HasContent() == false)
				return;

			var message = $"Auftrag hatte Fehler, Rollup ausgeführt: Auftrag {bestellung.ShopId}" +
			                (annotation.HasContent() ? " " + annotation : string.Empty);

			// A rollup is recorded with LogAction.Delete, not with a separate action value.
			Write(wawi, message, LogType.Order, LogAction.Delete);
		}

		public static void OrderSetPaid(DatabaseConnector wawi, Bestellung bestellung, string annotation = null)
		{
			if (bestellung == null)
				return;
			if (bestellung.ShopId.HasContent() == false)
				return;

			// Gesamtkosten is formatted by the interpolated string with the current culture's
			// default format.
			var message = $"Zahlung gesetzt: Bestellung {bestellung.ShopId} Betrag: {bestellung.Gesamtkosten}" +
			              (annotation.HasContent() ? " " + annotation : string.Empty);

			Write(wawi, message, LogType.Order, LogAction.Change);
		}

		public static void CustomerAdded(DatabaseConnector wawi, Kunde kunde, string annotation = null)
		{
			if (kunde == null)
				return;
			if (kunde.Kundennummer.HasContent() == false)
				return;

			var message = $"Kunde angelegt: Kunde {kunde.Kundennummer}" +
			                (annotation.HasContent() ? " " + annotation : string.Empty);

			Write(wawi, message, LogType.Customer, LogAction.Create);
		}

		public static void CustomerChanged(DatabaseConnector wawi, Kunde kunde, string annotation = null)
		{
			if (kunde == null)
				return;
			if (kunde.Kundennummer.HasContent() == false)
				return;

			var message = $"Kundendaten geändert: Kunde {kunde.Kundennummer}" +
			                (annotation.HasContent() ? " " + annotation : string.Empty);

			Write(wawi, message, LogType.Customer, LogAction.Change);
		}

		#endregion

		#region enums

		/// <summary>
		/// These numbers are stored in nTyp through Convert.ToInt32. Renumbering them changes the
		/// meaning of rows already written.
		/// </summary>
		public enum LogType
		{
			Article = 1,
			Order = 2,
			Invoice = 3,
			InvoiceCorrection = 4,
			Customer = 5,
			Distributor = 6,
			OrderInterval = 7,
			Payment = 8,
			Category = 9,
			Other = 10,
			Signature = 11,
			Mail = 12,
			DistributorOrder = 13,
		}

		/// <summary>
		/// Stored in nVorgang. Only Create, Change and Delete exist, so every helper maps its event
		/// onto one of these three.
		/// </summary>
		public enum LogAction
		{
			Create = 1,
			Change = 2,
			Delete = 3
		}

		public enum Columns
		{
			Datum,
			Benutzer,
			Log,
			Typ,
			Vorgang
		}

		#endregion
	}
}
