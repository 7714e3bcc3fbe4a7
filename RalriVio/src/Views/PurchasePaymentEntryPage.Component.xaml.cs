/*
 * Builds the purchase payment entry page in code rather than XAML. Toolbar items, the two-column
 * form and a voucher list are created in one pass and bound by path to the page's binding context,
 * mostly under PurchaseCashPaid. Visible text comes from translation keys. Styles are looked up
 * first in the page's resources, then in the application's. The cash receive button, the currency
 * controls, the exchange rate, the read-only date and the voucher list all start hidden.
 */
using RalriVio.Controls;
using RalriVio.Helpers;
using RalriVio.ViewModels;
using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class PurchasePaymentEntryPage : ContentPage
    {
        private PurchasePaymentEntryPage @this;
        private HideableToolbarItem tbiSave;
        private HideableToolbarItem tbiPrint;
        private HideableToolbarItem tbiPreview;
        private HideableToolbarItem tbiDelete;
        private Grid slMainLayout;
        private Grid UpperLayout;
        private Grid slLeft;
        private Grid slRight;
        private Label lblReceiveNo;
        private Entry eCustomerName;
        private StackLayout slExchangeRate;
        private MyPicker ppCurrency;
        private Entry eCurrencyName;
        private StackLayout slAccount;
        private PopupPicker ppAccount;
        private Label lblReceive;
        private NumericEntry neReceive;
        private StackLayout slEditableDate;
        private DatePicker dpReceiveDate;
        private TimePicker tpReceiveDate;
        /// <summary>
        /// Read-only view of paid_date, kept hidden beside slEditableDate.
        /// </summary>
        private StackLayout slReadOnlyDate;
        private ValidationEditor veRemark;
        private Button btnCashReceive;
        private StackLayout slBalanceUpdate;
        private StackLayout slDetailList;
        private StackLayout headerLayout;
        private StackLayout bodyLayout;
        private StackLayout binableLayout;

        /// <summary>
        /// Print, preview and delete all bind to SecondaryToolbarCommand and differ only in their
        /// CommandParameter strings. Save is handled by Save_Clicked instead.
        /// </summary>
        private void InitializeComponent()
        {
            @this = this;
            Title = Translate("Title");

            tbiSave = new HideableToolbarItem();
            tbiSave.Text = Translate("Save");
            tbiSave.Order = ToolbarItemOrder.Primary;
            tbiSave.Priority = 0;
            tbiSave.IconImageSource = ImageSource.FromFile("save.png");
            tbiSave.Clicked += Save_Clicked;
            tbiSave.FormParent = this;
            tbiSave.SetBinding(HideableToolbarItem.IsVisibleProperty, "IsShowSave");
            ToolbarItems.Add(tbiSave);

            tbiPrint = new HideableToolbarItem();
            tbiPrint.Text = Translate("Print");
            tbiPrint.Order = ToolbarItemOrder.Secondary;
            tbiPrint.Priority = 1;
            tbiPrint.SetBinding(MenuItem.CommandProperty, "SecondaryToolbarCommand");
            tbiPrint.CommandParameter = "print";
            tbiPrint.FormParent = this;
            tbiPrint.SetBinding(HideableToolbarItem.IsVisibleProperty, "IsShowPrint");
            ToolbarItems.Add(tbiPrint);

            tbiPreview = new HideableToolbarItem();
            tbiPreview.Text = Translate("PrintPreview");
            tbiPreview.Order = ToolbarItemOrder.Secondary;
            tbiPreview.Priority = 2;
            tbiPreview.SetBinding(MenuItem.CommandProperty, "SecondaryToolbarCommand");
            tbiPreview.CommandParameter = "preview";
            tbiPreview.FormParent = this;
            tbiPreview.SetBinding(HideableToolbarItem.IsVisibleProperty, "IsShowPrint");
            ToolbarItems.Add(tbiPreview);

            tbiDelete = new HideableToolbarItem();
            tbiDelete.Text = Translate("Delete");
            tbiDelete.Order = ToolbarItemOrder.Secondary;
            tbiDelete.Priority = 3;
            tbiDelete.SetBinding(MenuItem.CommandProperty, "SecondaryToolbarCommand");
            tbiDelete.CommandParameter = "delete";
            tbiDelete.FormParent = this;
            tbiDelete.SetBinding(HideableToolbarItem.IsVisibleProperty, "IsShowDelete");
            ToolbarItems.Add(tbiDelete);

            var contentLayout = new StackLayout
            {
                Padding = new Thickness(0),
                Spacing = 0
            };

            btnCashReceive = new Button
            {
                Margin = new Thickness(0, 10, 0, 0),
                Text = Translate("CashReceive"),
                Style = FindStyle("CustomButton"),
                IsVisible = false,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            btnCashReceive.Clicked += CashReceive_Clicked;
            contentLayout.Children.Add(btnCashReceive);

            slMainLayout = new Grid
            {
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            slMainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            slMainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            UpperLayout = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(UpperLayout, 0);
            UpperLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            UpperLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Left column: payment number, supplier, currency and amounts
            slLeft = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            for (int i = 0; i < 7; i++)
            {
                slLeft.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            var paymentNoLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            Grid.SetRow(paymentNoLayout, 0);
            lblReceiveNo = CreateFieldLabel("PaymentNo");
            paymentNoLayout.Children.Add(lblReceiveNo);
            var paymentNoEntry = new Entry { IsReadOnly = true };
            paymentNoEntry.SetBinding(Entry.TextProperty, "PurchaseCashPaid.cash_paid_ref_id");
            paymentNoEntry.TextColor = Color.Gray;
            paymentNoLayout.Children.Add(paymentNoEntry);
            slLeft.Children.Add(paymentNoLayout);

            var supplierLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(supplierLayout, 1);
            supplierLayout.Children.Add(CreateFieldLabel("Supplier"));
            eCustomerName = new Entry { IsReadOnly = true };
            eCustomerName.SetBinding(Entry.TextProperty, "PurchaseCashPaid.supplier.name");
            eCustomerName.TextColor = Color.Gray;
            supplierLayout.Children.Add(eCustomerName);
            slLeft.Children.Add(supplierLayout);

            var currencyLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(currencyLayout, 2);
            currencyLayout.Children.Add(CreateFieldLabel("Currency"));
            eCurrencyName = new Entry { IsReadOnly = true };
            eCurrencyName.SetBinding(Entry.TextProperty, "PurchaseCashPaid.currency.curr_name");
            eCurrencyName.TextColor = Color.Gray;
            eCurrencyName.IsVisible = false;
            currencyLayout.Children.Add(eCurrencyName);
            ppCurrency = new MyPicker { IsVisible = false };
            ppCurrency.SetValue(MyPicker.DisplayMemberProperty, "curr_name");
            ppCurrency.SetBinding(MyPicker.ItemsSourceProperty, "DataCurrencyList");
            ppCurrency.SetBinding(MyPicker.SelectedItemProperty, "PurchaseCashPaid.currency");
            ppCurrency.SelectionChanged += PpCurrency_SelectionChanged;
            currencyLayout.Children.Add(ppCurrency);
            slLeft.Children.Add(currencyLayout);

            slExchangeRate = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0, 10, 0, 0),
                IsVisible = false
            };
            Grid.SetRow(slExchangeRate, 3);
            slExchangeRate.Children.Add(CreateFieldLabel("ExchangeRate"));
            var exchangeRateEntry = new NumericEntry { HorizontalTextAlignment = TextAlignment.End };
            exchangeRateEntry.SetBinding(NumericEntry.NumberValueProperty, "PurchaseCashPaid.curr_rate");
            exchangeRateEntry.SetBinding(NumericEntry.FormatStringProperty, "DecFormatBySelectedCurr");
            slExchangeRate.Children.Add(exchangeRateEntry);
            slLeft.Children.Add(slExchangeRate);

            var paidAmountLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(paidAmountLayout, 5);
            lblReceive = CreateFieldLabel("PurchasePayment");
            paidAmountLayout.Children.Add(lblReceive);
            neReceive = new NumericEntry { HorizontalTextAlignment = TextAlignment.End };
            neReceive.SetBinding(NumericEntry.NumberValueProperty, "PurchaseCashPaid.paid_amount");
            neReceive.SetBinding(NumericEntry.FormatStringProperty, "DecFormatBySelectedCurr");
            neReceive.NumberValueChanged += ReceiveAmount_Changed;
            neReceive.HorizontalOptions = LayoutOptions.FillAndExpand;
            neReceive.VerticalOptions = LayoutOptions.FillAndExpand;
            paidAmountLayout.Children.Add(neReceive);
            slLeft.Children.Add(paidAmountLayout);

            slBalanceUpdate = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(slBalanceUpdate, 6);
            slBalanceUpdate.Children.Add(CreateFieldLabel("BalanceUpdate"));
            var balanceEntry = new NumericEntry { IsReadOnly = true };
            balanceEntry.SetBinding(NumericEntry.NumberValueProperty, "CurrentBalance");
            balanceEntry.SetBinding(NumericEntry.FormatStringProperty, "DecFormatBySelectedCurr");
            balanceEntry.HorizontalTextAlignment = TextAlignment.End;
            balanceEntry.TextColor = Color.Gray;
            slBalanceUpdate.Children.Add(balanceEntry);
            slLeft.Children.Add(slBalanceUpdate);

            UpperLayout.Children.Add(slLeft);

            // Right column: date, account and remark
            slRight = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            slRight.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            slRight.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            slRight.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var dateLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            Grid.SetRow(dateLayout, 0);
            dateLayout.Children.Add(CreateFieldLabel("Date"));

            slEditableDate = new StackLayout { Orientation = StackOrientation.Horizontal };
            dpReceiveDate = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand };
            dpReceiveDate.SetBinding(DatePicker.DateProperty, "PurchaseCashPaid.paid_date.Date");
            slEditableDate.Children.Add(dpReceiveDate);
            tpReceiveDate = new TimePicker
            {
                Format = "h:mm tt",
                FontSize = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            tpReceiveDate.SetBinding(TimePicker.TimeProperty, "PurchaseCashPaid.paid_date.TimeOfDay");
            slEditableDate.Children.Add(tpReceiveDate);
            dateLayout.Children.Add(slEditableDate);

            slReadOnlyDate = new StackLayout { IsVisible = false };
            var readOnlyDateView = new DateTimeView { HorizontalOptions = LayoutOptions.FillAndExpand };
            readOnlyDateView.SetBinding(DateTimeView.DateProperty, "PurchaseCashPaid.paid_date");
            readOnlyDateView.SetValue(DateTimeView.IsDateTimeProperty, true);
            readOnlyDateView.SetValue(DateTimeView.IsJustLabelProperty, false);
            slReadOnlyDate.Children.Add(readOnlyDateView);
            dateLayout.Children.Add(slReadOnlyDate);
            slRight.Children.Add(dateLayout);

            slAccount = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(slAccount, 1);
            slAccount.Children.Add(CreateFieldLabel("Account"));
            ppAccount = new PopupPicker();
            ppAccount.SetValue(PopupPicker.DisplayMemberProperty, "acc_name");
            ppAccount.SetBinding(PopupPicker.ItemsSourceProperty, "DataAccountList");
            ppAccount.SetBinding(PopupPicker.SelectedItemProperty, "PurchaseCashPaid.account");
            ppAccount.TitleName = Translate("Account");
            slAccount.Children.Add(ppAccount);
            slRight.Children.Add(slAccount);

            var remarkLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(remarkLayout, 2);
            remarkLayout.Children.Add(CreateFieldLabel("Remark"));
            veRemark = new ValidationEditor();
            veRemark.SetBinding(ValidationEditor.TextProperty, "PurchaseCashPaid.remark");
            veRemark.HeightRequest = 100;
            remarkLayout.Children.Add(veRemark);
            slRight.Children.Add(remarkLayout);

            UpperLayout.Children.Add(slRight);
            slMainLayout.Children.Add(UpperLayout);

            // Voucher list
            slDetailList = new StackLayout
            {
                IsVisible = false,
                Spacing = 0,
                Padding = new Thickness(0, 15, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(slDetailList, 1);

            headerLayout = new StackLayout();
            headerLayout.SetBinding(VisualElement.IsVisibleProperty, "IsShowListHeader");
            headerLayout.Spacing = 0;
            headerLayout.Margin = new Thickness(0);
            slDetailList.Children.Add(headerLayout);

            bodyLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            binableLayout = new StackLayout();
            binableLayout.SetBinding(BindableLayout.ItemsSourceProperty, "CreditPurchaseVouchers");
            bodyLayout.Children.Add(binableLayout);
            slDetailList.Children.Add(bodyLayout);

            slMainLayout.Children.Add(slDetailList);
            contentLayout.Children.Add(slMainLayout);

            var scrollView = new ScrollView { Content = contentLayout };
            var rootLayout = new StackLayout();
            rootLayout.Children.Add(scrollView);
            Content = rootLayout;
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// A page-level style wins over an application style with the same key. When neither has
        /// the key, this returns null and the control keeps its default style.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object localValue))
            {
                return (Style)localValue;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
            {
                return (Style)appValue;
            }
            return null;
        }

        private Label CreateFieldLabel(string key)
        {
            return new Label
            {
                Text = Translate(key),
                Style = FindStyle("fLabel")
            };
        }
    }
}
