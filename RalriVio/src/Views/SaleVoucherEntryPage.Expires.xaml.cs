/*
 * Builds and drives the expiry-date section of the sale voucher entry page, plus the page's
 * lifecycle, back navigation and phone/tablet layout switching. InitializeExpireView generates one
 * editable row per entry in Expires, and each row has a date, a quantity, a picker icon and a
 * delete button. The picker icon opens a popup listing Item_Expire_Balances, which
 * GetExpireDateData fills from the server, and picking a balance writes its date and a quantity
 * back into that row's controls. The IsTapped flags are page fields that stop a second tap from
 * starting the same action while one is still running. IsExpireValid checks the rows against the
 * detail quantity, and the back handlers ask ConfirmVoucherSave before leaving.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using RalriVio.Views;
using RalriVio.Controls;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using RalriVio.Globals;
using System.Linq;
using RalriVio.Models;
using RalriVio.Resources;
using System.Threading.Tasks;
using SignaturePad.Forms;
using RalriVio.ViewModels;
using Model;
using Microsoft.AspNetCore.SignalR.Client;

namespace RalriVio.Views
{
    public partial class SaleVoucherEntryPage : ContentPage
    {
        #region Handlers
        /// <summary>
        /// Returns the whole expiry section: a header, a row list generated from Expires, and the
        /// two add buttons. It also stores the row list in the binableExpireLayout field.
        /// </summary>
        private StackLayout InitializeExpireView()
        {
            Label expdlabel = new Label { Text = AppResources.ExpireDates };
            expdlabel.Style = (Style)Application.Current.Resources["TextStyle"];
            BoxView expdlabelline = new BoxView { Color = Xamarin.Forms.Color.Black };
            expdlabelline.Style = (Style)Application.Current.Resources["LinkLine"];
            StackLayout expheaderlayout = new StackLayout
            {
                Children =
                    {
                        expdlabel,
                        expdlabelline
                    },
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Spacing = 10
            };
            // The template builds a fresh set of controls for each expire entry. The picker binds
            // to that entry's expire and the numeric entry binds to its qty.
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                DatePicker dpExpireDate = new DatePicker { HorizontalOptions = LayoutOptions.FillAndExpand, Format = Model.variables._default_date_format };
                dpExpireDate.SetBinding(DatePicker.DateProperty, nameof(sale_voucher_detail_expire.expire));
                var neExpireQty = new NumericEntry { HorizontalOptions = LayoutOptions.FillAndExpand, HorizontalTextAlignment = TextAlignment.End };
                neExpireQty.SetBinding(NumericEntry.NumberValueProperty, nameof(sale_voucher_detail_expire.qty));
                Image expireIconImage = new Image { WidthRequest = 40, HeightRequest = 40, Source = "edit_options.png", VerticalOptions = LayoutOptions.StartAndExpand };
                expireIconImage.Effects.Add(new TintImageEffect { TintColor = Color.Black });
                TapGestureRecognizer expiretapGestureRecognizer = new TapGestureRecognizer();
                // The handler captures this row's own picker and entry. Choosing a balance in the
                // popup therefore fills this row and no other.
                expiretapGestureRecognizer.Tapped += async (sd, er) =>
                {
                    // The popup can only offer entries from Item_Expire_Balances. When that list
                    // is null or empty, an information dialog is shown and no popup opens.
                    if (Item_Expire_Balances == null || Item_Expire_Balances.Count < 1)
                    {
                        await AlertDialog.ShowInformationDialog("No expiry date exists.");
                        return;
                    }
                    await OpenExpireDatePopup(dpExpireDate, neExpireQty);
                };
                expireIconImage.GestureRecognizers.Add(expiretapGestureRecognizer);
                var overwriteButton = new MyButton
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    BackgroundColor = Color.Red,
                    ImageSource = ImageSource.FromFile("delete.png"),
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Command = new Command(OnExpireDelButtonCommand),
                    Margin = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS ? new Thickness(0, 0, 0, 5) : 0
                };
                // Binding the parameter to "." passes the row's own sale_voucher_detail_expire
                // object to OnExpireDelButtonCommand.
                overwriteButton.SetBinding(Button.CommandParameterProperty, ".");
                // The date and quantity columns split the free width equally (1* each). The icon
                // and delete columns are fixed at 40 to match the 40-unit controls.
                var expireGrid = new Grid { RowSpacing = 0, ColumnSpacing = 10 };
                expireGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                expireGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                expireGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
                expireGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
                expireGrid.Children.Add(dpExpireDate, 0, 0);
                expireGrid.Children.Add(neExpireQty, 1, 0);
                expireGrid.Children.Add(expireIconImage, 2, 0);
                expireGrid.Children.Add(overwriteButton, 3, 0);
                StackLayout expLayout = new StackLayout { Children = { expireGrid }, Padding = new Thickness(0, 15, 0, 0) };
                return expLayout;
            });

            binableExpireLayout = new StackLayout();
            BindableLayout.SetItemsSource(binableExpireLayout, Expires);
            BindableLayout.SetItemTemplate(binableExpireLayout, dataTemplate);
            var addButton = new MyButton { Style = (Style)Application.Current.Resources["CustomButton"], Text = AppResources.AddAutoExpireDate };
            addButton.Clicked += async (sd, er) =>
            {
                // The flag blocks a second tap while the automatic assignment is still awaiting
                // the server; it is cleared once the call ends, whether or not it succeeds.
                if (IsTappedAddBtn || !await Functions.IsConnectedWithServer()) { return; }
                IsTappedAddBtn = true;
                try
                {
                    // Any failure from the automatic calculation is shown as an error dialog. The
                    // finally block still clears the flag, so the button works again afterwards.
                    await AddAutoExpireDates();
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    IsTappedAddBtn = false;
                }
            };
            var addManualButton = new MyButton { Style = (Style)Application.Current.Resources["CustomButton"], Text = AppResources.AddExpireDate };
            addManualButton.Clicked += (sd, er) =>
            {
                // IsTappedAddBtn is shared with the automatic button. While an automatic
                // assignment is still awaiting, a manual add is ignored, so it cannot land among
                // the rebuilt rows.
                if (IsTappedAddBtn) { return; }
                IsTappedAddBtn = true;
                // A manual row starts with today's date and a quantity of 1.
                Expires.Add(GetNewObjExpireDate(DateTime.Today, 1));
                IsTappedAddBtn = false;
            };
            StackLayout addLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                    {
                        addButton,
                        addManualButton
                    },
                Margin = new Thickness(0, 10, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            StackLayout layout = new StackLayout
            {
                Children =
                    {
                        expheaderlayout,
                        binableExpireLayout,
                        addLayout
                    },
                Padding = new Thickness(0, 10, 0, 0),
                Spacing = 0
            };

            return layout;
        }
        /// <summary>
        /// Builds a new popup on each open and reassigns binableExpirePopupLayout.
        /// IsTappedExpireDateIcon blocks another popup until this one's Disappearing event clears
        /// the flag.
        /// </summary>
        private async Task OpenExpireDatePopup(DatePicker dpExpireDate, NumericEntry qtyEntry)
        {
            if (IsTappedExpireDateIcon) { return; }
            IsTappedExpireDateIcon = true;
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                Label expLabel = new Label();
                expLabel.Style = (Style)Application.Current.Resources["TextStyle"];
                // Each balance row shows its expire date in Variables.DateFormat, followed by its
                // balance in parentheses using the quantity decimal format.
                expLabel.SetBinding(Label.TextProperty, "expire", stringFormat: Variables.DateFormat);
                Label balLabel = new Label();
                balLabel.Style = (Style)Application.Current.Resources["TextStyle"];
                balLabel.SetBinding(Label.TextProperty, "balance", stringFormat: " ( " + Options.options.QtDecFormat + " )");
                StackLayout layout = new StackLayout { Padding = 5, Spacing = 0, Orientation = StackOrientation.Horizontal };
                layout.Children.Add(expLabel);
                layout.Children.Add(balLabel);
                var tapGestureRecognizer = new TapGestureRecognizer();
                // A tap passes the row's item_expire_balance, through the "." parameter, together
                // with the picker and entry from the expire row that opened the popup.
                tapGestureRecognizer.Command = new Command(async (param) => await LayoutTappedCommand(param, dpExpireDate, qtyEntry));
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                layout.GestureRecognizers.Add(tapGestureRecognizer);
                return layout;
            });
            binableExpirePopupLayout = new StackLayout { Padding = 10 };
            BindableLayout.SetItemsSource(binableExpirePopupLayout, Item_Expire_Balances);
            BindableLayout.SetItemTemplate(binableExpirePopupLayout, dataTemplate);

            ScrollView scrollView = new ScrollView { Content = binableExpirePopupLayout, VerticalOptions = LayoutOptions.FillAndExpand };
            var closeButton = new MyButton { Style = (Style)Application.Current.Resources["CloseButton"], HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 10, 10) };
            // Whether the popup closes here or in LayoutTappedCommand, Disappearing fires and
            // re-enables the icon.
            closeButton.Clicked += async (sd, er) => await PopupNavigation.Instance.PopAsync(true);
            Frame frame = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                        {
                            scrollView,
                            closeButton
                        }
                },
                BackgroundColor = Color.White,
                Margin = 10,
                Padding = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 300
            };
            PopupPage popupPage = new PopupPage { Content = frame };
            popupPage.Disappearing += (sd, er) => IsTappedExpireDateIcon = false;
            // The popup is pushed without animation but popped with animation.
            await PopupNavigation.Instance.PushAsync(popupPage, false);
        }
        /// <summary>
        /// Reloads the expiry balances for one item and warehouse. When there is no server
        /// connection it returns before clearing, so the previous list stays. Any exception is
        /// shown as an error dialog.
        /// </summary>
        private async Task GetExpireDateData(Guid itemid, Guid warehouseid)
        {
            try
            {
                if (!await Functions.IsConnectedWithServer()) { return; }
                // The list is cleared before the request. If the request then fails, the popup
                // list is left empty.
                Item_Expire_Balances.Clear();
                All_Item_Expire_Balances = (await APIAccess.report.Get_Item_Expire_By_Item_Warehouse(itemid, warehouseid))?.ToList();
                // All_Item_Expire_Balances keeps the server's order, while the list shown in the
                // popup is sorted by ascending expire date, so the earliest date comes first.
                Item_Expire_Balances.AddRange(All_Item_Expire_Balances.OrderBy(d => d.expire));
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        /// <summary>
        /// SaleManager fills SelectedDetail.sale_vouchers_detail_expires first. Expires is then
        /// rebuilt from that list, which replaces every row already entered, including manual ones.
        /// </summary>
        private async Task AddAutoExpireDates()
        {
            await SaleManager.CalculateExpireDates(VoucherObj, SelectedDetail, viewModel.ItemDict);
            Expires.Clear();
            Expires.AddRange(SelectedDetail.sale_vouchers_detail_expires);
        }
        /// <summary>
        /// Removes the row whose expireline equals that of the tapped row, taking the first match
        /// found. When no row matches, nothing is removed. The flag is cleared on every path.
        /// </summary>
        void OnExpireDelButtonCommand(object obj)
        {
            if (IsTappedExpireRowDelete) { return; }
            IsTappedExpireRowDelete = true;
            var deletedRow = obj as sale_voucher_detail_expire;
            if (deletedRow == null) { IsTappedExpireRowDelete = false; return; }
            var delPos = Expires.FindIndex(d => d.expireline == deletedRow.expireline);
            if (delPos >= 0) Expires.RemoveAt(delPos);
            IsTappedExpireRowDelete = false;
        }
        /// <summary>
        /// Fills the calling row from a chosen balance, then closes the popup.
        /// </summary>
        async Task LayoutTappedCommand(object param, DatePicker dpExpireDate, NumericEntry qtyEntry)
        {
            var selectedExpireBalance = param as Model.report.item_expire_balance;
            if (selectedExpireBalance == null) { await AlertDialog.ShowWarningDialog("Selected item can't be null."); return; }
            decimal qty = 0;
            // For a balance above 1, the quantity is what the detail still needs: the detail qty
            // minus the other rows' total. The current row's entry value is subtracted from the
            // sum so the row does not count against itself.
            if (selectedExpireBalance.balance > 1)
            {
                // For example, with detail qty 10, all rows summing to 6 and this row holding 2,
                // the result is 10 - (6 - 2) = 6. A balance of 4 then caps it to 4, while a
                // balance of 8 leaves 6.
                qty = (SelectedDetail.qty - (Expires.Sum(d => d.qty) - qtyEntry.NumberValue));
                qty = qty <= selectedExpireBalance.balance ? qty : selectedExpireBalance.balance;
            }
            else qty = selectedExpireBalance.balance;
            dpExpireDate.Date = selectedExpireBalance.expire.CloneObj();
            qtyEntry.NumberValue = qty.CloneObj();
            // Popping the popup fires its Disappearing handler, which resets
            // IsTappedExpireDateIcon.
            await PopupNavigation.Instance.PopAsync(true);
        }
        /// <summary>
        /// Returns true without checking rows when invtype is "o", when a known item is not
        /// expiry-tracked, or when the detail is free of charge. A null item does not skip the
        /// check.
        /// </summary>
        async Task<bool> IsExpireValid(decimal qty, ItemListVir item)
        {
            if (VoucherObj.invtype == "o"
                || (item != null && !item.expire)
                || SelectedDetail.foc)
            {
                return true;
            }
            if (!SaleManager.IsValidExpiryDate(Expires.ToArray(), qty))
            {
                // The message changes with the quantity: 1 gives "quantity.", while 3 gives
                // "quantities.".
                await AlertDialog.ShowWarningDialog("Please fill expiry date for " + qty + (qty > 1 ? " quantities." : " quantity."));
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rearranges the grid for phone or tablet on every size change. The ShowNext and ShowPrev
        /// flags are assigned only when they differ from the target value. Both branches finish by
        /// refreshing the title and the item column count.
        /// </summary>
        private void gLayout_SizeChanged(object sender, EventArgs e)
        {
            if (Variables.isPhone)
            {
                if (viewModel.ShowNext)
                    viewModel.ShowNext = false;
                if (viewModel.ShowPrev)
                    viewModel.ShowPrev = false;
                viewModel.IsVisibleTabletLabel = false;
                viewModel.IsVisibleMobileLabel = true;
                // On a phone, the item tab is selected unless the detail tab has already been
                // tapped.
                if (!IsTappedDetail)
                    ItemTab_Tapped(null, null);
                bvcold.Width = 0;
                multi_cold.Width = new GridLength(1, GridUnitType.Star);
                custom_cold.Width = 0;
                rowd.Height = GridLength.Auto;
                // On a phone, the type frame is visible only for vouchers whose invtype is "r" or
                // "o".
                fVtype.IsVisible = VoucherObj != null
                    && (VoucherObj.invtype == "r" || VoucherObj.invtype == "o");
            }
            else
            {
                if (!viewModel.ShowNext)
                    viewModel.ShowNext = true;
                if (!viewModel.ShowPrev)
                    viewModel.ShowPrev = true;
                // IsTappedDetail is cleared just before the check below, so InvoiceTab_Tapped runs
                // on every tablet size change.
                IsTappedDetail = false;
                viewModel.IsVisibleTabletLabel = true;
                viewModel.IsVisibleMobileLabel = false;
                if (!IsTappedDetail)
                    InvoiceTab_Tapped(null, null);
                fVdetail.IsVisible = true;
                vd.IsVisible = true;
                cold.Width = new GridLength(1, GridUnitType.Star);
                custom_cold.Width = new GridLength(1, GridUnitType.Star);
                itemcold.Width = new GridLength(1.5, GridUnitType.Star);
                multi_cold.Width = 0;
                bvcold.Width = 1.5;
                rowd.Height = 0;
                fVtype.IsVisible = false;
            }

            AssignTitle();
            CalculateItemColumnCount();
        }
        /// <summary>
        /// Swaps between the mobile and tablet tab strips and sets the task menu margins for each
        /// device type. It runs on every size allocation, after the base layout.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (Variables.isPhone)
            {
                gTabMobile.IsVisible = true;
                slTabTablet.IsVisible = false;
                TaskMenuThickness = new Thickness(0, 0, 10, 115);
            }
            else
            {
                gTabMobile.IsVisible = false;
                slTabTablet.IsVisible = true;
                TaskMenuThickness = new Thickness(0, 0, 65, 55);
            }
        }
        /// <summary>
        /// The method is async void, so exceptions are caught here and shown as an error dialog.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                var navigationstack = Shell.Current.Navigation.NavigationStack.ToList();
                // The back behavior is reset first. A custom back command is installed only when
                // another page sits below this one in the stack.
                Shell.SetBackButtonBehavior(this, null);
                if (navigationstack.Count > 1)
                {
                    Command myBackCommand = new Command(async () =>
                    {
                        // Leaving happens only after ConfirmVoucherSave returns true. Deliver
                        // vouchers go back to the ScanQrPage route, while other vouchers remove
                        // this page from the navigation stack.
                        if ((await ConfirmVoucherSave()))
                        {
                            if (IsDeliverVoucher)
                                await Shell.Current.GoToAsync("//ScanQrPage");
                            else
                                Functions.RemovePageFromNavigationStack(typeof(SaleVoucherEntryPage));
                        }
                    });
                    Shell.SetBackButtonBehavior(this, new BackButtonBehavior() { Command = myBackCommand });
                }
                SetVoucherQtyBadge();
                // Data is reloaded when the item list is empty or a refresh was requested, but
                // only when neither ServerDataVoucherId nor VoucherId is set.
                if (viewModel.DataItemList.Count < 1 || ShouldRefresh.IsShouldRefreshDataInSaleVoucher)
                {
                    if (string.IsNullOrWhiteSpace(ServerDataVoucherId) && string.IsNullOrWhiteSpace(VoucherId))
                        ExcuteViewModelCommand();
                }
                await UpdateTask();
                // In barcode scan mode, the search bar is focused after a per-platform delay of
                // 200 ms on Android and 300 ms on iOS.
                if (Options.options.MsBsm)
                {
                    sbSearch.Placeholder = AppResources.ScanBarcode;
                    if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                        await Task.Delay(200);
                    if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                        await Task.Delay(300);
                    sbSearch.Focus();
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        /// <summary>
        /// Returns true straight away to cancel the default back navigation. The save confirmation
        /// and any navigation then run on the main thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if ((await ConfirmVoucherSave()))
                    {
                        if (IsDeliverVoucher)
                            await Shell.Current.GoToAsync("//ScanQrPage");
                        else
                            Functions.RemovePageFromNavigationStack(typeof(SaleVoucherEntryPage));
                    }
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
            });
            return true;
        }
        /// <summary>
        /// Clears any leftover search text when the page disappears, assigning it only when it is
        /// not already blank.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (!string.IsNullOrWhiteSpace(viewModel.SearchText))
                viewModel.SearchText = "";
        }
        #endregion

        #region Methods
        /// <summary>
        /// Handles a change message by its type string, and other type strings are ignored.
        /// "VoucherObjChange" marks the voucher as changed and assigns obj as a SaleVoucherSync; a
        /// different type becomes null through the as cast.
        /// </summary>
        private void OnDetailDataChanged(string type, object obj)
        {
            if (type == "VoucherObjChange")
            {
                IsVoucherDataChange = true;
                SaleVoucherSync aVoucherObj = obj as SaleVoucherSync;
                AssignVoucherObj(aVoucherObj);
            }
            else if (type == "Exchange")
            {
                // For "Exchange", the text of obj is parsed as a bool: "True" gives true, and
                // unparseable text leaves the voucher unchanged. When it parses, is_ichange is set
                // and payment visibility is recomputed.
                if (bool.TryParse(obj.ToString(), out bool result))
                {
                    VoucherObj.is_ichange = result;
                    viewModel.ShowPayment = IsShowPayment(VoucherObj);
                }
            }
        }
        #endregion
    }
}
