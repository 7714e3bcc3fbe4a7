// Stand-in for Android.Views, Android.Widget, Android.Webkit, Android.Annotation, Android.Manifest and AndroidX of
// Mono.Android: the members RalriVio.Droid calls. Toasts print a line; native views keep the state set on them so the device
// can show it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
        }
    }
}

namespace Android.Annotation
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class TargetApiAttribute : Attribute
    {
        public int Value { get; set; }
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        sealed class Token : Java.Lang.Object, Android.OS.IBinder
        {
        }

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Drawable Background { get; set; }

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public bool HasFocus { get; private set; }

        /// <summary>
        /// Always a token here. Android's View gives null for WindowToken while the view is not
        /// attached to a window.
        /// </summary>
        public Android.OS.IBinder WindowToken { get; } = new Token();

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void ClearFocus() => HasFocus = false;

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new View(context);
        }

        public View DecorView { get; }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        PointerDown = 5,
        PointerUp = 6,
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float[] _x;

        /// <summary>
        /// Android's MotionEvent has no public constructor, and events come from
        /// MotionEvent.obtain. Here the X values of the pointers are passed straight in.
        /// </summary>
        public MotionEvent(MotionEventActions action, int actionIndex, params float[] x)
        {
            ActionMasked = action;
            ActionIndex = actionIndex;
            _x = x;
        }

        public int PointerCount => _x.Length;

        public MotionEventActions ActionMasked { get; }

        public int ActionIndex { get; }

        public float GetX() => _x.Length == 0 ? 0 : _x[0];
    }

    public interface IMenuItem
    {
        string TitleFormatted { get; }

        Drawable Icon { get; }

        IMenuItem SetIcon(Drawable icon);
    }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    /// <summary>The on-screen keyboard: the device types through the forms, so there is none to hide.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// No keyboard is hidden in this stub. The result only says whether a token was given,
        /// unlike Android, which acts on the window's soft input.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>A toast prints a line; the ones shown lately stay readable for the device screen (Toast.Recent).</summary>
    public class Toast : Java.Lang.Object
    {
        static readonly List<string> Shown = new List<string>();

        readonly string _text;

        Toast(string text)
        {
            _text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        /// <summary>
        /// Show keeps the text and prints it instead of drawing a toast on screen. The duration
        /// given to MakeText is ignored.
        /// </summary>
        public void Show()
        {
            lock (Shown)
            {
                Shown.Add(_text);
                if (Shown.Count > 20)
                    Shown.RemoveAt(0);
            }
            Console.WriteLine("[toast] " + _text);
        }

        /// <summary>The texts of the toasts shown, oldest first (the last twenty).</summary>
        public static IReadOnlyList<string> Recent
        {
            get { lock (Shown) return Shown.ToList(); }
        }
    }

    public class TextView : Android.Views.View
    {
        public TextView(Context context) : base(context)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public bool SelectAllOnFocus { get; private set; }

        public void SetSelectAllOnFocus(bool selectAllOnFocus) => SelectAllOnFocus = selectAllOnFocus;
    }
}

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IDownloadListener
    {
        void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength);
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
    }

    /// <summary>A web view without an engine: it remembers what it was asked to load.</summary>
    public class WebView : Android.Views.View
    {
        public WebView(Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public WebChromeClient ChromeClient { get; private set; }

        public IDownloadListener DownloadListener { get; private set; }

        /// <summary>
        /// An empty body here. Android's WebView clears its resource cache.
        /// </summary>
        public void ClearCache(bool includeDiskFiles) { }

        /// <summary>
        /// The URL is only recorded and nothing is fetched, so Url stays as given rather than
        /// following redirects as on Android.
        /// </summary>
        public void LoadUrl(string url) => Url = url;

        public void SetWebChromeClient(WebChromeClient client) => ChromeClient = client;

        public void SetDownloadListener(IDownloadListener listener) => DownloadListener = listener;
    }

    public class PermissionRequest : Java.Lang.Object
    {
        readonly string[] _resources;

        public PermissionRequest(Android.Net.Uri origin, string[] resources)
        {
            Origin = origin;
            _resources = resources;
        }

        public Android.Net.Uri Origin { get; }

        public string[] GetResources() => _resources;

        /// <summary>
        /// Grant and Deny only print a line here. On Android they answer the web page's pending
        /// permission request.
        /// </summary>
        public void Grant(string[] resources) => Console.WriteLine("[web] " + Origin + " granted " + string.Join(", ", resources));

        public void Deny() => Console.WriteLine("[web] " + Origin + " denied");
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual void OnPermissionRequest(PermissionRequest request) => request.Deny();

        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public abstract class FileChooserParams : Java.Lang.Object
        {
            public abstract Intent CreateIntent();

            /// <summary>The picked files of a chooser's result: its data URI, or null when cancelled.</summary>
            public static Java.Lang.Object ParseResult(int resultCode, Intent data) =>
                resultCode == (int)Android.App.Result.Ok && data?.Data != null ? data.Data : null;
        }
    }

    public sealed class CookieManager : Java.Lang.Object
    {
        readonly Dictionary<string, string> _cookies = new Dictionary<string, string>();

        public static CookieManager Instance { get; } = new CookieManager();

        public string GetCookie(string url)
        {
            var host = System.Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : url;
            // Nothing in this stub adds cookies, so this always gives null. Android's
            // CookieManager returns the cookies it has stored for the URL.
            lock (_cookies) return _cookies.TryGetValue(host, out var cookie) ? cookie : null;
        }
    }

    public static class URLUtil
    {
        /// <summary>The file name of a download: the Content-Disposition's filename, else the URL's last segment.</summary>
        public static string GuessFileName(string url, string contentDisposition, string mimeType)
        {
            if (!string.IsNullOrEmpty(contentDisposition))
            {
                var marker = contentDisposition.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
                if (marker >= 0)
                {
                    var name = contentDisposition.Substring(marker + 9).Split(';')[0].Trim().Trim('"');
                    if (name.Length > 0)
                        return name;
                }
            }
            var path = System.Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.AbsolutePath : url ?? string.Empty;
            var last = path.TrimEnd('/').Split('/').LastOrDefault();
            if (string.IsNullOrEmpty(last))
                last = "downloadfile";
            // Only application/pdf gets a matching extension here. Android's URLUtil looks the
            // extension up from the MIME type.
            if (!last.Contains('.'))
                last += mimeType == "application/pdf" ? ".pdf" : ".bin";
            return Uri.UnescapeDataString(last);
        }
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification _notification = new Android.App.Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetContentIntent(Android.App.PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            /// <summary>
            /// These setters ignore their arguments. The real NotificationCompat.Builder stores the
            /// icon, defaults, auto-cancel and ongoing flags on the notification.
            /// </summary>
            public Builder SetLargeIcon(Android.Graphics.Bitmap icon) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetDefaults(int defaults) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetOngoing(bool ongoing) => this;

            public Android.App.Notification Build() => _notification;
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    /// <summary>The app bar of a page: its menu holds the page's toolbar items in order.</summary>
    public class Toolbar : Android.Views.View
    {
        public Toolbar(Context context) : base(context)
        {
        }

        public Android.Views.IMenu Menu { get; set; }
    }
}
