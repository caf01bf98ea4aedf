/*
 * Turns one marketplace order into wawi database rows and then records the result in the unicorn
 * sync store. The single method first reuses or creates the customer by e-mail and stores customer
 * attributes and bank data, masking card data first. It then writes billing and delivery
 * addresses, picks the order numbers, and inserts the order, its attributes, article, coupon and
 * shipping positions, the payment and the key figures. The id of each newly inserted row is
 * collected in a local dictionary; when a tracked insert fails, those ids go to RollUp, onError is
 * called and the method returns. After the wawi writes, the order is saved to the sync store,
 * statistics are sent and onSuccess receives the order.
 */
using System;
using System.Collections.Generic;
using Draderel.Wawi.JTL.Table;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Wawi.JTL
{
    public partial class JtlConnector2 : JtlConnector
    {
        /// <summary>
        /// Builds every wawi row for one marketplace order. onError is called at most once and is
        /// always followed by return; onSuccess is only reached at the very end. tZahlungsart
        /// supplies the payment type id and name for the order and payment rows.
        /// zahlungsartOriginal is only used to choose a debitor collective account. licence,
        /// haendlerPlz and haendlerLand only go to Statistic.Send.
        /// </summary>
        private void CreateBestellung(DatabaseConnector wawi, DatabaseConnector unicorn, Bestellung bestellung, TZahlungsart tZahlungsart, string licence, string haendlerPlz, Land haendlerLand, string zahlungsartOriginal, ShopSettings settings, Action<Bestellung> onSuccess, Action<List<ItemError>> onError)
        {
            // rollupDic collects the ids of rows this call inserts, keyed by the table type name,
            // or by its own string where a second row of the same type is written, since
            // Dictionary.Add throws on a repeated key. Every failure branch passes it to RollUp.
            // Rows that are found and reused, such as an existing customer, matching bank data or
            // a matching address book entry, are never added, so a rollup does not cover them.
            Dictionary<string, long> rollupDic = new Dictionary<string, long>();
            Log.ReleaseVerbose("Create Bestellung {0}({1})", bestellung.ShopId, bestellung.Shop.Marketplace);

            // Payment is booked only when the ZahlungUebernehmen flag of the settings parameter is
            // on and the order counts as paid by any of three flags. This value later sets the
            // order's Bezahlt date, the TZahlung row, the Zahlung amount of the key figures and
            // the paid flag in the sync store.
            var zahlung = settings.ZahlungUebernehmen && (bestellung.BestellStatus == Status.Bezahlt || bestellung.Bezahlt || bestellung.Paid);

            // An existing wawi customer is matched by e-mail address alone and reused as it is;
            // its stored name and address are not updated from this order. When no customer
            // matches, a new one is built below.
            var kunde = wawi
                .Select<TKunde>()
                .Where(TKunde.Columns.EMail, bestellung.Kunde.Email)
                .ExecuteFirst();
            // Settings are reloaded from the sync store for this shop, and from here on the method
            // reads shopSettings rather than the settings parameter.
            var shopSettings = SettingsConnector.LoadSettings(unicorn, Shop, false);
            // UseMarketplaceOrderId and the strategy together decide how the internal and the
            // marketplace order number are formed further down. strategyDefault is true only for
            // AttachToInternal, which appends the marketplace name to one of the two numbers.
            bool useMarketplaceOrderId = shopSettings.UseMarketplaceOrderId;
            bool strategyDefault = shopSettings.UseMarketplaceOrderIdStrategy == ShopSettings.UseMarketplaceOrderIdStrategyEnum.AttachToInternal;
            // The unicorn user is fetched or created once here and reused for the generated
            // customer number, the running-number fallback query and the order's Benutzer field.
            var benutzer = TBenutzer.GetOrCreateUnicornBenutzer(wawi);

            //Mappingkey bestellen
            //marktplatz
            TBestellungAttributeKey.CreateBestellattributKey(wawi, MarktplatzAttribut);
            //Lieferadresse
            TBestellungAttributeKey.CreateBestellattributKey(wawi, LieferadresseOriginalAttribut);
            // The attribute keys are registered up front. The TBestellungAttribute rows that use
            // these names are only inserted after the order itself exists.
            TBestellungAttributeKey.CreateBestellattributKey(wawi, LieferadresseChangesAttribut);
            //Email
            TBestellungAttributeKey.CreateBestellattributKey(wawi, MailReOriginalAttribut);
            TBestellungAttributeKey.CreateBestellattributKey(wawi, MailLiOriginalAttribut);

            //Shop - Marketpalce Convert
            string marketplaceName = bestellung.Shop.Marketplace.ToString();
            // Three marketplace enum names are replaced by other display names. marketplaceName
            // then feeds the customer's Herkunft, the KdNr and Marktplatz attribute names and
            // values, the order numbers under AttachToInternal and the marketplace order
            // attribute.
            if (marketplaceName.Equals("MeinPaket"))
                marketplaceName = "Allyouneed";
            if (marketplaceName.Equals("Tradoria"))
                marketplaceName = "Rakuten";
            if (marketplaceName.Equals("Hitmeister"))
                marketplaceName = "Real";

            //Kunde
            if (kunde == null)
            {
                // The log text falls back from company to surname to a fixed placeholder when both
                // are null.
                Log.ReleaseVerbose("Create Kunde: {0}", bestellung.Kunde.Firma ?? bestellung.Kunde.Nachname ?? "anonym");

                // The group flagged Standard = 1 is the fallback. It is replaced only when
                // NeukundenKundengruppe is positive and a group with that id exists. A failing
                // lookup is logged and keeps the standard group.
                var customerGroup = wawi.Select<TKundenGruppe>().Where(TKundenGruppe.Columns.Standard, 1).ExecuteFirst(); // Die Default Gruppe

                var kundengruppeid = shopSettings.NeukundenKundengruppe;
                if (kundengruppeid > 0)
                {
                    try
                    {
                        customerGroup = wawi.Select<TKundenGruppe>().Where(TKundenGruppe.Columns.ID, kundengruppeid).ExecuteFirst() ?? customerGroup;
                    }
                    catch (Exception exc)
                    {
                        Log.Warning(exc);
                    }
                }

                // The customer's language is the TSpracheUsed row whose ISO column equals the
                // lowercased three-letter code of the billing country, and otherwise the row
                // marked Standard. For a billing country with Iso3 "AUT" the lookup value is
                // "aut".
                var spracheId = System.Convert.ToInt32((wawi.Select<TSpracheUsed>().Where(TSpracheUsed.Columns.ISO, bestellung.Kunde.Adresse.Land.Iso3.ToLower()).ExecuteFirst() ?? wawi.Select<TSpracheUsed>().Where(TSpracheUsed.Columns.Standard, 1).ExecuteFirst()).Id);

                // The marketplace's own customer number is used only when it is set and
                // UseMarketplaceCustomerId is on; otherwise getKundenummer produces one. Either
                // way the result is shortened to at most 30 characters before it is stored.
                var kundennr = bestellung.Kunde.Kundennummer != null && shopSettings.UseMarketplaceCustomerId ? bestellung.Kunde.Kundennummer : getKundenummer(wawi, benutzer);
                kundennr = kundennr.Cut(30, Points.None);

                //Debitorennr
                Int32 debitorennr = 0;
                // With DebitorActive off the customer keeps debitor number 0. Method 0 numbers
                // customers consecutively. Any other method assigns a collective account chosen by
                // DebitorSammelkontenMethod.
                if (shopSettings.DebitorActive)
                {
                    if (shopSettings.DebitorMethod == 0)
                    {
                        // The next debitor number is the current maximum plus one. For example, a
                        // highest stored value of 1042 gives 1043. A sum of 0 is raised to 1, and
                        // anything above 999999999 is held at 999999999, so the value fits the
                        // Int32 conversion and never exceeds nine digits.
                        long maxDebitorennr = wawi.AggregateFunction<NewTable.TKunde>().Max(NewTable.TKunde.Columns.Debitorennr).ExecuteInt64() + 1;
                        if (maxDebitorennr == 0) maxDebitorennr = 1;
                        if (maxDebitorennr > 999999999) maxDebitorennr = 999999999;
                        debitorennr = System.Convert.ToInt32(maxDebitorennr);
                    }
                    else
                    {
                        // At most one of the three collective-account branches matches, because
                        // each tests a different value of DebitorSammelkontenMethod: 0 uses one
                        // fixed account, 1 looks the account up by the original payment method
                        // name, and 2 uses the first letter of the surname. Each setting string
                        // goes through CatchParseErrors with int.Parse and 0 as the fallback
                        // argument. If no branch applies, debitorennr stays 0.
                        if ((shopSettings.DebitorSammelkontenMethod == 0) && shopSettings.DebitorFestesSammelkonto.HasContent())
                        {
                            debitorennr = shopSettings.DebitorFestesSammelkonto.CatchParseErrors(int.Parse, 0);
                        }
                        // Method 1 needs a non-empty original payment method name that is a key in
                        // DebitorSammelkontenZahlungsarten with a non-empty value; otherwise
                        // nothing is assigned and the number stays 0.
                        if ((shopSettings.DebitorSammelkontenMethod == 1) && zahlungsartOriginal.HasContent() && shopSettings.DebitorSammelkontenZahlungsarten.ContainsKey(zahlungsartOriginal) && shopSettings.DebitorSammelkontenZahlungsarten[zahlungsartOriginal].HasContent())
                        {
                            debitorennr = shopSettings.DebitorSammelkontenZahlungsarten[zahlungsartOriginal].CatchParseErrors(int.Parse, 0);
                        }
                        if ((shopSettings.DebitorSammelkontenMethod == 2) && bestellung.Kunde.Nachname.HasContent())
                        {
                            // The surname is trimmed and uppercased before its first character
                            // selects the account. For example, " müller" becomes "MÜLLER" and
                            // picks DebitorSammelkontenNachname_M, while "Özdemir" starts with
                            // 'Ö', matches no letter case and falls to
                            // DebitorSammelkontenNachname_Other. An empty per-letter setting is
                            // replaced by "000000000", which parses to 0.
                            switch (bestellung.Kunde.Nachname.Trim().ToUpper()[0])
                            {
                                case 'A':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_A.HasContent()) ? shopSettings.DebitorSammelkontenNachname_A : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'B':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_B.HasContent()) ? shopSettings.DebitorSammelkontenNachname_B : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'C':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_C.HasContent()) ? shopSettings.DebitorSammelkontenNachname_C : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'D':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_D.HasContent()) ? shopSettings.DebitorSammelkontenNachname_D : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'E':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_E.HasContent()) ? shopSettings.DebitorSammelkontenNachname_E : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'F':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_F.HasContent()) ? shopSettings.DebitorSammelkontenNachname_F : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'G':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_G.HasContent()) ? shopSettings.DebitorSammelkontenNachname_G : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'H':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_H.HasContent()) ? shopSettings.DebitorSammelkontenNachname_H : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'I':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_I.HasContent()) ? shopSettings.DebitorSammelkontenNachname_I : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'J':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_J.HasContent()) ? shopSettings.DebitorSammelkontenNachname_J : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'K':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_K.HasContent()) ? shopSettings.DebitorSammelkontenNachname_K : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'L':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_L.HasContent()) ? shopSettings.DebitorSammelkontenNachname_L : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'M':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_M.HasContent()) ? shopSettings.DebitorSammelkontenNachname_M : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'N':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_N.HasContent()) ? shopSettings.DebitorSammelkontenNachname_N : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'O':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_O.HasContent()) ? shopSettings.DebitorSammelkontenNachname_O : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'P':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_P.HasContent()) ? shopSettings.DebitorSammelkontenNachname_P : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'Q':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_Q.HasContent()) ? shopSettings.DebitorSammelkontenNachname_Q : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'R':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_R.HasContent()) ? shopSettings.DebitorSammelkontenNachname_R : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'S':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_S.HasContent()) ? shopSettings.DebitorSammelkontenNachname_S : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'T':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_T.HasContent()) ? shopSettings.DebitorSammelkontenNachname_T : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'U':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_U.HasContent()) ? shopSettings.DebitorSammelkontenNachname_U : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'V':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_V.HasContent()) ? shopSettings.DebitorSammelkontenNachname_V : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'W':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_W.HasContent()) ? shopSettings.DebitorSammelkontenNachname_W : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'X':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_X.HasContent()) ? shopSettings.DebitorSammelkontenNachname_X : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'Y':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_Y.HasContent()) ? shopSettings.DebitorSammelkontenNachname_Y : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                case 'Z':
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_Z.HasContent()) ? shopSettings.DebitorSammelkontenNachname_Z : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;
                                default:
                                    debitorennr = ((shopSettings.DebitorSammelkontenNachname_Other.HasContent()) ? shopSettings.DebitorSammelkontenNachname_Other : "000000000").CatchParseErrors(int.Parse, 0);
                                    break;

                            }
                        }
                    }
                }

                // The new customer is filled from the order's billing data. Street and house
                // number are joined with one space, and the number only when present, so
                // "Hauptstr." and "5" give "Hauptstr. 5". A missing birthday is stored as
                // "00.00.0000". Drittland is 0 for EU countries and 1 otherwise. Herkunft records
                // the converted marketplace name.
                kunde = new TKunde()
                {
                    // Section: Allgemein
                    KundenNr = kundennr,
                    InetKunde = 0,
                    KundenKategorie = 0,
                    Firma = bestellung.Kunde.Firma,
                    Zusatz = bestellung.Kunde.FirmenZusatz,
                    Titel = bestellung.Kunde.Titel,
                    USTID = bestellung.Kunde.UStId,

                    // Section: Kontakt
                    Anrede = bestellung.Kunde.Anrede.HasContent() ? bestellung.Kunde.Anrede : string.Empty,
                    Vorname = bestellung.Kunde.Vorname,
                    Name = bestellung.Kunde.Nachname,
                    ZHaenden = bestellung.Kunde.Zhd,
                    Tel = bestellung.Kunde.Telefon,
                    Mobil = bestellung.Kunde.Mobil,
                    Fax = bestellung.Kunde.Fax,
                    EMail = bestellung.Kunde.Email,

                    // Section: Adresse
                    Strasse = bestellung.Kunde.Adresse.Straße + (bestellung.Kunde.Adresse.Hausnummer.HasContent() ? " " + bestellung.Kunde.Adresse.Hausnummer : string.Empty),
                    PLZ = bestellung.Kunde.Adresse.PLZ,
                    Ort = bestellung.Kunde.Adresse.Ort,
                    Bundesland = bestellung.Kunde.Adresse.Bundesland,
                    Land = bestellung.Kunde.Adresse.Land.Deutsch,
                    ISO = bestellung.Kunde.Adresse.Land.Iso2,
                    AdressZusatz = bestellung.Kunde.Adresse.Anmerkung,

                    // Section: Profil
                    Sperre = "N",
                    Geburtstag = bestellung.Kunde.Geburtstag.HasContent() ? bestellung.Kunde.Geburtstag : "00.00.0000",
                    Buyer = 0,
                    Kreditlimit = 0,

                    // Section: Konditionen
                    Debitorennr = debitorennr,
                    Zahlungsart = 0,
                    Newsletter = "N",
                    Rabatt = 0.0f,
                    Erstellt = DateTime.Now,
                    Zahlungsziel = 0,
                    KundenGruppe = System.Convert.ToInt32(customerGroup.Id),

                    Drittland = (bestellung.Kunde.Adresse.Land.Eu ? (byte)0 : (byte)1),
                    Sprache = spracheId,
                    Aktiv = "Y",
                    Herkunft = marketplaceName
                };
                try
                {
                    // Every tracked insert in this method follows one pattern. It inserts the row
                    // and records its new id in rollupDic. On an exception it logs, hands the ids
                    // gathered so far to RollUp, reports one ItemError through onError and returns
                    // without calling onSuccess. The customer is the first row recorded, so a
                    // failure here reaches RollUp with an empty dictionary.
                    wawi.Insert(kunde);
                    ExceptionUtils.DoCatched(() =>
                    {
                        ExceptionUtils.DoCatched(() =>
                        {
                            // The id is read after Insert has run, and the key is the type name
                            // "TKunde".
                            rollupDic.Add(kunde.GetType().Name, kunde.Id);
                        }, false);
                    }, false);
                }
                catch (Exception exc)
                {
                    //Create simple error message if rollup had an error.
                    Log.Warning("Error occured on 1, rollup order, try again on next order sync");
                    Log.Warning(exc);
                    //Rollup
                    RollUp(wawi, rollupDic);
                    onError(new ItemError("Error occured on TKunde", true).ToList());
                    return;
                }

                // The customer log entry is written only for a newly created customer, after its
                // insert succeeded.
                TLog.CustomerAdded(wawi, new Common.Interface.Kunde() { Kundennummer = kunde.KundenNr });
            }
            else
            {
                Log.ReleaseVerbose("Kunde {0} already exists in wawi", bestellung.Kunde == null ? "anonym" : bestellung.Kunde.Firma.HasContent() ? bestellung.Kunde.Firma : bestellung.Kunde.Nachname);
            }

            //Kunde Attribute
            try
            {
                //Kundenummer
                if (bestellung.Kunde.Kundennummer != null)
                {
                    // The attribute name is "KdNr " followed by the converted marketplace name.
                    // The lookup matches customer, name and value together, so an identical triple
                    // is not stored twice. A different number under the same name is added as a
                    // further row rather than replacing the old one.
                    string mappingKeyName = string.Format("KdNr {0}", marketplaceName);
                    var tkundenAttributKdNr = wawi.Select<TKundenAttribut>()
                        .Where(TKundenAttribut.Columns.Kunde, kunde.Id)
                        .Where(TKundenAttribut.Columns.Name, mappingKeyName)
                        .Where(TKundenAttribut.Columns.Value, bestellung.Kunde.Kundennummer)
                        .ExecuteFirst();

                    if (tkundenAttributKdNr == null)
                    {
                        tkundenAttributKdNr = new TKundenAttribut()
                        {
                            Kunde = kunde.Id,
                            Name = mappingKeyName,
                            Value = bestellung.Kunde.Kundennummer
                        };
                        try
                        {
                            wawi.Insert(tkundenAttributKdNr);
                            ExceptionUtils.DoCatched(() =>
                            {
                                ExceptionUtils.DoCatched(() =>
                                {
                                    // This row is recorded under the type name "TKundenAttribut".
                                    // The marketplace attribute further down uses its own key, so
                                    // both can sit in rollupDic at once.
                                    rollupDic.Add(tkundenAttributKdNr.GetType().Name, tkundenAttributKdNr.Id);
                                }, false);
                            }, false);
                        }
                        catch (Exception exc)
                        {
                            //Create simple error message if rollup had an error.
                            Log.Warning("Error occured on 2, rollup order, try again on next order sync");
                            Log.Warning(exc);
                            //Rollup
                            RollUp(wawi, rollupDic);
                            onError(new ItemError("Error occured on TKundenAttribut", true).ToList());
                            return;
                        }
                        TLog.CustomerChanged(wawi, new Common.Interface.Kunde() { Kundennummer = kunde.KundenNr }, string.Format("Attribut KdNr {0}: {1} hinzugefügt", marketplaceName, bestellung.Kunde.Kundennummer));
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors caught here that do not come from the insert, such as a failing lookup,
                // are only logged and order creation goes on. An insert failure has already
                // returned from the inner catch.
                Log.Warning("Error occured on 3");
                Log.Warning(exc);
            }

            //Kunde Attribut Marktplatz
            try
            {
                TKundenAttribut tKundenAttributMarktplatz = wawi.Select<TKundenAttribut>().Where(TKundenAttribut.Columns.Kunde, kunde.Id).Where(TKundenAttribut.Columns.Name, MarktplatzAttribut).ExecuteFirst();
                if (tKundenAttributMarktplatz != null)
                {
                    // The marketplace attribute holds a comma-separated list of marketplaces. A
                    // name is appended only if the stored value is empty or does not contain it
                    // yet. For example, the value "A" with marketplace "B" becomes "A, B", and a
                    // later order from "B" leaves it unchanged and writes no log entry.
                    if (!tKundenAttributMarktplatz.Value.HasContent() || !tKundenAttributMarktplatz.Value.Contains(marketplaceName))
                    {
                        if (tKundenAttributMarktplatz.Value.HasContent())
                            tKundenAttributMarktplatz.Value = tKundenAttributMarktplatz.Value + string.Format(", {0}", marketplaceName);
                        else
                            tKundenAttributMarktplatz.Value = marketplaceName;

                        // Updating an existing attribute is not recorded in rollupDic, so a later
                        // rollup leaves the appended name in place.
                        wawi.Update(tKundenAttributMarktplatz).Execute();
                        TLog.CustomerChanged(wawi, new Common.Interface.Kunde() { Kundennummer = kunde.KundenNr }, string.Format("Attribut Marktplatz {0} geupdatet", marketplaceName));
                    }
                }
                else
                {
                    tKundenAttributMarktplatz = new TKundenAttribut()
                    {
                        Kunde = kunde.Id,
                        Name = MarktplatzAttribut,
                        Value = marketplaceName
                    };
                    try
                    {
                        wawi.Insert(tKundenAttributMarktplatz);
                        ExceptionUtils.DoCatched(() =>
                        {
                            ExceptionUtils.DoCatched(() =>
                            {
                                // A fixed key is used so this second TKundenAttribut row does not
                                // collide with the "TKundenAttribut" entry of the customer number
                                // attribute.
                                rollupDic.Add("TKundenAttributMarktplatz", tKundenAttributMarktplatz.Id);
                            }, false);
                        }, false);
                    }
                    catch (Exception exc)
                    {
                        //Create simple error message if rollup had an error.
                        Log.Warning("Error occured on 4, rollup order, try again on next order sync");
                        Log.Warning(exc);
                        //Rollup
                        RollUp(wawi, rollupDic);
                        onError(new ItemError("Error occured on TKundenAttributMarktplatz", true).ToList());
                        return;
                    }
                    TLog.CustomerChanged(wawi, new Common.Interface.Kunde() { Kundennummer = kunde.KundenNr }, string.Format("Attribut Marktplatz {0} hinzugefügt", marketplaceName));
                }


            }
            catch (Exception exc)
            {
                // As above, only lookup and update errors end here, and they are logged without
                // stopping the order.
                Log.Warning("Error occured on 5");
                Log.Warning(exc);
            }

            //Zahlung
            //PCI DSS
            try
            {
                // Card data is masked on the order object itself before anything stores it. As a
                // result, the bank data row, the internet payment info row, the sync store save
                // and the onSuccess callback all see only the masked values. The block runs only
                // for direct debit or credit card payments that carry payment data.
                if (bestellung.ZahlungsartIstLastschrift || bestellung.ZahlungsartIstKreditkarte)
                {
                    Log.ReleaseVerbose("Paymentoption is lastschrift or kreditkarte, hide data because of pci dss");

                    if (bestellung.ZahlungDaten != null)
                    {
                        //Kartennummer
                        if (bestellung.ZahlungDaten.Kartennummer.HasContent())
                        {
                            var kartennummerLength = bestellung.ZahlungDaten.Kartennummer.Length;
                            // A card number of eight or more characters keeps its last five
                            // characters and gets one asterisk for each character before them. For
                            // example, a 16-digit number becomes 11 asterisks followed by its last
                            // five digits. A shorter number is replaced entirely by four
                            // asterisks.
                            if (kartennummerLength >= 8)
                            {
                                var letztemZiffern = string.Empty;
                                for (int i = 0; i < kartennummerLength - 5; i++)
                                {
                                    letztemZiffern = letztemZiffern + "*";
                                }
                                bestellung.ZahlungDaten.Kartennummer = letztemZiffern + bestellung.ZahlungDaten.Kartennummer.Substring(kartennummerLength - 5);
                            }
                            else
                            {
                                bestellung.ZahlungDaten.Kartennummer = "****";
                            }
                        }

                        //CVV
                        if (bestellung.ZahlungDaten.CVV.HasContent())
                        {
                            // Any non-empty CVV becomes three asterisks, whatever its length.
                            bestellung.ZahlungDaten.CVV = "***";
                        }

                    }
                }
            }
            catch (Exception exc)
            {
                // A masking error is only logged, and the order is still created.
                Log.Warning("Error occured on 5.5");
                Log.Warning(exc);
            }

            //Kunde - Kontodaten
            try
            {
                if (bestellung.ZahlungsartIstLastschrift || bestellung.ZahlungsartIstKreditkarte)
                {
                    if (bestellung.ZahlungDaten != null)
                    {
                        Log.ReleaseVerbose("Paymentoption is lastschrift or kreditkarte");
                        // Existing bank data of the customer is reused only if every field matches
                        // exactly, including the already masked card number and CVV. Any
                        // difference leads to a new TKontodaten row.
                        var kontodaten = wawi.Select<TKontodaten>()
                            .Where(TKontodaten.Columns.Kunde, kunde.Id)
                            .Where(TKontodaten.Columns.BankName, bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Bank : "anonym")
                            .Where(TKontodaten.Columns.BLZ, bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Blz : "anonym")
                            .Where(TKontodaten.Columns.KontoNr, bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.KontoNummer : "anonym")
                            .Where(TKontodaten.Columns.Inhaber, bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Inhaber : "anonym")
                            .Where(TKontodaten.Columns.KartenNr, bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Kartennummer : "anonym")
                            .Where(TKontodaten.Columns.Gueltigkeit, bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Gueltigkeit : "anonym")
                            .Where(TKontodaten.Columns.CVV, bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.CVV : "anonym")
                            .Where(TKontodaten.Columns.KartenTyp, bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.KartenTyp : "anonym")
                            .Where(TKontodaten.Columns.IBAN, bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.IBAN : "anonym")
                            .Where(TKontodaten.Columns.BIC, bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.BIC : "anonym")
                            .ExecuteFirst();

                        if (kontodaten == null)
                        {
                            kontodaten = new TKontodaten
                            {
                                Kunde = kunde.Id,
                                BankName = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Bank : "anonym",
                                BLZ = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Blz : "anonym",
                                KontoNr = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.KontoNummer : "anonym",
                                Inhaber = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Inhaber : "anonym",
                                KartenNr = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Kartennummer : "anonym",
                                Gueltigkeit = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Gueltigkeit : "anonym",
                                CVV = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.CVV : "anonym",
                                KartenTyp = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.KartenTyp : "anonym",
                                IBAN = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.IBAN : "anonym",
                                BIC = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.BIC : "anonym"
                            };
                            try
                            {
                                wawi.Insert(kontodaten);
                                ExceptionUtils.DoCatched(() =>
                                {
                                    ExceptionUtils.DoCatched(() =>
                                    {
                                        // Only a newly inserted bank data row is recorded;
                                        // matching bank data found above stays untouched on
                                        // rollup.
                                        rollupDic.Add(kontodaten.GetType().Name, kontodaten.Id);
                                    }, false);
                                }, false);
                            }
                            catch (Exception exc)
                            {
                                //Create simple error message if rollup had an error.
                                Log.Warning("Error occured on 5.9, rollup order, try again on next order sync");
                                Log.Warning(exc);
                                //Rollup
                                RollUp(wawi, rollupDic);
                                onError(new ItemError("Error occured on TKontodaten", true).ToList());
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Lookup errors for bank data are only logged; insert failures have already
                // returned above.
                Log.Warning("Error occured on 5.7");
                Log.Warning(exc);
            }

            //Adresse Rechnung
            TRechnungsadresse rechnungsadresse = null;
            try
            {
                // The billing address copies the same customer fields as a new customer would get,
                // but it is built for every order, including when an existing customer was reused.
                // If building it throws, the error is only logged and the insert below still runs.
                rechnungsadresse = new TRechnungsadresse()
                {
                    Kunde = kunde.Id,
                    KundenNr = kunde.KundenNr,
                    Firma = bestellung.Kunde.Firma,
                    Zusatz = bestellung.Kunde.FirmenZusatz,
                    Titel = bestellung.Kunde.Titel,
                    Anrede = bestellung.Kunde.Anrede.HasContent() ? bestellung.Kunde.Anrede : string.Empty,
                    Vorname = bestellung.Kunde.Vorname,
                    Name = bestellung.Kunde.Nachname,
                    ZHaenden = bestellung.Kunde.Zhd,
                    Tel = bestellung.Kunde.Telefon,
                    Mobil = bestellung.Kunde.Mobil,
                    Fax = bestellung.Kunde.Fax,
                    Mail = bestellung.Kunde.Email,
                    Strasse = bestellung.Kunde.Adresse.Straße + (bestellung.Kunde.Adresse.Hausnummer.HasContent() ? " " + bestellung.Kunde.Adresse.Hausnummer : string.Empty),
                    PLZ = bestellung.Kunde.Adresse.PLZ,
                    Bundesland = bestellung.Kunde.Adresse.Bundesland,
                    Ort = bestellung.Kunde.Adresse.Ort,
                    Land = bestellung.Kunde.Adresse.Land.Deutsch,
                    ISO = bestellung.Kunde.Adresse.Land.Iso2,
                    AdressZusatz = bestellung.Kunde.Adresse.Anmerkung
                };
            }
            catch (Exception exc)
            {
                Log.Warning("Error occured on 6");
                Log.Warning(exc);
            }

            try
            {
                // The billing address is always inserted as a new row and recorded under
                // "TRechnungsadresse". Its id becomes RechnungsAdresse of the order.
                wawi.Insert(rechnungsadresse);
                ExceptionUtils.DoCatched(() =>
                {
                    ExceptionUtils.DoCatched(() =>
                    {
                        rollupDic.Add(rechnungsadresse.GetType().Name, rechnungsadresse.Id);
                    }, false);
                }, false);
            }
            catch (Exception exc)
            {
                //Create simple error message if rollup had an error.
                Log.Warning("Error occured on 7, rollup order, try again on next order sync");
                Log.Warning(exc);
                //Rollup
                RollUp(wawi, rollupDic);
                onError(new ItemError("Error occured on TRechnungsadresse", true).ToList());
                return;
            }
            Log.Info("Created Rechnungsadresse (" + bestellung.Kunde + ")");

            //Adresse Lieferung
            TLieferadresse lieferadresse;
            // With a separate delivery address, the customer's address book entry (TAdresse) is
            // matched or created first, and then the order's delivery address is built from the
            // same data. Without one, the billing data is copied into the delivery address.
            if (bestellung.Lieferanschrift != null)
            {
                // The lookup compares normalized values. Null text fields become empty strings, a
                // missing delivery country is replaced by the billing country, PostID must be
                // empty, and the mail falls back to the customer's e-mail. A new address book
                // entry is inserted only when no row matches all of them.
                var tAdresse = wawi.Select<TAdresse>()
                    .Where(TAdresse.Columns.Kunde, kunde.Id)
                    .Where(TAdresse.Columns.Firma, bestellung.Lieferanschrift.Firma ?? string.Empty)
                    .Where(TAdresse.Columns.Zusatz, bestellung.Lieferanschrift.FirmenZusatz ?? string.Empty)
                    .Where(TAdresse.Columns.Anrede, bestellung.Lieferanschrift.Anrede ?? string.Empty)
                    .Where(TAdresse.Columns.Titel, bestellung.Lieferanschrift.Titel ?? string.Empty)
                    .Where(TAdresse.Columns.Vorname, bestellung.Lieferanschrift.Vorname ?? string.Empty)
                    .Where(TAdresse.Columns.Name, bestellung.Lieferanschrift.Nachname ?? string.Empty)
                    .Where(TAdresse.Columns.Strasse, bestellung.Lieferanschrift.Adresse != null ? (bestellung.Lieferanschrift.Adresse.Straße ?? string.Empty) + (bestellung.Lieferanschrift.Adresse.Hausnummer != null ? " " + bestellung.Lieferanschrift.Adresse.Hausnummer : string.Empty) : string.Empty)
                    .Where(TAdresse.Columns.PLZ, bestellung.Lieferanschrift.Adresse.PLZ ?? string.Empty)
                    .Where(TAdresse.Columns.Ort, bestellung.Lieferanschrift.Adresse.Ort ?? string.Empty)
                    .Where(TAdresse.Columns.Bundesland, bestellung.Lieferanschrift.Adresse.Bundesland ?? string.Empty)
                    .Where(TAdresse.Columns.Land, bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Deutsch : bestellung.Kunde.Adresse.Land.Deutsch)
                    .Where(TAdresse.Columns.ISO, bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Iso2 : bestellung.Kunde.Adresse.Land.Iso2)
                    .Where(TAdresse.Columns.Tel, bestellung.Lieferanschrift.Telefon ?? string.Empty)
                    .Where(TAdresse.Columns.Mobil, bestellung.Lieferanschrift.Mobil ?? string.Empty)
                    .Where(TAdresse.Columns.Fax, bestellung.Lieferanschrift.Fax ?? string.Empty)
                    .Where(TAdresse.Columns.AdressZusatz, bestellung.Lieferanschrift.Adresse.Anmerkung ?? string.Empty)
                    .Where(TAdresse.Columns.PostID, string.Empty)
                    .Where(TAdresse.Columns.Mail, bestellung.Lieferanschrift.Email ?? bestellung.Kunde.Email ?? string.Empty)
                    .ExecuteFirst();
                if (tAdresse == null)
                {
                    tAdresse = new TAdresse()
                    {
                        Kunde = kunde.Id,
                        InetAdresse = 0,
                        Firma = bestellung.Lieferanschrift.Firma ?? string.Empty,
                        Zusatz = bestellung.Lieferanschrift.FirmenZusatz,
                        Titel = bestellung.Lieferanschrift.Titel,
                        Anrede = bestellung.Lieferanschrift.Anrede ?? string.Empty,
                        Vorname = bestellung.Lieferanschrift.Vorname ?? string.Empty,
                        Name = bestellung.Lieferanschrift.Nachname ?? string.Empty,
                        Tel = bestellung.Lieferanschrift.Telefon,
                        Mobil = bestellung.Lieferanschrift.Mobil,
                        Fax = bestellung.Lieferanschrift.Fax,
                        Strasse = (bestellung.Lieferanschrift.Adresse.Straße ?? string.Empty) + (bestellung.Lieferanschrift.Adresse.Hausnummer != null ? " " + bestellung.Lieferanschrift.Adresse.Hausnummer : string.Empty),
                        PLZ = bestellung.Lieferanschrift.Adresse.PLZ ?? string.Empty,
                        Ort = bestellung.Lieferanschrift.Adresse.Ort ?? string.Empty,
                        Bundesland = bestellung.Lieferanschrift.Adresse.Bundesland ?? string.Empty,
                        Land = bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Deutsch : string.Empty,
                        ISO = bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Iso2 : string.Empty,
                        AdressZusatz = bestellung.Lieferanschrift.Adresse.Anmerkung ?? string.Empty,
                        PostID = string.Empty,
                        Mail = bestellung.Lieferanschrift.Email ?? bestellung.Kunde.Email
                    };
                    try
                    {
                        wawi.Insert(tAdresse);
                        ExceptionUtils.DoCatched(() =>
                        {
                            ExceptionUtils.DoCatched(() =>
                            {
                                // Only a newly created address book entry is recorded; a matched
                                // one stays on rollup.
                                rollupDic.Add(tAdresse.GetType().Name, tAdresse.Id);

                            }, false);
                        }, false);
                    }
                    catch (Exception exc)
                    {
                        //Create simple error message if rollup had an error.
                        Log.Warning("Error occured on 8, rollup order, try again on next order sync");
                        Log.Warning(exc);
                        //Rollup
                        RollUp(wawi, rollupDic);
                        onError(new ItemError("Error occured on TAdresse", true).ToList());
                        return;
                    }
                    Log.Info("Created Kundendetails Lieferadresse (" + bestellung.Lieferanschrift + ")");
                }

                // The order's own delivery address always comes from the delivery data, whether
                // the address book entry was found or inserted. A missing delivery country falls
                // back to the billing country.
                lieferadresse = new TLieferadresse
                {
                    Kunde = kunde.Id,
                    Firma = bestellung.Lieferanschrift.Firma,
                    Zusatz = bestellung.Lieferanschrift.FirmenZusatz,
                    Titel = bestellung.Lieferanschrift.Titel,
                    Anrede = bestellung.Lieferanschrift.Anrede.HasContent() ? bestellung.Lieferanschrift.Anrede : string.Empty,
                    Vorname = bestellung.Lieferanschrift.Vorname,
                    Name = bestellung.Lieferanschrift.Nachname,
                    Tel = bestellung.Lieferanschrift.Telefon,
                    Mobil = bestellung.Lieferanschrift.Mobil,
                    Fax = bestellung.Lieferanschrift.Fax,
                    Mail = bestellung.Lieferanschrift.Email ?? bestellung.Kunde.Email,
                    Strasse = bestellung.Lieferanschrift.Adresse.Straße + (bestellung.Lieferanschrift.Adresse.Hausnummer.HasContent() ? " " + bestellung.Lieferanschrift.Adresse.Hausnummer : string.Empty),
                    PLZ = bestellung.Lieferanschrift.Adresse.PLZ,
                    Ort = bestellung.Lieferanschrift.Adresse.Ort,
                    Bundesland = bestellung.Lieferanschrift.Adresse.Bundesland,
                    Land = bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Deutsch : bestellung.Kunde.Adresse.Land.Deutsch,
                    ISO = bestellung.Lieferanschrift.Adresse.Land != null ? bestellung.Lieferanschrift.Adresse.Land.Iso2 : bestellung.Kunde.Adresse.Land.Iso2,
                    AdressZusatz = bestellung.Lieferanschrift.Adresse.Anmerkung
                };
            }
            else
            {
                // Without a delivery address, the billing customer's data and address are copied,
                // so every order gets a delivery address row.
                lieferadresse = new TLieferadresse
                {
                    Kunde = kunde.Id,
                    Firma = bestellung.Kunde.Firma,
                    Zusatz = bestellung.Kunde.FirmenZusatz,
                    Titel = bestellung.Kunde.Titel,
                    Anrede = bestellung.Kunde.Anrede.HasContent() ? bestellung.Kunde.Anrede : string.Empty,
                    Vorname = bestellung.Kunde.Vorname,
                    Name = bestellung.Kunde.Nachname,
                    Tel = bestellung.Kunde.Telefon,
                    Mobil = bestellung.Kunde.Mobil,
                    Fax = bestellung.Kunde.Fax,
                    Mail = bestellung.Kunde.Email,
                    Strasse = bestellung.Kunde.Adresse.Straße + (bestellung.Kunde.Adresse.Hausnummer.HasContent() ? " " + bestellung.Kunde.Adresse.Hausnummer : string.Empty),
                    PLZ = bestellung.Kunde.Adresse.PLZ,
                    Ort = bestellung.Kunde.Adresse.Ort,
                    Bundesland = bestellung.Kunde.Adresse.Bundesland,
                    Land = bestellung.Kunde.Adresse.Land.Deutsch,
                    ISO = bestellung.Kunde.Adresse.Land.Iso2,
                    AdressZusatz = bestellung.Kunde.Adresse.Anmerkung
                };
            }
            try
            {
                wawi.Insert(lieferadresse);
                ExceptionUtils.DoCatched(() =>
                {
                    ExceptionUtils.DoCatched(() =>
                    {
                        // The delivery address is recorded under "TLieferadresse", and its id
                        // becomes LieferAdresse of the order.
                        rollupDic.Add(lieferadresse.GetType().Name, lieferadresse.Id);

                    }, false);
                }, false);
            }
            catch (Exception exc)
            {
                //Create simple error message if rollup had an error.
                Log.Warning("Error occured on 9, rollup order, try again on next order sync");
                Log.Warning(exc);
                //Rollup
                RollUp(wawi, rollupDic);
                onError(new ItemError("Error occured on TLieferadresse", true).ToList());
                return;
            }
            Log.Info("Created Bestellung Lieferadresse (" + bestellung.Lieferanschrift + ")");

            //Sprache
            var sprache = shopSettings.Language ?? TSpracheUsed.GetStandard(wawi);

            // A language from the settings with WawiId 0 is replaced by the wawi standard language
            // before its WawiId is written to the order.
            if (sprache.WawiId == 0)
            {
                sprache = TSpracheUsed.GetStandard(wawi);
            }

            //Standardtext
            TText standardtext = null;
            // The order text is the first match in a fixed preference: type "B" active, then type
            // "B" inactive, then type " " active and inactive, then type "A" active and inactive.
            // If none exists, standardtext stays null and the order uses text id 1.
            standardtext = wawi.Select<TText>()
                .Where(TText.Columns.Type, "B")
                .Where(TText.Columns.Aktiv, "Y")
                .ExecuteFirst() ?? wawi.Select<TText>().Where(TText.Columns.Type, "B").Where(TText.Columns.Aktiv, "N").ExecuteFirst() ??
                              wawi.Select<TText>().Where(TText.Columns.Type, " ").Where(TText.Columns.Aktiv, "Y").ExecuteFirst() ??
                              wawi.Select<TText>().Where(TText.Columns.Type, " ").Where(TText.Columns.Aktiv, "N").ExecuteFirst() ??
                              wawi.Select<TText>().Where(TText.Columns.Type, "A").Where(TText.Columns.Aktiv, "Y").ExecuteFirst() ??
                              wawi.Select<TText>().Where(TText.Columns.Type, "A").Where(TText.Columns.Aktiv, "N").ExecuteFirst();

            var tInetBestellNr = string.Empty;
            var tBestellNr = string.Empty;
            // Take ShopId "4711" and marketplace name "M". With marketplace order ids,
            // InetBestellNr is "4711" and BestellNr is "4711 M" under AttachToInternal, or "4711"
            // otherwise. Without them, InetBestellNr is "4711 M" or "4711", and BestellNr comes
            // from the wawi running number.
            if (useMarketplaceOrderId)
            {
                // Marketplace ordernumber
                tInetBestellNr = bestellung.ShopId;

                //BestellNr (OrderId from marketplace)
                if (strategyDefault)
                {
                    // BestellNr with marketplace name
                    tBestellNr = bestellung.ShopId + " " + marketplaceName;
                }
                else
                {
                    // BestellNr is the marketplace id
                    tBestellNr = bestellung.ShopId;
                }
            }
            else
            {
                if (strategyDefault)
                {
                    // Shop ordernumber with marketplace name
                    tInetBestellNr = bestellung.ShopId + " " + marketplaceName;
                }
                else
                {
                    // Shop ordernumber
                    tInetBestellNr = bestellung.ShopId;
                }

                // The running number named "Auftrag" is looked up for the configured company first
                // and then for company 0. If that query throws, it is repeated with the unicorn
                // user's company in place of the configured one.
                TLaufendeNummern laufendeNummer = null;
                //Needed for WaWi Dev & Actuall 
                try
                {
                    laufendeNummer = wawi.Select<TLaufendeNummern>().Where(TLaufendeNummern.Columns.Name, "Auftrag").Where(TLaufendeNummern.Columns.Firma, shopSettings.JtlAccess.Company).ExecuteFirst() ?? wawi.Select<TLaufendeNummern>().Where(TLaufendeNummern.Columns.Name, "Auftrag").Where(TLaufendeNummern.Columns.Firma, 0).ExecuteFirst();
                }
                catch
                {
                    laufendeNummer = wawi.Select<TLaufendeNummern>().Where(TLaufendeNummern.Columns.Name, "Auftrag").Where(TLaufendeNummern.Columns.Firma, benutzer.Firma).ExecuteFirst() ?? wawi.Select<TLaufendeNummern>().Where(TLaufendeNummern.Columns.Name, "Auftrag").Where(TLaufendeNummern.Columns.Firma, 0).ExecuteFirst();
                }

                if (laufendeNummer != null)
                {
                    // The number is Prefix + Nummer + Suffix. For example, prefix "AU", number
                    // 1000 and an empty suffix give "AU1000", and the counter is saved as 1001 at
                    // once. This counter update is not recorded in rollupDic. If no running-number
                    // row exists, BestellNr stays empty.
                    tBestellNr = laufendeNummer.Prefix + laufendeNummer.Nummer + laufendeNummer.Suffix;
                    laufendeNummer.Nummer = laufendeNummer.Nummer + 1;
                    wawi.Update(laufendeNummer).Execute();
                }
            }

            //Firma
            Int32 firma = 0;
            try
            {
                // A company setting that cannot be converted leaves firma at 0.
                firma = System.Convert.ToInt32(shopSettings.JtlAccess.Company);
            }
            catch { }

            var logistik = 0;
            // Article weights are loaded before GetDefaultShipping receives the order. The default
            // shipping method then supplies the order's VersandArt id, its Logistik value and
            // possibly the shipping position's name. Without a shipping method, both ids stay 0.
            foreach (Artikel artikel in bestellung.Artikel)
            {
                LoadArtikelWeights(wawi, artikel);
            }
            var versandart = TVersandart.GetDefaultShipping(wawi, bestellung, shopSettings);
            // Logistik
            if (versandart != null)
            {
                // A null Logistik on the shipping method also gives 0.
                logistik = versandart.Logistik != null ? (int)versandart.Logistik : 0;
            }

            //Farbe
            try
            {
                // Two color rows are ensured: one with the raw OrderColor setting and one with the
                // converted value farbe. Failures to read or insert either row are only logged and
                // never stop the order, and neither row is recorded for rollup.
                var orderColor = wawi.Select<TBestellungColor>().Where(TBestellungColor.Columns.Color, shopSettings.OrderColor).ExecuteFirst();
                if (orderColor == null)
                {
                    try
                    {
                        orderColor = new TBestellungColor
                        {
                            Color = shopSettings.OrderColor,
                            Name = ""
                        };
                        wawi.Insert(orderColor);
                    }
                    catch (Exception exc)
                    {
                        Log.Warning(exc);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Warning(exc);
            }

            // farbe starts as the raw setting and is replaced by ColorUtils.ToLong only when the
            // Int32 conversion and that call succeed. The order's Color field takes this value.
            long farbe = shopSettings.OrderColor;
            try
            {
                farbe = ColorUtils.ToLong(System.Convert.ToInt32(shopSettings.OrderColor));
            }
            catch { }

            try
            {
                var orderColor = wawi.Select<TBestellungColor>().Where(TBestellungColor.Columns.Color, farbe).ExecuteFirst();
                if (orderColor == null)
                {
                    try
                    {
                        orderColor = new TBestellungColor
                        {
                            Color = farbe,
                            Name = ""
                        };
                        wawi.Insert(orderColor);
                    }
                    catch (Exception exc)
                    {
                        Log.Warning(exc);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Warning(exc);
            }

            //Bestellung
            var tBestellung = new TBestellung
            {
                Status = bestellung.BestellStatus == Status.Bestellung ? NichtFreigegeben : null,
                InetBestellNr = tInetBestellNr,
                BestellNr = tBestellNr,
                Rechnung_kRechnung = 0,
                Adresse_kAdresse = 0,
                Type = "B",
                Zahlungsziel = 0,
                VersandArt_kVersandArt = versandart != null && versandart.ID != null ? (long)versandart.ID : 0L,
                Rabatt = 0.0f,
                InetBestellung = 0,
                Beschreibung = "N",
                Inet = "N",
                BestellHinweis = 0,
                Shop = 0,
                Logistik = logistik,
                Gutschein = 0,
                IGL = 0,
                UStFrei = 0,
                Skonto = 0,
                Color = Convert.ToInt32(farbe),
                Storno = 0,
                ZahlungsTyp = 0,
                HatUpload = 0,
                ZusatzGewicht = 0,
                Waehrung = MapWaehrung(bestellung.Waehrung),
                ZahlungsArt = (int)tZahlungsart.Id,
                VersandBruttoPreis = (float)bestellung.Versandkosten,
                Erstellt = bestellung.Bestelldatum,
                RechnungsAdresse = (int)rechnungsadresse.Id,
                LieferAdresse = (int)lieferadresse.Id,
                Anmerkung = bestellung.Anmerkung,
                Platform = 140,
                Firma = firma,
                Benutzer_kBenutzer = benutzer.Id,
                Kunde_kKunde = kunde.Id,
                Sprache = sprache != null ? (int)sprache.WawiId : 0,
                Text_kText = standardtext != null ? standardtext.Id : 1L,
                Faktor = 1.0f,
                KomplettAusgeliefert = false,
                Bezahlt = zahlung ? DateTime.Now : (DateTime?)null
            };

            // The order row above starts as NichtFreigegeben when the marketplace status is
            // Bestellung, and with no status otherwise. Bezahlt carries the current time only when
            // payment is booked. If the delivery address was changed, a note is added: a null
            // status becomes "Adresse durch unicorn 2 korrigiert.", and an existing status gets
            // the note after a space.
            if (bestellung.LieferanschriftOriginal != null && bestellung.LieferanschriftChanges.HasContent())
            {
                tBestellung.Status = tBestellung.Status != null ? tBestellung.Status + " Adresse durch unicorn 2 korrigiert." : "Adresse durch unicorn 2 korrigiert.";
            }
            try
            {
                wawi.Insert(tBestellung);
                ExceptionUtils.DoCatched(() =>
                {
                    ExceptionUtils.DoCatched(() =>
                    {
                        // From here on a rollup also covers the order row, recorded under
                        // "TBestellung".
                        rollupDic.Add(tBestellung.GetType().Name, tBestellung.Id);

                    }, false);
                }, false);
            }
            catch (Exception exc)
            {
                //Create simple error message if rollup had an error.
                Log.Warning("Error occured on 10, rollup order, try again on next order sync");
                Log.Warning(exc);
                //Rollup
                RollUp(wawi, rollupDic);
                onError(new ItemError("Error occured on TBestellung", true).ToList());
                return;
            }

            // The new order id is stored on the marketplace order. Every following attribute,
            // position, payment and key figure row refers to it, and the sync store save later
            // uses the same object.
            bestellung.WawiId = tBestellung.Id;

            TLog.OrderAdded(wawi, bestellung);
            Log.Info("Created Bestellung");

            //MarktplatzAttribut
            var tbestellungAttribut = new TBestellungAttribute
            {
                Bestellung = bestellung.WawiId,
                Name = MarktplatzAttribut,
                Value = marketplaceName
            };
            try
            {
                // The marketplace name is always written as an order attribute, using a key
                // registered at the start.
                wawi.Insert(tbestellungAttribut);
                ExceptionUtils.DoCatched(() =>
                {
                    rollupDic.Add(tbestellungAttribut.GetType().Name, tbestellungAttribut.Id);

                }, false);
            }
            catch (Exception exc)
            {
                //Create simple error message if rollup had an error.
                Log.Warning("Error occured on 11, rollup order, try again on next order sync");
                Log.Warning(exc);
                //Rollup
                RollUp(wawi, rollupDic);
                onError(new ItemError("Error occured on TBestellungAttribute", true).ToList());
                return;
            }

            //Email
            if (bestellung.MailReOriginal != null && bestellung.MailReOriginal.HasContent())
            {
                // The original billing and delivery e-mails are stored only when non-empty, each
                // cut to 4000 characters. The suffixes on their rollup keys keep them apart from
                // the marketplace attribute's "TBestellungAttribute" entry.
                var tbestellungAttributOriginalReMail = new TBestellungAttribute
                {
                    Bestellung = bestellung.WawiId,
                    Name = MailReOriginalAttribut,
                    Value = bestellung.MailReOriginal.Cut(4000)
                };
                try
                {
                    wawi.Insert(tbestellungAttributOriginalReMail);
                    ExceptionUtils.DoCatched(() =>
                    {
                        rollupDic.Add(tbestellungAttributOriginalReMail.GetType().Name + "OriginalReMail", tbestellungAttributOriginalReMail.Id);

                    }, false);
                }
                catch (Exception exc)
                {
                    //Create simple error message if rollup had an error.
                    Log.Warning("Error occured, rollup order, try again on next order sync");
                    Log.Warning(exc);
                    //Rollup
                    RollUp(wawi, rollupDic);
                    onError(new ItemError("Error occured on TBestellungAttributeOriginalReMail", true).ToList());
                    return;
                }
            }

            if (bestellung.MailLiOriginal != null && bestellung.MailLiOriginal.HasContent())
            {
                var tbestellungAttributOriginalLiMail = new TBestellungAttribute
                {
                    Bestellung = bestellung.WawiId,
                    Name = MailLiOriginalAttribut,
                    Value = bestellung.MailLiOriginal.Cut(4000)
                };
                try
                {
                    wawi.Insert(tbestellungAttributOriginalLiMail);
                    ExceptionUtils.DoCatched(() =>
                    {
                        rollupDic.Add(tbestellungAttributOriginalLiMail.GetType().Name + "OriginalLiMail", tbestellungAttributOriginalLiMail.Id);

                    }, false);
                }
                catch (Exception exc)
                {
                    //Create simple error message if rollup had an error.
                    Log.Warning("Error occured, rollup order, try again on next order sync");
                    Log.Warning(exc);
                    //Rollup
                    RollUp(wawi, rollupDic);
                    onError(new ItemError("Error occured on TBestellungAttributeOriginalLiMail", true).ToList());
                    return;
                }
            }

            //Lieferadresse
            if (bestellung.LieferanschriftOriginal != null && bestellung.LieferanschriftChanges.HasContent())
            {
                // The original delivery address and the list of changes are stored only when both
                // are present, which is the same condition that added the note to the order
                // status. Both values are cut to 4000 characters.
                var tbestellungAttributOriginalAdresse = new TBestellungAttribute
                {
                    Bestellung = bestellung.WawiId,
                    Name = LieferadresseOriginalAttribut,
                    Value = bestellung.LieferanschriftOriginal.ToString().Cut(4000)
                };
                try
                {
                    wawi.Insert(tbestellungAttributOriginalAdresse);
                    ExceptionUtils.DoCatched(() =>
                    {
                        rollupDic.Add(tbestellungAttributOriginalAdresse.GetType().Name + "OriginalAdresse", tbestellungAttributOriginalAdresse.Id);

                    }, false);
                }
                catch (Exception exc)
                {
                    //Create simple error message if rollup had an error.
                    Log.Warning("Error occured, rollup order, try again on next order sync");
                    Log.Warning(exc);
                    //Rollup
                    RollUp(wawi, rollupDic);
                    onError(new ItemError("Error occured on TBestellungAttributeOriginalAdresse", true).ToList());
                    return;
                }
                var tbestellungAttributAddressChanges = new TBestellungAttribute
                {
                    Bestellung = bestellung.WawiId,
                    Name = LieferadresseChangesAttribut,
                    Value = bestellung.LieferanschriftChanges.Cut(4000)
                };
                try
                {
                    wawi.Insert(tbestellungAttributAddressChanges);
                    ExceptionUtils.DoCatched(() =>
                    {
                        // A fixed key keeps the change list apart from the original address entry,
                        // which is also a TBestellungAttribute.
                        rollupDic.Add("TBestellungAttributAddressChanges", tbestellungAttributAddressChanges.Id);

                    }, false);
                }
                catch (Exception exc)
                {
                    //Create simple error message if rollup had an error.
                    Log.Warning("Error occured, rollup order, try again on next order sync");
                    Log.Warning(exc);
                    //Rollup
                    RollUp(wawi, rollupDic);
                    onError(new ItemError("Error occured on TBestellungAttributAddressChanges", true).ToList());
                    return;
                }
            }

            // Position
            var steuern = new Dictionary<Steuer, int>();
            // sort sets the position order. ProcessArtikel receives it by reference, coupons take
            // the current value and advance it, and the shipping position takes what is left, so
            // shipping comes after all other positions.
            var sort = 1;

            // The delivery country decides the tax zone when a delivery address with a country
            // exists; otherwise the billing country is used.
            var steuerzone = bestellung.Kunde.Adresse.Land;
            if (bestellung.Lieferanschrift != null && bestellung.Lieferanschrift.Adresse != null && bestellung.Lieferanschrift.Adresse.Land != null)
            {
                steuerzone = bestellung.Lieferanschrift.Adresse.Land;
            }
            foreach (Artikel artikel in bestellung.Artikel)
            {
                // ProcessArtikel writes the article positions for the order, and its rows are not
                // added to rollupDic here.
                ProcessArtikel(wawi, Shop, artikel, tBestellung, steuerzone, ref sort);

                //Statistik
                foreach (UShop shop in unicorn.Select<UShop>().Execute())
                {
                    // For every shop in the sync store, the article and its parent, if any, are
                    // passed to UArtikel.CheckAction. Each call's exceptions are swallowed, so one
                    // failing shop does not stop the others or the order.
                    try
                    {
                        UArtikel.CheckAction(unicorn, shop, artikel, false, ActionValue.ModQuick, false, false, true, null, "JtlConnector2.CreateBestellung");
                    }
                    catch
                    {

                    }
                    try
                    {
                        if (artikel.Parent != null)
                        {
                            UArtikel.CheckAction(unicorn, shop, artikel.Parent, false, ActionValue.ModQuick, false, false, true, null, "JtlConnector2.CreateBestellung");
                        }
                    }
                    catch
                    {

                    }
                }

                //Steuersatz
                var quoute = steuern.ContainsKey(artikel.MwSt) ? steuern[artikel.MwSt] : 0;
                // steuern counts the articles per VAT rate. For example, two articles at 19 and
                // one at 7 give {19: 2, 7: 1}.
                steuern[artikel.MwSt] = quoute + 1;
            }

            // The check runs after the article positions and before coupons and shipping are
            // added, so it counts only article positions. An order with none is rolled back and
            // reported as an error.
            if (wawi.AggregateFunction<NewTable.TBestellpos>().Where(NewTable.TBestellpos.Columns.Bestellung_kBestellung, bestellung.WawiId).Count(NewTable.TBestellpos.Columns.ID).ExecuteInt64() == 0)
            {
                Log.Warning("Order got no active positions, rollup order, try again on next order sync");
                //Rollup
                RollUp(wawi, rollupDic);
                onError(new ItemError("Order got no active positions", true).ToList());
                return;
            }
            // Versandkosten + Coupons
            Steuer steuer = null;
            // The shipping rate is chosen in two passes. The first pass takes the highest rate,
            // and the second replaces it with any rate that has strictly more articles. For
            // example, 19 for two articles and 7 for three gives 7, while 19 and 7 with two
            // articles each keeps 19. With no articles, steuer stays null.
            foreach (Steuer s in steuern.Keys)
            {
                if (steuer == null)
                {
                    steuer = s;
                }
                else if (s.Satz > steuer.Satz)
                {
                    steuer = s;
                }
            }
            // When the highest rate does not have the most articles, the first key in enumeration
            // order that beats it becomes the new comparison value, and later keys must beat that
            // count.
            foreach (Steuer s in steuern.Keys)
            {
                if (steuer == null)
                {
                    steuer = s;
                }
                else if (steuern[s] > steuern[steuer])
                {
                    steuer = s;
                }
            }

            foreach (var coupon in bestellung.Gutscheine)
            {
                // Each coupon becomes a position of type 4 with the discount as a negative price,
                // always at the fixed 19 rate, regardless of the rate chosen for shipping. Its
                // text is "Coupon" without a code, "Rabatt" for the code "Rabatt", and "Coupon -
                // Code: " followed by the code otherwise.
                var jtlCoupon = new TBestellpos
                {
                    Artikel_kArtikel = 0,
                    Bestellung_kBestellung = tBestellung.Id,
                    VKPreis = (float)-coupon.Rabatt,
                    MwSt = (float)Steuer.MwSt19.Satz,
                    Anzahl = 1,
                    String = coupon.Code != null ? (!coupon.Code.Equals("Rabatt"))
                    ? "Coupon - Code: " + coupon.Code : "Rabatt"
                    : "Coupon",
                    VKNetto = (float)CalcNetto(-coupon.Rabatt, 19.0M),
                    ArtNr = null,
                    Type = 4,
                    Hinweis = coupon.Bemerkung,
                    HatUpload = 0,
                    Unique = null,
                    Konfigitem = 0,
                    Dropshipping = 0,
                    EKNetto = 0,
                    OrderItemId = null,
                    ItemID = null,
                    TransactionID = null,
                    AmazonBestellungPos = 0,
                    Sort = sort++
                };

                try
                {
                    wawi.Insert(jtlCoupon);
                    ExceptionUtils.DoCatched(() =>
                    {
                        rollupDic.Add("TBestellposCoupon", jtlCoupon.Id);

                    }, false);
                }
                catch (Exception exc)
                {
                    //Create simple error message if rollup had an error.
                    Log.Warning("Error occured on 12, rollup order, try again on next order sync");
                    Log.Warning(exc);
                    //Rollup
                    RollUp(wawi, rollupDic);
                    onError(new ItemError("Error occured on TBestellposCoupon", true).ToList());
                    return;
                }
            }

            // The shipping text is "Versand", or "Versand (X)" when a carrier X is given. A
            // default shipping method with a name replaces both. An error reading the name is
            // logged and keeps the text.
            var versand = bestellung.VersandDienstleister == null || !bestellung.VersandDienstleister.HasContent() ? "Versand" : "Versand (" + bestellung.VersandDienstleister + ")";
            try
            {
                if (versandart != null && versandart.Name.HasContent())
                {
                    versand = versandart.Name;
                }
            }
            catch (Exception exc)
            {
                Log.Warning(exc);
            }
            // The shipping position is type 2, priced at the order's shipping cost with the chosen
            // rate, or 19 when no rate was found. It is written even when the shipping cost is 0.
            var tBestellpos = new TBestellpos
            {
                Artikel_kArtikel = 0,
                Bestellung_kBestellung = tBestellung.Id,
                VKPreis = (float)bestellung.Versandkosten,
                MwSt = (float)(steuer ?? Steuer.MwSt19).Satz,
                Anzahl = 1,
                String = versand,
                Rabatt = 0,
                VKNetto = (float)CalcNetto(bestellung.Versandkosten, steuer != null ? steuer.Satz : 19.0M),
                ArtNr = null,
                Type = 2,
                Hinweis = null,
                HatUpload = 0,
                Unique = null,
                Konfigitem = 0,
                Dropshipping = 0,
                EKNetto = 0,
                OrderItemId = null,
                ItemID = null,
                TransactionID = null,
                AmazonBestellungPos = 0,
                Sort = sort
            };
            try
            {
                wawi.Insert(tBestellpos);
                ExceptionUtils.DoCatched(() =>
                {
                    rollupDic.Add("TBestellposVersand", tBestellpos.Id);

                }, false);
            }
            catch (Exception exc)
            {
                //Create simple error message if rollup had an error.
                Log.Warning("Error occured on 13, rollup order, try again on next order sync");
                Log.Warning(exc);
                //Rollup
                RollUp(wawi, rollupDic);
                onError(new ItemError("Error occured on TBestellposVersand", true).ToList());
                return;
            }

            // Zahlung
            if (zahlung)
            {
                // The payment row uses the full order total in the order's currency and the same
                // payment type as the order.
                var tZahlung = new TZahlung
                {
                    Datum = DateTime.Now,
                    Betrag = bestellung.Gesamtkosten,
                    Bestellung = Convert.ToInt32(tBestellung.Id),
                    Anzahlung = 0,
                    Hinweis = null,
                    KeinExport = 0,
                    SKRManuell = null,
                    Name = tZahlungsart.Name,
                    Zahlungsart = (int)tZahlungsart.Id,
                    Benutzer = (int)TBenutzer.GetOrCreateUnicornBenutzer(wawi).Id
                };
                try
                {
                    // A payment is inserted only if none with the same order, amount and payment
                    // type exists yet. The paid log entry below is written in either case.
                    if (wawi.Select<TZahlung>().Where(TZahlung.Columns.Bestellung, tZahlung.Bestellung).Where(TZahlung.Columns.Betrag, tZahlung.Betrag).Where(TZahlung.Columns.Zahlungsart, tZahlung.Zahlungsart).ExecuteFirst() == null)
                    {
                        wawi.Insert(tZahlung);
                        ExceptionUtils.DoCatched(() =>
                        {
                            rollupDic.Add(tZahlung.GetType().Name, tZahlung.Id);

                        }, false);

                    }
                }
                catch (Exception exc)
                {
                    //Create simple error message if rollup had an error.
                    Log.Warning("Error occured on 14, rollup order, try again on next order sync");
                    Log.Warning(exc);
                    //Rollup
                    RollUp(wawi, rollupDic);
                    onError(new ItemError("Error occured on tZahlung", true).ToList());
                    return;
                }
                TLog.OrderSetPaid(wawi, bestellung, "[1]");
            }

            //Zahlung inetzahlungsinfo
            if (bestellung.ZahlungsartIstLastschrift || bestellung.ZahlungsartIstKreditkarte)
            {
                // For direct debit and card payments, the already masked payment details are also
                // written as internet payment info for this order and shop.
                if (bestellung.ZahlungDaten != null)
                {
                    var tInetzahlungsinfoBestellattribute = new TInetzahlungsinfo
                    {
                        Id = 99999,
                        InetBestellung = 0,
                        BankName = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Bank : "anonym",
                        BLZ = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Blz : "anonym",
                        KontoNr = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.KontoNummer : "anonym",
                        KartenNr = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Kartennummer : "anonym",
                        Gueltigkeit = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Gueltigkeit : "anonym",
                        CVV = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.CVV : "anonym",
                        KartenTyp = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.KartenTyp : "anonym",
                        Inhaber = bestellung.ZahlungDaten != null ? bestellung.ZahlungDaten.Inhaber : "anonym",
                        Bestellung = Convert.ToInt32(tBestellung.Id),
                        Shop = Convert.ToInt32(bestellung.Shop.Id)
                    };
                    try
                    {
                        wawi.Insert(tInetzahlungsinfoBestellattribute);
                        ExceptionUtils.DoCatched(() =>
                        {
                            rollupDic.Add(tInetzahlungsinfoBestellattribute.GetType().Name, tInetzahlungsinfoBestellattribute.Id);

                        }, false);
                    }
                    catch (Exception exc)
                    {
                        //Create simple error message if rollup had an error.
                        Log.Warning("Error occured on 15, rollup order, try again on next order sync");
                        Log.Warning(exc);
                        //Rollup
                        RollUp(wawi, rollupDic);
                        onError(new ItemError("Error occured on TInetzahlungsinfo", true).ToList());
                        return;
                    }
                }
            }

            // Bestelleckdaten
            Log.Info("Set Bestellung Eckdaten");
            // The key figures row uses the order id as its own id and is written with Save instead
            // of Insert. Wert is the total, Zahlung equals the total only when payment was booked,
            // and the currency is mapped as on the order.
            var tBestellungEckDaten = new TBestellungEckDaten()
            {
                Id = Convert.ToInt32(tBestellung.Id),
                Wert = (float)bestellung.Gesamtkosten,
                Zahlung = zahlung ? (float)bestellung.Gesamtkosten : 0,
                Gutschrift = 0,
                Gutschein = 0,
                Faktor = 1.0f,
                Waehrung = MapWaehrung(bestellung.Waehrung)
            };
            try
            {
                wawi.Save(tBestellungEckDaten);
                ExceptionUtils.DoCatched(() =>
                {
                    rollupDic.Add(tBestellungEckDaten.GetType().Name, tBestellungEckDaten.Id);

                }, false);
            }
            catch (Exception exc)
            {
                //Create simple error message if rollup had an error.
                Log.Warning("Error occured on 16, rollup order, try again on next order sync");
                Log.Warning(exc);
                //Rollup
                RollUp(wawi, rollupDic);
                onError(new ItemError("Error occured on TBestellungEckDaten", true).ToList());
                return;
            }

            // HotFix
            try
            {
                // The order was inserted with KomplettAusgeliefert false. If the stored row now
                // reads true, it is set back to false. Errors here are only logged.
                var savedBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, bestellung.WawiId).ExecuteFirst();
                if (savedBestellung != null && savedBestellung.KomplettAusgeliefert)
                {
                    Log.Info("Fix Komplett ausgeliefert");
                    savedBestellung.KomplettAusgeliefert = false;
                    wawi.Update(savedBestellung).Execute();
                }
            }
            catch (Exception exc)
            {
                Log.Warning("Error occured on 17");
                Log.Warning(exc);
            }

            // Every wawi row has been written before the order is saved to the sync store. No
            // failure from here on triggers a rollup or onError.
            UBestellung.Save(unicorn, Shop, bestellung);
            // The sync store's paid flag follows the same condition as the booked payment.
            if (zahlung)
            {
                UBestellung.SetPaid(unicorn, Shop, bestellung, true);
            }

            // Waehrung
            if (bestellung.Waehrung != Waehrung.EURO)
            {
                // For non-euro orders the total is divided by the exchange rate. The rate comes
                // from the sync store when a UKurs exists for the currency, and otherwise from the
                // old or new wawi currency table, depending on whether the wawi version is below
                // MinVersion. For example, a total of 110 at rate 1.1 gives 100, and a rate of 0
                // or less divides by 1.
                try
                {
                    UKurs kurs = UKurs.GetUKurs(unicorn, bestellung.Waehrung);
                    var k = 1.0M;
                    if (TVersion.GetVersion(wawi, Shop) < MinVersion)
                    {
                        k = (kurs != null ? UKurs.GetKurs(unicorn, bestellung.Waehrung) : Convert.ToDecimal(Table.TWaehrung.GetKurs(wawi, bestellung.Waehrung)));
                    }
                    else
                    {
                        k = (kurs != null ? UKurs.GetKurs(unicorn, bestellung.Waehrung) : Convert.ToDecimal(NewTable.TWaehrung.GetKurs(wawi, bestellung.Waehrung)));
                    }

                    // The conversion comes after the payment, the key figures and the sync store
                    // save used the original total, so the converted value only reaches
                    // Statistic.Send and onSuccess.
                    bestellung.Gesamtkosten = bestellung.Gesamtkosten / (k > 0 ? k : 1);
                }
                catch (Exception exc)
                {
                    //Create simple error message if rollup had an error.
                    Log.Warning("Error occured on 18");
                    Log.Warning(exc.Message);
                }
            }

            //Seriennummern
            try
            {
                // Mappings are loaded for each article. An error is logged and the remaining steps
                // continue.
                foreach (Artikel artikel in bestellung.Artikel)
                {
                    TArtikel2.LoadMapping(wawi, artikel);
                }
            }
            catch (Exception exc)
            {
                Log.Warning(exc);
            }

            // The statistic flag in the sync store is set only when Statistic.Send reports
            // success.
            if (Statistic.Send(bestellung, licence, haendlerLand, haendlerPlz, unicorn, Shop))
            {
                UBestellung.SetStatistic(unicorn, Shop, bestellung, true);
            }

            // onSuccess receives the order with its WawiId, its masked payment data and, for
            // non-euro orders, its converted total.
            onSuccess(bestellung);
        }
    }
}
