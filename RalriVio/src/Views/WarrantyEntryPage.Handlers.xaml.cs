/*
 * Handles the warranty entry page's user actions: adding an item line, saving, deleting, locking
 * and unlocking, and editing one detail line in a popup built in code. The Save, Delete, Lock and
 * UnLock handlers share the isBusy flag, so while one is awaiting, taps on any of the four are
 * ignored, and each turns a thrown exception into an error dialog. The edit popup uses the page
 * itself as its binding context, so its controls read and write page properties such as Qty,
 * Remark, IsReturned and ReturnDate. These are written back onto SelectedDetail only when the
 * popup's save button passes the serial and expiry checks. ProductCodes and Expires are filled
 * from Functions.CloneObj of the detail's lists when the popup opens and written back the same way
 * on save.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.ViewModels;
using Model;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class WarrantyEntryPage : ContentPage
    {
        /// <summary>
        /// Items not marked for expiry pass without a check. Items with no loaded item also pass
        /// without a check.
        /// </summary>
        private async Task<bool> IsExpireValid(decimal qty)
        {
            if (SelectedDetail.item == null || !SelectedDetail.item.expire)
            {
                return true;
            }
            // For an expiry-tracked item, the batch quantities held in Expires must add up to the
            // quantity being saved.
            if (!IsValidExpiryDate(Expires, qty))
            {
                // The quantity is formatted with the app's quantity format. Only a value above 1
                // takes the plural, so 2 gives "quantities" while 1 or 0.5 gives "quantity".
                string t = string.Format(Options.options.QtDecFormat, qty);
                await AlertDialog.ShowWarningDialog("Please fill expiry date for " + t + (qty > 1 ? " quantities." : " quantity."));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes only when the per-batch quantities sum exactly to qty, compared as decimals. For
        /// example, batches of 2 and 3 pass for qty 5 and fail for qty 4. A null array always
        /// fails, and an empty array sums to 0, so it passes only for qty 0.
        /// </summary>
        public static bool IsValidExpiryDate(warranty_detail_expire[] expires, decimal qty)
        {
            if (expires != null)
            {
                return expires.Sum(d => d.qty) == qty;
            }
            return false;
        }

        private void CalculateExpireListHeight()
        {
            // Each expiry row is given 65 units of height, so three batches give a list height of
            // 195.
            ExpireListHeight = (65 * Expires.Length);
        }

        private void SalePersonPopupPicker_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (ppSalePerson.SelectedItem is SalePerson salePerson)
            {
                // Shows the picked salesperson as "ref id , name"; a selection that is not a
                // SalePerson leaves the text as it was.
                ppSalePerson.Text = salePerson.saleperson_ref_id + " , " + salePerson.name;
            }
        }

        private async void Plus_Tapped(object sender, EventArgs e)
        {
            // isTappedItem stops a second tap from opening another chooser while one is pending.
            if (isTappedItem)
            {
                return;
            }
            isTappedItem = true;
            // resetTapped clears the flag when ItemChooseDialog invokes DialogAppearing, so taps
            // are accepted again once the dialog is showing.
            Action resetTapped = delegate
            {
                isTappedItem = false;
            };
            ItemChooseDialog.DialogAppearing = ItemChooseDialog.DialogAppearing + resetTapped;
            // A null result means nothing was chosen, and no line is added.
            ItemListVir item = await ItemChooseDialog.ChooseItemData(DataItemList);
            if (item != null)
            {
                WarrantyDetailList.Add(GetNewWarrantyDetailObj(item));
            }
            // The detail list section is hidden while there are no lines.
            slDetailList.IsVisible = WarrantyDetailList.Count > 0;
            // The handler is detached after each use so that repeated taps don't stack copies of
            // it on DialogAppearing.
            ItemChooseDialog.DialogAppearing = ItemChooseDialog.DialogAppearing - resetTapped;
            // The flag is cleared here as well, in case DialogAppearing was never invoked.
            isTappedItem = false;
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
            {
                return;
            }
            // Set before the await so that a second tap during Save returns at the guard above;
            // the finally block resets it even when Save throws.
            isBusy = true;
            try
            {
                await Save();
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

        private async void Delete_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            try
            {
                await Delete();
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

        private async void Lock_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            try
            {
                // true locks the record; UnLock_Clicked passes false through the same method.
                await LockUnlockData(true);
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

        private async void UnLock_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
            {
                return;
            }
            isBusy = true;
            try
            {
                await LockUnlockData(false);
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

        private async Task SwipeItemView_Tapped(object obj, Grid grid)
        {
            // A row tap is ignored while a row popup is being opened or a delete is in progress.
            if (IsTappedListRow || IsTappedDelete)
            {
                return;
            }
            SelectedDetail = obj as WarrantyDetail;
            // When the tapped object is not a WarrantyDetail, the method returns before the row is
            // highlighted or any flag is set.
            if (SelectedDetail == null)
            {
                return;
            }
            // The row stays highlighted until PushAsync returns at the end of the method.
            grid.BackgroundColor = (Color)Application.Current.Resources["Primary"];
            // Read permission on changing dates decides which return-date control is shown: an
            // editable DatePicker with permission, a DateTimeView without it.
            var IsChangeDateAllowed = Functions.IsAccessPermission("allowToChangeDate", PermissionStatus.Read);
            IsTappedListRow = true;
            BoxView BoxView = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"],
            };
            BoxView BoxView1 = new BoxView
            {
                Style = (Style)Application.Current.Resources["Line"],
            };
            Image Close = new Image
            {
                Style = (Style)Application.Current.Resources["ModalCloseImage"]
            };
            TapGestureRecognizer tpg1 = new TapGestureRecognizer();
            // Closing through this image pops the popup without copying any edited values back to
            // SelectedDetail.
            tpg1.Tapped += async delegate
            {
                await PopupNavigation.Instance.PopAsync();
            };
            Close.GestureRecognizers.Add(tpg1);
            StackLayout sl = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children = {
                    new Label {Text = AppResources.Edit, Style=(Style)Application.Current.Resources["BoldTextStyle"], FontSize=18 },
                    Close
                }
            };
            Controls.ItemInfoView ItemDes = new Controls.ItemInfoView
            {
                Item = SelectedDetail.item
            };
            Label LabelQty = new Label { Text = AppResources.Quantity, Style = (Style)Application.Current.Resources["TextStyle"] };
            NumericEntry DetailQty = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FormatString = Options.options.QtDecFormat,
            };
            // Qty is bound two-way, so the entry and the minus and plus buttons all edit the same
            // page property. It resolves against the page, which is the popup's binding context.
            DetailQty.SetBinding(NumericEntry.NumberValueProperty, "Qty", BindingMode.TwoWay);
            Qty = SelectedDetail.qty;
            Button QtyMinus = new Button { Text = "-", BackgroundColor = (Color)Application.Current.Resources["HfColor"], HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, WidthRequest = 40, HeightRequest = 40, FontSize = 16 };
            QtyMinus.Clicked += (sd, er) =>
            {
                // Decrements only from 1 or more, so Qty never goes below zero: 1.5 becomes 0.5,
                // and 0.5 cannot be reduced further.
                if (Qty >= 1)
                {
                    Qty--;
                }
            };
            Button QtyPlus = new Button { Text = "+", BackgroundColor = (Color)Application.Current.Resources["HfColor"], HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center, WidthRequest = 40, HeightRequest = 40, FontSize = 16 };
            QtyPlus.Clicked += (sd, er) =>
            {
                Qty++;
            };

            StackLayout QtyButtonSl = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { QtyMinus, DetailQty, QtyPlus } };
            StackLayout QuantitySl = new StackLayout { Children = { LabelQty, QtyButtonSl } };
            Label LabelRemark = new Label { Text = AppResources.Remark, Style = (Style)Application.Current.Resources["TextStyle"] };
            Entry DetailRemark = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            DetailRemark.SetBinding(Entry.TextProperty, "Remark");
            Remark = SelectedDetail.remark;
            StackLayout DetailRemarkSl = new StackLayout { Children = { LabelRemark, DetailRemark } };
            Label LabelIsReturned = new Label { Text = AppResources.Returned, Style = (Style)Application.Current.Resources["TextStyle"] };
            Switch DetailReturned = new Switch { HorizontalOptions = LayoutOptions.StartAndExpand };
            DetailReturned.SetBinding(Switch.IsToggledProperty, "IsReturned");
            IsReturned = SelectedDetail.returned_cus;
            // The row height is set from the detail's stored returned flag when the popup opens.
            isreturn_rowd.Height = IsReturned ? GridLength.Auto : 0;
            // Unlike Qty and Remark, toggling writes warehouseid and warehouse straight onto
            // SelectedDetail, before save is pressed. Turning it on sets ReturnDate to now and the
            // user's default warehouse. Turning it off clears all three.
            DetailReturned.Toggled += (sd, er) =>
            {
                IsReturned = er.Value;
                if (IsReturned)
                {
                    ReturnDate = DateTime.Now;
                    SelectedDetail.warehouseid = Variables.CurrentUser.default_warehouseid;
                    // The warehouse object is replaced only when the id is found in
                    // Warehouse_Dict; otherwise the detail keeps its previous warehouse object.
                    if (SelectedDetail.warehouseid.HasValue && Warehouse_Dict.ContainsKey(SelectedDetail.warehouseid.Value))
                    {
                        SelectedDetail.warehouse = Warehouse_Dict[SelectedDetail.warehouseid.Value];
                    }
                }
                else
                {
                    ReturnDate = null;
                    SelectedDetail.warehouseid = null;
                    SelectedDetail.warehouse = null;
                }
            };
            StackLayout DetailReturnedSl = new StackLayout { Children = { LabelIsReturned, DetailReturned } };
            Label LabelReturnDate = new Label { Text = AppResources.ReturnedDate, Style = (Style)Application.Current.Resources["TextStyle"] };
            DatePicker DetailReturnDate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = IsChangeDateAllowed,
                Format = variables._default_date_format
            };
            DetailReturnDate.SetBinding(DatePicker.DateProperty, "ReturnDate");
            ReturnDate = SelectedDetail.returned_cus_date.HasValue ? SelectedDetail.returned_cus_date : null;
            DetailReturnDate.DateSelected += (sd, er) =>
            {
                // Only the date part is kept, so a return date picked here has its time at
                // midnight.
                ReturnDate = er.NewDate.Date;
            };

            // Both return-date controls bind to ReturnDate. Their IsVisible values are opposite,
            // so exactly one of them is shown.
            DateTimeView DetailReturnDateTime = new DateTimeView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsJustLabel = false,
                IsVisible = !IsChangeDateAllowed,
            };
            DetailReturnDateTime.SetBinding(DateTimeView.DateProperty, "ReturnDate");
            StackLayout DetailReturnDateSl = new StackLayout
            {
                Children = { LabelReturnDate, DetailReturnDate, DetailReturnDateTime },
            };
            // The return date and warehouse sections are shown only while IsReturned is true; the
            // binding names the page as its source explicitly.
            DetailReturnDateSl.SetBinding(IsVisibleProperty, new Binding("IsReturned", source: this));
            Label LabelReturnedWhs = new Label { Text = AppResources.Warehouse, Style = (Style)Application.Current.Resources["TextStyle"] };
            Entry DetailReturnedWhs = new Entry
            {
                IsReadOnly = true,
                TextColor = Color.Gray,
                Text = SelectedDetail.warehouse?.name,
            };
            // The warehouse name is bound through SelectedDetail, so it can follow the warehouse
            // set by the returned toggle.
            DetailReturnedWhs.SetBinding(Entry.TextProperty, "SelectedDetail.warehouse.name");
            StackLayout DetailReturnedWhsSl = new StackLayout
            {
                Children = { LabelReturnedWhs, DetailReturnedWhs }
            };
            DetailReturnedWhsSl.SetBinding(IsVisibleProperty, new Binding("IsReturned", source: this));
            StackLayout slDetail = new StackLayout
            {
                Padding = 10,
                Spacing = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    ItemDes,
                    QuantitySl,
                    DetailRemarkSl,
                    DetailReturnedSl,
                    DetailReturnDateSl,
                    DetailReturnedWhsSl
                }
            };
            if (SelectedDetail.item != null)
            {
                // A serial item gets the product-code view only; the expiry view is added only for
                // items that are not serial.
                if (SelectedDetail.item.serial)
                {
                    ProductCodes = Functions.CloneObj(SelectedDetail.warranty_detail_product_codes);
                    slDetail.Children.Add(InitializeProCodeView());
                }
                else if (SelectedDetail.item.expire)
                {
                    Expires = Functions.CloneObj(SelectedDetail.warranty_detail_expires);
                    slDetail.Children.Add(InitializeExpireView());
                }
            }
            ScrollView scrollView = new ScrollView
            {
                Content = slDetail,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            MyButton SaveButton = new MyButton
            {
                Style = (Style)Application.Current.Resources["SaveButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand,
            };
            SaveButton.Clicked += async (sd, er) =>
            {
                // The line is found by its warranty id and detail id pair; -1 means no matching
                // line is in the list.
                int index = WarrantyDetailList.FindIndex(w => w.warrantyid == SelectedDetail.warrantyid && w.warrantydetailid == SelectedDetail.warrantydetailid);
                // A quantity of zero deletes the line. It leaves the list only when a match exists
                // and DeleteWarrantyDetail returns true, and the popup closes in either case.
                if (Qty == decimal.Zero)
                {
                    if (index >= 0 && await DeleteWarrantyDetail(WarrantyDetailList[index]))
                    {
                        WarrantyDetailList.RemoveAt(index);
                    }
                }
                else
                {
                    // When a check fails, the handler returns before anything is written and the
                    // popup stays open.
                    if (!await IsProductCodesValid(Qty) || !await IsExpireValid(Qty))
                    {
                        return;
                    }
                    SelectedDetail.qty = Qty;
                    SelectedDetail.returned_cus = IsReturned;
                    SelectedDetail.returned_cus_date = ReturnDate;
                    SelectedDetail.remark = Remark;
                    // linecost is unit price times the new quantity, so a price of 12.50 with Qty
                    // 4 gives 50.00.
                    SelectedDetail.linecost = SelectedDetail.item_price * SelectedDetail.qty;
                    if (SelectedDetail.item != null && SelectedDetail.item.serial)
                    {
                        SelectedDetail.warranty_detail_product_codes = Functions.CloneObj(ProductCodes);
                    }
                    if (SelectedDetail.item != null && SelectedDetail.item.expire)
                    {
                        SelectedDetail.warranty_detail_expires = Functions.CloneObj(Expires);
                    }
                    if (index >= 0)
                    {
                        WarrantyDetailList[index] = SelectedDetail;
                    }
                }
                slDetailList.IsVisible = WarrantyDetailList.Count > 0;
                // The list section's visibility is refreshed before the popup closes, since a
                // zero-quantity save may have removed the last line.
                await PopupNavigation.Instance.PopAsync();
            };
            StackLayout EditButtonSl = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children = { SaveButton }
            };
            Frame InnerFram = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        sl, BoxView, scrollView, BoxView1,
                        EditButtonSl
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            // CloseWhenBackgroundIsClicked is false, so the popup closes only through the close
            // image or the save button.
            PopupPage popupPage = new PopupPage
            {
                Content = InnerFram,
                Padding = new Thickness(10),
                BindingContext = this,
                CloseWhenBackgroundIsClicked = false
            };
            // Stock data for serial or expiry items is loaded each time the popup appears. The
            // call reads default_warehouseid.Value, so it is skipped when the current user has no
            // default warehouse.
            popupPage.Appearing += async (sd, er) =>
            {
                if (SelectedDetail.item != null && SelectedDetail.itemid.HasValue && Variables.CurrentUser.default_warehouseid.HasValue)
                {
                    // Serial is checked before expiry, matching the choice of view made when the
                    // popup was built.
                    if (SelectedDetail.item.serial)
                    {
                        await GetProductCodeData(SelectedDetail.itemid.Value, Variables.CurrentUser.default_warehouseid.Value);
                    }
                    else if (SelectedDetail.item.expire)
                    {
                        await GetExpireDateData(SelectedDetail.itemid.Value, Variables.CurrentUser.default_warehouseid.Value);
                    }
                }
            };
            await PopupNavigation.Instance.PushAsync(popupPage);
            // The row-tap guard and highlight are reset once PushAsync returns.
            IsTappedListRow = false;
            grid.BackgroundColor = Color.White;
        }
    }
}
