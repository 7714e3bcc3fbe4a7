/*
 * Builds a list screen for expenses or other income in code: a grouped CollectionView inside a
 * pull-to-refresh RefreshView, with a group header of column captions, one row per item and a
 * group footer with a total. The constructor creates the view model and makes it the
 * BindingContext, so every unsourced binding resolves against it. GetData must then be called to
 * set the voucher id and type, trigger loading and choose the captions. OnSizeAllocated switches
 * the shared third-column width between phone and tablet layouts. Tapping the plus or a row
 * navigates through Shell to ExpenseEntryPage, and flags block repeat taps while that navigation
 * is awaited.
 */
using System;
using System.Linq;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpenseListView : ContentView
    {
        /// <summary>
        /// Assigned once in the constructor and also used as the BindingContext; the template
        /// lambdas read it later, when each header or footer is built.
        /// </summary>
        public ViewModels.ExpenseViewModel viewModel;
        /// <summary>
        /// Set while a row-tap navigation is in progress, so a second selection during the await
        /// does nothing.
        /// </summary>
        bool IsTappedListView;
        /// <summary>
        /// Same guard for the plus button, so a double tap cannot push ExpenseEntryPage twice.
        /// </summary>
        bool IsTappedPlus;
        /// <summary>
        /// Also serves as the binding source for labels inside templates that need the view model
        /// instead of their own group or item context.
        /// </summary>
        public CollectionView collectionView;

        /// <summary>
        /// Third column of the header, item and footer grids. OnSizeAllocated sets it to 0 on
        /// phones, which hides the description column, and to 1* on tablets.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        ColumnDefinition multi_cold = new ColumnDefinition();
        /// <summary>
        /// Starts at 35 but is overwritten on the first size allocation.
        /// </summary>
        RowDefinition rowd = new RowDefinition() { Height=35 };

        /// <summary>
        /// Order matters: InitializeComponent creates bodyLayout and footerLayout, and
        /// InitializeBody adds the RefreshView to bodyLayout.
        /// </summary>
        public ExpenseListView()
        {
            InitializeComponent();
            // Create a ViewModel instance and set it as the BindingContext
            BindingContext = viewModel = new ViewModels.ExpenseViewModel();

            // Create CollectionView
            InitializeBody();

            // Check user has permission or Not           
            viewModel.IsShowPlus = Functions.IsAccessPermission("cmdExpenseAndOthersIncome", PermissionStatus.Add);
        }

        /// <summary>
        /// If type is blank, only the voucher id is stored; nothing loads and the captions keep
        /// their previous values. A non-blank type other than the three known codes still loads
        /// data but leaves the captions unchanged.
        /// </summary>
        public void GetData(string type,string voucherid)
        {
            viewModel.VoucherId = voucherid;
            if (!string.IsNullOrWhiteSpace(type))
            {
                viewModel.Type = type;
                viewModel.LoadItemsCommand.Execute(null);

                // "pd" uses the same captions as "ex" but, unlike it, hides the footer below.
                if (type == "ex" || type == "pd")
                {
                    // The header template copies IdDateString and PaymentString when it builds a
                    // header rather than binding to them. A header created before these
                    // assignments keeps the older captions.
                    viewModel.IdDateString = AppResources.ExpenseId + "/" + AppResources.Date;
                    viewModel.PaymentString = AppResources.ExpensePayment;
                }
                else if (type == "oi")
                {
                    viewModel.IdDateString = AppResources.OtherIncomeNo + "/" + AppResources.Date;
                    viewModel.PaymentString = AppResources.Income;
                }

                // Only "ex" and "oi" show the XAML footer; "pd" and other types hide it.
                footerLayout.IsVisible = (type == "ex" || type == "oi");
            }
        }

        /// <summary>
        /// Runs on every size allocation, but the layout depends only on Variables.isPhone, not on
        /// the width received. For example, a header with 270 units of width after padding on a
        /// phone gives columns 1*,1*,0,0.7* = 100,100,0,70. On a tablet with 370 units,
        /// 1*,1*,1*,0.7* gives 100,100,100,70.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            //Mobile
            if (Variables.isPhone)
            {
                rowd.Height = GridLength.Auto;
                cold.Width = new GridLength(0); // Set the width of the first column                
                multi_cold.Width = new GridLength(1, GridUnitType.Star);

                // These flags drive the IsVisible bindings of the description labels in the header
                // and item templates.
                if (viewModel != null)
                {
                    viewModel.IsVisibleTabletLabel = false;
                    viewModel.IsVisibleMobileLabel = true;
                }
            }
            else
            {
                rowd.Height = new GridLength(0);
                cold.Width = new GridLength(1, GridUnitType.Star); // Set the width of the first column               
                multi_cold.Width = new GridLength(0);

                if (viewModel != null)
                {
                    viewModel.IsVisibleTabletLabel = true;
                    viewModel.IsVisibleMobileLabel = false;
                }
            }
        }

        /// <summary>
        /// The voucher id is only added to the route when both it and the type are set. With no
        /// type, nothing navigates, and the flag is simply reset.
        /// </summary>
        async void AddExpense_Tapped(object sender, EventArgs e)
        {
            if (IsTappedPlus) { return; }
            IsTappedPlus = true;

            // Header Plus Only
            if (!string.IsNullOrWhiteSpace(viewModel.VoucherId) && !string.IsNullOrWhiteSpace(viewModel.Type))
                await Shell.Current.GoToAsync($"ExpenseEntryPage?VoucherId={viewModel.VoucherId}&Type={viewModel.Type}");
            else if (!string.IsNullOrWhiteSpace(viewModel.Type))
                await Shell.Current.GoToAsync($"ExpenseEntryPage?Type={viewModel.Type}");

            IsTappedPlus = false;
        }

        /// <summary>
        /// Clearing SelectedItem after navigation raises this handler again with an empty
        /// selection. That call returns at the first check, before the flag is tested.
        /// </summary>
        async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // No selected				
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1) { return; }

            // Selections that are not Expense objects are ignored.
            var model = args.CurrentSelection.First() as Expense;
            if (model == null) { return; }

            if (IsTappedListView) { return; }
            IsTappedListView = true;

            // The tapped expense is opened by its id, along with the current list type.
            await Shell.Current.GoToAsync($"ExpenseEntryPage?ExpenseId={model.expenseid}&Type={viewModel.Type}");

            // Deselecting lets the same row be tapped again later; in single selection,
            // reselecting an already selected item would not raise SelectionChanged.
            collectionView.SelectedItem = null;
            IsTappedListView = false;
        }

        /// <summary>
        /// Called once for each group header through GroupHeaderTemplate, so each group gets its
        /// own labels and grid.
        /// </summary>
        StackLayout InitializeHeader()
        {
            var idno = new Label
            {
                Style = (Style)App.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            // The format string is the caption plus "({0})". If IdDateString is "X/Y" and the
            // group's currid is 12, the label reads "X/Y(12)".
            idno.SetBinding(Label.TextProperty, "currid", stringFormat: viewModel.IdDateString + $"({{0}})");

            var title = new Label
            {
                Text = AppResources.Title,
                Style = (Style)App.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };

            var desc = new Label
            {
                Text = AppResources.Description,
                Style = (Style)App.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            // The header's own context is the group, so visibility is read through the
            // CollectionView's BindingContext, which is the view model.
            desc.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

            var payment = new Label()
            {
                Text = viewModel.PaymentString,
                Style = (Style)App.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End,
            };

            // The column sizes match the item grid so that captions line up with their values; the
            // third column is the shared cold.
            var grd = new Grid
            {
                Padding = new Thickness(10, 10, 10, 5),
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    cold,
                    new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) }
                },
            };

            // Children.Add takes column then row, so the four captions fill the single row left to
            // right.
            grd.Children.Add(idno, 0, 0);
            grd.Children.Add(title, 1, 0);
            grd.Children.Add(desc, 2, 0);
            grd.Children.Add(payment, 3, 0);

            var h_frame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children =
                    {
                        grd,
                    }
                }
            };

            return new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    h_frame,
                }
            };
        }

        /// <summary>
        /// IsGrouped makes DataList be read as a list of groups, each of which gets a header and a
        /// footer around its items.
        /// </summary>
        void InitializeBody()
        {
            collectionView = new CollectionView
            {
                // Grouping for header and footer
                IsGrouped = true,

                // Selection for orderby
                SelectionMode = SelectionMode.Single,

                //Header template
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    return InitializeHeader();
                }),

                //ListView template
                ItemTemplate = new DataTemplate(() =>
                {
                     var expno = new Label
                     {
                         Style = (Style)App.Current.Resources["TextStyle"],
                         HorizontalTextAlignment = TextAlignment.Start,
                     };
                     expno.SetBinding(Label.TextProperty, "expense_no");

                     var expdate = new Label
                     {
                         Style = (Style)App.Current.Resources["TextStyle"],
                         HorizontalTextAlignment = TextAlignment.Start,
                     };
                     // Dates are formatted with the app-wide Variables.DateTimeFormat.
                     expdate.SetBinding(Label.TextProperty, "expensedate", stringFormat: Variables.DateTimeFormat);

                     var expsubgrpname = new Label
                     {
                         Style = (Style)App.Current.Resources["TextStyle"],
                         HorizontalTextAlignment = TextAlignment.Start,
                     };
                     expsubgrpname.SetBinding(Label.TextProperty, "expense_subgroup.description");

                     var regname = new Label
                     {
                         Style = (Style)App.Current.Resources["TextStyle"],
                         HorizontalTextAlignment = TextAlignment.Start,
                     };
                     regname.SetBinding(Label.TextProperty, "description");
                     // As in the header, this label hides on phones through the view model's
                     // IsVisibleTabletLabel, not through the item's own data.
                     regname.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                     var expenseamt = new Label
                     {
                         Style = (Style)App.Current.Resources["TextStyle"],
                         HorizontalTextAlignment = TextAlignment.End,
                     };
                     expenseamt.SetBinding(Label.TextProperty, "f_payment");

                     var grd = new Grid
                     {
                         Padding = 10,
                         RowSpacing = 0,
                         ColumnSpacing = 0,
                         RowDefinitions =
                         {
                             new RowDefinition { Height = GridLength.Auto },
                             new RowDefinition { Height = GridLength.Auto },
                         },
                         ColumnDefinitions =
                         {
                             new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                             new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                             cold,
                             new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) }
                         },
                     };

                     // Number and date stack in column 0 across two rows; the other cells use row
                     // 0 only.
                     grd.Children.Add(expno, 0, 0);
                     grd.Children.Add(expdate, 0, 1);
                     grd.Children.Add(expsubgrpname, 1, 0);
                     grd.Children.Add(regname, 2, 0);
                     grd.Children.Add(expenseamt, 3, 0);

                     var boxview = new BoxView
                     {
                         Style = (Style)App.Current.Resources["SeparatorLine"],
                     };

                     return new StackLayout
                     {
                         Padding = 0,
                         Spacing = 0,
                         Children =
                         {
                             grd,
                             boxview
                         },
                     };
                 }),

                //Footer template
                GroupFooterTemplate = new DataTemplate(() =>
                {
                    // A line drawn above the total in the same last column.
                    var boxview = new BoxView
                    {
                        Style = (Style)App.Current.Resources["TotalFooterLine"],
                    };

                    var dbl_amount = new Label
                    {
                        Style = (Style)App.Current.Resources["FooterTextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    // f_total_payment comes from the group object, giving one total per group.
                    dbl_amount.SetBinding(Label.TextProperty, "f_total_payment");

                    var grd = new Grid
                    {
                        Padding = new Thickness(10, 0, 10, 5),
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            cold,
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                        },
                    };

                    grd.Children.Add(boxview, 3, 0);
                    grd.Children.Add(dbl_amount, 3, 1);

                    //bottom 50 for "pd" else 10
                    double top = viewModel.Type != "pd"?10:50;

                    return new StackLayout
                    {
                        Children =
                        {
                            grd,
                        },
                        Padding = new Thickness(0,0,0, top),
                    };
                }),
            };
            // Resolves against the inherited view model context; it must be the collection of
            // groups that IsGrouped expects.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            // Create RefreshView
            var refreshView = new RefreshView
            {
                Content = collectionView
            };
            // Pulling down runs LoadItemsCommand. The two-way IsBusy binding lets the pull gesture
            // set it and lets the view model stop the spinner by clearing it.
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);

            // Add to the body layout
            bodyLayout.Children.Add(refreshView);
        }
    }
}
