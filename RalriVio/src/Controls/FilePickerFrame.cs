/*
 * A dashed frame that lets the user attach one file, then preview or delete it. The Source string
 * drives the whole control. When Source is empty, the frame shows a tinted attach icon, and a tap
 * opens a file chooser whose name and stream go out through Attached. When Source is set, the
 * Source callback picks an image, PDF or Excel preview, and a tap opens the file: .xlsx goes to
 * the system launcher and other types go to a full-screen popup. The control never sets Source
 * itself, so a preview appears only when the host's Attached handler sets it.
 */
using RalriVio.Behaviors;
using RalriVio.Converters;
using RalriVio.Helpers;
using RalriVio.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Rg.Plugins.Popup.Pages;
using RalriVio.Globals;
using FileInfo = RalriVio.Models.FileInfo;

namespace RalriVio.Controls
{
    public class FilePickerFrame : Frame
    {
        #region Properties
        /// <summary>
        /// Two-way, so a host binding sees Source changes. The callback picks which preview shows
        /// from the file ending alone, compared ordinally ignoring case, so "photo.JPG" counts
        /// as an image.
        /// </summary>
        public static readonly BindableProperty SourceProperty =
           BindableProperty.Create(nameof(Source), typeof(string), typeof(FilePickerFrame), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) =>
           {

               // The cast yields null only if the property is somehow set on another type, and
               // then nothing is touched.
               var control = bindable as FilePickerFrame;

               if (control == null)
                   return;
               else if (string.IsNullOrWhiteSpace(newValue?.ToString()))
               {
                   // Hiding the whole attachment stack is enough here. The image, PDF and Excel
                   // flags keep their old values but stay hidden with their parent, and the
                   // inverse binding brings back the attach icon.
                   control.IsVisibleAttachImage = false;
                   return;
               }
               else
               {
                   control.IsVisibleAttachImage = true;
                   // These null checks guard against the views not being built yet. The
                   // constructor builds them before it returns, so any Source set afterwards finds
                   // them.
                   if (control.attachImage != null && control.attachimage_Grid != null)
                   {
                       // The endings are checked without a dot, and each preview gets its own
                       // test. For example, "scan.PNG" shows the image grid and hides PDF and
                       // Excel, while "report.pdf" shows only the PDF icon. An unlisted ending
                       // such as ".docx" leaves all three hidden while the delete strip still
                       // shows.
                       control.attachImage.IsVisible = control.attachimage_Grid.IsVisible =  newValue.ToString().EndsWith("jpeg", StringComparison.OrdinalIgnoreCase) || newValue.ToString().EndsWith("jpg", StringComparison.OrdinalIgnoreCase) || newValue.ToString().EndsWith("png", StringComparison.OrdinalIgnoreCase);
                   }
                   if (control.attachPdf != null)
                   {
                       control.attachPdf.IsVisible = newValue.ToString().EndsWith("pdf", StringComparison.OrdinalIgnoreCase);
                   }
                   if (control.attachExcel != null)
                   {
                       control.attachExcel.IsVisible = newValue.ToString().EndsWith("xlsx", StringComparison.OrdinalIgnoreCase);
                   }
               }
           });
        #endregion
        /// <summary>
        /// This flag is set for the duration of ShowAttachment, so a second tap during the push
        /// opens no second popup.
        /// </summary>
        private bool IsTappedAttach;
        private bool isVisibleAttachImage;
        /// <summary>
        /// Despite the name, this flag shows or hides the preview stack for every file type. It
        /// raises PropertyChanged because the two stacks in InitializeAttachmentLayout are bound to
        /// it, one directly and one through an inverse converter.
        /// </summary>
        public bool IsVisibleAttachImage
        {
            get => isVisibleAttachImage;
            set
            {
                isVisibleAttachImage = value;
                OnPropertyChanged(nameof(IsVisibleAttachImage));
            }
        }
        /// <summary>
        /// This defaults to true. When false, picking a new file and deleting are both ignored, but
        /// tapping still opens an existing attachment.
        /// </summary>
        private bool isEnableLayout = true;

        public bool IsEnableLayout
        {
            get => isEnableLayout;
            set
            {
                isEnableLayout = value;
                OnPropertyChanged(nameof(IsEnableLayout));
            }
        }

        public string Source { get => (string)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        /// <summary>
        /// Attached receives the chosen file name and stream. Both are null when the chooser
        /// returns no file, and the action is invoked either way.
        /// </summary>
        public Action<string, Stream> Attached;
        /// <summary>
        /// UnAttached is called with null as the first argument and the current Source as the
        /// second.
        /// </summary>
        public Action<string, string> UnAttached;
        #region View definitions
        private Image attachImage;
        private Image attachPdf;
        private Image attachExcel;
        private Grid attachimage_Grid;
        /// <summary>
        /// This flag blocks a second confirmation dialog while one is awaiting an answer.
        /// </summary>
        private bool IsTappedDelete;
        #endregion
        public FilePickerFrame()
        {

            // The "DashFrame" style is read with the dictionary indexer, so it must exist in the
            // application resources when the control is constructed.
            Style = (Style)Xamarin.Forms.Application.Current.Resources["DashFrame"];
            Padding = 0;
            HorizontalOptions = LayoutOptions.Start;
            Margin = 5;
            // The content is built first so the preview fields exist before any Source change
            // reaches the callback.
            Content = InitializeAttachmentLayout();
            var tapGestureRecognizer = new TapGestureRecognizer();

            tapGestureRecognizer.Tapped += async (sd, er) =>
            {
                if (string.IsNullOrWhiteSpace(Source))
                {
                    if (!IsEnableLayout)
                        return;

                    // The list names the allowed categories for the chooser: images, PDF and
                    // Excel.
                    var file =  await FileChooseDialog.ChooseFile(new System.Collections.Generic.List<string> { "img", "pdf", "excel" });
                    Attached?.Invoke(file?.filename, file?.stream);

                }
                else
                {
                    // Excel files skip the popup because ShowAttachment only builds viewers for
                    // images and PDFs.
                    if (Source.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase))
                    {
                        // A blob URL is opened as a URI, and only if the launcher reports it can
                        // open it. Any other Source is treated as a local file path and handed
                        // over as a read-only file.
                        if(Functions.IsBlobUrl(Source))
                        {
                            if (await Launcher.CanOpenAsync(Source))
                            {
                                await Launcher.OpenAsync(Source);
                            }
                        } else
                        {
                            await Launcher.OpenAsync(new OpenFileRequest
                            {
                                File = new ReadOnlyFile(Source)
                            });
                        }

                    }
                    else
                        await ShowAttachment();
                }

            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        private StackLayout InitializeAttachmentLayout()
        {

            // This style is shared by the PDF and Excel icons, which are centred, aspect-fitted
            // and inset by 10.
            var imageStyle = new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = HorizontalOptionsProperty, Value =LayoutOptions.CenterAndExpand},
                    new Setter { Property = VerticalOptionsProperty, Value =LayoutOptions.CenterAndExpand},
                     new Setter { Property = Image.AspectProperty, Value = Aspect.AspectFit },
                    new Setter { Property = MarginProperty, Value = 10 }

                }
            };

            attachPdf = new Image { Source = "pdf.png", Style = imageStyle, IsVisible = false };
            attachExcel = new Image { Source = "excel.png", Style = imageStyle, IsVisible = false };
            // The image's Source is bound to this control's Source, so the preview loads straight
            // from that string.
            attachImage = new Image { WidthRequest = 150, HeightRequest = 150, Aspect = Aspect.AspectFit, Margin = new Thickness(0, 5, 0, 5), IsVisible = false };
            attachImage.SetBinding(Image.SourceProperty, new Binding(nameof(Source), source: this));
            var lblLoading = new Label() { Text = AppResources.DownloadingImage, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand };
            // The label follows the image's IsLoading flag, so the downloading text shows only
            // while the picture loads.
            lblLoading.SetBinding(Label.IsVisibleProperty, new Binding("IsLoading", source: attachImage));

            attachimage_Grid = new Grid { HorizontalOptions = LayoutOptions.CenterAndExpand, IsVisible = false };
            // With a single auto-width column, the image and the loading label share cell 0,0, so
            // the label overlays the picture.
            attachimage_Grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            attachimage_Grid.Children.Add(attachImage);
            attachimage_Grid.Children.Add(lblLoading);

            var icon = new IconView { Source = "trash.png", Foreground = Color.Red, WidthRequest = 30, HeightRequest = 30, Margin = 5, HorizontalOptions = LayoutOptions.CenterAndExpand };
            var deleteLayout = new StackLayout
            {
                Children = { icon },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Spacing = 0,
                BackgroundColor = (Xamarin.Forms.Color.FromHex("#ffb3b3"))
            };
            var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };

            tapGestureRecognizer.Tapped += async (sd, er) =>
            {
                try
                {
                    if (!IsEnableLayout)
                        return;

                    if (IsTappedDelete)
                        return;
                    // The flag is raised before awaiting the dialog, so taps made while the dialog
                    // is open return early.
                    IsTappedDelete = true;

                    // The delete flag is cleared on this path and in the catch, so a throwing
                    // dialog or UnAttached handler does not block later delete taps.
                    if (await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData) == true)
                    {
                        // The preview is hidden here directly, so it disappears even if the host
                        // does not clear Source.
                        IsVisibleAttachImage = false;
                        UnAttached?.Invoke(null, Source);
                    }
                    IsTappedDelete = false;
                }
                catch (Exception ex)
                {
                    IsTappedDelete = false;
                    await AlertDialog.ShowErrorDialog(ex.Message);
                    return;
                }
            };
            deleteLayout.GestureRecognizers.Add(tapGestureRecognizer);
            // The children are stacked in order: image grid, PDF icon, Excel icon, then the red
            // delete strip at the bottom.
            var attachmentLayout = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Spacing = 0, Children = { attachimage_Grid, attachPdf, attachExcel, deleteLayout } };

            attachmentLayout.SetBinding(StackLayout.IsVisibleProperty, new Binding("IsVisibleAttachImage", source: this));
            var addAttachmentIcon = new Image
            {
                Source = "attach_file.png",
                Effects = {
                   new TintImageEffect
                   {
                       TintColor=(Color)Xamarin.Forms.Application.Current.Resources["DisabledColor"]
                   }
                },
            };
            var defaultAttachmentIcon = new StackLayout { VerticalOptions = LayoutOptions.CenterAndExpand, Children = { addAttachmentIcon } };
            // The inverse converter ensures that exactly one of the two stacks, preview or attach
            // icon, is visible at a time.
            defaultAttachmentIcon.SetBinding(StackLayout.IsVisibleProperty, new Binding("IsVisibleAttachImage", source: this, converter: new InverseBoolConverter()));
            return new StackLayout { Children = { attachmentLayout, defaultAttachmentIcon } };
        }
        /// <summary>
        /// Builds a black full-screen popup with a back icon above a viewer chosen by Source's
        /// ending: a pinch-zoom image or a PDF web view. It then pushes the popup without
        /// animation.
        /// </summary>
        private async Task ShowAttachment()
        {

            if (IsTappedAttach)
                return;
            IsTappedAttach = true;
            
            var container = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
            var btnBackButton = new IconView
            {
                Foreground = Xamarin.Forms.Color.White,
                Source = "back.png",
                HeightRequest = 30,
                WidthRequest = 30,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
            };
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (sd, er) =>
            {
              
                // The back icon pops the top popup with animation.
                await PopupNavigation.Instance.PopAsync(true);
            };
           
            btnBackButton.GestureRecognizers.Add(tapGestureRecognizer);
            if (Source.EndsWith("jpeg", StringComparison.OrdinalIgnoreCase) || Source.EndsWith("jpg", StringComparison.OrdinalIgnoreCase) || Source.EndsWith("png", StringComparison.OrdinalIgnoreCase))
            {
                var image = new Image { Aspect = Aspect.AspectFit, Source = Source };
                var innerLayout = new PinchToZoomContainer { Content = image };
                container.Children.Add(innerLayout);
            }
            else if (Source.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
            {
                // The fixed height of 800 gives the web view room inside a stack that would
                // otherwise size it by content.
                var webView = new PdfWebView { IsPDF = true, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, HeightRequest = 800, Margin = new Thickness(0, 5, 0, 5) };
                var webViewLayout = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = 0,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Children = { webView }
                };
                // The web view gets a source only when Functions.IsPDF accepts Source.
                if (Functions.IsPDF(Source))
                {
                    // On Android the path goes through Uri, with IsUrl flagging blob URLs. Zoom is
                    // enabled but its on-screen buttons are hidden, so only pinch zoom works.
                    if (Device.RuntimePlatform == "Android")
                    {
                        webView.Uri = Source;
                        webView.IsUrl = Functions.IsBlobUrl(Source);
                        webView.On<Xamarin.Forms.PlatformConfiguration.Android>().EnableZoomControls(true);
                        webView.On<Xamarin.Forms.PlatformConfiguration.Android>().DisplayZoomControls(false);
                    }
                    else
                    {
                        webView.Source = Source;
                    }
                }

                container.Children.Add(webView);
            }
            var frame = new Frame
            {
                Content = new StackLayout { Spacing = 10, Children = { btnBackButton, container } },

                BackgroundColor = Color.Black,
                Padding = 10,
                CornerRadius = 0
            };

            // With background taps ignored, the back icon is the way out of the popup.
            var dialogPage = new PopupPage
            {
                Content = frame,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            await PopupNavigation.Instance.PushAsync(dialogPage, false);

            // The guard is cleared once the push call completes, so later taps can open a new
            // popup.
            IsTappedAttach = false;
        }
    }

}
