/*
 * Exchanges orders with the marketplace through semicolon-separated CSV files on an FTP server,
 * inside a per-shop folder built from a hash of the licence key and the shop id. OnCreate has to
 * run first, because it loads the shop settings and sets ftpDirectory, and every order,
 * confirmation, shipping and credential path is built from that folder. Bestellungen downloads
 * each file in the order subfolder and turns each CSV row into one order with one article.
 * Confirmations, rejections and shipping notices go back as one-row CSV uploads, and the dynamic
 * ValidateCredentials can create the folder tree and send a setup mail.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using AutoMapper;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Licence;
using Draderel.Marketplace.Enums;
using Draderel.Utils;

namespace Draderel.Marketplace.Crowdfox
{
	/// <summary>
	/// Batch connector that declares orders and shipping notices as its features. All FTP traffic
	/// uses the static connection fields below.
	/// </summary>
	public class CrowdfoxConnector : BatchMarketplaceConnector
	{
		/// <summary>
		/// Maps each shipping provider the marketplace accepts to the carrier name written in the
		/// shipping CSV. Any other provider is written as "Sonstiger" with tracking "unbekannt".
		/// </summary>
		private static readonly Dictionary<VersandDienstleister, string> allowedLogistiker = new Dictionary<VersandDienstleister, string>
		{
			{ VersandDienstleister.Dhl, "DHL" },
			{ VersandDienstleister.Hermes, "Hermes" },
			{ VersandDienstleister.Dpd, "DPD" },
			{ VersandDienstleister.Gls, "GLS" },
		};

		/// <summary>
		/// FTP connection data shared by every instance. Each Ftp call passes all of these values
		/// again.
		/// </summary>
		private static string server = "ftp.vendor.example";
		private static long port = 21;
		private static string user = "<FTP_USER>";
		private static string pass = "<FTP_PASSWORD>";
		private static bool passiveMode = true;

		/// <summary>
		/// When true, OnCreate replaces the computed shop folder with the fixed path assigned
		/// there.
		/// </summary>
		private bool DEBUG = false;
		private bool USENEWFTP = true;

		/// <summary>
		/// Stays empty until OnCreate runs. ValidateCredentials(ShopSettings) treats an empty value
		/// as nothing to check and returns true.
		/// </summary>
		private string ftpDirectory = string.Empty;

		/// <summary>
		/// Subfolder names below ftpDirectory: incoming order CSVs are read from order, accept or
		/// reject files go to confirmation, and shipping notices go to shipping.
		/// </summary>
		private const string orderDir = "order";
		private const string confirmationDir = "confirmation";
		private const string shippingDir = "shipping";

		public CrowdfoxConnector(UShop shop) : base(shop, "Crowdfox", Features.Orders, Features.Versandmeldung)
		{
		}

		/// <summary>
		/// The base OnCreate runs before unicorn, Shop and licenceKey are read here. The loaded
		/// settings are kept in re, whose ZahlungUebernehmen and InheritAttributeToParent flags
		/// steer the order import.
		/// </summary>
		public override void OnCreate()
		{
			base.OnCreate();
			re = SettingsConnector.LoadSettings(unicorn, Shop, false);

			// The folder is the licence hash followed by the shop id, for example hash/18 for shop
			// 18. Path.Combine uses the platform separator, which the setup mail later turns into
			// forward slashes.
			ftpDirectory = Path.Combine(HashUtils.CalculateMd5Hash(licenceKey), Shop.Id.ToString());

			if (DEBUG)
			{
				ftpDirectory = "<DEBUG_LICENCE_HASH>/18";
			}
		}

		public override Enums.OrderBestätigung OrderBestätigungsMethode => Enums.OrderBestätigung.LagerbestandVerfuegbar;

		#region Bestellungen

		/// <summary>
		/// Each read does a full FTP pass: it lists the order folder, downloads every file and
		/// parses it. Failures are caught and logged as warnings at every level (listing, file and
		/// row), so a bad file or row drops only itself. The result can be empty but is never null.
		/// </summary>
		public override List<Bestellung> Bestellungen
		{
			get
			{
				var bestellungen = new List<Bestellung>();

				try
				{
					var directory = Path.Combine(ftpDirectory, orderDir);

					Log.ReleaseVerbose("Check {0} for new orders", directory);
					List<string> files = null;
					try
					{
						// If listing fails, files stays null and the getter returns an empty list
						// instead of throwing.
						files = Ftp.List(server, user, pass, port, passiveMode, directory);
					}
					catch (Exception ex)
					{
						Log.Warning(ex, Shop);
					}

					if (files != null)
					{
						foreach (var file in files)
						{
							try
							{
								var csvStream = Ftp.Download(server, user, pass, port, passiveMode, file, directory);
								if (csvStream != null)
								{
									string content;
									// The whole file is read as UTF-8 text before parsing, and an
									// empty file is skipped.
									using (var reader = new StreamReader(csvStream, Encoding.UTF8))
									{
										content = reader.ReadToEnd();
									}
									csvStream.Close();

									if (content.HasContent())
									{
										var csv = Csv.Parse(content);

										if (csv != null)
										{
											// Each CSV row becomes its own order with exactly one
											// article. Rows are not grouped by orderIdentNumber,
											// so two rows with the same ident produce two orders
											// with the same ShopId.
											for (int i = 0; i < csv.Values.Length; i++)
											{
												try
												{
													// The buyer is always the fixed marketplace company
													// record, and only the delivery address comes from
													// the row. Double quotes are stripped from each
													// address field, and the country is fixed to
													// Germany. The order date is the import time,
													// shipping cost is zero and Bezahlt follows the shop
													// setting.
													var bestellung = new Bestellung
													{
														ShopId = csv[i, "orderIdentNumber"],

														Shop = Shop.Convert(),

														Bestelldatum = DateTime.Now,

														Zahlungsart = Zahlungsart.ShopZahlung,

														Bezahlt = re.ZahlungUebernehmen,

														BestellStatus = Status.Offen,

														Versandkosten = 0m,

														Kunde = new Kunde
														{
															Firma = "Crowdfox GmbH",

															Vorname = "Max",

															Nachname = "Mustermann",

															Zhd = "Buchhaltung",

															Email = "accounting@crowdfox.com",

															UStId = "DE297246515",

															Telefon = "0221 - 165 323 88",

															Adresse = new Adresse
															{
																Straße = "Im Mediapark",

																Hausnummer = "5",

																PLZ = "50670",

																Ort = "Köln",

																Land = Land.DE
															}
														},

														Lieferanschrift = new Anschrift
														{
															Vorname = csv[i, "shippingAddress.firstname"].Replace("\"", string.Empty),

															Nachname = csv[i, "shippingAddress.lastname"].Replace("\"", string.Empty),

															Zhd = csv[i, "shippingAddress.additional"].Replace("\"", string.Empty),

															Email = csv[i, "shippingAddress.email"].Replace("\"", string.Empty),

															Telefon = csv[i, "shippingAddress.phone"].Replace("\"", string.Empty),

															Adresse = new Adresse
															{
																Straße = csv[i, "shippingAddress.street"].Replace("\"", string.Empty),

																Hausnummer = csv[i, "shippingAddress.streetNo"].Replace("\"", string.Empty),

																PLZ = csv[i, "shippingAddress.postal"].Replace("\"", string.Empty),

																Ort = csv[i, "shippingAddress.city"].Replace("\"", string.Empty),

																Land = Land.DE
															}
														}
													};

													// Both sku fields use the same cleaned value. Price
													// accepts a comma or a dot as the decimal sign:
													// "12,50" becomes "12.50" and parses invariantly to
													// 12.50, and with qty 3 the total is 37.50. A
													// non-numeric qty or price throws, and the row-level
													// catch then drops the whole row.
													var artikel = new Artikel
													{
														ShopId = csv[i, "sku"].Replace("\"", string.Empty),

														ArtikelNummer = csv[i, "sku"].Replace("\"", string.Empty),

														Name = csv[i, "productName"].Replace("\"", string.Empty),

														Hersteller = new Hersteller(csv[i, "manufacturerName"].Replace("\"", string.Empty)),

														Menge = Convert.ToInt32(csv[i, "qty"].Replace("\"", string.Empty)),

														Preis = Convert.ToDecimal(csv[i, "price"].Replace("\"", string.Empty).Replace(",", "."), CultureInfo.InvariantCulture),

														GesamtPreis = Convert.ToDecimal(csv[i, "price"].Replace("\"", string.Empty).Replace(",", "."), CultureInfo.InvariantCulture) * Convert.ToInt32(csv[i, "qty"].Replace("\"", string.Empty)),
													};

													// Links the article to stored data. It first tries
													// the sku as a variant of a known parent and
													// attaches it as a variant on a match. Otherwise it
													// updates the article from the stored article with
													// that shop id. A lookup failure is only logged, so
													// the order is still imported.
													try
													{
														var variant = new VakoArtikel(artikel, re.InheritAttributeToParent)
														{
															ShopId = artikel.ShopId
														};

														if (UVariant.UpdateFromShopIdAndParent(unicorn, Shop, variant))
														{
															artikel.VakoArtikel.Add(variant);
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

													bestellung.Artikel.Add(artikel);
													// The order total is price times quantity of its
													// single article, for example 12.50 × 3 = 37.50.
													// Shipping adds nothing.
													bestellung.Gesamtkosten = artikel.Preis * artikel.Menge;

													bestellungen.Add(bestellung);
												}
												catch (Exception ex)
												{
													Log.Warning(ex, Shop);
												}
											}
										}
									}
								}
							}
							catch (Exception ex)
							{
								Log.Warning(ex, Shop);
							}

						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, Shop);
				}

				return bestellungen;
			}
		}

		/// <summary>
		/// Writes a header and one data row: the order ident, an empty account number, 1 to accept
		/// or 0 to reject, and the merchant order number. WawiId is used when WawiAuftragsNummer is
		/// empty. Semicolons are removed from values because they separate the fields. Either
		/// onSuccess or onError is then called with the outcome.
		/// </summary>
		void CreateConfirmation(Bestellung bestellung, bool freigabe, Action<Bestellung> onSuccess, Action<List<ItemError>> onError)
		{
			try
			{
				var csv = new StringBuilder();
				csv.AppendLine($"orderIdentNumber;accountNumber;orderConfirmation;externalOrderNr");
				csv.AppendLine($"{bestellung.ShopId.Replace(";", string.Empty)};;{(freigabe ? "1" : "0")};{(bestellung.WawiAuftragsNummer.HasContent() ? bestellung.WawiAuftragsNummer.Replace(";", string.Empty) : bestellung.WawiId.ToString())}");
				var directory = Path.Combine(ftpDirectory, confirmationDir);

				var upload = true;
				// The CSV text is encoded as ASCII bytes for the upload.
				using (var csvStream = new MemoryStream(Encoding.ASCII.GetBytes(csv.ToString())))
				{
					// The file name is the upload time in yyyy-MM-dd_hh-mm-ss-fff format, so
					// separate uploads get separate names unless two fall within the same
					// millisecond.
					if (!Ftp.Upload(server, user, pass, port, passiveMode, $"{DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-fff")}.csv", csvStream, directory))
					{
						upload = false;
					}
				}

				if (upload)
				{
					onSuccess(bestellung);
				}
				else
				{
					onError(new ItemError("Could not upload confirmation csv", true).ToList());
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, Shop);
				onError(new ItemError(ex.Message, true).ToList());
			}
		}

		#region Bestellung Synchronisation

		/// <summary>
		/// Accepting an order uploads a confirmation with flag 1.
		/// </summary>
		public override void SetAuftragsbestätigung(BestellungsInfo info, Action<Bestellung> onSuccess, Action<List<ItemError>> onError)
		{
			CreateConfirmation(info.Bestellung, true, onSuccess, onError);
		}

		/// <summary>
		/// Looks up the stored order by WawiId, then by ShopId. A rejection file with flag 0 is
		/// uploaded only when the order is found and has no recorded confirmation, and success is
		/// then reported as an empty string. In every other case neither callback is called.
		/// </summary>
		public override void SetStorno(Storno storno, Action<string> onSuccess, Action<List<ItemError>> onError)
		{
			var originalBestellung = UBestellung.GetByWawiId(unicorn, Shop, storno.Bestellung) ?? UBestellung.GetByShopId(unicorn, Shop, storno.Bestellung);
			if (originalBestellung != null)
			{
				if (!originalBestellung.OrderConfirmation)
				{
					CreateConfirmation(storno.Bestellung, false, onSuc =>
					{
						onSuccess.Invoke("");
					}, onError);
				}
			}
		}

		/// <summary>
		/// Only the first shipment of the first delivery note is reported. When there are no
		/// delivery notes or no shipments, nothing is uploaded and neither callback is called. The
		/// data row holds the carrier name and tracking number, and uses "unbekannt" when the
		/// tracking number is empty.
		/// </summary>
		public override void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError)
		{
			try
			{
				if (info.LieferscheinVersandInfos.Count > 0 && info.LieferscheinVersandInfos[0].VersandInfos.Count > 0)
				{
					var csv = new StringBuilder();
					csv.AppendLine($"orderIdentNumber;accountNumber;externalOrderNr;carrier;trackingNumber");
					var versand = info.LieferscheinVersandInfos[0].VersandInfos[0];

					// If provider mapping throws, the warning is logged and the file is still
					// uploaded with only the header line.
					try
					{
						var dienstleister = versand.TryMapVersandDienstleister();
						if (allowedLogistiker.ContainsKey(dienstleister))
						{
							if (versand.TrackingNummer != null && versand.TrackingNummer.HasContent())
							{
								csv.AppendLine($"{info.Bestellung.ShopId.Replace(";", string.Empty)};;{(info.Bestellung.WawiAuftragsNummer.HasContent() ? info.Bestellung.WawiAuftragsNummer.Replace(";", string.Empty) : info.Bestellung.WawiId.ToString())};{allowedLogistiker[dienstleister]?.Replace(";", string.Empty)};{versand.TrackingNummer.Replace(";", string.Empty)}");
							}
							else
							{
								csv.AppendLine($"{info.Bestellung.ShopId.Replace(";", string.Empty)};;{(info.Bestellung.WawiAuftragsNummer.HasContent() ? info.Bestellung.WawiAuftragsNummer.Replace(";", string.Empty) : info.Bestellung.WawiId.ToString())};{allowedLogistiker[dienstleister]?.Replace(";", string.Empty)};unbekannt");
							}
						}
						else
						{
							csv.AppendLine($"{info.Bestellung.ShopId.Replace(";", string.Empty)};;{(info.Bestellung.WawiAuftragsNummer.HasContent() ? info.Bestellung.WawiAuftragsNummer.Replace(";", string.Empty) : info.Bestellung.WawiId.ToString())};Sonstiger;unbekannt");
						}
					}
					catch (Exception ex)
					{
						Log.Warning(ex, Shop);
					}
					var directory = Path.Combine(ftpDirectory, shippingDir);

					var upload = true;
					using (var csvStream = new MemoryStream(Encoding.ASCII.GetBytes(csv.ToString())))
					{
						// The file is named after the order's ShopId, so a later notice for the
						// same order uses the same file name.
						if (!Ftp.Upload(server, user, pass, port, passiveMode, $"{info.Bestellung.ShopId}.csv", csvStream, directory))
						{
							upload = false;
						}
					}

					if (upload)
					{
						// Success is reported without any VersandInfo.
						onSuccess(null);
					}
					else
					{
						onError(new ItemError("Could not upload shipping csv", true).ToList());
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, Shop);
				onError(new ItemError(ex.Message, true).ToList());
			}
		}

		#endregion

		#endregion

		/// <summary>
		/// This connector offers no shipping classes.
		/// </summary>
		public override List<string> VersandKlassen => new List<string>();

		/// <summary>
		/// Credentials count as valid when the shop's confirmation folder can be listed. Before
		/// OnCreate has set ftpDirectory, this returns true without contacting the server.
		/// </summary>
		public override bool ValidateCredentials(ShopSettings shopSettings)
		{
			if (ftpDirectory.HasContent())
			{
				try
				{
					Ftp.List(server, user, pass, port, passiveMode, Path.Combine(ftpDirectory, confirmationDir));
					return true;
				}
				catch (Exception)
				{
					// ignored
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// param1 is hashed and param2 appended the same way OnCreate builds ftpDirectory, and
		/// param3 is shown in the mail as the login given. If the confirmation folder can be
		/// listed, this returns true at once. Otherwise param4 must be true to create the folders,
		/// send the setup mail and check again.
		/// </summary>
		public override bool ValidateCredentials(dynamic param1, dynamic param2 = null, dynamic param3 = null, dynamic param4 = null)
		{
			string licenceDirectory = HashUtils.CalculateMd5Hash(param1.ToString());
			string pathLicenceShop = Path.Combine(licenceDirectory, param2.ToString());
			try
			{
				Ftp.List(server, user, pass, port, passiveMode, Path.Combine(pathLicenceShop, confirmationDir));
				return true;
			}
			catch
			{
				// Missing folders are created only when the caller asks for it through param4.
				if (param4 == null || param4 == false)
				{
					return false;
				}

				// Makes sure the licence folder exists, then the shop folder inside it, creating
				// whichever one cannot be listed.
				try
				{
					Ftp.List(server, user, pass, port, passiveMode, licenceDirectory);
					try
					{
						Ftp.List(server, user, pass, port, passiveMode, pathLicenceShop);
					}
					catch
					{
						Ftp.CreateDirRecursively(server, user, pass, port, passiveMode, pathLicenceShop);
					}
				}
				catch
				{
					Ftp.CreateDirRecursively(server, user, pass, port, passiveMode, licenceDirectory);
					try
					{
						Ftp.List(server, user, pass, port, passiveMode, pathLicenceShop);
					}
					catch
					{
						Ftp.CreateDirRecursively(server, user, pass, port, passiveMode, pathLicenceShop);
					}
				}
				// success stays true only if all three subfolders (order, confirmation, shipping)
				// could be created.
				var success = true;
				if (!Ftp.CreateDirRecursively(server, user, pass, port, passiveMode, Path.Combine(pathLicenceShop, orderDir)))
				{
					success = false;
				}
				if (!Ftp.CreateDirRecursively(server, user, pass, port, passiveMode, Path.Combine(pathLicenceShop, confirmationDir)))
				{
					success = false;
				}
				if (!Ftp.CreateDirRecursively(server, user, pass, port, passiveMode, Path.Combine(pathLicenceShop, shippingDir)))
				{
					success = false;
				}

				// The mail is sent only after all three subfolders were created. Any failure while
				// building or sending it is swallowed, so it never changes the return value.
				if (success)
				{
					// Send mail to the marketplace and the security contact
					try
					{
						string mailPlain = string.Empty;
						string mailHtml = string.Empty;
						try
						{
							// Both mail bodies are built inside the licence database call, using
							// the merchant's company, owner and e-mail from the licence. If that
							// call throws, both bodies stay empty and the mail is still sent.
							DatabaseConnector.DoWith(licence =>
							{
								var text = new StringBuilder();

								text.AppendLine($"FTP Freischaltung / Änderung // unicorn 2");
								text.AppendLine($"");
								text.AppendLine($"");

								text.AppendLine($"Wichtig: Falls bereits Logindaten zu diesem Händler hinterlegt sind, diese bitte mit den nachfolgende aktualisieren!");
								text.AppendLine($"");

								text.AppendLine($"Händlerdaten (in unicorn 2 hinterlegt):");
								text.AppendLine($"");
								text.AppendLine($"Firma: {Lic.GetFirma(licence)}");
								text.AppendLine($"Inhaber: {Lic.GetInhaber(licence)}");
								text.AppendLine($"E-Mail: {Lic.GetEMail(licence)}");
								text.AppendLine($"");
								text.AppendLine($"führt seinen Crowdfox Shop in unicorn als: {Shop.Name}");
								text.AppendLine($"gibt als Crowdfox Login an: {param3?.ToString()}");
								text.AppendLine($"");
								text.AppendLine($"");

								text.AppendLine($"FTP Daten:");
								text.AppendLine($"");
								text.AppendLine($"FTP-Host: {server}");
								text.AppendLine($"FTP-Port: {port}");
								text.AppendLine($"FTP-Benutzer: {user}");
								text.AppendLine($"FTP-Passwort: {pass}");
								text.AppendLine($"FTP-Passiv Mode: {(passiveMode ? "AN" : "AUS")}");
								text.AppendLine($"Datei Format: {"CSV"}");
								text.AppendLine($"FTP-Ordner Bestellung: {Path.Combine(pathLicenceShop, orderDir).Replace("\\", "/")}");
								text.AppendLine($"FTP-Ordner Bestätigung : {Path.Combine(pathLicenceShop, confirmationDir).Replace("\\", "/")}");
								text.AppendLine($"FTP-Ordner Versandlisten : {Path.Combine(pathLicenceShop, shippingDir).Replace("\\", "/")}");

								text.AppendLine($"");
								text.AppendLine($"");

								text.AppendLine($"!!! DIESE DATEN AUF KEINEN FALL IM KLARTEXT AN DEN KUNDEN WEITERLEITEN !!!");
								text.AppendLine($"");
								text.AppendLine("Den Händler bitte nach erfolgreicher FTP Freischaltung per Mail informieren.");
								text.AppendLine($"");
								text.AppendLine($"Bei Rückfragen oder nicht Identifizierbarkeit bitte an den Kunden unter {Lic.GetEMail(licence)} wenden.");

								mailPlain = text.ToString();

								var htmlText = new StringBuilder();

								htmlText.AppendLine($"FTP Freischaltung // unicorn 2<br><br>");

								htmlText.AppendLine($"<b>Wichtig: Falls bereits Logindaten zu diesem Händler hinterlegt sind, diese bitte mit den nachfolgende aktualisieren!</b><br><br>");

								htmlText.AppendLine($"Händlerdaten (in unicorn 2 hinterlegt):<br><br>");
								// Values from the licence, the shop name and param3 pass through
								// HtmlEncode. The FTP values and folder paths are inserted as they
								// are.
								htmlText.AppendLine($"Firma: {HtmlEncode(Lic.GetFirma(licence))}<br>");
								htmlText.AppendLine($"Inhaber: {HtmlEncode(Lic.GetInhaber(licence))}<br>");
								htmlText.AppendLine($"E-Mail: {HtmlEncode(Lic.GetEMail(licence))}<br><br>");
								htmlText.AppendLine($"führt seinen Crowdfox Shop in unicorn als: {HtmlEncode(Shop.Name)}<br>");
								htmlText.AppendLine($"gibt als Crowdfox Login an: {HtmlEncode(param3?.ToString())}<br><br><br>");

								htmlText.AppendLine($"FTP Daten:<br><br>");
								htmlText.AppendLine($"FTP-Host: {server}<br>");
								htmlText.AppendLine($"FTP-Port: {port}<br>");
								htmlText.AppendLine($"FTP-Benutzer: {user}<br>");
								htmlText.AppendLine($"FTP-Passwort: {pass}<br>");
								htmlText.AppendLine($"FTP-Passiv Mode: {(passiveMode ? "AN" : "AUS")}<br>");
								htmlText.AppendLine($"Datei Format: {"CSV"}<br>");
								htmlText.AppendLine($"FTP-Ordner Bestellung: {Path.Combine(pathLicenceShop, orderDir).Replace("\\", "/")}<br>");
								htmlText.AppendLine($"FTP-Ordner Bestätigung : {Path.Combine(pathLicenceShop, confirmationDir).Replace("\\", "/")}<br>");
								htmlText.AppendLine($"FTP-Ordner Versandlisten : {Path.Combine(pathLicenceShop, shippingDir).Replace("\\", "/")}<br><br><br>");

								htmlText.AppendLine($"<b>!!! DIESE DATEN AUF KEINEN FALL IM KLARTEXT AN DEN KUNDEN WEITERLEITEN !!!</b><br><br>");
								htmlText.AppendLine($"Den Händler nach erfolgreicher Freischaltung bitte per Mail informieren.<br><br>");
								htmlText.AppendLine($"Bei Rückfragen oder nicht Identifizierbarkeit bitte an den Kunden unter {HtmlEncode(Lic.GetEMail(licence))} wenden.");

								mailHtml = htmlText.ToString();
							}, new LicenceLogin());
						}
						catch
						{
						}

						// The mail goes to two fixed recipients: the marketplace's merchant
						// address and the security contact.
						var to = new List<string>();
						to.Add("haendler@crowdfox.com");
						to.Add("security@vendor.example");

						new Mailer
						{
							from = "noreply@vendor.example",
							to = to,
							subject = "FTP Freischaltung // unicorn 2",
							textHtml = mailHtml,
							textPlain = mailPlain,
							server = "mail.vendor.example",
							port = 587,
							login = "<SMTP_LOGIN>",
							pass = "<SMTP_PASSWORD>"
						}.Send();
					}
					catch
					{

					}
				}

				// Rechecks with param4 set to false, so the result shows whether the confirmation
				// folder can now be listed, and the creation branch cannot run a second time.
				return ValidateCredentials(param1, param2, param3, false);
			}
		}

		/// <summary>
		/// Convert.ToString turns null into an empty string, so a null value encodes to "" instead
		/// of throwing.
		/// </summary>
		private static string HtmlEncode(object value)
		{
			return WebUtility.HtmlEncode(Convert.ToString(value));
		}

		#region Asserts

		/// <summary>
		/// Returns empty lists, so no base, article or category fields are required for this
		/// marketplace.
		/// </summary>
		public override List<ArtikelBaseFields> AssertBase()
		{
			return new List<ArtikelBaseFields>();
		}

		public override List<ArtikelFields> AssertArtikel()
		{
			return new List<ArtikelFields>();
		}

		public override List<KategorieFields> AssertKategorien()
		{
			return new List<KategorieFields>();
		}

		#endregion
	}
}
