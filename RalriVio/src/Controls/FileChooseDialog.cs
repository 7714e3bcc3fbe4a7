/*
 * Builds a popup with a Camera tile and a File tile and returns the chosen attachment as a
 * Models.FileInfo holding a file name and a stream, or null. ChooseFile pushes the popup and
 * awaits a TaskCompletionSource kept in a static field. The close image and both tile handlers
 * complete it, and each tile first pops the popup before opening the camera or the file picker.
 * Images from either source go through AttachReduceImageSize, while PDF and xlsx streams are
 * returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using RalriVio.Globals;
using RalriVio.Models;
using Plugin.Media;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class FileChooseDialog
    {
        /// <summary>
        /// Set when ChooseFile starts and cleared when the popup disappears. While it is set,
        /// further ChooseFile calls return null at once.
        /// </summary>
        private static bool IsFileChooseOpening = false;
        /// <summary>
        /// Invoked from the popup's Appearing handler when it is non-null.
        /// </summary>
        private static Action DialogAppearing { get; set; }

        /// <summary>
        /// accessFileType takes the tokens "img", "pdf" and "excel", which only decide the MIME
        /// types offered by the file picker. The returned task finishes when one of the handlers
        /// below sets a result on tcs.
        /// </summary>
        public static async Task<Models.FileInfo> ChooseFile(List<string> accessFileType)
        {
            if (IsFileChooseOpening)
            {
                return null;
            }
            IsFileChooseOpening = true;
            // A new source for each dialog. The handlers use TrySetResult, so only the first
            // result counts and later ones are ignored.
            tcs = new TaskCompletionSource<Models.FileInfo>();

            var headerTopDivider = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var headerBottomDivider = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            var closeDialogImage = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var closeDialogImageTapGestureRecognizer = new TapGestureRecognizer();
            // Removes the popup and ends the call with null, the same result as a cancelled
            // choice.
            closeDialogImageTapGestureRecognizer.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
                tcs.TrySetResult(null);
            };
            closeDialogImage.GestureRecognizers.Add(closeDialogImageTapGestureRecognizer);

            var headerLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label{Text="Attach File", FontSize=18,Style=(Style)Application.Current.Resources["BoldTextStyle"]},
                    closeDialogImage
                }
            };

            Image cameraIcon = new Image
            {
                Source = "camera.png",
                WidthRequest = 40,
                HeightRequest = 40,
            };
            
            Label cameraLabel = new Label
            {
                Text = "Camera",
                Style = (Style)Application.Current.Resources["TextStyle"],
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // The icon sits in an auto-sized top row and the label in the star row below it. The
            // File tile uses the same layout.
            var cameraIconLayout = new Grid
            {
                Padding = 10,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star},
                },
                Children = {
                    {cameraIcon, 0, 0},
                    {cameraLabel ,0, 1}
                }
            };

            var cameraFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["DashFrame"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = cameraIconLayout
            };
            var cameraFrameGestureRecognizer = new TapGestureRecognizer();
            // isBusy is static and shared with the File tile, so a tap on either tile is ignored
            // while another tap is still being handled. The finally block clears it whatever the
            // outcome.
            cameraFrameGestureRecognizer.Tapped += async (sd, er) =>
            {
                if (isBusy)
                    return;
                isBusy = true;
                try
                {
                    // Highlights the tile, then pops the popup before the camera opens. Popping
                    // fires Disappearing, which clears IsFileChooseOpening.
                    cameraFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                    await PopupNavigation.Instance.PopAsync(true);
                    await CrossMedia.Current.Initialize();
                    // No camera, or no photo support, shows a message and ends the call with null.
                    if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                    {
                        await AlertDialog.ShowInformationDialog(":(No Camera available.)");
                        tcs.TrySetResult(null);
                        return;
                    }
                    var file = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions { });
                    // A null file means no photo came back, so the call ends with null.
                    if (file == null)
                    {
                        tcs.TrySetResult(null);
                        return;
                    }
                    // Reduced image stream. If the reduction gives null, the FileInfo carries a
                    // null stream.
                    Stream stream = await AttachReduceImageSize(file.GetStream());
                    // The name comes from the current local time, not from the captured file:
                    // "IMG_" plus a two-digit year, month and day, an underscore, hours, minutes
                    // and seconds, then ".jpg".
                    tcs.TrySetResult(new RalriVio.Models.FileInfo
                    {
                        filename = "IMG_" + DateTime.Now.ToString("yyMMdd_HHmmss") + ".jpg",
                        stream = stream
                    });
                }
                catch (Exception ex)
                {
                    // Any exception from the camera steps is shown as an error and ends the call
                    // with null, so the awaiting caller still gets a result.
                    await AlertDialog.ShowErrorDialog(ex.Message);
                    tcs.TrySetResult(null);
                }
                finally
                {
                    isBusy = false;
                }

            };
            cameraFrame.GestureRecognizers.Add(cameraFrameGestureRecognizer);

            Image attachIcon = new Image
            {
                Source = "document.png",
                WidthRequest = 40,
                HeightRequest = 40,
            };

            Label attachIconLabel = new Label
            {
                Text = "File",
                Style = (Style)Application.Current.Resources["TextStyle"],
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };


            var attachIconLayout = new Grid
            {
                Padding = 10,
                ColumnSpacing = 0,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star},
                },
                Children = {
                    {attachIcon, 0, 0},
                    {attachIconLabel ,0, 1}
                }
            };

            var attachFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["DashFrame"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = attachIconLayout
            };
            var attachFrameGestureRecognizer = new TapGestureRecognizer();
            attachFrameGestureRecognizer.Tapped += async (sd, er) =>
            {
                if (isBusy)
                    return;
                isBusy = true;
                try
                {
                    try
                    {
                        attachFrame.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
                        await PopupNavigation.Instance.PopAsync(true);
                        // Maps tokens to MIME types: img adds three image types, pdf adds one, and
                        // excel adds the xlsx type. Any other token adds nothing.
                        List<string> fileAccessTypeList = new List<string>();
                        if (accessFileType.Contains("img"))
                        {
                            fileAccessTypeList.Add("image/jpeg");
                            fileAccessTypeList.Add("image/png");
                            fileAccessTypeList.Add("image/jpg");
                        }
                        if (accessFileType.Contains("pdf"))
                        {
                            fileAccessTypeList.Add("application/pdf");
                        }
                        if (accessFileType.Contains("excel"))
                        {
                            fileAccessTypeList.Add("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                        }
                        // The type filter is given only for Android.
                        FilePickerFileType customFileType =
                            new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
                            {
                                { DevicePlatform.Android, fileAccessTypeList }, // Android
                            });
                        var result = await FilePicker.PickAsync(new PickOptions
                        {
                            FileTypes = customFileType
                        });
                        // Null means the picker closed without a choice.
                        if (result == null)
                        {
                            tcs.TrySetResult(null);
                            return;
                        }
                        Stream stream = await result.OpenReadAsync();
                        // filter image
                        if (result.FileName.EndsWith("jpg", StringComparison.OrdinalIgnoreCase) || result.FileName.EndsWith("jpeg", StringComparison.OrdinalIgnoreCase) || result.FileName.EndsWith("png", StringComparison.OrdinalIgnoreCase))
                        {
                            // The image check looks at the file-name ending and ignores case, so
                            // photo.PNG is reduced just like photo.png. The picked file's own name
                            // is kept.
                            Stream uploadStream = await AttachReduceImageSize(stream);
                            tcs.TrySetResult(new RalriVio.Models.FileInfo
                            {
                                filename = result.FileName,
                                stream = uploadStream
                            });
                        }
                        else if (result.FileName.EndsWith("pdf", StringComparison.Ordinal) || result.FileName.EndsWith("xlsx", StringComparison.Ordinal))
                        {
                            // This branch compares endings case-sensitively, so report.pdf is
                            // returned while report.PDF falls through to the null result below.
                            // The stream is returned unreduced.
                            tcs.TrySetResult(new RalriVio.Models.FileInfo
                            {
                                filename = result.FileName,
                                stream = stream
                            });
                        }
                        else
                        {
                            // Any other ending ends the call with null.
                            tcs.TrySetResult(null);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from the picker or from opening the stream are shown and end the
                        // call with null.
                        await AlertDialog.ShowErrorDialog(ex.Message);
                        tcs.TrySetResult(null);
                    }

                }
                finally
                {
                    isBusy = false;
                }

            };
            attachFrame.GestureRecognizers.Add(attachFrameGestureRecognizer);

            // The two tiles share the first row, in two columns of equal star width.
            var frameGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition{Height=GridLength.Auto},
                    new RowDefinition{Height=GridLength.Auto},
                    new RowDefinition{Height=GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width=GridLength.Star},
                    new ColumnDefinition{Width=GridLength.Star},
                },
                Children =
                {
                    { cameraFrame,0,0},
                    { attachFrame,1,0}
                }
            };

            var contentLayout = new StackLayout { Padding = 10, Children = { frameGrid } };

            var dialogFrame = new Frame
            {
                Content = new StackLayout
                {
                    Children = {
                        headerLayout, headerTopDivider, contentLayout
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 300,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };


            // Background taps do not close the popup, so it is dismissed through the close image
            // or a tile.
            var popupPage = new PopupPage()
            {
                Content = dialogFrame,
                CloseWhenBackgroundIsClicked = false
            };

            popupPage.Appearing += (sd, er) =>
            {
                if (DialogAppearing != null)
                {
                    DialogAppearing();
                }
            };
            // Clearing the flag here lets a new ChooseFile start as soon as this popup leaves the
            // screen.
            popupPage.Disappearing += (sd, er) =>
            {
                IsFileChooseOpening = false;
            };

            // Pushed without animation. The method then waits on tcs until a handler sets a
            // result.
            await PopupNavigation.Instance.PushAsync(popupPage, false);

            return await tcs.Task;

        }
        /// <summary>
        /// Delegates to Functions.ReduceUploadImageSize and passes a null from it on as null.
        /// </summary>
        private static async Task<Stream> AttachReduceImageSize(Stream stream)
        {
            Stream uploadStream = await Functions.ReduceUploadImageSize(stream);
            if (uploadStream == null)
            {
                return null;
            }
            return uploadStream;
        }
        /// <summary>
        /// Static, so one flag is shared by both tile handlers across every dialog.
        /// </summary>
        private static bool isBusy;
        /// <summary>
        /// Replaced by each ChooseFile call. The handlers read the field when they run, so they
        /// complete whichever source is current at that time.
        /// </summary>
        private static TaskCompletionSource<Models.FileInfo> tcs;
    }
}
