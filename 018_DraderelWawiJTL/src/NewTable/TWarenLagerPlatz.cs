/*
 * Maps rows of the tWarenLagerPlatz table onto typed properties, with no further logic. Each
 * property reads and writes the row at the index of its Columns member. Strings use a direct cast,
 * numbers go through GetInt32, GetDecimal or GetByte, and the inventory date is a nullable
 * DateTime. RegisterColumns pairs every index with its column name.
 */
using System;
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TWarenLagerPlatz : WawiTable
	{
		/// <summary>
		/// Indices run from ID at 0 to Prio at 16 in declaration order. ID has no property in this
		/// class.
		/// </summary>
		public enum Columns : int
		{
			ID,
			WarenLager,
			GewichtMax,
			Kommentar,
			Laenge,
			Breite,
			Hoehe,
			Sort,
			Name,
			WarenLagerPlatzTyp,
			Status,
			WmsInventurDatum,
			WmsInventur,
			PreInvStatus,
			InvGezaehlt,
			Gesperrt,
			Prio,
		}

		public TWarenLagerPlatz() : base(typeof(Columns))
		{
		}

		public override string TableName
		{
			get { return "tWarenLagerPlatz"; }
		}

		/// <summary>
		/// This int is stored in kWarenLager, the column name TWarenLager registers for its own ID,
		/// so it can be matched against a TWarenLager Id.
		/// </summary>
		public int WarenLager
		{
			get { return this.GetInt32((int) Columns.WarenLager); }
			set { this[(int) Columns.WarenLager] = value; }
		}

		/// <summary>
		/// GewichtMax, Laenge, Breite and Hoehe are decimals from f-prefixed columns. The class
		/// does no unit conversion or range checks on them.
		/// </summary>
		public decimal GewichtMax
		{
			get { return this.GetDecimal((int) Columns.GewichtMax); }
			set { this[(int) Columns.GewichtMax] = value; }
		}

		public string Kommentar
		{
			get { return (string) this[(int) Columns.Kommentar]; }
			set { this[(int) Columns.Kommentar] = value; }
		}

		public decimal Laenge
		{
			get { return this.GetDecimal((int) Columns.Laenge); }
			set { this[(int) Columns.Laenge] = value; }
		}

		public decimal Breite
		{
			get { return this.GetDecimal((int) Columns.Breite); }
			set { this[(int) Columns.Breite] = value; }
		}

		public decimal Hoehe
		{
			get { return this.GetDecimal((int) Columns.Hoehe); }
			set { this[(int) Columns.Hoehe] = value; }
		}

		public int Sort
		{
			get { return this.GetInt32((int) Columns.Sort); }
			set { this[(int) Columns.Sort] = value; }
		}

		public string Name
		{
			get { return (string) this[(int) Columns.Name]; }
			set { this[(int) Columns.Name] = value; }
		}

		/// <summary>
		/// WarenLagerPlatzTyp and WmsInventur come from k-prefixed columns, and Status and
		/// PreInvStatus from n-prefixed ones. All four are read through GetInt32.
		/// </summary>
		public int WarenLagerPlatzTyp
		{
			get { return this.GetInt32((int) Columns.WarenLagerPlatzTyp); }
			set { this[(int) Columns.WarenLagerPlatzTyp] = value; }
		}

		public int Status
		{
			get { return this.GetInt32((int) Columns.Status); }
			set { this[(int) Columns.Status] = value; }
		}

		/// <summary>
		/// This is a direct cast to DateTime?, so a null stored value reads as null rather than as
		/// a default date.
		/// </summary>
		public DateTime? WmsInventurDatum
		{
			get { return (DateTime?) this[(int) Columns.WmsInventurDatum]; }
			set { this[(int) Columns.WmsInventurDatum] = value; }
		}

		public int WmsInventur
		{
			get { return this.GetInt32((int) Columns.WmsInventur); }
			set { this[(int) Columns.WmsInventur] = value; }
		}

		public int PreInvStatus
		{
			get { return this.GetInt32((int) Columns.PreInvStatus); }
			set { this[(int) Columns.PreInvStatus] = value; }
		}

		/// <summary>
		/// InvGezaehlt, Gesperrt and Prio are bytes, so Prio is limited to 0 to 255.
		/// </summary>
		public byte InvGezaehlt
		{
			get { return this.GetByte((int) Columns.InvGezaehlt); }
			set { this[(int) Columns.InvGezaehlt] = value; }
		}

		public byte Gesperrt
		{
			get { return this.GetByte((int) Columns.Gesperrt); }
			set { this[(int) Columns.Gesperrt] = value; }
		}

		public byte Prio
		{
			get { return this.GetByte((int) Columns.Prio); }
			set { this[(int) Columns.Prio] = value; }
		}

		/// <summary>
		/// Registration follows the enum order, with one call per member.
		/// </summary>
		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.ID, "kWarenLagerPlatz");
			RegisterColumn((int) Columns.WarenLager, "kWarenLager");
			RegisterColumn((int) Columns.GewichtMax, "fGewichtMax");
			RegisterColumn((int) Columns.Kommentar, "cKommentar");
			RegisterColumn((int) Columns.Laenge, "fLaenge");
			RegisterColumn((int) Columns.Breite, "fBreite");
			RegisterColumn((int) Columns.Hoehe, "fHoehe");
			RegisterColumn((int) Columns.Sort, "nSort");
			RegisterColumn((int) Columns.Name, "cName");
			RegisterColumn((int) Columns.WarenLagerPlatzTyp, "kWarenLagerPlatzTyp");
			RegisterColumn((int) Columns.Status, "nStatus");
			RegisterColumn((int) Columns.WmsInventurDatum, "dWmsInventurDatum");
			RegisterColumn((int) Columns.WmsInventur, "kWmsInventur");
			RegisterColumn((int) Columns.PreInvStatus, "nPreInvStatus");
			RegisterColumn((int) Columns.InvGezaehlt, "nInvGezaehlt");
			RegisterColumn((int) Columns.Gesperrt, "nGesperrt");
			RegisterColumn((int) Columns.Prio, "nPrio");
		}
	}
}
