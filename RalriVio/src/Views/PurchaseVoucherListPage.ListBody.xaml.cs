/*
 * Builds the scrollable body of the purchase voucher list page in code: a grouped,
 * single-selection CollectionView whose item rows and group footers are laid out in matching
 * six-column grids, wrapped in a RefreshView and appended to bodyLayout. Every binding here is by
 * property name, so the page's binding context must expose DataList, LoadItemsCommand, IsBusy and
 * IsVisibleTabletLabel. Each item must expose the voucher fields and dirty and invtype, and each
 * group must expose the f_total_total family of totals. UpdateVoucherTypeFrame is a separate
 * helper that paints a frame and its label as selected or unselected.
 */
using Xamarin.Forms;
using RalriVio.ViewModels;
using RalriVio.Converters;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherListPage : ContentPage
    {
        /// <summary>
        /// Assigns the collectionView field, hooks its selection handler, then places it inside a
        /// RefreshView added to bodyLayout, so bodyLayout must already exist when this runs.
        /// </summary>
        void InitializeBody()
        {
            // The item and footer template factories below read the collectionView field when they
            // run, which works because templates are created only once items are shown, after this
            // assignment has completed.
            collectionView = new CollectionView
            {
                IsGrouped = true,
                SelectionMode = SelectionMode.Single,
                GroupHeaderTemplate = new DataTemplate(() =>
                {
                    // Group headers come from InitializeHeader, which is called once per header
                    // instance the template creates.
                    return InitializeHeader();
                }),
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each style is read from the application resources with a cast, so a missing
                    // TextStyle key or a non-Style value throws when a row is built, not when the
                    // page is built.
                    var lblVoucherNo = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, };
                    lblVoucherNo.SetBinding(Label.TextProperty, "voucher_no");
                    // Every item label colours its text from the item's dirty flag through
                    // SyncColorConverter, passing Color.Green as the converter parameter, so all
                    // cells of a row change colour together.
                    lblVoucherNo.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.OneWay, new SyncColorConverter(), Color.Green));

                    var lblDate = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, };
                    // The date text is formatted with the app-wide DateTimeFormat string, so
                    // changing that value changes every list date.
                    lblDate.SetBinding(Label.TextProperty, "invdate", stringFormat: Globals.Variables.DateTimeFormat);
                    lblDate.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.OneWay, new SyncColorConverter(), Color.Green));

                    // The supplier name is the one column that can run long, so it is cut at the
                    // end instead of wrapping and growing the row.
                    var lblSupplier = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
                    lblSupplier.SetBinding(Label.TextProperty, "supplier_name");
                    lblSupplier.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.OneWay, new SyncColorConverter(), Color.Green));

                    var lblTotal = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End, };
                    lblTotal.SetBinding(Label.TextProperty, "f_total");
                    lblTotal.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.OneWay, new SyncColorConverter(), Color.Green));

                    var lblDiscount = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End, };
                    lblDiscount.SetBinding(Label.TextProperty, "f_discount_amount");
                    lblDiscount.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.OneWay, new SyncColorConverter(), Color.Green));
                    // Inside an item template the binding context is the voucher itself, so
                    // source: collectionView is used to reach the page-level IsVisibleTabletLabel
                    // flag; the payment and balance labels below use the same flag.
                    lblDiscount.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var lblPayment = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    lblPayment.SetBinding(Label.TextProperty, "f_total_payment");
                    lblPayment.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.OneWay, new SyncColorConverter(), Color.Green));
                    lblPayment.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var lblBalance = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    lblBalance.SetBinding(Label.TextProperty, "f_total_balance");
                    lblBalance.SetBinding(Label.TextColorProperty, new Binding("dirty", BindingMode.OneWay, new SyncColorConverter(), Color.Green));
                    lblBalance.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    // Columns are 1.5*, 1*, 1*, then cold three times. Grid children use (column,
                    // row) or (left, right, top, bottom): voucher number is at column 0 row 0 and
                    // date at column 0 row 1, while supplier, total, discount, payment and balance
                    // each span both rows in columns 1 to 5.
                    var grid = new Grid
                    {
                        Padding = new Thickness(10, 5, 10, 5),
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        RowSpacing = 0,
                        ColumnSpacing = 5,

                        RowDefinitions =
                        {
                            new RowDefinition { Height = GridLength.Auto },
                            new RowDefinition { Height = GridLength.Auto }
                        },
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            cold,
                            cold,
                            cold,
                        },
                        Children =
                        {
                            {
                                lblVoucherNo,0,0
                            },
                            {
                                lblDate,0,1
                            },
                            {
                                lblSupplier,1,2,0,2
                            },
                            {
                                lblTotal,2,3,0,2
                            },
                            {
                                lblDiscount,3,4,0,2
                            },
                            {
                                lblPayment,4,5,0,2
                            },
                            {
                                lblBalance,5,6,0,2
                            },
                        },
                    };
                    // The whole row background comes from the voucher's invtype through
                    // InvTypeColorConverter, while the text colour comes separately from dirty.
                    grid.SetBinding(BackgroundColorProperty, "invtype", converter: new InvTypeColorConverter());

                    // Zero padding and spacing keep the separator line directly under the grid, so
                    // rows meet without gaps.
                    return new StackLayout
                    {
                        Children =
                        {
                            grid,
                            new BoxView
                                {
                                    Style = (Style)Application.Current.Resources["SeparatorLine"],
                                }

                        },
                        Padding = 0,
                        Spacing = 0,
                    };
                }),
                GroupFooterTemplate = new DataTemplate(() =>
                {
                    // The footer shows the group's totals and uses the footer text style instead
                    // of the row style.
                    var lblTotalTotal = new Label { Style = (Style)Application.Current.Resources["FooterTextStyle"], HorizontalTextAlignment = TextAlignment.End, };
                    lblTotalTotal.SetBinding(Label.TextProperty, "f_total_total");

                    var lblTotalDiscount = new Label { Style = (Style)Application.Current.Resources["FooterTextStyle"], HorizontalTextAlignment = TextAlignment.End, };
                    lblTotalDiscount.SetBinding(Label.TextProperty, "f_total_total_discount");
                    lblTotalDiscount.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var lblTotalPayment = new Label { Style = (Style)Application.Current.Resources["FooterTextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    lblTotalPayment.SetBinding(Label.TextProperty, "f_total_total_payment");
                    lblTotalPayment.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    var lblTotalBalance = new Label { Style = (Style)Application.Current.Resources["FooterTextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    lblTotalBalance.SetBinding(Label.TextProperty, "f_total_total_balance");
                    lblTotalBalance.SetBinding(IsVisibleProperty, new Binding("BindingContext.IsVisibleTabletLabel", source: collectionView));

                    return new StackLayout
                    {
                        Children={

                            new Grid{
                                // The footer grid repeats the item grid's column widths and the
                                // same 10-unit side padding, so each total sits under its column.
                                // The total is in column 2, discount in 3, payment in 4 and
                                // balance in 5, each with a TotalFooterLine box in row 0 above it;
                                // columns 0 and 1 stay empty.
                                Padding = new Thickness(10, 0, 10, 5),
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                RowSpacing = 0,
                                ColumnSpacing = 5,
                                RowDefinitions =
                                {
                                    new RowDefinition { Height = GridLength.Auto },
                                    new RowDefinition { Height = GridLength.Auto }
                                },
                                ColumnDefinitions =
                                {
                                new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                cold,
                                cold,
                                cold,
                            },
                                Children ={
                                {
                                    new BoxView{ Style = (Style)Application.Current.Resources["TotalFooterLine"] },2,0
                                },
                                {
                                   lblTotalTotal, 2,1
                                },
                                {
                                    new BoxView{ Style = (Style)Application.Current.Resources["TotalFooterLine"] },3,0
                                },
                                {
                                    lblTotalDiscount,3,1
                                },
                                {
                                    new BoxView{ Style = (Style)Application.Current.Resources["TotalFooterLine"] },4,0
                                },
                                {
                                   lblTotalPayment,4,1
                                },
                                {
                                   new BoxView{ Style = (Style)Application.Current.Resources["TotalFooterLine"] },5,0
                                },
                                {
                                   lblTotalBalance,5,1
                                },
                                },
                            },
                        },
                        Padding = new Thickness(0,0,0,10),
                    };
                }),

            };

            // DataList must be a collection of groups, because IsGrouped is true and the header
            // and footer templates bind to group-level properties.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "DataList");
            // Taps are handled in CollectionView_SelectionChanged; with single selection mode, at
            // most one voucher is selected at a time.
            collectionView.SelectionChanged += CollectionView_SelectionChanged;

            var refreshView = new RefreshView
            {
                Content = collectionView,
            };
            // Pulling down runs LoadItemsCommand from the page's binding context.
            refreshView.SetBinding(RefreshView.CommandProperty, "LoadItemsCommand");
            // The TwoWay binding lets a pull gesture set IsBusy to true, and the spinner stops
            // only when the view model sets IsBusy back to false; if the command never clears it,
            // the spinner keeps turning.
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsBusy", BindingMode.TwoWay);

            // The RefreshView is added after whatever bodyLayout already holds, so calling this
            // twice would add a second list.
            bodyLayout.Children.Add(refreshView);
        }
        /// <summary>
        /// Sets the colours directly instead of through bindings, so the caller must call it again
        /// whenever the selection changes, once per frame and label pair.
        /// </summary>
        void UpdateVoucherTypeFrame(Frame frame, Label label, bool isSelected)
        {
            if (isSelected)
            {
                // A selected frame takes the Primary colour from the application resources with
                // white text; the cast throws if Primary is missing or is not a Color.
                frame.BackgroundColor = (Color)Application.Current.Resources["Primary"];
                label.TextColor = Color.White;
            }
            else
            {
                // An unselected frame uses fixed light gray with black text, which does not depend
                // on any resource.
                frame.BackgroundColor = Color.LightGray;
                label.TextColor = Color.Black;
            }
        }

    }
}
