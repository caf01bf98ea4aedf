/*
 * Maps a tsteuersatz row onto typed properties: a float Steuersatz with its Steuerzone and
 * Steuerklasse keys, a byte Prio and three Steuerschluessel keys. Each property uses a base
 * WawiTable slot numbered by the Columns enum, and RegisterColumns binds that slot to its column
 * name.
 */
namespace Draderel.Wawi.JTL.Table;

public sealed class TSteuersatz : WawiTable
{
    public TSteuersatz() : base(typeof(Columns))
    {
    }
    
    public override string TableName => "tsteuersatz";

    public int Steuerzone { get => GetInt32((int) Columns.Steuerzone);
        set => this[(int) Columns.Steuerzone] = value;
    }

    public int
        Steuerklasse { get => GetInt32((int) Columns.Steuerklasse);
        set => this[(int) Columns.Steuerklasse] = value;
    }

    /// <summary>
    /// Steuersatz is a float read via GetSingle, not a decimal.
    /// </summary>
    public float
        Steuersatz { get => GetSingle((int) Columns.Steuersatz);
        set => this[(int) Columns.Steuersatz] = value;
    }

    /// <summary>
    /// Prio is a byte, so it holds values from 0 to 255.
    /// </summary>
    public byte Prio { get => GetByte((int) Columns.Prio);
        set => this[(int) Columns.Prio] = value;
    }

    public int Steuerschluessel { get => GetInt32((int) Columns.Steuerschluessel);
        set => this[(int) Columns.Steuerschluessel] = value;
    }

    /// <summary>
    /// StSchlIGL and StSchlUStIGL are int key columns bound to kStSchlIGL and kStSchlUStIGL.
    /// </summary>
    public int StSchlIGL { get => GetInt32((int) Columns.StSchlIGL);
        set => this[(int) Columns.StSchlIGL] = value;
    }

    public int StSchlUStIGL { get => GetInt32((int) Columns.StSchlUStIGL);
        set => this[(int) Columns.StSchlUStIGL] = value;
    }

    protected override void RegisterColumns()
    {
        RegisterColumn((int) Columns.ID, "kSteuersatz");
        RegisterColumn((int) Columns.Steuerzone, "kSteuerzone");
        RegisterColumn((int) Columns.Steuerklasse, "kSteuerklasse");
        RegisterColumn((int) Columns.Steuersatz, "fSteuersatz");
        RegisterColumn((int) Columns.Prio, "nPrio");
        RegisterColumn((int) Columns.Steuerschluessel, "kSteuerschluessel");
        RegisterColumn((int) Columns.StSchlIGL, "kStSchlIGL");
        RegisterColumn((int) Columns.StSchlUStIGL, "kStSchlUStIGL");
    }

    /// <summary>
    /// The values run from ID = 0 to StSchlUStIGL = 7, in the same order as the registration list.
    /// </summary>
    public enum Columns
    {
        ID,
        Steuerzone,
        Steuerklasse,
        Steuersatz,
        Prio,
        Steuerschluessel,
        StSchlIGL,
        StSchlUStIGL
    }
}
