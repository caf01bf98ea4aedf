/*
 * Maps tVersanddatenExportVorlage rows and can create one named unicorn 2 together with the
 * address export template it points to. IsVorlageNeedToAdd tells whether that name is still
 * missing. AddVorlage first makes sure a TAdressExportVorlage row of the same name exists, then
 * saves a new row here that is linked to it.
 */
using Draderel.Common.Database;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
  public sealed class TVersandExportVorlage : WawiTable
  {
    public TVersandExportVorlage()
      : base(typeof (TVersandExportVorlage.Columns))
    {
    }

    public override string TableName => "tVersanddatenExportVorlage";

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

    public string ContentXml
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

    public string FilenameTemplate
    {
      get
      {
        return (string) this[3];
      }
      set
      {
        this[3] = value;
      }
    }

    public int ExistingFileAction
    {
      get
      {
        return this.GetInt32(4);
      }
      set
      {
        this[4] = value;
      }
    }

    public int AdressExportVorlage
    {
      get
      {
        return this.GetInt32(5);
      }
      set
      {
        this[5] = value;
      }
    }

    /// <summary>
    /// Kept as an int flag in nExpertenmodus through DecodeIntBool and EncodeIntBool.
    /// </summary>
    public bool Expertenmodus
    {
      get
      {
        return this.DecodeIntBool(6);
      }
      set
      {
        this.EncodeIntBool(6, value);
      }
    }

    public string PathTemplate
    {
      get
      {
        return (string) this[7];
      }
      set
      {
        this[7] = value;
      }
    }

    protected override void RegisterColumns()
    {
      this.RegisterColumn(0, "kVersanddatenExportVorlage");
      this.RegisterColumn(1, "cName");
      this.RegisterColumn(2, "cContentXml");
      this.RegisterColumn(3, "cFilenameTemplate");
      this.RegisterColumn(4, "nExistingFileAction");
      this.RegisterColumn(5, "kAdressExportVorlage");
      this.RegisterColumn(6, "nExpertenmodus");
      this.RegisterColumn(7, "cPathTemplate");
    }

    /// <summary>
    /// Counts the rows named unicorn 2 and returns true only when there are none.
    /// </summary>
    public static bool IsVorlageNeedToAdd(DatabaseConnector wawi)
    {
      return wawi.AggregateFunction<TVersandExportVorlage>(0L).Count(TVersandExportVorlage.Columns.ID).Where(TVersandExportVorlage.Columns.Name, "unicorn 2").ExecuteInt64() == 0L;
    }

    /// <summary>
    /// Saves a new row on every call without checking for an existing unicorn 2 row of this table;
    /// IsVorlageNeedToAdd is that check. Returns the Id read back from the object after Save.
    /// </summary>
    public static long AddVorlage(DatabaseConnector wawi)
    {
      // Stays 0 when the lookup below finds no address template, and the new row is then linked to
      // key 0.
      long kAdressExportVorlage = 0;
      if (TAdressExportVorlage.IsVorlageNeedToAdd(wawi))
      {
        kAdressExportVorlage = TAdressExportVorlage.AddVorlage(wawi);
      }
      else
      {
        // The address template already exists, so its key is reused rather than a second one being
        // created.
        var tadressExportVorlage = wawi.Select<TAdressExportVorlage>().Where(TAdressExportVorlage.Columns.Name, "unicorn 2").ExecuteFirst();
        if (tadressExportVorlage != null)
          kAdressExportVorlage = tadressExportVorlage.Id;
      }
      // Path and filename templates are taken from TAdressExportVorlage. Convert.ToInt32 throws
      // OverflowException if the key exceeds the int range. ContentXml holds a template in {% %}
      // tag syntax. Header and Body both set ';' as the separator, empty quote and escape
      // characters, and en-US numbers in F2 format, and both leave header and extra rows switched
      // off. Body writes one CSV line for each entry in Vorgang.Pakete, holding
      // Vorgang.Lieferschein.Auftrag.Auftragsnummer.
      var tversandExportVorlage = new TVersandExportVorlage()
      {
        Name = "unicorn 2",
        AdressExportVorlage = System.Convert.ToInt32(kAdressExportVorlage),
        Expertenmodus = false,
        ExistingFileAction = 1,
        PathTemplate = TAdressExportVorlage.WawiExportDirectory,
        FilenameTemplate = TAdressExportVorlage.WawiExportFilename,
        ContentXml = "<Template>\r\n  <Header>{% comment -%}\r\nDieses Skript wurde automatisch erzeugt. Sie können das Skript über folgende Einstellungen steuern:\r\n{% endcomment -%}\r\n{% assign VorlageKopfzeileExportieren = false -%}\r\n{% assign VorlageZusatzzeileExportieren = false -%}\r\n{% setcsv QuoteChar = '' -%}\r\n{% setcsv EscapeChar = '' -%}\r\n{% setcsv SeparatorChar = ';' -%}\r\n{% setcsv InvalidCharsRegEx = '' -%}\r\n{% setdefault NummerLocale = 'en-US' -%}\r\n{% setdefault NummerFormat = 'F2' -%}\r\n{% comment -%}\r\nUnterhalb dieses Abschnittes sollten nur erfahrene Anwender Änderungen vornehmen.\r\n{% endcomment -%}\r\n{% if VorlageKopfzeileExportieren -%}\r\n\r\n{% endif -%}\r\n{% if VorlageZusatzzeileExportieren -%}\r\n{% capture Dummyfeldname -%}\r\n{% endcapture -%}\r\n{% capture ContentForCsv %}{% if Dummyfeldname != empty %}{{ Dummyfeldname}}{% else %}{% endif %}{% endcapture -%}\r\n{{ ContentForCsv  | Csv }}{% endif -%}\r\n</Header>\r\n<Body>{% comment -%}\r\nDieses Skript wurde automatisch erzeugt. Sie können das Skript über folgende Einstellungen steuern:\r\n{% endcomment -%}\r\n{% assign VorlageKopfzeileExportieren = false -%}\r\n{% assign VorlageZusatzzeileExportieren = false -%}\r\n{% setcsv QuoteChar = '' -%}\r\n{% setcsv EscapeChar = '' -%}\r\n{% setcsv SeparatorChar = ';' -%}\r\n{% setcsv InvalidCharsRegEx = '' -%}\r\n{% setdefault NummerLocale = 'en-US' -%}\r\n{% setdefault NummerFormat = 'F2' -%}\r\n{% comment -%}\r\nUnterhalb dieses Abschnittes sollten nur erfahrene Anwender Änderungen vornehmen.\r\n{% endcomment -%}\r\n{% for paket in Vorgang.Pakete -%}\r\n{% capture Dummyfeldname -%}\r\n{{ Vorgang.Lieferschein.Auftrag.Auftragsnummer }}\\\r\n{% endcapture -%}\r\n{% capture ContentForCsv %}{% if Dummyfeldname != empty %}{{ Dummyfeldname}}{% else %}{% endif %}{% endcapture -%}\r\n{{ ContentForCsv  | Csv }}\r\n{% endfor -%}\r\n</Body></Template>"
      };
      wawi.Save<TVersandExportVorlage>(tversandExportVorlage, false);
      return tversandExportVorlage.Id;
    }

    public enum Columns
    {
      ID,
      Name,
      ContentXml,
      FilenameTemplate,
      ExistingFileAction,
      AdressExportVorlage,
      Expertenmodus,
      PathTemplate,
    }
  }
}
