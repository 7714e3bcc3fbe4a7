/*
 * Stores, finds and removes files in Azure Blob Storage under a path built from an optional app
 * id, a one-letter media-type folder, a caller folder and the file name. Most methods first strip
 * any query string from the name and build that path through GetBlobName. They then either open a
 * container client from the static ConnectionString or build a blob client from a URL and the
 * static SASToken. Returned links have the storage host swapped for the public host in
 * CustomDomain, and the URL-based delete turns such a link back into a container and blob name.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Web;

namespace AzureBlobHelper
{
    public class BlobStorage
    {
        public enum MediaType
        {
            /// <summary>
            /// The seven base kinds take the values 0 to 6; a cast of any other integer reaches the
            /// default case of GetMediaTypeFolderName and is stored under u.
            /// </summary>
            Image,
            Video,
            PDF,
            Excel,
            Zip,
            Audio,
            File,
            // the names the app's callers use; each shares the folder letter of the kind it stores
            image = Image,
            IMAGE = Image,
            photo = Image,
            Photo = Image,
            pdf = PDF,
            Pdfs = PDF,
            Documents = PDF,
            SaleCashReceive = PDF,
            Configuration = File
        }
        #region Azure Blob Storage
        /// <summary>
        /// GetDefaultContainerClient builds a new service client from this on every call, so a
        /// change takes effect on the next call.
        /// </summary>
        public static string ConnectionString;
        /// <summary>
        /// Default container, used whenever a containerName argument is null, empty or whitespace.
        /// </summary>
        public static string ContainerName;
        /// <summary>
        /// Used only by the SAS upload and delete, which build blob clients from a URL instead of
        /// from ConnectionString.
        /// </summary>
        public static string SASToken;
        /// <summary>
        /// Each row pairs a storage host (column 0) with a public host (column 1), each read from
        /// an environment variable with a fallback. The URL loops map every row, while the SAS
        /// upload, the URL delete and GetUrlPrefix read only row 0.
        /// </summary>
        private static readonly string[,] CustomDomain = {
            { Environment.GetEnvironmentVariable("RALRIVIO_BLOB_STORAGE_HOST") ?? "https://storagedata01.blob.example", Environment.GetEnvironmentVariable("RALRIVIO_BLOB_CDN_HOST") ?? "https://cdn.files.example" }
        };
        #endregion
        //上傳
        public static async Task<string> UploadFileAsync(
            Stream uploadFileStream,
            string appId,
            MediaType mediaType,
            string folderName,
            string fileName,
            string containerName = null
        )
        {
            BlobContainerClient containerClient = GetDefaultContainerClient(containerName);
            // Stripping first means a name like photo.jpg?v=2 is stored as photo.jpg, and its
            // content type is looked up without the suffix.
            fileName = RemoveQueryString(fileName);
            string blobName = GetBlobName(appId, mediaType, folderName, fileName);
            BlobClient blobClient = containerClient.GetBlobClient(blobName);
            Response<BlobContentInfo> response = await blobClient.UploadAsync(uploadFileStream, new BlobHttpHeaders
            {
                ContentType = MimeTypeMap.GetMimeType(fileName)
            });
            string fileUrl = blobClient.Uri.AbsoluteUri;
            // Swaps the storage host for the public host and leaves the path unchanged.
            for (int i = 0; i < CustomDomain.GetLength(0); i++)
                fileUrl = fileUrl.Replace(CustomDomain[i, 0], CustomDomain[i, 1]);
            // The link is returned percent-encoded as the storage client built it, so it always
            // points to the blob that was written.
            return fileUrl;
        }

        //用SAS上傳
        public static async Task<string> UploadFileUsingSasAsync(
            Stream uploadFileStream,
            string containerName,
            string appId,
            MediaType mediaType,
            string folderName,
            string fileName
        )
        {
            // Unlike UploadFileAsync, containerName is used as given here, with no fallback to
            // ContainerName.
            fileName = RemoveQueryString(fileName);
            string baseUrl = CustomDomain[0, 0];
            string blobName = GetBlobName(appId, mediaType, folderName, fileName);
            // Built from the row-0 storage host rather than from a connection string, so it
            // targets that host whatever ConnectionString names.
            string urlString = baseUrl + "/" + containerName + "/" + blobName;
            Uri blobUri = new Uri(urlString);
            // SASToken must be set before this call; the credential is attached to each request
            // this client sends.
            AzureSasCredential credential = new AzureSasCredential(SASToken);
            BlobClient blobClient = new BlobClient(blobUri, credential);
            Response<BlobContentInfo> response = await blobClient.UploadAsync(
                uploadFileStream,
                new BlobUploadOptions
                {
                    HttpHeaders = new BlobHttpHeaders
                    {
                        ContentType = MimeTypeMap.GetMimeType(fileName)
                    }
                }
            );
            // Mapped to the public host, so the result has the same form that UploadFileAsync
            // returns.
            string resultUrl = blobUri.AbsoluteUri;
            for (int i = 0; i < CustomDomain.GetLength(0); i++)
                resultUrl = resultUrl.Replace(CustomDomain[i, 0], CustomDomain[i, 1]);
            return resultUrl;
        }

        // 刪除
        public static async Task<bool> DeleteFileAsync(
            string appId,
            MediaType mediaType,
            string folderName,
            string fileName,
            string containerName = null
        )
        {
            BlobContainerClient containerClient = GetDefaultContainerClient(containerName);
            fileName = RemoveQueryString(fileName);
            string blobName = GetBlobName(appId, mediaType, folderName, fileName);
            BlobClient blobClient = containerClient.GetBlobClient(blobName);
            if (blobClient is null)
                return false;
            // DeleteIfExists gives false instead of throwing when nothing is at the path, so the
            // result tells whether a blob was removed.
            Response<bool> response = await blobClient.DeleteIfExistsAsync(DeleteSnapshotsOption.None);
            return response.Value;
        }

        /// <summary>
        /// Reverses the public-link form: it removes the row-0 public host and slash, then takes
        /// the first segment as the container and the rest as the blob. For example, &lt;public
        /// host&gt;/docs/app1/p/reports/a.pdf gives the container docs and the blob
        /// app1/p/reports/a.pdf.
        /// </summary>
        public static async Task<bool> DeleteFileAsync(
            string fileUrl
        )
        {
            // Stripped before splitting so that a query suffix never becomes part of the blob
            // name.
            fileUrl = RemoveQueryString(fileUrl);
            string rawStr = fileUrl.Replace(CustomDomain[0, 1] + "/", "");
            // A limit of 2 keeps any later slashes inside the blob name.
            string[] blobInfo = rawStr.Split(new[] { '/' }, 2);
            // The container comes from the link, but the account still comes from
            // ConnectionString.
            BlobContainerClient containerClient = GetDefaultContainerClient(blobInfo[0]);
            BlobClient blobClient = containerClient.GetBlobClient(blobInfo[1]);
            if (blobClient is null)
                return false;
            Response<bool> response = await blobClient.DeleteIfExistsAsync(DeleteSnapshotsOption.None);
            return response.Value;
        }

        /// <summary>
        /// Takes a storage-host link as it is, without mapping a public host back, and the SAS
        /// token authorizes the delete against that URL.
        /// </summary>
        public static async Task<bool> DeleteFileUsingSasAsync(
            string fileUrl
        )
        {
            fileUrl = RemoveQueryString(fileUrl);
            Uri blobUri = new Uri(fileUrl);
            AzureSasCredential credential = new AzureSasCredential(SASToken);
            BlobClient blobClient = new BlobClient(blobUri, credential);
            if (blobClient is null)
                return false;
            Response<bool> response = await blobClient.DeleteIfExistsAsync(DeleteSnapshotsOption.None);
            return response.Value;
        }

        // 刪除全部
        public static async Task<bool> DeleteAllFilesAsync(
            string appId,
            MediaType mediaType,
            string folderName,
            string containerName = null
        )
        {
            BlobContainerClient containerClient = GetDefaultContainerClient(containerName);
            // Uses the same layout as uploads with equal appId, mediaType and folderName, so the
            // listing matches what they wrote, including deeper sub-paths.
            string blobPrefix = GetBlobPrefix(appId, mediaType, folderName);
            // With a null delimiter the listing is flat, so each item is a blob and item.Blob is
            // set; ToList reads the whole listing before any delete starts.
            List<BlobHierarchyItem> blobHierarchyItems = containerClient.GetBlobsByHierarchy(
                traits: BlobTraits.None,
                states: BlobStates.None,
                prefix: blobPrefix,
                delimiter: null
            ).ToList();
            // Stays true for an empty folder, since no deletes run. It turns false if any blob was
            // already gone when its delete ran, and the loop carries on with the rest.
            bool successAll = true;
            foreach (BlobHierarchyItem item in blobHierarchyItems)
            {
                BlobClient blobClient = containerClient.GetBlobClient(item.Blob.Name);
                Response<bool> response = await blobClient.DeleteIfExistsAsync(DeleteSnapshotsOption.None);
                if (!response.Value)
                    successAll = false;
            }
            return successAll;
        }

        /// <summary>
        /// Gives the same link that UploadFileAsync returns for these arguments, without checking
        /// that the blob exists; the host comes from the client Uri, so ConnectionString must be
        /// set.
        /// </summary>
        public static string GetBlobUrl(
            string appId,
            MediaType mediaType,
            string folderName,
            string fileName,
            string containerName = null
        )
        {
            BlobContainerClient containerClient = GetDefaultContainerClient(containerName);
            fileName = RemoveQueryString(fileName);
            string blobName = GetBlobName(appId, mediaType, folderName, fileName);
            BlobClient blobClient = containerClient.GetBlobClient(blobName);
            string fileUrl = blobClient.Uri.AbsoluteUri;
            for (int i = 0; i < CustomDomain.GetLength(0); i++)
                fileUrl = fileUrl.Replace(CustomDomain[i, 0], CustomDomain[i, 1]);
            return fileUrl;
        }

        /// <summary>
        /// Builds the link from the public host and names alone, with no client or connection
        /// string; the blob path is appended as given, not percent-encoded.
        /// </summary>
        public static string GetBlobUrlOffline(
            string appId,
            MediaType mediaType,
            string folderName,
            string fileName,
            string containerName = null
        )
        {
            fileName = RemoveQueryString(fileName);
            string blobName = GetBlobName(appId, mediaType, folderName, fileName);
            string urlPrefix = GetUrlPrefix(containerName);
            string fileUrl = urlPrefix + "/" + blobName;
            return fileUrl;
        }

        public static string GetSubDomain(string url)
        {
            if (url.StartsWith("https://"))
                url = url.Replace("https://", "");
            if (url.StartsWith("http://"))
                url = url.Replace("http://", "");
            if (url.StartsWith("www."))
                url = url.Replace("www.", "");
            if (url.Split('.').Length > 2)
            {
                int lastDot = url.LastIndexOf(".");
                int firstDot = url.LastIndexOf(".", lastDot - 1);
                return url.Substring(0, firstDot);
            }
            return null;
        }

        /// <summary>
        /// Row-0 public host plus the container, with the same blank-name fallback as
        /// GetDefaultContainerClient.
        /// </summary>
        public static string GetUrlPrefix(string containerName = null)
        {
            return CustomDomain[0, 1] + "/" + (string.IsNullOrWhiteSpace(containerName) ? ContainerName : containerName);
        }

        #region private method
        /// <summary>
        /// Keeps the text before the first question mark; Split always yields at least one element,
        /// so a name without one comes back unchanged.
        /// </summary>
        private static string RemoveQueryString(string name)
        {
            return name.Split('?').FirstOrDefault() ?? "";
        }
        private static BlobContainerClient GetDefaultContainerClient(
            string containerName = null
        )
        {
            // A new service client is made on each call and nothing is cached.
            BlobServiceClient blobServiceClient = new BlobServiceClient(ConnectionString);
            return blobServiceClient.GetBlobContainerClient(string.IsNullOrWhiteSpace(containerName) ? ContainerName : containerName);
        }
        private static string GetBlobName(
            string appId,
            MediaType mediaType,
            string folderName,
            string fileName
        )
        {
            // The layout is [appId/]letter/folderName/fileName: appId app1, MediaType.PDF, folder
            // docs and file a.pdf give app1/p/docs/a.pdf, and a blank appId drops the first
            // segment.
            return (string.IsNullOrWhiteSpace(appId)?"": appId + "/") + GetMediaTypeFolderName(mediaType) + "/" + folderName + "/" + fileName;
        }
        private static string GetBlobPrefix(
            string appId,
            MediaType mediaType,
            string folderName
        )
        {
            // Must match GetBlobName without the file part, so a listing by this prefix finds what
            // uploads wrote; it ends in one "/", so it keeps to the folder and not to sibling
            // folders whose names start with folderName.
            return (string.IsNullOrWhiteSpace(appId) ? "" : appId + "/") + GetMediaTypeFolderName(mediaType) + "/" + folderName?.TrimEnd('/') + "/";
        }
        /// <summary>
        /// The letter becomes the first path segment after the optional appId; changing a mapping
        /// changes where new files go, while existing blobs stay under the old letter.
        /// </summary>
        private static string GetMediaTypeFolderName(
            MediaType mediaType
        )
        {
            switch (mediaType)
            {
                case MediaType.Image:
                    return "i";
                case MediaType.Video:
                    return "v";
                case MediaType.PDF:
                    return "p";
                case MediaType.Excel:
                    return "x";
                case MediaType.Zip:
                    return "z";
                case MediaType.Audio:
                    return "a";
                case MediaType.File:
                    return "f";
                // Reached only by values outside the seven base kinds, since every alias shares a
                // value with one of them.
                default:
                    return "u";
            }
        }
        #endregion
    }
}
