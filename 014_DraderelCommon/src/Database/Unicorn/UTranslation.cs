/*
 * Caches translated texts in tTranslation, keyed by a hash and the two-letter ISO code of a
 * language. GetTranslation looks up a text and AddTranslation stores one only if none exists yet
 * for that key; both return quietly on bad input and log exceptions as warnings.
 */
using System;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Utils;

namespace Draderel.Common.Database.Unicorn
{
    public class UTranslation : UnicornTable
    {
        /// <summary>
        /// Serializes lookups; AddTranslation acquires it too, through its call to GetTranslation.
        /// </summary>
        private static readonly object johnLock = new object();
        /// <summary>
        /// Serializes AddTranslation's check-then-save so two callers in one process cannot both
        /// insert the same key; it is always taken before johnLock, never after, so the two locks
        /// are acquired in one order.
        /// </summary>
        private static readonly object johnLocksAlterEgo = new object();
        
        public UTranslation() : base(typeof(Columns))
        {
        }

        public override string TableName => "tTranslation";

        public string Hash { get => (string)this[1]; set => this[1] = value; }

        public string Language { get => (string)this[2]; set => this[2] = value; }

        public string Text { get => (string)this[3]; set => this[3] = value; }

        #region Columns enum

        public enum Columns
        {
            ID,
            Hash,
            Language,
            Text
        }

        #endregion Columns enum

        protected override void RegisterColumns()
        {
            this.RegisterColumn((int)Columns.ID, "kId");
            this.RegisterColumn((int)Columns.Hash, "cHash");
            this.RegisterColumn((int)Columns.Language, "cLanguage");
            this.RegisterColumn((int)Columns.Text, "cText");
        }

        /// <summary>
        /// Returns an empty string for an empty hash, a null language, no matching row, a null text
        /// or an error, so callers cannot tell these cases apart.
        /// </summary>
        public static string GetTranslation(DatabaseConnector unicorn, string hash, Sprache sprache)
        {
            lock (johnLock)
            {
                if (!hash.HasContent() || sprache == null)
                    return string.Empty;

                try
                {
                    return unicorn.Select<UTranslation>()
                        .Where(Columns.Hash, hash)
                        .Where(Columns.Language, sprache.Iso2)
                        .ExecuteFirst()?.Text ?? string.Empty;
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                    return string.Empty;
                }
            }
        }

        public static void AddTranslation(DatabaseConnector unicorn, string hash, Sprache sprache, string text)
        {
            lock (johnLocksAlterEgo)
            {
                try
                {
                    // An empty text is never stored, which keeps the empty-string result of
                    // GetTranslation meaning no translation.
                    if (sprache == null || !hash.HasContent() || !text.HasContent())
                        return;
                    // An existing translation is left unchanged and the new text is dropped.
                    if (!GetTranslation(unicorn, hash, sprache).HasContent())
                    {
                        UTranslation translation = new UTranslation {Hash = hash, Language = sprache.Iso2, Text = text};
                        unicorn.Save(translation);
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            }
        }

    }
}
