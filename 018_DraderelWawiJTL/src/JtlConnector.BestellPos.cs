/*
 * Turns shop order items into order positions in the Wawi database, as part of the partial
 * JtlConnector class. ProcessArtikel looks up the article row, first by the WawiId of the first
 * VakoArtikel entry and then by the article's own WawiId. It settles the tax rate and then takes
 * one of four routes: a normal position, a config article, a variant, or a free position when no
 * row matches. CreateBestellPos and AddKonfigArtikel build the TBestellpos rows, pass them to
 * stored procedures, expand bills of materials and refresh the order totals. The ref int pos
 * counter is shared by every call, and each position built takes the next Sort value from it. Most
 * failures are logged and swallowed, so an order can end up with only some of its positions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;

using Draderel.Wawi.JTL.Procedures;
using Draderel.Wawi.JTL.Table;

using Draderel.Utils;

namespace Draderel.Wawi.JTL
{
    public partial class JtlConnector
    {
        /// <summary>
        /// Copies article and shipping weights from the matched Wawi row onto artikel, using the
        /// same two-step lookup as ProcessArtikel; if neither lookup finds a row, both weights keep
        /// their current values.
        /// </summary>
        private void LoadArtikelWeights(DatabaseConnector wawi,
                                                        UShop shop, Artikel artikel, ShopSettings shopSettings)
        {
            // Called before any lookup, in the same order as in ProcessArtikel, so whatever it
            // does to artikel is in place before the WawiId values below are read.
            NewTable.TArtikel.LoadMapping(wawi, shop, artikel, shopSettings, true);

            NewTable.TArtikel tArtikel = null;

            // Only element 0 of VakoArtikel is tried. An exception here is logged at verbose level
            // only and falls through to the lookup by the article's own WawiId.
            if (artikel.VakoArtikel != null && artikel.VakoArtikel.Count > 0)
            {
                try
                {
                    tArtikel =
                        wawi.Select<NewTable.TArtikel>()
                            .Where(NewTable.TArtikel.Columns.ID, artikel.VakoArtikel[0].WawiId)
                            .ExecuteFirst();
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex);
                }
            }

            // This second lookup is not wrapped in a try block, so a database error here reaches
            // the caller.
            if (tArtikel == null)
            {
                tArtikel =
                    wawi.Select<NewTable.TArtikel>()
                        .Where(NewTable.TArtikel.Columns.ID, artikel.WawiId)
                        .ExecuteFirst();
            }

            if (tArtikel != null)
            {
                artikel.ArtikelGewicht = (float)tArtikel.ArtGewicht;
                artikel.VersandGewicht = (float)tArtikel.Gewicht;
            }
        }

        /// <summary>
        /// Resolves one order item into one or more positions of tBestellung. pos is passed by ref
        /// through every CreateBestellPos and AddKonfigArtikel call, so on return the caller's
        /// counter holds the next free Sort value.
        /// </summary>
        private void ProcessArtikel(DatabaseConnector wawi,
                                        UShop shop,
                                        Artikel artikel,
                                        NewTable.TBestellung tBestellung,
                                        Land lieferland, Land versandland, ref int pos, ShopSettings shopSettings, Bestellung bestellung, int firma)
        {
            NewTable.TArtikel.LoadMapping(wawi, shop, artikel, shopSettings, true);

            Log.ReleaseVerbose("processing article");

            NewTable.TArtikel tArtikel = null;

            if (artikel.VakoArtikel != null && artikel.VakoArtikel.Count > 0)
            {
                try
                {
                    tArtikel =
                        wawi.Select<NewTable.TArtikel>()
                            .Where(NewTable.TArtikel.Columns.ID, artikel.VakoArtikel[0].WawiId)
                            .ExecuteFirst();
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex);
                }
            }

            if (tArtikel == null)
            {
                tArtikel =
                    wawi.Select<NewTable.TArtikel>()
                        .Where(NewTable.TArtikel.Columns.ID, artikel.WawiId)
                        .ExecuteFirst();
            }

            if (tArtikel != null)
            {
                Log.ReleaseVerbose("found article by kArtikel");

                // Keeps the incoming rate, so a failed lookup or an Undefined result falls back to
                // the rate the shop supplied.
                var altSteuer = artikel.MwSt;
                try
                {
                    artikel.MwSt = NewTable.TArtikel.GetSteuer(wawi, shop, lieferland, versandland, artikel,
                                                               firma);
                }
                catch (Exception ex)
                {
                    Log.Warning("Exception on getting steuer");
                    Log.Warning(ex);

                    artikel.MwSt = altSteuer;
                }

                // For Customer marketplace shops, a successful lookup is also discarded in favour
                // of the incoming rate; the free-position branch below checks only for Undefined.
                if (artikel.MwSt == Steuer.Undefined || bestellung.Shop.Marketplace == Marketplaces.Customer)
                {
                    artikel.MwSt = altSteuer;
                }

                // The barcode fills in the EAN only when the order carries none; DoCatched
                // swallows any error from reading it.
                if (!artikel.Ean.HasContent(true))
                {
                    ExceptionUtils.DoCatched(() => { artikel.Ean = tArtikel.Barcode; });
                }

                // A zero VaterArtikel leads to the config-group check; any other value gets a
                // single plain position, which the log text calls a variant.
                if (tArtikel.VaterArtikel == 0)
                {
                    TArtikelkonfiggruppe tArtikelkonfig =
                        wawi.Select<TArtikelkonfiggruppe>()
                            .Where(TArtikelkonfiggruppe.Columns.Artikel, tArtikel.Id)
                            .ExecuteFirst();

                    // With no config group row the item is a normal position; if artikel is a
                    // VakoArtikel, its properties are then stored under the Id of the new
                    // position.
                    if (tArtikelkonfig == null)
                    {
                        Log.ReleaseVerbose("article is normal article");

                        artikel.ArtikelType = (int)BestellPosType.Normal;

                        NewTable.TBestellpos bestellpos = CreateBestellPos(wawi, artikel, tArtikel,
                                                                           tBestellung,
                                                                           shop, lieferland, versandland,
                                                                           firma, ref pos);

                        VakoArtikel vakoArtikel = artikel as VakoArtikel;

                        if (vakoArtikel != null)
                        {
                            AddBestellEigenschaften(wawi, vakoArtikel, bestellpos.Id);
                        }
                    }
                    else
                    {
                        Log.ReleaseVerbose("article is konfigartikel");

                        VakoArtikel vakoArtikel = null;

                        try
                        {
                            vakoArtikel = artikel as VakoArtikel;
                        }
                        catch (Exception e)
                        {
                            Log.Warning("Exception on converting konfigartikel into vakoartikel:");
                            Log.Warning(e);
                        }

                        // Config groups are expanded only for VakoArtikel instances; any other
                        // type falls back to a single normal position.
                        if (vakoArtikel != null)
                        {
                            artikel.ArtikelType = (int)BestellPosType.Normal;

                            AddKonfigArtikel(wawi, tArtikel, vakoArtikel, tBestellung.Id, artikel, shop, lieferland,
                                             versandland, firma, ref pos);
                        }
                        else
                        {
                            Log.Warning(
                                "Article is configarticle, but cant converted into VakoArtikel, try as normal article");

                            artikel.ArtikelType = (int)BestellPosType.Normal;

                            CreateBestellPos(wawi, artikel, tArtikel, tBestellung, shop, lieferland, versandland, firma, ref pos);
                        }
                    }
                }
                else
                {
                    Log.ReleaseVerbose("article is variant / variantcombination");

                    artikel.ArtikelType = (int)BestellPosType.Normal;

                    CreateBestellPos(wawi, artikel, tArtikel, tBestellung, shop, lieferland, versandland, firma, ref pos);
                }
            }

            // This is a separate if, not an else: the branch above never sets tArtikel to null, so
            // this runs only when both lookups returned nothing.
            if (tArtikel == null)
            {
                Log.ReleaseVerbose("no kArtikel found, create freiposition");

                var altSteuer = artikel.MwSt;
                try
                {
                    artikel.MwSt = NewTable.TArtikel.GetSteuer(wawi, shop, lieferland, versandland, artikel,
                                                               firma);
                }
                catch (Exception ex)
                {
                    Log.Warning("Exception on getting steuer");
                    Log.Warning(ex);

                    artikel.MwSt = altSteuer;
                }

                if (artikel.MwSt == Steuer.Undefined)
                {
                    artikel.MwSt = altSteuer;
                }

                // A row built in memory with Id 0, used only to carry an article number (or
                // "unknown") into the position. CreateBestellPos saves rows only when Id > 0, so
                // this row is never saved.
                tArtikel = new NewTable.TArtikel {ArtNr = artikel.ArtikelNummer ?? "unknown"};
                tArtikel.Id = 0;

                // Only Normal items become Freiposition; any other type that came in is left as it
                // is.
                if (artikel.ArtikelType == (int) BestellPosType.Normal)
                {
                    artikel.ArtikelType = (int) BestellPosType.Freiposition;
                }

                CreateBestellPos(wawi, artikel, tArtikel, tBestellung, shop, lieferland, versandland, firma, ref pos);
            }
        }

        /// <summary>
        /// Builds, stores and completes one position, and returns null if the object cannot be
        /// built or BestellposAnlegen fails. After a successful insert it also reserves stock,
        /// expands a bill of materials into child positions, saves the position again and refreshes
        /// the order totals, in that order.
        /// </summary>
        private NewTable.TBestellpos CreateBestellPos(DatabaseConnector wawi, Artikel artikel, NewTable.TArtikel tArtikel, NewTable.TBestellung tBestellung, UShop shop, Land lieferland, Land versandland, int firma, ref int pos)
        {
            Log.ReleaseVerbose("Create bestellpos: {0} (ArtNr: {1}, kArtikel: {2})", artikel.Name ?? "unknown", tArtikel != null ? tArtikel.ArtNr : "empty tArtikel", tArtikel != null ? tArtikel.Id : 0);

            NewTable.TBestellpos tBestellpos = null;
            // Any failure of the localized-name lookup is ignored; the empty default makes the
            // position fall back to artikel.Name.
            string localizedName = string.Empty;

            try
            {
                if (tArtikel != null)
                {
                    NewTable.VStandardArtikel localizedArtikel =
                        wawi.Select<NewTable.VStandardArtikel>()
                            .Where(NewTable.VStandardArtikel.Columns.Artikel, tArtikel.Id)
                            .ExecuteFirst();

                    if (localizedArtikel != null)
                    {
                        localizedName = localizedArtikel.Name;
                    }
                }
            }
            catch
            {
            }

            try
            {
                // Sort = pos++ uses the current value and then advances it. With pos at 3 this
                // position gets Sort 3 and the caller's counter becomes 4.
                tBestellpos = new NewTable.TBestellpos
                            {
                                Artikel_kArtikel = (int)(tArtikel != null ? tArtikel.Id : 0),
                                Bestellung_kBestellung = (int)tBestellung.Id,
                                VKPreis = artikel.Preis,
                                Anzahl = (decimal)artikel.Menge,
                                Rabatt = artikel.Rabatt,
                                String = localizedName.HasContent(false) ? localizedName : artikel.Name,
                                ArtNr = tArtikel != null ? tArtikel.ArtNr : string.Empty,
                                Type = artikel.ArtikelType,
                                Hinweis = artikel.Hinweis ?? string.Empty,
                                HatUpload = 0,
                                Unique = string.Empty,
                                Konfigitem = 0,
                                Dropshipping = 0,
                                EKNetto = tArtikel != null ? tArtikel.EKNetto : 0,
                                OrderItemId = null,
                                ItemID = null,
                                TransactionID = null,
                                AmazonBestellungPos = 0,
                                Sort = pos++,
                                BestellStueckliste = 0,
                                StringStandard = localizedName.HasContent(false) ? localizedName : artikel.Name
                            };
            }
            catch (Exception e)
            {
                Log.Warning("Exception on creating tbestellpos-object");
                Log.Warning(e);
            }

            if (tBestellpos == null)
            {
                return null;
            }

            float? tArtSteuersatz = null;

            try
            {
                // Only real rows (Id > 0) get a fresh Mod timestamp and are saved. The tax lookup
                // runs only when Steuerklasse > 0, and its result serves just as the fallback rate
                // below.
                if (tArtikel != null && tArtikel.Id > 0)
                {
                    tArtikel.Mod = DateTime.Now;

                    ExceptionUtils.DoCatched(() => wawi.Save(tArtikel));

                    if (tArtikel.Steuerklasse > 0)
                    {
                        tArtSteuersatz =
                            (float)NewTable.TArtikel.GetSteuer(wawi, shop, lieferland, versandland, artikel, firma).Satz
                            ;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning("Exception on setting artikel mod and/or getting tSteuersatz:");
                Log.Warning(e);
            }

            try
            {
                // An Undefined article rate uses the looked-up rate, or 19 when there is none.
                // VKNetto is then worked out from the gross Preis and that rate by CalcNetto. If
                // this block throws, both fields keep their initial values and the insert still
                // goes ahead.
                tBestellpos.MwSt = artikel.MwSt == Steuer.Undefined
                                       ? (decimal)(tArtSteuersatz ?? 19.0f)
                                       : (decimal)(float)artikel.MwSt.Satz;

                tBestellpos.VKNetto = CalcNetto(artikel.Preis, tBestellpos.MwSt);
            }
            catch (Exception e)
            {
                Log.Warning("Exception on setting tBestellpos.MwSt and/or tBestellpos.VkNetto");
                Log.Warning(e);
            }

            try
            {
                // A failed insert returns null at once, which skips reservation, bill-of-materials
                // expansion, the second save and the totals refresh.
                Procedures.Wawi.BestellposAnlegen(wawi, tBestellpos);
                Log.ReleaseVerbose("Successfully called procedure BestellposAnlegen");
            }
            catch (Exception e)
            {
                Log.Warning("Exception on creating bestellpos (on calling procedure BestellposAnlegen):");
                Log.Warning(e);
                return null;
            }

            // Reservation errors are swallowed, so the position stays in place even when reserving
            // fails.
            ExceptionUtils.DoCatched(() => NewTable.TReserviert.AddReserviert(wawi, artikel, tBestellpos));

            try
            {
                // The parent position marks itself by setting BestellStueckliste to its own Id and
                // saves that through BestellposAendern. Every TStueckliste row whose ID equals the
                // article's Stueckliste value then becomes a child position. This relies on
                // tBestellpos.Id being filled in by BestellposAnlegen.
                if (tArtikel != null && tArtikel.Id > 0 && tArtikel.Stueckliste > 0)
                {
                    Log.Info("{0} is a Stückliste. Id: {1}", tArtikel.Id, tArtikel.Stueckliste);
                    tBestellpos.BestellStueckliste = (int)tBestellpos.Id;
                    Procedures.Wawi.BestellposAendern(wawi, tBestellpos);

                    List<TStueckliste> list =
                        wawi.Select<TStueckliste>().Where(TStueckliste.Columns.ID, tArtikel.Stueckliste).Execute();

                    if (list != null)
                    {
                        foreach (TStueckliste tStueckliste in list)
                        {
                            NewTable.TArtikel aa = wawi.Select<NewTable.TArtikel>()
                                .Where(NewTable.TArtikel.Columns.ID, tStueckliste.Artikel)
                                .ExecuteFirst();

                            NewTable.TArtikelBeschreibung myArtKl =
                                wawi.Select<NewTable.TArtikelBeschreibung>()
                                    .Where(NewTable.TArtikelBeschreibung.Columns.Artikel, tStueckliste.Artikel)
                                    .ExecuteFirst();

                            // Child positions have zero price and zero tax. Their quantity is the
                            // component count times the ordered amount, so 2 per set and 3 sets
                            // give 6. Rows that cannot be found show as "unknown", and each child
                            // also takes the next Sort value from pos.
                            var bp = new NewTable.TBestellpos()
                                             {
                                                 Artikel_kArtikel = tStueckliste.Artikel,
                                                 Bestellung_kBestellung = (int)tBestellung.Id,
                                                 VKPreis = 0,
                                                 VKNetto = 0,
                                                 Anzahl = tStueckliste.Anzahl * (decimal)artikel.Menge,
                                                 Rabatt = 0,
                                                 String = (myArtKl ?? new NewTable.TArtikelBeschreibung { Name = "unknown" }).Name,
                                                 MwSt = 0,
                                                 ArtNr = (aa ?? new NewTable.TArtikel { ArtNr = "unknown" }).ArtNr,
                                                 Type = 1,
                                                 HatUpload = 0,
                                                 Konfigitem = 0,
                                                 Dropshipping = 0,
                                                 EKNetto = 0,
                                                 AmazonBestellungPos = 0,
                                                 Sort = pos++,
                                                 BestellStueckliste = (int)tBestellpos.Id,
                                                 StringStandard =
                                                     (myArtKl ?? new NewTable.TArtikelBeschreibung { Name = "unknown" }).Name
                                             };

                            Log.Info(
                                "Insert BestellStücklistenPos with BestellPos: {0}, Stückliste: {1}, Artikel: {2}, Anzahl {3}",
                                bp.Artikel_kArtikel, bp.BestellStueckliste, bp.String, bp.Anzahl);

                            // A failed component insert is logged and the loop goes on with the
                            // remaining components.
                            try
                            {
                                Procedures.Wawi.BestellposAnlegen(wawi, bp);
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning("Exception on create Stueckliste:");
                Log.Warning(e);
            }

            // Only the in-memory tBestellung object is changed here.
            tBestellung.KomplettAusgeliefert = false;

            // Saves the position a second time after the bill-of-materials step, then refreshes
            // the order's summary data by its Id; errors from both calls are swallowed.
            ExceptionUtils.DoCatched(() => Procedures.Wawi.BestellposAendern(wawi, tBestellpos));

            ExceptionUtils.DoCatched(() => Procedures.Wawi.BestellungEckdatenAktualisieren(wawi, tBestellung.Id));

            Log.Info("Created Bestellpos " + artikel.Name + "(" + artikel.Menge + ")");

            return tBestellpos;
        }

        /// <summary>
        /// Writes one TBestelleigenschaft row per entry in vako.Eigenschaften, which must not be
        /// null. When both the property row and the value row exist, the name and value come from
        /// their converted forms; otherwise the order's own name and value are used. The surcharge
        /// always comes from the order.
        /// </summary>
        private void AddBestellEigenschaften(DatabaseConnector wawi,
                                                    VakoArtikel vako, long bestellposId)
        {
            foreach (WertEigenschaft wertEigenschaftWert in vako.Eigenschaften)
            {
                NewTable.TEigenschaft tEigenschaft =
                    wawi.Select<NewTable.TEigenschaft>()
                        .Where(NewTable.TEigenschaft.Columns.ID, wertEigenschaftWert.WawiId)
                        .ExecuteFirst();

                NewTable.TEigenschaftwert tEigenschaftWert =
                    wawi.Select<NewTable.TEigenschaftwert>()
                        .Where(NewTable.TEigenschaftwert.Columns.ID, wertEigenschaftWert.Wert.WawiId)
                        .ExecuteFirst();

                NewTable.TBestelleigenschaft eigenschaft;

                if (tEigenschaft != null && tEigenschaftWert != null)
                {
                    EigenschaftBase eb = tEigenschaft.Convert(wawi);

                    Eigenschaftswert ebWert = tEigenschaftWert.Convert(wawi, null);

                    eigenschaft = new NewTable.TBestelleigenschaft
                        {
                            Eigenschaft = (int) wertEigenschaftWert.WawiId,
                            EigenschaftWert = (int) wertEigenschaftWert.Wert.WawiId,
                            Name = eb.Name,
                            Wert = ebWert.Wert,
                            BestellPos = (int) bestellposId,
                            Artikel = (int) vako.WawiId,
                            NettoPreis = wertEigenschaftWert.Wert.Aufpreis
                        };
                }
                else
                {
                    eigenschaft = new NewTable.TBestelleigenschaft
                        {
                            Eigenschaft = (int) wertEigenschaftWert.WawiId,
                            EigenschaftWert = (int) wertEigenschaftWert.Wert.WawiId,
                            Name = wertEigenschaftWert.Name,
                            Wert = wertEigenschaftWert.Wert.Wert,
                            BestellPos = (int) bestellposId,
                            Artikel = (int) vako.WawiId,
                            NettoPreis = wertEigenschaftWert.Wert.Aufpreis
                        };
                }

                // Inserted directly, with no error handling, so an exception stops the remaining
                // properties and reaches ProcessArtikel.
                wawi.Insert(eigenschaft);
            }
        }

        /// <summary>
        /// Creates a parent position for a config article and then one child position per property.
        /// All of them share one Unique string, which links the children to their parent.
        /// </summary>
        private void AddKonfigArtikel(DatabaseConnector wawi, NewTable.TArtikel vaterArtikel, VakoArtikel vakoArtikel, long bestellId, Artikel artikel, UShop shop, Land lieferland, Land versandland, int firma, ref int pos)
        {
            Log.ReleaseVerbose("creating unique id for adding konfigartikel");

            // Fallback id: the first 10 characters of the MD5 hash of the current time string. It
            // is replaced by CreateUnique's value when that call succeeds.
            string unique = HashUtils
                .CalculateMd5Hash(DateTime.Now.ToString()).Substring(0, 10);

            ExceptionUtils.DoCatched(() => { unique = CreateUnique(wawi); });

            Log.ReleaseVerbose("unique id is: " + unique);

            float? tArtSteuersatz = null;

            try
            {
                // The rate comes from artikel, not vakoArtikel, and serves only as a fallback;
                // lookup errors are ignored and leave it null.
                tArtSteuersatz =
                    (float)NewTable.TArtikel.GetSteuer(wawi, shop, lieferland, versandland, artikel, firma).Satz
                    ;
            }
            catch
            {
            }

            NewTable.TBestellpos vaterBestellpos = null;

            try
            {
                // The parent is priced from the row's VKNetto rather than from the order price,
                // and its Rabatt is fixed at 0.
                vaterBestellpos = new NewTable.TBestellpos
                                {
                                    Artikel_kArtikel = (int)vaterArtikel.Id,
                                    Bestellung_kBestellung = (int)bestellId,
                                    Anzahl = (decimal)vakoArtikel.Menge,
                                    Rabatt = 0,
                                    String = vakoArtikel.Name,
                                    VKNetto = vaterArtikel.VKNetto,
                                    ArtNr = vaterArtikel.ArtNr,
                                    Type = (int)BestellPosType.Normal,
                                    Hinweis = vakoArtikel.Hinweis,
                                    HatUpload = 0,
                                    Unique = unique,
                                    Konfigitem = 0,
                                    Dropshipping = 0,
                                    EKNetto = 0,
                                    OrderItemId = null,
                                    ItemID = null,
                                    TransactionID = null,
                                    AmazonBestellungPos = 0,
                                    Sort = pos++,
                                    BestellStueckliste = 0,
                                    StringStandard = vakoArtikel.Name
                                };
            }
            catch (Exception e)
            {
                Log.Warning("Exception on creating vaterBestellpos:");
                Log.Warning(e);
            }

            if (vaterBestellpos == null)
            {
                return;
            }

            try
            {
                try
                {
                    // An Undefined rate uses the looked-up rate, or 19.00 when there is none, and
                    // VKPreis is then the gross of VKNetto at that rate. If anything here throws,
                    // both fields are set again using a flat 19.
                    vaterBestellpos.MwSt = vakoArtikel.MwSt == Steuer.Undefined
                                               ? (decimal)(tArtSteuersatz ?? 19.00f)
                                               : vakoArtikel.MwSt.Satz;

                    vaterBestellpos.VKPreis = CalcBrutto(vaterArtikel.VKNetto,
                                                         Steuer.GetSteuer(vaterBestellpos.MwSt));
                }
                catch (Exception e)
                {
                    Log.Warning("Exception on setting tBestellpos.MwSt and/or tBestellpos.VkNetto");
                    Log.Warning(e);

                    vaterBestellpos.VKPreis = CalcBrutto(vaterArtikel.VKNetto, Steuer.GetSteuer(19.0m));
                    vaterBestellpos.MwSt = 19.0m;
                }
            }
            catch (Exception e)
            {
                Log.Warning("Exception on setting VKPreis and/or MwSt:");
                Log.Warning(e);
            }

            try
            {
                // Unlike CreateBestellPos, a failed parent insert does not stop the method, so
                // child positions are still created.
                Procedures.Wawi.BestellposAnlegen(wawi, vaterBestellpos);
            }
            catch (Exception e)
            {
                Log.Warning("Exception on calling bestellposAnlegen for vaterBestellpos:");
                Log.Warning(e);
            }

            decimal aufpreis = 0;

            try
            {
                // The extra amount is the order's gross price minus the parent's gross price, so
                // 59.90 − 49.90 gives 10.00. It is passed by ref to each CreateKindBestellPos
                // call, so each call sees the value the previous one left.
                aufpreis = vakoArtikel.Preis - vaterBestellpos.VKPreis;
            }
            catch (Exception e)
            {
                Log.Warning("Exception on getting aufpreis / rabatt from konfigarticle");
                Log.Warning(e);
            }

            if (vakoArtikel.Eigenschaften != null)
            {
                // Every property except the last is passed with false, and the last with true.
                // With 3 properties, indices 0 and 1 get false and 2 gets true; with 1 the loop is
                // skipped and index 0 gets true; with 0 no child is created.
                for (int i = 0; i + 1 < vakoArtikel.Eigenschaften.Count; i++)
                {
                    CreateKindBestellPos(wawi, vakoArtikel, bestellId, ref pos, i, unique, false, shop,
                                         lieferland, versandland, firma, ref aufpreis);
                }

                if ( vakoArtikel.Eigenschaften.Count > 0)
                {
                    CreateKindBestellPos(wawi, vakoArtikel, bestellId, ref pos, vakoArtikel.Eigenschaften.Count - 1, unique, true, shop, lieferland, versandland, firma, ref aufpreis);
                }
            }
        }
    }
}
