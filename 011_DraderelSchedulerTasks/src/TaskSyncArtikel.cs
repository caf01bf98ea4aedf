/*
 * Runs one synchronisation pass for a single shop and one split of its items, reading scheduled
 * articles and variants from the Wawi database and passing each to the marketplace connector.
 * OnCreate builds the Wawi reader, marketplace connector and addons, and raises the
 * ArticleSyncActive counter in the application settings. OnDestroy releases them and lowers that
 * counter again, so the two calls belong together. DoWork maps the SyncType to one or two
 * ActionValues, and each Check runs an article scan and a variant scan whose callbacks handle and
 * count every item. Task status and job text are stored under shop, task type, sync type and split
 * id. If creating the Wawi reader fails and the version check rejects the Wawi, the shop is
 * switched off and a notice mail is sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Draderel.Addon;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Marketplace;
using Draderel.Utils;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.Table;
using Environment = System.Environment;

namespace Draderel.Scheduler.Tasks
{
    public partial class TaskSyncArtikel : TaskArtikel
    {
        /// <summary>
        /// Connection to the licence database: opened in OnCreate with a LicenceLogin and closed in
        /// OnDestroy, so it stays open for the whole pass.
        /// </summary>
        private readonly DatabaseConnector licence = new DatabaseConnector();

        /// <summary>
        /// Selects the ActionValue that DoWork scans for. It is also part of the key under which
        /// Save, SetJob and both deletes address the task row, so tasks with the same shop and
        /// split but different sync types keep separate rows.
        /// </summary>
        private readonly SyncType syncType;

        /// <summary>
        /// Reader for scheduled articles and variants in the Wawi database. It stays unassigned if
        /// JtlConnector.Create throws in OnCreate.
        /// </summary>
        private JtlConnector jtl;

        /// <summary>
        /// Created per shop in OnCreate. Its languages, features, picture limit and tax country
        /// shape every fetch, and it receives OnArtikelFinished, Flush and Finish during the pass.
        /// </summary>
        private MarketplaceConnector marketplace;

        /// <summary>
        /// Addons loaded for the connector's shop. Each one gets OnCreate and OnDestroy with the
        /// Wawi and unicorn connections, and a failing addon is logged without stopping the others.
        /// </summary>
        private List<AddonConnector> addons;

        private Template template;

        private static Dictionary<UShop, MarketplaceConnector> batchMarketplaceConnectors;

        /// <summary>
        /// Passes a split with modulo 1 and id 0 to the main constructor, so this task saves its
        /// status with split id 0.
        /// </summary>
        public TaskSyncArtikel(SyncType syncType, UShop shop, ShopSettings shopSettings, ApplicationSettings appSettings)
            : this(syncType, shop, shopSettings, appSettings, new ModuloSplit(1, 0))
        {
            Group = shop;
        }

        /// <summary>
        /// Stores the sync type and groups the task under its shop. The log line and the identifier
        /// are built inside ExceptionUtils.DoCatched, as are other log-only steps in this class.
        /// </summary>
        public TaskSyncArtikel(SyncType syncType, UShop shop, ShopSettings shopSettings, ApplicationSettings appSettings, ModuloSplit split)
            : base(shop, shopSettings, appSettings, split)
        {
            this.syncType = syncType;
            Group = shop;

            ExceptionUtils.DoCatched(() => Log.Verbose($"Created new instance of TaskSyncArtikel with syncType = {syncType}, moduloSplit = (mod: {split.Modulo} / id: {split.Id}) for shop {shop}"));
            // Builds the identifier from shop id, split and sync type. For example, shop id 3 with
            // syncType Price gives "TaskSyncArtikel.shop=3.split=<split text>.syncType=Price".
            ExceptionUtils.DoCatched(() => TaskIdentifierName = $"TaskSyncArtikel.shop={shop.Id}.split={split}.syncType={syncType}");
        }

        /// <summary>
        /// Keeps the executor in lastExecutor before writing, because SetJob later reuses it. The
        /// returned row id becomes this task's Id, and a failed write is only logged, so the task
        /// goes on.
        /// </summary>
        public override void Save(DatabaseConnector uni, string executor, string status)
        {
            try
            {
                lastExecutor = executor;
                Id = UTask.Save(uni, shop, GetType(), syncType.ToString(), split.Id, executor, status).Id;
            }
            catch (Exception e)
            {
                Log.Warning("Could not save task status {0} to database", status);
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Writes the current progress text to the task row with the same shop, type, sync type and
        /// split key that Save used. The scans call this before and after each item, and a failure
        /// here is only logged.
        /// </summary>
        public void SetJob(string job)
        {
            try
            {
                UTask.SetJob(unicorn, shop, GetType(), syncType.ToString(), split.Id, lastExecutor, job);
            }
            catch (Exception e)
            {
                Log.Warning("Could not save task job {0} to database", job);
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Removes the task row through this task's own unicorn connection. Delete below does the
        /// same through a connection supplied by the caller.
        /// </summary>
        public override void DeleteJob()
        {
            try
            {
                UTask.Delete(unicorn, shop, GetType(), syncType.ToString(), split.Id);
            }
            catch (Exception e)
            {
                Log.Warning("Could not delete task from database");
                Log.Warning(e);
            }
        }

        public override void Delete(DatabaseConnector uni)
        {
            try
            {
                UTask.Delete(uni, shop, GetType(), syncType.ToString(), split.Id);
            }
            catch (Exception e)
            {
                Log.Warning("Could not delete task from database");
                Log.Warning(e);
            }
        }

        public SyncType SyncType => syncType;

        public UShop Shop => shop;

        /// <summary>
        /// Passed unchanged to both the article fetch and the variant fetch. It is null until a
        /// caller assigns it.
        /// </summary>
        public Artikel CustomArtikel { get; set; }

        /// <summary>
        /// Each setup step has its own try block, so a failure is logged and the next step still
        /// runs. Later steps use the objects built by earlier ones, such as the marketplace
        /// connector created by MarketplaceConnectors.Create.
        /// </summary>
        public override void OnCreate()
        {
            ExceptionUtils.DoCatched(() => Log.Verbose($"Started OnCreate() of  TaskSyncArtikel with syncType = {syncType}, moduloSplit = (mod: {split.Modulo} / id: {split.Id}) for shop {shop}"));

            try
            {
                base.OnCreate();
            }
            catch (Exception e)
            {
                Log.Error("Error on creating base (TaskArtikel)");
                Log.Error(e);
            }

            try
            {
                // Creating the Wawi reader is where a Wawi version mismatch shows up. On failure,
                // CheckWawiVersion decides between a plain logged error and the branch that
                // deactivates the shop.
                jtl = JtlConnector.Create(wawi, shop);
            }
            catch (Exception e)
            {
                try
                {
                    if (TVersion.CheckWawiVersion(unicorn, wawi))
                    {
                        Log.Error("Error on creating jtlConnector");
                        Log.Error(e);
                    }
                    else
                    {
                        Log.Warning("Wawi Version is wrong!");

                        // Sets ShopAktiv to false and saves the shop settings, so later runs see
                        // the shop as inactive. A GUI notification then tells the user the reason.
                        shopSettings.ShopAktiv = false;
                        ExceptionUtils.DoCatched(() => SettingsConnector.SaveSettings(unicorn, "TaskSyncArtikel", shop, shopSettings, true));

                        ApplicationSettings.SetGuiNotification($"Shop {shop.Name}(Marktplatz: {shop.Marketplace}) wurde deaktivert,\r\nda die Wawi Version unpassend ist.");

                        // These settings supply the warning addresses used for the mail below.
                        var settings = SettingsConnector.LoadSettings(unicorn);

                        // Fallback recipient, used only when no warning address with an "@" is
                        // configured. Every failure while reading it leaves it as an empty string.
                        string licenceMail = string.Empty;
                        try
                        {
                            // Opens a new unicorn connection and, inside it, a licence connection,
                            // then reads the first licence row. The row's EMail is stored
                            // encrypted and is decrypted before use.
                            DatabaseConnector.DoWith(delegate(DatabaseConnector unicorn)
                            {
                                DatabaseConnector.DoWith(delegate(DatabaseConnector licence)
                                {
                                    try
                                    {
                                        try
                                        {
                                            var licence2 = licence.Select<ULicence>().ExecuteFirst();
                                            if (licence2 != null)
                                                licenceMail = Crypter.Decrypt(licence2.EMail);
                                        }
                                        catch (Exception)
                                        {
                                            licenceMail = string.Empty;
                                        }
                                    }
                                    catch (DatabaseException)
                                    {
                                        licenceMail = string.Empty;
                                    }
                                    catch (Exception)
                                    {
                                        licenceMail = string.Empty;
                                    }
                                }, new LicenceLogin());
                            }, new UnicornLogin());
                        }
                        catch (ThreadAbortException)
                        {
                            // Thread.ResetAbort cancels the pending abort, so deactivation can go
                            // on to build and send the mail. In that case licenceMail keeps
                            // whatever it held.
                            Thread.ResetAbort();
                        }
                        catch (DatabaseException)
                        {
                            licenceMail = string.Empty;
                        }
                        catch (Exception)
                        {
                            licenceMail = string.Empty;
                        }

                        // Plain-text body with the shop's marketplace and name inserted. It
                        // carries the greeting and sign-off itself.
                        var plain = string.Empty;
                        var plainBuilder = new StringBuilder();
                        plainBuilder.AppendLine($"Sehr geehrter Anwender, sehr geehrte Anwenderin,");
                        plainBuilder.AppendLine(string.Format(string.Empty));
                        plainBuilder.AppendLine($"wir möchten Sie hiermit informieren, dass unicorn 2 den nachfolgenden Shop deaktiviert hat,");
                        plainBuilder.AppendLine($"da die Wawi Version zu alt, bzw. zu neu für unicorn 2 ist:");
                        plainBuilder.AppendLine(string.Format(string.Empty));
                        plainBuilder.AppendLine($"Marktplatz: {shop.Marketplace}, Shop: {shopSettings.ShopName}");
                        plainBuilder.AppendLine(string.Format(string.Empty));
                        plainBuilder.AppendLine($"Um den betroffenen Marktplatzshop weiterhin mit unicorn 2 abgleichen zu können,");
                        plainBuilder.AppendLine($"öffnen Sie die unicorn 2 Konfigurationsoberfläche und wählen den betroffenen Marktplatzshop links");
                        plainBuilder.AppendLine($"im Menü aus, um nähere Informationen zum updaten, bzw. downgraden der Wawi zu erhalten.");
                        plainBuilder.AppendLine(string.Format(string.Empty));
                        plainBuilder.AppendLine($"Hinweis: Wenn die Wawi Datenbank gehostet sein sollte, prüfen Sie bitte auch Ihre Internetverbindung,");
                        plainBuilder.AppendLine($"bzw. fragen Sie bei Ihrem Hoster nach ob es innerhalb der letzten 6 Stunden bekannte Probleme");
                        plainBuilder.AppendLine($"gegeben hat und leiten Sie ihm ggf. diese E-Mail weiter.");
                        plainBuilder.AppendLine(string.Format(string.Empty));
                        plainBuilder.AppendLine($"Mit freundlichen Grüßen");
                        plainBuilder.AppendLine($"und den besten Wünschen,");
                        plainBuilder.AppendLine(string.Format(string.Empty));
                        plainBuilder.AppendLine($"telmevik software");
                        plain = plainBuilder.ToString();

                        // HTML body with the same message but without greeting or sign-off. The
                        // greeting is passed separately to GenerateHtmlFromTemplate when the mail
                        // is sent.
                        var html = string.Empty;
                        var htmlBuilder = new StringBuilder();
                        htmlBuilder.AppendLine(
                            $"wir möchten Sie hiermit informieren, dass unicorn 2 den nachfolgenden Shop deaktiviert hat, da die Wawi Version zu alt, bzw. zu neu für unicorn 2 ist:<br><br>");
                        htmlBuilder.AppendLine(
                            $"Marktplatz: {shop.Marketplace}, Shop: {shopSettings.ShopName}<br><br>");
                        htmlBuilder.AppendLine(
                            $"Um den betroffenen Marktplatzshop weiterhin mit unicorn 2 abgleichen zu können, öffnen Sie die unicorn 2 Konfigurationsoberfläche und wählen den betroffenen Marktplatzshop links im Menü aus, um nähere Informationen zum updaten, bzw. downgraden der Wawi zu erhalten.<br><br>");
                        htmlBuilder.AppendLine($"Hinweis: Wenn die Wawi Datenbank gehostet sein sollte, prüfen Sie bitte auch Ihre Internetverbindung, bzw. fragen Sie bei Ihrem Hoster nach ob es innerhalb der letzten 6 Stunden bekannte Probleme gegeben hat und leiten Sie ihm ggf. diese E-Mail weiter.");
                        html = htmlBuilder.ToString();

                        var receivers = new List<string>();
                        if (settings != null)
                        {
                            if (settings.MailWarningMail.Contains(";"))
                            {
                                foreach (string s in settings.MailWarningMail.Split(';'))
                                {
                                    if (s.Contains("@"))
                                    {
                                        receivers.Add(s.Replace(";", string.Empty).Trim());
                                    }
                                }
                            }
                            else if (settings.MailWarningMail.Trim().HasContent() && settings.MailWarningMail.Contains("@"))
                            {
                                receivers.Add(settings.MailWarningMail);
                            }
                            else
                            {
                                receivers.Add(licenceMail);
                            }
                        }
                        else
                        {
                            receivers.Add(licenceMail);
                        }

                        // The count can be zero only in the semicolon branch, when no part
                        // contains "@". In that case no mail is sent.
                        if (receivers.Count > 0)
                        {
                            var mailer = new Mailer()
                            {
                                @from = "noreply@vendor-mail.example",
                                to = receivers,
                                subject = $"unicorn 2 - Wawi Version unpassend (zu alt / zu neu): {shop.Marketplace}, Shop: {shopSettings.ShopName}",
                                textPlain = plain,
                                server = "mailout.vendor-mail.example",
                                port = 587,
                                login = "<smtp-login>",
                                pass = "<smtp-password>"
                            };
                            // Builds the HTML part from the greeting and the HTML body, then sends
                            // the plain and HTML parts together.
                            mailer.GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin,", html);
                            mailer.Send();
                        }
                    }
                }
                catch (Exception e2)
                {
                    Log.Warning(e2);
                }
            }

            try
            {
                licence.Connect(new LicenceLogin(), false);
            }
            catch (Exception e)
            {
                Log.Error("Error on connection to licence-db");
                Log.Error(e);
            }

            try
            {
                // Picks the connector for the shop's marketplace. Its own OnCreate is a separate
                // second step below.
                marketplace = MarketplaceConnectors.Create(shop);
            }
            catch (Exception e)
            {
                Log.Error("Error on creating marketplace connector (step 1)");
                Log.Error(e);
            }

            try
            {
                marketplace.OnCreate();
            }
            catch (Exception e)
            {
                Log.Error("Error on creating marketplace connector (step 2)");
                Log.Error(e);
            }

            try
            {
                // Copies the connector's SuppressMinutes onto the shop object the connector holds.
                marketplace.Shop.SuppressMinutes = marketplace.SuppressMinutes;
            }
            catch (Exception e)
            {
                Log.Error("Error on creating suppressMinutes");
                Log.Error(e);
            }

            try
            {
                marketplace.CheckUploadedArticleCount();
            }
            catch (Exception e)
            {
                Log.Error("Error on checking marketplace uploaded article count");
                Log.Error(e);
            }

            try
            {
                // Uses the connector's shop object, which now carries SuppressMinutes, rather than
                // the task's shop field.
                addons = AddonConnector.GetAllAddons(marketplace.Shop, shopSettings);
            }
            catch (Exception e)
            {
                Log.Error("Error on getting marketplace addons");
                Log.Error(e);
            }

            try
            {
                var settings = SettingsConnector.LoadSettings(unicorn);
                if (settings == null)
                {
                    Log.Error("Error on load application settings");
                }
                try
                {
                    // Counts running article syncs: a value of 0 or below, for example -2, becomes
                    // 1, and any positive value grows by one, for example 3 becomes 4. OnDestroy
                    // makes the matching decrement.
                    settings.ArticleSyncActive = settings.ArticleSyncActive <= 0L ? 1L : (settings.ArticleSyncActive + 1L);
                }
                catch (Exception e)
                {
                    Log.Error("Error on getting articleSyncActive from applicationSettings");
                    Log.Error(e);
                }

                try
                {
                    // The shop settings this task uses take the application-wide
                    // RemoveTransparency value.
                    shopSettings.RemoveTransparency = settings.RemoveTransparency;
                }
                catch (Exception e)
                {
                    Log.Error("Error on getting removeTransparency from application settings");
                    Log.Error(e);
                }

                try
                {
                    // Saves the raised counter before the addons start.
                    SettingsConnector.SaveSettings(unicorn, "Worker::TaskSyncArtikel", settings, false);
                }
                catch (Exception e)
                {
                    Log.Error("Error on saving application settings");
                    Log.Error(e);
                }

                try
                {
                    // The whole loop is also guarded, so a failure while enumerating the addons is
                    // logged under its own message.
                    foreach (var a in addons)
                    {
                        try
                        {
                            a.OnCreate(wawi, unicorn);
                        }
                        catch (Exception e)
                        {
                            // Getting the name is guarded on its own, so an addon whose Name
                            // throws or is empty is logged as "unknown".
                            string name = "unknown";
                            try
                            {
                                if (a.Name.HasContent())
                                    name = a.Name;
                            }
                            catch
                            {
                            }

                            Log.Error($"Error on creating addonConnector: {name}");
                            Log.Error(e);

                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Error on looping through addons");
                    Log.Error(e);
                }
            }
            catch (Exception e)
            {
                Log.Error("Error on processing application settings");
                Log.Error(e);
            }

            ExceptionUtils.DoCatched(() => Log.Verbose($"Finished OnCreate() of  TaskSyncArtikel with syncType = {syncType}, moduloSplit = (mod: {split.Modulo} / id: {split.Id}) for shop {shop}"));
        }

        /// <summary>
        /// Returns -1 when the Wawi version check fails. Otherwise it returns the number of
        /// articles and variants counted by the scans, including any count gathered before a logged
        /// exception. Thread interruption and abort are rethrown rather than logged, so they leave
        /// the method.
        /// </summary>
        protected override int DoWork()
        {
            int count = 0;

            try
            {
                Log.Method();

                if (!TVersion.CheckWawiVersion(unicorn, wawi))
                    return -1;

                Log.Verbose("Getting Artikel from wawi");

                switch (syncType)
                {
                    case SyncType.Full:
                    case SyncType.LazyAdd:
                        // Only additions may drop unreleased items, and only when the marketplace
                        // does not support EmulateArtikelList. Every other sync type passes false.
                        count += Check(ActionValue.Add, !marketplace.Supports(Features.EmulateArtikelList));
                        break;
                    // The services' other syncs read the action their SyncType names.
                    case SyncType.LazyRest:
                        count += Check(ActionValue.Mod, false);
                        break;
                    case SyncType.QuickDelete:
                        count += Check(ActionValue.Del, false);
                        break;
                    case SyncType.QuickRestPrio:
                        count += Check(ActionValue.ModQuickPrio, false);
                        break;
                    case SyncType.QuickRest:
                        count += Check(ActionValue.ModQuick, false);
                        break;
                    case SyncType.Price:
                        count += Check(ActionValue.ArtikelUpdatePreis, false);
                        break;
                    case SyncType.Stock:
                        // Stock runs two scans, one for stock and one for minimum stock, and adds
                        // both counts.
                        count += Check(ActionValue.ArtikelUpdateBestand, false);
                        count += Check(ActionValue.ArtikelUpdateMindestbestand, false);
                        break;
                    case SyncType.Properties:
                        count += Check(ActionValue.ArtikelUpdateMerkmale, false);
                        break;
                    default:
                        // Any sync type not listed above scans for changes to the active state.
                        count += Check(ActionValue.ArtikelUpdateAktiv, false);
                        break;
                }

                // Runs after the scans. Finish on the marketplace is reached only if nothing
                // before it threw, because it sits inside the same try.
                HandleRest();

                CheckForInterruptFlag();

                Log.Verbose("Finish()");
                marketplace.Finish();
            }
            catch (ThreadInterruptedException)
            {
                throw;
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            Log.Verbose("Returning {0}", count);
            return count;
        }

        /// <summary>
        /// Handles the scheduled articles, then the scheduled variants, of this task's slice.
        /// </summary>
        private int Check(ActionValue action, bool filterUnreleased) => CheckScheduledArtikel(action, filterUnreleased) + CheckScheduledVakos(action, filterUnreleased);

        /// <summary>
        /// Builds a language whitelist from the marketplace's languages minus the shop's disallowed
        /// ones; for example, {de, en, fr} minus {fr} gives {de, en}. If building the list throws,
        /// the full supported list is used instead. It then streams matching articles into three
        /// callbacks: handle, inactive and fetch error. Only the first callback counts items.
        /// </summary>
        private int CheckScheduledArtikel(ActionValue action, bool filterUnreleased)
        {
            int count = 0;

            SetJob("check scheduled artikel");

            var whitelistedLanguages = new List<Sprache>();

            try
            {
                foreach (var sprache in marketplace.SupportedLanguages)
                {
                    whitelistedLanguages.Add(sprache);
                }

                try
                {
                    foreach (var sprache in shopSettings.DisallowedLanguages)
                    {
                        if (whitelistedLanguages.Contains(sprache))
                        {
                            whitelistedLanguages.Remove(sprache);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                    whitelistedLanguages = marketplace.SupportedLanguages;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
                whitelistedLanguages = marketplace.SupportedLanguages;
            }

            // A null feature set from the marketplace is passed on as an empty list.
            jtl.GetArtikel(wawi, unicorn, whitelistedLanguages, (marketplace.SupportedFeatures ?? new HashSet<Features>()).ToList(), filterUnreleased, split, action, CustomArtikel,
                delegate (Artikel artikel)
                {
                    // Each article first goes through CPU throttling and an interrupt check,
                    // before any database mark is set.
                    ProcessUtilsSettings.CheckAndThrottleCPU();

                    CheckForInterruptFlag();

                    SetJob($"{Shop.Marketplace}: Found article {artikel} for {action}");

                    bool markedInProgress = false;

                    try
                    {
                        // An article marked in progress by another run is not handled here. It is
                        // still counted and reported to OnArtikelFinished, so the connector's
                        // per-item bookkeeping stays in step with the fetch.
                        if (UArtikel.IsArtikelInProgress(unicorn, shop, artikel))
                        {
                            Log.Info("{0}.{2}: {1} already in progress", Shop.Marketplace, artikel, action);
                            SetJob($"{Shop.Marketplace}.{action}: {artikel} already in progress");

                            count++;

                            marketplace.OnArtikelFinished();

                            Log.Verbose("OnArtikelFinished()", artikel);
                            CheckForInterruptFlag();
                        }
                        else
                        {
                            // The mark is set before handling. markedInProgress records that this
                            // callback owns it.
                            UArtikel.SetArtikelInProgress(unicorn, shop, artikel);
                            markedInProgress = true;

                            bool handledAsEmulated = false;

                            if (artikel.Emulated)
                            {
                                // An emulated article is left out of upload in two cases: when the
                                // marketplace supports no ChildItems and either lacks
                                // AutoVakoGroup or the shop does not force emulated variants, or
                                // when NoVakoChildListing is set.
                                if ((!marketplace.SupportsSome(Features.ChildItems) && (!marketplace.Supports(Features.AutoVakoGroup) || !shopSettings.ForceEmulatedVakos)) ||
                                    shopSettings.NoVakoChildListing)
                                {
                                    // Adds the emulated prefix only once, so a ShopId that already
                                    // starts with it is left as it is.
                                    if (!artikel.ShopId.StartsWith(Common.Artikel.EmulatedPrefix))
                                    {
                                        artikel.ShopId = $"{Common.Artikel.EmulatedPrefix}{artikel.ShopId}";
                                    }

                                    // Records success with ActionValue.None without calling
                                    // HandleArtikel.
                                    UArtikel.Success(unicorn, marketplace.Shop, artikel, string.Empty, ActionValue.None, true, "TaskSyncArtikel.CheckScheduledArtikel().Emulated");

                                    Log.Info("{0}: Handled {2} {1} (emulated)", Shop.Marketplace, artikel, action);
                                    SetJob($"{Shop.Marketplace}: Handled {action} {artikel} (emulated)");
                                    handledAsEmulated = true;
                                }
                            }

                            if (!handledAsEmulated)
                            {
                                // Times HandleArtikel; the whole milliseconds are written to both
                                // the log and the job text.
                                TimeSpan profile = Profiler.Profile(delegate
                                {
                                    HandleArtikel(artikel, action);
                                });

                                Log.Info("{0}: Handled {3} {1} in {2} ms", Shop.Marketplace, artikel, Convert.ToInt32(profile.TotalMilliseconds), action);
                                SetJob($"{Shop.Marketplace}: Handled {action} {artikel} in {Convert.ToInt32(profile.TotalMilliseconds)} ms");
                            }

                            // The in-progress mark is cleared after handling. If HandleArtikel
                            // throws, the catch below clears the mark set by this task.
                            UArtikel.RemoveArtikelInProgress(unicorn, shop, artikel);
                            markedInProgress = false;

                            count++;

                            marketplace.OnArtikelFinished();

                            Log.Verbose("OnArtikelFinished()", artikel);
                            CheckForInterruptFlag();
                        }
                    }
                    catch (ThreadInterruptedException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        Log.Error("Could not handle {0}", artikel);
                        Log.Error(e);

                        // Clearing the mark is wrapped in DoCatched, so a second database error
                        // does not leave the callback. A failed article is not counted.
                        if (markedInProgress)
                        {
                            ExceptionUtils.DoCatched(() => UArtikel.RemoveArtikelInProgress(unicorn, shop, artikel));
                        }
                    }

                    // Flushes after every article, including failed and skipped ones, when the
                    // marketplace requires a flush per item.
                    if (marketplace.Supports(Features.FlushEachArtikelOnSync))
                    {
                        marketplace.Flush();
                    }
                }, delegate (Artikel inactiveArtikel)
                {
                    // Inactive articles pass through the same throttling and interrupt check but
                    // are not counted.
                    ProcessUtilsSettings.CheckAndThrottleCPU();

                    CheckForInterruptFlag();
                    HandleInactiveArtikel(inactiveArtikel);
                },
                delegate (Exception e)
                {
                    CheckForInterruptFlag();
                    Log.Error("Error on fetching artikel");
                    Log.Error(e);
                }, marketplace.MaxPicturesOnMarketplace, marketplace.SteuerRelevantesLand);

            return count;
        }

        /// <summary>
        /// Uses the same language whitelist rules as the article scan, but does not set an
        /// in-progress mark around HandleVako. A variant is counted only when HandleVako returns
        /// without throwing.
        /// </summary>
        private int CheckScheduledVakos(ActionValue action, bool filterUnreleased)
        {
            int count = 0;

            SetJob("check scheduled vakos");

            var whitelistedLanguages = new List<Sprache>();

            try
            {
                foreach (var sprache in marketplace.SupportedLanguages)
                {
                    whitelistedLanguages.Add(sprache);
                }

                try
                {
                    foreach (var sprache in shopSettings.DisallowedLanguages)
                    {
                        if (whitelistedLanguages.Contains(sprache))
                        {
                            whitelistedLanguages.Remove(sprache);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                    whitelistedLanguages = marketplace.SupportedLanguages;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
                whitelistedLanguages = marketplace.SupportedLanguages;
            }

            jtl.GetVakoArtikel(wawi, unicorn, whitelistedLanguages, (marketplace.SupportedFeatures ?? new HashSet<Features>()).ToList(), filterUnreleased, split, action, CustomArtikel,
                delegate (VakoArtikel vako)
                {
                    ProcessUtilsSettings.CheckAndThrottleCPU();

                    CheckForInterruptFlag();

                    try
                    {
                        HandleVako(vako);

                        Log.Verbose("Handled {0}", vako);
                        SetJob($"Handled {vako}");

                        count++;

                        marketplace.OnArtikelFinished();

                        Log.Verbose("OnArtikelFinished()", vako);
                        CheckForInterruptFlag();
                    }
                    catch (ThreadInterruptedException)
                    {
                        throw;
                    }
                    catch (Exception e)
                    {
                        Log.Error("Could not handle {0}", vako);
                        Log.Error(e);
                    }

                    if (marketplace.Supports(Features.FlushEachArtikelOnSync))
                    {
                        marketplace.Flush();
                    }
                },
                delegate (VakoArtikel inactiveArtikel)
                {
                    ProcessUtilsSettings.CheckAndThrottleCPU();

                    CheckForInterruptFlag();
                    HandleInactiveArtikel(inactiveArtikel);
                },
                delegate (Exception e)
                {
                    Log.Error("Error on fetching artikel");
                    Log.Error(e);

                    CheckForInterruptFlag();
                }, marketplace.MaxPicturesOnMarketplace, marketplace.SteuerRelevantesLand, SyncType == SyncType.Full || SyncType == SyncType.LazyAdd);

            return count;
        }

        /// <summary>
        /// Releases in a fixed order: marketplace, addons, the sync counter, the licence
        /// connection, then the base. Only the addon calls are guarded one by one.
        /// </summary>
        public override void OnDestroy()
        {
            marketplace.OnDestroy();

            foreach (var a in addons)
            {
                try
                {
                    a.OnDestroy(wawi, unicorn);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }

            var settings = SettingsConnector.LoadSettings(unicorn);
            // A counter of 0 or below stays at 0, and any higher value drops by one; for example,
            // 4 becomes 3.
            settings.ArticleSyncActive = settings.ArticleSyncActive <= 0L ? 0L : (settings.ArticleSyncActive - 1L);
            SettingsConnector.SaveSettings(unicorn, "Worker::TaskSyncArtikel", settings, false);

            licence.Disconnect();
            base.OnDestroy();
        }

        /// <summary>
        /// Logs the errors as one string and stores them against the article, under the connector's
        /// shop.
        /// </summary>
        private void CouldNotDelete(Artikel artikel, List<ItemError> errors)
        {
            Log.Warning("{0} Could not delete {1}: {2}", shop.Marketplace, artikel, errors.AsString());

            UArtikel.Error(unicorn, marketplace.Shop, artikel, errors);
        }

        /// <summary>
        /// Logs the sub-object but stores the errors against its parent article together with the
        /// sub-object.
        /// </summary>
        private void CouldNotDelete(Artikel artikel, MappingObject subObject, List<ItemError> errors)
        {
            Log.Warning("{0} Could not delete {1}: {2}", shop.Marketplace, subObject, errors.AsString());

            UArtikel.Error(unicorn, marketplace.Shop, artikel, subObject, errors, false);
        }

        /// <summary>
        /// Stores the errors for the category through UKategorie.
        /// </summary>
        private void CouldNotDelete(Kategorie kategorie, List<ItemError> errors)
        {
            Log.Warning("{0} Could not delete {1}: {2}", shop.Marketplace, kategorie, errors.AsString());

            UKategorie.Error(unicorn, marketplace.Shop, kategorie, errors, false);
        }

        /// <summary>
        /// Stores the errors for the variant through UVariant.
        /// </summary>
        private void CouldNotDelete(VakoArtikel vako, List<ItemError> errors)
        {
            Log.Warning("{0} Could not delete {1}: {2}", shop.Marketplace, vako, errors.AsString());

            UVariant.Error(unicorn, marketplace.Shop, vako, errors, false);
        }
    }
}
