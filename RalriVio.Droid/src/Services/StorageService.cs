/*
 * Saves, reads and deletes files in the public Documents or Downloads folders, using two storage
 * paths chosen by Android version. On API 29 and later it works through MediaStore: rows are
 * inserted or queried by relative path and display name, and data flows through content URIs. On
 * older versions it uses the public external storage directory and plain file streams. The three
 * helpers at the end map a StorageLocation to the relative path string, the directory type, and
 * the MediaStore collection, so each operation uses the same folder in both modes.
 */
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using RalriVio.Globals;
using RalriVio.Services;
using Java.IO;
using System;
using System.IO;

[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.StorageService))]
namespace RalriVio.Droid.Services
{
    public class StorageService : IStorageService
    {
        Context context => Android.App.Application.Context;

        /// <summary>
        /// Saves the file in the folder of the given storage location.
        /// </summary>
        [Obsolete]
        public object SaveFile(byte[] data, StorageLocation location, string fileName)
        {
            // Version 29 and later store the file as a MediaStore row; older versions write it to
            // the public directory.
            if ((int)Build.VERSION.SdkInt >= 29)  //android 10.0
            {
                ContentValues values = new ContentValues();
                values.Put(MediaStore.IMediaColumns.DisplayName, fileName);
                values.Put(MediaStore.IMediaColumns.MimeType, Functions.GetMimeType(fileName));
                // The relative path comes from GetDirectoryName, for example "Documents/", so the
                // later lookups compare against the same string.
                values.Put(MediaStore.IMediaColumns.RelativePath, GetDirectoryName(location));

                ContentResolver resolver = context.ContentResolver;
                Android.Net.Uri fileUri = resolver.Insert(GetExternalContentUri(location), values);

                // A failed insert returns null, with no exception.
                if (fileUri == null)
                {
                    return null;
                }

                using (Stream stream = context.ContentResolver.OpenOutputStream(fileUri))
                {
                    stream.Write(data, 0, data.Length);
                }

                // The return type is object because this branch returns the content Uri, while the
                // older branch returns a file path string.
                return fileUri;
            }

            return SaveFileForOlderVersion(data, location, fileName);
        }

        [Obsolete]
        public byte[] ReadFile(StorageLocation location, string fileName)
        {
            if ((int)Build.VERSION.SdkInt >= 29)     //Android 10.0
            {
                Android.Net.Uri collection = GetExternalContentUri(location);
                string selection = MediaStore.IMediaColumns.RelativePath + "=?";
                string[] selectionArgs = new string[]
                { GetDirectoryName(location) };

                // Rows are filtered by folder only; the file name is matched in the loop below.
                ICursor cursor = context.ContentResolver.Query(collection, null, selection, selectionArgs, null);

                if (cursor.Count == 0)
                {
                    throw new Exception("No file found in the directory.");
                }

                Android.Net.Uri fileUri = null;
                // The first row whose display name matches exactly is used; if the name appears
                // more than once, only that row is read.
                while (cursor.MoveToNext())
                {
                    var displayName = cursor.GetString(cursor.GetColumnIndex(MediaStore.IMediaColumns.DisplayName));
                    if (displayName == fileName)
                    {
                        var id = cursor.GetLong(cursor.GetColumnIndex("_id"));
                        fileUri = ContentUris.WithAppendedId(collection, id);
                        break;
                    }
                }

                if (fileUri == null)
                {
                    // On API 29 and later, a missing file throws, while the older path returns
                    // null.
                    throw new Exception("File not found.");
                }

                using Stream stream = context.ContentResolver.OpenInputStream(fileUri);
                // The whole stream is copied into memory, since its length may not be known.
                using var memoryStream = new MemoryStream();
                stream.CopyTo(memoryStream);
                var buffer = memoryStream.ToArray();

                return buffer;
            }
            return ReadFileForOlderVersion(location, fileName);
        }

        [Obsolete]
        public void DeleteFileInExternalDirectory(StorageLocation location, string startsWith, string fileExtension)
        {
            if ((int)Build.VERSION.SdkInt >= 29)     //Android 10.0
            {
                Android.Net.Uri collection = GetExternalContentUri(location);
                string selection = MediaStore.IMediaColumns.RelativePath + "=?";
                string[] selectionArgs = new string[]
                { GetDirectoryName(location) };

                ICursor cursor = context.ContentResolver.Query(collection, null, selection, selectionArgs, null);

                if (cursor.Count == 0)
                {
                    return;
                }

                while (cursor.MoveToNext())
                {
                    var displayName = cursor.GetString(cursor.GetColumnIndex(MediaStore.IMediaColumns.DisplayName));
                    // Path.GetExtension includes the dot, so fileExtension must be given with it:
                    // for "receipt_01.pdf", startsWith "receipt" and ".pdf" match, but "pdf" does
                    // not.
                    if (displayName.StartsWith(startsWith) && Path.GetExtension(displayName) == fileExtension)
                    {
                        var id = cursor.GetLong(cursor.GetColumnIndex("_id"));
                        Android.Net.Uri fileUri = ContentUris.WithAppendedId(collection, id);
                        // Each matching row is deleted by its id URI, with the folder selection
                        // applied as well; a failure is only logged, and the loop goes on.
                        int rowDeleted = context.ContentResolver.Delete(fileUri, selection, selectionArgs);
                        if (rowDeleted == 0)
                        {
                            System.Console.WriteLine("delete unsuccess.");
                        }
                    }
                }
                return;
            }
            string path = Android.OS.Environment.GetExternalStoragePublicDirectory(GetDirectoryType(location)).AbsolutePath;

            // A missing folder or an empty folder means there is nothing to delete.
            if (!Directory.Exists(path))
            {
                return;
            }

            string[] files = Directory.GetFiles(path);

            if (files.Length == 0)
            {
                return;
            }

            foreach (string file in files)
            {
                if (Path.GetFileName(file).StartsWith(startsWith) && Path.GetExtension(file) == fileExtension)
                {
                    Java.IO.File javaFile = new Java.IO.File(file);
                    var result = javaFile.Delete();
                    if (!result)
                    {
                        System.Console.WriteLine("delete unsuccess.");
                    }
                }
            }
        }

        [Obsolete]
        private string SaveFileForOlderVersion(byte[] data, StorageLocation location, string fileName)
        {
            string path = Android.OS.Environment.GetExternalStoragePublicDirectory(GetDirectoryType(location)).AbsolutePath;

            // The folder is created if needed, and an existing file with the same name is
            // overwritten.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            string filePath = System.IO.Path.Combine(path, fileName);
            Java.IO.File file = new Java.IO.File(filePath);
            using (OutputStream os = new FileOutputStream(file))
            {
                os.Write(data);
            }

            return filePath;
        }

        [Obsolete]
        private byte[] ReadFileForOlderVersion(StorageLocation location, string fileName)
        {
            string path = Android.OS.Environment.GetExternalStoragePublicDirectory(GetDirectoryType(location)).AbsolutePath;
            string filePath = System.IO.Path.Combine(path, fileName);
            if (!System.IO.File.Exists(filePath))
            {
                return null;
            }

            using (InputStream inputStream = new FileInputStream(new Java.IO.File(filePath)))
            {
                // The buffer is sized from Available(), and a single Read is used to fill it.
                var buffer = new byte[inputStream.Available()];
                inputStream.Read(buffer, 0, inputStream.Available());
                return buffer;
            }
        }

        private string GetDirectoryName(StorageLocation location)
        {
            string directory;
            switch (location)
            {
                case StorageLocation.Document:
                    // The trailing slash matches the relative path format used in MediaStore
                    // queries; any other location gives an empty path.
                    directory = Android.OS.Environment.DirectoryDocuments + "/";
                    break;
                case StorageLocation.Download:
                    directory = Android.OS.Environment.DirectoryDownloads + "/";
                    break;
                default:
                    directory = "";
                    break;
            }
            return directory;
        }

        private string GetDirectoryType(StorageLocation location)
        {
            string directory;
            switch (location)
            {
                case StorageLocation.Document:
                    directory = Android.OS.Environment.DirectoryDocuments;
                    break;
                case StorageLocation.Download:
                    directory = Android.OS.Environment.DirectoryDownloads;
                    break;
                default:
                    // An unhandled location gives an empty directory type.
                    directory = "";
                    break;
            }
            return directory;
        }

        private Android.Net.Uri GetExternalContentUri(StorageLocation location)
        {
            Android.Net.Uri uri;
            switch (location)
            {
                case StorageLocation.Document:
                    // Documents use the generic files collection on the external volume, while
                    // Downloads has its own collection; other locations give null.
                    uri = MediaStore.Files.GetContentUri("external");
                    break;
                case StorageLocation.Download:
                    uri = MediaStore.Downloads.ExternalContentUri;
                    break;
                default:
                    uri = null;
                    break;
            }
            return uri;
        }

    }
}
