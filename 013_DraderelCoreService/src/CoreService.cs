/*
 * Entry point of the core Windows service. Before starting the service, it loads the stored
 * application settings and the licence e-mail address, then probes internet reachability. Counters
 * persisted in the settings decide when to mail warnings about being offline, a blocking firewall,
 * or missing program files. If the probe reports anything other than free communication, the
 * problem text or a zero code is handed to ExitEnvironment; otherwise the counters are reset. It
 * then tags the error-reporting helper with licence data and registers a process-wide
 * unhandled-exception handler, which shares and reloads the local settings variable through its
 * closure, before the service itself is run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Threading;
using System.ServiceProcess;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Data;
using Draderel.Scheduler.Tasks;
using Draderel.Common.Logging;
using Draderel.Common;
using Draderel.Common.Settings;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Database.Licence;
using Draderel.Common.Utils;
using Draderel.Common.Exceptions;
using Draderel.Addon;
using Draderel.Licence;
using Draderel.Updater;
using Draderel.Utils;
using Newtonsoft.Json;
using Draderel.Common.Database;

namespace Draderel.Core.Service
{
    public partial class CoreService : ServiceExpander
    {
        #region [ Constants ]

        public const int ShutdownCountdown = 10;
        #endregion

        #region [ Fields ]

        /// <summary>
        /// The stop, restart and stopped flags are volatile, so a write made on one thread is seen
        /// by reads on other threads without a lock.
        /// </summary>
        private volatile bool awaitingStop;

        private volatile bool awaitingRestart;

        private volatile bool stopped;
        
        /// <summary>
        /// Background thread references are kept in volatile fields, so code that checks or
        /// replaces a reference from another thread reads the latest one.
        /// </summary>
        private volatile Thread threadWatchdog;

        private volatile Thread threadMonitorActivity;

        private volatile Thread threadUploadLog;

        private volatile Thread threadExit;

        private volatile Thread threadOptimizeDatabase;

        private volatile Thread threadCloseDuplicateApplications;

        private volatile Thread threadClearUTask;

        /// <summary>
        /// Volatile like the thread fields, so a replaced parameter object becomes visible to every
        /// thread that reads the field afterwards.
        /// </summary>
        private volatile CoreParameter coreParameter;
        
        /// <summary>
        /// Static and shared by all instances; DateTime is a struct and cannot be declared
        /// volatile, so this field has none of the cross-thread visibility the fields above have.
        /// </summary>
        private static DateTime lastModifyWorkerCountLoad;
        #endregion

        #region [ Methods ]
        
        /// <summary>
        /// Runs the start-up checks in a fixed order: settings and licence load, online probe with
        /// counter bookkeeping and warning mails, error-reporting identity, exception handler, and
        /// finally the service run. Each database step sits in an empty catch, so a failing
        /// database does not stop start-up; it only leaves settings null or the licence mail at its
        /// initial value.
        /// </summary>
        public static void Main()
        {
            // Stays null if loading fails; later steps that change counters or read the warning
            // address first check for null, so without settings no counter is persisted.
            ApplicationSettings settings = null;
            try
            {
                // DoWith runs the lambda against a connection opened with the given login object;
                // the lambda writes into the captured local, which is how the result leaves the
                // call.
                DatabaseConnector.DoWith((DatabaseConnector unicorn) =>
                {
                    settings = SettingsConnector.LoadSettings(unicorn);
                }, new UnicornLogin());
            }
            catch { }

            // Used as the fallback recipient when the settings hold no usable warning address.
            string licencemail = string.Empty;

            try
            {
                DatabaseConnector.DoWith((DatabaseConnector licence) =>
                {
                    licencemail = Licence.Lic.GetEMail(licence);
                }, new LicenceLogin());
            }
            catch { }
            
            // The resulting state drives everything below: Offline and PingBlocked raise their own
            // counter, any state other than Free leads to ExitEnvironment, and only Free resets
            // the counters.
            OnlineState isUserOnline = Licence.Gateway.CheckCommunication();

            string pingProblemInfo = string.Empty;
            // Only Offline and PingBlocked get a message here; any other non-Free state leaves
            // pingProblemInfo empty, which later sends that path to ExitEnvironment(0) instead of
            // the text overload.
            switch (isUserOnline)
            {
                case OnlineState.Offline:
                    pingProblemInfo = "Der PC / Server scheint offline zu sein,\r\n                        oder ein Proxy blockiert die Verbindung für unicorn 2.\r\n\r\n                        Bitte prüfen Sie die Internetverbindung und etwaige Proxies und\r\n                        sorgen Sie dafür, dass unicorn 2 problemlos mit dem Internet kommunizieren kann.";

                    if (settings != null)
                    {
                        // One increment per start that finds the machine offline; for example, a
                        // stored value of 2 becomes 3 and, once saved, triggers the offline mail
                        // further down.
                        settings.PingProblemCounter += 1;

                        try
                        {
                            DatabaseConnector.DoWith((DatabaseConnector unicorn) =>
                            {
                                // The counter only survives to the next start if this save
                                // succeeds; a failure is swallowed and the in-memory value is
                                // still used for the mail check below.
                                SettingsConnector.SaveSettings(unicorn, "Core", settings, false);
                            }, new UnicornLogin());
                        }
                        catch{}
                    }

                    Log.Warning(pingProblemInfo);
                    break;

                case OnlineState.PingBlocked:
                    pingProblemInfo = "Eine Firewall scheint die Verbindung zu den benötigten Servern\r\n                        für unicorn 2 zu blockieren.\r\n\r\n                        Bitte setzen Sie folgende Ausnahmen / Erlaubnisse in die Firewall:\r\n                        help.example/firewall";

                    if (settings != null)
                    {
                        // Same bookkeeping as the offline branch, but on the separate firewall
                        // counter, so the two problems are counted independently.
                        settings.FirewallProblemCounter += 1;

                        try
                        {
                            DatabaseConnector.DoWith((DatabaseConnector unicorn) =>
                            {
                                SettingsConnector.SaveSettings(unicorn, "Core", settings, false);
                            }, new UnicornLogin());
                        }
                        catch { }
                    }

                    Log.Warning(pingProblemInfo);
                    break;
            }

            try
            {

                // Free is the only state that skips the mails and the exit call; every other state
                // falls into this branch.
                if (isUserOnline != OnlineState.Free)
                {
                    if (settings != null)
                    {
                        // Mails go out only when the counter is exactly 3, 6 or 9, so a
                        // persistently offline machine gets at most three such mails; from 10
                        // upwards no value matches until a Free start resets the counter to 0.
                        if (settings.PingProblemCounter == 3 || settings.PingProblemCounter == 6 || settings.PingProblemCounter == 9)
                        {
                            string subjectText = string.Empty;
                            // Despite its name, this builder holds the full plain-text letter,
                            // with salutation and closing, and is used as the mail body; the
                            // subject line is the fixed string set on the Mailer.
                            StringBuilder subjectSB = new StringBuilder();
                            subjectSB.AppendLine(string.Format("Sehr geehrter Anwender, sehr geehrte Anwenderin,"));
                            subjectSB.AppendLine(string.Format(""));
                            subjectSB.AppendLine(string.Format("wir möchten Sie hiermit informieren, dass unicorn 2 nachfolgendes Problem festgestellt hat:"));
                            subjectSB.AppendLine(string.Format(""));
                            subjectSB.AppendLine(string.Format("Der PC / Server scheint offline zu sein, oder ein Proxy blockiert die Verbindung für unicorn 2."));
                            subjectSB.AppendLine(string.Format("Bitte prüfen Sie die Internetverbindung und etwaige Proxies und sorgen Sie dafür,"));
                            subjectSB.AppendLine(string.Format("dass unicorn 2 problemlos mit dem Internet kommunizieren kann."));
                            subjectSB.AppendLine(string.Format(""));
                            subjectSB.AppendLine(string.Format("Mit freundlichen Grüßen"));
                            subjectSB.AppendLine(string.Format("und den besten Wünschen,"));
                            subjectSB.AppendLine(string.Format(""));
                            subjectSB.AppendLine(string.Format("telmevik software"));
                            subjectText = subjectSB.ToString();

                            string mailtext = string.Empty;
                            // The shorter HTML fragment with <br> breaks, passed to
                            // GenerateHtmlFromTemplate together with the salutation to build the
                            // HTML part.
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine(string.Format("wir möchten Sie hiermit informieren, dass unicorn 2 nachfolgendes Problem festgestellt hat:<br><br>"));
                            sb.AppendLine(string.Format("Der PC / Server scheint offline zu sein, oder ein Proxy blockiert die Verbindung für unicorn 2.<br>"));
                            sb.AppendLine(string.Format("Bitte prüfen Sie die Internetverbindung und etwaige Proxies und sorgen Sie dafür,<br>"));
                            sb.AppendLine(string.Format("dass unicorn 2 problemlos mit dem Internet kommunizieren kann."));
                            mailtext = sb.ToString();

                            // Recipients come from MailWarningMail. With a ';' it is split and
                            // each piece containing '@' is trimmed, so "a@x; b@y;" yields "a@x"
                            // and "b@y", while the empty trailing piece is dropped. Without a ';',
                            // a blank value or one lacking '@' falls back to the licence address.
                            List<string> mailaddresses = new List<string>();
                            if (settings != null)
                            {
                                if (settings.MailWarningMail.Contains(";"))
                                {
                                    string[] addresses = settings.MailWarningMail.Split(';');
                                    mailaddresses.AddRange(addresses.Where(mailAddy => mailAddy.Contains("@")).Select(mailAddy => mailAddy.Replace(";", string.Empty).Trim()));
                                }
                                else
                                {
                                    // The single-address case is taken as it stands, untrimmed,
                                    // once it has content and contains '@'.
                                    if (!settings.MailWarningMail.Trim().HasContent() || !settings.MailWarningMail.Contains("@"))
                                    {
                                        mailaddresses.Add(licencemail);
                                    }
                                    else
                                    {
                                        mailaddresses.Add(settings.MailWarningMail);
                                    }
                                }
                            }
                            else
                            {
                                mailaddresses.Add(licencemail);
                            }

                            // The single-address and fallback paths always add one entry, so this
                            // check can only fail when a ';'-separated list contains no piece with
                            // '@'.
                            if (mailaddresses.Count > 0)
                            {
                                // SMTP on port 587 with credentials read from the application
                                // configuration keys SmtpLogin and SmtpPassword.
                                Mailer m = new Mailer()
                                {
                                    from = "noreply@vendor.example",
                                    to = mailaddresses,
                                    subject = "unicorn 2 - PC / Server offline oder durch Proxy blockiert",
                                    textPlain = subjectText,
                                    server = "mailout.vendor.example",
                                    port = 587,
                                    login = System.Configuration.ConfigurationManager.AppSettings["SmtpLogin"],
                                    pass = System.Configuration.ConfigurationManager.AppSettings["SmtpPassword"]
                                };

                                m.GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin,", mailtext);
                                // The return value is not checked here, so a failed send is
                                // neither retried nor recorded; the counter has already been
                                // stored.
                                m.Send();
                            }

                        }
                        // Firewall variant of the block above: same 3/6/9 thresholds, same
                        // recipient resolution, different subject and text, and an HTML link in
                        // the fragment.
                        if (settings.FirewallProblemCounter == 3 || settings.FirewallProblemCounter == 6 || settings.FirewallProblemCounter == 9)
                        {
                            string subjectText = string.Empty;
                            StringBuilder subjectSB = new StringBuilder();
                            subjectSB.AppendLine(string.Format("Sehr geehrter Anwender, sehr geehrte Anwenderin,"));
                            subjectSB.AppendLine(string.Format(""));
                            subjectSB.AppendLine(string.Format("wir möchten Sie hiermit informieren, dass unicorn 2 nachfolgendes Problem festgestellt hat:"));
                            subjectSB.AppendLine(string.Format(""));
                            subjectSB.AppendLine(string.Format("Eine Firewall scheint die Verbindung zu den benötigten Servern"));
                            subjectSB.AppendLine(string.Format("für unicorn 2 zu blockieren."));
                            subjectSB.AppendLine(string.Format(""));
                            subjectSB.AppendLine(string.Format("Bitte setzen Sie folgende Ausnahmen / Erlaubnisse in die Firewall:"));
                            subjectSB.AppendLine(string.Format("help.example/firewall"));
                            subjectSB.AppendLine(string.Format(""));
                            subjectSB.AppendLine(string.Format("Mit freundlichen Grüßen"));
                            subjectSB.AppendLine(string.Format("und den besten Wünschen,"));
                            subjectSB.AppendLine(string.Format(""));
                            subjectSB.AppendLine(string.Format("telmevik software"));
                            subjectText = subjectSB.ToString();

                            string mailtext = string.Empty;
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine(string.Format("wir möchten Sie hiermit informieren, dass unicorn 2 nachfolgendes Problem festgestellt hat:<br><br>"));
                            sb.AppendLine(string.Format("Eine Firewall scheint die Verbindung zu den benötigten Servern für unicorn 2 zu blockieren.<br>"));
                            sb.AppendLine(string.Format("Bitte setzen Sie folgende Ausnahmen / Erlaubnisse in die Firewall:<br>"));
                            sb.AppendLine(string.Format("<a href=\"http://help.example/firewall\">help.example/firewall</a>"));
                            mailtext = sb.ToString();

                            // Identical recipient rules to the offline mail: split on ';' and keep
                            // pieces with '@', otherwise one address or the licence fallback.
                            List<string> mailaddresses = new List<string>();
                            if (settings != null)
                            {
                                if (settings.MailWarningMail.Contains(";"))
                                {
                                    string[] addresses = settings.MailWarningMail.Split(';');
                                    mailaddresses.AddRange(addresses.Where(mailAddy => mailAddy.Contains("@")).Select(mailAddy => mailAddy.Replace(";", string.Empty).Trim()));
                                }
                                else
                                {
                                    if (!settings.MailWarningMail.Trim().HasContent() || !settings.MailWarningMail.Contains("@"))
                                    {
                                        mailaddresses.Add(licencemail);
                                    }
                                    else
                                    {
                                        mailaddresses.Add(settings.MailWarningMail);
                                    }
                                }
                            }
                            else
                            {
                                mailaddresses.Add(licencemail);
                            }

                            if (mailaddresses.Count > 0)
                            {
                                Mailer m = new Mailer()
                                {
                                    from = "noreply@vendor.example",
                                    to = mailaddresses,
                                    subject = "unicorn 2 - Firewall blockiert Kommunikation",
                                    textPlain = subjectText,
                                    server = "mailout.vendor.example",
                                    port = 587,
                                    login = System.Configuration.ConfigurationManager.AppSettings["SmtpLogin"],
                                    pass = System.Configuration.ConfigurationManager.AppSettings["SmtpPassword"]
                                };

                                m.GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin,", mailtext);
                                // As with the offline mail, the result of Send is ignored and
                                // nothing is persisted afterwards.
                                m.Send();
                            }

                        }
                    }

                    #region draderel schließen
                    // The text overload is used when the switch produced a message (Offline or
                    // PingBlocked); any other non-Free state gets exit code 0.
                    if (!string.IsNullOrEmpty(pingProblemInfo))
                    {
                        ExitEnvironment(pingProblemInfo);
                    }
                    else
                    {
                        ExitEnvironment(0);
                    }
                    #endregion
                }
                else
                {
                    // A Free start clears both counters, so the 3/6/9 mail cycle starts over the
                    // next time a problem appears.
                    if (settings != null)
                    {
                        settings.PingProblemCounter = 0;
                        settings.FirewallProblemCounter = 0;

                        try
                        {
                            DatabaseConnector.DoWith((DatabaseConnector unicorn) =>
                            {
                                SettingsConnector.SaveSettings(unicorn, "Core", settings, false);
                            }, new UnicornLogin());
                        }
                        catch { }
                    }
                }

                // ClrProblemCounter is not raised in this method; it is only read here and reset
                // after a successful mail, so three or more recorded problems trigger one mail per
                // start until a send succeeds.
                if (settings != null && settings.ClrProblemCounter >= 3)
                {
                    // mail an kunden
                    string subject = string.Empty;
                    StringBuilder sbSubject = new StringBuilder();
                    sbSubject.AppendLine(string.Format("Sehr geehrter Anwender, sehr geehrte Anwenderin,"));
                    sbSubject.AppendLine(string.Format(""));
                    sbSubject.AppendLine(string.Format("unicorn 2 hat festgestellt, dass Programmdateien fehlen oder blockiert wurden, bzw. in Quarantäne verschoben wurden."));
                    sbSubject.AppendLine(string.Format("Um einen reibungslosen Abgleich mit den angebundenen Marktplätzen sicherstellen zu können, führen Sie bitte folgende"));
                    sbSubject.AppendLine(string.Format("Anleitung auf dem PC / Server aus, wo unicorn 2 installiert ist / ausgeführt wird:"));
                    sbSubject.AppendLine(string.Format(""));
                    sbSubject.AppendLine(string.Format("1. Halten Sie beide unicorn 2 Dienste an und schließen Sie die etwaige offene unicorn 2 Konfigurationsoberfläche"));
                    sbSubject.AppendLine(string.Format("2. Fügen Sie das komplette unicorn 2 Programmverzeichnis als Ausnahme in Ihren AntiViren - Programmen hinzu"));
                    // The local installation path is inserted so the recipient knows which
                    // directory to exempt.
                    sbSubject.AppendLine(string.Format("   ({0})", UnicornEnvironment.LocalPath));
                    sbSubject.AppendLine(string.Format("3. Updaten Sie unicorn 2 nach folgender Anleitung: http://help.example/manuellupdaten"));
                    sbSubject.AppendLine(string.Format(""));
                    sbSubject.AppendLine(string.Format("Abschließend starten Sie den betroffenen PC / Server einmal neu, danach sollten die Abgleiche wieder wie gewohnt ausgeführt werden."));
                    sbSubject.AppendLine(string.Format(""));
                    sbSubject.AppendLine(string.Format("Mit freundlichen Grüßen"));
                    sbSubject.AppendLine(string.Format("und den besten Wünschen,"));
                    sbSubject.AppendLine(string.Format(""));
                    sbSubject.AppendLine(string.Format("telmevik software"));
                    subject = sbSubject.ToString();

                    string info = string.Empty;
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(string.Format("unicorn 2 hat festgestellt, dass Programmdateien fehlen oder blockiert wurden, bzw. in Quarantäne verschoben wurden.<br>"));
                    sb.AppendLine(string.Format("Um einen reibungslosen Abgleich mit den angebundenen Marktplätzen sicherstellen zu können, führen Sie bitte folgende Anleitung auf dem PC / Server aus, wo unicorn 2 installiert ist / ausgeführt wird:<br><br>"));
                    sb.AppendLine(string.Format("1. Halten Sie beide unicorn 2 Dienste an und schließen Sie die etwaige offene unicorn 2 Konfigurationsoberfläche<br>"));
                    // Same path in the HTML fragment, placed in parentheses after the instruction.
                    sb.AppendLine(string.Format("2. Fügen Sie das komplette unicorn 2 Programmverzeichnis als Ausnahme in Ihren AntiViren - Programmen hinzu ({0})<br>", UnicornEnvironment.LocalPath));
                    sb.AppendLine(string.Format("3. Updaten Sie unicorn 2 nach folgender Anleitung: <a href=\"http://help.example/manuellupdaten\">help.example/manuellupdaten</a><br><br>"));
                    sb.AppendLine(string.Format("Abschließend starten Sie den betroffenen PC / Server einmal neu, danach sollten die Abgleiche wieder wie gewohnt ausgeführt werden."));
                    info = sb.ToString();

                    // Same recipient resolution as the online-problem mails, including the
                    // licence-address fallback.
                    List<string> mailaddresses = new List<string>();
                    if (settings != null)
                    {
                        if (settings.MailWarningMail.Contains(";"))
                        {
                            string[] addresses = settings.MailWarningMail.Split(';');
                            mailaddresses.AddRange(addresses.Where(mailAddy => mailAddy.Contains("@")).Select(mailAddy => mailAddy.Replace(";", string.Empty).Trim()));
                        }
                        else
                        {
                            if (!settings.MailWarningMail.Trim().HasContent() || !settings.MailWarningMail.Contains("@"))
                            {
                                mailaddresses.Add(licencemail);
                            }
                            else
                            {
                                mailaddresses.Add(settings.MailWarningMail);
                            }
                        }
                    }
                    else
                    {
                        mailaddresses.Add(licencemail);
                    }

                    if (mailaddresses.Count > 0)
                    {
                        Mailer m = new Mailer()
                        {
                            from = "noreply@vendor.example",
                            to = mailaddresses,
                            subject = "unicorn 2 - Programmdateien fehlerhaft, manuelles Update nötig",
                            textPlain = subject,
                            server = "mailout.vendor.example",
                            port = 587,
                            login = System.Configuration.ConfigurationManager.AppSettings["SmtpLogin"],
                            pass = System.Configuration.ConfigurationManager.AppSettings["SmtpPassword"]
                        };

                        m.GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin,", info);
                        // Unlike the other two mails, the counter is reset and saved only when
                        // Send reports success, so a failed send is tried again on the next start.
                        if (m.Send())
                        {
                            settings.ClrProblemCounter = 0;

                            try
                            {
                                DatabaseConnector.DoWith((DatabaseConnector unicorn) =>
                                {
                                    SettingsConnector.SaveSettings(unicorn, "Core", settings, false);
                                }, new UnicornLogin());
                            }
                            catch { }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception from mail building, sending or the exit call is logged as a
                // warning and start-up continues with the steps below.
                Log.Warning(ex);
            }

            try
            {
                // A second licence connection is opened because the identity fields need several
                // licence values, not just the address read earlier.
                DatabaseConnector.DoWith((DatabaseConnector licence) =>
                {
                    // The identity is set only when the licence has an e-mail address; otherwise
                    // the error-reporting helper keeps whatever defaults it has.
                    if (Licence.Lic.GetEMail(licence).HasContent())
                    {
                        Common.Raygun.EMail = Licence.Lic.GetEMail(licence);
                        Common.Raygun.Identifier = Licence.Lic.GetLicence(licence);
                        // Builds a display name of the form "{firm} ({owner}), KdNr: {number}"
                        // from three separate licence lookups.
                        Common.Raygun.FullName = string.Format("{0} ({1}), KdNr: {2}", Licence.Lic.GetFirma(licence), Licence.Lic.GetInhaber(licence), Licence.Lic.GetKdNr(licence));
                    }
                }, new LicenceLogin());
            }
            catch { }


            // Registered after the start-up checks, so it only sees exceptions that escape from
            // later code, chiefly the running service. Branches are tested in order:
            // SocketException, thread abort or interrupt, FileNotFoundException,
            // InvalidOperationException, and everything else.
            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                // Exact type comparison, so subclasses of SocketException do not match here and
                // fall through to the later branches.
                if (args.ExceptionObject.GetType() == typeof(SocketException))
                {
                    IPStatus isOnline = IPStatus.Unknown;
                    try
                    {
                        Ping ping = new Ping();
                        // Each probe waits at most 500 ms; an exception from Ping leaves isOnline
                        // unchanged instead of escaping the handler.
                        PingReply reply = ping.Send("google.de", 500);

                        if (reply != null)
                        {
                            isOnline = reply.Status;
                        }
                    }
                    catch { }

                    // A first successful ping means the internet is reachable, so the socket
                    // failure is treated as an unreachable server, logged with the extracted
                    // address and otherwise ignored.
                    if (isOnline == IPStatus.Success)
                    {
                        string sserrorid = "unknown";
                        try
                        {
                            SocketException soe = args.ExceptionObject as SocketException;
                            if (soe != null)
                            {
                                sserrorid = System.Text.RegularExpressions.Regex.Replace(soe.Message, @"[^-?\d+\.\:]", string.Empty);
                            }
                        }
                        catch { }
                        Log.Warning("CoreService", "Server was unreachable: " + sserrorid);
                        return; // wenn internet geht, ignorieren :)
                    }
                    else
                    {
                        // Second of up to four probes; a success here takes the else branch below
                        // and logs the server as unreachable.
                        try
                        {
                            Ping ping = new Ping();
                            PingReply reply = ping.Send("google.de", 500);

                            if (reply != null)
                            {
                                isOnline = reply.Status;
                            }
                        }
                        catch { }

                        // Third probe; a success at this stage again leads to the
                        // unreachable-server log.
                        if (isOnline != IPStatus.Success)
                        {
                            try
                            {
                                Ping ping = new Ping();
                                PingReply reply = ping.Send("google.de", 500);

                                if (reply != null)
                                {
                                    isOnline = reply.Status;
                                }
                            }
                            catch { }

                            // Fourth and last probe; only when it also fails is the
                            // missing-internet warning written.
                            if (isOnline != IPStatus.Success)
                            {
                                try
                                {
                                    Ping ping = new Ping();
                                    PingReply reply = ping.Send("google.de", 500);

                                    if (reply != null)
                                    {
                                        isOnline = reply.Status;
                                    }
                                }
                                catch { }

                                // After four failed probes, the exception is logged as a
                                // connectivity problem and not sent to error reporting.
                                if (isOnline != IPStatus.Success)
                                {
                                    Log.Warning("CoreService", "No connection to the Internet is currently available.");
                                    return; // wenn internet nicht geht, ignorieren :(
                                }
                            }
                            else
                            {
                                string sserrorid = "unknown";
                                try
                                {
                                    SocketException soe = args.ExceptionObject as SocketException;
                                    if (soe != null)
                                    {
                                        sserrorid = System.Text.RegularExpressions.Regex.Replace(soe.Message, @"[^-?\d+\.\:]", string.Empty);
                                    }
                                }
                                catch { }
                                Log.Warning("CoreService", "Server was unreachable: " + sserrorid);
                                return; // wenn internet geht, ignorieren :)
                            }
                        }
                        else
                        {
                            string sserrorid = "unknown";
                            try
                            {
                                SocketException soe = args.ExceptionObject as SocketException;
                                if (soe != null)
                                {
                                    sserrorid = System.Text.RegularExpressions.Regex.Replace(soe.Message, @"[^-?\d+\.\:]", string.Empty);
                                }
                            }
                            catch { }
                            Log.Warning("CoreService", "Server was unreachable: " + sserrorid);
                            return; // wenn internet geht, ignorieren :)
                        }
                    }
                }
                else if (args.ExceptionObject is ThreadAbortException || args.ExceptionObject is ThreadInterruptedException)
                {
                    // Thread aborts and interrupts are not logged or reported; the handler only
                    // calls ResetAbort.
                    Thread.ResetAbort();
                }
                else if (args.ExceptionObject is FileNotFoundException)
                {
                    // Missing files are logged, mailed about if settings can be loaded, and end
                    // with ExitEnvironment(0) whether or not the mail went out.
                    Log.Warning("Some files are missing, please update unicorn 2 manually: help.example/manuellupdaten");

                    try
                    {
                        DatabaseConnector.DoWith((DatabaseConnector unicorn) =>
                        {
                            // Reloads into the same settings variable captured from Main, so the
                            // handler works with fresh values instead of the start-up copy.
                            settings = SettingsConnector.LoadSettings(unicorn);
                        }, new UnicornLogin());
                    }
                    catch { }

                    if (settings != null)
                    {
                        try
                        {
                            string subject = string.Empty;
                            StringBuilder sbSubject = new StringBuilder();
                            sbSubject.AppendLine(string.Format("Sehr geehrter Anwender, sehr geehrte Anwenderin,"));
                            sbSubject.AppendLine(string.Format(""));
                            sbSubject.AppendLine(string.Format("unicorn 2 hat festgestellt, dass Programmdateien fehlen oder blockiert wurden, bzw. in Quarantäne verschoben wurden."));
                            sbSubject.AppendLine(string.Format("Um einen reibungslosen Abgleich mit den angebundenen Marktplätzen sicherstellen zu können, führen Sie bitte folgende"));
                            sbSubject.AppendLine(string.Format("Anleitung auf dem PC / Server aus, wo unicorn 2 installiert ist / ausgeführt wird:"));
                            sbSubject.AppendLine(string.Format(""));
                            sbSubject.AppendLine(string.Format("1. Halten Sie beide unicorn 2 Dienste an und schließen Sie die etwaige offene unicorn 2 Konfigurationsoberfläche"));
                            sbSubject.AppendLine(string.Format("2. Fügen Sie das komplette unicorn 2 Programmverzeichnis als Ausnahme in Ihren AntiViren - Programmen hinzu"));
                            sbSubject.AppendLine(string.Format("   ({0})", UnicornEnvironment.LocalPath));
                            sbSubject.AppendLine(string.Format("3. Updaten Sie unicorn 2 nach folgender Anleitung: http://help.example/manuellupdaten"));
                            sbSubject.AppendLine(string.Format(""));
                            sbSubject.AppendLine(string.Format("Abschließend starten Sie den betroffenen PC / Server einmal neu, danach sollten die Abgleiche wieder wie gewohnt ausgeführt werden."));
                            sbSubject.AppendLine(string.Format(""));
                            sbSubject.AppendLine(string.Format("Mit freundlichen Grüßen"));
                            sbSubject.AppendLine(string.Format("und den besten Wünschen,"));
                            sbSubject.AppendLine(string.Format(""));
                            sbSubject.AppendLine(string.Format("telmevik software"));
                            subject = sbSubject.ToString();

                            List<string> mailaddresses = new List<string>();
                            // Unlike the start-up mails, there is no licence-address fallback
                            // here: a single value is added exactly as stored, whatever its
                            // content.
                            if (settings.MailWarningMail.Contains(";"))
                            {
                                string[] addresses = settings.MailWarningMail.Split(';');
                                foreach (string mailAddy in addresses)
                                {
                                    if (mailAddy.Contains("@"))
                                    {
                                        mailaddresses.Add(mailAddy.Replace(";", string.Empty).Trim());
                                    }
                                }
                            }
                            else
                            {
                                mailaddresses.Add(settings.MailWarningMail);
                            }

                            // Only a plain-text body is sent; textHtml is set empty and no
                            // template is generated, unlike the start-up mails.
                            Mailer mail = new Mailer()
                            {
                                from = "noreply@vendor.example",
                                to = mailaddresses,
                                subject = "unicorn 2 - bitte manuell updaten!",
                                textHtml = string.Empty,
                                textPlain = subject,
                                server = "mailout.vendor.example",
                                port = 587,
                                login = System.Configuration.ConfigurationManager.AppSettings["SmtpLogin"],
                                pass = System.Configuration.ConfigurationManager.AppSettings["SmtpPassword"]
                            };
                            mail.Send();
                        }
                        catch { }
                    }
                    
                    // Runs after the mail attempt regardless of its outcome and even when settings
                    // could not be loaded.
                    ExitEnvironment(0);
                }
                else if (args.ExceptionObject is InvalidOperationException)
                {
                    InvalidOperationException ioe = null;
                    // The cast runs inside DoCatched with log level Never, so a failure leaves ioe
                    // null without writing a log entry.
                    ExceptionUtils.DoCatched(() => { ioe = args.ExceptionObject as InvalidOperationException; }, false, Log.LogLevel.Never);

                    try
                    {

                        // Only messages containing "enumeration", checked case-insensitively via
                        // ToLower, are handled; other InvalidOperationExceptions are dropped
                        // silently.
                        if (ioe != null && ioe.Message.ToLower().Contains("enumeration"))
                        {
                            DatabaseConnector.DoWith((DatabaseConnector unicorn) =>
                            {
                                settings = SettingsConnector.LoadSettings(unicorn);

                                if (settings != null)
                                {
                                    // Turns off image sorting in the stored settings; the
                                    // exception itself is not logged or reported.
                                    settings.SortImages = false;

                                    // Saved with the last argument true, whereas every other save
                                    // in this method passes false.
                                    SettingsConnector.SaveSettings(unicorn, "Core", settings, true);
                                }
                            }, new UnicornLogin());
                        }
                    }
                    catch { }
                }
                else
                {
                    // Any remaining exception type is logged at the highest severity and sent to
                    // error reporting, using the identity set above.
                    Log.Wtf("CoreService", "Unhandled Exception");
                    Log.Wtf(args.ExceptionObject as Exception);

                    Common.Raygun.Send(args.ExceptionObject as Exception);
                }
            };

            // The log identity is set only now, so entries written earlier in Main were logged
            // before this call.
            Log.Identity("Core");
            Log.Method();

            try
            {
                Log.Info("Running core service");

                // Runs the service with a new instance; exceptions escaping here are logged,
                // database exceptions at Error level and all others as Wtf, then rethrown so the
                // process still fails.
                Run(new CoreService());
            }
            catch (DatabaseException ex)
            {
                Log.Error(ex);

                throw;
            }
            catch (Exception ex)
            {
                Log.Wtf(ex);

                throw;
            }
        }
        #endregion
    }
}
