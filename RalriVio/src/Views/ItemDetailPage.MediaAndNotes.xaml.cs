/*
 * Builds the media, description and note sections of the item detail page from the current Item
 * and its item_details list. InitializeUrlsOnUI gathers the main image URL and the detail URLs
 * with dtype A, B or C into a row of tappable thumbnails, and InitializeUrlDetailUI swaps the
 * large viewer below them to an image, an embedded YouTube player or a web view. InitializeNote
 * groups detail notes by dtype into their grids, and the "View PDF" links open
 * InitComponentForPdfView, which shows the document in a popup guarded by the IsTappedViewPdf
 * flag. CalcColumnCount sizes two grid layouts from the current widths of their parent views.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class ItemDetailPage : ContentPage
    {
        private void InitializeUrlsOnUI()
        {
            // The main image URL, when not blank, comes first, then the A, B and C detail URLs in
            // their list order. The first entry is the one shown in the large viewer at start.
            var list = new List<string>();
            if (!string.IsNullOrWhiteSpace(Item.imgurl))
            {
                list.Add(Item.imgurl);
            }

            var imgUrlA_B_C = Item.item_details.Where(d => d.dtype == "A" || d.dtype == "B" || d.dtype == "C").Select(d1 => d1.durl);
            if (imgUrlA_B_C.Any())
            {
                list.AddRange(imgUrlA_B_C);
                // The URL strip is made visible only when detail URLs exist, not when the item has
                // just its main image.
                slUrls.IsVisible = true;
            }

            if (list.Any())
            {
                InitializeUrlDetailUI(list.First());

                // Despite its name this counts columns: each thumbnail gets a new 50-unit column
                // in row 0, so three URLs land in columns 0, 1 and 2.
                int rowCount = 0;
                foreach (var url in list)
                {
                    var previewImage = new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        WidthRequest = 50,
                        HeightRequest = 50,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };

                    var frame = new Frame()
                    {
                        Style = (Style)Application.Current.Resources["ItemDetaiFrameStyle"],
                        Content = new StackLayout() { Children = { previewImage } }
                    };

                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    // Each handler captures its own loop url, because a C# foreach variable is
                    // fresh per iteration. A tap moves the "Selected" visual state from the
                    // previously tapped frame to this one and loads this URL into the large
                    // viewer.
                    tapGestureRecognizer.Tapped += (sd, er) =>
                    {
                        if (lastElementSelected != null)
                        {
                            VisualStateManager.GoToState(lastElementSelected, "UnSelected");
                        }

                        VisualStateManager.GoToState((Frame)sd, "Selected");
                        lastElementSelected = (Frame)sd;
                        InitializeUrlDetailUI(url);
                    };

                    frame.GestureRecognizers.Add(tapGestureRecognizer);

                    // YouTube links are checked before the extension, and their preview is the
                    // video's still image from img.youtube.com, built from capture group 1 of
                    // youtubeVideoRegex.
                    var ytMatch = youtubeVideoRegex.Match(url);
                    if (ytMatch.Success)
                    {
                        var videoId = ytMatch.Groups[1].Value;
                        previewImage.Source = $"https://img.youtube.com/vi/{videoId}/0.jpg";
                        gridUrls.ColumnDefinitions.Add(new ColumnDefinition() { Width = 50 });
                        gridUrls.Children.Add(frame, rowCount, 0);
                        rowCount++;
                    }
                    else
                    {
                        // The extension keeps its leading dot and is lowercased before the lookup,
                        // so "photo.JPG" is tested as ".jpg" against imageExtensions.
                        var extension = Path.GetExtension(System.IO.Path.GetFileName(url));
                        if (imageExtensions.Contains(extension.ToLower()))
                        {
                            previewImage.Source = url;
                            gridUrls.ColumnDefinitions.Add(new ColumnDefinition() { Width = 50 });
                            gridUrls.Children.Add(frame, rowCount, 0);
                            rowCount++;
                        }
                        else
                        {
                            // URLs that are neither YouTube links nor known image files get a
                            // preview made by the platform's IThumbnailGenerator service.
                            previewImage.Source = DependencyService.Get<IThumbnailGenerator>().GenerateThumbImage(url, 1);
                            gridUrls.ColumnDefinitions.Add(new ColumnDefinition() { Width = 50 });
                            gridUrls.Children.Add(frame, rowCount, 0);
                            rowCount++;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces whatever slUrlDetail holds with a viewer for one URL. Here the image check runs
        /// before the YouTube check, the reverse of the thumbnail loop.
        /// </summary>
        private void InitializeUrlDetailUI(string url)
        {
            var extension = Path.GetExtension(System.IO.Path.GetFileName(url));
            if (imageExtensions.Contains(extension.ToLower()))
            {
                slUrlDetail.Children.Clear();
                Grid grid = new Grid();
                Image img = new Image()
                {
                    Source = url,
                    Aspect = Aspect.AspectFit,
                };

                // The height follows the page's DetailImageVideoHeight property through a binding,
                // so later changes to it resize the viewer.
                img.SetBinding(Image.HeightRequestProperty, new Binding(nameof(DetailImageVideoHeight), source: this));

                Label loadingLabel = new Label()
                {
                    Text = AppResources.DownloadingImage,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // Image and label share one grid cell, so the downloading text sits over the image
                // and is bound to hide once img.IsLoading turns false.
                loadingLabel.SetBinding(Label.IsVisibleProperty, new Binding(nameof(img.IsLoading), source: img));
                grid.Children.Add(img);
                grid.Children.Add(loadingLabel);

                slUrlDetail.Children.Add(grid);
                // The early return keeps image URLs out of the web view path below.
                return;
            }

            var match = youtubeVideoRegex.Match(url);
            if (match.Success)
            {
                var videoId = match.Groups[1].Value;
                // A matched YouTube link is rewritten to its embed form so the web view plays the
                // video inside the page; other URLs pass through unchanged.
                url = $"https://www.youtube.com/embed/{videoId}";
            }

            slUrlDetail.Children.Clear();
            // IsPDF is false here, unlike the PDF popup, so the control loads the URL as an
            // ordinary page.
            var pdf = new RalriVio.Controls.PdfWebView() { Uri = url, IsPDF = false };
            pdf.SetBinding(PdfWebView.HeightRequestProperty, new Binding(nameof(DetailImageVideoHeight), source: this));
            slUrlDetail.Children.Add(pdf);
        }
        private void InitializeDescriptionUI()
        {
            // A blank or whitespace description leaves the section hidden and adds no label.
            if (!string.IsNullOrWhiteSpace(Item.description))
            {
                Label lbl = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    Text = Item.description
                };

                // Adding at column 0, row 0 assumes this runs once; a second call would stack
                // another label in the same cell.
                gridDescription.Children.Add(lbl, 0, 0);

                slDescription.IsVisible = true;
            }
        }

        private void InitializeNote()
        {
            // Each D detail is rendered twice, once into gridPDFNote and once into
            // gridMobilePDFNote at the same row index, so both layouts hold the same notes and
            // links. Neither grid's visibility is changed here.
            var ittems = Item.item_details.Where(d => d.dtype == "D");
            if (ittems.Any())
            {
                int rowIndex = 0;

                foreach (var ditem_Detail in ittems)
                {
                    Label lblItemD = new Label()
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        Text = ditem_Detail.note
                    };

                    Label clickLabel = new Label()
                    {
                        Text = "View PDF",
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        TextColor = Color.SkyBlue,
                    };

                    TapGestureRecognizer tapGestureRecognizerAndroid = new TapGestureRecognizer();
                    tapGestureRecognizerAndroid.Tapped += async (sd, er) =>
                    {
                        // Both links of a row open the same detail's durl in the PDF popup.
                        await InitComponentForPdfView(ditem_Detail.durl);
                    };

                    clickLabel.GestureRecognizers.Add(tapGestureRecognizerAndroid);
                    gridPDFNote.Children.Add(lblItemD, 0, rowIndex);
                    gridPDFNote.Children.Add(clickLabel, 1, rowIndex);

                    //Mobile
                    Label lblItemDMobile = new Label()
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        Text = ditem_Detail.note
                    };

                    Label clickLabelMobile = new Label()
                    {
                        Text = "View PDF",
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        TextColor = Color.SkyBlue,
                    };

                    TapGestureRecognizer tapGestureRecognizerMobile = new TapGestureRecognizer();
                    tapGestureRecognizerMobile.Tapped += async (sd, er) =>
                    {
                        await InitComponentForPdfView(ditem_Detail.durl);
                    };

                    clickLabelMobile.GestureRecognizers.Add(tapGestureRecognizerMobile);
                    gridMobilePDFNote.Children.Add(lblItemDMobile, 0, rowIndex);
                    gridMobilePDFNote.Children.Add(clickLabelMobile, 1, rowIndex);

                    rowIndex++;
                }
            }

            // The E, F and G groups each restart rowIndex at 0 in their own grid, giving one label
            // per row. Only a non-empty group reveals its section and the shared slNotes
            // container, so slNotes appears if any of the three has entries.
            var itemA = Item.item_details.Where(d => d.dtype == "E");
            if (itemA.Any())
            {
                int rowIndex = 0;
                foreach (var ditem_Detail in itemA)
                {
                    Label lblItemD = new Label()
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        Text = ditem_Detail.note
                    };
                    gridAboutManufacturer.Children.Add(lblItemD, 0, rowIndex);

                    rowIndex++;
                }

                slAboutMnf.IsVisible = true;
                slNotes.IsVisible = true;
            }

            var itemB = Item.item_details.Where(d => d.dtype == "F");
            if (itemB.Any())
            {
                int rowIndex = 0;
                foreach (var ditem_Detail in itemB)
                {
                    Label lblItemD = new Label()
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        Text = ditem_Detail.note
                    };
                    gridHowToUse.Children.Add(lblItemD, 0, rowIndex);

                    rowIndex++;
                }

                slHowToUse.IsVisible = true;
                slNotes.IsVisible = true;
            }

            var itemC = Item.item_details.Where(d => d.dtype == "G");
            if (itemC.Any())
            {
                int rowIndex = 0;
                foreach (var ditem_Detail in itemC)
                {
                    Label lblItemD = new Label()
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        LineBreakMode = LineBreakMode.CharacterWrap,
                        Text = ditem_Detail.note
                    };
                    gridIngredient.Children.Add(lblItemD, 0, rowIndex);

                    rowIndex++;
                }

                slIngredient.IsVisible = true;
                slNotes.IsVisible = true;
            }
        }
        /// <summary>
        /// Opens a PDF URL in a popup. It returns with no popup when the internet check fails, the
        /// URL is blank, or a popup open is already in progress.
        /// </summary>
        private async Task InitComponentForPdfView(string url)
        {
            try
            {
                var internetCheckResult = await Functions.IsInternetAvailableAndShowAlert();
                if (!internetCheckResult)
                {
                    return;
                }

                if (string.IsNullOrWhiteSpace(url))
                {
                    await AlertDialog.ShowWarningDialog("Invalid pdf url");
                    return;
                }

                // The flag blocks repeated taps while the popup is being pushed. It is set only
                // after the earlier returns, so those paths never leave it stuck at true.
                if (IsTappedViewPdf)
                {
                    return;
                }

                IsTappedViewPdf = true;
                Image imgClose = new Image()
                {
                    Style = (Style)Application.Current.Resources["ModalCloseImage"],
                };

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += async (sd, er) =>
                {
                    // The close image pops the topmost popup, which is this one while it is
                    // showing.
                    await PopupNavigation.Instance.PopAsync();
                };
                imgClose.GestureRecognizers.Add(tapGestureRecognizer);

                StackLayout slCheckBox = new StackLayout() { Orientation = StackOrientation.Horizontal, Padding = 5 };
                slCheckBox.Children.Add(new Label() { Text = Item.item_name, Style = (Style)Application.Current.Resources["BoldTextStyle"], FontSize = 18, HorizontalOptions = LayoutOptions.Start });
                slCheckBox.Children.Add(imgClose);
                slCheckBox.BackgroundColor = Color.White;

                PdfWebView pdfView = new PdfWebView()
                {
                    IsPDF = true,
                    IsUrl = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    WidthRequest = 300,
                    HeightRequest = 800,
                    Margin = new Thickness(0, 5, 0, 5),
                };
                // Android sets both Source and Uri and turns on zoom support while hiding the
                // on-screen zoom buttons; other platforms set only Source.
                if (Device.RuntimePlatform == Device.Android)
                {
                    pdfView.Source = url;
                    pdfView.Uri = url;
                    Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WebView.EnableZoomControls(pdfView.On<Xamarin.Forms.PlatformConfiguration.Android>(), true);
                    Xamarin.Forms.PlatformConfiguration.AndroidSpecific.WebView.DisplayZoomControls(pdfView.On<Xamarin.Forms.PlatformConfiguration.Android>(), false);
                }
                else
                {
                    pdfView.Source = url;
                }

                Frame frm = new Frame()
                {
                    Content = new StackLayout()
                    {
                        Children =
                            {
                                slCheckBox,
                                new StackLayout()
                                {
                                    BackgroundColor = Color.White,
                                    Padding = string.IsNullOrEmpty(url) == false ? 0 : 15,
                                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                                    VerticalOptions = LayoutOptions.CenterAndExpand,
                                    Children = { pdfView }
                                }
                            }
                    },
                    BackgroundColor = Color.DarkGray,
                    Margin = 10,
                    Padding = 0
                };

                PopupPage popupPage = new PopupPage()
                {
                    Content = frm,
                    BindingContext = this,
                    CloseWhenBackgroundIsClicked = false
                };

                popupPage.Appearing += async (sd, er) =>
                {
                    // The handler only waits 100 ms and changes nothing.
                    await Task.Delay(100);
                };

                await PopupNavigation.Instance.PushAsync(popupPage);

                // The flag is cleared after PushAsync completes, so another "View PDF" tap can
                // open a new popup.
                IsTappedViewPdf = false;
            }
            catch (Exception ex)
            {
                // Any failure clears the guard so later taps still work, and shows the exception
                // message to the user.
                IsTappedViewPdf = false;
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Sets the span of each grid layout from its parent's current width in 450-unit steps,
        /// with a minimum of 1. The result depends on Width, so it reflects the latest layout pass.
        /// </summary>
        private void CalcColumnCount()
        {
            if (slParentUnitConversion != null)
            {
                double tempColspan = slParentUnitConversion.Width / 450;
                // Widths of 450 or more get one extra column: 1000 gives 2.22 + 1 = 3.22 and a
                // span of 3; 450 gives a span of 2. Below 450, such as 300 giving 0.67, the span
                // falls to 1. Before layout Xamarin.Forms reports Width as -1, which Math.Abs
                // turns into a tiny positive value, also giving a span of 1.
                var totalColspan = tempColspan >= 1 ? Math.Abs(tempColspan) + 1 : Math.Abs(tempColspan);
                if (ucGridItemLayout != null)
                {
                    ucGridItemLayout.Span = (int)(totalColspan >= 1 ? totalColspan : 1);
                }
            }

            if (slItemAssembly != null)
            {
                double tempColspan1 = slItemAssembly.Width / 450;
                // Same calculation as above, applied to the item assembly section and its grid
                // layout.
                var totalColspan1 = tempColspan1 >= 1 ? Math.Abs(tempColspan1) + 1 : Math.Abs(tempColspan1);
                if (iaGridItemLayout != null)
                {
                    iaGridItemLayout.Span = (int)(totalColspan1 >= 1 ? totalColspan1 : 1);
                }
            }
        }
    }
}
