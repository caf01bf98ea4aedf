/*
 * Maps tSpracheUsed rows and converts them to the shared Sprache model. Lookups pick the first row
 * by ISO or by the standard flag. FindByIso converts with the caller's Sprache to carry over its
 * ISO codes and culture, while GetStandard uses the parameterless Convert. AddLanguage copies a
 * missing language from the TSprachen table into this one and returns the new row.
 */
using System;
using System.Globalization;
using Draderel.Common.Database;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
  public sealed class TSpracheUsed : WawiTable, ITransformable<Draderel.Common.Interface.Sprache>
  {
    public TSpracheUsed()
      : base(typeof (TSpracheUsed.Columns))
    {
    }

    public override string TableName => "tSpracheUsed";

    public string NameEng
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

    public string NameDeu
    {
      get
      {
        return (string) this[2];
      }
      set
      {
        this[2] = value;
      }
    }

    public string ISO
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

    public bool Standard
    {
      get
      {
        return this.DecodeIntBool(4);
      }
      set
      {
        this[4] = value;
      }
    }

    public string Kultur
    {
      get
      {
        return (string) this[5];
      }
      set
      {
        this[5] = value;
      }
    }

    public string ISO2
    {
      get
      {
        return (string) this[6];
      }
      set
      {
        this[6] = value;
      }
    }

    protected override void RegisterColumns()
    {
      this.RegisterColumn(0, "kSprache");
      this.RegisterColumn(1, "cNameEng");
      this.RegisterColumn(2, "cNameDeu");
      this.RegisterColumn(3, "cISO");
      this.RegisterColumn(4, "nStandard");
      this.RegisterColumn(5, "cKultur");
      this.RegisterColumn(6, "cISO2");
    }

    /// <summary>
    /// Fills only Id, the German name and Standard from the row; ISO codes and culture are fixed to
    /// ger, de and de-DE whatever the row's own ISO, Kultur or ISO2 hold.
    /// </summary>
    public Draderel.Common.Interface.Sprache Convert()
    {
      return new Draderel.Common.Interface.Sprache()
      {
        WawiId = this.Id,
        Name = this.NameDeu,
        Standard = this.Standard,
        Iso = "ger",
        Iso2 = "de",
        Cultur = new CultureInfo("de-DE")
      };
    }

    /// <summary>
    /// ISO codes come from the passed sprache, not from this row. The culture is copied from
    /// sprache only when the row's Kultur has content, and that assignment runs inside
    /// ExceptionUtils.DoCatched; otherwise Cultur is not assigned here.
    /// </summary>
    public Draderel.Common.Interface.Sprache Convert(Draderel.Common.Interface.Sprache sprache)
    {
      var newSprache = new Draderel.Common.Interface.Sprache()
      {
        WawiId = this.Id,
        Name = this.NameDeu,
        Standard = this.Standard,
        Iso = sprache.Iso,
        Iso2 = sprache.Iso2
      };
      if (TextUtils.HasContent(this.Kultur))
        Draderel.Common.Utils.ExceptionUtils.DoCatched((Action) (() =>
        {
          newSprache.Cultur = sprache.Cultur;
        }));
      return newSprache;
    }

    public static Draderel.Common.Interface.Sprache FindByIso(DatabaseConnector wawi, Draderel.Common.Interface.Sprache sprache)
    {
      // Matches the cISO column against sprache.Iso and returns null when no row matches.
      var item = wawi.Select<TSpracheUsed>().Where(TSpracheUsed.Columns.ISO, sprache.Iso).ExecuteFirst();
      return item == null ? null : item.Convert(sprache);
    }

    public static Draderel.Common.Interface.Sprache GetStandard(DatabaseConnector wawi)
    {
      // Standard is stored as an int flag, so the filter compares with 1; if several rows carry
      // it, whichever row ExecuteFirst returns is used.
      var item = wawi.Select<TSpracheUsed>().Where(TSpracheUsed.Columns.Standard, 1).ExecuteFirst();
      return item == null ? null : item.Convert();
    }

    public static TSpracheUsed GetStandardRow(DatabaseConnector wawi)
    {
      return wawi.Select<TSpracheUsed>().Where(TSpracheUsed.Columns.Standard, 1).ExecuteFirst();
    }

    /// <summary>
    /// Returns the existing row for sprache.Iso if there is one. Otherwise it copies the matching
    /// TSprachen row, marks it non-standard, inserts it and returns it. Returns null when TSprachen
    /// has no such ISO or when any step throws, and in that case the exception is logged as a
    /// warning.
    /// </summary>
    public static TSpracheUsed AddLanguage(DatabaseConnector wawi, Draderel.Common.Interface.Sprache sprache)
    {
      try
      {
        var item = wawi.Select<TSpracheUsed>().Where(TSpracheUsed.Columns.ISO, sprache.Iso).ExecuteFirst();
        if (item != null)
          return item;
        var tsprachen = wawi.Select<TSprachen>().Where(TSprachen.Columns.ISO, sprache.Iso).ExecuteFirst();
        if (tsprachen != null)
        {
          var tspracheUsed = new TSpracheUsed()
          {
            NameEng = tsprachen.NameEng,
            NameDeu = tsprachen.NameDeu,
            ISO = tsprachen.ISO,
            Standard = false,
            Kultur = tsprachen.Kultur,
            ISO2 = tsprachen.ISO2
          };
          wawi.Insert(tspracheUsed);
          return tspracheUsed;
        }
      }
      catch (Exception ex)
      {
        Log.Warning(ex, (string) null);
      }
      return null;
    }

    public enum Columns
    {
      ID,
      NameEng,
      NameDeu,
      ISO,
      Standard,
      Kultur,
      ISO2,
    }
  }
}
