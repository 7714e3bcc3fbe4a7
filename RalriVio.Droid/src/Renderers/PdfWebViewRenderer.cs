/*
 * Renders PdfWebView. A PDF opens in the viewer page bundled under android_asset/pdfjs, with the
 * document passed in its file query parameter; other content loads directly, zoomed out to fit the
 * page width. Both cases enable file access and JavaScript, and only PDFs enable universal access
 * from file URLs.
 */
using System;
using Android.Content;
using Android.Runtime;
using RalriVio.Controls;
using RalriVio.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PdfWebView), typeof(PdfWebViewRenderer))]
namespace RalriVio.Droid.Renderers
{    
    public class PdfWebViewRenderer : WebViewRenderer
    {
        public PdfWebViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                var pdfWebView = Element as PdfWebView;
                Control.Settings.AllowUniversalAccessFromFileURLs = pdfWebView.IsPDF;
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.AllowFileAccess = true;

                // Cache is not cleared from client side. We need to treat this
                // from this side and not the server side.
                Control.ClearCache(true);

                if (pdfWebView.IsPDF) 
                {
                    string url = $"file:///android_asset/pdfjs/web/viewer.html?file={(pdfWebView.IsUrl ? pdfWebView.Uri : "file://"+pdfWebView.Uri)}";
                    Control.LoadUrl(url);
                }
                else
                {
                    
                    // Overview mode with a wide viewport zooms out so the page's full width fits
                    // the view; media still waits for a user gesture.
                    Control.Settings.LoadWithOverviewMode = true;
                    Control.Settings.UseWideViewPort = true;
                    Control.Settings.MediaPlaybackRequiresUserGesture = true;
                    Control.LoadUrl(pdfWebView.Uri);
                }
            }
        }
    }
}
