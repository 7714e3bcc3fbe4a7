/*
 * Shows a grouped, tap-to-open list of stock adjustments whose view is built in code, and lets the
 * user filter it through a popup. The constructor builds the list before the view model exists;
 * the template lambdas read the viewModel field only when rows are realized. OnAppearing reloads
 * through the view model's load command when the list is empty or a ShouldRefresh flag is set.
 * OnSizeAllocated switches between phone and tablet layouts by resizing column definitions that
 * every header and row grid shares. The filter popup keeps edits in temp fields until Search
 * applies them, runs FilterData and saves them to the local database.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Models;
using RalriVio.ViewModels;
using RalriVio.Helpers;
using RalriVio.Globals;
using RalriVio.Controls;
using RalriVio.Resources;
using RalriVio.DataAccess;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockAdjustmentListPage : ContentPage
    {
        /// <summary>
        /// Set in the constructor after InitializeBody has run. The template lambdas, header
        /// bindings and visibility bindings read this field when the CollectionView creates views,
        /// so by then it already holds the instance.
        /// </summary>
        StockAdjustmentViewModel viewModel;

        /// <summary>
        /// Re-entry guards. Each one is set before an awaited navigation or popup push and cleared
        /// afterwards, so a second tap during the await returns at once instead of navigating
        /// twice.
        /// </summary>
        bool IsTappedListView = false;
        bool IsTappedPlus = false;
        bool IsTappedbtnSearch = false;
        /// <summary>
        /// Guards only the popup's Search handler, so a double tap on Search cannot apply and save
        /// the filter twice at the same time.
        /// </summary>
        bool isBusy = false;
        CollectionView collectionView;

        /// <summary>
        /// The same three instances are added to every group header grid and every item grid, so
        /// setting their widths in OnSizeAllocated changes the columns of all those grids together.
        /// cold holds the tablet item name, multi_cold holds the phone item name and quantity text,
        /// and qty_cold holds the tablet quantity.
        /// </summary>
        ColumnDefinition
            cold = new ColumnDefinition(),
            qty_cold = new ColumnDefinition(),
            multi_cold = new ColumnDefinition();

        /// <summary>
        /// Starts at 35. OnSizeAllocated sets it to Auto on phones and to 0 otherwise.
        /// </summary>
        RowDefinition
          rowd = new RowDefinition { Height = 35 };

        /// <summary>
        /// Working copies of the filter. Popup controls write here, and only the Search button
        /// copies them into the view model. Closing the popup with the close image leaves the
        /// applied filter unchanged.
        /// </summary>
        DateTime tempSelectedsDate, tempSelectedeDate;
        string tempSelectedAdjType;

        public StockAdjustmentListPage()
        {

            // InitializeComponent must run first because InitializeBody adds the refresh view to
            // mainLayout from the XAML.
            InitializeComponent();

            InitializeBody();

            // Setting BindingContext here resolves the path bindings made in InitializeBody, such
            // as DataList and LoadItemsCommand, against this view model.
            BindingContext = viewModel = new StockAdjustmentViewModel();

            tempSelectedsDate = Functions.CloneObj(viewModel.SelectedsDate);
            tempSelectedeDate = Functions.CloneObj(viewModel.SelectedeDate);

            // The add button shows only when the user has Add permission on the stock adjustment
            // command.
            viewModel.IsShowPlus = Functions.IsAccessPermission("cmdStockAdjustment", PermissionStatus.Add);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The load runs on the first appearance while DataList is empty, or when either
            // refresh flag has been set. Otherwise returning to the page keeps the current list
            // and its scroll state.
            if ((viewModel.DataList.Count < 1) ||
                ShouldRefresh.IsShouldRefreshStockAdjustment ||
                ShouldRefresh.IsShouldRefreshDataInStockAdjustment)
            {

                // Execute is not awaited. The flags below are therefore cleared as soon as the
                // load starts, not when it finishes.
                viewModel.LoadItemsCommand.Execute(null);

                ShouldRefresh.IsShouldRefreshStockAdjustment = false;
                ShouldRefresh.IsShouldRefreshDataInStockAdjustment = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Phone layout: the toolbar stacks vertically, and the cold and qty_cold columns
            // collapse to 0. multi_cold takes the star width, so the item name and the "Qty: n"
            // text share column 2. Each row's grid then has two equal star columns (0 and 2) and
            // two empty ones.
            if (Variables.isPhone)
            {
                flToolbar.Direction = FlexDirection.Column;

                rowd.Height = GridLength.Auto;

                cold.Width = qty_cold.Width = 0;

                multi_cold.Width = new GridLength(1, GridUnitType.Star);

                sloWarehouse.Padding = new Thickness(0, 10, 0, 0);

                sloType.Padding = new Thickness(0, 10, 0, 0);

                // These flags drive the IsVisible bindings on the header labels and row labels, so
                // only one set of item name and quantity labels shows.
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                // Tablet layout: column 0 and cold are both star-sized and split the width left
                // after the fixed 70-unit qty_cold column. For example, 600 units wide gives 265 +
                // 265 + 70 before padding. multi_cold collapses, so the phone-only labels take no
                // space.
                flToolbar.Direction = FlexDirection.Row;

                rowd.Height = 0;

                multi_cold.Width = 0;

                cold.Width = new GridLength(1, GridUnitType.Star);

                qty_cold.Width = 70;

                sloWarehouse.Padding = new Thickness(20, 0, 0, 0);

                sloType.Padding = new Thickness(20, 0, 0, 0);

                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }

        /// <summary>
        /// Opens an empty entry page. The guard stops a fast double tap from pushing the page twice
        /// while GoToAsync is pending.
        /// </summary>
        async void Plus_Clicked(System.Object sender, System.EventArgs e)
        {
            if (IsTappedPlus)
            {
                return;
            }

            IsTappedPlus = true;

            await Shell.Current.GoToAsync(nameof(StockAdjustmentEntryPage));

            IsTappedPlus = false;
        }

        /// <summary>
        /// Opens the tapped adjustment in the entry page, passing its id as the StockAdjustmentId
        /// query parameter.
        /// </summary>
        async void CollectionView_SelectionChanged(System.Object sender, SelectionChangedEventArgs args)
        {
            // Also runs when the selection is cleared at the end of this handler. That call
            // arrives with an empty selection and stops here.
            if (args.CurrentSelection == null || args.CurrentSelection.Count() < 1)
            {
                return;
            }

            // Group headers are not selectable, so only an item from DataList's groups is
            // expected. Any other type is ignored.
            var item = args.CurrentSelection.First() as Models.StockAdjustment;
            if (item == null)
            {
                return;
            }
            else if (IsTappedListView)
            {
                return;
            }

            IsTappedListView = true;

            await Shell.Current.GoToAsync($"{nameof(StockAdjustmentEntryPage)}?StockAdjustmentId={item.stock_adjust_id}");

            // Clearing the selection lets the same row be tapped again later, because
            // SelectionChanged fires only when the selection changes.
            collectionView.SelectedItem = null;

            IsTappedListView = false;
        }

        /// <summary>
        /// Builds and pushes a modal filter popup with an adjustment type picker and a from/to date
        /// range.
        /// </summary>
        async void SearchBtn_Clicked(System.Object sender, System.EventArgs e)
        {
            if (IsTappedbtnSearch)
            {
                return;
            }

            IsTappedbtnSearch = true;

            var boxHor1 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7),
            };

            var boxHor2 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7),
            };

            var close_img = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"]
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Closing this way skips the Search handler: the temp values are not copied back and
            // FilterData is not called.
            tapGestureRecognizer.Tapped += async (sd, er) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            };

            close_img.GestureRecognizers.Add(tapGestureRecognizer);

            var sTopBar = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label
                    {
                        Text = "Stock Adjustment Filter",
                        FontSize = 18,
                        Style=(Style)Application.Current.Resources["BoldTextStyle"]
                    },

                    close_img
                }
            };

            Label lbl_AdjType = new Label
            {
                Text = AppResources.Type,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };

            MyPicker ppAdjustmentType = new MyPicker
            {
                ItemsSource = viewModel.AdjustmentTypeList,
                SelectedItem = viewModel.SelectedAdjType,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            // The binding is two-way, so a pick is written to viewModel.SelectedAdjType as soon as
            // it is made. tempSelectedAdjType records the same value when the picker closes, and
            // Search assigns that value.
            ppAdjustmentType.SetBinding(MyPicker.SelectedItemProperty, new Binding(nameof(viewModel.SelectedAdjType), mode: BindingMode.TwoWay, source: BindingContext));

            // Reset from the view model each time the popup opens, so an unapplied choice from an
            // earlier popup does not carry over.
            tempSelectedAdjType = viewModel.SelectedAdjType;
            ppAdjustmentType.PopupClosed += (sd, er) =>
            {
                // A null selection leaves the previous temp value in place rather than clearing
                // the filter type.
                if (ppAdjustmentType.SelectedItem != null)
                {
                    string SelIt = (string)ppAdjustmentType.SelectedItem;

                    tempSelectedAdjType = SelIt;
                }
            };

            StackLayout astackLayout_AdjType = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    lbl_AdjType,
                    ppAdjustmentType
                }
            };

            Label lbl_sDate = new Label
            {
                Text = AppResources.From,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };
            Label lbl_eDate = new Label
            {
                Text = AppResources.To,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };

            DatePicker sDate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedsDate,
                Format = Model.variables._default_date_format
            };
            sDate.SetBinding(Entry.TextProperty, nameof(viewModel.SelectedsDate));

            // Like the type, the temp start date is reset on every open. DateSelected keeps only
            // the date part of the new value.
            tempSelectedsDate = viewModel.SelectedsDate;
            sDate.DateSelected += (sd, er) =>
            {
                tempSelectedsDate = er.NewDate.Date;
            };

            DatePicker eDate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedeDate,
                Format = Model.variables._default_date_format
            };
            eDate.SetBinding(Entry.TextProperty, nameof(viewModel.SelectedeDate));

            // The end date follows the same pattern. No check compares it with the start date.
            tempSelectedeDate = viewModel.SelectedeDate;
            eDate.DateSelected += (sd, er) =>
            {
                tempSelectedeDate = er.NewDate.Date;
            };

            StackLayout adatestackLayout_sDate = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    lbl_sDate,
                    sDate
                }
            };

            StackLayout adatestackLayout_eDate = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    lbl_eDate,
                    eDate
                }
            };

            ScrollView aScrollView = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        astackLayout_AdjType,
                        adatestackLayout_sDate,
                        adatestackLayout_eDate
                    },
                    Padding = 10
                }
            };

            var btnOk = new MyButton()
            {
                Style = (Style)Application.Current.Resources["OkButton"],
                Text = AppResources.Search,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            // Applies the popup's values in this order: copy temps into the view model, refilter
            // the loaded list, then persist the filter so it can be read back from the local
            // database.
            btnOk.Clicked += async (sd, er) =>
            {
                if (isBusy)
                {
                    return;
                }

                isBusy = true;

                try
                {
                    viewModel.SelectedAdjType = tempSelectedAdjType;
                    viewModel.SelectedsDate = tempSelectedsDate;
                    viewModel.SelectedeDate = tempSelectedeDate;

                    viewModel.FilterData();

                    // Updates the stored filter record if one exists. Otherwise it creates a
                    // record holding just these three values. Either way it is then saved.
                    var fields = await DataAccess.FilterField.GetAsync();
                    if (fields != null)
                    {
                        fields.stockadjtype = viewModel.SelectedAdjType;
                        fields.sdate = viewModel.SelectedsDate;
                        fields.edate = viewModel.SelectedeDate;
                    }
                    else
                    {
                        fields = new Models.FilterField
                        {
                            sdate = viewModel.SelectedsDate,
                            edate = viewModel.SelectedeDate,
                            stockadjtype = viewModel.SelectedAdjType
                        };
                    }

                    await Functions.SetFilterFieldsToLocalDb(fields);

                    // Unfocus runs before the popup is popped.
                    Unfocus();

                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    isBusy = false;
                }

            };

            StackLayout horizontalLayoutOk = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = 10,
                Children =
                {
                    btnOk
                }
            };

            var aFrameMessage = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        sTopBar,
                        boxHor1,
                        aScrollView,
                        boxHor2,
                        horizontalLayoutOk
                    }
                },
                BackgroundColor = Color.White,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5
            };

            // Background taps do not dismiss the popup, so it closes only through the close image
            // or a successful Search.
            var apage = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = aFrameMessage,
                CloseWhenBackgroundIsClicked = false
            };

            apage.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };

            apage.Disappearing += (sd, er) =>
            {
            };

            // The guard is cleared once the push completes, not when the popup is closed.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(apage, true);

            IsTappedbtnSearch = false;
        }

        /// <summary>
        /// Builds the column header row for one group. It is called from the group header template,
        /// so each group gets its own header. The columns match the item grid: number/date in
        /// column 0, the tablet item name in 1, the phone item name in 2, and the tablet quantity
        /// in 3.
        /// </summary>
        StackLayout InitializeHeader()
        {
            var lblAdjustmentNo = new Label()
            {
                Text = AppResources.AdjustmentNo + "/" + AppResources.Date,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            var lblItemNameUnit = new Label()
            {
                Text = AppResources.ItemNameUnit,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            // Each label is visible only in the layout whose column it sits in, matching the
            // visibility of the row labels below it.
            lblItemNameUnit.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.IsVisibleTabletLabel), source: viewModel));


            var lblItemName = new Label()
            {
                Text = AppResources.Item,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };

            lblItemName.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.IsVisibleMobileLabel), source: viewModel));

            var lblQty = new Label()
            {
                Text = AppResources.Qty,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            lblQty.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.IsVisibleTabletLabel), source: viewModel));

            var aGrid = new Grid()
            {
                RowSpacing = 0,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition{Height=GridLength.Auto}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                    cold,
                    multi_cold,
                    qty_cold
                },

            };

            // Row 0 only. The phone-only item header in column 2 also labels the "Qty:" line that
            // rows show beneath the name.
            aGrid.Children.Add(lblAdjustmentNo, 0, 0);
            aGrid.Children.Add(lblItemNameUnit, 1, 0);
            aGrid.Children.Add(lblItemName, 2, 0);
            aGrid.Children.Add(lblQty, 3, 0);

            var aheaderframe = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children =
                    {
                        aGrid
                    }
                },
            };

            return new StackLayout
            {
                Padding = 5,
                Spacing = 0,
                Children =
                {
                    aheaderframe
                }
            };

        }

        /// <summary>
        /// Creates the grouped, single-selection CollectionView inside a pull-to-refresh container.
        /// Group objects supply adjustment_type, and items supply stockadjustment_no,
        /// stock_adjust_date, itemname and qty.
        /// </summary>
        void InitializeBody()
        {
            collectionView = new CollectionView
            {
                IsGrouped = true,
                SelectionMode = SelectionMode.Single,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    Label caption_group = new Label
                    {
                        Style = (Style)Application.Current.Resources["BoldTextStyle"],
                        FontSize = 20,
                        HorizontalTextAlignment = TextAlignment.Start,
                        Padding = new Thickness(5, 0, 0, 0)
                    };
                    // Binds by path to each group object's adjustment_type, shown as the group
                    // caption above that group's header row.
                    caption_group.SetBinding(Label.TextProperty, new Binding("adjustment_type"));

                    return new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            caption_group,
                            InitializeHeader()
                        }
                    };

                }),
                ItemTemplate = new DataTemplate(() =>
                {
                    Label id = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    id.SetBinding(Label.TextProperty, "stockadjustment_no");

                    Label stock_adjust_date = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    // nameof(stock_adjust_date) gives the local variable's name,
                    // "stock_adjust_date", which is used as the item property path. Renaming the
                    // variable would change the path.
                    stock_adjust_date.SetBinding(Label.TextProperty, nameof(stock_adjust_date), BindingMode.OneWay, stringFormat: Variables.DateTimeFormat);

                    Label lblItemNameUnitValue = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    lblItemNameUnitValue.SetBinding(Label.TextProperty, "itemname");
                    lblItemNameUnitValue.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.IsVisibleTabletLabel), source: viewModel));


                    Label lblItemNameValue = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap
                    };
                    lblItemNameValue.SetBinding(Label.TextProperty, "itemname");
                    lblItemNameValue.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.IsVisibleMobileLabel), source: viewModel));

                    Label qty = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    // nameof(qty) likewise gives "qty" as the path. The quantity uses the decimal
                    // format from the global options.
                    qty.SetBinding(Label.TextProperty, nameof(qty), BindingMode.OneWay, stringFormat: Globals.Options.options.QtDecFormat);
                    qty.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.IsVisibleTabletLabel), source: viewModel));

                    Label lblQtyValue = new Label()
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start
                    };
                    // The phone-only quantity uses the same value with the localized "Qty: " label
                    // in front of it.
                    lblQtyValue.SetBinding(Label.TextProperty, nameof(qty), BindingMode.OneWay, stringFormat: AppResources.Qty + ": " + Globals.Options.options.QtDecFormat);
                    lblQtyValue.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(viewModel.IsVisibleMobileLabel), source: viewModel));

                    // Each row grid shares the page's three column definitions, so OnSizeAllocated
                    // reshapes every row at once.
                    var aGrid = new Grid()
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = new Thickness(10, 5, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                            cold,
                            multi_cold,
                            qty_cold
                        },
                        RowDefinitions =
                        {
                            new RowDefinition(){Height=GridLength.Auto},
                            new RowDefinition(){Height=GridLength.Auto}
                        },
                    };

                    // On phones, row 0 shows the number and the name in column 2, and row 1 shows
                    // the date and the "Qty:" text. On tablets, the name is in column 1 and the
                    // right-aligned quantity is in column 3 on row 0.
                    aGrid.Children.Add(id, 0, 0);
                    aGrid.Children.Add(stock_adjust_date, 0, 1);
                    aGrid.Children.Add(lblItemNameUnitValue, 1, 0);
                    aGrid.Children.Add(lblItemNameValue, 2, 0);
                    aGrid.Children.Add(lblQtyValue, 2, 1);
                    aGrid.Children.Add(qty, 3, 0);

                    var aBox = new BoxView()
                    {
                        Style = (Style)Application.Current.Resources["SeparatorLine"]
                    };

                    return new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            aGrid,
                             aBox
                        }
                    };
                }),
                GroupFooterTemplate = new DataTemplate(() =>
                {
                    // An empty footer whose 35-unit bottom padding spaces one group from the next.
                    return new StackLayout
                    {
                        Padding = new Thickness(0, 0, 0, 35)
                    };
                })
            };

            // The path binding resolves once the constructor sets BindingContext. The grouped
            // DataList then feeds the group and item templates above.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(viewModel.DataList));
            collectionView.SelectionChanged += CollectionView_SelectionChanged;




            var rv = new RefreshView
            {
                Content = collectionView
            };
            // Pull-to-refresh runs the same load command as OnAppearing; IsRefreshing follows
            // IsBusy both ways so the spinner stops when loading finishes.
            rv.SetBinding(RefreshView.CommandProperty, nameof(viewModel.LoadItemsCommand));
            rv.SetBinding(RefreshView.IsRefreshingProperty, nameof(viewModel.IsBusy), BindingMode.TwoWay);


            // The refresh view is the list's only container added to the XAML's mainLayout,
            // alongside whatever that layout already holds.
            mainLayout.Children.Add(rv);
        }

    }
}
