namespace Draderel.Marketplace.Enums
{
    /// <summary>
    /// When a connector confirms an order to its marketplace (OrderBestätigungsMethode); the
    /// Calrivia members make the order task confirm it automatically or leave it to the user.
    /// </summary>
    public enum OrderBestätigung
    {
        LagerbestandVerfuegbar,
        Immer,
        KeineAuftragsbestätigung,
        CalriviaAuto,
        CalriviaManual,
    }
}
