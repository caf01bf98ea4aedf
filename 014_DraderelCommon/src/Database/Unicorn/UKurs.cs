/*
 * Stores one exchange rate per currency in tKurs, keyed by the currency's ToString text. SetKurs
 * updates or inserts the row under a static lock and stamps LastCheck. GetKurs reads the rate and
 * returns -1 when the currency has no row.
 */
using System;
using Draderel.Common.Interface;

namespace Draderel.Common.Database.Unicorn
{
  public sealed class UKurs : UnicornTable
  {
    /// <summary>
    /// Serializes SetKurs within the process, so two threads cannot both find no row and insert one
    /// each for the same currency.
    /// </summary>
    private static readonly object locker = new object();

    #region Spec

    public enum Columns
    {
      ID = 0,
      Waehrung = 1,
      Kurs = 2,
      LastCheck = 3,
    }

    public UKurs() : base(typeof(Columns)) { }

    public override string TableName { get { return "tKurs"; } }

    private string Waehrung
    {
      set { this[(int)Columns.Waehrung] = value; }
    }

    private decimal Kurs
    {
      get { return GetDecimal((int)Columns.Kurs); }
      set { this[(int)Columns.Kurs] = value; }
    }

    private DateTime? LastCheck
    {
      set { this[(int)Columns.LastCheck] = value; }
    }

    protected override void RegisterColumns()
    {
      RegisterColumn((int) Columns.ID, "kId");
      RegisterColumn((int) Columns.Waehrung, "cWaehrung");
      RegisterColumn((int) Columns.Kurs, "fKurs");
      RegisterColumn((int) Columns.LastCheck, "dLastCheck");
    }

    #endregion

    public static void SetKurs(DatabaseConnector unicorn, Waehrung waehrung, decimal kurs)
    {
      lock (locker)
      {
        // Updates the existing row in place, or starts a new one that carries only the currency.
        var kurse = unicorn.Select<UKurs>().Where(Columns.Waehrung, waehrung.ToString()).ExecuteFirst() ?? new UKurs
        {
          Waehrung = waehrung.ToString()
        };

        kurse.Kurs = kurs;
        kurse.LastCheck = DateTime.Now;

        unicorn.Save(kurse);
      }
    }

    public static UKurs GetUKurs(DatabaseConnector unicorn, Waehrung waehrung)
    {
      var kurs = unicorn.Select<UKurs>().Where(Columns.Waehrung, waehrung.ToString()).ExecuteFirst();

      // The -1 fallback row is never saved; it only signals to GetKurs callers that no rate is
      // stored.
      if (kurs == null)
      {
        kurs = new UKurs
        {
          Kurs = -1
        };
      }

      return kurs;
    }

    public static decimal GetKurs(DatabaseConnector unicorn, Waehrung waehrung)
    {
      return GetUKurs(unicorn, waehrung).Kurs;
    }
  }
}
