/*
 * Lists twenty-four status values across order, payment, shipping and processing steps.
 * Eingegangen is 0 and so the default; Unknown sits at 20, not first.
 */
namespace Draderel.Common.Enums
{
    public enum Status
    {
        Eingegangen,
        EingegangenUndFreigegeben,
        InBearbeitung,
        Versandt,
        Ausbezahlt,
        Storniert,
        Gesperrt,
        Offen,
        Bestaetigt,
        Bezahlt,
        Abgeschlossen,
        Abgeholt,
        NichtBezahlt,
        Bestellung,
        Fehlerhaft,
        Inventur,
        Problem,
        NichtBestaetigt,
        Bestellt,
        Versandfertig,
        Unknown,
        Checking,
        Commit,
        Email,
    }
}
