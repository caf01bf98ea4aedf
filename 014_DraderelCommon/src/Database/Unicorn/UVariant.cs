/*
 * Keeps one database row per shop, parent article and variant, or per attached sub-object,
 * recording what was sent to the shop: the shop-side id, the pending action, status, error
 * history, flags, and the stock and price last seen. Typed properties read and write the row
 * through the UnicornTable column indexer, using the Columns ordinals that RegisterColumns maps to
 * table columns. The static methods form a lifecycle: CheckAction and the ReSchedule methods
 * decide and store the next action, InProgress, Success and Error record the outcome of an upload,
 * and Filter, HasChanged and the GetAll methods read rows back into VakoArtikel or sub-object
 * instances. Writes go through the private Update overloads, which find a row by ids or
 * properties, build an unsaved one when nothing matches, apply a callback and then save. Lookups
 * filter by shop id and usually also by the shop's current playground setting loaded from
 * SettingsConnector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Draderel.Common.Database.Unicorn.Procedures;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn
{
    // ReSharper disable once InconsistentNaming
    public sealed class UVariant : UnicornTable
    {
        /// <summary>
        /// Each member's ordinal is the index passed to the base indexer, to GetInt64 and GetEnum,
        /// and to the query builders. RegisterColumns pairs each ordinal with a table column name.
        /// </summary>
        public enum Columns
        {
            ID,
            Playground,
            WawiArtId,
            SubWawiArtId,
            SubSubWawiArtId,
            ShopArtId,
            ShopId,
            OriginId,
            OriginName,
            OriginBoth,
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
            SuppressUntil,
            ErrorCount,
            ErrorCodes,
            Flags,
            ScheduledReason,
            InactiveReason,
            Option1,
            Option2,
            /// <summary>
            /// These two names carry the same value as WawiArtId, so they index the kWawiArtId
            /// column and add no column of their own.
            /// </summary>
            kArtikel = WawiArtId,
            nModulo = WawiArtId,
        }

        /// <summary>
        /// Flag names are kept in the cFlags column as a single text joined with ';'. The Flags
        /// property reads them back into a set, and WithFlag searches them by name with LIKE.
        /// </summary>
        public enum Flag
        {
            UploadEan,
            EanUploaded,
            UploadReport,
            ReportUploaded,
            EanNotFound1,
            EanNotFound2,
        }

        /// <summary>
        /// The raw query in DeleteDuplicateEntries spells out this same table name, so both places
        /// have to change together.
        /// </summary>
        public override string TableName => "tVariant";

        public bool Playground
        {
            // A null or non-bool column value reads as false, so a row that was never given a
            // playground value counts as not being a playground row.
            get => this[(int) Columns.Playground] as bool? ?? false;
            private set => this[(int) Columns.Playground] = value;
        }

        public long WawiArtId
        {
            get => GetInt64((int) Columns.WawiArtId);
            set => this[(int) Columns.WawiArtId] = value;
        }

        public long SubWawiArtId
        {
            get => GetInt64((int)Columns.SubWawiArtId);
            set => this[(int)Columns.SubWawiArtId] = value;
        }

        public long SubSubWawiArtId
        {
            get => GetInt64((int) Columns.SubSubWawiArtId);
            set => this[(int) Columns.SubSubWawiArtId] = value;
        }

        public string ShopArtId
        {
            // IsUploaded treats a non-empty id without Artikel.RawPrefix as proof of upload. An id
            // that still contains the prefix does not count.
            get => (string) this[(int) Columns.ShopArtId];
            private set => this[(int) Columns.ShopArtId] = value;
        }

        private long ShopId
        {
            get => GetInt64((int) Columns.ShopId);
            set => this[(int) Columns.ShopId] = value;
        }

        /// <summary>
        /// This property is write-only here. The value is read back only through the raw column
        /// indexer, as DeleteDuplicateEntries does, and is matched in queries by DeleteSubobjects,
        /// the Delete overloads and the property lookups.
        /// </summary>
        private string OriginId
        {
            set => this[(int)Columns.OriginId] = value;
        }

        private string OriginName
        {
            set => this[(int)Columns.OriginName] = value;
        }

        /// <summary>
        /// Holds the id and the name of the variant's properties as one text. ToVakoArtikel, Update
        /// and UpdateForWawi rebuild the property list from it with WertEigenschaft.FromString.
        /// </summary>
        private string OriginBoth
        {
            get => (string)this[(int)Columns.OriginBoth];
            set => this[(int)Columns.OriginBoth] = value;
        }

        /// <summary>
        /// Stores a CLR type name: typeof(VakoArtikel).Name for variant rows, and the sub-object's
        /// own type name otherwise. This is how the queries tell variant rows from sub-object rows.
        /// </summary>
        private string Type
        {
            get => (string) this[(int) Columns.Type];
            set => this[(int) Columns.Type] = value;
        }

        public ActionValue Action
        {
            get => GetEnum<ActionValue>((int) Columns.Action);
            set => SetEnum((int) Columns.Action, value);
        }

        private StatusValue Status
        {
            get => GetEnum<StatusValue>((int) Columns.Status);
            set => SetEnum((int) Columns.Status, value);
        }

        private ErrorValue ErrorType
        {
            get => GetEnum<ErrorValue>((int) Columns.Error);
            set
            {
                // ErrorValue.None is written as a null column rather than as enum text. As a
                // result, error queries such as GetAllErrorFromWawiId and GetAllAssertsFromWawiId
                // never match a row whose error was cleared.
                if (value == ErrorValue.None)
                {
                    this[(int) Columns.Error] = null;
                }
                else
                {
                    SetEnum((int) Columns.Error, value);
                }
            }
        }

        public string Message
        {
            get => (string) this[(int) Columns.Message];
            private set => this[(int) Columns.Message] = value;
        }

        /// <summary>
        /// HasChanged and the image filter compare this value with LastChange, and both treat a
        /// null value as changed.
        /// </summary>
        private DateTime? LastCheck
        {
            get => (DateTime?) this[(int) Columns.LastCheck];
            set => this[(int) Columns.LastCheck] = value;
        }

        /// <summary>
        /// Filled from SonderpreisDatum. Once that moment has passed, HasChanged reports the
        /// variant as changed.
        /// </summary>
        private DateTime? LatestNextCheck
        {
            get => (DateTime?) this[(int) Columns.LatestNextCheck];
            set => this[(int) Columns.LatestNextCheck] = value;
        }

        /// <summary>
        /// Stored as a whole number; see the conversion in Save.
        /// </summary>
        private long Bestand
        {
            get => GetInt64((int) Columns.Bestand);
            set => this[(int) Columns.Bestand] = value;
        }

        /// <summary>
        /// ReSchedule(Artikel...) writes -1 here, so the next price comparison in HasChanged sees a
        /// difference for any non-negative incoming price.
        /// </summary>
        private decimal FinalPreis
        {
            get => GetDecimal((int) Columns.FinalPreis);
            set => this[(int) Columns.FinalPreis] = value;
        }

        /// <summary>
        /// While this lies in the future: Accept turns Mod and ModQuick requests into None,
        /// IsSuppressed returns true, and both the considerSuppressDate queries and GetAll skip the
        /// row.
        /// </summary>
        public DateTime? SuppressUntil
        {
            get => (DateTime?)this[(int)Columns.SuppressUntil];
            set => this[(int)Columns.SuppressUntil] = value;
        }

        /// <summary>
        /// Counts consecutive failures that carry the same message. Error uses it to suppress for a
        /// day after more than 3 and to drop the action after more than 6.
        /// </summary>
        public long ErrorCount
        {
            get => GetInt64((int)Columns.ErrorCount);
            set => this[(int)Columns.ErrorCount] = value;
        }

        public List<long> ErrorCodes
        {
            get
            {
                // Starts as an empty list, so both a null column and unreadable JSON come back
                // empty instead of throwing. Parse failures are only logged.
                var errorCodes = new List<long>();

                try
                {
                    var json = (string)this[(int)Columns.ErrorCodes];
                    if (json != null)
                        errorCodes = JsonConvert.DeserializeObject<List<long>>(json);
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }

                return errorCodes;
            }
            // Stored as JSON array text. Example: codes 1234 and 5678 become "[1234,5678]", the
            // text that WithError(ItemError) searches with LIKE.
            set => this[(int)Columns.ErrorCodes] = JsonConvert.SerializeObject(value);
        }

        private HashSet<Flag> Flags
        {
            // Splits the column on ';' and parses each part as a Flag name. A null column yields
            // an empty set, and the set drops repeated names. Example: "UploadEan;EanUploaded"
            // reads as {UploadEan, EanUploaded}.
            get => Option<string>
                .Create((string) this[(int) Columns.Flags])
                .Map(s => s.Split(';'))
                .Unflatten()
                .ParseEnum<string, Flag>()
                .Flatten()
                .ToHashSet();
            // Joins the set back with ';'. No sort is applied, so the stored text follows the
            // set's enumeration order.
            set => this[(int) Columns.Flags] = value.ToList().Implode(";");
        }

        public string ScheduledReason
        {
            get => (string) this[(int) Columns.ScheduledReason];
            set => this[(int) Columns.ScheduledReason] = value;
        }

        public string InactiveReason
        {
            get => (string) this[(int) Columns.InactiveReason];
            set => this[(int) Columns.InactiveReason] = value;
        }

        public string Option1
        {
            get => (string) this[(int) Columns.Option1];
            set => this[(int) Columns.Option1] = value;
        }

        public string Option2
        {
            get => (string) this[(int) Columns.Option2];
            set => this[(int) Columns.Option2] = value;
        }

        public UVariant() : base(typeof(Columns))
        {
        }

        /// <summary>
        /// Maps each Columns ordinal to its table column name. The aliases kArtikel and nModulo
        /// need no entry of their own because they share WawiArtId's ordinal.
        /// </summary>
        protected override void RegisterColumns()
        {
            RegisterColumn((int) Columns.ID, "kId");
            RegisterColumn((int) Columns.Playground, "bPlayground");
            RegisterColumn((int) Columns.WawiArtId, "kWawiArtId");
            RegisterColumn((int) Columns.SubWawiArtId, "kSubWawiArtId");
            RegisterColumn((int) Columns.SubSubWawiArtId, "kSubSubWawiArtId");
            RegisterColumn((int) Columns.ShopArtId, "cShopArtId");
            RegisterColumn((int) Columns.ShopId, "kShopId");
            RegisterColumn((int) Columns.OriginId, "cOriginId");
            RegisterColumn((int)Columns.OriginName, "cOriginName");
            RegisterColumn((int)Columns.OriginBoth, "cOriginBoth");
            RegisterColumn((int) Columns.Type, "cType");
            RegisterColumn((int) Columns.Action, "cAction");
            RegisterColumn((int) Columns.Status, "cStatus");
            RegisterColumn((int) Columns.Error, "cError");
            RegisterColumn((int) Columns.Message, "cMessage");
            RegisterColumn((int) Columns.LastCheck, "dLastCheck");
            RegisterColumn((int) Columns.LatestNextCheck, "dLatestNextCheck");
            RegisterColumn((int) Columns.Hash, "cHash");
            RegisterColumn((int) Columns.Bestand, "kBestand");
            RegisterColumn((int) Columns.FinalPreis, "fFinalPreis");
            RegisterColumn((int)Columns.SuppressUntil, "dSuppressUntil");
            RegisterColumn((int) Columns.ErrorCount, "kErrorCount");
            RegisterColumn((int)Columns.ErrorCodes, "cErrorCodes");
            RegisterColumn((int) Columns.Flags, "cFlags");
            RegisterColumn((int) Columns.ScheduledReason, "cScheduledReason");
            RegisterColumn((int) Columns.InactiveReason, "cInactiveReason");
            RegisterColumn((int) Columns.Option1, "cOption1");
            RegisterColumn((int) Columns.Option2, "cOption2");
        }

        /// <summary>
        /// Rebuilds a VakoArtikel for the given parent from the stored ids, shop id, status,
        /// message and stock, parsing the property list from OriginBoth. ReSchedule uses it to
        /// reach the row again through Update.
        /// </summary>
        public VakoArtikel ToVakoArtikel(Artikel parent)
        {
            return new VakoArtikel(parent)
            {
                WawiId = WawiArtId,
                ShopId = ShopArtId,
                Status = Status,
                Message = Message,
                Eigenschaften = WertEigenschaft.FromString(OriginBoth),
                LagerbestandWawi = Bestand
            };
        }

        /// <summary>
        /// Builds a fresh T for FilterDeleted&lt;T&gt;. Its WawiId comes from SubSubWawiArtId, the
        /// column that holds the sub-object's own id on sub-object rows.
        /// </summary>
        public T ToSubArtikel<T>() where T : MappingObject, new()
        {
            var subArtikel = new T
            {
                ShopId = ShopArtId,
                WawiId = SubSubWawiArtId,
                Status = Status,
                Message = Message,
            };
            return subArtikel;
        }

        /// <summary>
        /// Example: a VakoArtikel row with ids 100 and 200, status Scheduled and message "x" prints
        /// as "VakoArtikel(100,200) [Scheduled]: x". A null message prints as nothing after the
        /// colon.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}({1},{2}) [{3}]: {4}", Type, WawiArtId, SubWawiArtId, Status, Message);
        }

        /// <summary>
        /// Decides which action a variant actually needs for the caller's request, stores that
        /// decision and returns it. The result is None whenever nothing new was scheduled,
        /// including the Add-on-uploaded, Inactive and Del branches below. Each database step is
        /// wrapped separately, so a failure is logged and the later steps still run.
        /// </summary>
        public static ActionValue CheckAction(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, ActionValue action)
        {
            var actualAction = ActionValue.None;
            UVariant current = null;

            //first try to read, create is needed for update to ensure the correct datatypes
            try
            {
                // The row is read before LastCheck is touched, so the decisions below rest on the
                // state stored before this call. A variant with no row yet comes back as a new
                // unsaved instance.
                current = GetOrCreate(unicorn, shop, vakoArtikel);
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            try
            {
                Update(unicorn, shop, vakoArtikel, uA =>
                {
                    // This Update looks the row up again and saves it. A variant never seen before
                    // is therefore persisted here with only its ids, properties and LastCheck.
                    uA.LastCheck = vakoArtikel.LastCheck ?? DateTime.Now;
                });
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            // A missing row, or one already in progress, ends the check with None before anything
            // is scheduled.
            if (current == null || current.Status == StatusValue.InProgress)
                return ActionValue.None;

            try
            {
                // Runs for every row that passed the check above, whatever branch follows.
                Procedures.Unicorn.SetModScheduled(unicorn, shop.Id, current.WawiArtId);
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            // An Add request for a row that is Uploaded with no pending action only records Add on
            // the row. The row is not moved to Scheduled, and the return value stays None.
            if (action == ActionValue.Add && current.Action == ActionValue.None &&
                current.Status == StatusValue.Uploaded)
            {
                try
                {
                    Update(unicorn, shop, vakoArtikel, uA => { uA.Action = ActionValue.Add; });
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            }
            else
            {
                try
                {
                    // Accept maps the request onto the row's state. If it throws, actualAction
                    // stays None and the Inactive or Del handling below takes over.
                    actualAction = Accept(current, action);
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
                if (actualAction != ActionValue.None)
                {
                    try
                    {
                        // Schedules the accepted action and clears Message and SuppressUntil. This
                        // lets GetAll, which skips suppressed rows unless quick actions are
                        // requested, pick the row up.
                        Update(unicorn, shop, vakoArtikel, uA =>
                        {
                            uA.Action = actualAction;
                            uA.Status = StatusValue.Scheduled;
                            uA.ScheduledReason = "UVariant.CheckAction: ActualAction was not <none>";
                            uA.Message = null;
                            uA.SuppressUntil = null;
                        });
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                    return actualAction;
                }
                
                // Reached only when Accept gave None. For an Inactive request that happens when
                // the row is not uploaded (or Accept threw), so the status set below is normally
                // Uploaded. The row is read again inside Update, so IsUploaded runs on that fresh
                // copy.
                if (action == ActionValue.Inactive)
                {
                    try
                    {
                        Update(unicorn, shop, vakoArtikel, uA =>
                        {
                            uA.Action = ActionValue.Inactive;
                            uA.Status = uA.IsUploaded() ? StatusValue.Scheduled : StatusValue.Uploaded;
                            uA.Message = null;
                            uA.SuppressUntil = null;
                        });
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                    return actualAction;
                }
                else if (action == ActionValue.Del)
                {
                    // Only delete if the variation does not exist at all
                    // because if it did exist, the del position would have been taken care of
                    if (!current.IsUploaded())
                    {
                        try
                        {
                            // Deletes the parent's rows that match this variant's property id or
                            // name, using the filter built by Delete(unicorn, shop, VakoArtikel).
                            Delete(unicorn, shop, vakoArtikel);
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }

                    return actualAction;
                }
            }


            // Requests other than Inactive and Del that Accept turned into None end here with
            // None.
            return actualAction;
        }

        /// <summary>
        /// Worked cases: an uploaded row with an Add request gives Mod. An uploaded row whose
        /// stored Action is Mod, given a ModQuick request, gives None. An uploaded row with
        /// SuppressUntil in the future, given a Mod request, gives None. A row that is not uploaded
        /// gives Add for a Mod request and None for an Inactive or Del request.
        /// </summary>
        private static ActionValue Accept(UVariant uVariant, ActionValue action)
        {
            if (uVariant.Status == StatusValue.InProgress)
                return ActionValue.None;

            if (IsUploaded(uVariant))
            {
                switch (action)
                {
                    case ActionValue.Add:
                        return ActionValue.Mod;
                    case ActionValue.Mod:
                        if (uVariant.SuppressUntil != null && uVariant.SuppressUntil > DateTime.Now)
                            return ActionValue.None;
                        return action;
                    case ActionValue.ModQuick:
                    case ActionValue.ModQuickPrio:
                        if (uVariant.Action == ActionValue.Mod)
                            return ActionValue.None;
                        if (uVariant.SuppressUntil != null && uVariant.SuppressUntil > DateTime.Now)
                            return ActionValue.None;
                        return action;
                    case ActionValue.None:
                        return ActionValue.None;
                    case ActionValue.Inactive:
                        return action;
                    case ActionValue.Del:
                        return action;
                    default:
                        return ActionValue.None;
                }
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
                        return ActionValue.Add;
                    default:
                        return ActionValue.None;
                }
            }
        }

        private bool IsUploaded()
        {
            return IsUploaded(this);
        }

        /// <summary>
        /// Decides whether the variant is live in the shop. A ShopArtId with content settles it:
        /// the row is uploaded only if the id lacks RawPrefix. Without an id, Add or None count as
        /// uploaded only in status Uploaded. Inactive counts as uploaded until its status reaches
        /// Uploaded, as Success sets after clearing the id. Any other action counts as uploaded.
        /// </summary>
        private static bool IsUploaded(UVariant uVariant)
        {
            if (TextUtils.HasContent(uVariant.ShopArtId))
            {
                return !uVariant.ShopArtId.Contains(Artikel.RawPrefix);
            }

            if (uVariant.Action == ActionValue.Add || uVariant.Action == ActionValue.None)
            {
                return uVariant.Status == StatusValue.Uploaded;
            }

            if (uVariant.Action == ActionValue.Inactive)
            {
                return uVariant.Status != StatusValue.Uploaded;
            }

            return true;
        }

        /// <summary>
        /// Takes uploaded variant rows whose action is Inactive or Del and reschedules, with the
        /// given action, those that IsUploaded still counts as live. An example is a row that kept
        /// a ShopArtId without RawPrefix.
        /// </summary>
        public static void ReScheduleFalseInactive(DatabaseConnector unicorn, UShop shop, ActionValue action, string reason)
        {
            var uVariants = GetAllUploadedFromAction(unicorn, shop, ActionValue.Inactive, ActionValue.Del);
            if (uVariants != null)
            {
                foreach (var uVariant in uVariants)
                {
                    if (uVariant.IsUploaded())
                    {
                        ReSchedule(unicorn, uVariant, shop, action, reason);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the stored procedure without parameters; which rows it reschedules is decided in
        /// the database.
        /// </summary>
        public static void ReSchedule(DatabaseConnector unicorn)
        {
            unicorn.Execute("draderel_spReScheduleVariant");
        }

        /// <summary>
        /// Same as ReSchedule, but with a different stored procedure that also takes no parameters.
        /// </summary>
        public static void ReScheduleOld(DatabaseConnector unicorn)
        {
            unicorn.Execute("draderel_spReScheduleOldVariant");
        }

        /// <summary>
        /// Marks the row as being uploaded. A None action becomes Add, the error type is cleared
        /// (written as null), and LastCheck is stamped. While a row is InProgress, CheckAction,
        /// Accept and the Filter methods leave it alone.
        /// </summary>
        public static void InProgress(DatabaseConnector unicorn, UShop shop, VakoArtikel vako)
        {
            Save(unicorn, shop, vako, uVariant =>
            {
                uVariant.Action = uVariant.Action == ActionValue.None ? ActionValue.Add : uVariant.Action;
                uVariant.Status = StatusValue.InProgress;
                uVariant.ErrorType = ErrorValue.None;
                uVariant.LastCheck = vako.LastCheck ?? DateTime.Now;
            });
        }

        /// <summary>
        /// Same marking for a sub-object row, which is found by parent id, sub-object id, type and
        /// property id or name.
        /// </summary>
        public static void InProgress(DatabaseConnector unicorn, UShop shop, VakoArtikel vako, MappingObject subObject)
        {
            Save(unicorn, shop, vako, subObject, uVariant =>
            {
                uVariant.Action = uVariant.Action == ActionValue.None ? ActionValue.Add : uVariant.Action;
                uVariant.Status = StatusValue.InProgress;
                uVariant.ErrorType = ErrorValue.None;
                uVariant.LastCheck = vako.LastCheck ?? DateTime.Now;
            });
        }

        /// <summary>
        /// Records a finished upload. RawPrefix is removed from the incoming ShopId first, so the
        /// id rule in Save always adopts it as the stored ShopArtId. The caller's VakoArtikel keeps
        /// the stripped id as well.
        /// </summary>
        public static void Success(DatabaseConnector unicorn, UShop shop, VakoArtikel vako)
        {
            vako.ShopId = vako.ShopId.Replace(Artikel.RawPrefix, string.Empty);

            Save(unicorn, shop, vako, uVariant =>
            {
                // Resets the error state: status Uploaded, no error, message, suppression or
                // codes, and ErrorCount 0.
                uVariant.Status = StatusValue.Uploaded;
                uVariant.ErrorType = ErrorValue.None;
                uVariant.Message = null;
                uVariant.SuppressUntil = null;
                uVariant.ErrorCount = 0;
                uVariant.ErrorCodes = new List<long>();

                // For a finished Del or Inactive, the shop id is dropped and both the mapping and
                // the variant's sub-object rows are deleted. Update then leaves ShopArtId empty,
                // because it skips its restore step for these two actions.
                if (uVariant.Action == ActionValue.Del || uVariant.Action == ActionValue.Inactive)
                {
                    uVariant.ShopArtId = null;
                    UMapping.DeleteMapping(unicorn, shop, vako);
                    DeleteSubobjects(unicorn, shop, vako);
                }

                // Status was set to Uploaded above, so only the action decides here. Del or
                // Inactive copy vako.InactiveReason; any other action clears it to an empty
                // string, which keeps the row out of GetAllInactiveFromWawiId.
                if (uVariant.Action == ActionValue.Del || uVariant.Action == ActionValue.Inactive ||
                    uVariant.Status == StatusValue.Asserted || uVariant.Status == StatusValue.Marketplaced ||
                    uVariant.Status == StatusValue.Expired)
                {
                    uVariant.InactiveReason = vako.InactiveReason;
                }
                else
                {
                    uVariant.InactiveReason = string.Empty;
                }

                if (uVariant.Action == ActionValue.Add)
                {
                    // A fresh Add is suppressed for shop.SuppressMinutes, overriding the null set
                    // above. Example: with 30 minutes, a Mod request within the next half hour is
                    // turned into None by Accept.
                    uVariant.SuppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);
                }

                uVariant.LastCheck = vako.LastCheck ?? DateTime.Now;
            });
        }

        /// <summary>
        /// Same outcome for a sub-object row, except that a finished Del or Inactive only drops the
        /// shop id. No mapping or further rows are deleted here.
        /// </summary>
        public static void Success(DatabaseConnector unicorn, UShop shop, VakoArtikel vako, MappingObject subObject)
        {
            vako.ShopId = vako.ShopId.Replace(Artikel.RawPrefix, string.Empty);

            Save(unicorn, shop, vako, subObject, uVariant =>
            {
                uVariant.Status = StatusValue.Uploaded;
                uVariant.ErrorType = ErrorValue.None;
                uVariant.Message = null;
                uVariant.SuppressUntil = null;
                uVariant.ErrorCount = 0;
                uVariant.ErrorCodes = new List<long>();

                if (uVariant.Action == ActionValue.Del ||
                    uVariant.Action == ActionValue.Inactive)
                {
                    uVariant.ShopArtId = null;
                }

                if (uVariant.Action == ActionValue.Del || uVariant.Action == ActionValue.Inactive
                    || uVariant.Status == StatusValue.Asserted || uVariant.Status == StatusValue.Marketplaced
                    || uVariant.Status == StatusValue.Expired)
                {
                    uVariant.InactiveReason = vako.InactiveReason;
                }
                else
                {
                    uVariant.InactiveReason = string.Empty;
                }

                if (uVariant.Action == ActionValue.Add)
                {
                    uVariant.SuppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);
                }

                uVariant.LastCheck = vako.LastCheck ?? DateTime.Now;
            });
        }

        /// <summary>
        /// Classifies the batch. If any error is a MarketplaceAssert, the whole batch is stored as
        /// MarketplaceAssert; otherwise it is stored as MarketplaceError. The message comes from
        /// AsString and the codes from each error's Code.
        /// </summary>
        public static void Error(DatabaseConnector unicorn, UShop shop, VakoArtikel vako, List<ItemError> errors, bool setAdd = false)
        {
            ErrorValue error = errors.Exists(_error => _error.Type == ErrorValue.MarketplaceAssert) ? ErrorValue.MarketplaceAssert : ErrorValue.MarketplaceError;
            Error(unicorn, shop, vako, error, errors.AsString(), errors.Map(_error => _error.Code), setAdd);
        }

        /// <summary>
        /// Records a failed upload with escalation. Only a MarketplaceError without setAdd gets the
        /// short suppression of shop.SuppressMinutes. A repeated identical message raises that to a
        /// day and finally drops the action, as traced below.
        /// </summary>
        public static void Error(DatabaseConnector unicorn, UShop shop, VakoArtikel vako, ErrorValue error, string message, List<long> errorCodes, bool setAdd = false)
        {           
            DateTime? suppressUntil = null;
            if (error == ErrorValue.MarketplaceError && !setAdd)
            {
                suppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);
            }

            bool noRetry = false;

            if (errorCodes != null)
            {
                // For each code, the code's digits are removed from the message, then one leading
                // ':' and the surrounding blanks. Example: "1234: Price too low" with code 1234
                // becomes ": Price too low", then " Price too low", then "Price too low". Each
                // step is caught separately, so a failing step leaves the message as it was.
                foreach (var errorCode in errorCodes)
                {
                    ExceptionUtils.DoCatched(() => { message = message.Replace(errorCode.ToString(), string.Empty); });
                    ExceptionUtils.DoCatched(() =>
                    {
                        if (message.Length > 0 && message[0] == ':')
                            message = message.Substring(1);
                    });
                    ExceptionUtils.DoCatched(() => { message = message.Trim(); });

                    try
                    {
                        // A code equal to ArticleNotActiveForThisShop sends the row to Expired
                        // below instead of Scheduled.
                        if (errorCode == ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.Code)
                        {
                            noRetry = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            
            Save(unicorn, shop, vako, uVariant =>
            {
                // The cleaned message is compared with the stored one before it is overwritten.
                // The thresholds below also read the old ErrorCount.
                var sameMessage = message.Equals(uVariant.Message ?? string.Empty);
                // The same message after more than 6 prior failures sets the action to None.
                // Otherwise a pending action is kept, with ModQuick and ModQuickPrio turned into
                // Mod, and setAdd or an empty action gives Add. Example: a stored ModQuick with a
                // new message and setAdd false gives Mod.
                uVariant.Action = sameMessage && uVariant.ErrorCount > 6 ? ActionValue.None :
                    (uVariant.Action != ActionValue.None && !setAdd ? (uVariant.Action == ActionValue.ModQuick || uVariant.Action == ActionValue.ModQuickPrio ? ActionValue.Mod : uVariant.Action) : ActionValue.Add);
                // MarketplaceAssert gives Asserted, AssertError or a no-retry code gives Expired,
                // and anything else gives Scheduled, so GetAll picks the row up again once its
                // suppression ends.
                uVariant.Status = error == ErrorValue.MarketplaceAssert ? StatusValue.Asserted : 
                    (error == ErrorValue.AssertError || noRetry ? StatusValue.Expired : StatusValue.Scheduled);
                uVariant.ErrorType = error;
                uVariant.Message = message;
                // With the same message and a stored count above 3, the row waits one day.
                // Example: a stored count of 4 with the same message gives one day and a count of
                // 5; at a count of 7 the action is also dropped. A new message restarts the count
                // at 1 and uses the short suppression or none.
                uVariant.SuppressUntil = sameMessage && uVariant.ErrorCount > 3 ? DateTime.Now.AddDays(1) : suppressUntil;
                uVariant.ErrorCount = sameMessage ? uVariant.ErrorCount + 1 : 1;
                uVariant.ErrorCodes = errorCodes;
                uVariant.LastCheck = vako.LastCheck ?? DateTime.Now;

                // Asserted and Expired rows keep vako.InactiveReason here, so they appear in
                // GetAllInactiveFromWawiId. Scheduled rows with a normal action get an empty
                // reason.
                if (uVariant.Action == ActionValue.Del || uVariant.Action == ActionValue.Inactive 
                    || uVariant.Status == StatusValue.Asserted || uVariant.Status == StatusValue.Marketplaced 
                    || uVariant.Status == StatusValue.Expired)
                {
                    uVariant.InactiveReason = vako.InactiveReason;
                }
                else
                {
                    uVariant.InactiveReason = string.Empty;
                }
            });
        }

        public static void Error(DatabaseConnector unicorn, UShop shop, VakoArtikel vako, MappingObject subObject, List<ItemError> errors, bool setAdd = false)
        {
            ErrorValue error = errors.Exists(_error => _error.Type == ErrorValue.MarketplaceAssert) ? ErrorValue.MarketplaceAssert : ErrorValue.MarketplaceError;
            Error(unicorn, shop, vako, subObject, error, errors.AsString(), errors.Map(_error => _error.Code), setAdd);
        }

        /// <summary>
        /// Same message cleaning and escalation as the variant overload, applied to the sub-object
        /// row that GetOrCreate finds or builds for subObject.
        /// </summary>
        public static void Error(DatabaseConnector unicorn, UShop shop, VakoArtikel vako, MappingObject subObject, ErrorValue error, string message, List<long> errorCodes, bool setAdd = false)
        {
            DateTime? suppressUntil = null;
            if (error == ErrorValue.MarketplaceError && !setAdd)
            {
                suppressUntil = DateTime.Now.AddMinutes(shop.SuppressMinutes);
            }

            bool noRetry = false;

            if (errorCodes != null)
            {
                foreach (var errorCode in errorCodes)
                {
                    ExceptionUtils.DoCatched(() => { message = message.Replace(errorCode.ToString(), string.Empty); });
                    ExceptionUtils.DoCatched(() =>
                    {
                        if (message.Length > 0 && message[0] == ':')
                            message = message.Substring(1);
                    });
                    ExceptionUtils.DoCatched(() => { message = message.Trim(); });

                    try
                    {
                        if (errorCode == ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.Code)
                        {
                            noRetry = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            Save(unicorn, shop, vako, subObject, uVariant =>
            {
                var sameMessage = message.Equals(uVariant.Message ?? string.Empty);
                uVariant.Action = sameMessage && uVariant.ErrorCount > 6 ? ActionValue.None :
                    (uVariant.Action != ActionValue.None && !setAdd ? (uVariant.Action == ActionValue.ModQuick || uVariant.Action == ActionValue.ModQuickPrio ? ActionValue.Mod : uVariant.Action) : ActionValue.Add);
                uVariant.Status = error == ErrorValue.MarketplaceAssert ? StatusValue.Asserted :
                    (error == ErrorValue.AssertError || noRetry ? StatusValue.Expired : StatusValue.Scheduled);
                uVariant.ErrorType = error;
                uVariant.Message = message;
                uVariant.SuppressUntil = sameMessage && uVariant.ErrorCount > 3 ? DateTime.Now.AddDays(1) : suppressUntil;
                uVariant.ErrorCount = sameMessage ? uVariant.ErrorCount + 1 : 1;
                uVariant.ErrorCodes = errorCodes;
                uVariant.LastCheck = vako.LastCheck ?? DateTime.Now;

                if (uVariant.Action == ActionValue.Del || uVariant.Action == ActionValue.Inactive
                    || uVariant.Status == StatusValue.Asserted || uVariant.Status == StatusValue.Marketplaced 
                    || uVariant.Status == StatusValue.Expired)
                {
                    uVariant.InactiveReason = vako.InactiveReason;
                }
                else
                {
                    uVariant.InactiveReason = string.Empty;
                }
            });
        }

        /// <summary>
        /// Reads the current flag set, adds the tag and writes the set back, all inside one Update
        /// that also saves the row. A given suppressUntil replaces the stored one; null leaves it
        /// untouched.
        /// </summary>
        public static void AddFlag(DatabaseConnector unicorn, UShop shop, VakoArtikel vako, Flag tag, DateTime? suppressUntil)
        {
            Update(unicorn, shop, vako, uVariant =>
            {
                uVariant.Flags = uVariant.Flags.Update(o => o.Add(tag));
                uVariant.LastCheck = vako.LastCheck ?? DateTime.Now;
                if (suppressUntil.HasValue)
                {
                    uVariant.SuppressUntil = suppressUntil;
                }
            });
        }

        /// <summary>
        /// The read goes through Update, so the row is saved after the check, and a variant without
        /// a row gets one created and saved with its ids. The result is carried out of the callback
        /// in a local.
        /// </summary>
        public static bool HasFlag(DatabaseConnector unicorn, UShop shop, VakoArtikel vako, Flag tag)
        {
            var result = false;
            Update(unicorn, shop, vako, uVariant =>
            {
                result = uVariant.Flags.Contains(tag);
            });
            return result;
        }

        /// <summary>
        /// Removing a flag that is not set leaves the set unchanged, but the row is still saved.
        /// </summary>
        public static void ClearFlag(DatabaseConnector unicorn, UShop shop, VakoArtikel vako, Flag tag)
        {
            Update(unicorn, shop, vako, uVariant =>
            {
                uVariant.Flags = uVariant.Flags.Update(o => o.Remove(tag));
            });
        }

        public static void ClearFlags(DatabaseConnector unicorn, UShop shop, VakoArtikel vako)
        {
            Update(unicorn, shop, vako, uVariant =>
            {
                uVariant.Flags = new HashSet<Flag>();
            });
        }

        /// <summary>
        /// Finds rows of the shop, under either playground setting, whose flag text contains the
        /// flag name. With considerSuppressDate, the raw clauses add a bracketed condition:
        /// SuppressUntil IS NULL or SuppressUntil &lt;= GETDATE(). Lists of more than two rows are
        /// shuffled before they are returned.
        /// </summary>
        public static List<UVariant> WithFlag(DatabaseConnector unicorn, UShop shop, Flag flag, bool considerSuppressDate = false)
        {
            var variants = unicorn.Select<UVariant>().Where(Columns.ShopId, shop.Id).Where(Columns.Flags, "like", "%{0}%".Fmt(flag));

            if (considerSuppressDate)
            {
                variants.WhereRaw("AND (", Columns.SuppressUntil, "IS NULL")
                    .WhereRaw("OR", Columns.SuppressUntil, "<= GETDATE())");
            }

            var results = variants.Execute();

            if (results != null && results.Count > 2)
                results.Shuffle();

            return results;
        }

        public static List<UVariant> WithError(DatabaseConnector unicorn, UShop shop, ItemError error)
        {
            // Only rows of this shop and its current playground setting are returned.
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            // The error code is matched as text inside the stored JSON array of ErrorCodes.
            return unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.ErrorCodes, "like", "%{0}%".Fmt(error.Code))
                .Execute();
        }

        /// <summary>
        /// Same pattern as WithFlag, except that it matches the stored message with LIKE and puts
        /// the given text into the pattern as is.
        /// </summary>
        public static List<UVariant> WithError(DatabaseConnector unicorn, UShop shop, string errorMessage, bool considerSuppressDate = false)
        {
            var variants = unicorn.Select<UVariant>()
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Message, "like", "%{0}%".Fmt(errorMessage));

            if (considerSuppressDate)
            {
                variants.WhereRaw("AND (", Columns.SuppressUntil, "IS NULL")
                    .WhereRaw("OR", Columns.SuppressUntil, "<= GETDATE())");
            }

            var results = variants.Execute();

            if (results != null && results.Count > 2)
                results.Shuffle();

            return results;
        }

        /// <summary>
        /// Adds the new flag before clearing the old one, in two separate saves. If the second step
        /// fails, the row carries both flags rather than neither.
        /// </summary>
        public static void ReplaceFlag(DatabaseConnector unicorn, UShop shop, VakoArtikel vako, Flag from, Flag to, DateTime? suppressUntil)
        {
            AddFlag(unicorn, shop, vako, to, suppressUntil);
            ClearFlag(unicorn, shop, vako, from);
        }

        /// <summary>
        /// Writes the text to Option1 or Option2. Any other number changes no option, but LastCheck
        /// is still stamped and the row saved. A given suppressUntil replaces the stored one.
        /// </summary>
        public static void SetOption(DatabaseConnector unicorn, UShop shop, VakoArtikel artikel, UArtikel.OptionNumber number, string option, DateTime? suppressUntil)
        {
            Update(unicorn, shop, artikel, uVariant =>
            {
                switch (number)
                {
                    case UArtikel.OptionNumber.Option1:
                        uVariant.Option1 = option;
                        break;
                    case UArtikel.OptionNumber.Option2:
                        uVariant.Option2 = option;
                        break;
                }
                uVariant.LastCheck = artikel.LastCheck ?? DateTime.Now;
                if (suppressUntil.HasValue)
                {
                    uVariant.SuppressUntil = suppressUntil;
                }
            });
        }

        /// <summary>
        /// Empty option text returns false before any lookup. The check is a substring test on the
        /// stored text: stored "ABC" with option "BC" gives true. GetOrCreate does not save, so a
        /// missing row yields an unsaved one whose options are null, and the answer is false.
        /// </summary>
        public static bool HasOption(DatabaseConnector unicorn, UShop shop, VakoArtikel artikel, UArtikel.OptionNumber number, string option)
        {
            if (!option.HasContent())
                return false;

            var uV = GetOrCreate(unicorn, shop, artikel);
            if (uV == null)
                return false;

            switch (number)
            {
                case UArtikel.OptionNumber.Option1:
                    return uV.Option1?.Contains(option) ?? false;
                case UArtikel.OptionNumber.Option2:
                    return uV.Option2?.Contains(option) ?? false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns null when no row exists, when the number is not Option1 or Option2, or when the
        /// lookup throws. Errors are logged, not raised.
        /// </summary>
        public static string GetOption(DatabaseConnector unicorn, UShop shop, VakoArtikel artikel, UArtikel.OptionNumber number)
        {
            try
            {
                var uVariant = GetFromWawiId(unicorn, shop, artikel);
                switch (number)
                {
                    case UArtikel.OptionNumber.Option1:
                        return uVariant?.Option1;
                    case UArtikel.OptionNumber.Option2:
                        return uVariant?.Option2;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            return null;
        }

        /// <summary>
        /// Shared write path of InProgress, Success and Error. It refreshes the shop id, LastCheck,
        /// stock, next check date and price from the VakoArtikel, then runs the caller's changes
        /// last so they can override any of these.
        /// </summary>
        private static void Save(DatabaseConnector unicorn, UShop shop, VakoArtikel vako, Action<UVariant> onVakoArtikel)
        {
            Update(unicorn, shop, vako, uVariant =>
            {
                // The incoming id is taken when nothing is stored, when the stored id still
                // carries RawPrefix, or when the incoming id does not carry it. So a stored id
                // without the prefix survives only an incoming id that has it.
                if (!uVariant.ShopArtId.HasContent() || uVariant.ShopArtId.Contains(Artikel.RawPrefix) ||
                    !vako.ShopId.Contains(Artikel.RawPrefix))
                    uVariant.ShopArtId = vako.ShopId;

                uVariant.LastCheck = vako.LastCheck ?? DateTime.Now;
                // If Lagerbestand is fractional, Convert.ToInt64 rounds to the nearest whole
                // number with halves going to even: 2.5 becomes 2 and 3.5 becomes 4.
                uVariant.Bestand = Convert.ToInt64(vako.Lagerbestand);
                uVariant.LatestNextCheck = vako.SonderpreisDatum;
                uVariant.FinalPreis = vako.FinalPreis;
                onVakoArtikel(uVariant);
            });
        }

        /// <summary>
        /// Marks the variant Uploaded with no message through the full refresh in SaveStatus.
        /// </summary>
        public static void Save(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            SaveStatus(unicorn, shop, vakoArtikel, StatusValue.Uploaded, null);
        }

        /// <summary>
        /// Full refresh of a variant row from the VakoArtikel: action, parent and own ids, shop id,
        /// property texts, status and message, check dates, stock and price.
        /// </summary>
        public static void SaveStatus(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, StatusValue status, string message)
        {
            Update(unicorn, shop, vakoArtikel, uVariant =>
            {
                uVariant.Action = vakoArtikel.Action;
                // Reading and writing back these fields passes them through their setters. A null
                // ErrorCodes column, for instance, is written back as "[]" because the getter
                // returns an empty list.
                uVariant.ErrorCodes = uVariant.ErrorCodes;
                uVariant.ErrorCount = uVariant.ErrorCount;
                uVariant.SuppressUntil = uVariant.SuppressUntil;
                uVariant.ErrorType = uVariant.ErrorType;
                // The parent and variant ids are taken from the VakoArtikel here. This realigns
                // them when GetOrCreate found the row by properties rather than by ids.
                uVariant.WawiArtId = vakoArtikel.Parent.WawiId;
                uVariant.SubWawiArtId = vakoArtikel.WawiId;

                if (!uVariant.ShopArtId.HasContent() || uVariant.ShopArtId.Contains(Artikel.RawPrefix) ||
                    !vakoArtikel.ShopId.Contains(Artikel.RawPrefix))
                {
                    uVariant.ShopArtId = vakoArtikel.ShopId;
                }

                uVariant.OriginId = WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Id);
                uVariant.OriginName = WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Name);
                uVariant.OriginBoth = WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Both);

                uVariant.Status = status;
                uVariant.Message = message;

                uVariant.LastCheck = vakoArtikel.LastCheck ?? DateTime.Now;
                uVariant.LatestNextCheck = vakoArtikel.SonderpreisDatum;
                uVariant.Bestand = Convert.ToInt64(vakoArtikel.Lagerbestand);
                uVariant.FinalPreis = vakoArtikel.FinalPreis;
            });
        }

        /// <summary>
        /// Central write path for variant rows. GetOrCreate finds the row by ids, then by property
        /// id or name, or builds a new one; the callback edits it, and the row is saved. Save
        /// failures are logged and not rethrown.
        /// </summary>
        private static void Update(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, Action<UVariant> onVariant)
        {
            var uVariant = GetOrCreate(unicorn, shop, vakoArtikel);
            // WawiId can be -1, so we look for the correct WawiId later, but if we did not get a new ShopId then the ShopId must be transfered
            var oldShopId = uVariant.ShopArtId;
            onVariant(uVariant);

            // Do not change the ShopId of an Artikel unless it explicitly says it to be changed
            if (oldShopId.HasContent() && !uVariant.ShopArtId.HasContent() &&
                uVariant.Action != ActionValue.Del && uVariant.Action != ActionValue.Inactive)
            {
                // Inside this block the new id is always empty, so the first test holds and the
                // old id is restored. Clearing ShopArtId therefore sticks only when the action is
                // Del or Inactive, as in Success.
                if (!uVariant.ShopArtId.HasContent() || uVariant.ShopArtId.Contains(Artikel.RawPrefix) ||
                    !oldShopId.Contains(Artikel.RawPrefix))
                    uVariant.ShopArtId = oldShopId;
            }

            try
            {
                unicorn.Save(uVariant);
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Lookup order: exact ids first (parent id, variant id, SubSubWawiArtId -1 and the
        /// VakoArtikel type), then parent id plus property id or name, and otherwise a new unsaved
        /// row from Create. Passing null as the status array means GetFromWawiId applies no status
        /// filter.
        /// </summary>
        public static UVariant GetOrCreate(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            return GetFromWawiId(unicorn, shop, vakoArtikel, null) ??
                   GetFromEigenschaften(unicorn, shop, vakoArtikel) ??
                   Create(unicorn, shop, vakoArtikel);
        }

        #region SubObjects

        /// <summary>
        /// Marks the sub-object row Uploaded with no message, stamping LastCheck from the
        /// VakoArtikel.
        /// </summary>
        public static void Save(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, MappingObject subObject)
        {
            SaveStatus(unicorn, shop, vakoArtikel, subObject, StatusValue.Uploaded, null, vakoArtikel.LastCheck);
        }

        /// <summary>
        /// This overload passes no lastCheck, so the row's LastCheck becomes null. That makes the
        /// image filter treat the row as changed on its next run.
        /// </summary>
        public static void SaveStatus(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, MappingObject subObject, StatusValue status,
            string message)
        {
            SaveStatus(unicorn, shop, vakoArtikel, subObject, status, message, null);
        }

        public static void SaveStatus(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, MappingObject subObject, StatusValue status,
            string message, DateTime? lastCheck)
        {
            Update(unicorn, shop, vakoArtikel, subObject, uVariant =>
            {
                uVariant.Status = status;
                uVariant.Message = message;

                if (!uVariant.ShopArtId.HasContent() || uVariant.ShopArtId.Contains(Artikel.RawPrefix) ||
                    !subObject.ShopId.Contains(Artikel.RawPrefix))
                    uVariant.ShopArtId = subObject.ShopId;
                // LastCheck is written as given, null included. Unlike the variant path, there is
                // no fallback to DateTime.Now.
                uVariant.LastCheck = lastCheck;

                uVariant.LatestNextCheck = vakoArtikel.SonderpreisDatum;
                uVariant.Bestand = Convert.ToInt64(vakoArtikel.Lagerbestand);
                uVariant.FinalPreis = vakoArtikel.FinalPreis;
            });
        }

        /// <summary>
        /// Sub-object counterpart of the private Save: the same refresh, except that the shop id
        /// comes from the sub-object.
        /// </summary>
        private static void Save(DatabaseConnector unicorn, UShop shop, VakoArtikel vako, MappingObject subObject, Action<UVariant> onVakoArtikel)
        {
            Update(unicorn, shop, vako, subObject, uVariant =>
            {
                if (!uVariant.ShopArtId.HasContent() || uVariant.ShopArtId.Contains(Artikel.RawPrefix) ||
                    !subObject.ShopId.Contains(Artikel.RawPrefix))
                    uVariant.ShopArtId = subObject.ShopId;

                uVariant.LastCheck = vako.LastCheck ?? DateTime.Now;
                uVariant.Bestand = Convert.ToInt64(vako.Lagerbestand);
                uVariant.LatestNextCheck = vako.SonderpreisDatum;
                uVariant.FinalPreis = vako.FinalPreis;
                onVakoArtikel(uVariant);
            });
        }

        /// <summary>
        /// Unlike the variant Update, this neither restores a cleared ShopArtId nor catches save
        /// errors, so exceptions reach the caller.
        /// </summary>
        private static void Update(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, MappingObject subObject, Action<UVariant> onVariant)
        {
            var uVariant = GetOrCreate(unicorn, shop, vakoArtikel, subObject);
            onVariant(uVariant);

            unicorn.Save(uVariant);
        }

        /// <summary>
        /// Sub-object rows are matched only by parent id, sub-object id, type and property id or
        /// name. With no match, a new unsaved row is built.
        /// </summary>
        private static UVariant GetOrCreate(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel,
            MappingObject subObject)
        {
            return GetFromEigenschaftenAndWawiId(unicorn, shop, vakoArtikel, subObject) ??
                   Create(unicorn, shop, vakoArtikel, subObject);
        }

        #endregion

        /// <summary>
        /// Removes every row of the shop, regardless of playground setting, type or status.
        /// </summary>
        public static void Purge(DatabaseConnector unicorn, UShop shop)
        {
            unicorn.Delete<UVariant>()
                .Where(Columns.ShopId, shop.Id)
                .Execute();
        }

        /// <summary>
        /// Removes all rows under the parent article for the current playground setting, sub-object
        /// rows included.
        /// </summary>
        public static void Delete(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            unicorn.Delete<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.WawiArtId, artikel.WawiId)
                .Execute();
        }

        /// <summary>
        /// Removes the sub-object rows, meaning every type except VakoArtikel, that belong to this
        /// variant through its property id or name.
        /// </summary>
        public static void DeleteSubobjects(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            unicorn.Delete<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.WawiArtId, vakoArtikel.Parent.WawiId)
                .Where(Columns.Type, "!=", typeof(VakoArtikel).Name)
                .Where("AND (", Columns.OriginId, WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Id))
                .Where("OR", Columns.OriginName, "=", WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Name), ")")
                .Execute();
        }

        public static void Delete(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var action = unicorn.Delete<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.WawiArtId, vakoArtikel.Parent.WawiId);

                // With properties given, only rows matching the property id or name are removed.
                // With a null or empty list the filter is skipped, and every row under the parent
                // is deleted, sub-object rows included.
                if (vakoArtikel.Eigenschaften != null && vakoArtikel.Eigenschaften.Count > 0)
                {
                    action.Where("AND (", Columns.OriginId, WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Id))
                    .Where("OR", Columns.OriginName, "=", WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Name), ")");
                }

                action.Execute();
        }

        /// <summary>
        /// Narrows the variant delete to one sub-object by its id.
        /// </summary>
        public static void Delete(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, MappingObject subObject)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            unicorn.Delete<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.WawiArtId, vakoArtikel.Parent.WawiId)
                .Where(Columns.SubSubWawiArtId, subObject.WawiId)
                .Where("AND (", Columns.OriginId, WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Id))
                .Where("Or", Columns.OriginName, "=", WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Name), ")")
                .Execute();
        }

        /// <summary>
        /// Selects the article's variant rows with any of the given statuses and calls onAction on
        /// each. Rows are collected first and the callback runs after the query returns, so the
        /// callback can write to the table itself. A callback exception is logged at verbose level,
        /// and the loop goes on.
        /// </summary>
        public static void ForAll(DatabaseConnector unicorn, UShop shop, Artikel artikel, Action<UVariant> onAction, params StatusValue[] status)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var action = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiArtId, artikel.WawiId)
                .Where(Columns.SubSubWawiArtId, -1)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name);

            action.WhereOr(Columns.Status, status);

            var successList = new List<UVariant>();

            // Return true if the foreach should continue
            // return false to break the foreach
            action.Execute(uVariant =>
            {
                successList.Add(uVariant);
                return true;
            }, exception => true);

            foreach (var success in successList)
            {
                try
                {
                    onAction(success);
                }
                catch (Exception exception)
                {
                    Log.Verbose(exception);
                }
            }
        }

        /// <summary>
        /// Counts the article's variant rows whose status is any of the given ones.
        /// </summary>
        public static long Count(DatabaseConnector unicorn, UShop shop, Artikel artikel, params StatusValue[] status)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);
            var action = unicorn
                .AggregateFunction<UVariant>()
                .Count(Columns.ID)
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiArtId, artikel.WawiId)
                .Where(Columns.SubSubWawiArtId, -1)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name);

            action.WhereOr(Columns.Status, status);

            var variants = action
                .ExecuteInt64();

            return variants;
        }

        /// <summary>
        /// Counts variants that are live or about to be updated. Two separate COUNT queries are
        /// added together: Uploaded rows whose action is not Inactive, Del or None, and Scheduled
        /// rows whose action is not Add, None, Inactive or Del, such as Mod or ModQuick.
        /// </summary>
        public static long CountUploaded(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);
            var action = unicorn
                .AggregateFunction<UVariant>()
                .Count(Columns.ID)
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiArtId, artikel.WawiId)
                .Where(Columns.SubSubWawiArtId, -1)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name)
                .Where(Columns.Status, StatusValue.Uploaded)
                .Where(Columns.Action, "!=", ActionValue.Inactive)
                .Where(Columns.Action, "!=", ActionValue.Del)
                .Where(Columns.Action, "!=", ActionValue.None);

            var scheduledAction = unicorn
                .AggregateFunction<UVariant>()
                .Count(Columns.ID)
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiArtId, artikel.WawiId)
                .Where(Columns.SubSubWawiArtId, -1)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name)
                .Where(Columns.Status, StatusValue.Scheduled)
                .Where(Columns.Action, "!=", ActionValue.Add)
                .Where(Columns.Action, "!=", ActionValue.None)
                .Where(Columns.Action, "!=", ActionValue.Inactive)
                .Where(Columns.Action, "!=", ActionValue.Del);

            var result = action
                .ExecuteInt64() + scheduledAction.ExecuteInt64();

            return result;
        }

        /// <summary>
        /// Sub-object version of ForAll: it selects rows of type T tied to this variant through its
        /// property id or name.
        /// </summary>
        public static void ForAll<T>(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, Action<UVariant> onAction,
            params StatusValue[] status)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var action = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiArtId, vakoArtikel.Parent.WawiId)
                .Where(Columns.ShopId, shop.Id)
                .Where("AND (", Columns.OriginId, WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Id))
                .Where("Or", Columns.OriginName, "=", WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Name), ")")
                .Where(Columns.Type, typeof(T).Name);

            action.WhereOr(Columns.Status, status);

            var successList = new List<UVariant>();

            // Return true if the foreach should continue
            // return false to break the foreach
            action.Execute(uVariant =>
            {
                successList.Add(uVariant);
                return true;
            }, exception => true);

            foreach (var success in successList)
            {
                try
                {
                    onAction(success);
                }
                catch (Exception exception)
                {
                    Log.Verbose(exception);
                }
            }
        }

        /// <summary>
        /// Counts rows of type T tied to this variant through its property id or name, with any of
        /// the given statuses.
        /// </summary>
        public static long Count<T>(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, params StatusValue[] status)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);
            var action = unicorn
                .AggregateFunction<UVariant>()
                .Count(Columns.ID)
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiArtId, vakoArtikel.Parent.WawiId)
                .Where(Columns.ShopId, shop.Id)
                .Where("AND (", Columns.OriginId, WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Id))
                .Where("Or", Columns.OriginName, "=", WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Name), ")")
                .Where(Columns.Type, typeof(T).Name);
            action.WhereOr(Columns.Status, status);

            var variants = action.ExecuteInt64();

            return variants;
        }

        /// <summary>
        /// Builds a variant row but does not save it; the row is persisted only when Update saves
        /// it. SubSubWawiArtId -1 is the value that variant lookups such as GetFromWawiId and
        /// ForAll filter on.
        /// </summary>
        private static UVariant Create(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var uVariant = new UVariant
            {
                Playground = settings.UsePlayground,
                WawiArtId = vakoArtikel.Parent.WawiId,
                SubWawiArtId = vakoArtikel.WawiId,
                SubSubWawiArtId = -1,
                ShopArtId = vakoArtikel.ShopId,
                ShopId = shop.Id,
                OriginId = WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Id),
                OriginName = WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Name),
                OriginBoth = WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Both),
                Type = typeof(VakoArtikel).Name
            };
            return uVariant;
        }

        /// <summary>
        /// Builds a sub-object row: SubSubWawiArtId takes the sub-object's id and Type its class
        /// name, while the property texts still come from the parent variant.
        /// </summary>
        private static UVariant Create(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel,
            MappingObject subObject)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var uVariant = new UVariant
            {
                Playground = settings.UsePlayground,
                WawiArtId = vakoArtikel.Parent.WawiId,
                SubWawiArtId = vakoArtikel.WawiId,
                SubSubWawiArtId = subObject.WawiId,
                ShopArtId = subObject.ShopId,
                ShopId = shop.Id,
                Type = subObject.GetType().Name,
                OriginId = WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Id),
                OriginName = WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Name),
                OriginBoth = WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Both)
            };
            return uVariant;
        }

        /// <summary>
        /// Looks up the article's id in the SubWawiArtId column only, without a parent id, so the
        /// given Artikel is the variant itself.
        /// </summary>
        public static UVariant GetFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var uVariant = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.SubSubWawiArtId, -1)
                .Where(Columns.SubWawiArtId, artikel.WawiId)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name)
                .ExecuteFirst();
            return uVariant;
        }

        /// <summary>
        /// Exact id lookup. A null status array skips the status filter, which GetOrCreate relies
        /// on.
        /// </summary>
        public static UVariant GetFromWawiId(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, params StatusValue[] status)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var action = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiArtId, vakoArtikel.Parent.WawiId)
                .Where(Columns.SubSubWawiArtId, -1)
                .Where(Columns.SubWawiArtId, vakoArtikel.WawiId)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name);

            if (status != null)
            {
                action.WhereOr(Columns.Status, status);
            }

            var uVariant = action.ExecuteFirst();

            return uVariant;
        }

        /// <summary>
        /// With include true, "=" is passed to WhereOr together with the statuses; with include
        /// false, "!=" is passed instead.
        /// </summary>
        public static List<UVariant> GetAllFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel, bool include, params StatusValue[] status)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var action = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiArtId, artikel.WawiId)
                .Where(Columns.SubSubWawiArtId, -1)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name);

            var preOp = include ? "=" : "!=";

            action.WhereOr(Columns.Status, preOp, status);

            var uVariants = action.Execute();
            return uVariants;
        }

        /// <summary>
        /// Returns variant rows that failed more than once with one of the listed error types and
        /// that have a message, excluding messages that contain any of the listed texts. Omitting
        /// the article searches the whole shop.
        /// </summary>
        public static List<UVariant> GetAllErrorFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel = null)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var action = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.SubSubWawiArtId, -1)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name)
                .Where(Columns.ErrorCount, ">", 1);

            if (artikel != null)
                action.Where(Columns.WawiArtId, artikel.WawiId);

            action.WhereOr(Columns.Error, "=", ErrorValue.AssertError, ErrorValue.Invalid, ErrorValue.MarketplaceError, ErrorValue.NotSupported, ErrorValue.UploadError);
            action.WhereRaw("AND (", Columns.Message, "IS NOT NULL")
                .WhereRaw("AND", Columns.Message, "!= ''")
                .WhereRaw("AND", Columns.Message, "NOT LIKE '%WasSuppressed%'")
                .WhereRaw("AND", Columns.Message, "NOT LIKE '%NotFound%'")
                .WhereRaw("AND", Columns.Message, "NOT LIKE '%zugewiesen%'")
                .WhereRaw("AND", Columns.Message, "NOT LIKE '%Bilder%'")
                .WhereRaw("AND", Columns.Message, "NOT LIKE '%Picture%')");

            var uVariants = action.Execute();

            return uVariants;
        }

        /// <summary>
        /// Returns uploaded variant rows of the shop with any of the given actions; a null array
        /// skips the action filter. Only Type is filtered here, not SubSubWawiArtId.
        /// </summary>
        public static List<UVariant> GetAllUploadedFromAction(DatabaseConnector unicorn, UShop shop, params ActionValue[] action)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var selectAction = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name)
                .Where(Columns.Status, StatusValue.Uploaded);

            if (action != null)
            {
                selectAction.WhereOr(Columns.Action, action);
            }

            var uVariants = selectAction.Execute();

            return uVariants;
        }

        /// <summary>
        /// Returns rows with a non-empty InactiveReason. Success and Error set this for Del and
        /// Inactive actions and for Asserted, Marketplaced and Expired statuses.
        /// </summary>
        public static List<UVariant> GetAllInactiveFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var selectAction = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.SubSubWawiArtId, -1)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name);

            if (artikel != null)
                selectAction.Where(Columns.WawiArtId, artikel.WawiId);

            selectAction.WhereRaw("AND (", Columns.InactiveReason, "IS NOT NULL")
                .WhereRaw("AND", Columns.InactiveReason, "!= '')");

            var uVariants = selectAction.Execute();

            return uVariants;
        }

        /// <summary>
        /// Returns rows whose stored error is AssertError and that carry a message.
        /// </summary>
        public static List<UVariant> GetAllAssertsFromWawiId(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var selectAction = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.SubSubWawiArtId, -1)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name)
                .Where(Columns.Error, ErrorValue.AssertError);

            if (artikel != null)
                selectAction.Where(Columns.WawiArtId, artikel.WawiId);

            selectAction.WhereRaw("AND (", Columns.Message, "IS NOT NULL")
                .WhereRaw("AND", Columns.Message, "!= '')");

            var uVariants = selectAction.Execute();

            return uVariants;
        }

        /// <summary>
        /// Finds a variant row by shop-side id, tolerating a difference in RawPrefix. For an id X
        /// without the prefix, it tries X, then RawPrefix plus X in this shop, then RawPrefix plus
        /// X in any shop. For an id that already has the prefix, it tries that id, then the id with
        /// the prefix removed, in this shop.
        /// </summary>
        private static UVariant GetFromShopId(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, params StatusValue[] status)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var action = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.SubSubWawiArtId, -1)
                .Where(Columns.ShopArtId, vakoArtikel.ShopId)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name);
            if (status != null)
            {
                action.WhereOr(Columns.Status, status);
            }

            var uVariant = action.ExecuteFirst();

            if (uVariant == null)
            {
                // If the given Id does not exist, check if it may exist with a RawId or cut RawId
                if (!vakoArtikel.ShopId.Contains(Artikel.RawPrefix))
                {
                    action = unicorn.Select<UVariant>()
                        .Where(Columns.Playground, settings.UsePlayground)
                        .Where(Columns.SubSubWawiArtId, -1)
                        .Where(Columns.ShopArtId, $"{Artikel.RawPrefix}{vakoArtikel.ShopId}")
                        .Where(Columns.ShopId, shop.Id)
                        .Where(Columns.Type, typeof(VakoArtikel).Name);
                    if (status != null)
                    {
                        action.WhereOr(Columns.Status, status);
                    }

                    uVariant = action.ExecuteFirst();

                    if (uVariant == null)
                    {
                        // This last try has no ShopId condition, so it can return a row that
                        // belongs to another shop.
                        action = unicorn.Select<UVariant>()
                            .Where(Columns.Playground, settings.UsePlayground)
                            .Where(Columns.SubSubWawiArtId, -1)
                            .Where(Columns.ShopArtId, $"{Artikel.RawPrefix}{vakoArtikel.ShopId}")
                            .Where(Columns.Type, typeof(VakoArtikel).Name);
                        if (status != null)
                        {
                            action.WhereOr(Columns.Status, status);
                        }

                        uVariant = action.ExecuteFirst();
                    }
                }

                if (uVariant == null && vakoArtikel.ShopId.Contains(Artikel.RawPrefix))
                {
                    action = unicorn.Select<UVariant>()
                        .Where(Columns.Playground, settings.UsePlayground)
                        .Where(Columns.SubSubWawiArtId, -1)
                        .Where(Columns.ShopArtId, $"{vakoArtikel.ShopId.Replace(Artikel.RawPrefix, string.Empty)}")
                        .Where(Columns.ShopId, shop.Id)
                        .Where(Columns.Type, typeof(VakoArtikel).Name);
                    if (status != null)
                    {
                        action.WhereOr(Columns.Status, status);
                    }

                    uVariant = action.ExecuteFirst();
                }
            }

            return uVariant;
        }

        /// <summary>
        /// Returns null without querying when the properties give neither an id text nor a name
        /// text. Otherwise it returns the first variant row of the parent that matches either text.
        /// </summary>
        private static UVariant GetFromEigenschaften(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, params StatusValue[] status)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            var elementId = WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Id);
            var elementName = WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Name);

            if (!elementId.HasContent() && !elementName.HasContent())
            {
                return null;
            }

            var action = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiArtId, vakoArtikel.Parent.WawiId)
                .Where(Columns.SubSubWawiArtId, -1)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name)
                .Where("AND (", Columns.OriginId, elementId)
                .Where("OR", Columns.OriginName, "=", elementName, ")");


            if (status != null)
            {
                action.WhereOr(Columns.Status, status);
            }

            return action.ExecuteFirst();
        }

        /// <summary>
        /// Finds a variant by the words in Hinweis, split on comma, semicolon, hyphen and space. A
        /// first query requires each word to follow "=:" inside OriginName, and exactly one hit is
        /// returned. With no hit, a looser query asks for each word anywhere in OriginName and
        /// returns its first row. With several hits, each candidate's properties are compared word
        /// by word. Any exception yields null.
        /// </summary>
        private static UVariant GetFromEigenschaftsWerte(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, params StatusValue[] status)
        {
            try
            {
                var settings = SettingsConnector.LoadSettings(unicorn, shop);

                var action = unicorn.Select<UVariant>()
                    .Where(Columns.Playground, settings.UsePlayground)
                    .Where(Columns.WawiArtId, vakoArtikel.Parent.WawiId)
                    .Where(Columns.SubSubWawiArtId, -1)
                    .Where(Columns.ShopId, shop.Id)
                    .Where(Columns.Type, typeof(VakoArtikel).Name);

                List<UVariant> uVariants;

                if (vakoArtikel.Hinweis.HasContent())
                {
                    try
                    {
                        char[] delimiterChars = { ',', ';', '-', ' ' };
                        var values = vakoArtikel.Hinweis.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                        var v = 0;
                        foreach (var value in values)
                        {
                            if (value.HasContent())
                            {
                                // The first word opens a parenthesis and the last closes it, so
                                // the words form one bracketed AND group. Example: Hinweis
                                // "Rot-XL" gives the words Rot and XL and two LIKE conditions, on
                                // "%=:Rot%" and on "%=:XL%".
                                action.Where(v == 0 ? "AND (" : "AND", Columns.OriginName, "LIKE", $"%=:{value}%",
                                    v < values.Length - 1 ? string.Empty : ")");
                            }

                            v++;
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                        return null;
                    }
                }

                if (status != null)
                {
                    action.WhereOr(Columns.Status, status);
                }

                uVariants = action.Execute();

                if (uVariants != null && uVariants.Count == 1)
                    return uVariants[0];

                if (uVariants == null || uVariants.Count == 0)
                {
                    action = unicorn.Select<UVariant>()
                        .Where(Columns.Playground, settings.UsePlayground)
                        .Where(Columns.WawiArtId, vakoArtikel.Parent.WawiId)
                        .Where(Columns.SubSubWawiArtId, -1)
                        .Where(Columns.ShopId, shop.Id)
                        .Where(Columns.Type, typeof(VakoArtikel).Name);

                    if (vakoArtikel.Hinweis.HasContent())
                    {
                        try
                        {
                            char[] delimiterChars = { ',', ';', '-', ' ' };
                            var values = vakoArtikel.Hinweis.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                            var v = 0;
                            foreach (var value in values)
                            {
                                if (value.HasContent())
                                {
                                    action.Where(v == 0 ? "AND (" : "AND", Columns.OriginName, "LIKE",
                                        $"%{value}%",
                                        v < values.Length - 1 ? string.Empty : ")");
                                }

                                v++;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                            return null;
                        }
                    }

                    if (status != null)
                    {
                        action.WhereOr(Columns.Status, status);
                    }

                    return action.ExecuteFirst();
                }

                if (vakoArtikel.Hinweis.HasContent())
                {
                    try
                    {
                        char[] delimiterChars = { ',', ';', '-', ' ' };
                        var values = vakoArtikel.Hinweis.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                        if (values.Length > 0)
                        {
                            var uVariantCount = values.Length;

                            foreach (var uVariant in uVariants)
                            {
                                // runDownNumber starts at the word count and drops by one for each
                                // word that equals some property value of the candidate, ignoring
                                // case and outer blanks. The first candidate to reach 0 matched
                                // every word. Example: the words Rot and XL against the values
                                // "rot" and "XL" reach 0.
                                var runDownNumber = uVariantCount;

                                var innerVakoArtikel = new VakoArtikel
                                {
                                    Parent = new VakoArtikel
                                    {
                                        WawiId = vakoArtikel.Parent.WawiId
                                    },
                                    Hinweis = vakoArtikel.Hinweis,
                                    Eigenschaften = new List<WertEigenschaft>(),
                                    InheritAttributeFromParent = settings.InheritAttributeToParent
                                };

                                // The candidate's properties are rebuilt from its OriginBoth text
                                // for the comparison.
                                innerVakoArtikel.Eigenschaften.AddRange(WertEigenschaft.FromString(uVariant.OriginBoth));

                                WertEigenschaft.FromString(uVariant.OriginBoth, innerVakoArtikel.Eigenschaften);

                                foreach (var value in values)
                                {
                                    try
                                    {
                                        // ReSharper disable once LoopCanBeConvertedToQuery
                                        foreach (var eigenschaft in innerVakoArtikel.Eigenschaften)
                                        {
                                            try
                                            {
                                                if (eigenschaft.Wert != null && eigenschaft.Wert.Wert.HasContent() && eigenschaft.Wert.Wert.ToLower().Trim().Equals(value.ToLower().Trim()))
                                                {
                                                    runDownNumber--;
                                                    break;
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                Log.Warning(e);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                    }
                                }

                                if (runDownNumber == 0)
                                {
                                    return uVariant;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }

            return null;
        }

        /// <summary>
        /// Finds a sub-object row by parent id, sub-object id, type and the variant's property id
        /// or name.
        /// </summary>
        private static UVariant GetFromEigenschaftenAndWawiId(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, MappingObject subObject,
            params StatusValue[] status)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);
            var action = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiArtId, vakoArtikel.Parent.WawiId)
                .Where(Columns.SubSubWawiArtId, subObject.WawiId)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, subObject.GetType().Name)
                .Where("AND (", Columns.OriginId, WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Id))
                .Where("Or", Columns.OriginName, "=", WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Name), ")");

            action.WhereOr(Columns.Status, status);

            return action.ExecuteFirst();
        }

        /// <summary>
        /// Same as above, but matches the sub-object's shop id instead of its own id.
        /// </summary>
        private static UVariant GetFromEigenschaftenAndShopId(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, MappingObject subObject,
            params StatusValue[] status)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);
            var action = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiArtId, vakoArtikel.Parent.WawiId)
                .Where(Columns.ShopArtId, subObject.ShopId)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, subObject.GetType().Name)
                .Where("AND (", Columns.OriginId, WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Id))
                .Where("Or", Columns.OriginName, "=", WertEigenschaft.ToString(vakoArtikel.Eigenschaften, Info.Name), ")");

            action.WhereOr(Columns.Status, status);

            return action.ExecuteFirst();
        }

        /// <summary>
        /// Copies stored data back onto a VakoArtikel found by shop id and returns whether a row
        /// was found. WawiId takes SubWawiArtId when it is positive and WawiArtId otherwise, so a
        /// stored 0 or -5 falls back to the parent id.
        /// </summary>
        public static bool UpdateForWawi(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            var uVariant = GetFromShopId(unicorn, shop, vakoArtikel);
            if (uVariant != null)
            {
                vakoArtikel.WawiId = uVariant.SubWawiArtId > 0 ? uVariant.SubWawiArtId : uVariant.WawiArtId;
                // Do not change the ShopId of an Artikel unless it explicitly says it to be changed
                if (!vakoArtikel.ShopId.HasContent() || vakoArtikel.ShopId.Contains(Artikel.RawPrefix) ||
                    !uVariant.ShopArtId.Contains(Artikel.RawPrefix))
                {
                    // Each copy is caught separately, so one failing assignment does not stop the
                    // status, message and property steps that follow.
                    ExceptionUtils.DoCatched(() => vakoArtikel.ShopId = uVariant.ShopArtId);
                }

                ExceptionUtils.DoCatched(() => vakoArtikel.Status = uVariant.Status);
                ExceptionUtils.DoCatched(() => vakoArtikel.Message = uVariant.Message);

                try
                {
                    if (vakoArtikel.Eigenschaften.Count == 0)
                    {
                        vakoArtikel.Eigenschaften.AddRange(WertEigenschaft.FromString(uVariant.OriginBoth));
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the stored price only when it is above 0.01, and 0 otherwise; a stored -1 left
        /// by ReSchedule, or 0.01 itself, gives 0. The lookup is by shop id first, then by property
        /// id or name.
        /// </summary>
        public static decimal GetFinalPreis(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            var finalPreis = 0.0M;

            UVariant uVariant = GetFromShopId(unicorn, shop, vakoArtikel) ?? GetFromEigenschaften(unicorn, shop, vakoArtikel);
            if (uVariant != null && uVariant.FinalPreis > 0.01M)
            {
                finalPreis = uVariant.FinalPreis;
            };

            return finalPreis;
        }

        /// <summary>
        /// Only rows in status Uploaded are considered, through the status filter passed to
        /// GetFromShopId and its fallback lookups.
        /// </summary>
        public static bool UpdateFromShopId(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            return Update(GetFromShopId(unicorn, shop, vakoArtikel, StatusValue.Uploaded), vakoArtikel);
        }

        public static bool UpdateFromShopIdAndParent(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            return Update(GetFromShopId(unicorn, shop, vakoArtikel), vakoArtikel);
        }

        public static bool UpdateFromEigenschaften(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            return Update(GetFromEigenschaften(unicorn, shop, vakoArtikel), vakoArtikel);
        }

        public static bool UpdateFromEigenschaftsWerte(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            return Update(GetFromEigenschaftsWerte(unicorn, shop, vakoArtikel), vakoArtikel);
        }

        /// <summary>
        /// Copies the stored row onto the VakoArtikel and returns true. A null row returns false,
        /// which is how the UpdateFrom methods report whether anything was found. A missing parent
        /// is created so the parent id can be set.
        /// </summary>
        public static bool Update(UVariant uVariant, VakoArtikel vakoArtikel)
        {
            if (uVariant == null)
                return false;

            if (vakoArtikel.Parent == null)
                vakoArtikel.Parent = new Artikel();

            vakoArtikel.Parent.WawiId = uVariant.WawiArtId;
            vakoArtikel.WawiId = uVariant.SubWawiArtId;

            // Do not change the ShopId of an Artikel unless it explicitly says it to be changed
            if (!vakoArtikel.ShopId.HasContent() || vakoArtikel.ShopId.Contains(Artikel.RawPrefix) ||
                !uVariant.ShopArtId.Contains(Artikel.RawPrefix))
            {
                // The stored id replaces the incoming one unless the incoming id lacks RawPrefix
                // and the stored one has it. Example: an incoming X with a stored RawPrefix plus X
                // keeps X, while an incoming empty id takes whatever is stored.
                vakoArtikel.ShopId = uVariant.ShopArtId;
            }

            vakoArtikel.Status = uVariant.Status;
            vakoArtikel.Message = uVariant.Message;
            
            // Properties are filled from OriginBoth only when the list is empty, so properties the
            // caller already set are kept.
            if (vakoArtikel.Eigenschaften.Count == 0)
            {
                vakoArtikel.Eigenschaften.AddRange(WertEigenschaft.FromString(uVariant.OriginBoth));
            }

            return true;
        }

        #region SubObjects

        public static bool UpdateFromEigenschaftenAndWawiId(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, MappingObject subObject)
        {
            return Update(GetFromEigenschaftenAndWawiId(unicorn, shop, vakoArtikel, subObject, StatusValue.Uploaded), subObject);
        }

        public static bool UpdateFromEigenschaftenAndShopId(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, MappingObject subObject)
        {
            return Update(GetFromEigenschaftenAndShopId(unicorn, shop, vakoArtikel, subObject, StatusValue.Uploaded), subObject);
        }

        /// <summary>
        /// Sub-object counterpart: copies only the shop id, under the same rule, plus status and
        /// message; the ids stay as they are.
        /// </summary>
        public static bool Update(UVariant uVariant, MappingObject subObject)
        {
            if (uVariant == null)
                return false;

            // Do not change the ShopId of an Artikel unless it explicitly says it to be changed
            if (!subObject.ShopId.HasContent() || subObject.ShopId.Contains(Artikel.RawPrefix) ||
                !uVariant.ShopArtId.Contains(Artikel.RawPrefix))
            {
                subObject.ShopId = uVariant.ShopArtId;
            }
            subObject.Status = uVariant.Status;
            subObject.Message = uVariant.Message;

            return true;
        }

        #endregion

        /// <summary>
        /// Applies only to an article without a positive FinalPreis that has variants, and sets
        /// Preis, not FinalPreis, to the smallest positive variant price. Example: variant prices
        /// 0, 12.50 and 9.99 give 9.99. If no variant price is positive, Preis is left unchanged.
        /// </summary>
        public static void AssumeMinPriceFromVariant(Artikel artikel)
        {
            if (artikel.FinalPreis > 0.0M)
                return;
            if (artikel.VakoArtikel.Count == 0)
                return;

            // ReSharper disable TooWideLocalVariableScope
            // ReSharper disable once RedundantAssignment
            decimal minPrice = 0;
            // ReSharper restore TooWideLocalVariableScope
            var found = false;

            // ReSharper disable LoopCanBeConvertedToQuery
            foreach (var vako in artikel.VakoArtikel)
            // ReSharper restore LoopCanBeConvertedToQuery
            {
                if (vako.FinalPreis > 0.0M)
                {
                    if (!found || vako.FinalPreis < minPrice)
                    {
                        found = true;
                        minPrice = vako.FinalPreis;
                    }
                }
            }

            if (found)
            {
                artikel.Preis = minPrice;
            }
        }

        /// <summary>
        /// Sorts one variant into onAdd, onChange or onRest by its stored row, found by property id
        /// or name. No row means new, and a WawiId of -1 is replaced by a negative unique id.
        /// InProgress triggers no callback at all. Uploaded lets HasChanged choose between onChange
        /// and onRest. Any other status re-adds the variant, and a negative WawiId gets a ShopId of
        /// "G-" plus a unique id.
        /// </summary>
        public static void Filter(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, Action<VakoArtikel> onAdd, Action<VakoArtikel> onChange, Action<VakoArtikel> onRest)
        {
            var uVariant = GetFromEigenschaften(unicorn, shop, vakoArtikel);
            if (uVariant == null)
            {
                Log.Transaction("VakoArtikel {0} is new", vakoArtikel);
                if (vakoArtikel.WawiId == -1)
                {
                    vakoArtikel.WawiId = -UEinstellungen.CreateUniqueId(unicorn);
                }
                onAdd(vakoArtikel);
                return;
            }
            if (Equals(uVariant.Status, StatusValue.InProgress))
            {
                return;
            }
            // Update first copies the stored ids, shop id, status and message onto the
            // VakoArtikel, so the WawiId tested below is the stored one.
            Update(uVariant, vakoArtikel);
            if (Equals(uVariant.Status, StatusValue.Uploaded))
            {
                if (HasChanged(unicorn, shop, vakoArtikel, uVariant))
                {
                    onChange(vakoArtikel);
                }
                else
                {
                    onRest(vakoArtikel);
                }

                return;
            }
            Log.Transaction("VakoArtikel {0} is new", vakoArtikel);

            if (vakoArtikel.WawiId < 0)
            {
                vakoArtikel.ShopId = "G-" + UEinstellungen.CreateUniqueId(unicorn);
            }
            onAdd(vakoArtikel);
        }

        /// <summary>
        /// Without a stored row, the variant counts as changed. A WawiId of -1 is replaced by a
        /// negative unique id after the check, whether or not a row was found.
        /// </summary>
        public static bool HasChanged(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            var changed = true;
            var uVariant = GetFromEigenschaften(unicorn, shop, vakoArtikel);
            if (uVariant != null)
            {
                Update(uVariant, vakoArtikel);
                changed = HasChanged(unicorn, shop, vakoArtikel, uVariant);
            }

            if (vakoArtikel.WawiId == -1)
            {
                vakoArtikel.WawiId = -UEinstellungen.CreateUniqueId(unicorn);
            }
            return changed;
        }

        /// <summary>
        /// Checks in order and returns at the first hit. First, stock differs beyond 0.0001 while
        /// StockPolicy is on. Next, LatestNextCheck has passed, then the price differs beyond
        /// 0.001. Otherwise, LastCheck is null or older than LastChange. Example: a stored price of
        /// -1 after ReSchedule against an incoming 19.90 reports a change.
        /// </summary>
        public static bool HasChanged(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, UVariant uVariant)
        {
            if (vakoArtikel.StockPolicy && !vakoArtikel.Lagerbestand.IsApproximatelyEqual(uVariant.Bestand, 0.0001M))
            {
                return true;
            }

            if (uVariant.LatestNextCheck != null && uVariant.LatestNextCheck <= DateTime.Now)
            {
                return true;
            }

            if (!vakoArtikel.FinalPreis.IsApproximatelyEqual(uVariant.FinalPreis, 0.001M))
            {
                return true;
            }

            return (uVariant.LastCheck == null || uVariant.LastCheck < vakoArtikel.LastChange);
        }

        /// <summary>
        /// Calls onDelete for each stored variant row of the article that has no counterpart in
        /// vakoArtikelList. Membership uses List.Contains, so it depends on whatever equality
        /// VakoArtikel defines.
        /// </summary>
        public static void FilterDeleted(DatabaseConnector unicorn, UShop shop, Artikel artikel, List<VakoArtikel> vakoArtikelList, Action<VakoArtikel> onDelete)
        {
            ForAll(unicorn, shop, artikel, uVariant =>
            {
                var vakoArtikel = new VakoArtikel(artikel);
                Update(uVariant, vakoArtikel);
                if (!vakoArtikelList.Contains(vakoArtikel))
                {
                    onDelete(vakoArtikel);
                    Log.Transaction("VakoArtikel {0} no longer exists", vakoArtikel, artikel);
                }
            });
        }

        /// <summary>
        /// Returns every row of the parent in this shop, with no Type filter, as VakoArtikel
        /// objects whose parent is reloaded through UArtikel.UpdateFromWawiId. Rows whose parent
        /// cannot be loaded are skipped.
        /// </summary>
        public static List<VakoArtikel> GetSpecific(DatabaseConnector unicorn, UShop shop, Artikel customArtikel)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);
            var vakoArtikelList = new List<VakoArtikel>();

            var variants = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.WawiArtId, customArtikel.WawiId)
                .Execute();
            foreach (var variant in variants)
            {
                var vakoArtikel = new VakoArtikel(new Artikel { WawiId = variant.WawiArtId });
                if (UArtikel.UpdateFromWawiId(unicorn, shop, vakoArtikel.Parent))
                {
                    if (Update(variant, vakoArtikel))
                        vakoArtikelList.Add(vakoArtikel);
                }
            }

            return vakoArtikelList;
        }

        /// <summary>
        /// Returns the scheduled work for the given actions. Del and Inactive are always requested
        /// together: [Del] becomes [Del, Inactive] and [Inactive] becomes [Inactive, Del].
        /// </summary>
        public static List<VakoArtikel> GetAll(DatabaseConnector unicorn, UShop shop, ModuloSplit split, params ActionValue[] action)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);

            if (action.Contains(ActionValue.Del) && !action.Contains(ActionValue.Inactive))
            {
                var actionList = action.ToList();
                actionList.Add(ActionValue.Inactive);
                action = actionList.ToArray();
            }
            if (action.Contains(ActionValue.Inactive) && !action.Contains(ActionValue.Del))
            {
                var actionList = action.ToList();
                actionList.Add(ActionValue.Del);
                action = actionList.ToArray();
            }

            var vakoArtikelList = new List<VakoArtikel>();

            var op = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.ShopId, shop.Id)
                .WhereOr(Columns.Action, action)
                .Where(Columns.Status, StatusValue.Scheduled);

            // Suppressed rows are skipped unless ModQuick or ModQuickPrio is among the actions, so
            // quick updates ignore SuppressUntil.
            if (!action.Contains(ActionValue.ModQuick) && !action.Contains(ActionValue.ModQuickPrio))
            {
                op.WhereRaw("AND (", Columns.SuppressUntil, "IS NULL")
                  .WhereRaw("OR", Columns.SuppressUntil, "<= GETDATE())");
            }

            // A split keeps rows where WawiArtId % Modulo = Id. Example: Modulo 4 with Id 1 keeps
            // parent ids 1, 5, 9 and so on, so Ids 0 to 3 together cover each positive parent id
            // once.
            if (split != null)
                op.Where(Columns.WawiArtId, $"% {split.Modulo} =", split.Id);

            var variants = op.Execute();
                
            // Each row's parent article is reloaded, and rows whose parent is not found are left
            // out of the result.
            foreach (var variant in variants)
            {
                var vakoArtikel = new VakoArtikel(new Artikel { WawiId = variant.WawiArtId });
                if (UArtikel.UpdateFromWawiId(unicorn, shop, vakoArtikel.Parent))
                {
                    if (Update(variant, vakoArtikel))
                        vakoArtikelList.Add(vakoArtikel);
                }
            }

            return vakoArtikelList;
        }

        /// <summary>
        /// Returns all rows of the article in this shop, of any type and status, wrapped in
        /// VakoArtikel objects of the given parent without reloading it.
        /// </summary>
        public static List<VakoArtikel> GetAll(DatabaseConnector unicorn, UShop shop, Artikel artikel)
        {
            var settings = SettingsConnector.LoadSettings(unicorn, shop);
            var vakoArtikelList = new List<VakoArtikel>();

            var variants = unicorn.Select<UVariant>()
                .Where(Columns.Playground, settings.UsePlayground)
                .Where(Columns.WawiArtId, artikel.WawiId)
                .Where(Columns.ShopId, shop.Id)
                .Execute();

            foreach (var variant in variants)
            {
                var vakoArtikel = new VakoArtikel(artikel);
                if (Update(variant, vakoArtikel))
                    vakoArtikelList.Add(vakoArtikel);
            }

            return vakoArtikelList;
        }

        #region SubObjects

        /// <summary>
        /// Calls onAdd unless the sub-object's row is InProgress or Uploaded. Rows in any other
        /// status, such as Scheduled after an error, are offered again as new.
        /// </summary>
        public static void Filter<T>(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, T t, Action<T> onAdd) 
            where T : MappingObject
        {
            var uVariant = GetFromEigenschaftenAndWawiId(unicorn, shop, vakoArtikel, t);
            if (uVariant != null)
            {
                if (Equals(uVariant.Status, StatusValue.InProgress))
                {
                    return;
                }
                if (Equals(uVariant.Status, StatusValue.Uploaded))
                {
                    return;
                }
            }

            Log.Transaction("{0} {1} is new", t.GetType().Name, t);
            onAdd(t);
        }

        /// <summary>
        /// No row calls onAdd, and InProgress does nothing. Otherwise the changed callback decides;
        /// on a change, the stored shop id, status and message are copied onto t before onChange
        /// runs.
        /// </summary>
        public static void Filter<T>(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, T t, Action<T> onAdd, Func<UVariant, T, bool> changed, Action<T> onChange) 
            where T : MappingObject
        {
            var uVariant = GetFromEigenschaftenAndWawiId(unicorn, shop, vakoArtikel, t);
            if (uVariant == null)
            {
                Log.Transaction("{0} {1} is new", t.GetType().Name, t);
                onAdd(t);
                return;
            }
            if (Equals(uVariant.Status, StatusValue.InProgress))
            {
                return;
            }
            if (changed(uVariant, t))
            {
                Log.Transaction("{0} {1} has changed", t.GetType().Name, t);
                Update(uVariant, t);
                onChange(t);
            }
        }

        /// <summary>
        /// Builds a T from each stored row of type T for this variant and calls onDelete for those
        /// that List.Contains does not find in tList.
        /// </summary>
        public static void FilterDeleted<T>(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, List<T> tList, Action<T> onDelete)
            where T : MappingObject, new()
        {
            ForAll<T>(unicorn, shop, vakoArtikel, uVariant =>
            {
                var subArtikel = uVariant.ToSubArtikel<T>();
                if (!tList.Contains(subArtikel))
                {
                    Log.Transaction("{0} {1} no longer linked to {2}", subArtikel.GetType().Name, subArtikel, vakoArtikel);
                    onDelete(subArtikel);
                }
            });
        }

        #endregion

        /// <summary>
        /// An image counts as changed when its row has no LastCheck or was last checked before the
        /// image's LastChange.
        /// </summary>
        public static void Filter(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, ArtikelBild artikelBild, Action<ArtikelBild> onAdd,
            Action<ArtikelBild> onChange)
        {
            Filter(unicorn, shop, vakoArtikel, artikelBild, onAdd, (uVariant, bild) =>
            {
                if (uVariant.LastCheck != null)
                {
                    return uVariant.LastCheck < bild.LastChange;
                }
                return true;
            }, onChange);
        }

        /// <summary>
        /// Returns the distinct parent article ids that have at least one uploaded variant row in
        /// the shop, across both playground settings.
        /// </summary>
        public static IEnumerable<long> GetIds(DatabaseConnector unicorn, UShop shop)
        {
            return unicorn.Select<UVariant>()
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.Type, typeof(VakoArtikel).Name)
                .Where(Columns.Status, StatusValue.Uploaded)
                .Execute().Map(uVariant => uVariant.WawiArtId).Distinct();
        }

        /// <summary>
        /// Schedules one stored row again with the given action. An Add request drops the mapping
        /// first. A Mod on a row that is not uploaded becomes Add, and any other non-Add action on
        /// such a row changes nothing. The row is reached through Update from a VakoArtikel rebuilt
        /// by ToVakoArtikel.
        /// </summary>
        public static void ReSchedule(DatabaseConnector unicorn, UVariant uVariant, UShop shop, ActionValue action, string reason)
        {
            if (uVariant != null)
            {
                var vako = uVariant.ToVakoArtikel(new Artikel { WawiId = uVariant.WawiArtId });

                if (action == ActionValue.Add)
                {
                    UMapping.DeleteMapping(unicorn, shop, vako);
                }

                if (action == ActionValue.Mod && !IsUploaded(uVariant))
                {
                    action = ActionValue.Add;
                }

                if (action == ActionValue.Add || IsUploaded(uVariant))
                {
                    Update(unicorn, shop, vako, uV =>
                    {
                        uV.Action = action;
                        uV.Status = StatusValue.Scheduled;
                        uV.Message = null;
                        uV.SuppressUntil = null;
                        uV.ErrorCount = 0;
                        // LastCheck is set to a fixed timestamp in the past, so the LastCheck
                        // comparisons in HasChanged and the image filter report a change for any
                        // later LastChange.
                        uV.LastCheck = DateTime.Parse("1988/07/07 17:48:00");
                        uV.ScheduledReason = reason;
                    });
                }
            }
        }

        public static void ReSchedule(DatabaseConnector unicorn, Artikel artikel, UShop shop, ActionValue action, string reason)
        {
            // Walks every row of the article returned by GetAll(unicorn, shop, artikel) and
            // schedules each one through GetOrCreate and Update.
            var vakoArtikel = UVariant.GetAll(unicorn, shop, artikel);
            if (vakoArtikel != null)
            {
                foreach (var vakoArt in vakoArtikel)
                {
                    var uVariant = GetOrCreate(unicorn, shop, vakoArt);

                    // The action is decided per variant, so turning a Mod into an Add for one
                    // variant does not affect the others.
                    var variantAction = action;
                    if (variantAction == ActionValue.Mod && !IsUploaded(uVariant))
                    {
                        variantAction = ActionValue.Add;
                    }

                    if (variantAction == ActionValue.Add || IsUploaded(uVariant))
                    {
                        Update(unicorn, shop, vakoArt, uA =>
                        {
                            uA.Action = variantAction;
                            uA.Status = StatusValue.Scheduled;
                            uA.Message = null;
                            uA.SuppressUntil = null;
                            uA.ErrorCount = 0;
                            // Price and stock are set to -1, so HasChanged sees a difference on
                            // the next comparison and GetFinalPreis returns 0 until a new price is
                            // saved.
                            uA.FinalPreis = -1;
                            uA.Bestand = -1;
                            uA.ScheduledReason = reason;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// True only while SuppressUntil lies in the future. A missing row yields a new unsaved one
        /// with no suppression, so the result is false.
        /// </summary>
        public static bool IsSuppressed(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel)
        {
            var uVariant = GetOrCreate(unicorn, shop, vakoArtikel);

            return uVariant.SuppressUntil != null && uVariant.SuppressUntil > DateTime.Now;
        }

        /// <summary>
        /// Del and Inactive are no longer needed once the variant is not live, and Add is not
        /// needed once it is live. Mod, ModQuick and ModQuickPrio always report true, and any other
        /// action reports false.
        /// </summary>
        public static bool ActionNotNeededAnymore(DatabaseConnector unicorn, UShop shop, VakoArtikel vakoArtikel, ActionValue action)
        {
            var uVariant = GetOrCreate(unicorn, shop, vakoArtikel);

            if (uVariant == null)
                return false;

            switch (action)
            {
                case ActionValue.Del:
                case ActionValue.Inactive:
                    return !IsUploaded(uVariant);
                case ActionValue.Mod:
                case ActionValue.ModQuick:
                case ActionValue.ModQuickPrio:
                    return true;
                case ActionValue.Add:
                    return IsUploaded(uVariant);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Removes duplicate rows across all shops. The raw query returns every row whose
        /// playground, shop, type, parent id, variant id, sub-object id and OriginId occur more
        /// than once. Rows are bucketed by shop, parent id and variant id; in each bucket one row
        /// is kept and its duplicates are deleted. Any failure is logged and ends the run.
        /// </summary>
        public static void DeleteDuplicateEntries(DatabaseConnector unicorn)
        {
            try
            {
                var raw = unicorn.Select<UVariant>().Raw(
                        "select a.* " +
                        "from tVariant a join (select bPlayground, kShopId, cType, kWawiArtId, kSubWawiArtId, kSubSubWawiArtId, cOriginId " +
                        "from tVariant group by bPlayground, kShopId, cType, kWawiArtId, kSubWawiArtId, kSubSubWawiArtId, cOriginId " +
                        "having count(*) > 1 ) b on a.bPlayground = b.bPlayground " +
                        " and a.kShopId = b.kShopId " +
                        "and a.cType = b.cType " +
                        "and a.kWawiArtId = b.kWawiArtId " +
                        "and a.kSubWawiArtId = b.kSubWawiArtId " +
                        "and a.kSubSubWawiArtId = b.kSubSubWawiArtId " +
                        "and a.cOriginId = b.cOriginId")
                    .Execute();

                if (raw != null)
                {
                    Dictionary<long, List<UVariant>> perShopDictionary = new Dictionary<long, List<UVariant>>();
                    foreach (var row in raw)
                    {
                        if (!perShopDictionary.ContainsKey(row.ShopId))
                        {
                            perShopDictionary.Add(row.ShopId, new List<UVariant>());
                        }

                        perShopDictionary[row.ShopId].Add(row);
                    }

                    // Checked only after the shop buckets are built; an empty result ends the run
                    // here.
                    if (raw.Count == 0)
                        return;

                    // shop level
                    foreach (var perShopKeyValuePair in perShopDictionary)
                    {
                        var perShopKey = perShopKeyValuePair.Key;
                        var perVakoDictionary = new Dictionary<long, List<UVariant>>();

                        foreach (var uVariant in perShopKeyValuePair.Value)
                        {
                            if (!perVakoDictionary.ContainsKey(uVariant.WawiArtId))
                            {
                                perVakoDictionary.Add(uVariant.WawiArtId, new List<UVariant>());
                            }
                            
                            perVakoDictionary[uVariant.WawiArtId].Add(uVariant);
                        }

                        if (perVakoDictionary.Count == 0)
                            continue;

                        // vakoartikel level
                        foreach (var perVakoKeyValuePair in perVakoDictionary)
                        {
                            var perVakoKey = perVakoKeyValuePair.Key;
                            var perEigenDictionary = new Dictionary<long, List<UVariant>>();

                            foreach (var uVariant in perVakoKeyValuePair.Value)
                            {
                                if (!perEigenDictionary.ContainsKey(uVariant.SubWawiArtId))
                                {
                                    perEigenDictionary.Add(uVariant.SubWawiArtId, new List<UVariant>());
                                }

                                perEigenDictionary[uVariant.SubWawiArtId].Add(uVariant);
                            }

                            if (perEigenDictionary.Count == 0)
                                continue;

                            // eigenschafts level
                            foreach (var perEigenKeyValuePair in perEigenDictionary)
                            {
                                var perEigenKey = perEigenKeyValuePair.Key;
                                var finished = new List<UVariant>();
                                var unFinished = new List<UVariant>();

                                foreach (var uVariant in perEigenKeyValuePair.Value)
                                {
                                    if (uVariant.IsUploaded())
                                        finished.Add(uVariant);
                                    else
                                        unFinished.Add(uVariant);
                                }

                                // Keep rule: a single uploaded row wins; with several uploaded
                                // rows, or none, the highest Id wins. Example: uploaded Ids 7 and
                                // 12 plus a not-uploaded 15 keep 12.
                                UVariant keep = null;

                                switch (finished.Count)
                                {
                                    // case no uploaded exist
                                    case 0:
                                        if (unFinished.Count > 0)
                                        {
                                            keep = unFinished.OrderByDescending(item => item.Id).First();
                                        }
                                        break;
                                    // case one uploaded exists
                                    case 1:
                                        keep = finished[0];
                                        break;
                                    // case two and more uploaded exist
                                    default:
                                        keep = finished.OrderByDescending(item => item.Id).First();
                                        break;
                                }

                                if (keep != null)
                                {
                                    // Removes every row of the kept row's duplicate group except
                                    // the kept one. The group uses the same keys as the SELECT:
                                    // Playground, shop, Type, WawiArtId, SubWawiArtId,
                                    // SubSubWawiArtId and OriginId.
                                    unicorn.Delete<UVariant>()
                                        .Where(Columns.Playground, keep.Playground)
                                        .Where(Columns.ShopId, perShopKey)
                                        .Where(Columns.Type, keep.Type)
                                        .Where(Columns.WawiArtId, perVakoKey)
                                        .Where(Columns.SubWawiArtId, perEigenKey)
                                        .Where(Columns.SubSubWawiArtId, keep.SubSubWawiArtId)
                                        .Where(Columns.OriginId, (string) keep[(int) Columns.OriginId])
                                        .Where(Columns.ID, "!=", keep.Id)
                                        .Execute();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }
    }
}
