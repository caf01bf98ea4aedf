/*
 * Names eighteen order properties, from status and numbers through payment, costs and dates to
 * customer, address, items, remarks and vouchers.
 */
namespace Draderel.Common.Enums
{
    public enum BestellungProperty
    {
        Status,
        Bestellungsnummer,
        Rechnungsnummer,
        Waehrung,
        Zahlungsart,
        ZahlungsartIstLastschrift,
        ZahlungsartIstKreditkarte,
        ZahlungDaten,
        Versandkosten,
        Gesammtkosten,
        Bestelldatum,
        Lieferdatum,
        Kunde,
        Lieferanschrift,
        Artikel,
        Kundenbemerkung,
        Händlerbemerkung,
        Gutscheine,
    }
}
