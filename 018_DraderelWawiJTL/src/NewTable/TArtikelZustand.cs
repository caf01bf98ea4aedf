/*
 * Typed row wrapper for the tArtikelZustand table. It links a main article key to a condition
 * article key through the base WawiTable indexer.
 */
using Draderel.Common.Database;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TArtikelZustand : WawiTable
	{
		public override string TableName
		{
			get
			{
				return "tArtikelZustand";
			}
		}

		public int Hauptartikel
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

		public int ZustandArtikel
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

		/// <summary>
		/// Member order sets each column index. Id is 0, so Hauptartikel reads slot 1 and
		/// ZustandArtikel reads slot 2; RegisterColumns binds those indexes to the database column
		/// names.
		/// </summary>
		public enum Columns
		{
			Id,
			Hauptartikel,
			ZustandArtikel
		}

		public TArtikelZustand () : base (typeof (Columns))
		{
		}

		protected override void RegisterColumns ()
		{
			RegisterColumn ((int)Columns.Id, "kArtikelZustand");
			RegisterColumn ((int)Columns.Hauptartikel, "kHauptartikel");
			RegisterColumn ((int)Columns.ZustandArtikel, "kZustandArtikel");
		}
	}
}
