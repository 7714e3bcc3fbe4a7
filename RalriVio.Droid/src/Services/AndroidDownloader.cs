/*
 * Downloads files over HTTP for the shared code, which reaches it through the Dependency
 * attribute. One DownloadFile overload saves an image and a thumbnail into a folder, reports the
 * outcome through OnFileDownloaded and records failed URLs in ErrorImageUrlList. The other
 * overload hands the raw bytes to OnDataDownloaded and relays progress percentages. Both register
 * their client's CancelAsync on the shared token, so CancelOperation stops the downloads tied to
 * the current token source.
 */
using RalriVio.Controls;
using RalriVio.Droid.Services;
using RalriVio.Models;
using RalriVio.Services;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

[assembly: Dependency(typeof(AndroidDownloader))]
namespace RalriVio.Droid.Services
{
    public class AndroidDownloader : IDownloader
    {
        //Event Declarations
        public event EventHandler<DownloadEventArgs> OnFileDownloaded;
        public event EventHandler<int> OnProgressChanged;
        public event EventHandler<byte[]> OnDataDownloaded;

        //Download File Common
        public List<string> ErrorImageUrlList = new List<string>();
        private CancellationTokenSource token = new CancellationTokenSource();

        /// <summary>
        /// Both target paths come from the URL's file name: a URL ending in a.jpg with path /d
        /// gives /d/a.jpg and /d/a_t.jpg.
        /// </summary>
        public void DownloadFile(string url, string path)
        {
            string orginalPath = Path.Combine(path, Path.GetFileName(url));
            string thumbnailPath = Path.Combine(path, Path.GetFileNameWithoutExtension(url) + "_t" + Path.GetExtension(url));
            try
            {
                CustomWebClient client = new CustomWebClient();
                client.Credentials = CredentialCache.DefaultNetworkCredentials;
                // The handler is built per call so that it carries this URL and its two paths.
                client.DownloadDataCompleted += DownloadDataCompleted(url, orginalPath, thumbnailPath);
                token.Token.Register(() => client.CancelAsync());
                client.DownloadDataAsync(new Uri(url));
            }
            catch
            {
                // A failure while starting the download is reported the same way as a failed
                // download.
                ErrorImageUrlList.Add(url);
                OnFileDownloaded?.Invoke(this, new DownloadEventArgs(false, orginalPath));
            }
        }

        public void DownloadFile(string url)
        {
            try
            {
                CustomWebClient client = new CustomWebClient();
                // Only this overload replaces the token source, so a later CancelOperation targets
                // the downloads registered after this point.
                token = new CancellationTokenSource();
                client.DownloadDataCompleted += delegate (object sd, DownloadDataCompletedEventArgs er)
                {
                    // A cancelled download raises nothing; otherwise subscribers get the bytes, or
                    // null when the download failed.
                    if (er.Cancelled)
                    {
                        return;
                    }
                    OnDataDownloaded?.Invoke(this, er.Error == null ? er.Result : null);
                };
                client.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                token.Token.Register(() => client.CancelAsync());
                client.DownloadDataAsync(new Uri(url));
            }
            catch
            {
                OnDataDownloaded?.Invoke(this, null);
            }
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            OnProgressChanged?.Invoke(this, e.ProgressPercentage);
        }

        /// <summary>
        /// Builds a completion handler bound to one URL, which writes the original, then the
        /// thumbnail, and only then raises a success event.
        /// </summary>
        public DownloadDataCompletedEventHandler DownloadDataCompleted(string url, string o_path, string t_path)
        {
            Action<object, DownloadDataCompletedEventArgs> a = async delegate (object sender, DownloadDataCompletedEventArgs e)
            {

                try
                {
                    // Network errors add the URL to the error list and report failure without
                    // writing any file.
                    if (e.Error != null)
                    {
                        ErrorImageUrlList.Add(url);
                        OnFileDownloaded?.Invoke(this, new DownloadEventArgs(false, o_path));
                        return;
                    }

                    byte[] result = new byte[e.Result.Length];
                    result = e.Result;

                    File.WriteAllBytes(o_path, result);

                    //Thumbnail Generator
                    var td = DependencyService.Get<ThumbnailGenerator>();
                    // The thumbnail is resized to 200 by 200 from the downloaded bytes, using the
                    // URL's extension.
                    byte[] thumbnail = td.ResizeImage(result, new Xamarin.Forms.Size(200, 200), 50, Path.GetExtension(url));
                    // Save into output file
                    File.WriteAllBytes(t_path, thumbnail);

                    OnFileDownloaded?.Invoke(this, new DownloadEventArgs(true, o_path));
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    // Write or resize errors are shown to the user before the failure event is
                    // raised.
                    await AlertDialog.ShowErrorDialog(ex.Message);
                    OnFileDownloaded?.Invoke(this, new DownloadEventArgs(false, o_path));
                }
            };
            return new DownloadDataCompletedEventHandler(a);
        }

        #region Common
        /// <summary>
        /// Returns the live list rather than a copy, so ClearErrorImageUrlList empties what callers
        /// already hold.
        /// </summary>
        public List<string> GetDownloadErrorImageUrlList()
        {
            return ErrorImageUrlList;
        }

        public void ClearErrorImageUrlList()
        {
            ErrorImageUrlList.Clear();
        }

        public void CancelOperation()
        {
            token.Cancel();
        }

        #endregion

        private class CustomWebClient : WebClient
        {
            public int Timeout { get; set; }

            protected override WebRequest GetWebRequest(Uri uri)
            {
                WebRequest lWebRequest = base.GetWebRequest(uri);
                // Each request gets a 20 minute limit, given in milliseconds.
                lWebRequest.Timeout = 1200000;
                return lWebRequest;
            }
        }
    }
}
