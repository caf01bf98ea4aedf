/*
 * Imports a marketplace order into the JTL Wawi database. It first turns the shop settings and the
 * order's payment type into a payment-method name, then finds or creates the matching TZahlungsart
 * row. It then checks whether the unicorn database already knows the order. Known orders go to
 * CheckFlags. New orders get salutations and an address check, then go to CreateBestellung. Orders
 * found only in Wawi are deleted and recreated if they have no positions; otherwise they are
 * re-registered in unicorn along with payment, currency, article mapping and statistics. Every
 * return in this method is true.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Sex;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Procedures;
using Draderel.Wawi.JTL.Table;
using TBestellpos = Draderel.Wawi.JTL.NewTable.TBestellpos;
using TBestellung = Draderel.Wawi.JTL.NewTable.TBestellung;
using TWaehrung = Draderel.Wawi.JTL.NewTable.TWaehrung;
using TZahlungsart = Draderel.Wawi.JTL.NewTable.TZahlungsart;
using Draderel.Wawi.JTL.Workflow;

#endregion

namespace Draderel.Wawi.JTL {
	public partial class JtlConnector : IConnector {
		#region Functions

		#region Interface Functions

		public virtual bool AddBestellung (DatabaseConnector wawi, DatabaseConnector unicorn, Bestellung bestellung, string licence, string haendlerPlz, Land haendlerLand, Sprache sprache, Action<Bestellung> checkAddress, Action<Bestellung> onSuccess, Action<List<ItemError>> onError) {
			UShop shop = unicorn.Select<UShop>().Where(UShop.Columns.Id, bestellung.Shop.Id).ExecuteFirst();
			ShopSettings settings = SettingsConnector.LoadSettings(unicorn, shop, false);
			// With no matching shop nothing is imported, yet the method still returns true.
			if (shop != null) {
				string paymentFull;
				string payment;
				ZahlungsartEinstellung einstellung = new ZahlungsartEinstellung {
					Zahlungsart = bestellung.Zahlungsart
				};

				// paymentFull is the name used to find or create the Wawi payment method, and
				// payment is what CreateBestellung receives. With MarktplatzAndZahlungsart,
				// marketplace M and setting name N, paymentFull is "M: N" and payment is N.
				if (!settings.UseZahlungsartFromMarketplace) {
					paymentFull = shop.Marketplace.ToString();
					payment = shop.Marketplace.ToString();
				}
				else if (bestellung.Zahlungsart.ToString().ToLower().Equals(shop.Marketplace.ToString().ToLower())) {
					paymentFull = einstellung.Name;
					payment = shop.Marketplace.ToString();
				}
				else if (settings.Zahlungsart == (long)ZahlungsartMapping.MarktplatzOnly) {
					paymentFull = einstellung.Name;
					payment = einstellung.Name;
				}
				else if (settings.Zahlungsart == (long)ZahlungsartMapping.MarktplatzAndZahlungsart) {
					paymentFull = string.Format("{0}: {1}", shop.Marketplace, einstellung.Name);
					if (shop.Marketplace.Equals(bestellung.Zahlungsart)) {
						paymentFull = einstellung.Name;
					}
					payment = einstellung.Name;
				}
				else {
					paymentFull = shop.Marketplace.ToString();
					payment = shop.Marketplace.ToString();
				}

				// These renames apply only to paymentFull, so payment can still hold the older
				// marketplace name.
				if (paymentFull.Equals("MeinPaket")) {
					paymentFull = "Allyouneed";
				}
				if (paymentFull.Equals("Tradoria")) {
					paymentFull = "Rakuten";
				}
				if (paymentFull.Equals("Hitmeister")) {
					paymentFull = "Real";
				}

				TZahlungsart ZahlungsArt;
				if (bestellung.ZahlungsartIstLastschrift) {
					// The direct-debit flag is part of the lookup, so one name can have a debit
					// row and a non-debit row.
					ZahlungsArt = wawi.Select<TZahlungsart>().Where(TZahlungsart.Columns.Name, paymentFull).Where(TZahlungsart.Columns.Lastschrift, "1").ExecuteFirst();
				}
				else {
					// For non-debit orders the lookup accepts Lastschrift values of 0 or NULL.
					ZahlungsArt = wawi.Select<TZahlungsart>().Where(TZahlungsart.Columns.Name, paymentFull).Where("AND (", TZahlungsart.Columns.Lastschrift, "0").Where("OR", TZahlungsart.Columns.Lastschrift, "IS NULL", string.Empty, ")").ExecuteFirst();
				}

				// A missing method is inserted with priority 1 and dunning turned off, so later
				// orders with the same name reuse this row.
				if (ZahlungsArt == null) {
					ZahlungsArt = new TZahlungsart {
						Name = paymentFull,
						Lastschrift = Convert.ToByte(bestellung.ZahlungsartIstLastschrift),
						Prioritaet = 1,
						MahnwesenAktiv = 0
					};
					wawi.Insert(ZahlungsArt);
				}

				try {
					// This rule matches by name only: a method named after
					// ueberweisungBezahltDurchNachnahme is marked deliver-before-payment and
					// updated on every call. Failures are only logged.
					if (paymentFull.Equals(Zahlungsart.ueberweisungBezahltDurchNachnahme.ToString())) {
						ZahlungsArt.AusliefernVorZahlung = 1;
						wawi.Update(ZahlungsArt).Execute();
					}
				}
				catch (Exception e) {
					Log.Warning(e);
				}

				// An order already recorded in unicorn is not created again; CheckFlags handles it
				// instead.
				UBestellung unicornBestellung = UBestellung.GetByShopId(unicorn, shop, bestellung);
				if (unicornBestellung != null) {
					Log.ReleaseVerbose("Bestellung already exists, {0}", bestellung.ShopId);
					CheckFlags(wawi, unicorn, bestellung, unicornBestellung, ZahlungsArt, licence, haendlerPlz, haendlerLand, shop, settings);
				}
				else {
					TBestellung jtlBestellung = TBestellung.GetByShopId(wawi, unicorn, shop, bestellung);
					if (jtlBestellung == null) {
						// An empty salutation is filled from gender. A neutral gender is first
						// guessed from the first name, and a gender that stays neutral gives an
						// empty string.
						if (bestellung.Kunde != null && !bestellung.Kunde.Anrede.HasContent()) {
							if (bestellung.Kunde.Geschlecht == Geschlecht.Neutral) {
								bestellung.Kunde.Geschlecht = Sex.GetSex(unicorn, bestellung.Kunde.Vorname ?? string.Empty);
							}

							bestellung.Kunde.Anrede = bestellung.Kunde.Geschlecht == Geschlecht.Männlich ? "Herr" : bestellung.Kunde.Geschlecht == Geschlecht.Weiblich ? "Frau" : string.Empty;
						}

						try {
							// Only the billing address step is wrapped in a try, so an exception
							// here is logged and the import continues.
							if (bestellung.Rechnungsanschrift != null && !bestellung.Rechnungsanschrift.Anrede.HasContent()) {
								if (bestellung.Rechnungsanschrift.Geschlecht == Geschlecht.Neutral) {
									bestellung.Rechnungsanschrift.Geschlecht = Sex.GetSex(unicorn, bestellung.Rechnungsanschrift.Vorname ?? string.Empty);
								}

								bestellung.Rechnungsanschrift.Anrede = bestellung.Rechnungsanschrift.Geschlecht == Geschlecht.Männlich ? "Herr" : bestellung.Rechnungsanschrift.Geschlecht == Geschlecht.Weiblich ? "Frau" : string.Empty;
							}
						}
						catch (Exception e) {
							Log.Warning(e);
						}

						if (bestellung.Lieferanschrift != null && !bestellung.Lieferanschrift.Anrede.HasContent()) {
							if (bestellung.Lieferanschrift.Geschlecht == Geschlecht.Neutral) {
								bestellung.Lieferanschrift.Geschlecht = Sex.GetSex(unicorn, bestellung.Lieferanschrift.Vorname ?? string.Empty);
							}

							bestellung.Lieferanschrift.Anrede = bestellung.Lieferanschrift.Geschlecht == Geschlecht.Männlich ? "Herr" : bestellung.Lieferanschrift.Geschlecht == Geschlecht.Weiblich ? "Frau" : string.Empty;
						}
						// Exceptions from the caller's address check are logged at warning level
						// inside DoCatched rather than passed on.
						ExceptionUtils.DoCatched(() => checkAddress(bestellung), false, Log.LogLevel.Warning);
						Log.ReleaseVerbose("Bestellung is new, {0}", bestellung.ShopId);
						CreateBestellung(wawi, unicorn, bestellung, ZahlungsArt, licence, haendlerPlz, haendlerLand, shop, payment, settings, sprache, onSuccess, onError);
						return true;
					}

					// From here on the order exists in Wawi but not in unicorn.
					bestellung.WawiId = jtlBestellung.Id;
					List<TBestellpos> positionen = wawi.Select<TBestellpos>().Where(TBestellpos.Columns.Bestellung_kBestellung, jtlBestellung.Id).Execute();
					// An order without positions counts as incomplete: it is deleted and
					// recreated. This path skips salutation filling and checkAddress.
					if (positionen == null || positionen.Count == 0) {
						Procedures.Wawi.BestellungLoeschen(wawi, jtlBestellung.Id);
						Log.ReleaseVerbose("Bestellung is new, {0}", bestellung.ShopId);
						CreateBestellung(wawi, unicorn, bestellung, ZahlungsArt, licence, haendlerPlz, haendlerLand, shop, payment, settings, sprache, onSuccess, onError);
						return true;
					}

					// Orders that have positions get no Wawi writes; only the unicorn records are
					// brought up to date.
					try {
						Log.ReleaseVerbose("Bestellung exists, but was corrupt, {0}", bestellung.ShopId);
						UBestellung.Save(unicorn, Shop, bestellung);

						// The paid flag and the complete-payment workflow event need both the
						// ZahlungUebernehmen setting and a paid order.
						if (settings.ZahlungUebernehmen && bestellung.Bezahlt) {
							UBestellung.SetPaid(unicorn, Shop, bestellung, true);
							if (settings.UseJTLWorkflow) {
								try {
									// The workflow runs only when its assembly file exists on
									// disk, and any error is logged.
									if (System.IO.File.Exists(settings.JTLWorkflowAssemblyPath)) {
										JTLWorkflow workflow = new JTLWorkflow(wawi, unicorn, Shop, settings);
										workflow.Auftrag(bestellung, JTLWorkflow.AuftragEvent.AuftragKomplettBezahlt);
									}
								}
								catch (Exception e) {
									Log.Warning(e);
								}
							}
						}

						// Gesamtkosten is divided by the exchange rate; a unicorn rate wins over
						// the Wawi table. For example, 110 at rate 1.1 becomes 100, and a rate of
						// zero or below divides by 1.
						if (bestellung.Waehrung != Waehrung.Unbekannt) {
							try {
								UKurs uKurs = UKurs.GetUKurs(unicorn, bestellung.Waehrung);
								decimal curr = decimal.One; 
								// Older Wawi versions read the rate from the old table layout.
								if (TVersion.GetVersion(wawi, shop) < MinVersion) {
									curr = uKurs != null ? UKurs.GetKurs(unicorn, bestellung.Waehrung) : Convert.ToDecimal(Draderel.Wawi.JTL.Table.TWaehrung.GetKurs(wawi, bestellung.Waehrung));
								}
								else {
									curr = uKurs != null ? UKurs.GetKurs(unicorn, bestellung.Waehrung) : Convert.ToDecimal(Draderel.Wawi.JTL.NewTable.TWaehrung.GetKurs(wawi, bestellung.Waehrung));
								}
								bestellung.Gesamtkosten = bestellung.Gesamtkosten / (curr > 0 ? curr : decimal.One);
							}
							catch (Exception e) {
								Log.Warning(e.Message);
							}
						}

						try {
							// Mappings load one article at a time, so an exception stops the loop
							// for the remaining articles.
							foreach (Common.Artikel artikel in bestellung.Artikel) {
								TArtikel.LoadMapping(wawi, shop, artikel, settings, true);
							}
						}
						catch (Exception e) {
							Log.Warning(e);
						}

						// The statistic flag is stored only when sending succeeds, so failed sends
						// stay unflagged.
						if (Statistic.Send(bestellung, licence, haendlerLand, haendlerPlz, unicorn, shop)) {
							UBestellung.SetStatistic(unicorn, Shop, bestellung, true);
						}
					}
					catch (Exception ex) {
						Log.Warning(ex);
					}
				}
			}

			return true;
		}

		#endregion

		#endregion
	}
}
