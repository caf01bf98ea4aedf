/*
 * Describes one row of tBild: a Quelle string, file size and pixel dimensions, a second set of
 * Vorschau size values, Hash and Checksum strings, and creation and change dates. Each property
 * reads or writes the base-class cell at its Columns index. RegisterColumns binds those indices to
 * the physical names, starting with Id on kBild.
 */
using System;
using Draderel.Wawi.JTL.NewTable;

namespace Draderel.Wawi.JTL.NewTable
{
	/// <summary>
	/// Tabellenbeschreibung zur Artikelwawitable TBild
	/// </summary>
	public sealed class TBild : WawiTable
	{
		public enum Columns
		{
			/// <summary>
			/// Id is key index 0; this class declares no property for it.
			/// </summary>
			Id,
			Quelle,
			Dateigroesse,
			Breite,
			Hoehe,
			Hash,
			Checksum,
			VorschauDateigroesse,
			VorschauBreite,
			VorschauHoehe,
			Erstellt,
			Aenderung
		}

		#region Constructor

		/// <summary>
		/// Tabellenbeschreibung zur Artikelwawitable TBild
		/// </summary>
		public TBild()
			: base(typeof(Columns))
		{
		}

		#endregion

		#region Overrides of WawiTable

		public override String TableName => "tBild";

		#endregion

		#region Properties
		public string Quelle
		{
			get => (string) this[(int) Columns.Quelle];
			set => this[(int) Columns.Quelle] = value;
		}

		/// <summary>
		/// Sizes and dimensions are ints read through GetInt32. The three Vorschau cells mirror
		/// Dateigroesse, Breite and Hoehe as separate columns.
		/// </summary>
		public int Dateigroesse
		{
			get => GetInt32((int) Columns.Dateigroesse);
			set => this[(int) Columns.Dateigroesse] = value;
		}

		public int Breite
		{
			get => GetInt32((int) Columns.Breite);
			set => this[(int) Columns.Breite] = value;
		}

		public int Hoehe
		{
			get => GetInt32((int) Columns.Hoehe);
			set => this[(int) Columns.Hoehe] = value;
		}

		public string Hash
		{
			get => (string) this[(int) Columns.Hash];
			set => this[(int) Columns.Hash] = value;
		}

		public string Checksum
		{
			get => (string) this[(int) Columns.Checksum];
			set => this[(int) Columns.Checksum] = value;
		}

		public int VorschauDateigroesse
		{
			get => GetInt32((int) Columns.VorschauDateigroesse);
			set => this[(int) Columns.VorschauDateigroesse] = value;
		}

		public int VorschauBreite
		{
			get => GetInt32((int) Columns.VorschauBreite);
			set => this[(int) Columns.VorschauBreite] = value;
		}

		public int VorschauHoehe
		{
			get => GetInt32((int) Columns.VorschauHoehe);
			set => this[(int) Columns.VorschauHoehe] = value;
		}

		/// <summary>
		/// Erstellt and Aenderung are nullable, so a row can lack either date.
		/// </summary>
		public DateTime? Erstellt
		{
			get => (DateTime?) this[(int) Columns.Erstellt];
			set => this[(int) Columns.Erstellt] = value;
		}

		public DateTime? Aenderung
		{
			get => (DateTime?) this[(int) Columns.Aenderung];
			set => this[(int) Columns.Aenderung] = value;
		}

		#endregion

		#region Column Registration

		/// <summary>
		///     Metodo für die Spaltenauflistung beim ersten Zugriff diese Tabelle.
		/// </summary>
		protected override void RegisterColumns()
		{
			// All 12 members are registered in enum order; for example, VorschauBreite (value 8)
			// binds to "nVorschauBreite".
			RegisterColumn((int) Columns.Id, "kBild");
			RegisterColumn((int)Columns.Quelle , "cQuelle");
			RegisterColumn((int)Columns.Dateigroesse, "nDateigroesse");
			RegisterColumn((int)Columns.Breite, "nBreite");
			RegisterColumn((int)Columns.Hoehe, "nHoehe");
			RegisterColumn((int)Columns.Hash, "cHash");
			RegisterColumn((int)Columns.Checksum, "cChecksum");
			RegisterColumn((int)Columns.VorschauDateigroesse, "nVorschauDateigroesse");
			RegisterColumn((int)Columns.VorschauBreite, "nVorschauBreite");
			RegisterColumn((int)Columns.VorschauHoehe, "nVorschauHoehe");
			RegisterColumn((int)Columns.Erstellt, "dErstellt");
			RegisterColumn((int)Columns.Aenderung, "dAenderung");
		}

		#endregion
	}
}
