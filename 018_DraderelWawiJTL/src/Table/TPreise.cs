/*
 * Maps the price table, keyed by customer group, article and shop, and resolves which net price
 * applies to an article in a shop. Get first looks up the customer group. It prefers a stored
 * shop-0 row with a non-zero net price. Failing that, it builds an in-memory row whose net price
 * is the article's own net price reduced by the larger of the group discount and the category
 * discount. SetPreis and GetStaffelpreise both call Get and convert its net prices to gross with
 * the article's tax rate.
 */
namespace Draderel.Wawi.JTL.Table
{
  using System.Collections.Generic;
  using Common;
  using Common.Database;
  using Common.Database.Unicorn;
  using Utils;

  public sealed class TPreise : WawiTable
  {
    public enum Columns
    {
      KundenGruppe,
      Artikel,
      Shop,
      NettoPreis,
      Anzahl1,
      Anzahl2,
      Anzahl3,
      Anzahl4,
      Anzahl5,
      Preis1,
      Preis2,
      Preis3,
      Preis4,
      Preis5,
      Proz,
      Preis1Proz,
      Preis2Proz,
      Preis3Proz,
      Preis4Proz,
      Preis5Proz
    }

    public TPreise()
      : base(typeof(Columns))
    {
    }

    public override string TableName { get { return "tPreise"; } }

    /// <summary>
    /// A row is identified by group, article and shop together; no ID column is registered.
    /// </summary>
    public override bool HasId { get { return false; } }

    public int KundenGruppe { get { return GetInt32((int)Columns.KundenGruppe); } set { this[(int)Columns.KundenGruppe] = value; } }

    public int Artikel { get { return GetInt32((int)Columns.Artikel); } set { this[(int)Columns.Artikel] = value; } }

    public int Shop { get { return GetInt32((int)Columns.Shop); } set { this[(int)Columns.Shop] = value; } }

    public decimal NettoPreis { get { return GetDecimal((int)Columns.NettoPreis); } set { this[(int)Columns.NettoPreis] = value; } }

    public int Anzahl1 { get { return GetInt32((int)Columns.Anzahl1); } set { this[(int)Columns.Anzahl1] = value; } }

    public int Anzahl2 { get { return GetInt32((int)Columns.Anzahl2); } set { this[(int)Columns.Anzahl2] = value; } }

    public int Anzahl3 { get { return GetInt32((int)Columns.Anzahl3); } set { this[(int)Columns.Anzahl3] = value; } }

    public int Anzahl4 { get { return GetInt32((int)Columns.Anzahl4); } set { this[(int)Columns.Anzahl4] = value; } }

    public int Anzahl5 { get { return GetInt32((int)Columns.Anzahl5); } set { this[(int)Columns.Anzahl5] = value; } }

    public decimal Preis1 { get { return GetDecimal((int)Columns.Preis1); } set { this[(int)Columns.Preis1] = value; } }

    public decimal Preis2 { get { return GetDecimal((int)Columns.Preis2); } set { this[(int)Columns.Preis2] = value; } }

    public decimal Preis3 { get { return GetDecimal((int)Columns.Preis3); } set { this[(int)Columns.Preis3] = value; } }

    public decimal Preis4 { get { return GetDecimal((int)Columns.Preis4); } set { this[(int)Columns.Preis4] = value; } }

    public decimal Preis5 { get { return GetDecimal((int)Columns.Preis5); } set { this[(int)Columns.Preis5] = value; } }

    public double Proz { get { return GetDouble((int)Columns.Proz); } set { this[(int)Columns.Proz] = value; } }

    public double Preis1Proz { get { return GetDouble((int)Columns.Preis1Proz); } set { this[(int)Columns.Preis1Proz] = value; } }

    public double Preis2Proz { get { return GetDouble((int)Columns.Preis2Proz); } set { this[(int)Columns.Preis2Proz] = value; } }

    public double Preis3Proz { get { return GetDouble((int)Columns.Preis3Proz); } set { this[(int)Columns.Preis3Proz] = value; } }

    public double Preis4Proz { get { return GetDouble((int)Columns.Preis4Proz); } set { this[(int)Columns.Preis4Proz] = value; } }

    public double Preis5Proz { get { return GetDouble((int)Columns.Preis5Proz); } set { this[(int)Columns.Preis5Proz] = value; } }

    protected override void RegisterColumns()
    {
      RegisterColumn((int)Columns.KundenGruppe, "kKundenGruppe");
      RegisterColumn((int)Columns.Artikel, "kArtikel");
      RegisterColumn((int)Columns.Shop, "kShop");
      RegisterColumn((int)Columns.NettoPreis, "fNettoPreis");
      RegisterColumn((int)Columns.Anzahl1, "nAnzahl1");
      RegisterColumn((int)Columns.Anzahl2, "nAnzahl2");
      RegisterColumn((int)Columns.Anzahl3, "nAnzahl3");
      RegisterColumn((int)Columns.Anzahl4, "nAnzahl4");
      RegisterColumn((int)Columns.Anzahl5, "nAnzahl5");
      RegisterColumn((int)Columns.Preis1, "fPreis1");
      RegisterColumn((int)Columns.Preis2, "fPreis2");
      RegisterColumn((int)Columns.Preis3, "fPreis3");
      RegisterColumn((int)Columns.Preis4, "fPreis4");
      RegisterColumn((int)Columns.Preis5, "fPreis5");
      RegisterColumn((int)Columns.Proz, "fProz");
      RegisterColumn((int)Columns.Preis1Proz, "fPreis1Proz");
      RegisterColumn((int)Columns.Preis2Proz, "fPreis2Proz");
      RegisterColumn((int)Columns.Preis3Proz, "fPreis3Proz");
      RegisterColumn((int)Columns.Preis4Proz, "fPreis4Proz");
      RegisterColumn((int)Columns.Preis5Proz, "fPreis5Proz");
    }

    /// <summary>
    /// Leaves artikel.Preis untouched when Get returns null, which happens with no customer group,
    /// or with no usable stored price and no discount. Otherwise it overwrites Preis with the gross
    /// form of the resolved net price. Get's discount path reads artikel.Preis, so this call
    /// changes the input of any later Get on the same article.
    /// </summary>
    public static void SetPreis(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var pricing = Get(wawi, unicorn, shop, artikel);
      if (pricing != null)
      {
        artikel.Preis = JtlConnector.CalcBrutto(pricing.NettoPreis, artikel.MwSt);
      }
    }

    /// <summary>
    /// Builds a map from quantity to gross price out of the five tier pairs, and returns it empty
    /// when Get returns null. Keys come straight from Anzahl1 to Anzahl5, so equal quantities
    /// collapse into one entry and the later tier wins. For example, if Anzahl4 and Anzahl5 are
    /// both 0, key 0 ends up holding the gross Preis5.
    /// </summary>
    public static Dictionary<int, decimal> GetStaffelpreise(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var result = new Dictionary<int, decimal>();

      var pricing = Get(wawi, unicorn, shop, artikel);
      if (pricing != null)
      {
        result[pricing.Anzahl1] = JtlConnector.CalcBrutto(pricing.Preis1, artikel.MwSt);
        result[pricing.Anzahl2] = JtlConnector.CalcBrutto(pricing.Preis2, artikel.MwSt);
        result[pricing.Anzahl3] = JtlConnector.CalcBrutto(pricing.Preis3, artikel.MwSt);
        result[pricing.Anzahl4] = JtlConnector.CalcBrutto(pricing.Preis4, artikel.MwSt);
        result[pricing.Anzahl5] = JtlConnector.CalcBrutto(pricing.Preis5, artikel.MwSt);
      }
      return result;
    }

    public static TPreise Get(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      // Without a customer group for this shop and article there is neither a stored price nor a
      // discount to apply, so the method returns null.
      var kundengruppe = TKundenGruppe.Get(wawi, unicorn, shop, artikel);
      if (kundengruppe != null)
      {
        // Only shop-independent rows (Shop 0) are considered, and only the first match is used.
        var preist = wawi.Select<TPreise>().Where(Columns.Artikel, artikel.WawiId).Where(Columns.KundenGruppe, kundengruppe.Id).Where(Columns.Shop, 0).ExecuteFirst();
        // A stored row whose net price is exactly zero is treated like a missing row and falls
        // through to the discount calculation.
        if (preist != null && preist.NettoPreis != 0.0M)
        {
          return preist;
        }
        else
        {
          var rabatt = kundengruppe.Rabatt;
          var katrabatt = TKategorieRabatt.GetRabatt(wawi, artikel.Kategorien, kundengruppe);
          // The larger of the two discounts wins; they are not added, e.g. a group discount of 5
          // and a category discount of 8 gives 8.
          if (katrabatt > rabatt)
          {
            rabatt = katrabatt;
          }

          // A discount within 0.0001 of zero means the article's regular price stands, so null is
          // returned and callers keep whatever price they already have.
          if (MathUtils.IsApproximatelyEqual(rabatt, 0.0, 0.0001))
          {
            return null;
          }

          // Starts from the net value of the article's current gross price. With a net of 100 and
          // a discount of 10, the factor is (100 - 10) / 100 = 0.9, giving 90. The factor is
          // computed in floating point and only then converted to decimal.
          var netto = JtlConnector.CalcNetto(artikel.Preis, artikel.MwSt) * System.Convert.ToDecimal((100.0f - rabatt) / 100.0f);
          // The synthesized row exists only in memory. It carries the group, the article, shop 0
          // and the net price, but its tier quantity and tier price columns are not set.
          return new TPreise
          {
            KundenGruppe = System.Convert.ToInt32(kundengruppe.Id),
            Artikel = System.Convert.ToInt32(artikel.WawiId),
            Shop = 0,
            NettoPreis = netto
          };
        }
      }
      return null;
    }
  }
}
