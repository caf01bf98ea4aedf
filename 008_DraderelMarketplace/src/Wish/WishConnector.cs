/*
 * Pulls orders from the Wish merchant API and turns them into local Bestellung objects, finds
 * refunded orders as cancellations, and posts refunds and shipment notices back. OnCreate must run
 * first, because it loads the shared settings (re), the access token and the renewal time that
 * every request depends on. Each call builds its request through CreateRequest, which renews the
 * token when it is near expiry. The result goes through the Handle overloads, which pick the
 * success or error callback. When an error has code 400 or mentions "revoked", the public
 * operations force a token renewal and repeat themselves once, with a retry flag set to false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Marketplace.Hitmeister.Exchange;
using Draderel.Common.Enums;
using Newtonsoft.Json;
using Draderel.Marketplace.Wish.Exchange;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Settings.Shops;
using static Draderel.Marketplace.Wish.Exchange.WishBestellungen;

namespace Draderel.Marketplace.Wish
{
	/// <summary>
	/// A batch connector for one shop, which reports the JIT feature to the base class; the
	/// instance keeps per-shop settings and token state between calls.
	/// </summary>
	public class WishConnector : BatchMarketplaceConnector
	{
		/// <summary>
		/// Inserted into the endpoint URL by CreateRequest, so every request targets API version 2.
		/// </summary>
		private const String APIVERSION = "2";

		/// <summary>
		/// Carrier codes used only when the delivery country has no entry in
		/// allowedLogistikerPerCountry; any carrier absent here leads to CarrierIsNotAllowed in
		/// setVersendet.
		/// </summary>
		private static readonly Dictionary<VersandDienstleister, String> allowedLogistikerFallback = new Dictionary<VersandDienstleister, string>() {
			{ VersandDienstleister.Dhl, "DHLGermany" },
			{ VersandDienstleister.Dhlexpress, "DHLExpress " },
			{ VersandDienstleister.Dpd, "DPD" },
			{ VersandDienstleister.Dp, "DeutschePost" },
			{ VersandDienstleister.Fedex, "FedEx" },
			{ VersandDienstleister.Gls, "GLS" },
			{ VersandDienstleister.Hermes, "Hermes" },
			{ VersandDienstleister.Tnt, "TNT" },
			{ VersandDienstleister.Ups, "UPS" }
		};

		/// <summary>
		/// Once a country is listed here, only its own carrier map counts and the fallback is
		/// ignored: for CA, only the three mapped carriers are accepted, and anything else gets
		/// CarrierIsNotAllowedForThisCountry.
		/// </summary>
		private static readonly Dictionary<Land, Dictionary<VersandDienstleister, String>> allowedLogistikerPerCountry = new Dictionary<Land, Dictionary<VersandDienstleister, string>>(){
			{  Land.FR, new Dictionary<VersandDienstleister, string>(){
				{ VersandDienstleister.Dhl, "DHLGermany" },
				{ VersandDienstleister.Dhlexpress, "DHLExpress " },
				{ VersandDienstleister.Dpd, "DPD" },
				{ VersandDienstleister.Dp, "DeutschePost" },
				{ VersandDienstleister.Fedex, "FedEx" },
				{ VersandDienstleister.Gls, "GLS" },
				{ VersandDienstleister.Hermes, "Hermes" },
				{ VersandDienstleister.Tnt, "TNT" }
			} },
			{  Land.DE, new Dictionary<VersandDienstleister, string>(){
				{ VersandDienstleister.Dhl, "DHLGermany" },
				{ VersandDienstleister.Dhlexpress, "DHLExpress " },
				{ VersandDienstleister.Dpd, "DPD" },
				{ VersandDienstleister.Dp, "DeutschePost" },
				{ VersandDienstleister.Fedex, "FedEx" },
				{ VersandDienstleister.Gls, "GLS" },
				{ VersandDienstleister.Hermes, "Hermes" },
				{ VersandDienstleister.Tnt, "TNT" },
				{ VersandDienstleister.Ups, "UPS" }
			} },
			{  Land.CA, new Dictionary<VersandDienstleister, string>(){
				{ VersandDienstleister.Dhl, "DHL" },
				{ VersandDienstleister.Dhlexpress, "DHLExpress " },
				{ VersandDienstleister.Ups, "UPS" }
			} },
			{  Land.US, new Dictionary<VersandDienstleister, string>(){
				{ VersandDienstleister.Dhl, "DHL" },
				{ VersandDienstleister.Dhlexpress, "DHLExpress " },
				{ VersandDienstleister.Dpd, "DPD" },
				{ VersandDienstleister.Dp, "DeutschePost" },
				{ VersandDienstleister.Fedex, "FedEx" },
				{ VersandDienstleister.Gls, "GLS" },
				{ VersandDienstleister.Hermes, "Hermes" },
				{ VersandDienstleister.Tnt, "TNT" },
				{ VersandDienstleister.Ups, "UPS" }
			} },
			{  Land.GB, new Dictionary<VersandDienstleister, string>(){
				{ VersandDienstleister.Dhl, "DHLGermany" },
				{ VersandDienstleister.Dhlexpress, "DHLExpress " },
				{ VersandDienstleister.Dpd, "DPD" },
				{ VersandDienstleister.Dp, "DeutschePost" },
				{ VersandDienstleister.Fedex, "FedEx" },
				{ VersandDienstleister.Gls, "GLS" },
				{ VersandDienstleister.Hermes, "Hermes" },
				{ VersandDienstleister.Tnt, "TNT" },
				{ VersandDienstleister.Ups, "UPS" }
			} }
		};

		private bool DEBUG = false;
		private WishShopSettings wishShopSettings;
		private WishAccess access;
		/// <summary>
		/// Set to six hours before the token's expiry; RenewToken fetches a new token once
		/// DateTime.Now passes it, or one hour ahead after a failed renewal.
		/// </summary>
		private DateTime tokenRenewalTime;

		/// <summary>
		/// Limits the shop to the payment type Sonstige, the currencies USD and EUR, and the
		/// languages German and English, replacing whatever the base constructor put in those
		/// lists.
		/// </summary>
		public WishConnector(UShop shop) : base(shop, "Wish", Features.JIT)
		{
			this.SupportedZahlungsarten.Clear();
			this.SupportedZahlungsarten.Add(Zahlungsart.Sonstige);

			this.SupportedWaehrungen.Clear();
			this.SupportedWaehrungen.Add(Waehrung.USDOLLAR);
			this.SupportedWaehrungen.Add(Waehrung.EURO);

			this.SupportedLanguages.Clear();
			this.SupportedLanguages.Add(Sprache.Deutsch);
			this.SupportedLanguages.Add(Sprache.Englisch);
		}

		/// <summary>
		/// Returns the US as the tax-relevant country, whatever the buyer's country.
		/// </summary>
		public override Land SteuerRelevantesLand
		{
			get
                {
					return Land.US;
                }
		}

		/// <summary>
		/// Loads settings without caching and derives tokenRenewalTime; a token expiring at 18:00
		/// gets a renewal time of 12:00.
		/// </summary>
		public override void OnCreate()
		{
			base.OnCreate();

			re = SettingsConnector.LoadSettings(unicorn, Shop, false);
			wishShopSettings = re.To<WishShopSettings>();

			access = re.Access.To<WishAccess>();
			tokenRenewalTime = access.TokenExpirationDate.AddHours(-6);
		}

		/// <summary>
		/// Converts raw order data into Bestellung objects. A failure inside one order is logged
		/// and only that order is skipped, so the rest of the batch is still returned; the outer
		/// catch covers a failure of the enumeration itself and returns what was built so far.
		/// </summary>
		private List<Bestellung> HandleOrderData(List<OrderData> orderDataList)
		{
			List<Bestellung> bestellungen = new List<Bestellung>();

			try
			{
				foreach (OrderData orderData in orderDataList)
				{
					try
					{
						WishBestellung order = orderData.Bestellung;

						// State is matched without regard to case: REFUNDED becomes Storniert,
						// REQUIRE_REVIEW becomes Gesperrt, and any other state is Offen. Order
						// time is shifted by six hours, express orders get priority 2 instead of
						// 0, and Bezahlt copies the shop's ZahlungUebernehmen setting.
						var bestellung = new Bestellung
						{
							Shop = Shop.Convert(),
							ShopId = order.OrderId,
							Bestelldatum = order.OrderTime.AddHours(+6),
							Zahlungsart = Zahlungsart.Sonstige,
							Bezahlt = re.ZahlungUebernehmen,
							BestellStatus = order.State.ToUpper().Equals("REFUNDED") ? Status.Storniert : order.State.ToUpper().Equals("REQUIRE_REVIEW") ? Status.Gesperrt : Status.Offen,
							Waehrung = Waehrung.USDOLLAR,
							Priorität = order.IsWishExpress ? 2 : 0,
							MaxLiefertage = order.DaysToFulfill
						};

						// Both address lines are HTML-decoded and joined with one space before
						// being split into street and house number, so a house number on the
						// second line can still be found.
						Dictionary<string, string> nameDict = TextUtils.SplitName(HttpUtility.HtmlDecode(order.ShippingDetail.Name));
						Dictionary<string, string> addressDict = AddressUtils.trenneStrasseHausnummer(HttpUtility.HtmlDecode(order.ShippingDetail.StreetAddress1 + (TextUtils.HasContent(order.ShippingDetail.StreetAddress2) ? " " + order.ShippingDetail.StreetAddress2 : String.Empty)));
						String addressStrasse = addressDict["Straße"] ?? String.Empty;
						String addressHausnummer = addressDict["Hausnummer"] ?? String.Empty;
						String addressZusatz = String.Empty;

						if ((addressStrasse.Length + addressHausnummer.Length) > 39)
						{
							if (TextUtils.HasContent(order.ShippingDetail.StreetAddress1) && TextUtils.HasContent(order.ShippingDetail.StreetAddress2))
							{
								addressStrasse = order.ShippingDetail.StreetAddress1;
								addressHausnummer = String.Empty;
								addressZusatz = order.ShippingDetail.StreetAddress2;
							}
							else
							if (TextUtils.HasContent(order.ShippingDetail.StreetAddress1))
							{
								addressStrasse = order.ShippingDetail.StreetAddress1;
								addressHausnummer = String.Empty;
								addressZusatz = String.Empty;
							}
							else
							{
								addressStrasse = order.ShippingDetail.StreetAddress2;
								addressHausnummer = String.Empty;
								addressZusatz = String.Empty;
							}
							if (addressStrasse.Length > 40)
							{
								addressZusatz = TextUtils.Append(addressZusatz, addressStrasse.Substring(40), " ");
								addressStrasse = TextUtils.Cut(addressStrasse, 40, Points.None);
								addressHausnummer = String.Empty;
							}

							// The note is then capped at 40 characters, so overflow past that is
							// dropped.
							if (addressZusatz.Length > 40)
							{
								addressZusatz = TextUtils.Cut(addressZusatz, 40, Points.None);
							}
						}

						bestellung.Kunde = new Kunde() {
							Vorname = nameDict["firstName"],
							Nachname = nameDict["lastName"],
							Telefon = order.ShippingDetail.PhoneNumber,
							Adresse = new Adresse() {
								Straße = addressStrasse,
								Hausnummer = addressHausnummer,
								Anmerkung = addressZusatz,
								PLZ = order.ShippingDetail.Zipcode,
								Ort = HttpUtility.HtmlDecode(order.ShippingDetail.City),
								Land = Land.GetLandFromIso(order.ShippingDetail.Country),
							},
							MarktplatzKundennummer = order.BuyerId,
							Email = $"{order.BuyerId}@wish.nomail.com",
						};

						bestellung.Lieferanschrift = new Anschrift() {
							Vorname = nameDict["firstName"],
							Nachname = nameDict["lastName"],
							Telefon = order.ShippingDetail.PhoneNumber,
							Adresse = new Adresse() {
								Straße = addressStrasse,
								Hausnummer = addressHausnummer,
								Anmerkung = addressZusatz,
								PLZ = order.ShippingDetail.Zipcode,
								Ort = HttpUtility.HtmlDecode(order.ShippingDetail.City),
								Land = Land.GetLandFromIso(order.ShippingDetail.Country),
							},
							Email = $"{order.BuyerId}@wish.nomail.com"
						};

						// The region is set on both addresses only when the order has one, so an
						// empty state leaves Bundesland untouched.
						if (TextUtils.HasContent(order.ShippingDetail.State))
						{
							bestellung.Kunde.Adresse.Bundesland = HttpUtility.HtmlDecode(order.ShippingDetail.State);
							bestellung.Lieferanschrift.Adresse.Bundesland = HttpUtility.HtmlDecode(order.ShippingDetail.State);
						}

						// Each order yields exactly one article, at unit price times quantity: a
						// price of 4.50 with quantity 3 gives a GesamtPreis of 13.50.
						Artikel artikel = new Artikel
						{
							ShopId = order.ProductId,
							ArtikelNummer = order.Sku,
							Name = HttpUtility.HtmlDecode(order.ProductName),
							Menge = order.Quantity,
							Preis = order.Price,
							GesamtPreis = order.Price * order.Quantity
						};

						// First tries to match the shop id as a variant under its parent; on a
						// match, the variant is attached, otherwise the plain article is looked up
						// by shop id. A lookup failure is only logged, and the order is still
						// kept.
						try
						{
							var vako = new VakoArtikel(artikel, re.InheritAttributeToParent)
							{
								ShopId = artikel.ShopId
							};
							if (UVariant.UpdateFromShopIdAndParent(unicorn, Shop, vako))
							{
								artikel.VakoArtikel.Add(vako);
							}
							else
							{
								UArtikel.UpdateFromShopId(unicorn, Shop, artikel);
							}
						}
						catch (Exception ex)
						{
							Log.Warning(ex, Shop);
						}

						bestellung.Artikel = new List<Artikel> { artikel };
						// Shipping is charged per unit, so with shipping 2.00 and quantity 3 this
						// gives Versandkosten of 6.00 and, with the 13.50 above, a Gesamtkosten of
						// 19.50.
						bestellung.Versandkosten = order.Shipping * order.Quantity;
						bestellung.Gesamtkosten = artikel.GesamtPreis + bestellung.Versandkosten;

						bestellungen.Add(bestellung);
					}
					catch (Exception ex)
					{
						Log.Warning(ex, Shop);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning("Could not get order", Shop);
				Log.Warning(ex, Shop);
			}
			return bestellungen;
		}

		public override List<Bestellung> Bestellungen
		{
			get
			{
				return getBestellungen();
			}
		}

		/// <summary>
		/// Works in two phases: it fetches orders awaiting fulfilment since the configured window,
		/// then re-reads each unfinished local order one by one to catch state changes. Each phase
		/// has its own catch, so a failure in the first still runs the second.
		/// </summary>
		private List<Bestellung> getBestellungen(Boolean retry = true)
		{
			List<Bestellung> bestellungen = new List<Bestellung>();

			// Looks back BestellungZeitraum days from local time; with a value of 7, it asks for
			// orders since now minus seven days, formatted without a time zone.
			DateTime zeitraum = DateTime.Now.AddDays(-1 * re.BestellungZeitraum);
			String zeitraumString = zeitraum.ToString("yyyy-MM-ddTHH:mm:ss");
			try
			{
				// A single request with a limit of 500 orders; the parsed data goes through
				// HandleOrderData.
				Handle(CreateRequest("order/get-fulfill")
					.WithQueryParameter("limit", 500)
					.WithQueryParameter("since", zeitraumString)
					.Get<WishBestellungen>(false, SecurityProtocolLevel.Tls12), errors =>
					{
						// On a 400 or revoked-token error, it forces a renewal and calls itself
						// with retry false, replacing the list with that result; a second failure
						// is not retried again.
						if (retry && errors.Count > 0 && errors.Any(error => error.Code == 400 || error.Message.ToLower().Contains("revoked")))
						{
							RenewToken(true);
							bestellungen = getBestellungen(false);
						}
					}, orders =>
					{
						bestellungen.AddRange(HandleOrderData(orders.Data));
					});
			}
			catch (Exception ex)
			{
				Log.Warning(ex, Shop);
			}

			// Unfinished local orders are fetched by their marketplace id, so refunds or reviews
			// on orders that no longer appear in the fulfil list still reach the caller.
			try
			{
				// get cancelled or refunded orders
				List<UBestellung> works = UBestellung.GetUnfinished(unicorn, Shop, (int)re.BestellungZeitraum);
				if (works != null)
				{
					foreach (UBestellung work in works)
					{
						var response = CreateRequest("order").WithQueryParameter("id", work.MarketplaceOrderId)
							.Get<WishStornoBestellungen>(false, SecurityProtocolLevel.Tls12);

						// Errors on these single-order lookups are ignored, so an order that
						// cannot be read is simply left out.
						Action<List<ItemError>> onError = errors => { return; };
						Handle(response, onError, orders =>
						{
							List<OrderData> data = new List<OrderData>();
							data.Add(orders.Data);

							foreach (Bestellung bestellung in HandleOrderData(data))
							{
								// Orders already returned by the first phase are skipped by
								// ShopId, so no order appears twice.
								if (!bestellungen.Any(best => best.ShopId.Equals(bestellung.ShopId)))
								{
									ExceptionUtils.DoCatched(() =>
									{
										bestellungen.Add(bestellung);
									});
								}
							}
							
						});
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, Shop);
			}

			return bestellungen;
		}

		public override List<Storno> GetStorno(int days)
		{
			return getStornos(days);
		}

		/// <summary>
		/// Reads every unfinished local order within the given days and returns a Storno for each
		/// one whose mapped status is Storniert, using the refund reason as the remark when there
		/// is one.
		/// </summary>
		private List<Storno> getStornos(int days, Boolean retry = true)
		{
			List<Storno> stornos = new List<Storno>();
			try
			{
				List<UBestellung> works = UBestellung.GetUnfinished(unicorn, Shop, days);
				if (works != null)
				{
					// Stays false until the error callback has replaced stornos with the result of
					// the retried call.
					Boolean rebuilt = false;
					foreach (UBestellung work in works)
					{
						try
						{
							var response = CreateRequest("order").WithQueryParameter("id", work.MarketplaceOrderId).Get<WishStornoBestellungen>(false, SecurityProtocolLevel.Tls12);
							Action<List<ItemError>> onError = errors => {
								// The retried call rebuilds the complete list, and the outer loop
								// then stops.
								if (retry && errors.Count > 0 && errors.Any(error => error.Code == 400 || error.Message.ToLower().Contains("revoked")))
								{
									RenewToken(true);
									stornos = getStornos(days, false);
									rebuilt = true;
								}
							};
							Handle(response, onError, orders =>
							{
								if (orders.Data != null)
								{
									List<Bestellung> dataList = HandleOrderData(new List<OrderData>() { orders.Data });

									if (dataList != null)
									{
										foreach (Bestellung data in dataList)
										{
											if (data.BestellStatus == Status.Storniert)
											{
												// Every cancellation gets the same fixed reason,
												// whatever Wish reports; the refund text only fills
												// Bemerkung.
												Storno storno = new Storno(data, StornoReason.NichtAufUnsereNachfrageGeantwortet);
												try
												{
													if (TextUtils.HasContent(orders.Data.Bestellung.RefundedReason))
													{
														storno.Bemerkung = orders.Data.Bestellung.RefundedReason;
													}

												}
												catch (Exception ex)
												{
													Log.Warning(ex, Shop);
												}

												stornos.Add(storno);
											}
										}
									}
								}
							});
						}
						catch (Exception ex)
						{
							Log.Warning(ex, Shop);
						}
						if (rebuilt)
						{
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, Shop);
			}

			return stornos;
		}

		public override void SetStorno(Storno storno, Action<String> onSuccess, Action<List<ItemError>> onError)
		{
			setStorno(storno, onSuccess, onError, true);
		}

		/// <summary>
		/// Posts a refund with reason code -1 and a fixed German note. Success calls onSuccess with
		/// null; a 400 or revoked error renews the token and retries once, and any other error, or
		/// one on the retry, goes to onError.
		/// </summary>
		private void setStorno(Storno storno, Action<String> onSuccess, Action<List<ItemError>> onError, Boolean retry = true)
		{
			try
			{
				Handle(CreateRequest("order/refund")
					.WithQueryParameter("id", storno.Bestellung.ShopId)
					.WithQueryParameter("reason_code", "-1")
					.WithQueryParameter("reason_note", "Bitte wenden Sie sich für weitere Informationen an unseren Support.")
					.PostWithQueryAsData(SecurityProtocolLevel.Tls12), errors =>
					{
						if (retry && errors.Count > 0 && errors.Any(error => error.Code == 400 || error.Message.ToLower().Contains("revoked")))
						{
							RenewToken(true);
							setStorno(storno, onSuccess, onError, false);
						}
						else
						{
							onError.Invoke(errors);
						}
					}, () =>
					{
						onSuccess.Invoke(null);
					});
			}
			catch (Exception ex)
			{
				Log.Warning(ex, Shop);
				// Exceptions reach the caller as one ItemError holding the full exception text.
				onError.Invoke(new ItemError(ex.ToString()).ToList());
			}
		}

		public override void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError)
		{
			setVersendet(info, onSuccess, onError);
		}

		/// <summary>
		/// Only the first shipping entry of the first delivery note is reported; when there is
		/// none, neither callback is called.
		/// </summary>
		private void setVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError, Boolean retry = true)
		{
			try
			{
				if (info.LieferscheinVersandInfos.Count > 0 && info.LieferscheinVersandInfos[0].VersandInfos.Count > 0)
				{
					VersandInfo _info = info.LieferscheinVersandInfos[0].VersandInfos[0];
					try
					{
						VersandDienstleister dienstleister = _info.TryMapVersandDienstleister();
						String versandDienstleister = String.Empty;
						// The country defaults to DE, is taken from the delivery address when that
						// has one, and otherwise from the customer address.
						Land lieferLand = Land.DE;

						if (info.Bestellung.Lieferanschrift is Anschrift && info.Bestellung.Lieferanschrift.Adresse is Adresse && info.Bestellung.Lieferanschrift.Adresse.Land is Land)
						{
							lieferLand = info.Bestellung.Lieferanschrift.Adresse.Land;
						}
						else if (info.Bestellung.Kunde is Kunde && info.Bestellung.Kunde.Adresse is Adresse && info.Bestellung.Kunde.Adresse.Land is Land)
						{
							lieferLand = info.Bestellung.Kunde.Adresse.Land;
						}

						// A listed country demands a carrier from its own map; an unlisted country
						// falls back to the general map.
						if (allowedLogistikerPerCountry.ContainsKey(lieferLand))
						{
							if (!allowedLogistikerPerCountry[lieferLand].ContainsKey(dienstleister))
							{
								onError.Invoke(ItemError.Bestellungen.CarrierIsNotAllowedForThisCountry.ToList());
								return;
							}
							else
							{
								versandDienstleister = allowedLogistikerPerCountry[lieferLand][dienstleister];
							}
						}
						else if (allowedLogistikerFallback.ContainsKey(dienstleister))
						{
							versandDienstleister = allowedLogistikerFallback[dienstleister];
						}

						// Reached with an empty code when the country is unlisted and the carrier
						// is not in the fallback map.
						if (!TextUtils.HasContent(versandDienstleister))
						{
							onError.Invoke(ItemError.Bestellungen.CarrierIsNotAllowed.ToList());
							return;
						}

						var shippingRequest = CreateRequest("order/fulfill-one")
							.WithQueryParameter("id", info.Bestellung.ShopId)
							.WithQueryParameter("tracking_provider", versandDienstleister);

						// The tracking number is optional; without it, the order is still marked
						// as shipped with only the provider.
						if (_info.TrackingNummer != null && TextUtils.HasContent(_info.TrackingNummer))
						{
							shippingRequest.WithQueryParameter("tracking_number", _info.TrackingNummer);
						}

						Handle(shippingRequest.PostWithQueryAsData(SecurityProtocolLevel.Tls12), errors =>
						{
							try
							{
								// An error saying the order was "already" handled counts as
								// success; this is checked before the token retry, so a repeated
								// notice does not fail.
								if (errors.Any(error => error.Message.ToLower().Contains("already")))
								{
									onSuccess.Invoke(null);
								}
								else
								{
									if (retry && errors.Count > 0 && errors.Any(error => error.Code == 400 || error.Message.ToLower().Contains("revoked")))
									{
										RenewToken(true);
										setVersendet(info, onSuccess, onError, false);
									}
									else
									{
										onError.Invoke(errors);
									}
								}
							}
							catch (Exception ex)
							{
								Log.Warning(ex, Shop);
								onError.Invoke(new ItemError(ex.Message).ToList());
							}
						}, () =>
						{
							onSuccess.Invoke(null);
						});
					}
					catch (Exception ex)
					{
						Log.Warning(ex, Shop);
						onError.Invoke(new ItemError(ex.Message).ToList());
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, Shop);
				onError.Invoke(new ItemError(ex.Message).ToList());
			}
		}

		public override List<string> VersandKlassen => new List<string>();

		/// <summary>
		/// Returns whether the access token has content. With null settings, or access that does
		/// not convert to WishAccess, the method falls through and returns true, including after a
		/// logged exception.
		/// </summary>
		public override bool ValidateCredentials(ShopSettings _shopSettings)
		{
			try
			{
				WishAccess wishAccessSettings = _shopSettings?.Access.To<WishAccess>();
				if (wishAccessSettings is WishAccess)
				{
					return TextUtils.HasContent(wishAccessSettings.AccessToken);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, Shop);
			}
			return true;
		}

		/// <summary>
		/// These three checks return empty lists, so no base, article or category field is reported
		/// as missing.
		/// </summary>
		public override List<ArtikelBaseFields> AssertBase()
		{
			List<ArtikelBaseFields> missingFields = new List<ArtikelBaseFields>();

			return missingFields;
		}

		public override List<ArtikelFields> AssertArtikel()
		{
			List<ArtikelFields> missingFields = new List<ArtikelFields>();

			return missingFields;
		}

		public override List<KategorieFields> AssertKategorien()
		{
			List<KategorieFields> missingFields = new List<KategorieFields>();

			return missingFields;
		}

		/// <summary>
		/// Calls RenewToken before every request, so a token past its renewal time is refreshed
		/// first; the token is sent as the access_token query parameter on a form-encoded request.
		/// </summary>
		private ApiRequest CreateRequest(String endpoint)
		{
			RenewToken();
			return new ApiRequest(string.Format("https://merchant.wish.com/api/v{0}/{1}", APIVERSION, endpoint), "application/x-www-form-urlencoded")
				.WithQueryParameter("access_token", access.AccessToken);
		}

		private static Boolean Handle(ApiRequest.ApiResponse response)
		{
			return Handle(response, errors => { });
		}

		private static Boolean Handle(ApiRequest.ApiResponse response, Action<List<ItemError>> onError)
		{
			return Handle(response, onError, () => { });
		}

		private static Boolean Handle(ApiRequest.ApiResponse response, Action<List<ItemError>> onError, Action success)
		{
			return Handle(response, onError, success, e => false);
		}

		/// <summary>
		/// Treats 200, 201 and 204 as success. Otherwise the reason is the lower-cased Message from
		/// the JSON body, falling back to the status message and then to "Unknown". The handle
		/// predicate can absorb an error; the method returns false only when onError was called.
		/// </summary>
		private static Boolean Handle(ApiRequest.ApiResponse response, Action<List<ItemError>> onError, Action success, Func<ItemError, Boolean> handle)
		{
			if (response.StatusCode == 200 || response.StatusCode == 201 || response.StatusCode == 204)
			{
				success.Invoke();
			}
			else
			{
				String reason = response.Body.TryMap(Unwrap).TryMap(b => b.ToLower()).GetOrDefault(response.StatusMessage.GetOrDefault("Unknown"));

				ItemError error = new ItemError(response.StatusCode, reason);

				if (!handle.Invoke(error))
				{
					onError.Invoke(error.ToList());
					return false;
				}
			}
			return true;
		}

		private static void Handle<T>(ApiRequest.ApiResponse<T> response, Action<List<ItemError>> onError, Action<T> success)
		{
			Handle(response, onError, success, e => false);
		}

		/// <summary>
		/// The typed form accepts only 200 and 201 and passes the parsed entity to success; a
		/// success status without an entity is reported as a "No entity" error carrying the status
		/// code.
		/// </summary>
		private static Boolean Handle<T>(ApiRequest.ApiResponse<T> response, Action<List<ItemError>> onError, Action<T> success, Func<ItemError, Boolean> handle)
		{
			if (response.StatusCode == 200 || response.StatusCode == 201)
			{
				response.Entity.Apply(success).Handle(() => onError.Invoke(new ItemError(response.StatusCode, "No entity").ToList()));
			}
			else
			{
				Option<String> message = response.Body.TryMap(Unwrap).TryMap(b => b.ToLower());
				String defaultMessage = response.StatusMessage.GetOrDefault("Unknown");
				String reason = message.GetOrDefault(defaultMessage);

				ItemError error = new ItemError(response.StatusCode, reason);

				if (!handle.Invoke(error))
				{
					onError.Invoke(error.ToList());
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Reads the Message property of the JSON error body; an exception from deserializing
		/// leaves the reason to the status-message fallback inside TryMap.
		/// </summary>
		private static String Unwrap(String json)
		{
			MessageWrapper wrapper = JsonConvert.DeserializeObject<MessageWrapper>(json);
			return wrapper.Message;
		}

		/// <summary>
		/// Runs only when forced or past tokenRenewalTime, and reads the current token for the
		/// merchant id from the database named by the WishTokenConnection app setting.
		/// </summary>
		private void RenewToken(Boolean force = false)
		{
			if (force || DateTime.Now > tokenRenewalTime)
			{
				MySQL mysql = new MySQL(System.Configuration.ConfigurationManager.AppSettings["WishTokenConnection"]);
				// If the connection or the token read fails, the next attempt is pushed back one
				// hour and the settings are saved, so requests keep the old token instead of
				// retrying the database on every call.
				if (mysql.connection is null || mysql.connection.State == System.Data.ConnectionState.Broken || mysql.connection.State == System.Data.ConnectionState.Closed)
				{
					Log.Warning("Es konnte keine Verbindung mit der Endpoint01 Wish Datenbank hergestellt werden." + Environment.NewLine + Environment.NewLine + "Bitte versuchen Sie es zu einem späteren Zeitpunkt erneut.", Shop);
					tokenRenewalTime = DateTime.Now.AddHours(1);
					access.TokenExpirationDate = tokenRenewalTime;
					SettingsConnector.SaveSettings(unicorn, nameof(WishConnector), Shop, re, true);
					return;
				}
				WishTokenEntry wishToken = mysql.GetWishToken(access.MerchantId);

				if (wishToken is null || !TextUtils.HasContent(wishToken.AccessToken))
				{
					Log.Warning("Es konnte keine Verbindung mit der Endpoint01 Wish Datenbank hergestellt werden." + Environment.NewLine + Environment.NewLine + "Bitte versuchen Sie es zu einem späteren Zeitpunkt erneut.", Shop);
					tokenRenewalTime = DateTime.Now.AddHours(1);
					access.TokenExpirationDate = tokenRenewalTime;
					SettingsConnector.SaveSettings(unicorn, nameof(WishConnector), Shop, re, true);
					return;
				}

				// Close and Dispose are each wrapped, so an error while releasing the connection
				// does not stop the token update.
				ExceptionUtils.DoCatched(() => { mysql.connection.Close(); });
				ExceptionUtils.DoCatched(() => { mysql.connection.Dispose(); });

				access.TokenExpirationDate = wishToken.ExpiryTime;
				access.AccessToken = wishToken.AccessToken;
				// The new renewal time is again six hours before the new expiry, and the settings
				// are saved with the new token and expiry.
				tokenRenewalTime = wishToken.ExpiryTime.AddHours(-6);
				SettingsConnector.SaveSettings(unicorn, nameof(WishConnector), Shop, re, true);
			}
		}
	}
}
