/*
 * Maps tAdressExportVorlage, the address export templates, and adds static helpers for one fixed
 * template that writes a semicolon-separated CSV to a fixed local path. IsVorlageNeedToAdd counts
 * rows that match that template's name and description. AddVorlage saves a new template row first
 * and then inserts one TAdressExportFelder row that points at the template's Id. The intended
 * order is to check first and add only when the check is true, because AddVorlage itself never
 * looks for an existing row.
 */
#region using

using System;
using Draderel.Common.Database;

#endregion

namespace Draderel.Wawi.JTL.Table
{
    public sealed class TAdressExportVorlage : WawiTable
    {
        #region Properties

        public TAdressExportVorlage() : base(typeof(Columns))
		{
		}

        public override string TableName
		{
            get { return "tAdressExportVorlage"; }
		}

        /// <summary>
        /// cName', N'char', 255
        /// </summary>
        public string Name
		{
            get { return (string)this[(int)Columns.Name]; }
            set { this[(int)Columns.Name] = value; }
		}

        /// <summary>
        /// cBeschreibung', N'char', 1024
        /// </summary>
        public string Beschreibung
		{
            get { return (string)this[(int)Columns.Beschreibung]; }
            set { this[(int)Columns.Beschreibung] = value; }
		}

        /// <summary>
        /// nStandard', N'tinyint', 1
        /// </summary>
        public long Standard
		{
            // A tinyint column read as long. AddVorlage writes 0 here.
            get { return GetInt64((int)Columns.Standard); }
            set { this[(int)Columns.Standard] = value; }
		}

        /// <summary>
        /// dErstellt', N'datetime', 8
        /// </summary>
        public string Erstellt
		{
            // Although the column is datetime, the value is held as a string. AddVorlage fills it
            // with day-first text built from local time.
            get { return (string)this[(int)Columns.Erstellt]; }
            set { this[(int)Columns.Erstellt] = value; }
		}

        /// <summary>
        /// cTrennzeichen', N'char', 10
        /// </summary>
        public string Trennzeichen
		{
            get { return (string)this[(int)Columns.Trennzeichen]; }
            set { this[(int)Columns.Trennzeichen] = value; }
		}

        /// <summary>
        /// cKomma', N'char', 1
        /// </summary>
        public string Komma
		{
            // AddVorlage does not set this value, so a new template leaves it at whatever the base
            // row defaults to.
            get { return (string)this[(int)Columns.Komma]; }
            set { this[(int)Columns.Komma] = value; }
		}

        /// <summary>
        /// nKopfzeile', N'tinyint', 8
        /// </summary>
        public long Kopfzeile
		{
            get { return GetInt64((int)Columns.Kopfzeile); }
            set { this[(int)Columns.Kopfzeile] = value; }
		}

        /// <summary>
        /// cPfad', N'char', 1024
        /// </summary>
        public string Pfad
		{
            get { return (string)this[(int)Columns.Pfad]; }
            set { this[(int)Columns.Pfad] = value; }
		}

        /// <summary>
        /// nZusatzzeile', N'smallint', 8
        /// </summary>
        public long Zusatzzeile
        {
            get { return GetInt64((int)Columns.Zusatzzeile); }
            set { this[(int)Columns.Zusatzzeile] = value; }
        }

        #endregion

        /// <summary>
        /// Unlike TAdressExportFelder, this table registers an ID column. kAdressExportVorlage is
        /// the name this class uses for its key and the name TAdressExportFelder uses for its link
        /// column.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kAdressExportVorlage");
            RegisterColumn((int)Columns.Name, "cName");
            RegisterColumn((int)Columns.Beschreibung, "cBeschreibung");
            RegisterColumn((int)Columns.Standard, "nStandard");
            RegisterColumn((int)Columns.Erstellt, "dErstellt");
            RegisterColumn((int)Columns.Trennzeichen, "cTrennzeichen");
            RegisterColumn((int)Columns.Komma, "cKomma");
            RegisterColumn((int)Columns.Kopfzeile, "nKopfzeile");
            RegisterColumn((int)Columns.Pfad, "cPfad");
            RegisterColumn((int)Columns.Zusatzzeile, "nZusatzzeile");
        }

        #region methods

        /// <summary>
        /// The trailing backslash is needed because WawiExportPfad joins directory and file name by
        /// plain concatenation, with no separator added.
        /// </summary>
        public static string WawiExportDirectory { get { return @"C:\templabel\"; } }
        public static string WawiExportFilename { get { return "draderel_versanddaten_export_wawi.csv"; } }
        /// <summary>
        /// Gives C:\templabel\draderel_versanddaten_export_wawi.csv.
        /// </summary>
        public static string WawiExportPfad { get { return WawiExportDirectory + WawiExportFilename; } }

		/// <summary>
		/// Gibt es den "unicorn 2" - Eintrag in der tAdressExportVorlage noch nicht?
		/// </summary>
		public static bool IsVorlageNeedToAdd(DatabaseConnector wawi)
		{
            // Both filters must match exactly. A template named "unicorn 2" with any other
            // description counts as missing, and the method returns true. The result is true only
            // when the count is 0.
            return wawi.AggregateFunction<TAdressExportVorlage>(0).
                Count(Columns.ID)
				.Where(Columns.Name, "unicorn 2")
                .Where(Columns.Beschreibung, "Wawi Exportvorlage für Versandlabel-Erzeugung")
				.ExecuteInt64() == 0;
		}

        /// <summary>
        /// Add or update AdresseExportVorlage.
        /// </summary>
        public static long AddVorlage(DatabaseConnector wawi)
        {
            // The fixed template uses ";" as separator, no header line (Kopfzeile 0), no extra
            // line (Zusatzzeile 0), and is not the default (Standard 0). Its output path is
            // WawiExportPfad.
            var tExportVorlage = new TAdressExportVorlage()
            {
                Name = "unicorn 2",
                Beschreibung = "Wawi Exportvorlage für Versandlabel-Erzeugung",
                Standard = 0,
                Erstellt = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"),
                Trennzeichen = ";",
                Kopfzeile = 0,
                Pfad = WawiExportPfad,
                Zusatzzeile = 0
            };
            // Save runs before the field row is built because both the field's AdressExportVorlage
            // and the return value read tExportVorlage.Id after this call. Calling AddVorlage
            // twice creates two templates, each with its own field.
            wawi.Save(tExportVorlage);

            // The template gets a single field at position 0 whose value is the placeholder text
            // shown. Maxlen is 0, and prefix, suffix and name are left unset.
            var tExportVorlageField = new TAdressExportFelder()
            {
                AdressExportVorlage = tExportVorlage.Id,
                FeldNr = 0,
                Wert = "$#Auftrag_Nummer#$",
                Maxlen = 0
            };
            wawi.Insert(tExportVorlageField);

            return tExportVorlage.Id;
        }
    #endregion		

		public enum Columns
		{
            ID,
            Name,
            Beschreibung,
            Standard,
            Erstellt,
            Trennzeichen,
            Komma,
            Kopfzeile,
            Pfad,
            Zusatzzeile
        }
	}
}
