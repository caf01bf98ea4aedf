/*
 * Maps the tLabel table, which tracks one label job per shop and WawiId: flags for in process,
 * aborted, printed and error, plus label bytes, a message, a local timestamp and the machine name.
 * The Is methods count rows with one flag set. The Set methods and RemoveInProcess go through
 * GetOrCreate, which clears all four flags, stamps the time and machine and replaces the label
 * bytes; they then set at most one flag and save. Each call therefore replaces the previous state
 * instead of adding to it. Save failures in these methods are logged as warnings and never thrown.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Windows.Forms;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn
{
    public class ULabel : UnicornTable
    {
        /// <summary>
        /// Each value is the column index used by the indexer and by RegisterColumns.
        /// </summary>
        public enum Columns
        {
            ID = 0,
            ShopId = 1,
            WawiId = 2,
            LieferscheinNr = 3,
            Datetime = 4,
            ComputerName = 5,
            InProcess = 6,
            Abort = 7,
            Print = 8,
            Error = 9,
            Label = 10,
            Message = 11
        }

        public override string TableName
        {
            get { return "tLabel"; }
        }

        private long ShopId
        {
            set { this[(int)Columns.ShopId] = value; }
        }

        public long WawiId
        {
            // Read through GetInt64; only GetOrCreate and GetPrint assign it, and only on new
            // models.
            get { return GetInt64((int)Columns.WawiId); }
            private set { this[(int)Columns.WawiId] = value; }
        }

        public string LieferscheinNr
        {
            get { return (string)this[(int)Columns.LieferscheinNr]; }
            set { this[(int)Columns.LieferscheinNr] = value; }
        }

        public DateTime? Datetime
        {
            get { return (DateTime?)this[(int)Columns.Datetime]; }
            set { this[(int)Columns.Datetime] = value; }
        }

        public string ComputerName
        {
            get { return (string)this[(int)Columns.ComputerName]; }
            set { this[(int)Columns.ComputerName] = value; }
        }

        /// <summary>
        /// A null or non-bool column value reads as false; the other three flags follow the same
        /// rule.
        /// </summary>
        public bool InProcess
        {
            get
            {
                var v = this[(int)Columns.InProcess] as bool?;
                return v == null ? false : v.Value;
            }
            private set { this[(int)Columns.InProcess] = value; }
        }

        public bool Abort
        {
            get
            {
                var v = this[(int)Columns.Abort] as bool?;
                return v == null ? false : v.Value;
            }
            private set { this[(int)Columns.Abort] = value; }
        }

        public bool Print
        {
            get
            {
                var v = this[(int)Columns.Print] as bool?;
                return v == null ? false : v.Value;
            }
            private set { this[(int)Columns.Print] = value; }
        }

        public bool Error
        {
            get
            {
                var v = this[(int)Columns.Error] as bool?;
                return v == null ? false : v.Value;
            }
            private set { this[(int)Columns.Error] = value; }
        }

        public byte[] Label
        {
            get { return (byte[])this[(int)Columns.Label]; }
            private set { this[(int)Columns.Label] = value; }
        }

        public string Message
        {
            get { return (string)this[(int)Columns.Message]; }
            private set { this[(int)Columns.Message] = value; }
        }

        public ULabel() : base(typeof(Columns))
        {
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.ID, "kId");
            RegisterColumn((int)Columns.ShopId, "kShopId");
            RegisterColumn((int)Columns.WawiId, "kWawiId");
            RegisterColumn((int)Columns.LieferscheinNr, "cLieferscheinNr");
            RegisterColumn((int)Columns.Datetime, "dDateTime");
            RegisterColumn((int)Columns.ComputerName, "cComputerName");
            RegisterColumn((int)Columns.InProcess, "bInProcess");
            RegisterColumn((int)Columns.Abort, "bAbort");
            RegisterColumn((int)Columns.Print, "bPrint");
            RegisterColumn((int)Columns.Error, "bError");
            RegisterColumn((int)Columns.Label, "xLabel");
            RegisterColumn((int)Columns.Message, "cMessage");
        }

        /// <summary>
        /// Cleanup rule lives in the stored procedure draderel_spDeleteOldLabels.
        /// </summary>
        public static void DeleteOldLabels(DatabaseConnector unicorn)
        {
            unicorn.Execute("draderel_spDeleteOldLabels");
        }

        /// <summary>
        /// True when at least one row for this shop and WawiId has Abort set; the count runs over
        /// kId.
        /// </summary>
        public static bool IsAborted(DatabaseConnector unicorn, UShop shop, long wawiId)
        {
            return unicorn.AggregateFunction<ULabel>()
                .Count(Columns.ID)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.WawiId, wawiId)
                .Where(Columns.Abort, true)
                .ExecuteInt64() > 0;
        }

        public static bool IsPrinted(DatabaseConnector unicorn, UShop shop, long wawiId)
        {
            return unicorn.AggregateFunction<ULabel>()
                .Count(Columns.ID)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.WawiId, wawiId)
                .Where(Columns.Print, true)
                .ExecuteInt64() > 0;
        }

        public static bool IsError(DatabaseConnector unicorn, UShop shop, long wawiId)
        {
            return unicorn.AggregateFunction<ULabel>()
                .Count(Columns.ID)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.WawiId, wawiId)
                .Where(Columns.Error, true)
                .ExecuteInt64() > 0;
        }

        /// <summary>
        /// Unlike the other checks, an in-process flag counts only if its timestamp falls within
        /// the last hour of local time. Example: a job marked at 10:00 and checked at 11:05 reads
        /// as not in process.
        /// </summary>
        public static bool IsInProcess(DatabaseConnector unicorn, UShop shop, long wawiId)
        {
            return unicorn.AggregateFunction<ULabel>()
                .Count(Columns.ID)
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.WawiId, wawiId)
                .Where(Columns.InProcess, true)
                .Where(Columns.Datetime, ">=", DateTime.Now.AddHours(-1))
                .ExecuteInt64() > 0;
        }

        /// <summary>
        /// Rows come newest first. A failed query is logged, and the empty list is returned instead
        /// of an exception.
        /// </summary>
        public static List<ULabel> GetAll(DatabaseConnector unicorn, UShop shop)
        {
            var list = new List<ULabel>();
            try
            {
                list = unicorn.Select<ULabel>()
                    .Where(Columns.ShopId, shop.Id)
                    .OrderBy(Columns.Datetime, "DESC")
                    .Execute();
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return list;
        }

        /// <summary>
        /// Deletes the one row with this kId, whatever its flags hold.
        /// </summary>
        public static void DeleteAbortOrError(DatabaseConnector unicorn, long id)
        {
            unicorn.Delete<ULabel>()
                .Where(Columns.ID, id)
                .Execute();
        }

        /// <summary>
        /// Tries the machine name first, then the current Windows identity name, and finally
        /// "unknown". Each failed lookup is logged at verbose level only.
        /// </summary>
        public static string GetComputerName()
        {
            var computerName = "unknown";

            try
            {
                computerName = SystemInformation.ComputerName;
            }
            catch (Exception ex)
            {
                Log.Verbose(ex);
            }

            // Comparing with "unknown" also covers a first lookup that threw, because the default
            // value is still in place.
            if (!computerName.HasContent() || computerName.Equals("unknown"))
            {
                try
                {
                    var wi = WindowsIdentity.GetCurrent();
                    if (wi != null)
                    {
                        computerName = wi.Name;
                    }
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex);
                }
            }

            // Covers an identity name that came back empty.
            if (!computerName.HasContent())
            {
                computerName = "unknown";
            }

            return computerName;
        }

        /// <summary>
        /// Finds the row for this shop and WawiId, or builds an unsaved new one. Either way it
        /// resets all flags, stamps local time and this machine's name, and returns the model
        /// without saving it; callers save after setting their own flag.
        /// </summary>
        private static ULabel GetOrCreate(DatabaseConnector unicorn, UShop shop, long wawiId)
        {
            var model = unicorn.Select<ULabel>()
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.WawiId, wawiId)
                .ExecuteFirst();

            if (model == null)
            {
                model = new ULabel();
                model.ShopId = shop.Id;
                model.WawiId = wawiId;
            }

            model.InProcess = false;
            model.Abort = false;
            model.Print = false;
            model.Error = false;
            model.Datetime = DateTime.Now;
            model.ComputerName = GetComputerName();
            // A single random byte replaces any stored label, so every state change except
            // SetPrint with bytes drops the previous label content.
            model.Label = new byte[1];
            new Random().NextBytes(model.Label);

            return model;
        }

        /// <summary>
        /// When no delivery note number is passed, "unknown" is written to LieferscheinNr.
        /// </summary>
        public static void SetInProcess(DatabaseConnector unicorn, UShop shop, long wawiId, string lieferscheinNr = "unknown")
        {
            ULabel label = GetOrCreate(unicorn, shop, wawiId);
            label.InProcess = true;
            label.LieferscheinNr = lieferscheinNr;
            try
            {
                // Set tLabel
                unicorn.Save(label);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        public static void SetAbort(DatabaseConnector unicorn, UShop shop, long wawiId)
        {
            ULabel label = GetOrCreate(unicorn, shop, wawiId);
            label.Abort = true;
            try
            {
                unicorn.Save(label);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        public static void SetPrint(DatabaseConnector unicorn, UShop shop, long wawiId, byte[] labelBytes)
        {
            ULabel label = GetOrCreate(unicorn, shop, wawiId);
            label.Print = true;
            // GetOrCreate does not reset Message, so it is cleared here; SetInProcess and SetAbort
            // keep any earlier message.
            label.Message = string.Empty;
            // Null labelBytes leaves the random byte from GetOrCreate as the saved label.
            if (labelBytes != null)
                label.Label = labelBytes;
            try
            {
                unicorn.Save(label);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Reads Label without changing any flags. With no row, it returns the Label of an empty
        /// unsaved model. After a state change other than SetPrint with bytes, it returns the one
        /// random byte.
        /// </summary>
        public static byte[] GetPrint(DatabaseConnector unicorn, UShop shop, long wawiId)
        {
            var label = unicorn.Select<ULabel>()
                .Where(Columns.ShopId, shop.Id)
                .Where(Columns.WawiId, wawiId)
                .ExecuteFirst();

            if (label == null)
            {
                label = new ULabel();
                label.ShopId = shop.Id;
                label.WawiId = wawiId;
            }
            return label.Label;
        }

        public static void SetError(DatabaseConnector unicorn, UShop shop, long wawiId, string message = null)
        {
            ULabel label = GetOrCreate(unicorn, shop, wawiId);
            label.Error = true;
            // An empty or null message keeps whatever message the row already had.
            if (message.HasContent())
                label.Message = message;

            try
            {
                unicorn.Save(label);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Clears the in-process flag by saving the reset model from GetOrCreate, which also clears
        /// the other flags and replaces the label bytes.
        /// </summary>
        public static void RemoveInProcess(DatabaseConnector unicorn, UShop shop, long wawiId, string message = null)
        {
            try
            {
                unicorn.Save(GetOrCreate(unicorn, shop, wawiId));
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }
    }
}
