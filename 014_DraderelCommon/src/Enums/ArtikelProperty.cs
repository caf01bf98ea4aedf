/*
 * Names fourteen article properties, from active and write-protect state to price, stock, status
 * and message.
 */
namespace Draderel.Common.Enums
{
    public enum ArtikelProperty
    {
        Aktiv,
        Schreibschutz,
        ArtikelNummer,
        Name,
        Preis,
        Lagerbestand,
        Hersteller,
        PortalName,
        PortalId,
        Hinweis,
        Status,
        Message,
        HatDropshippingLieferant,
        EkNetto,
    }
}
