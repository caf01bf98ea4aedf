/*
 * Maps rows of the tVersand shipment table to typed properties by column index and turns them into
 * VersandInfo objects for the shop side. GetNonTrackingIdBestellVersandInfos selects shipments
 * whose ident code is null or empty. It groups them per delivery note and per order through two
 * dictionaries that live for one call, and drops shipments that UVersand.Contains reports for the
 * shop. ToVersandInfo resolves a carrier name and a tracking URL by trying several sources in a
 * fixed order, with a default carrier value at the end. Save writes tracking number, weight and
 * ship date back onto an existing row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Utils;
using Draderel.Common;
using Draderel.Common.Enums;
using Draderel.Common.Logging;
using Draderel.Common.Exchange;
using Draderel.Common.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
  /// <summary>
  /// Indices passed to the base constructor come from the Columns enum, RegisterColumns binds each
  /// index to its database column, and every property reads and writes the same indices, so these
  /// three must stay in step.
  /// </summary>
  public sealed class TVersand : WawiTable
  {
    public TVersand()
      : base(typeof(Columns))
    {
    }

    public override string TableName => "tVersand";

    /// <summary>
    /// Holds the delivery-note key; both lookup helpers use it to find the delivery note and,
    /// through it, the order.
    /// </summary>
    public int Lieferschein
    {
      get { return GetInt32(1); }
      set { this[1] = value; }
    }

    public int Benutzer
    {
      get { return GetInt32(2); }
      set { this[2] = value; }
    }

    public int Logistik
    {
      get { return GetInt32(3); }
      set { this[3] = value; }
    }

    public string IdentCode
    {
      // Carriage returns and line feeds are stripped on read, so "AB\r\n12" comes back as "AB12";
      // a null column stays null.
      get { return ((string)this[4])?.Replace("\r", string.Empty).Replace("\n", string.Empty); }
      set { this[4] = value; }
    }

    public DateTime? Erstellt
    {
      get { return (DateTime?)this[5]; }
      set { this[5] = value; }
    }

    public string Hinweis
    {
      get { return (string)this[6]; }
      set { this[6] = value; }
    }

    public decimal Gewicht
    {
      get { return GetDecimal(7); }
      set { this[7] = value; }
    }

    public int VersandArt
    {
      get { return GetInt32(8); }
      set { this[8] = value; }
    }

    public string Logistiker
    {
      get { return (string)this[9]; }
      set { this[9] = value; }
    }

    public string FulfillmentCenter
    {
      get { return (string)this[10]; }
      set { this[10] = value; }
    }
    public DateTime? Ankunftszeit
    {
      get { return (DateTime?)this[11]; }
      set { this[11] = value; }
    }

    public int VerpackZeitSek
    {
      get { return GetInt32(12); }
      set { this[12] = value; }
    }

    public DateTime? Versendet
    {
      get { return (DateTime?)this[13]; }
      set { this[13] = value; }
    }

    public int Status
    {
      get { return GetInt32(14); }
      set { this[14] = value; }
    }

    public string ShipmentId
    {
      // Strips carriage returns and line feeds on read, as IdentCode does.
      get { return ((string)this[15]).Replace("\r", string.Empty).Replace("\n", string.Empty); }
      set { this[15] = value; }
    }

    public string Reference
    {
      get { return ((string)this[16]).Replace("\r", string.Empty).Replace("\n", string.Empty); }
      set { this[16] = value; }
    }

    /// <summary>
    /// Index 0 is the primary key kVersand, reached through Columns.ID and the inherited Id rather
    /// than a property of its own.
    /// </summary>
    protected override void RegisterColumns()
    {
      RegisterColumn(0, "kVersand");
      RegisterColumn(1, "kLieferschein");
      RegisterColumn(2, "kBenutzer");
      RegisterColumn(3, "kLogistik");
      RegisterColumn(4, "cIdentCode");
      RegisterColumn(5, "dErstellt");
      RegisterColumn(6, "cHinweis");
      RegisterColumn(7, "fGewicht");
      RegisterColumn(8, "kVersandArt");
      RegisterColumn(9, "cLogistiker");
      RegisterColumn(10, "cFulfillmentCenter");
      RegisterColumn(11, "dAnkunftszeit");
      RegisterColumn(12, "nVerpackZeitSek");
      RegisterColumn(13, "dVersendet");
      RegisterColumn(14, "nStatus");
      RegisterColumn(15, "cShipmentId");
      RegisterColumn(16, "cReference");
    }

    /// <summary>
    /// Looks the row up by info.WawiId and does nothing if it is missing; only ident code, weight
    /// and ship date are overwritten, the other columns keep their stored values.
    /// </summary>
    public static void Save(DatabaseConnector wawi, VersandInfo info)
    {
      TVersand vn = wawi.Select<TVersand>().Where(Columns.ID, info.WawiId).ExecuteFirst();

      if (vn != null)
      {
        vn.IdentCode = info.TrackingNummer;
        vn.Gewicht = info.Gewicht;
        vn.Versendet = info.Versanddatum;
        wawi.Save(vn);
      }
    }

    public static List<BestellVersandInfo> GetNonTrackingIdBestellVersandInfos(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Land steuerRelevantesLand)
    {
      // The two Where calls open and close a parenthesis, so the null test and the empty-string
      // test are joined by OR into one condition.
      List<TVersand> versands = wawi.Select<TVersand>()
                                    .Where("AND (", Columns.IdentCode, "IS NULL", string.Empty)
                                    .Where("OR", Columns.IdentCode, "=", string.Empty, ")")
                                    .Execute();
      // Caches keyed by delivery-note id and by order id; several shipments of one note or one
      // order reuse the loaded data instead of querying again.
      Dictionary<long, LieferscheinVersandInfo> lieferscheinVersandInfos = new Dictionary<long, LieferscheinVersandInfo>();
      Dictionary<long, BestellVersandInfo> bestellVersandInfos = new Dictionary<long, BestellVersandInfo>();

      foreach (TVersand versand in versands)
      {

        LieferscheinVersandInfo lieferscheinVersandInfo = GetLieferscheinVersandInfo(wawi, unicorn, shop, versand, lieferscheinVersandInfos, steuerRelevantesLand);

        if (lieferscheinVersandInfo == null)
          continue;

        BestellVersandInfo bestellVersandInfo = GetBestellVersandInfo(wawi, bestellVersandInfos, versand);

        if (bestellVersandInfo == null)
          continue;

        // Fallback postcode used when the order has neither a delivery address nor a customer
        // address; it ends up in the #PLZ# placeholder of the tracking URL.
        string plz = "99999";
        Bestellung bestellung = bestellVersandInfo.Bestellung;
        long bestellungWawiId = 0;
        if (bestellung != null)
        {
          Anschrift liefer = bestellung.Lieferanschrift ?? bestellung.Kunde;
          if (liefer != null)
          {
            Adresse adresse = liefer.Adresse;
            if (adresse != null)
              plz = adresse.PLZ;
          }
          // Stays 0 when the order could not be built, and ToVersandInfo then searches order id 0
          // if the shipment has no shipping method.
          bestellungWawiId = bestellung.WawiId;
        }

        VersandInfo versandInfo = versand.ToVersandInfo(wawi, plz, bestellungWawiId, shop);

        // Shipments already known for this shop are skipped, but the order entry created above
        // stays in the dictionary, so a returned order may carry an empty list of delivery notes.
        if (UVersand.Contains(unicorn, shop, bestellung, versandInfo))
          continue;

        lieferscheinVersandInfo.VersandInfos.Add(versandInfo);
        // A delivery note with several shipments is put into the order's list once.
        if (!bestellVersandInfo.LieferscheinVersandInfos.Contains(lieferscheinVersandInfo))
          bestellVersandInfo.LieferscheinVersandInfos.Add(lieferscheinVersandInfo);

      }

      // One entry per distinct order id met while walking the shipments.
      return bestellVersandInfos.Values.ToList();
    }

    /// <summary>
    /// Returns the cached delivery-note info, or loads and caches it and appends one article per
    /// delivery-note position, so a note with several shipments collects its articles once.
    /// </summary>
    private static LieferscheinVersandInfo GetLieferscheinVersandInfo(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, TVersand tVersand, Dictionary<long, LieferscheinVersandInfo> lieferscheinVersandInfos, Land steuerRelevantesLand)
    {
      // A cached entry returns at once, so positions are read only the first time a delivery note
      // is met.
      LieferscheinVersandInfo lieferscheinVersandInfo = lieferscheinVersandInfos.Get(tVersand.Lieferschein);

      if (lieferscheinVersandInfo != null)
        return lieferscheinVersandInfo;

      if (lieferscheinVersandInfo == null)
      {
        TLieferschein tLieferschein = wawi.Select<TLieferschein>().Where(TLieferschein.Columns.ID, tVersand.Lieferschein).ExecuteFirst();

        if (tLieferschein != null)
        {
          lieferscheinVersandInfo = tLieferschein.ToLieferscheinVersandInfo();
          // Stored under the note's own WawiId so the next shipment of the same note hits the
          // cache.
          lieferscheinVersandInfos[lieferscheinVersandInfo.WawiId] = lieferscheinVersandInfo;
        }
      }

      // Walks delivery-note position, then order position, then article; a position whose order
      // position or article row is missing is skipped rather than failing the note.
      foreach (TLieferscheinPos tLieferscheinPos in wawi.Select<TLieferscheinPos>().Where(TLieferscheinPos.Columns.Lieferschein, tVersand.Lieferschein).Execute())
      {
        TBestellpos tBestellpos = wawi.Select<TBestellpos>().Where(TBestellpos.Columns.ID, tLieferscheinPos.BestellPos).ExecuteFirst();

        if (tBestellpos == null)
          continue;

        TArtikel tArtikel = wawi.Select<TArtikel>().Where(TArtikel.Columns.ID, tBestellpos.Artikel_kArtikel).ExecuteFirst();

        if (tArtikel == null)
          continue;

        Common.Artikel artikel = tArtikel.CreateMinimumArtikel(wawi, unicorn, shop, new List<Sprache>(), new List<Features>(), 1, steuerRelevantesLand);

        // The quantity comes from the delivery-note position, not the order position, so a partial
        // delivery reports the delivered count.
        artikel.Menge = (long)tLieferscheinPos.Anzahl;
        lieferscheinVersandInfo.Artikel.Add(artikel);
      }

      return lieferscheinVersandInfo;
    }

    private static BestellVersandInfo GetBestellVersandInfo(DatabaseConnector wawi, Dictionary<long, BestellVersandInfo> bestellVersandInfos, TVersand tVersand)
    {
      // Looked up and stored under the order id of the shipment's delivery note, so shipments of
      // one order share one entry.
      TLieferschein tLieferschein = wawi.Select<TLieferschein>().Where(TLieferschein.Columns.ID, tVersand.Lieferschein).ExecuteFirst();
      // Returns null when the delivery note is missing, and the caller then skips the shipment.
      BestellVersandInfo bestellVersandInfo = tLieferschein != null ? bestellVersandInfos.Get(Convert.ToInt64(tLieferschein.Bestellung)) : null;

      if (bestellVersandInfo == null)
      {
        if (tLieferschein != null)
        {
          TBestellung tBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, tLieferschein.Bestellung).ExecuteFirst();

          if (tBestellung != null)
          {
            // Built only when the order row exists; otherwise null goes back and nothing is cached
            // for that order id.
            bestellVersandInfo = new BestellVersandInfo(tBestellung.ToBestellung(wawi));
            bestellVersandInfos[Convert.ToInt64(tLieferschein.Bestellung)] = bestellVersandInfo;
          }
        }
      }

      return bestellVersandInfo;
    }

    /// <summary>
    /// Copies id, weight, ship date and note. A code equal to "NO TRACKING ID" in any letter case,
    /// for example "no tracking id", becomes an empty tracking number; every other value passes
    /// through unchanged.
    /// </summary>
    public VersandInfo ToVersandInfo()
    {
      VersandInfo versandInfo = new VersandInfo();

      versandInfo.WawiId = Id;
      versandInfo.TrackingNummer = IdentCode.HasContent() && IdentCode.ToUpper().Equals("NO TRACKING ID")
                                            ? string.Empty
                                            : IdentCode;
      versandInfo.Gewicht = Gewicht;
      versandInfo.Versanddatum = Versendet;
      versandInfo.Hinweis = Hinweis;

      return versandInfo;
    }

    /// <summary>
    /// Resolves the carrier in order: the tLogistik row, then the free-text Logistiker column, then
    /// the shipping method, then a default. The whole body sits in one try, so an exception is
    /// logged and the partly filled result is still returned.
    /// </summary>
    public VersandInfo ToVersandInfo(DatabaseConnector wawi, string plz, long bestellId, UShop shop)
    {
      VersandInfo versandInfo = ToVersandInfo();

      try
      {
        TLogistik logistik = null;
        // A Logistik of 0 or less skips the lookup, and a failed lookup is swallowed, so the code
        // falls through to the Logistiker text column.
        if (Logistik > 0)
        {
          try
          {
            logistik = wawi.Select<TLogistik>().Where(TLogistik.Columns.ID, Logistik).ExecuteFirst();
          }
          catch
          {
            // ignored
          }
        }
        if (logistik != null)
        {
          versandInfo.Versanddienstleister = logistik.Name;

          // When the carrier row has no URL, the shop's carrier of the same name supplies one; it
          // is set only on this in-memory row object.
          if (!logistik.URL.HasContent())
          {
            ILogistiker logistiker = LogistikerUtils.GetLogistiker(shop, logistik.Name);

            if (logistiker != null)
            {
              logistik.URL = logistiker.TrackingUrl;
            }
          }

          versandInfo.TrackingUrl = CreateUrl(logistik.URL, IdentCode, plz, Erstellt);
        }
        else if (Logistiker.HasContent())
        {
          // Reached only when no tLogistik row was found, and uses the text column as the lookup
          // name.
          ILogistiker tmpLogistiker = LogistikerUtils.GetLogistiker(shop, Logistiker);

          if (tmpLogistiker != null)
          {
            versandInfo.Versanddienstleister = tmpLogistiker.Name;
            versandInfo.TrackingUrl = CreateUrl(tmpLogistiker.TrackingUrl, IdentCode, plz, Erstellt);
          }
        }

        // A shipment without a shipping method takes the one stored on its order; the value is
        // written to this object's VersandArt and used by the lookup below.
        if (VersandArt == 0)
        {
          try
          {
            if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
            {
              TBestellung bestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, bestellId).ExecuteFirst();

              if (bestellung != null)
              {
                VersandArt = Convert.ToInt32(bestellung.VersandArt_kVersandArt);
              }
            }
            else
            {
              TBestellung bestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, bestellId).ExecuteFirst();

              if (bestellung != null)
              {
                VersandArt = Convert.ToInt32(bestellung.VersandArt_kVersandArt);
              }
            }
          }
          catch (Exception e)
          {
            Log.Warning(e);
          }
        }

        TVersandart versandart = wawi.Select<TVersandart>().Where(TVersandart.Columns.ID, VersandArt).ExecuteFirst();

        // Stays "unknown" for the warning below when the shipping method row is missing, in which
        // case Express and the two requirement flags are left unset.
        string name = "unknown";
        if (versandart != null)
        {
          name = versandart.Name;
          versandInfo.Express = versandart.Express;
          versandInfo.VerwiegePflicht = versandart.VerwiegePflicht;
          // The tracking-ID requirement counts as set for any value above 0.
          versandInfo.TrackingIDPflicht = Convert.ToInt32(versandart.TrackingIDEingabePflicht) > 0;

          // Runs only if the carrier is still unresolved; on Wawi versions at or above
          // JtlConnector.MinVersion, the carrier fields of the shipping method are tried before
          // its name.
          if (!versandInfo.Versanddienstleister.HasContent())
          {
            if (TVersion.GetVersion(wawi, shop) >= JtlConnector.MinVersion)
            {
              TVersandart tmp = wawi.Select<TVersandart>().Where(TVersandart.Columns.ID, VersandArt).ExecuteFirst();

              if (tmp != null)
              {
                if (!versandInfo.Versanddienstleister.HasContent())
                {
                  // Tries, while the name is still empty, the Amazon carrier code, the eBay
                  // carrier code, the method's Versanddienstleister value and the tracking URL
                  // template as lookup keys; the first hit sets both name and URL.
                  ILogistiker amazonLogistiker = LogistikerUtils.GetLogistiker(shop, tmp.AmazonCarrierCode);

                  if (amazonLogistiker != null)
                  {
                    versandInfo.Versanddienstleister = amazonLogistiker.Name;
                    versandInfo.TrackingUrl = CreateUrl(amazonLogistiker.TrackingUrl, IdentCode, plz, Erstellt);
                  }

                  if (!versandInfo.Versanddienstleister.HasContent())
                  {
                    ILogistiker ebayLogistiker = LogistikerUtils.GetLogistiker(shop, tmp.EbayCarrierCode);

                    if (ebayLogistiker != null)
                    {
                      versandInfo.Versanddienstleister = ebayLogistiker.Name;
                      versandInfo.TrackingUrl = CreateUrl(ebayLogistiker.TrackingUrl, IdentCode, plz, Erstellt);
                    }

                    if (!versandInfo.Versanddienstleister.HasContent())
                    {
                      if (tmp.Versanddienstleister != null)
                      {
                        ILogistiker logistiker = TVersandart.GetLogistiker(tmp.Versanddienstleister);
                        if (logistiker != null)
                        {
                          versandInfo.Versanddienstleister = logistiker.Name;
                          versandInfo.TrackingUrl = CreateUrl(logistiker.TrackingUrl, IdentCode, plz, Erstellt);
                        }
                      }
                    }

                    if (!versandInfo.Versanddienstleister.HasContent())
                    {
                      ILogistiker templateLogistiker = LogistikerUtils.GetLogistiker(shop, tmp.TrackingUrlTemplate);
                      if (templateLogistiker != null)
                      {
                        versandInfo.Versanddienstleister = templateLogistiker.Name;
                        versandInfo.TrackingUrl = CreateUrl(templateLogistiker.TrackingUrl, IdentCode, plz, Erstellt);
                      }
                    }
                  }
                }
              }
            }

            if (!versandInfo.Versanddienstleister.HasContent())
            {
              // The shipping method's own name is the next lookup key, on every Wawi version.
              ILogistiker tmpLogistiker = LogistikerUtils.GetLogistiker(shop, versandart.Name);
              if (tmpLogistiker != null)
              {
                versandInfo.Versanddienstleister = tmpLogistiker.Name;
                versandInfo.TrackingUrl = CreateUrl(tmpLogistiker.TrackingUrl, IdentCode, plz, Erstellt);
              }
            }

            if (!versandInfo.Versanddienstleister.HasContent())
            {
              // A throwaway VersandInfo lets TryMapVersandDienstleister map the method name, and
              // its enum result is stored as text.
              var versandartInfo = new VersandInfo() { Versanddienstleister = versandart.Name };
              VersandDienstleister versandDienstleister = versandartInfo.TryMapVersandDienstleister();
              versandInfo.Versanddienstleister = versandDienstleister.ToString();
            }
          }
        }

        // Last fallback: logs the method name and id and stores a fixed default carrier value, so
        // callers never get an empty carrier from this path.
        if (!versandInfo.Versanddienstleister.HasContent())
        {
          Log.Warning($"Couldnt map logistiker for versandart {name} ({VersandArt}) - please rename versandart with logistikername");
          versandInfo.Versanddienstleister = VersandDienstleister.Unbekanntes_Etikett_erstellt_von_DHL.ToString();
        }
      }
      catch (Exception e) { Log.Warning(e); }

      return versandInfo;
    }

    /// <summary>
    /// Fills the placeholders #IdentCode#, #PLZ#, #Tag#, #Monat# and #Jahr#. An empty URL gives an
    /// empty string, and an empty code returns the URL with all placeholders untouched. Only space,
    /// &amp;, = and ? are escaped, so "AB 1&amp;2" becomes "AB%201%262". The listed exceptions are
    /// swallowed and the URL as replaced so far is returned.
    /// </summary>
    private static string CreateUrl(string url, string identcode, string plz, DateTime? erstellt)
    {
      try
      {
        if (!url.HasContent())
          return string.Empty;

        if (!identcode.HasContent())
          return url;

        identcode = identcode.Replace(" ", "%20");
        identcode = identcode.Replace("&", "%26");
        identcode = identcode.Replace("=", "%3D");
        identcode = identcode.Replace("?", "%3F");

        url = url.Replace("#IdentCode#", identcode);
        // A null postcode replaces #PLZ# with an empty string.
        url = url.Replace("#PLZ#", plz ?? string.Empty);

        if (erstellt != null)
        {
          // Day and month are written with two digits and the year with four; without a creation
          // date the three date placeholders stay in the URL.
          url = url.Replace("#Tag#", string.Format("{0:dd}", erstellt.Value));
          url = url.Replace("#Monat#", string.Format("{0:MM}", erstellt));
          url = url.Replace("#Jahr#", string.Format("{0:yyyy}", erstellt));
        }
      }
      catch (ArgumentNullException)
      {

      }
      catch (ArgumentException)
      {

      }
      catch (NullReferenceException)
      {

      }

      return url;
    }

    /// <summary>
    /// Values equal the registered column indices; LieferscheinId is an alias with the same value 1
    /// as Lieferschein.
    /// </summary>
    public enum Columns
    {
      ID = 0,
      Lieferschein = 1,
      Benutzer = 2,
      Logistik = 3,
      IdentCode = 4,
      Erstellt = 5,
      Hinweis = 6,
      Gewicht = 7,
      VersandArt = 8,
      Logistiker = 9,
      FulfillmentCenter = 10,
      Ankunftszeit = 11,
      VerpackZeitSek = 12,
      Versendet = 13,
      Status = 14,
      ShipmentId = 15,
      Reference = 16,
      LieferscheinId = Lieferschein
    }
  }
}
