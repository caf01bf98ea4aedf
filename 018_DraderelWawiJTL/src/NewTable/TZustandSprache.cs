/*
 * Maps tZustandSprache rows holding a name for each kZustand and kSprache pair. Position 0 is
 * bound to kZustand but named ID in the Columns enum, so this class's ID column is the Zustand key
 * and not a separate row key.
 */
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
  public sealed class TZustandSprache : WawiTable
  {
    public TZustandSprache()
      : base(typeof (TZustandSprache.Columns))
    {
    }

    public override string TableName => "tZustandSprache";

    public int Sprache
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

    protected override void RegisterColumns()
    {
      this.RegisterColumn(0, "kZustand");
      this.RegisterColumn(1, "kSprache");
      this.RegisterColumn(2, "cName");
    }

    public enum Columns
    {
      ID,
      Sprache,
      Name,
    }
  }
}
