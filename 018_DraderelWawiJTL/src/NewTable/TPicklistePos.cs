/*
 * Typed row wrapper for tPicklistePos, one position on a picklist, with fifteen columns keyed by
 * kPicklistePos. BestellungAufPickliste uses the kBestellung column to tell whether any picklist
 * position refers to a given order.
 */
using System;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
	/// <summary>
	/// Picklist position
	/// </summary>
	public sealed class TPicklistePos : WawiTable
	{
		public override bool AutoIncrement
		{
			get
			{
				return true;
			}
		}

		public override string TableName
		{
			get
			{
				return "tPicklistePos";
			}
		}

		public int Pickliste
		{
			get
			{
				return this.GetInt32(1);
			}
			set
			{
				this[1] = value;
			}
		}

		public int WarenLager
		{
			get
			{
				return this.GetInt32(2);
			}
			set
			{
				this[2] = value;
			}
		}

		public int WarenLagerEingang
		{
			get
			{
				return this.GetInt32(3);
			}
			set
			{
				this[3] = value;
			}
		}

		/// <summary>
		/// Anzahl is the only decimal column, read through GetDecimal; every other data column goes
		/// through GetInt32.
		/// </summary>
		public decimal Anzahl
		{
			get
			{
				return this.GetDecimal(4);
			}
			set
			{
				this[4] = value;
			}
		}

		public int BestellPos
		{
			get
			{
				return this.GetInt32(5);
			}
			set
			{
				this[5] = value;
			}
		}

		public int PicklistePosStatus
		{
			get
			{
				return this.GetInt32(6);
			}
			set
			{
				this[6] = value;
			}
		}

		public int Artikel
		{
			get
			{
				return this.GetInt32(7);
			}
			set
			{
				this [7] = value;
			}
		}

		public int WarenlagerPlatz {
			get {
				return GetInt32 (8);
			}
			set {
				this [8] = value;
			}
		}

		public int PicklistePosUrsprung {
			get {
				return GetInt32 (9);
			}
			set {
				this [9] = value;
			}
		}

		public int LieferscheinPos {
			get {
				return GetInt32 (10);
			}
			set {
				this [10] = value;
			}
		}

		public int Bestellung {
			get {
				return GetInt32 (11);
			}
			set {
				this [11] = value;
			}
		}

		public int PickPrio {
			get {
				return GetInt32 (12);
			}
			set {
				this [12] = value;
			}
		}

		public int Status {
			get {
				return GetInt32 (13);
			}
			set {
				this [13] = value;
			}
		}

		public int Ansprechpartner {
			get {
				return GetInt32 (14);
			}
			set {
				this [14] = value;
			}
		}

		/// <summary>
		/// Enum order must match the indexes the properties use: ID is 0, Pickliste is 1, and so on
		/// up to Ansprechpartner at 14.
		/// </summary>
		public enum Columns
		{
			ID,
			Pickliste,
			WarenLager,
			WarenLagerEingang,
			Anzahl,
			BestellPos,
			PicklistePosStatus,
			Artikel,
			WarenlagerPlatz,
			PicklistePosUrsprung,
			LieferscheinPos,
			Bestellung,
			PickPrio,
			Status,
			Ansprechpartner
		}

		public TPicklistePos () : base (typeof (Columns))
		{
		}

		protected override void RegisterColumns ()
		{
			RegisterColumn ((int)Columns.ID, "kPicklistePos");
			RegisterColumn ((int)Columns.Pickliste, "kPickliste");
			RegisterColumn ((int)Columns.WarenLager, "kWarenLager");
			RegisterColumn ((int)Columns.WarenLagerEingang, "kWarenLagerEingang");
			RegisterColumn ((int)Columns.Anzahl, "fAnzahl");
			RegisterColumn ((int)Columns.BestellPos, "kBestellPos");
			RegisterColumn ((int)Columns.PicklistePosStatus, "kPicklistePosStatus");
			RegisterColumn ((int)Columns.Artikel, "kArtikel");
			RegisterColumn ((int)Columns.WarenlagerPlatz, "kWarenlagerPlatz");
			// This column name breaks the pattern of the others: PicklistePosUrsprung maps to
			// kPicklistePos_Ursprung.
			RegisterColumn ((int)Columns.PicklistePosUrsprung, "kPicklistePos_Ursprung");
			RegisterColumn ((int)Columns.LieferscheinPos, "kLieferscheinPos");
			RegisterColumn ((int)Columns.Bestellung, "kBestellung");
			RegisterColumn ((int)Columns.PickPrio, "nPickPrio");
			RegisterColumn ((int)Columns.Status, "nStatus");
			RegisterColumn ((int)Columns.Ansprechpartner, "kAnsprechpartner");
		}

		/// <summary>
		/// Returns true as soon as ExecuteFirst finds one position that references the order's
		/// WawiId.
		/// </summary>
		public static bool BestellungAufPickliste(DatabaseConnector wawi, Bestellung bestellung)
		{
			// A null order or a WawiId of zero or less returns false without a query. A query
			// error is logged and also returns false.
			if (bestellung == null || bestellung.WawiId <= 0) {
				return false;
			}
			try {
				var re = wawi.Select<TPicklistePos> ()
				             .Where (TPicklistePos.Columns.Bestellung, bestellung.WawiId)
				             .ExecuteFirst ();
				return re != null;
			} catch (Exception ex) {
				Log.Warning (ex);
			}
			return false;
		}
	}
}
