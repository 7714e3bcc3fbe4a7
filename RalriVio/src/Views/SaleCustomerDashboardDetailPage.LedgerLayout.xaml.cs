/*
 * Builds, in code, the sale customer page's activity list and its ledger, which is a column header
 * frame plus a selectable list. Each list is a CollectionView whose item template lays out labels
 * in a Grid with a separator line below. The CollectionView sits in a RefreshView whose pull
 * gesture runs LoadItemsCommand and whose IsRefreshing flag is shared two-way with the binding
 * context. Both list methods store their view in the shared collectionView field and append to
 * bodyLayout, and the header method appends to headerLayout. Tablet and mobile variants of some
 * columns are switched by the IsVisibleTabletLabel and IsVisibleMobileLabel bindings.
 */
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardDetailPage : ContentPage
    {
        /// <summary>
        /// Creates the activity list and appends it, inside a RefreshView, to bodyLayout. Calling
        /// it again appends a second list and replaces the collectionView field.
        /// </summary>
        private void InitializeActivityBody()
        {
            // The template lambda runs once per item the list realizes, not here, so each item
            // gets its own labels and bindings. Paths with no source, such as action_name, resolve
            // against that item.
            collectionView = new CollectionView
            {
                ItemTemplate = new DataTemplate(() =>
                {
                    var action_name = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    action_name.SetBinding(Label.TextProperty, "action_name");

                    var adate = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    // The date text goes through the binding's StringFormat using the shared
                    // Variables.DateTimeFormat string.
                    adate.SetBinding(Label.TextProperty, "adate", stringFormat: Variables.DateTimeFormat);

                    var description = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    description.SetBinding(Label.TextProperty, "description");
                    // source: this points at the page itself, so IsVisibleTabletLabel is read as a
                    // property of the page, not of the item or the view model. Description and
                    // media_name hide when it is false.
                    description.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                    var media_name = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    media_name.SetBinding(Label.TextProperty, "media_name");
                    media_name.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));

                    var sendto = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    sendto.SetBinding(Label.TextProperty, "sendto");

                    // The outer two columns take 1* each of the spare width, and the middle two
                    // both use the cold definition. Row 1 holds only the date under the action
                    // name; every other label sits in row 0.
                    var grid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = 10,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                            cold,
                            cold,
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                        }
                    };

                    grid.Children.Add(action_name, 0, 0);
                    grid.Children.Add(adate, 0, 1);

                    grid.Children.Add(description, 1, 0);
                    grid.Children.Add(media_name, 2, 0);
                    grid.Children.Add(sendto, 3, 0);

                    // Each item is the grid stacked above a BoxView styled SeparatorLine, with
                    // zero spacing so the line sits directly under the row.
                    var separatorLine = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };
                    return new StackLayout { Padding = 0, Spacing = 0, Children = { grid, separatorLine } };
                })
            };
            // No source is given, so SaleCustomerActivityList is looked up on the BindingContext
            // the list inherits from the page.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "SaleCustomerActivityList");

            var rfv = new RefreshView
            {
                Content = collectionView,
            };
            rfv.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // TwoWay lets the RefreshView set IsRefreshing to true when the user pulls, and lets
            // the source set it false to end the refresh indicator. A one-way binding would never
            // report user-started refreshes back.
            rfv.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing", BindingMode.TwoWay);

            // bodyLayout must already exist here; if it is null, Add throws a
            // NullReferenceException.
            bodyLayout.Children.Add(rfv);
        }

        /// <summary>
        /// Builds the ledger's column header and appends it, inside a Frame styled HFrame, to
        /// headerLayout. On tablets a description/date header and a separate Id header show. On
        /// mobile a single combined description/date/id header shows instead, matching the body,
        /// where the id column and balance are hidden and the id moves under the date.
        /// </summary>
        private void InitializeLedgerHeader()
        {
            var tabletHeader = new Label { Text = AppResources.Description + "/" + AppResources.Date, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // Bound without a source, so visibility follows IsVisibleTabletLabel on the inherited
            // BindingContext. If both flags were true, both header variants would show side by
            // side.
            tabletHeader.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            var mobileHeader = new Label { Text = AppResources.Description + "/" + AppResources.Date + "/" + AppResources.Id, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            mobileHeader.SetBinding(Label.IsVisibleProperty, "IsVisibleMobileLabel");

            var tabletId = new Label { Text = AppResources.Id, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            tabletId.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            // Debit and credit have no visibility binding, so they show in both layouts. They are
            // end-aligned to line up with the number columns in the list.
            var debit = new Label { Text = AppResources.Debit, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };

            var credit = new Label { Text = AppResources.CustomerLedgerCredit, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };

            var tabletBalance = new Label { Text = AppResources.Balance, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            tabletBalance.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");

            // ld_multicold_tablet and ld_multicold_mobile hold the two alternative description
            // headers, cold holds the Id and balance headers, and debit and credit take 1* each of
            // the spare width.
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 5,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    ld_multicold_tablet,
                    ld_multicold_mobile,
                    cold,
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    cold
                }
            };

            grid.Children.Add(tabletHeader, 0, 0);
            grid.Children.Add(mobileHeader, 1, 0);
            grid.Children.Add(tabletId, 2, 0);
            grid.Children.Add(debit, 3, 0);
            grid.Children.Add(credit, 4, 0);
            grid.Children.Add(tabletBalance, 5, 0);


            var frame = new Frame
            {
                Style = (Style)Application.Current.Resources["HFrame"],
                Content = new StackLayout
                {
                    Children = { grid }
                }
            };
            headerLayout.Children.Add(frame);
        }
        /// <summary>
        /// Creates the ledger list with single selection routed to
        /// LedgerCollectionView_SelectionChanged, and appends it in a RefreshView to bodyLayout. It
        /// overwrites the same collectionView field the activity list uses.
        /// </summary>
        private void InitializeLedgerBody()
        {
            collectionView = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {


                    // Description and the mobile id use Controls.HideEmptyLabel, while the other
                    // cells are plain Labels.
                    var description = new Controls.HideEmptyLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    description.SetBinding(Label.TextProperty, "description");

                    var date = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    date.SetBinding(Label.TextProperty, "date", stringFormat: Variables.DateTimeFormat);


                    var tabletId = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    tabletId.SetBinding(Label.TextProperty, "refid");
                    // The source is the collectionView field, read when each item is built, so the
                    // path reaches IsVisibleTabletLabel through the list's BindingContext rather
                    // than through the page as in the activity list. Items only appear once
                    // ItemsSource is bound below, after the field has been assigned.
                    tabletId.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));


                    var mobileDateId = new Controls.HideEmptyLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    // On mobile, the same refid is shown in row 2 under the date, taking the place
                    // of the hidden tabletId column.
                    mobileDateId.SetBinding(Label.TextProperty, "refid");
                    mobileDateId.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleMobileLabel", source: collectionView));


                    var debit = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    // The format string comes from Functions.GetDecFormat for CurrencyId and is
                    // computed each time an item is built. A later change to CurrencyId only
                    // reaches items built afterwards.
                    debit.SetBinding(Label.TextProperty, "debit", stringFormat: Functions.GetDecFormat(CurrencyId));


                    var credit = new Label { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.TailTruncation, HorizontalTextAlignment = TextAlignment.End };
                    credit.SetBinding(Label.TextProperty, "credit", stringFormat: Functions.GetDecFormat(CurrencyId));


                    var balance = new Label { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.TailTruncation, HorizontalTextAlignment = TextAlignment.End };
                    balance.SetBinding(Label.TextProperty, "balance", stringFormat: Functions.GetDecFormat(CurrencyId));
                    balance.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));


                    // Rows 0 and 1 are Auto for the description and date, and row 2 uses rowd for
                    // the mobile id. Spare width splits 2:1:1 between description, debit and
                    // credit, with cold for id and balance. For example, if 400 units remain after
                    // the cold columns, description gets 200 and debit and credit get 100 each.
                    var grid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 5, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            rowd
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition{ Width = new GridLength(2, GridUnitType.Star) },
                            cold,
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                            cold
                        }
                    };

                    grid.Children.Add(description, 0, 0);
                    grid.Children.Add(date, 0, 1);
                    grid.Children.Add(mobileDateId, 0, 2);
                    grid.Children.Add(tabletId, 1, 0);
                    // Id, debit, credit and balance span all three rows, so they sit beside the
                    // whole description block instead of only its first line.
                    Grid.SetRowSpan(tabletId, 3);
                    grid.Children.Add(debit, 2, 0);
                    Grid.SetRowSpan(debit, 3);
                    grid.Children.Add(credit, 3, 0);
                    Grid.SetRowSpan(credit, 3);
                    grid.Children.Add(balance, 4, 0);
                    Grid.SetRowSpan(balance, 3);


                    var separatorLine = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };
                    return new StackLayout { Padding = 0, Spacing = 0, Children = { grid, separatorLine } };
                })
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "LedgerList");
            // With SelectionMode.Single, the handler sees at most one selected item per change.
            collectionView.SelectionChanged += LedgerCollectionView_SelectionChanged;

            var rfv = new RefreshView
            {
                Content = collectionView,
            };
            rfv.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // Same refresh wiring as the activity list, so both lists drive the one IsRefreshing
            // flag and LoadItemsCommand on their context.
            rfv.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing", BindingMode.TwoWay);

            bodyLayout.Children.Add(rfv);
        }
    }
}
