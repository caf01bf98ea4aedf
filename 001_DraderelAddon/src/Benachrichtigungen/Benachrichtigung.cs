/*
 * Finds recent shipments that have a tracking code, turns each one into a Sending with customer
 * and delivery-address data, and notifies the customer by SMS or e-mail once its carrier reports
 * delivery today. sendNotifications loads the shop settings, then calls GetSendings, which reads
 * shipments, orders and addresses from the Wawi database and drops shipments that already have a
 * matching UBenachrichtigung record. Each sending is matched to the first logistiker that claims
 * its carrier name. SMS is tried before e-mail, and the result is saved through
 * UBenachrichtigung.Save. The static shop field is set at the start of sendNotifications and read
 * by GetSendings.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Draderel.Addon.Benachrichtigungen.Carrier;
using Draderel.Common.Database;
using Draderel.Common.Database.Sex;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.Table;
using TVersand = Draderel.Wawi.JTL.Table.TVersand;
using TBestellung = Draderel.Wawi.JTL.Table.TBestellung;
using TLieferschein = Draderel.Wawi.JTL.Table.TLieferschein;
using TLogistik = Draderel.Wawi.JTL.Table.TLogistik;

namespace Draderel.Addon.Benachrichtigungen
{
	public static class Benachrichtigung
	{
		/// <summary>
		/// Set at the start of each sendNotifications call and read by GetSendings and the order
		/// lookups inside it.
		/// </summary>
		private static UShop shop;

		public static void sendNotifications(UShop ushop)
		{
			shop = ushop;
			var IsBenachrichtigungActive = false;
			var useSMS = false;
			var useEMail = false;
			// Default of one month back, replaced by the stored setting once the settings load
			// inside the callback below.
			var benachrichtigungActiveSince = DateTime.Now.AddMonths(-1);

			DatabaseConnector.DoWith(unicorn =>
			{
				var settings = SettingsConnector.LoadSettings(unicorn, shop, false);

				IsBenachrichtigungActive = settings.BenachrichtigungActive;
				useSMS = settings.BenachrichtigungUseSms;
				useEMail = settings.BenachrichtigungUseEMail;
				benachrichtigungActiveSince = settings.BenachrichtigungActiveSince;
			}, new UnicornLogin());

			// Nothing is sent when notifications are off or when neither SMS nor e-mail is
			// enabled.
			if (!IsBenachrichtigungActive || (!useSMS && !useEMail))
			{
				return;
			}

			var sendings = GetSendings(benachrichtigungActiveSince);
			var logistikerS = LogistikerUtils.GetAllLogistiker(shop);
			foreach (var sending in sendings)
			{
				foreach (var logistiker in logistikerS)
				{
					// Only the first logistiker whose IsLogistiker accepts the carrier name
					// handles a sending, because every path inside this block ends with break.
					if (logistiker.IsLogistiker(sending.Logistikparter))
					{
						Thread.Sleep(50);
						if (!logistiker.IsDeliveredToday(sending))
						{
							// A shipment not delivered today gets no message and no saved record,
							// so a later call can find it again while it is still inside the time
							// window.
							break;
						}
						if (logistiker.Between.HasContent())
						{
							sending.Between = logistiker.Between;
						}
						var logistikparter = sending.Logistikparter;
						sending.Logistikparter = logistiker.Name;
						if (sending.Kunde.Adresse.Land.Eu)
						{
							// For EU addresses, messages go out only strictly between 07:00 and
							// 18:00 local time. Outside that window the sending is skipped without
							// saving.
							if (DateTime.Now.TimeOfDay <= new TimeSpan(7, 0, 0))
							{
								break;
							}
							if (DateTime.Now.TimeOfDay >= new TimeSpan(18, 0, 0))
							{
								break;
							}
						}

						string sms = null;
						string email = null;

						// E-mail is the fallback. It is used only when SMS is disabled or no
						// usable number is found, and never for orders from the Amazon
						// marketplace.
						if (useSMS && checkMobil(sending.Kunde))
						{
							try
							{
								// When the send reports success, the customer's number is
								// recorded. A thrown exception is logged as a warning and leaves
								// sms as null.
								sms = SMS.Send(sending, shop) ? sending.Kunde.Mobil : null;
							}
							catch (Exception ex)
							{
								Log.Warning(ex);
							}
						}
						else if (useEMail && checkEMail(sending.Kunde) && !sending.Marketplace.Trim().ToLower().Equals("amazon"))
						{
							try
							{
								email = EMail.Send(sending, shop) ? sending.Kunde.Email : null;
							}
							catch (Exception ex)
							{
								Log.Warning(ex);
							}
						}
						// Restores the carrier name read from the Wawi. GetSendings compares that
						// name when it checks for an existing notification.
						sending.Logistikparter = logistikparter;
						DatabaseConnector.DoWith(unicorn =>
						{
							// Runs whether or not a message went out. The email and sms values are
							// null when nothing was sent.
							UBenachrichtigung.Save(unicorn, shop,sending,email,sms);
						}, new UnicornLogin());
						break;
					}
				}
			}
		}

		/// <summary>
		/// On success, overwrites kunde.Mobil with the normalized number that SMS sending will use.
		/// Telefon is consulted only when Mobil is empty. A Mobil value that fails normalization
		/// returns false without trying Telefon.
		/// </summary>
		private static bool checkMobil(Kunde kunde)
		{
			if (kunde.Mobil != null && kunde.Mobil.HasContent())
			{
				var mobil = getMobil(kunde.Mobil, kunde);
				if (mobil.HasContent())
				{
					kunde.Mobil = mobil;
					return true;
				}
			}
			else if (kunde.Telefon != null && kunde.Telefon.HasContent())
			{
				var tel = getMobil(kunde.Telefon, kunde);
				if (tel.HasContent())
				{
					kunde.Mobil = tel;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Normalizes a phone number to an international form with a 00 prefix. It returns the
		/// number only if it starts with one of the prefixes from Vorwahlen, and returns an empty
		/// string otherwise.
		/// </summary>
		private static string getMobil(string input, Kunde kunde)
		{
			var vorwahlen = Vorwahlen.GetThem();
			input = input.Trim();
			if (input.Substring(0, 1).Equals("+"))
			{
				// A leading plus becomes 00. For example, "+49 171 1234567" becomes "0049 171
				// 1234567" and, after the digit filter, "00491711234567".
				input = "00" + input.Substring(1);
			}
			input = new Regex("[^\\d]").Replace(input, string.Empty);
			if (input.Length == 0)
			{
				return string.Empty;
			}
			if (!input.StartsWith("00"))
			{
				// A national number loses its first digit, usually the trunk zero, and gets the
				// country's Vorwahl in front. With a Vorwahl of 0049, "0171 1234567" becomes
				// "00491711234567".
				input = kunde.Adresse.Land.Vorwahl + input.Substring(1);
			}

			foreach (var vw in vorwahlen)
			{
				if (input.StartsWith(vw))
				{
					return input;
				}
			}

			return string.Empty;
		}

		private static bool checkEMail(Kunde kunde)
		{
			// Any non-empty address is accepted. No format check is made.
			if (kunde.Email != null && kunde.Email.HasContent())
			{
				try
				{
					return true;
				}
				catch
				{
				}
			}
			return false;
		}

		/// <summary>
		/// Collects the shipments that still need a notification. Shipments are skipped when they
		/// lack an order, a delivery address, a carrier name or any customer contact, when the
		/// order carries NoSMS=True, or when a UBenachrichtigung record already exists.
		/// </summary>
		private static List<Sending> GetSendings(DateTime benachrichtigungActiveSince)
		{
			var sendings = new List<Sending>();
			DatabaseConnector.DoWith(unicorn =>
			{
				DatabaseConnector.DoWith(wawi =>
				{
					// The two date filters together keep shipments created on or after the
					// configured start date and within the last month, so the later of the two
					// limits applies.
					foreach (var tVersand in wawi.Select<TVersand>()
						// -> Ohne Fake-Tracking
						.Where(TVersand.Columns.IdentCode, "!=", string.Empty)
						// -> Zeitraum
						.Where(TVersand.Columns.Erstellt, ">=", benachrichtigungActiveSince)
						.WhereRaw(" AND ", TVersand.Columns.Erstellt, ">= DateAdd(mm,-1,GETDATE())")
						.Execute())
					{
						if (tVersand.IdentCode != null && tVersand.IdentCode.HasContent())
						{
							long kBestellung = -1;
							// Older Wawi schema versions read the delivery note from the old table
							// set. Newer versions read it from NewTable. Both give the order key.
							if(TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
							{
								TLieferschein lieferschein = wawi.Select<TLieferschein>()
									.Where(TLieferschein.Columns.KLieferschein, tVersand.Lieferschein)
									.ExecuteFirst();
								if (lieferschein != null)
								{
									kBestellung = lieferschein.Bestellung;
								}
							}
							else
							{
								 Wawi.JTL.NewTable.TLieferschein lieferschein = wawi.Select<Wawi.JTL.NewTable.TLieferschein>()
									.Where(Wawi.JTL.NewTable.TLieferschein.Columns.KLieferschein, tVersand.Lieferschein)
									.ExecuteFirst();
								if (lieferschein != null)
								{
									kBestellung = lieferschein.Bestellung;
								}
							}

							if (kBestellung > 0)
							{
								var ubestellung = UBestellung.GetByWawiId(unicorn, shop, new Common.Interface.Bestellung {WawiId = kBestellung });
								if (ubestellung != null)
								{

									int kLieferAdresse = -1;
									if(TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
									{
										TBestellung tBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.KBestellung, kBestellung).ExecuteFirst();
										if (tBestellung != null)
										{
											kLieferAdresse = tBestellung.LieferAdresse;
										}
									}
									else
									{
										Wawi.JTL.NewTable.TBestellung tBestellung = wawi.Select<Wawi.JTL.NewTable.TBestellung>().Where(Wawi.JTL.NewTable.TBestellung.Columns.KBestellung, kBestellung).ExecuteFirst();
										if (tBestellung != null)
										{
											kLieferAdresse = tBestellung.LieferAdresse;
										}
									}


									var noSmsAttribute = wawi.Select<TBestellungAttribute>()
										.Where(TBestellungAttribute.Columns.KBestellung, kBestellung)
										.Where(TBestellungAttribute.Columns.Name, "NoSMS")
										.Where(TBestellungAttribute.Columns.Value, "True")
										.ExecuteFirst();

									// A NoSMS=True attribute on the order blocks e-mail as well,
									// because the shipment never becomes a sending.
									if (kLieferAdresse > 0 && noSmsAttribute == null)
									{
										var lieferaddresse = wawi.Select<TLieferadresse>().Where(TLieferadresse.Columns.KLieferadresse, kLieferAdresse).ExecuteFirst();
										if (lieferaddresse != null)
										{
											string logistik = string.Empty;
											TLogistik tlogistik = null;
											// A failed carrier lookup is logged at verbose level
											// and leaves tlogistik null, so the carrier name then
											// falls back to the Versanddienstleister of the
											// shipment's VersandInfo.
											ExceptionUtils.DoCatched(() =>

											{
												tlogistik = wawi.Select<TLogistik>().Where(TLogistik.Columns.KLogistik, tVersand.Logistik).ExecuteFirst();
											}, doAlways: false, catchLevel: Log.LogLevel.Verbose);
											if (tlogistik != null)
											{
												logistik = tlogistik.Name;
											}
											if (!logistik.HasContent())
											{
												var vi = tVersand.ToVersandInfo(wawi, lieferaddresse.PLZ, kBestellung, shop);
												if (vi != null && vi.Versanddienstleister.HasContent())
												{
													logistik = vi.Versanddienstleister;
												}
											}
											if (logistik.HasContent())
											{
												var kunde = GetKunde(unicorn,wawi, ubestellung.WawiOrderId);
												if (kunde != null && (kunde.Mobil != null && kunde.Mobil.HasContent() || kunde.Telefon != null && kunde.Telefon.HasContent() || kunde.Email != null && kunde.Email.HasContent()))
												{
													// A shipment counts as already notified when
													// marketplace, shop, order, carrier name and
													// tracking code all match an existing record.
													var usend = unicorn.Select<UBenachrichtigung>().Where(UBenachrichtigung.Columns.Marketplace, ubestellung.Marketplace).Where(UBenachrichtigung.Columns.ShopId, ubestellung.ShopId).Where(UBenachrichtigung.Columns.WawiOrderId, ubestellung.WawiOrderId).Where(UBenachrichtigung.Columns.Logistikparter, logistik).Where(UBenachrichtigung.Columns.IdentCode, tVersand.IdentCode).ExecuteFirst();
													if (usend == null)
													{
														// Fills missing customer phones from the delivery
														// address. Like fields are preferred, and then the
														// other field is used. For example, an address with
														// only a mobile number sets both kunde.Mobil and
														// kunde.Telefon to it.
														if (!kunde.Telefon.HasContent() && lieferaddresse.Tel.HasContent())
														{
															kunde.Telefon = lieferaddresse.Tel;
														}
														if (!kunde.Mobil.HasContent() && lieferaddresse.Mobil.HasContent())
														{
															kunde.Mobil = lieferaddresse.Mobil;
														}
														if (!kunde.Telefon.HasContent() && lieferaddresse.Mobil.HasContent())
														{
															kunde.Telefon = lieferaddresse.Mobil;
														}
														if (!kunde.Mobil.HasContent() && lieferaddresse.Tel.HasContent())
														{
															kunde.Mobil = lieferaddresse.Tel;
														}
														var sex = Sex.GetSex(unicorn, kunde.Vorname ?? string.Empty);
														// A neutral result from the first-name lookup leaves
														// the customer's Geschlecht unchanged.
														if (sex != Geschlecht.Neutral)
														{
															kunde.Geschlecht = sex;
														}

														var sending = new Sending
														{
															Marketplace = ubestellung.Marketplace,
															ShopId = ubestellung.ShopId,
															WawiOrderId = ubestellung.WawiOrderId.ToString(),
															MarketplaceOrderId = ubestellung.MarketplaceOrderId,
															OrderDate = ubestellung.OrderDate,
															Logistikparter = logistik,
															IdentCode = tVersand.IdentCode,
															SendDate = tVersand.Erstellt,
															Kunde = kunde,
															Lieferanschrift = new Anschrift
															{
																Firma = lieferaddresse.Firma,
																Anrede = lieferaddresse.Anrede,
																Email = lieferaddresse.Mail,
																Fax = lieferaddresse.Fax,
																FirmenZusatz = lieferaddresse.Zusatz,
																Mobil = lieferaddresse.Mobil,
																Telefon = lieferaddresse.Tel,
																Vorname = lieferaddresse.Vorname,
																Nachname = lieferaddresse.Name,
																Adresse = new Adresse
																{
																	Straße = lieferaddresse.Strasse,
																	PLZ = lieferaddresse.PLZ,
																	Ort = lieferaddresse.Ort,
																	Bundesland = lieferaddresse.Bundesland,
																	Land = Land.GetLand(lieferaddresse.Land)
																}
															}
														};
														sendings.Add(sending);
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}, SettingsConnector.LoadSettings(unicorn, shop, false).JtlAccess);
			}, new UnicornLogin());
			return sendings;
		}

		/// <summary>
		/// If the order or customer is not found, this returns an empty Kunde rather than null.
		/// Such a Kunde has no contact fields, so the check after the call drops it.
		/// </summary>
		private static Kunde GetKunde(DatabaseConnector unicorn, DatabaseConnector wawi, long kBestellung)
		{
			Kunde kunde = new Kunde();
			TBestellung bestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.KBestellung, kBestellung).ExecuteFirst();
			if (bestellung != null)
			{
				TKunde tkunde = wawi.Select<TKunde>().Where(TKunde.Columns.KKunde, bestellung.Kunde_kKunde).ExecuteFirst();
				if (tkunde != null)
				{
					// Keeps a stored Anrede. Otherwise it derives "Herr" or "Frau" from the
					// first-name gender lookup, and uses an empty string when the lookup gives
					// neither.
					kunde.Anrede = tkunde.Anrede != null && tkunde.Anrede.HasContent() ? (tkunde.Anrede) : ((Sex.GetSex(unicorn, tkunde.Vorname ?? string.Empty) == Geschlecht.Männlich) ? ("Herr") : ((Sex.GetSex(unicorn, tkunde.Vorname ?? string.Empty) == Geschlecht.Weiblich) ? ("Frau") : (string.Empty)));
					kunde.Vorname = tkunde.Vorname;
					kunde.Nachname = tkunde.Name;
					kunde.Firma = tkunde.Firma;
					kunde.Mobil = tkunde.Mobil;
					kunde.Kundennummer = tkunde.KundenNr;
					kunde.Telefon = tkunde.Tel;
					// Only the country is filled in. The sending loop reads its Eu flag and
					// getMobil reads its Vorwahl.
					kunde.Adresse = new Adresse
					{
						Land = Land.GetLand(tkunde.Land ?? string.Empty)
					};
					kunde.Email = tkunde.EMail;
				}
			}
			return kunde;
		}
	}
}
