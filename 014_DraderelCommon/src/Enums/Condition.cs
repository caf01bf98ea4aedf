/*
 * Lists thirty-two item conditions with mixed German and English names, numbered by position. The
 * default value is neu (0); Unknown is 25, so an unset Condition reads as neu, not Unknown.
 */
namespace Draderel.Common.Enums
{
    public enum Condition
    {
        neu,
        wieNeu,
        sehrGut,
        gut,
        akzeptabel,
        antik,
        defekt,
        überholt,
        bWare,
        verpackungschaden,
        demoWare,
        gemäßBeschreibung,
        dummy,
        OVP,
        guterZustand,
        Gebrauchsspuren,
        NeuAbgepackt,
        GutSchlechteVerpackung,
        GutAbgepackt,
        SehrGutAbgepackt,
        AlsNeuAbgepackt,
        AkzeptabelAbgepackt,
        PreOwned_based_on_EN15194,
        SelectedNew,
        Selected,
        Unknown,
        UsedNew,
        UsedIntact,
        Used,
        Refreshed,
        UsedVeryGood,
        UsedAcceptable,
    }
}
