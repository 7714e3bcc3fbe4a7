/*
 * Download contract with or without a target path and with cancellation. Events report progress,
 * finished files and raw bytes, and urls of failed image downloads are kept in a list until
 * cleared.
 */
using System;
using System.Collections.Generic;
using RalriVio.Models;

namespace RalriVio.Services
{
    public interface IDownloader
    {
        void DownloadFile(string url, string path);
        void DownloadFile(string url);
        List<string> GetDownloadErrorImageUrlList();
        void ClearErrorImageUrlList();
        void CancelOperation();

        event EventHandler<DownloadEventArgs> OnFileDownloaded;
        event EventHandler<int> OnProgressChanged;
        event EventHandler<byte[]> OnDataDownloaded;
    }
}
