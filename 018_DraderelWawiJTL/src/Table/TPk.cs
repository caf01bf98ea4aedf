/*
 * Maps rows of tpk, which hold a table name, a number and a change day, and can build such a row
 * from any other TableObject.
 */
using System;
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table;

public sealed class TPk : WawiTable
{
    public TPk() : base(typeof(Columns))
    {
    }

    public TPk(TableObject tableObject) : base(typeof(Columns))
    {
        Name = tableObject.TableName;
        // Nummer is the other object's Id plus one, so Id 41 gives 42.
        Nummer = tableObject.Id + 1;
        Changed = DateTime.Now;
    }

    public override string TableName => "tpk";
    /// <summary>
    /// No ID column is registered, so HasId reports false.
    /// </summary>
    public override bool HasId => false;

    public string Name {
        get => (string) this[(int) Columns.Name];
        set => this[(int) Columns.Name] = value;
    }

    public long Nummer { get => GetInt64((int) Columns.Nummer);
        set => this[(int) Columns.Nummer] = value;
    }

    public DateTime? Changed {
        get => (DateTime?) this[(int) Columns.Changed];
        // Only the date part is stored, as yyyy-MM-dd text, so a time of 17:45 is dropped; null
        // stays null.
        set => this[(int) Columns.Changed] = value?.Date.ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// The override is empty, so no base pre-insert work runs for this table.
    /// </summary>
    public override void PreInsert(DatabaseConnector databaseConnector)
    {
    }

    protected override void RegisterColumns()
    {
        RegisterColumn((int) Columns.Name, "cName");
        RegisterColumn((int) Columns.Nummer, "nummer");
        RegisterColumn((int) Columns.Changed, "dChanged");
    }

    public enum Columns
    {
        Name,
        Nummer,
        Changed
    }
}
