/*
 * Builds the whole voucher detail screen in code and assigns it as the view's Content. The screen
 * has a header with date, supplier, currency and exchange rate, a column header, and a
 * CollectionView of voucher lines with swipe-to-delete. Below those sit two alternative footers of
 * totals. Bindings with source set to this read properties of the view itself; the rest resolve
 * against whatever BindingContext the view carries. Taps on rows, footer frames, pickers and
 * buttons go to other members of the partial class, such as OpenDiscountPopup, OnDelButtonCommand
 * and SwipeItemView_Tapped. InitializeView also fills fields like fDiscount, gridFooter and
 * h_grid, and calls ChangeUIOnEditable and CheckToShowTotalByReportingCurr only after those fields
 * hold the new controls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Model;
using static RalriVio.Globals.Variables;
using ZXing;
using System.IO;
using Xamarin.Essentials;
using RalriVio.Globals;
using Plugin.Messaging;
using Xamarin.Forms.Shapes;
using Path = System.IO.Path;
using RalriVio.Controls;
using Rg.Plugins.Popup.Services;
using APIAccess;
using SignaturePad.Forms;
using static RalriVio.Globals.Functions;
using static RalriVio.Globals.PurchaseManager;
using Command = Xamarin.Forms.Command;
using RalriVio.Resources;

namespace RalriVio.Views
{
    public partial class PurchaseVoucherDetailView : ContentView
    {
        /// <summary>
        /// Value label of the main footer's total frame, bound to PurchaseVoucher.f_total; it stays
        /// null until InitializeView has run past its construction.
        /// </summary>
        private Label lblAmount;
        /// <summary>
        /// Counterpart of lblAmount in the return-order footer, bound to the same f_total path.
        /// </summary>
        private Label lblrAmount;

        /// <summary>
        /// Creates and installs the layout. Because the method is async void, callers cannot await
        /// it or catch its exceptions. Because of the delay awaited first, Content still holds its
        /// previous value when the call returns to the caller.
        /// </summary>
        private async void InitializeView()
        {
            // Yields before any control is created, so the tree is built in a later continuation
            // rather than inside the caller's call stack.
            await Task.Delay(10);
            // Separator under the title bar; visible only while the BindingContext's IsPopup
            // property is true.
            BoxView box_view = new BoxView { Style = (Style)Application.Current.Resources["Line"], Margin = 0 };
            box_view.SetBinding(IsVisibleProperty, "IsPopup");
            Image img_close_picker = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            TapGestureRecognizer tap_close_picker = new TapGestureRecognizer();
            // Closing pops the topmost page from the Rg.Plugins popup stack, which is expected to
            // be the popup hosting this view.
            tap_close_picker.Tapped += async (sd, er) => { await PopupNavigation.Instance.PopAsync(); };
            img_close_picker.GestureRecognizers.Add(tap_close_picker);

            Label lbl_title = new Label { FontSize = 18, Style = (Style)Application.Current.Resources["BoldTextStyle"], HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 4, 0, 0) };
            // Title text comes from the BindingContext's VoucherId, not from PurchaseVoucher.
            lbl_title.SetBinding(Label.TextProperty, "VoucherId");
            // IsVisible is copied once from the current IsPopup value and is not bound, so a later
            // change to IsPopup does not show or hide the title bar.
            StackLayout sl_title = new StackLayout { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Center, Padding = 5, IsVisible = IsPopup };
            // Outside popup mode the title bar is left empty as well as hidden.
            if (IsPopup)
            {
                sl_title.Children.Add(lbl_title);
                sl_title.Children.Add(img_close_picker);
            }

            BoxView box_view1 = new BoxView { Style = (Style)Application.Current.Resources["Line"], Margin = 0 };
            // Second separator, above the button bar, with the same IsPopup visibility rule as
            // box_view.
            box_view1.SetBinding(IsVisibleProperty, "IsPopup");

            MyButton btnEdit = new MyButton { Style = (Style)Application.Current.Resources["CustomButton"], Text = AppResources.Edit, HorizontalOptions = LayoutOptions.End, WidthRequest = 60, Margin = new Thickness(0, 2, 0, 1) };
            // Edit visibility follows the BindingContext's IsVisibleEditBtn, whereas the convert
            // button below reads a property of the view itself.
            btnEdit.SetBinding(IsVisibleProperty, "IsVisibleEditBtn");
            btnEdit.Clicked += async (sd, er) =>
            {
                // Re-entry guard: a second tap while the first is still popping and navigating
                // returns at once; the flag is cleared only after GoToAsync completes.
                if (IsTappedEdit) return;
                IsTappedEdit = true;
                // The popup is dismissed first, and the Shell route is pushed only after that.
                await PopupNavigation.Instance.PopAsync();
                // The route is chosen from invtype and is_remainingstock. Server vouchers pass
                // their id as ServerDataVoucherId and local ones as VoucherId; both pass
                // From=list. For a server voucher with id 42 the query is
                // "?From=list&ServerDataVoucherId=42".
                if (IsServerData)
                {
                    await Shell.Current.GoToAsync($"{PurchaseManager.GetVoucherRouteNameByType(PurchaseVoucher.invtype, PurchaseVoucher.is_remainingstock)}?From=list&ServerDataVoucherId={PurchaseVoucher.voucherid}");
                }
                else
                {
                    await Shell.Current.GoToAsync($"{PurchaseManager.GetVoucherRouteNameByType(PurchaseVoucher.invtype, PurchaseVoucher.is_remainingstock)}?VoucherId={PurchaseVoucher.voucherid}&From=list");
                }
                IsTappedEdit = false;
            };

            MyButton btnConvert = new MyButton { Text = AppResources.ConvertToPurchaseVoucher, Style = (Style)Application.Current.Resources["CustomButton"], HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 2, 0, 1) };
            // Visibility comes from the view's own IsVisibleConvertBtn property (source: this).
            btnConvert.SetBinding(IsVisibleProperty, new Binding("IsVisibleConvertBtn", source: this));
            btnConvert.Clicked += BtnConvertToPurchaseVoucher_Clicked;

            MyButton btnPrint = new MyButton { Text = AppResources.Print, Style = (Style)Application.Current.Resources["CustomButton"], HorizontalOptions = LayoutOptions.End, Margin = new Thickness(0, 2, 0, 1) };
            btnPrint.Clicked += async (sd, er) =>
            {
                // Prints with a null second argument, then AssignTitle refreshes the title once
                // printing has finished.
                await PurchaseManager.Print(PurchaseVoucher, null);
                AssignTitle();
            };

            // Like the title bar, the button bar's visibility and children are fixed from IsPopup
            // at build time.
            StackLayout slBtnFooter = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = 5, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, IsVisible = IsPopup };
            if (IsPopup)
            {
                slBtnFooter.Children.Add(btnEdit);
                slBtnFooter.Children.Add(btnConvert);
                slBtnFooter.Children.Add(btnPrint);
            }

            Label lbl1 = new Label { FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"], HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.CharacterWrap };
            // The concatenated text serves as the String.Format pattern, so
            // Variables.DateTimeFormat itself must supply the {0} placeholder; the supplier label
            // below writes "{0}" explicitly instead.
            lbl1.SetBinding(Label.TextProperty, "PurchaseVoucher.invdate", stringFormat: AppResources.Date + " : " + Variables.DateTimeFormat);
            // Header text colour comes from the BindingContext's TxtColor, while the line rows
            // take TxtColor from the view.
            lbl1.SetBinding(Label.TextColorProperty, "TxtColor");
            lbl1.Focus();
            StackLayout re = new StackLayout();
            re.Children.Add(lbl1);

            Label lbl2 = new Label { FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"], HorizontalOptions = LayoutOptions.FillAndExpand, LineBreakMode = LineBreakMode.CharacterWrap };
            // The supplier text is read from the view's SupplierIdName rather than from
            // PurchaseVoucher.
            lbl2.SetBinding(Label.TextProperty, new Binding("SupplierIdName", stringFormat: AppResources.Supplier + " : {0}", source: this));
            lbl2.SetBinding(Label.TextColorProperty, "TxtColor");
            StackLayout sl = new StackLayout();
            sl.Children.Add(lbl2);


            Label lblcurrid = new Label { FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"], VerticalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.CharacterWrap };
            // Shows the voucher currency's name; the grid around it acts as a tappable picker.
            lblcurrid.SetBinding(Label.TextProperty, "PurchaseVoucher.currency.curr_name");
            lblcurrid.SetBinding(Label.TextColorProperty, "TxtColor");

            // The white-tinted arrow marks the currency as changeable and is shown only while
            // IsEditableCurrency is true.
            Image imgCurr = new Image { Source = "arrow_down.png", WidthRequest = 10, HeightRequest = 10, Margin = new Thickness(0, 7, 0, 0), VerticalOptions = LayoutOptions.Start };
            imgCurr.Effects.Add(new TintImageEffect { TintColor = Color.White });
            imgCurr.SetBinding(IsVisibleProperty, new Binding("IsEditableCurrency", source: this));
            Grid customPicker = new Grid { ColumnSpacing = 7, VerticalOptions = LayoutOptions.Start };
            customPicker.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // A fixed 15-unit column keeps the arrow beside the auto-sized name.
            customPicker.ColumnDefinitions.Add(new ColumnDefinition { Width = 15 });
            customPicker.Children.Add(lblcurrid, 0, 0);
            customPicker.Children.Add(imgCurr, 1, 0);
            var gesturePicker = new TapGestureRecognizer();
            // Taps go to Picker_GestureRecognizer_Tapped. The enclosing content2 stack is also
            // disabled while IsEditableCurrency is false.
            gesturePicker.Tapped += Picker_GestureRecognizer_Tapped;
            customPicker.GestureRecognizers.Add(gesturePicker);

            Label lblfcurr = new Label { FontSize = 16, Style = (Style)Application.Current.Resources["TextStyle"], HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.CharacterWrap };
            // Exchange rate shown with an explicit {0} placeholder after the localized caption.
            lblfcurr.SetBinding(Label.TextProperty, "PurchaseVoucher.f_curr_rate", stringFormat: AppResources.ExchangeRate + " : {0}");
            lblfcurr.SetBinding(Label.TextColorProperty, "TxtColor");

            Image imgfCurr = new Image { Source = "arrow_down.png", WidthRequest = 10, HeightRequest = 10, Margin = new Thickness(0, 7, 0, 0), VerticalOptions = LayoutOptions.Start };
            imgfCurr.Effects.Add(new TintImageEffect { TintColor = Color.White });
            imgfCurr.SetBinding(IsVisibleProperty, new Binding("IsEditableCurrency", source: this));
            Grid customfCurrPicker = new Grid { ColumnSpacing = 7, VerticalOptions = LayoutOptions.Start };
            // The whole rate picker can be hidden through the view's IsVisibleCurrRate,
            // independently of whether it is editable.
            customfCurrPicker.SetBinding(IsVisibleProperty, new Binding("IsVisibleCurrRate", source: this));
            customfCurrPicker.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            customfCurrPicker.ColumnDefinitions.Add(new ColumnDefinition { Width = 15 });
            customfCurrPicker.Children.Add(lblfcurr, 0, 0);
            customfCurrPicker.Children.Add(imgfCurr, 1, 0);
            var gesturefPicker = new TapGestureRecognizer();
            gesturefPicker.Tapped += async (sd, er) =>
            {
                // The tap is ignored unless the currency is editable; otherwise the exchange-rate
                // popup opens.
                if (!IsEditableCurrency) return;
                await OpenExchangeRatePopup();
            };
            customfCurrPicker.GestureRecognizers.Add(gesturefPicker);


            // Column header for the line list. Its star column plus 100-unit column match the row
            // template's columns, so the Amount caption lines up with each line amount.
            Grid footer = new Grid { RowSpacing = 0, Padding = new Thickness(10, 5, 10, 5), BackgroundColor = Color.Transparent };
            footer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });

            Label textQty = new Label { Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // OneWay binding to TotalQty. Options.options.QtDecFormat is the placeholder part of
            // the pattern, the same format each row uses for its qty.
            textQty.SetBinding(Label.TextProperty, new Binding("TotalQty", BindingMode.OneWay, stringFormat: AppResources.Description 
                + " (" +AppResources.Qty + ": " + Options.options.QtDecFormat + ")"));
            textQty.FontAttributes = FontAttributes.Bold;
            Label amount = new Label { Text = AppResources.Amount, Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.End };
            footer.Children.Add(textQty, 0, 0);
            footer.Children.Add(amount, 1, 0);


            // The header grid is wrapped in an HFrame-styled frame with a 5-unit margin.
            Frame header = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Margin = 5, Content = new StackLayout { Children = { footer } } };

            // Runs once per realized line item and builds a fresh row each time. The tax, amount
            // and custom-discount formats read PurchaseVoucher.currid at that moment, so rows
            // built before a currency change keep the old decimal format until they are recreated.
            DataTemplate cv_temp = new DataTemplate(() =>
            {
                // Three auto rows: row 0 holds item name and line amount, row 1 the
                // qty-price-discount-tax breakdown, and row 2 the custom discount amount.
                Grid topContent = new Grid { RowSpacing = 0, Padding = new Thickness(10, 5, 10, 5) };
                topContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                topContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                topContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                topContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                topContent.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });
                // Inside this lambda, this is the view and not the line item, so BackgroundColor
                // and TxtColor come from the view.
                topContent.SetBinding(BackgroundColorProperty, new Binding("BackgroundColor", source: this));

                Label itemandqty = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.CharacterWrap };
                // Paths without a source, such as itemname, qty, f_price and lineamount, resolve
                // against the line item, which is the row's BindingContext.
                itemandqty.SetBinding(Label.TextProperty, "itemname");
                itemandqty.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));
                Label itemandqty1 = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                // Quantity uses the same QtDecFormat pattern as the header's TotalQty.
                itemandqty1.SetBinding(Label.TextProperty, "qty", stringFormat: Options.options.QtDecFormat);
                itemandqty1.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

                Label sizemode = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start, Text = " x " };
                sizemode.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

                Label itemPrice = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                itemPrice.SetBinding(Label.TextProperty, "f_price");
                itemPrice.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));
                // Percent patterns built from DcPercentDecFormat, which must supply the
                // placeholder. The "discount" field is captioned "% disc." and dis_plus gets a
                // bare "%".
                string spaceFormat = " - (" + Options.options.DcPercentDecFormat + " % disc.)";
                HideZeroLabel discount = new HideZeroLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                discount.SetBinding(Label.TextProperty, "discount", stringFormat: spaceFormat);
                discount.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));
                string discountValue = " - (" + Options.options.DcPercentDecFormat + " %)";
                HideZeroLabel discounts = new HideZeroLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start };
                discounts.SetBinding(Label.TextProperty, "dis_plus", stringFormat: discountValue);
                discounts.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

                HideZeroLabel txtTax = new HideZeroLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start};
                // Tax is shown as a "+ (... % tax)" suffix, using the decimal format of the
                // voucher's currency.
                txtTax.SetBinding(Label.TextProperty, "tax", stringFormat: " + (" + GetDecFormat(PurchaseVoucher.currid) + " % tax)");
                txtTax.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

                Label lineAmount = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                // Line amount, right-aligned in the 100-unit column and formatted for the
                // voucher's currency.
                lineAmount.SetBinding(Label.TextProperty, "lineamount", stringFormat: GetDecFormat(PurchaseVoucher.currid));
                lineAmount.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

                HideZeroLabel dcTotal = new HideZeroLabel { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.Start};
                // Custom discount amount: the localized caption, the formatted value, then the
                // literal currency id appended after a space.
                dcTotal.SetBinding(Label.TextProperty, "discount_amount", stringFormat: AppResources.CustomizeDiscount+ " : " + GetDecFormat(PurchaseVoucher.currid) + " " + PurchaseVoucher.currid);
                dcTotal.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));


                // Six auto-sized columns sit side by side to read as one breakdown line in this
                // order: qty, " x ", price, dis_plus, discount, tax.
                Grid inner = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
                inner.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                inner.Children.Add(itemandqty1, 0, 0);
                inner.Children.Add(sizemode, 1, 0);
                inner.Children.Add(itemPrice, 2, 0);
                inner.Children.Add(discounts, 3, 0);
                inner.Children.Add(discount, 4, 0);
                inner.Children.Add(txtTax, 5, 0);
                topContent.Children.Add(itemandqty, 0, 0);
                topContent.Children.Add(lineAmount, 1, 0);
                topContent.Children.Add(inner, 0, 1);
                // Spanning both columns lets the breakdown and the custom discount use the width
                // under the amount column too.
                Grid.SetColumnSpan(inner, 2);
                topContent.Children.Add(dcTotal, 0, 2);
                Grid.SetColumnSpan(dcTotal, 2);


                StackLayout topStackContent = new StackLayout();
                // Delete panel shown when the row is swiped: a 50-unit delete icon centred on a
                // red background 60 units wide.
                topStackContent.Children.Add(
                    new Image
                    {
                        Source = ImageSource.FromFile("delete.png"),
                        WidthRequest = 50,
                        HeightRequest = 50,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    });
                topStackContent.BackgroundColor = Color.Red;
                topStackContent.WidthRequest = 60;
                topStackContent.VerticalOptions = LayoutOptions.FillAndExpand;
                // The command passes its parameter straight to OnDelButtonCommand.
                var topSwipeItem = new SwipeItemView
                {
                    Command = new Command<object>((object param) => OnDelButtonCommand(param)),
                    Content = new StackLayout
                    {
                        Padding = 0,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Children = { topStackContent }
                    }
                };

                // The "." path binds the parameter to the line item itself, so the delete handler
                // receives the row's item.
                topSwipeItem.SetBinding(SwipeItemView.CommandParameterProperty, ".");

                var swipeOption = new List<SwipeItemView>();
                swipeOption.Add(topSwipeItem);

                SwipeView swipeView = new SwipeView
                {
                    RightItems = new SwipeItems(swipeOption),
                    Content = topContent,
                };
                // Row taps are handled here because the CollectionView's selection is turned off;
                // the bound "." parameter hands the line item to SwipeItemView_Tapped.
                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                tap.Command = new Command<object>(async (object param) => await SwipeItemView_Tapped(param));
                swipeView.GestureRecognizers.Add(tap);
                // The source is the view's BindingContext as it stands when the row is built, not
                // the line item. If that context is null at that moment, the binding has no source
                // and IsEditable is looked up on the line item instead.
                swipeView.SetBinding(IsEnabledProperty, new Binding("IsEditable", BindingMode.TwoWay, source: BindingContext));
                // Each row built adds its own handler, so invoking CloseSwipeView closes, with
                // animation, the swipe view of every row created so far.
                CloseSwipeView += () =>
                {
                    swipeView.Close(true);
                };

                StackLayout itemLine = new StackLayout { Children = { swipeView } };
                // Hairline separator, 0.5 units high, drawn below each row.
                BoxView line = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"], Color = Color.FromHex("#333333"), HeightRequest = .5 };
                StackLayout topStackLayout = new StackLayout { Padding = 0, Spacing = 0, Children = { itemLine, line } };

                // Each row's width follows the view's DataTemplateWidth.
                topStackLayout.SetBinding(WidthRequestProperty, new Binding("DataTemplateWidth", source: this));

                return topStackLayout;

            });



            // Selection is disabled so that taps reach the row gesture; items come from the view's
            // PurchaseVoucherDetailList.
            CollectionView cv = new CollectionView { SelectionMode = SelectionMode.None, ItemTemplate = cv_temp };
            cv.SetBinding(ItemsView.ItemsSourceProperty, new Binding("PurchaseVoucherDetailList", source: this));
            StackLayout content = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = { cv } };

            //Stock Remaining
            Label lblStatus = new Label() 
            { 
                Style = (Style)Application.Current.Resources["VouDetailStatusLabelStyle"], 
                Text = Variables.StockRemainingIcon
            };
            // The stock-remaining icon and the delivered image each follow their own flag on
            // PurchaseVoucher, so the frame can show either one, both, or neither.
            lblStatus.SetBinding(IsVisibleProperty, "PurchaseVoucher.is_remainingstock");
            Image imgIsdelivered = new Image() { Source = "package_check.png", WidthRequest = 25, HeightRequest = 25 };
             imgIsdelivered.SetBinding(IsVisibleProperty, new Binding("PurchaseVoucher.isdelivered"));
          
            // The status frame starts hidden; nothing in this method makes it visible.
            fVoucherStatus = new Frame
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"],
                BorderColor = (Color)Application.Current.Resources["Primary"],
                BackgroundColor = Color.White,
                Content = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Padding = 0,
                    Spacing = 10,
                    Children =
                    {
                        lblStatus,
                        imgIsdelivered
                    }
                },
                IsVisible = false,

            };

            //Order Discount
            lblDiscount = new Label { Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"], Text = AppResources.Discount };
            lblDiscountValue = new Label { Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"] };
            // The discount frame stacks the value above its caption; the tax, freight and total
            // frames use the same layout.
            lblDiscountValue.SetBinding(Label.TextProperty, "PurchaseVoucher.f_discount_amount");
            fDiscount = new Frame { Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"], Content = new StackLayout { Padding = 0, Spacing = 0, Children = { lblDiscountValue, lblDiscount } } };
            TapGestureRecognizer discount_gesture = new TapGestureRecognizer();
            discount_gesture.Tapped += async (sd, er) =>
            {
                // Changes are refused while the voucher is locked or the view is not editable;
                // both conditions are checked at tap time, not at build time.
                if (PurchaseVoucher.@lock || !IsEditable)
                    return;
                await OpenDiscountPopup();
            };
            fDiscount.GestureRecognizers.Add(discount_gesture);


            //Order Tax
            lblTax = new Label { Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"], Text = AppResources.Tax };
            lblTaxValue = new Label { Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"] };
            // Tax total shown from PurchaseVoucher.f_tax_amount; a tap opens the tax popup under
            // the same lock and editable checks.
            lblTaxValue.SetBinding(Label.TextProperty, "PurchaseVoucher.f_tax_amount");
            fTTax = new Frame { Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"], Content = new StackLayout { Padding = 0, Spacing = 0, Children = { lblTaxValue, lblTax } } };
            TapGestureRecognizer tax_gesture = new TapGestureRecognizer();
            tax_gesture.Tapped += async (sd, er) =>
            {
                if (PurchaseVoucher.@lock || !IsEditable)
                    return;
                await OpenTaxPopup();
            };
            fTTax.GestureRecognizers.Add(tax_gesture);

            //Freight Charge
            lblFreightCharge = new Label { Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"], Text =  AppResources.FreightCharge };
            lblFreightChargeValue = new Label { Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"] };
            // Freight charge shown from f_transport_fee and editable through its own popup, with
            // the same lock and editable checks.
            lblFreightChargeValue.SetBinding(Label.TextProperty, "PurchaseVoucher.f_transport_fee");
            fFreightCharge = new Frame { Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"], Content = new StackLayout { Padding = 0, Spacing = 0, Children = { lblFreightChargeValue, lblFreightCharge } } };
            TapGestureRecognizer fCgesture = new TapGestureRecognizer();
            fCgesture.Tapped += async (sd, er) =>
            {
                if (PurchaseVoucher.@lock || !IsEditable)
                    return;
                await OpenFreightChargePopup();
            };
            fFreightCharge.GestureRecognizers.Add(fCgesture);

            //Total Amount
            Label lblSaleAmount = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text =  AppResources.Total,
                TextColor = Color.Black
            };
            lblAmount = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"],
                TextColor = Color.Black
            };
            lblAmount.SetBinding(Label.TextProperty, "PurchaseVoucher.f_total");
            // Total frame highlighted with the Primary border on white; it has no tap handler, so
            // it cannot be edited directly.
            fTotal = new Frame
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"],
                BorderColor = (Color)Application.Current.Resources["Primary"],
                BackgroundColor = Color.White,
                Content = new StackLayout { 
                    Padding = 0, 
                    Spacing = 0, 
                    Children = { lblAmount, lblSaleAmount } 
                }
            };
            //Total Amount by exchang rate
            Label lblSaleAmountByExRate = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text =  AppResources.Total + "(" + Variables.DefaultCurrencyId + ")",
                TextColor = Color.Black
            };
            Label lblAmountByExRate = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"],
                TextColor = Color.Black
            };
            lblAmountByExRate.SetBinding(Label.TextProperty, new Binding("TotalByReportingCurr", source: this));
            fTotalByReportingCurr = new Frame
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"],
                BorderColor = (Color)Application.Current.Resources["Primary"],
                BackgroundColor = Color.White,
                Content = new StackLayout
                {
                    Padding = 0,
                    Spacing = 0,
                    Children = { lblAmountByExRate, lblSaleAmountByExRate }
                }
            };

            gridFooter = new Grid
            {
                RowSpacing = 5,
                ColumnSpacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 5
            };
            // Through the inverse converter, the main footer shows only while
            // IsVisibleSReturnElement is false, and gridrFooter below shows only while it is true.
            // With the same BindingContext, exactly one of the two footers is visible.
            gridFooter.SetBinding(IsVisibleProperty, new Binding("IsVisibleSReturnElement", 
                mode: BindingMode.TwoWay, converter: new Converters.InverseBoolConverter()));
            gridFooter.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridFooter.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // Three equal star columns give each frame a third of the footer width.
            gridFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Layout: row 0 leaves column 0 empty, with status in column 1 and discount in column
            // 2. Row 1 holds tax, freight and total.
            gridFooter.Children.Add(fVoucherStatus, 1, 0);
            gridFooter.Children.Add(fDiscount, 2, 0);
            gridFooter.Children.Add(fTTax, 0, 1);
            gridFooter.Children.Add(fFreightCharge, 1, 1);
            gridFooter.Children.Add(fTotal, 2, 1);
            
            //Return Order Discount
            lblrDiscount = new Label { Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"], Text = AppResources.Discount };
            lblrDiscountValue = new Label { Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"] };
            // The return-order discount uses the same value path and the same popup as the main
            // footer's discount.
            lblrDiscountValue.SetBinding(Label.TextProperty, "PurchaseVoucher.f_discount_amount");
            frDiscount = new Frame { Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"], Content = new StackLayout { Padding = 0, Spacing = 0, Children = { lblrDiscountValue, lblrDiscount } } };
            TapGestureRecognizer r_discount_gesture = new TapGestureRecognizer();
            r_discount_gesture.Tapped += async (sd, er) =>
            {
                if (PurchaseVoucher.@lock || !IsEditable)
                    return;
                await OpenDiscountPopup();
            };
            frDiscount.GestureRecognizers.Add(r_discount_gesture);


            //Return Order Total Amount
            Label lblrSaleAmount = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text = AppResources.Total,
                TextColor = Color.Black
            };
            lblrAmount = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"],
                TextColor = Color.Black
            };
            lblrAmount.SetBinding(Label.TextProperty, "PurchaseVoucher.f_total");
            // Return total is drawn without a shadow, unlike fTotal.
            frTotal = new Frame
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"],
                BorderColor = (Color)Application.Current.Resources["Primary"],
                BackgroundColor = Color.White,
                HasShadow = false,
                Content = new StackLayout { Padding = 0, Spacing = 0, Children = { lblrAmount, lblrSaleAmount } }
            };


            //Return Order Total Amount by exchang rate
            Label lblrSaleAmountByExRate = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text = AppResources.Total + "(" + Variables.DefaultCurrencyId + ")",
                TextColor = Color.Black
            };
            Label lblrAmountByExRate = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"],
                TextColor = Color.Black
            };
            // Reporting-currency total for the return footer, fed from the same
            // TotalByReportingCurr property as the main one.
            lblrAmountByExRate.SetBinding(Label.TextProperty, new Binding("TotalByReportingCurr", source: this));
            frTotalByReportingCurr = new Frame
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"],
                BorderColor = (Color)Application.Current.Resources["Primary"],
                BackgroundColor = Color.White,
                Content = new StackLayout { Padding = 0, Spacing = 0, Children = { lblrAmountByExRate, lblrSaleAmountByExRate } }
            };

            // The return footer has one row with two equal columns: discount on the left, total on
            // the right.
            gridrFooter = new Grid { RowSpacing = 5, ColumnSpacing = 5, HorizontalOptions = LayoutOptions.FillAndExpand, Padding = 5 };
            gridrFooter.SetBinding(IsVisibleProperty, "IsVisibleSReturnElement");
            gridrFooter.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridrFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridrFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridrFooter.Children.Add(frDiscount, 0, 0);
            gridrFooter.Children.Add(frTotal, 1, 0);

            // These calls come only after every footer frame and grid above has been assigned to
            // its field.
            ChangeUIOnEditable();
            CheckToShowTotalByReportingCurr();

            StackLayout content1 = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Children = {
                    re,
                    sl
                }
            };
            StackLayout content2 = new StackLayout
            {
                Spacing = 0,
                Padding = 0,
                Children = {
                    customPicker,
                    customfCurrPicker
                },
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // The currency and rate stack is kept as slCurrency_Exrate. Binding its IsEnabled to
            // IsEditableCurrency blocks taps on both pickers at container level, in addition to
            // the tap handler's own check.
            slCurrency_Exrate = content2;
            slCurrency_Exrate.SetBinding(IsEnabledProperty, new Binding("IsEditableCurrency", source: this));
            h_grid = new Grid {
                RowSpacing = 0, ColumnSpacing = 0,
                Padding = new Thickness(5, 5, 5, 0)
            };

            h_grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The second column's definition comes from the curr_cold field. Both stacks go in
            // column 0: date and supplier in row 0, currency and rate in row 1.
            h_grid.ColumnDefinitions.Add(curr_cold);
            h_grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            h_grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            h_grid.Children.Add(content1, 0, 0);
            h_grid.Children.Add(content2,0,1);

            // Children are stacked top to bottom in this order: the boxview field, title bar,
            // separator, header grid, column header, line list, both footers, the second
            // separator, and the button bar.
            StackLayout pageContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = 0,
                Children = {
                    boxview,
                    sl_title,
                    box_view,
                    h_grid,
                    header,
                    content,
                    gridFooter,
                    gridrFooter,
                    box_view1,
                    slBtnFooter
                }
            };

            // Replaces the view's Content with the new tree and makes the view fill its parent in
            // both directions.
            Content = pageContent;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
        }
    }
}
