/*
 * Handles saving, deleting, locking and attachments for the expense entry page. Save validates the
 * form and copies the ids of the picked objects into the expense. When the server returns a time,
 * Save checks clock drift, syncs the attachment with blob storage, gives new records a reference
 * id and posts to the API; it then writes the local database whether or not the server was
 * reached. The attachment frame's handlers record pending changes in IsAttachmentDataChange and
 * PendingDeleteUrl, and ConfirmExpenseSave either saves these or rolls them back. Save,
 * LockUnlockData and Delete share page state, and UpdateLockUnlockDelete recomputes the buttons
 * and title from the lock flag and permissions.
 */
using APIAccess;

using AzureBlobHelper;

using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class ExpenseEntryPage : ContentPage
    {
        /// <summary>
        /// Returns true when no attachment change is left pending. If the user confirms, it saves
        /// and returns false whatever the save result; if the user declines, it discards the local
        /// file and restores the url.
        /// </summary>
        public async Task<bool> ConfirmExpenseSave()
        {
            try
            {
                if (!IsAttachmentDataChange) return true;

                if (await AlertDialog.ShowConfirmationDialog(AppResources.ExpenseConfirmation))
                {
                    var result = await Save();
                    // On success Save has already cleared the flag, so it stays true only when the
                    // save failed.
                    IsAttachmentDataChange = IsAttachmentDataChange && !result;
                    return false;
                }
                else
                {
                    Functions.DeleteAttachmentFromLocal(Expense.expenseid.ToString(), OldAttachmentFileName);
                    // Puts back the url that UnAttached moved into PendingDeleteUrl, so a
                    // discarded removal keeps the original blob reference; with no pending url,
                    // imgurl is left as it is.
                    Expense.imgurl = PendingDeleteUrl ?? Expense.imgurl;
                    PendingDeleteUrl = null;
                    IsAttachmentDataChange = false;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // An exception also returns false, as the confirm branch does.
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Returns false on failed validation, a missing account, a currency mismatch, a failed
        /// clock check or an exception, and true only after the local database write.
        /// </summary>
        public async Task<bool> Save()
        {
            if (Expense == null ||
                !ppExpSubgroup.Validate() ||
                !meDescription.Validate())
            {
                return false;
            }
            // A null account gives a null accid, which stops the save here.
            Expense.accid = Expense.account?.accid;
            if (Expense.accid == null)
            {
                await AlertDialog.ShowInformationDialog(AppResources.NotFindAccount);
                return false;
            }
            Expense.currid = Expense.currency?.currid;
            // The expense currency must equal the account's currency; the account is known to be
            // non-null here because accid was found.
            if (Expense.currid != Expense.account?.currid)
            {
                await AlertDialog.ShowWarningDialog(AppResources.InvalidAccountCurr);
                return false;
            }
            Expense.routeid = Expense.route?.routeid;
            Expense.userid = Variables.CurrentUser?.userid;
            if (SelectedGroup != null)
            {
                // Looks up the journal type whose typeofgroup matches the selected group.
                Expense.journaltype = Model.variables._default_expense_journal_type.FirstOrDefault(d => d.typeofgroup == SelectedGroup.typeofgroup).journaltype;
            }
            if (Expense.expense_subgroup != null)
            {
                Expense.expensesubid = Expense.expense_subgroup.expensesubid;
            }
            // The record is marked dirty before any server attempt, and only a server save that
            // affects rows clears the flag, so a record saved only locally stays dirty.
            if (!Expense.dirty)
            {
                Expense.dirty = true;
            }
            try
            {
                // The shared semaphore is released in the finally block, so the early return after
                // the clock check also releases it.
                await Variables.semaphore.WaitAsync();
                // Looked up before any server work; its result picks insert or update further
                // down.
                Models.Expense resultExpense = await DataAccess.Expense.GetAsync(Expense.expenseid);
                // A null server time is treated as offline: the whole server block is skipped and
                // the expense goes only to the local database.
                DateTime? serverDateTime = await Functions.CheckNetworkAvailableByServerDateTime();
                if (serverDateTime != null)
                {
                    // A failed clock check aborts before anything is written, locally or remotely.
                    if (!await Functions.CheckDiffOfServerAndDeviceDateTime(serverDateTime.Value))
                    {
                        return false;
                    }

                    #region SaveToCloud
                    if (Variables.IsCloudStorageUse)
                    {
                        // A removal staged by UnAttached; the url is cleared only when the blob
                        // delete succeeds, so a failed delete is tried again on the next save.
                        if (!string.IsNullOrWhiteSpace(PendingDeleteUrl) && await BlobStorage.DeleteFileAsync(PendingDeleteUrl))
                            PendingDeleteUrl = null;

                        // A local attachment means a new image: the old blob is deleted, the image
                        // is uploaded under a random name, and the local copy is removed only if
                        // the upload returned a url.
                        var attachStream = Functions.GetAttachmentFromLocal(Expense.expenseid.ToString(), OldAttachmentFileName);
                        if (attachStream != null)
                        {
                            if (!string.IsNullOrWhiteSpace(Expense.imgurl))
                            {
                                await BlobStorage.DeleteFileAsync(Expense.imgurl);
                            }
                            Expense.imgurl = await Functions.UploadToBlob(attachStream, Variables.AppId, BlobStorage.MediaType.IMAGE, "e", Guid.NewGuid().ToString() + ".jpeg");
                            if (!string.IsNullOrWhiteSpace(Expense.imgurl))
                            {
                                Functions.DeleteAttachmentFromLocal(Expense.expenseid.ToString(), OldAttachmentFileName);
                            }
                        }
                    }
                    #endregion

                    #region Set expense_ref_id
                    // Only records not yet on the server get a new reference id, prefixed with
                    // "TR" and the counter id.
                    if (!Expense.is_serverdata)
                    {
                        var identity = "TR" + Variables.CounterId;
                        var tableName = "expense";
                        var colName = "expense_ref_id";
                        Expense.expense_ref_id = APIAccess.Shared.Helper.GenerateNewStringId(identity, tableName, colName);
                    }
                    #endregion

                    // With zero affected rows the record stays dirty and not server data, but it
                    // is still saved locally below.
                    var affRow = await APIAccess.expense.Save(Expense);
                    if (affRow > 0)
                    {
                        Expense.dirty = false;
                        Expense.is_serverdata = true;
                    }
                }

                #region SaveToLocalDB
                // Insert or update follows the lookup made before the server call, not the server
                // result.
                if (resultExpense == null)
                {
                    await DataAccess.Expense.InsertAsync(Expense);
                }
                else
                {
                    await DataAccess.Expense.UpdateAsync(Expense);
                }
                #endregion

                IsAttachmentDataChange = false;

                //refresh expense page
                if (Type == "ex" || Type == "oi")
                {
                    ShouldRefresh.IsShouldRefreshExpense = true;
                }
                else if (Type == "pd")
                {
                    ShouldRefresh.IsShouldRefreshPurchaseExpense = true;
                }

                // Save may run with a changed lock flag from LockUnlockData, so the buttons and
                // title are recomputed here.
                this.UpdateLockUnlockDelete();
                DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);

                return true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
            finally
            {
                Variables.semaphore.Release();
            }
        }
        /// <summary>
        /// Locking goes through a full save; a failed validation or a failed save puts the flag
        /// back.
        /// </summary>
        private async Task LockUnlockData(bool _lock)
        {
            // Save persists Expense.@lock, so the flag must be set before calling it.
            Expense.@lock = _lock;
            if (!await Save())
                Expense.@lock = !_lock;

            // Save only refreshes the buttons on success, so this call makes them match the flag
            // after a rollback.
            UpdateLockUnlockDelete();
        }
        /// <summary>
        /// A locked expense hides Delete, Lock and Save and disables the attachment frame; Edit
        /// permission is checked against the expense date.
        /// </summary>
        private void UpdateLockUnlockDelete()
        {
            IsShowDelete = Expense != null &&
                !Expense.@lock &&
                Functions.IsAccessPermission("cmdExpenseAndOthersIncome", PermissionStatus.Delete);

            IsShowLock = Expense != null && !Expense.@lock;

            // Reads IsShowLock from the line above, so the order of these assignments matters.
            IsShowUnLock = Expense != null && !IsShowLock &&
                Functions.IsAccessPermission("cmdExpenseAndOthersIncome", PermissionStatus.Unlock);

            IsShowSave = Expense != null &&
                !Expense.@lock &&
                Functions.IsAccessPermission("cmdExpenseAndOthersIncome", PermissionStatus.Edit, Expense.expensedate);

            // attachFrame is null until InitializeAttachmentLayout has run.
            if (attachFrame != null)
            {
                attachFrame.IsEnableLayout = Expense != null && !Expense.@lock &&
                    Functions.IsAccessPermission("cmdExpenseAndOthersIncome", PermissionStatus.Edit, Expense.expensedate);
            }

            // A locked record gets the lock icon before the title, and an unlocked one a leading
            // space; any other Type leaves the title unchanged.
            if (Type == "ex" || Type == "pd")
            {
                Title = (Expense.@lock ? Variables.LockIcon : "") + " " + AppResources.ExpenseDetail;
            }
            else if (Type == "oi")
            {
                Title = (Expense.@lock ? Variables.LockIcon : "") + " " + AppResources.OtherIncomeDetail;
            }

        }
        /// <summary>
        /// For server records the server delete must affect rows before the blob, local file and
        /// database row are removed; if it affects none, nothing local changes and the page stays
        /// open. Local-only records are removed without a network check.
        /// </summary>
        public async Task Delete()
        {
            try
            {
                if (await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?"))
                {
                    if (Expense.is_serverdata)
                    {
                        // Without a connection it returns after the alert, deleting nothing.
                        if (!await Functions.IsConnectedWithServerAndShowAlert(null)) return;
                        if ((await APIAccess.expense.Delete(Expense)) > 0)
                        {
                            if (!string.IsNullOrWhiteSpace(Expense.imgurl))
                            {
                                await BlobStorage.DeleteFileAsync(Expense.imgurl);
                            }
                            Functions.DeleteAttachmentFromLocal(Expense.expenseid.ToString(), OldAttachmentFileName);
                            await DataAccess.Expense.DeleteAsync(Expense.expenseid);
                            IsAttachmentDataChange = false;

                            //refresh Expense page
                            if (Type == "ex" || Type == "oi")
                            {
                                ShouldRefresh.IsShouldRefreshExpense = true;
                            }
                            else if (Type == "pd")
                            {
                                ShouldRefresh.IsShouldRefreshPurchaseExpense = true;
                            }

                            // The page leaves the navigation stack only after every cleanup step
                            // above.
                            Functions.RemovePageFromNavigationStack(typeof(ExpenseEntryPage));
                        }
                    }
                    else
                    {
                        // A local-only record has no server row, so only the local file and
                        // database row are removed.
                        Functions.DeleteAttachmentFromLocal(Expense.expenseid.ToString(), OldAttachmentFileName);
                        await DataAccess.Expense.DeleteAsync(Expense.expenseid);
                        IsAttachmentDataChange = false;

                        //refresh Expense page
                        if (Type == "ex" || Type == "oi")
                        {
                            ShouldRefresh.IsShouldRefreshExpense = true;
                        }
                        else if (Type == "pd")
                        {
                            ShouldRefresh.IsShouldRefreshPurchaseExpense = true;
                        }

                        Functions.RemovePageFromNavigationStack(typeof(ExpenseEntryPage));
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        /// <summary>
        /// Builds the attachment frame, binds its image to ImgSource and wires the attach and
        /// remove handlers that record pending changes.
        /// </summary>
        private void InitializeAttachmentLayout()
        {
            attachFrame = new Controls.AttachFrame();
            attachFrame.SetBinding(Controls.AttachFrame.AttachImageSourceProperty, "ImgSource");

            attachFrame.Attached += (stream) =>
            {
                // A null stream leaves the file, image and flag unchanged.
                if (stream == null) return;
                if (stream != null)
                {
                    // The new image is stored locally under a random .jpeg name; Save later
                    // uploads the local attachment.
                    Functions.SaveAttachmentToLocal(Expense.expenseid.ToString(), Guid.NewGuid().ToString() + ".jpeg", stream);
                }
                ImgSource = Functions.GetAttachmentPathFromLocal(Expense.expenseid.ToString(), OldAttachmentFileName);
                // Marks a pending change so that ConfirmExpenseSave asks before the page is left
                // unsaved.
                IsAttachmentDataChange = true;

            };

            // Online, the blob is marked for deletion at the next save and the url is cleared.
            // Offline, the url is kept while the local file is still removed.
            attachFrame.UnAttached += async (stream) =>
            {
                //Delete from cloud and mark in Expense
                if (!string.IsNullOrWhiteSpace(Expense.imgurl) &&
                              Functions.IsInternetAvailable())
                {
                    // PendingDeleteUrl is either consumed by the cloud step in Save or restored to
                    // imgurl when ConfirmExpenseSave is declined.
                    PendingDeleteUrl = Expense.imgurl;
                    Expense.imgurl = "";
                }
                Functions.DeleteAttachmentFromLocal(Expense.expenseid.ToString(), OldAttachmentFileName);

                IsAttachmentDataChange = true;
            };

            slAttachLayout.Children.Add(attachFrame);
        }

        private async Task OpenOptionPopup()
        {
            // Blocks a second popup from a repeated tap; the Disappearing handler resets the flag
            // however the popup closes.
            if (IsTappedOptionPopup) return;
            IsTappedOptionPopup = true;

            BoxView line1 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            BoxView line2 = new BoxView() { Style = (Style)Application.Current.Resources["Line"] };
            Image imgClose = new Image { Style = (Style)Application.Current.Resources["ModalCloseImage"] };

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (sd, er) =>
            {
                await PopupNavigation.Instance.PopAsync(true);
            };
            imgClose.GestureRecognizers.Add(tapGestureRecognizer);

            StackLayout headerLayout = new StackLayout
            {
                Padding = 10,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    new Label{Text=AppResources.Options, FontSize=18,Style=(Style)Application.Current.Resources["BoldTextStyle"] },
                    imgClose
                }
            };

            // Height is 46 per row against a row height of 45; for example, 4 options give 184,
            // and a null list gives 0.
            ListView listView = new ListView
            {
                ItemsSource = DataOptionValueList,
                HeightRequest = 46 * (DataOptionValueList?.Count ?? 0),
                RowHeight = 45,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label valueLabel = new Label { Style = (Style)Application.Current.Resources["TextStyle"] };
                    valueLabel.SetBinding(Label.TextProperty, nameof(Models.OptionValue.ovalue));

                    StackLayout viewCellLayout = new StackLayout
                    {
                        Padding = 10,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            valueLabel
                        }
                    };

                    return new ViewCell { View = viewCellLayout };
                })
            };
            listView.ItemSelected += async (sd, er) =>
            {
                // Returns when the selection is null; otherwise the chosen value replaces the
                // description and the popup closes.
                Models.OptionValue selectedItem = er.SelectedItem as Models.OptionValue;
                if (selectedItem == null) return;

                Expense.description = selectedItem.ovalue;

                await PopupNavigation.Instance.PopAsync(true);
            };

            StackLayout bodyLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
                Children =
                {
                    listView
                }
            };

            Frame frameMain = new Frame
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        headerLayout,
                        line1,
                        bodyLayout,
                        line2
                    }
                },
                BackgroundColor = Color.White,
                Margin = new Thickness(10, 10, 10, 10),
                Padding = 0,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 300,
            };

            var page = new PopupPage
            {
                Content = frameMain
            };

            page.Disappearing += (sd, er) =>
            {
                IsTappedOptionPopup = false;
            };
            // The popup opens animated; its handlers close it through PopupNavigation.
            await PopupNavigation.Instance.PushAsync(page, true);

        }

    }
}
