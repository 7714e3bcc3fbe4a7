/*
 * Shows a stock ledger list, one row per item with opening, in, out and closing quantities for a
 * chosen date range, with the header, rows and search popup all built in code. The constructor
 * builds the header and row template first and then sets a StockLedgerListViewModel as binding
 * context, so the path-only bindings resolve against it. The same column and row definition
 * objects sit in the header grid and in every row grid, so OnSizeAllocated switches every grid
 * between the phone and tablet layouts by changing their sizes. Tapping a row navigates through
 * Shell to a detail route. The search popup holds date choices in temporary fields until Search is
 * pressed, then commits them to the view model, reloads the list and saves them to the local
 * filter record.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using RalriVio.Models;
using RalriVio.ViewModels;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Resources;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockLedgerListPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so the selection handler can clear SelectedItem after navigating.
        /// </summary>
        CollectionView collectionView;
        /// <summary>
        /// The same instance appears four times in the header grid and in every row grid, so one
        /// Width assignment resizes all four tablet quantity columns everywhere at once.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        /// <summary>
        /// Column that holds the stacked phone quantities; it gets star width on phones and zero
        /// width on tablets.
        /// </summary>
        ColumnDefinition multi_cold = new ColumnDefinition();
        /// <summary>
        /// These row definitions are shared by every row grid the template creates. Item and
        /// barcode rows carry the tablet layout, and mobile and barcodemobile rows carry the phone
        /// layout; OnSizeAllocated sets one pair to Auto and the other to zero.
        /// </summary>
        RowDefinition item_rowd = new RowDefinition();
        RowDefinition barcode_rowd = new RowDefinition();
        RowDefinition mobile_rowd = new RowDefinition();
        RowDefinition barcodemobile_rowd = new RowDefinition();
        RowDefinition stockout_rowd = new RowDefinition();
        RowDefinition closing_rowd = new RowDefinition();
        StockLedgerListViewModel viewModel;
        /// <summary>
        /// Hold the popup's date picks until Search is pressed. Closing the popup with the close
        /// image leaves the view model dates unchanged.
        /// </summary>
        DateTime tempSelectedsDate;
        DateTime tempSelectedeDate;
        /// <summary>
        /// Re-entry guards: IsTappedbtnSearch stops a second popup from opening, isBusy stops a
        /// second search run, and IsTappedRow stops a second navigation from quick repeated taps.
        /// </summary>
        bool IsTappedbtnSearch;
        bool isBusy = false;
        bool IsTappedRow;
        /// <summary>
        /// False until the first load in OnAppearing, so the list loads on first appearance even
        /// when no refresh was requested.
        /// </summary>
        bool IsInitialized;

        public StockLedgerListPage()
        {
            // Must run first, because the header and body builders add their content to
            // headerLayout and bodyLayout.
            InitializeComponent();
            InitializeLedgerHeader();
            InitializeLedgerBody();
            // The body's bindings to DataList, LoadItemsCommand and IsBusy give only a path, so
            // they resolve once this binding context is set, even though the body was built
            // earlier.
            BindingContext = viewModel = new StockLedgerListViewModel();
            // Starting values for the temporary dates, taken from the view model's initial range
            // through Functions.CloneObj.
            tempSelectedsDate = Functions.CloneObj(viewModel.SelectedsDate);
            tempSelectedeDate = Functions.CloneObj(viewModel.SelectedeDate);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // After the first load, later appearances, such as coming back from the detail
                // page, skip reloading unless the shared refresh flag is set. The flag is cleared
                // again after a reload, so each request triggers only one reload.
                if (IsInitialized && !ShouldRefresh.IsShouldRefreshDataInStockLedger) return;
                viewModel.LoadItemsCommand.Execute(null);
                IsInitialized = true;
                ShouldRefresh.IsShouldRefreshDataInStockLedger = false;
            }
            catch (Exception ex)
            {
                // OnAppearing is async void, so an exception not caught here would not reach any
                // caller; it is shown in an error dialog instead.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // The layout depends on Variables.isPhone, not on the width or height passed in. Every
            // size allocation, such as a rotation, runs the same branch again.
            if (Variables.isPhone)
            {
                // Phone layout: the four tablet quantity columns collapse to zero and the stacked
                // quantity column takes the remaining star width.
                cold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                item_rowd.Height = barcode_rowd.Height = 0;
                stockout_rowd.Height = closing_rowd.Height = mobile_rowd.Height = barcodemobile_rowd.Height = GridLength.Auto;
                // These flags drive the visibility of the header's quantity captions, which the
                // phone layout hides because each row carries its own captions.
                viewModel.IsVisibleMobileLabel = true;
                viewModel.IsVisibleTabletLabel = false;
            }
            else
            {
                // Tablet layout: quantities get their own star columns, and the phone rows and
                // stacked column collapse to zero.
                cold.Width = new GridLength(1, GridUnitType.Star);
                multi_cold.Width = 0;
                item_rowd.Height = barcode_rowd.Height = GridLength.Auto;
                stockout_rowd.Height = closing_rowd.Height = mobile_rowd.Height = barcodemobile_rowd.Height = 0;
                viewModel.IsVisibleMobileLabel = false;
                viewModel.IsVisibleTabletLabel = true;
            }
        }

        void InitializeLedgerHeader()
        {
            Label lbl_opening = new Label
            {
                Text = AppResources.LedgerOpening,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            // Each header caption's visibility follows IsVisibleTabletLabel, so the captions
            // appear only in the tablet layout.
            lbl_opening.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));
            Label lbl_in = new Label
            {
                Text = AppResources.LedgerIn,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            lbl_in.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));
            Label lbl_out = new Label
            {
                Text = AppResources.LedgerOut,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            lbl_out.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));
            Label lbl_closing = new Label
            {
                Text = AppResources.LedgerClosing,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            lbl_closing.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: viewModel));

            // The header grid uses the same column layout as each row grid (a 2-star item column,
            // the four shared quantity columns and the stacked column), so the captions line up
            // with the values below. Column 5 stays empty in the header.
            Frame headerFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children = {
                       new Grid
                       {
                            ColumnSpacing = 5,
                            RowSpacing = 0,
                            Padding = new Thickness(10, 10, 10, 5),
                            BackgroundColor = Color.Transparent,
                            RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                            ColumnDefinitions = {
                                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                                cold, cold, cold, cold, multi_cold
                            },
                            Children = {
                                  {
                                    new Label { Text = AppResources.Item,Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],HorizontalTextAlignment = TextAlignment.Start },0,0
                                  },
                                  {
                                    lbl_opening,1,0
                                  },
                                  {
                                    lbl_in,2,0
                                  },
                                  {
                                    lbl_out,3,0
                                  },
                                  {
                                    lbl_closing,4,0
                                  },
                                }
                        }
                    }
                }
            };
            // headerLayout is declared in the XAML part of this class.
            headerLayout.Children.Add(headerFrame);
        }

        void InitializeLedgerBody()
        {
            // The factory runs for each row the CollectionView creates. Each call builds new
            // labels but reuses the shared row and column definitions, which is what lets
            // OnSizeAllocated restyle every row.
            DataTemplate itemTemplate = new DataTemplate(() =>
            {
                Label lbl_itemname = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                // Binds to the StockLedger item's itemname. The barcode labels below use the
                // nested path item.item_code.
                lbl_itemname.SetBinding(Label.TextProperty, "itemname");

                // Second copy of the name for the phone rows; only one copy is visible at a time,
                // because the other copy's row has zero height.
                Label lbl_itemname_mobile = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                lbl_itemname_mobile.SetBinding(Label.TextProperty, "itemname");

                Label lbl_barcode = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                lbl_barcode.SetBinding(Label.TextProperty, "item.item_code");

                Label lbl_barcode_mobile = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                lbl_barcode_mobile.SetBinding(Label.TextProperty, "item.item_code");

                Label lbl_opening = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                // Quantities use the app-wide QtDecFormat option as the binding's string format.
                lbl_opening.SetBinding(Label.TextProperty, "opening", stringFormat: Options.options.QtDecFormat);
                Label lbl_opening_mobile = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    VerticalTextAlignment = TextAlignment.End
                };
                // The phone label puts the caption in front of the format, so with a format like
                // {0:N2} and an opening of 12.5 the text reads "<caption>: 12.50".
                lbl_opening_mobile.SetBinding(Label.TextProperty, "opening", stringFormat: AppResources.LedgerOpening + ": " + Options.options.QtDecFormat);

                Label lbl_stockin = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                lbl_stockin.SetBinding(Label.TextProperty, "stock_in", stringFormat: Options.options.QtDecFormat);
                Label lbl_stockin_mobile = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                lbl_stockin_mobile.SetBinding(Label.TextProperty, "stock_in", stringFormat: AppResources.LedgerIn + ": " + Options.options.QtDecFormat);

                Label lbl_stockout = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                lbl_stockout.SetBinding(Label.TextProperty, "stock_out", stringFormat: Options.options.QtDecFormat);
                Label lbl_stockout_mobile = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                lbl_stockout_mobile.SetBinding(Label.TextProperty, "stock_out", stringFormat: AppResources.LedgerOut + ": " + Options.options.QtDecFormat);

                Label lbl_closing = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                lbl_closing.SetBinding(Label.TextProperty, "closing", stringFormat: Options.options.QtDecFormat);
                Label lbl_closing_mobile = new Label
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                lbl_closing_mobile.SetBinding(Label.TextProperty, "closing", stringFormat: AppResources.LedgerClosing + ": " + Options.options.QtDecFormat);

                // Stacks the four captioned phone quantities in one Auto column and pushes the
                // block to the right edge of its cell.
                Grid mobile_qty = new Grid()
                {
                    RowSpacing = 0,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    RowDefinitions = {
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto},
                            new RowDefinition{Height = GridLength.Auto}
                        },
                    ColumnDefinitions = {
                            new ColumnDefinition{Width = GridLength.Auto }
                        },
                    Children = {
                        {lbl_opening_mobile,0,0},
                        {lbl_stockin_mobile,0,1},
                        {lbl_stockout_mobile,0,2},
                        {lbl_closing_mobile,0,3}
                    }
                };

                // Tablet cells use row 0 for the name and quantities and row 1 for the barcode.
                // Phone cells use row 2 for the name, row 3 for the barcode, and column 5 from row
                // 2 for the stacked quantities.
                Grid grid = new Grid()
                {
                    ColumnSpacing = 5,
                    RowSpacing = 0,
                    Padding = new Thickness(10, 5, 10, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowDefinitions = {
                        item_rowd,barcode_rowd,mobile_rowd,barcodemobile_rowd
                    },
                    ColumnDefinitions = {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star)},
                        cold, cold, cold, cold, multi_cold
                    },
                    Children = {
                        {lbl_itemname,0,0 },
                        {lbl_barcode,0,1},
                        {lbl_itemname_mobile,0,2},
                        {lbl_barcode_mobile,0,3},
                        {lbl_opening,1,0},
                        {lbl_stockin,2,0},
                        {lbl_stockout,3,0},
                        {lbl_closing,4,0},
                        {mobile_qty, 5,2 }
                    }
                };

                // The span lets the stacked quantities sit beside both phone rows (name and
                // barcode) instead of stretching the name row.
                Grid.SetRowSpan(mobile_qty, 2);

                // Thin separator drawn under each row, styled by the SeparatorLine resource.
                BoxView boxiew = new BoxView()
                {
                    Style = (Style)Application.Current.Resources["SeparatorLine"]
                };

                return new StackLayout
                {
                    Padding=0,
                    Spacing=0,
                    Children = {
                        grid,
                        boxiew,
                    }
                };
            });

            // Single selection makes a tap raise SelectionChanged, which the handler below turns
            // into navigation.
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = itemTemplate,
            };

            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
            collectionView.SelectionChanged += CollectionView_SelectionChanged;
            RefreshView refreshView = new RefreshView
            {
                Content = collectionView
            };
            // Pull-to-refresh runs the same LoadItemsCommand as OnAppearing. IsRefreshing is
            // one-way from IsBusy, so the spinner follows the view model's loading state but a
            // pull does not write back to it.
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);

            bodyLayout.Children.Add(refreshView);
        }

        async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Clearing the selection after navigation raises this event again with an empty
            // selection, which returns here.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1) return;
            var selectedItem = args.CurrentSelection.First() as StockLedger;
            if (selectedItem == null) return;

            // Blocks a second navigation while the first GoToAsync is still awaited.
            if (IsTappedRow) return;
            IsTappedRow = true;

            string sdate, edate;
            // Dates go into the query string as four-digit year, two-digit month and two-digit
            // day, joined by dashes, independent of the display format.
            sdate = viewModel.SelectedsDate.ToString("yyyy-MM-dd");
            edate = viewModel.SelectedeDate.ToString("yyyy-MM-dd");
            // The detail route receives the item id and the current date range as query
            // parameters.
            await Shell.Current.GoToAsync($"StockLedgerDetailPage?ItemId={selectedItem.itemid}&SelectedsDate={sdate}&SelectedeDate={edate}");
            // Clearing the selection lets the same row be tapped again later; a row that stayed
            // selected would not raise SelectionChanged again.
            collectionView.SelectedItem = null;

            IsTappedRow = false;
        }

        private void sbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Filtering runs again on every text change. A failure here shows as a long toast
                // instead of a dialog, so typing is not interrupted.
                viewModel.FilterData();
            }
            catch (Exception ex)
            {
                DependencyService.Get<Services.IToast>().LongAlert(ex.Message);
            }
        }

        async void SearchBtn_Clicked(object sender, EventArgs args)
        {
            // The flag is cleared only after PushAsync completes, so fast repeated taps open a
            // single popup.
            if (IsTappedbtnSearch) return;
            IsTappedbtnSearch = true;
            // Thin grey rules above and below the form; the negative vertical margins pull the
            // neighbouring sections closer to them.
            BoxView firstBoxView = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };
            BoxView secondBoxView = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };
            Image closelogo = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var tapGestureRecognizer = new TapGestureRecognizer();
            // Closing through the image only pops the popup. The temporary dates are not copied to
            // the view model, so the search is effectively cancelled.
            tapGestureRecognizer.Tapped += async (sd, er) =>
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            };
            closelogo.GestureRecognizers.Add(tapGestureRecognizer);
            StackLayout slClose = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = { new Label { Text = "Choose Date", FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] }, closelogo }
            };
            Label lbl_ItemGroup = new Label
            {
                Text = AppResources.ItemGroup,
                Style = (Style)Application.Current.Resources["TextStyle"]
        };
            // Two-level picker: subgroups are filtered by groupid to the chosen group. Its
            // selections are bound to the view model's SelectedItemGroup and SelectedItemSubGroup
            // properties.
            PopupMultiPicker item_group_pk = new PopupMultiPicker
            {
                TitleName = AppResources.SearchGroupAndSubGroup,
                PlaceholderText = AppResources.SearchGroupAndSubGroup,
                ItemsSource = viewModel.DataItemGroupList,
                SubItemsSource = viewModel.DataItemSubGroupList,
                DisplayMember = "groupname",
                SubDisplayMember = "subgroupname",
                SubFilterMember = "groupid",
                SubSelectedMember = "subgroupid"
            };
            item_group_pk.SetBinding(PopupMultiPicker.SelectedItemProperty, new Binding("SelectedItemGroup", source: viewModel));
            item_group_pk.SetBinding(PopupMultiPicker.SelectedSubItemProperty, new Binding("SelectedItemSubGroup", source: viewModel));
            StackLayout item_group_sl = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children = { lbl_ItemGroup, item_group_pk }
            };

            Label lbl_sdate = new Label
            {
                Text = AppResources.From,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };
            Label lbl_edate = new Label
            {
                Text = AppResources.To,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };
            DatePicker datepicker_sdate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedsDate,
                Format = Model.variables._default_date_format
            };
            datepicker_sdate.SetBinding(Entry.TextProperty, "SelectedsDate");
            // Each time the popup opens, the temporary date resets to the committed one, which
            // discards picks from an earlier popup closed without searching.
            tempSelectedsDate = viewModel.SelectedsDate;
            datepicker_sdate.DateSelected += (sd, er) =>
            {
                // .Date drops any time of day, so only the calendar day is kept.
                tempSelectedsDate = er.NewDate.Date;
            };
            DatePicker datepicker_edate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedeDate,
                Format = Model.variables._default_date_format
            };
            datepicker_edate.SetBinding(Entry.TextProperty, "SelectedeDate");
            tempSelectedeDate = viewModel.SelectedeDate;
            datepicker_edate.DateSelected += (sd, er) =>
            {
                // Same as the start date: only the day is kept, and it is not committed until
                // Search is pressed.
                tempSelectedeDate = er.NewDate.Date;
            };
            StackLayout sdate_sl = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children = { lbl_sdate, datepicker_sdate }
            };
            StackLayout edate_sl = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 0,
                Children = { lbl_edate, datepicker_edate }
            };
            ScrollView scrollview_modal = new ScrollView
            {
                Content = new StackLayout
                {
                    Children = {
                        item_group_sl,
                        sdate_sl,
                        edate_sl
                    },
                    Padding = 10
                }
            };
            MyButton searchbtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["OkButton"],
                Text = AppResources.Search,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            searchbtn.Clicked += async (sd, er) =>
            {
                // isBusy blocks a second run while this handler awaits the popup close and the
                // database calls.
                if (isBusy)
                    return;
                isBusy = true;
                try
                {
                    // The popup closes before the dates are committed and the reload starts.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                    viewModel.SelectedsDate = tempSelectedsDate;
                    viewModel.SelectedeDate = tempSelectedeDate;
                    // Reloads the list with the committed range; it runs before the filter record
                    // is saved below.
                    viewModel.LoadItemsCommand.Execute(true);

                    // Saves the range to the local filter record: an existing record is updated,
                    // otherwise a new one is created with just the two dates.
                    var filterField = await DataAccess.FilterField.GetAsync();
                    if (filterField != null)
                    {
                        filterField.sdate = viewModel.SelectedsDate;
                        filterField.edate = viewModel.SelectedeDate;
                    }
                    else
                        filterField = new FilterField { sdate = viewModel.SelectedsDate, edate = viewModel.SelectedeDate };

                    await Functions.SetFilterFieldsToLocalDb(filterField);
                    Unfocus();
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    // Cleared in finally so a failed search still leaves the button usable.
                    isBusy = false;
                }
            };
            StackLayout btn_sl = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Children = { searchbtn }
            };

            // Clicking the background does not close the popup, so it closes only through the
            // close image or the Search button.
            PopupPage modal = new PopupPage
            {
                Content = new Frame
                {
                    Content = new StackLayout
                    {
                        Children = { slClose, firstBoxView, scrollview_modal, secondBoxView, btn_sl }
                    },
                    BackgroundColor = Color.White,
                    WidthRequest = 350,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 0,
                    CornerRadius = 5
                },
                CloseWhenBackgroundIsClicked = false
            };
            modal.Appearing += async (sd, er) =>
            {
                await Task.Delay(80);
            };
            modal.Disappearing += (sd, er) =>
            {
            };
            // IsTappedbtnSearch is cleared once the popup is shown, not when it closes; the popup
            // covers the page, so a second search tap can't land while it is open.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(modal);
            IsTappedbtnSearch = false;
        }
    }
}
