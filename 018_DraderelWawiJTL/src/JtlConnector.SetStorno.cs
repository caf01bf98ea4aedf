/*
 * Applies a marketplace cancellation to an order: it finds the matching unicorn order record,
 * marks the Wawi order as cancelled with the reason in its remark, and flags the unicorn record as
 * cancelled. When the Wawi order is already on a pick list, the Wawi order is left unchanged and
 * the conflict is logged and mailed to the licence address instead. After flagging, it may run the
 * configured workflow assembly for the cancellation event, then reports the cancellation to
 * statistics. The unicorn Canceled flag is the guard that keeps a cancellation from being applied
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Procedures;
using Draderel.Wawi.JTL.Table;
using TBestellung = Draderel.Wawi.JTL.NewTable.TBestellung;
using Draderel.Wawi.JTL.Views;
using Draderel.Wawi.JTL.Workflow;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Wawi.JTL
{
    /// <summary>
    /// Klasse als Brücke zwischen JTL und unicorn
    /// </summary>
    public partial class JtlConnector
    {
        /// <summary>
        /// Held as a System.Version, so the dotted string is parsed into numeric major, minor and
        /// build parts that compare part by part rather than as text.
        /// </summary>
        public static Version MinVersion = new Version("0.9.9924");

        /// <summary>
        /// Takes both database connectors and the incoming cancellation. The licence key is passed
        /// on to statistics, the shop settings control the workflow step, and licenceMail receives
        /// the pick-list warning mail.
        /// </summary>
        public virtual void SetStorno(
           DatabaseConnector wawi,
           DatabaseConnector unicorn,
           Storno storno,
           string licence,
           ShopSettings shopSettings,
           string licenceMail)
        {

            // If there is no unicorn record for this Shop, the order is ignored, so nothing is
            // touched in the Wawi either.
            UBestellung uBestellung = UBestellung.GetByShopId(unicorn, Shop, storno.Bestellung);
            if (uBestellung == null)
                return;



            // Runs only once per order: once SetCanceled below sets the flag, a repeated
            // cancellation for the same order skips this block. An exception thrown before that
            // point leaves the flag unset, so the next call tries again.
            if (!uBestellung.Canceled && storno.Bestellung.BestellStatus == Status.Storniert)
            {
                try
                {
                    //first check 'tbestellung'
                    TBestellung tBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, uBestellung.WawiOrderId).ExecuteFirst();
                    if (tBestellung == null)
                    {
                        //alternativ: wenn eine alte/andere Bestellung angefragt wurde, schauen ob es eine neue/gleiche in der tBestellung gibt
                        try
                        {
                            // A failure in this fallback lookup is swallowed and leaves
                            // tBestellung null; the unicorn record is still flagged cancelled
                            // below, without any Wawi change.
                            int newWawiOrderId = TBestellungAlt.GetNewWawiOrderId(wawi, uBestellung.WawiOrderId);
                            if (newWawiOrderId > 0)
                            {
                                tBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, newWawiOrderId).ExecuteFirst();
                            }
                        }
                        catch
                        {

                        }
                    }
                    if (tBestellung != null)
                    {
                        // An order found on a pick list is not changed in the Wawi; the else
                        // branch only writes a log entry and sends a mail.
                        if (!TPicklistePos.BestellungAufPickliste(wawi, storno.Bestellung))
                        {
                            tBestellung.Storno = 1;
                            // The reason is added to the existing remark with Environment.NewLine
                            // passed as the separator, so earlier remark text is kept.
                            tBestellung.Anmerkung = TextUtils.Append(tBestellung.Anmerkung, string.Format("Stornierungsgrund: {0}", storno.ReasonAsString), Environment.NewLine);

                            // Saves the Storno flag and remark, both set on the in-memory row just
                            // above, back to the Wawi through the procedure.
                            Procedures.Wawi.BestellungAendern(wawi, tBestellung, shopSettings, unicorn, Shop, storno.Bestellung);

                            // Customer cancellations are logged with a fixed German text; every
                            // other reason is logged with the reason string.
                            TLog.OrderChanged(wawi, storno.Bestellung, storno.Reason == StornoReason.CancelledByCustomer ? "Bestellung vom Kunden storniert" : string.Format("Stornierungsgrund: {0}", storno.ReasonAsString));
                        }
                        else
                        {
                            TLog.OrderChanged(wawi, storno.Bestellung, "Bestellung vom Kunden storniert, ACHTUNG: Bestellung war bereits auf Pickliste, ein Storno in der Wawi konnte daher nicht gesetzt werden!");

                            try
                            {
                                // ReSharper disable once UseObjectOrCollectionInitializer
                                var text = string.Empty;
                                // The plain-text body is built line by line; AppendLine ends each
                                // with a line break, and the empty format strings produce blank
                                // lines.
                                var stringBuilder = new StringBuilder();
                                stringBuilder.AppendLine(string.Format("Sehr geehrter Anwender, sehr geehrte Anwenderin,"));
                                stringBuilder.AppendLine(string.Format(""));
                                stringBuilder.AppendLine(string.Format("die Bestellung {0} vom {1} (Marktplatz: {2})", uBestellung.MarketplaceOrderId, uBestellung.OrderDate, uBestellung.Marketplace));
                                stringBuilder.AppendLine(string.Format("wurde storniert."));
                                stringBuilder.AppendLine(string.Format("In der Wawi existiert jedoch bereits eine Pickliste, auf der diese Bestellung aufgeführt ist,"));
                                stringBuilder.AppendLine(string.Format("weshalb ein Storno daher nicht automatisch in der Wawi gesetzt werden kann."));
                                stringBuilder.AppendLine(string.Format("Bitte achten Sie daher darauf, die stornierte Bestellung nicht auszuliefern."));
                                stringBuilder.AppendLine(string.Format(""));
                                stringBuilder.AppendLine(string.Format("Mit freundlichen Grüßen"));
                                stringBuilder.AppendLine(string.Format("und den besten Wünschen,"));
                                stringBuilder.AppendLine(string.Format(""));
                                stringBuilder.AppendLine(string.Format("telmevik software"));
                                text = stringBuilder.ToString();

                                // ReSharper disable once UseObjectOrCollectionInitializer
                                var html = string.Empty;
                                // The HTML part holds only the message lines, separated by
                                // line-break tags; the salutation is passed separately to
                                // GenerateHtmlFromTemplate.
                                var htmlBuilder = new StringBuilder();
                                htmlBuilder.AppendLine(string.Format("die Bestellung {0} vom {1} (Marktplatz: {2})<br>", uBestellung.MarketplaceOrderId, uBestellung.OrderDate, uBestellung.Marketplace));
                                htmlBuilder.AppendLine(string.Format("wurde storniert.<br>"));
                                htmlBuilder.AppendLine(string.Format("In der Wawi existiert jedoch bereits eine Pickliste, auf der diese Bestellung aufgeführt ist, weshalb ein Storno daher nicht automatisch in der Wawi gesetzt werden kann.<br>"));
                                htmlBuilder.AppendLine(string.Format("<b>Bitte achten Sie daher darauf, die stornierte Bestellung nicht auszuliefern.</b><br>"));
                                html = htmlBuilder.ToString();

                                // A failed send is only logged as a warning and does not stop the
                                // order from being flagged cancelled below.
                                try
                                {
                                    Mailer mailer = new Mailer();


                                    mailer.from = "noreply@order-notify.example";
                                    // licenceMail is the only recipient and is handed to the
                                    // mailer as given.
                                    mailer.to = new List<string> {licenceMail};
                                    mailer.subject = "unicorn 2 - Bestellung storniert die bereits auf Pickliste war!";
                                    mailer.textPlain = text;

                                    mailer.server = "mailout.order-notify.example";
                                    mailer.port = 587;
                                    mailer.login = "<smtp-login>";
                                    mailer.pass = "<smtp-password>";

                                    mailer.GenerateHtmlFromTemplate("Sehr geehrter Anwender, sehr geehrte Anwenderin,", html);

                                    mailer.Send();
                                }
                                catch (Exception exception)
                                {
                                    Log.Warning(exception);
                                }


                            }
                            catch (Exception exception)
                            {
                                Log.Warning(exception);
                            }

                        }
                    }

                    // Converts the unicorn record back to a Bestellung for the flag, workflow and
                    // statistics calls; this runs whether or not a Wawi order was found.
                    Bestellung bestellung = uBestellung.ToBestellung(unicorn, false);

                    // The flag is set before the workflow and statistics steps, so a failure in
                    // those later steps does not cause the Wawi change to be repeated.
                    UBestellung.SetCanceled(unicorn, Shop, bestellung, true);


                    //JTL-Datei-Workflow
                    if (!TPicklistePos.BestellungAufPickliste(wawi, storno.Bestellung) && shopSettings.UseJTLWorkflow)
                    {
                        try
                        {
                            if (File.Exists(shopSettings.JTLWorkflowAssemblyPath))
                            {
                                JTLWorkflow workflow = new JTLWorkflow(wawi, unicorn, Shop, shopSettings);
                                workflow.Auftrag(bestellung, JTLWorkflow.AuftragEvent.AuftragStorniert);
                            }
                        }
                        catch (Exception exception)
                        {
                            Log.Warning(exception);
                        }
                    }


                    // SetStatistic is called only when SendCancelled returns true; a false result
                    // leaves the statistic flag unset.
                    if (Statistic.SendCancelled(bestellung, licence))
                    {
                        UBestellung.SetStatistic(unicorn, Shop, bestellung, true);
                    }
                }
                catch (Exception exception)
                {
                    // An exception from the lookup, Wawi update or flagging steps ends up here and
                    // is only logged; the caller never sees it.
                    Log.Warning(exception);
                }
            }
        }
    }
}
