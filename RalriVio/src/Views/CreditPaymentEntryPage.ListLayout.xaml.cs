/*
 * Builds the page's credit-payment list in code, using one header grid and one item template. The
 * header and each row share a seven-column layout. Columns 0–2 hold the wide-screen cells, whose
 * visibility is bound to IsVisibleTabletLabel. Column 3 holds the stacked narrow-screen cells,
 * bound to IsVisibleMobileLabel. Columns 4–6 hold discount, payment and balance, which are always
 * shown. InitializeHeader adds a framed header to headerLayout. InitializeBody sets the per-item
 * template on binableLayout. In each row, a checkbox bound to isselectedrow calls
 * DoProcessAfterChanges, and a tap opens OpenDiscountPopup for that row's item.
 */
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using System;
using Xamarin.Forms;
using static RalriVio.Globals.Variables;

namespace RalriVio.Views
{
    public partial class CreditPaymentEntryPage : ContentPage
    {
        private void InitializeHeader()
        {
            //HeaderLayout
            var lblHVouch = new Label()
            {
                Text = AppResources.VoucherId + "/" + AppResources.Date,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            // This binding has no explicit source, so it resolves IsVisibleTabletLabel against the
            // label's inherited binding context. The row template instead names the page as the
            // source.
            lblHVouch.SetBinding(Label.IsVisibleProperty, nameof(IsVisibleTabletLabel));

            // This is the narrow-screen counterpart of lblHVouch. It sits alone in column 3 and
            // becomes visible when IsVisibleMobileLabel is true.
            var lblHVouchId = new Label()
            {
                Text = AppResources.Voucher,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start
            };
            lblHVouchId.SetBinding(Label.IsVisibleProperty, nameof(IsVisibleMobileLabel));

            var lblHtotal = new Label()
            {
                Text = AppResources.TotalAmount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };
            lblHtotal.SetBinding(Label.IsVisibleProperty, nameof(IsVisibleTabletLabel));

            var lblHpreviousbalance = new Label()
            {
                Text = AppResources.PrevBalance,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            // The total and previous-balance headers follow the wide-screen flag, because narrow
            // rows show these values as text inside column 3 instead.
            lblHpreviousbalance.SetBinding(Label.IsVisibleProperty, nameof(IsVisibleTabletLabel));

            

            // This label is kept in a field rather than a local, so the payment header stays
            // reachable outside this method.
            this.lblHreceivenow = new Label()
            {
                Text = AppResources.Payment,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            var lblHdiscount = new Label()
            {
                Text = AppResources.CurrentDiscount,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End
            };

            var lblHbalance = new Label()
            {
                Text = AppResources.CurrentBalance,
                Style = (Style)Application.Current.Resources["FrameBoldTextStyle"],
                HorizontalTextAlignment = TextAlignment.End,
                LineHeight = 0.5,
            };


            // The horizontal padding of 10 matches the row grid's padding in InitializeBody, so
            // header cells line up with the item cells below.
            var headerGridLayout = new Grid()
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(10, 10, 10, 5)
            };

            headerGridLayout.RowDefinitions.Add(
                    new RowDefinition()
                    {
                        Height = GridLength.Auto
                    }
                );

            // The same cold instance is used for columns 0–2, and the row grids use it too. This
            // ties the widths of the header columns and the row columns to one shared definition.
            headerGridLayout.ColumnDefinitions.Add(cold);
            headerGridLayout.ColumnDefinitions.Add(cold);
            headerGridLayout.ColumnDefinitions.Add(cold);

            // voucold is the column for the narrow-screen label. Like cold, it is shared with
            // every row grid.
            headerGridLayout.ColumnDefinitions.Add(voucold);
            headerGridLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            }
            );
            headerGridLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            }
            );
            headerGridLayout.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            }
            );

            // Children.Add takes the column first and then the row. All seven header labels sit in
            // row 0, one per column, in the same column order the rows use.
            headerGridLayout.Children.Add(lblHVouch, 0, 0);
            headerGridLayout.Children.Add(lblHtotal, 1, 0);
            headerGridLayout.Children.Add(lblHpreviousbalance, 2, 0);

            // Placing the wide and narrow labels in separate columns lets both exist at once, with
            // only the visibility bindings deciding which set appears.
            headerGridLayout.Children.Add(lblHVouchId, 3, 0);
            headerGridLayout.Children.Add(lblHdiscount, 4, 0);
            headerGridLayout.Children.Add(lblHreceivenow, 5, 0);
            headerGridLayout.Children.Add(lblHbalance, 6, 0);


            // The header grid is wrapped in a StackLayout inside a Frame styled by the HFrame
            // resource, and then appended to headerLayout.
            var frHeaderGrid = new Frame();
            frHeaderGrid.Style = (Style)Application.Current.Resources["HFrame"];
            frHeaderGrid.Content = new StackLayout
            {
                Children = { headerGridLayout }
            };

            this.headerLayout.Children.Add(frHeaderGrid);
        }

        private void InitializeBody()
        {
            // Each item gets a StackLayout of the grid plus a separator line, with a tap gesture
            // that passes the bound item to OpenDiscountPopup.
            var body = new DataTemplate(() =>
            {
                // The template factory runs once per item, so every row gets its own label
                // instances. Bindings without a source resolve against that item's properties.
                var lblVouch = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                };

                lblVouch.SetBinding(Label.TextProperty, "voucher_ref_id");
                // Inside the template, the binding context is the item, not the page. The
                // visibility flags must therefore name this page explicitly as the source.
                lblVouch.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel",source:this));


                var lblVouchyId = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    HorizontalTextAlignment = TextAlignment.Start,
                    
                };

                // The stringFormat adds the resource prefix to the bound value. For example, if
                // VoucherId resolves to "Voucher Id" and voucher_ref_id is 12, the label reads
                // "Voucher Id: 12".
                lblVouchyId.SetBinding(Label.TextProperty, "voucher_ref_id" , stringFormat: AppResources.VoucherId +": {0}");
                lblVouchyId.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));


                var lblVouchDt = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    HorizontalTextAlignment = TextAlignment.Start,
                };

                // The date appears twice: lblVouchDt under column 0 for wide screens, and
                // lblVouchDtMb in column 3 for narrow screens. Each copy carries its own
                // visibility flag.
                lblVouchDt.SetBinding(Label.TextProperty, "invdate", stringFormat: Variables.DateTimeFormat);
                lblVouchDt.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));


                var lblVouchDtMb = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                };

                lblVouchDtMb.SetBinding(Label.TextProperty, "invdate", stringFormat: Variables.DateTimeFormat);
                lblVouchDtMb.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));


                var lblTotal = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                    
                };

                // GetDecFormat's result is used directly as the binding's format string, so it
                // must contain the placeholder the value is written into. Otherwise the total
                // would not appear.
                lblTotal.SetBinding(Label.TextProperty, "total", stringFormat: SaleCashReceive.currid.GetDecFormat());
                lblTotal.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));


                var lblTotalMobile = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                };

                // The mobile variant puts the TotalAmount label text in front of the same decimal
                // format, giving a single "label: value" line in column 3.
                lblTotalMobile.SetBinding(Label.TextProperty, "total", stringFormat: AppResources.TotalAmount + ": " + SaleCashReceive.currid.GetDecFormat());
                lblTotalMobile.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));


                var lblPreTotal = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                };

                lblPreTotal.SetBinding(Label.TextProperty, "total_balance", stringFormat: SaleCashReceive.currid.GetDecFormat());
                lblPreTotal.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleTabletLabel", source: this));


                var lblPreTotalMobile = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    LineBreakMode = LineBreakMode.CharacterWrap,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                };

                lblPreTotalMobile.SetBinding(Label.TextProperty, "total_balance", stringFormat: AppResources.PrevBalance + ": " + SaleCashReceive.currid.GetDecFormat());
                lblPreTotalMobile.SetBinding(Label.IsVisibleProperty, new Binding("IsVisibleMobileLabel", source: this));



                // Payment, discount and balance have no visibility binding, so they show in both
                // layouts in columns 5, 4 and 6 respectively.
                var lblPay = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End
                };

                lblPay.SetBinding(Label.TextProperty, "current_receive", stringFormat: SaleCashReceive.currid.GetDecFormat());

                var lblDiscount = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End
                };

                lblDiscount.SetBinding(Label.TextProperty, "current_discount", stringFormat: SaleCashReceive.currid.GetDecFormat());


                var lblBalance = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"],
                    HorizontalTextAlignment = TextAlignment.End,
                };

                lblBalance.SetBinding(Label.TextProperty, "current_balance", stringFormat: SaleCashReceive.currid.GetDecFormat());

                

              

                // There are two checkboxes, one per layout, bound to the same isselectedrow
                // property. Only the one whose column content is visible is meant to be used.
                var sdCheckBoxTablet = new CheckBox()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand
                };

                sdCheckBoxTablet.SetBinding(CheckBox.IsCheckedProperty, "isselectedrow");

                // CheckedChanged fires whenever IsChecked changes, including when the binding
                // supplies the item's value. DoProcessAfterChanges can therefore run as rows are
                // built, not only on taps.
                sdCheckBoxTablet.CheckedChanged += (sd, er) =>
                {
                    DoProcessAfterChanges();
                };

                var sdCheckBoxMobile = new CheckBox()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                };

                sdCheckBoxMobile.SetBinding(CheckBox.IsCheckedProperty, "isselectedrow");

                sdCheckBoxMobile.CheckedChanged += (sd, er) =>
                {
                    DoProcessAfterChanges();
                };

                var gridReview = new Grid
                {

                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 5, 10, 5),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,

                };

                // The row colour comes from the item's backgroundColor property, so each item can
                // be highlighted individually.
                gridReview.SetBinding(Grid.BackgroundColorProperty, "backgroundColor");


                // The rows are, in order: 0 for voucher and amounts, 1 for the wide date, 2–4 for
                // the narrow date, total and previous balance, and 5 for the checkboxes. Rows 1–4
                // use shared row-definition fields.
                gridReview.RowDefinitions.Add(
                    new RowDefinition()
                    {
                        Height = GridLength.Auto,
                    }
                 );

                gridReview.RowDefinitions.Add(rowd_date);
                gridReview.RowDefinitions.Add(rowd_date_mobile);
                gridReview.RowDefinitions.Add(rowd_amt_mobile);
                gridReview.RowDefinitions.Add(rowd_bal_mobile);

                gridReview.RowDefinitions.Add(
                    new RowDefinition()
                    {
                        Height = GridLength.Auto,
                    }
                 );

                // This uses the same column setup as the header grid, with the same shared cold
                // and voucold instances, so row cells line up under the header labels.
                gridReview.ColumnDefinitions.Add(cold);
                gridReview.ColumnDefinitions.Add(cold);
                gridReview.ColumnDefinitions.Add(cold);

                gridReview.ColumnDefinitions.Add(voucold);
                gridReview.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star),
                });
                gridReview.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star),
                });
                gridReview.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(1, GridUnitType.Star),
                });

                // The wide layout stacks the voucher, date and checkbox down column 0, while the
                // total and previous balance take columns 1 and 2 on the first row.
                gridReview.Children.Add(lblVouch, 0, 0);
                gridReview.Children.Add(lblVouchDt, 0, 1);
                gridReview.Children.Add(sdCheckBoxTablet, 0, 5);

                gridReview.Children.Add(lblTotal, 1, 0);
                gridReview.Children.Add(lblPreTotal, 2, 0);

                // The narrow layout stacks voucher, date, total, previous balance and checkbox
                // down column 3, using rows 0, 2, 3, 4 and 5. It skips row 1, which holds the
                // wide-layout date.
                gridReview.Children.Add(lblVouchyId, 3, 0);
                gridReview.Children.Add(lblVouchDtMb, 3, 2);
                gridReview.Children.Add(lblTotalMobile, 3, 3);
                gridReview.Children.Add(lblPreTotalMobile, 3, 4);
                gridReview.Children.Add(sdCheckBoxMobile, 3, 5);

                gridReview.Children.Add(lblDiscount, 4, 0);
                gridReview.Children.Add(lblPay, 5, 0);
                gridReview.Children.Add(lblBalance, 6, 0);

                var line = new BoxView()
                {
                    Style = (Style)Application.Current.Resources["SeparatorLine"]
                };

                // The separator line sits below the grid inside the same StackLayout, so each row
                // carries its own divider.
                var stackLayout = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children = { gridReview, line }
                };

                // The tap is attached to the whole StackLayout, so a tap anywhere on the row,
                // including the separator, invokes the command.
                var reviewtapped = new TapGestureRecognizer
                {
                    Command = new Command(async (param) => await OpenDiscountPopup(param)),
                };
                // Binding the parameter to "." passes the row's own item to OpenDiscountPopup
                // through the command's param argument.
                reviewtapped.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                stackLayout.GestureRecognizers.Add(reviewtapped);

                return stackLayout;
            });

            // Setting the item template makes binableLayout build one of these StackLayouts for
            // each item in its items source.
            BindableLayout.SetItemTemplate(this.binableLayout, body);
        }
    }
}
