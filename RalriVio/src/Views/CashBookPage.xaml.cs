/*
 * Builds a cash book ledger page in code: a fixed header row with description/date, debit and
 * credit captions, above a pull-to-refresh list whose rows bind to items of the view model's
 * AllDataList. The row template reads viewModel when each row is created rather than when the
 * template is built, so the view model can be created after the body. Each time the page appears
 * it runs LoadItemsCommand. The search button opens a popup with two date pickers whose choices
 * stay in temporary fields until Search copies them to the view model, reloads the list and saves
 * the range as a filter record in local storage.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CashBookPage : ContentPage
    {
        CollectionView collectionView;
        CashbookViewModel viewModel;
        /// <summary>
        /// Pending start and end dates picked in the popup; the view model only receives them when
        /// Search is pressed, so closing the popup with the close icon leaves the current range
        /// untouched.
        /// </summary>
        DateTime tempSelectedsDate, tempSelectedeDate;
        /// <summary>
        /// IsTappedbtnSearch ignores repeated taps on the page's search button while the popup is
        /// being pushed; isBusy ignores repeated taps on the popup's Search button while its async
        /// work runs.
        /// </summary>
        Boolean IsTappedbtnSearch, isBusy;

        public CashBookPage()
        {
            InitializeComponent();
            InitializeLedgerHeader();
            InitializeLedgerBody();
            // Set after both layouts are built; the path bindings on the list and refresh view
            // ("AllDataList", "LoadItemsCommand", "IsBusy") resolve against this context once it
            // is assigned.
            BindingContext = viewModel = new CashbookViewModel();

            // Seeds the pending dates from the view model's initial range; they are seeded again
            // each time the popup opens.
            tempSelectedsDate = viewModel.SelectedsDate.CloneObj();
            tempSelectedeDate = viewModel.SelectedeDate.CloneObj();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads on every appearance, including when the user returns to this page from
            // another one.
            viewModel.LoadItemsCommand.Execute(null);
        }

        private void InitializeLedgerHeader()
        {
            //Header Layout
            Frame headerFrame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout()
                {
                    Children =
                    {
                       new Grid()
                       {

                           // The 2:1:1 star columns match the row grid in InitializeLedgerBody, so
                           // the captions sit above the description, debit and credit columns.
                           RowSpacing = 0,
                           ColumnSpacing = 5,
                           BackgroundColor= Color.Transparent,
                           Padding = new Thickness(10,10,10,5),
                           RowDefinitions =
                           {
                               new RowDefinition { Height = GridLength.Auto }
                           },
                           ColumnDefinitions=
                           {
                               new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                               new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                               new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                           },
                           Children =
                           {
                               { new Label { Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], Text=AppResources.Description + "/"+AppResources.Date, HorizontalTextAlignment = TextAlignment.Start}, 0, 0},
                               { new Label { Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], Text=AppResources.Debit, HorizontalTextAlignment = TextAlignment.End}, 1, 0 },
                               { new Label { Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], Text=AppResources.Credit, HorizontalTextAlignment = TextAlignment.End}, 2, 0 },
                           }
                       }
                   }
                }
            };

            headerLayout.Children.Add(headerFrame);

        }

        private void InitializeLedgerBody()
        {
            // Rows cannot be selected; the list only displays entries.
            this.collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.None,

                ItemTemplate = new DataTemplate(() =>
                {
                    var date_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    // The date is shown as text through the Variables.DateTimeFormat string
                    // format.
                    date_lbl.SetBinding(Label.TextProperty, "date", BindingMode.Default, null, Variables.DateTimeFormat);

                    var description_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.NoWrap
                    };
                    // NoWrap keeps a long description on one line so each row keeps its two-line
                    // height.
                    description_lbl.SetBinding(Label.TextProperty, "custom_description");

                    var debit_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    // Debit and credit both use the view model's DecFormatByAccountCurr format. It
                    // is read when a row is created, which happens after the constructor has
                    // assigned viewModel.
                    debit_lbl.SetBinding(Label.TextProperty, "debit", BindingMode.Default, null, viewModel.DecFormatByAccountCurr);

                    var credit_lbl = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        LineBreakMode = LineBreakMode.NoWrap,
                        HorizontalTextAlignment = TextAlignment.End
                    };
                    credit_lbl.SetBinding(Label.TextProperty, "credit", BindingMode.Default, null, viewModel.DecFormatByAccountCurr);

                    //Layout
                    return new StackLayout()
                    { 
                        Padding = 0,
                        Spacing = 0,
                        Children =
                        {
                            new Grid()
                            {
                                // Row layout: description on top in column 0 with the date under
                                // it, and debit and credit in row 0 of columns 1 and 2.
                                Padding = new Thickness(10,5,10,5),
                                RowSpacing = 0,
                                ColumnSpacing = 5,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                RowDefinitions =
                                {
                                    new RowDefinition { Height = GridLength.Auto },
                                    new RowDefinition { Height = GridLength.Auto }
                                },
                                ColumnDefinitions=
                                {
                                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                                },
                                Children =
                                {
                                    { description_lbl, 0, 0},
                                    { date_lbl, 0, 1 },
                                    { debit_lbl, 1, 0 },
                                    { credit_lbl, 2, 0 },
                                }
                            },
                            new BoxView
                            {
                                Style = (Style)Application.Current.Resources["SeparatorLine"]
                            }
                        }
                    };

                })
            };
            // Bound by name, so the list follows whatever collection AllDataList holds on the
            // binding context.
            this.collectionView.SetBinding(ItemsView.ItemsSourceProperty, "AllDataList");

            RefreshView refreshView = new RefreshView
            {
                Content = collectionView
            };

            // A pull gesture runs the same LoadItemsCommand used by OnAppearing and by Search.
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // Two-way, so the pull gesture sets IsBusy, and the spinner stops when the view model
            // sets IsBusy back to false.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);
            bodyLayout.Children.Add(refreshView);
        }

        async void SearchBtn_Clicked(object sender, EventArgs args)
        {
            // The flag is cleared only after PushAsync completes, so taps that arrive during the
            // push animation are dropped.
            if (IsTappedbtnSearch)
                return;

            IsTappedbtnSearch = true;

            // Negative vertical margins pull the neighbouring header and body closer to the line.
            BoxView seperator_line = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };

            BoxView seperator_line2 = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.DarkGray,
                Margin = new Thickness(0, -7, 0, -7)
            };

            Image closeBtn = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"],
            };

            TapGestureRecognizer closeTap = new TapGestureRecognizer();
            // Closing through the icon pops the popup without copying the pending dates to the
            // view model.
            closeTap.Tapped += async (sd, er) => {
                await PopupNavigation.Instance.PopAsync(true);
            };
            closeBtn.GestureRecognizers.Add(closeTap);

            StackLayout HeaderLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label{ Text="Choose Date",FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"] },
                    closeBtn
                }
            };

            Label fromLabel = new Label { Text = AppResources.From, Style = (Style)Application.Current.Resources["TextStyle"] };
            Label toLabel = new Label { Text = AppResources.To, Style = (Style)Application.Current.Resources["TextStyle"] };

            DatePicker sDatePicker = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedsDate,
                Format = Model.variables._default_date_format
            };
            sDatePicker.SetBinding(Entry.TextProperty, "SelectedsDate");
            // Resets the pending date to the committed one, so a choice left in a popup closed
            // without Search is not carried into this one.
            tempSelectedsDate = viewModel.SelectedsDate;
            sDatePicker.DateSelected += (sd, er) => {
                // .Date drops any time of day, so the stored range starts at midnight.
                tempSelectedsDate = er.NewDate.Date;
            };

            DatePicker eDatePicker = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Date = viewModel.SelectedeDate,
                Format = Model.variables._default_date_format
            };
            eDatePicker.SetBinding(Entry.TextProperty, "SelectedeDate");
            tempSelectedeDate = viewModel.SelectedeDate;
            eDatePicker.DateSelected += (sd, er) => {
                tempSelectedeDate = er.NewDate.Date;
            };

            StackLayout fromLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 0,
                Children = { fromLabel, sDatePicker }
            };

            StackLayout toLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0),
                Spacing = 0,
                Children = { toLabel, eDatePicker }
            };

            ScrollView scrollView = new ScrollView
            {
                Content = new StackLayout
                {
                    Children = { fromLayout, toLayout },
                    Padding = 10
                }
            };

            MyButton btnSearch = new MyButton
            {
                Style = (Style)Application.Current.Resources["OkButton"],
                Text = AppResources.Search,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };

            btnSearch.Clicked += async (sd, er) => {

                // Guards against a second Search run while the first is still awaiting the pop,
                // the load or the database calls.
                if (isBusy)
                    return;

                isBusy = true;

                try
                {
                    // The popup is popped first, so the reload runs and the list updates with the
                    // dialog already gone.
                    await PopupNavigation.Instance.PopAsync(true);

                    // The pending dates are committed only at this point; LoadItemsCommand on the
                    // next line reads the new range from the view model.
                    viewModel.SelectedsDate = tempSelectedsDate;
                    viewModel.SelectedeDate = tempSelectedeDate;

                    viewModel.LoadItemsCommand.Execute(true);

                    // Reuses the stored filter record if one exists and only overwrites its dates,
                    // so any other fields it holds are kept; otherwise a new record holding just
                    // the two dates is created.
                    Models.FilterField f = await DataAccess.FilterField.GetAsync();
                    if(f!=null)
                    {
                        f.sdate = viewModel.SelectedsDate;
                        f.edate = viewModel.SelectedeDate;
                    }
                    else
                    {
                        f = new Models.FilterField() { 
                            sdate  = viewModel.SelectedsDate ,
                            edate = viewModel.SelectedeDate
                        };
                    }

                    // Saves the chosen range to the local database.
                    await Functions.SetFilterFieldsToLocalDb(f);
                    Unfocus();
                }
                catch (Exception ex)
                {
                    // Any failure in the pop, the load or the database calls is shown to the user
                    // as an error dialog with the exception message.
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    // Runs on success and on failure, so the Search button works again after an
                    // error.
                    isBusy = false;
                }
            };

            StackLayout bodyToLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10),
                Children =
                {
                    btnSearch
                }
            };

            Frame contentFrame = new Frame()
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        HeaderLayout,
                        seperator_line,
                        scrollView,
                        seperator_line2,
                        bodyToLayout
                    }
                },
                BackgroundColor = Color.White,
                WidthRequest = 350,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = 0,
                CornerRadius = 5
            };

            // With background clicks disabled, the popup closes only through the close icon or the
            // Search button.
            var popup = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = contentFrame,
                CloseWhenBackgroundIsClicked = false
            };

            popup.Appearing += async (sd, er) => {

                await Task.Delay(80);
            };

            popup.Disappearing += (sd, er) => {
            };

            // PushAsync completes once the popup is shown, not when it closes, so the flag below
            // is cleared while the popup is still open.
            await PopupNavigation.Instance.PushAsync(popup, true);

            IsTappedbtnSearch = false;
        }
    }
}
