/*
 * Maps the customer attribute table, where each row is a name/value pair tied to a customer key,
 * through typed accessors over the base row storage. The enum indices are bound to column names in
 * RegisterColumns.
 */
namespace Draderel.Wawi.JTL.Table
{
  using Common.Interface;

  public sealed class TKundenAttribut : WawiTable
  {
    public enum Columns
    {
      ID,
      Kunde,
      Name,
      Value
    }

    public TKundenAttribut()
      : base(typeof(Columns))
    {
    }

    public override string TableName { get { return "tKundenAttribute"; } }

    public long Kunde { get { return GetInt64((int)Columns.Kunde); } set { this[(int)Columns.Kunde] = value; } }

    /// <summary>
    /// Name and Value are plain casts of the stored cell, so they return null when that cell is
    /// null.
    /// </summary>
    public string Name { get { return (string)this[(int)Columns.Name]; } set { this[(int)Columns.Name] = value; } }

    public string Value { get { return (string)this[(int)Columns.Value]; } set { this[(int)Columns.Value] = value; } }

    protected override void RegisterColumns()
    {
      RegisterColumn((int)Columns.ID, "kKundenAttribute");
      RegisterColumn((int)Columns.Kunde, "kKunde");
      RegisterColumn((int)Columns.Name, "cName");
      RegisterColumn((int)Columns.Value, "cValue");
    }
  }
}
