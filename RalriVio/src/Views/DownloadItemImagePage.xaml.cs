/*
 * Downloads item images into a local app-data folder, shows progress, and then either finishes or
 * offers a retry or a list of the items that failed. OnAppearing loads every image URL and item
 * through DataManager. DownloadItemImage_Clicked drops URLs whose file names already exist in the
 * folder and hands each remaining URL to the IDownloader. Each completion raises OnFileDownloaded,
 * which updates the counters and progress bar and forwards to Downloaded through the downloaded
 * delegate. Once successes plus errors equal the batch size, Downloaded either closes the popup or
 * calls RetryErrorImageFile, which starts a new batch of failed URLs or shows the failed items.
 * SuccessCount, ErrorCount, IsDownloading and ImageUrlList are shared by all these handlers, and
 * ResetUI clears the counters before each batch starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using RalriVio.Models;
using RalriVio.Services;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Resources;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadItemImagePage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Obtained from DependencyService; its OnFileDownloaded event is the only way completions
        /// reach this page, and ConfirmNavigation unsubscribes from it.
        /// </summary>
        IDownloader FileDownloader;
        /// <summary>
        /// Stays null until failed items first need showing; RetryErrorImageFile checks it so the
        /// header and list are added to the layout only once.
        /// </summary>
        CollectionView collectionView;
        /// <summary>
        /// Completions in the current batch; their sum reaching ImageUrlList.Count is what
        /// Downloaded treats as the end of the batch.
        /// </summary>
        int SuccessCount, ErrorCount;
        /// <summary>
        /// IsDownloading blocks the back button and a second start; IsInitialized stops OnAppearing
        /// from reloading after a load; isBusy and isBackTapped stop their handlers re-entering
        /// while they await.
        /// </summary>
        bool IsDownloading = false, IsInitialized = false, isBusy = false, isBackTapped = false;

        /// <summary>
        /// Reset to null before each batch, then given one handler, so Downloaded runs once per
        /// file rather than once per earlier batch.
        /// </summary>
        Action<bool, string> downloaded;

        /// <summary>
        /// Every item, used to turn failed item ids back into rows for the failed-item list.
        /// </summary>
        List<ItemSync> AllItemList;
        /// <summary>
        /// Full URL set from DataManager; ImageUrlList holds only the subset being downloaded in
        /// the current batch.
        /// </summary>
        List<string> AllImageUrlList;

        /// <summary>
        /// Ids parsed from failed file names, matched against ItemSync.itemid in
        /// RetryErrorImageFile.
        /// </summary>
        List<Guid> ErrorItemIdList;

        /// <summary>
        /// URLs of the running batch and the denominator for progress; OnPropertyChanged(null)
        /// tells bindings that every property may have changed.
        /// </summary>
        public List<string> ImageUrlList
        {
            get => imageUrlList;
            set
            {
                imageUrlList = value;
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// ItemsSource of the failed-item CollectionView; assigning a new list through this setter
        /// is what refreshes that binding.
        /// </summary>
        public List<ItemSync> ErrorItemList
        {
            get => errorItemList;
            set
            {
                errorItemList = value;
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// Cached images live here, and an image counts as already downloaded when a file with the
        /// same file name as its URL is present.
        /// </summary>
        string PathToItemImageUrlsFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), Variables.LocalItemImageUrlFolderName);

        /// <summary>
        /// BindingContext is this page, so the CollectionView's binding to ErrorItemList resolves
        /// against the property above.
        /// </summary>
        public DownloadItemImagePage()
        {
            InitializeComponent();

            ImageUrlList = new List<string>();
            AllImageUrlList = new List<string>();

            AllItemList = new List<ItemSync>();

            ErrorItemList = new List<ItemSync>();
            ErrorItemIdList = new List<Guid>();

            FileDownloader = DependencyService.Get<IDownloader>();
            FileDownloader.OnFileDownloaded += FileDownloader_OnFileDownloaded;

            BindingContext = this;
        }

        /// <summary>
        /// Returning true consumes the hardware back press while downloading, leaving Back_Tapped
        /// and its cancel confirmation as the way out.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (IsDownloading)
            {
                return true;
            }
            return base.OnBackButtonPressed();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Only the first appearance, or one after a failed load, fetches the lists.
            if (IsInitialized)
            {
                return;
            }
            try
            {
                // InitializeItemImageUrl is async void, so it is not awaited. It handles its own
                // failures and clears IsInitialized so the lists load again on the next appearance.
                IsInitialized = true;
                InitializeItemImageUrl();
            }
            catch (Exception exception)
            {
                await AlertDialog.ShowErrorDialog(exception.Message);
            }
        }

        /// <summary>
        /// Runs once per file the downloader finishes, whether saved or failed, and drives the
        /// progress display.
        /// </summary>
        async void FileDownloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            try
            {
                if (e.FileSaved)
                {
                    SuccessCount++;

                    // Fraction for the bar, rounded to two places: 3 saved of 8 gives 0.375, shown
                    // as 0.38.
                    var progress = ImageUrlList.Count == 0 ? 0 : Math.Round((double)SuccessCount / ImageUrlList.Count, 2);
                    styledProgressBar.ProgressTo(progress, 500, Easing.Linear).SafeFireAndForget(false);
                    lblTotal.Text = SuccessCount.ToString() + " / " + ImageUrlList.Count.ToString();
                    // Integer division truncates, so the same 3 of 8 shows 37 % while the bar sits
                    // at 0.38.
                    var percentage = ImageUrlList.Count == 0 ? 0 : (SuccessCount * 100) / ImageUrlList.Count;
                    lblPercentage.Text = percentage.ToString() + " %";
                }
                else
                {
                    ErrorCount++;
                    // Only URLs whose file name without extension is a Guid add to
                    // ErrorItemIdList; others still raise ErrorCount.
                    if (e.FileUrl != null && Guid.TryParse(Path.GetFileNameWithoutExtension(e.FileUrl), out Guid itemid))
                    {
                        ErrorItemIdList.Add(itemid);
                    }
                }

                // Forwarded after the counters change, so Downloaded sees this file already
                // counted.
                downloaded?.Invoke(e.FileSaved, e.FileUrl);
            }
            catch (Exception exception)
            {
                await AlertDialog.ShowErrorDialog(exception.Message);
            }
        }

        /// <summary>
        /// Starts a batch: checks connectivity and storage permission, builds the list of missing
        /// images, locks the buttons, then queues every URL with the downloader.
        /// </summary>
        async void DownloadItemImage_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!await Functions.IsInternetAvailableAndShowAlert())
                {
                    return;
                }

                if (!await Functions.CheckPermissionStatus<Permissions.StorageWrite>())
                {
                    if (!await Functions.RequestPermission<Permissions.StorageWrite>())
                    {
                        return;
                    }
                }

                // With no URLs loaded yet, nothing is queued and a toast explains there are no
                // images.
                if (AllImageUrlList.Count > 0)
                {
                    ImageUrlList.Clear();
                    if (Directory.Exists(PathToItemImageUrlsFolder))
                    {
                        var savedImageFileList = Directory.GetFiles(PathToItemImageUrlsFolder, "*")?.Select(iurl => Path.GetFileName(iurl));
                        if (savedImageFileList != null && savedImageFileList.Any())
                        {
                            // Matching is on file name only: a URL ending in abc.jpg is skipped
                            // when abc.jpg already exists in the folder.
                            var imgUrlsForDownload = AllImageUrlList.Where(d => !savedImageFileList.Contains(Path.GetFileName(d)));
                            if (imgUrlsForDownload == null || !imgUrlsForDownload.Any())
                            {
                                DependencyService.Get<IToast>().LongAlert("Images are already downloaded.");
                                return;
                            }
                            ImageUrlList.AddRange(imgUrlsForDownload);
                        }
                        else
                        {
                            ImageUrlList.AddRange(AllImageUrlList);
                        }
                    }
                    else
                    {
                        ImageUrlList.AddRange(AllImageUrlList);
                    }

                    // A tap during a running batch ends here, so no second set of downloads is
                    // queued.
                    if (IsDownloading)
                    {
                        return;
                    }
                    IsDownloading = true;
                    // Cleared so failed ids from an earlier batch don't appear in this batch's
                    // failed list.
                    ErrorItemIdList.Clear();
                    slProgress.IsVisible = true;
                    ResetUI();
                    CreateDirectory();
                    btnDownload.Text = "Downloading...";
                    btnDownload.IsEnabled = btnCashClear.IsEnabled = false;
                    // Awaiting yields control, letting the changed button and progress panel
                    // render before the downloads are queued.
                    await Task.Delay(50);
                    downloaded = null;
                    downloaded += (fileSaved, fileUrl) => Downloaded(fileSaved, fileUrl);
                    foreach (var fileUrl in ImageUrlList)
                    {
                        // Not awaited; each result comes back later through
                        // FileDownloader_OnFileDownloaded.
                        FileDownloader.DownloadFile(fileUrl, PathToItemImageUrlsFolder);
                    }
                }
                else
                {
                    DependencyService.Get<IToast>().LongAlert(AppResources.NoItemImagesToDownload);
                }
            }
            catch (Exception exception)
            {
                await AlertDialog.ShowErrorDialog(exception.Message);
                // After a failure the page returns to idle so the user can start again.
                IsDownloading = false;
                btnDownload.Text = "Download";
                btnDownload.IsEnabled = btnCashClear.IsEnabled = true;
            }
        }

        /// <summary>
        /// Deletes every cached image file and resets progress, failed items and the preview,
        /// guarded by isBusy against a second tap.
        /// </summary>
        async void CacheClear_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            try
            {
                if (!await Functions.CheckPermissionStatus<Permissions.StorageWrite>())
                {
                    if (!await Functions.RequestPermission<Permissions.StorageWrite>())
                    {
                        return;
                    }
                }

                // No folder means nothing is cached, so the cleared message is shown straight
                // away.
                if (!Directory.Exists(PathToItemImageUrlsFolder))
                {
                    DependencyService.Get<IToast>().LongAlert(AppResources.CacheClear);
                    return;
                }
                var imglist = Directory.GetFiles(PathToItemImageUrlsFolder, "*");
                if (imglist.Length > 0)
                {
                    await AlertDialog.ShowLoading("Cache Clearing...");

                    try
                    {
                        foreach (var g in imglist)
                        {
                            // Each path is checked again before deleting, since files may change
                            // between listing and deleting.
                            if (File.Exists(g))
                            {
                                File.Delete(g);
                            }
                        }

                        // The downloader's failed URLs and the failed items are dropped too, so no
                        // later retry refers to deleted images.
                        FileDownloader.ClearErrorImageUrlList();
                        ErrorItemList.Clear();
                        ResetUI();
                        slProgress.IsVisible = false;
                        slErrorItemList.IsVisible = false;
                    }
                    finally
                    {
                        // The loading overlay is hidden even when a delete throws; the outer catch
                        // then reports the error.
                        await AlertDialog.HideLoading();
                    }

                    // Puts back the placeholder image and hides the last downloaded preview.
                    if (!imgDownloadItem.IsVisible)
                    {
                        imgDownloadItem.IsVisible = true;
                    }
                    if (lblDownloaded.IsVisible)
                    {
                        lblDownloaded.IsVisible = false;
                    }
                    if (imgDownloaded.IsVisible)
                    {
                        imgDownloaded.IsVisible = false;
                    }

                    DependencyService.Get<IToast>().LongAlert("Cache Clear Completed.");
                }
            }
            catch (Exception exception)
            {
                await AlertDialog.ShowErrorDialog(exception.Message);
            }
            finally
            {
                isBusy = false;
            }
        }

        /// <summary>
        /// Closes the popup after ConfirmNavigation agrees; the flag keeps a double tap from
        /// opening two confirmation dialogs.
        /// </summary>
        async void Back_Tapped(object sender, EventArgs e)
        {
            if (isBackTapped)
            {
                return;
            }
            isBackTapped = true;
            if (await ConfirmNavigation())
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
            }
            isBackTapped = false;
        }

        #region Method

        /// <summary>
        /// Refills both lists in place; any failure clears IsInitialized so the next OnAppearing
        /// tries again.
        /// </summary>
        async void InitializeItemImageUrl()
        {
            try
            {
                AllImageUrlList.Clear();
                var url_list = await DataManager.GetItemImageUrls();
                AllImageUrlList.AddRange(url_list);

                AllItemList.Clear();
                var items = await DataManager.GetItems();
                AllItemList.AddRange(items);
            }
            catch (Exception exception)
            {
                IsInitialized = false;
                await AlertDialog.ShowErrorDialog(exception.Message);
            }
        }

        /// <summary>
        /// Reads ImageUrlList.Count for the total label, so callers fill the batch list before
        /// calling it.
        /// </summary>
        void ResetUI()
        {
            lblTotal.Text = @"0 / " + ImageUrlList.Count.ToString();
            lblPercentage.Text = @"0%";
            SuccessCount = 0;
            ErrorCount = 0;
            styledProgressBar.Progress = 0;
        }

        void CreateDirectory()
        {
            if (!Directory.Exists(PathToItemImageUrlsFolder))
            {
                Directory.CreateDirectory(PathToItemImageUrlsFolder);
            }
        }

        /// <summary>
        /// RelativeOrAbsolute accepts relative strings as well as absolute URLs.
        /// </summary>
        bool IsUrlValid(string url)
        {
            return Uri.IsWellFormedUriString(url, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// After a batch with failures, asks the user; a false result lists the failed items and
        /// returns to idle, a true one re-queues the failed URLs.
        /// </summary>
        async Task RetryErrorImageFile()
        {
            var errorImagesUrls = FileDownloader.GetDownloadErrorImageUrlList();
            if (errorImagesUrls != null && errorImagesUrls.Count > 0)
            {
                // With ErrorCount 1 the message reads "1 image file was failed while
                // downloading."; with 3 it uses "image files were".
                if (!await AlertDialog.ShowInformationDialog(ErrorCount.ToString() +
                    (ErrorCount > 1 ? " image files were" : " image file was") +
                    " failed while downloading.", "Retry", AppResources.Close))
                {
                    // Failed ids become ItemSync rows through the ErrorItemList setter, which
                    // updates the bound list.
                    ErrorItemList = AllItemList.FindAll(d => ErrorItemIdList.Contains(d.itemid));
                    if (ErrorItemList.Count > 0)
                    {
                        slErrorItemList.IsVisible = true;
                        if (collectionView == null)
                        {
                            InitializeHeader();
                            InitializeBody();
                        }
                    }
                    else
                    {
                        slErrorItemList.IsVisible = false;
                    }

                    // Counters and buttons return to idle; the failed-item list stays visible
                    // until cache clear.
                    FileDownloader.ClearErrorImageUrlList();
                    SuccessCount = 0;
                    ErrorCount = 0;
                    btnDownload.Text = "Download";
                    btnDownload.IsEnabled = btnCashClear.IsEnabled = true;
                    IsDownloading = false;
                }
                else
                {
                    // The retry batch replaces ImageUrlList, so progress and the completion check
                    // in Downloaded count only the failed URLs; IsDownloading stays true.
                    ImageUrlList.Clear();
                    ImageUrlList.AddRange(errorImagesUrls);
                    FileDownloader.ClearErrorImageUrlList();
                    ErrorItemIdList.Clear();

                    if (ImageUrlList.Count > 0)
                    {
                        ResetUI();
                        CreateDirectory();
                        foreach (var fileUrl in ImageUrlList)
                        {
                            FileDownloader.DownloadFile(fileUrl, PathToItemImageUrlsFolder);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when a download is running and the user declines; otherwise it
        /// cancels the downloader and unsubscribes.
        /// </summary>
        public async Task<bool> ConfirmNavigation()
        {
            if (IsDownloading)
            {
                if (!await AlertDialog.ShowConfirmationDialog("Download will be cancelled. Are you sure want to exist ?"))
                {
                    return false;
                }
                FileDownloader.ClearErrorImageUrlList();
                FileDownloader.CancelOperation();
                ResetUI();
            }

            // Unsubscribing stops completions from calling into the page after it closes, and runs
            // whether or not a download was active.
            FileDownloader.OnFileDownloaded -= FileDownloader_OnFileDownloaded;

            return true;
        }

        /// <summary>
        /// Maps a file URL to an item name by parsing its file name as a Guid and looking it up in
        /// the item dictionary.
        /// </summary>
        async Task<string> GetItemNameFromFileUrlAsync(string url)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(url))
                {
                    return string.Empty;
                }
                var fileNameWi = Path.GetFileNameWithoutExtension(url);
                // Guid.Parse throws on a non-Guid file name; the empty catch turns that into an
                // empty name.
                var itemid = Guid.Parse(fileNameWi);
                var itemDic = await DataManager.GetItemDictionary();
                if (itemDic.ContainsKey(itemid))
                {
                    return itemDic[itemid].item_name;
                }
            }
            catch
            {
            }
            return string.Empty;
        }

        #endregion


        /// <summary>
        /// Shows the preview for each saved file and, once every file in the batch is counted,
        /// finishes or hands over to RetryErrorImageFile.
        /// </summary>
        public async void Downloaded(bool fileSaved, string fileUrl)
        {
            try
            {
                // Computed before any await, from counters the event handler has already updated
                // for this file.
                var batchComplete = (SuccessCount + ErrorCount) == ImageUrlList.Count;
                if (fileSaved && fileUrl != null)
                {
                    // Preview path adds _t before the extension: a URL ending abc.jpg shows
                    // abc_t.jpg from the folder, and only if that file exists.
                    var pathToImage = Path.Combine(PathToItemImageUrlsFolder,
                            Path.GetFileNameWithoutExtension(fileUrl) + @"_t" + Path.GetExtension(fileUrl));
                    if (File.Exists(pathToImage))
                    {
                        if (!lblDownloaded.IsVisible)
                        {
                            lblDownloaded.IsVisible = true;
                        }
                        if (!imgDownloaded.IsVisible)
                        {
                            imgDownloaded.IsVisible = true;
                        }
                        if (imgDownloadItem.IsVisible)
                        {
                            imgDownloadItem.IsVisible = false;
                        }
                        lblDownloaded.Text = await GetItemNameFromFileUrlAsync(fileUrl);
                        imgDownloaded.Source = pathToImage;
                    }
                }
                if (batchComplete)
                {
                    if (ErrorCount > 0)
                    {
                        await RetryErrorImageFile();
                    }
                    else
                    {
                        // The check skips this block when a batch ends with IsDownloading already
                        // false, such as after cancellation.
                        if (IsDownloading)
                        {
                            btnDownload.Text = "Download";
                            btnDownload.IsEnabled = btnCashClear.IsEnabled = true;
                            IsDownloading = false;
                            await DisplayAlert(Variables.AppName, "Download completed.", AppResources.ErrorDialogOk);
                            // IsDownloading is already false, so ConfirmNavigation closes the
                            // popup without asking.
                            Back_Tapped(null, null);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                await AlertDialog.ShowErrorDialog(exception.Message);
            }
        }

        #region Collection View

        /// <summary>
        /// Header row uses the same 1:2 column split as the row template so labels line up with
        /// data; barcode is on the left.
        /// </summary>
        void InitializeHeader()
        {
            var grid = new Grid
            {
                ColumnSpacing = 5,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10d, 10d, 10d, 5d),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star)}
                }
            };

            var lblItemRow = new Label { Text = AppResources.ItemName, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
            var lblBarcodeRow = new Label { Text = AppResources.Barcode, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };

            grid.Children.Add(lblBarcodeRow, 0, 0);
            grid.Children.Add(lblItemRow, 1, 0);

            var frame = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Content = new StackLayout { Children = { grid } } };

            headerLayout.Children.Add(frame);
        }

        /// <summary>
        /// Builds the failed-item list once; each row binds item_code and item_name, and
        /// ItemsSource binds ErrorItemList by name.
        /// </summary>
        void InitializeBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    var itemNameLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    itemNameLabel.SetBinding(Label.TextProperty, "item_name");

                    var itemCodeLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    itemCodeLabel.SetBinding(Label.TextProperty, "item_code");

                    var grid = new Grid
                    {
                        ColumnSpacing = 0,
                        RowSpacing = 0,
                        Padding = 10,
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star)}
                        }
                    };
                    grid.Children.Add(itemCodeLabel, 0, 0);
                    grid.Children.Add(itemNameLabel, 1, 0);

                    var rowSeparator = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                    return new StackLayout { Padding = 0, Spacing = 0, Children = { grid, rowSeparator } };
                })
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "ErrorItemList");
            bodyLayout.Children.Add(collectionView);
        }
        #endregion

        /// <summary>
        /// Backing fields for ImageUrlList and ErrorItemList, set through the property setters in
        /// the constructor.
        /// </summary>
        List<string> imageUrlList;
        List<ItemSync> errorItemList;
    }
}
