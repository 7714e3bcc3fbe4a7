using System.IO;

namespace AzureBlobHelper
{
    /// <summary>
    /// File name or extension to MIME type, for the ContentType of uploaded blobs. The lookup is
    /// the MediaTypeMap.Core package's, which takes an extension; unknown ones give
    /// "application/octet-stream".
    /// </summary>
    public static class MimeTypeMap
    {
        public static string GetMimeType(string fileNameOrExt)
        {
            string extension = Path.GetExtension(fileNameOrExt);
            return MimeTypes.MimeTypeMap.GetMimeType(string.IsNullOrEmpty(extension) ? fileNameOrExt : extension);
        }
    }
}
