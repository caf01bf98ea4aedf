/*
 * Fetches Check24 orders for a shop over FTP. OnCreate loads the shop settings and the FTP access
 * data. The Bestellungen property then lists the "outbound" folder, downloads each order file and
 * turns it into a Bestellung through Check24Order.Convert. Both credential checks only try the
 * same folder listing. OnCreate must run before Bestellungen, because the listing reads
 * check24Access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Marketplace.Check24.Helper;
using Draderel.Utils;

namespace Draderel.Marketplace.Idealo
{
  public class Check24Connector : BatchMarketplaceConnector
  {
    private const string FTP_ORDER_DIR = "outbound";
    private const bool FTP_PASSIVE_MODE = true;
    private Check24Access check24Access;

    /// <summary>
    /// The list of supported payment types is replaced by exactly the six values that
    /// Check24Order's payment mapping can return.
    /// </summary>
    public Check24Connector(UShop shop) : base(shop, "Check24", Common.Enums.Features.LieferzeitVersion2)
    {
      this.SupportedZahlungsarten.Clear();
      this.SupportedZahlungsarten.Add(Zahlungsart.Check24);
      this.SupportedZahlungsarten.Add(Zahlungsart.Lastschrift);
      this.SupportedZahlungsarten.Add(Zahlungsart.Kreditkarte);
      this.SupportedZahlungsarten.Add(Zahlungsart.BarBeiAbholung);
      this.SupportedZahlungsarten.Add(Zahlungsart.Nachnahme);
      this.SupportedZahlungsarten.Add(Zahlungsart.Überweisung);
    }

    public override void OnCreate()
    {
      base.OnCreate();
      re = SettingsConnector.LoadSettings(unicorn, Shop);
      check24Access = re.Access.To<Check24Access>();
    }

    /// <summary>
    /// Each failure is logged and contained at its own level. A failed listing yields an empty
    /// list, and a file that fails to download, load or convert is skipped while the remaining
    /// files are still read.
    /// </summary>
    public override List<Bestellung> Bestellungen
    {
      get
      {
        var bestellungen = new List<Bestellung>();

        try
        {
          List<string> files = null;

          try
          {
            files = Ftp.List(check24Access.Host, check24Access.User, check24Access.Password, check24Access.Port,
              FTP_PASSIVE_MODE, FTP_ORDER_DIR);
          }
          catch (Exception ex)
          {
            Log.Warning(ex, Shop);
          }

          if (files != null)
          {
            // The name match is case-insensitive and by substring, so a name like
            // "12345_ORDER.xml" is picked up as well.
            foreach (var fileOrder in files.Where(fileName => fileName.ToLower().Contains("order.xml")))
            {
              try
              {
                Exchange.OpenTrans.v2._1.Order order = null;

                using (var fileContent = Ftp.Download(check24Access.Host, check24Access.User, check24Access.Password, check24Access.Port, FTP_PASSIVE_MODE, fileOrder, FTP_ORDER_DIR))
                {
                  if (fileContent != null)
                  {
                    order = Exchange.OpenTrans.v2._1.Order.Load(fileContent);
                  }
                }

                // A null from Convert, such as for an order without an invoice or delivery party,
                // is skipped here without a log entry.
                if (order != null)
                {
                  try
                  {
                    var bestellung = Check24Order.Convert(Shop, re, order);

                    if (bestellung != null)
                    {
                      bestellungen.Add(bestellung);
                    }
                  }
                  catch (Exception ex)
                  {
                    Log.Warning(ex, Shop);
                  }
                }
              }
              catch (Exception ex)
              {
                Log.Warning(ex, Shop);
              }
            }
          }
        }
        catch (Exception ex)
        {
          Log.Warning(ex, Shop);
        }

        return bestellungen;
      }
    }

    /// <summary>
    /// Shipping, payment and cancellation updates are not sent anywhere and are always reported as
    /// successful. onSuccess is optional in the two overloads below and is only called there when it
    /// is given.
    /// </summary>
    public override void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess,
      Action<List<ItemError>> onError)
    {
      onSuccess(null);
    }

    public override void SetBezahlt(BestellungsInfo info, Action<string> onSuccess = null, Action<List<ItemError>> onError = null)
    {
      onSuccess?.Invoke(null);
    }

    public override void SetStorno(Storno info, Action<string> onSuccess = null, Action<List<ItemError>> onError = null)
    {
      onSuccess?.Invoke(null);
    }

    /// <summary>
    /// On success this overwrites the check24Access field, so a later Bestellungen call uses the
    /// credentials just checked. Success means only that the listing did not throw.
    /// </summary>
    public override bool ValidateCredentials(ShopSettings _shopSettings)
    {
      if (_shopSettings == null)
      {
        return false;
      }

      try
      {
        check24Access = _shopSettings.Access.To<Check24Access>();

        if (check24Access == null)
        {
          return false;
        }

        Ftp.List(check24Access.Host, check24Access.User, check24Access.Password, check24Access.Port, FTP_PASSIVE_MODE, FTP_ORDER_DIR);

        return true;
      }
      catch (Exception ex)
      {
        Log.Warning(ex, Shop);
      }
      return false;
    }

    public override bool ValidateCredentials(dynamic param1, dynamic param2 = null, dynamic param3 = null, dynamic param4 = null)
    {
      try
      {
        // The arguments go to Ftp.List in the order param1, param3, param4, then param2 as the
        // port, with 44021 used when param2 is null.
        Ftp.List(param1, param3, param4, (int)(param2 ?? 44021), FTP_PASSIVE_MODE, FTP_ORDER_DIR);

        return true;
      }
      catch (Exception ex)
      {
        Log.Warning(ex, Shop);
      }
      return false;
    }

    /// <summary>
    /// Each of these three methods returns a new empty list.
    /// </summary>
    public override List<Common.Enums.ArtikelBaseFields> AssertBase()
    {
      return new List<Common.Enums.ArtikelBaseFields>();
    }

    public override List<Common.Enums.ArtikelFields> AssertArtikel()
    {
      return new List<Common.Enums.ArtikelFields>();
    }

    public override List<Common.Enums.KategorieFields> AssertKategorien()
    {
      return new List<Common.Enums.KategorieFields>();
    }
  }
}
