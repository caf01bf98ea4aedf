using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Draderel.Utils
{
    /// <summary>
    /// Provides utilities for working with directories.
    /// </summary>
    static public class DirectoryUtils
    {
        /// <summary>
        /// Determines if the current account can read the access control of the folder.
        /// </summary>
        /// <param name="path">Folder address</param>
        /// <returns>bool</returns>
        public static bool HasPermissions(string path)
        {
            try
            {
                // Only UnauthorizedAccessException yields false; a missing path or other errors
                // reach the caller.
                Directory.GetAccessControl(path);
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Grant full access to a folder for everyone.
        /// </summary>
        /// <param name="path">The folder to grant people access too.</param>
        public static void GrantFullAccessToEveryone(string path)
        {
            try
            {
                DirectorySecurity folderSecurity = Directory.GetAccessControl(path);
                // WorldSid is the well-known Everyone group.
                var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                // The rule inherits to subfolders and files; it leaves out ChangePermissions and
                // TakeOwnership, so everyone cannot change the rules themselves.
                folderSecurity.AddAccessRule(new FileSystemAccessRule(everyone,
                    FileSystemRights.ReadData
                    | FileSystemRights.WriteData
                    | FileSystemRights.AppendData
                    | FileSystemRights.ReadExtendedAttributes
                    | FileSystemRights.WriteExtendedAttributes
                    | FileSystemRights.ExecuteFile
                    | FileSystemRights.ReadAttributes
                    | FileSystemRights.WriteAttributes
                    | FileSystemRights.Delete
                    | FileSystemRights.ReadPermissions
                    | FileSystemRights.Synchronize,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
                // The rule takes effect only when written back here.
                Directory.SetAccessControl(path, folderSecurity);
            }
            catch
            {
                // Can't set permissions, better luck next time.
                return;
            }
        }

        /// <summary>
        /// Creates a folder if it doesn't exist.
        /// </summary>
        /// <param name="path">The full path of the folder.</param>
        /// <param name="grantFullAccess">Open the full access to the folder to everyone if the folder was created.</param>
        /// <returns>True if the operation was successful.</returns>
        public static bool CreateIfNotExists(string path, bool grantFullAccess = false)
        {
            // Returns true when the folder exists whether or not it was made here, and grants no
            // access then.
            var exists = Directory.Exists(path);

            if (exists)
                return true;

            try
            {
                Directory.CreateDirectory(path);

                try
                {
                    // Access errors are swallowed, so true means only that the folder was created.
                    if (grantFullAccess)
                        DirectoryUtils.GrantFullAccessToEveryone(path);
                }
                catch
                {
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Delete all of the files in a directory and the directory.
        /// </summary>
        /// <param name="path">The path for the directory and files to delete.</param>
        /// <param name="tryWithFullAccess">If deleting the directory failed, try again with full access for all users.</param>
        /// <returns>True if the operation was completed.</returns>
        public static bool DeleteIfExists(string path, bool tryWithFullAccess = true)
        {
            if (Directory.Exists(path))
            {
                try
                {
                    // The second argument deletes all contents recursively.
                    Directory.Delete(path, true);

                    return true;
                }
                catch
                {
                    if (tryWithFullAccess)
                    {
                        DirectoryUtils.GrantFullAccessToEveryone(path);

                        // The retry passes false, so it recurses at most once.
                        return DeleteIfExists(path, false);
                    }
                    else
                        return false;
                }                
            }
            else
                return true;
        }

        /// <summary>
        /// Gets the size of all of the files in the directory and subdirectories.
        /// </summary>
        /// <param name="path">The directory to interrogate.</param>
        public static long GetDirectorySizeInKb(string path)
        {
            // 1Kilobyte = 1024 bytes
            try
            {
                // One unreadable subfolder makes GetFiles throw, so the whole result is -1.
                string[] files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);

                long dirSize = 0;

                foreach (var file in files)
                {
                    try
                    {
                        var fileInfo = new FileInfo(file);

                        // Each file is rounded down on its own and files of 1024 bytes or less
                        // count 0; e.g. 1,500 bytes adds 1 and 1,000 bytes adds 0.
                        dirSize += fileInfo.Length > 1024 ? fileInfo.Length / 1024 : 0;
                    }
                    catch
                    {
                    }
                }

                return dirSize;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Gets the files in a directory.
        /// </summary>
        /// <param name="path">THe path of the directory to return the files from.</param>
        /// <param name="excludedFilesOrPaths">Full paths of the files to remove from the list.</param>
        /// <param name="excludedExtensions">The extensions to remove from the list.</param>
        /// <param name="searchOption">Whether to search the top level directory only or all subdirectories.</param>
        /// <returns>The filtered list of full path to the files being searched.</returns>
        public static IEnumerable<string> GetFiles(string path, IEnumerable<string> excludedFilesOrPaths, IEnumerable<string> excludedExtensions, SearchOption searchOption = SearchOption.AllDirectories)
        {
            if (!Directory.Exists(path))
            {
                // A missing folder returns an empty list rather than throwing.
                return new List<string>();
            }
            // Results are lazy, so exclusions are read and errors appear only when enumerated.
            return Directory.EnumerateFiles(path, "*.*", searchOption)
                .Where(@file => !excludedFilesOrPaths.Contains(@file.ToLower()))
                .Where(@file => !excludedExtensions.Contains(Path.GetExtension(@file).Replace(".", "").ToLower()));
        }
    }
}
