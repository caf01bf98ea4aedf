/*
 * Maps a row of tliefartikel onto typed properties. The row links a tArtikel_kArtikel key to a
 * tLieferant_kLieferant key and carries EK prices, LiefArtNr, Waehrung, order amounts,
 * Lagerbestand, delivery times and DropShipping flags. As in the other WawiTable rows, each
 * property reads or writes the base slot numbered by its Columns member, and RegisterColumns binds
 * those slots to database names. The getters use a different numeric helper per column, so each
 * property's C# type follows its column rather than one shared numeric type.
 */
using System;

namespace Draderel.Wawi.JTL.Table;

public sealed class TLiefartikel : WawiTable
{
    public TLiefartikel() : base(typeof(Columns))
    {
    }

    public override string TableName => "tliefartikel";

    /// <summary>
    /// Both foreign keys are read as long through GetInt64.
    /// </summary>
    public long ArtikelKArtikel { get => GetInt64((int) Columns.ArtikelKArtikel);
        set => this[(int) Columns.ArtikelKArtikel] = value;
    }

    public long LieferantKLieferant { get => GetInt64((int) Columns.LieferantKLieferant);
        set => this[(int) Columns.LieferantKLieferant] = value;
    }

    /// <summary>
    /// EK prices are decimal, so they keep exact base-10 amounts, unlike the float
    /// DurchschnittlicheLieferzeit further down.
    /// </summary>
    public decimal EkBrutto { get => GetDecimal((int) Columns.EkBrutto);
        set => this[(int) Columns.EkBrutto] = value;
    }

    public decimal EkNetto { get => GetDecimal((int) Columns.EkNetto);
        set => this[(int) Columns.EkNetto] = value;
    }


    public string LiefArtNr {
        get => (string) this[(int) Columns.LiefArtNr];
        set => this[(int) Columns.LiefArtNr] = value;
    }

    public string Waehrung {
        get => (string) this[(int) Columns.Waehrung];
        set => this[(int) Columns.Waehrung] = value;
    }

    /// <summary>
    /// LiefFrist is free text, while Lieferzeit below is an int in its own column.
    /// </summary>
    public string LiefFrist {
        get => (string) this[(int) Columns.LiefFrist];
        set => this[(int) Columns.LiefFrist] = value;
    }

    public int Lieferbar { get => GetInt32((int) Columns.Lieferbar);
        set => this[(int) Columns.Lieferbar] = value;
    }

    public string Sonstiges {
        get => (string) this[(int) Columns.Sonstiges];
        set => this[(int) Columns.Sonstiges] = value;
    }

    /// <summary>
    /// Standard and the other byte columns are read with GetByte and returned as stored.
    /// </summary>
    public byte Standard { get => GetByte((int) Columns.Standard);
        set => this[(int) Columns.Standard] = value;
    }

    public int MindestAbnahme { get => GetInt32((int) Columns.MindestAbnahme);
        set => this[(int) Columns.MindestAbnahme] = value;
    }

    /// <summary>
    /// AbnahmeIntervall is read as decimal even though its column carries the n prefix used by the
    /// int columns here, such as MindestAbnahme above.
    /// </summary>
    public decimal AbnahmeIntervall { get => GetDecimal((int) Columns.AbnahmeIntervall);
        set => this[(int) Columns.AbnahmeIntervall] = value;
    }

    /// <summary>
    /// Lagerbestand is a double, so fractional stock amounts come through.
    /// </summary>
    public double Lagerbestand { get => GetDouble((int) Columns.Lagerbestand);
        set => this[(int) Columns.Lagerbestand] = value;
    }

    public int Lieferzeit { get => GetInt32((int) Columns.Lieferzeit);
        set => this[(int) Columns.Lieferzeit] = value;
    }

    public byte DropShipping { get => GetByte((int) Columns.DropShipping);
        set => this[(int) Columns.DropShipping] = value;
    }

    public byte DropShippingStandard { get => GetByte((int) Columns.DropShippingStandard);
        set => this[(int) Columns.DropShippingStandard] = value;
    }

    public string Name {
        get => (string) this[(int) Columns.Name];
        set => this[(int) Columns.Name] = value;
    }

    public float DurchschnittlicheLieferzeit { get => GetSingle((int) Columns.DurchschnittlicheLieferzeit);
        set => this[(int) Columns.DurchschnittlicheLieferzeit] = value;
    }

    public byte LagerBeachten { get => GetByte((int) Columns.LagerBeachten);
        set => this[(int) Columns.LagerBeachten] = value;
    }

    /// <summary>
    /// Nullable: a null slot reads as null instead of a default date; the cast throws
    /// InvalidCastException if the slot holds anything other than a DateTime.
    /// </summary>
    public DateTime? LbGeaendert { get => (DateTime?) this[(int) Columns.LbGeaendert];
        set => this[(int) Columns.LbGeaendert] = value;
    }

    protected override void RegisterColumns()
    {
        // kLiefArtikel binds to the ID slot, so the inherited Id is this link row's own key,
        // separate from the two foreign keys.
        RegisterColumn((int) Columns.ID, "kLiefArtikel");
        RegisterColumn((int) Columns.ArtikelKArtikel, "tArtikel_kArtikel");
        RegisterColumn((int) Columns.LieferantKLieferant, "tLieferant_kLieferant");
        RegisterColumn((int) Columns.EkBrutto, "fEKBrutto");
        RegisterColumn((int) Columns.EkNetto, "fEKNetto");
        RegisterColumn((int) Columns.LiefArtNr, "cLiefArtNr");
        RegisterColumn((int) Columns.Waehrung, "cWaehrung");
        RegisterColumn((int) Columns.LiefFrist, "cLiefFrist");
        RegisterColumn((int) Columns.Lieferbar, "nLieferbar");
        RegisterColumn((int) Columns.Sonstiges, "cSonstiges");
        RegisterColumn((int) Columns.Standard, "nStandard");
        RegisterColumn((int) Columns.MindestAbnahme, "nMindestAbnahme");
        RegisterColumn((int) Columns.AbnahmeIntervall, "nAbnahmeIntervall");
        RegisterColumn((int) Columns.Lagerbestand, "fLagerbestand");
        RegisterColumn((int) Columns.Lieferzeit, "nLieferzeit");
        RegisterColumn((int) Columns.DropShipping, "nDropShipping");
        RegisterColumn((int) Columns.DropShippingStandard, "nDropShippingStandard");
        RegisterColumn((int) Columns.Name, "cName");
        RegisterColumn((int) Columns.DurchschnittlicheLieferzeit, "fDurchschnittlicheLieferzeit");
        RegisterColumn((int) Columns.LagerBeachten, "nLagerBeachten");
        RegisterColumn((int) Columns.LbGeaendert, "dLBGeaendert");
    }

    /// <summary>
    /// The trailing comma after LbGeaendert is legal C# and adds no member; the values run from ID
    /// = 0 to LbGeaendert = 20.
    /// </summary>
    public enum Columns
    {
        ID,
        ArtikelKArtikel,
        LieferantKLieferant,
        EkBrutto,
        EkNetto,
        LiefArtNr,
        Waehrung,
        LiefFrist,
        Lieferbar,
        Sonstiges,
        Standard,
        MindestAbnahme,
        AbnahmeIntervall,
        Lagerbestand,
        Lieferzeit,
        DropShipping,
        DropShippingStandard,
        Name,
        DurchschnittlicheLieferzeit,
        LagerBeachten,
        LbGeaendert,
    }
}
