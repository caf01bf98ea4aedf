/*
 * Lists twenty article markers for EAN and report upload, activation waits, existence, creation
 * and export errors, and matching. Not a Flags enum: values run 0 to 19, so members cannot be
 * OR-combined.
 */
using Draderel.Common.Database.Unicorn;

namespace Draderel.Common.Enums
{
    public enum ArtikelFlag
    {
        UploadEan,
        EanUploaded,
        UploadReport,
        ReportUploaded,
        WaitingForOfferActivation,
        WaitingForProductActivation,
        ProductExists,
        OfferExists,
        OfferCreationError,
        ProductCreationError,
        HasErrors,
        Vako,
        EanNotFound1,
        EanNotFound2,
        Temporarily,
        Export,
        ExportError,
        PurgeShop,
        MatchingProductAndVako,
        MatchingVakos,
    }
}
