using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;
using System.Windows.Forms;

namespace Draderel.Utils
{
    public static class Zip
    {
        public static ZipInputStream Open(string zipfile)
        {
            return new ZipInputStream(new FileStream(zipfile, FileMode.Open, FileAccess.Read));
        }

        /// <summary>
        /// Writes the current entry of zip to path, creating missing folders first.
        /// </summary>
        public static void ExtractFile(ZipInputStream zip, string path)
        {
            string directoryName = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }

            FileStream writer = new FileStream(path, FileMode.Create, FileAccess.Write);

            byte[] bytes = new byte[4096];

            StreamUtils.Copy(zip, writer, bytes);

            writer.Close();
        }

        public static ZipOutputStream Create(string zipfile)
        {
            return new ZipOutputStream(new FileStream(zipfile, FileMode.Create, FileAccess.Write));
        }

        public static void AddFile(ZipOutputStream zip, string file, string rootFolder = "")
        {
            FileInfo info = new FileInfo(file);
            FileStream reader = new FileStream(file, FileMode.Open, FileAccess.Read);

            string name = ZipEntry.CleanName(Path.GetFileName(file));
            if (rootFolder.HasContent())
            {
                // The entry name is the path with rootFolder removed, e.g. root "C:\\data\\" and
                // file "C:\\data\\a\\b.txt" give "a/b.txt".
                name = ZipEntry.CleanName(file.Replace(rootFolder, string.Empty));
            }

            Add(zip, reader, name, info.LastWriteTime, info.Length);

            reader.Close();
        }

        public static void AddStream(ZipOutputStream zip, Stream stream, string name)
        {
            Add(zip, stream, name, DateTime.Now, stream.Length);
        }

        private static void Add(ZipOutputStream zip, Stream stream, string name, DateTime lastWrite, long length)
        {
            // New Entry
            ZipEntry newentry = new ZipEntry(name);
            newentry.DateTime = lastWrite;
            newentry.Size = length;
            zip.PutNextEntry(newentry);

            byte[] tmp = new byte[4096];
            StreamUtils.Copy(stream, zip, tmp);

            zip.CloseEntry();
        }

        /// <summary>
        /// Setting IsStreamOwner makes Close also close the underlying file stream.
        /// </summary>
        public static void Close(ZipOutputStream zip)
        {
            zip.IsStreamOwner = true;
            zip.Close();
        }
       
        /// <summary>
        /// Extracts only file entries, skipping those whose resolved path falls outside the output
        /// folder. A null or empty outFolder means the current directory.
        /// </summary>
        public static void ExtractZipFile(string archiveFilenameIn, string password, string outFolder)
        {
            ZipFile zf = null;
            try
            {
                FileStream fs = File.OpenRead(archiveFilenameIn);
                zf = new ZipFile(fs);
                if (password.HasContent())
                {
                    zf.Password = password;
                }
                string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(outFolder) ? Directory.GetCurrentDirectory() : outFolder);
                // The trailing separator keeps the prefix test from accepting sibling folders such
                // as "out2" for "out".
                if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFolder += Path.DirectorySeparatorChar;
                }
                foreach (ZipEntry zipEntry in zf)
                {
                    if (!zipEntry.IsFile)
                    {
                        continue;               // Ignore directories
                    }

                    string fullZipToPath = Path.GetFullPath(Path.Combine(baseFolder, zipEntry.Name));
                    if (!fullZipToPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;               // Ignore entries outside the output folder
                    }

                    byte[] buffer = new byte[4096];
                    Stream zipStream = zf.GetInputStream(zipEntry);

                    string directoryName = Path.GetDirectoryName(fullZipToPath);
                    if (directoryName.Length > 0)
                    {
                        Directory.CreateDirectory(directoryName);
                    }

                    using (FileStream dest = File.Create(fullZipToPath))
                    {
                        StreamUtils.Copy(zipStream, dest, buffer);
                    }
                }
            }
            finally
            {
                if (zf != null)
                {
                    zf.IsStreamOwner = true; // Makes close also shut the underlying stream
                    zf.Close(); // Ensure we release resources
                }
            }
        }

        /// <summary>
        /// Zips every file under folderName recursively, naming entries relative to that folder.
        /// </summary>
        public static void ZipIt(string outPathname, string password, string folderName)
        {
            ZipOutputStream zipStream = new ZipOutputStream(File.Create(outPathname));

            zipStream.SetLevel(3); //0-9, 9 being the highest compression
            zipStream.Password = password;

            // Offset skips the folder path and its separator, e.g. "C:\\a" (length 4) gives 5, so
            // "C:\\a\\x.txt" is stored as "x.txt".
            int folderOffset = folderName.Length + (folderName.EndsWith("\\") ? 0 : 1);


            CompressFolder(folderName, zipStream, folderOffset);

            zipStream.IsStreamOwner = true;
            zipStream.Close();
        }

        public static void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
        {
            foreach (string file in Directory.GetFiles(path))
            {
                FileInfo info = new FileInfo(file);
                ZipEntry entry = new ZipEntry(ZipEntry.CleanName(file.Substring(folderOffset)));
                entry.DateTime = info.LastWriteTime;
                entry.Size = info.Length;

                zipStream.PutNextEntry(entry);

                byte[] buffer = new byte[4096];
                using (FileStream fs = File.OpenRead(file))
                {
                    StreamUtils.Copy(fs, zipStream, buffer);
                }

                zipStream.CloseEntry();
            }
            foreach (string folder in Directory.GetDirectories(path))
            {
                CompressFolder(folder, zipStream, folderOffset);
            }
        }
    }
}
