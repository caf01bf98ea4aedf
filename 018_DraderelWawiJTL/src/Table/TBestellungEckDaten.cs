/*
 * Maps a row of tBestellungEckDaten, keyed by kBestellung, onto float amount properties and a
 * Waehrung string, using the same enum-indexed slot scheme as the other WawiTable rows.
 */
namespace Draderel.Wawi.JTL.Table;

public sealed class TBestellungEckDaten : WawiTable
{
    public TBestellungEckDaten() : base(typeof(Columns))
    {
    }
    
    /// <summary>
    /// Reports an id column, which RegisterColumns binds to kBestellung; UsePkProcedure answers
    /// false, and the base class decides what that flag changes.
    /// </summary>
    public override bool HasId => true;
    
    public override bool UsePkProcedure => false;

    public override string TableName => "tBestellungEckDaten";

    /// <summary>
    /// Amounts are read through GetSingle, so they are float values with about seven significant
    /// digits, not decimal.
    /// </summary>
    public float Wert { get => GetSingle((int) Columns.Wert);
        set => this[(int) Columns.Wert] = value;
    }
    public float Zahlung { get => GetSingle((int) Columns.Zahlung);
        set => this[(int) Columns.Zahlung] = value;
    }
    public float Gutschrift { get => GetSingle((int) Columns.Gutschrift);
        set => this[(int) Columns.Gutschrift] = value;
    }
    public float Gutschein { get => GetSingle((int) Columns.Gutschein);
        set => this[(int) Columns.Gutschein] = value;
    }
    public float Faktor { get => GetSingle((int) Columns.Faktor);
        set => this[(int) Columns.Faktor] = value;
    }
    public string Waehrung {
        get => (string) this[(int) Columns.Waehrung];
        set => this[(int) Columns.Waehrung] = value;
    }



    protected override void RegisterColumns()
    {
        // The ID slot is bound to kBestellung, so the inherited Id of this row is the kBestellung
        // value itself.
        RegisterColumn((int) Columns.ID, "kBestellung");
        RegisterColumn((int) Columns.Wert, "fWert");
        RegisterColumn((int) Columns.Zahlung, "fZahlung");
        RegisterColumn((int) Columns.Gutschrift, "fGutschrift");
        RegisterColumn((int) Columns.Gutschein, "fGutschein");
        RegisterColumn((int) Columns.Faktor, "fFaktor");
        RegisterColumn((int) Columns.Waehrung, "cWaehrung");
    }

    public enum Columns
    {
        ID,
        Wert,
        Zahlung,
        Gutschrift,
        Gutschein,
        Faktor,
        Waehrung,
        /// <summary>
        /// kBestellung is an alias with the same value as ID (0), so both names address the same
        /// slot and no extra column is added.
        /// </summary>
        kBestellung = ID
    }
}
