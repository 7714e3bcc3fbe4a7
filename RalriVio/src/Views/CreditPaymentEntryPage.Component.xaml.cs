/*
 * Builds the credit payment page in code: toolbar items, a two-column form and a credit voucher
 * list, each bound by property path to the page's binding context. InitializeComponent assigns
 * every field, so it must run before anything reads them; the detail list, exchange rate, credit
 * note and read-only date sections start hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class CreditPaymentEntryPage : ContentPage
    {
        ContentPage @this;
        Grid UpperLayout;
        StackLayout binableLayout;
        StackLayout bodyLayout;
        Button btnCashReceive;
        DatePicker dpReceiveDate;
        Entry eCurrencyName;
        Entry eCustomerName;
        StackLayout headerLayout;
        Controls.NumericEntry neReceive;
        Controls.PopupPicker ppAccount;
        Controls.MyPicker ppCurrency;
        StackLayout slAccount;
        StackLayout slBalanceUpdate;
        StackLayout slCreditNoteRefId;
        StackLayout slDetailList;
        StackLayout slEditableDate;
        StackLayout slExchangeRate;
        Grid slLeft;
        Grid slMainLayout;
        StackLayout slReadOnlyDate;
        Grid slRight;
        Controls.HideableToolbarItem tbiCreditNote;
        Controls.HideableToolbarItem tbiDelete;
        Controls.HideableToolbarItem tbiPreview;
        Controls.HideableToolbarItem tbiPrint;
        Controls.HideableToolbarItem tbiPrintedview;
        Controls.HideableToolbarItem tbiSave;
        TimePicker tpReceiveDate;
        Label lblReceiveNo;
        Label lblReceive;

        /// <summary>
        /// Each child gets its row through Grid.SetRow before it is added, so slLeft needs seven
        /// auto rows (0 to 6) and slRight needs three. Secondary toolbar items share
        /// SecondaryToolbarCommand and differ only by their parameter string.
        /// </summary>
        private void InitializeComponent()
        {
            @this = this;
            Title = Localize("Title");

            tbiSave = new Controls.HideableToolbarItem();
            tbiSave.Text = Localize("Save");
            tbiSave.Order = ToolbarItemOrder.Primary;
            tbiSave.Priority = 0;
            tbiSave.IconImageSource = "save.png";
            tbiSave.Clicked += Save_Clicked;
            tbiSave.FormParent = this;
            tbiSave.SetBinding(Controls.HideableToolbarItem.IsVisibleProperty, "IsShowSave");
            ToolbarItems.Add(tbiSave);

            tbiCreditNote = new Controls.HideableToolbarItem();
            tbiCreditNote.Text = Localize("Save");
            tbiCreditNote.Order = ToolbarItemOrder.Primary;
            tbiCreditNote.Priority = 1;
            tbiCreditNote.IconImageSource = "cashreceipt_cnote.png";
            tbiCreditNote.Clicked += CreditNote_Clicked;
            tbiCreditNote.FormParent = this;
            tbiCreditNote.SetBinding(Controls.HideableToolbarItem.IsVisibleProperty, "IsShowCreditNote");
            ToolbarItems.Add(tbiCreditNote);

            tbiPrint = new Controls.HideableToolbarItem();
            tbiPrint.Text = Localize("Print");
            tbiPrint.Order = ToolbarItemOrder.Secondary;
            tbiPrint.Priority = 2;
            tbiPrint.SetBinding(MenuItem.CommandProperty, "SecondaryToolbarCommand");
            tbiPrint.SetValue(MenuItem.CommandParameterProperty, "print");
            tbiPrint.FormParent = this;
            tbiPrint.SetBinding(Controls.HideableToolbarItem.IsVisibleProperty, "IsShowPrint");
            ToolbarItems.Add(tbiPrint);

            tbiPreview = new Controls.HideableToolbarItem();
            tbiPreview.Text = Localize("PrintPreview");
            tbiPreview.Order = ToolbarItemOrder.Secondary;
            tbiPreview.Priority = 3;
            tbiPreview.SetBinding(MenuItem.CommandProperty, "SecondaryToolbarCommand");
            tbiPreview.SetValue(MenuItem.CommandParameterProperty, "preview");
            tbiPreview.FormParent = this;
            tbiPreview.SetBinding(Controls.HideableToolbarItem.IsVisibleProperty, "IsShowPrint");
            ToolbarItems.Add(tbiPreview);

            tbiPrintedview = new Controls.HideableToolbarItem();
            tbiPrintedview.Text = Localize("PrintedView");
            tbiPrintedview.Order = ToolbarItemOrder.Secondary;
            tbiPrintedview.Priority = 4;
            tbiPrintedview.SetBinding(MenuItem.CommandProperty, "SecondaryToolbarCommand");
            tbiPrintedview.SetValue(MenuItem.CommandParameterProperty, "printed");
            tbiPrintedview.FormParent = this;
            tbiPrintedview.SetBinding(Controls.HideableToolbarItem.IsVisibleProperty, "IsShowPrint");
            ToolbarItems.Add(tbiPrintedview);

            tbiDelete = new Controls.HideableToolbarItem();
            tbiDelete.Text = Localize("Delete");
            tbiDelete.Order = ToolbarItemOrder.Secondary;
            tbiDelete.Priority = 5;
            tbiDelete.SetBinding(MenuItem.CommandProperty, "SecondaryToolbarCommand");
            tbiDelete.SetValue(MenuItem.CommandParameterProperty, "delete");
            tbiDelete.FormParent = this;
            tbiDelete.SetBinding(Controls.HideableToolbarItem.IsVisibleProperty, "IsShowDelete");
            ToolbarItems.Add(tbiDelete);

            btnCashReceive = new Button();
            btnCashReceive.Margin = new Thickness(0, 10, 0, 0);
            btnCashReceive.Text = Localize("CashReceive");
            btnCashReceive.Style = ResourceStyle("CustomButton");
            btnCashReceive.IsVisible = false;
            btnCashReceive.HorizontalOptions = LayoutOptions.CenterAndExpand;
            btnCashReceive.Clicked += CashReceive_Clicked;

            // Left column: receipt number, customer, currency, rate, credit note, amounts
            var receiveNoLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            Grid.SetRow(receiveNoLayout, 0);
            lblReceiveNo = CreateFieldLabel("CashReceiptNo");
            receiveNoLayout.Children.Add(lblReceiveNo);
            var eReceiveNo = new Entry { IsReadOnly = true, TextColor = Color.Gray };
            eReceiveNo.SetBinding(Entry.TextProperty, "SaleCashReceive.cash_receive_ref_id");
            receiveNoLayout.Children.Add(eReceiveNo);

            var customerLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(customerLayout, 1);
            customerLayout.Children.Add(CreateFieldLabel("Customer"));
            eCustomerName = new Entry { IsReadOnly = true, TextColor = Color.Gray };
            eCustomerName.SetBinding(Entry.TextProperty, "SaleCashReceive.sale_customer.name");
            customerLayout.Children.Add(eCustomerName);

            var currencyLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(currencyLayout, 2);
            currencyLayout.Children.Add(CreateFieldLabel("Currency"));
            eCurrencyName = new Entry { IsReadOnly = true, TextColor = Color.Gray, IsVisible = false };
            eCurrencyName.SetBinding(Entry.TextProperty, "SaleCashReceive.currency.curr_name");
            currencyLayout.Children.Add(eCurrencyName);
            ppCurrency = new Controls.MyPicker();
            ppCurrency.IsVisible = false;
            ppCurrency.SetValue(Controls.MyPicker.DisplayMemberProperty, "curr_name");
            ppCurrency.SetBinding(Controls.MyPicker.ItemsSourceProperty, "DataCurrencyList");
            ppCurrency.SetBinding(Controls.MyPicker.SelectedItemProperty, "SaleCashReceive.currency");
            ppCurrency.SelectionChanged += PpCurrency_SelectionChanged;
            currencyLayout.Children.Add(ppCurrency);

            slExchangeRate = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0), IsVisible = false };
            Grid.SetRow(slExchangeRate, 3);
            slExchangeRate.Children.Add(CreateFieldLabel("ExchangeRate"));
            var neExchangeRate = new Controls.NumericEntry { HorizontalTextAlignment = TextAlignment.End };
            neExchangeRate.SetBinding(Controls.NumericEntry.NumberValueProperty, "SaleCashReceive.curr_rate");
            neExchangeRate.SetBinding(Controls.NumericEntry.FormatStringProperty, "DecFormatBySelectedCurr");
            slExchangeRate.Children.Add(neExchangeRate);

            slCreditNoteRefId = new StackLayout { Spacing = 0, IsVisible = false, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(slCreditNoteRefId, 4);
            slCreditNoteRefId.Children.Add(CreateFieldLabel("CreditNoteId"));
            var eCreditNoteRefId = new Entry { IsReadOnly = true, TextColor = Color.Gray };
            eCreditNoteRefId.SetBinding(Entry.TextProperty, "SaleCashReceive.cnote_ref_id");
            slCreditNoteRefId.Children.Add(eCreditNoteRefId);

            var receiveLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(receiveLayout, 5);
            lblReceive = CreateFieldLabel("Receive");
            receiveLayout.Children.Add(lblReceive);
            neReceive = new Controls.NumericEntry { HorizontalTextAlignment = TextAlignment.End };
            neReceive.SetBinding(Controls.NumericEntry.NumberValueProperty, "SaleCashReceive.receive_amount");
            neReceive.SetBinding(Controls.NumericEntry.FormatStringProperty, "DecFormatBySelectedCurr");
            neReceive.Unfocused += ReceiveAmount_Unfocused;
            neReceive.HorizontalOptions = LayoutOptions.FillAndExpand;
            neReceive.VerticalOptions = LayoutOptions.FillAndExpand;
            receiveLayout.Children.Add(neReceive);

            slBalanceUpdate = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(slBalanceUpdate, 6);
            slBalanceUpdate.Children.Add(CreateFieldLabel("BalanceUpdate"));
            var neBalance = new Controls.NumericEntry { IsReadOnly = true };
            neBalance.SetBinding(Controls.NumericEntry.NumberValueProperty, "CurrentBalance");
            neBalance.SetBinding(Controls.NumericEntry.FormatStringProperty, "DecFormatBySelectedCurr");
            neBalance.HorizontalTextAlignment = TextAlignment.End;
            neBalance.TextColor = Color.Gray;
            slBalanceUpdate.Children.Add(neBalance);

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
            slLeft.Children.Add(receiveNoLayout);
            slLeft.Children.Add(customerLayout);
            slLeft.Children.Add(currencyLayout);
            slLeft.Children.Add(slExchangeRate);
            slLeft.Children.Add(slCreditNoteRefId);
            slLeft.Children.Add(receiveLayout);
            slLeft.Children.Add(slBalanceUpdate);

            // Right column: date, account, remark
            var dateLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            Grid.SetRow(dateLayout, 0);
            dateLayout.Children.Add(CreateFieldLabel("Date"));

            slEditableDate = new StackLayout { Orientation = StackOrientation.Horizontal };
            dpReceiveDate = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand };
            dpReceiveDate.SetBinding(DatePicker.DateProperty, "SaleCashReceive.receive_date.Date");
            slEditableDate.Children.Add(dpReceiveDate);
            tpReceiveDate = new TimePicker();
            tpReceiveDate.Format = "h:mm tt";
            tpReceiveDate.FontSize = 15;
            tpReceiveDate.HorizontalOptions = LayoutOptions.FillAndExpand;
            tpReceiveDate.SetBinding(TimePicker.TimeProperty, "SaleCashReceive.receive_date.TimeOfDay");
            slEditableDate.Children.Add(tpReceiveDate);
            dateLayout.Children.Add(slEditableDate);

            slReadOnlyDate = new StackLayout { IsVisible = false };
            var dtvReceiveDate = new Controls.DateTimeView { HorizontalOptions = LayoutOptions.FillAndExpand };
            dtvReceiveDate.SetBinding(Controls.DateTimeView.DateProperty, "SaleCashReceive.receive_date.Date");
            dtvReceiveDate.SetValue(Controls.DateTimeView.IsDateTimeProperty, true);
            dtvReceiveDate.SetValue(Controls.DateTimeView.IsJustLabelProperty, false);
            dtvReceiveDate.SetValue(Controls.DateTimeView.TextColorProperty, Color.Gray);
            slReadOnlyDate.Children.Add(dtvReceiveDate);
            dateLayout.Children.Add(slReadOnlyDate);

            slAccount = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(slAccount, 1);
            slAccount.Children.Add(CreateFieldLabel("Account"));
            ppAccount = new Controls.PopupPicker();
            ppAccount.SetValue(Controls.PopupPicker.DisplayMemberProperty, "acc_name");
            ppAccount.SetBinding(Controls.PopupPicker.ItemsSourceProperty, "DataAccountList");
            ppAccount.SetBinding(Controls.PopupPicker.SelectedItemProperty, "SaleCashReceive.account");
            ppAccount.TitleName = Localize("Account");
            slAccount.Children.Add(ppAccount);

            var remarkLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0, 10, 0, 0) };
            Grid.SetRow(remarkLayout, 2);
            remarkLayout.Children.Add(CreateFieldLabel("Remark"));
            var eRemark = new Entry();
            eRemark.SetBinding(Entry.TextProperty, "SaleCashReceive.remark");
            remarkLayout.Children.Add(eRemark);

            slRight = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            for (int i = 0; i < 3; i++)
            {
                slRight.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            slRight.Children.Add(dateLayout);
            slRight.Children.Add(slAccount);
            slRight.Children.Add(remarkLayout);

            UpperLayout = new Grid
            {
                RowSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(UpperLayout, 0);
            UpperLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            UpperLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            UpperLayout.Children.Add(slLeft);
            UpperLayout.Children.Add(slRight);

            // Detail list of credit vouchers
            headerLayout = new StackLayout { Spacing = 0, Margin = new Thickness(0) };
            headerLayout.SetBinding(VisualElement.IsVisibleProperty, "IsShowListHeader");

            binableLayout = new StackLayout();
            binableLayout.SetBinding(BindableLayout.ItemsSourceProperty, "CreditVouchers");

            bodyLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
            bodyLayout.Children.Add(binableLayout);

            slDetailList = new StackLayout
            {
                IsVisible = false,
                Spacing = 0,
                Padding = new Thickness(0, 15, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(slDetailList, 1);
            slDetailList.Children.Add(headerLayout);
            slDetailList.Children.Add(bodyLayout);

            slMainLayout = new Grid
            {
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            slMainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            slMainLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            slMainLayout.Children.Add(UpperLayout);
            slMainLayout.Children.Add(slDetailList);

            var scrollLayout = new StackLayout { Padding = new Thickness(0), Spacing = 0 };
            scrollLayout.Children.Add(btnCashReceive);
            scrollLayout.Children.Add(slMainLayout);

            var scrollView = new ScrollView { Content = scrollLayout };

            var rootLayout = new StackLayout();
            rootLayout.Children.Add(scrollView);

            Content = rootLayout;
        }

        private static Label CreateFieldLabel(string key)
        {
            return new Label
            {
                Text = Localize(key),
                Style = ResourceStyle("fLabel")
            };
        }

        private static string Localize(string key)
        {
            // Runs the XAML translate extension from code, passing no service provider.
            return (string)new Helpers.TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static Style ResourceStyle(string key)
        {
            return (Style)Application.Current.Resources[key];
        }
    }
}
