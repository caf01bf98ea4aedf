/*
 * Reads key/value pairs from tOptions, which has only the two text columns cKey and cValue.
 * GetValue is the lookup helper and hides every failure behind a null result.
 */
using Draderel.Common.Database;
using Draderel.Common.Utils;
using Draderel.Utils;
using System;

namespace Draderel.Wawi.JTL.NewTable
{
    public sealed class TOptions : WawiTable
    {
        public TOptions() : base(typeof(Columns))
        { }

        public override string TableName
        {
            get { return "tOptions"; }
        }

        public string Key
        {
            get { return (string)this[(int)Columns.Key]; }
            set { this[(int)Columns.Key] = value; }
        }

        public string Value
        {
            get { return (string)this[(int)Columns.Value]; }
            set { this[(int)Columns.Value] = value; }
        }

        protected override void RegisterColumns()
        {
            RegisterColumn((int)Columns.Key, "cKey");
            RegisterColumn((int)Columns.Value, "cValue");
        }

        /// <summary>
        /// Returns null when the connector is null or the key has no content. Otherwise it takes
        /// the first row whose cKey matches. If no row matches, Value is read from a fresh TOptions
        /// instead of from null. Any exception thrown during the query also yields null.
        /// </summary>
        public static string GetValue(DatabaseConnector wawi, string key)
        {
            if (wawi == null || !TextUtils.HasContent(key))
            {
                return null;
            }
            try
            {
                return (wawi.Select<TOptions>()
                        .Where(Columns.Key, key)
                        .ExecuteFirst() ?? new TOptions()).Value;
            }
            catch (Exception)
            {
                return null;
            }
        }
        
        public enum Columns
        {
            Key = 0,
            Value
        }
    }
}
