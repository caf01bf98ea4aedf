/*
 * Wraps FtpWebRequest to list, create directories, upload, download, delete and rename on an FTP
 * server. Every operation builds its request through CreateRequest, which joins the server, port,
 * passive flag and credentials with a relative path and sets two-minute timeouts. No state is kept
 * between calls, so the connection data is passed on each call. CreateDirRecursively probes each
 * path prefix with List and calls CreateDir when the listing throws. CreateDirRecursively,
 * CreateDir and the stream overload of Upload report failure as false, while List, Download,
 * Delete, Rename and CheckConnection let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ICSharpCode.SharpZipLib.Core;

namespace Draderel.Utils
{
    public static class Ftp
    {
        /// <summary>
        /// An empty directory makes CreateRequest use the bare server URI, so this lists the server
        /// root.
        /// </summary>
        public static List<string> List(string server, string user, string password, long port, bool passiv)
        {
            return List(server, user, password, port, passiv, string.Empty);
        }

        /// <summary>
        /// Returns the raw lines of an NLST listing. The response and the reader are disposed
        /// before returning. Network errors propagate to the caller.
        /// </summary>
        public static List<string> List(string server, string user, string password, long port, bool passiv,
            string directory)
        {
            // Turns Windows separators into URI separators before the path is resolved; a null
            // directory throws here.
            directory = directory.Replace("\\", "/");

            FtpWebRequest request = CreateRequest(server, user, password, port, passiv, directory, WebRequestMethods.Ftp.ListDirectory);
            request.Proxy = ProxyUtils.DefaultProxy;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var files = new List<string>();

                string[] folders = null;
                if (directory.HasContent(false))
                {
                    // Each path segment followed by a slash is removed from every returned line.
                    // Example: "a/b/" splits into "a", "b" and an empty last segment; the line
                    // "a/b/f.txt" becomes "b/f.txt", then "f.txt", and the empty segment then
                    // removes any slash that is left.
                    folders = directory.Split('/');
                }

                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();

                    if (folders != null && folders.Length > 0)
                    {
                        line = folders.Aggregate(line, (current, folder) => current.Replace($"{folder}/", string.Empty));
                    }
                    files.Add(line);
                }
                return files;
            }
        }

        /// <summary>
        /// Walks directoryPath from the top level down, so each parent is handled before its child.
        /// </summary>
        public static bool CreateDirRecursively(string server, string user, string password, long port, bool passiv, string directoryPath)
        {
            try
            {
                directoryPath = directoryPath.Replace("\\", "/");
                string[] folders = directoryPath.Split('/');

                // Builds the cumulative prefix for level i. For "a/b" the probes are "a/" and then
                // "a/b/", and the trailing slash makes the URI name the directory itself.
                for (int i = 0; i < folders.Length; i++)
                {
                    string path = string.Empty;
                    for (int k = 0; k <= i; k++)
                    {
                        path = Path.Combine(path, folders[k]);
                    }
                    path = path.Replace("\\", "/") + "/";
                    try
                    {
                        // A listing that succeeds counts as proof that the level exists. Any
                        // exception, whatever its cause, leads to a create attempt whose bool
                        // result is not checked, so true means only that no exception escaped the
                        // loop.
                        List(server, user, password, port, passiv, path);
                    }
                    catch
                    {
                        CreateDir(server, user, password, port, passiv, path);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one MKD request for the path, writes the status code to the console and turns any
        /// exception into false.
        /// </summary>
        private static bool CreateDir(string server, string user, string password, long port, bool passiv,
          string directoryPath)
        {
            try
            {
                directoryPath = directoryPath.Replace("\\", "/");
                FtpWebRequest request = CreateRequest(server, user, password, port, passiv, directoryPath,
                    WebRequestMethods.Ftp.MakeDirectory);
                request.Proxy = ProxyUtils.DefaultProxy;

                using (var response = (FtpWebResponse) request.GetResponse())
                {
                    Console.WriteLine(response.StatusCode);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Uploads a local file under its bare file name into the server root. Exceptions from
        /// opening the file propagate, and a failed upload throws a WebException once the file is
        /// closed.
        /// </summary>
        public static void Upload(string server, string user, string password, long port, bool passiv, string filePath)
        {
            var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            var uploaded = Upload(server, user, password, port, passiv, Path.GetFileName(filePath), fs, null);
            fs.Close();
            if (!uploaded)
                throw new WebException($"Upload of {Path.GetFileName(filePath)} failed");
        }

        /// <summary>
        /// Sends fileStream from its current position to fileName, optionally below directory. The
        /// caller keeps ownership of fileStream, which is not closed here, and every exception
        /// becomes false.
        /// </summary>
        public static bool Upload(string server, string user, string password, long port, bool passiv, string fileName,
          Stream fileStream, string directory = null)
        {
            try
            {
                if (directory.HasContent(false))
                {
                    // Path.Combine may insert a backslash, hence the second replace; fileName
                    // stays relative to the server URI.
                    fileName = Path.Combine(directory, fileName);
                    fileName = fileName.Replace("\\", "/");
                }

                FtpWebRequest request = CreateRequest(server, user, password, port, passiv, fileName, WebRequestMethods.Ftp.UploadFile);
                request.Proxy = ProxyUtils.DefaultProxy;

                Stream stream = request.GetRequestStream();
                var buffer = new byte[4096];

                // Data goes through a 4096-byte buffer. The request stream is closed before
                // GetResponse so the transfer completes and the server reply can be read.
                StreamUtils.Copy(fileStream, stream, buffer);

                stream.Close();
                var response = request.GetResponse() as FtpWebResponse;
                response?.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Saves the file into localPath under the same relative name and returns that full local
        /// path. FileMode.Create overwrites an existing file, and errors from the download
        /// propagate.
        /// </summary>
        public static string DownloadToLocalPath(string server, string user, string password, long port, bool passiv, string fileName, string localPath)
        {
            string localFilePath = Path.Combine(localPath, fileName);

            Stream inputStream = Download(server, user, password, port, passiv, fileName);
            Stream outputStream = new FileStream(localFilePath, FileMode.Create);

            var buffer = new byte[4096];
            StreamUtils.Copy(inputStream, outputStream, buffer);
            inputStream.Close();
            outputStream.Close();

            return localFilePath;
        }

        /// <summary>
        /// Returns the live response stream without holding the response, so the caller has to read
        /// and close it.
        /// </summary>
        public static Stream Download(string server, string user, string password, long port, bool passiv,
            string fileName)
        {
            FtpWebRequest request = CreateRequest(server, user, password, port, passiv, fileName, WebRequestMethods.Ftp.DownloadFile);
            request.Proxy = ProxyUtils.DefaultProxy;
            return request.GetResponse().GetResponseStream();
        }

        public static Stream Download(string server, string user, string password, long port, bool passiv, string fileName, string directory)
        {
            // Unlike the upload overload, directory is always combined here, so a null directory
            // makes Path.Combine throw ArgumentNullException.
            fileName = Path.Combine(directory, fileName).Replace("\\", "/");

            FtpWebRequest request = CreateRequest(server, user, password, port, passiv, fileName, WebRequestMethods.Ftp.DownloadFile);
            request.Proxy = ProxyUtils.DefaultProxy;
            return request.GetResponse().GetResponseStream();
        }

        /// <summary>
        /// An FTP error surfaces as a WebException from GetResponse.
        /// </summary>
        public static void Delete(string server, string user, string password, long port, bool passiv, string fileName)
        {
            FtpWebRequest request = CreateRequest(server, user, password, port, passiv, fileName, WebRequestMethods.Ftp.DeleteFile);
            request.Proxy = ProxyUtils.DefaultProxy;
            request.GetResponse();
        }


        public static void Rename(string server, string user, string password, long port, bool passiv,
            string oldFileName, string newFileName)
        {
            // oldFileName is resolved against the server URI, while newFileName goes into RenameTo
            // as given.
            FtpWebRequest request = CreateRequest(server, user, password, port, passiv, oldFileName, WebRequestMethods.Ftp.Rename, newFileName);
            request.Proxy = ProxyUtils.DefaultProxy;
            request.GetResponse();
        }

        public static FtpWebRequest CreateRequest(string server, string user, string password, long port, bool passiv,
            string fileName,
            string method, string newName = "")
        {
            // UriBuilder accepts server with or without a scheme and forces ftp and the given
            // port. A port outside the int range makes Convert.ToInt32 throw OverflowException,
            // and UriBuilder rejects values outside -1 to 65535.
            var builder = new UriBuilder(server)
            {
                Scheme = "ftp",
                Port = Convert.ToInt32(port)
            };

            // fileName is resolved relative to the server URI, so "dir/f.txt" is appended after
            // host and port; a null or empty fileName targets the root.
            var request =
                (FtpWebRequest)WebRequest.Create(!string.IsNullOrEmpty(fileName)
                    ? new Uri(builder.Uri, fileName)
                    : builder.Uri);

            request.Proxy = ProxyUtils.DefaultProxy;
            request.Method = method;
            // "RENAME" is the value of WebRequestMethods.Ftp.Rename, and RenameTo is only set for
            // that method.
            if (method == "RENAME")
            {
                request.RenameTo = newName;
            }
            request.UsePassive = passiv;
            request.Credentials = new NetworkCredential(user, password);
            // Both limits are 120000 ms, two minutes: one for getting the response, one for each
            // read or write.
            request.Timeout = 120000;
            request.ReadWriteTimeout = 120000;

            return request;
        }

        /// <summary>
        /// Returns normally when a detailed root listing can be started and throws from GetResponse
        /// otherwise. The stream is closed unread, and errors while closing it are ignored.
        /// </summary>
        public static void CheckConnection(string server, string user, string password, long port, bool passiv)
        {
            FtpWebRequest request = CreateRequest(server, user, password, port, passiv, string.Empty, WebRequestMethods.Ftp.ListDirectoryDetails);
            request.Proxy = ProxyUtils.DefaultProxy;
            Stream responseStream = request.GetResponse().GetResponseStream();

            if (responseStream != null)
            {
                try
                {
                    responseStream.Close();
                }
                catch { }
            }

            if (responseStream != null)
            {
                try
                {
                    responseStream.Dispose();
                }
                catch { }
            }
        }
    }
}
