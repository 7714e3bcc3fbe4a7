/*
 * Shows a popup that previews a print. The preview is either a local image or PDF, or a PDF at an
 * online URL, and the online case also offers a Print button. The constructor builds a header, an
 * image view, a PDF web view and a footer. It then sets their visibility from whichever argument
 * was given and binds the source to the matching view. Tapping Print closes the popup, downloads
 * the online file, renders it to a PNG and hands that path to PrintedView_PrintAction, which the
 * caller has to assign before the tap.
 */
using System;
using System.IO;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Resources;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;

namespace RalriVio.Controls
{
    public class PopupPrintPreview : PopupPage
    {
        /// <summary>
        /// Receives the path of the PNG rendered from the downloaded PDF. It is invoked with ?., so
        /// if it is left unset, Print does nothing after the download and render.
        /// </summary>
        public Action<string> PrintedView_PrintAction;
        public PopupPrintPreview(string local_path, string online_url = null)
        {
            // With neither source there is nothing to show, so the constructor returns before
            // building any view and the page keeps no content.
            if(local_path == null && online_url == null)
            {
                return;
            }

            #region Header
            var backImage = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"]
            };

            var closePopup = new TapGestureRecognizer();
            // The close image is one way out of the popup, since background taps are turned off at
            // the end of the constructor.
            closePopup.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };

            backImage.GestureRecognizers.Add(closePopup);

            // An online URL selects the PrintedView title; a local path alone selects
            // PrintPreview.
            var headerLabel = new Label
            {
                Text = online_url != null ? AppResources.PrintedView : AppResources.PrintPreview,
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Start
            };

            var headerlayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 5,
                Children = {headerLabel}
            };

            // The close image is added after the label, so it sits to the right of the title in
            // the horizontal row.
            headerlayout.Children.Add(backImage);
            headerlayout.BackgroundColor = Color.White;
            #endregion

            //Image Preview
            int paperWidth = Functions.GetPaperWidthByPrintPaperSize();
            // Width comes from the selected paper size so the preview matches the printed width.
            // AspectFit keeps the whole image visible inside that box.
            var img = new Image
            {
                WidthRequest = paperWidth,
                HeightRequest = Variables.PrintImageHeight,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 5, 0, 5)
            };

            // This scroller is shown only for a local image file and stays hidden for a PDF or an
            // online URL.
            var imgScroller = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(15),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = { img }
                },
                IsVisible = local_path != null && Functions.IsImage(local_path)
            };

            //PDF Preview

            var pdfViewer = new PdfWebView
            {
                IsPDF = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 800,
                Margin = new Thickness(0,5,0, 5)
            };

            // Visible for any online URL or for a local PDF.
            var pdfView = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = { pdfViewer },
                IsVisible = online_url != null || (local_path != null && Functions.IsPDF(local_path)) ? true : false
            };

            //Bind source to preview
            if(local_path != null)
            {
                // When both arguments are given, local_path supplies the source, while the header
                // text, the footer and the PDF view's visibility still follow online_url.
                if (Functions.IsImage(local_path))
                {
                    img.Source = ImageSource.FromFile(local_path);

                }else if (Functions.IsPDF(local_path))
                {
                    // On Android the PdfWebView takes Uri plus IsUrl, where false marks a local
                    // file. Pinch zoom is enabled but the on-screen zoom buttons are hidden.
                    if (Device.RuntimePlatform == "Android")
                    {
                        pdfViewer.Uri = local_path;
                        pdfViewer.IsUrl = false;
                        pdfViewer.On<Xamarin.Forms.PlatformConfiguration.Android>().EnableZoomControls(true);
                        pdfViewer.On<Xamarin.Forms.PlatformConfiguration.Android>().DisplayZoomControls(false);
                    }
                    else
                    {
                        // Other platforms load Source from the local path.
                        pdfViewer.Source = local_path;
                    }
                }
            }else if(online_url != null)
            {
                // Same Android setup as the local PDF branch, except that IsUrl is true to mark
                // the Uri as remote.
                if (Device.RuntimePlatform == "Android")
                {
                    pdfViewer.Uri = online_url;
                    pdfViewer.IsUrl = true;
                    pdfViewer.On<Xamarin.Forms.PlatformConfiguration.Android>().EnableZoomControls(true);
                    pdfViewer.On<Xamarin.Forms.PlatformConfiguration.Android>().DisplayZoomControls(false);
                }
                else
                {
                    pdfViewer.Source = online_url;
                }
            }
           
            //Footer
            var btnPrint = new MyButton
            {
                Text = "Print",
                Style = (Style)Application.Current.Resources["ButtonStyle"],
                BackgroundColor = (Color)Application.Current.Resources["ButtonColor"],
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            // The popup is dismissed first and the file fetched afterwards. A failed download or a
            // missing local file therefore ends silently with no callback.
            btnPrint.Clicked += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                // The local file name is the last path segment of the URL, so a URL ending in
                // /docs/r1.pdf gives r1.pdf. Both the download and the later lookup use this name,
                // and the lookup folder is chosen from its extension.
                var filename = Path.GetFileName(online_url);
                var download_status = await Functions.DownloadFromBlob(online_url, Path.GetFileName(online_url));
                if (download_status)
                {
                    var local_stream = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(filename), filename);
                    if (local_stream != null)
                    {
                        string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                        // The name is fixed, so each print overwrites the previously rendered
                        // image in local application data.
                        var imgPath = Path.Combine(folderPath, "printedview.png");
                        await PdfHelper.PdfToImage(local_stream, imgPath);
                        PrintedView_PrintAction?.Invoke(imgPath);
                    }
                }

            };

            var footerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { btnPrint }
            };

            // An X of 1 with XProportional pins the button row to the right edge, and the -1 width
            // and height mean auto size.
            AbsoluteLayout.SetLayoutBounds(footerLayout, new Rectangle(1, -1, -1, -1)); 
            AbsoluteLayout.SetLayoutFlags(footerLayout, AbsoluteLayoutFlags.XProportional);

            // Only the online-URL mode shows the Print footer; local previews have none.
            AbsoluteLayout footerBackgroundLayout = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Padding = 5,
                Children = { footerLayout },
                BackgroundColor = Color.White,
                IsVisible = online_url != null
            };

            //Main Container
            var container = new Frame
            {
                BackgroundColor = Color.DarkGray,
                Margin = new Thickness(10),
                Padding = 0,
                Content = new StackLayout
                {
                    Children = { headerlayout, imgScroller, pdfView, footerBackgroundLayout }
                }
            };
            Content = container;
            // With background taps off, the popup closes through the close image or the Print
            // button.
            CloseWhenBackgroundIsClicked = false;
        }
    }
}
