/*
 * Maps tSteuerklasse rows to typed properties; RegisterColumns fixes the column positions and the
 * Columns enum mirrors them.
 */
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
  public sealed class TSteuerklasse : WawiTable
  {
    public TSteuerklasse()
      : base(typeof (TSteuerklasse.Columns))
    {
    }

    public override string TableName => "tSteuerklasse";

    public string Name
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
    /// Reads and writes position 2, which RegisterColumns binds to nStandard and which queries
    /// address as Columns.Standard. The value is kept as an int flag through DecodeIntBool and
    /// EncodeIntBool.
    /// </summary>
    public bool KomplettAusgeliefert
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

    public int Typ
    {
      get
      {
        return this.GetInt32(3);
      }
      set
      {
        this[3] = value;
      }
    }

    protected override void RegisterColumns()
    {
      this.RegisterColumn(0, "kSteuerklasse");
      this.RegisterColumn(1, "cName");
      this.RegisterColumn(2, "nStandard");
      this.RegisterColumn(3, "nTyp");
    }

    public enum Columns
    {
      ID,
      Name,
      Standard,
      Typ,
    }
  }
}
