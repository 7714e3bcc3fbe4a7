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
using RalriVio.ViewModels.Purchase;
using RalriVio.Controls;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PurchasePaymentDetailPage : PopupPage
    {
        private PurchasePaymentDetailPageVM _viewModel;
        SaleInvoiceDetailVM pay;
        private List<PopupPickerItem> _paymentList;
        PopupPickerItem selectedItem;

        private Grid gMainLayout;
        private PopupPicker ppAccount;
        private NumericEntry eTotalAmt;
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

        public bool isCheckCahsPayable = true;
        public PurchasePaymentDetailPage(SaleInvoiceDetailVM payment, List<PopupPickerItem> paymentList)
        {
            try
            {
                InitializeComponent();
                pay = payment;
                _paymentList = paymentList;
                _viewModel = new PurchasePaymentDetailPageVM(payment);
                this.BindingContext = _viewModel;
                // The grid binds to the cash item, while the rest of the page binds to the view
                // model.
                gMainLayout.BindingContext = _viewModel.CashItem;

                // This is an exact name match used only to narrow the account list. The layout
                // choice below matches case-insensitively on a substring.
                bool is_cash_voucher = payment.PVCSCollection.Name == AppSettingName.CashVoucherName;

                // A cash voucher may only pick accounts whose description mentions cash or the
                // cash voucher name.
                ppAccount.ItemsSource = is_cash_voucher ? _paymentList.Where(x => x.desp.Contains(AppSettingName.CashName) || x.desp.Contains(AppSettingName.CashVoucherName)).ToList() : _paymentList;
                // With no account on the payment, the first listed item is preselected. Otherwise
                // the item with the matching uid is preselected, or none if no item matches.
                ppAccount.SelectedItem = payment.account == null ? ppAccount.FirstItem : _paymentList.FirstOrDefault(x => x.uid == payment.account.uid);

                // Cash vouchers hide the total-paid row and the payable label and use the receive
                // title. Other vouchers show them and recompute balances.
                if (payment.PVCSCollection != null && payment.PVCSCollection.Name != null
                    && payment.PVCSCollection.Name.ToLower().Contains(AppSettingName.CashVoucherName))
                {
                    isCheckCahsPayable = true;
                    slTotalReceived.IsVisible = false;
                    lblPayable.IsVisible = false;
                    lblPayment.Text = AppSettingName.ReceiveTitle;

                    // When nothing is recorded as payable yet, the amount received is prefilled
                    // with the receivable figure.
                    if (payment.cash_payable == 0)
                        eReceive.NumberValue = eReceivable.NumberValue;
                }
                else
                {
                    isCheckCahsPayable = false;
                    slTotalReceived.IsVisible = true;
                    lblPayable.IsVisible = true;
                    lblPayment.Text = AppSettingName.PaymentPaidTitle;
                    setCurrentBalance();
                }
            }
            catch (Exception ex)
            {
                App.DisplayAlertMessage(ex.Message);
            }
        }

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
            // The resource dictionary indexer throws when the key is absent, so every style key
            // used must exist in the app resources.
            return (Style)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            // The extension is called directly with no service provider to get the localized
            // string for a key.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private void CloseImage_Tapped(object sender, EventArgs e)
        {
            this.Navigation.PopPopupAsync();
        }
        private void DiscountPercent_NumberValueChanged(object sender, decimal e)
        {
            recalTotalAmount();
        }

        private void Discount_NumberValueChanged(object sender, decimal e)
        {
            recalTotalAmount();
        }

        /// <summary>
        /// Only a PopupPickerItem selection updates the account. Any other value leaves both the
        /// account and selectedItem unchanged apart from the null.
        /// </summary>
        private void PopupPicker_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            selectedItem = ppAccount.SelectedItem as PopupPickerItem;
            if (selectedItem != null)
            {
                _viewModel.CashItem.account = new SetupCore.PropertySetup { uid = selectedItem.uid, num = selectedItem.num, desp = selectedItem.desp };
            }

        }

        private void Save_Clicked(object sender, EventArgs e)
        {
            try
            {
                Save(false);
            }
            catch (Exception ex)
            {
                App.DisplayAlertMessage(ex.Message);
            }
        }

        private void SavePrint_Clicked(object sender, EventArgs e)
        {
            try
            {
                Save(true);
            }
            catch (Exception ex)
            {
                App.DisplayAlertMessage(ex.Message);
            }
        }

        /// <summary>
        /// Checks run in order, and the first failure alerts and returns without saving. The
        /// account, voucher name and received amount are checked before the total-change check.
        /// </summary>
        void Save(bool isMultiPrint)
        {
            try
            {
                if (selectedItem == null)
                {
                    ppAccount.AlertMessageAndVibrate(AppMessages.EmptyAcc);
                    return;
                }

                if (neDiscountAmount == null)
                {
                    neDiscountAmount.AlertMessageAndVibrate(AppMessages.EmptyDiscount);
                    return;
                }
                if (neDiscountPercent == null)
                {
                    neDiscountPercent.AlertMessageAndVibrate(AppMessages.EmptyDiscountPer);
                    return;
                }

                // An empty collection name opens the login modal on a background task and leaves
                // the voucher unsaved.
                if (string.IsNullOrEmpty(pay.PVCSCollection.Name))
                {
                    Task.Run(async () =>
                    {
                        await UserDialogsExtension.OpenLoginModel();
                    });
                    return;
                }
                else if (!string.IsNullOrEmpty(pay.PVCSCollection.Name) && pay.PVCSCollection.Name.ToLower().Contains(AppSettingName.CashVoucherName))
                {
                    // The receive text is compared as a string, so "0" and empty both count as
                    // nothing received.
                    if (_viewModel.CashItem.receive == "0" || string.IsNullOrEmpty(_viewModel.CashItem.receive))
                    {
                        eReceive.AlertMessageAndVibrate(AppMessages.EmptyNumber);
                        return;
                    }

                    // With nothing payable, the received amount is taken from the receivable
                    // figure before saving.
                    if (_viewModel.CashPayable == 0)
                    {
                        eReceive.NumberValue = eReceivable.NumberValue;
                    }
                }
                else
                {
                    if (_viewModel.CashItems[0].receive == "0" || string.IsNullOrEmpty(_viewModel.CashItem.receive))
                    {
                        eReceive.AlertMessageAndVibrate(AppMessages.EmptyNumber);
                        return;
                    }
                }
                //check send voucher
                foreach (var sendVoucherItem in App.ParentMenuPage.saleVM.SaleStockIssueVM.SaleStockIssueListVM)
                {
                    if (sendVoucherItem.Vouchercode == pay.Vouchercode)
                        if (sendVoucherItem.TotalAmount != _viewModel.Total)
                        {
                            DependencyService.Get<IPlatformSpecificService>().NoBackAlertMessage("Total amount has been changed!", () =>
                            {
                                _ = Navigation.PopPopupAsync();
                                return;
                            });
                        }
                }
            }
            catch (Exception ex)
            {
                App.ShowAlertMessage(ex.Message);
                return;
            }

            // Both buttons are disabled before the close starts, so a second tap cannot start
            // another save.
            btnSavePrint.IsEnabled = false;
            btnSave.IsEnabled = false;

            // The account is rebuilt from the picker choice, so the saved voucher carries the
            // account picked last.
            _viewModel.CashItem.account = new SetupCore.PropertySetup { uid = selectedItem.uid, num = selectedItem.num, desp = selectedItem.desp };
            _viewModel.SaleInvoiceClose(isMultiPrint);
        }

        /// <summary>
        /// The buttons are enabled only for an amount above 0.
        /// </summary>
        private void eReceive_Completed(object sender, EventArgs e)
        {
            try
            {
                if ((eReceive.Number != null || eReceive.Number != 0) && eReceive.Number > 0)
                {
                    btnSave.IsEnabled = true;
                    btnSavePrint.IsEnabled = true;
                }
                else
                {
                    btnSave.IsEnabled = false;
                    btnSavePrint.IsEnabled = false;
                }

            }
            catch (Exception ex)
            {

            }
        }
        private void ADJTapped(object sender, EventArgs e)
        {
            _viewModel.IsVisibleCheckedADJ = !_viewModel.IsVisibleCheckedADJ;
        }
        /// <summary>
        /// Toggles pay-in-full. It does nothing while the amount field is read-only. It fills the
        /// amount only when the amount is 0 and an item still has something payable.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (eReceive.IsReadOnly) return;

            _viewModel.IsVisibleCheckedImage = !_viewModel.IsVisibleCheckedImage;

            foreach (CashPaymentItem item in _viewModel.CashItem.CashItemList)
            {
                item.IsVisibleChecked = _viewModel.IsVisibleCheckedImage;
            }

            if (_viewModel.IsVisibleCheckedImage)
            {
                foreach (CashPaymentItem item in _viewModel.CashItem.CashItemList)
                {
                    if (eReceive.NumberValue == 0 && eReceive.NumberValue < _viewModel.Total && item.CashPayable > 0)
                    {
                        // Example: item payable 1500 with total 1000 gives an excess of 500.
                        // Payable drops to 1000, Receive becomes 0 and the amount field becomes
                        // 1000.
                        if (item.CashPayable >= _viewModel.Total)
                        {
                            decimal payable =  (item.CashPayable < _viewModel.Total) ? 0 : item.CashPayable - _viewModel.Total;
                            _viewModel.CashItem.CashPayable= _viewModel.CashItem.CashPayable - payable;
                            item.CashPayable = item.CashPayable - payable;
                            item.Receive = (item.CashPayable >= _viewModel.Total) ? item.CashPayable - _viewModel.Total : 0;
                            eReceive.NumberValue= _viewModel.Total;

                            // A negative payable here resets the amount, payable and receive
                            // values to 0.
                            if (_viewModel.CashPayable < 0)
                            {
                                eReceive.NumberValue = _viewModel.CashItem.CashPayable = 0;
                                item.CashPayable = item.Receive = 0;
                            }
                        }
                        else
                        {
                            // When the item owes less than the total, the full item payable is
                            // received and the balance shows 0.
                            eReceive.NumberValue = item.Receive = item.CashPayable;
                            eBalance.NumberValue = 0;
                        }
                    }
                }
            }

            EnableSaveButton();
        }
        /// <summary>
        /// Both buttons start enabled. They are disabled only when the bound receive text is empty
        /// or "0" while the balance and the entered amount are both above 0.
        /// </summary>
        void EnableSaveButton()
        {
            btnSave.IsEnabled = true;
            btnSavePrint.IsEnabled = true;

            if ((_viewModel.CashItem.receive == "0" || string.IsNullOrEmpty(_viewModel.CashItem.receive)) && eBalance.NumberValue > 0 && eReceive.NumberValue > 0)
            {
                btnSave.IsEnabled = false;
                btnSavePrint.IsEnabled = false;
            }
        }

        /// <summary>
        /// Caps each item's balance at its payable amount. The binding context is then reassigned
        /// so the grid reads the updated items.
        /// </summary>
        private void setCurrentBalance()
        {
            try
            {
                foreach (CashPaymentItem item in _viewModel.CashItem.CashItemList)
                        item.CashBalance = (item.CashBalance > item.CashPayable) ? item.CashPayable : item.CashBalance;
                gMainLayout.BindingContext = _viewModel.CashItem;


                EnableSaveButton();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Recomputes the voucher net total from the discount fields. A failed parse leaves that
        /// value at 0. A percentage above 0 overrides any typed amount. Example: total 1250 at 10%
        /// gives a discount of 125 and a net of 1125.
        /// </summary>
        void recalTotalAmount()
        {
            decimal disc_per = 0, disc_amt = 0;
            decimal total_amt = 0;

            Decimal.TryParse(neDiscountPercent.Text, out disc_per);
            Decimal.TryParse(neDiscountAmount.Text, out disc_amt);

            _viewModel.CashItem.total = App.ParentMenuPage.saleVM.SaleInvoiceDetailVM.total;
            // The absolute value is used, so a negative voucher total is discounted like a
            // positive one.
            total_amt = Math.Abs(pay.total);
            // The raw entries are stored before the percentage is converted, so the stored
            // discount is the typed amount, not the derived one.
            _viewModel.CashItem.discountpercent = disc_per;
            _viewModel.CashItem.discount = disc_amt;

            if (disc_per > 0)
            {
                // Math.Round with no mode rounds half to even, so a discount of 12.5 becomes 12
                // and 13.5 becomes 14.
                disc_amt = total_amt * (disc_per * 0.01M);
                disc_amt = Math.Round(disc_amt, 0);
            }

            total_amt -= disc_amt;
            _viewModel.CashItem.totalamount = total_amt;
        }
    }
}
