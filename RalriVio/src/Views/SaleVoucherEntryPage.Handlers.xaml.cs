/*
 * Handles the sale voucher entry page's user actions: string-keyed toolbar commands, tab
 * switching, tag add and remove, barcode scanning, save and temporary save, the payment popup and
 * search-driven item entry. InitializeCommand, Save_Clicked, TempSave_Clicked and
 * sbSearch_TextChanged share the isBusy flag, so while one of them runs the others return at once.
 * Other handlers use their own IsTapped flags to stop double taps. Edits to the voucher set
 * IsVoucherDataChange, which successful save, print and delete paths clear. Commands that leave
 * the current voucher first call ConfirmVoucherSave and stop if it returns false.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace RalriVio.Views
{
    public partial class SaleVoucherEntryPage : ContentPage
    {

        /// <summary>
        /// Dispatches a command by its string key. A non-string parameter makes the cast throw, and
        /// the catch shows that as an error dialog. A null parameter matches no case and does
        /// nothing. The finally clears isBusy on every path, including the early returns inside the
        /// cases.
        /// </summary>
        async Task InitializeCommand(object parameter)
        {
            // Drops a second command that arrives while one is still awaiting, for example a
            // double tap on a toolbar item.
            if(isBusy)
            {
                return;
            }
            isBusy = true;
            try
            {

                string action = (string)parameter;

                switch (action)
                {
                    case "previous":
                        await GoPrevNext(true);
                        break;
                    case "next":
                        await GoPrevNext(false);
                        break;
                    case "newvoucher":
                        // ConfirmVoucherSave returning false cancels the command, so unsaved edits
                        // are not lost by moving to a new voucher.
                        if (!await ConfirmVoucherSave())
                        {
                            return;
                        }
                        await CreateNewVoucherByCustomer();
                        break;
                    case "changetosaleinvoice":
                        // Both conversion cases use the same confirmation prefix and differ only
                        // in the closing text and in the is_remainingstock value handed to
                        // ChangeInvoice: false for a sale invoice, true for a proforma.
                        if (!await AlertDialog.ShowConfirmationDialog(AppResources.ConfirmConvertToSaleVoucher + " " + VoucherObj.voucher_ref_id + " " + AppResources.ConfirmConvertToSaleVoucher2))
                        {
                            return;
                        }
                        // Set before ChangeInvoice so the conversion sees the target type on the
                        // voucher object itself.
                        VoucherObj.is_remainingstock = false;

                        await ChangeInvoice(VoucherObj);
                        break;
                    case "changetoproforma":
                        if (!await AlertDialog.ShowConfirmationDialog(AppResources.ConfirmConvertToSaleVoucher + " " + VoucherObj.voucher_ref_id + " " + AppResources.ConfirmConvertToProforma))
                        {
                            return;
                        }
                        VoucherObj.is_remainingstock = true;
                        await ChangeInvoice(VoucherObj);
                        break;
                    case "tempvoucherlist":
                        await OpenTempSaleVoucherPopup();
                        break;
                    case "customerdashboard":

                        // The || short-circuits, so the save confirmation is only asked when the
                        // server is reachable; otherwise the alert from the connectivity check is
                        // the only dialog shown.
                        if (!await Functions.IsConnectedWithServerAndShowAlert() || !await ConfirmVoucherSave())
                        {
                            return;
                        }
                        // The entry page is removed from the navigation stack before the absolute
                        // route is opened, so going back from the dashboard does not return to
                        // this voucher.
                        Functions.RemovePageFromNavigationStack();
                        await Shell.Current.GoToAsync($"//SaleCustomerDashboardPage?CustomerId={VoucherObj.customerid}");
                        break;
                    case "voucherlist":
                        if (!await ConfirmVoucherSave())
                        {
                            return;
                        }
                        await Shell.Current.GoToAsync($"//SaleVoucherListPage");
                        break;
                    case "print":
                        // The last flag passed to SignAndPrint is forced to false for delivery
                        // vouchers, whatever MsCs holds. When SignAndPrint returns false, the
                        // voucher is checked for a conflict and the post-print steps are skipped.
                        if (!await SaleManager.SignAndPrint(VoucherObj, Options.options.MsSps, Options.options.MsCs && !IsDeliverVoucher))
                        {
                            await CheckConflictVoucherOrNot();
                            return;
                        }
                        // Cleared before DoProcessAfterPrint so that step does not see the
                        // just-printed voucher as having unsaved edits.
                        IsVoucherDataChange = false;
                        await DoProcessAfterPrint();

                        break;
                    case "preview":
                        await InitComponentForPrintpreview();
                        break;
                    case "printed":
                        await InitComponentForPrintedView();
                        break;
                    case "lock":
                        await LockUnlock(true);
                        break;
                    case "unlock":
                        await LockUnlock(false);
                        break;
                    case "delete":
                        if (!await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?"))
                        {
                            return;
                        }
                        // A failed delete leaves the page and IsVoucherDataChange unchanged.
                        if (!await viewModel.Delete(VoucherObj))
                        {
                            return;
                        }
                        IsVoucherDataChange = false;

                        // Navigation after a delete: a delivery voucher goes to ScanQrPage.
                        // Otherwise the page pops itself when something is under it on the stack,
                        // and opens the voucher list when it is the only page.
                        if (IsDeliverVoucher)
                        {
                            await Shell.Current.GoToAsync($"//ScanQrPage");
                        }
                        else if (Shell.Current.Navigation.NavigationStack.Count > 1)
                        {
                            Functions.RemovePageFromNavigationStack(typeof(SaleVoucherEntryPage));
                        }
                        else
                        {
                            await Shell.Current.GoToAsync($"//SaleVoucherListPage");
                        }
                        break;
                    case "help":

                        // IsTappedHelp keeps repeated help taps from opening more than one popup.
                        if (IsTappedHelp)
                        {
                            return;
                        }
                        IsTappedHelp = true;
                        await SaleManager.OpenHelpPopup("s");
                        IsTappedHelp = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from a command ends up here as a message dialog rather than
                // escaping to the caller.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                isBusy = false;
            }

        }

        /// <summary>
        /// Removes a tag from the voucher. The tag is matched by tagid, not by reference, and only
        /// the first match is removed. VoucherObj.tags is then rebuilt from the list in its current
        /// order. For example, tags 3, 7, 9 with 7 removed gives tags [3, 9].
        /// </summary>
        void OnRemoveTagTappedCommand(object param)
        {
            if (param == null)
            {
                return;
            }
            Tag data = param as Tag;
            if (data != null)
            {
                int index = viewModel.DataTagList.FindIndex(d => d.tagid == data.tagid);
                if (index >= 0)
                {
                    viewModel.DataTagList.RemoveAt(index);
                    IsVoucherDataChange = true;
                    VoucherObj.tags = viewModel.DataTagList.Select(d => d.tagid).ToArray();
                }
            }
        }

        /// <summary>
        /// Adds the Tag tapped in the tag popup to the voucher, rebuilds VoucherObj.tags from the
        /// list, marks the voucher changed and closes the popup.
        /// </summary>
        async Task TagLayoutTappedCommand(object param)
        {
            Tag data = param as Tag;
            if (data == null)
            {
                await AlertDialog.ShowWarningDialog("Selected item can't be null.", null);
                return;
            }

            // IsTappedTag stops a fast second tap from adding the same tag twice before the popup
            // has closed.
            if (IsTappedTag)
            {
                return;
            }
            IsTappedTag = true;

            viewModel.DataTagList.Add(data);
            VoucherObj.tags = viewModel.DataTagList.Select(d => d.tagid).ToArray();

            IsVoucherDataChange = true;

            // Closing the popup raises its Disappearing handler, which clears IsTappedAddTag so
            // the add-tag button works again.
            await PopupNavigation.Instance.PopAsync(true);


            IsTappedTag = false;
        }

        /// <summary>
        /// A left swipe moves to the next voucher and a right swipe to the previous one. Up and
        /// down swipes are ignored.
        /// </summary>
        async void SwipeEvent(SwipeDirection direction)
        {
            if (direction == SwipeDirection.Left)
            {
                await GoPrevNext(false);
            }
            if (direction == SwipeDirection.Right)
            {
                await GoPrevNext(true);
            }

        }

        /// <summary>
        /// The camera permission is requested only when it is not already granted. If the request
        /// is denied, the scanner is not opened.
        /// </summary>
        private async void BarcodeScanner_Tapped(object sender, EventArgs args)
        {
            bool permission = await Functions.CheckPermissionStatus<Permissions.Camera>();
            if (!permission && !(await Functions.RequestPermission<Permissions.Camera>()))
            {
                return;
            }
            await OpenBarcodeScannerPopup();
        }

        /// <summary>
        /// Each tab handler selects one tab and unselects the others. A null argument means that
        /// tab has no such element, for example the item tab on tablets.
        /// </summary>
        private void InvoiceTab_Tapped(object sender, EventArgs e)
        {
            SelectTab(imgInvoice, imgInvoiceTablet, bvInvoice, bvInvoiceTablet, slTabInvoiceTablet, gLayout);
            UnSelectTab(imgItem, null, bvItem, null, null, null);
            UnSelectTab(imgDetail, imgDetailTablet, bvDetail, bvDetailTablet, slTabDetailTablet, slDetail);
            UnSelectTab(imgTask, imgTaskTablet, bvTask, bvTaskTablet, slTabTaskTablet, slTask);
            UnSelectTab(imgAttachment, imgAttachmentTablet, bvAttachment, bvAttachmentTablet, slTabAttachmentTablet, slAttachment);

            // On tablets the detail frame is shown beside the items. The star widths 1 and 1.5
            // split the shared space 2:3, so cold gets 40 percent and itemcold 60 percent.
            if (Variables.isPhone)
            {
                ShowInvoiceView();
            }
            else
            {
                fVdetail.IsVisible = true;
                vd.IsVisible = true;
                cold.Width = new GridLength(1, GridUnitType.Star);
                itemcold.Width = new GridLength(1.5, GridUnitType.Star);
            }
        }

        private void ItemTab_Tapped(object sender, EventArgs e)
        {
            SelectTab(imgItem, null, bvItem, null, null, gLayout);
            UnSelectTab(imgInvoice, imgInvoiceTablet, bvInvoice, bvInvoiceTablet, slTabInvoiceTablet, null);
            UnSelectTab(imgDetail, imgDetailTablet, bvDetail, bvDetailTablet, slTabDetailTablet, slDetail);
            UnSelectTab(imgTask, imgTaskTablet, bvTask, bvTaskTablet, slTabTaskTablet, slTask);
            UnSelectTab(imgAttachment, imgAttachmentTablet, bvAttachment, bvAttachmentTablet, slTabAttachmentTablet, slAttachment);

            ShowItemsView();
        }

        /// <summary>
        /// The Task tab needs a saved voucher whose invtype is not "t". UpdateTask runs before the
        /// tab visuals change, so the tab appears only after its data is refreshed.
        /// </summary>
        private async void TaskTab_Tapped(object sender, EventArgs e)
        {
            if (viewModel.IsNewVoucher)
            {
                await AlertDialog.ShowInformationDialog("It is need to save before task adding.");
                return;
            }
            if (VoucherObj.invtype == "t")
            {
                await AlertDialog.ShowInformationDialog("It is need to save as sale invoice before task adding.");
                return;
            }

            await UpdateTask();

            UnSelectTab(imgInvoice, imgInvoiceTablet, bvInvoice, bvInvoiceTablet, slTabInvoiceTablet, gLayout);
            UnSelectTab(imgItem, null, bvItem, null, null, gLayout);
            SelectTab(imgTask, imgTaskTablet, bvTask, bvTaskTablet, slTabTaskTablet, slTask);
            UnSelectTab(imgAttachment, imgAttachmentTablet, bvAttachment, bvAttachmentTablet, slTabAttachmentTablet, slAttachment);
            UnSelectTab(imgDetail, imgDetailTablet, bvDetail, bvDetailTablet, slTabDetailTablet, slDetail);
        }

        private void DetailTab_Tapped(object sender, EventArgs e)
        {
            SelectTab(imgDetail, imgDetailTablet, bvDetail, bvDetailTablet, slTabDetailTablet, slDetail);
            UnSelectTab(imgItem, null, bvItem, null, null, gLayout);
            UnSelectTab(imgInvoice, imgInvoiceTablet, bvInvoice, bvInvoiceTablet, slTabInvoiceTablet, gLayout);
            UnSelectTab(imgTask, imgTaskTablet, bvTask, bvTaskTablet, slTabTaskTablet, slTask);
            UnSelectTab(imgAttachment, imgAttachmentTablet, bvAttachment, bvAttachmentTablet, slTabAttachmentTablet, slAttachment);

            // Switching to Detail refreshes the tag display and copies the voucher note into
            // TempNote, which the detail view edits.
            UpdateTagUI();
            TempNote = VoucherObj.note;
        }

        /// <summary>
        /// Same gate as the Task tab: the voucher must be saved and its invtype must not be "t".
        /// The tab is selected before any file is chosen, so a cancelled choice leaves the
        /// Attachment tab shown without an attachment.
        /// </summary>
        private async void AttachmentTab_Tapped(object sender, EventArgs e)
        {
            if (viewModel.IsNewVoucher)
            {
                await AlertDialog.ShowInformationDialog("It is need to save before attachment adding.");
                return;
            }
            if (VoucherObj.invtype == "t")
            {
                await AlertDialog.ShowInformationDialog("It is need to save as sale invoice before attachment adding.");
                return;
            }

            UnSelectTab(imgInvoice, imgInvoiceTablet, bvInvoice, bvInvoiceTablet, slTabInvoiceTablet, gLayout);
            UnSelectTab(imgItem, null, bvItem, null, null, gLayout);
            UnSelectTab(imgDetail, imgDetailTablet, bvDetail, bvDetailTablet, slTabDetailTablet, slDetail);
            UnSelectTab(imgTask, imgTaskTablet, bvTask, bvTaskTablet, slTabTaskTablet, slTask);
            SelectTab(imgAttachment, imgAttachmentTablet, bvAttachment, bvAttachmentTablet, slTabAttachmentTablet, slAttachment);

            // A voucher with no attachment URL opens a file chooser limited to "img". The chosen
            // stream is saved before the URL is read back into url_attach.
            if (string.IsNullOrWhiteSpace(VoucherObj.url_attach))
            {
                var result = await FileChooseDialog.ChooseFile(new List<string>() { "img" });
                if (result == null || result.stream == null)
                {
                    return;
                }
                await SaveAttachmentFile(result.stream);
            }
            // Skipped on a cancelled choice, so url_attach keeps its previous value in that case.
            url_attach = VoucherObj.url_attach;
        }

        private async void AddTask_Tapped(object sender, EventArgs e)
        {
            await OpenTaskMenuPopup();
        }

        /// <summary>
        /// Builds the tag-picker popup in code. IsTappedAddTag blocks a second popup until this one
        /// disappears, whether it closes through the cancel button or through a tag tap.
        /// </summary>
        private async void AddTagTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (IsTappedAddTag)
            {
                return;
            }
            IsTappedAddTag = true;

            // The selectable list is refilled each time. It holds every tag in AllDataTagList that
            // DataTagList does not already contain, so tags already on the voucher are not offered
            // again.
            viewModel.SelectableDataTagList.Clear();
            viewModel.SelectableDataTagList.AddRange(viewModel.AllDataTagList.Where(d => viewModel.DataTagList.Contains(d) == false), NotifyCollectionChangedAction.Add);


            // Each row shows the tag's name. The command parameter is bound to "." so the tapped
            // Tag object itself is passed to TagLayoutTappedCommand.
            DataTemplate dt = new DataTemplate(() =>
            {

                Label labelName = new Label()
                {
                    Style = (Style)Application.Current.Resources["TextStyle"]
                };
                labelName.SetBinding(Label.TextProperty, "name");

                var sl = new StackLayout() { Padding = 5, Spacing = 0 };
                sl.Children.Add(labelName);
                TapGestureRecognizer taptapGestureRecognizer = new TapGestureRecognizer();
                taptapGestureRecognizer.Command = new Command(async (param) => await TagLayoutTappedCommand(param));
                taptapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                sl.GestureRecognizers.Add(taptapGestureRecognizer);
                return sl;
            });

            StackLayout tagStack = new StackLayout()
            {
                Padding = 10
            };

            BindableLayout.SetItemsSource(tagStack, viewModel.SelectableDataTagList);
            BindableLayout.SetItemTemplate(tagStack, dt);

            // Visibility is worked out once when the popup is built and is not bound, so it
            // reflects the list count at that moment.
            Label noData = new Label()
            {
                Text = "No data available!",
                Style = (Style)Application.Current.Resources["TextStyle"],
                TextColor = Color.DarkGray,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = viewModel.SelectableDataTagList.Count == 0,
            };

            ScrollView s = new ScrollView()
            {
                Content = new StackLayout() { Padding = 0, Spacing = 0, Children = { tagStack, noData } },
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            MyButton btn = new MyButton()
            {
                Style = (Style)Application.Current.Resources["CancelButton"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 10)
            };
            // The cancel button only pops the popup. Its Disappearing handler does the flag reset.
            btn.Clicked += async (sd, er) =>
            {

                await PopupNavigation.Instance.PopAsync();

            };

            var frame = new Frame
            {
                Content = new StackLayout { Children = { s, btn } },
                BackgroundColor = Color.White,
                Margin = new Thickness(10),
                Padding = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 400
            };
            var tagPopup = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = frame
            };

            tagPopup.Disappearing += (sd, er) =>
            {
                IsTappedAddTag = false;
            };

            // Pushed without animation.
            await PopupNavigation.Instance.PushAsync(tagPopup, false);

        }

        /// <summary>
        /// Takes a barcode scan result and puts its text into the search box. When called off the
        /// UI thread, it re-posts itself to the main thread and returns, so SearchText and the
        /// popup are only touched on the main thread.
        /// </summary>
        async void Handle_OnScanResult(Result result)
        {
            if (result == null) return;
            if (Xamarin.Forms.Device.IsInvokeRequired)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Handle_OnScanResult(result));
                return;
            }

            viewModel.SearchText = result.Text;
            // Closes the scanner popup once the text has been handed over.
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Saves the voucher. A delivery voucher needs a stored signature file named from its id:
        /// voucherid 42 gives "sc_42.png". When that file is missing and ValnotecHM is "Cloud", the
        /// signature pad opens instead of saving.
        /// </summary>
        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            try
            {
                if (IsDeliverVoucher)
                {
                    string fileName = "sc_" + VoucherObj.voucherid.ToString() + ".png";
                    var result = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(fileName), fileName);
                    if (result == null && Options.options.ValnotecHM == "Cloud")
                    {
                        await InitComponentForStockCheckerSignaturePad();
                        return;
                    }
                    await SaveVoucher(VoucherObj);
                }
                else
                {
                    // A temporary voucher (invtype "t") is checked before conversion. A null
                    // result leaves the page, by popping it or by opening the voucher list. False
                    // stops without saving. True still needs the user's confirmation.
                    if (VoucherObj.invtype == "t")
                    {
                        var result = await SaleManager.IsValidToConvertTempToSale(VoucherObj);
                        if (!result.HasValue)
                        {
                            if (Shell.Current.Navigation.NavigationStack.Count > 1)
                            {
                                Functions.RemovePageFromNavigationStack(typeof(SaleVoucherEntryPage));
                                return;
                            }
                            else
                            {
                                await Shell.Current.GoToAsync($"//SaleVoucherListPage");
                            }
                            return;
                        }
                        if (!result.Value)
                        {
                            return;
                        }
                        if (!await AlertDialog.ShowConfirmationDialog(AppResources.TempToSaleInvoiceConfirmation))
                        {
                            return;
                        }
                    }
                    await SaveVoucher(VoucherObj);
                }
            }
            catch (Exception ex)
            {

                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                isBusy = false;
            }
        }

        /// <summary>
        /// Saves the voucher as temporary. IsVoucherDataChange is cleared only on success: true
        /// &amp;&amp; !true is false, while a failed save leaves it as it was.
        /// </summary>
        private async void TempSave_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            try
            {
                var result = await viewModel.TempSave(VoucherObj);

                IsVoucherDataChange = IsVoucherDataChange && !result;
                // After a successful temp save, the page refreshes the detail view, the temp
                // voucher list, the color and type display, and the toolbar items, so they match
                // the saved state.
                if (result)
                {
                    vd.Data = VoucherObj;
                    await viewModel.GetTempSaleVoucherData();
                    ChangeColorAndVoucherType(VoucherObj.invtype);
                    UpdateLockDeletePrintToolbarItemVisible(VoucherObj);
                }
            }
            catch (Exception ex)
            {

                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                isBusy = false;
            }
        }

        /// <summary>
        /// Runs the view-model command with true when the group popup closes.
        /// </summary>
        void pmpGroup_PopupClosed(object sender, EventArgs e)
        {
            ExcuteViewModelCommand(true);
        }

        /// <summary>
        /// Opens the payment popup for a voucher with at least one detail line. Without detail
        /// lines it does nothing. IsTappedPayment is cleared in the finally as soon as the popup is
        /// pushed, not when it closes.
        /// </summary>
        async void Payment_Clicked(object sender, EventArgs args)
        {
            if (IsTappedPayment)
            {
                return;
            }
            IsTappedPayment = true;
            try
            {
                if (VoucherObj == null || VoucherObj.sale_vouchers_details == null || !VoucherObj.sale_vouchers_details.Any())
                {
                    return;
                }


                SaleVoucherPayment payment = new SaleVoucherPayment()
                {
                    voucherid = VoucherObj.voucherid,
                };

                // Totals are worked out from earlier cash receives. For example, a total of 100
                // with receives summing 70, change given 10 and discounts 5 gives totalreceived
                // 60, totaldiscount 5, receivable 35 and change_given 10.
                if (VoucherObj.sale_vouchers_cashreceives != null && VoucherObj.sale_vouchers_cashreceives.Any())
                {
                    payment.totalreceived = VoucherObj.sale_vouchers_cashreceives.Sum(r => r.receive) - VoucherObj.sale_vouchers_cashreceives.Sum(c => c.change_given);
                    payment.totaldiscount = VoucherObj.sale_vouchers_cashreceives.Sum(c => c.discount);
                    payment.receivable = VoucherObj.total - payment.totalreceived - payment.totaldiscount;
                    payment.change_given = VoucherObj.sale_vouchers_cashreceives.Sum(c => c.change_given);
                }
                else
                {
                    // With no receives yet, the whole voucher total is receivable and
                    // totaldiscount keeps the value set by SaleVoucherPayment.
                    payment.totalreceived = decimal.Zero;
                    payment.receivable = VoucherObj.total;
                }
                // payment.receive is not set here, so balance uses the value SaleVoucherPayment
                // starts with.
                payment.balance = payment.receivable - payment.receive;
                var accounts = await DataManager.GetAccountsByBranchAndPermission();
                var discountOnPayments = await DataManager.GetDiscountOnPayments();

                // The popup is given the result of Functions.CloneObj(VoucherObj) rather than
                // VoucherObj itself. The page's voucher changes only through the
                // SaveVoucherFromPayment handler.
                var popup = new PaymentDetailPage(payment, Functions.CloneObj(VoucherObj), accounts, discountOnPayments, viewModel.IsNewVoucher)
                {
                    ActionSave = null,
                };
                // ActionSave is set to null in the initializer and then this handler is added, so
                // it is the only subscriber.
                popup.ActionSave += async (obj, type) => await SaveVoucherFromPayment(obj, type);

                await PopupNavigation.Instance.PushAsync(popup, false);
            }
            catch (Exception ex)
            {

                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsTappedPayment = false;
            }
        }

        /// <summary>
        /// Builds a voucher line from the search text, for example scanner input, when the MsBsm
        /// option is on. Exactly one filtered item is added at once, after which the box is cleared
        /// and refocused. Zero or several matches play the fail sound, which can happen on each
        /// keystroke that does not narrow the list to one item.
        /// </summary>
        private async void sbSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isBusy)
            {
                return;
            }

            if (!Options.options.MsBsm)
            {
                return;
            }
            try
            {
                // Set before SearchText is cleared, so if clearing it raises this handler again,
                // the isBusy guard returns before any filtering.
                isBusy = true;
                viewModel.FilterData();
                var single = viewModel.DataItemList.Count == 1 ? viewModel.DataItemList[0] : null;
                if (single != null)
                {
                    await Item_Tapped(single);
                    viewModel.SearchText = "";
                    sbSearch.Focus();
                }
                else
                {
                    // Plays for both no match and more than one match.
                    viewModel.AudioPlayer.Play("fail.mp3");
                }
            }
            catch (Exception ex)
            {

                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Cleared in finally so a failure in Item_Tapped does not leave the page stuck in
                // its busy state.
                isBusy = false;
            }
        }
    }
}
