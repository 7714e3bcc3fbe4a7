/*
 * Builds the purchase-voucher cash payment popup in code: an account picker, a read-only total, a
 * discount as amount and percent, the payment entry and the balance, with Save and Save-and-print
 * buttons. Values bind by path to the page's BindingContext, and change and tap events go to
 * handlers of this partial class.
 */
using RalriVio.Services;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using RalriVio.Helpers;
using RalriVio.Controls;

namespace RalriVio.Views
{
    public partial class PurchasePaymentDetailPage : PopupPage
    {

        private Grid gMainLayout;
        private PopupPicker ppAccount;
        private NumericEntry eTotalAmt;
        /// <summary>
        /// Starts hidden, and nothing here binds its visibility.
        /// </summary>
        private StackLayout slTotalReceived;
        private NumericEntry eTotalPaid;
        private Label lblTotalDis;
        private StackLayout slDiscount;
        private ValidationNumericEntry neDiscountAmount;
        private NumericEntry neDiscountPercent;
        private StackLayout slPayable;
        private Label lblPayable;
        private NumericEntry eReceivable;
        private Label lblPayment;
        private ValidationNumericEntry eReceive;
        private NumericEntry eBalance;
        private Label lblChange;
        private StackLayout slPay;
        private MyButton btnSave;
        private MyButton btnSavePrint;

        private void InitializeComponent()
        {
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

            var topLine = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.LightGray
            };

            gMainLayout = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            for (int i = 0; i < 8; i++)
                gMainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Account
            var accountLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            Grid.SetRow(accountLayout, 0);
            accountLayout.Children.Add(new Label
            {
                Text = Translate("Account"),
                Style = GetStyle("TextStyle"),
                Margin = new Thickness(3, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start
            });
            var accountEntryLayout = new StackLayout { Spacing = 0, Style = GetStyle("entryLayoutPadding") };
            ppAccount = new PopupPicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            ppAccount.SetBinding(PopupPicker.ItemsSourceProperty, "Accounts");
            ppAccount.SetValue(PopupPicker.DisplayMemberProperty, "acc_name");
            ppAccount.TitleName = Translate("Account");
            ppAccount.SetBinding(PopupPicker.SelectedItemProperty, "PurchaseVoucherCashReceive.account");
            ppAccount.SelectedItemChanged += PopupPicker_SelectedItemChanged;
            accountEntryLayout.Children.Add(ppAccount);
            accountLayout.Children.Add(accountEntryLayout);
            gMainLayout.Children.Add(accountLayout);

            // Amount
            var amountLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(amountLayout, 1);
            amountLayout.Children.Add(new Label
            {
                Text = Translate("Amount"),
                Style = GetStyle("TextStyle"),
                Margin = new Thickness(3, 0, 0, 0),
                HorizontalTextAlignment = TextAlignment.Start
            });
            var amountEntryLayout = new StackLayout { Spacing = 0, Style = GetStyle("entryLayoutPadding") };
            eTotalAmt = new NumericEntry
            {
                IsReadOnly = true,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Gray
            };
            eTotalAmt.SetBinding(NumericEntry.NumberValueProperty, "PurchaseVoucher.total");
            eTotalAmt.SetBinding(NumericEntry.FormatStringProperty, "DecFormat");
            amountEntryLayout.Children.Add(eTotalAmt);
            amountLayout.Children.Add(amountEntryLayout);
            gMainLayout.Children.Add(amountLayout);

            // Total paid
            slTotalReceived = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0), IsVisible = false };
            Grid.SetRow(slTotalReceived, 2);
            slTotalReceived.Children.Add(new Label
            {
                Text = Translate("TotalPaidAmount"),
                Margin = new Thickness(3, 0, 0, 0),
                Style = GetStyle("TextStyle"),
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Red
            });
            var totalPaidEntryLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Style = GetStyle("entryLayoutPadding")
            };
            eTotalPaid = new NumericEntry
            {
                IsReadOnly = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Red,
                HorizontalTextAlignment = TextAlignment.End
            };
            eTotalPaid.SetBinding(NumericEntry.NumberValueProperty, "TotalPaidAmount");
            eTotalPaid.SetBinding(NumericEntry.FormatStringProperty, "DecFormat");
            totalPaidEntryLayout.Children.Add(eTotalPaid);
            totalPaidEntryLayout.Children.Add(new Label
            {
                Text = "Dis : ",
                Style = GetStyle("TextStyle"),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Red
            });
            lblTotalDis = new Label
            {
                Style = GetStyle("TextStyle"),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Red
            };
            lblTotalDis.SetBinding(Label.TextProperty, "TotalDiscountAmount");
            totalPaidEntryLayout.Children.Add(lblTotalDis);
            slTotalReceived.Children.Add(totalPaidEntryLayout);
            gMainLayout.Children.Add(slTotalReceived);

            // Discount
            slDiscount = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(slDiscount, 3);
            slDiscount.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleDiscount");
            slDiscount.Children.Add(new Label
            {
                Text = Translate("Discount"),
                Margin = new Thickness(3, 0, 0, 0),
                Style = GetStyle("TextStyle"),
                HorizontalTextAlignment = TextAlignment.Start
            });
            var discountEntryLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Style = GetStyle("entryLayoutPadding")
            };
            neDiscountAmount = new ValidationNumericEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 5, 0)
            };
            neDiscountAmount.SetBinding(ValidationNumericEntry.NumberValueProperty, "PurchaseVoucherCashReceive.discount");
            neDiscountAmount.SetBinding(ValidationNumericEntry.FormatStringProperty, "DecFormat");
            neDiscountAmount.NumberValueChanged += Discount_NumberValueChanged;
            discountEntryLayout.Children.Add(neDiscountAmount);
            var discountPercentLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };
            neDiscountPercent = new NumericEntry
            {
                WidthRequest = 100,
                VerticalOptions = LayoutOptions.Start
            };
            neDiscountPercent.SetBinding(NumericEntry.NumberValueProperty, "DiscountPercent");
            neDiscountPercent.SetBinding(NumericEntry.FormatStringProperty, "DecFormat");
            neDiscountPercent.NumberValueChanged += DiscountPercent_NumberValueChanged;
            discountPercentLayout.Children.Add(neDiscountPercent);
            discountPercentLayout.Children.Add(new Label
            {
                Text = "%",
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 2, 0)
            });
            discountEntryLayout.Children.Add(discountPercentLayout);
            slDiscount.Children.Add(discountEntryLayout);
            gMainLayout.Children.Add(slDiscount);

            // Payable
            slPayable = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0), IsVisible = false };
            Grid.SetRow(slPayable, 4);
            lblPayable = new Label
            {
                Margin = new Thickness(3, 0, 0, 0),
                Style = GetStyle("TextStyle"),
                HorizontalTextAlignment = TextAlignment.Start
            };
            slPayable.Children.Add(lblPayable);
            var payableEntryLayout = new StackLayout { Spacing = 0, Style = GetStyle("entryLayoutPadding") };
            eReceivable = new NumericEntry
            {
                IsReadOnly = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.End
            };
            eReceivable.SetBinding(NumericEntry.NumberValueProperty, "CashPayable");
            eReceivable.SetBinding(NumericEntry.FormatStringProperty, "DecFormat");
            payableEntryLayout.Children.Add(eReceivable);
            slPayable.Children.Add(payableEntryLayout);
            gMainLayout.Children.Add(slPayable);

            // Payment
            var paymentLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(paymentLayout, 6);
            paymentLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleGroup");
            lblPayment = new Label
            {
                Margin = new Thickness(3, 0, 0, 0),
                Style = GetStyle("TextStyle"),
                HorizontalTextAlignment = TextAlignment.Start
            };
            paymentLayout.Children.Add(lblPayment);
            var paymentEntryLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Style = GetStyle("entryLayoutPadding")
            };
            eReceive = new ValidationNumericEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            eReceive.SetBinding(ValidationNumericEntry.IsReadOnlyProperty, "IsPaid");
            eReceive.SetBinding(ValidationNumericEntry.NumberValueProperty, "PurchaseVoucherCashReceive.receive");
            eReceive.SetBinding(ValidationNumericEntry.FormatStringProperty, "DecFormat");
            eReceive.NumberValueChanged += Payment_NumberValueChanged;
            eReceive.SetValue(ValidationNumericEntry.HorizontalTextAlignmentProperty, TextAlignment.End);
            paymentEntryLayout.Children.Add(eReceive);
            var tickImage = new Image
            {
                Source = "tick.png",
                WidthRequest = 30,
                HeightRequest = 30,
                Margin = new Thickness(3, 1, 1, 1),
                VerticalOptions = LayoutOptions.Start
            };
            tickImage.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleCheckedImage");
            var tickTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tickTap.Tapped += TapGestureRecognizer_Tapped;
            tickImage.GestureRecognizers.Add(tickTap);
            paymentEntryLayout.Children.Add(tickImage);
            paymentLayout.Children.Add(paymentEntryLayout);
            gMainLayout.Children.Add(paymentLayout);

            // Balance
            var balanceLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(balanceLayout, 7);
            balanceLayout.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleGroup");
            balanceLayout.Children.Add(new Label
            {
                Text = Translate("Balance"),
                Margin = new Thickness(3, 0, 0, 0),
                Style = GetStyle("TextStyle"),
                HorizontalTextAlignment = TextAlignment.Start
            });
            var balanceEntryLayout = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
                Style = GetStyle("entryLayoutPadding")
            };
            eBalance = new NumericEntry
            {
                IsReadOnly = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.End
            };
            eBalance.SetBinding(NumericEntry.NumberValueProperty, "CurrentBalance");
            eBalance.SetBinding(NumericEntry.FormatStringProperty, "DecFormat");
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

            var bottomLine = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Color = Color.LightGray
            };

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
            btnSavePrint = new MyButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Style = GetStyle("SaveButton"),
                Text = Translate("SavePrint")
            };
            btnSavePrint.Clicked += SavePrint_Clicked;
            btnSavePrint.SetBinding(VisualElement.IsEnabledProperty, "IsEnableSaveBtn");
            buttonLayout.Children.Add(btnSavePrint);

            var frameLayout = new StackLayout { Padding = new Thickness(0) };
            frameLayout.Children.Add(headerLayout);
            frameLayout.Children.Add(topLine);
            frameLayout.Children.Add(bodyLayout);
            frameLayout.Children.Add(bottomLine);
            frameLayout.Children.Add(buttonLayout);

            var frame = new Frame
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(0),
                Margin = new Thickness(20),
                Content = frameLayout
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

        private static Style GetStyle(string key)
        {
            // The resource indexer throws for a missing key, so every style name used above must
            // exist in the application resources.
            return (Style)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // Passes a null service provider, so the lookup depends only on the key.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
