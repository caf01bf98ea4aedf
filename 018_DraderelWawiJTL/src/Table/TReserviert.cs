/*
 * Maps tReserviert rows, which have no id column and are told apart by kArtikel, kKey and
 * kPlattform together. AddReserviert adds an article's Menge to the row for one TBestellpos and
 * inserts that row first when none exists.
 */
using Draderel.Common;
using Draderel.Common.Database;

namespace Draderel.Wawi.JTL.Table;

public sealed class TReserviert : WawiTable
{
    public TReserviert() : base(typeof(Columns))
    {
    }

    public override string TableName => "tReserviert";
    public override bool HasId => false;

    public int Artikel { get => GetInt32((int) Columns.Artikel);
        set => this[(int) Columns.Artikel] = value;
    }

    public float
        Anzahl { get => GetSingle((int) Columns.Anzahl);
        set => this[(int) Columns.Anzahl] = value;
    }

    public int Key { get => GetInt32((int) Columns.Key);
        set => this[(int) Columns.Key] = value;
    }

    public int Platform { get => GetInt32((int) Columns.Platform);
        set => this[(int) Columns.Platform] = value;
    }

    protected override void RegisterColumns()
    {
        RegisterColumn((int) Columns.Artikel, "kArtikel");
        RegisterColumn((int) Columns.Anzahl, "fAnzahl");
        RegisterColumn((int) Columns.Key, "kKey");
        RegisterColumn((int) Columns.Platform, "kPlattform");
    }

    public enum Columns
    {
        Artikel,
        Anzahl,
        Key,
        Platform
    }
    
    public static void AddReserviert(DatabaseConnector wawi, Artikel artikel, TBestellpos tBestellpos)
    {

        // The lookup matches all three columns, and the platform is fixed at 140 here as well as
        // in the insert and the update.
        var tReserviert = wawi.Select<TReserviert>()
            .Where(Columns.Artikel, artikel.WawiId)
            .Where(Columns.Key, (int) tBestellpos.Id)
            .Where(Columns.Platform, 140)
            .ExecuteFirst();

        if (tReserviert == null)
        {
            tReserviert = new TReserviert
            {
                Artikel = (int) artikel.WawiId,
                Key = (int) tBestellpos.Id,
                Platform = 140
            };
            // A new row is inserted without Anzahl and then gets the amount through the update
            // below, the same way an existing row does.
            wawi.Insert(tReserviert);
        }

        // The amount is added, not overwritten: a row at 2 with Menge 3 becomes 5, so repeated
        // calls for the same position add up.
        tReserviert.Anzahl += artikel.Menge;
        // With no id column, the update is narrowed by the same three columns as the lookup.
        wawi.Update(tReserviert)
            .Where(Columns.Artikel, artikel.WawiId)
            .Where(Columns.Key, (int) tBestellpos.Id)
            .Where(Columns.Platform, 140)
            .Execute();

    }
}
