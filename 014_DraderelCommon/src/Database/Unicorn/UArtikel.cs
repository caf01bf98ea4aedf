/*
 * Keeps the per-shop sync state of articles and their sub-objects as rows of tArtikel, one typed
 * property per column, with Columns ordinals bound to SQL column names. Most static methods find a
 * row by shop, playground mode, Wawi id, sub id and type, create an unsaved one when it is
 * missing, change it in a callback and persist it with unicorn.Save. CheckAction normalizes an
 * incoming change, lets Accept pick the action from the row's upload state and schedules the row.
 * GetAll hands scheduled, unsuppressed rows to the uploader. InProgress, Success and Error write
 * the results back, and Error counts repeats, suppresses retries and sets report flags.
 */
namespace Draderel.Common.Database.Unicorn
{
  using System;
  using System.CodeDom;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text.RegularExpressions;
  using Common.Enums;
  using Exceptions;
  using Interface;
  using Logging;
  using Newtonsoft.Json;
  using Settings;
  using Utils;
  using Draderel.Utils;

  public sealed class UArtikel : UnicornTable
  {
    /// <summary>
    /// Once the same error message has been counted more than this many times on a scheduled row,
    /// Error and CheckAndSetState push SuppressUntil one day ahead instead of using the shop's
    /// SuppressMinutes. With the value 3, the fourth counted repeat is the first to get the
    /// day-long pause.
    /// </summary>
    public const int ErrorRetryThresholdDay = 3;
    /// <summary>
    /// When the stored message equals the new one and ErrorCount is already above this value, the
    /// error handlers set Action to None, so the row stops being picked up as scheduled. With 8,
    /// that happens from the ninth counted error on. Reaching this count also raises the report
    /// flag when mail warnings are on, even if the configured MailWarningTreshold is higher.
    /// </summary>
    public const int ErrorRetryThresholdRemoveSchedule = 8;
    /// <summary>
    /// The Columns enum type passed to the base table class is what links the ordinals used by the
    /// property indexers to the names registered in RegisterColumns.
    /// </summary>
    public UArtikel()
      : base(typeof(Columns))
    {
    }

    public override string TableName => "tArtikel";

    /// <summary>
    /// Reads cell 1, which is the ordinal of Columns.Playground; a null or non-bool cell reads as
    /// false. Lookups compare this column with settings.UsePlayground, so rows written in one mode
    /// are not found by lookups made in the other.
    /// </summary>
    public bool Playground
    {
      get => this[1] as bool? ?? false;
      set => this[1] = value;
    }

    /// <summary>
    /// Together with SubWawiArtId, ShopId, Type and Playground this forms the key that the lookups
    /// use and that DeleteDuplicateEntries groups by. Sub-object rows still hold the Wawi id of the
    /// owning article here.
    /// </summary>
    public long WawiArtId
    {
      get => GetInt64((int)Columns.WawiArtId);
      set => this[(int)Columns.WawiArtId] = value;
    }

    /// <summary>
    /// Main article rows store -1 here, and every main-row lookup filters on it. Sub-object rows
    /// hold the WawiId of the sub-object instead.
    /// </summary>
    public long SubWawiArtId
    {
      get => GetInt64((int)Columns.SubWawiArtId);
      set => this[(int)Columns.SubWawiArtId] = value;
    }

    public string ArtNr
    {
      get => (string)this[(int)Columns.ArtNr];
      set => this[(int)Columns.ArtNr] = value;
    }

    public string Ean
    {
      get => (string)this[(int)Columns.Ean];
      set => this[(int)Columns.Ean] = value;
    }

    /// <summary>
    /// Id of the article on the shop side. IsUploaded treats a value containing RawPrefix,
    /// ArticlePrefix or EmulatedVakoChilds as a placeholder, so such rows count as not uploaded.
    /// </summary>
    public string ShopArtId
    {
      get => (string)this[(int)Columns.ShopArtId];
      set => this[(int)Columns.ShopArtId] = value;
    }

    /// <summary>
    /// Key of the UShop this row belongs to, not an id on the shop side; ShopArtId holds that one.
    /// </summary>
    public long ShopId
    {
      get => GetInt64((int)Columns.ShopId);
      set => this[(int)Columns.ShopId] = value;
    }

    /// <summary>
    /// Holds the class name of the stored object: typeof(Artikel).Name for main rows, otherwise the
    /// runtime type name of the MappingObject. Sub-object lookups use it to tell the different
    /// kinds apart.
    /// </summary>
    public string Type
    {
      get => (string)this[(int)Columns.Type];
      set => this[(int)Columns.Type] = value;
    }

    /// <summary>
    /// Holds the variant definition hash read and written by GetVariantDefinitionHash and
    /// SetVariantDefinitionHash; the article content hash is kept separately in HashArtikel.
    /// </summary>
    public string Hash
    {
      get => (string)this[(int)Columns.Hash];
      set => this[(int)Columns.Hash] = value;
    }

    public ActionValue Action
    {
      get => GetEnum<ActionValue>((int)Columns.Action);
      set => SetEnum((int)Columns.Action, value);
    }

    public StatusValue Status
    {
      get => GetEnum<StatusValue>((int)Columns.Status);
      set => SetEnum((int)Columns.Status, value);
    }

    /// <summary>
    /// ErrorValue.None is stored as a null cell rather than as enum text, so a row without an error
    /// has cError NULL and SQL filters comparing cError with an error kind never match it.
    /// </summary>
    public ErrorValue ErrorType
    {
      get => GetEnum<ErrorValue>((int)Columns.Error);
      set
      {
        if (value == ErrorValue.None)
        {
          this[(int)Columns.Error] = null;
        }
        else
        {
          SetEnum((int)Columns.Error, value);
        }
      }
    }

    public string Message
    {
      get => (string)this[(int)Columns.Message];
      set => this[(int)Columns.Message] = value;
    }

    /// <summary>
    /// HasChanged compares this with the article's LastChange, and the image Filter compares it
    /// with image change dates. ReSchedule and ReUploadAllOfType set it to a fixed past timestamp
    /// so that those comparisons report a change.
    /// </summary>
    public DateTime? LastCheck
    {
      get => (DateTime?)this[(int)Columns.LastCheck];
      set => this[(int)Columns.LastCheck] = value;
    }

    /// <summary>
    /// Save fills this from the article's SonderpreisDatum. Once this moment has passed, HasChanged
    /// reports the article as changed.
    /// </summary>
    public DateTime? LatestNextCheck
    {
      get => (DateTime?)this[(int)Columns.LatestNextCheck];
      set => this[(int)Columns.LatestNextCheck] = value;
    }

    public long Bestand
    {
      get => GetInt64((int)Columns.Bestand);
      set => this[(int)Columns.Bestand] = value;
    }

    public decimal FinalPreis
    {
      get => GetDecimal((int)Columns.FinalPreis);
      set => this[(int)Columns.FinalPreis] = value;
    }

    public long Position
    {
      get => GetInt64((int)Columns.Position);
      set => this[(int)Columns.Position] = value;
    }

    /// <summary>
    /// While this lies in the future, scheduled-row queries that add the suppress condition skip
    /// the row, and Accept refuses Mod and quick mods for it. Null means not suppressed.
    /// </summary>
    public DateTime? SuppressUntil
    {
      get => (DateTime?)this[(int)Columns.SuppressUntil];
      set => this[(int)Columns.SuppressUntil] = value;
    }

    public DateTime? LastProcess
    {
      get => (DateTime?)this[(int)Columns.LastProcess];
      set => this[(int)Columns.LastProcess] = value;
    }

    public long ErrorCount
    {
      get => GetInt64((int)Columns.ErrorCount);
      set => this[(int)Columns.ErrorCount] = value;
    }

    /// <summary>
    /// Stored as JSON array text. A null cell gives an empty list, and unparsable text is logged
    /// and also gives an empty list. A stored JSON null, written when null was assigned,
    /// deserializes to null, which is why callers test ErrorCodes for null.
    /// </summary>
    public List<long> ErrorCodes
    {
      get
      {
        var list = new List<long>();
        try
        {
          var stringData = (string)this[(int)Columns.ErrorCodes];
          if (stringData != null)
          {
            list = JsonConvert.DeserializeObject<List<long>>(stringData);
          }
        }
        catch (System.Exception ex)
        {
          Log.Warning(ex);
        }

        return list;
      }

      // A list of 12 and 34 is stored as [12,34]; assigning null stores the text null.
      set => this[(int)Columns.ErrorCodes] = JsonConvert.SerializeObject(value);
    }

    /// <summary>
    /// JsonIgnore keeps this property out of Newtonsoft serialization of a UArtikel; the database
    /// column is still read and written through the indexer.
    /// </summary>
    [JsonIgnore]
    public string HashArtikel
    {
      get => (string)this[(int)Columns.HashArtikel];
      set => this[(int)Columns.HashArtikel] = value;
    }

    /// <summary>
    /// Stored as flag names joined with ';', so UploadReport and ReportUploaded become
    /// "UploadReport;ReportUploaded", and the getter splits on ';' and parses each name back into
    /// an ArtikelFlag. Each get builds a new set, so changing the returned set alone changes
    /// nothing. The result has to be assigned back, as AddFlag and ClearFlag do.
    /// </summary>
    public HashSet<ArtikelFlag> Flags
    {
      get => Option<string>.Create((string)this[(int)Columns.Flags])
              .Map(s => s.Split(';'))
              .Unflatten()
              .ParseEnum<string, ArtikelFlag>()
              .Flatten()
              .ToHashSet();
      set => this[(int)Columns.Flags] = value.ToList().Implode(";");
    }

    public DateTime? LastError
    {
      get => (DateTime?)this[(int)Columns.LastError];
      set => this[(int)Columns.LastError] = value;
    }

    /// <summary>
    /// Success and Error copy this from the article. When it is set, ToArtikel gives the rebuilt
    /// article an empty Artikel as Parent.
    /// </summary>
    public bool Emulated
    {
      get => this[(int)Columns.Emulated] as bool? ?? false;
      set => this[(int)Columns.Emulated] = value;
    }

    public string ScheduledReason
    {
      get => (string)this[(int)Columns.ScheduledReason];
      set => this[(int)Columns.ScheduledReason] = value;
    }

    public string InactiveReason
    {
      get => (string)this[(int)Columns.InactiveReason];
      set => this[(int)Columns.InactiveReason] = value;
    }

    public string PortalId
    {
      get => (string)this[(int)Columns.PortalId];
      set => this[(int)Columns.PortalId] = value;
    }

    /// <summary>
    /// Part of the filter in GetFromEan and of the conflict test in EanExists. New rows start as
    /// Condition.neu, and Save copies the article's condition over it.
    /// </summary>
    public Condition Condition
    {
      get => GetEnum<Condition>((int)Columns.Condition);
      set => SetEnum((int)Columns.Condition, value);
    }

    /// <summary>
    /// Option1 and Option2 are free-text slots that SetOption, HasOption and GetOption address
    /// through OptionNumber.
    /// </summary>
    public string Option1
    {
      get => (string)this[(int)Columns.Option1];
      set => this[(int)Columns.Option1] = value;
    }

    public string Option2
    {
      get => (string)this[(int)Columns.Option2];
      set => this[(int)Columns.Option2] = value;
    }

    /// <summary>
    /// RemovePortalIdSyncFlag resets this column to 0 for every row at once.
    /// </summary>
    public bool PortalIdSync
    {
      get => this[(int)Columns.PortalIdSync] as bool? ?? false;
      set => this[(int)Columns.PortalIdSync] = value;
    }

    /// <summary>
    /// Ordinals double as cell indices, and the Playground getter reads index 1 directly. New
    /// columns therefore go after PortalIdSync and before the aliases, and each needs a matching
    /// RegisterColumn call. The last three members are aliases that share the value of an earlier
    /// member and so name the same column.
    /// </summary>
    public enum Columns
    {
      ID,
      Playground,
      WawiArtId,
      SubWawiArtId,
      ArtNr,
      Ean,
      ShopArtId,
      ShopId,
      Type,
      Action,
      Status,
      Error,
      Message,
      LastCheck,
      LatestNextCheck,
      Hash,
      Bestand,
      FinalPreis,
      Position,
      SuppressUntil,
      LastProcess,
      ErrorCount,
      ErrorCodes,
      HashArtikel,
      Flags,
      LastError,
      Emulated,
      ScheduledReason,
      InactiveReason,
      PortalId,
      Condition,
      Option1,
      Option2,
      PortalIdSync,
      ObjectClass = Type,
      kArtikel = WawiArtId,
      nModulo = WawiArtId,
    }

    /// <summary>
    /// Only Option1 and Option2, and the aliases that share their values, have cases in SetOption,
    /// HasOption and GetOption. For parentWawiId or eanWawiId, SetOption writes neither slot,
    /// HasOption returns false and GetOption returns null.
    /// </summary>
    public enum OptionNumber
    {
      Option1,
      Option2,
      parentWawiId,
      eanWawiId,
      Eigenschaft1 = Option1,
      CdiscountImportId = Option2,
    }

    /// <summary>
    /// Binds each ordinal to its SQL column name. The aliases at the end of Columns share ordinals
    /// and need no entry of their own.
    /// </summary>
    protected override void RegisterColumns()
    {
      this.RegisterColumn((int)Columns.ID, "kId");
      this.RegisterColumn((int)Columns.Playground, "bPlayground");
      this.RegisterColumn((int)Columns.WawiArtId, "kWawiArtId");
      this.RegisterColumn((int)Columns.SubWawiArtId, "kSubWawiArtId");
      this.RegisterColumn((int)Columns.ArtNr, "cArtNr");
      this.RegisterColumn((int)Columns.Ean, "cEan");
      this.RegisterColumn((int)Columns.ShopArtId, "cShopArtId");
      this.RegisterColumn((int)Columns.ShopId, "kShopId");
      this.RegisterColumn((int)Columns.Type, "cType");
      this.RegisterColumn((int)Columns.Action, "cAction");
      this.RegisterColumn((int)Columns.Status, "cStatus");
      this.RegisterColumn((int)Columns.Error, "cError");
      this.RegisterColumn((int)Columns.Message, "cMessage");
      this.RegisterColumn((int)Columns.LastCheck, "dLastCheck");
      this.RegisterColumn((int)Columns.LatestNextCheck, "dLatestNextCheck");
      this.RegisterColumn((int)Columns.Hash, "cHash");
      this.RegisterColumn((int)Columns.Bestand, "kBestand");
      this.RegisterColumn((int)Columns.FinalPreis, "fFinalPreis");
      this.RegisterColumn((int)Columns.Position, "kPosition");
      this.RegisterColumn((int)Columns.SuppressUntil, "dSuppressUntil");
      this.RegisterColumn((int)Columns.LastProcess, "dLastProcess");
      this.RegisterColumn((int)Columns.ErrorCount, "kErrorCount");
      this.RegisterColumn((int)Columns.ErrorCodes, "cErrorCodes");
      this.RegisterColumn((int)Columns.HashArtikel, "cHashArtikel");
      this.RegisterColumn((int)Columns.Flags, "cFlags");
      this.RegisterColumn((int)Columns.LastError, "dLastError");
      this.RegisterColumn((int)Columns.Emulated, "bEmulated");
      this.RegisterColumn((int)Columns.ScheduledReason, "cScheduledReason");
      this.RegisterColumn((int)Columns.InactiveReason, "cInactiveReason");
      this.RegisterColumn((int)Columns.PortalId, "cPortalId");
      this.RegisterColumn((int)Columns.Condition, "cCondition");
      this.RegisterColumn((int)Columns.Option1, "cOption1");
      this.RegisterColumn((int)Columns.Option2, "cOption2");
      this.RegisterColumn((int)Columns.PortalIdSync, "bPortalIdSync");
    }

    /// <summary>
    /// When originArtikel is given, that same object is filled and returned, so its earlier values
    /// of the copied fields are overwritten; otherwise a new Artikel is built. ShopArtId goes into
    /// ShopId and Bestand into LagerbestandWawi. An emulated row gets an empty Artikel as Parent,
    /// so its Parent is not null.
    /// </summary>
    public Artikel ToArtikel(Artikel originArtikel = null)
    {
      var article = originArtikel ?? new Artikel();
      article.WawiId = this.WawiArtId;
      article.Ean = this.Ean;
      article.ShopId = this.ShopArtId;
      article.Action = this.Action;
      article.Status = this.Status;
      article.Message = this.Message;
      article.LagerbestandWawi = this.Bestand;
      if (this.Emulated)
      {
        article.Parent = new Artikel();
      }

      return article;
    }

    /// <summary>
    /// Unlike ToArtikel, this uses SubWawiArtId as the WawiId and always builds a new Artikel.
    /// </summary>
    public Artikel ToSubArtikel()
    {
      return new Artikel
      {
        WawiId = this.SubWawiArtId,
        ShopId = this.ShopArtId,
        Action = this.Action,
        Status = this.Status,
        Message = this.Message,
        LagerbestandWawi = this.Bestand
      };
    }

    /// <summary>
    /// Generic form for sub-object types. T needs a parameterless constructor, and stock is not
    /// copied, unlike in the non-generic version.
    /// </summary>
    public T ToSubArtikel<T>()
      where T : MappingObject, new()
    {
      var subArtikel = new T
      {
        ShopId = this.ShopArtId,
        WawiId = this.SubWawiArtId,
        Action = this.Action,
        Status = this.Status,
        Message = this.Message,
      };
      return subArtikel;
    }

    /// <summary>
    /// Writes Type, WawiArtId, SubWawiArtId, Status and Message in that order; a main row reads
    /// like Artikel(42,-1) [Uploaded]: followed by its message.
    /// </summary>
    public override string ToString()
    {
      return string.Format("{0}({1},{2}) [{3}]: {4}", this.Type, this.WawiArtId, this.SubWawiArtId, this.Status, this.Message);
    }

    /// <summary>
    /// Resets bPortalIdSync in one statement on every row of every shop and both playground modes,
    /// run through ExceptionUtils.DoCatched.
    /// </summary>
    public static void RemovePortalIdSyncFlag(DatabaseConnector unicorn)
    {
      ExceptionUtils.DoCatched(() => unicorn.Execute("UPDATE tArtikel SET bPortalIdSync = 0"));
    }

    /// <summary>
    /// Matches the code as a substring in the JSON list, so one code can also match longer codes
    /// containing it. Only rows of this shop and its current playground setting are returned.
    /// </summary>
    public static List<UArtikel> WithError(DatabaseConnector unicorn, UShop shop, ItemError error)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      return unicorn
             .Select<UArtikel>()
             .Where(Columns.Playground, settings.UsePlayground)
             .Where(Columns.ShopId, shop.Id)
             .Where(Columns.ErrorCodes, "like", TextUtils.Fmt("%{0}%", error.Code)).Execute();
    }

    /// <summary>
    /// Matches the message text by substring within one shop, without a playground filter. With
    /// considerSuppressDate, only rows whose suppression has ended or was never set are returned.
    /// Result lists longer than two are shuffled.
    /// </summary>
    public static List<UArtikel> WithError(DatabaseConnector unicorn, UShop shop, string errorMessage, bool considerSuppressDate = false)
    {
      var action = unicorn.Select<UArtikel>()
                          .Where(Columns.ShopId, shop.Id)
                          .Where(Columns.Message, "like", TextUtils.Fmt("%{0}%", errorMessage));
      if (considerSuppressDate)
      {
        // The parenthesis opened in the first raw fragment and closed in the second keep the OR
        // inside one group, so it cannot loosen the shop and message conditions joined before it.
        action.WhereRaw("AND (", Columns.SuppressUntil, "IS NULL")
              .WhereRaw("OR", Columns.SuppressUntil, "<= GETDATE())");
      }

      var result = action.Execute();
      if (result != null)
      {
        if (result.Count > 2)
        {
          // don't try first ten all the time
          result.Shuffle();
        }
      }

      return result;
    }

    /// <summary>
    /// Goes through Update, so the row is created if it is missing and is saved afterwards. The
    /// flag set is read, extended and assigned back, and adding a flag that is already present
    /// leaves the set as it was. LastProcess is set to now. SuppressUntil changes only when a value
    /// is passed, so null keeps any existing suppression.
    /// </summary>
    public static void AddFlag(DatabaseConnector unicorn, UShop shop, Artikel artikel, ArtikelFlag flag, DateTime? suppressUntil)
    {
      Update(
        unicorn,
        shop,
        artikel,
        uArtikel =>
        {
          uArtikel.Flags = uArtikel.Flags.Update(o => o.Add(flag));
          uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
          uArtikel.LastProcess = DateTime.Now;
          if (suppressUntil.HasValue)
          {
            uArtikel.SuppressUntil = suppressUntil;
          }
        },
        $"uArtikel.{nameof(AddFlag)}()");
    }

    /// <summary>
    /// Runs two separate saves. ClearFlags empties the set, then AddFlag writes the single new flag
    /// together with LastProcess and the optional suppression.
    /// </summary>
    public static void OverwriteFlags(DatabaseConnector unicorn, UShop shop, Artikel artikel, ArtikelFlag flag, DateTime? suppressUntil = null)
    {
      ClearFlags(unicorn, shop, artikel);
      AddFlag(unicorn, shop, artikel, flag, suppressUntil);
    }

    /// <summary>
    /// When no row exists, GetOrCreate returns an unsaved new row, so an unknown article is
    /// answered from an empty row and nothing is written.
    /// </summary>
    public static bool HasFlag(DatabaseConnector unicorn, UShop shop, Artikel artikel, ArtikelFlag flag)
    {
      var uArtikel = GetOrCreate(unicorn, shop, artikel);
      return uArtikel != null && uArtikel.Flags.Contains(flag);
    }

    /// <summary>
    /// The null-conditional makes a missing row count as having no flags. Otherwise the result is
    /// true when the stored set has at least one flag.
    /// </summary>
    public static bool HasAnyFlag(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var uArtikel = GetOrCreate(unicorn, shop, artikel);
      return uArtikel?.Flags.Count > 0;
    }

    /// <summary>
    /// Matches the flag name by substring in the ';'-joined text, so a flag whose name contains
    /// another flag's name is found by both searches. No playground filter is applied.
    /// considerSuppressDate and the shuffling work as in WithError.
    /// </summary>
    public static List<UArtikel> WithFlag(DatabaseConnector unicorn, UShop shop, ArtikelFlag flag, bool considerSuppressDate = false)
    {
      var action = unicorn.Select<UArtikel>()
                          .Where(Columns.ShopId, shop.Id)
                          .Where(Columns.Flags, "like", TextUtils.Fmt("%{0}%", flag));
      if (considerSuppressDate)
      {
        action.WhereRaw("AND (", Columns.SuppressUntil, "IS NULL")
              .WhereRaw("OR", Columns.SuppressUntil, "<= GETDATE())");
      }

      var result = action.Execute();
      if (result != null)
      {
        if (result.Count > 2)
        {
          // don't try first ten all the time
          result.Shuffle();
        }
      }

      return result;
    }

    /// <summary>
    /// Adds first and clears second, each with its own save. If from and to are the same flag, the
    /// clear runs last and the flag ends up removed.
    /// </summary>
    public static void ReplaceFlag(DatabaseConnector unicorn, UShop shop, Artikel artikel, ArtikelFlag from, ArtikelFlag to, DateTime? suppressUntil)
    {
      AddFlag(unicorn, shop, artikel, to, suppressUntil);
      ClearFlag(unicorn, shop, artikel, from);
    }

    /// <summary>
    /// Unlike AddFlag, this leaves LastProcess and SuppressUntil untouched; only the flag set and
    /// LastCheck change.
    /// </summary>
    public static void ClearFlag(DatabaseConnector unicorn, UShop shop, Artikel artikel, ArtikelFlag flag)
    {
      Update(
        unicorn,
        shop,
        artikel,
        uArtikel =>
        {
          uArtikel.Flags = uArtikel.Flags.Update(o => o.Remove(flag));
          uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
        },
        $"uArtikel.{nameof(ClearFlag)}()");
    }

    /// <summary>
    /// One raw UPDATE covers all main rows of the shop in both playground modes. The whole flag
    /// text is replaced by the single flag name, and any suppression is lifted. Failures are logged
    /// as warnings and not rethrown.
    /// </summary>
    public static void ClearAndSetFlag(DatabaseConnector unicorn, UShop shop, ArtikelFlag flag)
    {
      try
      {
        unicorn.Execute($"UPDATE tArtikel SET cFlags = '{flag}', dSuppressUntil = null WHERE cType = '{nameof(Artikel)}' AND kShopId = {shop.Id}");
      }
      catch (Exception e)
      {
        Log.Warning(e);
      }
    }

    /// <summary>
    /// Assigns an empty set through the setter and refreshes LastCheck, all in one save.
    /// </summary>
    public static void ClearFlags(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      Update(
        unicorn,
        shop,
        artikel,
        uArtikel =>
        {
          uArtikel.Flags = new HashSet<ArtikelFlag>();
          uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
        },
        $"uArtikel.{nameof(ClearFlags)}()");
    }

    /// <summary>
    /// Writes the text into the slot chosen by number, overwriting what was there. LastProcess is
    /// set to now, and SuppressUntil is replaced only when a value is given.
    /// </summary>
    public static void SetOption(DatabaseConnector unicorn, UShop shop, Artikel artikel, OptionNumber number, string option, DateTime? suppressUntil = null)
    {
      Update(
        unicorn,
        shop,
        artikel,
        uArtikel =>
        {
          switch (number)
          {
            case OptionNumber.Option1:
              uArtikel.Option1 = option;
              break;
            case OptionNumber.Option2:
              uArtikel.Option2 = option;
              break;
          }

          uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
          uArtikel.LastProcess = DateTime.Now;
          if (suppressUntil.HasValue)
          {
            uArtikel.SuppressUntil = suppressUntil;
          }
        },
        $"uArtikel.{nameof(SetOption)}()");
    }

    /// <summary>
    /// Empty or missing option text returns false before any database access. The match is a
    /// substring test, so asking for "12" is true when the slot holds "123". A null slot counts as
    /// empty.
    /// </summary>
    public static bool HasOption(DatabaseConnector unicorn, UShop shop, Artikel artikel, OptionNumber number, string option)
    {
      if (!option.HasContent())
      {
        return false;
      }

      var uArtikel = GetOrCreate(unicorn, shop, artikel);
      if (uArtikel == null)
      {
        return false;
      }

      switch (number)
      {
        case OptionNumber.Option1:
          return (uArtikel.Option1 ?? string.Empty).Contains(option);

        case OptionNumber.Option2:
          return (uArtikel.Option2 ?? string.Empty).Contains(option);

        default:
          return false;
      }
    }

    /// <summary>
    /// Looks the row up without creating one. A missing row, an OptionNumber without a case, or a
    /// failure (which is logged) all give null.
    /// </summary>
    public static string GetOption(DatabaseConnector unicorn, UShop shop, Artikel artikel, OptionNumber number)
    {
      try
      {
        var uArtikel = GetFromWawiId(unicorn, shop, artikel);
        switch (number)
        {
          case OptionNumber.Option1:
            return uArtikel?.Option1;

          case OptionNumber.Option2:
            return uArtikel?.Option2;
        }
      }
      catch (Exception e)
      {
        Log.Warning(e);
      }

      return null;
    }

    /// <summary>
    /// True when a main row of this shop and playground mode carries the article's ArtikelNummer;
    /// the article's own row is not excluded.
    /// </summary>
    public static bool ArtNrExists(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      return GetFromArtNr(unicorn, shop, artikel) != null;
    }

    /// <summary>
    /// Only other articles count. A row with the same EAN is a conflict when its Wawi id differs
    /// from the article's and its condition matches. The article's own row alone, or no row at all,
    /// gives false.
    /// </summary>
    public static bool EanExists(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var uArtikel = GetFromEan(unicorn, shop, artikel);
      if (uArtikel == null || uArtikel.Count == 0)
      {
        return false;
      }

      foreach (var article in uArtikel)
      {
        if (article.WawiArtId != artikel.WawiId && article.Condition == artikel.Condition)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Stores ArtikelNummer, Ean and PortalId plus LastCheck, creating the row if needed. source
    /// defaults to a text naming this method.
    /// </summary>
    public static void Save(DatabaseConnector unicorn, UShop shop, Artikel artikel, string source = null)
    {
      Update(
        unicorn,
        shop,
        artikel,
        uArtikel =>
        {
          uArtikel.ArtNr = artikel.ArtikelNummer;
          uArtikel.Ean = artikel.Ean;
          uArtikel.PortalId = artikel.PortalId;
          uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
        },
        source ?? $"unknown from {nameof(Save)}()");
    }

    /// <summary>
    /// Reads ArtNr and Ean back into the article, but only when both are stored; otherwise the
    /// article is left unchanged and false is returned. For a missing row, the check runs on an
    /// unsaved new row, which has neither value.
    /// </summary>
    public static bool Load(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var uArtikel = GetOrCreate(unicorn, shop, artikel);
      if (!uArtikel.ArtNr.HasContent() || !uArtikel.Ean.HasContent())
      {
        return false;
      }

      artikel.ArtikelNummer = uArtikel.ArtNr;
      artikel.Ean = uArtikel.Ean;
      return true;
    }

    /// <summary>
    /// Never creates a row. A missing row, or a failed lookup (logged as a warning), counts as not
    /// in progress.
    /// </summary>
    public static bool IsArtikelInProgress(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      try
      {
        var uArtikel = GetFromWawiId(unicorn, shop, artikel);
        if (uArtikel != null)
        {
          return uArtikel.Status == StatusValue.InProgress;
        }
      }
      catch (Exception ex)
      {
        Log.Warning(ex);
      }

      return false;
    }

    /// <summary>
    /// Changes only existing rows; the InProgress overload without a sub-object creates the row
    /// when it is missing.
    /// </summary>
    public static void SetArtikelInProgress(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      try
      {
        var uArtikel = GetFromWawiId(unicorn, shop, artikel);
        if (uArtikel != null)
        {
          uArtikel.Status = StatusValue.InProgress;
          unicorn.Save(uArtikel);
        }
      }
      catch (Exception ex)
      {
        Log.Warning(ex);
      }
    }

    /// <summary>
    /// Moves only InProgress rows back to Scheduled. Rows in any other status are left alone, so
    /// calling this after Success or Error keeps their result.
    /// </summary>
    public static void RemoveArtikelInProgress(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      try
      {
        var uArtikel = GetFromWawiId(unicorn, shop, artikel);
        if (uArtikel != null && uArtikel.Status == StatusValue.InProgress)
        {
          uArtikel.Status = StatusValue.Scheduled;
          unicorn.Save(uArtikel);
        }
      }
      catch (Exception ex)
      {
        Log.Warning(ex);
      }
    }

    /// <summary>
    /// Runs two stored procedures for the shop, each in its own try block, so a failure in the
    /// first is logged and the second still runs.
    /// </summary>
    public static void SetArtikelModForOtherType(DatabaseConnector unicorn, UShop shop)
    {
      try
      {
        Unicorn.Procedures.Unicorn.SetArtikelMod(unicorn, shop.Id);
      }
      catch (Exception ex)
      {
        Log.Warning(ex);
      }

      try
      {
        Unicorn.Procedures.Unicorn.SetArtikelModVariants(unicorn, shop.Id);
      }
      catch (Exception ex)
      {
        Log.Warning(ex);
      }
    }

    /// <summary>
    /// Calls the SetModScheduled procedure for the whole shop; failures are logged as warnings.
    /// </summary>
    public static void SetArtikelMod(DatabaseConnector unicorn, UShop shop)
    {
      try
      {
        Unicorn.Procedures.Unicorn.SetModScheduled(unicorn, shop.Id);
      }
      catch (Exception ex)
      {
        Log.Warning(ex);
      }
    }

    /// <summary>
    /// Calls the same procedure, narrowed to one article by its Wawi id.
    /// </summary>
    public static void SetArtikelMod(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      try
      {
        Unicorn.Procedures.Unicorn.SetModScheduled(unicorn, shop.Id, artikel.WawiId);
      }
      catch (Exception ex)
      {
        Log.Warning(ex);
      }
    }

    /// <summary>
    /// For each row of the VSonderpreisDatum view, Accept with Mod decides the new action. An
    /// uploaded row gets Mod unless it is in progress or suppressed, and a row that does not count
    /// as uploaded gets Add. Accepted rows are scheduled with suppression lifted. A failing row is
    /// skipped without stopping the rest, and a failing view query ends the run silently.
    /// </summary>
    public static void CheckSonderPreisDatum(DatabaseConnector unicorn)
    {
      try
      {
        var todoList = unicorn.Select<Views.VSonderpreisDatum>().Execute();
        foreach (var todo in todoList)
        {
          try
          {
            var uArtikel = todo.ToUArtikel();
            var actionAdd = Accept(uArtikel, ActionValue.Mod);
            if (actionAdd != ActionValue.None)
            {
              uArtikel.Action = actionAdd;
              uArtikel.Status = StatusValue.Scheduled;
              uArtikel.ScheduledReason = $"{nameof(UArtikel)}.{nameof(CheckSonderPreisDatum)}";
              uArtikel.SuppressUntil = null;
              unicorn.Save(uArtikel);
            }
          }
          catch
          {
            // ignore
          }
        }
      }
      catch
      {
        // ignore
      }
    }

    /// <summary>
    /// Acts only when Accept turns the action into Del, which happens only for Del on an uploaded
    /// row that is not in progress. Inactive, or Del on a row that is not uploaded, leaves the row
    /// unchanged. HashArtikel is overwritten with fixed text in place of a content hash.
    /// </summary>
    public static void CheckAndSetToDelete(DatabaseConnector unicorn, UShop shop, Artikel artikel, ActionValue action, string caller = "")
    {
      var uArtikel = GetOrCreate(unicorn, shop, artikel);
      var actionDel = Accept(uArtikel, action);
      if (actionDel == ActionValue.Del)
      {
        uArtikel.Action = actionDel;
        uArtikel.Status = StatusValue.Scheduled;
        uArtikel.ScheduledReason = $"{(caller.HasContent() ? caller + " :" : string.Empty)}{nameof(UArtikel)}.{nameof(CheckAndSetToDelete)}";
        uArtikel.SuppressUntil = null;
        uArtikel.HashArtikel = "modified for deleting article";
        uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
        unicorn.Save(uArtikel);
      }
    }

    /// <summary>
    /// Returns the action actually scheduled, or None. Without a passed uArtikel, the row is loaded
    /// or created, its LastCheck refreshed and its variant rows given the incoming action first; a
    /// passed uArtikel skips all of that. Variant children without emulation support are handed to
    /// UVariant.CheckAction, and its result is returned.
    /// </summary>
    public static ActionValue CheckAction(DatabaseConnector unicorn, UShop shop, Artikel artikel, bool maxArtikelLimitReached, ActionValue action, bool useShopInsteadOfTrigger, bool supportsVariantEmulation, bool allowErrorRemoving = true, UArtikel uArtikel = null, string caller = "")
    {
      // Change-cache statuses are mapped first, so the rest of the method and Accept see only the
      // regular action values.
      action = FromChangeCache(action);
      var actualAction = ActionValue.None;
      if (uArtikel == null)
      {
        // Applies only to a variant child (IsVako with a Parent) when useShopInsteadOfTrigger is
        // set. With emulation support, the child is treated as its own article row. Without it, a
        // VakoArtikel built from the parent and carrying the child's Wawi id goes to UVariant, and
        // no tArtikel row is touched.
        if (useShopInsteadOfTrigger && artikel.Parent != null && artikel.IsVako)
        {
          if (supportsVariantEmulation)
          {
            // The local uArtikel is read before Update loads the row again, refreshes LastCheck
            // and saves, so the local copy does not hold that new LastCheck.
            uArtikel = GetOrCreate(unicorn, shop, artikel);
            Update(
              unicorn,
              shop,
              artikel,
              uA =>
              {
                uA.LastCheck = artikel.LastCheck ?? DateTime.Now;
              },
              $"uArtikel.{nameof(CheckAction)}(useShopInsteadOfTrigger)");
          }
          else
          {
            var vako = artikel.Parent != null ? new VakoArtikel(artikel.Parent) : new VakoArtikel();
            vako.WawiId = artikel.WawiId;
            return UVariant.CheckAction(unicorn, shop, vako, action);
          }
        }
        else
        {
          uArtikel = GetOrCreate(unicorn, shop, artikel);
          Update(
            unicorn,
            shop,
            artikel,
            uA =>
            {
              uA.LastCheck = artikel.LastCheck ?? DateTime.Now;
            },
            $"uArtikel.{nameof(CheckAction)}(!useShopInsteadOfTrigger)");
        }

        // Every variant row gets the incoming action before Accept has run. Failures here are
        // ignored, so the main article is still handled.
        try
        {
          var vakoArtikels = UVariant.GetAll(unicorn, shop, artikel);
          if (vakoArtikels != null && vakoArtikels.Count > 0)
          {
            foreach (var vako in vakoArtikels)
            {
              UVariant.CheckAction(unicorn, shop, vako, action);
            }
          }
        }
        catch
        {
          // ignore
        }
      }

      // avoid empty add if resetting article
      if (action == ActionValue.Add && uArtikel.Action == ActionValue.None && uArtikel.Status == StatusValue.Uploaded)
      {
        // A row in Status Uploaded with no pending action only gets Action Add written. Its status
        // is left as it is, and actualAction is never assigned on this path, so None is returned.
        uArtikel.Action = ActionValue.Add;
        unicorn.Save(uArtikel);
      }
      else
      {
        // Accept decides the effective action from the row's upload state; see its decision table
        // below.
        actualAction = Accept(uArtikel, action);
        if (actualAction != ActionValue.None)
        {
          // An Add while the uploaded-article limit is reached is not scheduled normally.
          // SetSuppressedByUploadedLimit parks the row for an hour, and None is returned. Both
          // operands of & are plain bools, so evaluating both has no side effects.
          if (actualAction == ActionValue.Add & maxArtikelLimitReached)
          {
            SetSuppressedByUploadedLimit(
              unicorn,
              shop,
              artikel,
              $"{(caller.HasContent() ? caller + " :" : string.Empty)}{nameof(UArtikel)}.CheckAktion");
            return ActionValue.None;
          }

          // Schedules the accepted action and lifts suppression. With allowErrorRemoving false,
          // the stored message and error codes survive, so a later Error call can still compare
          // the message and continue its count.
          Update(
            unicorn,
            shop,
            artikel,
            uA =>
            {
              uA.Action = actualAction;
              uA.Status = StatusValue.Scheduled;
              uA.ScheduledReason = $"{(caller.HasContent() ? caller + " :" : string.Empty)}{nameof(UArtikel)}.CheckAktion: ActualAction was not <none> and not (<add> and maxArtikelLimitReached)";
              if (allowErrorRemoving)
              {
                uA.Message = null;
              }
              uA.SuppressUntil = null;
              if (allowErrorRemoving)
              {
                uA.ErrorCount = uA.ErrorCount;
              }
              if (allowErrorRemoving)
              {
                uA.ErrorCodes = new List<long>();
              }
            },
            $"uArtikel.{nameof(CheckAction)}(actualAction != None)");

          // Variant rows now get the accepted action rather than the raw one. This loop has no try
          // block, so a failure here reaches the caller after the main row has already been saved.
          var vakoArtikels = UVariant.GetAll(unicorn, shop, artikel);
          if (vakoArtikels != null)
          {
            foreach (var vako in vakoArtikels)
            {
              UVariant.CheckAction(unicorn, shop, vako, actualAction);
            }
          }

          // CheckAndSetToDelete changes something only for Del on an uploaded row, so for Inactive
          // this call leaves the row as written above.
          if (actualAction == ActionValue.Inactive || actualAction == ActionValue.Del)
          {
            CheckAndSetToDelete(unicorn, shop, artikel, actualAction, caller);
          }
        }
        else
        {
          // article was never uploaded or no changes are detected
          if (action == ActionValue.Inactive)
          {
            // will be cleaned in CheckScheduledArtikel() if never uploaded
            actualAction = ActionValue.Inactive;
            // Reached when Accept refused Inactive, which happens for rows that do not count as
            // uploaded and for rows in progress. The row keeps Inactive as its action. A row that
            // counts as uploaded is scheduled, and any other row is marked Uploaded so the
            // scheduler does not pick it up. Error counters are reset to 0 here when that is
            // allowed.
            Update(
              unicorn,
              shop,
              artikel,
              uA =>
              {
                uA.Action = actualAction;
                uA.InactiveReason = artikel.InactiveReason;
                // IsUploaded runs after Action was set to Inactive, so its Add-or-None rule cannot
                // apply and only a real ShopArtId makes the row count as uploaded. An empty
                // ShopArtId therefore gives Status Uploaded.
                uA.Status = uA.IsUploaded() ? StatusValue.Scheduled : StatusValue.Uploaded;
                uA.LastProcess = DateTime.Now;
                if (allowErrorRemoving)
                {
                  uA.Message = null;
                }
                uA.SuppressUntil = null;
                if (allowErrorRemoving)
                {
                  uA.ErrorCount = 0;
                }
                if (allowErrorRemoving)
                {
                  uA.ErrorCodes = new List<long>();
                }
              },
              $"uArtikel.{nameof(CheckAction)}(action == Inactive)");

            // try to remove article information
            CheckAndSetToDelete(unicorn, shop, artikel, actualAction, caller);
            return actualAction;
          }
          else if (action == ActionValue.Del)
          {
            // is not called by scheduling itself, otherwise it always would be set as scheduled
            actualAction = ActionValue.Del;
            // A row that does not count as uploaded has nothing on the shop side to remove, so the
            // row and its mapping are deleted directly. An uploaded row in progress is kept, and
            // CheckAndSetToDelete also skips it because Accept refuses rows in progress.
            if (!uArtikel.IsUploaded())
            {
              // delete because of no possible upload failures
              Delete(unicorn, shop, artikel);
            }

            // try to remove article information
            CheckAndSetToDelete(unicorn, shop, artikel, actualAction, caller);

            return actualAction;
          }
          else if (uArtikel.Status != StatusValue.Scheduled)
          {
            // only skip if the article is not in process
            Update(
               unicorn,
               shop,
               artikel,
               uA =>
               {
                 // Reached when Accept refused an action that is neither Inactive nor Del, for
                 // example a Mod on a suppressed or in-progress row. A row not already Scheduled
                 // gets the incoming action and Status Scheduled, which also moves an InProgress
                 // row back to Scheduled.
                 uA.Action = action;
                 uA.Status = StatusValue.Scheduled;
                 uA.ScheduledReason = $"{(caller.HasContent() ? caller + " :" : string.Empty)}{nameof(UArtikel)}.CheckAktion: ActualAction was <none>, originalAction was not <inactive> and not <del>";
               },
               $"uArtikel.{nameof(CheckAction)}(actualAction was none, originalAction was not ianctive and not del)");
          }
        }
      }

      return actualAction;
    }

    /// <summary>
    /// The statuses the Wawi change cache records (VChangeCache: insert, update, delete, change) as
    /// the actions Accept acts on and the sync reads from cAction. An insert is taken as a Mod, which
    /// Accept turns into an Add for an article not uploaded yet (CheckAction only records an Add
    /// on an uploaded article without a pending action, and schedules nothing).
    /// </summary>
    private static ActionValue FromChangeCache(ActionValue status) => status switch
    {
      ActionValue.insert or ActionValue.update => ActionValue.Mod,
      ActionValue.delete => ActionValue.Del,
      ActionValue.change => ActionValue.ModQuick,
      _ => status,
    };

    /// <summary>
    /// Decision table for a requested action, with nothing accepted for a missing row or one in
    /// progress. For an uploaded row, Add becomes Mod, Mod and quick mods are refused while
    /// suppressed, quick mods are also refused while a full Mod is pending, and Del and Inactive
    /// always pass. For a row that is not uploaded, None, Add, Mod and the quick mods become Add,
    /// and every other action, Del and Inactive included, gives None.
    /// </summary>
    private static ActionValue Accept(UArtikel uArtikel, ActionValue action)
    {
      if (uArtikel == null)
      {
        return ActionValue.None;
      }
      if (uArtikel.Status == StatusValue.InProgress)
      {
        return ActionValue.None; // never
      }
      if (IsUploaded(uArtikel))
      {
        switch (action)
        {
          case ActionValue.Add:
            return ActionValue.Mod; // add becomes mod
          case ActionValue.Mod:
            // The suppression check applies to Mod but not to an Add turned into Mod above, so an
            // Add on a suppressed uploaded row is still accepted.
            if (uArtikel.SuppressUntil.HasValue && uArtikel.SuppressUntil.Value > DateTime.Now)
            {
              return ActionValue.None; // already suppressed
            }

            return action; // mod stays mod
          case ActionValue.ModQuick:
          case ActionValue.ModQuickPrio:
            // The test is on the pending action, not on the status: a pending full Mod makes any
            // quick request come back as None.
            if (uArtikel.Action == ActionValue.Mod)
            {
              return ActionValue.None; // full mod overwrites quick mod
            }

            if (uArtikel.SuppressUntil.HasValue && uArtikel.SuppressUntil.Value > DateTime.Now)
            {
              return ActionValue.None; // already suppressed
            }

            return action; // mod stays mod
          case ActionValue.Del:
          case ActionValue.Inactive:
            return action; // always
        }

        // Reached for None and for any value without a case, so an uploaded row gets no action it
        // did not ask for.
        return ActionValue.None; // just to be safe
      }
      else
      {
        switch (action)
        {
          case ActionValue.None:
          case ActionValue.Add:
          case ActionValue.Mod:
          case ActionValue.ModQuick:
          case ActionValue.ModQuickPrio:
            // A ModQuick for a row that does not count as uploaded therefore comes back as Add.
            return ActionValue.Add;
        }

        return ActionValue.None; // just to be safe
      }
    }

    public static bool IsUploaded(UArtikel uArtikel)
    {
      return uArtikel.IsUploaded();
    }

    /// <summary>
    /// A row counts as uploaded when ShopArtId has content without any placeholder marker, whatever
    /// the status. With no ShopArtId, only Action Add or None together with Status Uploaded counts.
    /// An empty ShopArtId with Action Mod and Status Uploaded is not uploaded.
    /// </summary>
    public bool IsUploaded()
    {
      // Ignore articles with wawi id prefix
      if (this.ShopArtId.HasContent())
      {
        return !this.ShopArtId.Contains(Artikel.RawPrefix) && !this.ShopArtId.Contains(Artikel.ArticlePrefix) && !this.ShopArtId.Contains(Artikel.EmulatedVakoChilds);
      }

      if ((this.Action == ActionValue.Add || this.Action == ActionValue.None) && this.Status == StatusValue.Uploaded)
      {
        // The exception is add and uploaded
        return true;
      }

      return false;
    }

    /// <summary>
    /// Keeps the Add but parks it for one hour: Status Scheduled, suppression until now plus one
    /// hour, error count 1 and a single fixed error code. The message is set to the
    /// ArticleLimitReached text, which GetCountUploaded excludes, so parked rows do not count
    /// toward the limit.
    /// </summary>
    public static void SetSuppressedByUploadedLimit(DatabaseConnector unicorn, UShop shop, Artikel artikel, string caller)
    {
      Log.Info("Uploaded article limit rechead for {0}({1}) on {2}, suppress for 1 hour.", artikel.Name, artikel.ArtikelNummer, shop.Marketplace);
      Update(
           unicorn,
           shop,
           artikel,
           uA =>
           {
             uA.Action = ActionValue.Add;
             uA.Status = StatusValue.Scheduled;
             uA.ScheduledReason = $"{(caller.HasContent() ? caller + " :" : string.Empty)}{nameof(UArtikel)}.SetSuppressedByUploadLimit";
             uA.Message = ItemError.Artikel.Allgemeines.ArticleLimitReached.ToString();
             uA.SuppressUntil = DateTime.Now.AddHours(1);
             uA.ErrorCount = 1;
             uA.ErrorCodes = new List<long>
             {
               11031
             };
             uA.LastCheck = artikel.LastCheck ?? DateTime.Now;
           },
           "uArtikel.SetSuppressByUploadLimit()");
    }

    /// <summary>
    /// Executes the stored procedure named in the call, wrapped in ExceptionUtils.DoCatched.
    /// </summary>
    public static void ReSchedule(DatabaseConnector unicorn)
    {
      ExceptionUtils.DoCatched(() => unicorn.Execute("draderel_spReScheduleArtikel"));
    }

    /// <summary>
    /// Executes the other rescheduling procedure in the same way.
    /// </summary>
    public static void ReScheduleOld(DatabaseConnector unicorn)
    {
      ExceptionUtils.DoCatched(() => unicorn.Execute("draderel_spReScheduleOldArtikel"));
    }

    /// <summary>
    /// Creates the row if it is missing and marks it InProgress. From then on, Accept refuses every
    /// action for it and Filter skips it until a later write changes the status. Failures are
    /// logged as warnings.
    /// </summary>
    public static void InProgress(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      try
      {
        var uArtikel = GetOrCreate(unicorn, shop, artikel);
        if (uArtikel != null)
        {
          uArtikel.Status = StatusValue.InProgress;
          unicorn.Save(uArtikel);
        }
      }
      catch (Exception ex)
      {
        Log.Warning(ex);
      }
    }

    /// <summary>
    /// Marks a sub-object row InProgress, creating it if it is missing. A row without a pending
    /// action gets Add, any error type is cleared to a null cell and the scheduled reason is
    /// emptied.
    /// </summary>
    public static void InProgress(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject)
    {
      Save(
        unicorn,
        shop,
        artikel,
        subObject,
        uArtikel =>
        {
          uArtikel.Action = uArtikel.Action != ActionValue.None ? uArtikel.Action : ActionValue.Add;
          uArtikel.Status = StatusValue.InProgress;
          uArtikel.ErrorType = ErrorValue.None;
          uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
          uArtikel.ScheduledReason = string.Empty;
          uArtikel.Condition = artikel.Condition;
        },
        $"{nameof(UArtikel)}.{nameof(InProgress)}(subobject)");
    }

    /// <summary>
    /// Writes the outcome of a successful upload. RawPrefix is first removed from artikel.ShopId in
    /// place, so the caller's object changes too. Error state is then cleared and the row is stored
    /// through the private Save. Report flags are cleared afterwards in separate saves.
    /// </summary>
    public static void Success(DatabaseConnector unicorn, UShop shop, Artikel artikel, string hashArtikel, ActionValue action = ActionValue.None, bool suppress = true, string source = null)
    {
      artikel.ShopId = artikel.ShopId.Replace(Artikel.RawPrefix, string.Empty);
      Save(
        unicorn,
        shop,
        artikel,
        uArtikel =>
        {
          uArtikel.ErrorType = ErrorValue.None;
          uArtikel.Message = null;
          uArtikel.SuppressUntil = null;
          uArtikel.ErrorCount = 0;
          uArtikel.ErrorCodes = new List<long>();
          // An empty hashArtikel keeps the stored hash instead of blanking it.
          uArtikel.HashArtikel = hashArtikel.HasContent() ? hashArtikel : uArtikel.HashArtikel;
          uArtikel.Emulated = artikel.Emulated;
          uArtikel.Ean = artikel.Ean;
          uArtikel.PortalId = artikel.PortalId;
          uArtikel.Condition = artikel.Condition;

          // Could be changed by process
          if (
            uArtikel.Action == ActionValue.Del ||
            uArtikel.Action == ActionValue.Inactive ||
            action == ActionValue.Del ||
            action == ActionValue.Inactive)
          {
            // A removal wipes the article number and shop id, and deletes the mapping and
            // sub-object rows from inside the callback, before the main row is saved. Update
            // restores a cleared ShopArtId unless the final Action is Del or Inactive. So a row
            // with Action Del that is given action Mod gets its old ShopArtId back.
            uArtikel.ArtNr = null;
            uArtikel.ShopArtId = null;
            UMapping.DeleteMapping(unicorn, shop, artikel);
            UArtikel.DeleteSubobjects(unicorn, shop, artikel);
          }

          if (action != ActionValue.None)
          {
            // A passed action overrides the row's; None keeps the stored one.
            uArtikel.Action = action;
          }

          // The inactive reason is kept for removals and for the statuses Asserted, Marketplaced
          // and Invalid, and blanked otherwise.
          if (
            uArtikel.Action == ActionValue.Del ||
            uArtikel.Action == ActionValue.Inactive ||
            action == ActionValue.Del ||
            action == ActionValue.Inactive ||
            uArtikel.Status == StatusValue.Asserted ||
            uArtikel.Status == StatusValue.Marketplaced ||
            uArtikel.Status == StatusValue.Invalid)
          {
            uArtikel.InactiveReason = artikel.InactiveReason;
          }
          else
          {
            uArtikel.InactiveReason = string.Empty;
          }

          // After an Add, the row is suppressed for shop.SuppressMinutes, overriding the null set
          // above; with 30 minutes, SuppressUntil becomes now plus 30 minutes. With suppress
          // false, it stays null.
          if (uArtikel.Action == ActionValue.Add || action == ActionValue.Add)
          {
            if (suppress)
            {
              uArtikel.SuppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);
            }
          }

          // For Add and the Mod kinds, the row becomes Uploaded only when the shop id has no
          // placeholder marker, or when source names the emulated path of CheckScheduledArtikel.
          // Otherwise Status stays as it was, for example InProgress. Del, Inactive and None
          // always end as Uploaded.
          if (uArtikel.Action == ActionValue.Add ||
              uArtikel.Action == ActionValue.Mod ||
              uArtikel.Action == ActionValue.ModQuick ||
              uArtikel.Action == ActionValue.ModQuickPrio)
          {
            if (!(artikel.ShopId.Contains(Artikel.RawPrefix) || artikel.ShopId.Contains(Artikel.ArticlePrefix) || artikel.ShopId.Contains(Artikel.EmulatedVakoChilds)))
            {
              uArtikel.Status = StatusValue.Uploaded;
            }
            else if (source.HasContent() && source.Contains($"{"CheckScheduledArtikel"}().Emulated"))
            {
              uArtikel.Status = StatusValue.Uploaded;
            }
          }
          else
          {
            uArtikel.Status = StatusValue.Uploaded;
          }

          uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
          uArtikel.LastProcess = DateTime.Now;
          uArtikel.ScheduledReason = string.Empty;
        },
        $"uArtikel.{nameof(Success)}({source ?? $"unknown soure by uArtikel.{nameof(Success)}()"})");

      // Both report flags are removed after success; each check and each clear reloads the row and
      // saves it on its own.
      if (HasFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport))
      {
        ClearFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport);
      }

      if (HasFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded))
      {
        ClearFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded);
      }
    }

    /// <summary>
    /// Sub-object counterpart of Success. ArtNr is always cleared, only the row's own action is
    /// considered and no mapping or sub-row is deleted. There is no emulated-source exception, so
    /// for Add and the Mod kinds a marked shop id always leaves the status unchanged.
    /// </summary>
    public static void Success(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject, string hashArtikel, bool suppress = true)
    {
      artikel.ShopId = artikel.ShopId.Replace(Artikel.RawPrefix, string.Empty);
      Save(
        unicorn,
        shop,
        artikel,
        subObject,
        uArtikel =>
        {
          uArtikel.ErrorType = ErrorValue.None;
          uArtikel.Message = null;
          uArtikel.SuppressUntil = null;
          uArtikel.ErrorCount = 0;
          uArtikel.ErrorCodes = new List<long>();
          uArtikel.ArtNr = null;
          uArtikel.HashArtikel = hashArtikel.HasContent() ? hashArtikel : uArtikel.HashArtikel;
          uArtikel.Emulated = artikel.Emulated;
          uArtikel.Ean = artikel.Ean;
          uArtikel.PortalId = artikel.PortalId;
          uArtikel.Condition = artikel.Condition;

          // Could be changed by process
          if (uArtikel.Action == ActionValue.Del || uArtikel.Action == ActionValue.Inactive)
          {
            uArtikel.ArtNr = null;
            uArtikel.ShopArtId = null;
          }

          if (
            uArtikel.Action == ActionValue.Del ||
            uArtikel.Action == ActionValue.Inactive ||
            uArtikel.Status == StatusValue.Asserted ||
            uArtikel.Status == StatusValue.Marketplaced ||
            uArtikel.Status == StatusValue.Invalid)
          {
            uArtikel.InactiveReason = artikel.InactiveReason;
          }
          else
          {
            uArtikel.InactiveReason = string.Empty;
          }

          if (uArtikel.Action == ActionValue.Add)
          {
            if (suppress)
            {
              uArtikel.SuppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);
            }
          }

          if (uArtikel.Action == ActionValue.Add ||
              uArtikel.Action == ActionValue.Mod ||
              uArtikel.Action == ActionValue.ModQuick ||
              uArtikel.Action == ActionValue.ModQuickPrio)
          {
            if (!(artikel.ShopId.Contains(Artikel.RawPrefix) || artikel.ShopId.Contains(Artikel.ArticlePrefix) || artikel.ShopId.Contains(Artikel.EmulatedVakoChilds)))
            {
              uArtikel.Status = StatusValue.Uploaded;
            }
          }
          else
          {
            uArtikel.Status = StatusValue.Uploaded;
          }

          uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
          uArtikel.LastProcess = DateTime.Now;
          uArtikel.ScheduledReason = string.Empty;
        },
        $"uArtikel.{nameof(Success)}(subobject)");

      if (HasFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport))
      {
        ClearFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport);
      }

      if (HasFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded))
      {
        ClearFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded);
      }
    }

    /// <summary>
    /// If any error is MarketplaceAssert, the whole call is recorded as AssertError, which Error
    /// turns into Status Asserted. Otherwise it is recorded as MarketplaceError, which keeps the
    /// row scheduled and suppressed.
    /// </summary>
    public static void Error(DatabaseConnector unicorn, UShop shop, Artikel artikel, List<ItemError> errors)
    {
      var error = errors.Exists(itemError => itemError.Type == ErrorValue.MarketplaceAssert)
        ? ErrorValue.AssertError
        : ErrorValue.MarketplaceError;
      Error(
        unicorn,
        shop,
        artikel,
        error,
        errors.AsString(),
        errors.Map(itemError => itemError.Code));
    }

    public static void Error(DatabaseConnector unicorn, UShop shop, Artikel artikel, ErrorValue error, string message, List<long> errorCodes, bool setAdd = false)
    {
      // make sure the suppressuntil date is filled if error is MarketplaceError
      DateTime? suppressUntil = null;
      // Only MarketplaceError gets a suppression at this point. Every other kind starts from null,
      // which lifts any earlier suppression, unless the unknown-error lookup below or the repeat
      // rule sets one.
      if (error == ErrorValue.MarketplaceError)
      {
        suppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);
      }

      // A single code of -1 marks an unidentified error, and TryGetUnknownError tries to recognise
      // it from the message text. On success, the caller's list is cleared and refilled in place
      // with the found code, the message is replaced and a suppression is set, whatever the error
      // kind.
      if (errorCodes != null &&
          errorCodes.Count == 1 &&
          errorCodes[0] == -1)
      {
        var itemError = ItemError.TryGetUnknownError(message);
        if (itemError != null)
        {
          message = itemError.Message;
          errorCodes.Clear();
          errorCodes.Add(itemError.Code);
          suppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);
        }
      }

      // if error message contains any error or is defined assert exception no retry
      var noRetry = false;
      if (errorCodes != null)
      {
        // Strips each code from the message, then a leading colon, then surrounding whitespace. A
        // message "4711: Price invalid" with code 4711 becomes ": Price invalid", then " Price
        // invalid", then "Price invalid". The cleaned text is what is later compared with the
        // stored message.
        foreach (var errorCode in errorCodes)
        {
          ExceptionUtils.DoCatched(() => message = message.Replace(errorCode.ToString(), string.Empty));
          ExceptionUtils.DoCatched(() =>
          {
            if (message.Length > 0 && message[0] == ':')
            {
              message = message.Substring(1);
            }
          });

          ExceptionUtils.DoCatched(() => message = message.Trim());
          try
          {
            // ArticleNotActiveForThisShop at any position in the list sets noRetry, which makes
            // the status Asserted instead of Scheduled.
            if (errorCode == ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.Code)
            {
              noRetry = true;
            }
          }
          catch
          {
            // ignore
          }

        }
      }

      var addReportFlag = false;
      var clearReportFlag = false;
      var action = ActionValue.None;
      Save(
        unicorn,
        shop,
        artikel,
        uArtikel =>
        {
          // The action kept after an error. With the same message and more than
          // ErrorRetryThresholdRemoveSchedule (8) errors, it is None, so the record is no longer
          // picked up. Otherwise the pending action is kept, quick mods are widened to Mod, and
          // Add is used when there was no action or setAdd is set.
          action =
          message.Equals(uArtikel.Message ?? string.Empty) &&
          uArtikel.ErrorCount > ErrorRetryThresholdRemoveSchedule
            ? ActionValue.None
            : uArtikel.Action != ActionValue.None && !setAdd
              ? uArtikel.Action != ActionValue.ModQuick && uArtikel.Action != ActionValue.ModQuickPrio
                ? uArtikel.Action
                : ActionValue.Mod // here, always mod because of incompleteness of quick mod
              : ActionValue.Add;
          // The computed action is also kept in the outer variable, so the CheckAndSetToDelete
          // call at the end can use it after the save.
          uArtikel.Action = action;
          // MarketplaceAssert gives Marketplaced, AssertError or noRetry give Asserted, and
          // everything else stays Scheduled for another try.
          uArtikel.Status = error == ErrorValue.MarketplaceAssert
                          ? StatusValue.Marketplaced
                          : error == ErrorValue.AssertError
                            ? StatusValue.Asserted
                            : noRetry
                              ? StatusValue.Asserted
                              : StatusValue.Scheduled;
          // Asserted results carry no scheduled reason; retryable ones name this method and the
          // error kind.
          uArtikel.ScheduledReason =
            error == ErrorValue.MarketplaceAssert ?
              string.Empty :
              error == ErrorValue.AssertError ?
                string.Empty :
                $"{nameof(UArtikel)}.{nameof(Error)}, {nameof(UArtikel.ErrorType)} = {error}";
          uArtikel.ErrorType = error;
          uArtikel.SuppressUntil = suppressUntil;
          uArtikel.ErrorCodes = errorCodes;
          uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
          uArtikel.LastProcess = DateTime.Now;
          uArtikel.Emulated = artikel.Emulated;
          uArtikel.Condition = artikel.Condition;

          // Handle error states
          if (uArtikel.Status == StatusValue.Scheduled)
          {
            // When the message equals the stored one, the count grows at most once per hour since
            // LastError. Suppose a first error at 10:00 got count 1 through the changed-message
            // branch. The same error at 10:20 leaves the count at 1, and at 11:05 it becomes 2
            // with LastError moved to 11:05. With no LastError, the fallback to now never reaches
            // the hour, so nothing is added.
            if (message.Equals(uArtikel.Message ?? string.Empty))
            {
              // message is the same, continue states
              uArtikel.Message = message;
              if (DateTime.Now >= (uArtikel.LastError ?? DateTime.Now).AddHours(1))
              {
                uArtikel.LastError = DateTime.Now;
                uArtikel.ErrorCount += 1;

                // Extra suppress for several errors
                if (uArtikel.ErrorCount > ErrorRetryThresholdDay)
                {
                  // Once the count passes ErrorRetryThresholdDay, this replaces the suppression
                  // set above with one day.
                  uArtikel.SuppressUntil = DateTime.Now.AddDays(1);
                }

                // check if shop has mails enabled
                var settings = SettingsConnector.LoadSettings(unicorn);
                // A report is flagged only when the row carries codes or a message, mail warnings
                // are on, and the count has reached the configured threshold or
                // ErrorRetryThresholdRemoveSchedule. Settings are loaded without the shop argument
                // here.
                if (((uArtikel.ErrorCodes != null && uArtikel.ErrorCodes.Count > 0) || uArtikel.Message.HasContent()) &&
                    settings.MailWarningActive &&
                    (uArtikel.ErrorCount >= settings.MailWarningTreshold ||
                    uArtikel.ErrorCount >= ErrorRetryThresholdRemoveSchedule))
                {
                  addReportFlag = true;
                }
              }
            }
            else
            {
              // message changed
              uArtikel.Message = message;
              // A new message restarts the count at 1 and, after the save, clears any existing
              // report flags.
              uArtikel.LastError = DateTime.Now;
              uArtikel.ErrorCount = 1;
              clearReportFlag = true;
            }
          }
          else
          {
            // try a few times <inactive> and <del> until skip it
            if (message.Equals(uArtikel.Message ?? string.Empty) && DateTime.Now >= (uArtikel.LastError ?? DateTime.Now).AddHours(1))
            {
              // Rows that are not scheduled, such as Asserted or Marketplaced ones, count a repeat
              // only after an hour. The same message within the hour, or a different message, sets
              // the count to 1. A report is flagged whenever mail warnings are on and a code or
              // message exists, with no threshold.
              uArtikel.ErrorCount += 1;
            }
            else
            {
              uArtikel.ErrorCount = 1;
            }

            uArtikel.Message = message;
            uArtikel.LastError = DateTime.Now;
            if ((uArtikel.ErrorCodes != null && uArtikel.ErrorCodes.Count > 0) || uArtikel.Message.HasContent())
            {
              if (SettingsConnector.LoadSettings(unicorn).MailWarningActive)
              {
                addReportFlag = true;
              }
            }
          }

          if (
            uArtikel.Action == ActionValue.Del ||
            uArtikel.Action == ActionValue.Inactive ||
            action == ActionValue.Del ||
            action == ActionValue.Inactive ||
            uArtikel.Status == StatusValue.Asserted ||
            uArtikel.Status == StatusValue.Marketplaced ||
            uArtikel.Status == StatusValue.Invalid)
          {
            uArtikel.InactiveReason = artikel.InactiveReason;
          }
          else
          {
            uArtikel.InactiveReason = string.Empty;
          }
        },
        $"uArtikel.{nameof(Error)}()");

      // The report flag is added only if neither report flag is present yet, so a row that was
      // already reported is not flagged again.
      if (addReportFlag && !HasFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport) && !HasFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded))
      {
        AddFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport, null); // is overwritten below
      }

      if (clearReportFlag)
      {
        if (HasFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport))
        {
          ClearFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport);
        }

        if (HasFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded))
        {
          ClearFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded);
        }
      }

      // try to remove article information
      if (error != ErrorValue.None)
      {
        // Uses the action kept from the save; only Del on an uploaded row leads to a change there.
        CheckAndSetToDelete(unicorn, shop, artikel, action, $"{nameof(UArtikel)}.{nameof(Error)}");
      }
    }

    /// <summary>
    /// Re-derives the status from the stored error codes. If a code still maps to a retryable
    /// error, the repeat and report handling of Error is applied; otherwise the row gets a terminal
    /// status and a fresh suppression. Failures are logged as warnings, including the exception
    /// thrown by the loop when the stored code list reads as null.
    /// </summary>
    public static void CheckAndSetState(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      try
      {
        var uArtikel = GetOrCreate(unicorn, shop, artikel);
        uArtikel.Condition = artikel.Condition;
        // Starts from Marketplaced, so a row without codes, or one whose codes are all unknown,
        // ends as Marketplaced with a new suppression.
        var newState = StatusValue.Marketplaced;
        var message = string.Empty;
        var typ = ErrorValue.MarketplaceError;
        foreach (var error in uArtikel.ErrorCodes)
        {
          var itemError = ItemError.GetFromId(Convert.ToInt32(error));
          // Once a code yields Scheduled, the guard stops later codes from changing the outcome;
          // until then, each known code overwrites the previous one. Codes for an AssertError
          // followed by a plain error give Asserted, then Scheduled; in the reverse order the
          // result is Scheduled as well.
          if (itemError != null && itemError.Code > 0 && newState != StatusValue.Scheduled)
          {
            newState =
              itemError.Type == ErrorValue.MarketplaceAssert
                ? StatusValue.Marketplaced
                : itemError.Type == ErrorValue.AssertError
                  ? StatusValue.Asserted
                  : StatusValue.Scheduled;
            message = itemError.Message;
            typ = itemError.Type;
          }
        }

        if (newState == StatusValue.Scheduled)
        {
          var addReportFlag = false;
          var clearReportFlag = false;
          Save(
            unicorn,
            shop,
            artikel,
            uArtikelNew =>
            {
              // Differs from Error in that a row without a pending action gets Mod, not Add, and
              // there is no setAdd.
              uArtikelNew.Action =
              message.Equals(uArtikelNew.Message ?? string.Empty) &&
              uArtikelNew.ErrorCount > ErrorRetryThresholdRemoveSchedule
                ? ActionValue.None
                : uArtikelNew.Action != ActionValue.None &&
                    uArtikelNew.Action != ActionValue.ModQuick &&
                    uArtikelNew.Action != ActionValue.ModQuickPrio
                  ? uArtikelNew.Action
                  : ActionValue.Mod; // here, always mod because of incompleteness of quick mod
              uArtikelNew.Status = newState;
              uArtikelNew.ScheduledReason = $"{nameof(UArtikel)}.{nameof(CheckAndSetState)}, {nameof(UArtikel.ErrorType)} = {typ}";
              uArtikelNew.ErrorType = typ;
              // A suppression is always set here, unlike in Error, where only marketplace errors
              // and recognised unknown errors get one.
              uArtikelNew.SuppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);
              uArtikelNew.LastCheck = artikel.LastCheck ?? DateTime.Now;
              uArtikelNew.LastProcess = DateTime.Now;
              uArtikelNew.Condition = artikel.Condition;
              if (uArtikelNew.Status == StatusValue.Scheduled)
              {
                if (message.Equals(uArtikelNew.Message ?? string.Empty))
                {
                  // message is the same, continue states
                  uArtikelNew.Message = message;
                  if (DateTime.Now >= (uArtikelNew.LastError ?? DateTime.Now).AddHours(1))
                  {
                    uArtikelNew.LastError = DateTime.Now;
                    uArtikelNew.ErrorCount += 1;

                    // Extra suppress for several errors
                    if (uArtikelNew.ErrorCount > ErrorRetryThresholdDay)
                    {
                      uArtikelNew.SuppressUntil = DateTime.Now.AddDays(1);
                    }

                    // check if shop has mails enabled
                    if ((uArtikelNew.ErrorCodes != null && uArtikelNew.ErrorCodes.Count > 0) || uArtikelNew.Message.HasContent())
                    {
                      var settings = SettingsConnector.LoadSettings(unicorn);
                      if (settings.MailWarningActive &&
                          (uArtikelNew.ErrorCount >= settings.MailWarningTreshold ||
                           uArtikelNew.ErrorCount >= ErrorRetryThresholdRemoveSchedule))
                      {
                        addReportFlag = true;
                      }
                    }
                  }
                }
                else
                {
                  // message changed
                  uArtikelNew.Message = message;
                  uArtikelNew.LastError = DateTime.Now;
                  uArtikelNew.ErrorCount = 1;
                  clearReportFlag = true;
                }
              }
              else
              {
                // try a few times <inactive> and <del> until skip it
                if (message.Equals(uArtikelNew.Message ?? string.Empty) && DateTime.Now >= (uArtikelNew.LastError ?? DateTime.Now).AddHours(1))
                {
                  uArtikelNew.ErrorCount += 1;
                }
                else
                {
                  uArtikelNew.ErrorCount = 1;
                }

                uArtikelNew.Message = message;
                uArtikelNew.LastError = DateTime.Now;
                if ((uArtikelNew.ErrorCodes != null && uArtikelNew.ErrorCodes.Count > 0) || uArtikelNew.Message.HasContent())
                {
                  if (SettingsConnector.LoadSettings(unicorn).MailWarningActive)
                  {
                    addReportFlag = true;
                  }
                }
              }
            },
            $"uArtikel.{nameof(CheckAndSetState)}(scheduled)");

          if (addReportFlag && !HasFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport) && !HasFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded))
          {
            AddFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport, null); // is overwritten below
          }

          if (clearReportFlag)
          {
            if (HasFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport))
            {
              ClearFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport);
            }

            if (HasFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded))
            {
              ClearFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded);
            }
          }
        }
        else
        {
          // Just set the suppress date accordingly
          Save(
            unicorn,
            shop,
            artikel,
            uArtikelNew =>
            {
              // Only the status, suppression and LastCheck change; the counts, message and flags
              // stay as they are.
              uArtikelNew.Status = newState;
              uArtikelNew.SuppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);
              uArtikelNew.LastCheck = artikel.LastCheck ?? DateTime.Now;
            },
            $"uArtikel.{nameof(CheckAndSetState)}(not scheduled)");
        }
      }
      catch (Exception ex)
      {
        Log.Warning(ex);
      }
    }

    /// <summary>
    /// Applies the same error-kind rule as the list overload without a sub-object, and passes
    /// setAdd through.
    /// </summary>
    public static void Error(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject, List<ItemError> errors, bool setAdd = false)
    {
      var error = errors.Exists(itemError => itemError.Type == ErrorValue.MarketplaceAssert)
        ? ErrorValue.AssertError
        : ErrorValue.MarketplaceError;
      Error(
        unicorn,
        shop,
        artikel,
        subObject,
        error,
        errors.AsString(),
        errors.Map(itemError => itemError.Code),
        setAdd);
    }

    /// <summary>
    /// Mirrors the article-level Error on the sub-object row found by Wawi id, sub id and type.
    /// errorCodes may be null, which is stored as a JSON null. The inactive-reason test looks only
    /// at the row's new action and status, and no CheckAndSetToDelete runs afterwards.
    /// </summary>
    public static void Error(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject, ErrorValue error, string message, List<long> errorCodes = null, bool setAdd = false)
    {
      // make sure the suppressuntil date is filled if error is MarketplaceError
      DateTime? suppressUntil = null;
      if (error == ErrorValue.MarketplaceError)
      {
        suppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);
      }

      if (errorCodes != null &&
          errorCodes.Count == 1 &&
          errorCodes[0] == -1)
      {
        var itemError = ItemError.TryGetUnknownError(message);
        if (itemError != null)
        {
          message = itemError.Message;
          errorCodes.Clear();
          errorCodes.Add(itemError.Code);
          suppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);
        }
      }

      // if error message contains any error or is defined assert exception no retry
      var noRetry = false;
      if (errorCodes != null)
      {
        foreach (var errorCode in errorCodes)
        {
          ExceptionUtils.DoCatched(() => message = message.Replace(errorCode.ToString(), string.Empty));
          ExceptionUtils.DoCatched(() =>
          {
            if (message.Length > 0 && message[0] == ':')
            {
              message = message.Substring(1);
            }
          });

          ExceptionUtils.DoCatched(() => message = message.Trim());
          try
          {
            if (errorCode == ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.Code)
            {
              noRetry = true;
            }
          }
          catch
          {
            // ignore
          }
        }
      }

      var addReportFlag = false;
      var clearReportFlag = false;
      Save(
        unicorn,
        shop,
        artikel,
        subObject,
        uArtikel =>
        {
          uArtikel.Action =
            message.Equals(uArtikel.Message ?? string.Empty) &&
            uArtikel.ErrorCount > ErrorRetryThresholdRemoveSchedule
              ? ActionValue.None
              : uArtikel.Action != ActionValue.None && !setAdd
                ? uArtikel.Action != ActionValue.ModQuick && uArtikel.Action != ActionValue.ModQuickPrio
                  ? uArtikel.Action
                  : ActionValue.Mod // here, always mod because of incompleteness of quick mod
                : ActionValue.Add;
          uArtikel.Status = error == ErrorValue.MarketplaceAssert
                          ? StatusValue.Marketplaced
                          : error == ErrorValue.AssertError
                            ? StatusValue.Asserted
                            : noRetry
                              ? StatusValue.Asserted
                              : StatusValue.Scheduled;
          uArtikel.ScheduledReason =
            error == ErrorValue.MarketplaceAssert ?
              string.Empty :
              error == ErrorValue.AssertError ?
                string.Empty :
                $"{nameof(UArtikel)}.{nameof(Error)}, {nameof(UArtikel.ErrorType)} = {error}";
          uArtikel.ErrorType = error;
          uArtikel.SuppressUntil = suppressUntil;
          uArtikel.ErrorCodes = errorCodes;
          uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
          uArtikel.LastProcess = DateTime.Now;
          uArtikel.Emulated = artikel.Emulated;
          uArtikel.Condition = artikel.Condition;

          // Handle error states
          if (uArtikel.Status == StatusValue.Scheduled)
          {
            if (message.Equals(uArtikel.Message ?? string.Empty))
            {
              // message is the same, continue states
              uArtikel.Message = message;
              if (DateTime.Now >= (uArtikel.LastError ?? DateTime.Now).AddHours(1))
              {
                uArtikel.LastError = DateTime.Now;
                uArtikel.ErrorCount += 1;

                // Extra suppress for several errors
                if (uArtikel.ErrorCount > ErrorRetryThresholdDay)
                {
                  uArtikel.SuppressUntil = DateTime.Now.AddDays(1);
                }

                // check if shop has mails enabled
                if ((uArtikel.ErrorCodes != null && uArtikel.ErrorCodes.Count > 0) || uArtikel.Message.HasContent())
                {
                  var settings = SettingsConnector.LoadSettings(unicorn);
                  if (settings.MailWarningActive &&
                      (uArtikel.ErrorCount >= settings.MailWarningTreshold ||
                       uArtikel.ErrorCount >= ErrorRetryThresholdRemoveSchedule))
                  {
                    addReportFlag = true;
                  }
                }
              }
            }
            else
            {
              // message changed
              uArtikel.Message = message;
              uArtikel.LastError = DateTime.Now;
              uArtikel.ErrorCount = 1;
              clearReportFlag = true;
            }
          }
          else
          {
            // try a few times <inactive> and <del> until skip it
            if (message.Equals(uArtikel.Message ?? string.Empty) && DateTime.Now >= (uArtikel.LastError ?? DateTime.Now).AddHours(1))
            {
              uArtikel.ErrorCount += 1;
            }
            else
            {
              uArtikel.ErrorCount = 1;
            }

            uArtikel.Message = message;
            uArtikel.LastError = DateTime.Now;
            if ((uArtikel.ErrorCodes != null && uArtikel.ErrorCodes.Count > 0) || uArtikel.Message.HasContent())
            {
              if (SettingsConnector.LoadSettings(unicorn).MailWarningActive)
              {
                addReportFlag = true;
              }
            }
          }

          if (
            uArtikel.Action == ActionValue.Del ||
            uArtikel.Action == ActionValue.Inactive ||
            uArtikel.Status == StatusValue.Asserted ||
            uArtikel.Status == StatusValue.Marketplaced ||
            uArtikel.Status == StatusValue.Invalid)
          {
            uArtikel.InactiveReason = artikel.InactiveReason;
          }
          else
          {
            uArtikel.InactiveReason = string.Empty;
          }
        },
        $"uArtikel.{nameof(Error)}(subobject)");

      if (addReportFlag && !HasFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport) && !HasFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded))
      {
        AddFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport, null); // is overwritten below
      }

      if (clearReportFlag)
      {
        if (HasFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport))
        {
          ClearFlag(unicorn, shop, artikel, ArtikelFlag.UploadReport);
        }

        if (HasFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded))
        {
          ClearFlag(unicorn, shop, artikel, ArtikelFlag.ReportUploaded);
        }
      }
    }

    /// <summary>
    /// Shared base for the success and error paths. Before the callback runs, it copies stock, the
    /// special-price date, final price, position and condition from the article and sets ShopArtId
    /// from artikel.ShopId, so the callback sees these values and may override them.
    /// </summary>
    private static void Save(DatabaseConnector unicorn, UShop shop, Artikel artikel, Action<UArtikel> onArtikel, string source = null)
    {
      // check is already existing
      if (artikel.ShopId.HasContent() &&
          artikel.ShopId.StartsWith(Artikel.EmulatedPrefix) &&
          Regex.Matches(artikel.ShopId, Artikel.EmulatedPrefix).Count > 1)
      {
        // A shop id that starts with the emulated prefix and contains it more than once is reduced
        // to a single prefix; with prefix P, "PPx" becomes "x" and then "Px". The prefix is used
        // as a regex pattern when counting occurrences.
        artikel.ShopId = artikel.ShopId.Replace(Artikel.EmulatedPrefix, string.Empty);
        artikel.ShopId = Artikel.EmulatedPrefix + artikel.ShopId;
      }

      Update(unicorn, shop, artikel, uArtikel =>
      {
        uArtikel.LastProcess = DateTime.Now;
        uArtikel.ShopArtId = artikel.ShopId;
        uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
        uArtikel.Bestand = Convert.ToInt64(artikel.Lagerbestand);
        uArtikel.LatestNextCheck = artikel.SonderpreisDatum;
        uArtikel.FinalPreis = artikel.FinalPreis;
        uArtikel.Position = artikel.Position;
        uArtikel.Condition = artikel.Condition;
        onArtikel(uArtikel);
      }, source);
    }

    /// <summary>
    /// Sub-object form: ShopArtId and Position come from the sub-object, while stock, price and
    /// dates come from the article.
    /// </summary>
    private static void Save(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject, Action<UArtikel> onArtikel, string source = null)
    {
      // check is already existing
      if (artikel.ShopId.HasContent() &&
          artikel.ShopId.StartsWith(Artikel.EmulatedPrefix) &&
          Regex.Matches(artikel.ShopId, Artikel.EmulatedPrefix).Count > 1)
      {
        artikel.ShopId = artikel.ShopId.Replace(Artikel.EmulatedPrefix, string.Empty);
        artikel.ShopId = Artikel.EmulatedPrefix + artikel.ShopId;
      }

      Update(unicorn, shop, artikel, subObject, uArtikel =>
      {
        uArtikel.LastProcess = DateTime.Now;
        uArtikel.ShopArtId = subObject.ShopId;
        uArtikel.LastCheck = artikel.LastCheck ?? DateTime.Now;
        uArtikel.Bestand = Convert.ToInt64(artikel.Lagerbestand);
        uArtikel.LatestNextCheck = artikel.SonderpreisDatum;
        uArtikel.FinalPreis = artikel.FinalPreis;
        uArtikel.Position = subObject.Position;
        uArtikel.Condition = artikel.Condition;
        onArtikel(uArtikel);
      }, source);
    }

    /// <summary>
    /// Loads or creates the main row, lets the callback change it and saves it. The shop id is read
    /// before the callback runs. If the callback blanks it while the action is neither Del nor
    /// Inactive, the old id and the article's condition are put back; an id of "A1" cleared during
    /// a Mod is saved as "A1" again.
    /// </summary>
    public static void Update(DatabaseConnector unicorn, UShop shop, Artikel artikel, Action<UArtikel> onArtikel, string source = null)
    {
      var uArtikel = GetOrCreate(unicorn, shop, artikel);
      var uShopArtId = uArtikel.ShopArtId;
      onArtikel(uArtikel);

      // was reset --> subsequent delete would not work
      if (uShopArtId.HasContent() && !uArtikel.ShopArtId.HasContent() && uArtikel.Action != ActionValue.Del && uArtikel.Action != ActionValue.Inactive)
      {
        uArtikel.ShopArtId = uShopArtId;
        uArtikel.Condition = artikel.Condition;
      }

      unicorn.Save(uArtikel);
    }

    /// <summary>
    /// Unlike the main-row Update, this puts back no shop id that the callback blanked.
    /// </summary>
    private static void Update(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject, Action<UArtikel> onArtikel, string source = null)
    {
      var uArtikel = GetOrCreate(unicorn, shop, artikel, subObject);
      onArtikel(uArtikel);
      unicorn.Save(uArtikel);
    }

    /// <summary>
    /// Applies the callback to a row the caller already holds and saves it, with no lookup.
    /// </summary>
    private static void Update(DatabaseConnector unicorn, UArtikel uArtikel, Action<UArtikel> onArtikel, string source = null)
    {
      onArtikel(uArtikel);
      unicorn.Save(uArtikel);
    }

    /// <summary>
    /// A missing row is created in memory only. Callers that go on to Update save it, while
    /// read-only callers such as HasFlag or IsSuppressed leave the table unchanged. New rows get
    /// SubWawiArtId -1, Type Artikel, Condition neu and the current playground setting.
    /// </summary>
    public static UArtikel GetOrCreate(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var uArtikel = GetFromWawiId(unicorn, shop, artikel);
      if (uArtikel == null)
      {
        uArtikel = new UArtikel();
        uArtikel.Playground = settings.UsePlayground;
        uArtikel.WawiArtId = artikel.WawiId;
        uArtikel.SubWawiArtId = -1;
        uArtikel.ShopId = (int)shop.Id;
        uArtikel.Type = typeof(Artikel).Name;
        uArtikel.Condition = Condition.neu;
      }

      return uArtikel;
    }

    /// <summary>
    /// Sub-object form: a new row takes the sub-object's WawiId as SubWawiArtId and its runtime
    /// type name as Type.
    /// </summary>
    private static UArtikel GetOrCreate(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var uArtikel = GetFromWawiId(unicorn, shop, artikel, subObject);
      if (uArtikel == null)
      {
        uArtikel = new UArtikel();
        uArtikel.Playground = settings.UsePlayground;
        uArtikel.WawiArtId = artikel.WawiId;
        uArtikel.SubWawiArtId = subObject.WawiId;
        uArtikel.ShopId = (int)shop.Id;
        uArtikel.Type = subObject.GetType().Name;
        uArtikel.Condition = Condition.neu;
      }

      return uArtikel;
    }

    /// <summary>
    /// Removes every row of the shop, in both playground modes and of every type, then its mappings
    /// and variants; each step is wrapped in DoCatched separately.
    /// </summary>
    public static void Purge(DatabaseConnector unicorn, UShop shop)
    {
      ExceptionUtils.DoCatched(() =>
        unicorn.Delete<UArtikel>()
               .Where(Columns.ShopId, shop.Id)
               .Execute());
      ExceptionUtils.DoCatched(() => UMapping.Purge(unicorn, shop));
      ExceptionUtils.DoCatched(() => UVariant.Purge(unicorn, shop));
    }

    /// <summary>
    /// Deletes all rows with this Wawi id in the shop, meaning the main row and every sub-object
    /// row of any type in both playground modes, then deletes the mapping.
    /// </summary>
    public static void Delete(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      unicorn.Delete<UArtikel>()
              .Where(Columns.ShopId, shop.Id)
              .Where(Columns.WawiArtId, artikel.WawiId)
              .Execute();

      UMapping.DeleteMapping(unicorn, shop, artikel);
    }

    /// <summary>
    /// Keeps the main row; only rows whose Type differs from Artikel are deleted.
    /// </summary>
    public static void DeleteSubobjects(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      unicorn.Delete<UArtikel>()
              .Where(Columns.ShopId, shop.Id)
              .Where(Columns.WawiArtId, artikel.WawiId)
              .Where(Columns.Type, "!=", typeof(Artikel).Name)
              .Execute();
    }

    /// <summary>
    /// Removes exactly one kind of sub-object row, matched by Wawi id, sub id and type.
    /// </summary>
    public static void Delete(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject)
    {
      unicorn.Delete<UArtikel>()
              .Where(Columns.ShopId, shop.Id)
              .Where(Columns.WawiArtId, artikel.WawiId)
              .Where(Columns.SubWawiArtId, subObject.WawiId)
              .Where(Columns.Type, subObject.GetType().Name)
              .Execute();
    }

    /// <summary>
    /// Matches by the sub-object's shop-side id and type, independent of Wawi ids.
    /// </summary>
    public static void DeleteWithShopId(DatabaseConnector unicorn, UShop shop, MappingObject subObject)
    {
      unicorn.Delete<UArtikel>()
              .Where(Columns.ShopId, shop.Id)
              .Where(Columns.ShopArtId, subObject.ShopId)
              .Where(Columns.Type, subObject.GetType().Name)
              .Execute();
    }

    public static int GetErrorCount(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      return 0;
    }

    /// <summary>
    /// A call with only these three arguments binds to this overload rather than the params one
    /// below, so no status filter applies.
    /// </summary>
    public static UArtikel GetFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      return unicorn
              .Select<UArtikel>()
              .Where(Columns.Playground, settings.UsePlayground)
              .Where(Columns.WawiArtId, artikel.WawiId)
              .Where(Columns.SubWawiArtId, -1)
              .Where(Columns.ShopId, shop.Id)
              .Where(Columns.Type, typeof(Artikel).Name)
              .ExecuteFirst();
    }

    /// <summary>
    /// Uses the same key as the Wawi-id lookup but matches by article number; the status list is
    /// combined through WhereOr.
    /// </summary>
    public static UArtikel GetFromArtNr(DatabaseConnector unicorn, UShop shop, Artikel artikel, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var action = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.ArtNr, artikel.ArtikelNummer)
          .Where(Columns.SubWawiArtId, -1)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, typeof(Artikel).Name);
      action.WhereOr(Columns.Status, status);
      return action.ExecuteFirst();
    }

    /// <summary>
    /// Returns every matching row. Because of the condition filter, the same EAN with another
    /// condition is not found.
    /// </summary>
    public static List<UArtikel> GetFromEan(DatabaseConnector unicorn, UShop shop, Artikel artikel, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var action = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.Ean, artikel.Ean)
          .Where(Columns.SubWawiArtId, -1)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, typeof(Artikel).Name)
          .Where(Columns.Condition, artikel.Condition);
      action.WhereOr(Columns.Status, status);
      return action.Execute();
    }

    /// <summary>
    /// The null check matters only when a caller passes null explicitly; an omitted params list
    /// arrives as an empty array.
    /// </summary>
    public static UArtikel GetFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var action = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.WawiArtId, artikel.WawiId)
          .Where(Columns.SubWawiArtId, -1)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, typeof(Artikel).Name);
      if (status != null)
      {
        action.WhereOr(Columns.Status, status);
      }

      return action.ExecuteFirst();
    }

    /// <summary>
    /// There is no sub id filter, so all sub-object rows of that type under the article are
    /// returned.
    /// </summary>
    public static List<UArtikel> GetAllFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var action = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.WawiArtId, artikel.WawiId)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, subObject.GetType().Name);
      if (status != null)
      {
        action.WhereOr(Columns.Status, status);
      }

      return action.Execute();
    }

    /// <summary>
    /// Finds the sub-object row of this type under the article whose stored HashArtikel equals the
    /// given hash, with no sub id filter.
    /// </summary>
    public static UArtikel GetFromHash(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject, string hash)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      return unicorn
       .Select<UArtikel>()
       .Where(Columns.Playground, settings.UsePlayground)
       .Where(Columns.WawiArtId, artikel.WawiId)
       .Where(Columns.ShopId, shop.Id)
       .Where(Columns.Type, subObject.GetType().Name)
       .Where(Columns.HashArtikel, hash)
       .ExecuteFirst();
    }

    public static List<UArtikel> GetAllFromType(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      return unicorn
       .Select<UArtikel>()
       .Where(Columns.Playground, settings.UsePlayground)
       .Where(Columns.WawiArtId, artikel.WawiId)
       .Where(Columns.ShopId, shop.Id)
       .Where(Columns.Type, subObject.GetType().Name)
       .Execute();
    }

    public static UArtikel GetFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var action = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.WawiArtId, artikel.WawiId)
          .Where(Columns.SubWawiArtId, subObject.WawiId)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, subObject.GetType().Name);
      if (status != null)
      {
        action.WhereOr(Columns.Status, status);
      }

      return action.ExecuteFirst();
    }

    /// <summary>
    /// The status must match exactly, while the action list is combined through WhereOr.
    /// </summary>
    public static UArtikel GetFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject, StatusValue status, params ActionValue[] action)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var select = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.WawiArtId, artikel.WawiId)
          .Where(Columns.SubWawiArtId, subObject.WawiId)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, subObject.GetType().Name)
          .Where(Columns.Status, status);
      if (action != null)
      {
        select.WhereOr(Columns.Action, action);
      }

      return select.ExecuteFirst();
    }

    /// <summary>
    /// Looks a main row up by its shop-side id. When nothing matches and the id has no RawPrefix,
    /// the search is repeated with RawPrefix in front of the id and the same status filter.
    /// </summary>
    public static UArtikel GetFromShopId(DatabaseConnector unicorn, UShop shop, Artikel artikel, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var select = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.ShopArtId, artikel.ShopId)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, typeof(Artikel).Name);
      if (status != null)
      {
        select.WhereOr(Columns.Status, status);
      }

      var uArtikel = select.ExecuteFirst();
      if (uArtikel == null)
      {
        // older version of unicorn <2.5.0> used raw prefix which needs
        // an override and can/needs to be removed after 2.5.0
        if (!artikel.ShopId.Contains(Artikel.RawPrefix))
        {
          select = unicorn
              .Select<UArtikel>()
              .Where(Columns.Playground, settings.UsePlayground)
              .Where(Columns.ShopArtId, $"{Artikel.RawPrefix}{artikel.ShopId}")
              .Where(Columns.ShopId, shop.Id)
              .Where(Columns.Type, typeof(Artikel).Name);
          if (status != null)
          {
            select.WhereOr(Columns.Status, status);
          }

          uArtikel = select.ExecuteFirst();
        }
      }

      return uArtikel;
    }

    /// <summary>
    /// artikel may be null, as the UpdateFromShopId overload without an article passes, and then
    /// the Wawi id filter is dropped. The RawPrefix retry runs only when the sub-object has a shop
    /// id.
    /// </summary>
    public static UArtikel GetFromShopId(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var select = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.ShopArtId, subObject.ShopId)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, subObject.GetType().Name);
      if (artikel != null)
      {
        select.Where(Columns.WawiArtId, artikel.WawiId);
      }

      if (status != null)
      {
        select.WhereOr(Columns.Status, status);
      }

      var uArtikel = select.ExecuteFirst();
      if (uArtikel == null)
      {
        // older version of unicorn <2.5.0> used raw prefix which needs
        // an override and can/needs to be removed after 2.5.0
        if (subObject.ShopId.HasContent() && !subObject.ShopId.Contains(Artikel.RawPrefix))
        {
          select = unicorn
              .Select<UArtikel>()
              .Where(Columns.Playground, settings.UsePlayground)
              .Where(Columns.ShopArtId, $"{Artikel.RawPrefix}{subObject.ShopId}")
              .Where(Columns.ShopId, shop.Id)
              .Where(Columns.Type, subObject.GetType().Name);
          if (artikel != null)
          {
            select.Where(Columns.WawiArtId, artikel.WawiId);
          }

          if (status != null)
          {
            select.WhereOr(Columns.Status, status);
          }

          uArtikel = select.ExecuteFirst();
        }
      }

      return uArtikel;
    }

    /// <summary>
    /// Returns rows still marked Uploaded whose action is in the given list;
    /// ReScheduleFalseInactive uses it for Inactive and Del.
    /// </summary>
    public static List<UArtikel> GetAllUploadedFromAction(DatabaseConnector unicorn, UShop shop, params ActionValue[] action)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var select = unicorn
                   .Select<UArtikel>()
                   .Where(Columns.Playground, settings.UsePlayground)
                   .Where(Columns.ShopId, shop.Id)
                   .Where(Columns.Type, typeof(Artikel).Name)
                   .Where(Columns.Status, StatusValue.Uploaded);
      if (action != null)
      {
        select.WhereOr(Columns.Action, action);
      }

      return select.Execute();
    }

    /// <summary>
    /// Returns all main rows of the shop in the current playground mode, narrowed by status when a
    /// list is given.
    /// </summary>
    public static List<UArtikel> GetAllFromShopId(DatabaseConnector unicorn, UShop shop, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var select = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, typeof(Artikel).Name);
      if (status != null)
      {
        select.WhereOr(Columns.Status, status);
      }

      return select.Execute();
    }

    /// <summary>
    /// Covers every row type under the article. include chooses "=" or "!=" as the comparison
    /// passed to WhereOr for the status list.
    /// </summary>
    public static List<UArtikel> GetAllFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel, bool include, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var select = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.WawiArtId, artikel.WawiId)
          .Where(Columns.ShopId, shop.Id);

      var @in = include ? "=" : "!=";
      if (status != null)
      {
        select.WhereOr(Columns.Status, @in, status);
      }

      return select.Execute();
    }

    public static List<UArtikel> GetAllErrorFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel = null)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      // Returns rows with more than one counted error, an error kind from the listed set, and a
      // non-empty message containing none of the listed fragments. artikel narrows the result to
      // one Wawi id.
      var select = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.ErrorCount, ">", 1);
      if (artikel != null)
      {
        select.Where(Columns.WawiArtId, artikel.WawiId);
      }

      // Never retry asserts and some errors
      select.WhereOr(Columns.Error, "=",
        ErrorValue.AssertError,
        ErrorValue.Invalid,
        ErrorValue.MarketplaceError,
        ErrorValue.NotSupported,
        ErrorValue.UploadError);

      // Has to have message
      select.WhereRaw("AND (", Columns.Message, "IS NOT NULL")
            .WhereRaw("AND", Columns.Message, "!= ''")
            .WhereRaw("AND", Columns.Message, "NOT LIKE '%WasSuppressed%'")
            .WhereRaw("AND", Columns.Message, "NOT LIKE '%NotFound%'")
            .WhereRaw("AND", Columns.Message, "NOT LIKE '%zugewiesen%'")
            .WhereRaw("AND", Columns.Message, "NOT LIKE '%Bilder%'")
            .WhereRaw("AND", Columns.Message, "NOT LIKE '%Picture%')");

      return select.Execute();
    }

    /// <summary>
    /// Returns rows of any type with a non-empty InactiveReason; the raw fragments open and close
    /// one parenthesised group.
    /// </summary>
    public static List<UArtikel> GetAllInactiveFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var select = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.ShopId, shop.Id);

      if (artikel != null)
      {
        select.Where(Columns.WawiArtId, artikel.WawiId);
      }

      // Has to have message
      select.WhereRaw("AND (", Columns.InactiveReason, "IS NOT NULL")
            .WhereRaw("AND", Columns.InactiveReason, "!= '')");

      return select.Execute();
    }

    /// <summary>
    /// Returns rows recorded as AssertError that carry a non-empty message.
    /// </summary>
    public static List<UArtikel> GetAllAssertsFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var select = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Error, ErrorValue.AssertError);
      if (artikel != null)
      {
        select.Where(Columns.WawiArtId, artikel.WawiId);
      }

      // Has to have message
      select.WhereRaw("AND (", Columns.Message, "IS NOT NULL")
            .WhereRaw("AND", Columns.Message, "!= '')");

      return select.Execute();
    }

    /// <summary>
    /// ToArtikel fills the passed artikel itself, so each returned entry is that instance, with
    /// variants appended to its VakoArtikel list when includeVakos is set.
    /// </summary>
    public static List<Artikel> GetSpecific(DatabaseConnector unicorn, UShop shop, bool includeVakos, Artikel artikel)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var action = unicorn.Select<UArtikel>()
                          .Where(Columns.Playground, settings.UsePlayground)
                          .Where(Columns.ShopId, shop.Id)
                          .Where(Columns.Type, typeof(Artikel).Name)
                          .Where(Columns.WawiArtId, artikel.WawiId);

      var uArtikels = action.Execute();
      var articles = new List<Artikel>();
      for (int i = 0, count = uArtikels.Count; i < count; i++)
      {
        var uArtikel = uArtikels[i];
        if (uArtikel != null)
        {
          var article = uArtikel.ToArtikel(artikel);
          if (includeVakos)
          {
            article.VakoArtikel.AddRange(UVariant.GetAll(unicorn, shop, article));
          }

          articles.Add(article);
        }
      }

      return articles;
    }

    /// <summary>All uploaded main articles of the shop, without split or action filter.</summary>
    public static List<Artikel> GetAll(DatabaseConnector unicorn, UShop shop, bool includeVakos)
    {
      var articles = new List<Artikel>();
      foreach (var uArtikel in GetAllFromShopId(unicorn, shop, StatusValue.Uploaded))
      {
        var article = uArtikel.ToArtikel(null);
        if (includeVakos)
        {
          article.VakoArtikel.AddRange(UVariant.GetAll(unicorn, shop, article));
        }

        articles.Add(article);
      }

      return articles;
    }

    /// <summary>
    /// Builds the uploader's work list from scheduled main rows of the requested actions. Del and
    /// Inactive are always requested together, the suppression filter applies unless quick mods are
    /// asked for, and a modulo split is optional. For Mod, main articles whose sub-objects failed
    /// with marketplace errors are added.
    /// </summary>
    public static List<Artikel> GetAll(DatabaseConnector unicorn, UShop shop, bool includeVakos, ModuloSplit split, params ActionValue[] action)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      // Asking for Del alone queries both Del and Inactive, and so does asking for Inactive alone.
      if (action.Contains(ActionValue.Del) && !action.Contains(ActionValue.Inactive))
      {
        var tempList = action.ToList();
        tempList.Add(ActionValue.Inactive);
        action = tempList.ToArray();
      }

      if (action.Contains(ActionValue.Inactive) && !action.Contains(ActionValue.Del))
      {
        var tempList = action.ToList();
        tempList.Add(ActionValue.Del);
        action = tempList.ToArray();
      }

      var articles = new List<Artikel>();
      var select = unicorn.Select<UArtikel>()
                          .Where(Columns.Playground, settings.UsePlayground)
                          .Where(Columns.ShopId, shop.Id)
                          .Where(Columns.Type, typeof(Artikel).Name)
                          .WhereOr(Columns.Action, action)
                          .Where(Columns.Status, StatusValue.Scheduled);
      // Requests that include ModQuick or ModQuickPrio skip the suppression filter, so a
      // suppressed row is still returned for them.
      if (!action.Contains(ActionValue.ModQuick) && !action.Contains(ActionValue.ModQuickPrio))
      {
        select.WhereRaw("AND (", Columns.SuppressUntil, "IS NULL")
              .WhereRaw("OR", Columns.SuppressUntil, "<= GETDATE())");
      }

      // Splits the work by the remainder of the Wawi id: with Modulo 4 and Id 1, Wawi ids 1, 5, 9
      // and so on are selected.
      if (split != null)
      {
        select.Where(Columns.WawiArtId, $"% {split.Modulo} =", split.Id);
      }

      var uArtikels = select.Execute();
      // Sub-object rows with a pending Add or Mod, a marketplace error and no active suppression
      // pull in their main article. When that article's main row is Uploaded and its Wawi id is
      // not already in the list, the row is appended as it is, without being rescheduled.
      if (action.Contains(ActionValue.Mod))
      {
        // Get erroneous articles for mod case
        var selectSpecial = unicorn.Select<UArtikel>()
                  .Where(Columns.Playground, settings.UsePlayground)
                  .Where(Columns.ShopId, shop.Id)
                  .Where(Columns.Type, "!=", typeof(Artikel).Name)
                  .WhereOr(Columns.Action, ActionValue.Add, ActionValue.Mod)
                  .Where(Columns.Status, StatusValue.Scheduled)
                  .Where(Columns.Error, ErrorValue.MarketplaceError)
                  .WhereRaw("AND (", Columns.SuppressUntil, "IS NULL")
                  .WhereRaw("OR", Columns.SuppressUntil, "<= GETDATE())");
        if (split != null)
        {
          selectSpecial.Where(Columns.WawiArtId, $"% {split.Modulo} =", split.Id);
        }

        // Remove all uploaded from wawi
        var selectUploading
          = selectSpecial.Execute()
                         .Where(errorArtikel => uArtikels.All(p => p.WawiArtId != errorArtikel.WawiArtId))
                         .ToList();

        for (int i = 0, count = selectUploading.Count; i < count; i++)
        {
          var uArtikel = selectUploading[i];
          if (uArtikel != null)
          {
            var uUploadedArtikel = UArtikel.GetFromWawiId(
                unicorn,
                shop,
                new Artikel { WawiId = uArtikel.WawiArtId },
                StatusValue.Uploaded);
            if (uUploadedArtikel != null)
            {
              uArtikels.Add(uUploadedArtikel);
            }
          }
        }
      }

      for (int i = 0, count = uArtikels.Count; i < count; i++)
      {
        var uArtikel = uArtikels[i];
        if (uArtikel != null)
        {
          var article = uArtikel.ToArtikel(null); // is in process filter

          if (includeVakos)
          {
            article.VakoArtikel.AddRange(UVariant.GetAll(unicorn, shop, article));
          }

          articles.Add(article);
        }
      }

      return articles;
    }

    /// <summary>
    /// Looks the row up by Wawi id and then by article number, among uploaded, scheduled and
    /// in-progress rows. Prices up to 0.01 are returned as 0, so 0.01 gives 0 while 0.02 is
    /// returned.
    /// </summary>
    public static decimal GetFinalPreis(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var finalPreis = 0m;

      var uArtikel = null as UArtikel;

      uArtikel = UArtikel.GetFromWawiId(
          unicorn,
          shop,
          artikel,
          StatusValue.Uploaded,
          StatusValue.Scheduled,
          StatusValue.InProgress) ?? UArtikel.GetFromArtNr(
          unicorn,
          shop,
          artikel,
          StatusValue.Uploaded,
          StatusValue.Scheduled,
          StatusValue.InProgress);

      if (uArtikel != null && uArtikel.FinalPreis > 0.01m)
      {
        finalPreis = uArtikel.FinalPreis;
      }

      return finalPreis;
    }

    /// <summary>
    /// Fills the article from the first row found by EAN; returns false when none is found.
    /// </summary>
    public static bool UpdateFromEan(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var uArtikel = GetFromEan(
        unicorn,
        shop,
        artikel,
        StatusValue.Uploaded,
        StatusValue.Scheduled,
        StatusValue.InProgress);
      if (uArtikel == null || uArtikel.Count == 0)
      {
        return false;
      }

      return Update(uArtikel[0], artikel);
    }

    public static bool UpdateFromArtNr(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      return Update(
        UArtikel.GetFromArtNr(
          unicorn,
          shop,
          artikel,
          StatusValue.Uploaded,
          StatusValue.Scheduled,
          StatusValue.InProgress),
        artikel);
    }

    public static bool UpdateFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      return Update(
        UArtikel.GetFromWawiId(
          unicorn,
          shop,
          artikel,
          StatusValue.Uploaded,
          StatusValue.Scheduled,
          StatusValue.InProgress),
        artikel);
    }

    public static bool UpdateFromShopId(DatabaseConnector unicorn, UShop shop, Artikel artikel, params StatusValue[] status)
    {
      return Update(
        UArtikel.GetFromShopId(
          unicorn,
          shop,
          artikel,
          status),
        artikel);
    }

    /// <summary>
    /// Copies the row's ids, action, status, message and upload state into the article, or returns
    /// false when there is no row. The article's ShopId ends up as the stored ShopArtId.
    /// </summary>
    public static bool Update(UArtikel uArtikel, Artikel artikel)
    {
      if (uArtikel == null)
      {
        return false;
      }

      // check is already existing
      if (artikel.ShopId.HasContent() &&
          artikel.ShopId.StartsWith(Artikel.EmulatedPrefix) &&
          Regex.Matches(artikel.ShopId, Artikel.EmulatedPrefix).Count > 1)
      {
        artikel.ShopId = artikel.ShopId.Replace(Artikel.EmulatedPrefix, string.Empty);
        artikel.ShopId = Artikel.EmulatedPrefix + artikel.ShopId;
      }

      artikel.WawiId = uArtikel.WawiArtId;
      artikel.ShopId = uArtikel.ShopArtId;
      artikel.Action = uArtikel.Action;
      artikel.Status = uArtikel.Status;
      artikel.Message = uArtikel.Message;
      artikel.IsUploaded = uArtikel.IsUploaded();
      return true;
    }

    /// <summary>
    /// Copies into the sub-object only a sub-object row that is Scheduled with the given action.
    /// </summary>
    public static bool UpdateFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject, ActionValue action)
    {
      return Update(
        UArtikel.GetFromWawiId(
          unicorn,
          shop,
          artikel,
          subObject,
          StatusValue.Scheduled,
          action),
        subObject);
    }

    public static bool UpdateFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject)
    {
      return Update(
        UArtikel.GetFromWawiId(
          unicorn,
          shop,
          artikel,
          subObject,
          StatusValue.Uploaded),
        subObject);
    }

    public static bool UpdateFromShopId(DatabaseConnector unicorn, UShop shop, MappingObject subObject)
    {
      return Update(
        UArtikel.GetFromShopId(
          unicorn,
          shop,
          null,
          subObject,
          StatusValue.Uploaded),
        subObject);
    }

    public static bool UpdateFromShopId(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject)
    {
      return Update(
        UArtikel.GetFromShopId(
          unicorn,
          shop,
          artikel,
          subObject,
          StatusValue.Uploaded),
        subObject);
    }

    /// <summary>
    /// Copies the row into the sub-object, then collapses a repeated emulated prefix in its shop id
    /// the same way Save does.
    /// </summary>
    private static bool Update(UArtikel uArtikel, MappingObject subObject)
    {
      if (uArtikel == null)
      {
        return false;
      }

      subObject.WawiId = uArtikel.SubWawiArtId;
      subObject.ShopId = uArtikel.ShopArtId;
      subObject.Action = uArtikel.Action;
      subObject.Status = uArtikel.Status;
      subObject.Message = uArtikel.Message;

      // check is already existing
      if (subObject.ShopId.HasContent() &&
          subObject.ShopId.StartsWith(Artikel.EmulatedPrefix) &&
          Regex.Matches(subObject.ShopId, Artikel.EmulatedPrefix).Count > 1)
      {
        subObject.ShopId = subObject.ShopId.Replace(Artikel.EmulatedPrefix, string.Empty);
        subObject.ShopId = Artikel.EmulatedPrefix + subObject.ShopId;
      }

      return true;
    }

    /// <summary>
    /// All rows are read into a list first, and the callbacks run after the query has finished. A
    /// failing callback is logged at verbose level and the loop goes on.
    /// </summary>
    public static void ForAll(DatabaseConnector unicorn, UShop shop, Action<UArtikel> onAction, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var select = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.SubWawiArtId, -1)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, typeof(Artikel).Name)
          .WhereOr(Columns.Status, status);

      var successList = new List<UArtikel>();
      select.Execute(uArtikel =>
      {
        successList.Add(uArtikel);
        return true;
      }, exception => true);

      foreach (var article in successList)
      {
        try
        {
          onAction(article);
        }
        catch (Exception ex)
        {
          Log.Verbose(ex);
        }
      }
    }

    /// <summary>
    /// Counts main rows in the current playground mode that have the given statuses.
    /// </summary>
    public static long Count(DatabaseConnector unicorn, UShop shop, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var action = unicorn
          .AggregateFunction<UArtikel>(0)
          .Count(Columns.ID)
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.SubWawiArtId, -1)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, typeof(Artikel).Name);
      action.WhereOr(Columns.Status, status);
      return action.ExecuteInt64();
    }

    /// <summary>
    /// Iterates the sub-object rows of type T under the article (SubWawiArtId not -1); a failing
    /// callback is logged at verbose level and the loop goes on.
    /// </summary>
    public static void ForAll<T>(DatabaseConnector unicorn, UShop shop, Artikel artikel, Action<UArtikel> onAction, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var select = unicorn
          .Select<UArtikel>()
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.WawiArtId, artikel.WawiId)
          .Where(Columns.SubWawiArtId, "!=", -1)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, typeof(T).Name);
      select.WhereOr(Columns.Status, status);

      foreach (var uArtikel in select.Execute())
      {
        try
        {
          onAction(uArtikel);
        }
        catch (Exception ex)
        {
          Log.Verbose(ex);
        }
      }
    }

    /// <summary>
    /// Counts all main rows of the shop in the current mode, whatever their status; a failure is
    /// logged and gives 0.
    /// </summary>
    public static long GetCountAll(DatabaseConnector unicorn, UShop shop)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var result = 0L;
      try
      {
        result = unicorn
              .AggregateFunction<UArtikel>(0)
              .Count(Columns.ID)
              .Where(Columns.Playground, settings.UsePlayground)
              .Where(Columns.ShopId, shop.Id)
              .Where(Columns.Type, typeof(Artikel).Name)
              .ExecuteInt64();
      }
      catch (Exception ex)
      {
        Log.Warning(ex);
      }

      Log.ReleaseVerbose("Uploaded count for shop {0} is: {1}", shop.Id, result);
      return result;
    }

    /// <summary>
    /// Sums two counts. The first covers rows Uploaded or InProgress whose action is neither
    /// Inactive nor Del. The second covers Scheduled rows with a real shop id and a pending Del or
    /// Mod kind. Rows parked by the limit message are excluded from both. 10 rows of the first kind
    /// and 3 of the second give 13; if the second query fails, the first count is kept.
    /// </summary>
    public static long GetCountUploaded(DatabaseConnector unicorn, UShop shop)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var result = 0L;
      try
      {
        result = unicorn
              .AggregateFunction<UArtikel>(0)
              .Count(Columns.ID)
              .Where(Columns.Playground, settings.UsePlayground)
              .Where(Columns.ShopId, shop.Id)
              .Where(Columns.Type, typeof(Artikel).Name)
              .Where(Columns.Action, "!=", ActionValue.Inactive)
              .Where(Columns.Action, "!=", ActionValue.Del)
              .Where("AND (cMessage IS NULL OR", Columns.Message, "!=", ItemError.Artikel.Allgemeines.ArticleLimitReached.ToString(), ")")
              .WhereOr(Columns.Status, StatusValue.Uploaded, StatusValue.InProgress)
              .ExecuteInt64();

        var scheduledAction = unicorn
          .AggregateFunction<UArtikel>(0)
          .Count(Columns.ID)
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, typeof(Artikel).Name)
          .Where(Columns.Status, StatusValue.Scheduled)
          .Where($"AND (cShopArtId IS NOT NULL AND cShopArtId NOT LIKE '%{Artikel.RawPrefix}%' AND ", Columns.ShopArtId, "!=", string.Empty, " )")
          .Where("AND (cMessage IS NULL OR", Columns.Message, "!=", ItemError.Artikel.Allgemeines.ArticleLimitReached.ToString(), ")")
          .WhereOr(Columns.Action, ActionValue.Del, ActionValue.Mod, ActionValue.ModQuick, ActionValue.ModQuickPrio);
        result += scheduledAction.ExecuteInt64();
      }
      catch (Exception ex)
      {
        Log.Warning(ex);
      }

      Log.ReleaseVerbose("Uploaded count for shop {0} is: {1}", shop.Id, result);
      return result;
    }


    /// <summary>
    /// A status filter is added only when statuses are given, and a null artikel counts across all
    /// articles of the shop.
    /// </summary>
    public static long Count<T>(DatabaseConnector unicorn, UShop shop, Artikel artikel, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var action = unicorn
          .AggregateFunction<UArtikel>(0)
          .Count(Columns.ID)
          .Where(Columns.Playground, settings.UsePlayground)
          .Where(Columns.SubWawiArtId, "!=", -1)
          .Where(Columns.ShopId, shop.Id)
          .Where(Columns.Type, typeof(T).Name);

      if (artikel != null)
      {
        action.Where(Columns.WawiArtId, artikel.WawiId);
      }

      if (status.Length > 0)
      {
        action.WhereOr(Columns.Status, status);
      }

      return action.ExecuteInt64();
    }

    /// <summary>
    /// Routes the article to one callback. With no row, the article is new, and a row in progress
    /// is skipped entirely. Otherwise the row's state is copied into the article first: an Uploaded
    /// row goes to onChange or onRest according to HasChanged, and any other status is handled as
    /// new again.
    /// </summary>
    public static void Filter(DatabaseConnector unicorn, UShop shop, Artikel artikel, Action<Artikel> onAdd, Action<Artikel> onChange, Action<Artikel> onRest)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);
      var syncCoolDown = settings.ArtikelSyncCooldown;
      var uArtikel = GetFromWawiId(unicorn, shop, artikel);
      if (uArtikel == null)
      {
        Log.Transaction("New: artikel {0}", artikel);
        onAdd(artikel);
        return;
      }

      if (object.Equals(uArtikel.Status, StatusValue.InProgress))
      {
        return;
      }

      Update(uArtikel, artikel);
      if (object.Equals(uArtikel.Status, StatusValue.Uploaded))
      {
        if (HasChanged(uArtikel, artikel, syncCoolDown))
        {
          Log.Transaction("Changed: artikel {0}", artikel);
          onChange(artikel);
          return;
        }

        Log.Transaction("Unchanged: artikel {0}", artikel);
        onRest(artikel);
      }
      else
      {
        Log.Transaction("New: artikel {0}", artikel);
        onAdd(artikel);
      }
    }

    /// <summary>
    /// Decides whether an uploaded article needs a Mod. The stock and change-date tests run only
    /// when LastCheck is set; the special-price date and the final price are always checked.
    /// </summary>
    public static bool HasChanged(UArtikel uArtikel, Artikel artikel, long syncCoolDown)
    {
      if (uArtikel.LastCheck != null)
      {
        var lastCheck = uArtikel.LastCheck.Value;
        // With StockPolicy, a stock that differs from the stored Bestand by more than a tiny
        // tolerance counts as a change.
        if (artikel.StockPolicy && !MathUtils.IsApproximatelyEqual(artikel.Lagerbestand, uArtikel.Bestand, 0.0001m))
        {
          return true;
        }

        // Without a cooldown, a change after the last check counts directly; an article without
        // LastChange compares as never changed.
        if (lastCheck < (artikel.LastChange ?? DateTime.MinValue))
        {
          if (syncCoolDown > 0)
          {
            // Interval exceeds state
            // 10 0 = 0 <= 0 is not changed if the cooldown isnt exceeded
            if (artikel.Lagerbestand <= 0 && artikel.StockPolicy)
            {
              return true;
            }

            // Force unchanged if in cooldown 10 0 = 0 <= 0 is not changed if the cooldown isnt exceeded
            if (lastCheck < (artikel.LastChange ?? DateTime.Now).AddDays(syncCoolDown))
            {
              return true;
            }
          }
          else
          {
            return true;
          }
        }
      }

      // A special-price date that has been reached counts as a change.
      if (uArtikel.LatestNextCheck != null && uArtikel.LatestNextCheck <= DateTime.Now)
      {
        return true;
      }

      // Prices are compared within 0.005, so 9.99 against 10.00 is a change.
      if (!MathUtils.IsApproximatelyEqual(artikel.FinalPreis, uArtikel.FinalPreis, 0.005m))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Hands the sub-object to onAdd unless its row exists and is InProgress or Uploaded; other
    /// statuses count as new again.
    /// </summary>
    public static void Filter<T>(DatabaseConnector unicorn, UShop shop, Artikel artikel, T t, Action<T> onAdd)
      where T : MappingObject
    {
      var uArtikel = GetFromWawiId(unicorn, shop, artikel, t);
      if (uArtikel != null)
      {
        if (object.Equals(uArtikel.Status, StatusValue.InProgress))
        {
          return;
        }

        if (object.Equals(uArtikel.Status, StatusValue.Uploaded))
        {
          return;
        }
      }

      Log.Transaction("{0} {1} is new", t.GetType().Name, t);
      onAdd(t);
    }

    /// <summary>
    /// A missing row, or a pending Add in Scheduled or Uploaded state, counts as new, and
    /// InProgress is skipped. Otherwise the changed predicate decides, and on a change the row's
    /// state is copied into the sub-object before onChange runs.
    /// </summary>
    public static void Filter<T>(DatabaseConnector unicorn, UShop shop, Artikel artikel, T t, Action<T> onAdd, Func<UArtikel, T, bool> changed, Action<T> onChange)
      where T : MappingObject
    {
      var uArtikel = GetFromWawiId(unicorn, shop, artikel, t);
      if (uArtikel == null ||
          ((object.Equals(uArtikel.Status, StatusValue.Scheduled) ||
          object.Equals(uArtikel.Status, StatusValue.Uploaded))
          &&
          object.Equals(uArtikel.Action, ActionValue.Add)))
      {
        Log.Transaction("{0} {1} is new", t.GetType().Name, t);
        onAdd(t);
        return;
      }

      if (object.Equals(uArtikel.Status, StatusValue.InProgress))
      {
        return;
      }

      if (changed(uArtikel, t))
      {
        Log.Transaction("{0} {1} has changed", t.GetType().Name, t);
        Update(uArtikel, t);
        onChange(t);
        return;
      }

      Log.Transaction("{0} {1} neither new nor changed", t.GetType().Name, t);
    }

    public static void FilterDeleted<T>(DatabaseConnector unicorn, UShop shop, Artikel artikel, List<T> tList, Action<T> onDelete)
      where T : MappingObject, new()
    {
      ForAll<T>(
        unicorn,
        shop,
        artikel,
        uArtikel =>
        {
          var t = uArtikel.ToSubArtikel<T>();
          if (t.WawiId > 0 && !tList.Contains(t) && t.Status == StatusValue.Uploaded)
          {
            Log.Transaction("{0} {1} no longer linked to {2}", t.GetType().Name, t, artikel);
            onDelete(t);
          }
        });
    }

    /// <summary>
    /// Both articles must have a main row (Uploaded, Scheduled or InProgress), and no uploaded link
    /// row for this cross-selling entry may exist. These lookups also copy row state into artikel
    /// and crossArtikel.
    /// </summary>
    public static void FilterNew(DatabaseConnector unicorn, UShop shop, Artikel artikel, CrossSelling crossArtikel, Action<CrossSelling> onAdd)
    {
      if (UpdateFromWawiId(unicorn, shop, artikel) &&
          UpdateFromWawiId(unicorn, shop, crossArtikel) &&
          !UpdateFromWawiId(unicorn, shop, artikel, crossArtikel))
      {
        onAdd(crossArtikel);
        Log.Transaction("Artikel {0} not linked to {1}", crossArtikel, artikel);
      }
    }

    /// <summary>
    /// Without LastCheck, the image counts as changed. Otherwise it counts as changed when its
    /// change date lies after LastCheck or LastProcess or its position differs. An unchanged image
    /// still goes to onChange while a scheduled Mod is pending.
    /// </summary>
    public static void Filter(DatabaseConnector unicorn, UShop shop, Artikel artikel, ArtikelBild artikelBild, Action<ArtikelBild> onAdd, Action<ArtikelBild> onChange)
    {
      Filter(
        unicorn,
        shop,
        artikel,
        artikelBild,
        onAdd,
        (uArtikel, bild) =>
        {
          if (uArtikel.LastCheck != null)
          {
            if (!(uArtikel.LastCheck < artikelBild.LastChange ||
                  uArtikel.LastProcess < artikelBild.LastChange ||
                  uArtikel.Position != artikelBild.Position))
            {
              return uArtikel.Action == ActionValue.Mod && uArtikel.Status == StatusValue.Scheduled;
            }
          }

          return true;
        },
        onChange);
    }

    /// <summary>
    /// Returns null when the main row is missing; no row is created.
    /// </summary>
    public static string GetVariantDefinitionHash(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      // Align because of backward compatibility with <2.5.0>, for safety reasons
      var uArtikel = GetFromWawiId(unicorn, shop, artikel);
      if (uArtikel == null)
      {
        return null;
      }

      return uArtikel.Hash;
    }

    /// <summary>
    /// An existing main row only gets its Hash replaced. A missing one is created as Uploaded with
    /// the article's shop id, after the emulated prefix has been collapsed.
    /// </summary>
    public static void SetVariantDefinitionHash(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop);

      // check is already existing
      if (artikel.ShopId.HasContent() &&
          artikel.ShopId.StartsWith(Artikel.EmulatedPrefix) &&
      Regex.Matches(artikel.ShopId, Artikel.EmulatedPrefix).Count > 1)
      {
        artikel.ShopId = artikel.ShopId.Replace(Artikel.EmulatedPrefix, string.Empty);
        artikel.ShopId = Artikel.EmulatedPrefix + artikel.ShopId;
      }

      var uArtikel = GetFromWawiId(unicorn, shop, artikel);
      if (uArtikel == null)
      {
        uArtikel = new UArtikel();
        uArtikel.Playground = settings.UsePlayground;
        uArtikel.ShopId = shop.Id;
        uArtikel.WawiArtId = artikel.WawiId;
        uArtikel.SubWawiArtId = -1;
        uArtikel.ShopArtId = artikel.ShopId;
        uArtikel.Type = typeof(Artikel).Name;
        uArtikel.Status = StatusValue.Uploaded;
        uArtikel.Condition = Condition.neu;
      }

      uArtikel.Hash = artikel.VariantDefinitionHash;
      unicorn.Save(uArtikel);
    }

    /// <summary>
    /// Returns the distinct Wawi ids of all main rows in the shop, across both playground modes.
    /// </summary>
    public static IEnumerable<long> GetIds(DatabaseConnector unicorn, UShop shop)
    {
      return
        unicorn
        .Select<UArtikel>()
        .Where(Columns.ShopId, shop.Id)
        .Where(Columns.Type, typeof(Artikel).Name)
        .Execute()
        .Map(uArtikel => uArtikel.WawiArtId)
        .Distinct();
    }

    /// <summary>
    /// Tests whether any main row of the shop in the given modulo group (WawiArtId % modulo = id)
    /// has this action.
    /// </summary>
    public static bool Contains(DatabaseConnector unicorn, UShop shop, long modulo, long id, ActionValue action)
    {
      return unicorn
        .ExistsFunction<UArtikel>()
        .Where(Columns.ShopId, shop.Id)
        .Where(Columns.Type, typeof(Artikel).Name)
        .Where(Columns.WawiArtId, $"% {modulo} =", id)
        .Where(Columns.Action, action)
        .Execute();
    }

    /// <summary>
    /// Schedules one row by hand. Add first drops the mapping, Mod on a row that is not uploaded
    /// becomes Add, and other actions run only on uploaded rows, so Del on a row that is not
    /// uploaded does nothing. The write goes through the main-row Update, with error count and
    /// message reset.
    /// </summary>
    public static void ReSchedule(DatabaseConnector unicorn, UArtikel uArtikel, UShop shop, ActionValue action, string reason)
    {
      // Needed in upload thread
      if (uArtikel != null)
      {
        var article = uArtikel.ToArtikel();

        // Check until emulation for vako is handled
        if (action == ActionValue.Add)
        {
          UMapping.DeleteMapping(unicorn, shop, article);
        }

        // Prevents adding non existing articles on mod all
        if (action == ActionValue.Mod && !UArtikel.IsUploaded(uArtikel))
        {
          action = ActionValue.Add;
        }

        if (action == ActionValue.Add || UArtikel.IsUploaded(uArtikel))
        {
          try
          {
            UArtikel.Update(
            unicorn,
            shop,
            article,
            uA =>
            {
              uA.Action = action;
              uA.Status = StatusValue.Scheduled;
              uA.Message = null;
              uA.SuppressUntil = null;
              uA.ErrorCount = 0;
              // The label reads mod or add for those actions and del for every other action,
              // Inactive included.
              uA.HashArtikel =
                $"manually scheduled {(action == ActionValue.Mod ? "mod" : action == ActionValue.Add ? "add" : "del")} by user in gui";
              // A fixed past timestamp makes LastCheck earlier than any change date, so HasChanged
              // and the image Filter treat the article as changed on their next run.
              uA.LastCheck = DateTime.Parse("1988/07/07 17:48:00");
              uA.ScheduledReason = reason;
            },
            $"uArtikel.Reshedule({reason ?? "unknown reason by uArtikel.ReShedule()"})");
          }
          catch (Exception)
          {
            // ignore sometimes selected article is gone at the process of scheduling
          }
        }
      }
    }

    /// <summary>
    /// Reschedules uploaded rows that carry a removal action. The IsUploaded test sees Action
    /// Inactive or Del, so only rows with a real shop id pass.
    /// </summary>
    public static void ReScheduleFalseInactive(DatabaseConnector unicorn, UShop shop, ActionValue action, string reason)
    {
      var uArtikels = GetAllUploadedFromAction(unicorn, shop, ActionValue.Inactive, ActionValue.Del);
      if (uArtikels != null)
      {
        foreach (var uArtikel in uArtikels)
        {
          // Needed in upload thread
          if (uArtikel.IsUploaded())
          {
            ReSchedule(unicorn, uArtikel, shop, action, reason);
          }
        }
      }
    }

    /// <summary>
    /// For Mod, only uploaded or scheduled rows are found by the shop id; other actions match any
    /// status. A missing row makes ReSchedule do nothing.
    /// </summary>
    public static void ReSchedule(DatabaseConnector unicorn, Artikel artikel, UShop shop, ActionValue action, string reason)
    {
      var uArtikel = action == ActionValue.Mod ?
        UArtikel.GetFromShopId(unicorn, shop, artikel, StatusValue.Uploaded, StatusValue.Scheduled) :
        UArtikel.GetFromShopId(unicorn, shop, artikel);
      ReSchedule(unicorn, uArtikel, shop, action, reason);
    }

    /// <summary>
    /// Reschedules every main row of the shop in the current mode, narrowed to uploaded and
    /// scheduled rows for Mod.
    /// </summary>
    public static void ReSchedule(DatabaseConnector unicorn, UShop shop, ActionValue action, string reason)
    {
      var uArtikels = action == ActionValue.Mod ?
        UArtikel.GetAllFromShopId(unicorn, shop, StatusValue.Uploaded, StatusValue.Scheduled) :
        UArtikel.GetAllFromShopId(unicorn, shop);
      if (uArtikels != null)
      {
        foreach (var uArtikel in uArtikels)
        {
          ReSchedule(unicorn, uArtikel, shop, action, reason);
        }
      }
    }

    public static void ReUploadAllOfType(DatabaseConnector unicorn, UShop shop, Artikel artikel, MappingObject subObject, string reason)
    {
      var uArtikel = GetFromWawiId(unicorn, shop, artikel);
      ReUploadAllOfType(unicorn, shop, uArtikel, subObject, reason);
    }

    /// <summary>
    /// Schedules the main article for Mod and every sub-object row of the given type for Add,
    /// clearing messages, counts, codes and suppression on those rows.
    /// </summary>
    public static void ReUploadAllOfType(DatabaseConnector unicorn, UShop shop, UArtikel uArtikel, MappingObject subObject, string reason)
    {
      // Needed in upload thread
      if (uArtikel != null)
      {
        var article = uArtikel.ToArtikel();
        ReSchedule(unicorn, article, shop, ActionValue.Mod, reason);
        var uSubArtikels = UArtikel.GetAllFromType(unicorn, shop, article, subObject);
        foreach (var uSubArtikel in uSubArtikels)
        {
          UArtikel.Update(
            unicorn,
            uSubArtikel,
            uA =>
            {
              uA.Action = ActionValue.Add;
              uA.Status = StatusValue.Scheduled;
              uA.Message = null;
              uA.SuppressUntil = null;
              uA.ErrorCount = 0;
              uA.ErrorCodes = new List<long>();
              uA.HashArtikel = $"{nameof(UArtikel)}.{nameof(ReUploadAllOfType)}()";
              uA.LastCheck = DateTime.Parse("1988/07/07 17:48:00");
              uA.ScheduledReason = reason;
            },
            $"uArtikel.{nameof(ReUploadAllOfType)}({reason ?? $"unknown reason by {nameof(ReUploadAllOfType)}()"})");
        }
      }
    }

    /// <summary>
    /// Returns an empty string when no hash is stored or no row exists; nothing is written.
    /// </summary>
    public static string GetArtikelHash(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var uArtikel = GetOrCreate(unicorn, shop, artikel);
      return uArtikel.HashArtikel ?? string.Empty;
    }

    /// <summary>
    /// True only while SuppressUntil lies in the future. A missing row is read as an unsaved new
    /// row and gives false.
    /// </summary>
    public static bool IsSuppressed(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      var uArtikel = GetOrCreate(unicorn, shop, artikel);
      return uArtikel.SuppressUntil != null && uArtikel.SuppressUntil > DateTime.Now;
    }

    /// <summary>
    /// Del and Inactive are not needed when the row is not uploaded, and Add is not needed when it
    /// is. The Mod kinds always return true, and other values give false.
    /// </summary>
    public static bool ActionNotNeededAnymore(DatabaseConnector unicorn, UShop shop, Artikel artikel, ActionValue action)
    {
      var uArtikel = GetOrCreate(unicorn, shop, artikel);
      if (uArtikel == null)
      {
        return false;
      }

      switch (action)
      {
        case ActionValue.Del:
        case ActionValue.Inactive:
          return !IsUploaded(uArtikel);

        case ActionValue.Mod:
        case ActionValue.ModQuick:
        case ActionValue.ModQuickPrio:
          return true;

        case ActionValue.Add:
          return IsUploaded(uArtikel);

        default:
          return false;
      }
    }

    // after image filter and mapping
    public static void CheckAlreadyUploadedImages(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      // already uploaded by other articles
      if (artikel.ArtikelBilder != null)
      {
        // Checks only images whose AlreadyUploaded is still unknown and that have a hash. A
        // missing storage entry means the image is marked as not uploaded.
        foreach (var p in artikel.ArtikelBilder)
        {
          if (!p.AlreadyUploaded.HasValue && p.Hash.HasContent())
          {
            var uStorages = unicorn
                      .Select<UStorage>()
                      .Where(UStorage.Columns.Hash, p.Hash)
                      .Execute();

            // Cant upload action as usual, if storage is gone
            if (uStorages == null || uStorages.Count == 0)
            {
              p.AlreadyUploaded = false;
            }
            else
            {
              foreach (var uStorage in uStorages)
              {
                // Each storage row with this hash overwrites the result, so the last one decides:
                // an earlier true followed by a row without a picture id ends as false. With a
                // picture id, the image counts as uploaded when an uploaded image row under this
                // article has that id as its sub id and action Add or Mod.
                if (uStorage.WawiPicId <= 0)
                {
                  p.AlreadyUploaded = false;
                }
                else
                {
                  // shop id is from image<id> for legacy reasons
                  p.AlreadyUploaded = unicorn
                          .Select<UArtikel>()
                          .Where(Columns.ShopId, shop.Id)
                          .Where(Columns.Type, typeof(ArtikelBild).Name)
                          .Where(Columns.WawiArtId, artikel.WawiId)
                          .Where(Columns.SubWawiArtId, uStorage.WawiPicId)
                          .Where(Columns.Status, StatusValue.Uploaded)
                          .WhereOr(Columns.Action, ActionValue.Add, ActionValue.Mod)
                          .ExecuteFirst() != null;
                }
              }
            }
          }
        }
      }
    }

    public static void DeleteDuplicateEntries(DatabaseConnector unicorn)
    {
      try
      {
        // Finds main Artikel rows that share playground, shop, type, Wawi id and sub id with
        // another row, then groups them by shop and Wawi id.
        var duplicates = unicorn
        .Select<UArtikel>()
        .Raw("select a.* from tArtikel a join (select bPlayground, kShopId, cType, kWawiArtId, kSubWawiArtId from tArtikel group by bPlayground, kShopId, cType, kWawiArtId, kSubWawiArtId having count(*) > 1) b on a.bPlayground = b.bPlayground and a.kShopId = b.kShopId and a.cType = b.cType and a.cType = 'Artikel' and a.kWawiArtId = b.kWawiArtId and a.kSubWawiArtId = b.kSubWawiArtId")
        .Execute();
        if (duplicates != null)
        {
          var duplicateMap = new Dictionary<long /*shop*/, List<UArtikel>>();
          foreach (var duplicate in duplicates)
          {
            if (!duplicateMap.ContainsKey(duplicate.ShopId))
            {
              duplicateMap.Add(duplicate.ShopId, new List<UArtikel>());
            }

            duplicateMap[duplicate.ShopId].Add(duplicate);
          }

          if (duplicates.Count == 0)
          {
            return;
          }

          foreach (var duplicateShop in duplicateMap)
          {
            var duplicateShopId = duplicateShop.Key;
            var duplicateWawiMap = new Dictionary<long /*wawi*/, List<UArtikel>>();
            foreach (var duplicateShopArtikel in duplicateShop.Value)
            {
              if (!duplicateWawiMap.ContainsKey(duplicateShopArtikel.WawiArtId))
              {
                duplicateWawiMap.Add(duplicateShopArtikel.WawiArtId, new List<UArtikel>());
              }

              duplicateWawiMap[duplicateShopArtikel.WawiArtId].Add(duplicateShopArtikel);
            }

            if (duplicateWawiMap.Count == 0)
            {
              continue;
            }

            foreach (var duplicateArtikelWithWawiId in duplicateWawiMap)
            {
              var duplicateWawiId = duplicateArtikelWithWawiId.Key;

              // Optimized mixups
              var uploadedList = new List<UArtikel>();
              var notUploadedList = new List<UArtikel>();
              foreach (var uArtikel in duplicateArtikelWithWawiId.Value)
              {
                if (uArtikel.IsUploaded())
                {
                  uploadedList.Add(uArtikel);
                }
                else
                {
                  notUploadedList.Add(uArtikel);
                }
              }

              UArtikel uploadedArtikel = null;
              // Keeps the single uploaded row, else the uploaded row with the highest Id, else the
              // row with the highest Id overall. Ids 5 (uploaded) and 9 (not uploaded) keep 5 and
              // delete 9.
              switch (uploadedList.Count)
              {
                case 0:
                  if (notUploadedList.Count > 0)
                  {
                    uploadedArtikel = notUploadedList.OrderByDescending(item => item.Id).First();
                  }

                  break;
                case 1:
                  uploadedArtikel = uploadedList[0];
                  break;
                default:
                  uploadedArtikel = uploadedList.OrderByDescending(item => item.Id).First();
                  break;
              }

              if (uploadedArtikel != null)
              {
                // Deletes every other Artikel row of that shop, Wawi id and playground mode,
                // keeping the chosen one. A failure ends the run and is logged as a warning.
                unicorn.Execute($"DELETE FROM tArtikel WHERE kShopId = {duplicateShopId} AND kWawiArtId = {duplicateWawiId} AND bPlayground = {(uploadedArtikel.Playground ? 1 : 0)} AND cType = 'Artikel' AND kId != {uploadedArtikel.Id}");
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Warning(ex);
      }
    }
  }
}
