/*
 * Shows purchase cash payments as a grouped, pull-to-refresh list built in code, and lets the user
 * open a payment, start a new one or filter the list. The constructor builds the collection view
 * first and only then binds the page to a new OfflinePurchasePaymentListViewModel. The row, header
 * and footer templates bind to fields of each item or group, while the refresh view drives
 * LoadItemsCommand and IsBusy. OnSizeAllocated narrows or widens one shared column to hide the
 * account column on phones. The search popup edits pending temp fields, which are copied into the
 * view model and saved as the local filter only when Search is pressed.
 */
using RalriVio.Converters;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Controls;
using RalriVio.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflinePurchasePaymentListPage : ContentPage
    {

        /// <summary>
        /// Assigned in the constructor after InitializeBody has run, so the body-building code must
        /// not read it. The bindings made there are by property path and take effect once
        /// BindingContext is set.
        /// </summary>
        private OfflinePurchasePaymentListViewModel viewModel;
        /// <summary>
        /// Tap guards. IsTappedbtnSearch and IsTappedListRow each block the other handler as well
        /// as their own, so a row cannot open while the filter popup is being pushed, and the
        /// reverse. IsTappedPlus guards only the Plus handler.
        /// </summary>
        bool IsTappedbtnSearch;
        bool IsTappedListRow;
        bool IsTappedPlus;
        /// <summary>
        /// Guards the popup's Search button, so a second tap while the filter is still being
        /// applied and saved returns at once.
        /// </summary>
        bool isBusy = false;
        CollectionView collectionView;
        /// <summary>
        /// Pending filter values edited in the search popup. They reach the view model only when
        /// Search is pressed, so closing the popup with the close image discards them.
        /// </summary>
        PurchaseSupplier tempSelectedSupplier;
        DateTime tempSelectedsDate;
        DateTime tempSelectedeDate;
        bool tempIsDateFilter;
        public OfflinePurchasePaymentListPage()
        {
            // Loads the XAML, which defines bodyLayout, so InitializeBody must run after this
            // call.
            InitializeComponent();
            InitializeBody();
            BindingContext = viewModel = new OfflinePurchasePaymentListViewModel();
            // Seeds the pending filter from the view model's starting values. SearchBtn_Clicked
            // reseeds them each time the popup opens.
            tempSelectedSupplier = viewModel.SelectedSupplier.CloneObj();
            tempSelectedsDate = viewModel.SelectedsDate.CloneObj();
            tempSelectedeDate = viewModel.SelectedeDate.CloneObj();
            tempIsDateFilter = viewModel.IsDateFilter.CloneObj();
            // Plus is shown only when the add permission for this menu key is granted.
            viewModel.IsShowPlus = Functions.IsAccessPermission("CashPaymentToolStripMenuItem", PermissionStatus.Add);
        }
        /// <summary>
        /// Field initializers run before the constructor, so this column already exists when
        /// InitializeBody builds the templates. The same instance is placed as the third column in
        /// every header, row and footer grid, so one Width assignment in OnSizeAllocated sets the
        /// account column wherever it is used.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads when nothing is loaded yet or when either shared flag asks for it. Both
            // flags are cleared afterwards, so a later return to the page reloads only if
            // something sets them again.
            if (viewModel.DataList.Count < 1 || ShouldRefresh.IsShouldRefreshOfflinePurchasePayment ||
                ShouldRefresh.IsShouldRefreshDataInOfflinePurchasePayment)
            {
                viewModel.LoadItemsCommand.Execute(null);
                ShouldRefresh.IsShouldRefreshOfflinePurchasePayment = false;
                ShouldRefresh.IsShouldRefreshDataInOfflinePurchasePayment = false;
            }
        }
        /// <summary>
        /// Builds the group header, with column titles placed on the same four columns as the rows
        /// beneath them.
        /// </summary>
        StackLayout InitializeHeader()
        {
            var lblpayno = new Label
            {
                Text = AppResources.PaymentNo + "/" + AppResources.Date,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            // The binding replaces the static Text with the group's currid inside the format
            // string. With a currid of "A", the label shows the localized payment-no and date
            // titles followed by (A).
            lblpayno.SetBinding(Label.TextProperty, "currid", stringFormat: AppResources.PaymentNo + "/" + AppResources.Date + "({0})");
            var lblsupplier = new Label
            {
                Text = AppResources.Supplier,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            var lblaccount = new Label
            {
                Text = AppResources.Account,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            // Inside a template the binding context is the group, so the source is the collection
            // view, whose BindingContext is the page view model. This hides the account title
            // together with the account cells on phones.
            lblaccount.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));
            var lblamt = new Label
            {
                Text = AppResources.PurchasePayment,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End,
            };
            var gd = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1.5,GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) },
                    cold,
                    new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) }
                }
            };
            // Column 2 is the shared cold column, which is zero wide on phones.
            gd.Children.Add(lblpayno, 0, 0);
            gd.Children.Add(lblsupplier, 1, 0);
            gd.Children.Add(lblaccount, 2, 0);
            gd.Children.Add(lblamt, 3, 0);
            return new StackLayout
            {
                Children =
                {
                    new Frame
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["HFrame"],
                        Content = new StackLayout
                        {
                            Children = {gd}
                        },
                    },
                },
                Padding = 0,
                Spacing = 0
            };
        }
        /// <summary>
        /// Builds the grouped list and wraps it in a refresh view inside bodyLayout. Each group
        /// gets a header, its payment rows and a footer with its total.
        /// </summary>
        void InitializeBody()
        {
            collectionView = new CollectionView
            {
                IsGrouped = true,
                SelectionMode = SelectionMode.Single,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    // The factory runs when a header is realized, after the collection view has
                    // been stored in the field, so the header's binding source is not null.
                    return InitializeHeader();
                }),
                ItemTemplate = new DataTemplate(() =>
                {
                    var lblPurchasepaymentNo = new Label
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.NoWrap,
                    };
                    lblPurchasepaymentNo.SetBinding(Label.TextProperty, "cash_paid_no");
                    var lblpurchasepaymentDate = new Label
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.NoWrap,
                    };
                    // Formats the paid date with the app-wide Variables.DateTimeFormat string.
                    lblpurchasepaymentDate.SetBinding(Label.TextProperty, "paid_date", stringFormat: Variables.DateTimeFormat);
                    var lblsupplier = new Label
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.NoWrap,
                    };
                    lblsupplier.SetBinding(Label.TextProperty, "supplier_name");
                    var lblcustomeracc = new Label
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.NoWrap,
                    };
                    lblcustomeracc.SetBinding(Label.TextProperty, "account.acc_name");
                    // Uses the same source trick as the header so that the account cell and its
                    // title hide and show together.
                    lblcustomeracc.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));
                    var lblinvamt = new Label
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    lblinvamt.SetBinding(Label.TextProperty, "f_paid_amount");

                    var gd = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 5, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                },
                        ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1.5,GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) },
                    cold,
                    new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) }
                }
                    };
                    // Each row's background colour comes from InvTypeColorConverter applied to the
                    // item's invtype value.
                    gd.SetBinding(Xamarin.Forms.VisualElement.BackgroundColorProperty, "invtype", converter: new InvTypeColorConverter());
                    // The first column shows the number in row 0 and the date in row 1. Supplier,
                    // account and amount span both rows, so the two-line first column sets the row
                    // height.
                    gd.Children.Add(lblPurchasepaymentNo, 0, 0);
                    gd.Children.Add(lblpurchasepaymentDate, 0, 1);
                    gd.Children.Add(lblsupplier, 1, 0);
                    Grid.SetRowSpan(lblsupplier, 2);
                    gd.Children.Add(lblcustomeracc, 2, 0);
                    Grid.SetRowSpan(lblcustomeracc, 2);
                    gd.Children.Add(lblinvamt, 3, 0);
                    Grid.SetRowSpan(lblinvamt, 2);
                    var bv = new BoxView
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["SeparatorLine"],
                    };
                    return new StackLayout
                    {
                        Children =
                        {
                            gd,
                            bv
                        },
                        Padding = 0,
                        Spacing = 0
                    };
                }),
                GroupFooterTemplate = new DataTemplate(() =>
                {
                    // The footer puts a total line and the group's f_total_paid_amount in column
                    // 3, under the amount column of the rows.
                    var fbvline = new BoxView
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["TotalFooterLine"],
                    };
                    var lblfTotalAmt = new Label
                    {
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["FooterTextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    lblfTotalAmt.SetBinding(Label.TextProperty, "f_total_paid_amount");

                    var gd = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 0, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto},
                        new RowDefinition { Height = GridLength.Auto},
                    },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1.5,GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) },
                            cold,
                            new ColumnDefinition { Width = new GridLength(1,GridUnitType.Star) }
                        }
                    };
                    gd.Children.Add(fbvline, 3, 0);
                    gd.Children.Add(lblfTotalAmt, 3, 1);
                    return new StackLayout
                    {
                        Children = { gd },
                        Padding = new Thickness(0,0,0,10)
                    };
                })
            };
            // nameof only supplies the string "DataList", so viewModel does not need to exist yet.
            // The binding resolves against the BindingContext assigned later.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(viewModel.DataList));
            // Selection is the only way a row opens a payment. The handler clears the selection
            // again afterwards.
            collectionView.SelectionChanged += CollectionView_SelectionChanged;
            // Pull-to-refresh runs LoadItemsCommand. IsRefreshing is two-way with IsBusy, so the
            // pull gesture sets IsBusy, and the spinner stops when the view model clears it.
            var refreshView = new RefreshView
            {
                Content = collectionView
            };
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
            bodyLayout.Children.Add(refreshView);
        }
        /// <summary>
        /// Runs on every size change. The device type decides the layout, not the width. On a
        /// phone, IsVisibleTabletLabel becomes false and the shared column gets width 0. Otherwise
        /// it takes one star, the same share as the supplier and amount columns.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (Variables.isPhone)
            {
                viewModel.IsVisibleMobileLabel = true;
                viewModel.IsVisibleTabletLabel = false;
                cold.Width = 0;
            }
            else
            {
                viewModel.IsVisibleMobileLabel = false;
                viewModel.IsVisibleTabletLabel = true;
                cold.Width = new GridLength(1.0, GridUnitType.Star);
            }
        }
        /// <summary>
        /// Opens the tapped payment in PurchasePaymentEntryPage, looked up by its cash_paid_id.
        /// </summary>
        private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Clearing SelectedItem below raises this event again with an empty selection, which
            // returns here.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
            {
                return;
            }
            // Selections that are not PurchaseCashPaid items are ignored.
            var selecteditem = args.CurrentSelection.First() as PurchaseCashPaid;
            if (selecteditem == null)
            {
                return;
            }
            // Ignored while another row is opening or the filter popup is being pushed.
            if (IsTappedListRow || IsTappedbtnSearch)
            {
                return;
            }
            IsTappedListRow = true;
            // Re-reads the payment from local data by id. If it is not found, nothing opens and
            // the guard is released.
            var selectedcash_paid = await DataAccess.PurchaseCashPaid.GetAsync(selecteditem.cash_paid_id);
            if (selectedcash_paid == null)
            {
                IsTappedListRow = false;
                return;
            }
            await Shell.Current.GoToAsync($"PurchasePaymentEntryPage?CashPaidId={selecteditem.cash_paid_id}");
            // The selection is cleared after navigation so that the same row can be tapped again
            // on return.
            collectionView.SelectedItem = null;
            IsTappedListRow = false;
        }
        /// <summary>
        /// Starts a new payment for the selected supplier. When the current selection has an empty
        /// id, it asks for a supplier first.
        /// </summary>
        private async void Plus_Clicked(object sender, EventArgs e)
        {
            if (IsTappedPlus)
            {
                return;
            }
            try
            {
                IsTappedPlus = true;
                // With no supplier object at all, the user gets an information dialog and nothing
                // opens. The finally block still releases the guard.
                if (viewModel.SelectedSupplier == null)
                {
                    await Controls.AlertDialog.ShowInformationDialog(AppResources.NoSupplierSelected);
                    return;
                }
                // An empty id means the user must pick a supplier in SupplierChooseDialog, and
                // cancelling (null) ends without navigating. The picked supplier is written into
                // the stored filter, or into a new filter dated today to today when none is
                // stored, and saved locally before navigation.
                if (viewModel.SelectedSupplier.supplierid == Guid.Empty)
                {
                    var supplier = await SupplierChooseDialog.ChooseSupplierData(false,false);
                    if (supplier == null)
                    {
                        return;
                    }
                    var filter = await DataAccess.FilterField.GetAsync();
                    if (filter != null)
                    {
                        filter.supplierid = supplier.supplierid;
                    }
                    else
                    {
                        filter = new FilterField
                        {
                            supplierid = supplier.supplierid,
                            sdate = DateTime.Today,
                            edate = DateTime.Today
                        };
                    }
                    await Functions.SetFilterFieldsToLocalDb(filter);
                    // Type is "p" when the server is reachable and "o" otherwise. The entry page
                    // receives it, along with the supplier id, as query parameters.
                    var cashpaidtype = await Functions.IsConnectedWithServer() ? "p" : "o";
                    await Shell.Current.GoToAsync($"PurchasePaymentEntryPage?SupplierId={supplier.supplierid}&Type={cashpaidtype}");
                }
                else
                {
                    var cashpaidtype = await Functions.IsConnectedWithServer() ? "p" : "o";
                    // A supplier with a real id goes straight to the entry page, and the stored
                    // filter is not touched.
                    await Shell.Current.GoToAsync($"PurchasePaymentEntryPage?SupplierId={viewModel.SelectedSupplier.supplierid}&Type={cashpaidtype}");
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog, the lookup or the navigation is shown as an error.
                // The finally block releases the Plus guard on every path, including the early
                // returns.
                await Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsTappedPlus = false;
            }
        }
        /// <summary>
        /// Builds and shows the filter popup. Its controls start from the view model's current
        /// values, edits go only to the temp fields, and only the Search button applies them.
        /// </summary>
        private async void SearchBtn_Clicked(object sender, EventArgs args)
        {
            if (IsTappedbtnSearch || IsTappedListRow)
            {
                return;
            }
            IsTappedbtnSearch = true;
            var headerline = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };
            var lineheader = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };
            var imgclosemodal = new Image
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["ModalCloseImage"],
            };
            var tapimgclose = new TapGestureRecognizer();
            tapimgclose.Tapped += async (sd, er) =>
            {
                // The close image pops the popup without copying the temp values, so the list
                // keeps its current filter.
                await PopupNavigation.Instance.PopAsync();
            };
            imgclosemodal.GestureRecognizers.Add(tapimgclose);
            var header = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label()
                    {
                        Text = AppResources.VoucherFilter,
                        FontSize = 18,
                        Style = (Style)Xamarin.Forms.Application.Current.Resources["BoldTextStyle"],
                    },
                    imgclosemodal
                }
            };
            var lblsupplier = new Label
            {
                Text = AppResources.Supplier,
                Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"],
            };
            var ppcustomer = new SupplierPicker
            {
                SelectedSupplier = viewModel.SelectedSupplier,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsSelectableAll = true
            };
            // Reset here so that edits left in the temps by an earlier popup that was closed are
            // not applied.
            tempSelectedSupplier = viewModel.SelectedSupplier;
            ppcustomer.SelectedSupplierChanged += (sd, er) =>
            {
                // A null selection from the picker is ignored, so the temp keeps its previous
                // supplier.
                if (ppcustomer.SelectedSupplier != null)
                {
                    var selectedsupplier = ppcustomer.SelectedSupplier as PurchaseSupplier;
                    tempSelectedSupplier = selectedsupplier;
                }
            };
            var sCustomer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    lblsupplier,
                    ppcustomer
                }
            };
            var lblSFromDate = new Label
            {
                Text = $"{AppResources.From}",
                Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"]
            };
            var lblSToDate = new Label
            {
                Text = $"{AppResources.To}",
                Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"]
            };
            var dpSFromDate = new Xamarin.Forms.DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedsDate,
                Format = Model.variables._default_date_format
            };
            dpSFromDate.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedsDate");
            tempSelectedsDate = viewModel.SelectedsDate;
            dpSFromDate.DateSelected += (sd, er) =>
            {
                // Only the date part of the picked value is kept as the pending start date.
                tempSelectedsDate = er.NewDate.Date;
            };
            var dpSToDate = new Xamarin.Forms.DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedeDate,
                Format = Model.variables._default_date_format
            };
            dpSToDate.SetBinding(Xamarin.Forms.Entry.TextProperty, "SelectedeDate");
            tempSelectedeDate = viewModel.SelectedeDate;
            dpSToDate.DateSelected += (sd, er) =>
            {
                // Only the date part is kept as the pending end date.
                tempSelectedeDate = er.NewDate.Date;
            };
            // The date pickers start visible only if date filtering is currently on. The switch
            // below toggles them.
            var slFromDate = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    lblSFromDate,
                    dpSFromDate
                },
                IsVisible = viewModel.IsDateFilter
            };
            var slToDate = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    lblSToDate,
                    dpSToDate
                },
                IsVisible = viewModel.IsDateFilter
            };
            var swSearchDateFilter = new Switch
            {
                HorizontalOptions = LayoutOptions.Start,
                IsToggled = viewModel.IsDateFilter
            };
            swSearchDateFilter.Toggled += (sd, er) =>
            {
                // The switch shows or hides both date rows and records the pending flag. The dates
                // stay in the temps even while the rows are hidden, so they can be saved with the
                // flag off.
                slFromDate.IsVisible = slToDate.IsVisible = er.Value;
                tempIsDateFilter = er.Value;
            };
            // Reset after the handler is attached so the pending flag matches the switch's
            // starting state.
            tempIsDateFilter = viewModel.IsDateFilter;
            var lblSearchDateFilter = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = $"{AppResources.DateFilter}",
                Style = (Style)Xamarin.Forms.Application.Current.Resources["TextStyle"]
            };
            var sFilterDate = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 0,
                Children =
                {
                    swSearchDateFilter,
                    lblSearchDateFilter
                },
                Spacing = 10
            };
            var bottomSheetBody = new Xamarin.Forms.ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                {
                    sCustomer,
                    sFilterDate,
                    slFromDate,
                    slToDate
                },
                    Padding = 10
                }
            };
            var btnDateSave = new Controls.MyButton
            {
                Style = (Style)Xamarin.Forms.Application.Current.Resources["OkButton"],
                Text = AppResources.Search,
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            // Applies all four temps to the view model, lets FilterData refilter the loaded list,
            // then saves the dates, the flag and the supplier into the stored filter, or a new
            // one, before closing the popup.
            btnDateSave.Clicked += async (sd, er) =>
            {
                if (isBusy)
                {
                    return;
                }
                isBusy = true;
                try
                {
                    viewModel.SelectedSupplier = tempSelectedSupplier;
                    viewModel.SelectedsDate = tempSelectedsDate;
                    viewModel.SelectedeDate = tempSelectedeDate;
                    viewModel.IsDateFilter = tempIsDateFilter;
                    // FilterData runs after all four properties are assigned, so it sees the whole
                    // new filter at once.
                    viewModel.FilterData();
                    var filter = await DataAccess.FilterField.GetAsync();
                    if (filter != null)
                    {
                        filter.sdate = viewModel.SelectedsDate;
                        filter.edate = viewModel.SelectedeDate;
                        filter.isdatefilter = viewModel.IsDateFilter;
                    }
                    else
                    {
                        filter = new FilterField
                        {
                            sdate = viewModel.SelectedsDate,
                            edate = viewModel.SelectedeDate,
                            isdatefilter = viewModel.IsDateFilter,
                        };
                    }
                    // With no supplier selected, the stored supplier fields are left as they were.
                    if (viewModel.SelectedSupplier != null)
                    {
                        filter.supplierid = viewModel.SelectedSupplier.supplierid;
                        filter.supplier = viewModel.SelectedSupplier;
                    }
                    await Functions.SetFilterFieldsToLocalDb(filter);
                    // Focus is dropped from the page before the popup is popped.
                    this.Unfocus();
                    await PopupNavigation.Instance.PopAsync();
                }
                catch (Exception bvc)
                {
                    // On failure the popup stays open with the view model already updated, and the
                    // error message is shown.
                    await Controls.AlertDialog.ShowErrorDialog(bvc.Message);
                }
                finally
                {
                    // Released on every path so that Search can be pressed again after an error.
                    isBusy = false;
                }
            };
            var bsFooter = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children =
            {
                btnDateSave
            }
            };
            // A fixed 350-wide centred card holds the header, the scrollable filter body and the
            // Search footer, with lines between them.
            var edrTapFrame = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        header,
                        headerline,
                        bottomSheetBody,
                        lineheader,
                        bsFooter
                    }
                },
                BackgroundColor = Color.White,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5
            };
            // Tapping outside does not close the popup, so it closes only through the close image
            // or a successful Search.
            var searchmodal = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = edrTapFrame,
                CloseWhenBackgroundIsClicked = false,
            };
            searchmodal.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            searchmodal.Disappearing += (sd, er) =>
            {
            };
            // The popup is pushed without animation. The Search guard is released once the push
            // has returned, and the popup's own isBusy flag guards its button from then on.
            await PopupNavigation.Instance.PushAsync(searchmodal, false);
            IsTappedbtnSearch = false;
        }
    }
}
