/*
 * Maps tSteuerzone rows and finds the tax zone keys for a company and a shipping country. Position
 * 0, the kSteuerzone key, is exposed as the Steuerzone property, and the Columns enum starts with
 * Steuerzone instead of ID.
 */
using System;
using System.Collections.Generic;
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.NewTable
{
  public sealed class TSteuerzone : WawiTable
  {
    public TSteuerzone()
      : base(typeof (TSteuerzone.Columns))
    {
    }

    public override string TableName => "tSteuerzone";

    public int Steuerzone
    {
      get
      {
        return this.GetInt32(0);
      }
      set
      {
        this[0] = value;
      }
    }

    public int Firma
    {
      get
      {
        return this.GetInt32(1);
      }
      set
      {
        this[1] = value;
      }
    }

    public string Name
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

    public string LandIso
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

    protected override void RegisterColumns()
    {
      this.RegisterColumn(0, "kSteuerzone");
      this.RegisterColumn(1, "kFirma");
      this.RegisterColumn(2, "cName");
      this.RegisterColumn(3, "cLandISO");
    }

    /// <summary>
    /// Tries four queries in turn and keeps the first that returns rows: company plus country, then
    /// country alone, then company alone, then company 0. For example, firma 3 with AT and no AT
    /// zone for company 3 falls back to the AT zones of any company. Keys are widened to long. An
    /// exception is swallowed and returns the list as filled up to that point.
    /// </summary>
    public static List<long> GetSteuerzonen(DatabaseConnector wawi, int firma, string isoVersandland = "DE")
    {
      var longList = new List<long>();
      try
      {
        var tsteuerzoneList = wawi.Select<TSteuerzone>().Where(TSteuerzone.Columns.Firma, firma).Where(TSteuerzone.Columns.LandIso, isoVersandland).Execute();
        if (tsteuerzoneList == null || tsteuerzoneList.Count == 0)
          tsteuerzoneList = wawi.Select<TSteuerzone>().Where(TSteuerzone.Columns.LandIso, isoVersandland).Execute();
        if (tsteuerzoneList == null || tsteuerzoneList.Count == 0)
          tsteuerzoneList = wawi.Select<TSteuerzone>().Where(TSteuerzone.Columns.Firma, firma).Execute();
        if (tsteuerzoneList == null || tsteuerzoneList.Count == 0)
          tsteuerzoneList = wawi.Select<TSteuerzone>().Where(TSteuerzone.Columns.Firma, 0).Execute();
        if (tsteuerzoneList == null)
          return longList;
        tsteuerzoneList.ForEach((Action<TSteuerzone>) (tSteuerzone => longList.Add((long) tSteuerzone.Steuerzone)));
      }
      catch (Exception)
      {
      }
      return longList;
    }

    public enum Columns
    {
      Steuerzone,
      Firma,
      Name,
      LandIso,
    }
  }
}
