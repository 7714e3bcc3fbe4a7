/*
 * A reusable customer picker built as a StackLayout: a search bar, a QR scanner button and an
 * optional add button sit above a header row and a pull-to-refresh list of sale customers. The
 * constructor builds the UI, makes the control its own BindingContext, and starts a load that
 * fills AllDataList, SaleCustomerDict and Cities, then runs FilterData to copy matching customers
 * into DataList, which the list shows. Picking a row, a matching scan, or saving a new customer in
 * the add popup all end by raising CustomerSelected. The popups work on shared state: the scanner
 * reads SaleCustomerDict and AllDataList, and the add form edits the SaleCustomer property.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using APIAccess;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;
using ZXing.Net.Mobile.Forms;
using RalriVio.Services;
using City = RalriVio.Models.City;

namespace RalriVio.Controls
{
    /// <summary>
    /// Every binding inside the control resolves against the control itself, so the public
    /// properties below drive both the list and its layout.
    /// </summary>
    public class CustomerChooseListView : StackLayout
    {
        /// <summary>
        /// The list actually shown, bound to the CollectionView's ItemsSource. FilterData rebuilds
        /// it from AllDataList, and the scan handler can overwrite it directly when one code
        /// matches several customers.
        /// </summary>
        public ObservableRangeCollection<SaleCustomerSync> DataList { get; set; }
        /// <summary>
        /// The full set loaded by ExecuteLoadItemsCommand. FilterData only reads it, and offline
        /// scans search it by mobile.
        /// </summary>
        public ObservableRangeCollection<SaleCustomerSync> AllDataList { get; set; }
        /// <summary>
        /// Rebuilt from AllDataList on each load. The scan handler uses it to keep server matches
        /// only when they are customers already loaded into this list.
        /// </summary>
        private Dictionary<Guid, SaleCustomerSync> SaleCustomerDict;
        /// <summary>
        /// After a load, index 0 holds a "None" entry with Guid.Empty, followed by the real cities.
        /// GetNewCustomerObj defaults to index 1, and saving turns a Guid.Empty city into a null
        /// cityid.
        /// </summary>
        public List<City> Cities { get; set; }
        /// <summary>
        /// Bound to the RefreshView for pull-to-refresh, and also run once after the UI is built.
        /// </summary>
        public Command LoadItemsCommand { get; set; }
        private StackLayout headerLayout;
        private CollectionView collectionView;
        private RefreshView refreshView;

        /// <summary>
        /// Kept as a field because CheckIsDuplicateCustomer has to mark it invalid. A new entry is
        /// created each time the add popup opens.
        /// </summary>
        private ValidationEntry veCustomerId;
        private bool IsTapped = false;
        /// <summary>
        /// This flag and isTappedScanner are cleared as soon as their popup has been pushed, not
        /// when it closes. They only absorb extra taps while the push is in progress.
        /// </summary>
        private bool IsClickedAddCustomer = false;
        private bool isTappedScanner = false;

        /// <summary>
        /// Whether a barcode scan is ongoing; while set, changing the search text does not filter the list
        /// </summary>
        private bool scanning = false;

        /// <summary>
        /// Occurs when a customer is selected
        /// </summary>
        public event EventHandler<SaleCustomerSync> CustomerSelected;

        /// <summary>
        /// One shared definition is used twice in the header grid and twice in every row template.
        /// Changing its width in OnSizeAllocated therefore shows or hides the address and mobile
        /// columns everywhere at once. At width 0, only the two star columns for id and name are
        /// left to split the row.
        /// </summary>
        private readonly ColumnDefinition cold = new ColumnDefinition();
        /// <summary>
        /// Only added to the search grid when the user holds the add permission.
        /// IsEnableToAddCustomer collapses it to 0 to hide the add button. Until that property is
        /// set, the column stays 50 wide, even though its backing field starts false.
        /// </summary>
        private readonly ColumnDefinition cold_add = new ColumnDefinition { Width = 50 };
        /// <summary>
        /// Shared by every row template. On a phone it is Auto, so the second-line mobile label
        /// appears under the name. On a tablet it is 0, which collapses that line.
        /// </summary>
        private readonly RowDefinition rdPhone = new RowDefinition { Height = GridLength.Auto };

        //properties
        private SaleCustomerSync saleCustomer;
        /// <summary>
        /// The customer being created in the add popup. Its entries bind through paths such as
        /// "SaleCustomer.name", so replacing this object before the popup is built points every
        /// field at the new record.
        /// </summary>
        public SaleCustomerSync SaleCustomer
        {
            get { return saleCustomer; }
            set
            {
                saleCustomer = value;
                OnPropertyChanged(nameof(SaleCustomer));
            }
        }
        private bool isLoading;
        private bool isBusy;
        /// <summary>
        /// Two-way bound to RefreshView.IsRefreshing, so the spinner both shows the load and can
        /// set this value itself.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        private bool isEnableToAddCustomer;
        /// <summary>
        /// Resizes the add column instead of removing the button. False gives width 0 and true
        /// gives width 50.
        /// </summary>
        public bool IsEnableToAddCustomer
        {
            get { return isEnableToAddCustomer; }
            set
            {
                isEnableToAddCustomer = value;
                if (isEnableToAddCustomer)
                {
                    cold_add.Width = 50;
                }
                else
                {
                    cold_add.Width = 0;
                }
                OnPropertyChanged(nameof(IsEnableToAddCustomer));
            }
        }
        private bool isSelectableAll;
        /// <summary>
        /// When true, FilterData puts an "All" row with an empty Guid at the top. Setting it does
        /// not refilter by itself; it takes effect on the next FilterData call.
        /// </summary>
        public bool IsSelectableAll
        {
            get { return isSelectableAll; }
            set
            {
                isSelectableAll = value;
                OnPropertyChanged(nameof(IsSelectableAll));
            }
        }
        private bool isFiterableConsignCustomer;
        /// <summary>
        /// When true, FilterData keeps only customers with is_consign set. Like IsSelectableAll,
        /// this applies only on the next filter run.
        /// </summary>
        public bool IsFiterableConsignCustomer
        {
            get { return isFiterableConsignCustomer; }
            set
            {
                isFiterableConsignCustomer = value;
                OnPropertyChanged(nameof(IsFiterableConsignCustomer));
            }
        }

        private bool _IsNullable;
        /// <summary>
        /// When true, FilterData puts a "-" row with an empty Guid at the top, so a caller can
        /// choose no customer. It is inserted after the "All" row, so it ends up above it when both
        /// flags are on.
        /// </summary>
        public bool IsNullable
        {
            get { return _IsNullable; }
            set
            {
                _IsNullable = value;
                OnPropertyChanged(nameof(IsNullable));
            }
        }
        private bool isVisibleTabletLabel;
        /// <summary>
        /// Set on every size allocation from Variables.isPhone. Exactly one of this and
        /// IsVisibleMobileLabel is true after the first layout.
        /// </summary>
        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }
        private bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }
        private string searchText;
        /// <summary>
        /// Bound to the search bar text, so each keystroke refilters. While a scan is being
        /// handled, the scan handler writes the scanned mobile here without a refilter, which keeps
        /// the list it just placed in DataList.
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                if (!scanning)
                {
                    FilterData();
                }
                OnPropertyChanged(nameof(SearchText));
            }
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public CustomerChooseListView()
        {
            DataList = new ObservableRangeCollection<SaleCustomerSync>();
            AllDataList = new ObservableRangeCollection<SaleCustomerSync>();
            SaleCustomerDict = new Dictionary<Guid, SaleCustomerSync>();
            Cities = new List<City>();
            // An empty placeholder, so bindings through SaleCustomer have an object to resolve
            // before the add popup creates a real one.
            SaleCustomer = new SaleCustomerSync();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            // This async void call runs synchronously up to its first await, so the whole UI tree
            // exists before BindingContext is set on the next line.
            InitializeCustomerListView();
            this.BindingContext = this;
        }

        /// <summary>
        /// isLoading guards against overlapping reloads. The refresh control's two-way binding to
        /// IsBusy also sets IsBusy, so IsBusy itself is not used as the guard.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            // A second refresh that starts while one is still running returns at once. That
            // includes the pull gesture firing during the startup load.
            if (isLoading)
                return;
            isLoading = true;
            IsBusy = true;
            try
            {
                // Cleared before the fetch is awaited, so the master list stays empty while data
                // is loading.
                AllDataList.Clear();
                var list = await DataManager.GetSaleCustomers(true);
                AllDataList.AddRange(list, NotifyCollectionChangedAction.Add);
                // ToDictionary throws on a repeated customerid, and the catch below then
                // reports it, leaving AllDataList filled but the dictionary and Cities from
                // before and no filtering applied.
                SaleCustomerDict = AllDataList.ToDictionary(d => d.customerid, d => d);
                Cities.Clear();
                var cities = await DataManager.GetCities();
                Cities.AddRange(cities);
                // Inserted after the real cities are added, which guarantees the "None" choice is
                // at index 0.
                Cities.Insert(0, new City { cityid = Guid.Empty, name = "None" });
                // Runs only after every list is rebuilt, so the visible rows reflect the fresh
                // data and the current search and consignment settings.
                FilterData();
            }
            catch (Exception er)
            {
                await AlertDialog.ShowErrorDialog(er.Message);
            }
            finally
            {
                // Both flags are reset even after an error, so a later pull-to-refresh can run
                // again.
                isLoading = false;
                IsBusy = false;
            }
        }
        /// <summary>
        /// Rebuilds DataList from AllDataList. It applies the consignment flag, then a
        /// case-insensitive substring search on name or customer_ref_id, then colours each row and
        /// adds sentinel rows at the top.
        /// </summary>
        private void FilterData()
        {
            var str = SearchText?.ToLower();
            // A deferred LINQ chain. The Where clauses run again for each enumeration below,
            // always over the current AllDataList.
            IEnumerable<SaleCustomerSync> Filterlist = AllDataList;
            if (IsFiterableConsignCustomer)
            {
                Filterlist = Filterlist.Where(d => d.is_consign);
            }

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                // Both sides are lower-cased before comparing. For example, the search "ko"
                // matches a name "Aung Ko" and a ref id "KO-01".
                Filterlist = Filterlist.Where(cus => cus.name.ToLower().Contains(str) || cus.customer_ref_id.ToLower().Contains(str));
            }
            foreach (var customer in Filterlist)
            {
                // Customers flagged is_black are shown as white text on black, and all others as
                // black on white. The row template binds to these two properties.
                customer.TextColor = customer.is_black ? Color.White : Color.Black;
                customer.BackgroundColor = customer.is_black ? Color.Black : Color.White;
            }
            // Replaces the whole visible list in one step with the filtered customers.
            DataList.ReplaceRange(Filterlist);
            if (IsSelectableAll)
            {
                // Sentinel rows are not part of Filterlist, so they get their colours set here by
                // hand. Subscribers receive them with customerid equal to Guid.Empty.
                var row = new SaleCustomerSync { customerid = Guid.Empty, customer_ref_id = Variables.All, mobile = "" };
                row.TextColor = Color.Black;
                row.BackgroundColor = Color.White;
                DataList.Insert(0, row);
            }
            if (IsNullable)
            {
                var row = new SaleCustomerSync { customerid = Guid.Empty, customer_ref_id = "-", mobile = "" };
                row.TextColor = Color.Black;
                row.BackgroundColor = Color.White;
                // When both flags are on, the final order is "-", then "All", then the filtered
                // customers.
                DataList.Insert(0, row);
            }
        }
        /// <summary>
        /// Builds a blank customer for the add popup. It gets a client-generated id, and its name
        /// is prefilled from the current search text, so a search that found nothing can be turned
        /// straight into a new customer.
        /// </summary>
        private SaleCustomerSync GetNewCustomerObj()
        {
            // The city defaults to Cities[1], the first real city after "None", when any real city
            // exists. It falls back to the "None" entry, or to null when Cities is empty.
            var customer = new SaleCustomerSync
            {
                customerid = Guid.NewGuid(),
                customer_ref_id = "",
                name = !string.IsNullOrWhiteSpace(SearchText) ? Functions.CloneObj(SearchText) : "",
                custype = "-",
                bustype = "",
                address = "",
                mobile = "",
                phone = "",
                email = "",
                remark = "",
                black_why = "",
                branches = new Guid[] { },
                city = Cities.Count > 1 ? Cities.ElementAt(1) : Cities.FirstOrDefault(),
                nodemanddis = false,
                nopromotion = false,
                noipromotion = false
            };
            return customer;
        }
        /// <summary>
        /// Builds the search row, header and list, adds them to this layout, then starts the first
        /// load.
        /// </summary>
        private async void InitializeCustomerListView()
        {
            var searchBar = new SearchBar
            {
                Placeholder = AppResources.Search,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The search bar text binding is two-way, so typing sets SearchText, and setting
            // SearchText in code updates the box.
            searchBar.SetBinding(SearchBar.TextProperty, nameof(SearchText));

            var addFrame = new Frame
            {
                Padding = 8,
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                HorizontalOptions = LayoutOptions.End,
                HasShadow = false,
                CornerRadius = 30,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    Children = {
                        new Image { Source = "plus.png", WidthRequest = 30, HeightRequest = 30}
                    }
                }
            };
            var addTapGestureRecognizer = new TapGestureRecognizer();
            addTapGestureRecognizer.Tapped += AddTapGestureRecognizer_Tapped;
            addFrame.GestureRecognizers.Add(addTapGestureRecognizer);

            var scannerFrame = new Frame
            {
                Padding = 5,
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                HorizontalOptions = LayoutOptions.End,
                HasShadow = false,
                CornerRadius = 30,
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    Children = {
                        new IconView
                        {
                            Source="qrcodescanner.png",
                            Foreground=Color.White,
                            WidthRequest=25,
                            HeightRequest=25,
                            Margin=5
                        }
                    }
                }
            };

            var scannerTapGestureRecognizer = new TapGestureRecognizer();
            scannerTapGestureRecognizer.Tapped += async (sd, er) =>
            {
                // Permission is requested only when it has not been granted yet. A refusal leaves
                // the scanner closed without any message.
                if (!await Functions.CheckPermissionStatus<Permissions.Camera>())
                {
                    if (!await Functions.RequestPermission<Permissions.Camera>())
                    {
                        return;
                    }
                }
                OpenScannerModal();
            };
            scannerFrame.GestureRecognizers.Add(scannerTapGestureRecognizer);

            // The star column takes the search bar and the 50-wide column takes the scanner
            // button. A third column for the add button is appended below only when the user is
            // allowed to add.
            var searchlayout = new Grid
            {
                ColumnSpacing = 0,
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 50 }
                }

            };
            searchlayout.Children.Add(searchBar, 0, 0);
            searchlayout.Children.Add(scannerFrame, 1, 0);
            // Checked once while the UI is built. A permission change later does not add or remove
            // the button.
            if (Functions.IsAccessPermission("CustomerToolStripMenuItem", Models.PermissionStatus.Add))
            {
                searchlayout.ColumnDefinitions.Add(cold_add);
                searchlayout.Children.Add(addFrame, 2, 0);
            }
            // These must run before the Children.Add calls below, because they assign the
            // headerLayout and refreshView fields that are added there.
            InitializeHeader();
            InitializeBody();

            var countlabel = new Label
            {
                Style = (Style)Application.Current.Resources["FooterTextStyle"],
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start
            };
            countlabel.SetBinding(Label.TextProperty, "Count", stringFormat: $"{AppResources.Total} : {{0:#,0}}");

            this.Spacing = 10;
            this.Padding = new Thickness(10, 13, 10, 10);
            this.Children.Add(searchlayout);
            this.Children.Add(headerLayout);
            this.Children.Add(refreshView);

            // Awaiting here returns control to the constructor, so BindingContext is already set
            // when the first load executes.
            await Task.Delay(80);
            LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// Returns true when no existing customer has the entered customer_ref_id. It looks on the
        /// server when connected, otherwise in the local store. On a match, it marks the id entry
        /// invalid with a message and returns false, and the save handler stops.
        /// </summary>
        private async Task<bool> CheckIsDuplicateCustomer()
        {
            if (await Functions.IsConnectedWithServer())
            {
                var dupCus = await sale_customer.GetByNaturalID(SaleCustomer.customer_ref_id);
                if (dupCus == null) { return true; }
                else { veCustomerId.IsValid = false; veCustomerId.ErrorText = "Customer id is duplicate."; return false; }
            }
            else
            {
                var dupCus = await DataAccess.SaleCustomer.GetByNaturalId(SaleCustomer.customer_ref_id);
                if (dupCus == null) { return true; }
                else { veCustomerId.IsValid = false; veCustomerId.ErrorText = "Customer id is duplicate."; return false; }
            }
        }
        /// <summary>
        /// Builds the column titles with the same column layout as the row template: two equal star
        /// columns for id and name, then the shared cold column twice for address and mobile.
        /// </summary>
        private void InitializeHeader()
        {
            var idlabel = new Label { Text = AppResources.Id, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var namelabel = new Label { Text = AppResources.Name, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var addresslabel = new Label { Text = AppResources.Address, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // The address and mobile titles are hidden on phones, matching the columns that
            // collapse to width 0.
            addresslabel.SetBinding(IsVisibleProperty, nameof(IsVisibleTabletLabel));
            var phonelabel = new Label { Text = AppResources.Mobile, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            phonelabel.SetBinding(IsVisibleProperty, nameof(IsVisibleTabletLabel));


            var headerFirst = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions = {
                new RowDefinition { Height = GridLength.Auto }
            },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    cold,
                    cold,
            }
            };


            headerFirst.Children.Add(idlabel, 0, 0);
            headerFirst.Children.Add(namelabel, 1, 0);
            headerFirst.Children.Add(addresslabel, 2, 0);
            headerFirst.Children.Add(phonelabel, 3, 0);


            var header = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout { Children = { headerFirst } }
            };
            headerLayout = new StackLayout { Children = { header } };
        }
        /// <summary>
        /// Builds the list with a row template and wraps it in a RefreshView. Each row's own
        /// BindingContext is its customer, so bindings to control-level flags name this control as
        /// their source.
        /// </summary>
        private void InitializeBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var customerrefIdlabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.MiddleTruncation };
                    customerrefIdlabel.SetBinding(Label.TextProperty, "customer_ref_id");
                    customerrefIdlabel.SetBinding(Label.TextColorProperty, "TextColor");
                    var namelabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    namelabel.SetBinding(Label.TextProperty, "name");
                    namelabel.SetBinding(Label.TextColorProperty, "TextColor");
                    var addresslabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.MiddleTruncation };
                    addresslabel.SetBinding(Label.TextProperty, "address");
                    // The source is this control because the row's BindingContext is a customer,
                    // which has no IsVisibleTabletLabel.
                    addresslabel.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));
                    addresslabel.SetBinding(Label.TextColorProperty, "TextColor");

                    var phoneLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.MiddleTruncation };
                    phoneLabel.SetBinding(Label.TextProperty, "mobile");
                    phoneLabel.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));
                    phoneLabel.SetBinding(Label.TextColorProperty, "TextColor");

                    // The phone-only copy of the mobile number sits in row 1 under the name. It
                    // shows when IsVisibleMobileLabel is true and rdPhone is Auto.
                    var phoneLabel_mobile = new HideEmptyLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.MiddleTruncation };
                    phoneLabel_mobile.SetBinding(Label.TextProperty, "mobile");
                    phoneLabel_mobile.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));
                    phoneLabel_mobile.SetBinding(Label.TextColorProperty, "TextColor");

                    var layout = new Grid
                    {
                        RowSpacing = 0,
                        Padding = 10,
                        RowDefinitions = {
                            new RowDefinition { Height = GridLength.Auto },
                            rdPhone
                        },
                        ColumnDefinitions = {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            cold,
                            cold
                        }
                    };
                    // Applies the per-customer background chosen in FilterData or in the scan
                    // handler.
                    layout.SetBinding(BackgroundColorProperty, "BackgroundColor");

                    layout.Children.Add(customerrefIdlabel, 0, 0);
                    layout.Children.Add(namelabel, 1, 0);
                    layout.Children.Add(phoneLabel_mobile, 1, 1);
                    layout.Children.Add(addresslabel, 2, 0);
                    layout.Children.Add(phoneLabel, 3, 0);

                    var line = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["SeparatorLine"]
                    };
                    return new StackLayout { Padding = 0, Spacing = 0, Children = { layout, line } };
                }),
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
            // Selection is the only path from a tapped row to CustomerSelected.
            collectionView.SelectionChanged += CollectionView_SelectionChanged;


            refreshView = new RefreshView { Content = collectionView };
            refreshView.SetBinding(RefreshView.CommandProperty, new Binding("LoadItemsCommand"));
            // Two-way, so a pull gesture sets IsBusy to true, and the finally block in
            // ExecuteLoadItemsCommand turns the spinner off.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
        }

        /// <summary>
        /// Shows a popup with a live camera scanner. Each decoded code goes to Handle_OnScanResult,
        /// which closes the popup itself when it finds or lists customers.
        /// </summary>
        private async void OpenScannerModal()
        {
            if (isTappedScanner)
            {
                return;
            }
            isTappedScanner = true;

            var topLine = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            var closeImage = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"],
            };
            var closeRecognizer = new TapGestureRecognizer();
            closeRecognizer.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            closeImage.GestureRecognizers.Add(closeRecognizer);

            var popupHeaderLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                    {
                        new Label
                        {
                            Text="Scan Customer",
                            FontSize=18,
                            Style=(Style)Application.Current.Resources["BoldTextStyle"]
                        },
                        closeImage
                    }
            };

            // Scanning starts as soon as the view appears, with no extra step.
            ZXingScannerView zxing = new ZXingScannerView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsScanning = true,
            }; ;
            // Detaching before attaching makes sure the handler is subscribed only once on this
            // scanner view.
            zxing.OnScanResult -= Handle_OnScanResult;
            zxing.OnScanResult += Handle_OnScanResult;

            var overlay = new ZXingDefaultOverlay();
            var overLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    zxing, overlay
                }
            };

            var popupLayout = new StackLayout
            {
                Children =
                {
                    popupHeaderLayout,
                    topLine,
                    overLayout
                }
            };

            var frame = new Frame
            {
                Content = popupLayout,
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Tapping outside does not dismiss it. Only the close image or a handled scan pops it.
            var popUpPage = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frame,
                Padding = new Thickness(20),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            await PopupNavigation.Instance.PushAsync(popUpPage);

            isTappedScanner = false;
        }

        /// <summary>
        /// Runs on every size change but decides only from Variables.isPhone, not from the width. A
        /// phone gets the two-line row with the address and mobile columns collapsed, and a tablet
        /// gets four columns on one line.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (Variables.isPhone)
            {
                rdPhone.Height = GridLength.Auto;
                cold.Width = 0;
                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;

            }
            else
            {
                rdPhone.Height = 0;
                cold.Width = new GridLength(1, GridUnitType.Star);
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;
            }
        }

        /// <summary>
        /// Takes the text before the first ';' of a scanned code as a mobile number and looks up
        /// customers by it. It then raises CustomerSelected for a single match, lists several
        /// matches, or reports that nothing was found.
        /// </summary>
        private async void Handle_OnScanResult(ZXing.Result result)
        {
            if (result == null)
                return;

            // Scanner results arrive off the UI thread; the lookup and its UI updates run on it.
            if (Xamarin.Forms.Device.IsInvokeRequired)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Handle_OnScanResult(result));
                return;
            }

            // The camera keeps producing results while it runs. This drops every further result
            // until the current one has been handled.
            if (scanning)
                return;

            scanning = true;

            try
            {
                string mobile = "";
                // Split always returns at least one element, so a blank code yields an empty
                // mobile and ends in the warning. For example, "0912345678;x" gives the mobile
                // "0912345678".
                string[] splitted_value = result.Text.Split(';');
                if (splitted_value.Count() > 0)
                {
                    mobile = splitted_value[0];
                }
                if (string.IsNullOrWhiteSpace(mobile))
                {
                    await AlertDialog.ShowWarningDialog("Invalid qr code.");
                    // Cleared here so the still-open scanner can accept the next code. The finally
                    // block would also clear it.
                    scanning = false;
                    return;
                }

                SaleCustomerSync selected_customer = null;

                if (await Functions.IsConnectedWithServer())
                {
                    var getCus = await sale_customer.GetByMobile(mobile);
                    // Server results are converted to SaleCustomerSync. These are new objects, not
                    // the instances already held in AllDataList.
                    var customer_list = getCus?.ToDerived<Model.sale_customer, SaleCustomerSync>();

                    if (customer_list != null)
                    {
                        if (customer_list.Count > 1)
                        {
                            var topCus = new List<SaleCustomerSync>();
                            foreach (var d in customer_list)
                            {
                                // Only customers already loaded into this list count, so server
                                // matches outside the list's scope are dropped.
                                if (SaleCustomerDict.ContainsKey(d.customerid))
                                {
                                    // Colours are set by hand because these server objects never
                                    // passed through FilterData.
                                    d.TextColor = d.is_black ? Color.White : Color.Black;
                                    d.BackgroundColor = d.is_black ? Color.Black : Color.White;
                                    topCus.Add(d);
                                }
                            }

                            // With two or more usable matches, the user chooses. The list shows
                            // just those customers, the search box shows the mobile without
                            // refiltering, and the scanner closes.
                            if (topCus.Count > 1)
                            {
                                DataList.Clear();
                                DataList.AddRange(topCus, NotifyCollectionChangedAction.Add);
                                SearchText = mobile;
                                await PopupNavigation.Instance.PopAsync();
                                return;
                            }
                            else
                            {
                                // Zero or one remaining match. FirstOrDefault gives null or that
                                // customer, and null leads to the not-found dialog.
                                selected_customer = topCus.FirstOrDefault();
                            }
                        }
                        else
                        {
                            var cus = customer_list.FirstOrDefault();
                            if (cus != null)
                            {
                                // A single server match is used only when its customerid is in the
                                // loaded list.
                                if (SaleCustomerDict.ContainsKey(cus.customerid))
                                {
                                    selected_customer = cus;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Offline, the lookup is an exact mobile match among loaded customers, and the
                    // first match wins.
                    selected_customer = AllDataList.FirstOrDefault(x => x.mobile == mobile);
                }

                if (selected_customer == null)
                {
                    // The scanner popup stays open, so another code can be tried.
                    await AlertDialog.ShowInformationDialog(AppResources.CustomerNotFound);
                    scanning = false;
                    return;
                }
                // The scanner popup is closed before subscribers are notified, so a subscriber's
                // own navigation starts from the page that opened it.
                await PopupNavigation.Instance.PopAsync();
                CustomerSelected?.Invoke(this, selected_customer);
            }
            catch (Exception er)
            {
                await AlertDialog.ShowErrorDialog(er.Message);
            }
            finally
            {
                // Reached on every path, including the early returns inside try, so scanning is
                // never left set.
                scanning = false;
            }

        }

        /// <summary>
        /// Opens a form popup for a new customer. Saving validates the form, stores the customer on
        /// the server when it is reachable or only locally otherwise, and then raises
        /// CustomerSelected with it.
        /// </summary>
        private async void AddTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (IsClickedAddCustomer)
            {
                return;
            }
            IsClickedAddCustomer = true;
            // Must happen before the entries are bound below, so their "SaleCustomer.*" paths
            // resolve to this fresh object.
            SaleCustomer = GetNewCustomerObj();

            // The new customer is tied to the signed-in user's branch.
            SaleCustomer.branches = SaleCustomer.branches.Add(new Guid[] { Variables.CurrentUser.branchid });

            var topLine = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var bottomLine = new BoxView { Style = (Style)Application.Current.Resources["Line"] };

            var closeImage = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"],
            };
            var closeRecognizer = new TapGestureRecognizer();
            closeRecognizer.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync();
            };
            closeImage.GestureRecognizers.Add(closeRecognizer);

            var popupHeaderLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                    {
                        new Label
                        {
                            Text=AppResources.NewCustomer,
                            FontSize=18,
                            Style=(Style)Application.Current.Resources["BoldTextStyle"]
                        },
                        closeImage
                    }
            };

            var customerIdLabel = new Label { Style = (Style)Application.Current.Resources["BoldTextStyle"], Text = AppResources.CustomerId };

            veCustomerId = new ValidationEntry();
            // The source is this control, and the path goes through SaleCustomer, so typing writes
            // straight into the object being created.
            veCustomerId.SetBinding(ValidationEntry.TextProperty, new Binding("SaleCustomer.customer_ref_id", source: this.BindingContext));
            // These rules read SaleCustomer directly instead of the entry text passed in as t. The
            // empty check comes first, and the 20-character limit means a 21-character id fails.
            veCustomerId.Rules.Add(new ValidationRule { Rule = t => !string.IsNullOrWhiteSpace(SaleCustomer.customer_ref_id), ErrMsg = AppResources.CustomerIdWarning });
            veCustomerId.Rules.Add(new ValidationRule { Rule = t => SaleCustomer.customer_ref_id.Length <= 20, ErrMsg = AppResources.WarningMax_20 });
            veCustomerId.Rules.Add(new ValidationRule { Rule = t => !Functions.IsContainUnicodeCharacter(SaleCustomer.customer_ref_id), ErrMsg = AppResources.InvalidCustomerId });

            var customerIdLayout = new StackLayout
            {
                Children = {
                    customerIdLabel,
                    veCustomerId
                },
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var customerNameLabel = new Label { Style = (Style)Application.Current.Resources["BoldTextStyle"], Text = AppResources.Name };

            var veCustomerName = new ValidationEntry();
            veCustomerName.SetBinding(ValidationEntry.TextProperty, new Binding("SaleCustomer.name", source: this.BindingContext));
            veCustomerName.Rules.Add(new ValidationRule { Rule = t => !string.IsNullOrWhiteSpace(SaleCustomer.name), ErrMsg = AppResources.WarningName });
            veCustomerName.Rules.Add(new ValidationRule { Rule = t => SaleCustomer.name.Length <= 50, ErrMsg = AppResources.WarningMax_50 });

            var customerNameLayout = new StackLayout
            {
                Children = {
                    customerNameLabel,
                    veCustomerName
                },
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var customerMobileLabel = new Label { Style = (Style)Application.Current.Resources["BoldTextStyle"], Text = AppResources.Mobile };

            var veMobile = new ValidationEntry();
            veMobile.SetBinding(ValidationEntry.TextProperty, new Binding("SaleCustomer.mobile", source: this.BindingContext));
            veMobile.Rules.Add(new ValidationRule { Rule = t => SaleCustomer.mobile.Length <= 50, ErrMsg = AppResources.WarningMax_50 });

            var customerMobileLayout = new StackLayout
            {
                Children = {
                    customerMobileLabel,
                    veMobile
                },
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var customerCityLabel = new Label { Style = (Style)Application.Current.Resources["BoldTextStyle"], Text = AppResources.City };

            // Offers every loaded city, including "None". The initial SelectedItem is the default
            // picked in GetNewCustomerObj, and the binding below keeps SaleCustomer.city in step
            // with the picker.
            var pickerCity = new PopupPicker()
            {
                DisplayMember = nameof(City.name),
                TitleName = AppResources.City,
                ItemsSource = Cities,
                SelectedItem = SaleCustomer.city
            };
            pickerCity.SetBinding(PopupPicker.SelectedItemProperty, new Binding("SaleCustomer.city", source: this.BindingContext));

            var customerCityLayout = new StackLayout
            {
                Children = {
                    customerCityLabel,
                    pickerCity
                },
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var customerAddressLabel = new Label { Style = (Style)Application.Current.Resources["BoldTextStyle"], Text = AppResources.Address };

            var veAddress = new ValidationEditor();
            veAddress.SetBinding(ValidationEditor.TextProperty, new Binding("SaleCustomer.address", source: this.BindingContext));
            veAddress.Rules.Add(new ValidationRule { Rule = t => SaleCustomer.address.Length <= 500, ErrMsg = AppResources.WarningMax_500 });

            var customerAddressLayout = new StackLayout
            {
                Children = {
                    customerAddressLabel,
                    veAddress
                },
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var popupbodyLayout = new StackLayout
            {
                Padding = 10,
                Spacing = 10,
                Children = {
                    customerIdLayout,
                    customerNameLayout,
                    customerMobileLayout,
                    customerCityLayout,
                    customerAddressLayout
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var popupBodyScrollView = new ScrollView
            {
                Content = popupbodyLayout,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            var saveBtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["SaveButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            saveBtn.Clicked += async (sd, er) =>
            {
                // Because of short-circuiting, the server or database duplicate lookup runs only
                // after the id passes its local rules. The other fields are checked one at a time
                // after that, and the first failure stops the save.
                if (!veCustomerId.Validate() || !await CheckIsDuplicateCustomer())
                {
                    return;
                }
                if (!veCustomerName.Validate()) { return; }
                if (!veMobile.Validate()) { return; }
                if (!veAddress.Validate()) { return; }

                // Choosing "None" stores a null cityid. When city is null, cityid is left as it
                // was.
                if (SaleCustomer.city != null)
                {
                    if (SaleCustomer.city.cityid == Guid.Empty)
                    {
                        SaleCustomer.cityid = null;
                    }
                    else
                    {
                        SaleCustomer.cityid = SaleCustomer.city.cityid;
                    }
                }
                SaleCustomer.userid = Variables.CurrentUser?.userid;
                // Marks the record as not yet synced. A successful server save below clears it
                // again.
                if (!SaleCustomer.dirty)
                {
                    SaleCustomer.dirty = true;
                }
                try
                {
                    // A semaphore shared across the app serialises the save. The finally block
                    // releases it on every exit, including the early returns.
                    await Variables.semaphore.WaitAsync();

                    #region offline support
                    // A non-null server time means the server is reachable, and the customer is
                    // saved there first.
                    DateTime? serverDate = await Functions.CheckNetworkAvailableByServerDateTime();
                    if (serverDate != null)
                    {
                        //check different of server and device datetime
                        if (!await Functions.CheckDiffOfServerAndDeviceDateTime(serverDate.Value))
                        {
                            return;
                        }

                        int result = await sale_customer.Save(SaleCustomer);
                        // Only a positive result makes the customer a clean server record, stored
                        // locally and added to the DataManager caches. Otherwise nothing is stored
                        // and the popup stays open.
                        if (result > 0)
                        {
                            SaleCustomer.dirty = false;
                            SaleCustomer.is_serverdata = true;
                            await DataAccess.SaleCustomer.InsertAsync(SaleCustomer);
                            DataManager.Sale_Customers.Add(SaleCustomer);
                            DataManager.Sale_Customer_Dict.Add(SaleCustomer.customerid, SaleCustomer);
                            DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);

                            // These flags ask other screens to reload their customer-related data
                            // next time they are shown.
                            ShouldRefresh.IsShouldRefreshCustomer = true;
                            ShouldRefresh.IsShouldRefreshBirthdayCustomer = true;
                            ShouldRefresh.IsShouldRefreshDataInOfflineCreditPayment = true;
                            ShouldRefresh.IsShouldRefreshCustomerInActivity = true;
                            ShouldRefresh.IsShouldRefreshDataInCustomerDashboard = true;
                            ShouldRefresh.IsShouldRefreshDataInOrderConfirmation = true;
                            ShouldRefresh.IsShouldRefreshDataInSaleVoucherList = true;
                            ShouldRefresh.IsShouldRefreshDataInWarrantyList = true;
                            ShouldRefresh.IsShouldRefreshDataInWarrantyList = true;

                            CustomerSelected?.Invoke(this, SaleCustomer);
                        }
                        // Returns whatever the server result was, so the offline branch below runs
                        // only when the server could not be reached.
                        return;
                    }
                    #endregion

                    // Offline path: the customer is stored locally with dirty still true, ready
                    // for a later sync.
                    await DataAccess.SaleCustomer.InsertAsync(SaleCustomer);

                    DataManager.Sale_Customers.Add(SaleCustomer);
                    DataManager.Sale_Customer_Dict.Add(SaleCustomer.customerid, SaleCustomer);
                    DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);

                    ShouldRefresh.IsShouldRefreshCustomer = true;
                    ShouldRefresh.IsShouldRefreshBirthdayCustomer = true;
                    ShouldRefresh.IsShouldRefreshDataInOfflineCreditPayment = true;
                    ShouldRefresh.IsShouldRefreshCustomerInActivity = true;
                    ShouldRefresh.IsShouldRefreshDataInCustomerDashboard = true;
                    ShouldRefresh.IsShouldRefreshDataInOrderConfirmation = true;
                    ShouldRefresh.IsShouldRefreshDataInSaleVoucherList = true;
                    ShouldRefresh.IsShouldRefreshDataInWarrantyList = true;
                    ShouldRefresh.IsShouldRefreshDataInWarrantyList = true;

                    // The popup is not closed here. The new customer is passed on, and this list's
                    // own AllDataList is not reloaded.
                    CustomerSelected?.Invoke(this, SaleCustomer);
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    Variables.semaphore.Release();
                }
            };

            var popupFooterLayout = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    saveBtn
                }
            };

            var popupLayout = new StackLayout
            {
                Children =
                {
                    popupHeaderLayout,
                    topLine,
                    popupBodyScrollView,
                    bottomLine,
                    popupFooterLayout
                }
            };

            var frame = new Frame
            {
                Content = popupLayout,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                WidthRequest = 450,
                CornerRadius = 5
            };



            // Tapping outside does not close the form. Only the close image dismisses it.
            var popUpPage = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frame,
                Padding = new Thickness(10),
                CloseWhenBackgroundIsClicked = false
            };
            await PopupNavigation.Instance.PushAsync(popUpPage);

            // Reset right after the push, so the button works again once this popup has appeared.
            IsClickedAddCustomer = false;
        }

        /// <summary>
        /// Raises CustomerSelected for the row that became selected, including the "All" and "-"
        /// sentinel rows with Guid.Empty. An empty selection is ignored.
        /// </summary>
        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;
            var selectedSaleCustomer = args.CurrentSelection.First() as SaleCustomerSync;

            if (selectedSaleCustomer == null)
                return;

            // The flag is set and cleared around a synchronous invoke, so it only blocks a
            // selection change raised from inside a CustomerSelected handler.
            if (IsTapped)
                return;
            IsTapped = true;
            CustomerSelected?.Invoke(this, selectedSaleCustomer);
            IsTapped = false;
        }
    }
}
