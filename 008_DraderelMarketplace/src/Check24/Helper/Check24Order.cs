/*
 * Turns one OpenTrans 2.1 order into a Bestellung. Convert reads header remarks for payment date,
 * carrier, shipping fee and extra costs, and copies card or bank data for the payment type chosen
 * by MapZahlungsart. It then builds the customer and delivery address from the order parties, maps
 * each item with its tax rate from MapSteuer, and finally settles the order total. Any exception
 * inside Convert is passed to Log.Warning and turns into a null result. Orders without a usable
 * invoice or delivery party also give null, so callers must skip null.
 */
using System;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Marketplace.Check24.Helper
{
  public static class Check24Order
  {
    public static Bestellung Convert(UShop shop, ShopSettings shopSettings, Exchange.OpenTrans.v2._1.Order openTransOrder)
    {
      try
      {
        // Bezahlt is taken from the shop settings, not from the order. The payment_type remark is
        // read only when present; otherwise the payment type comes from the Payment element.
        var bestellung = new Bestellung { ShopId = openTransOrder.Id, Shop = shop.Convert(), Bestelldatum = openTransOrder.OrderDate ?? DateTime.Now, Bezahlt = shopSettings.ZahlungUebernehmen, Zahlungsart = MapZahlungsart(openTransOrder.Payment, openTransOrder.Remarks != null && openTransOrder.Remarks.ContainsKey("payment_type") ? openTransOrder.Remarks["payment_type"] : null), BestellStatus = Common.Enums.Status.Bestellt };

        // ZahlungsDatum is only assigned when ParseExact succeeds on the exact pattern, so any
        // other layout leaves it unset.
        if (openTransOrder.Remarks != null
            && openTransOrder.Remarks.ContainsKey("payment_date"))
        {
          //format: 2017-01-31 15:49:13
          ExceptionUtils.DoCatched(() => bestellung.ZahlungsDatum = DateTime.ParseExact(openTransOrder.Remarks["payment_date"], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InstalledUICulture));
        }

        if (openTransOrder.Remarks != null
            && openTransOrder.Remarks.ContainsKey("delivery_method"))
        {
          bestellung.VersandDienstleister = openTransOrder.Remarks["delivery_method"];
        }

        // The fee is read with en-US rules, so "4.90" gives 4.90. A null value counts as "0.0",
        // and text that TryParse rejects leaves 0, so Versandkosten is then 0 rather than unset.
        if (openTransOrder.Remarks != null
            && openTransOrder.Remarks.ContainsKey("shipping_fee"))
        {
          var versandkosten = 0m;
          ExceptionUtils.DoCatched(() => decimal.TryParse(openTransOrder.Remarks["shipping_fee"] ?? "0.0", System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("en-US"), out versandkosten));

          bestellung.Versandkosten = versandkosten;
        }

        // The card and account blocks exclude each other because Zahlungsart holds one value. Each
        // field is copied only when it has content, and Card.RefNumber goes to the order's
        // transaction id rather than into ZahlungDaten.
        if (bestellung.Zahlungsart == Zahlungsart.Kreditkarte)
        {
          bestellung.ZahlungDaten = new ZahlungDaten();

          if (openTransOrder.Payment?.Card?.Holder.HasContent() ?? false) { bestellung.ZahlungDaten.Inhaber = openTransOrder.Payment?.Card.Holder ?? string.Empty; }
          if (openTransOrder.Payment?.Card?.AuthCode.HasContent() ?? false) { bestellung.ZahlungDaten.CVV = openTransOrder.Payment?.Card.AuthCode ?? string.Empty; }
          if (openTransOrder.Payment?.Card?.Number.HasContent() ?? false) { bestellung.ZahlungDaten.Kartennummer = openTransOrder.Payment?.Card.Number ?? string.Empty; }
          if (openTransOrder.Payment?.Card?.RefNumber.HasContent() ?? false) { bestellung.ZahlungsTransactionId = openTransOrder.Payment?.Card.RefNumber ?? string.Empty; }
        }

        if (bestellung.Zahlungsart == Zahlungsart.Lastschrift)
        {
          bestellung.ZahlungDaten = new ZahlungDaten();

          if (openTransOrder.Payment?.Account?.Holder.HasContent() ?? false) { bestellung.ZahlungDaten.Inhaber = openTransOrder.Payment?.Account.Holder ?? string.Empty; }
          if (openTransOrder.Payment?.Account?.BankAccount.HasContent() ?? false) { bestellung.ZahlungDaten.IBAN = openTransOrder.Payment?.Account.BankAccount ?? string.Empty; }
          if (openTransOrder.Payment?.Account?.BankCode.HasContent() ?? false) { bestellung.ZahlungDaten.BIC = openTransOrder.Payment?.Account.BankCode ?? string.Empty; }
          if (openTransOrder.Payment?.Account?.BankName.HasContent() ?? false) { bestellung.ZahlungDaten.Bank = openTransOrder.Payment?.Account.BankName ?? string.Empty; }
        }

        // These early returns come after payment data has been filled in, and that half-built
        // Bestellung is discarded. An order needs at least one party with the role "invoice" or
        // "delivery".
        if (openTransOrder.Parties == null || openTransOrder.Parties.Count == 0)
        {
          return null;
        }

        //de:rechnung
        var rechnungsAnschrift = openTransOrder.Parties.FirstOrDefault(party => party.Roles.Contains("invoice"));
        //de:lieferung
        var lieferAnschrift = openTransOrder.Parties.FirstOrDefault(party => party.Roles.Contains("delivery"));

        if (rechnungsAnschrift == null && lieferAnschrift == null)
        {
          return null;
        }

        // When only one role is present, the same party serves both, so the customer address and
        // the delivery address are then identical.
        if (rechnungsAnschrift == null)
        {
          rechnungsAnschrift = lieferAnschrift;
        }

        if (lieferAnschrift == null)
        {
          lieferAnschrift = rechnungsAnschrift;
        }

        // Customer data comes from the invoice party. A missing first name gives an empty string
        // here, while the delivery address below falls back to Name2; a missing last name uses
        // Name3 in both. The VAT id falls back to TaxNumber, and the country is looked up by ISO
        // code first and by country name second.
        bestellung.Kunde =
          new Kunde
          {
            MarktplatzKundennummer = rechnungsAnschrift.Id,
            Firma = rechnungsAnschrift.Name,
            Vorname = rechnungsAnschrift.ContactDetails?.FirstName.HasContent() ?? false ? rechnungsAnschrift.ContactDetails?.FirstName : string.Empty,
            Nachname = rechnungsAnschrift.ContactDetails?.Name.HasContent() ?? false ? rechnungsAnschrift.ContactDetails?.Name : rechnungsAnschrift.Name3,
            Email = rechnungsAnschrift.ContactDetails?.EmailAddresses.FirstOrDefault(mail => mail.HasContent()),
            Zhd = rechnungsAnschrift.ContactDetails?.ContactName,
            UStId = rechnungsAnschrift.VATId.HasContent() ? rechnungsAnschrift.VATId : rechnungsAnschrift.TaxNumber,
            Telefon = rechnungsAnschrift.Phone,
            Titel = rechnungsAnschrift.ContactDetails?.AcademicTitle,
            Adresse = new Adresse
            {
              Straße = rechnungsAnschrift.Street,
              PLZ = rechnungsAnschrift.Zip,
              Ort = rechnungsAnschrift.City,
              Land = Land.GetLandFromIso(rechnungsAnschrift.CountryCode.ToString()) ?? Land.GetLand(rechnungsAnschrift.Country),
              Anmerkung = rechnungsAnschrift.Remarks
            }
          };

        bestellung.Lieferanschrift =
          new Anschrift
          {
            Firma = lieferAnschrift.Name,
            Vorname = lieferAnschrift.ContactDetails?.FirstName.HasContent() ?? false ? lieferAnschrift.ContactDetails?.FirstName : lieferAnschrift.Name2,
            Nachname = lieferAnschrift.ContactDetails?.Name.HasContent() ?? false ? lieferAnschrift.ContactDetails?.Name : lieferAnschrift.Name3,
            Email = lieferAnschrift.ContactDetails?.EmailAddresses.FirstOrDefault(mail => mail.HasContent()),
            Zhd = lieferAnschrift.ContactDetails?.ContactName,
            UStId = lieferAnschrift.VATId.HasContent() ? lieferAnschrift.VATId : lieferAnschrift.TaxNumber,
            Telefon = lieferAnschrift.Phone,
            Titel = lieferAnschrift.ContactDetails?.AcademicTitle,
            Adresse = new Adresse
            {
              Straße = lieferAnschrift.Street,
              PLZ = lieferAnschrift.Zip,
              Ort = lieferAnschrift.City,
              Land = Land.GetLandFromIso(lieferAnschrift.CountryCode.ToString()) ?? Land.GetLand(lieferAnschrift.Country),
              Anmerkung = lieferAnschrift.Remarks
            }
          };

        // ShopId and ArtikelNummer get the same value: SupplierPId when it has content, otherwise
        // SupplierIdRef.
        foreach (var orderItem in openTransOrder.OrderItems)
        {
          // A missing quantity counts as 1, and quantities are cut to whole numbers. Without
          // PriceLineAmount, the line total is the unit price times that whole quantity. For
          // example, price 9.99 and quantity 2.5 give Menge 2 and GesamtPreis 19.98.
          var artikel = new Artikel
          {
            ShopId = orderItem.ProductId.SupplierPId.HasContent() ? orderItem.ProductId.SupplierPId : orderItem.ProductId.SupplierIdRef, //supplier_aid = Interne Artikelnummer beim Händler/Anbieter ODER SupplierIdRef = Artikelnummer
            ArtikelNummer = orderItem.ProductId.SupplierPId.HasContent() ? orderItem.ProductId.SupplierPId : orderItem.ProductId.SupplierIdRef,
            Name = orderItem.Remarks != null && orderItem.Remarks.ContainsKey("product_name") ? orderItem.Remarks["product_name"] : null,
            Menge = (long)(orderItem.Quantity ?? 1),
            Preis = orderItem.PriceAmount ?? 0m,
            GesamtPreis = orderItem.PriceLineAmount ?? (orderItem.PriceAmount ?? 0m) * (long)(orderItem.Quantity ?? 1),
          };

          // Items without tax details are charged 19 percent. With details, MapSteuer may still
          // return Steuer.Undefined.
          if (orderItem.TaxDetailsFix != null)
          {
            artikel.MwSt = MapSteuer(orderItem.TaxDetailsFix);
          }
          else
          {
            artikel.MwSt = Steuer.MwSt19;
          }

          bestellung.Artikel.Add(artikel);
        }

        // Additional costs above zero become an extra line named "Gebühren" with quantity 1 and no
        // tax rate set. The summed fallback total below includes that line.
        if (openTransOrder.Remarks != null
            && openTransOrder.Remarks.ContainsKey("additional_costs"))
        {
          var zusatzkosten = 0m;
          ExceptionUtils.DoCatched(() => decimal.TryParse(openTransOrder.Remarks["additional_costs"] ?? "0.0", System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("en-US"), out zusatzkosten));

          if (zusatzkosten > 0)
          {
            bestellung.Artikel.Add(new Artikel()
            {
              ArtikelType = 0,
              Name = "Gebühren",
              Preis = zusatzkosten,
              GesamtPreis = zusatzkosten,
              Menge = 1
            });
          }
        }

        // A TotalAmount that parses to more than zero is used as the total. Zero, a negative value
        // or unparsable text leaves Gesamtkosten unchanged for the fallback.
        if (openTransOrder.TotalAmount.HasContent())
        {
          decimal.TryParse(openTransOrder.TotalAmount, System.Globalization.NumberStyles.Any, new System.Globalization.CultureInfo("en-US"), out decimal val);

          if (val > 0)
          {
            bestellung.Gesamtkosten = val;
          }
        }

        // The fallback total is shipping plus every line total, including the fee line. For
        // example, shipping 4.90, items 19.98 and fees 1.50 give 26.38. A sum of zero or less
        // leaves Gesamtkosten unchanged.
        if (bestellung.Gesamtkosten <= 0)
        {
          var calcGesamtpreis = 0m;

          // aufsummieren für den gesamtpreis
          calcGesamtpreis += bestellung.Versandkosten;

          foreach (var artikel in bestellung.Artikel)
          {
            calcGesamtpreis += artikel.GesamtPreis;
          }

          if (calcGesamtpreis > 0)
          {
            bestellung.Gesamtkosten = calcGesamtpreis;
          }
        }

        return bestellung;

      }
      catch (Exception ex)
      {
        Log.Warning(ex, shop);
      }

      return null;
    }

    /// <summary>
    /// The "payment_type" remark is matched case-insensitively first, and an unknown value falls
    /// through to the Payment element. Its sub-elements are checked in the order Account, Card,
    /// Cash, Check, Debit, and the first one present decides. No Payment element and no match at
    /// all both give Zahlungsart.Check24.
    /// </summary>
    private static Zahlungsart MapZahlungsart(Exchange.OpenTrans.v2._1.Payment payment, string paymentType)
    {
      if (paymentType != null && paymentType.HasContent())
      {
        switch (paymentType.ToLower())
        {
          case "check24":
            return Zahlungsart.Check24;
          case "account":
            return Zahlungsart.Lastschrift;
          case "card":
            return Zahlungsart.Kreditkarte;
          case "cash":
            return Zahlungsart.BarBeiAbholung;
          case "check":
            return Zahlungsart.Nachnahme;
          case "debit":
            return Zahlungsart.Überweisung;
        }
      }

      if (payment == null)
      {
        return Zahlungsart.Check24;
      }

      if (payment.Account != null)
      {
        return Zahlungsart.Lastschrift;
      }

      if (payment.Card != null)
      {
        return Zahlungsart.Kreditkarte;
      }

      // Cash with a payment term of "testsieger", "testsieger.de" or "check24", in any case,
      // counts as Check24 payment. Any other cash payment maps to BarBeiAbholung.
      if (payment.Cash != null)
      {
        if (payment.Cash.PaymentTerm != null && payment.Cash.PaymentTerm.HasContent())
        {
          switch (payment.Cash.PaymentTerm.ToLower())
          {
            case "testsieger":
              return Zahlungsart.Check24;
            case "testsieger.de":
              return Zahlungsart.Check24;
            case "check24":
              return Zahlungsart.Check24;
          }
        }

        return Zahlungsart.BarBeiAbholung;
      }

      if (payment.Check != null)
      {
        return Zahlungsart.Nachnahme;
      }

      if (payment.Debit != null)
      {
        return Zahlungsart.Überweisung;
      }

      return Zahlungsart.Check24;
    }

    /// <summary>
    /// Tax may arrive as a fraction or as a percentage. 0.19 lies strictly between 0 and 1 and is
    /// scaled to 19, while 7 lies strictly between 1 and 100 and is used as is. Exactly 1 or 100,
    /// null, zero, negatives and rates GetSteuer cannot match all fall back to TaxCategory, and an
    /// unmapped category gives Steuer.Undefined.
    /// </summary>
    private static Steuer MapSteuer(Exchange.OpenTrans.v2._1.TaxDetailsFix taxDetailsFix)
    {
      const int fractionLimit = 1;
      const int percentLimit = 100;

      if (taxDetailsFix.Tax > 0 && taxDetailsFix.Tax < fractionLimit)
      {
        var tax = Steuer.GetSteuer((taxDetailsFix.Tax ?? -1m) * 100);

        if (tax != Steuer.Undefined)
        {
          return tax;
        }
      }

      if (taxDetailsFix.Tax > fractionLimit && taxDetailsFix.Tax < percentLimit)
      {
        var tax = Steuer.GetSteuer(taxDetailsFix.Tax ?? -1m);

        if (tax != Steuer.Undefined)
        {
          return tax;
        }
      }

      switch (taxDetailsFix.TaxCategory)
      {
        case Exchange.OpenTrans.v2._1.TaxCategory.Exemption:
        case Exchange.OpenTrans.v2._1.TaxCategory.Zero_Rate:
          return Steuer.NoMwSt;
        case Exchange.OpenTrans.v2._1.TaxCategory.Reduced_Rate:
          return Steuer.MwSt7;
        case Exchange.OpenTrans.v2._1.TaxCategory.Standard_Rate:
          return Steuer.MwSt19;
      }

      return Steuer.Undefined;
    }
  }
}
