/*
 * Holds the file settings for a new SQL Server database and renders them as a CREATE DATABASE
 * statement with one primary data file and one log file.
 */
namespace Draderel.Common.Database
{
    public class Database
    {
        #region fields
        public string DatabaseName;
        public string DataFileName; // without .mdf
        public string DataPathName; // with .mdf
        /// <summary>
        /// Sizes and growth values are pasted into the script unquoted, so they must already be
        /// valid T-SQL size text such as "10MB" or "10%".
        /// </summary>
        public string DataFileSize;
        public string DataFileGrowth;
        public string LogFileName; // without .ldf
        public string LogPathName; // with .ldf
        public string LogFileSize;
        public string LogFileGrowth;
        #endregion

        #region methods
        /// <summary>
        /// for "sql script" variant
        /// </summary>
        public override string ToString()
        {
            // The values are concatenated without any quoting or escaping. DatabaseName and the
            // logical file names must be valid identifiers, and the paths must not contain a
            // single quote. Both files get MAXSIZE = UNLIMITED.
            return " CREATE DATABASE " + DatabaseName +
                   " ON PRIMARY " +
                   " (NAME = " + DataFileName + ", " +
                   " FILENAME = '" + DataPathName + "', " +
                   " SIZE =" + DataFileSize + ", " +
                   "MAXSIZE = UNLIMITED, " +
                   "FILEGROWTH =" + DataFileGrowth + ") " +
                   " LOG ON " +
                   "(NAME =" + LogFileName + ", " +
                   " FILENAME = '" + LogPathName + "', " +
                   " SIZE =" + LogFileSize + ", " +
                   " MAXSIZE = UNLIMITED, " +
                   "FILEGROWTH =" + LogFileGrowth + ") ";
        }
        #endregion
    }
}
