/*
 * Maps one row of the tBestellung table to typed properties and turns it into the shared
 * Bestellung model. The Columns enum gives each field an integer index. RegisterColumns binds that
 * index to a physical column name, and each property reads or writes the base-class cell at the
 * same index, so all three must be kept in step when a column is added. GetBestellung and
 * GetByShopId query through wawi.Select and fall back to TBestellungAlt to translate an id when no
 * direct match exists. ToBestellung copies a handful of cells, and its connector overload also
 * loads customer, delivery address and payment type from other tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Settings;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
	/// <summary>
	/// Tabellenbeschreibung zur Artikelwawitable TBestellung
	/// </summary>
	public sealed class TBestellung : WawiTable
	{
		/// <summary>
		/// Member values are the cell indices used by the properties and by RegisterColumns: ID is
		/// 0, Rechnung_kRechnung is 1, and so on up to MaxLiefertage at 73.
		/// </summary>
		public enum Columns
		{
			ID,
			Rechnung_kRechnung,
			Benutzer_kBenutzer,
			Adresse_kAdresse,
			Text_kText,
			Kunde_kKunde,
			BestellNr,
			Type,
			Anmerkung,
			Erstellt,
			Zahlungsziel,
			VersandArt_kVersandArt,
			VersandBruttoPreis,
			Rabatt,
			InetBestellung,
			VersandInfo,
			Versandt,
			IdentCode,
			Beschreibung,
			Inet,
			Lieferdatum,
			BestellHinweis,
			Erloeskonto,
			Waehrung,
			Faktor,
			Shop,
			Firma,
			Logistik,
			Platform,
			Sprache,
			Gutschein,
			Gedruckt,
			MailVersandt,
			InetBestellNr,
			ZahlungsArt,
			LieferAdresse,
			RechnungsAdresse,
			IGL,
			UStFrei,
			Status,
			VersandMail,
			ZahlungsMail,
			UserName,
			Verwendungszweck,
			Skonto,
			Color,
			Storno,
			ModulID,
			ZahlungsTyp,
			HatUpload,
			ZusatzGewicht,
			KomplettAusgeliefert,
			Bezahlt,
			SplitBestellung,
			PUIZahlungsdaten,
			Prio,
			VersandlandISO,
			UstId,
			Premium,
			VersandlandWaehrung,
			VersandlandWaehrungFaktor,
			RueckhalteGrund,
			Jfoid,
			FulfillmentLieferant,
			Kundenauftragsnummer,
			IstExterneRechnung,
			AmazonServiceLevel,
			IstReadOnly,
			Kampagne,
			KampagneParam,
			KampagneName,
			UserAgent,
			Referrer,
			MaxLiefertage,
			/// <summary>
			/// kBestellung and KBestellung are aliases of ID (value 0) and add no cell. They sit
			/// after MaxLiefertage because in C# a member following an explicitly assigned one
			/// takes that value plus one, so a new column placed below them would get index 1 and
			/// collide with Rechnung_kRechnung.
			/// </summary>
			kBestellung = ID,
			KBestellung = ID
		}

		#region Constructor

		/// <summary>
		/// Tabellenbeschreibung zur Artikelwawitable TBestellung
		/// </summary>
		public TBestellung()
			: base(typeof(Columns))
		{
		}

		#endregion

		#region Overrides of WawiTable

		/// <summary>
		/// Reports true to the WawiTable base; none of the other tables in this document override
		/// it, so they get the base default.
		/// </summary>
		public override Boolean AutoIncrement => true;
		/// <summary>
		/// Physical table name that the base class pairs with the column names registered in
		/// RegisterColumns.
		/// </summary>
		public override string TableName => "tBestellung";

		#endregion

		#region Properties

		/// <summary>
		/// Int cells are read through the base GetInt32 helper and written straight into the
		/// indexer cell at the same enum index.
		/// </summary>
		public int Rechnung_kRechnung
		{
			get => GetInt32((int) Columns.Rechnung_kRechnung);
			set => this[(int) Columns.Rechnung_kRechnung] = value;
		}

		public int Benutzer_kBenutzer
		{
			get => GetInt32((int) Columns.Benutzer_kBenutzer);
			set => this[(int) Columns.Benutzer_kBenutzer] = value;
		}

		public int Adresse_kAdresse
		{
			get => GetInt32((int) Columns.Adresse_kAdresse);
			set => this[(int) Columns.Adresse_kAdresse] = value;
		}

		public int Text_kText
		{
			get => GetInt32((int) Columns.Text_kText);
			set => this[(int) Columns.Text_kText] = value;
		}

		public int Kunde_kKunde
		{
			get => GetInt32((int) Columns.Kunde_kKunde);
			set => this[(int) Columns.Kunde_kKunde] = value;
		}

		/// <summary>
		/// String cells are a plain cast of the indexer cell and come back as stored, with no
		/// trimming or defaulting.
		/// </summary>
		public string BestellNr
		{
			get => (string) this[(int) Columns.BestellNr];
			set => this[(int) Columns.BestellNr] = value;
		}

		public string Type
		{
			get => (string)this[(int)Columns.Type];
			set => this[(int)Columns.Type] = value;
		}

		public string Anmerkung
		{
			get => (string) this[(int) Columns.Anmerkung];
			set => this[(int) Columns.Anmerkung] = value;
		}

		/// <summary>
		/// Date cells are exposed as DateTime? so a row can carry no date; Versandt, Lieferdatum,
		/// Gedruckt, MailVersandt, VersandMail, ZahlungsMail and Bezahlt use the same cast.
		/// </summary>
		public DateTime? Erstellt
		{
			get => (DateTime?) this[(int) Columns.Erstellt];
			set => this[(int) Columns.Erstellt] = value;
		}

		public int Zahlungsziel
		{
			get => GetInt32((int) Columns.Zahlungsziel);
			set => this[(int) Columns.Zahlungsziel] = value;
		}

		public int VersandArt_kVersandArt
		{
			get => GetInt32((int) Columns.VersandArt_kVersandArt);
			set => this[(int) Columns.VersandArt_kVersandArt] = value;
		}

		/// <summary>
		/// Amount cells go through GetDecimal. ToBestellung copies VersandBruttoPreis into
		/// Versandkosten as is.
		/// </summary>
		public decimal VersandBruttoPreis
		{
			get => GetDecimal((int) Columns.VersandBruttoPreis);
			set => this[(int) Columns.VersandBruttoPreis] = value;
		}

		public decimal Rabatt
		{
			get => GetDecimal((int) Columns.Rabatt);
			set => this[(int) Columns.Rabatt] = value;
		}

		/// <summary>
		/// InetBestellung is an int cell registered as kInetBestellung. It is separate from
		/// InetBestellNr, the string that ShopId is taken from and that GetByShopId searches.
		/// </summary>
		public int InetBestellung
		{
			get => GetInt32((int) Columns.InetBestellung);
			set => this[(int) Columns.InetBestellung] = value;
		}

		public string VersandInfo
		{
			get => (string) this[(int) Columns.VersandInfo];
			set => this[(int) Columns.VersandInfo] = value;
		}

		public DateTime? Versandt
		{
			get => (DateTime?) this[(int) Columns.Versandt];
			set => this[(int) Columns.Versandt] = value;
		}

		public string IdentCode
		{
			get => (string) this[(int) Columns.IdentCode];
			set => this[(int) Columns.IdentCode] = value;
		}

		public string Beschreibung
		{
			get => (string) this[(int) Columns.Beschreibung];
			set => this[(int) Columns.Beschreibung] = value;
		}

		public string Inet
		{
			get => (string) this[(int) Columns.Inet];
			set => this[(int) Columns.Inet] = value;
		}

		public DateTime? Lieferdatum
		{
			get => (DateTime?) this[(int) Columns.Lieferdatum];
			set => this[(int) Columns.Lieferdatum] = value;
		}

		public int BestellHinweis
		{
			get => GetInt32((int) Columns.BestellHinweis);
			set => this[(int) Columns.BestellHinweis] = value;
		}

		public string Erloeskonto
		{
			get => (string) this[(int) Columns.Erloeskonto];
			set => this[(int) Columns.Erloeskonto] = value;
		}

		public string Waehrung
		{
			get => (string) this[(int) Columns.Waehrung];
			set => this[(int) Columns.Waehrung] = value;
		}

		public decimal Faktor
		{
			get => GetDecimal((int) Columns.Faktor);
			set => this[(int) Columns.Faktor] = value;
		}

		public int Shop
		{
			get => GetInt32((int) Columns.Shop);
			set => this[(int) Columns.Shop] = value;
		}

		public int Firma
		{
			get => GetInt32((int) Columns.Firma);
			set => this[(int) Columns.Firma] = value;
		}

		public int Logistik
		{
			get => GetInt32((int) Columns.Logistik);
			set => this[(int) Columns.Logistik] = value;
		}

		/// <summary>
		/// Platform, IGL and Storno are byte cells read through GetByte, so any value assigned must
		/// fit the byte range 0 to 255.
		/// </summary>
		public byte Platform
		{
			get => GetByte((int) Columns.Platform);
			set => this[(int) Columns.Platform] = value;
		}

		public int Sprache
		{
			get => GetInt32((int) Columns.Sprache);
			set => this[(int) Columns.Sprache] = value;
		}

		public decimal Gutschein
		{
			get => GetDecimal((int) Columns.Gutschein);
			set => this[(int) Columns.Gutschein] = value;
		}

		public DateTime? Gedruckt
		{
			get => (DateTime?) this[(int) Columns.Gedruckt];
			set => this[(int) Columns.Gedruckt] = value;
		}

		public DateTime? MailVersandt
		{
			get => (DateTime?) this[(int) Columns.MailVersandt];
			set => this[(int) Columns.MailVersandt] = value;
		}

		public string InetBestellNr
		{
			get => (string) this[(int) Columns.InetBestellNr];
			set => this[(int) Columns.InetBestellNr] = value;
		}

		/// <summary>
		/// ToBestellung(DatabaseConnector) passes this key to TZahlungsart.GetZahlungsart to fill
		/// Zahlungsart.
		/// </summary>
		public int ZahlungsArt
		{
			get => GetInt32((int) Columns.ZahlungsArt);
			set => this[(int) Columns.ZahlungsArt] = value;
		}

		public int LieferAdresse
		{
			get => GetInt32((int) Columns.LieferAdresse);
			set => this[(int) Columns.LieferAdresse] = value;
		}

		public int RechnungsAdresse
		{
			get => GetInt32((int) Columns.RechnungsAdresse);
			set => this[(int) Columns.RechnungsAdresse] = value;
		}

		public byte IGL
		{
			get => GetByte((int) Columns.IGL);
			set => this[(int) Columns.IGL] = value;
		}

		/// <summary>
		/// Stored as an int cell and cast to the UStFrei enum on read. The setter writes the enum's
		/// int value, so the cell holds a number, and a stored number with no matching enum member
		/// still casts without error.
		/// </summary>
		public UStFrei UStFrei
		{
			get => (UStFrei) GetInt32((int) Columns.UStFrei);
			set => this[(int) Columns.UStFrei] = (int) value;
		}

		public string Status
		{
			get => (string) this[(int) Columns.Status];
			set => this[(int) Columns.Status] = value;
		}

		public DateTime? VersandMail
		{
			get => (DateTime?) this[(int) Columns.VersandMail];
			set => this[(int) Columns.VersandMail] = value;
		}

		public DateTime? ZahlungsMail
		{
			get => (DateTime?) this[(int) Columns.ZahlungsMail];
			set => this[(int) Columns.ZahlungsMail] = value;
		}

		public string UserName
		{
			get => (string) this[(int) Columns.UserName];
			set => this[(int) Columns.UserName] = value;
		}

		public string Verwendungszweck
		{
			get => (string) this[(int) Columns.Verwendungszweck];
			set => this[(int) Columns.Verwendungszweck] = value;
		}

		public decimal Skonto
		{
			get => GetDecimal((int) Columns.Skonto);
			set => this[(int) Columns.Skonto] = value;
		}

		public int Color
		{
			get => GetInt32((int) Columns.Color);
			set => this[(int) Columns.Color] = value;
		}

		public byte Storno
		{
			get => GetByte((int) Columns.Storno);
			set => this[(int) Columns.Storno] = value;
		}

		public string ModulID
		{
			get => (string) this[(int) Columns.ModulID];
			set => this[(int) Columns.ModulID] = value;
		}

		public int ZahlungsTyp
		{
			get => GetInt32((int) Columns.ZahlungsTyp);
			set => this[(int) Columns.ZahlungsTyp] = value;
		}

		public int HatUpload
		{
			get => GetInt32((int) Columns.HatUpload);
			set => this[(int) Columns.HatUpload] = value;
		}

		public decimal ZusatzGewicht
		{
			get => GetDecimal((int) Columns.ZusatzGewicht);
			set => this[(int) Columns.ZusatzGewicht] = value;
		}

		/// <summary>
		/// Yes/no columns such as this one, Premium, IstExterneRechnung and IstReadOnly go through
		/// DecodeIntBool and EncodeIntBool instead of the indexer. GetNonSent filters on this
		/// column.
		/// </summary>
		public bool KomplettAusgeliefert
		{
			get => DecodeIntBool((int) Columns.KomplettAusgeliefert);
			set => EncodeIntBool((int) Columns.KomplettAusgeliefert, value);
		}

		public DateTime? Bezahlt
		{
			get => (DateTime?) this[(int) Columns.Bezahlt];
			set => this[(int) Columns.Bezahlt] = value;
		}

		public int SplitBestellung
		{
			get => GetInt32((int) Columns.SplitBestellung);
			set => this[(int) Columns.SplitBestellung] = value;
		}

		public string PUIZahlungsdaten
		{
			get => (string) this[(int) Columns.PUIZahlungsdaten];
			set => this[(int) Columns.PUIZahlungsdaten] = value;
		}

		public int Prio
		{
			get => GetInt32((int) Columns.Prio);
			set => this[(int) Columns.Prio] = value;
		}

		public string VersandlandISO
		{
			get => (string) this[(int) Columns.VersandlandISO];
			set => this[(int) Columns.VersandlandISO] = value;
		}

		public string UstId
		{
			get => (string) this[(int) Columns.UstId];
			set => this[(int) Columns.UstId] = value;
		}

		public bool Premium
		{
			get => DecodeIntBool((int) Columns.Premium);
			set => EncodeIntBool((int) Columns.Premium, value);
		}

		public string VersandlandWaehrung
		{
			get => (string) this[(int) Columns.VersandlandWaehrung];
			set => this[(int) Columns.VersandlandWaehrung] = value;
		}

		public decimal VersandlandWaehrungFaktor
		{
			get => GetDecimal((int) Columns.VersandlandWaehrungFaktor);
			set => this[(int) Columns.VersandlandWaehrungFaktor] = value;
		}

		public int RueckhalteGrund
		{
			get => GetInt32((int) Columns.RueckhalteGrund);
			set => this[(int) Columns.RueckhalteGrund] = value;
		}

		public string Jfoid
		{
			get => (string) this[(int) Columns.Jfoid];
			set => this[(int) Columns.Jfoid] = value;
		}

		public int FulfillmentLieferant
		{
			get => GetInt32((int) Columns.FulfillmentLieferant);
			set => this[(int) Columns.FulfillmentLieferant] = value;
		}

		public string Kundenauftragsnummer
		{
			get => (string) this[(int) Columns.Kundenauftragsnummer];
			set => this[(int) Columns.Kundenauftragsnummer] = value;
		}

		public bool IstExterneRechnung
		{
			get => DecodeIntBool((int) Columns.IstExterneRechnung);
			set => EncodeIntBool((int) Columns.IstExterneRechnung, value);
		}

		public string AmazonServiceLevel
		{
			get => (string) this[(int) Columns.AmazonServiceLevel];
			set => this[(int) Columns.AmazonServiceLevel] = value;
		}

		public bool IstReadOnly
		{
			get => DecodeIntBool((int) Columns.IstReadOnly);
			set => EncodeIntBool((int) Columns.IstReadOnly, value);
		}

		public string Kampagne
		{
			get => (string) this[(int) Columns.Kampagne];
			set => this[(int) Columns.Kampagne] = value;
		}

		public string KampagneParam
		{
			get => (string) this[(int) Columns.KampagneParam];
			set => this[(int) Columns.KampagneParam] = value;
		}

		public string KampagneName
		{
			get => (string) this[(int) Columns.KampagneName];
			set => this[(int) Columns.KampagneName] = value;
		}

		public string UserAgent
		{
			get => (string) this[(int) Columns.UserAgent];
			set => this[(int) Columns.UserAgent] = value;
		}

		public string Referrer
		{
			get => (string) this[(int) Columns.Referrer];
			set => this[(int) Columns.Referrer] = value;
		}

		public int? MaxLiefertage
		{
			get => GetInt32((int) Columns.MaxLiefertage);
			set => this[(int) Columns.MaxLiefertage] = value;
		}

		#endregion

		#region Column Registration

		/// <summary>
		///     Metodo für die Spaltenauflistung beim ersten Zugriff diese Tabelle.
		/// </summary>
		protected override void RegisterColumns()
		{
			// Each of the 74 non-alias enum members is registered once, in enum order, with its
			// physical column name. For example, Columns.ID (value 0) binds to the key
			// "kBestellung" and Columns.Type (value 7) binds to "cType".
			RegisterColumn((int) Columns.ID, "kBestellung");
			RegisterColumn((int) Columns.Rechnung_kRechnung, "tRechnung_kRechnung");
			RegisterColumn((int) Columns.Benutzer_kBenutzer, "tBenutzer_kBenutzer");
			RegisterColumn((int) Columns.Adresse_kAdresse, "tAdresse_kAdresse");
			RegisterColumn((int) Columns.Text_kText, "tText_kText");
			RegisterColumn((int) Columns.Kunde_kKunde, "tKunde_kKunde");
			RegisterColumn((int) Columns.BestellNr, "cBestellNr");
			RegisterColumn((int) Columns.Type, "cType");
			RegisterColumn((int) Columns.Anmerkung, "cAnmerkung");
			RegisterColumn((int) Columns.Erstellt, "dErstellt");
			RegisterColumn((int) Columns.Zahlungsziel, "nZahlungsziel");
			RegisterColumn((int) Columns.VersandArt_kVersandArt, "tVersandArt_kVersandArt");
			RegisterColumn((int) Columns.VersandBruttoPreis, "fVersandBruttoPreis");
			RegisterColumn((int) Columns.Rabatt, "fRabatt");
			RegisterColumn((int) Columns.InetBestellung, "kInetBestellung");
			RegisterColumn((int) Columns.VersandInfo, "cVersandInfo");
			RegisterColumn((int) Columns.Versandt, "dVersandt");
			RegisterColumn((int) Columns.IdentCode, "cIdentCode");
			RegisterColumn((int) Columns.Beschreibung, "cBeschreibung");
			RegisterColumn((int) Columns.Inet, "cInet");
			RegisterColumn((int) Columns.Lieferdatum, "dLieferdatum");
			RegisterColumn((int) Columns.BestellHinweis, "kBestellHinweis");
			RegisterColumn((int) Columns.Erloeskonto, "cErloeskonto");
			RegisterColumn((int) Columns.Waehrung, "cWaehrung");
			RegisterColumn((int) Columns.Faktor, "fFaktor");
			RegisterColumn((int) Columns.Shop, "kShop");
			RegisterColumn((int) Columns.Firma, "kFirma");
			RegisterColumn((int) Columns.Logistik, "kLogistik");
			RegisterColumn((int) Columns.Platform, "nPlatform");
			RegisterColumn((int) Columns.Sprache, "kSprache");
			RegisterColumn((int) Columns.Gutschein, "fGutschein");
			RegisterColumn((int) Columns.Gedruckt, "dGedruckt");
			RegisterColumn((int) Columns.MailVersandt, "dMailVersandt");
			RegisterColumn((int) Columns.InetBestellNr, "cInetBestellNr");
			RegisterColumn((int) Columns.ZahlungsArt, "kZahlungsArt");
			RegisterColumn((int) Columns.LieferAdresse, "kLieferAdresse");
			RegisterColumn((int) Columns.RechnungsAdresse, "kRechnungsAdresse");
			RegisterColumn((int) Columns.IGL, "nIGL");
			RegisterColumn((int) Columns.UStFrei, "nUStFrei");
			RegisterColumn((int) Columns.Status, "cStatus");
			RegisterColumn((int) Columns.VersandMail, "dVersandMail");
			RegisterColumn((int) Columns.ZahlungsMail, "dZahlungsMail");
			RegisterColumn((int) Columns.UserName, "cUserName");
			RegisterColumn((int) Columns.Verwendungszweck, "cVerwendungszweck");
			RegisterColumn((int) Columns.Skonto, "fSkonto");
			RegisterColumn((int) Columns.Color, "kColor");
			RegisterColumn((int) Columns.Storno, "nStorno");
			RegisterColumn((int) Columns.ModulID, "cModulID");
			RegisterColumn((int) Columns.ZahlungsTyp, "nZahlungsTyp");
			RegisterColumn((int) Columns.HatUpload, "nHatUpload");
			RegisterColumn((int) Columns.ZusatzGewicht, "fZusatzGewicht");
			RegisterColumn((int) Columns.KomplettAusgeliefert, "nKomplettAusgeliefert");
			RegisterColumn((int) Columns.Bezahlt, "dBezahlt");
			RegisterColumn((int) Columns.SplitBestellung, "kSplitBestellung");
			RegisterColumn((int) Columns.PUIZahlungsdaten, "cPUIZahlungsdaten");
			RegisterColumn((int) Columns.Prio, "nPrio");
			RegisterColumn((int) Columns.VersandlandISO, "cVersandlandISO");
			RegisterColumn((int) Columns.UstId, "cUstId");
			RegisterColumn((int) Columns.Premium, "nPremium");
			RegisterColumn((int) Columns.VersandlandWaehrung, "cVersandlandWaehrung");
			RegisterColumn((int) Columns.VersandlandWaehrungFaktor, "fVersandlandWaehrungFaktor");
			RegisterColumn((int) Columns.RueckhalteGrund, "kRueckhalteGrund");
			RegisterColumn((int) Columns.Jfoid, "cJfoid");
			RegisterColumn((int) Columns.FulfillmentLieferant, "kFulfillmentLieferant");
			RegisterColumn((int) Columns.Kundenauftragsnummer, "cKundenauftragsnummer");
			RegisterColumn((int) Columns.IstExterneRechnung, "nIstExterneRechnung");
			RegisterColumn((int) Columns.AmazonServiceLevel, "cAmazonServiceLevel");
			RegisterColumn((int) Columns.IstReadOnly, "nIstReadOnly");
			RegisterColumn((int) Columns.Kampagne, "cKampagne");
			RegisterColumn((int) Columns.KampagneParam, "cKampagneParam");
			RegisterColumn((int) Columns.KampagneName, "cKampagneName");
			RegisterColumn((int) Columns.UserAgent, "cUserAgent");
			RegisterColumn((int) Columns.Referrer, "cReferrer");
			RegisterColumn((int) Columns.MaxLiefertage, "nMaxLiefertage");
		}

		#endregion

		#region Retrieval

		/// <summary>
		/// Selects orders whose KomplettAusgeliefert column matches false, returned as a list from
		/// Execute; no other condition or ordering is added.
		/// </summary>
		public static List<TBestellung> GetNonSent(DatabaseConnector wawi)
		{
			return wawi.Select<TBestellung>()
				.Where(Columns.KomplettAusgeliefert, false)
				.Execute();
		}

		/// <summary>
		/// Resolves wawiId in three steps and returns a Bestellung in every case: first a direct
		/// match on the key column, then the id that TBestellungAlt.GetNewWawiOrderId maps it to,
		/// and finally a new TBestellung holding only that Id.
		/// </summary>
		public static Common.Interface.Bestellung GetBestellung(DatabaseConnector wawi, long wawiId)
		{
			var tbestellung = wawi.Select<TBestellung>()
				.Where(Columns.ID, wawiId)
				.ExecuteFirst();

			// A null from ExecuteFirst is treated as no match and moves on to the mapping step.
			if (tbestellung != null)
				return tbestellung.ToBestellung(wawi);

			// Errors from the id mapping or its follow-up query are swallowed, so a failed lookup
			// falls through to the placeholder below instead of propagating to the caller.
			try
			{
				var altid = TBestellungAlt.GetNewWawiOrderId(wawi, wawiId);

				// A mapped id of 0 or less counts as no mapping and skips the second query.
				if (altid > 0)
					tbestellung = wawi.Select<TBestellung>()
						.Where(Columns.ID, altid)
						.ExecuteFirst();
			}
			catch
			{
				// ignored
			}


			if (tbestellung != null)
				return tbestellung.ToBestellung(wawi);

			// With no row found, a fresh TBestellung with only Id set is converted. The caller
			// still gets a Bestellung whose WawiId equals wawiId, and ToBestellung(wawi) still
			// runs its customer, address and payment lookups for it.
			var order = new TBestellung
			{
				Id = wawiId
			};

			return order.ToBestellung(wawi);
		}

		/// <summary>
		/// Finds the order for a shop order by trying several InetBestellNr texts in turn, each
		/// first directly and then through TBestellungAlt. It returns the first hit, or null when
		/// every attempt misses.
		/// </summary>
		public static TBestellung GetByShopId(
			DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Common.Interface.Bestellung bestellung)
		{
			// Settings are loaded per shop from the unicorn connection; strangmvorh is true only
			// for the AppendToId strategy.
			var settings = SettingsConnector.LoadSettings(unicorn, shop);
			var bverh = settings.UseMarketplaceOrderId;
			var strangmvorh = settings.UseMarketplaceOrderIdStrategy == ShopSettings.UseMarketplaceOrderIdStrategyEnum.AppendToId;

			string id;
			// With AppendToId, the shop id and marketplace are joined by one space; for example,
			// ShopId "4711" with Marketplace "DE" gives "4711 DE".
			if (strangmvorh)
				id = bestellung.ShopId + " " + bestellung.Shop.Marketplace;
			else
				id = bestellung.ShopId;

			// InetBestellNr must equal the whole text id for a match.
			var wawiOrder = wawi.Select<TBestellung>()
				.Where(Columns.InetBestellNr, id)
				.ExecuteFirst();

			if (wawiOrder != null) return wawiOrder;

			// Each fallback block maps the same text id through TBestellungAlt.GetNewWawiOrderId
			// and re-queries by key when the result is positive. Exceptions are ignored so the
			// next attempt still runs.
			try
			{
				var altid = TBestellungAlt.GetNewWawiOrderId(wawi, id);

				if (altid > 0)
				{
					wawiOrder = wawi.Select<TBestellung>()
						.Where(Columns.ID, altid)
						.ExecuteFirst();

					if (wawiOrder != null)
						return wawiOrder;
				}
			}
			catch
			{
				// ignored
			}

			// The id is rebuilt from strangmvorh alone: with or without UseMarketplaceOrderId,
			// AppendToId yields ShopId plus a space plus Marketplace, and any other strategy
			// yields ShopId.
			if (bverh)
			{
				if (strangmvorh)
					id = bestellung.ShopId + " " + bestellung.Shop.Marketplace;
				else
					id = bestellung.ShopId;
			}
			else
			{
				if (strangmvorh)
					id = bestellung.ShopId + " " + bestellung.Shop.Marketplace;
				else
					id = bestellung.ShopId;
			}

			wawiOrder = wawi.Select<TBestellung>()
				.Where(Columns.InetBestellNr, id)
				.ExecuteFirst();

			if (wawiOrder != null) return wawiOrder;

			try
			{
				var altid = TBestellungAlt.GetNewWawiOrderId(wawi, id);

				if (altid > 0)
				{
					wawiOrder = wawi.Select<TBestellung>()
						.Where(Columns.ID, altid)
						.ExecuteFirst();

					if (wawiOrder != null) return wawiOrder;
				}
			}
			catch
			{
				// ignored
			}

			// The third attempt ignores the strategy and searches the bare ShopId, such as "4711",
			// which reaches orders stored without the marketplace suffix.
			id = bestellung.ShopId;

			wawiOrder = wawi.Select<TBestellung>()
				.Where(Columns.InetBestellNr, id)
				.ExecuteFirst();

			if (wawiOrder != null) return wawiOrder;

			try
			{
				var altid = TBestellungAlt.GetNewWawiOrderId(wawi, id);

				if (altid > 0)
				{
					wawiOrder = wawi.Select<TBestellung>()
						.Where(Columns.ID, altid)
						.ExecuteFirst();

					if (wawiOrder != null) return wawiOrder;
				}
			}
			catch
			{
				// ignored
			}

			// The fourth attempt searches the joined form regardless of strategy, such as "4711
			// DE", which reaches orders stored with the suffix when the strategy says otherwise.
			id = bestellung.ShopId + " " + bestellung.Shop.Marketplace;

			wawiOrder = wawi.Select<TBestellung>()
				.Where(Columns.InetBestellNr, id)
				.ExecuteFirst();

			if (wawiOrder != null) return wawiOrder;

			try
			{
				var altid = TBestellungAlt.GetNewWawiOrderId(wawi, id);

				if (altid > 0)
				{
					wawiOrder = wawi.Select<TBestellung>()
						.Where(Columns.ID, altid)
						.ExecuteFirst();

					if (wawiOrder != null) return wawiOrder;
				}
			}
			catch
			{
				// ignored
			}

			// Reached only when every direct and mapped attempt found nothing, so callers must
			// handle a null result.
			return null;
		}

		/// <summary>
		/// Builds a Bestellung from this row's own cells only, with no database access: WawiId,
		/// currency, shipping cost, order and delivery dates, merchant remark and shop order
		/// number.
		/// </summary>
		public Common.Interface.Bestellung ToBestellung()
		{
			var bestellung = new Common.Interface.Bestellung();
			bestellung.WawiId = Id;

			bestellung.Waehrung = Waehrung.MapFromIso();
			// VersandBruttoPreis is copied unchanged; Faktor is not applied to it.
			bestellung.Versandkosten = VersandBruttoPreis;

			bestellung.Bestelldatum = Erstellt;
			bestellung.Lieferdatum = Lieferdatum;


			bestellung.Händlerbemerkung = Anmerkung;
			// The shop's order number InetBestellNr becomes ShopId, not BestellNr.
			bestellung.ShopId = InetBestellNr;

			return bestellung;
		}

		/// <summary>
		/// Runs the cell mapping first because GetKunde and GetAnschrift receive the Bestellung
		/// built so far, including its WawiId. The payment type comes from this row's ZahlungsArt.
		/// </summary>
		public Common.Interface.Bestellung ToBestellung(DatabaseConnector wawi)
		{
			var bestellung = ToBestellung();

			bestellung.Kunde = TRechnungsadresse.GetKunde(wawi, bestellung);
			bestellung.Lieferanschrift = TLieferadresse.GetAnschrift(wawi, bestellung);
			bestellung.Zahlungsart = TZahlungsart.GetZahlungsart(wawi, ZahlungsArt);

			return bestellung;
		}

		#endregion
	}
}
