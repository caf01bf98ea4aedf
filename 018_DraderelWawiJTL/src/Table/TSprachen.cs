/*
 * Maps tSprachen rows and turns each into a Sprache exchange object through ITransformable.
 */
using Draderel.Common.Exchange;
using Draderel.Common.Interface;

namespace Draderel.Wawi.JTL.Table;

public sealed class TSprachen : WawiTable, ITransformable<Sprache>
{
    public TSprachen() : base(typeof(Columns))
    {
    }

    public override string TableName => "tSprachen";


    public string NameEng {
        get => (string) this[(int) Columns.NameEng];
        set => this[(int) Columns.NameEng] = value;
    }

    public string NameDeu {
        get => (string) this[(int) Columns.NameDeu];
        set => this[(int) Columns.NameDeu] = value;
    }

    public string ISO {
        get => (string) this[(int) Columns.ISO];
        set => this[(int) Columns.ISO] = value;
    }

    protected override void RegisterColumns()
    {
        RegisterColumn((int) Columns.ID, "kSprache");
        RegisterColumn((int) Columns.NameEng, "cNameEng");
        RegisterColumn((int) Columns.NameDeu, "cNameDeu");
        RegisterColumn((int) Columns.ISO, "cISO");
    }

    /// <summary>
    /// Copies the id, NameDeu as Name and ISO as Iso; NameEng is not carried into the Sprache.
    /// </summary>
    public Sprache Convert()
    {
        var sprache = new Sprache
        {
            WawiId = Id,
            Name = NameDeu,
            Iso = ISO
        };

        return sprache;
    }

    public enum Columns
    {
        ID,
        NameEng,
        NameDeu,
        ISO
    }
}
