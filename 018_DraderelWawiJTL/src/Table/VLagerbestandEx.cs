/*
 * Reads per-article stock figures from the vLagerbestandEx view. The two static helpers look up
 * the first row for an article's Wawi id and return either its available quantity or its own stock
 * minus reservations. Both return zero when the article has no row.
 */
namespace Draderel.Wawi.JTL.Table
{
  using Common;
  using Common.Database;

  public class VLagerbestandEx : WawiTable
  {
    public enum Columns
    {
      Artikel,
      Lagerbestand,
      Verfuegbar,
      Reserviert,
      VerfuegbarGesperrt,
      Zulauf,
      AufEinkaufsliste,
      Lieferdatum,
      EigenerBestand
    }

    public VLagerbestandEx()
      : base(typeof(Columns))
    {
    }

    public override string TableName { get { return "vLagerbestandEx"; } }

    /// <summary>
    /// These properties have no access modifier and are therefore private, so outside code reaches
    /// the figures only through the static helpers below.
    /// </summary>
    decimal Verfuegbar { get { return GetDecimal((int)Columns.Verfuegbar); } set { this[(int)Columns.Verfuegbar] = value; } }

    decimal Reserviert { get { return GetDecimal((int)Columns.Reserviert); } set { this[(int)Columns.Reserviert] = value; } }

    decimal EigenerBestand { get { return GetDecimal((int)Columns.EigenerBestand); } set { this[(int)Columns.EigenerBestand] = value; } }

    protected override void RegisterColumns()
    {
      RegisterColumn((int)Columns.Artikel, "kArtikel");
      RegisterColumn((int)Columns.Lagerbestand, "fLagerbestand");
      RegisterColumn((int)Columns.Verfuegbar, "fVerfuegbar");
      RegisterColumn((int)Columns.Reserviert, "fReserviert");
      RegisterColumn((int)Columns.VerfuegbarGesperrt, "fVerfuegbarGesperrt");
      RegisterColumn((int)Columns.Zulauf, "fZulauf");
      RegisterColumn((int)Columns.AufEinkaufsliste, "fAufEinkaufsliste");
      RegisterColumn((int)Columns.Lieferdatum, "dLieferdatum");
      RegisterColumn((int)Columns.EigenerBestand, "fEigenerBestand");
    }

    /// <summary>
    /// Returns the fVerfuegbar value of the first row for the article, or 0 when there is none.
    /// </summary>
    public static decimal GetLagerbestand(DatabaseConnector wawi, Artikel artikel)
    {
      var bestand = wawi.Select<VLagerbestandEx>().Where(Columns.Artikel, artikel.WawiId).ExecuteFirst();
      if (bestand == null)
      {
        return 0M;
      }

      return bestand.Verfuegbar;
    }

    public static decimal GetLokalerBestand(DatabaseConnector wawi, Artikel artikel)
    {
      var bestand = wawi.Select<VLagerbestandEx>().Where(Columns.Artikel, artikel.WawiId).ExecuteFirst();
      if (bestand != null)
      {
        // Example: an own stock of 10 with 3 reserved gives 7. When more is reserved than held,
        // the result goes negative, e.g. 2 and 5 gives -3.
        return (bestand.EigenerBestand) - (bestand.Reserviert);
      }
      return 0M;
    }
  }
}
