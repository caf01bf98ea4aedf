/*
 * Keeps one row per shop and category in tKategorie that tracks its upload lifecycle: the pending
 * action, status, last error, retry count, suppression time and content hash. Schedule,
 * InProgress, Success and Error all go through Save, then Update, then GetOrCreate, so the first
 * write for an unknown category creates its row. Save copies the shop id and hash onto the row and
 * refreshes LastCheck before the state-specific lambda runs, then the row is saved. Filter
 * compares an incoming category with its stored row to choose between onAdd and onChange. A static
 * list shared by all threads makes onAdd fire once for a category that has no row yet. The
 * properties read and write columns by the indices of the Columns enum, and RegisterColumns binds
 * those indices to table column names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;
using Newtonsoft.Json;

namespace Draderel.Common.Database.Unicorn
{
  public sealed class UKategorie : UnicornTable
  {
    /// <summary>
    /// Pairs of shop and category that Filter has already reported as new. The list is shared
    /// across threads and is only touched inside a lock on itself; Contains matches pairs through
    /// Tuple equality of both components.
    /// </summary>
    private static readonly List<Tuple<UShop, Draderel.Common.Interface.Kategorie>> NewKategorien = new List<Tuple<UShop, Draderel.Common.Interface.Kategorie>>();

    //Invoke Wawi
    public static void Schedule(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie, ActionValue action, string reason)
    {
      // Scheduling clears the error type and message, so a scheduled row never carries the text of
      // an earlier failure. ErrorCount and SuppressUntil are left unchanged.
      Save(unicorn, shop, kategorie, uKategorie =>
      {
        uKategorie.Action = action;
        uKategorie.Status = StatusValue.Scheduled;

        uKategorie.ErrorType = ErrorValue.None;
        uKategorie.Message = null;

        uKategorie.ScheduledReason = reason;
      });
    }

    public static void ReSchedule(DatabaseConnector unicorn)
    {
      // All rescheduling logic lives in the stored procedure; no shop or category is passed to it.
      unicorn.Execute("draderel_spReScheduleKategorie");
    }

    //Start Upload cycle (for single Kategorie)
    public static void InProgress(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie)
    {
      Save(unicorn, shop, kategorie, uKategorie =>
      {
        // A row with no pending action, for example a freshly created one or one whose retries
        // Error stopped, is treated as Add for this upload.
        uKategorie.Action = uKategorie.Action == ActionValue.None ? ActionValue.Add : uKategorie.Action;
        uKategorie.Status = StatusValue.InProgress;

        uKategorie.ErrorType = ErrorValue.None;
      });
    }

    //End Upload cycle with unchanged action
    //End Upload cycle with change of action
    public static void Success(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie, ActionValue action = ActionValue.None)
    {
      // Marks the row Uploaded and clears message and error codes; ErrorCount is not touched here.
      Save(unicorn, shop, kategorie, uKategorie =>
      {
        uKategorie.Status = StatusValue.Uploaded;

        uKategorie.ErrorType = ErrorValue.None;
        uKategorie.Message = null;
        uKategorie.ErrorCodes = new List<long>();

        uKategorie.LastCheck = DateTime.Now;

        // Suppression is only set after an Add: with SuppressMinutes = 30 the row counts as
        // suppressed in IsSuppressed for the next 30 minutes.
        if (uKategorie.Action == ActionValue.Add)
          uKategorie.SuppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);

        //wir sind hierher gelangt, weil der Maptask den Artikel zum Inaktiv/Löschen gesetzt hat
        if (action == ActionValue.Del || action == ActionValue.Inactive)
          uKategorie.Action = action;
      });
    }

    //End Upload cycle by Errors from Shop
    public static void Error(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie, List<ItemError> errors, bool setAdd = false)
    {
      // One MarketplaceAssert among the errors marks the whole batch as an assert, which later
      // leaves the row Marketplaced rather than Scheduled for a retry.
      var errorType = errors.Exists(error => error.Type == ErrorValue.MarketplaceAssert) ? ErrorValue.MarketplaceAssert : ErrorValue.MarketplaceError;

      // The error list is collapsed into one message string and the list of its codes, then
      // handled by the overload below.
      Error(unicorn, shop, kategorie, errorType, errors.AsString(), errors.Map(error => error.Code), setAdd);
    }

    //End Upload cycle by Unicorn 2 behavior
    public static void Error(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie, ErrorValue error, string message, List<long> errorCodes, bool setAdd = false)
    {
      Save(unicorn, shop, kategorie, uKategorie =>
      {
        // A null stored message is compared as empty text. The repeat check below stops retries by
        // setting Action to None once the same message arrives while ErrorCount is already above
        // 8. Otherwise a None action, or any call with setAdd, becomes Add.
        var sameMessage = message.Equals(uKategorie.Message ?? string.Empty);

        // If we see the same error repeatedly, we prevent endless loops by stopping to retry
        if (message.Equals(uKategorie.Message ?? string.Empty) && uKategorie.ErrorCount > 8)
          uKategorie.Action = ActionValue.None;
        else
        {
          //Subsequent errors should not change the retry counter
          if (uKategorie.Action != ActionValue.None && !setAdd)
          {
            // Quick modification modes fall back to a plain Mod for the retry; any other pending
            // action is kept as it is.
            if (uKategorie.Action == ActionValue.ModQuick || uKategorie.Action == ActionValue.ModQuickPrio)
              uKategorie.Action = ActionValue.Mod;
          }
          else
            uKategorie.Action = ActionValue.Add;
        }
        // MarketplaceAssert leaves the row Marketplaced and AssertError leaves it Asserted, so
        // neither is retried as Scheduled; every other error type reschedules it.
        uKategorie.Status = error == ErrorValue.MarketplaceAssert ? StatusValue.Marketplaced : error == ErrorValue.AssertError ? StatusValue.Asserted : StatusValue.Scheduled;

        // Only the rescheduled case records a reason, which names the error type.
        uKategorie.ScheduledReason = error == ErrorValue.MarketplaceAssert ? string.Empty : error == ErrorValue.AssertError ? string.Empty : "UKategorie.Error, ErrorType = " + error.ToString();;

        uKategorie.ErrorType = error;
        uKategorie.Message = message;
        uKategorie.ErrorCodes = errorCodes;

        // ErrorCount is read before the increment below. With the same message and a stored count
        // of 4, the row is suppressed for one day; with a count of 3 it gets the shop's normal
        // SuppressMinutes.
        uKategorie.SuppressUntil = sameMessage && uKategorie.ErrorCount > 3 ? DateTime.Now.AddDays(1) : DateTime.Now.AddMinutes(shop.SuppressMinutes);
        // A new message restarts the count at 1. The same message increments it, for example 9
        // becomes 10, which also keeps the stop condition above true on the next repeat.
        uKategorie.ErrorCount = sameMessage ? uKategorie.ErrorCount + 1 : 1;
      });
    }

    /// <summary>
    /// Shared prefix of every state change: ShopKatId and Hash are overwritten from the incoming
    /// category first, so each lambda already sees the new hash, and the log line records the old
    /// and new hash.
    /// </summary>
    private static void Save(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie, Action<UKategorie> onKategorie)
    {
      Update(unicorn, shop, kategorie, uKategorie =>
      {
        Log.ReleaseVerbose("From {0} to {1} ({2})", uKategorie.Hash, kategorie.Hash, kategorie.HashString);
        uKategorie.ShopKatId = kategorie.ShopId;
        uKategorie.Hash = kategorie.Hash;

        uKategorie.LastCheck = DateTime.Now;

        onKategorie(uKategorie);
      });
    }

    /// <summary>
    /// Load or create, mutate, then save, so each call writes exactly one row.
    /// </summary>
    private static void Update(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie, Action<UKategorie> onKategorie)
    {
      var uKategorie = GetOrCreate(unicorn, shop, kategorie);

      onKategorie(uKategorie);

      unicorn.Save(uKategorie);
    }

    /// <summary>
    /// Returns the existing row for the category's WawiId, or a new unsaved row stamped with the
    /// playground setting, shop id, the Kategorie type name and the hash.
    /// </summary>
    public static UKategorie GetOrCreate(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop, false);

      var uKategorie = GetFromWawiId(unicorn, shop, kategorie);
      if (uKategorie != null)
        return uKategorie;

      uKategorie = new UKategorie
        {
          Playground = settings.UsePlayground,

          WawiKatId  = (int)kategorie.WawiId,
          ShopId     = (int)shop.Id,

          Type       = typeof(Draderel.Common.Interface.Kategorie).Name,

          Hash       = kategorie.Hash,
        };

      // OberKatID is only set when the parent category already has a row; otherwise it stays at
      // its default.
      if (kategorie.OberKategorie != null)
      {
        var uOberKat = GetFromWawiId(unicorn, shop, kategorie.OberKategorie);

        if (uOberKat != null)
          uKategorie.OberKatID = uOberKat.Id;
      }
      
      return uKategorie;
    }

    /// <summary>
    /// Removes every row of the shop, whatever its playground flag or type, with the call wrapped
    /// by ExceptionUtils.DoCatched at Warning level.
    /// </summary>
    public static void Purge(DatabaseConnector unicorn, UShop shop)
    {
      // Wegen vieler Auffälligkeiten in der Tabelle tKategorie
      ExceptionUtils.DoCatched(() =>
      {
        unicorn.Delete<UKategorie>()
          .Where(Columns.ShopId, shop.Id).Execute();
      }, false, Log.LogLevel.Warning);
    }

    /// <summary>
    /// Deletes the category and, recursively, every row whose OberKatID points at it, children
    /// first. Each child is rebuilt through ToKategorie, so the recursion matches it by WawiId.
    /// </summary>
    public static void Delete(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop, false);

      try
      {
        var uKategorie = GetFromWawiId(unicorn, shop, kategorie);
        if (uKategorie != null)
        {
          //alle Unterkats
          var unterKats = unicorn.Select<UKategorie>().Where(Columns.OberKatID, uKategorie.Id).Execute();
          
          // Each child's deletion is wrapped separately, and failures in the lookup are logged as
          // warnings, so the category's own row below is still deleted.
          if (unterKats != null)
            foreach (var unterKat in unterKats)
              ExceptionUtils.DoCatched(() => Delete(unicorn, shop, unterKat.ToKategorie()), false, Log.LogLevel.Warning);
        }
      }
      catch (Exception e)
      {
        Log.Warning(e);
      }
	  
      //löschen
      unicorn.Delete<UKategorie>()
        .Where(Columns.Playground, settings.UsePlayground)
        .Where(Columns.ShopId, shop.Id)
        .Where(Columns.WawiKatId, kategorie.WawiId)
        .Execute();

      //Ref aufräumen
      if (kategorie.ShopId.HasContent(false))
      {
        // UArtikel rows of the Kategorie type whose ShopArtId equals this category's shop id are
        // the references cleaned up here. This only runs when the category has a shop id.
        var uArtikels = unicorn.Select<UArtikel>()
          .Where(UArtikel.Columns.Playground, settings.UsePlayground)
          .Where(UArtikel.Columns.ShopId, shop.Id)
          .Where(UArtikel.Columns.Type, typeof(Draderel.Common.Interface.Kategorie).Name)
          .Where(UArtikel.Columns.ShopArtId, kategorie.ShopId)
          .Execute();
        
        if (uArtikels != null)
          foreach (var uArtikel in uArtikels)
          {
            //vorher wird auf MOD gesetzt, weil ein AST auch bei tKat.Add prüft
            UArtikel.SetArtikelMod(unicorn, shop, uArtikel.ToArtikel(null));
            
            // Deletes the UArtikel reference rows after the row has been set to Mod.
            unicorn.Delete<UArtikel>()
              .Where(UArtikel.Columns.Playground, settings.UsePlayground)
              .Where(UArtikel.Columns.ShopId, shop.Id)
              .Where(UArtikel.Columns.Type, typeof(Draderel.Common.Interface.Kategorie).Name)
              .Where(UArtikel.Columns.ShopArtId, kategorie.ShopId)
              .Execute();
          }
      }
    }

    //Wawi -> Upload | Non-Shop-Thread
    public static void Filter(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie, Action<Draderel.Common.Interface.Kategorie> onAdd, Action<Draderel.Common.Interface.Kategorie> onChange)
    {
      // Without a row, the category is new for this shop; with one, the stored status and hash
      // decide what happens.
      var uKategorie = GetFromWawiId(unicorn, shop, kategorie);
      if (uKategorie == null)
      {
        // If two Kategorien instances of the same field are existing, we trigger the "onAdd" simply once
        bool triggerOnAdd = false;

        // Checking and adding under one lock lets only the first caller with an equal pair trigger
        // onAdd.
        lock (NewKategorien)
        {
          Tuple<UShop, Draderel.Common.Interface.Kategorie> tuple = new Tuple<UShop, Draderel.Common.Interface.Kategorie>(shop, kategorie);

          if (!NewKategorien.Contains(tuple))
          {
            triggerOnAdd = true;

            NewKategorien.Add(tuple);
          }
        }

        if (triggerOnAdd)
        {
          Log.Transaction("Kategorie {0} is new", kategorie);
          onAdd(kategorie);
        }
        else
          Log.Transaction("Kategorie {0} is new but someone else already found it", kategorie);
      }
      else
      {
        // A category that is currently uploading is skipped without any callback.
        if (Equals(uKategorie.Status, StatusValue.InProgress))
          return;

        // Copies the stored ids, status and message into the caller's category object before the
        // callbacks see it.
        Update(uKategorie, kategorie);

        if (Equals(uKategorie.Status, StatusValue.Uploaded))
        {
          // An uploaded row only counts as changed when its stored hash is missing or differs; an
          // equal hash triggers nothing.
          if (uKategorie.Hash == null || !string.Equals(uKategorie.Hash, kategorie.Hash))
          {
            Log.ReleaseVerbose("Kategorie {0} was changed from {1} to {2} ({3})", kategorie, uKategorie.Hash, kategorie.Hash, kategorie.HashString);
            onChange(kategorie);
          }
        }
        else
        {
          // Any status other than InProgress or Uploaded, such as Scheduled or Asserted, sends the
          // category through onAdd again.
          Log.Transaction("Kategorie {0} is new", kategorie);
          onAdd(kategorie);
        }
      }
    }

    //Wawi -> Delete & Mod -> Kategorien aktiv, Shop Manuell
    //Wawi -> ReUpload -> Wawi Completed
    public static void ForAll(DatabaseConnector unicorn, UShop shop, Action<UKategorie> onAction, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop, false);

      var select = unicorn.Select<UKategorie>()
        .Where(Columns.Playground, settings.UsePlayground)
        .Where(Columns.ShopId, shop.Id)
        .Where(Columns.Type, typeof(Draderel.Common.Interface.Kategorie).Name);

      // Each given status adds a further Where on Status; with no status passed, rows of every
      // status are selected.
      foreach (var s in status)
        select = select.Where(Columns.Status, s.ToString());

      // Rows are collected first, so onAction runs only after the query has finished.
      var successList = new List<UKategorie>();

      //execute without catch
      select.Execute(uKategorie =>
      {
        successList.Add(uKategorie);

        return true;
      }, exception => true);

      // execute catchable
      foreach (var uKategorie in successList)
      {
        try
        {
          // An exception from onAction is logged at verbose level and the loop continues with the
          // next row.
          onAction(uKategorie);
        }
        catch (Exception e)
        {
          Log.Verbose(e);
        }
      }
    }

    //Shop -> Download | All Threads
    public static List<Draderel.Common.Interface.Kategorie> GetAll(DatabaseConnector unicorn, UShop shop)
    {
      // Returns every category row of the shop for the current playground setting as a Kategorie
      // object, regardless of status.
      var settings = SettingsConnector.LoadSettings(unicorn, shop, false);

      var kategorien = new List<Draderel.Common.Interface.Kategorie>();

      foreach (var uKategorie in unicorn.Select<UKategorie>()
        .Where(Columns.Playground, settings.UsePlayground)
        .Where(Columns.ShopId, shop.Id)
        .Where(Columns.Type, typeof(Draderel.Common.Interface.Kategorie).Name).Execute())
      {
        var kategorie = new Draderel.Common.Interface.Kategorie();

        // Update returns true for every non-null row, so each selected row is added.
        if (Update(uKategorie, kategorie))
          kategorien.Add(kategorie);
      }

      return kategorien;
    }

    //Unicorn -> Wawi -> tArtikel.ab_Event -> Completed
    public static bool UpdateFromWawiId(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie)
    {
      // Only an Uploaded row is copied. Returns false and leaves the category untouched when no
      // such row exists.
      return Update(GetFromWawiId(unicorn, shop, kategorie, StatusValue.Uploaded), kategorie);
    }

    //Unicorn -> Wawi -> TVaporizerItem -> Completed
    public static void UpdateFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel)
    {
      // Each of the article's categories is refreshed on its own, so one failure does not stop the
      // others.
      foreach (var kategorie in artikel.Kategorien)
      {
        ExceptionUtils.DoCatched(() =>
        {
          Update(GetFromWawiId(unicorn, shop, kategorie, StatusValue.Uploaded), kategorie);
        }, false, Log.LogLevel.Warning);
      }
    }

    /// <summary>
    /// Copies WawiId, ShopId, Status and Message from the row into the category; a null row returns
    /// false and changes nothing.
    /// </summary>
    public static bool Update(UKategorie uKategorie, Draderel.Common.Interface.Kategorie kategorie)
    {
      if (uKategorie == null)
        return false;

      kategorie.WawiId = uKategorie.WawiKatId;
      kategorie.ShopId = uKategorie.ShopKatId;

      kategorie.Status = uKategorie.Status;

      kategorie.Message = uKategorie.Message;

      return true;
    }

    /// <summary>
    /// Looks a row up by the shop-side id rather than the WawiId. It returns the first match, or
    /// null when nothing matches, as the callers here assume.
    /// </summary>
    public static UKategorie GetFromShopKatId(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop, false);

      var select = unicorn.Select<UKategorie>()
        .Where(Columns.Playground, settings.UsePlayground)
        .Where(Columns.ShopKatId, kategorie.ShopId)
        .Where(Columns.ShopId, shop.Id)
        .Where(Columns.Type, typeof(Draderel.Common.Interface.Kategorie).Name);

      // An explicitly passed null array is skipped, so no status filter is applied.
      if (status != null)
        foreach (var s in status)
          select = select.Where(Columns.Status, s.ToString());

      return select.ExecuteFirst();
    }

    public static UKategorie GetFromWawiId(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie, params StatusValue[] status)
    {
      var settings = SettingsConnector.LoadSettings(unicorn, shop, false);

      var select = unicorn.Select<UKategorie>()
        .Where(Columns.Playground, settings.UsePlayground)
        .Where(Columns.WawiKatId, kategorie.WawiId)
        .Where(Columns.ShopId, shop.Id)
        .Where(Columns.Type, typeof(Draderel.Common.Interface.Kategorie).Name);

      if (status != null)
        foreach (var s in status)
          select = select.Where(Columns.Status, s.ToString());

      return select.ExecuteFirst();
    }

    public static bool IsSuppressed(DatabaseConnector unicorn, UShop shop, Draderel.Common.Interface.Kategorie kategorie)
    {
      // Uses GetOrCreate, so an unknown category yields a fresh unsaved row with no SuppressUntil
      // and the result is false.
      var uArtikel = GetOrCreate(unicorn, shop, kategorie);

      return uArtikel.SuppressUntil != null && uArtikel.SuppressUntil > DateTime.Now;
    }

    #region DB Specs

    /// <summary>
    /// The numeric values are the indices used by the row indexer and by RegisterColumns.
    /// </summary>
    public enum Columns
    {
      ID = 0,
      Playground = 1,
      WawiKatId = 2,
      ShopKatId = 3,
      ShopId = 4,
      Type = 5,
      Action = 6,
      Status = 7,
      Error = 8,
      Message = 9,
      LastCheck = 10,
      Hash = 11,
      ErrorCodes = 12,
      SuppressUntil = 13,
      ErrorCount = 14,
      ScheduledReason = 15,
      OberKatID = 16
    }

    public UKategorie() : base(typeof (Columns))
    {
    }

    public override string TableName { get { return "tKategorie"; } }

    public bool Playground
    {
      get
      {
        // A NULL column reads as false.
        var value = this[(int)Columns.Playground] as bool?;
        return value != null && (bool)value;
      }
      set { this[(int)Columns.Playground] = value; }
    }

    public long WawiKatId
    {
      get { return GetInt32((int)Columns.WawiKatId); }
      set { this[(int)Columns.WawiKatId] = value; }
    }

    public string ShopKatId
    {
      get { return (string)this[(int)Columns.ShopKatId]; }
      set { this[(int)Columns.ShopKatId] = value; }
    }

    public long ShopId
    {
      get { return GetInt32((int)Columns.ShopId); }
      set { this[(int)Columns.ShopId] = value; }
    }

    public string Type
    {
      get { return (string)this[(int)Columns.Type]; }
      set { this[(int)Columns.Type] = value; }
    }

    public string Hash
    {
      get { return (string)this[(int)Columns.Hash]; }
      set { this[(int)Columns.Hash] = value; }
    }

    public ActionValue Action
    {
      get { return GetEnum<ActionValue>((int)Columns.Action); }
      set { SetEnum((int)Columns.Action, value); }
    }

    public StatusValue Status
    {
      get { return GetEnum<StatusValue>((int)Columns.Status); }
      set { SetEnum((int)Columns.Status, value); }
    }

    /// <summary>
    /// Write-only: None is stored as NULL, and any other value is stored through SetEnum.
    /// </summary>
    private ErrorValue ErrorType
    {
      set { if (value == ErrorValue.None) this[(int)Columns.Error] = null; else SetEnum((int)Columns.Error, value); }
    }

    private string Message
    {
      get { return (string)this[(int)Columns.Message]; }
      set { this[(int)Columns.Message] = value; }
    }

    public DateTime? LastCheck
    {
      get { return (DateTime?)this[(int)Columns.LastCheck]; }
      set { this[(int)Columns.LastCheck] = value; }
    }

    /// <summary>
    /// A NULL column gives an empty list; JSON that cannot be parsed is logged as a warning and
    /// also gives an empty list.
    /// </summary>
    public List<long> ErrorCodes
    {
      get
      {
        var result = new List<long> ();

        try
        {
          string json = (string)this[(int)Columns.ErrorCodes];

          if (json != null)
            result = JsonConvert.DeserializeObject<List<long>>(json);
        }
        catch (Exception e)
        {
          Log.Warning(e);
        }

        return result;
      }
      set
      {
        // Stored as JSON text, for example the codes 12 and 40 become "[12,40]".
        this[(int)Columns.ErrorCodes] = JsonConvert.SerializeObject(value);
      }
    }

    public DateTime? SuppressUntil
    {
      get { return (DateTime?)this[(int)Columns.SuppressUntil]; }
      // The private setter means suppression can only be set by this class's Success and Error
      // paths.
      private set { this[(int)Columns.SuppressUntil] = value; }
    }

    public long ErrorCount
    {
      get { return GetInt64((int)Columns.ErrorCount); }
      set { this[(int)Columns.ErrorCount] = value; }
    }

    public string ScheduledReason
    {
      get { return (string)this[(int)Columns.ScheduledReason]; }
      set { this[(int)Columns.ScheduledReason] = value; }
    }

    public long OberKatID
    {
      get { return GetInt32((int)Columns.OberKatID); }
      set { this[(int)Columns.OberKatID] = value; }
    }

    protected override void RegisterColumns()
    {
      RegisterColumn((int)Columns.ID, "kId");
      RegisterColumn((int)Columns.Playground, "bPlayground");
      RegisterColumn((int)Columns.WawiKatId, "kWawiKatId");
      RegisterColumn((int)Columns.ShopKatId, "cShopKatId");
      RegisterColumn((int)Columns.ShopId, "kShopId");
      RegisterColumn((int)Columns.Type, "cType");
      RegisterColumn((int)Columns.Action, "cAction");
      RegisterColumn((int)Columns.Status, "cStatus");
      RegisterColumn((int)Columns.Error, "cError");
      RegisterColumn((int)Columns.Message, "cMessage");
      RegisterColumn((int)Columns.LastCheck, "dLastCheck");
      RegisterColumn((int)Columns.Hash, "cHash");
      RegisterColumn((int)Columns.ErrorCodes, "cErrorCodes");
      RegisterColumn((int)Columns.SuppressUntil, "dSuppressUntil");
      RegisterColumn((int)Columns.ErrorCount, "kErrorCount");
      RegisterColumn((int)Columns.ScheduledReason, "cScheduledReason");
      RegisterColumn((int)Columns.OberKatID, "kOberKatId");
    }

    /// <summary>
    /// Carries only the two ids, which is all that Delete's recursion and UArtikel lookups need.
    /// </summary>
    public Draderel.Common.Interface.Kategorie ToKategorie()
    {
      return new Draderel.Common.Interface.Kategorie
      {
        WawiId = WawiKatId,
        ShopId = ShopKatId
      };
    }

    #endregion
  }
}
