/*
 * Wraps stored procedures for orders, order positions, customers, addresses, attributes, and key
 * or number generation, all reached through a DatabaseConnector. Each method maps an entity's
 * fields into either a list of named, typed Parameter objects or a name-to-value dictionary.
 * Before the list is handed to ExecuteProcedure, null strings get fallbacks and strings pass
 * through TextUtils.Cut with a length limit. Create methods seed an output parameter and
 * afterwards copy any non-null value it holds into the entity's Id, so the caller's object carries
 * the new key. The class keeps no state, so calls only depend on each other through keys: a
 * position sends the order key held in Bestellung_kBestellung, which the caller can take from the
 * Id that BestellungAnlegen writes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
namespace Draderel.Wawi.JTL.Procedures {
	/// <summary>
	/// Static class with no fields; every method takes the connector as its first argument, so the
	/// caller decides which database each call runs against.
	/// </summary>
	public static class Wawi {
		/// <summary>
		/// Calls spBestellungEckdatenAktualisieren for one order through the dictionary overload,
		/// with no output list and no timeout argument. xBestellungen is sent as null alongside
		/// kBestellung, and nKomplettAusgeliefertNichtBerechnen is fixed at 0.
		/// </summary>
		public static void BestellungEckdatenAktualisieren (DatabaseConnector wawi, long bestellungId) {
			wawi.ExecuteProcedure ("spBestellungEckdatenAktualisieren", new Dictionary<string, object> {
				{
					"xBestellungen", null
				},
				{
					"kBestellung", bestellungId
				},
				{
					"nKomplettAusgeliefertNichtBerechnen", 0
				}
			});
		}
		/// <summary>
		/// Asks spGetAndUpdatePK for a key for the table named in cName and returns it as a long.
		/// The result is read from the kId output parameter after the call. When that parameter's
		/// Value is null afterwards, the method returns 0, so a 0 result means no value came back.
		/// </summary>
		public static long GetAndUpdatePk (DatabaseConnector wawi, string tablename) {
			// Starts at 0; this value seeds the output parameter and is also what the method
			// returns when the output comes back null.
			long id = 0;
			List<Parameter> inputParameters = new List<Parameter> {
				new Parameter {
					Name = "cName",
					Value = tablename,
					Type = System.Data.SqlDbType.VarChar
				}
			};
			// Output list with a single kId entry whose Value starts as the boxed 0 from id; the
			// parameter is typed Int (32-bit) even though the method returns long.
			List<Parameter> outputParameters = new List<Parameter> {
				new Parameter {
					Name = "kId",
					Value = id,
					Type = System.Data.SqlDbType.Int
				}
			};
			wawi.ExecuteProcedure ("spGetAndUpdatePK", inputParameters, outputParameters, 5);
			// Looks the entry up by name in the same list object that was passed to
			// ExecuteProcedure. First cannot run on an empty sequence because the list was built
			// with a kId entry. Convert.ToInt64 widens the boxed numeric value, e.g. an int 42
			// becomes 42L.
			var value = outputParameters.Where (o => o.Name.Equals ("kId")).Select (o => o.Value).First ();
			if (value != null)
				id = Convert.ToInt64 (value);
			return id;
		}
		/// <summary>
		/// Inserts a new order through spBestellungAnlegen from the fields of tBestellung. The
		/// caller's object changes in two ways: Premium is forced to false, and Id is overwritten
		/// whenever the procedure hands back a non-null key.
		/// </summary>
		public static void BestellungAnlegen (DatabaseConnector wawi, TBestellung tBestellung) {
			// Set on the caller's object before the list is built, so nPremium is always sent as
			// false no matter what the caller had set.
			tBestellung.Premium = false;
			// Fallbacks for null values: Type becomes "B" and Beschreibung and Inet become "N",
			// each with a Cut limit of 1. Waehrung becomes "EUR" with a limit of 20, and the other
			// cut strings become string.Empty. A null Erstellt is replaced by DateTime.Now at the
			// moment the list is built. A Firma of 0 or less is sent as 1, so Firma = 0 sends
			// kFirma = 1 while Firma = 3 sends 3.
			List<Parameter> parameters = new List<Parameter> {
				new Parameter {
					// Cut uses Points.Begin for cBestellNr (40), cType, cBeschreibung and cInet (1
					// each) and cInetBestellnr (50), and Points.Middle for the rest, e.g.
					// cAnmerkung (4500), cErloeskonto (64) and most others (255). VersandlandISO,
					// UstId, Kundenauftragsnummer, AmazonServiceLevel, the Kampagne fields,
					// UserAgent and Referrer are passed as they are without Cut. cJfoid is always
					// null, and UStFrei is cast to int before being sent as TinyInt.
					Name = "kRechnung",
					Value = tBestellung.Rechnung_kRechnung,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kBenutzer",
					Value = tBestellung.Benutzer_kBenutzer,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kAdresse",
					Value = tBestellung.Adresse_kAdresse,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kText",
					Value = tBestellung.Text_kText,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kKunde",
					Value = tBestellung.Kunde_kKunde,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cBestellNr",
					Value = TextUtils.Cut (tBestellung.BestellNr ?? string.Empty, 40, Points.Begin, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cType",
					Value = TextUtils.Cut (tBestellung.Type ?? "B", 1, Points.Begin, true),
					Type = System.Data.SqlDbType.Char
				},
				new Parameter {
					Name = "cAnmerkung",
					Value = TextUtils.Cut (tBestellung.Anmerkung ?? string.Empty, 4500, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "dErstellt",
					Value = tBestellung.Erstellt ?? DateTime.Now,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "nZahlungsziel",
					Value = tBestellung.Zahlungsziel,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "kVersandArt",
					Value = tBestellung.VersandArt_kVersandArt,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "fVersandBruttoPreis",
					Value = tBestellung.VersandBruttoPreis,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "fRabatt",
					Value = tBestellung.Rabatt,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "kInetBestellung",
					Value = tBestellung.InetBestellung,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cVersandInfo",
					Value = TextUtils.Cut (tBestellung.VersandInfo ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "dVersandt",
					Value = tBestellung.Versandt,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "cIdentCode",
					Value = TextUtils.Cut (tBestellung.IdentCode ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cBeschreibung",
					Value = TextUtils.Cut (tBestellung.Beschreibung ?? "N", 1, Points.Begin, true),
					Type = System.Data.SqlDbType.Char
				},
				new Parameter {
					Name = "cInet",
					Value = TextUtils.Cut (tBestellung.Inet ?? "N", 1, Points.Begin, true),
					Type = System.Data.SqlDbType.Char
				},
				new Parameter {
					Name = "dLieferdatum",
					Value = tBestellung.Lieferdatum,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "kBestellHinweis",
					Value = tBestellung.BestellHinweis,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cErloeskonto",
					Value = TextUtils.Cut (tBestellung.Erloeskonto ?? string.Empty, 64, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cWaehrung",
					Value = TextUtils.Cut (tBestellung.Waehrung ?? "EUR", 20, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "fFaktor",
					Value = tBestellung.Faktor,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "kShop",
					Value = tBestellung.Shop,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kFirma",
					Value = (tBestellung.Firma > 0 ? tBestellung.Firma : 1),
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kLogistik",
					Value = tBestellung.Logistik,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nPlatform",
					Value = tBestellung.Platform,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "kSprache",
					Value = tBestellung.Sprache,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "fGutschein",
					Value = tBestellung.Gutschein,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "dGedruckt",
					Value = tBestellung.Gedruckt,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "dMailVersandt",
					Value = tBestellung.MailVersandt,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "cInetBestellnr",
					Value = TextUtils.Cut (tBestellung.InetBestellNr ?? string.Empty, 50, Points.Begin, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "kZahlungsArt",
					Value = tBestellung.ZahlungsArt,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kLieferAdresse",
					Value = tBestellung.LieferAdresse,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kRechnungsAdresse",
					Value = tBestellung.RechnungsAdresse,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nIGL",
					Value = tBestellung.IGL,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "nUStFrei",
					Value = (int) tBestellung.UStFrei,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "cStatus",
					Value = TextUtils.Cut (tBestellung.Status ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "dVersandMail",
					Value = tBestellung.VersandMail,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "dZahlungsMail",
					Value = tBestellung.ZahlungsMail,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "cUserName",
					Value = TextUtils.Cut (tBestellung.UserName ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cVerwendungszweck",
					Value = TextUtils.Cut (tBestellung.Verwendungszweck ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "fSkonto",
					Value = tBestellung.Skonto,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "kColor",
					Value = tBestellung.Color,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nStorno",
					Value = tBestellung.Storno,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "cModulID",
					Value = TextUtils.Cut (tBestellung.ModulID ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nZahlungsTyp",
					Value = tBestellung.ZahlungsTyp,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nHatUpload",
					Value = tBestellung.HatUpload,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "fZusatzGewicht",
					Value = tBestellung.ZusatzGewicht,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "nKomplettAusgeliefert",
					Value = tBestellung.KomplettAusgeliefert,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "dBezahlt",
					Value = tBestellung.Bezahlt,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "kSplitBestellung",
					Value = tBestellung.SplitBestellung,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cPUIZahlungsdaten",
					Value = tBestellung.PUIZahlungsdaten ?? string.Empty,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nPrio",
					Value = tBestellung.Prio,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "cVersandlandISO",
					Value = tBestellung.VersandlandISO,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cUstId",
					Value = tBestellung.UstId,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nPremium",
					Value = tBestellung.Premium,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "kRueckhalteGrund",
					Value = tBestellung.RueckhalteGrund,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cJfoid",
					Value = null,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "kFulfillmentLieferant",
					Value = tBestellung.FulfillmentLieferant,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cKundenauftragsnummer",
					Value = tBestellung.Kundenauftragsnummer,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cAmazonServiceLevel",
					Value = tBestellung.AmazonServiceLevel,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nIstReadOnly",
					Value = tBestellung.IstReadOnly,
					Type = System.Data.SqlDbType.Bit
				},
				new Parameter {
					Name = "nIstExterneRechnung",
					Value = tBestellung.IstExterneRechnung,
					Type = System.Data.SqlDbType.Bit
				},
				new Parameter {
					Name = "cKampagne",
					Value = tBestellung.Kampagne,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cKampagneParam",
					Value = tBestellung.KampagneParam,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cKampagneName",
					Value = tBestellung.KampagneName,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cUserAgent",
					Value = tBestellung.UserAgent,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cReferrer",
					Value = tBestellung.Referrer,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nMaxLiefertage",
					Value = tBestellung.MaxLiefertage,
					Type = System.Data.SqlDbType.Int
				}
			};
			// kBestellung is seeded with the current tBestellung.Id, so the entity's existing
			// value is the starting value of the output parameter.
			List<Parameter> outputParameters = new List<Parameter> {
				new Parameter {
					Name = "kBestellung",
					Value = tBestellung.Id,
					Type = System.Data.SqlDbType.Int
				}
			};
			// The final argument, a command timeout of 5, is passed identically to every procedure call in this class.
			wawi.ExecuteProcedure("spBestellungAnlegen", parameters, outputParameters, 5);
			// Reads the output back by name. A null Value leaves tBestellung.Id unchanged;
			// otherwise a returned 1234, for example, sets Id to 1234L.
			var value = outputParameters.Where (o => o.Name.Equals ("kBestellung")).Select (o => o.Value).First ();
			if (value != null)
				tBestellung.Id = Convert.ToInt64 (value);
		}
		/// <summary>
		/// Updates an existing order through spBestellungAendern. It sends the same field mapping
		/// as BestellungAnlegen, with a null xBestellung and the order key from tBestellung.Id in
		/// front. tBestellung.Id must therefore already hold the order's key. No output is read, so
		/// the entity keeps its Id.
		/// </summary>
		public static void BestellungAendern (DatabaseConnector wawi, TBestellung tBestellung, ShopSettings shopSettings, DatabaseConnector unicorn, UShop shop, Bestellung bestellung) {
			// As in BestellungAnlegen, Premium is forced to false on the caller's object, so an
			// update always sends nPremium as false.
			tBestellung.Premium = false;
			// This list duplicates BestellungAnlegen's fields, fallbacks and Cut limits one for
			// one. A field added or changed in one method has to be mirrored in the other to keep
			// inserts and updates consistent.
			List<Parameter> parameterList = new List<Parameter> {
				new Parameter {
					// xBestellung is sent as null; the next entry, kBestellung, carries
					// tBestellung.Id typed as Int.
					Name = "xBestellung",
					Value = null,
					Type = System.Data.SqlDbType.Xml
				},
				new Parameter {
					Name = "kBestellung",
					Value = tBestellung.Id,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kRechnung",
					Value = tBestellung.Rechnung_kRechnung,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kBenutzer",
					Value = tBestellung.Benutzer_kBenutzer,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kAdresse",
					Value = tBestellung.Adresse_kAdresse,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kText",
					Value = tBestellung.Text_kText,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kKunde",
					Value = tBestellung.Kunde_kKunde,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cBestellNr",
					Value = TextUtils.Cut (tBestellung.BestellNr ?? string.Empty, 40, Points.Begin, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cType",
					Value = TextUtils.Cut (tBestellung.Type ?? "B", 1, Points.Begin, true),
					Type = System.Data.SqlDbType.Char
				},
				new Parameter {
					Name = "cAnmerkung",
					Value = TextUtils.Cut (tBestellung.Anmerkung ?? string.Empty, 4500, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "dErstellt",
					Value = tBestellung.Erstellt ?? DateTime.Now,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "nZahlungsziel",
					Value = tBestellung.Zahlungsziel,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "kVersandArt",
					Value = tBestellung.VersandArt_kVersandArt,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "fVersandBruttoPreis",
					Value = tBestellung.VersandBruttoPreis,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "fRabatt",
					Value = tBestellung.Rabatt,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "kInetBestellung",
					Value = tBestellung.InetBestellung,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cVersandInfo",
					Value = TextUtils.Cut (tBestellung.VersandInfo ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "dVersandt",
					Value = tBestellung.Versandt,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "cIdentCode",
					Value = TextUtils.Cut (tBestellung.IdentCode ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cBeschreibung",
					Value = TextUtils.Cut (tBestellung.Beschreibung ?? "N", 1, Points.Begin, true),
					Type = System.Data.SqlDbType.Char
				},
				new Parameter {
					Name = "cInet",
					Value = TextUtils.Cut (tBestellung.Inet ?? "N", 1, Points.Begin, true),
					Type = System.Data.SqlDbType.Char
				},
				new Parameter {
					Name = "dLieferdatum",
					Value = tBestellung.Lieferdatum,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "kBestellHinweis",
					Value = tBestellung.BestellHinweis,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cErloeskonto",
					Value = TextUtils.Cut (tBestellung.Erloeskonto ?? string.Empty, 64, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cWaehrung",
					Value = TextUtils.Cut (tBestellung.Waehrung ?? "EUR", 20, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "fFaktor",
					Value = tBestellung.Faktor,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "kShop",
					Value = tBestellung.Shop,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kFirma",
					Value = (tBestellung.Firma > 0 ? tBestellung.Firma : 1),
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kLogistik",
					Value = tBestellung.Logistik,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nPlatform",
					Value = tBestellung.Platform,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "kSprache",
					Value = tBestellung.Sprache,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "fGutschein",
					Value = tBestellung.Gutschein,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "dGedruckt",
					Value = tBestellung.Gedruckt,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "dMailVersandt",
					Value = tBestellung.MailVersandt,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "cInetBestellnr",
					Value = TextUtils.Cut (tBestellung.InetBestellNr ?? string.Empty, 50, Points.Begin, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "kZahlungsArt",
					Value = tBestellung.ZahlungsArt,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kLieferAdresse",
					Value = tBestellung.LieferAdresse,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kRechnungsAdresse",
					Value = tBestellung.RechnungsAdresse,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nIGL",
					Value = tBestellung.IGL,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "nUStFrei",
					Value = (int) tBestellung.UStFrei,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "cStatus",
					Value = TextUtils.Cut (tBestellung.Status ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "dVersandMail",
					Value = tBestellung.VersandMail,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "dZahlungsMail",
					Value = tBestellung.ZahlungsMail,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "cUserName",
					Value = TextUtils.Cut (tBestellung.UserName ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cVerwendungszweck",
					Value = TextUtils.Cut (tBestellung.Verwendungszweck ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "fSkonto",
					Value = tBestellung.Skonto,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "kColor",
					Value = tBestellung.Color,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nStorno",
					Value = tBestellung.Storno,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "cModulID",
					Value = TextUtils.Cut (tBestellung.ModulID ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nZahlungsTyp",
					Value = tBestellung.ZahlungsTyp,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nHatUpload",
					Value = tBestellung.HatUpload,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "fZusatzGewicht",
					Value = tBestellung.ZusatzGewicht,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "nKomplettAusgeliefert",
					Value = tBestellung.KomplettAusgeliefert,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "dBezahlt",
					Value = tBestellung.Bezahlt,
					Type = System.Data.SqlDbType.DateTime
				},
				new Parameter {
					Name = "kSplitBestellung",
					Value = tBestellung.SplitBestellung,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cPUIZahlungsdaten",
					Value = tBestellung.PUIZahlungsdaten ?? string.Empty,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nPrio",
					Value = tBestellung.Prio,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "cVersandlandISO",
					Value = tBestellung.VersandlandISO,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cUstId",
					Value = tBestellung.UstId,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nPremium",
					Value = tBestellung.Premium,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "kRueckhalteGrund",
					Value = tBestellung.RueckhalteGrund,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cJfoid",
					Value = null,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "kFulfillmentLieferant",
					Value = tBestellung.FulfillmentLieferant,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cKundenauftragsnummer",
					Value = tBestellung.Kundenauftragsnummer,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cAmazonServiceLevel",
					Value = tBestellung.AmazonServiceLevel,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nIstReadOnly",
					Value = tBestellung.IstReadOnly,
					Type = System.Data.SqlDbType.Bit
				},
				new Parameter {
					Name = "nIstExterneRechnung",
					Value = tBestellung.IstExterneRechnung,
					Type = System.Data.SqlDbType.Bit
				},
				new Parameter {
					Name = "cKampagne",
					Value = tBestellung.Kampagne,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cKampagneParam",
					Value = tBestellung.KampagneParam,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cKampagneName",
					Value = tBestellung.KampagneName,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cUserAgent",
					Value = tBestellung.UserAgent,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cReferrer",
					Value = tBestellung.Referrer,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nMaxLiefertage",
					Value = tBestellung.MaxLiefertage,
					Type = System.Data.SqlDbType.Int
				}
			};
			List<Parameter> parameters = parameterList;
			// An empty output list is passed, so nothing is read back after the call.
			wawi.ExecuteProcedure ("spBestellungAendern", parameters, new List<Parameter> (), 5);
		}
		/// <summary>
		/// Deletes one order by key through the dictionary overload, with xBestellung null and
		/// kBestellung set to id; there is no output list or timeout argument.
		/// </summary>
		public static void BestellungLoeschen (DatabaseConnector wawi, long id) {
			wawi.ExecuteProcedure ("spBestellungLoeschen", new Dictionary<string, object> {
				{
					"xBestellung", null
				},
				{
					"kBestellung", id
				}
			});
		}
		/// <summary>
		/// Inserts one order position through spBestellposAnlegen and stores the generated key in
		/// tBestellpos.Id when the output is non-null. Bestellung_kBestellung has to carry the
		/// parent order's key, for example the Id that BestellungAnlegen wrote back.
		/// </summary>
		public static void BestellposAnlegen (DatabaseConnector wawi, TBestellpos tBestellpos) {
			// nAnzahl is typed Decimal like the price fields, so fractional quantities are passed
			// as they are; nEckDatenNichtAktualisieren is always sent as 0.
			List<Parameter> parameters = new List<Parameter> {
				new Parameter {
					// Cut uses Points.Begin for cString (255), cArtNr (100), cUnique (30) and
					// cTransactionID (255), and Points.Middle for cHinweis (2000) and for
					// cOrderItemId and cItemId (255 each).
					Name = "kArtikel",
					Value = tBestellpos.Artikel_kArtikel,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kBestellung",
					Value = tBestellpos.Bestellung_kBestellung,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "fVKPreis",
					Value = tBestellpos.VKPreis,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "fMwSt",
					Value = tBestellpos.MwSt,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "nAnzahl",
					Value = tBestellpos.Anzahl,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "fRabatt",
					Value = tBestellpos.Rabatt,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "cString",
					Value = TextUtils.Cut (tBestellpos.String ?? string.Empty, 255, Points.Begin, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "fVKNetto",
					Value = tBestellpos.VKNetto,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "cArtNr",
					Value = TextUtils.Cut (tBestellpos.ArtNr ?? string.Empty, 100, Points.Begin, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nType",
					Value = tBestellpos.Type,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "cHinweis",
					Value = TextUtils.Cut (tBestellpos.Hinweis, 2000, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nHatUpload",
					Value = tBestellpos.HatUpload,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cUnique",
					Value = TextUtils.Cut (tBestellpos.Unique, 30, Points.Begin, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "kKonfigitem",
					Value = tBestellpos.Konfigitem,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nDropshipping",
					Value = tBestellpos.Dropshipping,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "fEkNetto",
					Value = tBestellpos.EKNetto,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "cOrderItemId",
					Value = TextUtils.Cut (tBestellpos.OrderItemId ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cItemId",
					Value = TextUtils.Cut (tBestellpos.ItemID ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cTransactionID",
					Value = TextUtils.Cut (tBestellpos.TransactionID ?? string.Empty, 255, Points.Begin, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "kAmazonBestellungPos",
					Value = tBestellpos.AmazonBestellungPos,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nSort",
					Value = tBestellpos.Sort,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kBestellStueckliste",
					Value = tBestellpos.BestellStueckliste,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nEckDatenNichtAktualisieren",
					Value = 0,
					Type = System.Data.SqlDbType.Int
				}
			};
			// Seeded with the position's current Id, following the same pattern as the order
			// insert.
			List<Parameter> outputParameters = new List<Parameter> {
				new Parameter {
					Name = "kBestellpos",
					Value = tBestellpos.Id,
					Type = System.Data.SqlDbType.Int
				}
			};
			wawi.ExecuteProcedure ("spBestellposAnlegen", parameters, outputParameters, 5);
			// Same read-back as in BestellungAnlegen: a null value keeps the old Id, and any other
			// value is converted with Convert.ToInt64.
			var value = outputParameters.Where (o => o.Name.Equals ("kBestellpos")).Select (o => o.Value).First ();
			if (value != null)
				tBestellpos.Id = Convert.ToInt64 (value);
		}
		/// <summary>
		/// Updates an existing position through spBestellposAendern, with tBestellpos.Id selecting
		/// it through kBestellpos. The list repeats BestellposAnlegen's mapping with xBestellpos
		/// null in front and one extra field at the end, cEinheit, which is passed without Cut.
		/// Changes to the mapping have to be made in both methods.
		/// </summary>
		public static void BestellposAendern (DatabaseConnector wawi, TBestellpos tBestellpos) {
			List<Parameter> parameters = new List<Parameter> {
				new Parameter {
					Name = "xBestellpos",
					Value = null,
					Type = System.Data.SqlDbType.Xml
				},
				new Parameter {
					Name = "kBestellpos",
					Value = tBestellpos.Id,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kArtikel",
					Value = tBestellpos.Artikel_kArtikel,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kBestellung",
					Value = tBestellpos.Bestellung_kBestellung,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "fVKPreis",
					Value = tBestellpos.VKPreis,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "fMwSt",
					Value = tBestellpos.MwSt,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "nAnzahl",
					Value = tBestellpos.Anzahl,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "fRabatt",
					Value = tBestellpos.Rabatt,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "cString",
					Value = TextUtils.Cut (tBestellpos.String ?? string.Empty, 255, Points.Begin, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "fVKNetto",
					Value = tBestellpos.VKNetto,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "cArtNr",
					Value = TextUtils.Cut (tBestellpos.ArtNr ?? string.Empty, 100, Points.Begin, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nType",
					Value = tBestellpos.Type,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "cHinweis",
					Value = TextUtils.Cut (tBestellpos.Hinweis, 2000, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "nHatUpload",
					Value = tBestellpos.HatUpload,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cUnique",
					Value = TextUtils.Cut (tBestellpos.Unique, 30, Points.Begin, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "kKonfigitem",
					Value = tBestellpos.Konfigitem,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nDropshipping",
					Value = tBestellpos.Dropshipping,
					Type = System.Data.SqlDbType.TinyInt
				},
				new Parameter {
					Name = "fEkNetto",
					Value = tBestellpos.EKNetto,
					Type = System.Data.SqlDbType.Decimal
				},
				new Parameter {
					Name = "cOrderItemId",
					Value = TextUtils.Cut (tBestellpos.OrderItemId ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cItemId",
					Value = TextUtils.Cut (tBestellpos.ItemID ?? string.Empty, 255, Points.Middle, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "cTransactionID",
					Value = TextUtils.Cut (tBestellpos.TransactionID ?? string.Empty, 255, Points.Begin, true),
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "kAmazonBestellungPos",
					Value = tBestellpos.AmazonBestellungPos,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nSort",
					Value = tBestellpos.Sort,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "kBestellStueckliste",
					Value = tBestellpos.BestellStueckliste,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "nEckDatenNichtAktualisieren",
					Value = 0,
					Type = System.Data.SqlDbType.Int
				},
				new Parameter {
					Name = "cEinheit",
					Value = tBestellpos.Einheit,
					Type = System.Data.SqlDbType.VarChar
				}
			};
			// No output parameters are collected, so this call leaves the entity unchanged.
			wawi.ExecuteProcedure ("spBestellposAendern", parameters, new List<Parameter> (), 5);
		}
		/// <summary>
		/// Deletes one position by key through the dictionary overload; xBestellpos is null and
		/// kBestellpos carries id.
		/// </summary>
		public static void BestellposLoeschen (DatabaseConnector wawi, long id) {
			wawi.ExecuteProcedure ("spBestellposLoeschen", new Dictionary<string, object> {
				{
					"xBestellpos", null
				},
				{
					"kBestellpos", id
				}
			});
		}
		/// <summary>
		/// Passes the id list string and the shop id to draderel_spFinishMultiWithRetry unchanged.
		/// The method does no splitting or checking, so the string must already be in the form the
		/// procedure reads.
		/// </summary>
		public static void FinishArtikel (DatabaseConnector wawi, string wawiIdList, long shopId) {
			wawi.ExecuteProcedure ("draderel_spFinishMultiWithRetry", new Dictionary<string, object> {
				{
					"kWawiIdList", wawiIdList
				},
				{
					"kShopId", shopId
				}
			});
		}
		/// <summary>
		/// Category counterpart of FinishArtikel, sending the same two parameters to
		/// draderel_spFinishMultiKatWithRetry.
		/// </summary>
		public static void FinishKategorie (DatabaseConnector wawi, string wawiIdList, long shopId) {
			wawi.ExecuteProcedure ("draderel_spFinishMultiKatWithRetry", new Dictionary<string, object> {
				{
					"kWawiIdList", wawiIdList
				},
				{
					"kShopId", shopId
				}
			});
		}
		/// <summary>
		/// Fetches the next number for the series named in cName and the given company from
		/// spGetNextNummer, and returns it as text. noUpdate is sent as nNoUpdate, true as 1 and
		/// false as 0. When the output comes back null, the result is string.Empty.
		/// </summary>
		public static string GetNextNummer (DatabaseConnector wawi, string tablename, long firma, bool noUpdate = false) {
			// Empty default; it seeds the output parameter and is returned when the procedure
			// yields null.
			string nummer = string.Empty;
			// kFirma is typed BigInt here, unlike the Int used for kFirma in the order procedures.
			List<Parameter> inputParameters = new List<Parameter> {
				new Parameter {
					Name = "cName",
					Value = tablename,
					Type = System.Data.SqlDbType.VarChar
				},
				new Parameter {
					Name = "kFirma",
					Value = firma,
					Type = System.Data.SqlDbType.BigInt
				},
				new Parameter {
					Name = "nNoUpdate",
					Value = ((noUpdate) ? 1 : 0),
					Type = System.Data.SqlDbType.TinyInt
				}
			};
			// Output list holding only cNeueNummer, typed VarChar and seeded with the empty
			// string.
			List<Parameter> outputParameters = new List<Parameter> {
				new Parameter {
					Name = "cNeueNummer",
					Value = nummer,
					Type = System.Data.SqlDbType.VarChar
				}
			};
			wawi.ExecuteProcedure ("spGetNextNummer", inputParameters, outputParameters, 5);
			// Convert.ToString turns the returned value into text, e.g. a numeric 10045 becomes
			// "10045".
			var value = outputParameters.Where (o => o.Name.Equals ("cNeueNummer")).Select (o => o.Value).First ();
			if (value != null)
				nummer = Convert.ToString (value);
			return nummer;
		}
		/// <summary>
		/// Creates a list attribute through spAddAttribut from the entries of werteListe that pass
		/// HasContent(false). Every failure is swallowed: a null werteListe, an exception on one
		/// entry, or an error from the procedure all end silently. The caller cannot tell whether
		/// the attribute was added.
		/// </summary>
		public static void AddAttribut (DatabaseConnector wawi, string gruppe, string name, string beschreibung, List<string> werteListe) {
			try {
				// Holds only the entries that pass the check; the procedure runs only if at least
				// one remains.
				List<string> werte = new List<string> ();
				try {
					// If werteListe is null, the foreach throws; the enclosing catch then leaves
					// werte empty, which skips the call below.
					foreach (string wert in werteListe) {
						// An exception while checking one entry drops just that entry, and the
						// loop goes on with the next.
						try {
							if (wert.HasContent (false))
								werte.Add (wert);
						} catch {}
					}
				} catch {}
				// With no usable values nothing is sent; for example, a list whose entries all
				// fail HasContent produces no database call.
				if (werte.Count > 0) {
					// All values travel as one string in cWertListe, built by Implode with "|" as
					// the separator. kFeldTyp 5 and nIstMehrsprachig 1 distinguish this call from
					// the one in AddFunktionsAttribut.
					List<Parameter> parameters = new List<Parameter> {
						new Parameter {
							// cWertVarChar is always null and kSprache is fixed at 1; nIstStandard
							// and nBezugstyp are fixed at 0.
							Name = "cWertVarChar",
							Value = null,
							Type = System.Data.SqlDbType.NVarChar
						},
						new Parameter {
							Name = "cName",
							Value = name,
							Type = System.Data.SqlDbType.VarChar
						},
						new Parameter {
							Name = "cGruppeName",
							Value = gruppe,
							Type = System.Data.SqlDbType.NVarChar
						},
						new Parameter {
							Name = "cBeschreibung",
							Value = beschreibung,
							Type = System.Data.SqlDbType.NVarChar
						},
						new Parameter {
							Name = "kSprache",
							Value = 1,
							Type = System.Data.SqlDbType.Int
						},
						new Parameter {
							Name = "kFeldTyp",
							Value = 5,
							Type = System.Data.SqlDbType.Int
						},
						new Parameter {
							Name = "nIstStandard",
							Value = 0,
							Type = System.Data.SqlDbType.Int
						},
						new Parameter {
							Name = "nIstMehrsprachig",
							Value = 1,
							Type = System.Data.SqlDbType.Int
						},
						new Parameter {
							Name = "cWertListe",
							Value = werte.Implode ("|", false),
							Type = System.Data.SqlDbType.NVarChar
						},
						new Parameter {
							Name = "nBezugstyp",
							Value = 0,
							Type = System.Data.SqlDbType.Int
						}
					};
					// null is passed as the output list, and no result is read.
					wawi.ExecuteProcedure ("spAddAttribut", parameters, null, 5);
				}
			} catch {}
		}
		/// <summary>
		/// Adds an attribute without a value list through spAddAttribut, using kFeldTyp 3,
		/// nIstMehrsprachig 0 and a null cWertListe; the other values match AddAttribut. Any
		/// exception, including a failed procedure call, is caught and discarded, so the caller
		/// gets no signal.
		/// </summary>
		public static void AddFunktionsAttribut (DatabaseConnector wawi, string gruppe, string name, string beschreibung) {
			try {
				List<Parameter> parameters = new List<Parameter> {
					new Parameter {
						Name = "cWertVarChar",
						Value = null,
						Type = System.Data.SqlDbType.NVarChar
					},
					new Parameter {
						Name = "cName",
						Value = name,
						Type = System.Data.SqlDbType.VarChar
					},
					new Parameter {
						Name = "cGruppeName",
						Value = gruppe,
						Type = System.Data.SqlDbType.NVarChar
					},
					new Parameter {
						Name = "cBeschreibung",
						Value = beschreibung,
						Type = System.Data.SqlDbType.NVarChar
					},
					new Parameter {
						Name = "kSprache",
						Value = 1,
						Type = System.Data.SqlDbType.Int
					},
					new Parameter {
						Name = "kFeldTyp",
						Value = 3,
						Type = System.Data.SqlDbType.Int
					},
					new Parameter {
						Name = "nIstStandard",
						Value = 0,
						Type = System.Data.SqlDbType.Int
					},
					new Parameter {
						Name = "nIstMehrsprachig",
						Value = 0,
						Type = System.Data.SqlDbType.Int
					},
					new Parameter {
						Name = "cWertListe",
						Value = null,
						Type = System.Data.SqlDbType.NVarChar
					},
					new Parameter {
						Name = "nBezugstyp",
						Value = 0,
						Type = System.Data.SqlDbType.Int
					}
				};
				wawi.ExecuteProcedure ("spAddAttribut", parameters, null, 5);
			} catch {}
		}
		/// <summary>
		/// Single-customer overload that wraps the customer in a one-element list and delegates to
		/// the list version.
		/// </summary>
		public static void KundeDelete (DatabaseConnector wawi, TKunde tKunde) {
			KundeDelete (wawi, new List<TKunde> {
				tKunde
			});
		}
		/// <summary>
		/// Deletes all given customers in a single Kunde.spKundeDelete call. The whole list becomes
		/// one parameter through ConvertToSpKundeDelete_Input and GenerateParameter. A null or
		/// empty list returns before any database work.
		/// </summary>
		public static void KundeDelete (DatabaseConnector wawi, List<TKunde> tKundeList) {
			if (tKundeList == null || tKundeList.Count == 0)
				return;
			List<Parameter> parameters = new List<Parameter> {
				TKunde.ConvertToSpKundeDelete_Input (tKundeList).GenerateParameter ()
			};
			wawi.ExecuteProcedure ("Kunde.spKundeDelete", parameters, new List<Parameter> (), 5);
		}
		/// <summary>
		/// Single-customer overload that wraps the customer in a one-element list and delegates to
		/// the list version.
		/// </summary>
		public static void KundeInsert (DatabaseConnector wawi, TKunde tKunde) {
			KundeInsert (wawi, new List<TKunde> {
				tKunde
			});
		}
		/// <summary>
		/// Inserts customers one call at a time, because each call yields exactly one new key
		/// through the out argument. A null or empty list does nothing. If one insert throws,
		/// customers handled earlier already carry their new Id and later ones are not inserted.
		/// </summary>
		public static void KundeInsert (DatabaseConnector wawi, List<TKunde> tKundeList) {
			if (tKundeList == null || tKundeList.Count == 0)
				return;
			foreach (TKunde kunde in tKundeList) {
				// ConvertToSpKundeInsert_Input is called with the argument 1 for every customer.
				List<Parameter> parameters = new List<Parameter> {
					kunde.ConvertToSpKundeInsert_Input (1).GenerateParameter ()
				};
				int kundeId;
				// The out overload delivers the new key as an int, which is then stored in this
				// customer's Id.
				wawi.ExecuteProcedure ("Kunde.spKundeInsert", parameters, out kundeId, 5);
				kunde.Id = kundeId;
			}
		}
		/// <summary>
		/// Single-customer overload; wraps the customer in a list and forwards benutzer unchanged.
		/// </summary>
		public static void KundeUpdate (DatabaseConnector wawi, TKunde tKunde, int benutzer) {
			KundeUpdate (wawi, new List<TKunde> {
				tKunde
			}, benutzer);
		}
		/// <summary>
		/// Updates customers through Kunde.spKundeUpdate, sending benutzer as kBenutzer. It then
		/// copies each customer's contact fields onto that customer's addresses and saves them with
		/// AdresseUpdate. A null or empty list returns before any call.
		/// </summary>
		public static void KundeUpdate (DatabaseConnector wawi, List<TKunde> tKundeList, int benutzer) {
			if (tKundeList == null || tKundeList.Count == 0)
				return;
			foreach (TKunde kunde in tKundeList) {
				// The first parameter is generated from tKundeList through
				// ConvertToSpKundeUpdate_Input, and kBenutzer is added beside it.
				List<Parameter> parameters = new List<Parameter> {
					TKunde.ConvertToSpKundeUpdate_Input (tKundeList).GenerateParameter (),
					new Parameter {
						Name = "kBenutzer",
						Value = benutzer,
						Type = System.Data.SqlDbType.Int
					}
				};
				wawi.ExecuteProcedure ("Kunde.spKundeUpdate", parameters, new List<Parameter> (), 5);
				// When the default-address query returns null or an empty list, all addresses of
				// the customer are loaded instead.
				List<TAdresse> adressen = wawi.Select<TAdresse> ().Where (TAdresse.Columns.Kunde, kunde.Id).Where (TAdresse.Columns.Standard, 1).OrderByDesc (TAdresse.Columns.Kunde).Execute ();
				if (adressen == null || adressen.Count == 0)
					adressen = wawi.Select<TAdresse> ().Where (TAdresse.Columns.Kunde, kunde.Id).OrderByDesc (TAdresse.Columns.Kunde).Execute ();
				// Overwrites the name, contact and location fields of each loaded address with the
				// customer's values; the customer's EMail goes into the address's Mail. Fields not
				// listed here keep what the query returned.
				foreach (TAdresse adresse in adressen) {
					adresse.Firma = kunde.Firma;
					adresse.Anrede = kunde.Anrede;
					adresse.Titel = kunde.Titel;
					adresse.Vorname = kunde.Vorname;
					adresse.Name = kunde.Name;
					adresse.Strasse = kunde.Strasse;
					adresse.PLZ = kunde.PLZ;
					adresse.Ort = kunde.Ort;
					adresse.Land = kunde.Land;
					adresse.Tel = kunde.Tel;
					adresse.Zusatz = kunde.Zusatz;
					adresse.AdressZusatz = kunde.AdressZusatz;
					adresse.PostID = kunde.PostID;
					adresse.Mobil = kunde.Mobil;
					adresse.Mail = kunde.EMail;
					adresse.Fax = kunde.Fax;
					adresse.Bundesland = kunde.Bundesland;
					adresse.ISO = kunde.ISO;
				}
				// Saves the changed addresses in one batch call. An empty list leads to no call,
				// because AdresseUpdate returns early.
				AdresseUpdate (wawi, adressen);
			}
		}
		/// <summary>
		/// Single-address overload that wraps the address in a one-element list.
		/// </summary>
		public static void AdresseDelete (DatabaseConnector wawi, TAdresse tAdresse) {
			AdresseDelete (wawi, new List<TAdresse> {
				tAdresse
			});
		}
		/// <summary>
		/// Deletes all given addresses in one spAdresseDelete call through a single generated
		/// parameter; a null or empty list returns early.
		/// </summary>
		public static void AdresseDelete (DatabaseConnector wawi, List<TAdresse> tAdresseList) {
			if (tAdresseList == null || tAdresseList.Count == 0)
				return;
			List<Parameter> parameters = new List<Parameter> {
				TAdresse.ConvertToSpAdresseDelete_Input (tAdresseList).GenerateParameter ()
			};
			wawi.ExecuteProcedure ("spAdresseDelete", parameters, new List<Parameter> (), 5);
		}
		/// <summary>
		/// Single-address overload that wraps the address in a one-element list.
		/// </summary>
		public static void AdresseInsert (DatabaseConnector wawi, TAdresse tAdresse) {
			AdresseInsert (wawi, new List<TAdresse> {
				tAdresse
			});
		}
		/// <summary>
		/// Inserts addresses one at a time, storing each key returned through the out argument in
		/// that address's Id. As in the customer insert, ConvertToSpAdresseInsert_Input receives 1.
		/// An exception stops the loop and leaves the remaining addresses without an Id.
		/// </summary>
		public static void AdresseInsert (DatabaseConnector wawi, List<TAdresse> tAdresseList) {
			if (tAdresseList == null || tAdresseList.Count == 0)
				return;
			foreach (TAdresse adresse in tAdresseList) {
				List<Parameter> parameters = new List<Parameter> {
					adresse.ConvertToSpAdresseInsert_Input (1).GenerateParameter ()
				};
				int adresseId;
				wawi.ExecuteProcedure ("spAdresseInsert", parameters, out adresseId, 5);
				adresse.Id = adresseId;
			}
		}
		/// <summary>
		/// Single-address overload that wraps the address in a one-element list.
		/// </summary>
		public static void AdresseUpdate (DatabaseConnector wawi, TAdresse tAdresse) {
			AdresseUpdate (wawi, new List<TAdresse> {
				tAdresse
			});
		}
		/// <summary>
		/// Sends the whole list as one parameter to spAdresseUpdate. KundeUpdate calls this after
		/// copying customer fields onto the addresses. A null or empty list returns without a
		/// database call.
		/// </summary>
		public static void AdresseUpdate (DatabaseConnector wawi, List<TAdresse> tAdresseList) {
			if (tAdresseList == null || tAdresseList.Count == 0)
				return;
			List<Parameter> parameters = new List<Parameter> {
				TAdresse.ConvertToSpAdresseUpdate_Input (tAdresseList).GenerateParameter ()
			};
			wawi.ExecuteProcedure ("spAdresseUpdate", parameters, new List<Parameter> (), 5);
		}
	}
}
