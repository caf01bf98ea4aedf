/*
 * Maps the storage-location table, where each row belongs to a warehouse through its key. It
 * offers plain typed properties over the base row storage and no query helpers of its own.
 */
namespace Draderel.Wawi.JTL.Table
{
  public sealed class TWarenLagerPlatz : WawiTable
  {
    public enum Columns
    {
      ID = 0,
      WarenLager = 1,
      GewichtMax = 2,
      Kommentar = 3,
      Länge = 4,
      Breite = 5,
      Höhe = 6,
      Sort = 7,
      Name = 8,
      WarenLagerPlatzTyp = 9,
      Status = 10,
      WmsInventurDatum = 11,
      WmsInventur = 12,
      PreInvStatus = 13,
      InvGezählt = 14,
      Gesperrt = 15
    }

    public TWarenLagerPlatz()
      : base(typeof (Columns))
    {
    }

    public override string TableName { get { return "tWarenLagerPlatz"; } }

    /// <summary>
    /// Holds the owning warehouse's key, stored in kWarenLager, the same column TWarenLager
    /// registers as its id.
    /// </summary>
    public int WarenLager
    {
      get { return GetInt32((int) Columns.WarenLager); }
      set { this[(int) Columns.WarenLager] = value; }
    }

    public double GewichtMax
    {
      get { return GetDouble((int) Columns.GewichtMax); }
      set { this[(int) Columns.GewichtMax] = value; }
    }

    /// <summary>
    /// Unlike the text properties of TWarenLager, Kommentar and Name return the raw cell, so they
    /// yield null when the cell is null.
    /// </summary>
    public string Kommentar
    {
      get { return (string) this[(int) Columns.Kommentar]; }
      set { this[(int) Columns.Kommentar] = value; }
    }

    public double Länge
    {
      get { return GetDouble((int) Columns.Länge); }
      set { this[(int) Columns.Länge] = value; }
    }

    public double Breite
    {
      get { return GetDouble((int) Columns.Breite); }
      set { this[(int) Columns.Breite] = value; }
    }

    public double Höhe
    {
      get { return GetDouble((int) Columns.Höhe); }
      set { this[(int) Columns.Höhe] = value; }
    }

    public int Sort
    {
      get { return GetInt32((int) Columns.Sort); }
      set { this[(int) Columns.Sort] = value; }
    }

    public string Name
    {
      get { return (string) this[(int) Columns.Name]; }
      set { this[(int) Columns.Name] = value; }
    }

    public int WarenLagerPlatzTyp
    {
      get { return GetInt32((int) Columns.WarenLagerPlatzTyp); }
      set { this[(int) Columns.WarenLagerPlatzTyp] = value; }
    }

    public int Status
    {
      get { return GetInt32((int) Columns.Status); }
      set { this[(int) Columns.Status] = value; }
    }

    /// <summary>
    /// Cast directly from the stored cell, so a null cell reads as null rather than as a default
    /// date.
    /// </summary>
    public System.DateTime? WmsInventurDatum
    {
      get { return (System.DateTime?) this[(int) Columns.WmsInventurDatum]; }
      set { this[(int) Columns.WmsInventurDatum] = value; }
    }

    public int WmsInventur
    {
      get { return GetInt32((int) Columns.WmsInventur); }
      set { this[(int) Columns.WmsInventur] = value; }
    }

    public int PreInvStatus
    {
      get { return GetInt32((int) Columns.PreInvStatus); }
      set { this[(int) Columns.PreInvStatus] = value; }
    }

    /// <summary>
    /// InvGezählt is read as a 16-bit value and Gesperrt as a byte, each through the matching typed
    /// getter of the base class.
    /// </summary>
    public short InvGezählt
    {
      get { return GetInt16((int) Columns.InvGezählt); }
      set { this[(int) Columns.InvGezählt] = value; }
    }

    public byte Gesperrt
    {
      get { return GetByte((int) Columns.Gesperrt); }
      set { this[(int) Columns.Gesperrt] = value; }
    }

    /// <summary>
    /// Binds each enum index to its column. Names with umlauts are registered in transliterated
    /// form, e.g. Länge as fLaenge, Höhe as fHoehe and InvGezählt as nInvGezaehlt.
    /// </summary>
    protected override void RegisterColumns()
    {
      RegisterColumn((int) Columns.ID, "kWarenLagerPlatz");
      RegisterColumn((int) Columns.WarenLager, "kWarenLager");
      RegisterColumn((int) Columns.GewichtMax, "fGewichtMax");
      RegisterColumn((int) Columns.Kommentar, "cKommentar");
      RegisterColumn((int) Columns.Länge, "fLaenge");
      RegisterColumn((int) Columns.Breite, "fBreite");
      RegisterColumn((int) Columns.Höhe, "fHoehe");
      RegisterColumn((int) Columns.Sort, "nSort");
      RegisterColumn((int) Columns.Name, "cName");
      RegisterColumn((int) Columns.WarenLagerPlatzTyp, "kWarenLagerPlatzTyp");
      RegisterColumn((int) Columns.Status, "nStatus");
      RegisterColumn((int) Columns.WmsInventurDatum, "dWmsInventurDatum");
      RegisterColumn((int) Columns.WmsInventur, "kWmsInventur");
      RegisterColumn((int) Columns.PreInvStatus, "nPreInvStatus");
      RegisterColumn((int) Columns.InvGezählt, "nInvGezaehlt");
      RegisterColumn((int) Columns.Gesperrt, "nGesperrt");
    }
  }
}
