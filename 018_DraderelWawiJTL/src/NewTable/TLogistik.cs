/*
 * Maps one logistics-provider row to typed properties: names and codes as strings, template keys
 * as Int32, two flags as bytes and a decimal weight limit. Each accessor reads or writes the base
 * row slot at its Columns index, and RegisterColumns binds each index to its database column name.
 * kLogistik aliases ID, so the key can be addressed by either name.
 */
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
	public sealed class TLogistik : WawiTable
	{
		public enum Columns
		{
			ID,
			Name,
			URL,
			Standard,
			AmazonCC,
			EbayCC,
			VersanddatenExportVorlage,
			VersanddatenImportVorlage,
			PaketeAutomatischErzeugen,
			MaxGewicht,
			/// <summary>
			/// Alias only; it shares index 0 with ID and registers no extra column.
			/// </summary>
			kLogistik = ID
		}

		public TLogistik() : base(typeof(Columns)) { }

		public override string TableName => "tLogistik";

		public string Name
		{
			get { return (string)this[(int)Columns.Name]; }
			set { this[(int)Columns.Name] = value; }
		}

		public string URL
		{
			get { return (string)this[(int)Columns.URL]; }
			set { this[(int)Columns.URL] = value; }
		}

		/// <summary>
		/// nStandard is exposed as a raw byte, not a bool, so callers compare against numbers
		/// themselves.
		/// </summary>
		public byte Standard
		{
			get { return GetByte((int)Columns.Standard); }
			set { this[(int)Columns.Standard] = value; }
		}

		public string AmazonCC
		{
			get { return (string)this[(int)Columns.AmazonCC]; }
			set { this[(int)Columns.AmazonCC] = value; }
		}

		public string EbayCC
		{
			get { return (string)this[(int)Columns.EbayCC]; }
			set { this[(int)Columns.EbayCC] = value; }
		}

		/// <summary>
		/// Both template columns are read as Int32 keys through GetInt32.
		/// </summary>
		public int VersanddatenExportVorlage
		{
			get { return GetInt32((int)Columns.VersanddatenExportVorlage); }
			set { this[(int)Columns.VersanddatenExportVorlage] = value; }
		}

		public int VersanddatenImportVorlage
		{
			get { return GetInt32((int)Columns.VersanddatenImportVorlage); }
			set { this[(int)Columns.VersanddatenImportVorlage] = value; }
		}

		/// <summary>
		/// nPaketeAutomatischErzeugen is also a raw byte rather than a bool.
		/// </summary>
		public byte PaketeAutomatischErzeugen
		{
			get { return GetByte((int)Columns.PaketeAutomatischErzeugen); }
			set { this[(int)Columns.PaketeAutomatischErzeugen] = value; }
		}

		/// <summary>
		/// fMaxGewicht is read as a decimal through GetDecimal.
		/// </summary>
		public decimal MaxGewicht
		{
			get { return GetDecimal((int)Columns.MaxGewicht); }
			set { this[(int)Columns.MaxGewicht] = value; }
		}

		protected override void RegisterColumns()
		{
			RegisterColumn((int)Columns.ID,                        "kLogistik");
			RegisterColumn((int)Columns.Name,                      "cName");
			RegisterColumn((int)Columns.URL,                       "cURL");
			RegisterColumn((int)Columns.Standard,                  "nStandard");
			RegisterColumn((int)Columns.AmazonCC,                  "cAmazonCC");
			RegisterColumn((int)Columns.EbayCC,                    "cEbayCC");
			RegisterColumn((int)Columns.VersanddatenExportVorlage, "kVersanddatenExportVorlage");
			RegisterColumn((int)Columns.VersanddatenImportVorlage, "kVersanddatenImportVorlage");
			RegisterColumn((int)Columns.PaketeAutomatischErzeugen, "nPaketeAutomatischErzeugen");
			RegisterColumn((int)Columns.MaxGewicht,                "fMaxGewicht");
		}
	}
}
