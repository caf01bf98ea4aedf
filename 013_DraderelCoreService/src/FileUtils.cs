using System.IO;

namespace Draderel.Core.Service
{
    /// <summary>
    /// File counterpart of DirectoryUtils.DeleteIfExists.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Deletes the file if it exists. Returns false only when an existing file could not be
        /// deleted; the error is not thrown, so loops over many files go on.
        /// </summary>
        public static bool DeleteIfExists(string path)
        {
            if (!File.Exists(path))
                return true;
            try
            {
                File.Delete(path);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
