/*
 * Maps tZustand rows to typed properties over eleven columns. Each accessor uses a fixed position,
 * RegisterColumns binds positions to column names, and the Columns enum repeats that order for
 * queries. A new column therefore needs the same position in all three places.
 */
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
  public sealed class TZustand : WawiTable
  {
    public TZustand()
      : base(typeof (TZustand.Columns))
    {
    }

    public override string TableName => "tZustand";

    public string Suffix
    {
      get
      {
        return (string) this[1];
      }
      set
      {
        this[1] = value;
      }
    }

    /// <summary>
    /// Stored in nAktiv as an int flag. Reads go through DecodeIntBool and writes through
    /// EncodeIntBool, unlike Typ or Code, which take the raw int.
    /// </summary>
    public bool Aktiv
    {
      get
      {
        return this.DecodeIntBool(2);
      }
      set
      {
        this.EncodeIntBool(2, value);
      }
    }

    public string Color
    {
      get
      {
        return (string) this[3];
      }
      set
      {
        this[3] = value;
      }
    }

    public int Typ
    {
      get
      {
        return this.GetInt32(4);
      }
      set
      {
        this[4] = value;
      }
    }

    public int Einschraenkung
    {
      get
      {
        return this.GetInt32(5);
      }
      set
      {
        this[5] = value;
      }
    }

    public int Code
    {
      get
      {
        return this.GetInt32(6);
      }
      set
      {
        this[6] = value;
      }
    }

    /// <summary>
    /// EbayCode and AmazonCode are plain ints kept beside Code in their own columns, nEbayCode and
    /// nAmazonCode.
    /// </summary>
    public int EbayCode
    {
      get
      {
        return this.GetInt32(7);
      }
      set
      {
        this[7] = value;
      }
    }

    public int AmazonCode
    {
      get
      {
        return this.GetInt32(8);
      }
      set
      {
        this[8] = value;
      }
    }

    public int Sort
    {
      get
      {
        return this.GetInt32(9);
      }
      set
      {
        this[9] = value;
      }
    }

    /// <summary>
    /// Same int-flag handling as Aktiv, on nLieferantenEntfernen.
    /// </summary>
    public bool LieferantenEntfernen
    {
      get
      {
        return this.DecodeIntBool(10);
      }
      set
      {
        this.EncodeIntBool(10, value);
      }
    }

    /// <summary>
    /// Position 0, kZustand, has no property and is reached through ID in the Columns enum.
    /// </summary>
    protected override void RegisterColumns()
    {
      this.RegisterColumn(0, "kZustand");
      this.RegisterColumn(1, "cSuffix");
      this.RegisterColumn(2, "nAktiv");
      this.RegisterColumn(3, "cColor");
      this.RegisterColumn(4, "nTyp");
      this.RegisterColumn(5, "nEinschraenkung");
      this.RegisterColumn(6, "nCode");
      this.RegisterColumn(7, "nEbayCode");
      this.RegisterColumn(8, "nAmazonCode");
      this.RegisterColumn(9, "nSort");
      this.RegisterColumn(10, "nLieferantenEntfernen");
    }

    public enum Columns
    {
      ID,
      Suffix,
      Aktiv,
      Color,
      Typ,
      Einschraenkung,
      Code,
      EbayCode,
      AmazonCode,
      Sort,
      LieferantenEntfernen,
    }
  }
}
