/*
 * Builds the list body of the payment detail popup: a CollectionView bound to CreditVouchers that
 * draws each voucher as a grid over a separator line. Each grid holds two label sets for the same
 * fields. The tablet set spreads across the first row of columns 0 to 2. The mobile set stacks
 * down column 3. The page's IsVisibleTabletLabel and IsVisibleMobileLabel pick which set shows.
 * The discount, receive and balance figures, plus the selection checkboxes, tie the rows to the
 * page's CalculateCreditAmtOnVoucherByReceive.
 */
using Xamarin.Forms;
using RalriVio.Globals;

namespace RalriVio.Views
{
    public partial class PaymentDetailPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Returns a StackLayout that wraps the voucher list. The list reads its items from the
        /// CreditVouchers property of whatever BindingContext the returned layout inherits.
        /// </summary>
        private StackLayout InitializeBody()
        {
            // The template lambda runs each time the CollectionView realizes an item. Labels,
            // checkboxes and format strings are therefore built per item, at the moment it is
            // realized.
            CollectionView cv = new CollectionView()
            {
                SelectionMode = SelectionMode.None,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label lbl_voucher_ref_id = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                    lbl_voucher_ref_id.SetBinding(Label.TextProperty, "voucher_ref_id");
                    // The Binding's last argument sets the source to the page itself, so
                    // visibility follows the page's IsVisibleTabletLabel and not a property on the
                    // voucher item.
                    lbl_voucher_ref_id.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", BindingMode.Default, null, null, null, this));

                    Label lbl_voucher_ref_idm = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap, HorizontalTextAlignment = TextAlignment.Start };
                    // The mobile variant bakes the localized VoucherId caption into the format, so
                    // a voucher "A12" shows as caption, colon and "A12". The tablet label has no
                    // caption.
                    lbl_voucher_ref_idm.SetBinding(Label.TextProperty, "voucher_ref_id", stringFormat: RalriVio.Resources.AppResources.VoucherId + ": {0}");
                    lbl_voucher_ref_idm.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", BindingMode.Default, null, null, null, this));

                    Label lbl_date = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap, HorizontalTextAlignment = TextAlignment.Start };
                    lbl_date.SetBinding(Label.TextProperty, "invdate", stringFormat: Variables.DateTimeFormat);
                    lbl_date.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", BindingMode.Default, null, null, null, this));

                    Label lbl_datem = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                    lbl_datem.SetBinding(Label.TextProperty, "invdate", stringFormat: Variables.DateTimeFormat);
                    lbl_datem.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", BindingMode.Default, null, null, null, this));

                    Label lbl_total = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    // The decimal format comes from the currency id held in SaleCashReceive.currid
                    // when the item is realized. A later change to that id does not reformat items
                    // already built.
                    lbl_total.SetBinding(Label.TextProperty, "total", stringFormat: Functions.GetDecFormat(SaleCashReceive.currid));
                    lbl_total.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", BindingMode.Default, null, null, null, this));

                    Label lbl_totalm = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                    lbl_totalm.SetBinding(Label.TextProperty, "total", stringFormat: Functions.GetDecFormat(SaleCashReceive.currid));
                    lbl_totalm.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", BindingMode.Default, null, null, null, this));

                    Label lbl_total_balance = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    lbl_total_balance.SetBinding(Label.TextProperty, "total_balance", stringFormat: Functions.GetDecFormat(SaleCashReceive.currid));
                    lbl_total_balance.SetBinding(IsVisibleProperty, new Binding("IsVisibleTabletLabel", BindingMode.Default, null, null, null, this));

                    Label lbl_total_balancem = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
                    // The localized PrevBalance caption is put before the currency decimal format.
                    // This keeps the mobile balance self-describing in its stacked column.
                    lbl_total_balancem.SetBinding(Label.TextProperty, "total_balance", stringFormat: RalriVio.Resources.AppResources.PrevBalance + ": " + Functions.GetDecFormat(SaleCashReceive.currid));
                    lbl_total_balancem.SetBinding(IsVisibleProperty, new Binding("IsVisibleMobileLabel", BindingMode.Default, null, null, null, this));

                    // Discount, receive and current balance have no visibility binding. They show
                    // in both layouts, in columns 4 to 6 of the first row.
                    Label lbl_current_discount = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    lbl_current_discount.SetBinding(Label.TextProperty, "current_discount", stringFormat: Functions.GetDecFormat(SaleCashReceive.currid));

                    Label lbl_current_receive = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    lbl_current_receive.SetBinding(Label.TextProperty, "current_receive", stringFormat: Functions.GetDecFormat(SaleCashReceive.currid));

                    Label lbl_current_balance = new Label() { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                    lbl_current_balance.SetBinding(Label.TextProperty, "current_balance", stringFormat: Functions.GetDecFormat(SaleCashReceive.currid));

                    CheckBox cb = new CheckBox() { HorizontalOptions = LayoutOptions.StartAndExpand };
                    // Both checkboxes bind to the same isselectedrow flag, so the tablet and
                    // mobile boxes reflect one selection per voucher.
                    cb.SetBinding(CheckBox.IsCheckedProperty, "isselectedrow");
                    // CheckedChanged fires for any change to IsChecked, including one set by the
                    // binding. The credit recalculation can therefore run on data updates as well
                    // as on taps.
                    cb.CheckedChanged += (sd, er) => { CalculateCreditAmtOnVoucherByReceive(); };
                    CheckBox cbm = new CheckBox() { HorizontalOptions = LayoutOptions.StartAndExpand };
                    cbm.SetBinding(CheckBox.IsCheckedProperty, "isselectedrow");
                    cbm.CheckedChanged += (sd, er) => { CalculateCreditAmtOnVoucherByReceive(); };

                    Grid g = new Grid
                    {
                        RowSpacing = 0,
                        ColumnSpacing = 0,
                        Padding = new Thickness(10, 5, 10, 5),
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    // Each item's grid colour comes from its own backgroundColor value, so the
                    // item data decides any row highlighting.
                    g.SetBinding(Grid.BackgroundColorProperty, "backgroundColor");

                    // Six rows are defined. Row 0 and row 5 size to content. Row 1 uses rowd_date
                    // and rows 2 to 4 use rowd. The tablet set uses rows 0, 1 and 5; the mobile
                    // set uses rows 0 and 2 to 5.
                    g.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    g.RowDefinitions.Add(rowd_date); //date
                    g.RowDefinitions.Add(rowd);
                    g.RowDefinitions.Add(rowd);
                    g.RowDefinitions.Add(rowd);
                    g.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                    // Columns 0 to 2 use cold and column 3 uses voucold. The last three columns
                    // split the remaining width equally as star columns.
                    g.ColumnDefinitions.Add(cold);
                    g.ColumnDefinitions.Add(cold);
                    g.ColumnDefinitions.Add(cold);
                    g.ColumnDefinitions.Add(voucold);
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                    // Children.Add takes the column before the row. Here the voucher id goes to
                    // column 0, row 0, and the date to column 0, row 1.
                    g.Children.Add(lbl_voucher_ref_id, 0, 0);
                    g.Children.Add(lbl_date, 0, 1);
                    g.Children.Add(cb, 0, 5);
                    g.Children.Add(lbl_total, 1, 0);
                    g.Children.Add(lbl_total_balance, 2, 0);
                    g.Children.Add(lbl_voucher_ref_idm, 3, 0);

                    // The mobile date skips row 1 and starts at row 2. It sits below the voucher
                    // id line in column 3, followed by total, previous balance and the checkbox.
                    g.Children.Add(lbl_datem, 3, 2);
                    g.Children.Add(lbl_totalm, 3, 3);
                    g.Children.Add(lbl_total_balancem, 3, 4);
                    g.Children.Add(cbm, 3, 5);

                    g.Children.Add(lbl_current_discount, 4, 0);
                    g.Children.Add(lbl_current_receive, 5, 0);
                    g.Children.Add(lbl_current_balance, 6, 0);
                    // The separator style comes from the application's shared resources. It is
                    // placed under the grid so every voucher is divided from the next.
                    Xamarin.Forms.BoxView bv = new Xamarin.Forms.BoxView() { Style = (Style)Application.Current.Resources["SeparatorLine"] };
                    return new StackLayout { Padding = 0, Spacing = 0, Children = { g, bv } };
                })
            };

            // The binding path has no explicit source, so CreditVouchers is resolved against the
            // inherited BindingContext.
            cv.SetBinding(CollectionView.ItemsSourceProperty, "CreditVouchers");
            return new StackLayout { Children = { cv } };
        }
    }
}
