/*
 * Serves as the renderer for Xamarin.Forms WebView. It turns on JavaScript and gesture-free media
 * playback, clears the cache, and attaches a chrome client and a download listener. The chrome
 * client asks the user in a dialog before granting a page's permission request. It also routes
 * file-input requests through MainActivity and hands the picked result back to the page. The
 * download listener passes each download to the system DownloadManager with the page's cookies and
 * user agent and saves it to the public Downloads folder.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using RalriVio.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Environment = Android.OS.Environment;
using Uri = Android.Net.Uri;
using WebView = Xamarin.Forms.WebView;
using Android.Webkit;
using Android.OS;
using RalriVio.Services;

[assembly: ExportRenderer(typeof(WebView), typeof(RalriVio.Droid.Renderers.MyWebViewRenderer))]
namespace RalriVio.Droid.Renderers
{
    public class MyWebViewRenderer : WebViewRenderer
    {

        private Android.App.Activity mContext;
        
        public MyWebViewRenderer(Android.Content.Context context) : base(context)
        {
            // Null when the context is not an Activity; the chrome client depends on it for
            // dialogs and the file chooser.
            mContext = context as Android.App.Activity;
            
            
        }        

        /// <summary>
        /// Runs on every element change, so the settings and clients are applied again each time.
        /// ClearCache(true) also removes cached disk files.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);            

            Control.Settings.JavaScriptEnabled = true;
            Control.Settings.MediaPlaybackRequiresUserGesture = false;
            Control.ClearCache(true);
            Control.SetWebChromeClient(new MyWebClient(mContext));
            Control.SetDownloadListener(new DownloadListener());


        }

        public class MyWebClient : WebChromeClient
        {
            Activity mContext;
            /// <summary>
            /// Request code that ties an activity result back to this chooser.
            /// </summary>
            private static int FILECHOOSER_RESULTCODE = 1;

            /// <summary>
            /// Pending file-chooser callback, held from OnShowFileChooser until OnActivityResult
            /// delivers a result and clears it.
            /// </summary>
            IValueCallback mUploadMessage;

            public MyWebClient(Activity context)
            {
                this.mContext = context;

            }

            [Android.Annotation.TargetApi(Value = 21)]
            public override void OnPermissionRequest(PermissionRequest request)
            {
                // The dialog is built and shown on the UI thread and cannot be dismissed without a
                // choice. Allow grants exactly the resources the page asked for.
                this.mContext.RunOnUiThread(() =>
                {
                    string[] resources = request.GetResources();

                    new Android.App.AlertDialog.Builder(this.mContext)
                        .SetMessage($"{request.Origin} wants to use: {string.Join(", ", resources)}")
                        .SetCancelable(false)
                        .SetPositiveButton("Allow", (s, a) => request.Grant(resources))
                        .SetNegativeButton("Deny", (s, a) => request.Deny())
                        .Show();
                });
            }


            /// <summary>
            /// Returning true tells WebView the app will deliver the result through
            /// filePathCallback. Expects the context to be MainActivity, whose StartActivity
            /// overload takes the request code and a result callback.
            /// </summary>
            public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
            {
                MainActivity activity = mContext as MainActivity;

                mUploadMessage = filePathCallback;

                Intent i = fileChooserParams.CreateIntent();

                activity.StartActivity(i, FILECHOOSER_RESULTCODE, OnActivityResult);

                return true;
            }

            void OnActivityResult(int requestCode, Result resultCode, Intent data)
            {
                if (requestCode == FILECHOOSER_RESULTCODE)
                {
                    if (mUploadMessage == null)
                        return;

                    // ParseResult turns the activity result into the picked file URIs. Clearing
                    // the field afterwards keeps a later result from reaching a spent callback.
                    mUploadMessage.OnReceiveValue(FileChooserParams.ParseResult((int)resultCode, data));
                    mUploadMessage = null;
                    
                }
            }


        }
        

        public class DownloadListener : Java.Lang.Object, IDownloadListener
        {
            [Obsolete]
            public void OnDownloadStart(string url, string userAgent, string contentDisposition,
                string mimetype, long contentLength)
            {

                try
                {
                    // The request copies the WebView's cookies and user agent, so the download
                    // runs in the same session as the page.
                    DownloadManager.Request request = new DownloadManager.Request(Uri.Parse(url));
                    request.SetMimeType(mimetype);
                    string cookies = CookieManager.Instance.GetCookie(url);
                    request.AddRequestHeader("cookie", cookies);
                    request.AddRequestHeader("User-Agent", userAgent);
                    request.SetDescription("Downloading File...");
                    request.SetTitle(URLUtil.GuessFileName(url, contentDisposition, mimetype));

                    // A media-scan request is added only below API 29.
                    if ((int)Android.OS.Build.VERSION.SdkInt < 29)
                    {
                        request.AllowScanningByMediaScanner();
                    }

                    request.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);

                    // The file name is guessed from the URL, Content-Disposition and MIME type;
                    // the notification title uses the same guess.
                    request.SetDestinationInExternalPublicDir(Environment.DirectoryDownloads, URLUtil.GuessFileName(url, contentDisposition, mimetype));

                    // get download service and enqueue file
                    var manager = (DownloadManager)Android.App.Application.Context.GetSystemService(Context.DownloadService);
                    manager.Enqueue(request);

                }
                catch
                {
                    // Any failure while building or enqueueing the request shows a toast instead
                    // of propagating.
                    DependencyService.Get<IToast>().LongAlert("Unable to download file.");

                }
            }
        }
    }
}
