/*
 * Maps rows of the tText table, a named text with font settings, to typed properties; Columns
 * fixes each index and RegisterColumns binds it to its database name.
 */
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table
{
	public sealed class TText : WawiTable
	{
		public enum Columns
		{
			ID, Name, Text, FontSize, FontName, Type, Aktiv
		}

		public TText() : base(typeof(Columns)) {}

		public override string TableName => "tText";

		public string Name {
			get => (string) this[(int) Columns.Name];
			set => this[(int) Columns.Name] = value;
		}
		public string Text {
			get => (string) this[(int) Columns.Text];
			set => this[(int) Columns.Text] = value;
		}
		/// <summary>
		/// FontSize is read as a byte, so only values 0 to 255 fit; Aktiv is kept as a string, not
		/// as a flag.
		/// </summary>
		public byte FontSize {
			get => GetByte((int) Columns.FontSize);
			set => this[(int) Columns.FontSize] = value;
		}
		public string FontName {
			get => (string) this[(int) Columns.FontName];
			set => this[(int) Columns.FontName] = value;
		}
		public string Type {
			get => (string) this[(int) Columns.Type];
			set => this[(int) Columns.Type] = value;
		}
		public string Aktiv {
			get => (string) this[(int) Columns.Aktiv];
			set => this[(int) Columns.Aktiv] = value;
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int) Columns.ID, "kText");
			RegisterColumn((int) Columns.Name, "cName");
			RegisterColumn((int) Columns.Text, "cText");
			RegisterColumn((int) Columns.FontSize, "nFontSize");
			RegisterColumn((int) Columns.FontName, "cFontName");
			RegisterColumn((int) Columns.Type, "cType");
			RegisterColumn((int) Columns.Aktiv, "cAktiv");
		}
	}
}
