/*
 * Builds the scrolling body of the sale voucher list in code: a grouped, single-selection
 * CollectionView wrapped in a pull-to-refresh RefreshView, then added to bodyLayout. Each voucher
 * row and each group footer is laid out on a six-column grid with the same widths, so footer
 * totals sit directly under the matching amount columns of the rows. Rows bind to the item's own
 * fields. The discount, payment and balance columns and their totals bind their visibility to
 * IsVisibleTabletLabel on the page's binding context, reached through the collection view.
 * Selection is handled by CollectionView_SelectionChanged, and loading by the bound
 * LoadItemsCommand and IsBusy.
 */
using System;

using RalriVio.Converters;
using RalriVio.Globals;
using Xamarin.Forms;

namespace RalriVio.Views
{
    public partial class SaleVoucherListPage : ContentPage
    {
        /// <summary>
        /// Must run before the page shows data, because it creates collectionView and the
        /// RefreshView and attaches them to bodyLayout. A second call would add another list to
        /// bodyLayout and subscribe the selection handler again.
        /// </summary>
        void InitializeBody()
        {
            // Group headers come from InitializeHeader. The item and footer templates below are
            // lambdas that run later, when rows are realized, so the collectionView field they
            // reference is already assigned by then.
            collectionView = new CollectionView
            {
                IsGrouped = true,
                SelectionMode = SelectionMode.Single,
                GroupHeaderTemplate = new DataTemplate(() => InitializeHeader()),
                ItemTemplate = new DataTemplate(() =>
                {
                    // Every label in a row takes its text colour from the item's dirty value
                    // through SyncColorConverter. Color.Green goes in as the converter parameter,
                    // not as a fallback.
                    var voucherNo = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    voucherNo.SetBinding(Label.TextProperty, "voucher_no");
                    voucherNo.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.TwoWay, new SyncColorConverter(), Color.Green));

                    var invDate = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                    };
                    // The invoice date is formatted with the app-wide Variables.DateTimeFormat
                    // string instead of the device culture's default date format.
                    invDate.SetBinding(Label.TextProperty, "invdate", stringFormat: Variables.DateTimeFormat);
                    invDate.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.TwoWay, new SyncColorConverter(), Color.Green));

                    // CharacterWrap lets long customer names break at any character inside their
                    // column rather than widening the row.
                    var customerName = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.Start,
                        LineBreakMode = LineBreakMode.CharacterWrap,
                    };
                    customerName.SetBinding(Label.TextProperty, "customer_name");
                    customerName.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.TwoWay, new SyncColorConverter(), Color.Green));

                    var fTotal = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    fTotal.SetBinding(Label.TextProperty, "f_total");
                    fTotal.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.TwoWay, new SyncColorConverter(), Color.Green));

                    var fDiscountAmount = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    fDiscountAmount.SetBinding(Label.TextProperty, "f_discount_amount");
                    fDiscountAmount.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.TwoWay, new SyncColorConverter(), Color.Green));
                    // The row's own BindingContext is the voucher item, so visibility is bound
                    // through the collection view's BindingContext to reach the page-level
                    // IsVisibleTabletLabel flag. When it is false, these three amount columns are
                    // hidden in every row.
                    fDiscountAmount.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var fTotalPayment = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    fTotalPayment.SetBinding(Label.TextProperty, "f_total_payment");
                    fTotalPayment.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.TwoWay, new SyncColorConverter(), Color.Green));
                    fTotalPayment.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var fTotalBalance = new Label
                    {
                        Style = (Style)Application.Current.Resources["TextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    fTotalBalance.SetBinding(Label.TextProperty, "f_total_balance");
                    fTotalBalance.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.TwoWay, new SyncColorConverter(), Color.Green));
                    fTotalBalance.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    // Row layout: column 0 stacks the voucher number over the date in two
                    // auto-height rows. Columns 1 to 5 hold the customer and the four amounts,
                    // each spanning both rows so that they centre against the two-line left cell.
                    var grid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 5, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };
                    // The whole row's background is chosen by InvTypeColorConverter from the
                    // item's invtype, which distinguishes voucher types visually.
                    grid.SetBinding(Grid.BackgroundColorProperty, "invtype", converter: new InvTypeColorConverter());
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    // The first three widths are stars in the ratio 1.5 : 1 : 1. For example, with
                    // no other columns and 350 units of space, they get 150, 100 and 100.
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    // The shared cold definition is added three times, so columns 3, 4 and 5 all
                    // use its width. The footer grid uses the same six definitions, which keeps
                    // the totals aligned. cold must be set before any row is realized.
                    grid.ColumnDefinitions.Add(cold);
                    grid.ColumnDefinitions.Add(cold);
                    grid.ColumnDefinitions.Add(cold);

                    // Children.Add takes the column first and the row second, so the date is
                    // placed at column 0, row 1.
                    grid.Children.Add(voucherNo, 0, 0);
                    grid.Children.Add(invDate, 0, 1);

                    grid.Children.Add(customerName, 1, 0);
                    Grid.SetRowSpan(customerName, 2);

                    grid.Children.Add(fTotal, 2, 0);
                    Grid.SetRowSpan(fTotal, 2);

                    grid.Children.Add(fDiscountAmount, 3, 0);
                    Grid.SetRowSpan(fDiscountAmount, 2);

                    grid.Children.Add(fTotalPayment, 4, 0);
                    Grid.SetRowSpan(fTotalPayment, 2);

                    grid.Children.Add(fTotalBalance, 5, 0);
                    Grid.SetRowSpan(fTotalBalance, 2);

                    var separator = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["SeparatorLine"]
                    };

                    // The separator BoxView sits under the grid with zero spacing, drawing a line
                    // between consecutive vouchers.
                    return new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = {
                            grid,
                            separator,
                        }
                    };
                }),
                GroupFooterTemplate = new DataTemplate(() =>
                {
                    // Each footer total has a styled line above it, placed in row 0 of the same
                    // column as its text in row 1.
                    var topLine = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["TotalFooterLine"]
                    };

                    var totalText = new Label
                    {
                        Style = (Style)Application.Current.Resources["FooterTextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    // The footer's binding context is the group, so these paths read group-level
                    // sums such as f_total_total rather than item fields.
                    totalText.SetBinding(Label.TextProperty, "f_total_total");

                    var topLine2 = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["TotalFooterLine"]
                    };

                    var totalTextDiscount = new Label
                    {
                        Style = (Style)Application.Current.Resources["FooterTextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    totalTextDiscount.SetBinding(Label.TextProperty, "f_total_total_discount");
                    // The discount, payment and balance totals follow the same page-level
                    // visibility flag as their row columns. When they are hidden, only the line
                    // above each one remains.
                    totalTextDiscount.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var topLine3 = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["TotalFooterLine"]
                    };

                    var totalTextPayment = new Label
                    {
                        Style = (Style)Application.Current.Resources["FooterTextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    totalTextPayment.SetBinding(Label.TextProperty, "f_total_total_payment");
                    totalTextPayment.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var topLine4 = new BoxView
                    {
                        Style = (Style)Application.Current.Resources["TotalFooterLine"]
                    };

                    var totalTextBalance = new Label
                    {
                        Style = (Style)Application.Current.Resources["FooterTextStyle"],
                        HorizontalTextAlignment = TextAlignment.End,
                    };
                    totalTextBalance.SetBinding(Label.TextProperty, "f_total_total_balance");
                    totalTextBalance.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    // The top padding is 0 here, unlike the rows' 5, so the total lines sit close
                    // under the last voucher's separator.
                    var grid = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 0, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                    };
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    // These definitions must stay identical to the item grid's. Changing one grid
                    // without the other would misalign the totals from their columns.
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(cold);
                    grid.ColumnDefinitions.Add(cold);
                    grid.ColumnDefinitions.Add(cold);

                    // Columns 0 and 1 are left empty so that totals begin under the f_total
                    // column.
                    grid.Children.Add(topLine, 2, 0);
                    grid.Children.Add(totalText, 2, 1);
                    grid.Children.Add(topLine2, 3, 0);
                    grid.Children.Add(totalTextDiscount, 3, 1);
                    grid.Children.Add(topLine3, 4, 0);
                    grid.Children.Add(totalTextPayment, 4, 1);
                    grid.Children.Add(topLine4, 5, 0);
                    grid.Children.Add(totalTextBalance, 5, 1);

                    // The 10-unit bottom padding separates one group's footer from the next
                    // group's header.
                    return new StackLayout
                    {
                        Children = { grid },
                        Padding = new Thickness(0, 0, 0, 10),
                    };
                })
            };
            // DataList comes from the page's binding context. Because IsGrouped is true, each
            // element must itself be a collection of vouchers that also carries the footer's total
            // fields.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
            // Single selection mode means the handler sees at most one selected voucher at a time.
            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            // The RefreshView supplies pull-to-refresh around the list. A pull runs
            // LoadItemsCommand.
            var lstView = new RefreshView
            {
                Content = collectionView,
            };
            lstView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // OneWay means the refresh spinner follows the view model's IsBusy, but the
            // RefreshView does not write its own refreshing state back into IsBusy.
            lstView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.OneWay);

            // The list is appended after whatever bodyLayout already contains, so its position
            // depends on what was added before this call.
            bodyLayout.Children.Add(lstView);
        }
    }
}
