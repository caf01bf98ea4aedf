using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Draderel.Common.Interface
{
    /// <summary>
    /// Carriers. Dhl is 0 and therefore the default. Other is last.
    /// </summary>
    public enum VersandDienstleister
    {
        Dhl,
        Ups,
        Dpd,
        Gls,
        Hermes,
        Dp,
        Dhlexpress,
        Fedex,
        Hlg,
        Tnt,
        Tof,
        Iloxx,
        Liefery,
        Öp,
        Sp,
        Go,
        NoxxsLogistics,
        Midway,
        Tomba,
        DerCourier,
        ComputerUniverse,
        Dtl,
        Dachser,
        Emons,
        Gel,
        Hellmann,
        KuehneNagel,
        Rhenus,
        Schenker,
        SpeditionGuettler,
        Hauler,
        Bursped,
        Cargoline,
        Ids,
        PostItaliane,
        TransFm,
        Zufall,
        Other
    }
}
