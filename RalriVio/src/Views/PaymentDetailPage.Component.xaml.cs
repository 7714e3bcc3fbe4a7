/*
 * Builds the cash payment popup in code. A header sits above an eight-row grid holding the
 * account, amount, received, discount, receivable, payment-type, received-amount and balance
 * sections, with Save, Continue and Sign-Print buttons below. Controls bind by path to the binding
 * context, and their events go to handlers on this class.
 */
using RalriVio.Controls;
using RalriVio.Helpers;
using RalriVio.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class PaymentDetailPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// These fields stay null until InitializeComponent has run.
        /// </summary>
        MyButton btnContinue;
        MyButton btnSave;
        MyButton btnSavePrint;
        RadioButton customPayment;
        NumericEntry eBalance;
        NumericEntry eReceivable;
        ValidationNumericEntry eReceive;
        NumericEntry eTotalAmt;
        NumericEntry eTotalRec;
        Grid gMainLayout;
        Label lblCashRecRefAmt;
        Label lblChange;
        Label lblRecRef;
        Label lblTotalDis;
        Label lblTotalReceived;
        ValidationNumericEntry neDiscountAmount;
        NumericEntry neDiscountPercent;
        RadioButton offsetPayment;
        PopupPicker ppAccount;
        RadioButton rdFullPayment;
        StackLayout slDiscount;
        StackLayout slPay;
        StackLayout slPaymentType;
        StackLayout slReceivable;
        StackLayout slTotalReceived;

        private static string Translate(string key)
        {
            // ProvideValue is called with a null service provider, and its result is cast to
            // string.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static Style GetStyle(string key)
        {
            // The key must be in the application resources, and its entry must be a Style for the
            // cast to work.
            return (Style)Application.Current.Resources[key];
        }

        /// <summary>
        /// All grid rows are Auto height. Rows 2 and 4 start hidden, and their labels get no text
        /// here.
        /// </summary>
        private void InitializeComponent()
        {
            // Header
            var titleLabel = new Label
            {
                Text = Translate("CashPayment"),
                FontSize = 18,
                Style = GetStyle("BoldTextStyle"),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            var closeTap = new TapGestureRecognizer();
            closeTap.Tapped += CloseImage_Tapped;
            var closeImage = new Image { Style = GetStyle("ModalCloseImage") };
            closeImage.GestureRecognizers.Add(closeTap);

            var headerLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 5),
                Orientation = StackOrientation.Horizontal
            };
            headerLayout.Children.Add(titleLabel);
            headerLayout.Children.Add(closeImage);

            var topSeparator = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.LightGray
            };

            // Main grid
            gMainLayout = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            for (int rowIndex = 0; rowIndex < 8; rowIndex++)
            {
                gMainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // Row 0: account
            var accountLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            Grid.SetRow(accountLayout, 0);
            var accountLabel = new Label
            {
                Text = Translate("Account"),
                Style = GetStyle("TextStyle"),
                Margin = new Thickness(3, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start
            };
            accountLayout.Children.Add(accountLabel);

            var accountEntryLayout = new StackLayout { Spacing = 0, Style = GetStyle("entryLayoutPadding") };
            ppAccount = new PopupPicker();
            ppAccount.SetBinding(PopupPicker.ItemsSourceProperty, "Accounts");
            ppAccount.HorizontalOptions = LayoutOptions.FillAndExpand;
            ppAccount.VerticalOptions = LayoutOptions.Center;
            ppAccount.SetValue(PopupPicker.DisplayMemberProperty, "acc_name");
            ppAccount.TitleName = Translate("Account");
            ppAccount.SetBinding(PopupPicker.SelectedItemProperty, "SelectedAccount");
            ppAccount.SelectedItemChanged += PopupPicker_SelectedItemChanged;
            accountEntryLayout.Children.Add(ppAccount);
            accountLayout.Children.Add(accountEntryLayout);
            gMainLayout.Children.Add(accountLayout);

            // Row 1: amount
            var amountLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(amountLayout, 1);
            var amountLabel = new Label
            {
                Text = Translate("Amount"),
                Style = GetStyle("TextStyle"),
                Margin = new Thickness(3, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start
            };
            amountLayout.Children.Add(amountLabel);

            var amountEntryLayout = new StackLayout { Spacing = 0, Style = GetStyle("entryLayoutPadding") };
            eTotalAmt = new NumericEntry();
            eTotalAmt.SetBinding(NumericEntry.NumberValueProperty, "Voucher.total");
            eTotalAmt.SetBinding(NumericEntry.FormatStringProperty, "DecFormat");
            eTotalAmt.IsReadOnly = true;
            eTotalAmt.HorizontalTextAlignment = TextAlignment.End;
            eTotalAmt.HorizontalOptions = LayoutOptions.Fill;
            eTotalAmt.VerticalOptions = LayoutOptions.Center;
            eTotalAmt.TextColor = Color.Gray;
            amountEntryLayout.Children.Add(eTotalAmt);
            amountLayout.Children.Add(amountEntryLayout);
            gMainLayout.Children.Add(amountLayout);

            // Row 2: total received
            slTotalReceived = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 10, 0, 0),
                IsVisible = false
            };
            Grid.SetRow(slTotalReceived, 2);
            lblTotalReceived = new Label
            {
                Margin = new Thickness(3, 0, 0, 0),
                Style = GetStyle("TextStyle"),
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Red
            };
            slTotalReceived.Children.Add(lblTotalReceived);

            var totalReceivedEntryLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Style = GetStyle("entryLayoutPadding")
            };
            eTotalRec = new NumericEntry();
            eTotalRec.SetBinding(NumericEntry.NumberValueProperty, "Payment.totalreceived");
            eTotalRec.SetBinding(NumericEntry.FormatStringProperty, "DecFormat");
            eTotalRec.IsReadOnly = true;
            eTotalRec.HorizontalOptions = LayoutOptions.FillAndExpand;
            eTotalRec.VerticalOptions = LayoutOptions.Center;
            eTotalRec.TextColor = Color.Red;
            eTotalRec.HorizontalTextAlignment = TextAlignment.End;
            totalReceivedEntryLayout.Children.Add(eTotalRec);

            var discountCaptionLabel = new Label
            {
                Text = "Dis : ",
                Style = GetStyle("TextStyle"),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Red
            };
            totalReceivedEntryLayout.Children.Add(discountCaptionLabel);

            lblTotalDis = new Label();
            lblTotalDis.SetBinding(Label.TextProperty, "Payment.f_totaldiscount");
            lblTotalDis.Style = GetStyle("TextStyle");
            lblTotalDis.VerticalTextAlignment = TextAlignment.Center;
            lblTotalDis.TextColor = Color.Red;
            totalReceivedEntryLayout.Children.Add(lblTotalDis);
            slTotalReceived.Children.Add(totalReceivedEntryLayout);
            gMainLayout.Children.Add(slTotalReceived);

            // Row 3: discount
            slDiscount = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(slDiscount, 3);
            slDiscount.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleDiscount");
            var discountLabel = new Label
            {
                Text = Translate("Discount"),
                Margin = new Thickness(3, 0, 0, 0),
                Style = GetStyle("TextStyle"),
                HorizontalTextAlignment = TextAlignment.Start
            };
            slDiscount.Children.Add(discountLabel);

            var discountEntryLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Style = GetStyle("entryLayoutPadding")
            };
            neDiscountAmount = new ValidationNumericEntry();
            neDiscountAmount.SetBinding(ValidationNumericEntry.NumberValueProperty, "Payment.discount_amount");
            neDiscountAmount.SetBinding(ValidationNumericEntry.FormatStringProperty, "DecFormat");
            neDiscountAmount.HorizontalOptions = LayoutOptions.FillAndExpand;
            neDiscountAmount.VerticalOptions = LayoutOptions.Start;
            neDiscountAmount.Margin = new Thickness(0, 0, 5, 0);
            neDiscountAmount.NumericEntryFocused += Discount_Focused;
            neDiscountAmount.NumberValueChanged += Discount_NumberValueChanged;
            discountEntryLayout.Children.Add(neDiscountAmount);

            var discountPercentLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };
            neDiscountPercent = new NumericEntry();
            neDiscountPercent.SetBinding(NumericEntry.NumberValueProperty, "Payment.discount_percent");
            neDiscountPercent.SetBinding(NumericEntry.FormatStringProperty, "DecFormat");
            neDiscountPercent.WidthRequest = 100;
            neDiscountPercent.VerticalOptions = LayoutOptions.Start;
            neDiscountPercent.Focused += DiscountPercent_Focused;
            neDiscountPercent.Unfocused += DiscountPercent_Unfocused;
            neDiscountPercent.NumberValueChanged += DiscountPercent_NumberValueChanged;
            discountPercentLayout.Children.Add(neDiscountPercent);

            var percentLabel = new Label
            {
                Text = "%",
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 2, 0)
            };
            discountPercentLayout.Children.Add(percentLabel);
            discountEntryLayout.Children.Add(discountPercentLayout);
            slDiscount.Children.Add(discountEntryLayout);
            gMainLayout.Children.Add(slDiscount);

            // Row 4: receivable
            slReceivable = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 10, 0, 0),
                IsVisible = false
            };
            Grid.SetRow(slReceivable, 4);
            lblRecRef = new Label
            {
                Margin = new Thickness(3, 0, 0, 0),
                Style = GetStyle("TextStyle"),
                HorizontalTextAlignment = TextAlignment.Start
            };
            slReceivable.Children.Add(lblRecRef);

            var receivableEntryLayout = new StackLayout { Spacing = 0, Style = GetStyle("entryLayoutPadding") };
            eReceivable = new NumericEntry();
            eReceivable.SetBinding(NumericEntry.NumberValueProperty, "Payment.receivable");
            eReceivable.SetBinding(NumericEntry.FormatStringProperty, "DecFormat");
            eReceivable.IsReadOnly = true;
            eReceivable.HorizontalOptions = LayoutOptions.FillAndExpand;
            eReceivable.VerticalOptions = LayoutOptions.Center;
            eReceivable.TextColor = Color.Gray;
            eReceivable.HorizontalTextAlignment = TextAlignment.End;
            receivableEntryLayout.Children.Add(eReceivable);
            slReceivable.Children.Add(receivableEntryLayout);
            gMainLayout.Children.Add(slReceivable);

            // Row 5: payment type
            slPaymentType = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 10, 0, 0),
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(slPaymentType, 5);
            slPaymentType.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleGroup");

            rdFullPayment = new RadioButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = Translate("FullPayment"),
                Value = "full"
            };
            rdFullPayment.CheckedChanged += FullRadioButton_CheckedChanged;
            slPaymentType.Children.Add(rdFullPayment);

            customPayment = new RadioButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = Translate("Partial"),
                Value = "custom"
            };
            customPayment.CheckedChanged += CustomRadioButton_CheckedChanged;
            slPaymentType.Children.Add(customPayment);

            offsetPayment = new RadioButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = Translate("Offset"),
                Value = "offset"
            };
            offsetPayment.CheckedChanged += OffsetRadioButton_CheckedChanged;
            slPaymentType.Children.Add(offsetPayment);
            gMainLayout.Children.Add(slPaymentType);

            // Row 6: received amount
            var receiveLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(receiveLayout, 6);
            receiveLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleAmountSection");
            lblCashRecRefAmt = new Label
            {
                Margin = new Thickness(3, 0, 0, 0),
                Style = GetStyle("TextStyle"),
                HorizontalTextAlignment = TextAlignment.Start
            };
            receiveLayout.Children.Add(lblCashRecRefAmt);

            var receiveEntryLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Style = GetStyle("entryLayoutPadding")
            };
            eReceive = new ValidationNumericEntry();
            eReceive.SetBinding(ValidationNumericEntry.IsReadOnlyProperty, "IsPaid");
            eReceive.SetBinding(ValidationNumericEntry.NumberValueProperty, "Payment.receive");
            eReceive.SetBinding(ValidationNumericEntry.FormatStringProperty, "DecFormat");
            eReceive.HorizontalOptions = LayoutOptions.FillAndExpand;
            eReceive.VerticalOptions = LayoutOptions.Center;
            eReceive.NumberValueChanged += Payment_NumberValueChanged;
            eReceive.SetValue(ValidationNumericEntry.HorizontalTextAlignmentProperty, TextAlignment.End);
            receiveEntryLayout.Children.Add(eReceive);

            var checkedImage = new Image
            {
                Source = ImageSource.FromFile("tick.png"),
                WidthRequest = 30,
                HeightRequest = 30,
                Margin = new Thickness(3, 1, 1, 1),
                VerticalOptions = LayoutOptions.Start
            };
            checkedImage.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleCheckedImage");
            var checkedTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            checkedTap.Tapped += TapGestureRecognizer_Tapped;
            checkedImage.GestureRecognizers.Add(checkedTap);
            receiveEntryLayout.Children.Add(checkedImage);
            receiveLayout.Children.Add(receiveEntryLayout);
            gMainLayout.Children.Add(receiveLayout);

            // Row 7: balance
            var balanceLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(balanceLayout, 7);
            balanceLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleAmountSection");
            var balanceLabel = new Label
            {
                Text = Translate("Balance"),
                Margin = new Thickness(3, 0, 0, 0),
                Style = GetStyle("TextStyle"),
                HorizontalTextAlignment = TextAlignment.Start
            };
            balanceLayout.Children.Add(balanceLabel);

            var balanceEntryLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Style = GetStyle("entryLayoutPadding")
            };
            eBalance = new NumericEntry();
            eBalance.SetBinding(NumericEntry.NumberValueProperty, "Payment.balance");
            eBalance.SetBinding(NumericEntry.FormatStringProperty, "DecFormat");
            eBalance.IsReadOnly = true;
            eBalance.HorizontalOptions = LayoutOptions.FillAndExpand;
            eBalance.VerticalOptions = LayoutOptions.Center;
            eBalance.TextColor = Color.Gray;
            eBalance.HorizontalTextAlignment = TextAlignment.End;
            balanceEntryLayout.Children.Add(eBalance);

            lblChange = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = "(Change)",
                TextColor = Color.Red
            };
            balanceEntryLayout.Children.Add(lblChange);
            balanceLayout.Children.Add(balanceEntryLayout);
            gMainLayout.Children.Add(balanceLayout);

            var scrollView = new ScrollView { Content = gMainLayout };

            slPay = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, -10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            slPay.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleGroup");

            var bodyLayout = new StackLayout { Padding = new Thickness(10, 0, 10, 10) };
            bodyLayout.Children.Add(scrollView);
            bodyLayout.Children.Add(slPay);

            var bottomSeparator = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.LightGray
            };

            // Buttons
            var buttonLayout = new StackLayout
            {
                Padding = new Thickness(10, 0, 10, 10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };

            btnSave = new MyButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetStyle("SaveButton")
            };
            btnSave.Clicked += Save_Clicked;
            btnSave.SetBinding(VisualElement.IsEnabledProperty, "IsEnableSaveBtn");
            buttonLayout.Children.Add(btnSave);

            btnContinue = new MyButton
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = GetStyle("ContinueButton")
            };
            btnContinue.Clicked += Continue_Clicked;
            buttonLayout.Children.Add(btnContinue);

            btnSavePrint = new MyButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetStyle("SaveButton"),
                Text = Translate("SignPrint")
            };
            btnSavePrint.Clicked += SignPrint_Clicked;
            btnSavePrint.SetBinding(VisualElement.IsEnabledProperty, "IsEnableSaveBtn");
            buttonLayout.Children.Add(btnSavePrint);

            var contentLayout = new StackLayout { Padding = new Thickness(0) };
            contentLayout.Children.Add(headerLayout);
            contentLayout.Children.Add(topSeparator);
            contentLayout.Children.Add(bodyLayout);
            contentLayout.Children.Add(bottomSeparator);
            contentLayout.Children.Add(buttonLayout);

            var frame = new Frame
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                Margin = new Thickness(20),
                Content = contentLayout
            };

            var rootLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0)
            };
            rootLayout.Children.Add(frame);

            Content = rootLayout;
        }
    }
}
