/*
 * Builds the sale voucher detail screen entirely in code. From top to bottom it holds an optional
 * popup header with a title and a close icon, the date and customer lines, an exchange checkbox,
 * and a header row over a list of voucher lines that can be tapped or swiped to delete. Below the
 * list come two alternative footer grids of amount tiles, the action buttons, and a bad-debt image
 * laid over everything. Plain binding paths resolve against the inherited BindingContext, while
 * bindings created with source: this read the view's own properties. Footer labels and frames are
 * stored in fields so the class's other members can reach them. Taps and clicks go to the class's
 * handlers, such as OnDiscountTapped and OnEditTapped.
 */
using RalriVio.Controls;
using RalriVio.Converters;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Model;
using Plugin.Messaging;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleVoucherDetailView : ContentView
    {
        /// <summary>
        /// Being async void, the method returns to its caller at the first await. The rest of the
        /// tree is built afterwards, and nothing is shown until Content is assigned at the very
        /// end. Callers cannot await it, and an exception thrown after the delay is not seen by the
        /// caller.
        /// </summary>
        async void InitializeView()
        {
            // This short delay lets the caller finish before any control is created. The code
            // below reads IsPopup and Data directly rather than through bindings, so it sees their
            // values at the moment the delay ends.
            await Task.Delay(10);
            BoxView boxviewTop = new BoxView { Style = (Style)Application.Current.Resources["Line"], Margin = 0 };
            // The string path "IsPopup" is looked up on the BindingContext, not on this view. This
            // differs from the later bindings that pass source: this.
            boxviewTop.SetBinding(BoxView.IsVisibleProperty, "IsPopup");

            Image Close = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            TapGestureRecognizer CloseTap = new TapGestureRecognizer();
            CloseTap.Tapped
            += async (sd, er) =>
            {
                // Pops whichever popup is topmost on the Rg.Plugins.Popup navigation stack. The
                // close icon therefore only works when this view is shown inside such a popup.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            };
            Close.GestureRecognizers.Add(CloseTap);

            Label lblTitle = new Label
            {
                Style = (Style)Application.Current.Resources["BoldTextStyle"],
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 4, 0, 0)
            };
            lblTitle.SetBinding(Label.TextProperty, "VoucherId");

            // IsVisible is copied from IsPopup once, here, and is not bound. If IsPopup changes
            // after the view is built, this row keeps its original visibility and children.
            StackLayout stTitle = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Padding = 5,
                IsVisible = IsPopup
            };
            // The title and close icon become children only in popup mode. Otherwise stTitle stays
            // empty as well as hidden.
            if (IsPopup)
            {
                stTitle.Children.Add(lblTitle);
                stTitle.Children.Add(Close);
            }

            BoxView boxview11 = new BoxView { Style = (Style)Application.Current.Resources["Line"], Margin = 0 };
            boxview11.SetBinding(BoxView.IsVisibleProperty, "IsPopup");

            MyButton btnEdit = new MyButton
            {
                Style = (Style)Application.Current.Resources["CustomButton"],
                Text = AppResources.Edit,
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 60,
                Margin = new Thickness(0, 2, 0, 1)
            };
            // IsVisibleProperty is the inherited static VisualElement.IsVisibleProperty, so it
            // applies to the button even though it is reached through this ContentView. The path
            // "IsVisibleEditBtn" resolves against the BindingContext.
            btnEdit.SetBinding(IsVisibleProperty, "IsVisibleEditBtn");
            btnEdit.Clicked += OnEditTapped;

            MyButton btnPrint = new MyButton
            {
                Text = AppResources.PrintedView,
                Style = (Style)Application.Current.Resources["CustomButton"],
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 2, 0, 1),
                IsVisible = Data != null && Data.invtype != "t"
            };
            btnPrint.Clicked += (sd, er) => LoadPrintedView();

            MyButton btnConvert = new MyButton
            {
                Text = AppResources.ConvertToSaleVoucher,
                Style = (Style)Application.Current.Resources["CustomButton"],
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 2, 0, 1)
            };
            // Unlike Edit, this visibility comes from the view's own IsVisibleConvertBtn property,
            // because the binding's source is this.
            btnConvert.SetBinding(IsVisibleProperty, new Binding("IsVisibleConvertBtn", source: this));
            btnConvert.Clicked += BtnConvertToSaleVoucher_Clicked;

            // The button row follows the same one-time IsPopup rule as the title row. In popup
            // mode it holds Edit, Convert and Print in that order, aligned to the end of the row.
            StackLayout buttons = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = 5,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = IsPopup
            };
            if (IsPopup)
            {
                buttons.Children.Add(btnEdit);
                buttons.Children.Add(btnConvert);
                buttons.Children.Add(btnPrint);
            }

            Label lblDate = new Label
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The format string is built by interpolation: the localized Date text, then " : ",
            // then Variables.DateTimeFormat inserted as it stands. The invdate value therefore
            // appears only where that inserted format has a placeholder.
            lblDate.SetBinding(Label.TextProperty, "Data.invdate", stringFormat: $"{AppResources.Date} : {Variables.DateTimeFormat}");
            // TxtColor is read from the BindingContext, so every label bound this way follows one
            // shared colour.
            lblDate.SetBinding(Label.TextColorProperty, "TxtColor");

            lblDate.Focus();

            StackLayout StackD = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5, 5, 5, 0), Children = { lblDate } };

            Label lblCustomerIdName = new Label
            {
                Style = (Style)Application.Current.Resources["TextStyle"],
                FontSize = 16,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // This reads the view's own CustomerIdName through source: this. The value fills the
            // {0} after the localized Customer text. For example, with that text as "Customer" and
            // a value of "X", the label shows "Customer : X".
            lblCustomerIdName.SetBinding(Label.TextProperty, new Binding("CustomerIdName", stringFormat: AppResources.Customer + " : {0}", source: this));
            lblCustomerIdName.SetBinding(Label.TextColorProperty, "TxtColor");

            StackLayout StackC = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5, 5, 5, 0), Children = { lblCustomerIdName } };

            CheckBox cbIsExchange = new CheckBox();
            // The checkbox mirrors Data.is_ichange; the label tap below opens the exchange.
            cbIsExchange.SetBinding(CheckBox.IsCheckedProperty, "Data.is_ichange");
            // The checkbox can be toggled only while the binding context's IsEnableExchange is
            // true. The label next to it has no such gate, so tapping the label still calls
            // OnExchangeTapped.
            cbIsExchange.SetBinding(IsEnabledProperty, "IsEnableExchange");

            Label lblexchange = new Label { Text = AppResources.ExchangeVoucher, Style = (Style)Application.Current.Resources["TextStyle"], VerticalTextAlignment = TextAlignment.Center, Padding = new Thickness(0, 5, 0, 0), FontSize = 16 };
            lblexchange.SetBinding(Label.TextColorProperty, "TxtColor");
            TapGestureRecognizer exchangetap = new TapGestureRecognizer();
            exchangetap.Tapped += OnExchangeTapped;

            lblexchange.GestureRecognizers.Add(exchangetap);

            // Only the padding around the checkbox row varies by platform. Android gets 5 on the
            // top and right, iOS gets 5 on the right and bottom, and any other platform gets none.
            Thickness padding = new Thickness();
            if (Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                padding = new Thickness(0, 5, 5, 0);
            }
            else if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                padding = new Thickness(0, 0, 5, 5);
            }

            StackLayout stchkexchange = new StackLayout { Padding = padding, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal, Children = { cbIsExchange, lblexchange } };
            // This row appears only when IsVisibleSReturnElement is true, the same flag that
            // selects gridF2 below.
            stchkexchange.SetBinding(IsVisibleProperty, "IsVisibleSReturnElement");

            Grid gridLblTitle = new Grid() { RowSpacing = 0 };
            gridLblTitle.Padding = new Thickness(10, 5, 10, 5);
            gridLblTitle.BackgroundColor = Color.Transparent;
            gridLblTitle.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            gridLblTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The header uses a star column for the description and a fixed 100-unit column for
            // the Amount caption, which is aligned to the end.
            gridLblTitle.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });
            Label lblTitlevchitemname = new Label { Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], HorizontalTextAlignment = TextAlignment.Start };
            // string.Format runs once here to build the binding's format. Its three parts are the
            // Description text, the Qty text, and QtDecFormat inserted inside the parentheses.
            // Data.total_qty is then shown wherever QtDecFormat has its placeholder, giving a
            // header of the form "Description (Qty: …)".
            lblTitlevchitemname.SetBinding(Label.TextProperty, new Binding("Data.total_qty", BindingMode.OneWay, stringFormat: string.Format("{0} ({1}: {2})", AppResources.Description, AppResources.Qty, Options.options.QtDecFormat)));
            Label lblTitleprice = new Label { Style = (Style)Application.Current.Resources["FrameBoldTextStyle"], Text = AppResources.Amount, HorizontalTextAlignment = TextAlignment.End };
            lblTitlevchitemname.FontAttributes = FontAttributes.Bold;
            gridLblTitle.Children.Add(lblTitlevchitemname, 0, 0);
            gridLblTitle.Children.Add(lblTitleprice, 1, 0);

            Frame frameLblTitle = new Frame { Style = (Style)Application.Current.Resources["HFrame"], Margin = 5, Content = new StackLayout { Children = { gridLblTitle } } };

            // Each line shows the item name with its amount, then qty x price. A tap opens the line
            // editor and a swipe offers delete, both only while the voucher is editable.
            DataTemplate dt = new DataTemplate(() =>
            {
                // Each line's grid has a star column and an auto column. The item name takes row
                // 0, column 0; the line amount takes row 0, column 1; and quantity with price sits
                // beneath the name in row 1.
                Grid rowContent = new Grid { RowSpacing = 0, Padding = new Thickness(10, 5, 10, 5) };
                rowContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                rowContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                Label itemName = new Label { Style = (Style)Application.Current.Resources["TextStyle"], LineBreakMode = LineBreakMode.CharacterWrap };
                itemName.SetBinding(Label.TextProperty, "itemname");
                // Inside the template, plain paths such as itemname resolve against the list item.
                // TxtColor and IsEditable come from this view through source: this, so every row
                // shares them.
                itemName.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));
                Label qty = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };
                qty.SetBinding(Label.TextProperty, "qty", stringFormat: Options.options.QtDecFormat);
                qty.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));
                Label price = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };
                // The price is formatted as " x {0}" and placed directly after the quantity with
                // no spacing. For example, a qty of 2 and an f_price of 500 read "2 x 500", with
                // the quantity itself written through QtDecFormat.
                price.SetBinding(Label.TextProperty, "f_price", stringFormat: " x {0}");
                price.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));
                Label lineAmount = new Label { Style = (Style)Application.Current.Resources["TextStyle"], HorizontalTextAlignment = TextAlignment.End };
                lineAmount.SetBinding(Label.TextProperty, "f_lineamount");
                lineAmount.SetBinding(Label.TextColorProperty, new Binding("TxtColor", source: this));

                rowContent.Children.Add(itemName, 0, 0);
                rowContent.Children.Add(lineAmount, 1, 0);
                rowContent.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0, Children = { qty, price } }, 0, 1);

                var deleteItem = new SwipeItemView
                {
                    Command = new Command<object>(OnDeleteCommand),
                    Content = new StackLayout { BackgroundColor = Color.Red, WidthRequest = 60, Children = { new Image { Source = "delete.png", WidthRequest = 50, HeightRequest = 50, VerticalOptions = LayoutOptions.CenterAndExpand } } }
                };
                // The path "." makes the command parameter the bound item itself. OnDeleteCommand
                // therefore receives the voucher line that was swiped, not an index.
                deleteItem.SetBinding(SwipeItemView.CommandParameterProperty, ".");

                SwipeView swipeView = new SwipeView { RightItems = new SwipeItems(new List<SwipeItemView> { deleteItem }), Content = rowContent };
                // Taps are handled by this gesture recognizer and not by list selection, because
                // the CollectionView below uses SelectionMode.None. OnSwipeItemCommand receives
                // the tapped item.
                TapGestureRecognizer tap = new TapGestureRecognizer { Command = new Command<object>(OnSwipeItemCommand) };
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                swipeView.GestureRecognizers.Add(tap);
                // While IsEditable is false the whole swipe view is disabled, which turns off both
                // the swipe-to-delete and the tap.
                swipeView.SetBinding(IsEnabledProperty, new Binding(nameof(IsEditable), source: this));
                // Every row the template creates adds its own handler to CloseSwipeView. Raising
                // that event closes the swipe on all rows created so far, with animation. The
                // handlers are not removed in this method.
                CloseSwipeView += () => swipeView.Close(true);

                BoxView line = new BoxView { Style = (Style)Application.Current.Resources["SeparatorLine"], Color = Color.FromHex("#333333"), HeightRequest = .5 };
                return new StackLayout { Padding = 0, Spacing = 0, Children = { swipeView, line } };
            });
            CollectionView cView = new CollectionView() { SelectionMode = SelectionMode.None, ItemTemplate = dt };
            // Items come from the view's own SaleVoucherDetailList. Replacing or changing that
            // collection is what rebuilds the rows.
            cView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("SaleVoucherDetailList", source: this));

            StackLayout pdf = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Children = { cView } };

            // tempVoucherIcon is a field rather than a local variable, so the class's other
            // members can reach it. Its negative bottom margin of -8 pulls the icon down by 8
            // units inside the status row.
            tempVoucherIcon = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailStatusLabelStyle"],
                Text = Variables.TempVoucherIcon,
                TextColor = Color.DarkViolet,
                Margin = new Thickness(0, 0, 0, -8),
            };
            tempVoucherIcon.SetBinding(IsVisibleProperty, new Binding("IsVisibleTempIcon", source: this));
            Label stockRemaining = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailStatusLabelStyle"],
                Text = Variables.StockRemainingIcon
            };
            // The stock-remaining and delivery indicators each bind to a flag on Data in the
            // binding context. Any combination of them can appear side by side in the status
            // frame.
            stockRemaining.SetBinding(IsVisibleProperty, "Data.is_remainingstock");
            Image imgDelivered = new Image
            {
                WidthRequest = 25,
                HeightRequest = 25,
                Source = "package_check.png"
            };
            imgDelivered.SetBinding(IsVisibleProperty, "Data.isdelivered");
            Image imgDeliveredForSecondTime = new Image
            {
                WidthRequest = 25,
                HeightRequest = 25,
                Source = "truck_check.png"
            };
            imgDeliveredForSecondTime.SetBinding(IsVisibleProperty, "Data.isdelivered2");

            StackLayout StackStatusImage = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Spacing = 10,
                Padding = 0,
                Children = {tempVoucherIcon, stockRemaining,imgDelivered, imgDeliveredForSecondTime }
            };

            // The status frame has its own visibility from the view's IsVisibleStatusFrame
            // property. It can be hidden even when some of the icons inside it are set to visible.
            fVoucherStatus = new Frame
            {
                Content = StackStatusImage,
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"],
                BorderColor = (Color)Application.Current.Resources["Primary"],
                BackgroundColor = Color.White
            };
            fVoucherStatus.SetBinding(IsVisibleProperty, new Binding("IsVisibleStatusFrame", source: this));

            lblDiscount = new Label() { Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"], Text = AppResources.Discount };
            lblDiscountValue = new Label() { Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"] };
            lblDiscountValue.SetBinding(Label.TextProperty, $"Data.f_discount_amount");
            // Each footer tile stacks its value above its caption and shares the
            // VouDetailFooterFrameStyle. Tapping the tile runs the matching handler.
            fDiscount = new Frame()
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblDiscountValue, lblDiscount } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"]
            };
            TapGestureRecognizer tapDiscount = new TapGestureRecognizer();
            tapDiscount.Tapped += OnDiscountTapped;
            fDiscount.GestureRecognizers.Add(tapDiscount);

            lblAdjustment = new Label() { Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"], Text = AppResources.Adjustment };
            lblAdjustmentValue = new Label() { Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"] };
            lblAdjustmentValue.SetBinding(Label.TextProperty, $"Data.f_adjustment");
            fAdjustment = new Frame()
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblAdjustmentValue, lblAdjustment } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"]
            };
            TapGestureRecognizer tapAdjustment = new TapGestureRecognizer();
            tapAdjustment.Tapped += OnAdjustmentClicked;
            fAdjustment.GestureRecognizers.Add(tapAdjustment);

            lblPoint = new Label() { Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"], Text = AppResources.Point };

            lblPointValue = new Label() { Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"], };
            lblPointValue.SetBinding(Label.TextProperty, $"Data.f_point_amount");
            fPoint = new Frame()
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblPointValue, lblPoint } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"]
            };
            TapGestureRecognizer tapPoint = new TapGestureRecognizer();
            // The Point tile opens through Point_PopupOpened. It exists only in gridF, which has
            // no counterpart in gridF2.
            tapPoint.Tapped += Point_PopupOpened;
            fPoint.GestureRecognizers.Add(tapPoint);


            lblTax = new Label()
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text = AppResources.Tax
            };
            lblTaxValue = new Label()
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"]
            };
            lblTaxValue.SetBinding(Label.TextProperty, $"Data.f_tax_amount");

            fTTax = new Frame()
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblTaxValue, lblTax } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"]
            };
            TapGestureRecognizer tapTax = new TapGestureRecognizer();
            tapTax.Tapped += OnTaxTapped;
            fTTax.GestureRecognizers.Add(tapTax);

            //exchange
            lblExchange = new Label()
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text = AppResources.Exchange
            };
            lblExchangeValue = new Label()
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"]
            };
            lblExchangeValue.SetBinding(Label.TextProperty, $"Data.f_ichange_amount");

            fExchange = new Frame()
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblExchangeValue, lblExchange } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"]
            };
            TapGestureRecognizer tapExchange = new TapGestureRecognizer();
            // The Exchange tile calls the same OnExchangeTapped handler as the exchange label near
            // the top of the view.
            tapExchange.Tapped += OnExchangeTapped;
            fExchange.GestureRecognizers.Add(tapExchange);

            //Freight Charge
            lblFreightCharge = new Label()
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text = AppResources.FreightCharge
            };
            lblFreightChargeValue = new Label()
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"]
            };
            lblFreightChargeValue.SetBinding(Label.TextProperty, $"Data.f_transport_fee");

            fFreightCharge = new Frame()
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblFreightChargeValue, lblFreightCharge } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"]
            };
            TapGestureRecognizer tapFreightCharge = new TapGestureRecognizer();
            tapFreightCharge.Tapped += OnFreightChargeTapped;
            fFreightCharge.GestureRecognizers.Add(tapFreightCharge);

            //Service Charge
            lblServiceCharge = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text = AppResources.ServiceCharge
            };
            lblServiceChargeValue = new Label { Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"] };
            lblServiceChargeValue.SetBinding(Label.TextProperty, "Data.f_service");

            fServiceCharge = new Frame
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblServiceChargeValue, lblServiceCharge } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"]
            };
            TapGestureRecognizer tapServiceCharge = new TapGestureRecognizer();
            tapServiceCharge.Tapped += OnServiceChargeTapped;
            fServiceCharge.GestureRecognizers.Add(tapServiceCharge);

            Label lblTotal = new Label()
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text = AppResources.Total,
                TextColor = Color.Black
            };
            Label lblTotalValue = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"],
                TextColor = Color.Black
            };
            lblTotalValue.SetBinding(Label.TextProperty, $"Data.f_total");
            // The Total tile has no tap handler. It is set apart from the other tiles by its
            // Primary border, white background and black text.
            Frame Total = new Frame()
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblTotalValue, lblTotal } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"],
                BorderColor = (Color)Application.Current.Resources["Primary"],
                BackgroundColor = Color.White
            };

            Grid gridF = new Grid
            {
                RowSpacing = 5,
                ColumnSpacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 5,
            };
            // gridF is shown through InverseBoolConverter on IsVisibleSReturnElement, and gridF2
            // below binds the same flag directly. In this way one flag chooses which footer
            // appears. The binding is declared TwoWay.
            gridF.SetBinding(IsVisibleProperty, "IsVisibleSReturnElement", BindingMode.TwoWay, new InverseBoolConverter());
            gridF.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridF.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridF.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridF.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridF.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridF.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The grid has three equal columns and three rows. The top row holds status, discount
            // and point; the middle row holds tax, exchange and freight; the bottom row holds
            // adjustment, service charge and total.
            gridF.Children.Add(fVoucherStatus, 0, 0);
            gridF.Children.Add(fDiscount, 1, 0);
            gridF.Children.Add(fPoint, 2, 0);
            gridF.Children.Add(fTTax, 0, 1);
            gridF.Children.Add(fExchange, 1, 1);
            gridF.Children.Add(fFreightCharge, 2, 1);
            gridF.Children.Add(fAdjustment, 0, 2);
            gridF.Children.Add(fServiceCharge, 1, 2);
            gridF.Children.Add(Total, 2, 2);

            // The tiles for gridF2 are separate instances because a view can have only one parent.
            // Each grid therefore needs its own labels, frames and gesture recognizers, even
            // though they bind the same Data fields and call the same handlers.
            lblrDiscount = new Label() { Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"], Text = AppResources.Discount };
            lblrDiscountValue = new Label() { Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"] };
            lblrDiscountValue.SetBinding(Label.TextProperty, $"Data.f_discount_amount");
            frDiscount = new Frame()
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblrDiscountValue, lblrDiscount } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"]
            };
            TapGestureRecognizer tapDiscount2 = new TapGestureRecognizer();
            tapDiscount2.Tapped += OnDiscountTapped;
            frDiscount.GestureRecognizers.Add(tapDiscount2);

            lblrTax = new Label()
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text = AppResources.Tax
            };
            lblrTaxValue = new Label()
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"]
            };
            lblrTaxValue.SetBinding(Label.TextProperty, $"Data.f_tax_amount");

            frTTax = new Frame()
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblrTaxValue, lblrTax } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"]
            };
            TapGestureRecognizer tapTax2 = new TapGestureRecognizer();
            tapTax2.Tapped += OnTaxTapped;
            frTTax.GestureRecognizers.Add(tapTax2);

            lblrFreightCharge = new Label()
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text = AppResources.FreightCharge
            };
            lblrFreightChargeValue = new Label()
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"]
            };
            lblrFreightChargeValue.SetBinding(Label.TextProperty, $"Data.f_transport_fee");

            frFreightCharge = new Frame()
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblrFreightChargeValue, lblrFreightCharge } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"]
            };
            TapGestureRecognizer tapFreightCharge2 = new TapGestureRecognizer();
            tapFreightCharge2.Tapped += OnFreightChargeTapped;
            frFreightCharge.GestureRecognizers.Add(tapFreightCharge2);

            //Service Charge
            lblrServiceCharge = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text = AppResources.ServiceCharge
            };
            lblrServiceChargeValue = new Label { Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"] };
            lblrServiceChargeValue.SetBinding(Label.TextProperty, "Data.f_service");

            frServiceCharge = new Frame
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblrServiceChargeValue, lblrServiceCharge } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"]
            };
            TapGestureRecognizer tapServiceCharge2 = new TapGestureRecognizer();
            tapServiceCharge2.Tapped += OnServiceChargeTapped;
            frServiceCharge.GestureRecognizers.Add(tapServiceCharge2);

            lblrAdjustment = new Label() { Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"], Text = AppResources.Adjustment };
            lblrAdjustmentValue = new Label() { Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"] };
            lblrAdjustmentValue.SetBinding(Label.TextProperty, $"Data.f_adjustment");
            frAdjustment = new Frame()
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblrAdjustmentValue, lblrAdjustment } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"]
            };
            TapGestureRecognizer tapAdjustment2 = new TapGestureRecognizer();
            tapAdjustment2.Tapped += OnAdjustmentClicked;
            frAdjustment.GestureRecognizers.Add(tapAdjustment2);

            Label lblrTotal = new Label()
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterLabelStyle"],
                Text = AppResources.Total,
                TextColor = Color.Black
            };
            Label lblrTotalValue = new Label
            {
                Style = (Style)Application.Current.Resources["VouDetailFooterValueLabelStyle"],
                TextColor = Color.Black
            };
            lblrTotalValue.SetBinding(Label.TextProperty, $"Data.f_total");
            Frame rTotal = new Frame()
            {
                Content = new StackLayout { Spacing = 0, Padding = 0, Children = { lblrTotalValue, lblrTotal } },
                Style = (Style)Application.Current.Resources["VouDetailFooterFrameStyle"],
                BorderColor = (Color)Application.Current.Resources["Primary"],
                BackgroundColor = Color.White,
                HasShadow = false
            };

            Grid gridF2 = new Grid
            {
                RowSpacing = 5,
                ColumnSpacing = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = 5,
            };
            // This footer is the shorter variant, with two rows and no status, point or exchange
            // tiles. It shows when IsVisibleSReturnElement is true, the same condition that shows
            // the exchange checkbox row.
            gridF2.SetBinding(IsVisibleProperty, "IsVisibleSReturnElement");
            gridF2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridF2.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridF2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridF2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridF2.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // Top row: discount, tax and freight. Bottom row: adjustment, service charge and
            // total, with the total in the last column just as in gridF.
            gridF2.Children.Add(frDiscount, 0, 0);
            gridF2.Children.Add(frTTax, 1, 0);
            gridF2.Children.Add(frFreightCharge, 2, 0);
            gridF2.Children.Add(frAdjustment, 0, 1);
            gridF2.Children.Add(frServiceCharge, 1, 1);
            gridF2.Children.Add(rTotal, 2, 1);

            // This is called only after every field assigned above exists, and before the tree is
            // attached as Content.
            ChangeUIOnEditable();
            // Children are stacked top to bottom in this order. Rows that are hidden or empty take
            // no space, so popup-only rows simply drop out when the view is not shown in a popup.
            StackLayout stack1 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,
                Spacing = 0,
                Children =
            {
                boxview,
                stTitle,
                boxviewTop,
                StackD,
                StackC,
                stchkexchange,
                frameLblTitle,
                pdf,
                gridF,
                gridF2,
                boxview11,
                buttons
            }
            };

            Grid mainGrid = new Grid();
            Image imgBadDebt = new Image
            {
                Source = "bad_debt.png",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            imgBadDebt.SetBinding(IsVisibleProperty, new Binding("IsVisibleBadDebt", source: this));
            // Neither child is given a row or column, so both fill the single cell. The bad-debt
            // image is added second, so it is drawn centred on top of the voucher content whenever
            // IsVisibleBadDebt is true.
            mainGrid.Children.Add(stack1);
            mainGrid.Children.Add(imgBadDebt);

            // Content is assigned last, so the view stays empty until the whole tree and all its
            // bindings are in place.
            Content = mainGrid;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
        }
    }
}
