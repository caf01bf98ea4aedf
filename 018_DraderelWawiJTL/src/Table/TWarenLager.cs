/*
 * Maps the warehouse table column by column and turns its rows into exchange-layer WarenLager
 * objects grouped by country. GetWarenLagerByLand selects every row, converts each one through
 * Convert, and files it under the country that Land.GetLand resolves from the row's Land text.
 * Text accessors substitute an empty string for a null cell, while numeric accessors go through
 * the base class's typed getters. Exceptions are logged as warnings instead of propagating, both
 * per row and around the whole query, so the caller gets back a dictionary that may be empty or
 * partial.
 */
namespace Draderel.Wawi.JTL.Table
{
  using System;
  using System.Collections.Generic;

  using Common.Database;

  using Common.Exchange;
  using Common.Interface;
  using Common.Logging;

  public sealed class TWarenLager : WawiTable, ITransformable<WarenLager>
  {

    /// <summary>
    /// Each member's explicit number is the index passed both to RegisterColumn and to the row
    /// indexer in its property, which is what ties a property to its database column. A new column
    /// needs a member with the next free index plus a matching RegisterColumn call.
    /// </summary>
    public enum Columns
    {
      /// <summary>
      /// ID has no property of its own here; Convert reads it through the inherited Id.
      /// </summary>
      ID = 0,
      Name = 1,
      Kürzel = 2,
      LagerTyp = 3,
      Beschreibung = 4,
      Straße = 5,
      PLZ = 6,
      Ort = 7,
      Land = 8,
      AnsprechpartnerAnrede = 9,
      AnsprechpartnerVorname = 10,
      AnsprechpartnerName = 11,
      AnsprechpartnerTel = 12,
      AnsprechpartnerFax = 13,
      AnsprechpartnerEMail = 14,
      AnsprechpartnerAbteilung = 15,
      Bundesland = 16,
      Firma = 17,
      User = 18,
      Fulfillment = 19,
      LagerplatzVerwaltung = 20,
      AuslieferungsPrio = 21,
      PackStationAktiv = 22,
      Dimension1Name = 23,
      Dimension1Trennzeichen = 24,
      Dimension1Länge = 25,
      Dimension1Typ = 26,
      Dimension2Name = 27,
      Dimension2Trennzeichen = 28,
      Dimension2Länge = 29,
      Dimension2Typ = 30,
      Dimension3Name = 31,
      Dimension3Trennzeichen = 32,
      Dimension3Länge = 33,
      Dimension3Typ = 34,
      Dimension4Name = 35,
      Dimension4Trennzeichen = 36,
      Dimension4Länge = 37,
      Dimension4Typ = 38,
      Dimension5Name = 39,
      Dimension5Trennzeichen = 40,
      Dimension5Länge = 41,
      Dimension5Typ = 42,
      EmpfängerFirma = 43
    }

    public TWarenLager()
      : base(typeof (Columns))
    {
    }

    public override string TableName { get { return "tWarenLager"; } }

    public string Name
    {
      // A null cell reads as an empty string, so callers of this and the other text properties
      // need no null checks. The setter still stores whatever it is given, null included.
      get { return (string) this[(int) Columns.Name] ?? string.Empty; }
      set { this[(int) Columns.Name] = value; }
    }

    public string Kürzel
    {
      get { return (string) this[(int) Columns.Kürzel] ?? string.Empty; }
      set { this[(int) Columns.Kürzel] = value; }
    }

    public string LagerTyp
    {
      get { return (string) this[(int) Columns.LagerTyp] ?? string.Empty; }
      set { this[(int) Columns.LagerTyp] = value; }
    }

    public string Beschreibung
    {
      get { return (string) this[(int) Columns.Beschreibung] ?? string.Empty; }
      set { this[(int) Columns.Beschreibung] = value; }
    }

    public string Straße
    {
      get { return (string) this[(int) Columns.Straße] ?? string.Empty; }
      set { this[(int) Columns.Straße] = value; }
    }

    public string PLZ
    {
      get { return (string) this[(int) Columns.PLZ] ?? string.Empty; }
      set { this[(int) Columns.PLZ] = value; }
    }

    public string Ort
    {
      get { return (string) this[(int) Columns.Ort] ?? string.Empty; }
      set { this[(int) Columns.Ort] = value; }
    }

    public string Land
    {
      get { return (string) this[(int) Columns.Land] ?? string.Empty; }
      set { this[(int) Columns.Land] = value; }
    }

    public string AnsprechpartnerAnrede
    {
      get { return (string) this[(int) Columns.AnsprechpartnerAnrede] ?? string.Empty; }
      set { this[(int) Columns.AnsprechpartnerAnrede] = value; }
    }

    public string AnsprechpartnerVorname
    {
      get { return (string) this[(int) Columns.AnsprechpartnerVorname] ?? string.Empty; }
      set { this[(int) Columns.AnsprechpartnerVorname] = value; }
    }

    public string AnsprechpartnerName
    {
      get { return (string) this[(int) Columns.AnsprechpartnerName] ?? string.Empty; }
      set { this[(int) Columns.AnsprechpartnerName] = value; }
    }

    public string AnsprechpartnerTel
    {
      get { return (string) this[(int) Columns.AnsprechpartnerTel] ?? string.Empty; }
      set { this[(int) Columns.AnsprechpartnerTel] = value; }
    }

    public string AnsprechpartnerFax
    {
      get { return (string) this[(int) Columns.AnsprechpartnerFax] ?? string.Empty; }
      set { this[(int) Columns.AnsprechpartnerFax] = value; }
    }

    public string AnsprechpartnerEMail
    {
      get { return (string) this[(int) Columns.AnsprechpartnerEMail] ?? string.Empty; }
      set { this[(int) Columns.AnsprechpartnerEMail] = value; }
    }

    public string AnsprechpartnerAbteilung
    {
      get { return (string) this[(int) Columns.AnsprechpartnerAbteilung] ?? string.Empty; }
      set { this[(int) Columns.AnsprechpartnerAbteilung] = value; }
    }

    public string Bundesland
    {
      get { return (string) this[(int) Columns.Bundesland] ?? string.Empty; }
      set { this[(int) Columns.Bundesland] = value; }
    }

    public int? Firma
    {
      get { return GetInt32((int) Columns.Firma); }
      set { this[(int) Columns.Firma] = value; }
    }

    public int? User
    {
      get { return GetInt32((int) Columns.User); }
      set { this[(int) Columns.User] = value; }
    }

    /// <summary>
    /// Fulfillment and LagerplatzVerwaltung are read as bytes through GetByte; PackStationAktiv
    /// uses the same getter but is exposed as byte?.
    /// </summary>
    public byte Fulfillment
    {
      get { return GetByte((int) Columns.Fulfillment); }
      set { this[(int) Columns.Fulfillment] = value; }
    }

    public byte LagerplatzVerwaltung
    {
      get { return GetByte((int)Columns.LagerplatzVerwaltung); }
      set { this[(int)Columns.LagerplatzVerwaltung] = value; }
    }

    public int? AuslieferungsPrio
    {
      get { return GetInt32((int)Columns.AuslieferungsPrio); }
      set { this[(int)Columns.AuslieferungsPrio] = value; }
    }

    public byte? PackStationAktiv
    {
      get { return GetByte((int)Columns.PackStationAktiv); }
      set { this[(int)Columns.PackStationAktiv] = value; }
    }

    /// <summary>
    /// Each of the five DimensionN groups repeats the same four fields: name, separator text,
    /// length and type. Length and type are read as nullable 16-bit integers through GetInt16.
    /// </summary>
    public string Dimension1Name
    {
      get { return (string) this[(int) Columns.Dimension1Name] ?? string.Empty; }
      set { this[(int) Columns.Dimension1Name] = value; }
    }

    public string Dimension1Trennzeichen
    {
      get { return (string) this[(int) Columns.Dimension1Trennzeichen] ?? string.Empty; }
      set { this[(int) Columns.Dimension1Trennzeichen] = value; }
    }

    public short? Dimension1Länge
    {
      get { return GetInt16((int) Columns.Dimension1Länge); }
      set { this[(int) Columns.Dimension1Länge] = value; }
    }

    public short? Dimension1Typ
    {
      get { return GetInt16((int) Columns.Dimension1Typ); }
      set { this[(int) Columns.Dimension1Typ] = value; }
    }

    public string Dimension2Name
    {
      get { return (string) this[(int) Columns.Dimension2Name] ?? string.Empty; }
      set { this[(int) Columns.Dimension2Name] = value; }
    }

    public string Dimension2Trennzeichen
    {
      get { return (string) this[(int) Columns.Dimension2Trennzeichen] ?? string.Empty; }
      set { this[(int) Columns.Dimension2Trennzeichen] = value; }
    }

    public short? Dimension2Länge
    {
      get { return GetInt16((int) Columns.Dimension2Länge); }
      set { this[(int) Columns.Dimension2Länge] = value; }
    }

    public short? Dimension2Typ
    {
      get { return GetInt16((int) Columns.Dimension2Typ); }
      set { this[(int) Columns.Dimension2Typ] = value; }
    }

    public string Dimension3Name
    {
      get { return (string) this[(int) Columns.Dimension3Name] ?? string.Empty; }
      set { this[(int) Columns.Dimension3Name] = value; }
    }

    public string Dimension3Trennzeichen
    {
      get { return (string) this[(int) Columns.Dimension3Trennzeichen] ?? string.Empty; }
      set { this[(int) Columns.Dimension3Trennzeichen] = value; }
    }

    public short? Dimension3Länge
    {
      get { return GetInt16((int) Columns.Dimension3Länge); }
      set { this[(int) Columns.Dimension3Länge] = value; }
    }

    public short? Dimension3Typ
    {
      get { return GetInt16((int) Columns.Dimension3Typ); }
      set { this[(int) Columns.Dimension3Typ] = value; }
    }

    public string Dimension4Name
    {
      get { return (string) this[(int) Columns.Dimension4Name] ?? string.Empty; }
      set { this[(int) Columns.Dimension4Name] = value; }
    }

    public string Dimension4Trennzeichen
    {
      get { return (string) this[(int) Columns.Dimension4Trennzeichen] ?? string.Empty; }
      set { this[(int) Columns.Dimension4Trennzeichen] = value; }
    }

    public short? Dimension4Länge
    {
      get { return GetInt16((int) Columns.Dimension4Länge); }
      set { this[(int) Columns.Dimension4Länge] = value; }
    }

    public short? Dimension4Typ
    {
      get { return GetInt16((int) Columns.Dimension4Typ); }
      set { this[(int) Columns.Dimension4Typ] = value; }
    }

    public string Dimension5Name
    {
      get { return (string) this[(int) Columns.Dimension5Name] ?? string.Empty; }
      set { this[(int) Columns.Dimension5Name] = value; }
    }

    public string Dimension5Trennzeichen
    {
      get { return (string) this[(int) Columns.Dimension5Trennzeichen] ?? string.Empty; }
      set { this[(int) Columns.Dimension5Trennzeichen] = value; }
    }

    public short? Dimension5Länge
    {
      get { return GetInt16((int) Columns.Dimension5Länge); }
      set { this[(int) Columns.Dimension5Länge] = value; }
    }

    public short? Dimension5Typ
    {
      get { return GetInt16((int) Columns.Dimension5Typ); }
      set { this[(int) Columns.Dimension5Typ] = value; }
    }

    public string EmpfängerFirma
    {
      get { return (string) this[(int) Columns.EmpfängerFirma] ?? string.Empty; }
      set { this[(int) Columns.EmpfängerFirma] = value; }
    }

    /// <summary>
    /// Binds each enum index to its column. Names with umlauts or ß are registered in
    /// transliterated form, e.g. Kürzel as cKuerzel, Straße as cStrasse, Dimension1Länge as
    /// nDimension1Laenge and EmpfängerFirma as cEmpfaengerFirma.
    /// </summary>
    protected override void RegisterColumns()
    {
      RegisterColumn((int) Columns.ID, "kWarenLager");
      RegisterColumn((int) Columns.Name, "cName");
      RegisterColumn((int) Columns.Kürzel, "cKuerzel");
      RegisterColumn((int) Columns.LagerTyp, "cLagerTyp");
      RegisterColumn((int) Columns.Beschreibung, "cBeschreibung");
      RegisterColumn((int) Columns.Straße, "cStrasse");
      RegisterColumn((int) Columns.PLZ, "cPLZ");
      RegisterColumn((int) Columns.Ort, "cOrt");
      RegisterColumn((int) Columns.Land, "cLand");
      RegisterColumn((int) Columns.AnsprechpartnerAnrede, "cAnsprechpartnerAnrede");
      RegisterColumn((int) Columns.AnsprechpartnerVorname, "cAnsprechpartnerVorname");
      RegisterColumn((int) Columns.AnsprechpartnerName, "cAnsprechpartnerName");
      RegisterColumn((int) Columns.AnsprechpartnerTel, "cAnsprechpartnerTel");
      RegisterColumn((int) Columns.AnsprechpartnerFax, "cAnsprechpartnerFax");
      RegisterColumn((int) Columns.AnsprechpartnerEMail, "cAnsprechpartnerEMail");
      RegisterColumn((int) Columns.AnsprechpartnerAbteilung, "cAnsprechpartnerAbteilung");
      RegisterColumn((int) Columns.Bundesland, "cBundesland");
      RegisterColumn((int) Columns.Firma, "kFirma");
      RegisterColumn((int) Columns.User, "kUser");
      RegisterColumn((int) Columns.Fulfillment, "nFulfillment");
      RegisterColumn((int) Columns.LagerplatzVerwaltung, "nLagerplatzVerwaltung");
      RegisterColumn((int) Columns.AuslieferungsPrio, "nAuslieferungsPrio");
      RegisterColumn((int) Columns.PackStationAktiv, "nPackStationAktiv");
      RegisterColumn((int) Columns.Dimension1Name, "cDimension1Name");
      RegisterColumn((int) Columns.Dimension1Trennzeichen, "cDimension1Trennzeichen");
      RegisterColumn((int) Columns.Dimension1Länge, "nDimension1Laenge");
      RegisterColumn((int) Columns.Dimension1Typ, "nDimension1Typ");
      RegisterColumn((int) Columns.Dimension2Name, "cDimension2Name");
      RegisterColumn((int) Columns.Dimension2Trennzeichen, "cDimension2Trennzeichen");
      RegisterColumn((int) Columns.Dimension2Länge, "nDimension2Laenge");
      RegisterColumn((int) Columns.Dimension2Typ, "nDimension2Typ");
      RegisterColumn((int) Columns.Dimension3Name, "cDimension3Name");
      RegisterColumn((int) Columns.Dimension3Trennzeichen, "cDimension3Trennzeichen");
      RegisterColumn((int) Columns.Dimension3Länge, "nDimension3Laenge");
      RegisterColumn((int) Columns.Dimension3Typ, "nDimension3Typ");
      RegisterColumn((int) Columns.Dimension4Name, "cDimension4Name");
      RegisterColumn((int) Columns.Dimension4Trennzeichen, "cDimension4Trennzeichen");
      RegisterColumn((int) Columns.Dimension4Länge, "nDimension4Laenge");
      RegisterColumn((int) Columns.Dimension4Typ, "nDimension4Typ");
      RegisterColumn((int) Columns.Dimension5Name, "cDimension5Name");
      RegisterColumn((int) Columns.Dimension5Trennzeichen, "cDimension5Trennzeichen");
      RegisterColumn((int) Columns.Dimension5Länge, "nDimension5Laenge");
      RegisterColumn((int) Columns.Dimension5Typ, "nDimension5Typ");
      RegisterColumn((int) Columns.EmpfängerFirma, "cEmpfaengerFirma");
    }

    /// <summary>
    /// Copies only the id, name and country into the exchange object; address, contact, flag and
    /// dimension fields are not carried over.
    /// </summary>
    public WarenLager Convert()
    {
      var result = new WarenLager();

      result.WawiId   = Id;
      result.Name     = Name;
      // The Land property never yields null, so GetLand receives either the stored text or an
      // empty string.
      result.Land     = Common.Interface.Land.GetLand(Land);

      return result;
    }

    /// <summary>
    /// Groups every warehouse row under its resolved country. A failure to convert one row drops
    /// only that row. A failure of the query itself leaves whatever had been grouped so far.
    /// </summary>
    public static Dictionary<Land, List<WarenLager>> GetWarenLagerByLand(DatabaseConnector wawi)
    {
      var result = new Dictionary<Land, List<WarenLager>>();

      try
      {
        // All rows are loaded with no filter.
        var warenlager = wawi.Select<TWarenLager>().Execute();
        foreach (var w in warenlager)
        {
          try
          {
            // The country is resolved here for the dictionary key and again inside Convert for the
            // object, both times from the same Land text, so key and object agree.
            var land = Common.Interface.Land.GetLand(w.Land ?? "Deutschland");
            // A country's list is created on its first warehouse, so only countries that have at
            // least one warehouse appear as keys.
            if (!result.ContainsKey(land))
            {
              result[land] = new List<WarenLager>();
            }
            result[land].Add(w.Convert());
          }
          catch (Exception e)
          {
            // The failing row is skipped and the loop moves on to the next one.
            Log.Warning(e);
          }
        }
      }
      catch (Exception e)
      {
        // Reached when the select or the enumeration throws. Rows grouped before the failure stay
        // in the returned dictionary, which is empty if the select itself failed.
        Log.Warning(e);
      }

      return result;
    }
  }
}
