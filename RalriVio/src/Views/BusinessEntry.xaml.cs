/*
 * Shows a popup page listing saved business entries (name and server url), where the user can add
 * an entry by hand or from a scanned QR code, and delete one by swiping. BusinessInfoList feeds a
 * CollectionView. Save and the delete command both replace the whole list and then call
 * StoreDataBusinessInfoList, which writes it locally, uploads the config and copies it into
 * Variables.CurrentBusinessInfoList. The add modal edits the shared BusinessInfo object, and
 * tempBusinessInfo holds a copy taken before the modal opens so the close button can undo edits. A
 * successful scan closes the camera popup, builds a BusinessInfo from the url and opens the same
 * modal with the url read-only, while bool flags drop repeated taps or scan results.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Resources;
using RalriVio.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessEntry : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Each row the template builds appends a closure that closes that row's SwipeView.
        /// StackLayout_SizeChanged invokes them all together.
        /// </summary>
        Action CloseSwipeView;
        RalriVio.Models.BusinessInfo tempBusinessInfo;

        /// <summary>
        /// The setter raises OnPropertyChanged(null), which marks every property as changed, so the
        /// CollectionView bound to this path reads the list again. A List&lt;T&gt; sends no change
        /// notice of its own, so callers assign a new list instead of editing this one in place.
        /// </summary>
        public List<RalriVio.Models.BusinessInfo> BusinessInfoList
        {
            get => businessInfoList;
            set
            {
                businessInfoList = value;
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// The entry being edited in the add modal. Its entries bind to "BusinessInfo.name" and
        /// "BusinessInfo.url", so assigning a new object here refreshes those fields.
        /// </summary>
        public RalriVio.Models.BusinessInfo BusinessInfo
        {
            get => businessInfo;
            set
            {
                businessInfo = value;
                OnPropertyChanged(null);
            }
        }

        /// <summary>
        /// Set while one scan result is being handled, so later results for the same code are
        /// dropped.
        /// </summary>
        bool scanning = false;
        /// <summary>
        /// Blocks a second tap on the scan button while the camera permission check is still
        /// running.
        /// </summary>
        bool isBusy = false;
        List<RalriVio.Models.BusinessInfo> businessInfoList;
        RalriVio.Models.BusinessInfo businessInfo;

        /// <summary>
        /// Cleared once PushAsync finishes, which is when the popup is shown, not when it closes.
        /// It only stops taps that land while the push is in progress.
        /// </summary>
        bool isTappedScanner = false;
        bool IsTappedListRow = false;
        bool IsTappedSave = false;
        bool IsOpenedBusinessModal = false;

        CollectionView collectionView;

        /// <summary>
        /// The header and body are built before BindingContext is set, and their bindings resolve
        /// once the context is assigned at the end.
        /// </summary>
        public BusinessEntry()
        {
            InitializeComponent();
            InitializeHeader();
            InitializeBody();
            // Starts from the same list instance held in the global variable. Later changes
            // replace that list, and StoreDataBusinessInfoList writes the new one back to the
            // global.
            BusinessInfoList = Variables.CurrentBusinessInfoList;
            BindingContext = this;
        }

        private void InitializeHeader()
        {
            // Two equal star columns, matching the two columns of the row template, so each title
            // sits above the name or url column.
            string[] titles = { AppResources.BusinessName, AppResources.ServerName };

            Grid headerSection = new Grid
            {
                Padding = new Thickness(10, 10, 10, 5),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width=new GridLength(1,GridUnitType.Star) },
                    new ColumnDefinition { Width=new GridLength(1,GridUnitType.Star) }
                }
            };

            for (int i = 0; i < titles.Length; i++)
            {
                Label lbl = new Label
                {
                    Text = titles[i],
                    Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start
                };

                // Children.Add(view, column, row) puts title i in column i of the single row.
                headerSection.Children.Add(lbl, i, 0);
            }

            Frame headerFrame = new Frame
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children = { headerSection }
                }
            };
            headerLayout.Children.Add(headerFrame);
        }

        private void InitializeBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    #region Row Content
                    Label businessEntry = new Label
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    // The paths "name" and "url" are resolved by name at runtime against each
                    // BusinessInfo item. If those members are renamed, the labels go blank without
                    // any error.
                    businessEntry.SetBinding(Label.TextProperty, "name");

                    Label ipAddress = new Label
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    ipAddress.SetBinding(Label.TextProperty, "url");

                    Grid gridContent = new Grid
                    {
                        RowSpacing = 0,
                        Padding = 10,
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition {Width=new GridLength(1,GridUnitType.Star) },
                            new ColumnDefinition {Width=new GridLength(1,GridUnitType.Star) }
                        }
                    };
                    gridContent.Children.Add(businessEntry, 0, 0);
                    gridContent.Children.Add(ipAddress, 1, 0);
                    #endregion

                    // The swipe-to-delete button. Its command gets the row's BusinessInfo through
                    // the CommandParameter binding set below.
                    SwipeItemView swipeDelView = new SwipeItemView
                    {
                        Command = new Command(async (param) => await OnDelButtonCommand(param)),
                        Content = new StackLayout
                        {
                            Padding = 0,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children =
                            {
                                new StackLayout
                                {
                                    BackgroundColor = Color.Red,
                                    WidthRequest = 60,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    Children =
                                    {
                                        new Xamarin.Forms.Image
                                        {
                                            Source = ImageSource.FromFile("delete.png"),
                                            WidthRequest = 50,
                                            HeightRequest = 50,
                                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                                            VerticalOptions = LayoutOptions.CenterAndExpand,
                                        }
                                    }
                                }
                            }
                        }
                    };
                    // The "." path binds the parameter to the row's whole data item, not to one of
                    // its properties.
                    swipeDelView.SetBinding(SwipeItemView.CommandParameterProperty, ".");

                    List<SwipeItemView> rightItems = new List<SwipeItemView>() { swipeDelView };
                    SwipeView swipeView = new SwipeView
                    {
                        RightItems = new SwipeItems(rightItems),
                        Content = gridContent
                    };

                    // Each realized row adds its own handler, so one invocation closes every swipe
                    // view built so far.
                    CloseSwipeView += () =>
                    {
                        swipeView.Close(true);
                    };

                    StackLayout itemTemplate = new StackLayout
                    {
                        Children =
                        {
                            new StackLayout
                            {
                                Children={ swipeView }
                            },
                            new BoxView
                            {
                                Style =(Style)Xamarin.Forms.Application.Current.Resources["SeparatorLine"]
                            }
                        },
                        Padding = 0,
                        Spacing=0
                    };

                    return itemTemplate;
                })
            };
            // The path is this page's property name. It resolves through BindingContext = this in
            // the constructor.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "BusinessInfoList");
            bodyLayout.Children.Add(collectionView);
        }

        /// <summary>
        /// Asks for confirmation, then removes every entry whose url equals the tapped row's url.
        /// If the removed entry is Variables.CurrentBusiness, it also clears and persists that
        /// selection, then stores the list and shows a toast. A null or non-BusinessInfo parameter
        /// returns at once, and any exception is shown as a toast instead of being thrown.
        /// </summary>
        async Task OnDelButtonCommand(object parameter)
        {
            try
            {
                RalriVio.Models.BusinessInfo deletedRow = parameter as RalriVio.Models.BusinessInfo;
                if (deletedRow == null)
                    return;

                if (await RalriVio.Controls.AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?"))
                {
                    var businessItem = BusinessInfoList.Find(d => d.url == deletedRow.url);
                    if (businessItem != null)
                    {
                        // FindAll builds a new list, so the property setter fires and the bound
                        // view refreshes. Matching is by exact url string.
                        BusinessInfoList = BusinessInfoList.FindAll(d => d.url != deletedRow.url);

                        if (Variables.CurrentBusiness != null && Variables.CurrentBusiness.url == businessItem.url)
                        {
                            Variables.CurrentBusiness = null;

                            // CurrentBusiness was set to null on the line above, so this saves the
                            // "CurrentBusiness" record with null data and the cleared selection
                            // survives a restart.
                            await DataStore.SaveAsync(new Models.DataStore
                            {
                                dataId = "CurrentBusiness",
                                data = Variables.CurrentBusiness != null ? Helpers.JsonHelper.Serialize(Variables.CurrentBusiness) : null
                            });
                        }

                        // Persisted only after the list and the current business are both updated,
                        // so the saved config matches what the page shows.
                        await StoreDataBusinessInfoList();

                        DependencyService.Get<IToast>().LongAlert("Delete Success");
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message);
            }
        }


        /// <summary>
        /// Returns a Validity result instead of throwing. A blank password or one that fails
        /// IsValidPassword gives isValid false and a fixed message.
        /// </summary>
        public async Task<Models.Validity> CheckValidPassword(string password)
        {
            if (string.IsNullOrWhiteSpace(password) || !IsValidPassword(password))
                return new Models.Validity { isValid = false, errMsg = "Incorrect password." };
            else
                return await Task.FromResult(new Models.Validity { isValid = true });
        }

        bool IsValidPassword(string password)
        {
            // The expected password is the first six characters of GenerateHash of the lowercased
            // url of the current BusinessInfo. For example, a hash starting "a1b2c3d4" expects
            // "a1b2c3". The comparison is case-sensitive, and it throws if BusinessInfo or its url
            // is null or the hash is shorter than six characters.
            return Globals.Functions.GenerateHash(BusinessInfo.url.ToLower()).Substring(0, 6) == password;

        }

        /// <summary>
        /// Builds and pushes a full-size camera popup. Its scan results go to Handle_OnScanResult,
        /// which closes the popup itself on a valid code.
        /// </summary>
        async void OpenScannerModal()
        {
            if (isTappedScanner) return;
            isTappedScanner = true;
            BoxView Line = new BoxView
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"]
            };

            BoxView Line2 = new BoxView
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"]
            };

            Image btnHClose = new Image
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["ModalCloseImage"]
            };
            TapGestureRecognizer tapCloseGestureRecognizer = new TapGestureRecognizer
            {
            };
            tapCloseGestureRecognizer.Tapped += async (sd, er) =>
            {
                // Pops the topmost popup, which is this scanner page while it is open.
                await PopupNavigation.Instance.PopAsync();
            };
            btnHClose.GestureRecognizers.Add(tapCloseGestureRecognizer);

            StackLayout headerContent = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text="Scan Business",
                        FontSize=18,
                        Style=(Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"]
                    },
                    btnHClose
                }
            };

            ZXingScannerView zXingScannerView = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsScanning = true
            };
            // Removing before adding keeps the handler attached once even if this code runs again
            // on the same view. On a new view the removal does nothing.
            zXingScannerView.OnScanResult -= Handle_OnScanResult;
            zXingScannerView.OnScanResult += Handle_OnScanResult;

            // The overlay shares the grid's single cell and is added after the scanner, so it is
            // drawn on top of the camera preview.
            ZXingDefaultOverlay zXingDefaultOverlay = new ZXingDefaultOverlay();

            Grid scannerContent = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    zXingScannerView,
                    zXingDefaultOverlay
                }
            };

            Frame content = new Frame
            {
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    Children =
                    {
                        headerContent,
                        Line,
                        scannerContent
                    }
                }
            };

            var pg = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Padding = new Thickness(20),
                Content = content,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            pg.Disappearing += (sd, er) =>
            {

            };

            await PopupNavigation.Instance.PushAsync(pg, true);
            // Reset once the push has finished, so a second tap made while the popup was animating
            // in is ignored.
            isTappedScanner = false;
        }

        /// <summary>
        /// Returns true only when the entry was added. It returns false if BusinessInfo is null or
        /// an entry with the same exact url already exists. The duplicate check is a case-sensitive
        /// string match, unlike the scan path, which normalizes both sides through GetValidUrl
        /// first. It works on a clone so the bound list is replaced, not changed in place.
        /// </summary>
        public async Task<bool> Save()
        {
            bool isAdded = false;
            if (BusinessInfo == null) return isAdded;

            var tempBusinessInfoList = Globals.Functions.CloneObj(BusinessInfoList);
            var isExist = tempBusinessInfoList.FindIndex(b => b.url == BusinessInfo.url);

            if (isExist >= 0)
            {
                await RalriVio.Controls.AlertDialog.ShowInformationDialog(BusinessInfo.url + " " + AppResources.AlreadyExistBusiness, null, null);
                return isAdded;
            }

            // The modal's BusinessInfo object is added and the list is cloned again. The stored
            // list then holds copies, so later edits to BusinessInfo do not reach it.
            tempBusinessInfoList.Add(BusinessInfo);
            BusinessInfoList = Globals.Functions.CloneObj(tempBusinessInfoList);

            await StoreDataBusinessInfoList();

            DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);
            isAdded = true;

            return isAdded;
        }

        /// <summary>
        /// Order matters: local save, then blob upload, then the global variable. If the upload
        /// throws, the local copy is already written but the global still holds the old list, and
        /// the exception goes to the caller's catch.
        /// </summary>
        async Task StoreDataBusinessInfoList()
        {
            Functions.SaveBusinessToLocal(BusinessInfoList);
            await Functions.SaveConfigFileToBlob();
            Variables.CurrentBusinessInfoList = BusinessInfoList;
        }
        /// <summary>
        /// With isEditable true the url field is an editable ValidationEntry. With false, a gray
        /// read-only Entry is shown instead, and both are bound to BusinessInfo.url. The
        /// IsOpenedBusinessModal flag drops a second call while the push is still running.
        /// </summary>
        async Task OpenBusinessModal(bool isEditable)
        {
            if (IsOpenedBusinessModal) return;
            IsOpenedBusinessModal = true;
            BoxView Line = new BoxView
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"]
            };
            BoxView Line2 = new BoxView
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["Line"]
            };
            Image btnHClose = new Image
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["ModalCloseImage"]
            };
            TapGestureRecognizer tapCloseGestureRecognizer = new TapGestureRecognizer
            {
            };
            tapCloseGestureRecognizer.Tapped += async (sd, er) =>
            {
                // TextChanged writes every keystroke straight into BusinessInfo, so closing
                // restores the copy taken before the modal opened and throws away the unsaved
                // edits.
                BusinessInfo = Globals.Functions.CloneObj(tempBusinessInfo);
                await PopupNavigation.Instance.PopAsync();
            };
            btnHClose.GestureRecognizers.Add(tapCloseGestureRecognizer);

            StackLayout headerContent = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text=AppResources.NewBusiness,
                        FontSize=18,
                        Style=(Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"]
                    },
                    btnHClose
                }
            };

            Label lblBusinessName = new Label
            {
                Text = AppResources.BusinessName,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["fLabel"]
            };
            ValidationEntry veBusinessName = new ValidationEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ErrorText = AppResources.BusinessNameWarning
            };
            veBusinessName.SetBinding(ValidationEntry.TextProperty, "BusinessInfo.name");
            veBusinessName.Rules.Add(new ValidationRule
            {
                Rule = _ => !string.IsNullOrWhiteSpace(BusinessInfo.name)
            });

            veBusinessName.TextChanged += (sd, er) =>
            {
                if (er == null) return;
                // A null event-args object is ignored. Otherwise the model takes the new text at
                // once, before any validation.
                BusinessInfo.name = er.NewTextValue;
            };

            StackLayout modalContent1 = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Children =
                {
                    lblBusinessName,
                    veBusinessName
                }
            };

            Label lblIPAddress = new Label
            {
                Text = AppResources.ServerName,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["fLabel"]
            };
            // In the scan flow this entry is hidden but still validated on save. It passes there
            // because the url comes from the scan.
            ValidationEntry veIpaddress = new ValidationEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = isEditable
            };
            veIpaddress.SetBinding(ValidationEntry.TextProperty, "BusinessInfo.url");
            veIpaddress.Rules.Add(new ValidationRule
            {
                Rule = _ => !string.IsNullOrWhiteSpace(BusinessInfo.url),
                ErrMsg = AppResources.ServerNameWarning
            });
            veIpaddress.TextChanged += (sd, er) =>
            {
                if (er == null) return;
                BusinessInfo.url = er.NewTextValue;
            };

            Entry entryIp = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsReadOnly = true,
                TextColor = Color.Gray,
                IsVisible = !isEditable
            };
            entryIp.SetBinding(Entry.TextProperty, "BusinessInfo.url");

            StackLayout modalContent2 = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Children =
                {
                    lblIPAddress,
                    veIpaddress,
                    entryIp
                }
            };

            StackLayout modalContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 10,
                Children =
                {
                    modalContent1,
                    modalContent2
                }
            };

            MyButton btnSave = new MyButton
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["SaveButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            btnSave.Clicked += async (sd, er) =>
            {
                if (IsTappedSave) return;
                IsTappedSave = true;
                try
                {
                    btnSave.IsEnabled = false;

                    // Name is validated first. Because || short-circuits, a failing name skips the
                    // url check, so the url error is not shown until the name is fixed. The
                    // finally block still re-enables the button after this return.
                    if (!veBusinessName.Validate() || !veIpaddress.Validate())
                        return;

                    // Save returns false for a duplicate url, and then the modal stays open so the
                    // user can change it.
                    bool isAdded = await Save();
                    if (isAdded)
                        await PopupNavigation.Instance.PopAsync();
                }
                catch (Exception ex)
                {
                    DependencyService.Get<IToast>().LongAlert(ex.Message);
                }
                finally
                {
                    btnSave.IsEnabled = true;
                    IsTappedSave = false;
                }
            };

            StackLayout footerContent = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { btnSave }
            };

            Frame content = new Frame
            {
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children =
                    {
                        headerContent,
                        Line,
                        modalContent,
                        Line2,
                        footerContent
                    }
                }
            };

            var pg = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = content,
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };

            pg.Appearing += (sd, er) =>
            {
                // Puts focus in the name field as soon as the modal appears.
                veBusinessName.FocusEntry();
            };

            pg.Disappearing += (sd, er) =>
            {
                if (IsTappedListRow)
                    IsTappedListRow = false;
            };

            await PopupNavigation.Instance.PushAsync(pg, true);
            IsOpenedBusinessModal = false;
        }

        private string GetHostFromUrl(string url)
        {
            var uriBuilder = new UriBuilder(url);
            return uriBuilder.Host.Replace("www.", "");
        }

        private void StackLayout_SizeChanged(object sender, EventArgs e)
        {
            // Closes any open swipe rows when the layout size changes, so a row is not left with
            // its delete button showing.
            CloseSwipeView?.Invoke();
        }

        private async void AddNewBusiness_Tapped(object sender, EventArgs e)
        {

            // Starts from an empty entry and copies it first, so the close button can put back
            // this blank state.
            BusinessInfo = new Models.BusinessInfo();
            tempBusinessInfo = Functions.CloneObj(BusinessInfo);
            await OpenBusinessModal(true);
        }

        private async void Back_Tapped(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }

        /// <summary>
        /// Checks camera permission and requests it if missing. A refusal returns quietly.
        /// OpenScannerModal is async void and is not awaited, so isBusy is cleared before the
        /// scanner is shown, and isTappedScanner covers that gap.
        /// </summary>
        private async void ScanBusiness_QRcode_Tapped(object sender, EventArgs e)
        {
            if (isBusy) return;

            isBusy = true;
            try
            {
                var cameraStatus = await RalriVio.Globals.Functions.CheckPermissionStatus<Permissions.Camera>();
                if (!cameraStatus)
                {
                    var isPermitted = await RalriVio.Globals.Functions.RequestPermission<Permissions.Camera>();
                    if (!isPermitted)
                        return;
                }

                OpenScannerModal();
            }
            catch (Exception ex)
            {
                await RalriVio.Controls.AlertDialog.ShowErrorDialog(ex.Message, null, null);
            }
            finally { isBusy = false; }
        }
        /// <summary>
        /// Turns a scanned code into a new BusinessInfo. It rejects codes that GetValidUrl cannot
        /// read and urls already in the list, then closes the scanner and opens the add modal with
        /// the url locked. Errors are shown in an error dialog.
        /// </summary>
        private async void Handle_OnScanResult(ZXing.Result result)
        {
            if (result == null)
                return;

            // Results arrive on a camera thread; all handling and the scanning flag run on the main thread.
            if (Xamarin.Forms.Device.IsInvokeRequired)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Handle_OnScanResult(result));
                return;
            }

            // The camera keeps reporting the same code while it stays in view. Without this check
            // each report would open its own dialog or modal.
            if (scanning)
                return;

            scanning = true;

            try
            {
                string scanResult = result.Text;
                var serverName = Globals.Functions.GetValidUrl(scanResult);

                if (string.IsNullOrWhiteSpace(serverName))
                {
                    await RalriVio.Controls.AlertDialog.ShowWarningDialog("Invalid url.", null);
                    return;
                }

                // Both the scanned value and every stored url go through GetValidUrl, so
                // differences in how a url is written do not hide a duplicate.
                var isExist = BusinessInfoList.Select(b => Globals.Functions.GetValidUrl(b.url)).Contains(serverName);
                if (isExist)
                {
                    await RalriVio.Controls.AlertDialog.ShowInformationDialog(result.Text + " " + AppResources.AlreadyExistBusiness, null, null);
                    return;
                }

                string bName;
                if (serverName.Contains(Variables.UrlPort))
                    bName = serverName.Replace("https://", "").Replace(Variables.UrlPort, "");
                else
                {
                    var splitUrl = serverName.Replace("https://", "").Replace("www.", "").Split('.');
                    if (splitUrl.Length > 0)
                        bName = splitUrl[0];
                    else
                        bName = serverName;
                }

                BusinessInfo = new Models.BusinessInfo
                {
                    name = bName,
                    url = serverName
                };

                // The scanner popup is closed before the modal is pushed, and the copy is taken so
                // the modal's close button can restore the scanned values.
                await PopupNavigation.Instance.PopAsync();
                tempBusinessInfo = Functions.CloneObj(BusinessInfo);
                // Passing false shows the scanned url read-only, so only the name can be edited.
                await OpenBusinessModal(false);
            }
            catch (Exception ex)
            {
                await RalriVio.Controls.AlertDialog.ShowErrorDialog(ex.Message, null, null);
            }
            finally
            {
                // Cleared only after the modal has been pushed, so results that arrive during that
                // time are still dropped.
                scanning = false;
            }
        }
    }
}
