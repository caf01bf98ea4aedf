/*
 * Runs recurring per-shop health checks for Wawi database credentials, marketplace credentials and
 * whether the installed Wawi version fits the running service version. Each method hands shops to
 * a delegate through ForEachShop, updates failure counters and flags on that shop's ShopSettings,
 * and saves the settings at the end of the shop's pass. A streak of consecutive failures is
 * counted, and when it reaches a threshold the shop is deactivated, a GUI notification is set and
 * a warning mail is sent once. A later success re-enables the shop only if it was active when the
 * streak began and the other checks, called through their single-shop overloads, pass too. The two
 * credential checks share one "was active before" flag, and the version and downgrade checks share
 * the API version counter and flag.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;
using Draderel.Wawi.JTL.Views;

namespace Draderel.Core.Service
{
	/// <summary>
	/// Here is the unicorn 2 Core Service located
	/// </summary>
	public partial class CoreService : ServiceExpander
	{
		/// <summary>
		/// Counts consecutive failed Wawi credential checks per shop. For example, an active shop
		/// failing twelve passes in a row gets a counter of 1, 2, …, 12; on the twelfth it is
		/// deactivated and mailed about, and a later passing check with the other checks green
		/// turns it back on.
		/// </summary>
		private void CheckWawiCredentials()
		{
			// Without an active licence no shop is checked and no settings are changed or saved.
			if (LicenceActive)
			{
				ForEachShop("CheckMarketCredentials", delegate(DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
				{
					try
					{
						// Success path: this ends any running failure streak and may restore the
						// shop.
						if (CheckWawiCredentials(shopSettings))
						{
							if (shopSettings.WawiCredentialFailureCount > 0)
							{
								// A shop that was already inactive when the streak began stays
								// inactive, because the flag was captured as false.
								if (shopSettings.CredentialFailureShopWasActiveBefore)
								{
									// Reactivation also requires the marketplace credentials and
									// the Wawi version to pass, so one recovered check cannot
									// switch on a shop that another check would still reject.
									if (CheckMarketCredentials(shop, shopSettings) && CheckWawiVersion(unicorn, shopSettings))
									{
										shopSettings.ShopAktiv = true;
									}
								}
							}

							// The counter is reset even when reactivation was refused, so a new
							// streak starts from zero.
							shopSettings.WawiCredentialFailureCount = 0;
						}
						else if(shopSettings.ShopAktiv)
						{
							if (shopSettings.WawiCredentialFailureCount == 0)
							{
								// The active state is captured only on the first failure of a
								// streak. This flag is shared with the marketplace check, so
								// either streak can overwrite it.
								shopSettings.CredentialFailureShopWasActiveBefore = shopSettings.ShopAktiv;
							}

							shopSettings.WawiCredentialFailureCount++;

							// The test is for exactly 12, not at least 12. If deactivation is
							// disallowed, the shop stays active and the counter climbs to 13, 14
							// and beyond without sending another mail.
							if (shopSettings.WawiCredentialFailureCount == 12 && shopSettings.CredentialFailureShopWasActiveBefore)
							{
								// Without application settings the shop is deactivated by default.
								if (null == appSettings || appSettings.AllowShopInactiveOnWrongCredentials)
								{
									shopSettings.ShopAktiv = false;
								}

								// The GUI notification says the shop was deactivated even when the
								// setting above kept it active.
								ApplicationSettings.SetGuiNotification($"Shop {shop.Name}(Marktplatz: {shop.Marketplace}) wurde deaktivert,\r\nda wiederholt keine Verbindung zur Wawi hergestellt werden konnte.");

								// The plain-text body carries the greeting and closing itself. The
								// HTML body below omits them because the greeting is handed
								// separately to the mail template.
								string textPlain = string.Empty;
								StringBuilder tpb = new StringBuilder();
								tpb.AppendLine($@"Sehr geehrter Anwender, sehr geehrte Anwenderin,");
								tpb.AppendLine($@"");
								tpb.AppendLine($@"wir möchten Sie hiermit informieren, dass unicorn 2 innerhalb der letzten 6 Stunden");
								tpb.AppendLine($@"für den nachfolgenden Marktplatzshop keine Verbindung zur Wawi Datenbank herstellen konnte:");
								tpb.AppendLine($@"");
								tpb.AppendLine($@"Marktplatz: {shop.Marketplace}, Shop: {shop.Name}");
								tpb.AppendLine($@"");
								tpb.AppendLine($@"Um den betroffenen Marktplatzshop weiterhin mit unicorn 2 abgleichen zu können,");
								tpb.AppendLine($@"öffnen Sie die unicorn 2 Konfigurationsoberfläche, wählen den betroffenen Marktplatzshop links");
								tpb.AppendLine($@"im Menü aus, klicken oben auf ""Wawi Zugang"" und geben die korrekten Wawi Datenbank Zugangsdaten ein.");
								tpb.AppendLine($@"");
								tpb.AppendLine($@"Hinweis: Wenn die Wawi Datenbank gehostet sein sollte, prüfen Sie bitte auch Ihre Internetverbindung,");
								tpb.AppendLine($@"bzw. fragen Sie bei Ihrem Hoster nach ob es innerhalb der letzten 6 Stunden bekannte Probleme");
								tpb.AppendLine($@"gegeben hat und leiten Sie ihm ggf. diese E-Mail weiter.");
								tpb.AppendLine($@"");
								tpb.AppendLine($@"Mit freundlichen Grüßen");
								tpb.AppendLine($@"und den besten Wünschen,");
								tpb.AppendLine($@"");
								tpb.AppendLine($@"telmevik software");
								textPlain = tpb.ToString();

								string textHtml = string.Empty;
								StringBuilder thb = new StringBuilder();
								thb.AppendLine($@"wir möchten Sie hiermit informieren, dass unicorn 2 innerhalb der letzten 6 Stunden für den nachfolgenden Marktplatzshop keine Verbindung zur Wawi Datenbank herstellen konnte:<br><br>");
								thb.AppendLine($@"Marktplatz: {shop.Marketplace}, Shop: {shop.Name}<br><br>");
								thb.AppendLine($@"Um den betroffenen Marktplatzshop weiterhin mit unicorn 2 abgleichen zu können, öffnen Sie die unicorn 2 Konfigurationsoberfläche, wählen den betroffenen Marktplatzshop links im Menü aus, klicken oben auf ""Wawi Zugang"" und geben die korrekten Wawi Datenbank Zugangsdaten ein.<br><br>");
								thb.AppendLine($@"Hinweis: Wenn die Wawi Datenbank gehostet sein sollte, prüfen Sie bitte auch Ihre Internetverbindung, bzw. fragen Sie bei Ihrem Hoster nach ob es innerhalb der letzten 6 Stunden bekannte Probleme gegeben hat und leiten Sie ihm ggf. diese E-Mail weiter.");
								textHtml = thb.ToString();

								// Recipients come from the warning address setting. With "a@x;
								// b@y;" the split yields "a@x", " b@y" and "", and the list
								// becomes "a@x", "b@y", since entries without "@" are dropped and
								// the rest are trimmed.
								List<string> mailtos = new List<string>();

								if (null != appSettings)
								{
									if (appSettings.MailWarningMail.Contains(";"))
									{
										foreach(string rec in appSettings.MailWarningMail.Split(';'))
										{
											if (rec.Contains("@"))
												mailtos.Add(rec.Replace(";", string.Empty).Trim());
										}
									}
									else if(TextUtils.HasContent(appSettings.MailWarningMail.Trim()) && appSettings.MailWarningMail.Contains("@"))
									{
										mailtos.Add(appSettings.MailWarningMail);
									}
									else
									{
										// An empty or invalid warning address falls back to the
										// licence mail address.
										mailtos.Add(LicenceMail);
									}
								}
								else
								{
									mailtos.Add(LicenceMail);
								}

								// The list can still be empty when the setting contains ";" but no
								// part contains "@". In that case no mail is sent.
								if (mailtos.Count > 0)
								{
									Mailer mailer = new Mailer
									{
										from = "noreply@vendor.example",
										to = mailtos,
										subject = $"unicorn 2 - Datenbank-Zugangsdaten falsch für Wawi: {shop.Marketplace}, Shop: {shop.Name}",
										textPlain = textPlain,
										server = "mailout.vendor.example",
										port = 587,
										login = "SMTP_LOGIN_PLACEHOLDER",
										pass = "SMTP_PASSWORD_PLACEHOLDER"
									};

									// The greeting line is passed as the template's first
									// argument, and the HTML body built above as the second.
									mailer.GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin,", textHtml);

									mailer.Send();
								}
							}
						}

						// Settings are saved after every shop pass, success or failure. An
						// exception earlier in the delegate skips this save.
						SettingsConnector.SaveSettings(unicorn, "CoreService.CheckWawiCredentials()", shop, shopSettings);
					}
					catch (Exception e)
					{
						// Exceptions are logged as warnings and not rethrown out of the delegate.
						Log.Warning(e);
					}
				});
			}
		}

		/// <summary>
		/// Prüft die Marktplatz Zugangsdaten der jeweiligen Shops
		/// </summary>
		private void CheckMarketCredentials()
		{
			if (LicenceActive)
			{
				// Mirrors the Wawi credential check, but counts failures in
				// MarketCredentialFailureCount and sends a marketplace-specific notice.
				ForEachShop("CheckMarketCredentials", delegate(DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
				{					
					try
					{
						// On success, a running streak may end with reactivation, provided the
						// Wawi credentials and Wawi version also pass.
						if (CheckMarketCredentials(shop, shopSettings))
						{
							if (shopSettings.MarketCredentialFailureCount > 0)
							{
								if (shopSettings.CredentialFailureShopWasActiveBefore)
								{
									if (CheckWawiCredentials(shopSettings) && CheckWawiVersion(unicorn, shopSettings))
									{
										shopSettings.ShopAktiv = true;
									}
								}
							}

							// Reset regardless of whether the shop was switched back on.
							shopSettings.MarketCredentialFailureCount = 0;
						}
						else if (shopSettings.ShopAktiv)
						{
							if (shopSettings.MarketCredentialFailureCount == 0)
							{
								// Uses the same shared "was active before" flag as the Wawi
								// credential check.
								shopSettings.CredentialFailureShopWasActiveBefore = shopSettings.ShopAktiv;
							}

							shopSettings.MarketCredentialFailureCount++;

							// Fires once, on the twelfth consecutive failure. If deactivation is
							// disallowed, later failures raise the counter past 12 without another
							// notice.
							if (shopSettings.MarketCredentialFailureCount == 12 && shopSettings.CredentialFailureShopWasActiveBefore)
							{
								if (null == appSettings || appSettings.AllowShopInactiveOnWrongCredentials)
								{
									shopSettings.ShopAktiv = false;
								}

								ApplicationSettings.SetGuiNotification($"Shop {shop.Name}(Marktplatz: {shop.Marketplace}) wurde deaktivert,\r\nda wiederholt keine Verbindung zum Marktplatz hergestellt werden konnte.");

								string textPlain = string.Empty;
								StringBuilder tpb = new StringBuilder();
								tpb.AppendLine($@"Sehr geehrter Anwender, sehr geehrte Anwenderin,");
								tpb.AppendLine($@"");
								tpb.AppendLine($@"wir möchten Sie hiermit informieren, dass unicorn 2 innerhalb der letzten 6 Stunden");
								tpb.AppendLine($@"für den nachfolgenden Marktplatzshop keine Verbindung zum Marktplatz herstellen konnte:");
								tpb.AppendLine($@"");
								tpb.AppendLine($@"Marktplatz: {shop.Marketplace}, Shop: {shop.Name}");
								tpb.AppendLine($@"");
								tpb.AppendLine($@"Um den betroffenen Marktplatzshop weiterhin mit unicorn 2 abgleichen zu können,");
								tpb.AppendLine($@"öffnen Sie die unicorn 2 Konfigurationsoberfläche, wählen den betroffenen Marktplatzshop links");
								tpb.AppendLine($@"im Menü aus, klicken oben auf ""Marktplatz Zugang"" und geben die korrekten Marktplatz Zugangsdaten ein.");
								tpb.AppendLine($@"");
								tpb.AppendLine($@"Hinweis: Bitte prüfen Sie auch Ihre Internetverbindung,");
								tpb.AppendLine($@"bzw. Firewalleinstellungen im Router, Windows, etc. Evtl. benötigte Freigaben für die Firewall");
								tpb.AppendLine($@"finden Sie unter help.vendor.example/firewall");
								tpb.AppendLine($@"");
								tpb.AppendLine($@"Mit freundlichen Grüßen");
								tpb.AppendLine($@"und den besten Wünschen,");
								tpb.AppendLine($@"");
								tpb.AppendLine($@"telmevik software");
								textPlain = tpb.ToString();

								string textHtml = string.Empty;
								StringBuilder thb = new StringBuilder();
								thb.AppendLine($@"wir möchten Sie hiermit informieren, dass unicorn 2 innerhalb der letzten 6 Stunden für den nachfolgenden Marktplatzshop keine Verbindung zum Marktplatz herstellen konnte:<br><br>");
								thb.AppendLine($@"Marktplatz: {shop.Marketplace}, Shop: {shop.Name}<br><br>");
								thb.AppendLine($@"Um den betroffenen Marktplatzshop weiterhin mit unicorn 2 abgleichen zu können, öffnen Sie die unicorn 2 Konfigurationsoberfläche, wählen den betroffenen Marktplatzshop links im Menü aus, klicken oben auf ""Marktplatz Zugang"" und geben die korrekten Marktplatz Zugangsdaten ein.<br><br>");
								thb.AppendLine($@"Hinweis: Bitte prüfen Sie auch Ihre Internetverbindung, bzw. Firewalleinstellungen im Router, Windows, etc.<br>");
								thb.AppendLine($@"Evtl. benötigte Freigaben für die Firewall finden Sie unter <a href=""http://help.vendor.example/firewall"">help.vendor.example/firewall</a>");
								textHtml = thb.ToString();

								// Recipients are resolved with the same rules as in the Wawi
								// credential check: ";"-separated entries containing "@", else a
								// single "@" address, else the licence mail.
								List<string> mailtos = new List<string>();

								if (null != appSettings)
								{
									if (appSettings.MailWarningMail.Contains(";"))
									{
										foreach (string rec in appSettings.MailWarningMail.Split(';'))
										{
											if (rec.Contains("@"))
												mailtos.Add(rec.Replace(";", string.Empty).Trim());
										}
									}
									else if (TextUtils.HasContent(appSettings.MailWarningMail.Trim()) && appSettings.MailWarningMail.Contains("@"))
									{
										mailtos.Add(appSettings.MailWarningMail);
									}
									else
									{
										mailtos.Add(LicenceMail);
									}
								}
								else
								{
									mailtos.Add(LicenceMail);
								}

								// Skips sending when no part of a ";"-separated setting contained
								// "@".
								if (mailtos.Count > 0)
								{
									Mailer mailer = new Mailer
									{
										from = "noreply@vendor.example",
										to = mailtos,
										subject = $"unicorn 2 - Zugangsdaten falsch für Marktplatz: {shop.Marketplace}, Shop: {shop.Name}",
										textPlain = textPlain,
										server = "mailout.vendor.example",
										port = 587,
										login = "SMTP_LOGIN_PLACEHOLDER",
										pass = "SMTP_PASSWORD_PLACEHOLDER"
									};

									mailer.GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin,", textHtml);

									mailer.Send();
								}
							}
						}

						// Saved on every pass. An exception skips the save and is only logged.
						SettingsConnector.SaveSettings(unicorn, "CoreService.CheckMarketCredentials()", shop, shopSettings);
					}
					catch (Exception e)
					{
						Log.Warning(e);
					}
				});
			}
		}

		/// <summary>
		/// Updatet von ausstehenden Wawi Updates verpasste unhandled Updates nachträglich
		/// </summary>
		private void CheckWawiVersion()
		{
			if (LicenceActive)
			{
				ForEachShop("CheckWawiVersion", delegate (DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
				{
					try
					{
						// Each shop's pass waits a random 1 to 119 seconds, because Next's upper
						// bound is exclusive.
						System.Threading.Thread.Sleep(new Random().Next(1, 120) * 1000);

						Version minUniVersion = null;
						Version maxUniVersion = null;

						VUnhandledWawiVersionUpdate unhandledWawiUpdate = null;

						// The threshold after which a version mismatch deactivates the shop. The
						// downgrade check uses the same value 8 as a literal.
						int failureCountTolerance = 8;

                        // First branch: the shop was switched off by this version check (inactive,
                        // active before the streak, counter at 8 or more). It is re-examined using
                        // only the current Wawi version, without needing an unhandled update
                        // record.
                        if (!shopSettings.ShopAktiv && shopSettings.APIVersionFailureShopWasActiveBefore && shopSettings.APIWawiVersionFailureCount >= failureCountTolerance)
						{
							ExceptionUtils.DoCatchedLogged(delegate ()
							{
								Version wawiVersion = null;

								// The version is read inside the Wawi connection. If nothing is
								// read, min and max stay null and the compatibility test below
								// fails.
								DatabaseConnector.DoWithWawi(unicorn, shop, delegate (DatabaseConnector wawi)
								{
									wawiVersion = Wawi.JTL.Table.TVersion.GetVersion(wawi, shop);
								});

								if (wawiVersion != null)
								{
									Dictionary<string, Version> _version = VersionUtils.GetUnicornVersion(wawiVersion);

									if (_version != null)
									{
										// A missing key leaves that bound null, which also fails
										// the range test.
										if (_version.ContainsKey("minVersion")) minUniVersion = _version["minVersion"];
										if (_version.ContainsKey("maxVersion")) maxUniVersion = _version["maxVersion"];
									}
								}
							});

							// Inclusive range test. For example, with bounds 2.3 to 2.5, service
							// version 2.3 or 2.5 passes and 2.6 fails.
							if (null != minUniVersion && null != maxUniVersion && minUniVersion <= VersionUtils.Standardversion && VersionUtils.Standardversion <= maxUniVersion)
							{
								ExceptionUtils.DoCatchedLogged(delegate ()
								{
									// Marks the pending Wawi update record as handled before any
									// reactivation attempt.
									DatabaseConnector.DoWithWawi(unicorn, shop, VUnhandledWawiVersionUpdate.SetHandled);
								});

								if (shopSettings.APIWawiVersionFailureCount > 0)
								{
									if (shopSettings.APIVersionFailureShopWasActiveBefore)
									{
										// Reactivation also needs both credential checks to pass.
										// Otherwise the shop stays off and the counter keeps its
										// value.
										if (CheckMarketCredentials(shop, shopSettings) && CheckWawiCredentials(shopSettings))
										{
											shopSettings.ShopAktiv = true;
											shopSettings.APIWawiVersionFailureCount = 0;
										}
									}
								}

								// Reset only once the shop is active again. Otherwise the count
								// stays at or above 8, so the next pass tries again.
								if (shopSettings.ShopAktiv)
									shopSettings.APIWawiVersionFailureCount = 0;
							}
						}
						else
						{
							// Second branch: the normal pass for active shops, or inactive ones
							// not switched off by this check. It acts only when an unhandled Wawi
							// update record exists.
							ExceptionUtils.DoCatchedLogged(delegate ()
							{
								Version wawiVersion = null;

								DatabaseConnector.DoWithWawi(unicorn, shop, delegate (DatabaseConnector wawi)
								{
									wawiVersion = Wawi.JTL.Table.TVersion.GetVersion(wawi, shop);
									// Both values are read in one Wawi connection. If no unhandled
									// update exists, the bounds are not computed and nothing below
									// changes the counters.
									unhandledWawiUpdate = VUnhandledWawiVersionUpdate.GetUnhandled(wawi);
								});

								if (null != unhandledWawiUpdate && null != wawiVersion)
								{
									Dictionary<string, Version> _version = VersionUtils.GetUnicornVersion(wawiVersion);

									if (_version != null)
									{
										if (_version.ContainsKey("minVersion")) minUniVersion = _version["minVersion"];
										if (_version.ContainsKey("maxVersion")) maxUniVersion = _version["maxVersion"];
									}
								}
							});

							// All three values are needed; the mail text below dereferences the
							// update record.
							if (null != unhandledWawiUpdate && null != minUniVersion && null != maxUniVersion)
							{
								Log.Info("Find wawi update to version {0} (installed on {1}) for shop {2}", unhandledWawiUpdate.Version, unhandledWawiUpdate.InstallationDate.ToString("dd.MM.yyyy HH:mm:ss"), shop);
								Log.Info("Now check if unicorn 2 (version {0}) is ready for this wawi version", VersionUtils.Standardversion);

								// Same inclusive range test as in the first branch.
								if (minUniVersion <= VersionUtils.Standardversion && VersionUtils.Standardversion <= maxUniVersion)
								{
									Log.Info("Good news! unicorn 2 version: {0} is ready for wawi version: {1}", VersionUtils.Standardversion, unhandledWawiUpdate.Version);

									ExceptionUtils.DoCatchedLogged(delegate ()
									{
										DatabaseConnector.DoWithWawi(unicorn, shop, VUnhandledWawiVersionUpdate.SetHandled);
									});

									// Reactivation after a version streak requires that the shop
									// was active at its start and that both credential checks
									// pass.
									if (shopSettings.APIWawiVersionFailureCount > 0)
									{
										if (shopSettings.APIVersionFailureShopWasActiveBefore)
										{
											if (CheckMarketCredentials(shop, shopSettings) && CheckWawiCredentials(shopSettings))
											{
												shopSettings.ShopAktiv = true;
												shopSettings.APIWawiVersionFailureCount = 0;
											}
										}
									}

									// Reset after any compatible pass, even if reactivation was
									// refused.
									shopSettings.APIWawiVersionFailureCount = 0;
								}
								else if (shopSettings.ShopAktiv)
								{
									if (shopSettings.APIWawiVersionFailureCount == 0)
									{
										// Captured on the first mismatch only, in the flag shared
										// with the downgrade check.
										shopSettings.APIVersionFailureShopWasActiveBefore = shopSettings.ShopAktiv;
									}

									shopSettings.APIWawiVersionFailureCount++;

									// On the second consecutive mismatch, the local Updater.exe is
									// started, but only when the service is older than the
									// minimum. For example, with service 2.1 and bounds 2.3 to 2.5
									// it runs; with service 2.6 above the maximum it does not.
									if(shopSettings.APIWawiVersionFailureCount == 2 && shopSettings.APIVersionFailureShopWasActiveBefore && VersionUtils.Standardversion < minUniVersion)
									{
										UnicornEnvironment.RunLocalTemp(true, "Updater.exe");
									}

									// On the eighth mismatch the shop is deactivated
									// unconditionally, unlike the credential checks, which consult
									// AllowShopInactiveOnWrongCredentials.
									if (shopSettings.APIWawiVersionFailureCount == failureCountTolerance && shopSettings.APIVersionFailureShopWasActiveBefore)
									{
										shopSettings.ShopAktiv = false;

										ApplicationSettings.SetGuiNotification($"Shop {shop.Name}(Marktplatz: {shop.Marketplace}) wurde deaktivert,\r\nda die Wawi Version unpassend ist.");

										string textPlain = string.Empty;
										StringBuilder tpb = new StringBuilder();
										tpb.AppendLine($@"Sehr geehrter Anwender, sehr geehrte Anwenderin,");
										tpb.AppendLine($@"");
										tpb.AppendLine($@"wir möchten Sie hiermit informieren, dass unicorn 2 den nachfolgenden Shop deaktiviert hat,");
										tpb.AppendLine($@"da die Wawi Version zu alt, bzw. zu neu für unicorn 2 ist:");
										tpb.AppendLine($@"");
										tpb.AppendLine($@"Marktplatz: {shop.Marketplace}, Shop: {shop.Name}");
										tpb.AppendLine($@"");
										// Installation date and time are formatted separately for
										// the sentence. The required update version quoted below
										// is the maximum of the compatible range.
										tpb.AppendLine($@"Dies geschah aus Sicherheitsgründen in Folge Ihres Wawi Updates auf Version {unhandledWawiUpdate.Version} am {unhandledWawiUpdate.InstallationDate.ToString("dd.MM.yyyy")} um {unhandledWawiUpdate.InstallationDate.ToString("HH:mm:ss")} Uhr,");
										tpb.AppendLine($@"da die derzeit installierte unicorn 2 Version ({VersionUtils.Standardversion}) nicht für die Wawi Version ({unhandledWawiUpdate.Version}) freigegeben ist.");
										tpb.AppendLine($@"Um den betroffenen Marktplatzshop weiterhin mit unicorn 2 abgleichen zu können,");
										tpb.AppendLine($@"installieren Sie bitte nach folgender Anleitung das benötigte unicorn 2 Update auf Version {maxUniVersion}:");
										tpb.AppendLine($@"http://help.vendor.example/manuellupdaten");
										tpb.AppendLine($@"Da das automatische unicorn 2 Update innerhalb Ihrer unicorn 2 Einstellungen entweder deaktiviert wurde,");
										tpb.AppendLine($@"oder aber aus Last- oder Fehlergründen innerhalb der letzten 2 Stunden nicht erfolgen konnte, ist das");
										tpb.AppendLine($@"manuelle Updaten nach oben verlinkter Anleitung durch Sie oder Ihren ServicePartner erforderlich.");
										tpb.AppendLine($@"");
										tpb.AppendLine($@"Hinweis: Wenn die Wawi Datenbank gehostet sein sollte, prüfen Sie bitte auch Ihre Internetverbindung,");
										tpb.AppendLine($@"bzw. fragen Sie bei Ihrem Hoster nach ob es innerhalb der letzten 6 Stunden bekannte Probleme");
										tpb.AppendLine($@"gegeben hat und leiten Sie ihm ggf. diese E-Mail weiter.");
										tpb.AppendLine($@"");
										tpb.AppendLine($@"Mit freundlichen Grüßen");
										tpb.AppendLine($@"und den besten Wünschen,");
										tpb.AppendLine($@"");
										tpb.AppendLine($@"telmevik software");
										textPlain = tpb.ToString();

										string textHtml = string.Empty;
										StringBuilder thb = new StringBuilder();
										thb.AppendLine($@"wir möchten Sie hiermit informieren, dass unicorn 2 den nachfolgenden Shop deaktiviert hat, da die Wawi Version zu alt, bzw. zu neu für unicorn 2 ist:<br><br>");
										thb.AppendLine($@"Marktplatz: {shop.Marketplace}, Shop: {shop.Name}<br><br>");
										thb.AppendLine($@"Dies geschah aus Sicherheitsgründen in Folge Ihres Wawi Updates auf Version {unhandledWawiUpdate.Version} am {unhandledWawiUpdate.InstallationDate.ToString("dd.MM.yyyy")} um {unhandledWawiUpdate.InstallationDate.ToString("HH:mm:ss")} Uhr, da die derzeit installierte unicorn 2 Version ({VersionUtils.Standardversion}) nicht für die Wawi Version ({unhandledWawiUpdate.Version}) freigegeben ist.<br><br>");
										thb.AppendLine($@"Um den betroffenen Marktplatzshop weiterhin mit unicorn 2 abgleichen zu können, installieren Sie bitte nach folgender Anleitung das benötigte unicorn 2 Update auf Version {maxUniVersion}:<br><br>");
										thb.AppendLine($@"<a href=""http://help.vendor.example/manuellupdaten"">help.vendor.example/manuellupdaten</a><br><br>");
										thb.AppendLine($@"Da das automatische unicorn 2 Update innerhalb Ihrer unicorn 2 Einstellungen entweder deaktiviert wurde, oder aber aus Last- oder Fehlergründen innerhalb der letzten 2 Stunden nicht erfolgen konnte, ist das manuelle Updaten nach oben verlinkter Anleitung durch Sie oder Ihren ServicePartner erforderlich.<br><br>");
										thb.AppendLine($@"Hinweis: Wenn die Wawi Datenbank gehostet sein sollte, prüfen Sie bitte auch Ihre Internetverbindung, bzw. fragen Sie bei Ihrem Hoster nach ob es innerhalb der letzten 6 Stunden bekannte Probleme gegeben hat und leiten Sie ihm ggf. diese E-Mail weiter.");
										textHtml = thb.ToString();

										// Recipients are resolved with the same rules as in the
										// credential checks.
										List<string> mailtos = new List<string>();

										if (null != appSettings)
										{
											if (appSettings.MailWarningMail.Contains(";"))
											{
												foreach (string rec in appSettings.MailWarningMail.Split(';'))
												{
													if (rec.Contains("@"))
														mailtos.Add(rec.Replace(";", string.Empty).Trim());
												}
											}
											else if (TextUtils.HasContent(appSettings.MailWarningMail.Trim()) && appSettings.MailWarningMail.Contains("@"))
											{
												mailtos.Add(appSettings.MailWarningMail);
											}
											else
											{
												mailtos.Add(LicenceMail);
											}
										}
										else
										{
											mailtos.Add(LicenceMail);
										}

										// An empty list, from a ";"-separated setting without any
										// "@" entry, suppresses the mail.
										if (mailtos.Count > 0)
										{
											Mailer mailer = new Mailer
											{
												from = "noreply@vendor.example",
												to = mailtos,
												subject = $"unicorn 2 - Wawi Version unpassend (zu alt / zu neu): {shop.Marketplace}, Shop: {shop.Name}",
												textPlain = textPlain,
												server = "mailout.vendor.example",
												port = 587,
												login = "SMTP_LOGIN_PLACEHOLDER",
												pass = "SMTP_PASSWORD_PLACEHOLDER"
											};

											mailer.GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin,", textHtml);

											mailer.Send();
										}
									}
								}
							}
						}

						// Saved on every pass under the label "CoreService.UnhandledWawiUpdate()".
						// An exception skips the save.
						SettingsConnector.SaveSettings(unicorn, "CoreService.UnhandledWawiUpdate()", shop, shopSettings);
					}
					catch (Exception e)
					{
						Log.Warning(e);
					}
				});
			}
		}

		/// <summary>
		/// Prüft ob ein downgrade von Wawi auf eine Version innerhalb der Kompatibilitätsspanne durchgeführt wurde. Falls ja, wird Shop wieder aktiviert
		/// </summary>
		private void CheckWawiDowngrade()
		{
			if (LicenceActive)
			{
				// Re-enables shops whose Wawi version now fits again, for example after a
				// downgrade, without needing an unhandled update record.
				ForEachShop("CheckWawiVersion", delegate (DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
				{
					try
					{
						// Each shop's pass waits a random 60 to 179 seconds.
						System.Threading.Thread.Sleep(new Random().Next(60, 180) * 1000);

						Version minUniVersion = null;
						Version maxUniVersion = null;

						// Reads only the Wawi version. A failed read leaves both bounds null, so
						// nothing changes and the unchanged settings are still saved.
						ExceptionUtils.DoCatchedLogged(delegate ()
						{
							Version wawiVersion = null;

							DatabaseConnector.DoWithWawi(unicorn, shop, delegate (DatabaseConnector wawi)
							{
								wawiVersion = Wawi.JTL.Table.TVersion.GetVersion(wawi, shop);
							});

							if (null != wawiVersion)
							{
								Dictionary<string, Version> _version = VersionUtils.GetUnicornVersion(wawiVersion);

								if (_version != null)
								{
									if (_version.ContainsKey("minVersion")) minUniVersion = _version["minVersion"];
									if (_version.ContainsKey("maxVersion")) maxUniVersion = _version["maxVersion"];
								}
							}
						});

						if (null != minUniVersion && null != maxUniVersion)
						{
							// Inclusive compatibility test, as in the version check. An
							// incompatible version leaves the counter untouched.
							if (minUniVersion <= VersionUtils.Standardversion && VersionUtils.Standardversion <= maxUniVersion)
							{
								Log.Info("wawi version is determined by the assembly, unicorn 2 version {0} is capable for wawi versions from {1} to {2}", VersionUtils.Standardversion, minUniVersion, maxUniVersion);

								// A shop switched off by the version check (at or past the
								// threshold of 8) is restored only when both credential checks
								// pass.
								if (!shopSettings.ShopAktiv && shopSettings.APIVersionFailureShopWasActiveBefore && shopSettings.APIWawiVersionFailureCount >= 8)
								{
									if (CheckMarketCredentials(shop, shopSettings) && CheckWawiCredentials(shopSettings))
									{
										shopSettings.ShopAktiv = true;
										shopSettings.APIWawiVersionFailureCount = 0;
									}
								}
								else
								{
									// Any other compatible state clears the mismatch streak,
									// including an inactive shop whose counter is still below 8.
									shopSettings.APIWawiVersionFailureCount = 0;
								}
							}
						}

						// Saved on every pass. An exception skips the save and is logged as a
						// warning.
						SettingsConnector.SaveSettings(unicorn, "CoreService.CheckWawiDowngrade()", shop, shopSettings);
					}
					catch (Exception e)
					{
						Log.Warning(e);
					}
				});
			}
		}
	}
}
