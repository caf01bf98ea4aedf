/*
 * Turns one pending shipment from the wawi database into a carrier label, then writes the results
 * back to the wawi and unicorn databases. OnCreate connects the unicorn database, loads the shop
 * settings from it and uses their wawi login to connect the second database, so it has to run
 * before DoWork. DoWork reads the shipment, delivery note, order, payment, address and article
 * rows, picking the old or the new table classes by comparing the wawi version with
 * JtlConnector.MinVersion, and fills a LabelInfo that may be completed in a dialog. It then hands
 * that LabelInfo to the virtual CreateLabel. After a successful label it records cash on delivery
 * payments, starts a pickup request on a background thread, saves tracking data and parcel
 * positions, and downloads and prints the label PDF. Subclasses register Features through the
 * constructor and override the carrier calls at the end, whose base versions do nothing or return
 * empty or false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Draderel.Addon.Adressvalidierung;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Sex;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Logistican.Properties;
using Draderel.Utils;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.Table;
using TBestellung_New = Draderel.Wawi.JTL.NewTable.TBestellung;
using TBestellungEckDaten_New = Draderel.Wawi.JTL.NewTable.TBestellungEckDaten;
using TVersandart_New = Draderel.Wawi.JTL.NewTable.TVersandart;
using TZahlungsart_New = Draderel.Wawi.JTL.NewTable.TZahlungsart;
using TLieferadresse_New = Draderel.Wawi.JTL.NewTable.TLieferadresse;
using TVersand_New = Draderel.Wawi.JTL.NewTable.TVersand;
using TBestellpos_New = Draderel.Wawi.JTL.NewTable.TBestellpos;
using TLieferscheinPos_New = Draderel.Wawi.JTL.NewTable.TLieferscheinPos;
using TLieferschein = Draderel.Wawi.JTL.NewTable.TLieferschein;
using TArtikel = Draderel.Wawi.JTL.NewTable.TArtikel;
using CommonResources = Draderel.Common.Properties.Resources;

namespace Draderel.Logistican
{
    /// <summary>
    /// Base class for carrier connectors. ILifecycle brings OnCreate and OnDestroy, which open and
    /// close both database connections. Dispose only clears Shop and leaves the connections open,
    /// so OnDestroy has to be called separately. Results of DoWork reach the caller only through
    /// the onSuccess and onError delegates, never through a return value.
    /// </summary>
    public abstract class LogisticanConnector : ILifecycle, IDisposable
    {
        /// <summary>
        /// Connection to the unicorn database, opened in OnCreate with a default UnicornLogin.
        /// DoWork uses it for the ULabel state of a shipment, the shop settings, first-name
        /// lookups, address validation and the UBestellung mirror of the order.
        /// </summary>
        protected readonly DatabaseConnector unicorn = new DatabaseConnector();
        /// <summary>
        /// Connection to the wawi database. Its login comes from shopSettings.JtlAccess, so it can
        /// only be opened after OnCreate has loaded the settings through the unicorn connection.
        /// </summary>
        protected readonly DatabaseConnector wawi = new DatabaseConnector();
        /// <summary>
        /// Filled only through AddFeature. Because it is a HashSet, a feature passed twice is
        /// stored once. DoWork checks it for Features.CashOnDelivery before it prepares a cash on
        /// delivery label.
        /// </summary>
        private readonly HashSet<Features> supportedFeatures = new HashSet<Features>();
        /// <summary>
        /// Starts as an empty ShopSettings and is replaced in OnCreate. DoWork reads its
        /// Logistican* values for allowed carriers, workstation checks, parcels, weight, pickup and
        /// printer choice.
        /// </summary>
        protected ShopSettings shopSettings = new ShopSettings();
        /// <summary>
        /// Public and overwritten by every DoWork run that creates a label. DoWork first sets it
        /// one year back, and any value before today means that no pickup is requested and that the
        /// shipping date becomes the current time.
        /// </summary>
        public DateTime pickupDate = DateTime.Now.AddDays(-1);
        public UShop Shop { get; private set; }
        public HashSet<Features> SupportedFeatures => supportedFeatures;

        /// <summary>
        /// Each feature passed here goes through AddFeature. Passing none leaves the set empty, and
        /// Supports then returns false for every feature, cash on delivery included.
        /// </summary>
        protected LogisticanConnector(UShop shop, params Features[] supportedFeatures)
        {
            Shop = shop;
            foreach (var feature in supportedFeatures)
                AddFeature(feature);
        }

        public virtual void OnCreate()
        {
            // Order matters here: the settings are loaded through this connection, and the wawi
            // login used below is part of those settings.
            unicorn.Connect(new UnicornLogin());
            shopSettings = SettingsConnector.LoadSettings(unicorn, Shop);

            // When the wawi instance names the local machine, its host part is swapped for the
            // host of the unicorn instance. For example, with a unicorn instance "SRV01\INST1", a
            // wawi instance "localhost\INST2" becomes "SRV01\INST2". The test lowercases the value
            // before it looks for the host names.
            if (shopSettings.JtlAccess.Instance.ToLower().Contains("localhost")||shopSettings.JtlAccess.Instance.ToLower().Contains("127.0.0.1"))
            {
                // Keeps only the text before the first backslash. An instance without a backslash
                // is used whole as the host.
                var instance = new UnicornLogin().Instance;
                if (instance.Contains("\\"))
                {
                    instance = instance.Substring(0, instance.IndexOf("\\"));
                }
                shopSettings.JtlAccess.Instance = shopSettings.JtlAccess.Instance.Replace("localhost",instance);
                shopSettings.JtlAccess.Instance = shopSettings.JtlAccess.Instance.Replace("127.0.0.1",instance);
            }
            // Connects with the possibly rewritten instance. The rewritten value also stays in
            // shopSettings for the rest of this object's life.
            wawi.Connect(shopSettings.JtlAccess);
        }

        /// <summary>
        /// Counterpart to OnCreate. After this call DoWork cannot read or write either database.
        /// </summary>
        public virtual void OnDestroy()
        {
            unicorn.Disconnect();
            wawi.Disconnect();
        }

        /// <summary>
        /// Only drops the Shop reference. Later calls that pass Shop to the database helpers then
        /// receive null.
        /// </summary>
        public void Dispose()
        {
           Shop = null;
        }

        /// <summary>
        /// Protected, so a subclass can add features after construction. It writes into the same
        /// set that SupportedFeatures exposes.
        /// </summary>
        protected void AddFeature(Features feature)
        {
            SupportedFeatures.Add(feature);
        }

        public bool Supports(Features feature)
        {
            return SupportedFeatures.Contains(feature);
        }

        /// <summary>
        /// Returns true as soon as one of the features is supported. An empty argument list returns
        /// false.
        /// </summary>
        public bool SupportsSome(params Features[] features)
        {
            foreach (var f in features)
                if (Supports(f))
                    return true;
            return false;
        }

        #region Helper

        // displays the label dialog
        private void ShowForm(ref LabelInfo labelInfo)
        {
            // ShowDialog blocks until the dialog closes. labelInfo is passed by reference into the
            // form, and afterwards DoWork reads Aborted, WizardCompleted, article amounts and
            // parcels from the same object.
            var form = new FormLogistican(ref labelInfo);
            form.ShowDialog();
        }

        /// <summary>
        /// Plays the embedded success sound unless playSound is false, then calls the caller's
        /// delegate. SoundPlayer.Play does not wait for the sound to finish, so the delegate runs
        /// while it is still playing.
        /// </summary>
        private void OnSuccess(object obj, Action<object> onSuccess, bool playSound = true)
        {
            if (playSound)
            {
                var sound = new SoundPlayer
                {
                    Stream = Resources.success
                };
                sound.Play();
            }
            onSuccess(obj);
         
        }

        /// <summary>
        /// Same pattern as OnSuccess with the error sound. Most "not found" and "already handled"
        /// checks in DoWork pass false, so those rejections make no sound.
        /// </summary>
        private void OnError(List<ItemError> itemErrorList, Action<List<ItemError>> onError, bool playSound = true)
        {
            if (playSound)
            {
                var sound = new SoundPlayer
                {
                    Stream = Resources.error
                };
                sound.Play();
            }
            onError(itemErrorList);
        }

        #endregion
        #region main/init

        /// <summary>
        /// Turns one pending shipment into a carrier label. Every path ends in exactly one
        /// onSuccess or onError call, except exceptions caught at the end, which are logged and
        /// release the in-process mark.
        /// </summary>
        public void DoWork(VersandInfo versandInfo, Action<object> onSuccess, Action<List<ItemError>> onError)
        {
            try
            { // filtering for already canceled/printed/in process labels 
                // The three ULabel checks run in this order (aborted, printed, in process), so a
                // shipment that was aborted earlier reports the abort even if it was also printed.
                // Each check ends DoWork silently through onError.
                if (ULabel.IsAborted(unicorn, Shop, versandInfo.WawiId))
                {
                    OnError(ItemError.Logistican.VersandAlreadyCancelled.ToList(), onError, false);
                    return;
                }

                if (ULabel.IsPrinted(unicorn, Shop, versandInfo.WawiId))
                {
                    OnError(ItemError.Logistican.VersandAlreadyPrinted.ToList(), onError, false);
                    return;
                }

                if (ULabel.IsInProcess(unicorn, Shop, versandInfo.WawiId))
                {
                    OnError(ItemError.Logistican.LabelAlreadyInProcess.ToList(), onError, false);
                    return;
                }

                // set the label process
                ULabel.SetInProcess(unicorn, Shop, versandInfo.WawiId, "unknown");

                // Order data that is filled after the address step. At the end it is saved to
                // unicorn, and in the cash on delivery path it is passed to TLog.OrderSetPaid.
                var bestellung = new Bestellung();

                // try to load the wawi order

                Log.Transaction("getting tVersandOrig");
                // Loads the shipment row whose key equals versandInfo.WawiId. ExecuteFirst gives
                // null when there is no such row, which is reported as VersandNotFound.
                var tVersandGeneric = wawi.Select<TVersand>().Where(TVersand.Columns.kVersand, versandInfo.WawiId).ExecuteFirst();

                if (tVersandGeneric == null)
                {
                    OnError(ItemError.Logistican.VersandNotFound.ToList(), onError, false);
                    return;
                }

                Log.Transaction("create labelInfo");
                // The object that collects everything the dialog and CreateLabel need. The package
                // note comes straight from the shipment row.
                var labelInfo = new LabelInfo
                {
                    Articles = new List<LabelArticle>(),
                    Lieferanschrift = new Anschrift(),
                    HinweisPaket = tVersandGeneric.Hinweis
                };

                Log.Transaction("getting tLieferschein");
                // Loads the delivery note that the shipment points to. Unlike the checks above, a
                // missing row here plays the error sound.
                TLieferschein tLieferschein = wawi.Select<TLieferschein>().Where(TLieferschein.Columns.kLieferschein, tVersandGeneric.Lieferschein).ExecuteFirst();

                if (tLieferschein == null)
                {
                    OnError(ItemError.Logistican.LieferscheinNotFound.ToList(), onError);
                    return;
                }

                // Resolves the carrier name. The old schema needs a tLogistik row. The new schema
                // uses that row when the shipment carries a positive Logistik key and otherwise
                // takes the carrier name derived by ToVersandInfo. An empty result ends with
                // LogistikerNotFound.
                var logistikname = string.Empty;
                Log.Transaction("check version");
                // The same version comparison is repeated before every table read below. Values
                // below JtlConnector.MinVersion select the classes from Draderel.Wawi.JTL.Table,
                // the others select the NewTable aliases imported at the top.
                if (TVersion.GetVersion(wawi, Shop) < JtlConnector.MinVersion)
                {
                    Log.Transaction("old version");
                      Log.Transaction("getting tLogistik");
                        var logistik = wawi.Select<TLogistik>().Where(TLogistik.Columns.kLogistik, tVersandGeneric.Logistik).ExecuteFirst();
                        if (logistik != null)
                            logistikname = logistik.Name;
                        else
                        {
                            OnError(ItemError.Logistican.LogistikerNotFound.ToList(), onError, false);
                            return;
                        }

                   
                }
                else
                {
                    Log.Transaction("new version");
                    // A key of zero or less means the shipment names no carrier row, so the name
                    // is taken from the VersandInfo built from the shipment and the order.
                    if (tVersandGeneric.Logistik > 0)
                    {
                        Log.Transaction("getting tLogistik");
                        var logistik =
                            wawi.Select<Draderel.Wawi.JTL.NewTable.TLogistik>()
                                .Where(Draderel.Wawi.JTL.NewTable.TLogistik.Columns.kLogistik,
                                    tVersandGeneric.Logistik)
                                .ExecuteFirst();
                        if (logistik != null)
                            logistikname = logistik.Name;
                        else
                        {
                            OnError(ItemError.Logistican.LogistikerNotFound.ToList(), onError, false);
                            return;
                        }
                    }
                    else
                    {
                        Log.Transaction("getting logistikName");
                        // The call passes the order key taken from the delivery note. Only its
                        // Versanddienstleister value is used.
                        var wawiVersandInfo =
                            tVersandGeneric.ToVersandInfo(wawi, "12345", tLieferschein.Bestellung, Shop);
                        if (TextUtils.HasContent(wawiVersandInfo.Versanddienstleister))
                            logistikname = wawiVersandInfo.Versanddienstleister;
                        else
                        {
                            OnError(ItemError.Logistican.LogistikerNotFound.ToList(), onError, false);
                            return;
                        }
                    }
                }
                

                
                Log.Transaction("create VersandInfo");
                
                // This local versandinfo is distinct from the parameter versandInfo. It only wraps
                // the resolved carrier name, and its ToString() is tried as a second spelling in
                // both matching loops below.
                var versandinfo = new VersandInfo
                {
                    Versanddienstleister = logistikname
                }.TryMapVersandDienstleister();

                // Takes the first configured carrier, in GetAllLogistiker order, that matches
                // either the raw name or the mapped spelling. Within one entry the raw name is
                // tried first.
                Log.Transaction("get all logistiker");
                // get the configured logistician
                foreach (var logi in LogistikerUtils.GetAllLogistiker(Shop))
                {
                    if (logi.IsLogistiker(logistikname))
                    {
                        labelInfo.Logistiker = logi;
                        break;
                    }

                    if (logi.IsLogistiker(versandinfo.ToString()))
                    {
                        labelInfo.Logistiker = logi;
                        break;
                    }
                }

                // The match is by exact, case-sensitive Name against what the subclass returns.
                // The base SupportedLogistikers returns an empty list, so a connector that does
                // not override it rejects every shipment here.
                Log.Transaction("get supported logistiker");
                // check if the configured logistician is supported by the current connector
                if (!SupportedLogistikers().Any(l => l.Name.Equals(labelInfo.Logistiker.Name)))
                {
                    OnError(
                        new ItemError(
                            $"Logistiker {labelInfo.Logistiker.Name} is not supported by connector"
                        ).ToList(), onError, false);

                    return;
                }

                Log.Transaction("get allowed logistiker");
                // check if the configured logistican is allowed with the current connector
                var list = shopSettings.LogisticanAllowedLogistiker;
                var found = false;
                foreach (var allowedLogistiker in list)
                {
                    if (allowedLogistiker.ToLower().Equals(logistikname.ToLower().ToLower()))
                    {
                        found = true;
                        break;
                    }

                    if (allowedLogistiker.ToLower().Equals(versandinfo.ToString().ToLower()))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    OnError(ItemError.Logistican.LogistikerNotAllowed.ToList(), onError, false);
                    return;
                }

                // set the hinweis
                labelInfo.HinweisLieferschein = tLieferschein.Hinweis;

                // get needed informations for order
                long tBestellung_Id = 0;
                // The order fields are copied into locals so that everything after the two schema
                // branches works the same way for both table versions.
                long tBestellung_VersandArt_kVersand = 0;
                int tZahlungsart_kZahlungsart = 0;
                string tBestellung_cBestellNr = string.Empty;
                string tBestellung_cInetBestellNr = string.Empty;
                DateTime? tBestellung_dErstellt = null;
                int tLieferadresse_Id = 0;


                // Both branches read the order through the key stored on the delivery note and
                // report BestellungNotFound, with the error sound, when the row is missing.
                if (TVersion.GetVersion(wawi, Shop) < JtlConnector.MinVersion)
                {
                    Log.Transaction("getting tBestellung");
                    var tBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.kBestellung, tLieferschein.Bestellung).ExecuteFirst();
                    if (tBestellung == null)
                    {
                        OnError(ItemError.Logistican.BestellungNotFound.ToList(), onError);
                        return;
                    }
                    tBestellung_Id = tBestellung.Id;
                    tBestellung_VersandArt_kVersand = tBestellung.VersandArt_kVersandArt;
                    tZahlungsart_kZahlungsart = tBestellung.ZahlungsArt;
                    tBestellung_cBestellNr = tBestellung.BestellNr;
                    tBestellung_cInetBestellNr = tBestellung.InetBestellNr;
                    tBestellung_dErstellt = tBestellung.Erstellt;
                    tLieferadresse_Id = tBestellung.LieferAdresse;
                }
                else
                {
                    Log.Transaction("getting tBestellung");
                    var tBestellung = wawi.Select<TBestellung_New>().Where(TBestellung_New.Columns.kBestellung, tLieferschein.Bestellung).ExecuteFirst();
                    if (tBestellung == null)
                    {
                        OnError(ItemError.Logistican.BestellungNotFound.ToList(), onError);
                        return;
                    }
                    tBestellung_Id = tBestellung.Id;
                    tBestellung_VersandArt_kVersand = tBestellung.VersandArt_kVersandArt;
                    tZahlungsart_kZahlungsart = tBestellung.ZahlungsArt;
                    tBestellung_cBestellNr = tBestellung.BestellNr;
                    tBestellung_cInetBestellNr = tBestellung.InetBestellNr;
                    tBestellung_dErstellt = tBestellung.Erstellt;
                    tLieferadresse_Id = tBestellung.LieferAdresse;
                }




                // eckdaten

                float fWert = 0;
                // fWert later becomes the cash on delivery amount and is compared with fZahlung.
                // cWaehrung is used only for that amount's currency. A missing totals row ends
                // DoWork with BestellungNotFound.
                string cWaehrung = string.Empty;
                float fZahlung = 0;
                if (TVersion.GetVersion(wawi, Shop) < JtlConnector.MinVersion)
                {
                    Log.Transaction("getting tBestellungEckDaten");
                    var beckdaten = wawi.Select<TBestellungEckDaten>().Where(TBestellungEckDaten.Columns.kBestellung, tBestellung_Id).ExecuteFirst();
                    if (beckdaten == null)
                    {
                        OnError(ItemError.Logistican.BestellungNotFound.ToList(), onError);
                        return;
                    }
                    fWert = beckdaten.Wert;
                    cWaehrung = beckdaten.Waehrung;
                    fZahlung = beckdaten.Zahlung;
                }
                else
                {
                    Log.Transaction("getting tBestellungEckDaten");
                    var beckdaten = wawi.Select<TBestellungEckDaten_New>().Where(TBestellungEckDaten_New.Columns.kBestellung, tBestellung_Id).ExecuteFirst();
                    if (beckdaten == null)
                    {
                        OnError(ItemError.Logistican.BestellungNotFound.ToList(), onError);
                        return;
                    }
                    // The new-schema values are cast to float so that both branches fill the same
                    // locals.
                    fWert = (float)beckdaten.Wert;
                    cWaehrung = beckdaten.Waehrung;
                    fZahlung = (float)beckdaten.Zahlung;
                }

                // versandart
                if (TVersion.GetVersion(wawi, Shop) < JtlConnector.MinVersion)
                {
                    Log.Transaction("getting tVersandart from tVersandOrig");
                    // The shipping method is looked up from the shipment first and, when that
                    // gives nothing, from the order. If neither exists, the Versandart, weighing,
                    // Express, Zusatzgewicht and cash on delivery fields of labelInfo keep their
                    // defaults.
                    var versandart = wawi.Select<TVersandart>().Where(TVersandart.Columns.kVersandart, tVersandGeneric.VersandArt).ExecuteFirst();
                    if (versandart == null)
                    {
                        Log.Transaction("getting tVersandart from tBestellung_VersandArt_kVersand");
                        versandart = wawi.Select<TVersandart>().Where(TVersandart.Columns.kVersandart, tBestellung_VersandArt_kVersand).ExecuteFirst();
                    }

                    if (versandart != null)
                    {
                        labelInfo.Versandart = versandart.Name;
                        labelInfo.Verwiegepflicht = versandart.VerwiegePflicht;
                        labelInfo.Express = versandart.Express;
                        labelInfo.Zusatzgewicht = Convert.ToDouble(versandart.ZusatzGewicht);
                        // Cash on delivery is first detected from the shipping method name
                        // containing "nachnahme" in any letter case. The payment method name can
                        // switch it on further down.
                        labelInfo.IsNachnahme = versandart.Name.ToLower().Contains("nachnahme");
                    }
                }
                else
                {
                    Log.Transaction("getting tVersandart from tVersandOrig");
                    var versandart = wawi.Select<TVersandart_New>().Where(TVersandart_New.Columns.kVersandart, tVersandGeneric.VersandArt).ExecuteFirst();
                    if (versandart == null)
                    {
                        Log.Transaction("getting tVersandart from tBestellung_VersandArt_kVersand");
                        versandart = wawi.Select<TVersandart_New>().Where(TVersandart_New.Columns.kVersandart, tBestellung_VersandArt_kVersand).ExecuteFirst();
                    }

                    if (versandart != null)
                    {
                        labelInfo.Versandart = versandart.Name;
                        labelInfo.Verwiegepflicht = versandart.VerwiegePflicht;
                        labelInfo.Express = versandart.Express;
                        labelInfo.Zusatzgewicht = Convert.ToDouble(versandart.ZusatzGewicht);
                        labelInfo.IsNachnahme = versandart.Name.ToLower().Contains("nachnahme");
                    }
                }
                

                // waehrung
                Log.Transaction("getting default waehrung");
                // The label currency is the wawi's default currency, not the order's. The order
                // currency cWaehrung is used only for the cash on delivery amount.
                var currency = TWaehrung.GetDefault(wawi);
                Log.Transaction("map waehrung from iso");
                labelInfo.Währung = WaehrungsUtil.MapFromIso(currency.EAMapping);

                // add lieferscheinNr
                Log.Transaction("add lieferscheinNr to uLabel");
                // Overwrites the "unknown" placeholder with the delivery note number, so the
                // in-process mark now identifies the document.
                ULabel.SetInProcess(unicorn, Shop, versandInfo.WawiId, tLieferschein.LieferscheinNr);

                // zahlungsart
                string tZahlungsart_Name = string.Empty;
                // A missing payment method is not an error: the name stays empty and the id stays
                // 0, and both are used later only in the cash on delivery payment record.
                long tZahlungsart_Id = 0;
                if (TVersion.GetVersion(wawi, Shop) < JtlConnector.MinVersion)
                {
                    Log.Transaction("getting tZahlungsart");
                    var tZahlungsart =  wawi.Select<TZahlungsart>().Where(TZahlungsart.Columns.kZahlungsart, tZahlungsart_kZahlungsart).ExecuteFirst();
                    if (tZahlungsart != null)
                    {
                        tZahlungsart_Name = tZahlungsart.Name;
                        tZahlungsart_Id = tZahlungsart.Id;

                    }
                }
                else
                {
                    Log.Transaction("getting tZahlungsart");
                    var tZahlungsart = wawi.Select<TZahlungsart_New>().Where(TZahlungsart_New.Columns.kZahlungsart, tZahlungsart_kZahlungsart).ExecuteFirst();
                    if (tZahlungsart != null)
                    {
                        tZahlungsart_Name = tZahlungsart.Name;
                        tZahlungsart_Id = tZahlungsart.Id;
                    }
                }

                Log.Transaction("check if shipping is nachnahme");
                // The payment name is checked only while cash on delivery is still off and the
                // name has content, so it can switch the flag on but never off.
                if (!labelInfo.IsNachnahme && TextUtils.HasContent(tZahlungsart_Name))
                    labelInfo.IsNachnahme = tZahlungsart_Name.ToLower().Contains("nachnahme");

                // check nachnahme
                if (labelInfo.IsNachnahme)
                {
                    Log.Transaction("shipping is nachnahme");
                    // A connector registered without Features.CashOnDelivery rejects every cash on
                    // delivery shipment here, with the error sound.
                    if (!Supports(Features.CashOnDelivery))
                    {
                        OnError(ItemError.Logistican.NachnahmeNotSupported.ToList(), onError);
                        return;
                    }

                    // The amount to collect is the full order value, even when part of it has
                    // already been paid.
                    labelInfo.NachnahmeWert = fWert;
                    labelInfo.NachnahmeWaehrung = WaehrungsUtil.MapFromIso(cWaehrung);

                    // Paid amounts equal to or above the order value switch cash on delivery off
                    // again. For example, a value of 49.90 with 49.90 paid is treated as equal
                    // within 0.0001 and the flag turns false. With 20.00 paid the flag stays on,
                    // and the label still asks for 49.90.
                    if (fWert < fZahlung || MathUtils.IsApproximatelyEqual(fWert, fZahlung, 0.0001))
                        labelInfo.IsNachnahme = false;
                }

                // check arbeitsstation
                Log.Transaction("check if shipping consider workstation");
                // With this setting on, only orders that appear in this machine's export files are
                // accepted. If neither file exists or neither lists the order, DoWork ends with
                // WrongWorkstation.
                if (shopSettings.LogisticanConsiderWorkstation)
                {
                    var kommtInListe = false;

                    // check adressimport

                    try
                    {
                        // The address export file must contain a line that is exactly the order
                        // number followed by a semicolon, or the prefixed manual form built from
                        // the delivery note number. A line with extra spaces does not match.
                        if (Directory.Exists(Path.GetDirectoryName(TAdressExportVorlage.WawiExportPfad)) && File.Exists(TAdressExportVorlage.WawiExportPfad))
                        {
                            using (var reader = new StringReader(File.ReadAllText(TAdressExportVorlage.WawiExportPfad)))
                            {
                                string line;
                                while ((line = reader.ReadLine()) != null)
                                {
                                    // Equals is an ordinal, case-sensitive comparison of the whole
                                    // line, so "AB1;" matches only for the order number "AB1".
                                    if (line.Equals(tBestellung_cBestellNr + ";") || line.Equals("DRADEREL_MANUELL-" + tLieferschein.LieferscheinNr + ";"))
                                    {
                                        kommtInListe = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        // Any read error, such as a locked file, ends DoWork. The full exception
                        // text is passed to onError.
                        Log.Warning(exception);

                        OnError(new ItemError(exception.ToString()).ToList(), onError,
                            false);

                        return;
                    }

                    // check versandimport

                    if (TVersion.GetVersion(wawi, Shop) < JtlConnector.MinVersion)
                    {
                        try
                        {
                            // The second file is consulted only with the old schema, and its lines
                            // must equal the bare order number without a semicolon.
                            if (Directory.Exists(Path.GetDirectoryName(TExportVorlage.WmsExportPfad)) && File.Exists(TExportVorlage.WmsExportPfad))
                            {
                                using (var reader = new StringReader(File.ReadAllText(TExportVorlage.WmsExportPfad)))
                                {
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        if (line.Equals(tBestellung_cBestellNr))
                                        {
                                            kommtInListe = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            Log.Warning(exception);

                            OnError(new ItemError(exception.ToString()).ToList(), onError, false);

                            return;
                        }
                    }


                    // not in any list: wrong workstation
                    if (!kommtInListe)
                    {
                        // Reached when neither file had a matching line, which includes the case
                        // where neither file exists.
                        OnError(ItemError.Logistican.WrongWorkstation.ToList(), onError, false);
                        return;
                    }
                }

                // handle logistican in the my versand section
                Log.Transaction("filling referenznummer");
                // The internet order number is preferred. The wawi order number is used when the
                // internet number is empty.
                labelInfo.ReferenzNummer = (TextUtils.HasContent(tBestellung_cInetBestellNr)
                    ? tBestellung_cInetBestellNr
                    : tBestellung_cBestellNr);

                // make fake bestellung
                Log.Transaction("filling bestellung details");
                // Builds the order record that is stored in unicorn at the very end. Its
                // marketplace is set to Logistican, and it uses the reference number as shop id.
                bestellung.Shop = Shop.Convert();
                bestellung.Shop.Marketplace = Marketplaces.Logistican;
                bestellung.WawiId = tBestellung_Id;
                bestellung.ShopId = labelInfo.ReferenzNummer;
                // A missing creation date falls back to the current time.
                bestellung.Bestelldatum = tBestellung_dErstellt ?? DateTime.Now;
                bestellung.BestellStatus = Status.Bezahlt;
                bestellung.Statistic = true;
                bestellung.Paid = true;
                bestellung.Send = true;
                // All status flags are set to true, Canceled included, before the record is saved.
                bestellung.Canceled = true;
                bestellung.Finished = true;

                // make fake lieferadresse
                if (TVersion.GetVersion(wawi, Shop) < JtlConnector.MinVersion)
                {
                    // The delivery address is copied field by field into labelInfo. A missing
                    // address row ends DoWork with LieferadresseNotFound. The new-schema branch
                    // below repeats the same mapping with the NewTable class.
                    Log.Transaction("getting tLieferadresse");
                    var tLieferadresse = wawi.Select<TLieferadresse>().Where(TLieferadresse.Columns.kLieferadresse, tLieferadresse_Id).ExecuteFirst();
                    if (tLieferadresse == null)
                    {
                        OnError(ItemError.Logistican.LieferadresseNotFound.ToList(), onError);
                        return;
                    }
                    labelInfo.Lieferanschrift.Anrede = tLieferadresse.Anrede;
                    labelInfo.Lieferanschrift.Email = tLieferadresse.Mail;
                    labelInfo.Lieferanschrift.Fax = tLieferadresse.Fax;
                    labelInfo.Lieferanschrift.Firma = tLieferadresse.Firma;
                    labelInfo.Lieferanschrift.FirmenZusatz = tLieferadresse.Zusatz;
                    // The salutation sex is looked up in unicorn from the first name. A null first
                    // name is passed as an empty string.
                    labelInfo.Lieferanschrift.Geschlecht = Sex.GetSex(unicorn, tLieferadresse.Vorname ?? string.Empty);
                    labelInfo.Lieferanschrift.Mobil = tLieferadresse.Mobil;
                    labelInfo.Lieferanschrift.Nachname = tLieferadresse.Name;
                    labelInfo.Lieferanschrift.Telefon = tLieferadresse.Tel;
                    labelInfo.Lieferanschrift.Titel = tLieferadresse.Titel;
                    labelInfo.Lieferanschrift.Vorname = tLieferadresse.Vorname;
                    labelInfo.Lieferanschrift.Adresse = new Adresse();
                    labelInfo.Lieferanschrift.Adresse.Anmerkung = tLieferadresse.AdressZusatz;
                    labelInfo.Lieferanschrift.Adresse.Bundesland = tLieferadresse.Bundesland;

                    try
                    {
                        // Splits the street into street and house number. If the split or either
                        // dictionary lookup throws, the whole street text goes into Straße and
                        // Hausnummer stays unset.
                        var dict = AddressUtils.trenneStrasseHausnummer(tLieferadresse.Strasse);
                        labelInfo.Lieferanschrift.Adresse.Hausnummer = dict["Hausnummer"];
                        labelInfo.Lieferanschrift.Adresse.Straße = dict["Straße"];
                    }
                    catch
                    {
                        labelInfo.Lieferanschrift.Adresse.Straße = tLieferadresse.Strasse;
                    }
                    // Converts the wawi country value into the Land type used on labels.
                    labelInfo.Lieferanschrift.Adresse.Land = Land.GetLand(tLieferadresse.Land);
                    labelInfo.Lieferanschrift.Adresse.Ort = tLieferadresse.Ort;
                    labelInfo.Lieferanschrift.Adresse.PLZ = tLieferadresse.PLZ;
                }
                else
                {
                    Log.Transaction("getting tLieferadresse");
                    var tLieferadresse = wawi.Select<TLieferadresse_New>().Where(TLieferadresse_New.Columns.kLieferadresse, tLieferadresse_Id).ExecuteFirst();
                    if (tLieferadresse == null)
                    {
                        OnError(ItemError.Logistican.LieferadresseNotFound.ToList(), onError);
                        return;
                    }
                    labelInfo.Lieferanschrift.Anrede = tLieferadresse.Anrede;
                    labelInfo.Lieferanschrift.Email = tLieferadresse.Mail;
                    labelInfo.Lieferanschrift.Fax = tLieferadresse.Fax;
                    labelInfo.Lieferanschrift.Firma = tLieferadresse.Firma;
                    labelInfo.Lieferanschrift.FirmenZusatz = tLieferadresse.Zusatz;
                    labelInfo.Lieferanschrift.Geschlecht = Sex.GetSex(unicorn, tLieferadresse.Vorname ?? string.Empty);
                    labelInfo.Lieferanschrift.Mobil = tLieferadresse.Mobil;
                    labelInfo.Lieferanschrift.Nachname = tLieferadresse.Name;
                    labelInfo.Lieferanschrift.Telefon = tLieferadresse.Tel;
                    labelInfo.Lieferanschrift.Titel = tLieferadresse.Titel;
                    labelInfo.Lieferanschrift.Vorname = tLieferadresse.Vorname;
                    labelInfo.Lieferanschrift.Adresse = new Adresse();
                    labelInfo.Lieferanschrift.Adresse.Anmerkung = tLieferadresse.AdressZusatz;
                    labelInfo.Lieferanschrift.Adresse.Bundesland = tLieferadresse.Bundesland;

                    try
                    {
                        var dict = AddressUtils.trenneStrasseHausnummer(tLieferadresse.Strasse);
                        labelInfo.Lieferanschrift.Adresse.Hausnummer = dict["Hausnummer"];
                        labelInfo.Lieferanschrift.Adresse.Straße = dict["Straße"];
                    }
                    catch
                    {
                        labelInfo.Lieferanschrift.Adresse.Straße = tLieferadresse.Strasse;
                    }
                    labelInfo.Lieferanschrift.Adresse.Land = Land.GetLand(tLieferadresse.Land);
                    labelInfo.Lieferanschrift.Adresse.Ort = tLieferadresse.Ort;
                    labelInfo.Lieferanschrift.Adresse.PLZ = tLieferadresse.PLZ;
                }

                Log.Transaction("creating tempBestellung");
                // AdressValidierer.Check takes an order, so the address is wrapped in a temporary
                // Bestellung and the possibly changed address is copied back afterwards.
                var fakeBestellung = new Bestellung
                {
                    Lieferanschrift = labelInfo.Lieferanschrift
                };

                Log.Transaction("check adress validation");
                AdressValidierer.Check(unicorn, Shop, fakeBestellung);
                Log.Transaction("finished check adress validation");

                labelInfo.Lieferanschrift = fakeBestellung.Lieferanschrift;

                // Collects the articles for the label. With the old schema, shipment positions
                // that already exist (the WMS case) fix the amounts directly. Without them, the
                // delivery note positions are used and reduced by what other finished shipments
                // already carried.
                if (TVersion.GetVersion(wawi, Shop) < JtlConnector.MinVersion)
                {
                    Log.Transaction("getting tversandposlist");
                    var tVersandPosList = wawi.Select<TVersandPos>()
                        .Where(TVersandPos.Columns.VersandInfo_kVersand, tVersandGeneric.Id).Execute();


                    // With existing positions, the article step of the dialog is hidden and each
                    // AmountInParcel equals the packed amount.
                    if (tVersandPosList != null && tVersandPosList.Count > 0)
                    {
                        Log.Transaction("wms used, get artikel from tVersandposlist");
                        labelInfo.ShowArticle = false;
                        foreach (var item in tVersandPosList)
                        {
                            // Each position leads to its delivery note position and order
                            // position. A missing row at either step skips that position without
                            // an error.
                            var tLieferscheinPos = wawi.Select<TLieferscheinPos>()
                                .Where(TLieferscheinPos.Columns.kLieferscheinPos, item.LieferscheinPos).ExecuteFirst();
                            if (tLieferscheinPos != null)
                            {
                                var bestellpos = wawi.Select<TBestellpos>()
                                    .Where(TBestellpos.Columns.kBestellPos, tLieferscheinPos.BestellPos).ExecuteFirst();
                                if (bestellpos != null)
                                {

                                    var stuecklistenList = wawi
                                        .Select<TBestellStueckliste>()
                                        .Where(TBestellStueckliste.Columns.kBestellPos,
                                            bestellpos.Id)
                                        .Execute();

                                    // A bill of materials is expanded into its components: the
                                    // amount is the packed amount times the component count, so 2
                                    // packed sets of a 3-part list give 6.
                                    if (stuecklistenList != null && stuecklistenList.Count > 0)
                                    {
                                        foreach (var stueckobj in stuecklistenList)
                                        {
                                            var tArtikel = wawi.Select<TArtikel2>()
                                                .Where(TArtikel2.Columns.kArtikel, stueckobj.Artikel)
                                                .ExecuteFirst();
                                            if (tArtikel != null)
                                            {
                                                // Builds a minimal article with German texts and no
                                                // features. Components keep the price set by
                                                // CreateMinimumArtikel, because VKNetto is applied
                                                // only to single articles.
                                                var artikel = TArtikel2.CreateMinimumArtikel(wawi, unicorn, Shop,
                                                    tArtikel,
                                                    new List<Sprache>() { Sprache.Deutsch }, new List<Features>(), 1);
                                                labelInfo.Articles.Add(new LabelArticle
                                                {
                                                    MaxPossibleAmount = Convert.ToInt32(
                                                        Convert.ToInt32(item.Anzahl) *
                                                        Convert.ToInt32(stueckobj.Anzahl)),
                                                    AmountInParcel = Convert.ToInt32(Convert.ToInt32(item.Anzahl) *
                                                                                     Convert.ToInt32(stueckobj
                                                                                         .Anzahl)),
                                                    LieferscheinPos = tLieferscheinPos.Id,
                                                    Artikel = artikel
                                                });
                                            }
                                        }
                                    }
                                    else
                                    {
                                        var tArtikel = wawi.Select<TArtikel2>()
                                            .Where(TArtikel2.Columns.kArtikel, bestellpos.Artikel_kArtikel)
                                            .ExecuteFirst();
                                        if (tArtikel != null)
                                        {
                                            var artikel = TArtikel2.CreateMinimumArtikel(wawi, unicorn, Shop, tArtikel,
                                                new List<Sprache>() { Sprache.Deutsch }, new List<Features>(), 1);

                                            // Single articles take the net sales price of the
                                            // order position, which the weight step later adds up
                                            // as Warenwert.
                                            artikel.Preis = Convert.ToDecimal(bestellpos.VKNetto);

                                            labelInfo.Articles.Add(new LabelArticle
                                            {
                                                MaxPossibleAmount = Convert.ToInt32(item.Anzahl),
                                                AmountInParcel = Convert.ToInt32(item.Anzahl),
                                                LieferscheinPos = tLieferscheinPos.Id,
                                                Artikel = artikel
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Transaction("wawi used");
                        // Splits the delivery note's shipments into open ones (empty or null
                        // tracking code) and completed ones (a tracking code set). Either query
                        // failing is only logged and leaves its list empty.
                        var versandListNew = new List<TVersand>();
                        var versandListCompleted = new List<TVersand>();

                        // get list of TVersand where opened
                        try
                        {
                            Log.Transaction("getting tVersandListNew");
                            // The raw fragments open and close a parenthesis, so the OR applies
                            // only to the two tracking-code tests and not to the delivery note
                            // filter.
                            versandListNew = wawi.Select<TVersand>()
                                .Where(TVersand.Columns.Lieferschein, tVersandGeneric.Lieferschein)
                                .Where("AND (", TVersand.Columns.IdentCode, string.Empty)
                                .WhereRaw(" OR ", TVersand.Columns.IdentCode, " is null)")
                                .Execute();
                        }
                        catch (Exception exception)
                        {
                            // An empty open list after a failure makes the count below differ from
                            // 1, so the dialog's article step is shown.
                            Log.Warning(exception);
                        }

                        // get list of TVersand where completed
                        try
                        {
                            Log.Transaction("getting tVersandListDone");
                            versandListCompleted = wawi.Select<TVersand>()
                                .Where(TVersand.Columns.Lieferschein, tVersandGeneric.Lieferschein)
                                .Where("AND ", TVersand.Columns.IdentCode, "!=", string.Empty)
                                .WhereRaw(" AND ", TVersand.Columns.IdentCode, " is not null")
                                .Execute();
                        }
                        catch (Exception exception)
                        {
                            Log.Warning(exception);
                        }



                        Log.Transaction("getting tLieferscheinPos");
                        // Every position of the delivery note becomes at least one label article.
                        // AmountInParcel is left unset here and is filled either by the dialog or
                        // by the single-open-shipment rule below.
                        var tLieferscheinPosList = wawi.Select<TLieferscheinPos>()
                            .Where(TLieferscheinPos.Columns.Lieferschein, tVersandGeneric.Lieferschein)
                            .Execute();

                        foreach (var tLieferscheinPos in tLieferscheinPosList)
                        {
                            Log.Transaction("getting tBestellpos");
                            var bestellpos = wawi.Select<TBestellpos>()
                                .Where(TBestellpos.Columns.kBestellPos, tLieferscheinPos.BestellPos)
                                .ExecuteFirst();
                            // get stuecklisten
                            if (bestellpos != null)
                            {

                                // In this branch, bills of materials are found through
                                // TBestellStueckliste rows for the order position.
                                var stuecklistenList = wawi
                                    .Select<TBestellStueckliste>()
                                    .Where(TBestellStueckliste.Columns.kBestellPos,
                                        bestellpos.Id)
                                    .Execute();
                                // is a stuecklist
                                if (stuecklistenList != null && stuecklistenList.Count > 0)
                                {
                                    Log.Transaction("is stueckliste");
                                    foreach (var stueckobj in stuecklistenList)
                                    {
                                        var tArtikel = wawi.Select<TArtikel2>()
                                            .Where(TArtikel2.Columns.kArtikel, stueckobj.Artikel).ExecuteFirst();
                                        if (tArtikel != null)
                                        {
                                            var artikel = TArtikel2.CreateMinimumArtikel(wawi, unicorn,
                                                Shop, tArtikel,
                                                new List<Sprache>() { Sprache.Deutsch }, new List<Features>(), 1);

                                            // A component's maximum is the position amount times
                                            // the component count. For example, 4 positions of a
                                            // 2-part list allow 8.
                                            labelInfo.Articles.Add(new LabelArticle()
                                            {
                                                MaxPossibleAmount = Convert.ToInt32(Convert.ToInt32(tLieferscheinPos.Anzahl) * Convert.ToInt32(stueckobj.Anzahl)),
                                                LieferscheinPos = tLieferscheinPos.Id,
                                                Artikel = artikel
                                            });
                                        }
                                    }
                                }
                                // is normal artikel
                                else
                                {
                                    Log.Transaction("is normal artikel");
                                    
                                    // Positions that are not a bill of materials use the article
                                    // of the order position. If the article row is missing, the
                                    // position is skipped without an error.
                                    var tArtikel = wawi.Select<TArtikel2>().Where(TArtikel2.Columns.kArtikel, bestellpos.Artikel_kArtikel).ExecuteFirst();
                                    if (tArtikel != null)
                                    {
                                        var artikel = TArtikel2.CreateMinimumArtikel(wawi, unicorn, Shop, tArtikel, new List<Sprache>() { Sprache.Deutsch }, new List<Features>(), 1);

                                        artikel.Preis = Convert.ToDecimal(bestellpos.VKNetto);

                                        var labelArticle = new LabelArticle()
                                        {
                                            MaxPossibleAmount = Convert.ToInt32(tLieferscheinPos.Anzahl),
                                            LieferscheinPos = tLieferscheinPos.Id,
                                            Artikel = artikel
                                        };

                                        labelInfo.Articles.Add(labelArticle);
                                    }
                                }
                            }

                        }

                        // Shown by default, and decided finally by the open-shipment count below.
                        labelInfo.ShowArticle = true;

                        // reduce amount 
                        foreach (var tVersand in versandListCompleted)
                        {
                            // Subtracts what other completed shipments of the same delivery note
                            // already carried. The current shipment is skipped. For example, a
                            // position of 5 with 2 in an earlier shipment leaves a maximum of 3.
                            if (tVersand.Id != tVersandGeneric.Id)
                            {
                                foreach (var tVersandPos in wawi.Select<TVersandPos>().Where(TVersandPos.Columns.VersandInfo_kVersand, tVersand.Id).Execute())
                                {
                                    var tLieferscheinPos = wawi.Select<TLieferscheinPos>().Where(TLieferscheinPos.Columns.kLieferscheinPos, tVersandPos.LieferscheinPos).ExecuteFirst();


                                    var tBestellpos = wawi.Select<TBestellpos>().Where(TBestellpos.Columns.kBestellPos, tLieferscheinPos.BestellPos).ExecuteFirst();
                                    if (tBestellpos != null)
                                    {
                                        try
                                        {
                                            // Matches by article WawiId and takes the first hit.
                                            // If no article matches, FindIndex gives -1, the
                                            // indexer throws, and the catch only logs it, so the
                                            // amounts stay unchanged.
                                            var index = labelInfo.Articles.FindIndex(art =>
                                                art.Artikel.WawiId == tBestellpos.Artikel_kArtikel);

                                            labelInfo.Articles[index].MaxPossibleAmount -= Convert.ToInt32(tVersandPos.Anzahl);
                                        }
                                        catch (Exception exception)
                                        {
                                            Log.Warning(exception);
                                        }
                                    }
                                }


                            }

                        }

                        // With exactly one open shipment, every remaining amount goes into this
                        // parcel and the article step is hidden. With more than one open shipment,
                        // or none, the dialog shows the article step.
                        if (versandListNew.Count == 1)
                        {
                            Log.Transaction("set showArticle = false");
                            labelInfo.ShowArticle = false;
                            foreach (var art in labelInfo.Articles)
                            {
                                art.AmountInParcel = art.MaxPossibleAmount;
                            }
                        }
                        else
                        {
                            Log.Transaction("set showArticle = true");
                            labelInfo.ShowArticle = true;
                        }
                    }
               
                }
                else
                {
                    // The new schema does not accept shipments that already have positions and
                    // ends with WawiVersionTooNew.
                    var tVersandPosList = wawi.Select<TVersandPos>()
                        .Where(TVersandPos.Columns.VersandInfo_kVersand, tVersandGeneric.Id).Execute();


                    if (tVersandPosList != null && tVersandPosList.Count > 0)
                    {
                        // This return happens after the delivery note number was stored in the
                        // in-process mark.
                        OnError(ItemError.Sonstiges.WawiVersionTooNew.ToList(), onError);
                        return;
                    }
                    var versandListNew = new List<TVersand_New>();
                    var versandListCompleted = new List<TVersand_New>();
                    try
                    {
                        // Same open/completed split as in the old-schema branch, through the
                        // NewTable shipment class and its LieferscheinId column.
                        versandListNew = wawi.Select<TVersand_New>()
                            .Where(TVersand_New.Columns.LieferscheinId, tVersandGeneric.Lieferschein)
                            .Where("AND (", TVersand_New.Columns.IdentCode, string.Empty)
                            .WhereRaw(" OR ", TVersand_New.Columns.IdentCode, " is null)")
                            .Execute();
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }

                    try
                    {
                        versandListCompleted = wawi.Select<TVersand_New>()
                            .Where(TVersand_New.Columns.LieferscheinId, tVersandGeneric.Lieferschein)
                            .Where("AND ", TVersand_New.Columns.IdentCode, "!=", string.Empty)
                            .WhereRaw(" AND ", TVersand_New.Columns.IdentCode, " is not null")
                            .Execute();
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception);
                    }

                    // New-schema article collection. Bills of materials are recognised by a
                    // positive Stueckliste key on the article itself, not per order position.
                    var tLieferscheinPosList = wawi.Select<TLieferscheinPos_New>()
                    .Where(TLieferscheinPos_New.Columns.Lieferschein, tVersandGeneric.Lieferschein)
                    .Execute();

                    foreach (var tLieferscheinPos in tLieferscheinPosList)
                    {
                        var bestellpos = wawi.Select<TBestellpos_New>()
                            .Where(TBestellpos_New.Columns.kBestellPos, tLieferscheinPos.BestellPos)
                            .ExecuteFirst();
                        // get stuecklisten
                        if (bestellpos != null)
                        {
                            // A missing article row makes the condition false, so the else branch
                            // tries the same lookup again and skips the position when that also
                            // finds nothing.
                            var tArtikel = wawi.Select<TArtikel>().Where(TArtikel.Columns.kArtikel, bestellpos.Artikel_kArtikel).ExecuteFirst();
                            if(tArtikel != null && tArtikel.Stueckliste > 0)
                            {
                                // Reads every component row of the list. Each component's maximum
                                // is the position amount times the component amount.
                                var stuecklistenList = wawi.Select<TStueckliste>().Where(TStueckliste.Columns.kStueckliste, tArtikel.Stueckliste).Execute();
                                if (stuecklistenList != null && stuecklistenList.Count > 0)
                                {
                                    foreach (var item in stuecklistenList)
                                    {
                                        var tmpTArtikel = wawi.Select<TArtikel>().Where(TArtikel.Columns.kArtikel, item.Artikel).ExecuteFirst();
                                        if (tmpTArtikel != null)
                                        {
                                            // Unlike the old schema, the minimal article is
                                            // created with Land.DE as an extra argument.
                                            var artikel = TArtikel.CreateMinimumArtikel(wawi, unicorn, Shop, tmpTArtikel, new List<Sprache>() { Sprache.Deutsch }, new List<Features>(), 1,
                                                        Land.DE);
                                            labelInfo.Articles.Add(new LabelArticle()
                                            {
                                                MaxPossibleAmount = Convert.ToInt32(Convert.ToInt32(tLieferscheinPos.Anzahl) * Convert.ToInt32(item.Anzahl)),
                                                LieferscheinPos = tLieferscheinPos.Id,
                                                Artikel = artikel
                                            });
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Re-reads the same article row as above, and applies the order
                                // position's net price only on this single-article path.
                                var tmpTArtikel = wawi.Select<TArtikel>().Where(TArtikel.Columns.kArtikel, bestellpos.Artikel_kArtikel).ExecuteFirst();
                                if (tmpTArtikel != null)
                                {
                                    var artikel = TArtikel.CreateMinimumArtikel(wawi, unicorn, Shop, tmpTArtikel, new List<Sprache>() { Sprache.Deutsch }, new List<Features>(), 1,
                                                        Land.DE);

                                    artikel.Preis = Convert.ToDecimal(bestellpos.VKNetto);

                                    var labelArticle = new LabelArticle()
                                    {
                                        MaxPossibleAmount = Convert.ToInt32(tLieferscheinPos.Anzahl),
                                        LieferscheinPos = tLieferscheinPos.Id,
                                        Artikel = artikel
                                    };

                                    labelInfo.Articles.Add(labelArticle);
                                }
                            }
                        }

                    }

                    labelInfo.ShowArticle = true;
                    // Same reduction by completed shipments as in the old-schema branch, reading
                    // the positions through the same table classes.
                    foreach (var tVersand in versandListCompleted)
                    {
                        if (tVersand.Id != tVersandGeneric.Id)
                        {
                            foreach (var tVersandPos in wawi.Select<TVersandPos>().Where(TVersandPos.Columns.VersandInfo_kVersand, tVersand.Id).Execute())
                            {

                                var tLieferscheinPos = wawi.Select<TLieferscheinPos>().Where(TLieferscheinPos.Columns.kLieferscheinPos, tVersandPos.LieferscheinPos).ExecuteFirst();


                                var tBestellpos = wawi.Select<TBestellpos>().Where(TBestellpos.Columns.kBestellPos, tLieferscheinPos.BestellPos).ExecuteFirst();
                                if (tBestellpos != null)
                                {
                                    try
                                    {
                                        var index = labelInfo.Articles.FindIndex(art => art.Artikel.WawiId == tBestellpos.Artikel_kArtikel);
                                        labelInfo.Articles[index].MaxPossibleAmount -= Convert.ToInt32(tVersandPos.Anzahl);
                                    }
                                    catch (Exception exception)
                                    {
                                        Log.Warning(exception);
                                    }
                                }
                            }


                        }
                    }
                    
                    // The same single-open-shipment rule as in the old-schema branch, deciding
                    // whether the dialog shows the article step.
                    if (versandListNew.Count == 1)
                    {
                        labelInfo.ShowArticle = false;
                        foreach (var art in labelInfo.Articles)
                        {
                            art.AmountInParcel = art.MaxPossibleAmount;
                        }
                    }
                    else
                    {
                        labelInfo.ShowArticle = true;
                    }
                }

               

                // add all parcels
                var parcels = new List<Parcel>();

                Log.Transaction("creating parcel tab");
                // Each configured parcel becomes an active Parcel. Because every parcel here is
                // created active, the active count below equals the number of configured parcels.
                foreach (var parcelSetting in shopSettings.LogisticanParcel)
                {
                    // Width is read from the setting's With property.
                    var parcel = new Parcel
                    {
                        Active = true,
                        Height = parcelSetting.Height,
                        Width = parcelSetting.With,
                        Length = parcelSetting.Length,
                        Weight = parcelSetting.Weight,
                        Description = parcelSetting.Description
                    };

                    // Picture ids 2 to 12 choose the matching image. Any other id, including 0 and
                    // 1, uses paket1.
                    switch (parcelSetting.PictureId)
                    {
                        case 2:
                            parcel.Picture = CommonResources.paket2;
                            break;
                        case 3:
                            parcel.Picture = CommonResources.paket3;
                            break;
                        case 4:
                            parcel.Picture = CommonResources.paket4;
                            break;
                        case 5:
                            parcel.Picture = CommonResources.paket5;
                            break;
                        case 6:
                            parcel.Picture = CommonResources.paket6;
                            break;
                        case 7:
                            parcel.Picture = CommonResources.paket7;
                            break;
                        case 8:
                            parcel.Picture = CommonResources.paket8;
                            break;
                        case 9:
                            parcel.Picture = CommonResources.paket9;
                            break;
                        case 10:
                            parcel.Picture = CommonResources.paket10;
                            break;
                        case 11:
                            parcel.Picture = CommonResources.paket11;
                            break;
                        case 12:
                            parcel.Picture = CommonResources.paket12;
                            break;
                        default:
                            parcel.Picture = CommonResources.paket1;
                            break;
                    }
                    parcels.Add(parcel);
                }

                labelInfo.Parcels = parcels.ToArray();

                // No configured parcels ends DoWork with ParcelNotFound and no sound.
                if (labelInfo.Parcels == null || labelInfo.Parcels.Count(p => p.Active) == 0)
                {
                    OnError(ItemError.Logistican.ParcelNotFound.ToList(), onError, false);
                    return;
                }

                // With a single parcel, the parcel step of the dialog is hidden.
                if (labelInfo.Parcels.Count(p => p.Active) == 1)
                {
                    Log.Transaction("setting showParcel = false");
                    labelInfo.ShowParcel = false;
                }
                else
                {
                    Log.Transaction("setting showParcel = true");
                    labelInfo.ShowParcel = true;
                }

                // weight
                Log.Transaction("check weight");
                // Both values come straight from the settings. ShowWeight alone is enough to open
                // the dialog below.
                labelInfo.ShowWeight = shopSettings.LogisticanShowWeight;
                labelInfo.ClearWeight = shopSettings.LogisticanClearWeight;

                // The weight is computed here only when neither articles nor parcels will be
                // chosen in the dialog. Weights are turned into whole grams by multiplying by
                // 1000.
                if (!labelInfo.ShowArticle && !labelInfo.ShowParcel)
                {
                    // The start value is the shipping method's extra weight. For example, 0.2
                    // gives 200.
                    labelInfo.Weight = Convert.ToInt32(labelInfo.Zusatzgewicht*1000);
                    labelInfo.Warenwert = decimal.Zero;

                    foreach (var art in labelInfo.Articles)
                    {
                        if (art.AmountInParcel > 0)
                        {
                            // The shipping weight is used when it is positive, otherwise the
                            // article weight. For example, 0.35 with 3 in the parcel adds
                            // ceil(1050) = 1050, so 200 becomes 1250.
                            var addWeight = art.Artikel.VersandGewicht > 0
                                ? art.Artikel.VersandGewicht
                                : art.Artikel.ArtikelGewicht;
                            addWeight *= 1000;
                            labelInfo.Weight += Convert.ToInt32(Math.Ceiling(addWeight*art.AmountInParcel));

                            // Adds the article's Preis once for each article with a positive
                            // amount, whatever that amount is.
                            labelInfo.Warenwert += art.Artikel.Preis;
                        }
                    }

                    // Adds the own weight of every parcel marked Chosen.
                    foreach (var labelParcel in labelInfo.Parcels)
                    {
                        if (labelParcel.Chosen)
                        {
                            labelInfo.Weight += labelParcel.Weight;
                        }
                    }
                }


                Log.Transaction("labelInfo.ShowArticle = {0}", labelInfo.ShowArticle ? "true" : "false");
                Log.Transaction("labelInfo.ShowParcel = {0}", labelInfo.ShowParcel ? "true" : "false");
                Log.Transaction("labelInfo.ShowWeight = {0}", labelInfo.ShowWeight ? "true" : "false");

                // The dialog opens when any step is visible. Otherwise the label data counts as
                // complete without any user input.
                if ((labelInfo.ShowArticle || labelInfo.ShowParcel || labelInfo.ShowWeight))
                {
                    Log.Transaction( "show form");
                    ShowForm(ref labelInfo);
                }
                else
                {
                    Log.Transaction("DONT show form");
                    // Without a dialog there is nothing to abort or confirm, so the wizard is
                    // marked complete here.
                    labelInfo.WizardCompleted = true;
                }

                // if labelinfo wizard aborted -> set flag for do not show wizard again
                if (labelInfo.Aborted)
                {
                    // Stores the abort, so the next DoWork for this shipment stops at IsAborted.
                    // The caller receives a silent success, not an error.
                    ULabel.SetAbort(unicorn, Shop, versandInfo.WawiId);
                    OnSuccess(new object(), onSuccess, false);
                    return;
                }

                // if labelinfo is configured
                if (labelInfo.WizardCompleted)
                {
                    // if weight too lower then 100 gramm, set autmatically to 100 gram
                    if(labelInfo.Weight < 100 && shopSettings.LogisticanSetWeightMinimum100Gramm)
                        labelInfo.Weight = 100;

                    // create label
                    FormApiCommunication.ShowForm();
                    // Drives the progress form through four stages: send (label), receive
                    // (pickup), import (wawi update) and print.
                    FormApiCommunication.SetSendState(ActionState.Wait);
                    // sent is read right after CreateLabel returns, so only a success delegate
                    // that runs before that return leads on to pickup, saving and printing. The
                    // base CreateLabel calls neither delegate, so sent stays false and DoWork just
                    // closes the form.
                    var sent = false;

                    // Both delegates are given to the subclass. The success one receives the label
                    // data returned by the carrier, which may be a different object.
                    CreateLabel(labelInfo, success =>
                    {
                        FormApiCommunication.SetSendState(ActionState.Success);

                        sent = true;
                        // From here on labelInfo is the returned object. TrackingId, LabelUrl,
                        // Weight, Express and the article amounts are read from it.
                        labelInfo = success;
                        // For cash on delivery, the order is booked as paid in the wawi: the paid
                        // date is set, a payment of NachnahmeWert is inserted, the order log is
                        // written, and the order and its totals are updated.
                        if (labelInfo.IsNachnahme)
                        {
                            try
                            {
                                // Exceptions in this block are only logged. The label counts as
                                // sent anyway.
                                if (TVersion.GetVersion(wawi, Shop) < JtlConnector.MinVersion)
                                {
                                    var tBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.kBestellung, tBestellung_Id).ExecuteFirst();
                                    if (tBestellung == null)
                                    {
                                        // This return leaves only the delegate. sent is already
                                        // true, so DoWork goes on with pickup, saving and printing
                                        // after onError has been called.
                                        OnError(ItemError.Logistican.BestellungNotFound.ToList(), onError);
                                        return;
                                    }

                                    // The paid date is the current time, not the pickup date.
                                    tBestellung.Bezahlt = DateTime.Now;

                                    // The payment uses the payment method name and id read
                                    // earlier, which are empty and 0 when no method was found, and
                                    // the user returned by GetOrCreateUnicornBenutzer.
                                    var zahlung = new TZahlung
                                    {
                                        Datum = DateTime.Now,
                                        Betrag = Convert.ToDecimal(success.NachnahmeWert),
                                        Bestellung = Convert.ToInt32(tBestellung.Id),
                                        Anzahlung = 0,
                                        Hinweis = null,
                                        KeinExport = 0,
                                        SKRManuell = null,
                                        Name = tZahlungsart_Name,
                                        Zahlungsart = Convert.ToInt32(tZahlungsart_Id),
                                        Benutzer = Convert.ToInt32(TBenutzer.GetOrCreateUnicornBenutzer(wawi).Id)
                                    };

                                    wawi.Insert(zahlung);

                                    TLog.OrderSetPaid(wawi, bestellung, "[2]");

                                    // The paid date reaches the database only through this update,
                                    // which runs after the payment insert and the log entry.
                                    wawi.Update(tBestellung).Execute();
                                }
                                else
                                {
                                    var tBestellung = wawi.Select<TBestellung_New>().Where(TBestellung_New.Columns.kBestellung, tBestellung_Id).ExecuteFirst();
                                    if (tBestellung == null)
                                    {
                                        OnError(ItemError.Logistican.BestellungNotFound.ToList(), onError);
                                        return;
                                    }

                                    tBestellung.Bezahlt = DateTime.Now;

                                    var zahlung = new TZahlung
                                    {
                                        Datum = DateTime.Now,
                                        Betrag = Convert.ToDecimal(success.NachnahmeWert),
                                        Bestellung = Convert.ToInt32(tBestellung.Id),
                                        Anzahlung = 0,
                                        Hinweis = null,
                                        KeinExport = 0,
                                        SKRManuell = null,
                                        Name = tZahlungsart_Name,
                                        Zahlungsart = Convert.ToInt32(tZahlungsart_Id),
                                        Benutzer = Convert.ToInt32(TBenutzer.GetOrCreateUnicornBenutzer(wawi).Id)
                                    };

                                    wawi.Insert(zahlung);

                                    TLog.OrderSetPaid(wawi, bestellung, "[2]");

                                    wawi.Update(tBestellung).Execute();
                                }

                                try
                                {
                                    // The totals row gets NachnahmeWert as its paid amount.
                                    // Failures here are logged at verbose level only and do not
                                    // undo the payment already inserted.
                                    Log.Info("Update Bestellung Eckdaten");
                                    if (TVersion.GetVersion(wawi, Shop) < JtlConnector.MinVersion)
                                    {
                                        var beckdaten = wawi.Select<TBestellungEckDaten>().Where(TBestellungEckDaten.Columns.kBestellung, tBestellung_Id).ExecuteFirst();
                                        if (beckdaten == null)
                                        {
                                            OnError(ItemError.Logistican.BestellungNotFound.ToList(), onError);
                                            return;
                                        }

                                        beckdaten.Zahlung = (float)(success.NachnahmeWert);

                                        wawi.Update(beckdaten).Execute();
                                    }
                                    else
                                    {
                                        var beckdaten = wawi.Select<TBestellungEckDaten_New>().Where(TBestellungEckDaten_New.Columns.kBestellung, tBestellung_Id).ExecuteFirst();
                                        if (beckdaten == null)
                                        {
                                            OnError(ItemError.Logistican.BestellungNotFound.ToList(), onError);
                                            return;
                                        }

                                        // The new schema takes the amount as decimal, the old one
                                        // as float.
                                        beckdaten.Zahlung = Convert.ToDecimal(success.NachnahmeWert);

                                        wawi.Update(beckdaten).Execute();
                                    }
                                }
                                catch (Exception exception)
                                {
                                    Log.Verbose(exception);
                                }
                            }
                            catch (Exception exception)
                            {
                                Log.Warning(exception);
                            }

                        }
                    }, errors =>
                    {
                        // The carrier's error messages are joined one per line into a single
                        // ItemError. The progress form shows the fail state for 500 ms before it
                        // closes.
                        FormApiCommunication.SetSendState(ActionState.Fail);

                        var stringBuilder = new StringBuilder();
                        foreach (var error in errors)
                        {
                            stringBuilder.AppendLine(error.Message);
                        }

                        Thread.Sleep(500);

                        FormApiCommunication.CloseForm();

                        // sent stays false, so after this delegate returns DoWork skips every
                        // later stage and only closes the form again at the end.
                        OnError(new ItemError(stringBuilder.ToString()).ToList(), onError);

                        return;

                    });

                    if (sent)
                    {
                        // pickup
                        FormApiCommunication.SetReceiveState(ActionState.Wait);

                        // The one-year-back start value stands for "no pickup". A pickup setting
                        // not handled by the switch keeps it, so no pickup is requested.
                        pickupDate = DateTime.Now.AddYears(-1);
                        switch (shopSettings.LogisticanPickup)
                        {
                            case ShopSettings.LogisticanPickupEnum.Today:
                                pickupDate = DateTime.Today;
                                break;
                            case ShopSettings.LogisticanPickupEnum.NextDay:
                                pickupDate = DateTime.Today.AddDays(1);
                                break;
                            case ShopSettings.LogisticanPickupEnum.NextButOneDay:
                                pickupDate = DateTime.Today.AddDays(2);
                                break;
                            // Each weekday flag in the settings adds that day. Sunday has no
                            // setting.
                            case ShopSettings.LogisticanPickupEnum.NextSpedificDay:
                                var weekDays = new List<DayOfWeek>();
                                if (shopSettings.LogisticanPickupNextMonday)
                                    weekDays.Add(DayOfWeek.Monday);
                                if (shopSettings.LogisticanPickupNextTuesday)
                                    weekDays.Add(DayOfWeek.Tuesday);
                                if (shopSettings.LogisticanPickupNextWednesday)
                                    weekDays.Add(DayOfWeek.Wednesday);
                                if (shopSettings.LogisticanPickupNextThursday)
                                    weekDays.Add(DayOfWeek.Thursday);
                                if (shopSettings.LogisticanPickupNextFriday)
                                    weekDays.Add(DayOfWeek.Friday);
                                if (shopSettings.LogisticanPickupNextSaturday)
                                    weekDays.Add(DayOfWeek.Saturday);
                                // Looks at the next seven days, never today, and takes the first one
                                // whose weekday is enabled. Sunday cannot be enabled, so a
                                // Saturday-only setting checked on a Monday gives the coming
                                // Saturday, five days ahead.
                                for (var j = 1; j <= 7; j++)
                                {
                                    if (weekDays.Contains(DateTime.Today.AddDays(j).DayOfWeek))
                                    {
                                        pickupDate = DateTime.Today.AddDays(j);
                                        break;
                                    }
                                }
                                break;
                        }

                        // Express shipments move any scheduled pickup to today. If no pickup was
                        // scheduled, the date stays in the past.
                        if (pickupDate >= DateTime.Today && labelInfo.Express)
                        {
                            pickupDate = DateTime.Today;
                        }

                        // The pickup request runs on a new thread, and DoWork does not wait for
                        // it. The receive state is set to success as soon as the thread starts,
                        // not when the carrier confirms the pickup.
                        var thread = new Thread(() =>
                        {
                            // Each later try is made only from the previous try's failure
                            // delegate. For a pickup date that is a Monday, the days tried are
                            // Monday, Tuesday, Wednesday, Thursday, Friday and then Sunday, and
                            // finally a request with no day. The results of all tries are ignored.
                            if (pickupDate >= DateTime.Today)
                                RequestPickup(pickupDate, labelInfo, success => { },
                                    fail => RequestPickup(pickupDate.AddDays(1), labelInfo, success1 => { },
                                    fail1 => RequestPickup(pickupDate.AddDays(2), labelInfo, success2 => { },
                                    fail2 => RequestPickup(pickupDate.AddDays(3), labelInfo, success3 => { },
                                    fail3 => RequestPickup(pickupDate.AddDays(4), labelInfo, success4 => { },
                                    fail4 => RequestPickup(pickupDate.AddDays(6), labelInfo, success5 => { },
                                    fail5 => RequestPickup(null, labelInfo, success6 => { }, errors => { })))))));
                        });

                        if (thread != null)
                        {
                            thread.Start();
                            FormApiCommunication.SetReceiveState(ActionState.Success);
                        }

                        // Versanddatum
                        FormApiCommunication.SetImportState(ActionState.Wait);
                        try
                        {
                            // A scheduled pickup date becomes the shipping date. Without one, the
                            // current time is used.
                            tVersandGeneric.Versendet = pickupDate >= DateTime.Today ? pickupDate : DateTime.Now;
                            

                            // The tracking code and the weight are written only when the carrier
                            // or the weight step gave a value, so otherwise the stored values stay
                            // as they were.
                            if (TextUtils.HasContent(labelInfo.TrackingId))
                            {
                                tVersandGeneric.IdentCode = labelInfo.TrackingId;
                            }

                            // Weight
                            if (labelInfo.Weight > 0)
                            {
                                tVersandGeneric.Gewicht = labelInfo.Weight;
                            }

                            // Saving the tracking code makes this shipment count as completed in
                            // the open/completed split of later runs for the same delivery note.
                            wawi.Save(tVersandGeneric);

                            // Versanpos
                            foreach (var article in labelInfo.Articles)
                            {
                                if (article.AmountInParcel > 0)
                                {
                                    // Only articles with a positive amount become shipment
                                    // positions. Components of one list share the same delivery
                                    // note position, so they target the same position row.
                                    var tVersandPos = new TVersandPos
                                    {
                                        Anzahl = article.AmountInParcel,
                                        Versand = Convert.ToInt32(tVersandGeneric.Id),
                                        LieferscheinPos = Convert.ToInt32(article.LieferscheinPos)
                                    };

                                    try
                                    {
                                        // Inserts when no row exists yet for this shipment and
                                        // delivery note position, otherwise updates. A failure
                                        // affects only that article and is logged.
                                        if (wawi.AggregateFunction<TVersandPos>(0)
                                            .Count()
                                            .Where(TVersandPos.Columns.VersandInfo_kVersand, Convert.ToInt32(tVersandGeneric.Id))
                                            .Where(TVersandPos.Columns.LieferscheinPos, Convert.ToInt32(article.LieferscheinPos))
                                            .ExecuteInt64() == 0)
                                        {


                                            wawi.Insert(tVersandPos);
                                        }
                                        else
                                        {
                                            wawi.Update(tVersandPos);
                                        }

                                    }
                                    catch (Exception exception)
                                    {
                                        Log.Warning(exception);
                                    }
                                }
                            }


                            FormApiCommunication.SetImportState(ActionState.Success);
                        }
                        catch (Exception exception)
                        {
                            FormApiCommunication.SetImportState(ActionState.Fail);
                            Log.Warning(exception);
                        }

                        // Printing
                        FormApiCommunication.SetPrintState(ActionState.Wait);
                        var wawiTempPath = string.Empty;
                        try
                        {
                            // The label PDF goes into a new unicorn temp file, and its folder is
                            // created when missing.
                            wawiTempPath = UnicornEnvironment.GenerateUnicornTempFile("pdf");
                            if (!Directory.Exists(Path.GetDirectoryName(wawiTempPath)))
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(wawiTempPath));
                            }

                            try
                            {
                                // A download error is only logged. Without a file, printing, the
                                // printed mark and the export clean-up are skipped, but the
                                // unicorn order is still saved and onSuccess is still called.
                                using (var webClient = new WebClient {Proxy = ProxyUtils.DefaultProxy})
                                {
                                    webClient.DownloadFile(labelInfo.LabelUrl, wawiTempPath);
                                }
                            }
                            catch (WebException exception)
                            {
                                Log.Warning(exception);
                            }

                            if (File.Exists(wawiTempPath))
                            {
                                byte[] bytes = null;
                                try
                                {
                                    // An unreadable file passes null bytes to SetPrint, which
                                    // still marks the label as printed.
                                    bytes = File.ReadAllBytes(wawiTempPath);
                                }
                                catch
                                {
                                    // ignored
                                }

                                // After this call IsPrinted is true, so a new DoWork for this
                                // shipment is rejected with VersandAlreadyPrinted.
                                ULabel.SetPrint(unicorn, Shop, versandInfo.WawiId, bytes);

                                try
                                {
                                    // Either the system default printer, or a printer chosen by
                                    // the PDF page size from the registry entries for A4, A5 and
                                    // A6. Another size, an empty entry or a registry error falls
                                    // back to the default printer.
                                    if (shopSettings.LogisticanUseDefaultPrinter)
                                    {
                                        PdfUtils.Print(wawiTempPath);
                                    }
                                    else
                                    {
                                        var printer = string.Empty;
                                        var pdfSize = PdfSize.Get(wawiTempPath);
                                        // Get printer from registry
                                        try
                                        {
                                            if (pdfSize == PageSize.A4)
                                                printer = RegistryAccess.Get()["LabelPrinterA4"];
                                            if (pdfSize == PageSize.A5)
                                                printer = RegistryAccess.Get()["LabelPrinterA5"];
                                            if (pdfSize == PageSize.A6)
                                                printer = RegistryAccess.Get()["LabelPrinterA6"];
                                        }
                                        catch
                                        {
                                            // ignored
                                        }

                                        if (TextUtils.HasContent(printer))
                                        {
                                            PdfUtils.Print(wawiTempPath, printer);
                                        }
                                        else
                                        {
                                            PdfUtils.Print(wawiTempPath);
                                        }
                                    }
                                    // Waits 500 ms after sending the print job, then ends any
                                    // processes with the name given here before setting the print
                                    // state.
                                    Thread.Sleep(500);
                                    foreach (var process in Process.GetProcessesByName("prnthlpr.exe"))
                                        process.Kill();
                                    FormApiCommunication.SetPrintState(ActionState.Success);
                                }
                                catch (Exception exception)
                                {
                                    Log.Warning(exception);
                                    FormApiCommunication.SetPrintState(ActionState.Fail);
                                    Thread.Sleep(500);
                                }

                                try
                                {
                                    // The temp file is deleted whether or not printing worked.
                                    // Errors while deleting are ignored.
                                    File.Delete(wawiTempPath);
                                }
                                catch
                                {
                                }

                                // remove from importlist/verpackungsliste
                                try
                                {

                                    // After printing, the order is removed from the export files
                                    // used by the workstation check, so those files only list
                                    // orders without a printed label.
                                    if (shopSettings.LogisticanConsiderWorkstation)
                                    {
                                        try
                                        {
                                            // addressexport entfernen
                                            if (Directory.Exists(Path.GetDirectoryName(TAdressExportVorlage.WawiExportPfad)) && File.Exists(TAdressExportVorlage.WawiExportPfad))
                                            {
                                                var text = File.ReadAllText(TAdressExportVorlage.WawiExportPfad);
                                                // Removes every occurrence of the two semicolon
                                                // forms after trimming. For example, "A1;\r\nA2;"
                                                // without A1 becomes "\r\nA2;" and then "A2;" after
                                                // the second trim.
                                                text = text.Trim().Replace(tBestellung_cBestellNr + ";", string.Empty);
                                                text = text.Trim().Replace("DRADEREL_MANUELL-" + tLieferschein.LieferscheinNr + ";", string.Empty);

                                                // Drops empty or whitespace-only lines left behind
                                                // by the removal.
                                                text = Regex.Replace(text, "^\\s*$[\\r\\n]*", string.Empty, RegexOptions.Multiline);

                                                // A file with at most one character left is deleted
                                                // instead of rewritten.
                                                if (text.Length <= 1)
                                                {
                                                    File.Delete(TAdressExportVorlage.WawiExportPfad);
                                                }
                                                else
                                                {
                                                    File.WriteAllText(TAdressExportVorlage.WawiExportPfad, text);
                                                }
                                            }

                                            // versandexport entfernen
                                            if (TVersion.GetVersion(wawi, Shop) < JtlConnector.MinVersion)
                                            {
                                                if (Directory.Exists(Path.GetDirectoryName(TExportVorlage.WmsExportPfad)) && File.Exists(TExportVorlage.WmsExportPfad))
                                                {
                                                    var text = File.ReadAllText(TExportVorlage.WmsExportPfad);
                                                    // The WMS file lists bare order numbers, so the
                                                    // order number is removed without a semicolon.
                                                    text = text.Trim().Replace(tBestellung_cBestellNr, string.Empty);

                                                    text = Regex.Replace(text, "^\\s*$[\\r\\n]*", string.Empty, RegexOptions.Multiline);

                                                    if (text.Length <= 1)
                                                    {
                                                        File.Delete(TExportVorlage.WmsExportPfad);
                                                    }
                                                    else
                                                    {
                                                        File.WriteAllText(TExportVorlage.WmsExportPfad, text);
                                                    }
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


                            // Closes the progress form before the unicorn save and the success
                            // call.
                            FormApiCommunication.CloseForm();

                            try
                            {
                                // Stores the order in unicorn only when no record with the same
                                // wawi key exists, so repeated labels for one order keep the first
                                // record.
                                if (unicorn.AggregateFunction<UBestellung>(0).Count(UBestellung.Columns.kBestellung)
                                    .Where(UBestellung.Columns.kBestellung_Wawi, bestellung.WawiId).ExecuteInt64() == 0)
                                    UBestellung.Save(unicorn, Shop, bestellung);
                            }
                            catch (Exception exception)
                            {
                                Log.Warning(exception);
                            }


                            // The only success path with a sound. The return skips the final
                            // CloseForm, which already ran above.
                            OnSuccess(new object(), onSuccess);
                            return;
                        }
                        catch
                        {
                            // Reached when a step of the printing block throws outside its inner
                            // catches. The temp file is removed and no delegate is called.
                            try
                            {
                                File.Delete(wawiTempPath);
                            }
                            catch
                            {
                            }

                            Thread.Sleep(500);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions that reach this point are logged and the in-process mark is removed,
                // so the shipment can be tried again. Neither delegate is called.
                Log.Warning(exception);
                ULabel.RemoveInProcess(unicorn, Shop, versandInfo.WawiId);
            }
            // Runs after every path that did not return earlier and closes the progress form even
            // when it was never opened. Errors are ignored.
            try
            {
                FormApiCommunication.CloseForm();
            }
            catch
            {
            }
        }
        #endregion

        #region Abstract Logistican API Interaction
        /// <summary>
        /// Carriers this connector can handle. DoWork compares their Name with the configured
        /// carrier, so the base version, which returns an empty list, rejects everything.
        /// </summary>
        public virtual List<ILogistiker> SupportedLogistikers() { return new List<ILogistiker>(); }

        /// <summary>
        /// Must call onSuccess with the resulting label data, including LabelUrl and TrackingId,
        /// before it returns, because DoWork checks sent right after the call. The base version
        /// calls neither delegate.
        /// </summary>
        public virtual void CreateLabel(LabelInfo labelInfo, Action<LabelInfo> onSuccess, Action<List<ItemError>> onError) { }

        /// <summary>
        /// Base version does nothing and calls neither delegate.
        /// </summary>
        public virtual void GetCarriers(Action<List<ILogistiker>> onSuccess, Action<List<ItemError>> onError) { }

        /// <summary>
        /// Called from the background thread with a date. The last try in the retry chain passes
        /// null. The base version does nothing, so no retry is ever triggered.
        /// </summary>
        public virtual void RequestPickup(DateTime? day, LabelInfo labelInfo, Action<LabelInfo> onSuccess, Action<List<ItemError>> onError) { }



        #endregion

        /// <summary>
        /// Base version rejects every credentials object.
        /// </summary>
        public virtual bool CheckCredentials(object credentials)
        {
            return false;
        }
    }
}
