/*
 * Imports one marketplace order (`Bestellung`) into the JTL Wawi database, mirrors its state into
 * the unicorn database, and reports the outcome only through the `onSuccess` and `onError`
 * callbacks. The single method runs a fixed sequence: it finds or creates the customer by e-mail,
 * writes customer attributes and bank data, inserts billing and delivery addresses, and builds and
 * inserts the order head. It then adds the order attributes, article positions, coupons, shipping
 * position, payments and payment info, and finally adjusts flags, saves to unicorn, fires
 * workflows and applies a hold reason. Each inserted row whose failure aborts the import is
 * recorded in `rollupDic`. On such a failure `RollUp` receives that map, `onError` gets an
 * `ItemError` flagged true and the method returns, so `onSuccess` is reached only when no abort
 * path returned first. Secondary steps such as colors, currency factor, statistics and workflows
 * catch their own exceptions and only log them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;

using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Procedures;
using Draderel.Wawi.JTL.Table;
using TAdresse = Draderel.Wawi.JTL.NewTable.TAdresse;
using TBenutzer = Draderel.Wawi.JTL.NewTable.TBenutzer;
using TBestellpos = Draderel.Wawi.JTL.NewTable.TBestellpos;
using TBestellung = Draderel.Wawi.JTL.NewTable.TBestellung;
using TFirma = Draderel.Wawi.JTL.NewTable.TFirma;
using TInetzahlungsinfo = Draderel.Wawi.JTL.NewTable.TInetzahlungsinfo;
using TKontodaten = Draderel.Wawi.JTL.NewTable.TKontodaten;
using TKunde = Draderel.Wawi.JTL.NewTable.TKunde;
using TKundenGruppe = Draderel.Wawi.JTL.NewTable.TKundenGruppe;
using TLaufendeNummern = Draderel.Wawi.JTL.NewTable.TLaufendeNummern;
using TLieferadresse = Draderel.Wawi.JTL.NewTable.TLieferadresse;
using TRechnungsadresse = Draderel.Wawi.JTL.NewTable.TRechnungsadresse;
using TShop = Draderel.Wawi.JTL.NewTable.TShop;
using TSpracheUsed = Draderel.Wawi.JTL.NewTable.TSpracheUsed;
using TVersandart = Draderel.Wawi.JTL.NewTable.TVersandart;
using TZahlung = Draderel.Wawi.JTL.NewTable.TZahlung;
using TZahlungsart = Draderel.Wawi.JTL.NewTable.TZahlungsart;
using Draderel.Utils;
using Draderel.Wawi.JTL.Workflow;
using TSteuerklasse = Draderel.Wawi.JTL.NewTable.TSteuerklasse;
using ProcessWawi = Draderel.Wawi.JTL.Procedures.Wawi;
using Draderel.Common.Enums;

namespace Draderel.Wawi.JTL
{
	public partial class JtlConnector
	{
        /// <summary>
        /// Callers get no return value: success is signalled by `onSuccess` with the updated
        /// `bestellung`, failure by `onError`. Along the way the method writes back the Wawi ids of
        /// customer and order and the Wawi order number. It may also mask card data and fill in
        /// missing delivery and billing addresses on `bestellung` itself. Both the `settings`
        /// argument and a freshly loaded `dbSettings` are consulted, and different steps read
        /// different ones.
        /// </summary>
        private void CreateBestellung(DatabaseConnector wawi, DatabaseConnector unicorn, Bestellung bestellung, TZahlungsart tZahlungsart, string licence, string haendlerPlz, Land haendlerLand, UShop shop, string zahlungsartOriginal, ShopSettings settings, Sprache sprache, Action<Bestellung> onSuccess, Action<List<ItemError>> onError)
        {
            // Maps a step key such as "TKunde" or "TLieferadresse" to the id of the row inserted
            // for it, and `RollUp` receives this map on every abort path. `Dictionary.Add` throws
            // when a key is already present, so each key holds at most one id. Rows that are
            // reused rather than inserted (an existing customer, address or bank record) are never
            // entered.
            var rollupDic = new Dictionary<string, long>();

            // True only when the shop setting allows taking over payments and at least one of the
            // three paid indicators is set. It later decides the `Bezahlt` timestamp on the order,
            // whether a full payment row is written, and whether the paid state and paid workflow
            // are triggered at the end.
            var zahlungUebernehmen = settings.ZahlungUebernehmen && (bestellung.BestellStatus == Common.Enums.Status.Bezahlt || bestellung.Bezahlt || bestellung.Paid);

            TKunde jtlKunde = null;
                
            // Existing customers are matched by e-mail alone and the first hit is used. Apart from
            // the USt-ID update below, the stored customer data stay as they are.
            jtlKunde = wawi.Select<TKunde>().Where(TKunde.Columns.EMail, bestellung.Kunde.Email).ExecuteFirst();

            // Settings are reloaded from unicorn for the `Shop` property, so values read from
            // `dbSettings` can differ from those of the `settings` argument.
            var dbSettings = SettingsConnector.LoadSettings(unicorn, Shop, false);

            // When true, the marketplace's own order id becomes the Wawi order number instead of a
            // number from the Wawi number range.
            var marktplatzOrderIdWithZusatz = dbSettings.UseMarketplaceOrderId;

            // Strategy "Anfang" appends the marketplace name after the shop order id, in the order
            // number or in the internet order number depending on the flag above.
            var marktplatzOrderIdAnfang = dbSettings.UseMarketplaceOrderIdStrategy == ShopSettings.UseMarketplaceOrderIdStrategyEnum.Anfang;

            var firma = 0;
            // Any conversion failure leaves `firma` at 0. With 0 the company and USt-ID lookup
            // below is skipped, and 0 is written as the order's `Firma`.
            try { firma = Convert.ToInt32(dbSettings.JtlAccess.Company); } catch { }
            // This user is written as the order's `Benutzer`, and its `Firma` serves as the
            // fallback company when the number range query throws.
            var mandant = TBenutzer.GetOrCreateUnicornBenutzer(unicorn, shop);

            // The seven attribute keys are ensured before any order attribute is inserted further
            // down, because those inserts refer to the keys by name.
            TBestellungAttributeKey.CreateBestellattributKey(wawi, MarktplatzAttribut);
            TBestellungAttributeKey.CreateBestellattributKey(wawi, LieferadresseOriginalAttribut);
            TBestellungAttributeKey.CreateBestellattributKey(wawi, LieferadresseChangesAttribut);
            TBestellungAttributeKey.CreateBestellattributKey(wawi, MailReOriginalAttribut);
            TBestellungAttributeKey.CreateBestellattributKey(wawi, MailLiOriginalAttribut);
            TBestellungAttributeKey.CreateBestellattributKey(wawi, OriginalWaehrungAttribut);
            TBestellungAttributeKey.CreateBestellattributKey(wawi, OriginalGesamtkostenAttribut);

            // The marketplace enum name becomes the origin label used for the customer's
            // `Herkunft`, the attributes, the order numbers and the logs. Three enum names are
            // replaced by the labels shown.
            var marktplatzName = bestellung.Shop.Marketplace.ToString();
            if (marktplatzName.Equals("MeinPaket")) marktplatzName = "Allyouneed";
            if (marktplatzName.Equals("Tradoria")) marktplatzName = "Rakuten";
            if (marktplatzName.Equals("Hitmeister")) marktplatzName = "Real";

            #region Kundenaufnahme

            // Only new customers are built here. The group, language, customer number and debtor
            // number are all derived first, so the insert sees complete data.
            if (jtlKunde == null)
            {
                // The group flagged as standard is the default. A configured group for new
                // customers replaces it only when its id is positive and that row exists; lookup
                // errors are logged and the standard group is kept.
                var kundengruppe = wawi.Select<TKundenGruppe>().Where(TKundenGruppe.Columns.Standard, 1).ExecuteFirst();

                var neukundenKundengruppe = dbSettings.NeukundenKundengruppe;

                if (neukundenKundengruppe > 0)
                {
                    try
                    {
                        var kg = wawi.Select<TKundenGruppe>().Where(TKundenGruppe.Columns.ID, neukundenKundengruppe).ExecuteFirst();
                        if (kg != null)
                        {
                            kundengruppe = kg;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only logged, so a broken group setting never blocks the order import.
                        Log.Warning(ex);
                    }
                }
                
                // Looks up the Wawi language by the lower-cased ISO3 code of the customer's
                // country and falls back to the row flagged as standard. That row's id becomes the
                // customer's `Sprache`.
                var sprachId = Convert.ToInt32((wawi.Select<TSpracheUsed>().Where(TSpracheUsed.Columns.ISO, bestellung.Kunde.Adresse.Land.Iso3.ToLower()).ExecuteFirst() ?? wawi.Select<TSpracheUsed>().Where(TSpracheUsed.Columns.Standard, 1).ExecuteFirst()).Id);

                // The marketplace's own customer number is used only when one is present and the
                // setting enables it. Otherwise `GetKundenummer` draws a number for this user.
                var kundenummer = bestellung.Kunde.Kundennummer != null && dbSettings.UseMarketplaceCustomerId ? bestellung.Kunde.Kundennummer : GetKundenummer(wawi, mandant);

                // The customer number column takes at most 30 characters, so the value is cut to
                // that length whichever source it came from.
                kundenummer = TextUtils.Cut(kundenummer, 30);

                // Stays 0 when debtor numbers are inactive or when no rule below assigns one.
                var debitornummer = 0;

                if (dbSettings.DebitorActive)
                {
                    // A debtor number delivered with the order's customer takes priority over
                    // every configured method.
                    if (bestellung.Kunde.Debitorennummer > 0)
                    {
                        debitornummer = bestellung.Kunde.Debitorennummer;
                    }
                    else
                    {
                        // Method 0 assigns an individual number: the highest existing
                        // `Debitorennr` plus one, forced into the range 1 to 999999999. For
                        // example, a maximum of 10234 gives 10235.
                        if (dbSettings.DebitorMethod == 0L)
                        {
                            // If the increment yields 0 the number becomes 1, and anything above
                            // 999999999 is capped at 999999999 before the conversion to int.
                            var debitor = wawi.AggregateFunction<TKunde>().Max(TKunde.Columns.Debitorennr).ExecuteInt64() + 1;
                            if (debitor == 0) debitor = 1;
                            if (debitor > 999999999) debitor = 999999999;
                            debitornummer = Convert.ToInt32(debitor);
                        }
                        else
                        {
                            // The other methods map the customer to a collective account.
                            // Sammelkonten method 0 uses one fixed account, and an unparsable
                            // setting yields 0.
                            if (dbSettings.DebitorSammelkontenMethod == 0L && dbSettings.DebitorFestesSammelkonto.HasContent())
                            {
                                debitornummer = dbSettings.DebitorFestesSammelkonto.CatchParseErrors(int.Parse, 0);
                            }
                            // Method 1 looks up the account configured for the original payment
                            // type name. The name and the dictionary entry must both be non-empty,
                            // otherwise `debitornummer` stays 0.
                            if (dbSettings.DebitorSammelkontenMethod == 1L && zahlungsartOriginal.HasContent() && dbSettings.DebitorSammelkontenZahlungsarten.ContainsKey(zahlungsartOriginal) && dbSettings.DebitorSammelkontenZahlungsarten[zahlungsartOriginal].HasContent())
                            {
                                debitornummer = dbSettings.DebitorSammelkontenZahlungsarten[zahlungsartOriginal].CatchParseErrors(int.Parse, 0);
                            }
                            // Method 2 picks the account by the first letter of the trimmed,
                            // upper-cased surname.
                            if (dbSettings.DebitorSammelkontenMethod == 2L && bestellung.Kunde.Nachname.HasContent())
                            {
                                // For example, "  müller" trims and upper-cases to "MÜLLER" and
                                // takes 'M'. A surname starting with 'Ö' or a digit falls to the
                                // default branch and uses the _Other account. An empty setting for
                                // a letter parses "000000000" and gives 0.
                                switch (bestellung.Kunde.Nachname.Trim().ToUpper()[0])
                                {
                                    case 'A': debitornummer = (dbSettings.DebitorSammelkontenNachname_A.HasContent() ? dbSettings.DebitorSammelkontenNachname_A : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'B': debitornummer = (dbSettings.DebitorSammelkontenNachname_B.HasContent() ? dbSettings.DebitorSammelkontenNachname_B : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'C': debitornummer = (dbSettings.DebitorSammelkontenNachname_C.HasContent() ? dbSettings.DebitorSammelkontenNachname_C : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'D': debitornummer = (dbSettings.DebitorSammelkontenNachname_D.HasContent() ? dbSettings.DebitorSammelkontenNachname_D : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'E': debitornummer = (dbSettings.DebitorSammelkontenNachname_E.HasContent() ? dbSettings.DebitorSammelkontenNachname_E : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'F': debitornummer = (dbSettings.DebitorSammelkontenNachname_F.HasContent() ? dbSettings.DebitorSammelkontenNachname_F : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'G': debitornummer = (dbSettings.DebitorSammelkontenNachname_G.HasContent() ? dbSettings.DebitorSammelkontenNachname_G : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'H': debitornummer = (dbSettings.DebitorSammelkontenNachname_H.HasContent() ? dbSettings.DebitorSammelkontenNachname_H : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'I': debitornummer = (dbSettings.DebitorSammelkontenNachname_I.HasContent() ? dbSettings.DebitorSammelkontenNachname_I : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'J': debitornummer = (dbSettings.DebitorSammelkontenNachname_J.HasContent() ? dbSettings.DebitorSammelkontenNachname_J : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'K': debitornummer = (dbSettings.DebitorSammelkontenNachname_K.HasContent() ? dbSettings.DebitorSammelkontenNachname_K : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'L': debitornummer = (dbSettings.DebitorSammelkontenNachname_L.HasContent() ? dbSettings.DebitorSammelkontenNachname_L : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'M': debitornummer = (dbSettings.DebitorSammelkontenNachname_M.HasContent() ? dbSettings.DebitorSammelkontenNachname_M : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'N': debitornummer = (dbSettings.DebitorSammelkontenNachname_N.HasContent() ? dbSettings.DebitorSammelkontenNachname_N : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'O': debitornummer = (dbSettings.DebitorSammelkontenNachname_O.HasContent() ? dbSettings.DebitorSammelkontenNachname_O : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'P': debitornummer = (dbSettings.DebitorSammelkontenNachname_P.HasContent() ? dbSettings.DebitorSammelkontenNachname_P : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'Q': debitornummer = (dbSettings.DebitorSammelkontenNachname_Q.HasContent() ? dbSettings.DebitorSammelkontenNachname_Q : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'R': debitornummer = (dbSettings.DebitorSammelkontenNachname_R.HasContent() ? dbSettings.DebitorSammelkontenNachname_R : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'S': debitornummer = (dbSettings.DebitorSammelkontenNachname_S.HasContent() ? dbSettings.DebitorSammelkontenNachname_S : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'T': debitornummer = (dbSettings.DebitorSammelkontenNachname_T.HasContent() ? dbSettings.DebitorSammelkontenNachname_T : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'U': debitornummer = (dbSettings.DebitorSammelkontenNachname_U.HasContent() ? dbSettings.DebitorSammelkontenNachname_U : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'V': debitornummer = (dbSettings.DebitorSammelkontenNachname_V.HasContent() ? dbSettings.DebitorSammelkontenNachname_V : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'W': debitornummer = (dbSettings.DebitorSammelkontenNachname_W.HasContent() ? dbSettings.DebitorSammelkontenNachname_W : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'X': debitornummer = (dbSettings.DebitorSammelkontenNachname_X.HasContent() ? dbSettings.DebitorSammelkontenNachname_X : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'Y': debitornummer = (dbSettings.DebitorSammelkontenNachname_Y.HasContent() ? dbSettings.DebitorSammelkontenNachname_Y : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    case 'Z': debitornummer = (dbSettings.DebitorSammelkontenNachname_Z.HasContent() ? dbSettings.DebitorSammelkontenNachname_Z : "000000000").CatchParseErrors(int.Parse, 0); break;
                                    default: debitornummer = (dbSettings.DebitorSammelkontenNachname_Other.HasContent() ? dbSettings.DebitorSammelkontenNachname_Other : "000000000").CatchParseErrors(int.Parse, 0); break;
                                }
                            }
                        }
                    }
                }

                // Street and house number are joined with one space, so "Hauptstr." and "5" become
                // "Hauptstr. 5". A missing birthday is stored as "00.00.0000", and `Drittland` is
                // 0 for EU countries and 1 otherwise. The group id falls back to 0 when no group
                // row was found, and `EbayName` uses the user name, then the customer number, then
                // an empty string.
                jtlKunde = new TKunde
                {
                    KundenNr = kundenummer,
                    InetKunde = 0,
                    KundenKategorie = 0,
                    Firma = bestellung.Kunde.Firma,
                    Zusatz = bestellung.Kunde.FirmenZusatz,
                    Titel = bestellung.Kunde.Titel,
                    USTID = bestellung.Kunde.UStId,
                    Anrede = bestellung.Kunde.Anrede.HasContent() ? bestellung.Kunde.Anrede : String.Empty,
                    Vorname = bestellung.Kunde.Vorname,
                    Name = bestellung.Kunde.Nachname,
                    ZHaenden = bestellung.Kunde.Zhd,
                    Tel = bestellung.Kunde.Telefon,
                    Mobil = bestellung.Kunde.Mobil,
                    Fax = bestellung.Kunde.Fax,
                    EMail = bestellung.Kunde.Email,
                    Strasse = bestellung.Kunde.Adresse.Straße + (bestellung.Kunde.Adresse.Hausnummer.HasContent() ? " " + bestellung.Kunde.Adresse.Hausnummer : String.Empty),
                    PLZ = bestellung.Kunde.Adresse.PLZ,
                    Ort = bestellung.Kunde.Adresse.Ort,
                    Bundesland = bestellung.Kunde.Adresse.Bundesland,
                    Land = bestellung.Kunde.Adresse.Land.Deutsch,
                    ISO = bestellung.Kunde.Adresse.Land.Iso2,
                    AdressZusatz = bestellung.Kunde.Adresse.Anmerkung,
                    Sperre = "N",
                    Geburtstag = (bestellung.Kunde.Geburtstag.HasContent() ? bestellung.Kunde.Geburtstag : "00.00.0000"),
                    Buyer = 0,
                    Kreditlimit = 0,
                    Debitorennr = debitornummer,
                    Zahlungsart = 0,
                    Newsletter = "N",
                    Rabatt = 0,
                    Erstellt = DateTime.Now,
                    Zahlungsziel = 0,
                    KundenGruppe = kundengruppe != null ? Convert.ToInt32(kundengruppe.Id) : 0,
                    Drittland = (byte)(bestellung.Kunde.Adresse.Land.Eu ? 0 : 1),
                    Sprache = sprachId,
                    Aktiv = "Y",
                    Mahnstopp = 0,
                    Mahnrhytmus = 0,
                    Herkunft = marktplatzName,
                    EbayName = bestellung.Kunde?.Benutzername ?? bestellung.Kunde?.Kundennummer ?? String.Empty
                };
                try
                {
                    // The id read after the insert is recorded for rollback and written back to
                    // the order's customer object.
                    wawi.Insert(jtlKunde);
                    rollupDic.Add("TKunde", jtlKunde.Id);
                    bestellung.Kunde.WawiId = jtlKunde.Id;
                }
                catch (Exception ex)
                {
                    Draderel.Common.Logging.Log.Warning("Error occured, rollup order, try again on next order sync");
                    Draderel.Common.Logging.Log.Warning(ex);
                    // Abort pattern used throughout: log, hand `RollUp` the rows collected so far
                    // (none yet at this point), report an `ItemError` flagged true, and return
                    // without calling `onSuccess`.
                    RollUp(wawi, rollupDic, bestellung);
                    onError(new ItemError("Error occured on TKunde", true).ToList());
                    return;
                }
                // This customer workflow reads the `settings` argument, while the order workflows
                // at the end read `dbSettings`. It runs only when the configured assembly file
                // exists, and any exception is logged without stopping the import.
                if (settings.UseJTLWorkflow)
                {
                    try
                    {
                        if (System.IO.File.Exists(settings.JTLWorkflowAssemblyPath))
                        {
                            var workflow = new Draderel.Wawi.JTL.Workflow.JTLWorkflow(wawi, unicorn, Shop, settings);
                            workflow.Kunde(bestellung.Kunde, Draderel.Wawi.JTL.Workflow.JTLWorkflow.KundeEvent.KundeErstellt);
                        }
                    }
                    catch (Exception ex)
                    {
                        Draderel.Common.Logging.Log.Warning(ex);
                    }
                }
                // Written only for newly created customers.
                TLog.CustomerAdded(wawi, new Kunde { Kundennummer = jtlKunde.KundenNr });
            }
            else if (bestellung.Kunde.UStId.HasContent())
            {
                jtlKunde.USTID = bestellung.Kunde.UStId;
                try
                {
                    wawi.Update(jtlKunde).Execute();
                }
                catch (Exception ex)
                {
                    Draderel.Common.Logging.Log.Warning("Warning occured, no rollup needet");
                    Draderel.Common.Logging.Log.Warning(ex);
                }
            }

            // Stores the marketplace's customer number as an attribute named "KdNr <marketplace>",
            // for example "KdNr Amazon". The lookup matches customer, name and value together, so
            // the same customer with a different marketplace number gets an additional attribute
            // instead of an overwrite.
            try
            {
                if (bestellung.Kunde.Kundennummer != null)
                {
                    var attrName = String.Format("KdNr {0}", marktplatzName);
                    var attr = wawi.Select<TKundenAttribut>().Where(TKundenAttribut.Columns.Kunde, jtlKunde.Id).Where(TKundenAttribut.Columns.Name, attrName).Where(TKundenAttribut.Columns.Value, bestellung.Kunde.Kundennummer).ExecuteFirst();
                    if (attr == null)
                    {
                        attr = new TKundenAttribut { Kunde = jtlKunde.Id, Name = attrName, Value = bestellung.Kunde.Kundennummer };
                        // An insert failure aborts and hands the map to `RollUp`. An exception
                        // from the lookup only reaches the outer catch and is logged.
                        try
                        {
                            wawi.Insert(attr);
                            rollupDic.Add("TKundenAttribut", attr.Id);
                        }
                        catch (Exception ex)
                        {
                            Draderel.Common.Logging.Log.Warning("Error occured, rollup order, try again on next order sync");
                            Draderel.Common.Logging.Log.Warning(ex);
                            RollUp(wawi, rollupDic, bestellung);
                            onError(new ItemError("Error occured on TKundenAttribut", true).ToList());
                            return;
                        }

                        // The customer log entry is written only when the attribute was newly
                        // added.
                        TLog.CustomerChanged(wawi, new Kunde { Kundennummer = jtlKunde.KundenNr }, $"Attribut KdNr {marktplatzName}: {bestellung.Kunde.Kundennummer} hinzugefügt");
                    }
                }
            }
            catch (Exception ex)
            {
                Draderel.Common.Logging.Log.Warning(ex);
            }

            try
            {
                
                // This attribute holds a comma-separated list of every marketplace the customer
                // has ordered from. With stored "eBay" and a new order from "Amazon" the value
                // becomes "eBay, Amazon". An empty value is replaced by the name, and a value
                // already containing the name is left unchanged.
                var attribut = wawi.Select<TKundenAttribut>().Where(TKundenAttribut.Columns.Kunde, jtlKunde.Id).Where(TKundenAttribut.Columns.Name, MarktplatzAttribut).ExecuteFirst();
                if (attribut != null)
                {
                    if (!attribut.Value.HasContent() || !attribut.Value.Contains(marktplatzName))
                    {
                        if (attribut.Value.HasContent()) attribut.Value += $", {marktplatzName}";
                        else attribut.Value = marktplatzName;
                        // Updating an existing attribute is not recorded for rollback; only a
                        // newly inserted one is.
                        wawi.Update(attribut).Execute();
                        TLog.CustomerChanged(wawi, new Kunde { Kundennummer = jtlKunde.KundenNr }, $"Attribut Marktplatz {marktplatzName} geupdatet");
                    }
                }
                else
                {
                    attribut = new TKundenAttribut { Kunde = jtlKunde.Id, Name = MarktplatzAttribut, Value = marktplatzName };
                    try
                    {
                        wawi.Insert(attribut);
                        rollupDic.Add("TKundenAttributMarktplatz", attribut.Id);
                    }
                    catch (Exception ex)
                    {
                        Draderel.Common.Logging.Log.Warning("Error occured, rollup order, try again on next order sync");
                        Draderel.Common.Logging.Log.Warning(ex);
                        RollUp(wawi, rollupDic, bestellung);
                        onError(new ItemError("Error occured on TKundenAttributMarktplatz", true).ToList());
                        return;
                    }
                    TLog.CustomerChanged(wawi, new Kunde { Kundennummer = jtlKunde.KundenNr }, $"Attribut Marktplatz {marktplatzName} hinzugefügt");
                }
            }
            catch (Exception ex)
            {
                Draderel.Common.Logging.Log.Warning(ex);
            }

            #endregion

            #region Zahlungsdaten

            // Card data are masked in the order object before anything is stored. The bank data
            // lookup, a new `TKontodaten` row and the later `TInetzahlungsinfo` row therefore only
            // ever see masked values.
            if (bestellung.ZahlungsartIstLastschrift || bestellung.ZahlungsartIstKreditkarte)
                if (bestellung.ZahlungDaten != null)
                {
                    if (bestellung.ZahlungDaten.Kartennummer.HasContent())
                    {
                        var kartenNrLength = bestellung.ZahlungDaten.Kartennummer.Length;
                        // Numbers of eight or more characters keep their last five: a 16-digit
                        // number becomes 11 asterisks plus the final five digits. Shorter numbers
                        // are replaced entirely by "****".
                        if (kartenNrLength >= 8)
                        {
                            var maskiert = String.Empty;
                            for (var i = 0; i < kartenNrLength - 5; i++) maskiert += "*";
                            bestellung.ZahlungDaten.Kartennummer = maskiert + bestellung.ZahlungDaten.Kartennummer.Substring(kartenNrLength - 5);
                        }
                        else
                        {
                            bestellung.ZahlungDaten.Kartennummer = "****";
                        }
                    }
                    // A present CVV is replaced by three asterisks regardless of its length.
                    if (bestellung.ZahlungDaten.CVV.HasContent()) bestellung.ZahlungDaten.CVV = "***";
                }

            // For debit or card payments, an existing bank data row for this customer is reused
            // only when every field matches exactly, masked card values included.
            if (bestellung.ZahlungsartIstLastschrift || bestellung.ZahlungsartIstKreditkarte)
                if (bestellung.ZahlungDaten != null)
                {
                    TKontodaten kontodaten = wawi.Select<TKontodaten>().Where(TKontodaten.Columns.Kunde, jtlKunde.Id)
                        .Where(TKontodaten.Columns.BankName, bestellung.ZahlungDaten.Bank)
                        .Where(TKontodaten.Columns.BLZ, bestellung.ZahlungDaten.Blz)
                        .Where(TKontodaten.Columns.KontoNr, bestellung.ZahlungDaten.KontoNummer)
                        .Where(TKontodaten.Columns.Inhaber, bestellung.ZahlungDaten.Inhaber)
                        .Where(TKontodaten.Columns.KartenNr, bestellung.ZahlungDaten.Kartennummer)
                        .Where(TKontodaten.Columns.Gueltigkeit, bestellung.ZahlungDaten.Gueltigkeit)
                        .Where(TKontodaten.Columns.CVV, bestellung.ZahlungDaten.CVV)
                        .Where(TKontodaten.Columns.KartenTyp, bestellung.ZahlungDaten.KartenTyp)
                        .Where(TKontodaten.Columns.IBAN, bestellung.ZahlungDaten.IBAN)
                        .Where(TKontodaten.Columns.BIC, bestellung.ZahlungDaten.BIC).ExecuteFirst();
                    // No exact match means a new row is inserted and recorded for rollback, even
                    // if it differs from an existing one in a single field.
                    if (kontodaten == null)
                    {
                        kontodaten = new TKontodaten
                        {
                            Kunde = (int)jtlKunde.Id,
                            BankName = bestellung.ZahlungDaten.Bank,
                            BLZ = bestellung.ZahlungDaten.Blz,
                            KontoNr = bestellung.ZahlungDaten.KontoNummer,
                            Inhaber = bestellung.ZahlungDaten.Inhaber,
                            KartenNr = bestellung.ZahlungDaten.Kartennummer,
                            Gueltigkeit = bestellung.ZahlungDaten.Gueltigkeit,
                            CVV = bestellung.ZahlungDaten.CVV,
                            KartenTyp = bestellung.ZahlungDaten.KartenTyp,
                            IBAN = bestellung.ZahlungDaten.IBAN,
                            BIC = bestellung.ZahlungDaten.BIC
                        };
                        try
                        {
                            wawi.Insert(kontodaten);
                            rollupDic.Add("TKontodaten", kontodaten.Id);
                        }
                        catch (Exception ex)
                        {
                            Draderel.Common.Logging.Log.Warning("Error occured, rollup order, try again on next order sync");
                            Draderel.Common.Logging.Log.Warning(ex);
                            RollUp(wawi, rollupDic, bestellung);
                            onError(new ItemError("Error occured on TKontodaten", true).ToList());
                            return;
                        }
                    }
                }
            #endregion

            #region Rechnungsadresse

            // Each billing field prefers the order's billing address and falls back to the
            // customer's data when the billing address is missing or that field is empty. Street,
            // postcode, state, city and note also require the `Adresse` object, and country name
            // and ISO the `Land` object. A new row is inserted for every order.
            var jtlRechnungsAdresse = new TRechnungsadresse
            {
                Kunde = (int)jtlKunde.Id,
                KundenNr = jtlKunde.KundenNr,
                Firma = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Firma.HasContent() ? bestellung.Rechnungsanschrift.Firma : bestellung.Kunde.Firma,
                Zusatz = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.FirmenZusatz.HasContent() ? bestellung.Rechnungsanschrift.FirmenZusatz : bestellung.Kunde.FirmenZusatz,
                Titel = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Titel.HasContent() ? bestellung.Rechnungsanschrift.Titel : bestellung.Kunde.Titel,
                Anrede = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Anrede.HasContent() ? bestellung.Rechnungsanschrift.Anrede : (bestellung.Kunde.Anrede.HasContent() ? bestellung.Kunde.Anrede : String.Empty),
                Vorname = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Vorname.HasContent() ? bestellung.Rechnungsanschrift.Vorname : bestellung.Kunde.Vorname,
                Name = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Nachname.HasContent() ? bestellung.Rechnungsanschrift.Nachname : bestellung.Kunde.Nachname,
                ZHaenden = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Zhd.HasContent() ? bestellung.Rechnungsanschrift.Zhd : bestellung.Kunde.Zhd,
                Tel = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Telefon.HasContent() ? bestellung.Rechnungsanschrift.Telefon : bestellung.Kunde.Telefon,
                Mobil = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Mobil.HasContent() ? bestellung.Rechnungsanschrift.Mobil : bestellung.Kunde.Mobil,
                Fax = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Fax.HasContent() ? bestellung.Rechnungsanschrift.Fax : bestellung.Kunde.Fax,
                Mail = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Email.HasContent() ? bestellung.Rechnungsanschrift.Email : bestellung.Kunde.Email,
                Strasse = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Adresse != null && bestellung.Rechnungsanschrift.Adresse.Straße.HasContent() ? bestellung.Rechnungsanschrift.Adresse.Straße + (bestellung.Rechnungsanschrift.Adresse.Hausnummer.HasContent() ? " " + bestellung.Rechnungsanschrift.Adresse.Hausnummer : String.Empty) : bestellung.Kunde.Adresse.Straße + (bestellung.Kunde.Adresse.Hausnummer.HasContent() ? " " + bestellung.Kunde.Adresse.Hausnummer : String.Empty),
                PLZ = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Adresse != null && bestellung.Rechnungsanschrift.Adresse.PLZ.HasContent() ? bestellung.Rechnungsanschrift.Adresse.PLZ : bestellung.Kunde.Adresse.PLZ,
                Bundesland = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Adresse != null && bestellung.Rechnungsanschrift.Adresse.Bundesland.HasContent() ? bestellung.Rechnungsanschrift.Adresse.Bundesland : bestellung.Kunde.Adresse.Bundesland,
                Ort = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Adresse != null && bestellung.Rechnungsanschrift.Adresse.Ort.HasContent() ? bestellung.Rechnungsanschrift.Adresse.Ort : bestellung.Kunde.Adresse.Ort,
                Land = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Adresse != null && bestellung.Rechnungsanschrift.Adresse.Land != null && bestellung.Rechnungsanschrift.Adresse.Land.Deutsch.HasContent() ? bestellung.Rechnungsanschrift.Adresse.Land.Deutsch : bestellung.Kunde.Adresse.Land.Deutsch,
                ISO = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Adresse != null && bestellung.Rechnungsanschrift.Adresse.Land != null && bestellung.Rechnungsanschrift.Adresse.Land.Iso2.HasContent() ? bestellung.Rechnungsanschrift.Adresse.Land.Iso2 : bestellung.Kunde.Adresse.Land.Iso2,
                AdressZusatz = bestellung.Rechnungsanschrift != null && bestellung.Rechnungsanschrift.Adresse != null && bestellung.Rechnungsanschrift.Adresse.Anmerkung.HasContent() ? bestellung.Rechnungsanschrift.Adresse.Anmerkung : bestellung.Kunde.Adresse.Anmerkung
            };

            try
            {
                wawi.Insert(jtlRechnungsAdresse);
                rollupDic.Add("TRechnungsadresse", jtlRechnungsAdresse.Id);
            }
            catch (Exception ex)
            {
                Draderel.Common.Logging.Log.Warning("Error occured, rollup order, try again on next order sync");
                Draderel.Common.Logging.Log.Warning(ex);
                RollUp(wawi, rollupDic, bestellung);
                onError(new ItemError("Error occured on TRechnungsadresse", true).ToList());
                return;
            }
            // Logs the customer object, not the billing address.
            Draderel.Common.Logging.Log.Info("Created Rechnungsadresse (" + bestellung.Kunde + ")");

            #endregion

            #region Kundenaddress and Lieferadresse

            TLieferadresse jtlLieferAdresse;
            // With a separate delivery address two records are written: a reusable customer
            // address (`TAdresse`) and the order's own delivery address (`TLieferadresse`).
            if (bestellung.Lieferanschrift != null)
            {
                // A missing address, first name or surname on the delivery address is filled from
                // the customer. This changes the `bestellung` object itself, so later steps and
                // unicorn see the completed values.
                if (bestellung.Lieferanschrift.Adresse == null && bestellung.Kunde != null && bestellung.Kunde.Adresse != null) bestellung.Lieferanschrift.Adresse = bestellung.Kunde.Adresse;
                if (!bestellung.Lieferanschrift.Vorname.HasContent() && bestellung.Kunde.Vorname.HasContent()) bestellung.Lieferanschrift.Vorname = bestellung.Kunde.Vorname;
                if (!bestellung.Lieferanschrift.Nachname.HasContent() && bestellung.Kunde.Nachname.HasContent()) bestellung.Lieferanschrift.Nachname = bestellung.Kunde.Nachname;

                TAdresse jtlKundenAdresse = null;
                try
                {
                    // Looks for an identical customer address by comparing every field, with nulls
                    // turned into empty strings and an empty `PostID`. Street text is built the
                    // same way as in the insert below so the two can match. A lookup error is
                    // logged and treated as no match.
                    jtlKundenAdresse =
                        wawi.Select<TAdresse>().Where(TAdresse.Columns.Kunde, jtlKunde.Id).
                            Where(TAdresse.Columns.Firma, bestellung.Lieferanschrift.Firma ?? String.Empty).
                            Where(TAdresse.Columns.Zusatz, bestellung.Lieferanschrift.FirmenZusatz ?? String.Empty).
                            Where(TAdresse.Columns.Anrede, bestellung.Lieferanschrift.Anrede ?? String.Empty).
                            Where(TAdresse.Columns.Titel, bestellung.Lieferanschrift.Titel ?? String.Empty).
                            Where(TAdresse.Columns.Vorname, bestellung.Lieferanschrift.Vorname ?? String.Empty).
                            Where(TAdresse.Columns.Name, bestellung.Lieferanschrift.Nachname ?? String.Empty).
                            Where(TAdresse.Columns.Strasse, bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Straße ?? String.Empty) + (bestellung.Lieferanschrift.Adresse.Hausnummer != null ? " " + bestellung.Lieferanschrift.Adresse.Hausnummer : String.Empty) : String.Empty).
                            Where(TAdresse.Columns.PLZ, bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.PLZ ?? String.Empty) : String.Empty).
                            Where(TAdresse.Columns.Ort, bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Ort ?? String.Empty) : String.Empty).
                            Where(TAdresse.Columns.Bundesland, bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Bundesland ?? String.Empty) : String.Empty).
                            Where(TAdresse.Columns.Land, bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Deutsch : bestellung.Kunde.Adresse.Land.Deutsch) : String.Empty).
                            Where(TAdresse.Columns.ISO, bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Iso2 : bestellung.Kunde.Adresse.Land.Iso2) : String.Empty).
                            Where(TAdresse.Columns.Tel, bestellung.Lieferanschrift.Telefon ?? String.Empty).
                            Where(TAdresse.Columns.Mobil, bestellung.Lieferanschrift.Mobil ?? String.Empty).
                            Where(TAdresse.Columns.Fax, bestellung.Lieferanschrift.Fax ?? String.Empty).
                            Where(TAdresse.Columns.AdressZusatz, bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Anmerkung ?? String.Empty) : String.Empty).
                            Where(TAdresse.Columns.PostID, String.Empty).
                            Where(TAdresse.Columns.Mail, bestellung.Lieferanschrift.Email ?? bestellung.Kunde.Email ?? String.Empty).ExecuteFirst();
                }
                catch (Exception ex)
                {
                    Draderel.Common.Logging.Log.Warning(ex);
                }

                // Only a newly inserted address is entered into `rollupDic`; a reused one is never
                // entered.
                if (jtlKundenAdresse == null)
                {
                    jtlKundenAdresse = new TAdresse { Kunde = (int)jtlKunde.Id, InetAdresse = 0 };

                    // Some fields fall back to empty strings and others keep null. A stored null
                    // may fail to match the empty-string comparison of the lookup above on a later
                    // order.
                    jtlKundenAdresse.Firma = bestellung.Lieferanschrift.Firma ?? String.Empty;
                    jtlKundenAdresse.Zusatz = bestellung.Lieferanschrift.FirmenZusatz;
                    jtlKundenAdresse.Titel = bestellung.Lieferanschrift.Titel;
                    jtlKundenAdresse.Anrede = bestellung.Lieferanschrift.Anrede ?? String.Empty;
                    jtlKundenAdresse.Vorname = bestellung.Lieferanschrift.Vorname ?? String.Empty;
                    jtlKundenAdresse.Name = bestellung.Lieferanschrift.Nachname ?? String.Empty;
                    jtlKundenAdresse.Tel = bestellung.Lieferanschrift.Telefon;
                    jtlKundenAdresse.Mobil = bestellung.Lieferanschrift.Mobil;
                    jtlKundenAdresse.Fax = bestellung.Lieferanschrift.Fax;
                    jtlKundenAdresse.Strasse = bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Straße ?? String.Empty) + (bestellung.Lieferanschrift.Adresse.Hausnummer != null ? " " + bestellung.Lieferanschrift.Adresse.Hausnummer : String.Empty) : String.Empty;
                    jtlKundenAdresse.PLZ = bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.PLZ ?? String.Empty) : String.Empty;
                    jtlKundenAdresse.Ort = bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Ort ?? String.Empty) : String.Empty;
                    jtlKundenAdresse.Bundesland = bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Bundesland ?? String.Empty) : String.Empty;
                    jtlKundenAdresse.Land = bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Deutsch : String.Empty) : String.Empty;
                    jtlKundenAdresse.ISO = bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Iso2 : String.Empty) : String.Empty;
                    jtlKundenAdresse.AdressZusatz = bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Anmerkung ?? String.Empty) : String.Empty;
                    jtlKundenAdresse.PostID = String.Empty;
                    // The e-mail falls back to the customer's address when the delivery address
                    // has none.
                    jtlKundenAdresse.Mail = bestellung.Lieferanschrift.Email ?? bestellung.Kunde.Email;

                    try
                    {
                        wawi.Insert(jtlKundenAdresse);
                        // A non-positive id after the insert is treated as a failure, so the
                        // rollback path runs instead of recording an invalid key.
                        if (jtlKundenAdresse.Id <= 0) throw new Exception("invalid primary key");
                        rollupDic.Add("TAdresse", jtlKundenAdresse.Id);
                    }
                    catch (Exception ex)
                    {
                        Draderel.Common.Logging.Log.Warning("Error occured, rollup order, try again on next order sync");
                        Draderel.Common.Logging.Log.Warning(ex);
                        RollUp(wawi, rollupDic, bestellung);
                        onError(new ItemError("Error occured on TAdresse", true).ToList());
                        return;
                    }

                    Draderel.Common.Logging.Log.Info("Created Kundendetails Lieferadresse (" + bestellung.Lieferanschrift + ")");
                }
                

                // The order's delivery address is always inserted fresh. Unlike the `TAdresse`
                // record it reads `Adresse` directly and relies on the fill-in above.
                // `AdressZusatz` prefers the attention line (`Zhd`) over the address note, and a
                // missing country falls back to the customer's.
                jtlLieferAdresse = new TLieferadresse
                {
                    Kunde = (int)jtlKunde.Id,
                    Firma = bestellung.Lieferanschrift.Firma,
                    Zusatz = bestellung.Lieferanschrift.FirmenZusatz,
                    Titel = bestellung.Lieferanschrift.Titel,
                    Anrede = bestellung.Lieferanschrift.Anrede.HasContent() ? bestellung.Lieferanschrift.Anrede : String.Empty,
                    Vorname = bestellung.Lieferanschrift.Vorname,
                    Name = bestellung.Lieferanschrift.Nachname,
                    Tel = bestellung.Lieferanschrift.Telefon,
                    Mobil = bestellung.Lieferanschrift.Mobil,
                    Fax = bestellung.Lieferanschrift.Fax,
                    Mail = bestellung.Lieferanschrift.Email ?? bestellung.Kunde.Email,
                    Strasse = bestellung.Lieferanschrift.Adresse.Straße + (bestellung.Lieferanschrift.Adresse.Hausnummer.HasContent() ? " " + bestellung.Lieferanschrift.Adresse.Hausnummer : String.Empty),
                    PLZ = bestellung.Lieferanschrift.Adresse.PLZ,
                    Ort = bestellung.Lieferanschrift.Adresse.Ort,
                    Bundesland = bestellung.Lieferanschrift.Adresse.Bundesland,
                    Land = bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Deutsch : bestellung.Kunde.Adresse.Land.Deutsch,
                    ISO = bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Iso2 : bestellung.Kunde.Adresse.Land.Iso2,
                    AdressZusatz = bestellung.Lieferanschrift.Zhd.HasContent() ? bestellung.Lieferanschrift.Zhd : bestellung.Lieferanschrift.Adresse.Anmerkung
                };
                try
                {
                    wawi.Insert(jtlLieferAdresse);
                    rollupDic.Add("TLieferadresse", jtlLieferAdresse.Id);
                }
                catch (Exception ex)
                {
                    Draderel.Common.Logging.Log.Warning("Error occured, rollup order, try again on next order sync");
                    Draderel.Common.Logging.Log.Warning(ex);
                    RollUp(wawi, rollupDic, bestellung);
                    onError(new ItemError("Error occured on TLieferadresse", true).ToList());
                    return;
                }
                Draderel.Common.Logging.Log.Info("Created Bestellung Lieferadresse (" + bestellung.Lieferanschrift + ")");
            }
            else
            {
                // Without a delivery address, the customer's own data become the delivery address
                // of the order.
                jtlLieferAdresse = new TLieferadresse
                {
                    Kunde = (int)jtlKunde.Id,
                    Firma = bestellung.Kunde.Firma,
                    Zusatz = bestellung.Kunde.FirmenZusatz,
                    Titel = bestellung.Kunde.Titel,
                    Anrede = bestellung.Kunde.Anrede.HasContent() ? bestellung.Kunde.Anrede : String.Empty,
                    Vorname = bestellung.Kunde.Vorname,
                    Name = bestellung.Kunde.Nachname,
                    Tel = bestellung.Kunde.Telefon,
                    Mobil = bestellung.Kunde.Mobil,
                    Fax = bestellung.Kunde.Fax,
                    Mail = bestellung.Kunde.Email,
                    Strasse = bestellung.Kunde.Adresse.Straße + (bestellung.Kunde.Adresse.Hausnummer.HasContent() ? " " + bestellung.Kunde.Adresse.Hausnummer : String.Empty),
                    PLZ = bestellung.Kunde.Adresse.PLZ,
                    Ort = bestellung.Kunde.Adresse.Ort,
                    Bundesland = bestellung.Kunde.Adresse.Bundesland,
                    Land = bestellung.Kunde.Adresse.Land.Deutsch,
                    ISO = bestellung.Kunde.Adresse.Land.Iso2,
                    AdressZusatz = bestellung.Kunde.Adresse.Anmerkung
                };
                try
                {
                    wawi.Insert(jtlLieferAdresse);
                    // Same key as in the other branch; only one of the two branches runs, so the
                    // key is added once.
                    rollupDic.Add("TLieferadresse", jtlLieferAdresse.Id);
                }
                catch (Exception ex)
                {
                    Draderel.Common.Logging.Log.Warning("Error occured, rollup order, try again on next order sync");
                    Draderel.Common.Logging.Log.Warning(ex);
                    RollUp(wawi, rollupDic, bestellung);
                    onError(new ItemError("Error occured on TLieferadresse", true).ToList());
                    return;
                }
                Draderel.Common.Logging.Log.Info("Created Bestellung Lieferadresse (" + bestellung.Lieferanschrift + ")");
            }


            #endregion

            #region detect languageid
            // Language resolution order: the argument, then the language of the delivery country,
            // then that of the customer's country.
            if (sprache == null)
            {
                sprache = (bestellung.Lieferanschrift?.Adresse?.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Sprache : bestellung.Kunde.Adresse.Land.Sprache);
            }
            if (sprache == null)
            {
                // Last resort is the configured language or, without one, the Wawi standard. A
                // configured language whose `WawiId` is 0 is replaced by the standard one.
                sprache = dbSettings.Language ?? TSpracheUsed.GetStandard(wawi);
                if (sprache.WawiId == 0) sprache = TSpracheUsed.GetStandard(wawi);
            }
            #endregion

            #region Bestellung

            // Takes the first text template found in this order: type "B" active, "B" inactive, "
            // " active, " " inactive, "A" active, "A" inactive. If none exists, the order later
            // gets text id 1.
            var wawiText = wawi.Select<TText>().Where(TText.Columns.Type, "B").Where(TText.Columns.Aktiv, "Y").ExecuteFirst() ??
                           wawi.Select<TText>().Where(TText.Columns.Type, "B").Where(TText.Columns.Aktiv, "N").ExecuteFirst() ??
                           wawi.Select<TText>().Where(TText.Columns.Type, " ").Where(TText.Columns.Aktiv, "Y").ExecuteFirst() ??
                           wawi.Select<TText>().Where(TText.Columns.Type, " ").Where(TText.Columns.Aktiv, "N").ExecuteFirst() ??
                           wawi.Select<TText>().Where(TText.Columns.Type, "A").Where(TText.Columns.Aktiv, "Y").ExecuteFirst() ??
                           wawi.Select<TText>().Where(TText.Columns.Type, "A").Where(TText.Columns.Aktiv, "N").ExecuteFirst();

            // `bestellNr` becomes the Wawi order number, and `kdnr` the internet order number
            // (`InetBestellNr`).
            string bestellNr = string.Empty;
            String kdnr = String.Empty;

            // With marketplace ids enabled, the shop order id is the internet number, and the Wawi
            // number is that id, followed by the marketplace name for strategy Anfang. For
            // example, ShopId "302-77" from "Amazon" gives "302-77 Amazon".
            if (marktplatzOrderIdWithZusatz) { kdnr = bestellung.ShopId; 
                if (marktplatzOrderIdAnfang) { bestellNr = bestellung.ShopId + " " + marktplatzName;} 
                else { bestellNr = bestellung.ShopId; }
            }
            else
            {
                // Without marketplace ids the internet number takes the Anfang suffix instead, and
                // the Wawi number is drawn from the number range.
                if (marktplatzOrderIdAnfang) { kdnr = bestellung.ShopId + " " + marktplatzName; } 
                else { kdnr = bestellung.ShopId; }
                // If the procedure returns nothing, the "Auftrag" number range is read directly.
                bestellNr = ProcessWawi.GetNextNummer(wawi, "Auftrag", dbSettings.JtlAccess.Company, false);
                if (!bestellNr.HasContent())
                {                        
                    TLaufendeNummern nummernkreis = null;
                    // Prefers the row for the configured company, else the row for company 0. If
                    // that query throws, it is retried with the user's company and again company
                    // 0.
                    try { nummernkreis = wawi.Select<TLaufendeNummern>().Where(TLaufendeNummern.Columns.Name, "Auftrag").Where(TLaufendeNummern.Columns.Firma, dbSettings.JtlAccess.Company).ExecuteFirst() ?? wawi.Select<TLaufendeNummern>().Where(TLaufendeNummern.Columns.Name, "Auftrag").Where(TLaufendeNummern.Columns.Firma, 0).ExecuteFirst(); }
                    catch { nummernkreis = wawi.Select<TLaufendeNummern>().Where(TLaufendeNummern.Columns.Name, "Auftrag").Where(TLaufendeNummern.Columns.Firma, mandant.Firma).ExecuteFirst() ?? wawi.Select<TLaufendeNummern>().Where(TLaufendeNummern.Columns.Name, "Auftrag").Where(TLaufendeNummern.Columns.Firma, 0).ExecuteFirst(); }
                    if (nummernkreis != null)
                    {
                        // The number is Prefix + Nummer + Suffix; for example "AU" + 1500 + ""
                        // gives "AU1500", and the stored counter is raised to 1501. If no range
                        // row exists, `bestellNr` stays empty.
                        bestellNr = nummernkreis.Prefix + nummernkreis.Nummer + nummernkreis.Suffix;
                        nummernkreis.Nummer++;
                        wawi.Update(nummernkreis).Execute();
                    }
                }
            }

            // Weights are loaded onto every article before `GetDefaultShipping` receives the
            // order.
            foreach (var artikel in bestellung.Artikel)
            {
                LoadArtikelWeights(wawi, Shop, artikel, dbSettings);
            }

            var versandart = TVersandart.GetDefaultShipping(wawi, bestellung, dbSettings, unicorn, shop);

            // The configured shop id is used only if that `TShop` row exists.
            int orderShop = 0;
            try
            {
                if (wawi.Select<TShop>().Where(TShop.Columns.ID, dbSettings.OrderAsShop).ExecuteFirst() != null)
                {
                    orderShop = Convert.ToInt32(dbSettings.OrderAsShop);
                }
                else
                {
                    // Otherwise the setting is reset to 0 and saved back to unicorn, and the order
                    // is stored with shop 0.
                    dbSettings.OrderAsShop = 0;
                    ExceptionUtils.DoCatched(() =>
                    {
                        SettingsConnector.SaveSettings(unicorn, "JTLConnector", shop, dbSettings, true);
                    });
                }
            }
            catch (Exception ex)
            {
                Draderel.Common.Logging.Log.Warning(ex);
            }

            TFirmaUstIdNr ustidnr = null;
            TFirma jtlFirma = null;
            try
            {
                // The seller's USt-ID for the order is searched only when a company id was
                // configured and the company row exists.
                if(firma > 0)
                {
                    jtlFirma = wawi.Select<TFirma>().Where(TFirma.Columns.ID, firma).ExecuteFirst();

                    if (jtlFirma != null)
                    {
                        try
                        {
                            // The target country is the delivery ISO2, else the billing ISO2, else
                            // "DE". Single quotes are doubled because the value is placed into the
                            // SQL text.
                            var land = (bestellung.Lieferanschrift?.Adresse?.Land?.Iso2 ?? bestellung.Rechnungsanschrift?.Adresse?.Land?.Iso2 ?? "DE").Replace("'", "''");

                            // Joins the company's VAT ids with its tax zones, so only an id whose
                            // country is part of one of the company's tax zones and equals the
                            // target ISO is returned.
                            string setSql = $"SELECT tFirmaUStIdNr.cUStId FROM tFirmaUStIdNr JOIN tSteuerzone ON tsteuerzone.kfirma =tFirmaUStIdNr.kFirma JOIN tsteuerzoneland ON tsteuerzone.kSteuerzone = tsteuerzoneland.kSteuerzone WHERE tSteuerzoneLand.cISO = '{land}' AND tFirmaUStIdNr.cLandISO = '{land}' AND tFirmaUStIdNr.kFirma = {firma}";

                            ustidnr = wawi.Select<TFirmaUstIdNr>().Raw(setSql).ExecuteFirst();
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex);
                        }

                        // Without a zone match, the company's home country is used: its `LandISO`,
                        // else the ISO2 resolved from its country name, else "DE".
                        if (!ustidnr.HasContent())
                        {
                            var landIso = "DE";
                            if (jtlFirma.LandISO.HasContent())
                            {
                                landIso = jtlFirma.LandISO;
                            }
                            else
                            {
                                var land = Land.GetLand(jtlFirma.Land);
                                if (land != null)
                                {
                                    landIso = land.Iso2;
                                }
                            }

                            ustidnr = wawi.Select<TFirmaUstIdNr>().Where(TFirmaUstIdNr.Columns.Firma, jtlFirma.Id).Where(TFirmaUstIdNr.Columns.LandISO, landIso).ExecuteFirst();
                        }
                    }
                }                
            }
            catch(Exception ex)
            {
                Log.Warning(ex);
            }

            // Optional extra weight from the Wawi options. A missing or unparsable value leaves 0.
            var zusatzGewicht = 0.00M;
            var zusatzGewichtString = TOptions.GetValue(wawi, "Zusatzgewicht");
            if (zusatzGewichtString.HasContent())
            {
                ExceptionUtils.DoCatched(() => { zusatzGewicht = Convert.ToDecimal(zusatzGewichtString); });
            }
            
            // Starts with the raw configured color, and the `ColorUtils.ToLong` result replaces it
            // only when both conversions succeed. The final value must lie within the int range,
            // since the order head converts it with `Convert.ToInt32`.
            long orderColor = dbSettings.OrderColor;
            try
            {
                orderColor = ColorUtils.ToLong(Convert.ToInt32(dbSettings.OrderColor));
            }
            catch { }
            TBestellungColor bestellungColor;

            // Makes sure a color row with this value exists. Lookup and insert failures are only
            // logged, and the order is stored with the color value either way.
            try
            {
                bestellungColor = null;
                bestellungColor = wawi.Select<TBestellungColor>().Where(TBestellungColor.Columns.Color, orderColor).ExecuteFirst();
                if (bestellungColor == null)
                {
                    try
                    {
                        bestellungColor = new TBestellungColor { Color = orderColor, Name = "" };
                        wawi.Insert(bestellungColor);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            int bestellHinweis = 0;
            var anmerkung = bestellung.Anmerkung;
            try
            {
                // When enabled, the remark becomes a `Bestellhinweis`. Only if a positive hint id
                // comes back is `Anmerkung` cleared; otherwise the remark stays on the order.
                if (dbSettings.UseBestellHinweisInsteadOfAnmerkung && anmerkung.HasContent())
                {
                    ExceptionUtils.DoCatched(() => { bestellHinweis = Convert.ToInt32(TBestellHinweis.CreateNewBestellHinweis(wawi, anmerkung)); });
                    if (bestellHinweis > 0) anmerkung = String.Empty;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            // Replaces the language with the matching Wawi row when one is found, so its `WawiId`
            // can be written to the order.
            if (sprache != null)
            {
                try
                {
                    var sp = TSpracheUsed.FindByIso(wawi, sprache);
                    if (sp != null) sprache = sp;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }
            }
            // An order without a payment term takes the term of the first setting for its payment
            // type, and orders with payment type Unknown are skipped. For example, settings
            // {Vorkasse: 0, Rechnung: 14} and a Rechnung order give 14 days.
            if (bestellung.ZahlungszielTage <= 0 && bestellung.Zahlungsart != Zahlungsart.Unknown)
            {
                var zahlungsartEinstellungen = (settings.ZahlungsartEinstellungen ?? new List<ZahlungsartEinstellung>());
                foreach (var einstellung in zahlungsartEinstellungen)
                {
                    try
                    {
                        if (einstellung.Zahlungsart == bestellung.Zahlungsart)
                        {
                            bestellung.ZahlungszielTage = einstellung.Zahlungsziel;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }
                }
            }
            
            // The tax zone country starts as "DE", is overridden by the company's country and then
            // by the country of the found USt-ID. It is stored as `VersandlandISO`.
            var zoneISO = "DE";

            try
            {
                if (jtlFirma != null && jtlFirma.LandISO.HasContent()) zoneISO = jtlFirma.LandISO;

                if (ustidnr != null && ustidnr.LandISO.HasContent()) zoneISO = ustidnr.LandISO;
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            // Orders marked unpaid get status `NichtFreigegeben`. The payment term prefers the
            // customer's term, then the order's, else 0. Priority is clamped to -5..5, so 8
            // becomes 5 and -9 becomes -5. `Faktor` starts at 1, and `Bezahlt` is set to now only
            // when payments are taken over.
            var jtlBestellung = new TBestellung
            {
                Status = bestellung.BestellStatus == Common.Enums.Status.NichtBezahlt ? NichtFreigegeben : null,
                InetBestellNr = kdnr,
                BestellNr = bestellNr,
                Rechnung_kRechnung = 0,
                Adresse_kAdresse = 0,
                Type = "B",
                Zahlungsziel = jtlKunde.Zahlungsziel > 0 ? jtlKunde.Zahlungsziel : (bestellung.ZahlungszielTage > 0 ? bestellung.ZahlungszielTage : 0),
                VersandArt_kVersandArt = (int)(versandart != null ? versandart.Id : 0),
                Rabatt = 0.00M,
                InetBestellung = 0,
                Beschreibung = "N",
                Inet = "N",
                BestellHinweis = bestellHinweis,
                Shop = orderShop,
                Logistik = 0,
                Gutschein = 0.00M,
                IGL = 0,
                UStFrei = UStFrei.NichtUstFrei,
                Skonto = 0.00M,
                Color = Convert.ToInt32(orderColor),
                Storno = 0,
                ZahlungsTyp = 0,
                HatUpload = 0,
                ZusatzGewicht = zusatzGewicht,
                Waehrung = MapWaehrung(bestellung.Waehrung),
                ZahlungsArt = (int)tZahlungsart.Id,
                VersandBruttoPreis = bestellung.Versandkosten,
                Erstellt = bestellung.Bestelldatum,
                RechnungsAdresse = (int)jtlRechnungsAdresse.Id,
                LieferAdresse = (int)jtlLieferAdresse.Id,
                Anmerkung = anmerkung,
                Platform = PlatformDraderel,
                Firma = firma,
                Benutzer_kBenutzer = (int)mandant.Id,
                Kunde_kKunde = (int)jtlKunde.Id,
                Sprache = sprache != null ? (int)sprache.WawiId : 0,
                Text_kText = (int)(wawiText != null ? wawiText.Id : 1),
                Faktor = 1.0M,
                KomplettAusgeliefert = false,
                Bezahlt = (zahlungUebernehmen ? (DateTime?)DateTime.Now : null),
                UserName = bestellung.Kunde?.Benutzername ?? bestellung.Kunde?.Kundennummer ?? String.Empty,
                VersandlandISO = zoneISO,
                UstId = ustidnr != null ? (ustidnr.UstId.HasContent() ? ustidnr.UstId : String.Empty) : String.Empty,
                Premium = false,
                Jfoid = null,
                FulfillmentLieferant = 0,
                Kundenauftragsnummer = String.Empty,
                IstExterneRechnung = false,
                Prio = (bestellung.Priorität <= -5 ? -5 : (bestellung.Priorität > 5 ? 5 : bestellung.Priorität)),
                IstReadOnly = false,
                MaxLiefertage = bestellung.MaxLiefertage
            };

            // The currency factor stays 1 when the Wawi default currency equals the order
            // currency.
            var faktor = 1.00M;

            try
            {
                var nativeWaehrung = NewTable.TWaehrung.GetDefault(wawi);
                if (nativeWaehrung != null && WaehrungsUtil.MapFromIso(nativeWaehrung.EAMapping) != bestellung.Waehrung)
                {
                    try
                    {
                        // The rate comes from unicorn's `UKurs` when a row exists, else from the
                        // Wawi currency table. The older or newer table class is chosen by
                        // comparing the Wawi version with `MinVersion`. Any failure keeps factor
                        // 1.
                        var wkurs = UKurs.GetUKurs(unicorn, bestellung.Waehrung);
                        if (TVersion.GetVersion(wawi, Shop) < MinVersion)
                        {
                            faktor = wkurs != null ? UKurs.GetKurs(unicorn, bestellung.Waehrung) : Convert.ToDecimal(Table.TWaehrung.GetKurs(wawi, bestellung.Waehrung));
                        }
                        else
                        {
                            faktor = wkurs != null ? UKurs.GetKurs(unicorn, bestellung.Waehrung) : Convert.ToDecimal(Draderel.Wawi.JTL.NewTable.TWaehrung.GetKurs(wawi, bestellung.Waehrung));
                        }
                        jtlBestellung.Faktor = faktor;
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex.Message);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex);
            }

            // Same condition as the address attributes below. When an original address and a
            // change list exist, a note is appended to the status text, or becomes the status if
            // there was none.
            if (bestellung.LieferanschriftOriginal != null && bestellung.LieferanschriftChanges.HasContent())
            {
                jtlBestellung.Status = jtlBestellung.Status != null ? jtlBestellung.Status + " Adresse durch unicorn 2 korrigiert." : "Adresse durch unicorn 2 korrigiert.";
            }

            try
            {
                // The order head is created through the Wawi procedure. Its id and the Wawi number
                // are then written back to `bestellung`, and every following insert refers to that
                // id.
                ProcessWawi.BestellungAnlegen(wawi, jtlBestellung);
                rollupDic.Add("TBestellung", jtlBestellung.Id);
            }
            catch (Exception ex)
            {
                Log.Warning("Error occured, rollup order, try again on next order sync");
                Log.Warning(ex);
                RollUp(wawi, rollupDic, bestellung);
                onError(new ItemError("Error occured on TBestellung", true).ToList());
                return;
            }
            bestellung.WawiId = jtlBestellung.Id;
            bestellung.WawiAuftragsNummer = bestellNr;

            // The marketplace attribute is written for every order, and its failure aborts.
            var bestellungAttributMarktplatz = new TBestellungAttribute { Bestellung = bestellung.WawiId, Name = MarktplatzAttribut, Value = marktplatzName };
            try
            {
                wawi.Insert(bestellungAttributMarktplatz);
                rollupDic.Add("TBestellungAttribute", bestellungAttributMarktplatz.Id);
            }
            catch (Exception ex)
            {
                Log.Warning("Error occured, rollup order, try again on next order sync");
                Log.Warning(ex);
                RollUp(wawi, rollupDic, bestellung);
                onError(new ItemError("Error occured on TBestellungAttribute", true).ToList());
                return;
            }

            // The original billing mail is stored cut to 4000 characters. Only an insert failure
            // aborts, because the rollback bookkeeping itself runs inside `DoCatched`.
            if (bestellung.MailReOriginal != null && bestellung.MailReOriginal.HasContent())
            {
                var bestellungAttributOriginalReMail = new TBestellungAttribute { Bestellung = bestellung.WawiId, Name = MailReOriginalAttribut, Value = TextUtils.Cut(bestellung.MailReOriginal, 4000, Points.End) };
                try
                {
                    wawi.Insert(bestellungAttributOriginalReMail);
                    ExceptionUtils.DoCatched(() =>
                    {
                        rollupDic.Add("TBestellungAttributeOriginalReMail", bestellungAttributOriginalReMail.Id);
                    });
                }
                catch (Exception ex)
                {
                    Log.Warning("Error occured, rollup order, try again on next order sync");
                    Log.Warning(ex);
                    RollUp(wawi, rollupDic, bestellung);
                    onError(new ItemError("Error occured on TBestellungAttributeOriginalReMail", true).ToList());
                    return;
                }
            }

            // Same handling for the original delivery mail.
            if (bestellung.MailLiOriginal != null && bestellung.MailLiOriginal.HasContent())
            {
                var bestellungAttributOriginalLiMail = new TBestellungAttribute { Bestellung = bestellung.WawiId, Name = MailLiOriginalAttribut, Value = TextUtils.Cut(bestellung.MailLiOriginal, 4000, Points.End) };
                try
                {
                    wawi.Insert(bestellungAttributOriginalLiMail);
                    ExceptionUtils.DoCatched(() =>
                    {
                        rollupDic.Add("TBestellungAttributeOriginalLiMail", bestellungAttributOriginalLiMail.Id);
                    });
                }
                catch (Exception ex)
                {
                    Log.Warning("Error occured, rollup order, try again on next order sync");
                    Log.Warning(ex);
                    RollUp(wawi, rollupDic, bestellung);
                    onError(new ItemError("Error occured on TBestellungAttributeOriginalLiMail", true).ToList());
                    return;
                }
            }

            // Both the original delivery address text and the change list are stored, each cut to
            // 4000 characters, and each insert failure aborts.
            if (bestellung.LieferanschriftOriginal != null && bestellung.LieferanschriftChanges.HasContent())
            {
                var bestellungAttributOriginalAdresse = new TBestellungAttribute { Bestellung = bestellung.WawiId, Name = LieferadresseOriginalAttribut, Value = TextUtils.Cut(bestellung.LieferanschriftOriginal.ToString(), 4000, Points.End) };
                try
                {
                    wawi.Insert(bestellungAttributOriginalAdresse);
                    rollupDic.Add("TBestellungAttributeOriginalAdresse", bestellungAttributOriginalAdresse.Id);
                }
                catch (Exception ex)
                {
                    Log.Warning("Error occured, rollup order, try again on next order sync");
                    Log.Warning(ex);
                    RollUp(wawi, rollupDic, bestellung);
                    onError(new ItemError("Error occured on TBestellungAttributeOriginalAdresse", true).ToList());
                    return;
                }

                var bestellungAttributAddressChanges = new TBestellungAttribute { Bestellung = bestellung.WawiId, Name = LieferadresseChangesAttribut, Value = TextUtils.Cut(bestellung.LieferanschriftChanges, 4000, Points.End) };
                try
                {
                    wawi.Insert(bestellungAttributAddressChanges);
                    rollupDic.Add("TBestellungAttributAddressChanges", bestellungAttributAddressChanges.Id);
                }
                catch (Exception ex)
                {
                    Log.Warning("Error occured, rollup order, try again on next order sync");
                    Log.Warning(ex);
                    RollUp(wawi, rollupDic, bestellung);
                    onError(new ItemError("Error occured on TBestellungAttributAddressChanges", true).ToList());
                    return;
                }
            }

            // Original currency and total are kept when the order was converted and the original
            // total exceeds 0.01. Failures here are only logged and never abort.
            if (bestellung.OriginalWaehrung != bestellung.Waehrung && bestellung.OriginalGesamtkosten > 0.01M)
            {
                var bestellungAttributOriginalWaehrung = new TBestellungAttribute { Bestellung = bestellung.WawiId, Name = OriginalWaehrungAttribut, Value = bestellung.OriginalWaehrung.ToIso() };
                try
                {
                    wawi.Insert(bestellungAttributOriginalWaehrung);
                    ExceptionUtils.DoCatched(() =>
                    {
                        rollupDic.Add("TBestellungAttributOriginalWaehrung", bestellungAttributOriginalWaehrung.Id);
                    });
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }

                // Formatted with two decimals in the current culture, so 12.5 becomes "12.50" or
                // "12,50".
                var bestellungAttributOriginalGesamtkosten = new TBestellungAttribute { Bestellung = bestellung.WawiId, Name = OriginalGesamtkostenAttribut, Value = String.Format("{0:0.00}", bestellung.OriginalGesamtkosten) };
                try
                {
                    wawi.Insert(bestellungAttributOriginalGesamtkosten);
                    ExceptionUtils.DoCatched(() =>
                    {
                        rollupDic.Add("TBestellungAttributOriginalGesamtkosten", bestellungAttributOriginalGesamtkosten.Id);
                    });
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }
            }

            // Counts the articles per tax rate; the result picks the rate for the coupon and
            // shipping positions.
            var steuern = new Dictionary<Steuer, int>();
        
            // Running position number: `ProcessArtikel` advances it by ref, coupons take the next
            // values, and the shipping position gets the last one.
            var posNummer = 1;

            // The delivery country is the delivery address country if present, else the
            // customer's.
            var lieferland = bestellung.Kunde.Adresse.Land;
            if (bestellung.Lieferanschrift != null && bestellung.Lieferanschrift.Adresse != null && bestellung.Lieferanschrift.Adresse.Land != null) lieferland = bestellung.Lieferanschrift.Adresse.Land;

            // Derived from the tax zone country chosen above, not from the delivery address, and
            // passed to `ProcessArtikel` next to `lieferland`.
            var versandland = Draderel.Common.Interface.Land.GetLandFromIso(jtlBestellung?.VersandlandISO ?? "DE");

            // Builds a readable line for the order log. An article "Hammer" with number "A-100",
            // shop id "555" and price 9.99 adds " Hammer(A-100-555) (9.99 €)," with the current
            // culture's decimal separator.
            var logAnnotation = "mit";
            Draderel.Common.Logging.Log.Info("Now process {0} articles", bestellung.Artikel.Count);
            foreach (var artikel in bestellung.Artikel)
            {
                try
                {
                    // A failure for any single article rolls back the whole order.
                    ProcessArtikel(wawi, Shop, artikel, jtlBestellung, lieferland, versandland, ref posNummer, dbSettings, bestellung, firma);

                    ExceptionUtils.DoCatched(() => { logAnnotation += $" {artikel.Name ?? ""}({(artikel.ArtikelNummer.HasContent() ? artikel.ArtikelNummer + "-" : "")}{artikel.ShopId ?? ""}) ({artikel.Preis.ToString("F")} €),"; });
                }
                catch (Exception ex)
                {
                    Log.Warning("Error occured, rollup order, try again on next order sync");
                    Log.Warning(ex);
                    RollUp(wawi, rollupDic, bestellung);
                    onError(new ItemError("Error occured on processing article", true).ToList());
                    return;
                }
                // After each article, every unicorn shop gets a quick-modification check for the
                // article and for its parent; errors there are swallowed.
                foreach (var uShop in unicorn.Select<UShop>().Execute())
                {
                    try
                    {
                        UArtikel.CheckAction(unicorn, uShop, artikel, false, ActionValue.ModQuick, false, false, true, null, "JtlConnector.CreateBestellung");
                    }
                    catch { }
                    try
                    {
                        if (artikel.Parent != null)
                        {
                            UArtikel.CheckAction(unicorn, uShop, artikel.Parent, false, ActionValue.ModQuick, false, false, true, null, "JtlConnector.CreateBestellung");
                        }
                    }
                    catch { }
                }
                // Per-rate counter; for example three articles at 19% and one at 7% give {19%: 3,
                // 7%: 1}.
                var value = (steuern.ContainsKey(artikel.MwSt)) ? steuern[artikel.MwSt] : 0;
                steuern[artikel.MwSt] = value + 1;
            }

            // If no positions at all were stored for the order, the import is treated as failed
            // and handed to `RollUp`.
            if (wawi.AggregateFunction<TBestellpos>().Where(TBestellpos.Columns.Bestellung_kBestellung, bestellung.WawiId).Count(TBestellpos.Columns.ID).ExecuteInt64() == 0)
            {
                Log.Warning("Order got no active positions, rollup order, try again on next order sync");
                RollUp(wawi, rollupDic, bestellung);
                onError(new ItemError("Order got no active positions", true).ToList());
                return;
            }

            Steuer mostFrequent = null;
            /* If anommally is the case, that diffrent taxes are used for the articles,
                * this routine grabs the most expensive.
                * After that we grab the most frequently.
                * But we dont want that the 19% is magically falling back to 7%.
                */
            foreach (var steuer in steuern.Keys)
            {
                if (mostFrequent == null)
                {
                    mostFrequent = steuer;
                }
                else
                {
                    if (steuer.Satz > mostFrequent.Satz) mostFrequent = steuer;
                }
            }
            foreach (var steuer in steuern.Keys)
            {
                if (mostFrequent == null)
                {
                    mostFrequent = steuer;
                }
                else
                {
                    if (steuern[steuer] > steuern[mostFrequent]) mostFrequent = steuer;
                }
            }
            try
            {
                // Orders whose most frequent rate is `NoMwSt` are reloaded and marked tax-free.
                if (mostFrequent != null && mostFrequent == Steuer.NoMwSt)
                {
                    var tempOrder = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, jtlBestellung.Id).ExecuteFirst();
                    if (tempOrder != null)
                    {
                        // Missing billing and delivery addresses are first built from the customer
                        // data on `bestellung`. This changes the object that unicorn receives
                        // later.
                        if (bestellung.Rechnungsanschrift == null)
                        {
                            bestellung.Rechnungsanschrift = new Anschrift()
                            {
                                Adresse = bestellung.Kunde.Adresse,
                                Anrede = bestellung.Kunde.Anrede,
                                Email = bestellung.Kunde.Email,
                                Fax = bestellung.Kunde.Fax,
                                Firma = bestellung.Kunde.Firma,
                                FirmenZusatz = bestellung.Kunde.FirmenZusatz,
                                Geschlecht = bestellung.Kunde.Geschlecht,
                                Mobil = bestellung.Kunde.Mobil,
                                Nachname = bestellung.Kunde.Nachname,
                                Telefon = bestellung.Kunde.Telefon,
                                Zhd = bestellung.Kunde.Zhd,
                                UStId = bestellung.Kunde.UStId,
                                Vorname = bestellung.Kunde.Vorname,
                                Titel = bestellung.Kunde.Titel
                            };
                        }
                        if (bestellung.Lieferanschrift == null)
                        {
                            bestellung.Lieferanschrift = bestellung.Rechnungsanschrift;
                        }

                        // A delivery country outside the EU, or an unknown one, gives
                        // `AusserhalbEu`. Inside the EU the order becomes `Igl` only when the
                        // delivery, billing or customer USt-ID is present; otherwise the flag is
                        // left unchanged.
                        if (!(bestellung.Lieferanschrift?.Adresse?.Land?.Eu ?? false))
                        {
                            tempOrder.UStFrei = UStFrei.AusserhalbEu;
                        }
                        else if (bestellung.Lieferanschrift?.Adresse?.Land?.Eu ?? false)
                        {
                            if (bestellung.Lieferanschrift.UStId.HasContent() || bestellung.Rechnungsanschrift.UStId.HasContent() || bestellung.Kunde.UStId.HasContent()) tempOrder.UStFrei = UStFrei.Igl;
                        }

                        // The changed order head is saved through the Wawi procedure; any failure
                        // in this block is only logged.
                        ProcessWawi.BestellungAendern(wawi, tempOrder, settings, unicorn, Shop, bestellung);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            // Each coupon becomes a position of type 4 with the negated amount and the chosen tax
            // rate, or 19% when no rate was found.
            foreach (var coupon in bestellung.Gutscheine)
            {
                // A code "Rabatt" stays "Rabatt", another code X gives "Coupon - Code: X", and no
                // code gives "Coupon".
                var couponText = (coupon.Code != null ? (coupon.Code.Equals("Rabatt") ? "Rabatt" : "Coupon - Code: " + coupon.Code) : "Coupon");
                var jtlCoupon = new TBestellpos
                {
                    Artikel_kArtikel = 0,
                    Bestellung_kBestellung = (int)jtlBestellung.Id,
                    VKPreis = (decimal)(-(float)coupon.Rabatt),
                    MwSt = (mostFrequent ?? Steuer.MwSt19).Satz,
                    Anzahl = 1.0m,
                    String = couponText,
                    Rabatt = 0.0M,
                    VKNetto = CalcNetto(-(coupon.Rabatt), (mostFrequent ?? Steuer.MwSt19).Satz),
                    ArtNr = null,
                    Type = 4,
                    Hinweis = coupon.Bemerkung,
                    HatUpload = 0,
                    Unique = null,
                    Konfigitem = 0,
                    Dropshipping = 0,
                    EKNetto = 0.00M,
                    OrderItemId = null,
                    ItemID = null,
                    TransactionID = null,
                    AmazonBestellungPos = 0,
                    Sort = posNummer++,
                    BestellStueckliste = 0,
                    StringStandard = couponText
                };
                try
                {
                    ProcessWawi.BestellposAnlegen(wawi, jtlCoupon);
                    ExceptionUtils.DoCatched(() =>
                    {
                        // The key is fixed, so with several coupons only the first coupon's id can
                        // be added; later `Add` calls happen inside `DoCatched`.
                        rollupDic.Add("TBestellposCoupon", jtlCoupon.Id);
                    });

                    ExceptionUtils.DoCatched(() => { logAnnotation += $" {jtlCoupon.String} ({jtlCoupon.VKPreis.ToString("F")} €),"; });
                }
                catch (Exception ex)
                {
                    Log.Warning("Error occured, rollup order, try again on next order sync");
                    Log.Warning(ex);
                    RollUp(wawi, rollupDic, bestellung);
                    onError(new ItemError("Error occured on tBestellposCoupon", true).ToList());
                    return;
                }
            }

            // The shipping text is "Versand", or "Versand (DHL)" when a carrier is given. It is
            // replaced by the shipping method's name when that has one.
            string artikelText = !bestellung.VersandDienstleister.HasContent() ? "Versand" : "Versand (" + bestellung.VersandDienstleister + ")";
            try
            {
                if (versandart != null && versandart.Name.HasContent()) artikelText = versandart.Name;
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            // Download orders get no shipping position. Otherwise the shipping costs become a type
            // 2 position using the last position number, with net price computed at the chosen
            // rate or 19%.
            if (!bestellung.IsDownload)
            {
                var jtlVersand = new TBestellpos
                {
                    Artikel_kArtikel = 0,
                    Bestellung_kBestellung = (int)jtlBestellung.Id,
                    VKPreis = bestellung.Versandkosten,
                    MwSt = (mostFrequent ?? Steuer.MwSt19).Satz,
                    Anzahl = 1.0m,
                    String = artikelText,
                    Rabatt = 0.0M,
                    VKNetto = CalcNetto(bestellung.Versandkosten, mostFrequent != null ? mostFrequent.Satz : 19.0M),
                    ArtNr = null,
                    Type = 2,
                    Hinweis = null,
                    HatUpload = 0,
                    Unique = null,
                    Konfigitem = 0,
                    Dropshipping = 0,
                    EKNetto = 0.00M,
                    OrderItemId = null,
                    ItemID = null,
                    TransactionID = null,
                    AmazonBestellungPos = 0,
                    Sort = posNummer,
                    BestellStueckliste = 0,
                    StringStandard = artikelText
                };
                try
                {
                    ProcessWawi.BestellposAnlegen(wawi, jtlVersand);
                    rollupDic.Add("TBestellposVersand", jtlVersand.Id);

                    ExceptionUtils.DoCatched(() => { logAnnotation += $" {jtlVersand.String} ({jtlVersand.VKPreis.ToString("F")} €)"; });
                }
                catch (Exception ex)
                {
                    Log.Warning("Error occured, rollup order, try again on next order sync");
                    Log.Warning(ex);
                    RollUp(wawi, rollupDic, bestellung);
                    onError(new ItemError("Error occured on TBestellposVersand", true).ToList());
                    return;
                }
            }
            // Logs the order together with the article, coupon and shipping line built above.
            TLog.OrderAdded(wawi, bestellung, logAnnotation);


            // Payments are written only when taking over payments is enabled and the total is
            // positive.
            if (settings.ZahlungUebernehmen && bestellung.Gesamtkosten > 0.00M)
            {
                // A fully paid order gets one payment of the whole total. A partly paid one gets a
                // payment of `TeilPaidWert` instead.
                if (zahlungUebernehmen)
                {
                    TZahlung jtlZahlung = new TZahlung
                    {
                        Datum = bestellung.ZahlungsDatum ?? bestellung.Bestelldatum ?? DateTime.Now,
                        Betrag = bestellung.Gesamtkosten,
                        Bestellung = Convert.ToInt32(jtlBestellung.Id),
                        Anzahlung = 0,
                        Hinweis = null,
                        KeinExport = 0,
                        SKRManuell = null,
                        Name = tZahlungsart.Name,
                        Zahlungsart = (int)tZahlungsart.Id,
                        Benutzer = (int)TBenutzer.GetOrCreateUnicornBenutzer(unicorn, shop).Id,
                        ZahlungsabgleichUmsatz = 0,
                        Zuweisungstyp = 0,
                        Zahlungstyp = 0
                    };
                    // A transaction id from the marketplace is attached only when present.
                    if (bestellung.ZahlungsTransactionId.HasContent()) jtlZahlung.ExternalTransactionId = bestellung.ZahlungsTransactionId;

                    try
                    {
                        // A payment with the same order, amount and payment type is not inserted
                        // twice, so a rerun of this step adds no duplicate.
                        if (wawi.Select<TZahlung>().Where(TZahlung.Columns.Bestellung, jtlZahlung.Bestellung).Where(TZahlung.Columns.Betrag, jtlZahlung.Betrag).Where(TZahlung.Columns.Zahlungsart, jtlZahlung.Zahlungsart).ExecuteFirst() == null)
                        {
                            wawi.Insert(jtlZahlung);
                            rollupDic.Add("TZahlung", jtlZahlung.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Error occured, rollup order, try again on next order sync");
                        Log.Warning(ex);
                        RollUp(wawi, rollupDic, bestellung);
                        onError(new ItemError("Error occured on TZahlung", true).ToList());
                        return;
                    }
                }
                else if (bestellung.TeilPaid && bestellung.TeilPaidWert > 0.00M)
                {
                    TZahlung jtlZahlung = new TZahlung
                    {
                        Datum = bestellung.ZahlungsDatum ?? bestellung.Bestelldatum ?? DateTime.Now,
                        Betrag = bestellung.TeilPaidWert,
                        Bestellung = Convert.ToInt32(jtlBestellung.Id),
                        Anzahlung = 0,
                        Hinweis = null,
                        KeinExport = 0,
                        SKRManuell = null,
                        Name = tZahlungsart.Name,
                        Zahlungsart = (int)tZahlungsart.Id,
                        Benutzer = (int)TBenutzer.GetOrCreateUnicornBenutzer(unicorn, shop).Id,
                        ZahlungsabgleichUmsatz = 0,
                        Zuweisungstyp = 0,
                        Zahlungstyp = 0
                    };
                    if (bestellung.ZahlungsTransactionId.HasContent()) jtlZahlung.ExternalTransactionId = bestellung.ZahlungsTransactionId;

                    try
                    {
                        if (wawi.Select<TZahlung>().Where(TZahlung.Columns.Bestellung, jtlZahlung.Bestellung).Where(TZahlung.Columns.Betrag, jtlZahlung.Betrag).Where(TZahlung.Columns.Zahlungsart, jtlZahlung.Zahlungsart).ExecuteFirst() == null)
                        {
                            wawi.Insert(jtlZahlung);
                            rollupDic.Add("TZahlung", jtlZahlung.Id);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Error occured, rollup order, try again on next order sync");
                        Log.Warning(ex);
                        RollUp(wawi, rollupDic, bestellung);
                        onError(new ItemError("Error occured on TZahlung", true).ToList());
                        return;
                    }
                }
                // This log entry is written whenever the outer condition holds.
                TLog.OrderSetPaid(wawi, bestellung, "[1]");
            }

            // Internet payment info for debit or card payments is stored with the masked card data
            // from above.
            if (bestellung.ZahlungsartIstLastschrift || bestellung.ZahlungsartIstKreditkarte)
                if (bestellung.ZahlungDaten != null)
                {
                    var jtlZahlungsInfo = new TInetzahlungsinfo
                    {
                        Id = 99999,
                        InetBestellung = 0,
                        BankName = bestellung.ZahlungDaten.Bank,
                        BLZ = bestellung.ZahlungDaten.Blz,
                        KontoNr = bestellung.ZahlungDaten.KontoNummer,
                        KartenNr = bestellung.ZahlungDaten.Kartennummer,
                        Gueltigkeit = bestellung.ZahlungDaten.Gueltigkeit,
                        CVV = bestellung.ZahlungDaten.CVV,
                        KartenTyp = bestellung.ZahlungDaten.KartenTyp,
                        Inhaber = bestellung.ZahlungDaten.Inhaber,
                        Bestellung = Convert.ToInt32(jtlBestellung.Id),
                        Shop = Convert.ToInt32(bestellung.Shop.Id),
                        IBAN = bestellung.ZahlungDaten.IBAN,
                        BIC = bestellung.ZahlungDaten.BIC
                    };
                    try
                    {
                        wawi.Insert(jtlZahlungsInfo);
                        rollupDic.Add("TInetzahlungsinfo", jtlZahlungsInfo.Id);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Error occured, rollup order, try again on next order sync");
                        Log.Warning(ex);
                        RollUp(wawi, rollupDic, bestellung);
                        onError(new ItemError("Error occured on TInetzahlungsinfo", true).ToList());
                        return;
                    }
                }

            #endregion

            #region detect BestellStati

            try
            {
                // If the stored order comes back marked as completely delivered after positions
                // and payments were written, the flag is reset to false.
                var order = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, jtlBestellung.Id).ExecuteFirst();
                if (order != null && order.KomplettAusgeliefert)
                {
                    Draderel.Common.Logging.Log.Info("Fix Komplett ausgeliefert");
                    order.KomplettAusgeliefert = false;
                    wawi.Update(order).Execute();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            try
            {
                // Copies each position's text into its standard text and ignores single failures.
                // The same copy runs again as one SQL statement further down.
                var posis = wawi.Select<TBestellpos>().Where(TBestellpos.Columns.Bestellung_kBestellung, jtlBestellung.Id).Execute();
                if (posis != null)
                {
                    foreach (var pos in posis)
                    {
                        try
                        {
                            pos.StringStandard = pos.String;
                            wawi.Update(pos).Execute();
                        }
                        catch (Exception) { }
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex);
            }

            #endregion

            // Unicorn receives the order only after the Wawi order is complete.
            UBestellung.Save(unicorn, Shop, bestellung);

            // Fires the order-created workflow when enabled in `dbSettings` and the assembly
            // exists; errors are only logged.
            if (dbSettings.UseJTLWorkflow)
            {
                try
                {
                    if (File.Exists(dbSettings.JTLWorkflowAssemblyPath))
                    {
                        var workflow = new JTLWorkflow(wawi, unicorn, Shop, dbSettings);
                        workflow.Auftrag(bestellung, JTLWorkflow.AuftragEvent.AuftragErstellt);
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }
            }

            // Marks the order paid in unicorn only when the payment take-over applies, and then
            // fires the workflow for complete payment.
            if (settings.ZahlungUebernehmen && zahlungUebernehmen)
            {
                UBestellung.SetPaid(unicorn, Shop, bestellung, true);
                if (dbSettings.UseJTLWorkflow)
                {
                    try
                    {
                        if (File.Exists(dbSettings.JTLWorkflowAssemblyPath))
                        {
                            var workflow = new JTLWorkflow(wawi, unicorn, Shop, dbSettings);
                            workflow.Auftrag(bestellung, JTLWorkflow.AuftragEvent.AuftragKomplettBezahlt);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }
                }
            }

            // With a foreign-currency factor the total is divided by it: 110.00 with factor 1.10
            // gives 100.00, and a non-positive factor divides by 1. This runs after the payment
            // rows, which therefore carry the undivided total.
            if (!MathUtils.IsApproximatelyEqual(faktor, 1.00M, 0.0001M))
            {
                try
                {
                    bestellung.Gesamtkosten = bestellung.Gesamtkosten / (faktor > 0.00M ? faktor : 1.00M);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex.Message);
                }
            }

            try
            {
                // Article mappings are reloaded for every article once the order exists.
                foreach (var artikel in bestellung.Artikel)
                {
                    TArtikel.LoadMapping(wawi, shop, artikel, settings, true);
                }
            }
            catch(Exception ex)
            {
                Log.Warning(ex);
            }

            // The statistic flag is set in unicorn only when sending reports success.
            if (Common.Statistic.Send(bestellung, licence, haendlerLand, haendlerPlz, unicorn, shop))
                UBestellung.SetStatistic(unicorn, Shop, bestellung, true);

            try
            {
                // Repeats the text copy for all positions of the order in one statement; the
                // numeric order id is placed into the SQL text.
                wawi.Execute("UPDATE tBestellpos SET cStringStandard = cString WHERE tBestellung_kBestellung = " + jtlBestellung.Id);
            }
            catch { }

            #region Sperre
            try
            {
                // Locked orders get the hold reason "In Prüfung durch Marktplatz" unless they
                // already have one; a `RueckhalteGrund` of 0 or less counts as none.
                if(bestellung.BestellStatus == Common.Enums.Status.Gesperrt)
                {
                    var order = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, jtlBestellung.Id).ExecuteFirst();
                    if (order != null && order.RueckhalteGrund <= 0)
                    {
                        var reason = TRueckhalteGrund.GetOrCreate(wawi, "In Prüfung durch Marktplatz");
                        if (reason != null && reason.Id > 0)
                        {
                            order.RueckhalteGrund = (int)reason.Id;
                            // The order is saved through the procedure, marked locked in unicorn
                            // and logged in both logs.
                            ProcessWawi.BestellungAendern(wawi, order, settings, unicorn, Shop, bestellung);
                            UBestellung.SetLocked(unicorn, Shop, bestellung, true);
                            Log.ReleaseVerbose("Bestellung gesperrt, {0}", bestellung.ShopId);
                            TLog.OrderChanged(wawi, bestellung, $"[{jtlBestellung.Id}] Bestellung gesperrt, wird vom Marktplatz aktuell geprüft");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            #endregion

            // Reached only when no abort path returned earlier.
            onSuccess(bestellung);
        }
    }
}
