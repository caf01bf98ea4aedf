/*
 * Maps rows of the tSpracheUsed table to typed properties and turns them into Sprache objects,
 * taken either from the row marked standard or from the row matching a given language's ISO code.
 * Columns fixes each index, RegisterColumns binds it to its database name, and Standard is decoded
 * from the integer nStandard column.
 */
using System.Data;
using Draderel.Common.Database;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table
{
	public sealed class TSpracheUsed : WawiTable, ITransformable<Sprache>
	{
		public enum Columns
		{
			ID, NameEng, NameDeu, ISO, Standard
		}

		public TSpracheUsed() : base(typeof(Columns)) {}

		public override string TableName => "tSpracheUsed";

		public string NameEng {
			get => (string) this[(int) Columns.NameEng];
			set => this[(int) Columns.NameEng] = value;
		}
		public string NameDeu {
			get => (string) this[(int) Columns.NameDeu];
			set => this[(int) Columns.NameDeu] = value;
		}
		public string ISO {
			get => (string) this[(int) Columns.ISO];
			set => this[(int) Columns.ISO] = value;
		}
		public bool Standard {
			get => DecodeIntBool((int) Columns.Standard);
			set => this[(int) Columns.Standard] = value;
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.ID, "kSprache");
			RegisterColumn((int) Columns.NameEng, "cNameEng");
			RegisterColumn((int) Columns.NameDeu, "cNameDeu");
			RegisterColumn((int) Columns.ISO, "cISO");
			RegisterColumn((int) Columns.Standard, "nStandard");
		}

		/// <summary>
		/// Fills Iso and Iso2 with the fixed values "ger" and "de" rather than reading them from
		/// the row's ISO column; GetStandard uses this overload.
		/// </summary>
		public Sprache Convert()
		{
			return new Sprache
			{
				WawiId = Id,
				Name = NameDeu,
				Standard = Standard,
				Iso = "ger",
				Iso2 = "de"
			};
		}

		/// <summary>
		/// Keeps the caller's Iso and Iso2 and takes the ID, German name and standard flag from the
		/// row; FindByIso uses it, so a match returns the codes it was searched with.
		/// </summary>
		public Sprache Convert(Sprache sprache)
		{
			return new Sprache
			{
				WawiId = Id,
				Name = NameDeu,
				Standard = Standard,
				Iso = sprache.Iso,
				Iso2 = sprache.Iso2
			};
		}

		public static Sprache FindByIso(DatabaseConnector wawi, Sprache sprache)
		{
			var tSpracheUsed = wawi.Select<TSpracheUsed>()
				.Where(Columns.ISO, sprache.Iso)
				.ExecuteFirst();

			if(tSpracheUsed == null) return null;

			return tSpracheUsed.Convert(sprache);
		}

		/// <summary>
		/// Filters on nStandard equal to 1 and converts the first match, or returns null;
		/// GetStandardRow runs the same filter but returns the row itself.
		/// </summary>
		public static Sprache GetStandard(DatabaseConnector wawi)
		{
			var tSpracheUsed = wawi.Select<TSpracheUsed>()
				.Where(Columns.Standard, 1)
				.ExecuteFirst();

			if(tSpracheUsed == null) return null;

			return tSpracheUsed.Convert();
		}

		public static TSpracheUsed GetStandardRow(DatabaseConnector wawi)
		{
			var tSpracheUsed = wawi.Select<TSpracheUsed>()
				.Where(Columns.Standard, 1)
				.ExecuteFirst();

			if(tSpracheUsed == null) return null;

			return tSpracheUsed;
		}
	}
}
