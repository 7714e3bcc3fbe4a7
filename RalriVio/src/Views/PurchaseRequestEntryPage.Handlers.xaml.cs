/*
 * Event handlers for a purchase request entry page. They add detail lines through an item chooser
 * dialog; save, delete, lock or unlock the request; toggle approval and show the chosen approver;
 * and edit one detail line in a popup built in code. Save, Delete, Lock and UnLock share one
 * isBusy flag, so a second click while one is running is ignored, and an exception from any of
 * them is shown in an error dialog instead of escaping the async void handler. Item and row taps
 * use their own flags to ignore repeated taps. The edit popup binds to the page itself, so its
 * controls read and write the page's ExpectedDate, Qty and Remark, and the popup's save button
 * copies these back into the selected detail.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using RalriVio.ViewModels;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace RalriVio.Views
{
    public partial class PurchaseRequestEntryPage : ContentPage
    {
        #region Event Handler

        /// <summary>
        /// Opens the item chooser and appends a new detail line built by
        /// GetNewPurchaseRequestDetailObj when an item is chosen.
        /// </summary>
        private async void Plus_Tapped(object sender, EventArgs e)
        {
            // A second tap before the dialog shows would open another chooser, so it is dropped
            // here.
            if (isTappedItem)
                return;

            isTappedItem = true;

            // The guard is released as soon as the dialog raises DialogAppearing, so it only
            // blocks taps between the first tap and the dialog appearing.
            Action onDialogAppearing = () => isTappedItem = false;
            ItemChooseDialog.DialogAppearing += onDialogAppearing;
            // A null result means nothing was chosen, and the list is left unchanged.
            var item = await ItemChooseDialog.ChooseItemData(DataItemList);
            if (item != null)
            {
                PurchaseRequestDetailList.Add(GetNewPurchaseRequestDetailObj(item));
            }
            // Unsubscribing keeps handlers from piling up on the shared dialog across repeated
            // taps.
            ItemChooseDialog.DialogAppearing -= onDialogAppearing;

            isTappedItem = false;

            // The detail section is shown only while at least one line exists.
            slDetailList.IsVisible = PurchaseRequestDetailList.Count > 0;
        }

        /// <summary>
        /// Runs Save under the shared isBusy guard, so a double click cannot start two saves.
        /// </summary>
        private async void Save_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
                return;
            isBusy = true;

            try
            {
                await Save();
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the user; the page stays open with its
                // current data.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Reset in finally, so a failed save does not leave every busy-guarded button
                // dead.
                isBusy = false;
            }
        }

        /// <summary>
        /// Same busy guard and error handling as Save_Clicked, around Delete.
        /// </summary>
        private async void Delete_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
                return;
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

        /// <summary>
        /// Calls LockUnlockData with true; UnLock_Clicked passes false.
        /// </summary>
        private async void Lock_Clicked(object sender, EventArgs e)
        {
            if (isBusy)
                return;
            isBusy = true;

            try
            {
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
                return;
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

        /// <summary>
        /// Keeps the request's approval fields in step with the checkbox and enables the approver
        /// picker only while it is checked.
        /// </summary>
        private void ApproveCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (e.Value)
            {
                ppUser.IsEnabled = true;

                // Checking preselects the current user as approver from DataUserList and clears
                // appr_by.
                PurchaseRequest.approved = true;
                PurchaseRequest.appr_by = "";
                PurchaseRequest.appr_user_by = DataUserList.Find(d => d.userid == Variables.CurrentUser.userid);
            }
            else
            {
                // Unchecking disables the picker and clears both approver fields.
                ppUser.IsEnabled = false;

                PurchaseRequest.approved = false;
                PurchaseRequest.appr_by = "";
                PurchaseRequest.appr_user_by = null;
            }
        }

        private void lblApproveBy_Tapped(object sender, EventArgs e)
        {
            // Toggling IsChecked raises CheckedChanged, so tapping the label runs
            // ApproveCheckBox_CheckedChanged just like tapping the box.
            cbApprove.IsChecked = !cbApprove.IsChecked;
        }

        private void ppUser_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            // Shows the selection as id and name, e.g. userid "U01" and username "Ann" give "U01 ,
            // Ann".
            if (ppUser.SelectedItem is UserSync user)
            {
                ppUser.Text = user.userid + " , " + user.username;
            }
        }

        private void ppUser_PopupClosed(object sender, EventArgs e)
        {
            // Repeats the same text when the popup closes, so the field shows the selection even
            // if no change event fired.
            if (ppUser.SelectedItem is UserSync user)
            {
                ppUser.Text = user.userid + " , " + user.username;
            }
        }

        /// <summary>
        /// Builds and shows a popup for editing one detail line's expected date, quantity and
        /// remark; saving with a quantity of zero removes the line.
        /// </summary>
        private async Task SwipeItemView_Tapped(object obj)
        {
            if (isTappedListRow)
                return;

            // A parameter that is not a PurchaseRequestDetail returns before the tap guard is set.
            SelectedDetail = obj as PurchaseRequestDetail;
            if (SelectedDetail == null)
                return;

            isTappedListRow = true;

            var line1 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var line2 = new BoxView { Style = (Style)Application.Current.Resources["Line"] };
            var imgClose = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };
            var closeTap = new TapGestureRecognizer();
            // The close icon only dismisses the popup; values typed so far stay in the page
            // properties and are not copied into the detail.
            closeTap.Tapped += async (sd, er) => await PopupNavigation.Instance.PopAsync(true);
            imgClose.GestureRecognizers.Add(closeTap);

            var popupHeaderPage = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label { Text = AppResources.Edit, FontSize = 18,Style = (Style)Application.Current.Resources["BoldTextStyle"] },
                    imgClose
                }
            };

            var itemView = new Controls.ItemInfoView
            {
                Item = SelectedDetail.item
            };

            // The read permission picks which date control is visible: an editable DatePicker when
            // allowed, otherwise the DateTimeView.
            var isAllowChangeTime = Functions.IsAccessPermission("allowToChangeDate", PermissionStatus.Read);
            var transLbl = new Label
            {
                Text = "Expected Date",
                Style = (Style)Application.Current.Resources["TextStyle"]
            };
            var expectedDatePicker = new DatePicker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Format = Model.variables._default_date_format,
                IsVisible = isAllowChangeTime
            };
            expectedDatePicker.SetBinding(DatePicker.DateProperty, nameof(ExpectedDate));
            // Writes the picked day into ExpectedDate, dropping any time part through .Date.
            expectedDatePicker.DateSelected += (sd, er) =>
            {
                ExpectedDate = er.NewDate.Date;
            };

            var expectedDateView = new DateTimeView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsJustLabel = false,
                IsVisible = !isAllowChangeTime
            };
            expectedDateView.SetBinding(DateTimeView.DateProperty, nameof(ExpectedDate));
            // The popup starts from the selected line's current values; they reach the controls
            // once the binding context is set below.
            ExpectedDate = SelectedDetail.expecteddate;


            var ExpectedDateStack = new StackLayout
            {
                Children =
                {
                    transLbl,
                    expectedDatePicker,
                    expectedDateView
                }
            };

            var qtyLbl = new Label
            {
                Text = AppResources.Quantity,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };

            var qty = new NumericEntry
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FormatString = Options.options.QtDecFormat
            };
            // Two-way, so typed numbers flow into Qty and the plus and minus buttons update the
            // entry.
            qty.SetBinding(NumericEntry.NumberValueProperty, nameof(Qty), BindingMode.TwoWay);
            Qty = SelectedDetail.qty;

            var btnLess = new Button
            {
                Text = "-",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16
            };
            btnLess.Clicked += (sd, er) =>
            {
                // Qty is lowered only when it is at least 1, e.g. 1 becomes 0 and 0 stays 0, so
                // this button never makes it negative.
                if (Qty >= 1)
                    Qty -= 1;
            };

            var btnAdd = new Button
            {
                Text = "+",
                BackgroundColor = (Color)Application.Current.Resources["HfColor"],
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 40,
                HeightRequest = 40,
                FontSize = 16
            };
            btnAdd.Clicked += (sd, er) =>
            {
                // No upper limit is applied.
                Qty += 1;
            };

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    btnLess,
                    qty,
                    btnAdd
                }
            };

            var qtyLayout = new StackLayout
            {
                Children =
                {
                    qtyLbl,
                    layout
                }
            };

            var complainTypeLbl = new Label
            {
                Text = AppResources.Remark,
                Style = (Style)Application.Current.Resources["TextStyle"]
            };

            var remark = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            remark.SetBinding(Entry.TextProperty, nameof(Remark));
            Remark = SelectedDetail.remark;
            var remarkLayout = new StackLayout
            {
                Children =
                {
                    complainTypeLbl,
                    remark
                }
            };


            var stackItemView = new StackLayout
            {
                Padding = 10,
                Spacing = 15,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    itemView,
                    ExpectedDateStack,
                    qtyLayout,
                    remarkLayout
                }
            };

            var scrollView = new ScrollView
            {
                Content = stackItemView,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var saveBtn = new MyButton
            {
                Style = (Style)Application.Current.Resources["SaveButton"],
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            saveBtn.Clicked += async (sd, er) =>
            {
                // Lines are matched by prid and detailno; FindIndex gives -1 when no line matches.
                var index = PurchaseRequestDetailList.FindIndex(w => w.prid == SelectedDetail.prid && w.detailno == SelectedDetail.detailno);
                // A quantity of zero deletes the line instead of saving it, e.g. pressing minus
                // from 1 and then Save removes the row.
                if (Qty == 0)
                {
                    if (index >= 0)
                        PurchaseRequestDetailList.RemoveAt(index);
                }
                else
                {
                    // These fields change on SelectedDetail itself whether or not a matching index
                    // was found.
                    SelectedDetail.qty = Qty;
                    SelectedDetail.remark = Remark;
                    SelectedDetail.expecteddate = ExpectedDate;
                    // Reassigning the slot replaces the entry at that position in the list.
                    if (index >= 0)
                        PurchaseRequestDetailList[index] = SelectedDetail;
                }

                // Hides the detail section when the last line has just been removed.
                slDetailList.IsVisible = PurchaseRequestDetailList.Count > 0;

                await PopupNavigation.Instance.PopAsync(true);
            };

            var buttonStack = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    saveBtn
                }
            };

            var contentFrame = new Frame();
            contentFrame.Content = new StackLayout
            {
                Children =
                    {
                        popupHeaderPage,
                        line1,
                        scrollView,
                        line2,
                        buttonStack
                    }
            };
            contentFrame.BackgroundColor = Color.White;
            contentFrame.Padding = 0;
            contentFrame.CornerRadius = 5;
            contentFrame.VerticalOptions = LayoutOptions.Center;
            contentFrame.HorizontalOptions = LayoutOptions.Center;

            // With background clicks disabled, the popup closes only through the close icon or the
            // save button.
            var popupPage = new Rg.Plugins.Popup.Pages.PopupPage
            {
                Content = contentFrame,
                Padding = new Thickness(10),
                CloseWhenBackgroundIsClicked = false
            };
            // The page is the binding context, so the bindings above resolve to its ExpectedDate,
            // Qty and Remark properties.
            popupPage.BindingContext = this;

            // The await ends once the popup has been pushed, not when it closes, so the row guard
            // is released while the popup is still open.
            await PopupNavigation.Instance.PushAsync(popupPage, true);

            isTappedListRow = false;
        }

        #endregion
    }
}
