/*
 * Shows a searchable, pull-to-refresh list of purchase suppliers and raises SupplierSelected when
 * the user picks a row or saves a new supplier. The constructor builds the search row, column
 * header and CollectionView, binds them to properties of the control itself, and then triggers
 * LoadItemsCommand after a short delay. The load fills AllDataList, and FilterData derives the
 * bound DataList from it; any change to SearchText re-runs that filter. OnSizeAllocated switches
 * shared row and column definitions between the phone and tablet layouts. With add permission, a
 * plus button opens a popup form whose save handler validates the input, stores the supplier on
 * the server or only locally, updates the DataManager caches and sets the ShouldRefresh flags.
 */
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.Controls
{
    /// <summary>
    /// The control is its own BindingContext, so every plain path in the SetBinding calls below
    /// names a property of this class, and OnPropertyChanged on those properties is what updates
    /// the views.
    /// </summary>
    public class SupplierChooseListView : StackLayout
    {
        /// <summary>
        /// Recreated each time the add popup opens; CheckIsDuplicateCustomer writes its error
        /// state, so the popup must have built it before a save runs.
        /// </summary>
        private ValidationEntry veSupplierId;

        /// <summary>
        /// Guards SupplierSelected against re-entry while a handler is still running for the
        /// current selection.
        /// </summary>
        private bool IsTapped = false;
        /// <summary>
        /// Blocks a second tap on the plus button from building another popup while the first is
        /// still being pushed.
        /// </summary>
        private bool IsClickedAdd = false;
        private bool isBusy;

        private bool isEnableToAddSupplier;

        private bool isSelectableAll;
        private bool isVisibleTabletLabel;
        private bool isVisibleMobileLabel;
        private string searchText;
        private PurchaseSupplier supplier;

        /// <summary>
        /// Filtered and sorted view that the CollectionView displays; FilterData rebuilds it from
        /// AllDataList.
        /// </summary>
        public ObservableRangeCollection<PurchaseSupplier> DataList { get; set; }
        /// <summary>
        /// Full set returned by the last load; FilterData never changes it, so clearing the search
        /// restores every supplier.
        /// </summary>
        public ObservableRangeCollection<PurchaseSupplier> AllDataList { get; set; }
        /// <summary>
        /// Bound to the RefreshView, so a pull gesture runs it; the delayed call at the end of
        /// InitializeCustomerListView runs it once on start.
        /// </summary>
        public Command LoadItemsCommand { get; set; }

        /// <summary>
        /// Receives either the selected row (which can be the "All" placeholder with Guid.Empty as
        /// its id) or a supplier that was just saved from the popup.
        /// </summary>
        public event EventHandler<PurchaseSupplier> SupplierSelected;
        /// <summary>
        /// Serves both as the re-entry guard for loading and as the one-way source of the
        /// RefreshView spinner.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        /// <summary>
        /// Shows or hides the add button by resizing cold_add to 50 or 0. That column exists in the
        /// search grid only when the user has add permission, so without it this setter changes
        /// nothing visible.
        /// </summary>
        public bool IsEnableToAddSupplier
        {
            get { return isEnableToAddSupplier; }
            set
            {
                isEnableToAddSupplier = value;
                if (isEnableToAddSupplier)
                {
                    cold_add.Width = 50;
                }
                else
                {
                    cold_add.Width = 0;
                }
                OnPropertyChanged("IsEnableToAddSupplier");
            }
        }

        /// <summary>
        /// Read only inside FilterData; setting it does not re-filter, so the "All" row appears or
        /// disappears at the next load or search change.
        /// </summary>
        public bool IsSelectableAll
        {
            get { return isSelectableAll; }
            set
            {
                isSelectableAll = value;
                OnPropertyChanged("IsSelectableAll");
            }
        }
        /// <summary>
        /// Bound to the address and tablet phone columns in the header and in every row;
        /// OnSizeAllocated keeps it opposite to IsVisibleMobileLabel.
        /// </summary>
        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged("IsVisibleTabletLabel");
            }
        }
        /// <summary>
        /// Bound to the phone label shown under the name on phones.
        /// </summary>
        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged("IsVisibleMobileLabel");
            }
        }
        /// <summary>
        /// The search bar writes here through its binding; the setter filters before notifying, so
        /// DataList is already updated when listeners see the change. GetNewSupplierObj also reads
        /// it to prefill the name.
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                FilterData();
                OnPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// The supplier being edited in the add popup. The form's entries bind to "Supplier.x"
        /// paths, so replacing this object re-targets all of them at once.
        /// </summary>
        public PurchaseSupplier Supplier
        {
            get { return supplier; }
            set
            {
                supplier = value;
                OnPropertyChanged("Supplier");
            }
        }

        /// <summary>
        /// One instance is shared by the header grid and every row grid for their address and phone
        /// columns, so OnSizeAllocated can collapse or widen all of them with a single assignment.
        /// </summary>
        private readonly ColumnDefinition cold = new ColumnDefinition();
        /// <summary>
        /// Column for the add button; it starts at 50 so the button shows before
        /// IsEnableToAddSupplier is ever set.
        /// </summary>
        private readonly ColumnDefinition cold_add = new ColumnDefinition() { Width = 50 };
        /// <summary>
        /// Shared second row of each item grid, where the phone sits under the name; it is Auto on
        /// phones and 0 on tablets.
        /// </summary>
        private readonly RowDefinition rdPhone = new RowDefinition() { Height = GridLength.Auto };

        /// <summary>
        /// The collections and the command must exist before InitializeCustomerListView binds to
        /// them. Because that method is async void, it returns at its Task.Delay, and
        /// BindingContext is assigned before the first load runs.
        /// </summary>
        public SupplierChooseListView()
        {
            DataList = new ObservableRangeCollection<PurchaseSupplier>();
            AllDataList = new ObservableRangeCollection<PurchaseSupplier>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            InitializeCustomerListView();
            BindingContext = this;
        }


        /// <summary>
        /// If a load is already running, the call is ignored. AllDataList is cleared before the
        /// fetch, so a failed fetch leaves it empty. Exceptions are swallowed, and the finally
        /// block always resets IsBusy, which also stops the refresh spinner.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                AllDataList.Clear();
                var data = await DataManager.GetPurchaseSuppliers();
                AllDataList.AddRange(data);
                // Re-applies the current search and the "All" option to the fresh data.
                FilterData();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Rebuilds DataList from AllDataList using a case-insensitive substring match on name or
        /// supplier_ref_id. For example, search "AB" becomes "ab", which matches a name "Abc Ltd"
        /// and also a supplier whose name is null but whose ref id is "ab-9". A null field counts
        /// as no match, and a blank or whitespace-only search keeps every supplier.
        /// </summary>
        private void FilterData()
        {
            string txtSearch = SearchText?.ToLower();
            // Typed as IEnumerable so the Where result can be assigned back to the same variable.
            var data = AllDataList as System.Collections.Generic.IEnumerable<PurchaseSupplier>;
            if (!string.IsNullOrWhiteSpace(txtSearch))
                data = data.Where(d => (d.name?.ToLower().Contains(txtSearch) ?? false) || (d.supplier_ref_id?.ToLower().Contains(txtSearch) ?? false)).AsEnumerable();
            // Sorting by supplier_ref_id happens after filtering, so the order stays the same
            // whatever the search text.
            DataList.ReplaceRange(data.OrderBy(d => d.supplier_ref_id));

            // The placeholder is inserted after sorting so it always stays at index 0. It never
            // enters AllDataList and is rebuilt on every filter.
            if (IsSelectableAll)
            {
                var firstItem = new PurchaseSupplier { supplierid = Guid.Empty, supplier_ref_id = Variables.All, phone = "" };
                DataList.Insert(0, firstItem);
            }
        }

        /// <summary>
        /// Builds the whole view tree once: the search row with an optional add button, the column
        /// header, and the refreshable list. It then waits briefly and triggers the first load.
        /// </summary>
        private async void InitializeCustomerListView()
        {
            var entry = new SearchBar
            {
                Placeholder = AppResources.Search,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Two-way link to SearchText; every keystroke re-filters the list.
            entry.SetBinding(SearchBar.TextProperty, "SearchText");
            var edtSearch = new Frame
            {
                Padding = 8,
                BackgroundColor = (Color)Application.Current.Resources["Primary"],
                HorizontalOptions = LayoutOptions.End,
                HasShadow = false,
                CornerRadius = 30,
                Content = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = {
                    new Image
                    {
                        Source = "plus.png",
                        WidthRequest=30,
                        HeightRequest=30,
                    },
                } },
            };
            // The whole rounded frame around the plus image is the tap target for opening the
            // new-supplier popup.
            var addTapGestureRecognizer = new TapGestureRecognizer();
            addTapGestureRecognizer.Tapped += AddTapGestureRecognizer_Tapped;
            edtSearch.GestureRecognizers.Add(addTapGestureRecognizer);

            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowDefinitions = {
                        new RowDefinition{ Height = GridLength.Auto },
                }
                ,
                ColumnDefinitions = {
                                new ColumnDefinition{ Width=GridLength.Star},
                            },
            };
            grid.Children.Add(entry, 0, 0);
            // The add column and button are added only for users with Add permission on suppliers;
            // otherwise the search bar fills the single star column.
            if (Functions.IsAccessPermission("SupplierToolStripMenuItem", PermissionStatus.Add))
            {
                grid.ColumnDefinitions.Add(cold_add);
                grid.Children.Add(edtSearch, 1, 0);
            }

            var lblName1 = new Label
            {
                Text = AppResources.Id,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["FrameBoldTextStyle"] as Style
            };

            var lblName2 = new Label
            {
                Text = AppResources.Name,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["FrameBoldTextStyle"] as Style
            };
            var lblName3 = new Label
            {
                Text = AppResources.Address,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["FrameBoldTextStyle"] as Style
            };
            // The header's address and mobile captions follow the same flag as the matching row
            // cells, so the captions and the columns hide together.
            lblName3.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            var lblName4 = new Label
            {
                Text = AppResources.Mobile,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["FrameBoldTextStyle"] as Style
            };
            lblName4.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            // Its first two columns are equal star widths, and the last two share cold, so they
            // line up with the item grids below.
            var headerGrid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto }
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition{ Width=new GridLength(1,GridUnitType.Star)},
                        new ColumnDefinition{ Width=new GridLength(1,GridUnitType.Star)} ,
                        cold,
                        cold,
                    },
                Children = {
                        { lblName1, 0, 0 },
                        { lblName2, 1, 0 },
                        { lblName3, 2, 0 },
                        { lblName4, 3, 0 }
                    }
            };

            var headerFrame = new Frame
            {
                Style = Application.Current.Resources["HFrame"] as Style,
                Content = new StackLayout
                {
                    Children = { headerGrid }
                },
            };
            // Each item is a four-column grid matching the header, followed by a separator line.
            var colView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var lblId = new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        Style = Application.Current.Resources["TextStyle"] as Style,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    lblId.SetBinding(Label.TextProperty, "supplier_ref_id");
                    var lblName = new Label
                    {
                        HorizontalTextAlignment = TextAlignment.Start,
                        Style = Application.Current.Resources["TextStyle"] as Style
                    };
                    lblName.SetBinding(Label.TextProperty, "name");
                    var spAddress = new Label
                    {
                        Style = Application.Current.Resources["TextStyle"] as Style,
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    spAddress.SetBinding(Label.TextProperty, "address");
                    // Inside the template the BindingContext is the supplier, so the layout flags
                    // on this control must be bound with an explicit source.
                    spAddress.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                    var lblMobile_1 = new Label
                    {
                        Style = Application.Current.Resources["TextStyle"] as Style,
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };

                    lblMobile_1.SetBinding(Label.TextProperty, "phone");
                    lblMobile_1.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                    // Phone-only copy of the phone number, placed in row 1 under the name; on
                    // tablets it is hidden and rdPhone is 0.
                    var lblMobile_2 = new HideEmptyLabel
                    {
                        Style = Application.Current.Resources["TextStyle"] as Style,
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    lblMobile_2.SetBinding(Label.TextProperty, "phone");
                    lblMobile_2.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));

                    var dataGrid = new Grid
                    {
                        RowSpacing = 0,
                        Padding = 10,
                        RowDefinitions =
                            {
                                new RowDefinition{ Height = GridLength.Auto },
                                rdPhone
                            },
                        ColumnDefinitions =
                            {
                                new ColumnDefinition{ Width=new GridLength(1,GridUnitType.Star)},
                                new ColumnDefinition{ Width=new GridLength(1,GridUnitType.Star)} ,
                                cold,
                                cold,
                            },
                        Children = {
                                { lblId, 0, 0 },
                                { lblName, 1, 0 },
                                { lblMobile_2, 1, 1 }, //on mobile only
                                { spAddress, 2, 0 },
                                { lblMobile_1, 3, 0 } //on tablet only
                            }
                    };
                    var boxView = new BoxView { Style = Application.Current.Resources["SeparatorLine"] as Style };
                    var nullableData = new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = {
                        dataGrid,
                        boxView
                    },
                    };
                    return nullableData;
                })
            };
            colView.SetBinding(CollectionView.ItemsSourceProperty, "DataList");
            // Selecting a row goes straight to SupplierSelected through
            // CollectionView_SelectionChanged.
            colView.SelectionChanged += CollectionView_SelectionChanged;

            var rview = new RefreshView
            {
                Content = colView
            };
            rview.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // One-way binding matters here: RefreshView sets IsRefreshing itself when pulled, and
            // with a two-way binding that would set IsBusy to true before the command runs, so
            // ExecuteLoadItemsCommand would return at once.
            rview.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);


            Padding = new Thickness(10, 13, 10, 10);
            Spacing = 10;
            Children.Add(grid);
            Children.Add(headerFrame);
            Children.Add(rview);

            // The constructor resumes at this await and sets BindingContext, so the load starts
            // only after the bindings are live.
            await Task.Delay(80);
            LoadItemsCommand.Execute(null);

        }
        /// <summary>
        /// New supplier with a fresh Guid and empty strings rather than nulls, so the length rules
        /// can read every field. Typing "Acme" in the search and then tapping plus opens the form
        /// with the name "Acme" already filled in.
        /// </summary>
        PurchaseSupplier GetNewSupplierObj()
        {
            return new PurchaseSupplier
            {
                supplierid = Guid.NewGuid(),
                supplier_ref_id = "",
                name = !string.IsNullOrWhiteSpace(SearchText) ? Functions.CloneObj(SearchText) : "",
                address = "",
                phone = "",
                branches = Array.Empty<Guid>(),
                city = "",
                lang = "en",
                suptype = "",
             };
        }
        /// <summary>
        /// Returns true when GetByNaturalId finds no stored supplier with the entered ref id. On a
        /// match it marks veSupplierId invalid with a duplicate message and returns false.
        /// </summary>
        private async Task<bool> CheckIsDuplicateCustomer()
        {
            if (await Functions.IsConnectedWithServer())
            {
                var cusDup = await DataAccess.PurchaseSupplier.GetByNaturalId(Supplier.supplier_ref_id);
                if (cusDup == null)
                    return true;
                veSupplierId.IsValid = false;
                veSupplierId.ErrorText = "Supplier id is duplicate.";
                return false;
            }
            else
            {
                var cusDup = await DataAccess.PurchaseSupplier.GetByNaturalId(Supplier.supplier_ref_id);
                if (cusDup == null)
                    return true;
                veSupplierId.IsValid = false;
                veSupplierId.ErrorText = "Supplier id is duplicate.";
                return false;
            }
        }
        /// <summary>
        /// Runs on every layout pass but decides by Variables.isPhone rather than by width. Because
        /// cold and rdPhone are shared, the header and all rows switch together.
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
        /// Ignores an empty selection and any item that is not a PurchaseSupplier. IsTapped is set
        /// only for the length of the synchronous Invoke call, which blocks nested selection
        /// changes raised by a handler.
        /// </summary>
        void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
                return;
            if (!(args.CurrentSelection.First() is PurchaseSupplier data))
                return;
            if (IsTapped)
                return;
            IsTapped = true;
            SupplierSelected?.Invoke(this, data);
            IsTapped = false;
        }

        /// <summary>
        /// Builds and pushes the new-supplier popup. IsClickedAdd is cleared once PushAsync
        /// completes, not when the popup closes.
        /// </summary>
        private async void AddTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (IsClickedAdd)
                return;
            IsClickedAdd = true;
            Supplier = GetNewSupplierObj();
            // The new supplier starts with the current user's branch id added to its otherwise
            // empty branches.
            Supplier.branches = Supplier.branches.Add(Variables.CurrentUser.branchid);
            var lineTitle = new BoxView { Style = Application.Current.Resources["Line"] as Style };
            var lineAddButtons = new BoxView { Style = Application.Current.Resources["Line"] as Style };
            var btnClose = new Image
            {
                Style = Application.Current.Resources["ModalCloseImage"] as Style,
            };
            // Pops the top popup; this and a successful save are the only ways out, because
            // background taps are disabled below.
            btnClose.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await PopupNavigation.Instance.PopAsync()),
            });
            var titleBar = new StackLayout { Padding = 10, Orientation = StackOrientation.Horizontal, Children = {
                    new Label { Text = AppResources.NewSupplier ,FontSize=18 , Style = Application.Current.Resources["BoldTextStyle"] as Style},
                    btnClose
                } };
            veSupplierId = new ValidationEntry { };
            // Supplier has just been replaced, so this path binds the entry to the new object's
            // ref id.
            veSupplierId.SetBinding(ValidationEntry.TextProperty, new Binding("Supplier.supplier_ref_id", source: BindingContext));
            var stackId = new StackLayout
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
                        new Label {  Style = Application.Current.Resources["BoldTextStyle"] as Style, Text= AppResources.SupplierId},
                        veSupplierId
                    },
            };
            // The id rules read Supplier directly rather than the entry text t, so they depend on
            // the binding having already written the typed text back. Together they require a
            // non-blank id of at most 20 characters that passes the Unicode check.
            veSupplierId.Rules.Add(new ValidationRule
            {
                Rule = (t) => !string.IsNullOrWhiteSpace(Supplier.supplier_ref_id),
                ErrMsg = AppResources.SupplierIdWarning
            });
            veSupplierId.Rules.Add(new ValidationRule
            {
                Rule = (t) => Supplier.supplier_ref_id.Length <= 20,
                ErrMsg = AppResources.WarningMax_20
            });
            veSupplierId.Rules.Add(new ValidationRule
            {
                Rule = (t) => !Functions.IsContainUnicodeCharacter(Supplier.supplier_ref_id),
                ErrMsg = AppResources.InvalidSupplierId
            });
            var veSupplierName = new ValidationEntry { };
            veSupplierName.SetBinding(ValidationEntry.TextProperty, new Binding("Supplier.name", source: BindingContext));
            var stackName = new StackLayout
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
                        new Label {  Style = Application.Current.Resources["BoldTextStyle"] as Style, Text= AppResources.Name},
                        veSupplierName
                    },
            };
            // The name is required and limited to 50 characters.
            veSupplierName.Rules.Add(new ValidationRule
            {
                Rule = (t) => !string.IsNullOrWhiteSpace(Supplier.name),
                ErrMsg = AppResources.WarningName
            });
            veSupplierName.Rules.Add(new ValidationRule
            {
                Rule = (t) => Supplier.name.Length <= 50,
                ErrMsg = AppResources.WarningMax_50
            });

            var veMobile = new ValidationEntry { };
            veMobile.SetBinding(ValidationEntry.TextProperty, new Binding("Supplier.phone", source: BindingContext));
            var stackMobile = new StackLayout
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
                        new Label {  Style = Application.Current.Resources["BoldTextStyle"] as Style, Text= AppResources.Mobile},
                        veMobile
                    },
            };
            // Phone, city and address only have length limits (50, 50 and 500) and may be empty.
            veMobile.Rules.Add(new ValidationRule
            {
                Rule = (t) => Supplier.phone.Length <= 50,
                ErrMsg = AppResources.WarningMax_50
            });
            var veCity = new ValidationEntry { };
            veCity.SetBinding(ValidationEntry.TextProperty, new Binding("Supplier.city", source: BindingContext));
            var stackCity = new StackLayout
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
                        new Label {  Style = Application.Current.Resources["BoldTextStyle"] as Style, Text= AppResources.City},
                        veCity
                    },
            };
            veCity.Rules.Add(new ValidationRule
            {
                Rule = (t) => Supplier.city.Length <= 50,
                ErrMsg = AppResources.WarningMax_50
            });
            var veAddress = new ValidationEditor { };
            veAddress.SetBinding(ValidationEditor.TextProperty, new Binding("Supplier.address", source: BindingContext));
            var stackAddress = new StackLayout
            {
                Padding = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
                        new Label {  Style = Application.Current.Resources["BoldTextStyle"] as Style, Text= AppResources.Address},
                        veAddress,
                    },
            };
            veAddress.Rules.Add(new ValidationRule
            {
                Rule = (t) => Supplier.address.Length <= 500,
                ErrMsg = AppResources.WarningMax_500
            });
            var scrollContent = new StackLayout { Padding = 10, Spacing = 10, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = {
                        stackId,
                        stackName,
                        stackMobile,
                        stackCity,
                        stackAddress,
                    } };
            ScrollView scrollView = new ScrollView { Content = scrollContent, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };
            var saveButton = new MyButton
            {
                Style = Application.Current.Resources["SaveButton"] as Style,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            // Handles the Save tap: validate, then store on the server when it is reachable,
            // otherwise only locally.
            saveButton.Clicked += async (sender, e) =>
            {
                // The && chain stops at the first failure, so the duplicate lookup runs only after
                // the id rules pass, and later fields are not validated or marked until the
                // earlier ones succeed.
                bool IsValid = veSupplierId.Validate() && await CheckIsDuplicateCustomer() && veSupplierName.Validate() && veMobile.Validate() && veAddress.Validate();
                if (!IsValid)
                    return;

                Supplier.userid = Variables.CurrentUser?.userid;
                // dirty is set before saving; only the server branch clears it after an upload, so
                // a locally saved supplier keeps it.
                if (!Supplier.dirty)
                    Supplier.dirty = true;

                try
                {
                    // Serialises this save with other code using Variables.semaphore; the finally
                    // block releases it on every exit, including the early return below.
                    await Variables.semaphore.WaitAsync();

                    // A null time from the server check sends the save down the local-only branch.
                    if (await Functions.CheckNetworkAvailableByServerDateTime() is var dt && dt != null)
                    {
                        // When the server and device clocks disagree, nothing is saved and the
                        // popup stays open.
                        if (!await Functions.CheckDiffOfServerAndDeviceDateTime(dt.Value))
                        {
                            return;
                        }
                        // Local storage and the caches are updated only after the server accepts
                        // the supplier; a result of zero or less saves nothing and shows no
                        // message.
                        if (await APIAccess.purchase_supplier.Save(Supplier) > 0)
                        {
                            Supplier.dirty = false;
                            Supplier.is_serverdata = true;
                            await DataAccess.PurchaseSupplier.InsertAsync(Supplier);
                            DataManager.Purchase_Suppliers.Add(Supplier);
                            DataManager.Purchase_Supplier_Dict.Add(Supplier.supplierid, Supplier);
                            DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);

                            // Flags that other screens read so they reload suppliers, purchase
                            // vouchers and offline payments.
                            ShouldRefresh.IsShouldRefreshSupplier = true;
                            ShouldRefresh.IsShouldRefreshDataInPurchaseVoucherList = true;
                            ShouldRefresh.IsShouldRefreshDataInOfflinePurchasePayment = true;
                            // Hands the new supplier to listeners just as a row selection would;
                            // the popup itself is not popped here.
                            SupplierSelected?.Invoke(this, Supplier);
                        }
                    }
                    else
                    {
                        // Offline save: same local insert, cache updates and event as the server
                        // branch, but is_serverdata is not set and dirty stays true.
                        await DataAccess.PurchaseSupplier.InsertAsync(Supplier);
                        DataManager.Purchase_Suppliers.Add(Supplier);
                        DataManager.Purchase_Supplier_Dict.Add(Supplier.supplierid, Supplier);
                        DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);

                        ShouldRefresh.IsShouldRefreshSupplier = true;
                        ShouldRefresh.IsShouldRefreshDataInPurchaseVoucherList = true;
                        ShouldRefresh.IsShouldRefreshDataInOfflinePurchasePayment = true;
                        SupplierSelected?.Invoke(this, Supplier);
                    }
                }
                catch (Exception ee)
                {
                    // Any exception from the save path is shown to the user, and the semaphore is
                    // still released.
                    await AlertDialog.ShowErrorDialog(ee.Message);
                }
                finally
                {
                    Variables.semaphore.Release();
                }

            };
            var saveLayout = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children = { saveButton }
            };

            // Fixed 450-wide card with the title, scrolling fields and save row;
            // CloseWhenBackgroundIsClicked is false, so an outside tap cannot discard the form.
            PopupPage popupPage = new PopupPage
            {
                Content = new Frame
                {
                    Content = new StackLayout
                    {
                        Children =
                        {
                            titleBar,
                            lineTitle,
                            scrollView,
                            lineAddButtons,
                            saveLayout ,
                        }
                    },
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 0,
                    WidthRequest = 450,
                    CornerRadius = 5,
                },
                CloseWhenBackgroundIsClicked = false,
                Padding = new Thickness(10)
            };
            await PopupNavigation.Instance.PushAsync(popupPage);
            IsClickedAdd = false;
        }
    }
}
