/*
 * Describes one row of tBestellungEckDaten: five decimal cells and a Waehrung string, keyed by a
 * column with the same physical name, kBestellung, as the tBestellung key. Properties read and
 * write base-class cells by Columns index, and RegisterColumns binds each index to its column
 * name.
 */
using System;
using Draderel.Wawi.JTL.NewTable;

namespace Draderel.Wawi.JTL.NewTable
{
	/// <summary>
	/// Tabellenbeschreibung zur WawiTable TBestellungEckDaten
	/// </summary>
	public sealed class TBestellungEckDaten : WawiTable
	{
		public enum Columns
		{
			ID, 
			Wert, 
			Zahlung, 
			Gutschrift, 
			Gutschein, 
			Faktor, 
			Waehrung,
			/// <summary>
			/// Alias of ID (value 0). It is kept last because a member placed after it would take
			/// value 1 and collide with Wert.
			/// </summary>
			kBestellung = ID 
		}

		#region Constructor

		/// <summary>
		/// Tabellenbeschreibung zur WawiTable TBestellungEckDaten
		/// </summary>
		public TBestellungEckDaten()
			: base(typeof(Columns))
		{
		}

		#endregion

		#region Overrides of WawiTable

		public override String TableName => "tBestellungEckDaten";

		#endregion

		#region Properties

		public decimal Wert
		{
			get => GetDecimal((int) Columns.Wert);
			set => this[(int) Columns.Wert] = value;
		}

		public decimal Zahlung
		{
			get => GetDecimal((int) Columns.Zahlung);
			set => this[(int) Columns.Zahlung] = value;
		}

		public decimal Gutschrift
		{
			get => GetDecimal((int) Columns.Gutschrift);
			set => this[(int) Columns.Gutschrift] = value;
		}

		public decimal Gutschein
		{
			get => GetDecimal((int) Columns.Gutschein);
			set => this[(int) Columns.Gutschein] = value;
		}

		public decimal Faktor
		{
			get => GetDecimal((int) Columns.Faktor);
			set => this[(int) Columns.Faktor] = value;
		}

		public string Waehrung
		{
			get => (string) this[(int) Columns.Waehrung];
			set => this[(int) Columns.Waehrung] = value;
		}

		#endregion

		#region Column Registration

		/// <summary>
		///     Metodo für die Spaltenauflistung beim ersten Zugriff diese Tabelle.
		/// </summary>
		protected override void RegisterColumns()
		{
			// ID binds to kBestellung, and the six other members follow in enum order; for
			// example, Faktor (value 5) binds to "fFaktor".
			RegisterColumn((int) Columns.ID, "kBestellung");
			RegisterColumn((int) Columns.Wert, "fWert");
			RegisterColumn((int) Columns.Zahlung, "fZahlung");
			RegisterColumn((int) Columns.Gutschrift, "fGutschrift");
			RegisterColumn((int) Columns.Gutschein, "fGutschein");
			RegisterColumn((int) Columns.Faktor, "fFaktor");
			RegisterColumn((int) Columns.Waehrung, "cWaehrung");
		}

		#endregion
	}
}
