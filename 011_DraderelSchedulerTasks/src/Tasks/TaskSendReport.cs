/*
 * Collects articles that keep failing export across active shops, turns them into a plain-text and
 * an HTML error report, uploads both and mails a link to the configured recipients at most about
 * once a day. DoWork loads settings through the unicorn connector and reads customer data from a
 * separate licence connection. It then walks each shop's export-flagged articles and sorts those
 * at or above the error threshold into known errors grouped by code and unknown errors keyed by
 * article with their message. The Generate*Body methods render one shop each by calling the known
 * and unknown error renderers, which resolve article names through the shop's wawi database via
 * the CreateArtikel overloads. The plain report is uploaded first because its URL feeds the HTML
 * download button, GenerateHtmlBody must run before GenerateHtmlHeader because it fills
 * errorShops, and MailLastSent is saved only after a successful send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Common.Upload;
using Draderel.Licence;
using Draderel.Scheduler.Executor;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Scheduler.Tasks.Tasks
{
    /// <summary>
    /// Scheduled task whose DoWork builds and mails the error report; the public static Generate*
    /// and CreateArtikel helpers keep no state and take every connection and map they need as
    /// parameters.
    /// </summary>
    public class TaskSendReport : Task
    {
        /// <summary>
        /// Relative prefix put before the stylesheet and icon paths in the HTML header; the script
        /// tags and the logo image in the same header use paths without it.
        /// </summary>
        private const string PFADHTMLDIRECTORIES = "../../../";

        /// <summary>
        /// Einige dieser Wörter lassen Rückschlüße auf interne Datenbankfehler zu, solche Fehler sind nicht interessant und sollten nicht im Report erwähnt werden
        /// </summary>
        private static List<string> errorAusschluesse = new List<string>()
        {
            "unerwarteter fehler",
            "unknown error",
            "unknown exception",
            "unknown",
            "unbekannt",
            "unerwartet",
            "fehler",
            "error",
            "exception",
            "could not read",
            "database",
            "tartikel",
            "tvariant",
            "tkategorie",
            "tmapping",
        };
        
        /// <summary>
        /// Returns 0 on every path, including after logged errors and after a cancelled thread
        /// abort, so problems show up only in the log and never as a result code from this task.
        /// </summary>
        protected override int DoWork()
        {
            // This outer try only catches ThreadAbortException; all other exceptions are handled
            // by the inner try below.
            try
            {
                Log.Method();

                try
                {
                    // All work runs inside this callback, so each return statement further down
                    // leaves only the lambda, after which DoWork still returns 0.
                    DatabaseConnector.DoWithUnicorn(unicorn =>
                    {
                        // Global settings hold the on/off switch, the recipient string, the error
                        // threshold and the last-sent time; a null MailWarningActive counts as off
                        // because of the explicit == true comparison.
                        var settings = SettingsConnector.LoadSettings(unicorn);
                        if (settings.MailWarningActive == true)
                        {
                            var datetimeSent = settings.MailLastSent;
                            var safetyOffset = DateTime.Now.AddHours(-23); //nur 23 stunden um sicher im zeitfenster der nächsten stunde rumzukommen
                            // Together with the line above, the cutoff is now minus 23 h 55 min.
                            // Example: a run at 10:00 on day 2 gives a cutoff of 10:05 on day 1,
                            // so a report last sent at 10:00 on day 1 is older and a new one goes
                            // out, while one sent at 10:10 on day 1 is not older and this run does
                            // nothing.
                            safetyOffset = safetyOffset.AddMinutes(-55);
                            if (datetimeSent < safetyOffset) //nur 23 stunden um sicher im zeitfenster der nächsten stunde rumzukommen
                            {
                                Log.Info("Error-reporting is active");

                                // A second connector opened with the licence login supplies
                                // customer number, licence key, company and owner; the licence key
                                // later authorises both uploads, and the other three values appear
                                // in the report texts and the mail subject.
                                var unicornLicence = new DatabaseConnector();
                                unicornLicence.Connect(new Common.Database.Licence.LicenceLogin(), false);

                                string kdnr = Lic.GetKdNr(unicornLicence);
                                string licence = Lic.GetLicence(unicornLicence);
                                string firma = Lic.GetFirma(unicornLicence);
                                string inhaber = Lic.GetInhaber(unicornLicence);

                                // When no recipient is configured, the licence e-mail becomes the
                                // default and is persisted; a failed save is swallowed by
                                // DoCatched, so the run continues with the value held in memory.
                                if (settings.MailWarningMail.HasNoContent())
                                {
                                    settings.MailWarningMail = Lic.GetEMail(unicornLicence);
                                    ExceptionUtils.DoCatched(() =>
                                    {
                                        SettingsConnector.SaveSettings(unicorn, GetType().Name, settings);
                                    }, false);
                                }
                                // The check only looks for an @ anywhere in the whole string, so a
                                // list such as a@x;b passes here and is filtered per address
                                // later. On failure reporting is switched off and saved, so it
                                // stays off until it is re-enabled in the settings.
                                if (settings.MailWarningMail.HasNoContent() || settings.MailWarningMail.Contains("@") == false)
                                {
                                    Log.Warning("Mail is missing or invalid for error-reporting. Abort action now, please set mail and reactivate error-reporting!");
                                    settings.MailWarningActive = false;
                                    ExceptionUtils.DoCatched(() =>
                                    {
                                        SettingsConnector.SaveSettings(unicorn, GetType().Name, settings);
                                    }, false);
                                    return;
                                }

                                // Per-shop results: known errors map an error code to the articles
                                // carrying it, so one article can sit under several codes, and
                                // unknown errors map an article to its message. A shop is only
                                // added to these maps when it produced at least one entry.
                                var globalKnownErrors = new Dictionary<UShop, Dictionary<long, List<UArtikel>>>();
                                var globalUnknownErrors = new Dictionary<UShop, Dictionary<UArtikel, string>>();

                                // A shop that is skipped or throws simply leaves no entries in
                                // either map, and the renderers later return empty text for it.
                                foreach (var shop in UShop.GetShops(unicorn, false))
                                {
                                    try
                                    {
                                        // Only shops that are both active and set to sync articles
                                        // are scanned; a null in either setting counts as false.
                                        var shopSettings = SettingsConnector.LoadSettings(unicorn, shop, false);
                                        if (shopSettings.ShopAktiv == true && shopSettings.SyncArtikel == true)
                                        {
                                            Log.Info("Collecting errors for error-reporting for shop: {0}({1})", shop.Id, shopSettings.ShopName);
                                            DatabaseConnector.DoWithWawi(unicorn, shop, wawi =>
                                            {
                                                var localKnownErrors = new Dictionary<long, List<UArtikel>>();
                                                var localUnknownErrors = new Dictionary<UArtikel, string>();

                                                // Walks the export-flagged articles in the lists
                                                // produced by Part(200); each inner list is handled
                                                // the same way.
                                                foreach (var uArtikelList in UArtikel.WithFlag(unicorn, shop, ArtikelFlag.Export, false).Part(200))
                                                {
                                                    foreach (var uArtikel in uArtikelList)
                                                    {
                                                        // Articles below the threshold are neither reported
                                                        // nor reflagged, so they are checked again on later
                                                        // runs. Example: with a threshold of 3, an article
                                                        // with ErrorCount 3 is reported and one with
                                                        // ErrorCount 2 is not.
                                                        if (uArtikel.ErrorCount >= settings.MailWarningTreshold) //nur wirklich schlimme fehler anzeigen, die geflagten Artikel die aber keine Fehler haben sind zu sortieren, dagegen haben die geflagten die fehler aber unterhalb des Thresholds sind in Zukunft vllt. ärger.
                                                        {
                                                            foreach (var errorCode in uArtikel.ErrorCodes)
                                                            {
                                                                // Positive codes are known errors that are looked up
                                                                // later in ItemError; zero and negative codes fall
                                                                // back to the article's free-text message.
                                                                if (errorCode > 0) //known error
                                                                {
                                                                    if (localKnownErrors.ContainsKey(errorCode) == false)
                                                                    {
                                                                        localKnownErrors.Add(errorCode, new List<UArtikel>());
                                                                    }
                                                                    localKnownErrors[errorCode].Add(uArtikel);
                                                                }
                                                                else //unknown error
                                                                {
                                                                    try
                                                                    {
                                                                        // Articles with an empty message are dropped, and
                                                                        // any exception while inspecting the message is
                                                                        // swallowed so one bad article cannot stop the shop.
                                                                        if (uArtikel.Message.HasContent())
                                                                        {
                                                                            // Matching is a case-insensitive substring search.
                                                                            // Example: Preis fehlt is kept, Database timeout is
                                                                            // dropped because of database, and Fehlerhafte EAN
                                                                            // is dropped because it contains fehler.
                                                                            if (!TaskSendReport.errorAusschluesse.Any((ausschluss) => uArtikel.Message.ToLower().Contains(ausschluss.ToLower()))) //manche dieser fehlermeldungen sind unnötig und erlauben evtl. rückschlüße auf interne datenbank strukturen
                                                                            {
                                                                                if (localUnknownErrors.ContainsKey(uArtikel) == false)
                                                                                {
                                                                                    localUnknownErrors.Add(uArtikel, string.Empty);
                                                                                }
                                                                                // Keyed by article, so when several non-positive
                                                                                // codes hit the same article it still ends up with
                                                                                // one entry holding its message.
                                                                                localUnknownErrors[uArtikel] = uArtikel.Message;
                                                                            }
                                                                        }
                                                                    }
                                                                    catch
                                                                    {
                                                                        //no error should stop us
                                                                    }
                                                                }
                                                            }
                                                            //i don't want the article back in my report if an error has been corrected within 3 months
                                                            var dummyError = new Artikel()
                                                            {
                                                                LastCheck = uArtikel.LastCheck,
                                                                WawiId = uArtikel.WawiArtId
                                                            };
                                                            // Runs for every article at or above the threshold,
                                                            // even if none of its codes made it into the report.
                                                            // It asks ReplaceFlag to swap Export for ExportError
                                                            // on a stand-alone Artikel that carries only the
                                                            // wawi id and LastCheck.
                                                            UArtikel.ReplaceFlag(unicorn, shop, dummyError, ArtikelFlag.Export, ArtikelFlag.ExportError, null);
                                                        }
                                                    }
                                                }

                                                // Empty maps are not stored, so a key in either
                                                // global map means that shop has at least one entry.
                                                if (localKnownErrors.Count > 0)  //known error
                                                {
                                                    globalKnownErrors.Add(shop, localKnownErrors);
                                                }
                                                if (localUnknownErrors.Count > 0) //unknown
                                                {
                                                    globalUnknownErrors.Add(shop, localUnknownErrors);
                                                }
                                            });
                                        }
                                    }
                                    catch (ArgumentException) { }
                                    catch (Exception e)
                                    {
                                        // An ArgumentException from a shop is ignored silently;
                                        // any other exception is logged and the loop continues
                                        // with the next shop.
                                        Log.Error("Inner error during error-reporting");
                                        Log.Error(e);
                                    }
                                }

                                //removed not needed error codes
                                var globalKnownErrorsSort = new Dictionary<UShop, Dictionary<long, List<UArtikel>>>();
                                // Rebuilds the known-error map, keeping only codes above zero with
                                // a non-empty article list and only shops that still have such a
                                // code. The same dictionary instance is then cleared and refilled,
                                // so later code sees only the filtered content.
                                foreach (var globalKnownError in globalKnownErrors)
                                {
                                    var codesSort = new Dictionary<long, List<UArtikel>>();
                                    foreach (var codeArtikel in globalKnownError.Value)
                                    {
                                        if (codeArtikel.Key > 0 &&
                                            codeArtikel.Value != null && codeArtikel.Value.Count > 0)
                                        {
                                            codesSort.Add(codeArtikel.Key, codeArtikel.Value);
                                        }
                                    }
                                    if (codesSort.Count > 0)
                                    {
                                        globalKnownErrorsSort.Add(globalKnownError.Key, codesSort);
                                    }
                                }
                                globalKnownErrors.Clear();
                                foreach (var globalKnownError in globalKnownErrorsSort)
                                {
                                    globalKnownErrors.Add(globalKnownError.Key, globalKnownError.Value);
                                }

                                // The logged figure counts shop entries in the two maps, not
                                // articles or codes. Example: two shops with known errors and one
                                // shop with unknown errors log 3.
                                Log.Info("Error-reporting found {0} errors", globalKnownErrors.Count + globalUnknownErrors.Count);

                                //erstelle html mail
                                if (globalKnownErrors.Count > 0 || globalUnknownErrors.Count > 0)
                                {
                                    Log.Info("Error-reporting is generating report");

                                    //hier body bauen
                                    string fallback = string.Empty;

                                    // The order of this second GetShops result decides the order
                                    // of shop sections in both the plain and the HTML report;
                                    // shops missing from it are not rendered.
                                    var uShops = UShop.GetShops(unicorn, false);

                                    // Plain-text report header with company, customer number,
                                    // owner and the creation date in dd.MM.yyyy and HH:mm.
                                    var body = new StringBuilder();
                                    body.AppendLine(string.Format("unicorn 2 - Fehlerbericht"));
                                    body.AppendLine(string.Format("für {0}, KdNr: {1}, Inhaber: {2}", firma, kdnr, inhaber));
                                    body.AppendLine(string.Format("Erstelldatum: {0} um {1} Uhr", DateTime.Now.ToString("dd.MM.yyyy"), DateTime.Now.ToString("HH:mm")));
                                    body.AppendLine(string.Format(""));

                                    // A shop contributes only when its renderer returns text,
                                    // which needs at least one resolved article. If no shop does,
                                    // the run ends here without upload or mail, and MailLastSent
                                    // stays unchanged.
                                    var hasErrors = false;
                                    foreach (var uShop in uShops)
                                    {
                                        var shopResult = GeneratePlainBody(unicorn, uShop, globalKnownErrors, globalUnknownErrors);
                                        if (shopResult.HasContent())
                                        {
                                            body.Append(shopResult);
                                            hasErrors = true;
                                        }
                                    }

                                    if (hasErrors == false)
                                    {
                                        Log.Info("No error (with message) were found");
                                        return;
                                    }

                                    fallback = body.ToString();

                                    // The plain text goes through ConvertUmlaute before it is
                                    // UTF-8 encoded for the upload.
                                    fallback = fallback.ConvertUmlaute();

                                    //hochladen
                                    var urlPlain = string.Empty;
                                    // Uploads the plain report. The success callback stores the
                                    // returned URL, and the failure callback only logs, which
                                    // leaves urlPlain empty.
                                    var uploadPlain = new MediaUploadTask(new MediaFile(MediaFileType.TXT, System.Text.Encoding.UTF8.GetBytes(fallback)), licence, url =>
                                    {
                                        urlPlain = url;
                                    }, e =>
                                    {
                                        Log.Warning("Error on uploading plain report");
                                        Log.Warning(e);
                                    });
                                    // OnCreate runs the upload, and the code relies on urlPlain
                                    // being set by the time it returns. Without a URL, no HTML
                                    // report is built and no mail is sent.
                                    uploadPlain.OnCreate();

                                    if (urlPlain.HasContent())
                                    {
                                        var header = string.Empty;
                                        var reportText = string.Empty;
                                        var footer = string.Empty;

                                        // GenerateHtmlBody fills this list with the ids of shops
                                        // that have entries. GenerateHtmlHeader reads it to build
                                        // the tabs, so the list must be complete before the header
                                        // is assembled.
                                        var errorShops = new List<long>();

                                        // first stays true until a shop returns HTML, so only the
                                        // first rendered shop pane gets the active class.
                                        var first = true;
                                        string reportHtml = string.Empty;
                                        foreach (var uShop in uShops)
                                        {
                                            var shopResult = GenerateHtmlBody(unicorn, uShop, globalKnownErrors, globalUnknownErrors, errorShops, first);
                                            if (shopResult.HasContent())
                                            {
                                                reportText += shopResult;
                                                first = false;
                                            }
                                        }
                                        // A second emptiness check covers the case where the plain
                                        // report had content but no HTML pane did.
                                        if (first == true)
                                        {
                                            Log.Info("No error (with message) were found");
                                            return;
                                        }

                                        // The download link reuses the server-side file name,
                                        // taken from the plain upload URL by removing its storage
                                        // prefix. It names the download with the date, the time as
                                        // HH-mm and the customer number.
                                        var downloadURLCustom =
                                            "http://storage.vendorsoft.example/download.php?fileFolder=txt&filenameOnServer={0}&filenameOnDownload=unicorn_2_Fehlerbericht_{1}_{2}_Uhr_zu_KdNr_{3}.txt"
                                            .FormatString(urlPlain.Replace("http://storage.vendorsoft.example/files/txt/", ""), DateTime.Now.ToString("dd-MM-yyyy"), DateTime.Now.ToString("HH-mm"),
                                            kdnr);

                                        // Closing markup appended after all shop panes.
                                        footer = "</div></div></div></div></div></body></html>";

                                        // The header is built after the panes because the tab list
                                        // depends on errorShops. It holds the title, the download
                                        // button for the plain report, the customer data and the
                                        // start of the tab container.
                                        header = "<!DOCTYPE html><html lang=\"en\"><head><meta charset=\"utf-8\"><title>unicorn 2 Fehlerbericht</title><meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\"><meta name=\"description\" content=\"unicorn 2 Fehlerbericht\"><meta name=\"author\" content=\"unicorn 2 by Vendorsoft - www.draderel.example\">";
                                        //less xor css
                                        header += "<!--link rel=\"stylesheet/less\" href=\"{0}less/bootstrap.less\" type=\"text/css\" /-->".FormatString(PFADHTMLDIRECTORIES);
                                        header += "<!--link rel=\"stylesheet/less\" href=\"{0}less/responsive.less\" type=\"text/css\" /-->".FormatString(PFADHTMLDIRECTORIES);
                                        header += "<!--script src=\"js/less-1.3.3.min.js\"></script-->";
                                        header += "<!--append '#!watch' to the browser URL, then refresh the page. -->";
                                        header += "<link href=\"{0}css/bootstrap.min.css\" rel=\"stylesheet\"><link href=\"{0}css/style.css\" rel=\"stylesheet\">".FormatString(PFADHTMLDIRECTORIES);

                                        header += "<!-- HTML5 shim, for IE6-8 support of HTML5 elements --><!--[if lt IE 9]><script src=\"js/html5shiv.js\"></script><![endif]-->";

                                        header += "<script type=\"text/javascript\" src=\"js/jquery.min.js\"></script><script type=\"text/javascript\" src=\"js/bootstrap.min.js\"></script><script type=\"text/javascript\" src=\"js/scripts.js\"></script>";

                                        header += "<!-- Fav and touch icons -->  <link rel=\"apple-touch-icon-precomposed\" sizes=\"144x144\" href=\"{0}img/apple-touch-icon-144-precomposed.png\">  <link rel=\"apple-touch-icon-precomposed\" sizes=\"114x114\" href=\"{0}img/apple-touch-icon-114-precomposed.png\">  <link rel=\"apple-touch-icon-precomposed\" sizes=\"72x72\" href=\"{0}img/apple-touch-icon-72-precomposed.png\">  <link rel=\"apple-touch-icon-precomposed\" href=\"{0}img/apple-touch-icon-57-precomposed.png\">  <link rel=\"shortcut icon\" href=\"{0}img/favicon.png\">".FormatString(PFADHTMLDIRECTORIES);
                                        header += "</head><body><div class=\"container\"><div class=\"row clearfix\"><div class=\"col-md-12 column\"><div class=\"jumbotron\">";

                                        header += "<div class=\"header\">";
                                        header += "<img src=\"img/safety.png\" alt=\"draderel-Fehlerbericht-Logo\">";
                                        header += "<h1>";
                                        header += "unicorn 2 - Fehlerbericht";
                                        header +=
                                            "</h1>";
                                        header +=
                                            "</div>";
                                        header +=
                                            "<br />";
                                        header +=
                                            "<p>Sie erhalten wie in den Einstellungen von unicorn 2 angegeben einen Fehlerbericht zu allen Artikeln, die derzeit wiederholt Fehler hatten. Wenn möglich schauen Sie sich die betroffenen Artikel an und versuchen Sie die jeweiligen Fehler zu beheben.</p>";
                                        header +=
                                            "<br />";
                                        header +=
                                            "<p>";

                                        header +=
                                            "<a href=\"{0}\" target=\"_blank\"><button type=\"button\" class=\"btn btn-success btn-default\">Fehlerbericht downloaden</button></a><br /><font size=\"-1\">Erstellt am {1} um {2} Uhr ".FormatString(downloadURLCustom, DateTime.Now.ToString("dd.MM.yyyy"), DateTime.Now.ToString("HH:mm"));
                                        header += "<br />für {0}, KdNr: {1}, Inhaber: {2}</font></p></div>".FormatString(firma, kdnr, inhaber);

                                        header += "<div class=\"tabbable\" id=\"tabs-fehlerbericht\">";
                                        // Tabs are generated from errorShops, in the same order in
                                        // which the panes were rendered.
                                        header += GenerateHtmlHeader(errorShops, uShops);

                                        header += "<div class=\"tab-content\">";

                                        // The final page is the header, then each shop's pane,
                                        // then the footer.
                                        reportHtml = header + reportText + footer;
                                        Log.Info("Error-reporting is uploading report");

                                        var urlHTML = string.Empty;
                                        // Follows the same upload pattern as the plain report; the
                                        // mail is only sent when this callback has provided a URL.
                                        var uploadHTML = new MediaUploadTask(new MediaFile(MediaFileType.HTML, System.Text.Encoding.UTF8.GetBytes(reportHtml)), licence, url =>
                                        {
                                            urlHTML = url;
                                        }, e =>
                                        {
                                            Log.Warning("Error on uploading html report");
                                            Log.Warning(e);
                                        });
                                        uploadHTML.OnCreate();

                                        if (urlHTML.HasContent())
                                        {
                                            Log.Info("Error-reporting is sending mail");

                                            // Plain mail body; both mail texts link only to the
                                            // uploaded HTML report and state that it stays online
                                            // for at most 3 months from the current time.
                                            string mailText = string.Empty;
                                            {
                                                var text = new StringBuilder();
                                                text.AppendLine(string.Format("Sehr geehrter Anwender, sehr geehrte Anwenderin,"));
                                                text.AppendLine(string.Format(""));
                                                text.AppendLine(string.Format("(betrifft: {0}, KdNr: {1}, Inhaber: {2})", firma, kdnr, inhaber));
                                                text.AppendLine(string.Format(""));
                                                text.AppendLine(string.Format("Sie erhalten wie in den Einstellungen von unicorn 2 angegeben einen Fehlerbericht zu allen Artikeln, die derzeit wiederholt Fehler hatten."));
                                                text.AppendLine(string.Format("Wenn möglich schauen Sie sich die betroffenen Artikel an und versuchen Sie die jeweiligen Fehler zu beheben."));
                                                text.AppendLine(string.Format(""));
                                                text.AppendLine(string.Format("Sie können den Bericht unter folgender URL abrufen:"));
                                                text.AppendLine(string.Format("{0}", urlHTML));
                                                text.AppendLine(string.Format(""));
                                                text.AppendLine(string.Format("Hinweis: Der Bericht ist maximal 3 Monate ab Erstelldatum ({0} Uhr) online.", DateTime.Now.ToString("dd.MM.yyyy HH:mm")));
                                                text.AppendLine(string.Format(""));
                                                text.AppendLine(string.Format("Mit freundlichen Grüßen"));
                                                text.AppendLine(string.Format("und den besten Wünschen,"));
                                                text.AppendLine(string.Format(""));
                                                text.AppendLine(string.Format("Vendorsoft"));
                                                mailText = text.ToString();
                                            }

                                            // HTML variant of the same text, passed to
                                            // GenerateHtmlFromTemplate together with the greeting
                                            // line.
                                            string mailHTML = string.Empty;
                                            {
                                                var text = new StringBuilder();
                                                text.AppendLine(string.Format("(betrifft: {0}, KdNr: {1}, Inhaber: {2})<br><br>", firma, kdnr, inhaber));
                                                text.AppendLine(string.Format("Sie erhalten wie in den Einstellungen von unicorn 2 angegeben einen Fehlerbericht zu allen Artikeln, die derzeit wiederholt Fehler hatten.<br>"));
                                                text.AppendLine(string.Format("Wenn möglich schauen Sie sich die betroffenen Artikel an und versuchen Sie die jeweiligen Fehler zu beheben.<br>"));
                                                text.AppendLine(string.Format("<br>Sie können den Bericht unter folgender URL abrufen:<br><a href=\"{0}\" target=\"_blank\">{0}</a><br>", urlHTML));
                                                text.AppendLine(string.Format("<br>Hinweis: Der Bericht ist maximal 3 Monate ab Erstelldatum ({0} Uhr) online.<br>", DateTime.Now.ToString("dd.MM.yyyy HH:mm")));
                                                mailHTML = text.ToString();
                                            }

                                            // With a semicolon, the setting is split and only
                                            // parts containing @ are kept and trimmed. Example:
                                            // a@x; b@y; gives a@x and b@y, and the empty trailing
                                            // part is dropped. Without a semicolon, the whole
                                            // setting is used unchanged as one address.
                                            var emailTo = new List<string>();
                                            if (settings.MailWarningMail.Contains(";"))
                                            {
                                                foreach (var mail in settings.MailWarningMail.Split(';'))
                                                {
                                                    if (mail.Contains("@"))
                                                    {
                                                        emailTo.Add(mail.Replace(";", "").Trim());
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                emailTo.Add(settings.MailWarningMail);
                                            }

                                            // Sender, server and port are fixed here, while login
                                            // and password come from the application
                                            // configuration.
                                            var mailer = new Mailer()
                                            {
                                                from = "noreply@vendorsoft.example",
                                                to = emailTo,
                                                subject = string.Format("unicorn 2 - Fehlerbericht zu {0}, KdNr: {1}", firma, kdnr),
                                                textPlain = mailText,
                                                server = "mailout.vendorsoft.example",
                                                port = 587,
                                                login = System.Configuration.ConfigurationManager.AppSettings["SmtpLogin"],
                                                pass = System.Configuration.ConfigurationManager.AppSettings["SmtpPassword"]
                                            };
                                            mailer.GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin,", mailHTML);
                                            // Only a successful send records MailLastSent, so a
                                            // failed send is retried on the next run that passes
                                            // the 23 h 55 min window. A failing save after a good
                                            // send is ignored.
                                            if (mailer.Send())
                                            {
                                                try
                                                {
                                                    settings.MailLastSent = DateTime.Now;
                                                    // Stored with SaveSettingsWithoutDelete, unlike the
                                                    // SaveSettings calls used earlier when the recipient
                                                    // or the active flag change.
                                                    SettingsConnector.SaveSettingsWithoutDelete(unicorn, GetType().Name, settings);
                                                }
                                                catch { }
                                                foreach (var mail in emailTo)
                                                {
                                                    Log.Info("Error-reporting send mail successfully to {0}", mail);
                                                }
                                            }
                                            else
                                            {
                                                Log.Info("Error-reporting has problems on sending mail");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    });
                }
                catch (ArgumentException)
                { }
                catch (Exception e)
                {
                    // An ArgumentException from the whole run is swallowed without logging;
                    // anything else is logged as an outer error.
                    Log.Error("Outer error during error-reporting");
                    Log.Error(e);
                }
                return 0;
            }
            catch (System.Threading.ThreadAbortException)
            {
                // ResetAbort cancels the pending abort, so the thread is not torn down after this
                // handler, and the task then returns 0 like every other path.
                System.Threading.Thread.ResetAbort();
                return 0;
            }
        }

        /// <summary>
        /// Builds the tab bar with one tab per id in errorShops that is found in uShops, in
        /// errorShops order. Ids without a matching shop are skipped, the first emitted tab is
        /// marked active, and marketplace and shop name are HTML-encoded. An empty errorShops gives
        /// just the opening and closing list tags.
        /// </summary>
        public static string GenerateHtmlHeader(List<long> errorShops, List<UShop> uShops)
        {
            string result = string.Empty;

            result = "<ul class=\"nav nav-tabs\">";
            {
                var first = true;
                foreach (var shopId in errorShops)
                {
                    var uShop = uShops.Find((u) => u.Id == shopId);
                    if (uShop != null)
                    {
                        result += "<li{0}><a href=\"#shopid-{1}\" data-toggle=\"tab\">{2}: {3}</a></li>".FormatString(first ? " class=\"active\"" : "", shopId, HtmlText(uShop.Marketplace), HtmlText(uShop.Name));
                        first = false;
                    }
                }
            }
            result += "</ul>";

            return result;
        }

        /// <summary>
        /// Returns the tab pane for one shop, or an empty string if the shop has no entries in
        /// either map or nothing could be rendered. As a side effect, the shop id is added to
        /// errorShops as soon as the shop has entries, before rendering, so the caller must build
        /// the header afterwards. first adds the active class to the pane.
        /// </summary>
        public static string GenerateHtmlBody(DatabaseConnector unicorn, UShop uShop, Dictionary<UShop, Dictionary<long, List<UArtikel>>> globalKnownErrors, Dictionary<UShop, Dictionary<UArtikel, string>> globalUnknownErrors, List<long> errorShops, bool first)
        {
            string result = string.Empty;
            if ((globalKnownErrors.ContainsKey(uShop) && globalKnownErrors[uShop].Count > 0) || (globalUnknownErrors.ContainsKey(uShop) && globalUnknownErrors[uShop].Count > 0))
            {
                errorShops.Add(uShop.Id);
            }
            else
            {
                return result;
            }

            result = "<div class=\"tab-pane{1}\" id=\"shopid-{0}\"><p><div class=\"panel-group\" id=\"shopid-{0}-collapse\">".FormatString(uShop.Id, first ? " active" : string.Empty);

            bool hasContent = false;

            if (globalKnownErrors.ContainsKey(uShop))
            {
                var errorList = globalKnownErrors[uShop];
                // firstError expands only the first known-error panel of the shop; it is cleared
                // after the first code even if that code renders empty.
                var firstError = true;
                foreach (var knownError in errorList)
                {
                    result += GenerateHtmlKnownError(unicorn, uShop, knownError.Key, knownError.Value, firstError);
                    firstError = false;
                    hasContent = true;
                }
            }
            if (globalUnknownErrors.ContainsKey(uShop))
            {
                // Regroups unknown errors by message so that articles sharing the same text appear
                // under one block. Example: articles A and B with message X and C with message Y
                // give two groups, X with A and B, Y with C.
                var uArticleByText = new Dictionary<string, List<UArtikel>>();
                foreach (var unknownError in globalUnknownErrors[uShop])
                {
                    if (!uArticleByText.ContainsKey(unknownError.Value))
                    {
                        uArticleByText.Add(unknownError.Value, new List<UArtikel>());
                    }
                    uArticleByText[unknownError.Value].Add(unknownError.Key);
                }

                var unknownErrorHtml = string.Empty;
                unknownErrorHtml = "<div class=\"panel panel-default\"><div class=\"panel-heading\"><a class=\"panel-title\" data-toggle=\"collapse\" data-parent=\"#shopid-{0}-collapse\" href=\"#shopid-{0}-collapse-unbekannt\">Unbekannte Fehler</a></div>".FormatString(uShop.Id);
                unknownErrorHtml += "<div id=\"shopid-{0}-collapse-unbekannt\" class=\"panel-collapse collapse\"><div class=\"panel-body\"><div class=\"panel panel-default\">".FormatString(uShop.Id);

                var hasError = false;
                // groupNumber counts from 1 per shop and is handed to GenerateHtmlUnknownError for
                // styling.
                var groupNumber = 0;
                foreach (var uArticleNew in uArticleByText)
                {
                    groupNumber++;
                    var unkErrorThisShop = GenerateHtmlUnknownError(unicorn, uShop, uArticleNew.Key, uArticleNew.Value, groupNumber);
                    if (unkErrorThisShop.HasContent())
                    {
                        hasError = true;
                        unknownErrorHtml += unkErrorThisShop;
                        hasContent = true;
                    }
                }
                unknownErrorHtml += "</div></div></div></div>";

                // The collapsible Unbekannte Fehler panel is added only if at least one group
                // produced text.
                if (hasError)
                {
                    result += unknownErrorHtml;
                }
            }
            result += "</div></p></div>";

            // hasContent is set by any known-error call, even one returning empty, and by any
            // unknown group that returns text.
            if (!hasContent)
            {
                return string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Plain-text counterpart of GenerateHtmlBody: a ##### separator and a marketplace and shop
        /// line, then one section per known code and an Unbekannte Fehler section with one block
        /// per distinct message. It does not touch errorShops. It returns empty for a shop without
        /// entries or when no section has text, and the caller uses that to decide whether to
        /// report at all.
        /// </summary>
        public static string GeneratePlainBody(DatabaseConnector unicorn, UShop uShop, Dictionary<UShop, Dictionary<long, List<UArtikel>>> globalKnownErrors, Dictionary<UShop, Dictionary<UArtikel, string>> globalUnknownErrors)
        {
            StringBuilder result = new StringBuilder();
            if ((!globalKnownErrors.ContainsKey(uShop) || globalKnownErrors[uShop].Count == 0)
                && (!globalUnknownErrors.ContainsKey(uShop) || globalUnknownErrors[uShop].Count == 0))
            {
                return string.Empty;
            }

            result.AppendLine(string.Format("#####"));
            result.AppendLine(string.Format(""));
            result.AppendLine(string.Format("Marktplatz: {0} - Shop: {1}", uShop.Marketplace, uShop.Name));
            result.AppendLine(string.Format(""));
            result.AppendLine(string.Format(""));

            bool hasContent = false;

            if (globalKnownErrors.ContainsKey(uShop))
            {
                var errorList = globalKnownErrors[uShop];
                foreach (var knownError in errorList)
                {
                    var temp = GeneratePlainKnownError(unicorn, uShop, knownError.Key, knownError.Value);
                    // Unlike in the HTML version, a known-error section only counts as content
                    // when it actually returned text.
                    if (temp.HasContent())
                    {
                        result.Append(temp);
                        hasContent = true;
                    }
                }
            }
            if (globalUnknownErrors.ContainsKey(uShop))
            {
                var uArticleByText = new Dictionary<string, List<UArtikel>>();
                foreach (var unknownError in globalUnknownErrors[uShop])
                {
                    if (!uArticleByText.ContainsKey(unknownError.Value))
                    {
                        uArticleByText.Add(unknownError.Value, new List<UArtikel>());
                    }
                    uArticleByText[unknownError.Value].Add(unknownError.Key);
                }

                // The unknown-errors heading is buffered separately and appended only if one of
                // the groups has text.
                var unknownErrorPlain = new StringBuilder();
                unknownErrorPlain.AppendLine(string.Format(""));
                unknownErrorPlain.AppendLine(string.Format("---"));
                unknownErrorPlain.AppendLine(string.Format(""));
                unknownErrorPlain.AppendLine(string.Format("Unbekannte Fehler:"));

                var hasError = false;
                foreach (var uArticleNew in uArticleByText)
                {
                    var unkErrorThisShop = GeneratePlainUnknownError(unicorn, uShop, uArticleNew.Key, uArticleNew.Value);
                    if (unkErrorThisShop.HasContent())
                    {
                        hasError = true;
                        unknownErrorPlain.Append(unkErrorThisShop);
                        hasContent = true;
                    }
                }
                if (hasError)
                {
                    result.Append(unknownErrorPlain);
                }
            }
            if (!hasContent)
            {
                return string.Empty;
            }
            return result.ToString();
        }

        /// <summary>
        /// Renders one known error code as a collapsible panel listing the affected articles. The
        /// code goes through Convert.ToInt32, which throws OverflowException for values outside the
        /// int range. Codes with no ItemError entry, with Code &lt;= 0 or with LookUp false give an
        /// empty string, and so does a list in which no article resolves.
        /// </summary>
        public static string GenerateHtmlKnownError(DatabaseConnector unicorn, UShop uShop, long errorId, List<UArtikel> uArtikelList, bool first)
        {
            string result = string.Empty;
            List<Artikel> artikelList = new List<Artikel>();
            if (uArtikelList.Count > 0)
            {
                var error = ItemError.GetFromId(Convert.ToInt32(errorId));
                if (error == null || error.Code <= 0 || error.LookUp == false)
                {
                    return string.Empty;
                }
                result = ("<div class=\"panel panel-default\"><div class=\"panel-heading\"><span class=\"label label-danger\">ID: {0}</span> &nbsp; <a class=\"panel-title\""
                + " data-toggle=\"collapse\" data-parent=\"#shopid-{1}-collapse\" href=\"#shopid-{1}-collapse-bekannt-{0}\">{2}</a></div>")
                .FormatString(error.Code, uShop.Id, error.Message);
                // first adds the in class, so this panel opens expanded.
                result += "<div id=\"shopid-{1}-collapse-bekannt-{0}\" class=\"panel-collapse collapse{2}\">"
                    .FormatString(error.Code, uShop.Id, first ? " in" : string.Empty);

                result += "<div class=\"panel-body\">";

                // The description falls back to a fixed German note when empty. The help button
                // uses the error's own link when it has a URL, and otherwise a support search for
                // the code.
                result += "<div class=\"alert alert-dismissable alert-danger\">{0}</div>".FormatString(error.Description.HasContent() ? error.Description : "Momentan ist keine detaillierte Fehlerbeschreibung verfügbar.");
                if (error.Link != null && error.Link.Url.HasContent())
                {
                    result += "<a href=\"{0}\" target=\"_blank\"><button type=\"button\" class=\"btn btn-success btn-default\">Online Hilfe zu diesem Fehler</button></a><br /><br />"
                        .FormatString(error.Link.Url);
                }
                else
                {
                    result += "<a href=\"{0}\" target=\"_blank\"><button type=\"button\" class=\"btn btn-success btn-default\">Online Hilfe zu diesem Fehler</button></a><br /><br />"
                        .FormatString("https://portal.vendorsoft.example/support/search?term={0}".FormatString(error.Code));
                }

                result += "Folgende Artikel sind betroffen:";
                result += "<ul>";

                // Article details come from the shop's wawi database. At or below the version
                // threshold, the older TArtikel2 table is queried by KArtikel; otherwise TArtikel
                // is queried by Id, with Land.DE as the tax country. One query runs per article,
                // and articles for which CreateArtikel returns null are dropped.
                DatabaseConnector.DoWithWawi(unicorn, uShop, wawi =>
                {
                    if (TVersion.GetVersion(wawi, uShop) <= new Version("0.9.9923"))
                    {
                        try
                        {
                            artikelList = uArtikelList.Select(uArtikel => wawi.Select<TArtikel2>()
                            .Where(TArtikel2.Columns.KArtikel, uArtikel.WawiArtId)
                            .ExecuteFirst())
                            .Select(tArtikel => CreateArtikel(wawi, unicorn, uShop, tArtikel)).Where(artikel => artikel != null).ToList();
                        }
                        catch (Exception e)
                        {
                            // Any lookup failure is only logged. The assignment never happens, so
                            // artikelList stays empty and the whole code renders as an empty
                            // string.
                            Log.Warning(e);
                        }
                    }
                    else
                    {
                        try
                        {
                            artikelList = uArtikelList.Select(uArtikel => wawi.Select<TArtikel>()
                            .Where(TArtikel.Columns.Id, uArtikel.WawiArtId)
                            .ExecuteFirst())
                            .Select(tArtikel => CreateArtikel(wawi, unicorn, uShop, tArtikel, Land.DE)).Where(artikel => artikel != null).ToList();
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }
                });

                foreach (var artikel in artikelList)
                {
                    // Name and article number are HTML-encoded here.
                    result += "<li>{0} (ArtNr: {1})</li>".FormatString(HtmlText(artikel.Name), HtmlText(artikel.ArtikelNummer));
                }

                result += "</ul></div></div></div>";
            }
            // An error code whose articles all failed to resolve is removed entirely rather than
            // shown with an empty list.
            if (artikelList.Count <= 0) result = string.Empty;
            return result;
        }

        /// <summary>
        /// Plain-text version of GenerateHtmlKnownError, with the same lookups, the same skip rules
        /// and an empty result when no article resolves; only the output format differs.
        /// </summary>
        public static string GeneratePlainKnownError(DatabaseConnector unicorn, UShop uShop, long errorId, List<UArtikel> uArtikelList)
        {
            StringBuilder result = new StringBuilder();
            List<Artikel> artikelList = new List<Artikel>();
            if (uArtikelList.Count > 0)
            {
                var error = ItemError.GetFromId(Convert.ToInt32(errorId));
                if (error == null || error.Code <= 0 || error.LookUp == false)
                {
                    return string.Empty;
                }
                result.AppendLine(string.Format(""));
                result.AppendLine(string.Format("---"));
                result.AppendLine(string.Format(""));
                result.AppendLine(string.Format("Error ID: {0} - {1}", error.Code, error.Message));
                result.AppendLine(string.Format(""));

                // HTML line breaks in the description become spaces, and one pass then shortens
                // double spaces. Example: Line one<br>Line two becomes Line one Line two.
                result.AppendLine(string.Format("{0}", (error.Description.HasContent() ? error.Description.Replace("<br>", " ").Replace("<br >", " ").Replace("<br/>", " ").Replace("<br />", " ").Replace("  ", " ") : "Momentan ist keine detaillierte Fehlerbeschreibung verfügbar.")));
                if (error.Link != null && error.Link.Url.HasContent())
                {
                    result.AppendLine(string.Format("Online Hilfe zu diesem Fehler: {0}", error.Link.Url));
                }
                else
                {
                    result.AppendLine(string.Format("Online Hilfe zu diesem Fehler: {0}", "https://portal.vendorsoft.example/support/search?term={0}".FormatString(error.Code)));
                }

                result.AppendLine(string.Format(""));
                result.AppendLine(string.Format("Folgende Artikel sind betroffen:"));

                DatabaseConnector.DoWithWawi(unicorn, uShop, wawi =>
                {
                    if (TVersion.GetVersion(wawi, uShop) <= new Version("0.9.9923"))
                    {
                        try
                        {
                            artikelList = uArtikelList.Select(uArtikel => wawi.Select<TArtikel2>()
                            .Where(TArtikel2.Columns.KArtikel, uArtikel.WawiArtId)
                            .ExecuteFirst())
                            .Select(tArtikel => CreateArtikel(wawi, unicorn, uShop, tArtikel)).Where(artikel => artikel != null).ToList();
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }
                    else
                    {
                        try
                        {
                            artikelList = uArtikelList.Select(uArtikel => wawi.Select<TArtikel>()
                            .Where(TArtikel.Columns.Id, uArtikel.WawiArtId)
                            .ExecuteFirst())
                            .Select(tArtikel => CreateArtikel(wawi, unicorn, uShop, tArtikel, Land.DE)).Where(artikel => artikel != null).ToList();
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }
                });

                foreach (var artikel in artikelList)
                {
                    // Values are written as they are, without encoding, since this is plain text.
                    result.AppendLine(string.Format("- {0} (ArtNr: {1})", artikel.Name, artikel.ArtikelNummer));
                }
            }
            if (artikelList.Count <= 0) result = new StringBuilder(string.Empty);
            return result.ToString();
        }

        /// <summary>
        /// Renders one group of articles sharing the same unknown message. The parameter groupNumber only
        /// chooses between the body and footer styles. The message text is HTML-encoded.
        /// </summary>
        public static string GenerateHtmlUnknownError(DatabaseConnector unicorn, UShop uShop, string errorText, List<UArtikel> uArtikelList, int groupNumber)
        {
            // Example of the style choice: the first group of a shop (groupNumber 1) gets
            // panel-footer, and the second (2) gets panel-body. If no article in the group
            // resolves, the whole block is dropped, including the message line.
            string result = string.Empty;
            List<Artikel> artikelList = new List<Artikel>();
            if (uArtikelList.Count > 0)
            {
                result = "<div class=\"panel-{1}\"><div class=\"alert alert-dismissable alert-danger\">{0}</div>".FormatString(HtmlText(errorText), (groupNumber % 2) == 0 ? "body" : "footer");

                result += "Folgende Artikel sind betroffen:";
                result += "<ul>";

                // The version switch and the per-article lookup match GenerateHtmlKnownError;
                // failures are logged and leave the list empty.
                DatabaseConnector.DoWithWawi(unicorn, uShop, wawi =>
                {
                    if (TVersion.GetVersion(wawi, uShop) <= new Version("0.9.9923"))
                    {
                        try
                        {
                            artikelList = uArtikelList.Select(uArtikel => wawi.Select<TArtikel2>()
                            .Where(TArtikel2.Columns.KArtikel, uArtikel.WawiArtId)
                            .ExecuteFirst())
                            .Select(tArtikel => CreateArtikel(wawi, unicorn, uShop, tArtikel)).Where(artikel => artikel != null).ToList();
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }
                    else
                    {
                        try
                        {
                            artikelList = uArtikelList.Select(uArtikel => wawi.Select<TArtikel>()
                            .Where(TArtikel.Columns.Id, uArtikel.WawiArtId)
                            .ExecuteFirst())
                            .Select(tArtikel => CreateArtikel(wawi, unicorn, uShop, tArtikel, Land.DE)).Where(artikel => artikel != null).ToList();
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }
                });

                foreach (var artikel in artikelList)
                {
                    result += "<li>{0} (ArtNr: {1})</li>".FormatString(HtmlText(artikel.Name), HtmlText(artikel.ArtikelNummer));
                }

                result += "</ul></div>";
            }
            if (artikelList.Count <= 0) result = string.Empty;
            return result;
        }

        /// <summary>
        /// Plain-text version of one unknown-error group: a --- separator, the raw message and one
        /// dash line per resolved article. It is empty when no article resolves.
        /// </summary>
        public static string GeneratePlainUnknownError(DatabaseConnector unicorn, UShop uShop, string errorText, List<UArtikel> uArtikelList)
        {
            StringBuilder result = new StringBuilder();
            List<Artikel> artikelList = new List<Artikel>();
            if (uArtikelList.Count > 0)
            {
                result.AppendLine(string.Format(""));
                result.AppendLine(string.Format("---"));
                result.AppendLine(string.Format(""));
                result.AppendLine(string.Format("{0}", errorText));
                result.AppendLine(string.Format(""));
                result.AppendLine(string.Format("Folgende Artikel sind betroffen:"));

                DatabaseConnector.DoWithWawi(unicorn, uShop, wawi =>
                {
                    if (TVersion.GetVersion(wawi, uShop) <= new Version("0.9.9923"))
                    {
                        try
                        {
                            artikelList = uArtikelList.Select(uArtikel => wawi.Select<TArtikel2>()
                            .Where(TArtikel2.Columns.KArtikel, uArtikel.WawiArtId)
                            .ExecuteFirst())
                            .Select(tArtikel => CreateArtikel(wawi, unicorn, uShop, tArtikel)).Where(artikel => artikel != null).ToList();
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }
                    else
                    {
                        try
                        {
                            artikelList = uArtikelList.Select(uArtikel => wawi.Select<TArtikel>()
                            .Where(TArtikel.Columns.Id, uArtikel.WawiArtId)
                            .ExecuteFirst())
                            .Select(tArtikel => CreateArtikel(wawi, unicorn, uShop, tArtikel, Land.DE)).Where(artikel => artikel != null).ToList();
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }
                });

                foreach (var artikel in artikelList)
                {
                    result.AppendLine(string.Format("- {0} (ArtNr: {1})", artikel.Name, artikel.ArtikelNummer));
                }
            }
            if (artikelList.Count <= 0) result = new StringBuilder(string.Empty);
            return result.ToString();
        }

        /// <summary>
        /// Wraps CreateMinimumArtikel for newer databases, passing empty language and feature
        /// lists, 1 and the tax country. An ArgumentException yields null, which the callers filter
        /// out. Other exceptions reach the callers' try blocks, which log them and drop the whole
        /// list.
        /// </summary>
        public static Artikel CreateArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, TArtikel tArtikel, Land steuerRelevantesLand)
        {
            try
            {
                return Draderel.Wawi.JTL.NewTable.TArtikel.CreateMinimumArtikel(wawi, unicorn, shop, tArtikel, new List<Sprache>(), new List<Features>(), 1, steuerRelevantesLand);
            }
            catch (ArgumentException) { }
            return null;
        }

        /// <summary>
        /// Converts any value to text and HTML-encodes it; null becomes an empty string through
        /// Convert.ToString.
        /// </summary>
        private static string HtmlText(object value)
        {
            return System.Net.WebUtility.HtmlEncode(Convert.ToString(value));
        }

        /// <summary>
        /// Overload for databases at or below the version threshold. It uses the older TArtikel2
        /// mapping without a tax country and follows the same null-on-ArgumentException rule.
        /// </summary>
        public static Artikel CreateArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, TArtikel2 tArtikel)
        {
            try
            {
                return Draderel.Wawi.JTL.Table.TArtikel2.CreateMinimumArtikel(wawi, unicorn, shop, tArtikel, new List<Sprache>(), new List<Features>(), 1);
            }
            catch (ArgumentException) { }
            return null;
        }
    }
}
