namespace RalriVio.Services
{
    /// <summary>
    /// Selects the base directory used by IStorageService.
    /// </summary>
    public enum StorageLocation
    {
        /// <summary>
        /// Her can be many sub directory eg 'UserAvatar','Document','Database'
        /// eg root path: /storage/emulated/0/Android/data/com.valnotec.fdms.mobile/files/Documents/
        /// </summary>
        Document,
        /// <summary>
        /// In Android make some limit for app file store in this location. Each app can store a maximum number of file(~1000 files or images)
        /// recommend store only temporal file, because app can access store file without external permission in android (file persist in app package up to date. 
        /// after update app from playstore the data will be cleared)
        /// </summary>
        Download
    }

    /// <summary>
    /// The SaveFile result type varies by platform, so callers must cast it for the platform they
    /// run on.
    /// </summary>
    public interface IStorageService
    {
        /// <summary>
        /// Save the file to destinated location
        /// </summary>
        /// <param name="data"></param>
        /// <param name="location"></param>
        /// <param name="fileName"></param>
        /// <returns>Android - ContentUri,IOS - filepath, UWP - Stream</returns>
        object SaveFile(byte[] data, StorageLocation location, string fileName);

        /// <summary>
        /// Read file for inventory or import(PDf) feature
        /// </summary>
        /// <param name="location"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        byte[] ReadFile(StorageLocation location, string fileName);

        /// <summary>
        /// Deletes files in the location whose names start with startsWith and end with
        /// fileExtension.
        /// </summary>
        void DeleteFileInExternalDirectory(StorageLocation location, string startsWith, string fileExtension);
    }
}
