/*
 * Wraps one row of the tBestellungDokument table as typed properties. Each accessor reads or
 * writes a column by its position through the WawiTable indexer, and RegisterColumns binds those
 * positions to column names. The nested Columns enum repeats the same order for use in queries.
 * Position 0, kBestellungDokument, has no property here.
 */
using System;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
  public sealed class TBestellungDokument : WawiTable
  {
    public TBestellungDokument()
      : base(typeof (TBestellungDokument.Columns))
    {
    }

    public override string TableName => "tBestellungDokument";

    public int Bestellung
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

    public byte[] Dokument
    {
      get
      {
        return (byte[]) this[2];
      }
      set
      {
        this[2] = value;
      }
    }

    /// <summary>
    /// Stored as a plain int in nDokumentTyp, and the getter casts it back to
    /// BestellungDokumentTyp, so a stored number with no enum member comes back as an unnamed enum
    /// value.
    /// </summary>
    public BestellungDokumentTyp DokumentTyp
    {
      get
      {
        return (BestellungDokumentTyp) this.GetInt32(3);
      }
      set
      {
        this[3] = (int) value;
      }
    }

    public int Dateigroesse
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

    public string Dateierweiterung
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

    public DateTime Erstellt
    {
      get
      {
        return (DateTime) this[6];
      }
      set
      {
        this[6] = value;
      }
    }

    /// <summary>
    /// Read through a nullable cast, so a null value comes back as null; the plain DateTime cast on
    /// Erstellt would throw on null instead.
    /// </summary>
    public DateTime? Aenderung
    {
      get
      {
        return (DateTime?) this[7];
      }
      set
      {
        this[7] = value;
      }
    }

    protected override void RegisterColumns()
    {
      this.RegisterColumn(0, "kBestellungDokument");
      this.RegisterColumn(1, "kBestellung");
      this.RegisterColumn(2, "bDokument");
      this.RegisterColumn(3, "nDokumentTyp");
      this.RegisterColumn(4, "nDateigroesse");
      this.RegisterColumn(5, "cDateierweiterung");
      this.RegisterColumn(6, "dErstellt");
      this.RegisterColumn(7, "dAenderung");
    }

    public enum Columns
    {
      ID,
      Bestellung,
      Dokument,
      DokumentTyp,
      Dateigroesse,
      Dateierweiterung,
      Erstellt,
      Aenderung,
    }
  }
}
