/*
 * Builds the page's voucher list in code: a grouped CollectionView whose item rows each show one
 * voucher and whose group footers show totals. The list is wrapped in a pull-to-refresh view and
 * added to bodyLayout, and a separate credit-note column header frame is added to headerLayout.
 * Item rows and footers reuse the same column definition fields, so each voucher's amounts and its
 * group's totals sit in matching columns. Text is bound to each item or group. Visibility of the
 * customer, amount, payment and balance columns is bound to flags on the CollectionView's own
 * BindingContext. The list and its reload come from SaleVoucherList, LoadItemsCommand and
 * IsRefreshing on the inherited BindingContext.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardDetailPage : ContentPage
    {
        /// <summary>
        /// Builds the CollectionView, stores it in the collectionView field, hooks selection and
        /// refresh, and adds it to bodyLayout.
        /// </summary>
        private void InitializeVoucherBody()
        {
            // Declared and assigned in separate statements so the template lambdas below can
            // capture instance. The lambdas run only when rows are realized, after the assignment
            // has completed, so their bindings get the finished CollectionView as source.
            // Declaring and initializing in one statement would not compile, because the lambdas
            // would read an unassigned local.
            CollectionView instance = null;
            instance = new CollectionView()
            {
                IsGrouped = true,
                SelectionMode = SelectionMode.Single,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    // The header of each group is whatever InitializeVoucherHeader returns, called
                    // once per realized header.
                    return InitializeVoucherHeader();
                }),
                ItemTemplate = new DataTemplate(() =>
                {
                    // Row labels share TextStyle and truncate at the tail rather than wrap, so
                    // long values keep to their column.
                    Label voucher_no = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation, VerticalTextAlignment = TextAlignment.Start };
                    voucher_no.SetBinding(Label.TextProperty, "voucher_no");

                    Label invdate = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation, VerticalTextAlignment = TextAlignment.Start };
                    // The invoice date is formatted with the app-wide Variables.DateTimeFormat
                    // pattern.
                    invdate.SetBinding(Label.TextProperty, "invdate", stringFormat: Variables.DateTimeFormat);

                    HideEmptyLabel overduedays_timeago = new HideEmptyLabel() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    overduedays_timeago.SetBinding(Label.TextProperty, "overduedays_timeago");

                    Label customer_name = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    customer_name.SetBinding(Label.TextProperty, "customer_name");
                    // Visibility is read from the CollectionView's BindingContext through Source =
                    // instance, not from the voucher item. One view-model flag therefore shows or
                    // hides this column in every row at once. The amount, payment and balance
                    // labels below follow the same pattern.
                    customer_name.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleCustomerLabel", BindingMode.Default, null, null, null, instance));

                    Label f_total = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    f_total.SetBinding(Label.TextProperty, "f_total");
                    f_total.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleAmtLabel", BindingMode.Default, null, null, null, instance));

                    Label f_total_payment = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    f_total_payment.SetBinding(Label.TextProperty, "f_total_payment");
                    f_total_payment.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", BindingMode.Default, null, null, null, instance));

                    Label f_total_balance = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    f_total_balance.SetBinding(Label.TextProperty, "f_total_balance");
                    f_total_balance.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleBalanceLabel", BindingMode.Default, null, null, null, instance));

                    // The bad-debt image sits under the balance in the last column and appears
                    // only when the item's isvisible_baddebt is true.
                    Image bad_debt = new Image { Source = "bad_debt.png", WidthRequest = 70, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start };
                    bad_debt.SetBinding(Image.IsVisibleProperty, "isvisible_baddebt");

                    //Stack A
                    var voucher_content = new Grid
                    {
                        RowSpacing = 0,
                        RowDefinitions = {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto },
                            overdue_rowd,
                            },
                        Children =
                        {
                            { voucher_no, 0, 0 },
                            { invdate, 0, 1 },
                            { overduedays_timeago, 0, 2 },
                        }
                    };

                    //Stack B
                    var balance_content = new Grid
                    {
                        RowSpacing = 0,
                        RowDefinitions = {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        Children =
                        {
                            { f_total_balance, 0, 0 },
                            { bad_debt, 0, 1 }
                        }
                    };

                    // Each row has a single row and five columns. Column 0 holds the voucher
                    // number, date and overdue stack, followed by customer, amount, payment and
                    // the balance stack. The column definitions are the same fields the footer
                    // grid uses, which keeps row values aligned with group totals.
                    var locStackLayout = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 5, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                        },
                        ColumnDefinitions =
                        {
                            nocold,
                            cus_cold,
                            amt_cold,
                            cold,
                            bal_cold,
                        },
                        Children =
                        {
                            { voucher_content, 0, 0 },
                            { customer_name, 1, 0 },
                            { f_total, 2, 0 },
                            { f_total_payment, 3, 0 },
                            { balance_content, 4, 0 },
                        }
                    };
                    // The row background is bound to each item's color property, so individual
                    // vouchers can be tinted by their data.
                    locStackLayout.SetBinding(Grid.BackgroundColorProperty, "color");
                    //End Stack A and B

                    BoxView line = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"] };

                    // Zero spacing places the separator line directly under each row's grid.
                    return new StackLayout
                    {
                        Padding = 0,
                        Spacing = 0,
                        Children = { locStackLayout, line }
                    };
                }),
                GroupFooterTemplate = new DataTemplate(() =>
                {
                    // The footer's binding context is the group, not a voucher, so f_total_total,
                    // f_total_total_payment and f_total_total_balance are read from the group
                    // object.
                    BoxView customer_footer_line = new BoxView { Style = (Style)Application.Current.Resources["TotalFooterLine"] };

                    Label food = new Label() { Style = (Style)Application.Current.Resources["FooterTextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    food.SetBinding(Label.TextProperty, "f_total_total");
                    food.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleAmtLabel", BindingMode.Default, null, null, null, instance));

                    BoxView amt_footer_line = new BoxView { Style = (Style)Application.Current.Resources["TotalFooterLine"] };
                    Label amt_food = new Label() { Style = (Style)Application.Current.Resources["FooterTextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    amt_food.SetBinding(Label.TextProperty, "f_total_total_payment");
                    amt_food.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", BindingMode.Default, null, null, null, instance));

                    BoxView bal_footer_line = new BoxView { Style = (Style)Application.Current.Resources["TotalFooterLine"] };
                    Label bal_food = new Label() { Style = (Style)Application.Current.Resources["FooterTextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    bal_food.SetBinding(Label.TextProperty, "f_total_total_balance");
                    bal_food.SetBinding(Label.IsVisibleProperty, new Binding("BindingContext.IsVisibleBalanceLabel", BindingMode.Default, null, null, null, instance));

                    // The footer has two rows, with a total line in row 0 and the total value in
                    // row 1. Only columns 2 to 4 are filled, so the totals sit under amount,
                    // payment and balance. Columns 0 and 1 stay empty but keep the same widths for
                    // alignment.
                    var locStackLayout = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 5,
                        Padding = new Thickness(10, 0, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        ColumnDefinitions =
                        {
                            nocold,
                            cus_cold,
                            amt_cold,
                            cold,
                            bal_cold
                        },
                        Children =
                        {
                            { customer_footer_line, 2, 0 },
                            { food, 2, 1 },
                            { amt_footer_line, 3, 0 },
                            { amt_food, 3, 1 },
                            { bal_footer_line, 4, 0 },
                            { bal_food, 4, 1 }
                          }
                    };

                    // Bottom padding of 10 separates one group's footer from the next group's
                    // header.
                    return new StackLayout
                    {
                        Padding = new Thickness(0, 0, 0, 10),
                        Children = { locStackLayout }
                    };
                })
            };
            // Kept in the collectionView field so other members of the page can reach the list.
            // The selection handler is attached to this same instance.
            collectionView = instance;

            // Bound without an explicit source, so SaleVoucherList comes from the inherited
            // BindingContext. Because IsGrouped is true, each element must itself be an enumerable
            // group of voucher items.
            collectionView.SetBinding(CollectionView.ItemsSourceProperty, "SaleVoucherList");
            // With SelectionMode.Single, CollectionView_SelectionChanged receives at most one
            // selected voucher per change.
            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            // The RefreshView, not the list directly, is what goes into bodyLayout, which gives
            // the list its pull-to-refresh gesture.
            var refreshView = new RefreshView { Content = collectionView };
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // TwoWay lets a pull gesture set IsRefreshing to true on the view model, and lets the
            // view model set it back to false to stop the spinner once loading ends.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshing", BindingMode.TwoWay);

            bodyLayout.Children.Add(refreshView);
        }

        /// <summary>
        /// Builds a fixed column header for credit notes and adds it to headerLayout, outside the
        /// scrolling list. Its columns are star, the shared cold definition, then star. The middle
        /// Note column therefore takes the same width definition as the payment column in voucher
        /// rows.
        /// </summary>
        private void InitializeCreditNoteHeader()
        {
            var label1 = new Label { Text = AppResources.RefID, Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            var label2 = new Label { Text = AppResources.Note, Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // The Note heading shows only when IsVisibleTabletLabel is true on the inherited
            // BindingContext. This is the same flag name that governs the payment column in
            // voucher rows.
            label2.SetBinding(Label.IsVisibleProperty, "IsVisibleTabletLabel");
            var label3 = new Label { Text = AppResources.TotalAmount, Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };

            // Left and right padding of 10 matches the horizontal padding of the voucher rows, so
            // the headings line up with the row content.
            var header = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 5,
                Padding = new Thickness(10, 10, 10, 5),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    cold,
                    new ColumnDefinition { Width = GridLength.Star },
                },
                Children =
                {
                    { label1, 0, 0 },
                    { label2, 1, 0 },
                    { label3, 2, 0 }
                  }
            };

            var HeaderStackLayout = new StackLayout
            {
                Children = { header }
            };

            // The grid is wrapped in a Frame styled HFrame, with the StackLayout serving as the
            // frame's single content.
            var HeaderFrame = new Frame { Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["HFrame"], Content = HeaderStackLayout };

            // Each call adds another frame, so the header appears once only if this method is
            // called once.
            headerLayout.Children.Add(HeaderFrame);
        }
    }
}
