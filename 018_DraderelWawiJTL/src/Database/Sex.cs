using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;

namespace Draderel.Common.Database.Sex
{
    /// <summary>
    /// Guesses the gender of a first name from the tNamen table of the unicorn database.
    /// </summary>
    public static class Sex
    {
        /// <summary>
        /// A stored value starting with m is male, one starting with w or f is female; unknown
        /// names and other values are neutral.
        /// </summary>
        public static Geschlecht GetSex(DatabaseConnector unicorn, string vorname)
        {
            var sex = (UNamen.GetSex(unicorn, vorname) ?? string.Empty).Trim().ToLower();
            if (sex.StartsWith("m"))
            {
                return Geschlecht.Männlich;
            }
            return sex.StartsWith("w") || sex.StartsWith("f") ? Geschlecht.Weiblich : Geschlecht.Neutral;
        }
    }
}
