/*
 * Brings one marketplace order's state into the JTL Wawi database and records in the Unicorn store
 * which steps are already done. CheckFlags runs a fixed sequence: it reports statistics once,
 * releases the Wawi order, sets or clears a marketplace-review hold, books the payment or corrects
 * the payment method, and fills in empty customer, billing and delivery addresses. The Unicorn
 * flags on uBestellung (Statistic, Locked, Paid) decide which of these steps run, and changes to
 * the Wawi order are saved through BestellungAendern. GetKundenummer hands out the next customer
 * number, first from a stored procedure and then from the running-number table.
 */
using System;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Procedures;
using Draderel.Wawi.JTL.Table;
using TBestellung = Draderel.Wawi.JTL.NewTable.TBestellung;
using TBestellungEckDaten = Draderel.Wawi.JTL.NewTable.TBestellungEckDaten;
using TKunde = Draderel.Wawi.JTL.NewTable.TKunde;
using TLaufendeNummern = Draderel.Wawi.JTL.NewTable.TLaufendeNummern;
using TLieferadresse = Draderel.Wawi.JTL.NewTable.TLieferadresse;
using TRechnungsadresse = Draderel.Wawi.JTL.NewTable.TRechnungsadresse;
using TZahlung = Draderel.Wawi.JTL.NewTable.TZahlung;
using TZahlungsart = Draderel.Wawi.JTL.NewTable.TZahlungsart;
using Draderel.Wawi.JTL.Workflow;
using Enums = Draderel.Common.Enums;
using Artikel = Draderel.Common.Artikel;
using Bestellung = Draderel.Common.Interface.Bestellung;

namespace Draderel.Wawi.JTL
{
    public partial class JtlConnector
    {
        /// <summary>
        /// Sets garic topics for bestellung.
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="unicorn"></param>
        /// <param name="bestellung">The bestellung.</param>
        /// <param name="uBestellung"></param>
        /// <param name="tZahlungsart"></param>
        /// <param name="licence">The licence.</param>
        /// <param name="haendlerPlz"></param>
        /// <param name="haendlerLand">The haendler land.</param>
        /// <param name="uShop"></param>
        /// <param name="settings"></param>
        private void CheckFlags(DatabaseConnector wawi, DatabaseConnector unicorn, Bestellung bestellung, UBestellung uBestellung, TZahlungsart tZahlungsart, string licence, string haendlerPlz, Land haendlerLand, UShop uShop, ShopSettings settings)
        {
            // Only the side effect is used here, because the result is discarded. The same user is
            // fetched again when a payment row is built further down.
            NewTable.TBenutzer.GetOrCreateUnicornBenutzer(unicorn, uShop);

            // sende stat info
            if (!uBestellung.Statistic)
            {
                // Only orders whose statistic is not yet recorded in Unicorn reach this block.
                // SetStatistic is called only when sending succeeds, so after a failed send the
                // flag stays false and a later call tries again. Cancelled orders go to
                // SendCancelled instead.
                if (!uBestellung.Canceled)
                {
                    // Saves the total in the order's own currency, because the conversion below
                    // overwrites bestellung.Gesamtkosten in place.
                    var gesamtkosten = bestellung.Gesamtkosten;
                    if (bestellung.Waehrung != Waehrung.EURO)
                    {
                        try
                        {
                            // A rate stored in Unicorn takes precedence. Without one, the rate
                            // comes from the Wawi currency table, and Wawi versions below
                            // MinVersion use the old table layout. If anything here throws, the
                            // warning is logged and the total stays unconverted for the statistic.
                            var dbKurs = UKurs.GetUKurs(unicorn, bestellung.Waehrung);
                            var kurs = 1.0M;
                            if (TVersion.GetVersion(wawi, uShop) < MinVersion) kurs = dbKurs != null ? UKurs.GetKurs(unicorn, bestellung.Waehrung) : Convert.ToDecimal(JTL.Table.TWaehrung.GetKurs(wawi, bestellung.Waehrung));
                            else kurs = dbKurs != null ? UKurs.GetKurs(unicorn, bestellung.Waehrung) : Convert.ToDecimal(JTL.NewTable.TWaehrung.GetKurs(wawi, bestellung.Waehrung));
                            // This converts the total into EUR for the statistics. A rate of zero
                            // or below is treated as 1, so the total is left unchanged instead of
                            // dividing by zero. For example, a total of 110 at rate 1.1 becomes
                            // 100. The total in the order's own currency is put back once the
                            // statistic is sent, so the booked payment and key figures keep it.
                            bestellung.Gesamtkosten = bestellung.Gesamtkosten / (kurs > 0.0M ? kurs : 1.0M);
                        }
                        catch (Exception exception)
                        {
                            Log.Warning(exception.Message);
                        }
                    }

                    try
                    {
                        // Loads the article mappings before the statistic is sent. An exception
                        // ends the loop for the remaining articles, but the statistic is still
                        // sent.
                        foreach (Artikel artikel in bestellung.Artikel)
                        {
                            NewTable.TArtikel.LoadMapping(wawi, uShop, artikel, settings, true);
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }
                    
                    if (Statistic.Send(bestellung, licence, haendlerLand, haendlerPlz, unicorn, uShop))
                    {
                        Log.ReleaseVerbose("Bestellung set statistics, {0}", bestellung.ShopId);
                        
                        UBestellung.SetStatistic(unicorn, Shop, bestellung, true);
                    }
                    // Restored whether or not the send succeeded, so every later step works with
                    // the original-currency total.
                    bestellung.Gesamtkosten = gesamtkosten;
                }
                else if (Statistic.SendCancelled(bestellung, licence))
                {
                    Log.ReleaseVerbose("Bestellung set statistics, {0}", bestellung.ShopId);
                    UBestellung.SetStatistic(unicorn, Shop, bestellung, true);
                }
            }

            //Freigeben
            if (bestellung.BestellStatus != Enums.Status.Unknown || bestellung.Bezahlt || bestellung.Paid)
            {
                // The order is looked up by the stored WawiOrderId first. If it is not found,
                // TBestellungAlt maps the old ID to a newer one, and only an ID above zero is
                // tried. Errors in that fallback are swallowed and leave auftrag null, which skips
                // the release step. The paid and payment-method blocks below repeat this pattern.
                var auftrag = wawi
                    .Select<TBestellung>()
                    .Where(TBestellung.Columns.ID, uBestellung.WawiOrderId)
                    .ExecuteFirst();
                if (auftrag == null)
                {
                    try
                    {
                        var realWawiOrderId = TBestellungAlt.GetNewWawiOrderId(wawi, uBestellung.WawiOrderId);
                        if (realWawiOrderId > 0)
                        {
                            auftrag = wawi
                                .Select<TBestellung>()
                                .Where(TBestellung.Columns.ID, realWawiOrderId)
                                .ExecuteFirst();
                        }
                    }
                    catch
                    {
                    }
                }

                if (auftrag != null)
                {
                    // A null status is replaced by an empty string so that the Replace call below
                    // cannot throw.
                    if (auftrag.Status == null)
                        auftrag.Status = string.Empty;
                    var status = auftrag.Status;
                    // Only the Commit and Email statuses strip the NichtFreigegeben marker from
                    // the status text. They also set the payment method unless the settings forbid
                    // it. Any other non-Unknown status, or a paid flag alone, still saves the
                    // order unchanged through BestellungAendern.
                    if (bestellung.BestellStatus == Enums.Status.Commit || bestellung.BestellStatus == Enums.Status.Email)
                    {
                        auftrag.Status = status.Replace(NichtFreigegeben, string.Empty);

                        if (!settings.ZahlungsartNichtAendern)
                        {
                            auftrag.ZahlungsArt = (int)tZahlungsart.Id;
                        }
                    }

                    Log.ReleaseVerbose("Bestellung freigeben, {0}", bestellung.ShopId);
                    JTL.Procedures.Wawi.BestellungAendern(wawi, auftrag, settings, unicorn, Shop, bestellung);
                }
            }

            try
            {
                // The hold logic uses only the stored WawiOrderId, without the TBestellungAlt
                // fallback. Its exceptions are logged as warnings, so the later steps still run.
                var auftrag = wawi
                    .Select<TBestellung>()
                    .Where(TBestellung.Columns.ID, uBestellung.WawiOrderId)
                    .ExecuteFirst();
                if (auftrag != null)
                {
                    // A hold is placed only while the marketplace reports Checking, Unicorn has no
                    // lock recorded, and the order has no retention reason yet. Any existing
                    // reason set elsewhere is therefore left untouched.
                    if (!uBestellung.Locked && bestellung.BestellStatus == Enums.Status.Checking && auftrag.RueckhalteGrund <= 0)
                    {
                        // Finds or creates the retention reason by its fixed name. It is applied
                        // only when a valid ID above zero comes back, and only then is the Unicorn
                        // lock flag set.
                        var rueckhalte = TRueckhalteGrund.GetOrCreate(wawi, "In Prüfung durch Marktplatz");
                        if (rueckhalte != null && rueckhalte.Id > 0)
                        {
                            auftrag.RueckhalteGrund = (int) rueckhalte.Id;
                            Procedures.Wawi.BestellungAendern(wawi, auftrag, settings, unicorn, Shop, bestellung);

                            UBestellung.SetLocked(unicorn, Shop, bestellung, true);
                            
                            Log.ReleaseVerbose("Bestellung gesperrt, {0}", bestellung.ShopId);

                            TLog.OrderChanged(wawi, bestellung, $"[{bestellung.WawiId}] Bestellung gesperrt, wird vom Marktplatz aktuell geprüft");
                        }
                    }

                    // Unlocking needs the Unicorn lock flag, a status other than Checking, and any
                    // retention reason above zero. The reason is cleared to 0 whichever reason it
                    // was.
                    if (uBestellung.Locked && bestellung.BestellStatus != Enums.Status.Checking && auftrag.RueckhalteGrund > 0)
                    {
                        auftrag.RueckhalteGrund = 0;
                        Procedures.Wawi.BestellungAendern(wawi, auftrag, settings, unicorn, Shop, bestellung);

                        UBestellung.SetLocked(unicorn, Shop, bestellung, false);

                        Log.ReleaseVerbose("Bestellung entsperrt, {0}", bestellung.ShopId);

                        TLog.OrderChanged(wawi, bestellung, $"[{bestellung.WawiId}] Bestellung entsperrt, wurde vom Marktplatz zuerst geprüft");
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }

            //Bezahlt
            var gezahlt = bestellung.BestellStatus == Enums.Status.Bezahlt || bestellung.Bezahlt || bestellung.Paid;
            // An order counts as paid through the Bezahlt status or either paid flag. The Unicorn
            // Paid flag is set before anything is booked in Wawi. A later call therefore skips
            // this block even if no payment was booked, for example when ZahlungUebernehmen is
            // off, the order is missing or the total is zero.
            if (!uBestellung.Paid && gezahlt)
            {
                Log.ReleaseVerbose("Bestellung bezahlt setzen, {0}", bestellung.ShopId);
                UBestellung.SetPaid(unicorn, Shop, bestellung, true);

                var auftrag = wawi
                    .Select<TBestellung>()
                    .Where(TBestellung.Columns.ID, uBestellung.WawiOrderId)
                    .ExecuteFirst();
                if (auftrag == null)
                {
                    try
                    {
                        var realWawiOrderId = TBestellungAlt.GetNewWawiOrderId(wawi, uBestellung.WawiOrderId);
                        if (realWawiOrderId > 0)
                        {
                            auftrag = wawi
                                .Select<TBestellung>()
                                .Where(TBestellung.Columns.ID, realWawiOrderId)
                                .ExecuteFirst();
                        }
                    }
                    catch
                    {
                    }
                }

                // Gesamtkosten is back in the order's own currency here, because it was restored
                // after the statistic.
                if (settings.ZahlungUebernehmen && auftrag != null && bestellung.Gesamtkosten > 0)
                {
                    // Only the in-memory order changes here. The paid timestamp is persisted by
                    // the BestellungAendern call after the payment row is handled.
                    auftrag.Bezahlt = DateTime.Now;

                    var zahlung = new TZahlung
                    {
                        Datum = bestellung.ZahlungsDatum ?? DateTime.Now,
                        Betrag = bestellung.Gesamtkosten,
                        Bestellung = (int) auftrag.Id,
                        Anzahlung = 0,
                        Hinweis = null,
                        KeinExport = 0,
                        SKRManuell = null,
                        Name = tZahlungsart.Name,
                        Zahlungsart = (int) tZahlungsart.Id,
                        Benutzer = (int) NewTable.TBenutzer.GetOrCreateUnicornBenutzer(unicorn, uShop).Id,
                        Zahlungstyp = 0
                    };

                    // For PayPal, the method name is normalised first, so "Pay Pal" or "Pay-Pal"
                    // both become "paypal". If a payment with the same order, name, user, amount
                    // and method already exists, the paid flag is set again and CheckFlags returns
                    // at once. That return skips the key figures, the workflow, and the
                    // payment-method and address steps.
                    if (bestellung.Zahlungsart.ToString().ToLower().Trim().Replace(" ", string.Empty).Replace("-", string.Empty).Equals("paypal") && wawi.Select<TZahlung>().Where(TZahlung.Columns.Bestellung, zahlung.Bestellung).Where(TZahlung.Columns.Name, zahlung.Name).Where(TZahlung.Columns.Benutzer, zahlung.Benutzer).Where(TZahlung.Columns.Betrag, zahlung.Betrag).Where(TZahlung.Columns.Zahlungsart, zahlung.Zahlungsart).ExecuteFirst() != null)
                    {
                        ExceptionUtils.DoCatched(() => UBestellung.SetPaid(unicorn, Shop, bestellung, true), false, Log.LogLevel.Info);
                        return;
                    }

                    // This general duplicate check compares only order, amount and payment method.
                    // When a match exists, no row is inserted, but the order log and the order
                    // save still happen.
                    if (wawi.Select<TZahlung>().Where(TZahlung.Columns.Bestellung, zahlung.Bestellung).Where(TZahlung.Columns.Betrag, zahlung.Betrag).Where(TZahlung.Columns.Zahlungsart, zahlung.Zahlungsart).ExecuteFirst() == null)
                    {
                        wawi.Insert(zahlung);
                    }

                    TLog.OrderSetPaid(wawi, bestellung, "[2]");

                    JTL.Procedures.Wawi.BestellungAendern(wawi, auftrag, settings, unicorn, Shop, bestellung);

                    try
                    {
                        //update bestellung eckdaten
                        var eckdaten = wawi
                            .Select<TBestellungEckDaten>()
                            .Where(TBestellungEckDaten.Columns.ID, auftrag.Id)
                            .ExecuteFirst();
                        if (eckdaten != null)
                        {
                            Log.Info("Update Bestellung Eckdaten");
                            eckdaten.Wert = bestellung.Gesamtkosten;
                            eckdaten.Zahlung = bestellung.Gesamtkosten;
                            JTL.Procedures.Wawi.BestellungEckdatenAktualisieren(wawi, auftrag.Id);
                            ExceptionUtils.DoCatched(() => { wawi.Update(eckdaten).Execute(); }, false, Log.LogLevel.Info);
                        }
                    }
                    catch (Exception exp)
                    {
                        Log.Verbose(exp);
                    }

                    if (settings.UseJTLWorkflow)
                    {
                        try
                        {
                            // The workflow event for a fully paid order is raised only when the
                            // configured workflow assembly file exists. Any exception is logged as
                            // a warning.
                            if (System.IO.File.Exists(settings.JTLWorkflowAssemblyPath))
                            {
                                JTLWorkflow jtlWorkflow = new JTLWorkflow(wawi, unicorn, Shop, settings);
                                jtlWorkflow.Auftrag(bestellung, JTLWorkflow.AuftragEvent.AuftragKomplettBezahlt);
                            }
                        }
                        catch (Exception exp)
                        {
                            Log.Warning(exp);
                        }
                    }
                }
            }
            else
            {
                try
                {
                    // This branch also runs for orders already marked paid in Unicorn. It keeps
                    // the Wawi payment method in line with the order unless the settings forbid
                    // changes.
                    if (!settings.ZahlungsartNichtAendern)
                    {
                        var tOrder = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, uBestellung.WawiOrderId).ExecuteFirst();
                        if (tOrder == null)
                        {
                            try
                            {
                                var realWawiOrderId = TBestellungAlt.GetNewWawiOrderId(wawi, uBestellung.WawiOrderId);
                                if (realWawiOrderId > 0)
                                    tOrder = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, realWawiOrderId).ExecuteFirst();
                            }
                            catch
                            {
                            }
                        }

                        if (tOrder != null && tOrder.ZahlungsArt != tZahlungsart.Id)
                        {
                            // The payment method is looked up by ID, then by name. A method named
                            // like Zahlungsart.Unknown is never written, so an unrecognised method
                            // cannot replace a known one.
                            var zahlungsart = wawi.Select<TZahlungsart>().Where(TZahlungsart.Columns.ID, tZahlungsart.Id).ExecuteFirst() ?? wawi.Select<TZahlungsart>().Where(TZahlungsart.Columns.Name, tZahlungsart.Name).ExecuteFirst();
                            if (zahlungsart != null && !zahlungsart.Name.Equals(Zahlungsart.Unknown.ToString()))
                            {
                                tOrder.ZahlungsArt = (int) zahlungsart.Id;
                                Log.ReleaseVerbose("Bestellung Zahlungsart setzen, {0}", bestellung.ShopId);

                                JTL.Procedures.Wawi.BestellungAendern(wawi, tOrder, settings, unicorn, Shop, bestellung);
                                TLog.OrderChanged(wawi, bestellung, $"Zahlungsart gesetzt: {zahlungsart.Name}({zahlungsart.Id})");
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning(exception);
                }
            }

            //Adressen updaten
            try
            {
                // The Wawi customer is matched by e-mail address only. Any exception, including
                // one from reading the order's customer, is logged and skips this customer update.
                var kunde = wawi
                    .Select<TKunde>()
                    .Where(TKunde.Columns.EMail, bestellung.Kunde.Email)
                    .ExecuteFirst();

                if (kunde != null)
                {
                    // Address data is only filled in when the Wawi street is empty and the order
                    // has a street, so existing addresses are never overwritten. For example,
                    // "Hauptstr." with house number "5" becomes "Hauptstr. 5", and an empty house
                    // number leaves just "Hauptstr.".
                    if (bestellung.Kunde?.Adresse != null && !kunde.Strasse.HasContent() && bestellung.Kunde.Adresse.Straße.HasContent())
                    {
                        kunde.Strasse = bestellung.Kunde.Adresse.Straße + (bestellung.Kunde.Adresse.Hausnummer.HasContent() ? " " + bestellung.Kunde.Adresse.Hausnummer : string.Empty);
                        kunde.PLZ = bestellung.Kunde.Adresse.PLZ;
                        kunde.Ort = bestellung.Kunde.Adresse.Ort;
                        kunde.Bundesland = bestellung.Kunde.Adresse.Bundesland;
                        kunde.Land = bestellung.Kunde.Adresse.Land.Deutsch;
                        kunde.ISO = bestellung.Kunde.Adresse.Land.Iso2;
                        kunde.AdressZusatz = bestellung.Kunde.Adresse.Anmerkung;
                        // Drittland is 0 for a country inside the EU and 1 for any other country.
                        kunde.Drittland = (byte)(bestellung.Kunde.Adresse.Land.Eu ? 0 : 1);

                        wawi
                            .Update(kunde)
                            .Execute();
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }

            try
            {
                // This step again uses only the stored WawiOrderId, without the fallback. Billing
                // and delivery each have their own try block, so a failure in one does not stop
                // the other.
                var auftrag = wawi
                    .Select<TBestellung>()
                    .Where(TBestellung.Columns.ID, uBestellung.WawiOrderId)
                    .ExecuteFirst();
                if (auftrag != null)
	            {
                    try
                    {
                        var rechnungsAnschrift = wawi
                            .Select<TRechnungsadresse>()
                            .Where(TRechnungsadresse.Columns.ID, auftrag.RechnungsAdresse)
                            .ExecuteFirst();
                        if (rechnungsAnschrift != null)
                        {
                            // The billing address is filled from the customer address of the
                            // order, with the same empty-street rule as the customer record.
                            if (bestellung.Kunde?.Adresse != null && !rechnungsAnschrift.Strasse.HasContent() && bestellung.Kunde.Adresse.Straße.HasContent())
                            {
                                rechnungsAnschrift.Strasse = bestellung.Kunde.Adresse.Straße + (bestellung.Kunde.Adresse.Hausnummer.HasContent() ? " " + bestellung.Kunde.Adresse.Hausnummer : string.Empty);
                                rechnungsAnschrift.PLZ = bestellung.Kunde.Adresse.PLZ;
                                rechnungsAnschrift.Bundesland = bestellung.Kunde.Adresse.Bundesland;
                                rechnungsAnschrift.Ort = bestellung.Kunde.Adresse.Ort;
                                rechnungsAnschrift.Land = bestellung.Kunde.Adresse.Land.Deutsch;
                                rechnungsAnschrift.ISO = bestellung.Kunde.Adresse.Land.Iso2;
                                rechnungsAnschrift.AdressZusatz = bestellung.Kunde.Adresse.Anmerkung;

                                wawi
                                    .Update(rechnungsAnschrift)
                                    .Execute();
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }

                    try
                    {
                        var lieferadresse = wawi
                            .Select<TLieferadresse>()
                            .Where(TLieferadresse.Columns.ID, auftrag.LieferAdresse)
                            .ExecuteFirst();
                        if (lieferadresse != null)
                        {
                            // The delivery address has its own source. When its country is null,
                            // the customer's country is used instead. The address addition prefers
                            // the Zhd text over the address note.
                            if (bestellung.Lieferanschrift?.Adresse != null && !lieferadresse.Strasse.HasContent() && bestellung.Lieferanschrift.Adresse.Straße.HasContent())
                            {
                                lieferadresse.Strasse = bestellung.Lieferanschrift.Adresse.Straße + (bestellung.Lieferanschrift.Adresse.Hausnummer.HasContent() ? " " + bestellung.Lieferanschrift.Adresse.Hausnummer : string.Empty);
                                lieferadresse.PLZ = bestellung.Lieferanschrift.Adresse.PLZ;
                                lieferadresse.Ort = bestellung.Lieferanschrift.Adresse.Ort;
                                lieferadresse.Bundesland = bestellung.Lieferanschrift.Adresse.Bundesland;
                                lieferadresse.Land = bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Deutsch : bestellung.Kunde.Adresse.Land.Deutsch;
                                lieferadresse.ISO = bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Iso2 : bestellung.Kunde.Adresse.Land.Iso2;
                                lieferadresse.AdressZusatz = bestellung.Lieferanschrift.Zhd.HasContent() ? bestellung.Lieferanschrift.Zhd : bestellung.Lieferanschrift.Adresse.Anmerkung;

                                wawi
                                    .Update(lieferadresse)
                                    .Execute();
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Warning(exception);
            }
        }

        /// <summary>
        /// Generates tkunde.cKundenNr in format [Prefix][Nummer][Suffix].
        /// </summary>
        /// <param name="wawi"></param>
        /// <param name="tBenutzer"></param>
        /// <returns></returns>
        private string GetKundenummer(DatabaseConnector wawi, NewTable.TBenutzer tBenutzer)
        {
            // The stored procedure takes precedence, and any non-empty number it returns is used
            // as is.
            string kundenNr = Procedures.Wawi.GetNextNummer(wawi, "Kunde", tBenutzer.Firma);
            if (kundenNr.HasContent())
                return kundenNr;

            // A running-number row for the user's company is tried first, and then the row for
            // company 0.
            var laufendeNummer = wawi
                .Select<TLaufendeNummern>()
                .Where(TLaufendeNummern.Columns.Firma, tBenutzer.Firma)
                .Where(TLaufendeNummern.Columns.Name, "Kunde")
                .ExecuteFirst();
            if( laufendeNummer == null )
                laufendeNummer = wawi
                    .Select<TLaufendeNummern>()
                    .Where(TLaufendeNummern.Columns.Firma, 0)
                    .Where(TLaufendeNummern.Columns.Name, "Kunde")
                    .ExecuteFirst();
            if ( laufendeNummer != null)
            {
                //mappe direkt in CKundenNr
                kundenNr = $"{laufendeNummer.Prefix}{laufendeNummer.Nummer}{laufendeNummer.Suffix}";
                laufendeNummer.Nummer += 1;

                //persitiere neue lfdNummer in JTL Datenbank
                wawi
                  .Update(laufendeNummer)
                  .Execute();
            }
            else
            {
                //falls nicht vorhanden erstelle eienen neuen
                laufendeNummer = new TLaufendeNummern() { Name = "Kunde", Nummer = 1, Firma = tBenutzer.Firma, Table = "tkunde", Column = "cKundenNr" };

                //mappe direkt in CKundenNr
                kundenNr = $"{laufendeNummer.Prefix}{laufendeNummer.Nummer}{laufendeNummer.Suffix}";
                laufendeNummer.Nummer += 1;

                //persitiere neue lfdNummer in JTL Datenbank
                wawi.Insert(laufendeNummer);
            }

            // The returned number has already been counted in the table, so each call uses up one
            // number.
            return kundenNr;
        }
    }
}
