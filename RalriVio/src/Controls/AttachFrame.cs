/*
 * Builds an image-attachment frame with two display modes, driven by its own bindable properties.
 * With no AttachImageSource it shows an add-image placeholder, and a tap on the frame runs the
 * file chooser and hands the picked stream to Attached. With an image it shows the picture with
 * edit and delete icons, and a tap opens a full-screen zoomable popup. Setting IsJustShowImage
 * swaps the small preview for a pinch-zoom view of JustShowImageSource and strips the frame's
 * chrome. Every inner binding uses this control as its source, so the host page's BindingContext
 * does not affect them.
 */
using RalriVio.Converters;
using RalriVio.Resources;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class AttachFrame : Frame
    {
        /// <summary>
        /// Guards for the async tap handlers. Each is set before the first await and cleared when
        /// its handler ends, so a second tap in the meantime returns early. Edit and delete each
        /// check both the edit and the delete flag.
        /// </summary>
        private bool IsTappedAttachImage = false;
        private bool IsTappedEdit = false;
        private bool IsTappedDelete = false;

        /// <summary>
        /// Starts true. When false, the frame tap and the edit and delete icons do nothing, but a
        /// tap on a shown image still opens the popup.
        /// </summary>
        private bool isEnableLayout = true;
        /// <summary>
        /// Chooses which half of the layout is visible: true shows the image block and false shows
        /// the add-image placeholder. Both image-source change handlers overwrite it, so whichever
        /// source changed last decides.
        /// </summary>
        private bool isVisibleAttachImage;
        private bool isJustShowImage;
        /// <summary>
        /// Attached gets the chooser's stream, or null when the chooser result is null. In this
        /// control UnAttached is only invoked with null, after a confirmed delete.
        /// </summary>
        public Action<Stream> Attached;
        public Action<Stream> UnAttached;

        public bool IsVisibleAttachImage
        {
            get
            {
                return isVisibleAttachImage;
            }
            set
            {
                isVisibleAttachImage = value;
                OnPropertyChanged(nameof(IsVisibleAttachImage));
            }
        }

        public bool IsEnableLayout
        {
            get
            {
                return isEnableLayout;
            }
            set
            {
                isEnableLayout = value;
                OnPropertyChanged(nameof(IsEnableLayout));
            }
        }

        /// <summary>
        /// Only the true branch restyles the frame. Setting the property back to false keeps the
        /// zero padding, the white border and the fill layout. WidthRequest -1 drops the 150 width
        /// set in the constructor.
        /// </summary>
        public bool IsJustShowImage
        {
            get
            {
                return isJustShowImage;
            }
            set
            {
                isJustShowImage = value;
                if (isJustShowImage)
                {
                    HasShadow = false;
                    BackgroundColor = Color.White;
                    BorderColor = Color.White;
                    Padding = 0;
                    Margin = 0;
                    HorizontalOptions = LayoutOptions.FillAndExpand;
                    VerticalOptions = LayoutOptions.FillAndExpand;
                    WidthRequest = -1;
                }
                OnPropertyChanged(nameof(IsJustShowImage));
            }
        }

        /// <summary>
        /// A null or empty source hides the image block. For example, assigning null after an image
        /// sets IsVisibleAttachImage to false and brings the placeholder back. The handler runs
        /// only when the stored value actually changes, and under the TwoWay default, writes made
        /// inside the control flow back to a bound source.
        /// </summary>
        public static readonly BindableProperty AttachImageSourceProperty =
            BindableProperty.Create(
                propertyName: "AttachImageSource",
                returnType: typeof(ImageSource),
                declaringType: typeof(AttachFrame),
                defaultValue: null,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged:(bindable, oldValue, newValue) =>
                {
                    var b = bindable as AttachFrame;
                    if (b == null)
                        return;
                    var imageSource = newValue as ImageSource;
                    if (imageSource == null || imageSource.IsEmpty)
                    {
                        b.IsVisibleAttachImage = false;
                        return;
                    }
                    b.IsVisibleAttachImage = true;
                }
            );

        /// <summary>
        /// Shares the visibility flag with AttachImageSource. In just-show mode the pinch-zoom
        /// block therefore appears only once this source is non-empty.
        /// </summary>
        public static readonly BindableProperty JustShowImageSourceProperty =
           BindableProperty.Create(
               propertyName: "JustShowImageSource",
               returnType: typeof(ImageSource),
               declaringType: typeof(AttachFrame),
               defaultValue: null,
               defaultBindingMode: BindingMode.TwoWay,
               propertyChanged: (bindable, oldValue, newValue) =>
               {
                   var b = bindable as AttachFrame;
                   if (b == null)
                       return;
                   var imageSource = newValue as ImageSource;
                   if (imageSource == null || imageSource.IsEmpty)
                   {
                       b.IsVisibleAttachImage = false;
                       return;
                   }
                   b.IsVisibleAttachImage = true;
               }
           );

        public ImageSource AttachImageSource
        {
            get { return (ImageSource)GetValue(AttachImageSourceProperty); }
            set { SetValue(AttachImageSourceProperty, value); }
        }

        public ImageSource JustShowImageSource
        {
            get { return (ImageSource)GetValue(JustShowImageSourceProperty); }
            set { SetValue(JustShowImageSourceProperty, value); }
        }

        public AttachFrame()
        {
            // The resource lookups need Application.Current to exist, with DashFrame and the other
            // style keys defined, before any AttachFrame is created.
            Style = (Style)Application.Current.Resources["DashFrame"];
            Padding = 10;
            HorizontalOptions = LayoutOptions.Start;
            WidthRequest = 150;
            Margin = new Thickness(0, 5, 0, 5);
            Content = InitializeAttachmentLayout();

            var attachmentFrameTap = new TapGestureRecognizer();
            attachmentFrameTap.Tapped += async (sd, er) =>
            {
                // The branch is chosen on each tap from the current source: an empty source means
                // pick a file, and anything else means view it.
                if (AttachImageSource == null || AttachImageSource.IsEmpty)
                {
                    if (!IsEnableLayout) return;
                    var res = await FileChooseDialog.ChooseFile(new System.Collections.Generic.List<string>() { "img" });
                    // The control never sets AttachImageSource itself, so the Attached subscriber
                    // must assign it for the preview to appear.
                    Attached?.Invoke(res?.stream);
                }
                else if (AttachImageSource != null && !AttachImageSource.IsEmpty)
                {
                    // This path skips the IsEnableLayout check, so viewing still works on a
                    // disabled frame.
                    await OpenZoomableAttachImagePopup();
                }
            };
            GestureRecognizers.Add(attachmentFrameTap);
        }

        /// <summary>
        /// Builds the whole content tree once. Its parts are shown and hidden only through bindings
        /// on IsJustShowImage and IsVisibleAttachImage.
        /// </summary>
        private StackLayout InitializeAttachmentLayout()
        {
            var attachmentLabel = new Label { Text = AppResources.Attachment, Style = (Style)Application.Current.Resources["fLabel"] };
            // Bound to this control through InverseBoolConverter, so the caption shows only
            // outside just-show mode.
            attachmentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsJustShowImage", BindingMode.Default, new InverseBoolConverter(), null, null, this));

            var attachmentImage = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 150,
                HeightRequest = 150,
                Aspect = Aspect.AspectFit
            };
            attachmentImage.SetBinding(Image.SourceProperty, new Binding("AttachImageSource", BindingMode.Default, null, null, null, this));
            var lbDwdImage = new Label { Text = AppResources.DownloadingImage, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand };
            // The binding source is the Image itself, so the downloading text follows that Image's
            // IsLoading and sits over it in the same grid cell.
            lbDwdImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", BindingMode.Default, null, null, null, attachmentImage));


            var gridLb = new Grid()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children = { attachmentImage, lbDwdImage }
            };

            // gridLb and imageAttachmentLayout bind to IsJustShowImage with opposite sense, so
            // only one of the two previews is visible at a time.
            gridLb.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsJustShowImage", BindingMode.Default, new InverseBoolConverter(), null, null, this));

            var imgJustShow = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit
            };
            imgJustShow.SetBinding(Image.SourceProperty, new Binding("JustShowImageSource", BindingMode.Default, null, null, null, this));
            var lbDwdImage2 = new Label { Text = AppResources.DownloadingImage, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.CenterAndExpand };
            lbDwdImage2.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading", BindingMode.Default, null, null, null, imgJustShow));

            var gridLb2 = new Grid() {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children = { imgJustShow, lbDwdImage2 }
            };

            var zoomAbleImage = new PinchToZoomContainer()
            {
                Content = gridLb2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var imageAttachmentLayout = new StackLayout()
            {
                Children = { zoomAbleImage },
                Padding = 5,
                Margin = new Thickness(0, 0, 0, 30),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            imageAttachmentLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsJustShowImage", BindingMode.Default, null, null, null, this));

            var editAttachmentImage = new Image() { Source = "edit.png", WidthRequest = 30, HeightRequest = 30 };
            var editAttachmentImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            editAttachmentImageTap.Tapped += async (sd, er) =>
             {

                 // The flag is set before the chooser is awaited, so a second edit or delete tap
                 // while the picker is open returns here.
                 if (!IsEnableLayout || IsTappedEdit || IsTappedDelete) return;
                 IsTappedEdit = true;
                 try
                 {
                     var res = await FileChooseDialog.ChooseFile(new System.Collections.Generic.List<string>() { "img" });
                     Attached?.Invoke(res?.stream);
                 }
                 catch (Exception e)
                 {
                     // Exceptions from the chooser or from the Attached callback end up here as an
                     // error dialog and do not escape the async void handler.
                     await AlertDialog.ShowErrorDialog(e.Message);
                 }
                 finally
                 {
                     // The reset runs even if the picker or the callback throws.
                     IsTappedEdit = false;
                 }
             };
            editAttachmentImage.GestureRecognizers.Add(editAttachmentImageTap);

            var deleteAttachmentImage = new IconView() { Source = "trash.png", Foreground = Color.Red, WidthRequest = 35, HeightRequest = 35 };
            var deleteAttachmentImageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            deleteAttachmentImageTap.Tapped += async (sd, er) =>
            {
                try
                {
                    // The guard sits inside the try but before the flag is set, so an early return
                    // leaves both flags unchanged.
                    if (!IsEnableLayout || IsTappedEdit || IsTappedDelete) return;
                    IsTappedDelete = true;
                    // Declining the confirmation only clears the flag below and changes nothing
                    // else.
                    if (await AlertDialog.ShowConfirmationDialog(AppResources.DeleteImage))
                    {
                        IsVisibleAttachImage = false;
                        // Clearing the source also runs its change handler, and under the TwoWay
                        // default it pushes null to any bound source.
                        AttachImageSource = null;
                        UnAttached?.Invoke(null);

                    }
                    IsTappedDelete = false;
                }
                catch (Exception e)
                {
                    // When the dialog or the callback throws, IsTappedDelete is cleared so later
                    // delete and edit taps still work.
                    IsTappedDelete = false;
                    await AlertDialog.ShowErrorDialog(e.Message);
                }
            };
            deleteAttachmentImage.GestureRecognizers.Add(deleteAttachmentImageTap);
            // The edit and delete icons have no binding of their own, so they show whenever
            // attachImageLayout does, in either mode.
            var buttonImagesAttachmentlayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                Children = { editAttachmentImage, deleteAttachmentImage },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 15,
                Padding = new Thickness(0, 10, 0, 5)
            };

            var attachImageLayout = new StackLayout()
            {
                Spacing = 0,
                Children =
                {
                    gridLb,
                    imageAttachmentLayout,
                    buttonImagesAttachmentlayout
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Visible while an image source is set; attachContent below uses the inverse of the
            // same flag.
            attachImageLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleAttachImage", BindingMode.Default, null, null, null, this));

            var addImageContent = new Image { Source = "add_image.png", WidthRequest = 100, HeightRequest = 100 };

            var attachContent = new StackLayout { Children = { addImageContent }, VerticalOptions = LayoutOptions.CenterAndExpand };
            attachContent.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleAttachImage", BindingMode.Default, new InverseBoolConverter(), null, null, this));

            var mainLayout = new StackLayout { Children = { attachmentLabel, attachImageLayout, attachContent } };

            return mainLayout;
        }

        /// <summary>
        /// IsTappedAttachImage is cleared once the push finishes, not when the popup closes. It
        /// only blocks taps that arrive while the push is in progress.
        /// </summary>
        private async Task OpenZoomableAttachImagePopup()
        {
            if (IsTappedAttachImage) return;
            IsTappedAttachImage = true;
            var backButton = new IconView { Foreground = Color.White, Source = "back.png", HeightRequest = 30, WidthRequest = 30, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start };
            var backButtonTap = new TapGestureRecognizer();
            backButtonTap.Tapped += async (sd, er) =>
            {
                // Pops the top-most popup, which is this one while it is open.
                await PopupNavigation.Instance.PopAsync();
            };
            backButton.GestureRecognizers.Add(backButtonTap);

            var attachmentImage = new Image
            {
                Aspect = Aspect.AspectFit,
            };
            // Bound to this control's AttachImageSource, so replacing or clearing the source while
            // the popup is open updates the picture.
            attachmentImage.SetBinding(Image.SourceProperty, new Binding("AttachImageSource", BindingMode.Default, null, null, null, this));
            var attachmentImageZoomable = new PinchToZoomContainer()
            {
                Content = attachmentImage,
            };
            var attachmentLayout = new StackLayout()
            {
                Children = { attachmentImageZoomable },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var mainFrame = new Frame()
            {
                Content = new StackLayout()
                {
                    Spacing = 10,
                    Children = { backButton, attachmentLayout }
                },
                BackgroundColor = Color.Black,
                Padding = 10,
                CornerRadius = 0
            };

            // With CloseWhenBackgroundIsClicked false, the back icon is the on-screen way to leave
            // the popup.
            var attachmentPopup = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = mainFrame,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };

            // The false argument pushes without animation.
            await PopupNavigation.Instance.PushAsync(attachmentPopup, false);
            IsTappedAttachImage = false;
        }
    }
}
