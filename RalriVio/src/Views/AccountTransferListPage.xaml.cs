/*
 * Builds an account transfer list screen entirely in code: a header row, a pull-to-refresh list of
 * transfers with a total footer, and navigation to the entry page to add or open a transfer. The
 * header grid, item template and footer all share the cold, multi_cold and rowd definitions.
 * OnSizeAllocated can therefore switch every grid between a tablet layout of side-by-side columns
 * and a phone layout of stacked rows by changing three sizes. The view model supplies the list,
 * the label visibility flags, the footer total and the load command. The constructor builds the
 * views first and then sets the view model as binding context, which resolves the bindings those
 * builders created.
 */
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountTransferListPage : ContentPage
    {
        /// <summary>
        /// Created in the constructor and also used as the page's binding context; OnAppearing and
        /// OnSizeAllocated write to it directly rather than through bindings.
        /// </summary>
        AccountTransferViewModel viewModel;

        /// <summary>
        /// Ignores a second tap or selection while a GoToAsync call is pending. It is separate from
        /// the view model's IsBusy, which drives the refresh spinner.
        /// </summary>
        bool isBusy = false;
        /// <summary>
        /// Set by InitializeBody. The item template reads this field each time it builds a row, so
        /// it can bind label visibility to the page's view model.
        /// </summary>
        CollectionView collectionView;
        /// <summary>
        /// Each of these instances is inserted into several grids, and into some grids more than
        /// once, so one width or height change in OnSizeAllocated resizes every column or row that
        /// uses it. cold holds the tablet-only columns.
        /// </summary>
        ColumnDefinition cold = new ColumnDefinition();
        /// <summary>
        /// multi_cold holds the phone-only header column that carries the combined label.
        /// </summary>
        ColumnDefinition multi_cold = new ColumnDefinition();
        /// <summary>
        /// rowd sizes the second and third item rows, which hold phone-only labels; the 35 applies
        /// only until the first size allocation replaces it.
        /// </summary>
        RowDefinition rowd = new RowDefinition() { Height = 35 };

        public AccountTransferListPage()
        {
            InitializeComponent();
            InitializeHeader();
            InitializeBody();
            BindingContext = viewModel = new AccountTransferViewModel();

            // IsShowPlus comes from the Add permission for the account transfer command and is
            // evaluated once, at construction.
            viewModel.IsShowPlus = Functions.IsAccessPermission("cmdAccountTransfer", PermissionStatus.Add);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads when the list is empty or another page has raised the shared refresh flag;
            // otherwise returning to the page keeps the current list. A load that returns no rows
            // leaves the count at zero, so every later appearance loads again.
            if (viewModel.DataList.Count < 1 || ShouldRefresh.IsShouldRefreshAccountTransfer)
            {
                viewModel.LoadItemsCommand.Execute(null);
                ShouldRefresh.IsShouldRefreshAccountTransfer = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Only Variables.isPhone is consulted, so a size change such as rotation reapplies the
            // same layout rather than switching it. Phone: tablet columns drop to zero width, the
            // combined column takes a star and the extra rows size to content. Tablet: the extra
            // rows drop to zero height and the tablet columns each take one star.
            if (Variables.isPhone)
            {
                rowd.Height = GridLength.Auto;
                cold.Width = new GridLength(0);
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
            }
            else
            {
                rowd.Height = new GridLength(0);
                multi_cold.Width = new GridLength(0);
                cold.Width = new GridLength(1, GridUnitType.Star);
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
            }
        }

        async void Plus_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
                return;
            isBusy = true;

            // Navigates with no TransferId query, unlike a selection; isBusy is released only
            // after navigation completes.
            await Shell.Current.GoToAsync(nameof(AccountTransferEntryPage));

            isBusy = false;
        }

        async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Clearing SelectedItem below raises this handler again with an empty selection, which
            // this check turns into a no-op.
            if (args.CurrentSelection == null || args.CurrentSelection.Count < 1)
            {
                return;
            }

            AccountTransfer current = args.CurrentSelection.First() as AccountTransfer;
            if (current == null)
                return;

            // A selection arriving while busy returns here, before SelectedItem is cleared, so
            // that item stays selected.
            if (isBusy)
                return;
            isBusy = true;

            // The transfer's tranid travels as the TransferId query parameter. SelectedItem is
            // reset afterwards so tapping the same row again still raises a selection change.
            await Shell.Current.GoToAsync($"AccountTransferEntryPage?TransferId={current.tranid}");
            collectionView.SelectedItem = null;

            isBusy = false;
        }

        void InitializeHeader()
        {
            Label lbltranid = new Label
            {
                Text = AppResources.AccountTransferId,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            // Header labels bind straight to the page's view model, since the header is outside
            // the item template.
            lbltranid.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            Label lbltrandate = new Label
            {
                Text = AppResources.Date,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            lbltrandate.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            // Phone-only caption for the single combined column that replaces the id, date and
            // account columns.
            Label lbltranid_trandate = new Label
            {
                Text = AppResources.AccountTransferId + "/" + AppResources.DateToAccount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            lbltranid_trandate.SetBinding(Label.IsVisibleProperty, "IsVisibleMobileLabel");

            Label lblwhname = new Label
            {
                Text = AppResources.ToAccount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
            };
            lblwhname.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            // No visibility binding, so the amount caption shows in both layouts.
            Label lblamount = new Label
            {
                Text = AppResources.Amount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End,
            };

            Grid headerGrid = new Grid()
            {
                Padding = new Thickness(10, 10, 10, 5),
                ColumnSpacing = 5,
                RowSpacing = 0
            };
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Five columns: id, date, combined, account, amount. On a tablet the weights are 1, 1,
            // 0, 1 and 0.5, matching the body's 3.5 stars, so the amount gets 0.5/3.5, a seventh.
            // On a phone they are 0, 0, 1, 0 and 0.5, so it gets 0.5/1.5, a third, lining up with
            // the rows.
            headerGrid.ColumnDefinitions.Add(cold);
            headerGrid.ColumnDefinitions.Add(cold);
            headerGrid.ColumnDefinitions.Add(multi_cold);
            headerGrid.ColumnDefinitions.Add(cold);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.50, GridUnitType.Star) });

            headerGrid.Children.Add(lbltranid, 0, 0);
            headerGrid.Children.Add(lbltrandate, 1, 0);

            headerGrid.Children.Add(lbltranid_trandate, 2, 0);

            headerGrid.Children.Add(lblwhname, 3, 0);

            headerGrid.Children.Add(lblamount, 4, 0);

            Frame headerFrame = new Frame { Style = (Style)Application.Current.Resources["HFrame"] };

            headerFrame.Content = new StackLayout { Children = { headerGrid } };

            headerLayout.Children.Add(headerFrame);


        }

        void InitializeBody()
        {

            // Each row's binding context is an AccountTransfer, so visibility bindings reach the
            // view model through collectionView.BindingContext instead.
            CollectionView listCollectionView = new CollectionView()
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label lbltranid = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    // The transfer number has no visibility binding and sits in row 0, column 0 in
                    // both layouts.
                    lbltranid.SetBinding(Label.TextProperty, "acctransfer_no");

                    Label lbltrandate = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    lbltrandate.SetBinding(Label.TextProperty, "trandate", stringFormat: Variables.DateTimeFormat);
                    // Source reads the collectionView field when the template runs, by which time
                    // InitializeBody has assigned it.
                    lbltrandate.SetBinding(Label.IsVisibleProperty, new Binding { Source = collectionView, Path = "BindingContext.IsVisibleTabletLabel" });

                    Label lbltranid_trandate = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    // Phone-only copy of the date, placed under the number in row 1, which has
                    // height only on a phone.
                    lbltranid_trandate.SetBinding(Label.TextProperty, "trandate", stringFormat: Variables.DateTimeFormat);
                    lbltranid_trandate.SetBinding(Label.IsVisibleProperty, new Binding { Source = collectionView, Path = "BindingContext.IsVisibleMobileLabel" });

                    Label lblto_acc_name = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    // The account name appears twice, in column 2 for tablets and in row 2 for
                    // phones, each bound to its matching flag. The path goes through the
                    // transfer's to_account.
                    lblto_acc_name.SetBinding(Label.TextProperty, "to_account.acc_name");
                    lblto_acc_name.SetBinding(Label.IsVisibleProperty, new Binding { Source = collectionView, Path = "BindingContext.IsVisibleTabletLabel" });

                    Label lbltranid_to_acc_name = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    lbltranid_to_acc_name.SetBinding(Label.TextProperty, "to_account.acc_name");
                    lbltranid_to_acc_name.SetBinding(Label.IsVisibleProperty, new Binding { Source = collectionView, Path = "BindingContext.IsVisibleMobileLabel" });

                    Label lbltotal = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    // Formatted with the shared decimal format; stays in column 3, row 0 in both
                    // layouts.
                    lbltotal.SetBinding(Label.TextProperty, "out_amount", stringFormat: Options.options.SpDecFormat);

                    Grid mainGrid = new Grid
                    {
                        Padding = 10,
                        ColumnSpacing = 5,
                        RowSpacing = 0,
                    };

                    // Row 0 always sizes to content; rows 1 and 2 both use rowd, so they collapse
                    // together on a tablet.
                    mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    mainGrid.RowDefinitions.Add(rowd);
                    mainGrid.RowDefinitions.Add(rowd);

                    // Four columns: 1 star, two cold columns, and 0.5 star. The footer grid
                    // repeats this set so the total sits under the amounts.
                    mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    mainGrid.ColumnDefinitions.Add(cold);
                    mainGrid.ColumnDefinitions.Add(cold);
                    mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.50, GridUnitType.Star) });

                    mainGrid.Children.Add(lbltranid, 0, 0);
                    mainGrid.Children.Add(lbltrandate, 1, 0);

                    mainGrid.Children.Add(lbltranid_trandate, 0, 1);

                    mainGrid.Children.Add(lblto_acc_name, 2, 0);
                    mainGrid.Children.Add(lbltranid_to_acc_name, 0, 2);

                    mainGrid.Children.Add(lbltotal, 3, 0);

                    // Separator drawn below every row.
                    BoxView bv = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                    return new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = { mainGrid, bv }
                    };
                })
            };

            listCollectionView.Footer = InitializeFooter();

            collectionView = listCollectionView;

            // ItemsSource follows DataList on the view model set later in the constructor.
            collectionView.SetBinding(CollectionView.ItemsSourceProperty, "DataList");
            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            RefreshView refreshView = new RefreshView { Content = collectionView };

            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // TwoWay lets a pull gesture set IsBusy and lets the view model stop the spinner by
            // clearing it.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);

            bodyLayout.Children.Add(refreshView);
        }

        StackLayout InitializeFooter()
        {

            Label lblfotamount = new Label
            {
                Style = (Style)Application.Current.Resources["FooterTextStyle"],
                HorizontalTextAlignment = TextAlignment.End,
            };

            // The total uses the same format as each row amount.
            lblfotamount.SetBinding(Label.TextProperty, "TotalAmount", stringFormat: Options.options.SpDecFormat);

            BoxView gvamount = new BoxView { Style = (Style)Application.Current.Resources["TotalFooterLine"] };

            Grid footerGrid = new Grid()
            {
                Padding = new Thickness(10, 0, 10, 5),
                RowSpacing = 0,
                ColumnSpacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            footerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            footerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Same column set as the item grid, so the footer line and total land in the amount
            // column.
            footerGrid.ColumnDefinitions.Add(cold);
            footerGrid.ColumnDefinitions.Add(cold);
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(.50, GridUnitType.Star) });

            // Line in row 0, total below it in row 1.
            footerGrid.Children.Add(gvamount, 3, 0);
            footerGrid.Children.Add(lblfotamount, 3, 1);

            StackLayout footerStack = new StackLayout { Children = { footerGrid } };
            // The whole footer hides while the view model's IsVisibleFooter is false.
            footerStack.SetBinding(StackLayout.IsVisibleProperty, "IsVisibleFooter");

            return footerStack;
        }
    }
}
