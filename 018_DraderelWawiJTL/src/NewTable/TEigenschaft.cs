/*
 * Describes one row of teigenschaft and converts it into an EigenschaftBase model. Convert reads
 * the Typ cell, takes a name from the first TEigenschaftSprache row linked to this Id, and picks a
 * free-text or value variant. Properties and RegisterColumns follow the same index-to-column
 * pattern as the other tables.
 */
using System;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;

namespace Draderel.Wawi.JTL.NewTable
{
	/// <summary>
	/// Tabellenbeschreibung zur Artikelwawitable TEigenschaft
	/// </summary>
	public sealed class TEigenschaft : WawiTable
	{
		public enum Columns
		{
			ID, 
			Artikel, 
			Waehlbar, 
			Sort, 
			Typ, 
			Aktiv 
		}

		#region Constructor

		/// <summary>
		/// Tabellenbeschreibung zur Artikelwawitable TEigenschaft
		/// </summary>
		public TEigenschaft()
			: base(typeof(Columns))
		{
		}

		#endregion

		#region Overrides of WawiTable

		public override String TableName => "teigenschaft";

		#endregion

		#region Properties

		public int Artikel
		{
			get => GetInt32((int) Columns.Artikel);
			set => this[(int) Columns.Artikel] = value;
		}

		/// <summary>
		/// Waehlbar, Typ and Aktiv are kept as raw strings rather than parsed flags; Convert reads
		/// only Typ.
		/// </summary>
		public string Waehlbar
		{
			get => (string) this[(int) Columns.Waehlbar];
			set => this[(int) Columns.Waehlbar] = value;
		}

		public int Sort
		{
			get => GetInt32((int) Columns.Sort);
			set => this[(int) Columns.Sort] = value;
		}

		public string Typ
		{
			get => (string) this[(int) Columns.Typ];
			set => this[(int) Columns.Typ] = value;
		}

		public string Aktiv
		{
			get => (string) this[(int) Columns.Aktiv];
			set => this[(int) Columns.Aktiv] = value;
		}

		#endregion

		#region Column Registration

		/// <summary>
		///     Metodo für die Spaltenauflistung beim ersten Zugriff diese Tabelle.
		/// </summary>
		protected override void RegisterColumns()
		{
			// All six members are registered in enum order, with ID on kEigenschaft.
			RegisterColumn((int)Columns.ID, "kEigenschaft");
			RegisterColumn((int)Columns.Artikel, "kArtikel");
			RegisterColumn((int)Columns.Waehlbar, "cWaehlbar");
			RegisterColumn((int)Columns.Sort, "nSort");
			RegisterColumn((int)Columns.Typ, "cTyp");
			RegisterColumn((int)Columns.Aktiv, "cAktiv");
		}

		#endregion
		#region Convert

		public EigenschaftBase Convert(DatabaseConnector wawi)
		{
			// These defaults mean a row with no Typ content and no language row becomes a
			// WertEigenschaft named "unknown".
			var type = "default";
			var name = "unknown";

			try
			{
				// Typ is trimmed and upper-cased before matching, so " pflicht-freifeld " selects
				// the "PFLICHT-FREIFELD" case.
				if (Typ.HasContent())
					type = Typ.Trim().ToUpper();

				// Takes the first TEigenschaftSprache row whose Eigenschaft column equals this Id,
				// with no language filter applied. With no row, the name stays "unknown".
				var eigenschaftSprache = wawi.Select<TEigenschaftSprache>()
					.Where(TEigenschaftSprache.Columns.Eigenschaft, Id)
					.ExecuteFirst();

				if (eigenschaftSprache != null)
					name = eigenschaftSprache.Name;

				switch (type)
				{
					case "FREIFELD":
						return new FreitextEigenschaft
						{
							WawiId = Id,
							Name = name,
							Pflicht = false
						};
					// Same free-text variant as FREIFELD, but with Pflicht set to true.
					case "PFLICHT-FREIFELD":
						return new FreitextEigenschaft
						{
							WawiId = Id,
							Name = name,
							Pflicht = true
						};
					// Any other type, including the "default" placeholder, yields a
					// WertEigenschaft.
					default:
						return new WertEigenschaft
						{
							WawiId = Id,
							Name = name
						};
				}
			}
			catch (Exception e)
			{
				// Any exception is logged as a warning, and a WertEigenschaft is returned with
				// whatever name was read before the failure, so errors inside the try block do not
				// leave Convert.
				Log.Warning(e);
				return new WertEigenschaft
				{
					WawiId = Id,
					Name = name
				};
			}
		}

		#endregion
	}
}
