/*
 * Maps a single-column table of Wawi article ids and offers two static helpers: Clear truncates
 * the whole table and Insert adds one row per id. Running Clear first therefore leaves exactly the
 * ids passed to Insert, minus any whose insert threw.
 */
namespace Draderel.Wawi.JTL.Table
{
  using Common.Database;
  using Common.Interface;

  using System.Collections.Generic;
  using System;

  public class TExistingArtikel : WawiTable
  {
    public enum Columns
    {
      WawiId
    }

    public TExistingArtikel()
      : base(typeof(Columns))
    {
    }

    public override string TableName { get { return "draderel_tExistingArtikel"; } }

    /// <summary>
    /// No ID column is registered, so the table is declared as having no id.
    /// </summary>
    public override bool HasId { get { return false; } }

    public long WawiId { get { return GetInt32((int)Columns.WawiId); } set { this[(int)Columns.WawiId] = value; } }

    protected override void RegisterColumns()
    {
      RegisterColumn((int)Columns.WawiId, "kWawiId");
    }

    public static void Clear(DatabaseConnector wawi)
    {
      wawi.Truncate<TExistingArtikel>().Execute();
    }

    public static void Insert(DatabaseConnector wawi, IEnumerable<long> ids)
    {
      foreach (var id in ids)
      {
        // An exception for one id is swallowed and the loop continues with the next id, so that id
        // leaves no row but the rest of the batch still goes in.
        try
        {
          wawi.Insert(new TExistingArtikel
          {
            WawiId = id
          });
        }
        catch (Exception)
        {
        }
      }
    }
  }
}
