/*
 * Maps one row of the tadresse table onto typed properties. Each property reads and writes a slot
 * of the base WawiTable, and the slot number is the integer value of a member of the nested
 * Columns enum. RegisterColumns ties each of those slots to its database column name. The enum,
 * the property indexes and the registration list are linked only through those enum values, so a
 * column needs matching entries in all three places.
 */
namespace Draderel.Wawi.JTL.Table;

public sealed class TAdresse : WawiTable
{
    /// <summary>
    /// Hands the Columns enum type to the base class; the slot each property uses is that enum
    /// member's integer value.
    /// </summary>
    public TAdresse() : base(typeof(Columns))
    {
    }

    public override string TableName => "tadresse";

    /// <summary>
    /// kInetAdresse and kKunde are read through GetInt64, so they come back as long values rather
    /// than the raw object held in the slot.
    /// </summary>
    public long InetAdresse { get => GetInt64((int) Columns.InetAdresse);
        set => this[(int) Columns.InetAdresse] = value;
    }

    public long Kunde { get => GetInt64((int) Columns.Kunde);
        set => this[(int) Columns.Kunde] = value;
    }

    public string Firma {
        // String columns use a direct cast of the stored object, so a null slot reads as null and
        // a value of any other type throws InvalidCastException.
        get => (string) this[(int) Columns.Firma];
        set => this[(int) Columns.Firma] = value;
    }

    public string Anrede {
        get => (string) this[(int) Columns.Anrede];
        set => this[(int) Columns.Anrede] = value;
    }

    public string Titel {
        get => (string) this[(int) Columns.Titel];
        set => this[(int) Columns.Titel] = value;
    }

    public string Vorname {
        get => (string) this[(int) Columns.Vorname];
        set => this[(int) Columns.Vorname] = value;
    }

    public string Name {
        get => (string) this[(int) Columns.Name];
        set => this[(int) Columns.Name] = value;
    }

    public string
        Strasse {
        get => (string) this[(int) Columns.Strasse];
        set => this[(int) Columns.Strasse] = value;
    }

    public string PLZ {
        get => (string) this[(int) Columns.PLZ];
        set => this[(int) Columns.PLZ] = value;
    }

    public string Ort {
        get => (string) this[(int) Columns.Ort];
        set => this[(int) Columns.Ort] = value;
    }

    public string Land {
        get => (string) this[(int) Columns.Land];
        set => this[(int) Columns.Land] = value;
    }

    public string Tel {
        get => (string) this[(int) Columns.Tel];
        set => this[(int) Columns.Tel] = value;
    }

    public string Zusatz {
        get => (string) this[(int) Columns.Zusatz];
        set => this[(int) Columns.Zusatz] = value;
    }

    public string
        AdressZusatz {
        get => (string) this[(int) Columns.AdressZusatz];
        set => this[(int) Columns.AdressZusatz] = value;
    }

    public string
        PostID {
        get => (string) this[(int) Columns.PostID];
        set => this[(int) Columns.PostID] = value;
    }

    public string Mobil {
        get => (string) this[(int) Columns.Mobil];
        set => this[(int) Columns.Mobil] = value;
    }

    public string Mail {
        get => (string) this[(int) Columns.Mail];
        set => this[(int) Columns.Mail] = value;
    }

    public string Fax {
        get => (string) this[(int) Columns.Fax];
        set => this[(int) Columns.Fax] = value;
    }

    public string Bundesland {
        get => (string) this[(int) Columns.Bundesland];
        set => this[(int) Columns.Bundesland] = value;
    }

    public string
        ISO {
        get => (string) this[(int) Columns.ISO];
        set => this[(int) Columns.ISO] = value;
    }

    protected override void RegisterColumns()
    {
        // ID sits at enum value 0 and is bound to kAdresse; it has no typed property here and is
        // read through the inherited Id, as TSprachen does.
        RegisterColumn((int) Columns.ID, "kAdresse");
        RegisterColumn((int) Columns.InetAdresse, "kInetAdresse");
        RegisterColumn((int) Columns.Kunde, "kKunde");
        RegisterColumn((int) Columns.Firma, "cFirma");
        RegisterColumn((int) Columns.Anrede, "cAnrede");
        RegisterColumn((int) Columns.Titel, "cTitel");
        RegisterColumn((int) Columns.Vorname, "cVorname");
        RegisterColumn((int) Columns.Name, "cName");
        RegisterColumn((int) Columns.Strasse, "cStrasse");
        RegisterColumn((int) Columns.PLZ, "cPLZ");
        RegisterColumn((int) Columns.Ort, "cOrt");
        RegisterColumn((int) Columns.Land, "cLand");
        RegisterColumn((int) Columns.Tel, "cTel");
        RegisterColumn((int) Columns.Zusatz, "cZusatz");
        RegisterColumn((int) Columns.AdressZusatz, "cAdressZusatz");
        RegisterColumn((int) Columns.PostID, "cPostID");
        RegisterColumn((int) Columns.Mobil, "cMobil");
        RegisterColumn((int) Columns.Mail, "cMail");
        RegisterColumn((int) Columns.Fax, "cFax");
        RegisterColumn((int) Columns.Bundesland, "cBundesland");
        RegisterColumn((int) Columns.ISO, "cISO");
    }

    /// <summary>
    /// Member order fixes each slot number, from ID = 0 up to ISO = 20; all access goes through
    /// these names, so adding a column takes a member here, a RegisterColumn call and, if wanted, a
    /// property.
    /// </summary>
    public enum Columns
    {
        ID,
        InetAdresse,
        Kunde,
        Firma,
        Anrede,
        Titel,
        Vorname,
        Name,
        Strasse,
        PLZ,
        Ort,
        Land,
        Tel,
        Zusatz,
        AdressZusatz,
        PostID,
        Mobil,
        Mail,
        Fax,
        Bundesland,
        ISO
    }
}
