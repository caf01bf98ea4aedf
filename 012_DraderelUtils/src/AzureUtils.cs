/*
 * Uploads a local file as a block blob to Azure Storage, either to the account fixed in this class
 * or to any account given by name and key. The container is created on demand and can be opened
 * for anonymous access before the upload. Every failure, including a missing file or rejected key,
 * is swallowed and reported only as a false return.
 */
using System;
using System.IO;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;

namespace Draderel.Utils
{
    public class AzureUtils
    {
        private const string Marcosstorage1Name = "examplestorage1";

        private const string Marcosstorage1Key =
            "<storage-account-key>";

        /// <summary>
        /// Passes the class's fixed account name and key on to UploadFileToBlobStorage.
        /// </summary>
        public static bool UploadFileToMarcosstorage1(string filePath, string container, string targetPath, bool publicAccess = false)
        {
            return UploadFileToBlobStorage(filePath, container, targetPath, Marcosstorage1Name, Marcosstorage1Key, publicAccess);
        }

        public static bool UploadFileToBlobStorage(string filePath, string containerName, string targetPath, string name, string key, bool publicAccess = false)
        {
            var retVal = false;
            try
            {
                var storageCredentials = new StorageCredentials(name, key);
                // The true argument selects HTTPS endpoints for the account.
                var cloudStorageAccount = new CloudStorageAccount(storageCredentials, true);
                var cloudBlobClient = cloudStorageAccount.CreateCloudBlobClient();
                var cloudBlobContainer = cloudBlobClient.GetContainerReference(containerName);
                cloudBlobContainer.CreateIfNotExists();

                // Container-level public access lets anonymous clients list and read the blobs. It
                // is applied on each call with publicAccess true and is never cleared when
                // publicAccess is false.
                if (publicAccess)
                    cloudBlobContainer.SetPermissions(new BlobContainerPermissions {PublicAccess = BlobContainerPublicAccessType.Container});

                // Uploading to an existing targetPath replaces that blob's content.
                var cloudBlockBlob = cloudBlobContainer.GetBlockBlobReference(targetPath);

                using (var fileStream = File.OpenRead(filePath))
                {
                    cloudBlockBlob.UploadFromStream(fileStream);
                }

                retVal = true;
            }
            catch (Exception)
            {
            }
            return retVal;
        }
    }
}
