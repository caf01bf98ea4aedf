/*
 * Keeps each configured shop working against its Wawi database, with per-shop state held in
 * ShopSettings and written back through SettingsConnector.SaveSettings. CheckWawiVersions runs per
 * shop through ForEachShop and counts consecutive failed version checks. On the second failure it
 * may start the local updater, and on the sixth it deactivates the shop and mails a notice; a
 * later success can reactivate the shop. InactiveSchedule re-flags articles and variants for
 * licensed, article-syncing shops. UnwantedShopsActions drops legacy Wawi triggers and views and
 * deletes orphaned Wawi shop rows under the shared locker. RestoreWawiShop finds or creates the
 * Wawi shop row for a shop, aligns three settings ids to it, then calls SyncWawiShop to copy
 * groups and languages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Scheduler;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;
using Draderel.Common.Logging;
using Draderel.Wawi.JTL.Views;
using TShop = Draderel.Wawi.JTL.NewTable.TShop;

namespace Draderel.Core.Service
{
    public partial class CoreService : ServiceExpander
    {
        /// <summary>
        /// The failure streak is held only in shopSettings (WawiVersionFailureCount and
        /// VersionFailureShopWasActiveBefore) and saved at the end of each pass, so the count rises
        /// by one per failed call. Example: a shop failing on six calls in a row gets the updater
        /// attempt on call 2, and is deactivated and mailed on call 6. appSettings may be null, in
        /// which case the notice goes to LicenceMail.
        /// </summary>
        private void CheckWawiVersions(ApplicationSettings appSettings)
        {
            this.ForEachShop("CheckWawiVersions", delegate (DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
            {
                try
                {
                    // On success a shop is re-enabled only if it had failures, was active when the
                    // streak began, and both market and Wawi credentials still pass. The counter
                    // is reset to zero on every success, including for shops that never failed.
                    if (CheckWawiVersion(unicorn, shopSettings))
                    {
                        if (shopSettings.WawiVersionFailureCount > 0)
                        {
                            if (shopSettings.VersionFailureShopWasActiveBefore)
                            {
                                if (CheckMarketCredentials(shop, shopSettings) && CheckWawiCredentials(shopSettings))
                                {
                                    shopSettings.ShopAktiv = true;
                                }
                            }
                        }

                        shopSettings.WawiVersionFailureCount = 0;
                    }
                    else
                    {
                        // Failures are counted only while the shop is active. Once the sixth
                        // failure sets ShopAktiv to false, later failures leave the counter at 6,
                        // so the deactivation and mail block does not run again. A later success
                        // then finds count 6 and can reactivate the shop.
                        if (shopSettings.ShopAktiv)
                        {
                            // The flag is captured only on the first failure of a streak. This
                            // branch is reached only with ShopAktiv true, so the stored value is
                            // true.
                            if (shopSettings.WawiVersionFailureCount == 0)
                            {
                                shopSettings.VersionFailureShopWasActiveBefore = shopSettings.ShopAktiv;
                            }

                            shopSettings.WawiVersionFailureCount += 1;

                            // On the second consecutive failure, reads the Wawi version and any
                            // unhandled Wawi update record, then looks up the permitted min/max
                            // service version for that Wawi version. The local updater starts only
                            // if an unhandled update exists and the running Standardversion is
                            // below the minimum.
                            if (shopSettings.WawiVersionFailureCount == 2
                                && shopSettings.VersionFailureShopWasActiveBefore)
                            {
                                // Random.Next's upper bound is exclusive, so the wait is 1 to 119
                                // whole seconds and blocks this ForEachShop callback for that
                                // time.
                                Thread.Sleep(new Random().Next(1, 120) * 1000); // Um sicher zu stellen, dass unicorn 2 nicht alle Server auf einmal gleichzeitig aktualisiert (Last)

                                Version minUniVersion = null;
                                Version maxUniVersion = null;
                                VUnhandledWawiVersionUpdate unhandledWawiUpdate = null;

                                // Any exception inside, whether from the Wawi connection or the
                                // version lookup, is logged at Info and leaves the three locals
                                // null. The updater check below then does not fire.
                                ExceptionUtils.DoCatchedLogged(delegate ()
                                {
                                    Version wawiVersion = null;
                                    DatabaseConnector.DoWithWawi(unicorn, shop, delegate (DatabaseConnector wawi)
                                    {
                                        wawiVersion = TVersion.GetVersion(wawi, shop);

                                        unhandledWawiUpdate = VUnhandledWawiVersionUpdate.GetUnhandled(wawi);
                                    });

                                    if (wawiVersion != null)
                                    {
                                        // Only the keys "minVersion" and "maxVersion" are read
                                        // from the returned dictionary; a missing key leaves that
                                        // bound null.
                                        var unicornVersions = VersionUtils.GetUnicornVersion(wawiVersion);
                                        if (unicornVersions != null)
                                        {
                                            if (unicornVersions.ContainsKey("minVersion"))
                                            {
                                                minUniVersion = unicornVersions["minVersion"];
                                            }

                                            if (unicornVersions.ContainsKey("maxVersion"))
                                            {
                                                maxUniVersion = unicornVersions["maxVersion"];
                                            }
                                        }
                                    }
                                }, Log.LogLevel.Info);

                                // Example: with Standardversion 2.3, minVersion 2.5 and an
                                // unhandled update row, the updater starts. If no unhandled update
                                // was found, or no minimum came back, nothing starts.
                                if (unhandledWawiUpdate != null && minUniVersion != null && VersionUtils.Standardversion < minUniVersion)
                                {
                                    UnicornEnvironment.RunLocalTemp(true, "Updater.exe");
                                }
                            }

                            // On the sixth consecutive failure the same lookup runs again. Here
                            // its results only fill in the notice text; the shop is deactivated
                            // whether or not the lookup succeeded.
                            if (shopSettings.WawiVersionFailureCount == 6
                                && shopSettings.VersionFailureShopWasActiveBefore)
                            {
                                Thread.Sleep(new Random().Next(1, 120) * 1000); // Um sicher zu stellen, dass unicorn 2 nicht alle Server auf einmal gleichzeitig aktualisiert (Last)

                                Version minUniVersion = null;
                                Version maxUniVersion = null;
                                VUnhandledWawiVersionUpdate unhandledWawiUpdate = null;
                                ExceptionUtils.DoCatchedLogged(delegate()
                                {
                                    Version wawiVersion = null;
                                    DatabaseConnector.DoWithWawi(unicorn, shop, delegate(DatabaseConnector wawi)
                                    {
                                        wawiVersion = TVersion.GetVersion(wawi, shop);
                                        
                                        unhandledWawiUpdate = VUnhandledWawiVersionUpdate.GetUnhandled(wawi);
                                    });

                                    if (wawiVersion != null)
                                    {
                                        var unicornVersions = VersionUtils.GetUnicornVersion(wawiVersion);
                                        if (unicornVersions != null)
                                        {
                                            if (unicornVersions.ContainsKey("minVersion"))
                                            {
                                                minUniVersion = unicornVersions["minVersion"];
                                            }

                                            if (unicornVersions.ContainsKey("maxVersion"))
                                            {
                                                maxUniVersion = unicornVersions["maxVersion"];
                                            }
                                        }
                                    }
                                }, Log.LogLevel.Info);

                                // Deactivation is set in memory here and stored only by the
                                // SaveSettings call at the end of this lambda.
                                shopSettings.ShopAktiv = false;

                                ApplicationSettings.SetGuiNotification(string.Format("Shop {0}(Marktplatz: {1}) wurde deaktivert,\r\nda die Wawi Version unpassend ist.", shop.Name, shop.Marketplace));

                                // Two texts are built: a plain-text version with one sentence per
                                // line, and an HTML body with <br> breaks that
                                // GenerateHtmlFromTemplate later places under the salutation. Both
                                // name the update version and installation time only when
                                // unhandledWawiUpdate was found. Both name a target version only
                                // when maxVersion was found.
                                string htmlTemplateText = string.Empty;
                                StringBuilder sbHtmlTemplateText = new StringBuilder();
                                sbHtmlTemplateText.AppendLine(string.Format("Sehr geehrter Anwender, sehr geehrte Anwenderin,"));
                                sbHtmlTemplateText.AppendLine(string.Format(""));
                                sbHtmlTemplateText.AppendLine(string.Format("wir möchten Sie hiermit informieren, dass unicorn 2 den nachfolgenden Shop deaktiviert hat,"));
                                sbHtmlTemplateText.AppendLine(string.Format("da die Wawi Version zu alt, bzw. zu neu für unicorn 2 ist:"));
                                sbHtmlTemplateText.AppendLine(string.Format(""));
                                sbHtmlTemplateText.AppendLine(string.Format("Marktplatz: {0}, Shop: {1}", shop.Marketplace, shop.Name));
                                sbHtmlTemplateText.AppendLine(string.Format(""));

                                if (unhandledWawiUpdate != null)
                                {
                                    // Date and time are formatted separately, as
                                    // day.month.four-digit-year and 24-hour hours:minutes:seconds.
                                    sbHtmlTemplateText.AppendLine(string.Format("Dies geschah aus Sicherheitsgründen in Folge Ihres Wawi Updates auf Version {0} am {1} um {2} Uhr,", unhandledWawiUpdate.Version, unhandledWawiUpdate.InstallationDate.ToString("dd.MM.yyyy"), unhandledWawiUpdate.InstallationDate.ToString("HH:mm:ss")));
                                }

                                if (unhandledWawiUpdate != null)
                                {
                                    sbHtmlTemplateText.AppendLine(string.Format("da die derzeit installierte unicorn 2 Version ({0}) nicht für die Wawi Version ({1}) freigegeben ist.", VersionUtils.Standardversion, unhandledWawiUpdate.Version));
                                }

                                sbHtmlTemplateText.AppendLine(string.Format("Um den betroffenen Marktplatzshop weiterhin mit unicorn 2 abgleichen zu können,"));
                                // The two checks are exact opposites, so exactly one of the
                                // update-instruction lines is appended.
                                if (maxUniVersion != null)
                                {
                                    sbHtmlTemplateText.AppendLine(string.Format("installieren Sie bitte nach folgender Anleitung das benötigte unicorn 2 Update auf Version {0}:", maxUniVersion));
                                }
                                if (maxUniVersion == null)
                                {
                                    sbHtmlTemplateText.AppendLine(string.Format("installieren Sie bitte nach folgender Anleitung das benötigte unicorn 2 Update:"));
                                }
                                sbHtmlTemplateText.AppendLine(string.Format("http://vendor.example/manuellupdaten"));
                                sbHtmlTemplateText.AppendLine(string.Format("Da das automatische unicorn 2 Update innerhalb Ihrer unicorn 2 Einstellungen entweder deaktiviert wurde,"));
                                sbHtmlTemplateText.AppendLine(string.Format("oder aber aus Last- oder Fehlergründen innerhalb der letzten 3 Stunden nicht erfolgen konnte, ist das"));
                                sbHtmlTemplateText.AppendLine(string.Format("manuelle Updaten nach oben verlinkter Anleitung durch Sie oder Ihren ServicePartner erforderlich."));
                                sbHtmlTemplateText.AppendLine(string.Format(""));
                                sbHtmlTemplateText.AppendLine(string.Format("Hinweis: Wenn die Wawi Datenbank gehostet sein sollte, prüfen Sie bitte auch Ihre Internetverbindung,"));
                                sbHtmlTemplateText.AppendLine(string.Format("bzw. fragen Sie bei Ihrem Hoster nach ob es innerhalb der letzten 6 Stunden bekannte Probleme"));
                                sbHtmlTemplateText.AppendLine(string.Format("gegeben hat und leiten Sie ihm ggf. diese E-Mail weiter."));
                                sbHtmlTemplateText.AppendLine(string.Format(""));
                                sbHtmlTemplateText.AppendLine(string.Format("Mit freundlichen Grüßen"));
                                sbHtmlTemplateText.AppendLine(string.Format("und den besten Wünschen,"));
                                sbHtmlTemplateText.AppendLine(string.Format(""));
                                sbHtmlTemplateText.AppendLine(string.Format("telmevik software"));

                                htmlTemplateText = sbHtmlTemplateText.ToString();

                                string mailBody = string.Empty;
                                StringBuilder sbMailbody = new StringBuilder();
                                // Same content as the plain text, but it omits the salutation and
                                // closing lines, since GenerateHtmlFromTemplate receives the
                                // salutation as its own argument.
                                sbMailbody.AppendLine(string.Format("wir möchten Sie hiermit informieren, dass unicorn 2 den nachfolgenden Shop deaktiviert hat, da die Wawi Version zu alt, bzw. zu neu für unicorn 2 ist:<br><br>"));
                                sbMailbody.AppendLine(string.Format("Marktplatz: {0}, Shop: {1}<br><br>", shop.Marketplace, shop.Name));
                                if (unhandledWawiUpdate != null)
                                {
                                    sbMailbody.AppendLine(string.Format("Dies geschah aus Sicherheitsgründen in Folge Ihres Wawi Updates auf Version {0} am {1} um {2} Uhr, da die derzeit installierte unicorn 2 Version ({3}) nicht für die Wawi Version ({4}) freigegeben ist.<br><br>", unhandledWawiUpdate.Version, unhandledWawiUpdate.InstallationDate.ToString("dd.MM.yyyy"), unhandledWawiUpdate.InstallationDate.ToString("HH:mm:ss"), VersionUtils.Standardversion, unhandledWawiUpdate.Version));
                                }
                                if (maxUniVersion != null)
                                {
                                    sbMailbody.AppendLine(string.Format("Um den betroffenen Marktplatzshop weiterhin mit unicorn 2 abgleichen zu können, installieren Sie bitte nach folgender Anleitung das benötigte unicorn 2 Update auf Version {0}:<br><br>", maxUniVersion));
                                }
                                if (maxUniVersion == null)
                                {
                                    sbMailbody.AppendLine(string.Format("Um den betroffenen Marktplatzshop weiterhin mit unicorn 2 abgleichen zu können, installieren Sie bitte nach folgender Anleitung das benötigte unicorn 2 Update:<br><br>"));
                                }
                                sbMailbody.AppendLine(string.Format("<a href=\"http://vendor.example/manuellupdaten\">vendor.example/manuellupdaten</a><br><br>"));
                                sbMailbody.AppendLine(string.Format("Da das automatische unicorn 2 Update innerhalb Ihrer unicorn 2 Einstellungen entweder deaktiviert wurde, oder aber aus Last- oder Fehlergründen innerhalb der letzten 3 Stunden nicht erfolgen konnte, ist das manuelle Updaten nach oben verlinkter Anleitung durch Sie oder Ihren ServicePartner erforderlich.<br><br>"));
                                sbMailbody.AppendLine(string.Format("Hinweis: Wenn die Wawi Datenbank gehostet sein sollte, prüfen Sie bitte auch Ihre Internetverbindung, bzw. fragen Sie bei Ihrem Hoster nach ob es innerhalb der letzten 6 Stunden bekannte Probleme gegeben hat und leiten Sie ihm ggf. diese E-Mail weiter."));
                                mailBody = sbMailbody.ToString();

                                // If MailWarningMail contains ';', it is split and each part
                                // containing '@' is trimmed and kept. For example, two addresses
                                // joined by ';' with a trailing ';' give two entries, and the
                                // empty last part is dropped. A value without ';' is used
                                // untrimmed if it has content and an '@'. Otherwise, as with null
                                // appSettings, LicenceMail is the single recipient.
                                List<string> mailAdressList = new List<string>();
                                if (appSettings != null)
                                {
                                    if (appSettings.MailWarningMail.Contains(";"))
                                    {
                                        foreach (var mail in appSettings.MailWarningMail.Split(';'))
                                        {
                                            if (mail.Contains("@"))
                                            {
                                                mailAdressList.Add(mail.Replace(";", string.Empty).Trim());
                                            }
                                        }
                                    }
                                    else if (TextUtils.HasContent(appSettings.MailWarningMail.Trim(), false) && appSettings.MailWarningMail.Contains("@"))
                                    {
                                        mailAdressList.Add(appSettings.MailWarningMail);
                                    }
                                    else
                                    {
                                        mailAdressList.Add(this.LicenceMail);
                                    }
                                }
                                else
                                {
                                    mailAdressList.Add(this.LicenceMail);
                                }

                                // The list can be empty only when a ';'-separated setting has no
                                // part with '@'. Then no mail is sent, but the shop stays
                                // deactivated.
                                if (mailAdressList.Count > 0)
                                {
                                    // SMTP login and password come from the application config
                                    // keys SmtpLogin and SmtpPassword. The plain-text version goes
                                    // into textPlain, and the HTML body is produced by the call
                                    // below.
                                    var mail_customer = new Mailer()
                                    {
                                        from = "noreply@vendor.example",
                                        to = mailAdressList,
                                        subject = string.Format("unicorn 2 - Wawi Version unpassend (zu alt / zu neu): {0}, Shop: {1}", shop.Marketplace, shop.Name),
                                        textPlain = htmlTemplateText,
                                        server = "mailout.vendor.example",
                                        port = 587,
                                        login = System.Configuration.ConfigurationManager.AppSettings["SmtpLogin"],
                                        pass = System.Configuration.ConfigurationManager.AppSettings["SmtpPassword"]
                                    };

                                    mail_customer.GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin,", mailBody);

                                    mail_customer.Send();
                                }
                            }
                        }
                    }

                    // Settings are saved after every pass, whether the check succeeded or failed.
                    // If anything above throws, for instance the mail send, the catch logs a
                    // warning and this save is skipped for that pass. The next pass then starts
                    // from the previously saved counter and active flag.
                    SettingsConnector.SaveSettings(unicorn, "CoreService.CheckWawiVersions()", shop, shopSettings, true);
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            });
        }

        private void InactiveSchedule() // Artikel / Varianten, die den SyncFlag true aber SyncErrorText (was sie inaktiv gesetzt hat) gesetzt haben, nochmal auf SyncFlag setzen
        {
            // Nothing is rescheduled without an active licence, and per shop only when SyncArtikel
            // is set.
            if (!LicenceActive)
                return;

            this.ForEachShop("InactiveSchedule", delegate(DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
            {
                if (shopSettings.SyncArtikel)
                {
                    try
                    {
                        // Articles and variants are rescheduled in separate try blocks, so a
                        // failure on articles still lets variants run, and each failure is logged
                        // as a warning.
                        UArtikel.ReScheduleFalseInactive(unicorn, shop, ActionValue.Mod, "CoreService.InactiveSchedule");
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }

                    try
                    {
                        UVariant.ReScheduleFalseInactive(unicorn, shop, ActionValue.Mod, "CoreService.InactiveSchedule");
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                }
            }, true);
        }

        private static void SaveApplicationSettings(DatabaseConnector unicorn, ApplicationSettings settings)
        {
            ApplicationSettings.Save(unicorn, settings);
        }
        
        /// <summary>
        /// Entfernt die alten unicorn 2 Trigger und Views aus der Wawi und löscht verwaiste unicorn 2 Wawishops
        /// </summary>
        private void UnwantedShopsActions(DatabaseConnector unicorn, List<UShop> shops, DatabaseConnector wawi)
        {
            // Each cleanup statement is wrapped on its own, so an error on one object does not
            // stop the others. The IF EXISTS check against sysobjects turns each drop into a no-op
            // when the object is already gone, which lets this run repeatedly.
            ExceptionUtils.DoCatched(delegate () { wawi.Execute("IF EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_trArtikel') EXEC('DROP TRIGGER draderel_trArtikel')"); }, false, Log.LogLevel.Info);
            ExceptionUtils.DoCatched(delegate () { wawi.Execute("IF EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_trBestand') EXEC('DROP TRIGGER draderel_trBestand')"); }, false, Log.LogLevel.Info);
            ExceptionUtils.DoCatched(delegate () { wawi.Execute("IF EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_trPreis') EXEC('DROP TRIGGER draderel_trPreis')"); }, false, Log.LogLevel.Info);
            ExceptionUtils.DoCatched(delegate () { wawi.Execute("IF EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_trArtikelSonderpreis') EXEC('DROP TRIGGER draderel_trArtikelSonderpreis')"); }, false, Log.LogLevel.Info);
            ExceptionUtils.DoCatched(delegate () { wawi.Execute("IF EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_trSonderpreis') EXEC('DROP TRIGGER draderel_trSonderpreis')"); }, false, Log.LogLevel.Info);
            ExceptionUtils.DoCatched(delegate () { wawi.Execute("IF EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_trKategorie') EXEC('DROP TRIGGER draderel_trKategorie')"); }, false, Log.LogLevel.Info);
            ExceptionUtils.DoCatched(delegate () { wawi.Execute("IF EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_trKundengruppe') EXEC('DROP TRIGGER draderel_trKundengruppe')"); }, false, Log.LogLevel.Info);
            ExceptionUtils.DoCatched(delegate () { wawi.Execute("IF EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_vKategorie') EXEC('DROP VIEW draderel_vKategorie')"); }, false, Log.LogLevel.Info);
            ExceptionUtils.DoCatched(delegate () { wawi.Execute("IF EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_vArtikel') EXEC('DROP VIEW draderel_vArtikel')"); }, false, Log.LogLevel.Info);
            ExceptionUtils.DoCatched(delegate () { wawi.Execute("IF EXISTS (SELECT * FROM sysobjects WITH (NOLOCK) WHERE name = 'draderel_vArtikelQuick') EXEC('DROP VIEW draderel_vArtikelQuick')"); }, false, Log.LogLevel.Info);
            // Neither clearing statement is guarded by an existence check; if the table is
            // missing, the error is caught and logged at Info. Only change-cache rows of type
            // 'Artikel' are removed.
            ExceptionUtils.DoCatched(delegate () { wawi.Execute("TRUNCATE TABLE draderel_tExistingArtikel"); }, false, Log.LogLevel.Info);
            ExceptionUtils.DoCatched(delegate () { wawi.Execute("DELETE FROM draderel_tChangeCache WHERE cType = 'Artikel'"); }, false, Log.LogLevel.Info);

            // A Wawi shop row is protected if any non-logistician shop has no settings, has a
            // ShopInsteadOfTrigger of zero or less, or points at this row. Example: shops linked
            // to 5 and 7 with Wawi rows 5, 7 and 9 leave only row 9 unprotected. A single shop
            // with no link set protects every row.
            List<TShop> unicornShops = TShop.FindAllUnicornShops(wawi);
            if (unicornShops != null)
            {
                foreach (TShop tShop in unicornShops)
                {
                    // The locker is taken once per Wawi row, covering both the settings loads and
                    // any deletion for that row.
                    lock (locker)
                    {
                        bool hasActiveShop = false;
                        foreach (UShop uShop in shops)
                        {
                            if (!uShop.IsLogistican)
                            {
                                ShopSettings settings = ShopSettings.Load(unicorn, uShop);
                                if (settings == null || settings.ShopInsteadOfTrigger <= 0 || settings.ShopInsteadOfTrigger == tShop.Id)
                                {
                                    hasActiveShop = true;
                                    break;
                                }
                            }
                        }

                        if (!hasActiveShop)
                        {
                            Log.ReleaseVerbose("TShop {0} has no active UShop", new object[] { tShop.Id });
                            // Only rows whose BenutzerWeb starts with
                            // draderelShopBenutzerWebPrefix, compared case-insensitively, are
                            // considered. The shop id is taken from the digits left after removing
                            // every occurrence of the prefix; for example, prefix plus "12" gives
                            // 12.
                            if (TextUtils.HasContent(tShop.BenutzerWeb, false) && tShop.BenutzerWeb.ToLower().StartsWith(TShop.draderelShopBenutzerWebPrefix.ToLower()))
                            {
                                // The row is deleted when no shop with that id exists, or when
                                // that shop's settings point at a different Wawi row. It is kept
                                // when the settings are null or the id parses to zero or less. Any
                                // exception from parsing, lookup or deletion is discarded, and the
                                // loop moves on to the next row.
                                try
                                {
                                    string shopIdText = tShop.BenutzerWeb.ToLower().Replace(TShop.draderelShopBenutzerWebPrefix.ToLower(), string.Empty);
                                    if (TextUtils.HasContent(shopIdText, false))
                                    {
                                        int uShopId = Convert.ToInt32(TextUtils.ExtractDigitsToInt(shopIdText));
                                        if (uShopId > 0)
                                        {
                                            Log.ReleaseVerbose("TShop {0} thinks of UShop {1}", new object[] { tShop.Id, uShopId });
                                            UShop linkedShop = unicorn.Select<UShop>().Where(UShop.Columns.Id, uShopId).ExecuteFirst();
                                            if (linkedShop == null)
                                            {
                                                Log.ReleaseVerbose("Couldnt find UShop {0}", new object[] { uShopId });
                                                tShop.DeleteShop(wawi);
                                            }
                                            else
                                            {
                                                ShopSettings linkedSettings = ShopSettings.Load(unicorn, linkedShop);
                                                if (linkedSettings != null && linkedSettings.ShopInsteadOfTrigger != tShop.Id)
                                                {
                                                    Log.ReleaseVerbose("Found UShop {0}, but he has TShop {1}", new object[] { uShopId, linkedSettings.ShopInsteadOfTrigger });
                                                    tShop.DeleteShop(wawi);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings a restored or newly linked Wawi shop up to date with the customer groups and
        /// languages that TShop.CreateShop gives a new shop; it needs only tShop.Id.
        /// </summary>
        private static void SyncWawiShop(DatabaseConnector wawi, TShop tShop)
        {
            // Groups and languages are applied independently, so a failure setting groups still
            // lets languages be set.
            ExceptionUtils.DoCatched(delegate () { TShopKundenGruppe.SetGroupsToShop(wawi, tShop); }, false, Log.LogLevel.Info);
            ExceptionUtils.DoCatched(delegate () { TShopSprache.SetSprachenToShop(wawi, tShop); }, false, Log.LogLevel.Info);
        }

        /// <summary>
        /// Resolves the Wawi row in three fallbacks: by the stored ShopInsteadOfTrigger id, then by
        /// scanning prefixed rows for this shop's id, then by creating a new row. Whichever
        /// succeeds sets ShopInsteadOfTrigger, ArticleDetailsFromShop and OrderAsShop to that row's
        /// id. If all three fail, the shop is deactivated.
        /// </summary>
        private void RestoreWawiShop(DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings, DatabaseConnector wawi)
        {
            TShop tShop = null;
            // A ShopInsteadOfTrigger of zero or less means no stored link, so the direct lookup is
            // skipped and tShop stays null.
            if (shopSettings.ShopInsteadOfTrigger > 0)
            {
                tShop = wawi.Select<TShop>().Where(TShop.Columns.kShop, shopSettings.ShopInsteadOfTrigger).ExecuteFirst();
            }

            Log.ReleaseVerbose("tShop for kShop {0} is {1}null", new object[] { shopSettings.ShopInsteadOfTrigger, tShop != null ? "NOT " : "" });

            if (tShop == null)
            {
                List<TShop> unicornShops = TShop.FindAllUnicornShops(wawi);
                if (unicornShops != null)
                {
                    // The loop does not break. If several rows carry this shop's id, the last
                    // match wins, and settings are saved once per match.
                    foreach (TShop unicornShop in unicornShops)
                    {
                        int unicornShopId = TShop.GetUnicornShopId(unicornShop);
                        if (unicornShopId > 0 && unicornShopId == shop.Id)
                        {
                            Log.ReleaseVerbose("Successfully restored tShop {0}", new object[] { unicornShop.Id });
                            shopSettings.ShopInsteadOfTrigger = unicornShop.Id;
                            shopSettings.ArticleDetailsFromShop = unicornShop.Id;
                            shopSettings.OrderAsShop = unicornShop.Id;
                            ExceptionUtils.DoCatchedLogged(delegate () { SettingsConnector.SaveSettings(unicorn, "Core", shop, shopSettings, true); }, Log.LogLevel.Info);
                            tShop = unicornShop;
                        }
                    }
                }
            }

            if (tShop == null)
            {
                // The marketplace's real name is stripped from the shop name to get a suffix.
                // Example: marketplace name M and shop name "M Nord" give suffix "Nord", so the
                // row is named with the fixed prefix followed by "M (Nord)". With no suffix, the
                // parentheses are omitted.
                string shopSuffix = shop.Name.Replace(Draderel.Common.Interface.Marketplace.RealName(shop.Marketplace), string.Empty).Trim();
                string tShopName = string.Format("unicorn 2: {0}{1}", Draderel.Common.Interface.Marketplace.RealName(shop.Marketplace), TextUtils.HasContent(shopSuffix, false) ? string.Format(" ({0})", shopSuffix) : string.Empty);
                Log.ReleaseVerbose("Try Create tShop with name {0}", new object[] { tShopName });
                WawiShop wawiShop = TShop.CreateShop(wawi, tShopName, shopSettings, shop, true);
                // A new row counts only with a positive WawiId. The TShop built here carries only
                // that Id, which is enough for SyncWawiShop.
                if (wawiShop != null && wawiShop.WawiId > 0)
                {
                    Log.ReleaseVerbose("Successfully created tShop {0}", new object[] { wawiShop.WawiId });
                    shopSettings.ShopInsteadOfTrigger = wawiShop.WawiId;
                    shopSettings.ArticleDetailsFromShop = wawiShop.WawiId;
                    shopSettings.OrderAsShop = wawiShop.WawiId;
                    ExceptionUtils.DoCatchedLogged(delegate () { SettingsConnector.SaveSettings(unicorn, "Core", shop, shopSettings, true); }, Log.LogLevel.Info);
                    tShop = new TShop();
                    tShop.Id = wawiShop.WawiId;
                }
                else
                {
                    // On failure ShopInsteadOfTrigger keeps its old value, and the shop is
                    // switched off and reported in the GUI. The deactivation is stored by the
                    // final save below.
                    Log.ReleaseVerbose("Shop {0} (Marktplatz: {1}) wurde deaktiviert,\r\n da der zugehörige Wawishop fehlt.\r\n\r\nBitte öffnen Sie die Shopeinstellungen in unicorn 2\r\nund prüfen Sie die Verbindung zum passenden Wawishop.", new object[] { shop.Name, shop.Marketplace });
                    shopSettings.ShopAktiv = false;
                    ExceptionUtils.DoCatched(delegate ()
                    {
                        ApplicationSettings.SetGuiNotification(string.Format("Shop {0} (Marktplatz: {1}) wurde deaktiviert,\r\n da der zugehörige Wawishop fehlt.\r\n\r\nBitte öffnen Sie die Shopeinstellungen in unicorn 2\r\nund prüfen Sie die Verbindung zum passenden Wawishop.", shop.Name, shop.Marketplace));
                    }, false, Log.LogLevel.Info);
                }
            }

            // Whenever a link exists, ArticleDetailsFromShop and OrderAsShop are forced to match
            // ShopInsteadOfTrigger. This also corrects a row found by the stored id whose other
            // two ids had drifted.
            if (shopSettings.ShopInsteadOfTrigger > 0 && shopSettings.ArticleDetailsFromShop != shopSettings.ShopInsteadOfTrigger)
            {
                ExceptionUtils.DoCatched(delegate () { shopSettings.ArticleDetailsFromShop = shopSettings.ShopInsteadOfTrigger; }, false, Log.LogLevel.Info);
            }

            if (shopSettings.ShopInsteadOfTrigger > 0 && shopSettings.OrderAsShop != shopSettings.ShopInsteadOfTrigger)
            {
                ExceptionUtils.DoCatched(delegate () { shopSettings.OrderAsShop = shopSettings.ShopInsteadOfTrigger; }, false, Log.LogLevel.Info);
            }

            // The final save stores the alignment or the deactivation, and any save error is
            // logged at Info rather than thrown.
            ExceptionUtils.DoCatchedLogged(delegate () { SettingsConnector.SaveSettings(unicorn, "Core", shop, shopSettings, true); }, Log.LogLevel.Info);

            // Groups and languages are synced only when a Wawi row was found or created with a
            // positive id.
            if (tShop != null && tShop.Id > 0)
            {
                ExceptionUtils.DoCatched(delegate () { SyncWawiShop(wawi, tShop); }, false, Log.LogLevel.Info);
            }
        }
    }
}
