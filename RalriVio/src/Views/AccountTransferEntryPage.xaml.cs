/*
 * Drives the editor page for a single account transfer, which can create, edit, save, delete, lock
 * and unlock it and attach an image. OnAppearing runs once per page instance. It either builds a
 * new transfer (GetNewObj) or loads a stored one (GetData), then sets the amount label,
 * exchange-rate visibility and decimal formats, and fills the account list. Save checks the device
 * clock against the server time and syncs the attachment with blob storage when cloud storage is
 * used. It then sends the record to the API and always writes it to the local store. Three fields
 * carry attachment state between the attach handlers, ConfirmSave and Save:
 * IsAttachmentDataChange, PendingDeleteUrl and OldAttachmentFileName. The four button handlers
 * share one isBusy flag so their actions never overlap.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Model;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [QueryProperty("TransferId", "TransferId")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountTransferEntryPage : ContentPage
    {
        /// <summary>
        /// Created only by InitializeAttachmentLayout when cloud storage is in use and the option
        /// value is "Cloud"; otherwise it stays null, which UpdateLockUnlockDelete checks for.
        /// </summary>
        private AttachFrame attachFrame;
        /// <summary>
        /// Local attachment name "attach_&lt;tranid&gt;.jpeg", set once the transfer is known; used
        /// to look up, read and delete the local copy kept under the transfer's id.
        /// </summary>
        string OldAttachmentFileName;
        /// <summary>
        /// Blob URL the user removed while online. Save deletes that blob and clears this only if
        /// the delete succeeds; answering No in ConfirmSave puts it back into url_attach.
        /// </summary>
        string PendingDeleteUrl;

        private string transferId;
        /// <summary>
        /// Filled from the Shell query parameter. A null value becomes an empty string, which
        /// OnAppearing treats as a request for a new transfer.
        /// </summary>
        public string TransferId
        {
            get { return transferId; }
            set { transferId = Uri.UnescapeDataString(value ?? string.Empty); OnPropertyChanged(); }
        }

        private AccountTransfer accountTransfer;
        public AccountTransfer AccountTransfer
        {
            get { return accountTransfer; }
            set { accountTransfer = value; OnPropertyChanged(); }
        }

        ImageSource imgSource;
        public ImageSource ImgSource
        {
            get { return imgSource; }
            set { imgSource = value; OnPropertyChanged(); }
        }

        private string pageTitle;
        public string PageTitle
        {
            get { return pageTitle; }
            set { pageTitle = value; OnPropertyChanged(); }
        }

        private string withdrawalDec;
        public string WithdrawalDec
        {
            get { return withdrawalDec; }
            set { withdrawalDec = value; OnPropertyChanged(); }
        }

        private string depositDec;
        public string DepositDec
        {
            get { return depositDec; }
            set { depositDec = value; OnPropertyChanged(); }
        }

        private bool isShowDelete;
        public bool IsShowDelete
        {
            get { return isShowDelete; }
            set { isShowDelete = value; OnPropertyChanged(); }
        }

        private bool isShowSave;
        public bool IsShowSave
        {
            get { return isShowSave; }
            set { isShowSave = value; OnPropertyChanged(); }
        }

        private bool isShowLock;
        public bool IsShowLock
        {
            get { return isShowLock; }
            set { isShowLock = value; OnPropertyChanged(); }
        }

        private bool isShowUnLock;
        public bool IsShowUnLock
        {
            get { return isShowUnLock; }
            set { isShowUnLock = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Starts true so the label reads Amount before both accounts are chosen.
        /// </summary>
        private bool isSameCurrency = true;
        public bool IsSameCurrency
        {
            get { return isSameCurrency; }
            set { isSameCurrency = value; OnPropertyChanged(); }
        }

        private bool isVisibleAttachImage;
        public bool IsVisibleAttachImage
        {
            get { return isVisibleAttachImage; }
            set { isVisibleAttachImage = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Set only after a full load succeeds. OnAppearing fires again when popups or child pages
        /// close, and this prevents reloading over the user's edits.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// One flag shared by Save, Delete, Lock and UnLock; a second tap while any of them runs is
        /// ignored, and the finally blocks always reset it.
        /// </summary>
        bool isBusy = false;
        /// <summary>
        /// Set true only by the attach and unattach handlers; ConfirmSave prompts only while it is
        /// true, so edits to other fields alone do not trigger the prompt.
        /// </summary>
        bool IsAttachmentDataChange = false;

        /// <summary>
        /// GetRequiredData clears and refills the same list instance rather than replacing it.
        /// </summary>
        public List<Account> DataAccountList { get; set; }

        public Command BackCommand { get; private set; }

        public AccountTransferEntryPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the rule is added to the ppAccount control
            // created there.
            SetupValidation();
            DataAccountList = new List<Account>();

            Title = AppResources.AccTransDetail;

            // For a new transfer, this Add-permission value stays in effect until
            // UpdateLockUnlockDelete recomputes it with the Edit permission after a load or save.
            IsShowSave = Functions.IsAccessPermission("cmdAccountTransfer", PermissionStatus.Add);
         
            // Shows the exchange rate with eight decimal places.
            neCurrRate.FormatString = "{0:N8}";

            BackCommand = new Command(async (x) => await ExecuteBackCommand());

            if (Variables.IsCloudStorageUse && Options.options.ValnotecHM == "Cloud")
            {
                InitializeAttachmentLayout();
            }

            // Points the XAML bindings, and the attachFrame binding on "ImgSource", at this page's
            // own properties.
            BindingContext = this;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (isInitialized)
                return;

            try
            {
                if (string.IsNullOrWhiteSpace(TransferId))
                {
                    // For a new record, GetData is skipped, so the image source and lock-based
                    // button states keep their defaults.
                    AccountTransfer = await GetNewObj();
                    OldAttachmentFileName = "attach_" + AccountTransfer.tranid.ToString() + ".jpeg";
                }
                else
                {
                    await GetData();
                }

                // Runs on both paths, after AccountTransfer exists, because it reads the chosen
                // accounts and may write curr_rate.
                GenerateAmountLabelAndExchangeRate();
                await AssignDecPlace();
                await GetRequiredData();

                isInitialized = true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        /// <summary>
        /// Runs on every size change. Phones stack the two panels in rows 0 and 1 of one column;
        /// other devices put them side by side in columns 0 and 1.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (Variables.isPhone)
            {
                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 0, 1);
            }
            else
            {
                UpperLayout.Children.Add(slLeft, 0, 0);
                UpperLayout.Children.Add(slRight, 1, 0);
            }
        }

        /// <summary>
        /// Returning true cancels the default back action. Navigation then happens only from the
        /// queued callback, when ConfirmSave allows it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {

                    //If no changes were made, it will skip this and simply go back.
                    if (await ConfirmSave())
                    {
                        await Shell.Current.GoToAsync("//AccountTransferListPage");
                    }
                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
            });

            //Disable BackButton
            return true;
        }

        /// <summary>
        /// Like the other button handlers, it reports any exception in a dialog instead of letting
        /// it escape the async void method.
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

        private async void ppAccount_PopupClosed(object sender, EventArgs e)
        {
            // Compares currencies only when both accounts are set; otherwise the previous
            // IsSameCurrency value is kept.
            if (AccountTransfer.from_account != null && AccountTransfer.to_account != null)
            {
                IsSameCurrency = AccountTransfer.from_account.currid == AccountTransfer.to_account.currid;
            }

            GenerateAmountLabelAndExchangeRate();
            await AssignDecPlace();
        }

        private async Task AssignDecPlace()
        {
            var from_curr = await ObjectDataManager.GetCurrency(AccountTransfer?.from_account?.currid);
            var withdrawal_mask = Model.functions.GetCurrencyFormat(from_curr == null ? 0 : from_curr.dec_place);
            WithdrawalDec = "{0:" + withdrawal_mask + "}";

            var to_curr = await ObjectDataManager.GetCurrency(AccountTransfer?.to_account?.currid);
            var deposit_mask = Model.functions.GetCurrencyFormat(to_curr == null ? 0 : to_curr.dec_place);
            DepositDec = "{0:" + deposit_mask + "}";

        }

        /// <summary>
        /// Builds an unsaved transfer with a fresh tranid and a locally generated reference id. It
        /// preloads the user's default account as the source when one is set. curr_rate starts at 0
        /// until GenerateAmountLabelAndExchangeRate may set it.
        /// </summary>
        private async Task<AccountTransfer> GetNewObj()
        {
            return new AccountTransfer
            {
                tranid = Guid.NewGuid(),
                tran_ref_id = await DataAccess.AccountTransfer.GetNewAccTransferId(),
                branchid = Variables.CurrentUser.branchid,
                from_accid = Variables.CurrentUser?.default_accid,
                remark = "",
                trandate = DateTime.Now,
                curr_rate = 0,
                from_account = Variables.CurrentUser?.default_accid != null
                    ? await ObjectDataManager.GetAccount((Guid)Variables.CurrentUser.default_accid)
                    : null
            };
        }

        /// <summary>
        /// A local attachment file, such as one picked but not yet uploaded, takes priority over
        /// the stored blob URL as the image shown. Errors are shown here and not rethrown, so
        /// OnAppearing continues afterwards.
        /// </summary>
        private async Task GetData()
        {
            try
            {
                AccountTransfer = await DataAccess.AccountTransfer.GetWithChildAsync(Guid.Parse(TransferId));

                OldAttachmentFileName = "attach_" + AccountTransfer.tranid.ToString() + ".jpeg";
                string path = Functions.GetAttachmentPathFromLocal(AccountTransfer.tranid.ToString(), OldAttachmentFileName);
                if (!string.IsNullOrWhiteSpace(path))
                {
                    ImgSource = path;
                }
                else
                {
                    ImgSource = AccountTransfer.url_attach;
                }

                IsSameCurrency = AccountTransfer?.from_account?.currid == AccountTransfer?.to_account?.currid;
                await AssignDecPlace();
                UpdateLockUnlockDelete();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        private async Task GetRequiredData()
        {
            // Clearing first keeps a repeated call from adding duplicate entries.
            DataAccountList.Clear();

            List<Account> accounts = await DataManager.GetAccountsByBranchAndPermission();
            // Leaves out the user's default account, which is also the preset source account for
            // new transfers.
            DataAccountList.AddRange(accounts.FindAll(acc => acc.accid != Variables.CurrentUser?.default_accid));
        }

        /// <summary>
        /// The exchange-rate section appears when either chosen account uses a currency other than
        /// the default. When both accounts use the default currency, or neither is chosen, the
        /// section is hidden and curr_rate is set to the default currency's rate.
        /// </summary>
        private void GenerateAmountLabelAndExchangeRate()
        {
            if (IsSameCurrency)
            {
                lblAmount.Text = AppResources.Amount;
            }
            else
            {

                lblAmount.Text = AppResources.WithdrawAmount;
            }

            if (AccountTransfer?.from_account != null && AccountTransfer.from_account.currid != Variables.DefaultCurrencyId
                || AccountTransfer?.to_account != null && AccountTransfer.to_account.currid != Variables.DefaultCurrencyId)
            {
                slExchangeRate.IsVisible = true;
            }
            else
            {
                slExchangeRate.IsVisible = false;
                AccountTransfer.curr_rate = Functions.GetCurrencyRate(Variables.DefaultCurrencyId);
            }
        }

        private async Task ExecuteBackCommand()
        {
            // ConfirmSave returns false when the user chose to save or an error occurred, so the
            // page stays open.
            if (!await ConfirmSave()) //Cancel is Pressed
            {
                return;
            }

            await Shell.Current.GoToAsync("//AccountTransferListPage");
        }

        private void SetupValidation()
        {
            // The rule passes only when a destination account is chosen, and Save relies on this
            // before it reads to_account.accid.
            ppAccount.Rules.Add(new ValidationRule
            {
                Rule = t => AccountTransfer.to_account != null,
                ErrMsg = AppResources.ToAccountWarning
            });
        }

        /// <summary>
        /// Returns true when leaving is allowed. If the user answers Yes, it saves and returns
        /// false, so the page stays open, and the change flag is cleared only if the save worked.
        /// If the user answers No, it discards the local attachment, restores any URL removed
        /// before, and allows leaving.
        /// </summary>
        public async Task<bool> ConfirmSave()
        {
            try
            {
                if (!IsAttachmentDataChange)
                    return true;

                if(await AlertDialog.ShowConfirmationDialog(AppResources.ExpenseConfirmation)) //Yes
                {
                    bool isSave = await Save();
                    // Stays true only when the save failed, so the prompt appears again on the
                    // next attempt.
                    IsAttachmentDataChange = IsAttachmentDataChange && !isSave;
                    return false; //cancel backbutton
                }
                else //No
                {
                    Functions.DeleteAttachmentFromLocal(AccountTransfer.tranid.ToString(), OldAttachmentFileName);
                    AccountTransfer.url_attach = PendingDeleteUrl ?? AccountTransfer.url_attach;
                    PendingDeleteUrl = null;
                    IsAttachmentDataChange = false;
                    return true; //do not cancel backbutton
                }

            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Returns false, with nothing stored, when there is no transfer, validation fails or the
        /// device clock check fails. It also returns false after showing any exception. Without a
        /// server connection, only the local store is written and the record stays dirty.
        /// </summary>
        public async Task<bool> Save()
        {
            // Assign Value with Manual Input
            if(AccountTransfer == null || ppAccount.Validate() == false)
            {
                return false;
            }
            AccountTransfer.userid = Variables.CurrentUser?.userid;
            AccountTransfer.to_accid = AccountTransfer.to_account.accid;

            // With the same currency, the deposit equals the withdrawal: out_amount 100 gives
            // in_amount 100. With different currencies, the entered in_amount is kept.
            if (AccountTransfer.from_account.currid == AccountTransfer.to_account.currid)
                AccountTransfer.in_amount = AccountTransfer.out_amount;

            // Marks the record as needing a server sync; only a successful API save clears it.
            if (AccountTransfer.dirty == false)
                AccountTransfer.dirty = true;

            try
            {
                // Serialises this save with other users of the shared semaphore. Release in
                // finally also covers the early return false inside the try.
                await Variables.semaphore.WaitAsync();

                // Read before any server work. It decides between insert and update in the local
                // store.
                var resultAccountTransfer = await DataAccess.AccountTransfer.GetAsync(AccountTransfer.tranid);

                // A null value means the server could not be reached; the whole server and blob
                // block is then skipped.
                DateTime? serverdatetime = await Functions.CheckNetworkAvailableByServerDateTime();
                if (serverdatetime != null)
                {
                    if (!await Functions.CheckDiffOfServerAndDeviceDateTime(serverdatetime.Value))
                        return false;

                    if (Variables.IsCloudStorageUse)
                    {
                        // The pending URL is kept when the delete fails, so the next save tries
                        // again.
                        if (!string.IsNullOrWhiteSpace(PendingDeleteUrl) && await AzureBlobHelper.BlobStorage.DeleteFileAsync(PendingDeleteUrl))
                            PendingDeleteUrl = null;

                        //Save the attachment to be temporarily saved until save is executed in the database
                        var attachStream = Functions.GetAttachmentFromLocal(AccountTransfer.tranid.ToString(), OldAttachmentFileName);

                        //Save then Uploads
                        if (attachStream != null)
                        {
                            //Delete old attachment if exist
                            if (!string.IsNullOrWhiteSpace(AccountTransfer.url_attach))
                            {
                                // Deletes the previous blob before the new upload replaces
                                // url_attach.
                                await AzureBlobHelper.BlobStorage.DeleteFileAsync(AccountTransfer.url_attach);
                            }

                            //Upload new attachment
                            AccountTransfer.url_attach = await Functions.UploadToBlob(attachStream, Variables.AppId, AzureBlobHelper.BlobStorage.MediaType.image, "at", Guid.NewGuid().ToString() + ".jpeg");
                            // The local copy is removed only when the upload returned a URL;
                            // otherwise it stays for the next save.
                            if (!string.IsNullOrWhiteSpace(AccountTransfer.url_attach))
                            {
                                Functions.DeleteAttachmentFromLocal(AccountTransfer.tranid.ToString(), OldAttachmentFileName);
                            }
                        }
                    }

                    // Records never saved to the server get a server-side reference id, built from
                    // "AT" plus the counter id, for the account_transfer table's tran_ref_id
                    // column.
                    if (AccountTransfer.is_serverdata == false)
                    {
                        AccountTransfer.tran_ref_id = APIAccess.Shared.Helper.GenerateNewStringId("AT" + Variables.CounterId, "account_transfer", "tran_ref_id");
                    }

                    var saveResult = await APIAccess.account_transfer.Save(AccountTransfer);
                    // Only a positive result marks the record clean and present on the server;
                    // otherwise it stays dirty.
                    if (saveResult > 0)
                    {
                        AccountTransfer.dirty = false;
                        AccountTransfer.is_serverdata = true;
                    }
                }

                // The local store is written whether or not the server step ran or succeeded.
                if (resultAccountTransfer == null)
                    await DataAccess.AccountTransfer.InsertAsync(AccountTransfer);
                else
                {
                    await DataAccess.AccountTransfer.UpdateAsync(AccountTransfer);
                }

                IsAttachmentDataChange = false; //When saved, it will be set false. It should be placed after checking server process 
                // Tells the transfer list to reload when it is shown again.
                ShouldRefresh.IsShouldRefreshAccountTransfer = true;
                UpdateLockUnlockDelete();
                DependencyService.Get<IToast>()
                    .LongAlert(AppResources.SaveSuccess);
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
        /// Sets the lock flag and saves. If the save fails, the flag is flipped back so the record
        /// does not appear locked or unlocked without being stored. UpdateLockUnlockDelete then
        /// overwrites the IsShowSave value set here.
        /// </summary>
        private async Task LockUnlockData(bool _lock)
        {
            AccountTransfer.@lock = IsShowSave = _lock;
            if (!await Save())
                AccountTransfer.@lock = !_lock;
            UpdateLockUnlockDelete();
        }

        /// <summary>
        /// Example: on a locked record, Delete, Lock and Save are hidden and the attachment frame
        /// is disabled, while Unlock shows only with Unlock permission. The Edit check also takes
        /// the transfer date.
        /// </summary>
        private void UpdateLockUnlockDelete()
        {
            IsShowDelete = AccountTransfer != null && !AccountTransfer.@lock && Functions.IsAccessPermission("cmdAccountTransfer", PermissionStatus.Delete);
            IsShowLock = AccountTransfer != null && !AccountTransfer.@lock;
            IsShowUnLock = AccountTransfer != null && !IsShowLock && Functions.IsAccessPermission("cmdAccountTransfer", PermissionStatus.Unlock);
            IsShowSave = AccountTransfer != null && !AccountTransfer.@lock && Functions.IsAccessPermission("cmdAccountTransfer", PermissionStatus.Edit, AccountTransfer.trandate);

            if(attachFrame != null)
            {
                attachFrame.IsEnableLayout = AccountTransfer != null && !AccountTransfer.@lock && Functions.IsAccessPermission("cmdAccountTransfer", PermissionStatus.Edit, AccountTransfer.trandate);
            }


            // A locked transfer's title is prefixed with the lock icon; an unlocked one gets only
            // the leading space.
            Title = (AccountTransfer.@lock ? Variables.LockIcon : "") + " " + AppResources.AccTransDetail;
        }

        /// <summary>
        /// A server record needs a live connection and a positive API result before its blob and
        /// local row are removed; otherwise the page stays as it is. A local-only record has its
        /// local attachment file and row removed directly. Both successful paths return to the
        /// list.
        /// </summary>
        public async Task Delete()
        {
            try
            {
                if (await AlertDialog.ShowConfirmationDialog(AppResources.DeleteData + "?"))
                {
                    if (AccountTransfer.is_serverdata == true)
                    {
                        //connection with server checking
                        if (!await Functions.IsConnectedWithServerAndShowAlert())
                            return;

                        var deleteResult = await APIAccess.account_transfer.Delete(AccountTransfer);

                        if (deleteResult > 0)
                        {
                            if (!string.IsNullOrWhiteSpace(AccountTransfer.url_attach))
                            {
                                await AzureBlobHelper.BlobStorage.DeleteFileAsync(AccountTransfer.url_attach);
                            }

                            await DataAccess.AccountTransfer.DeleteAsync(AccountTransfer.tranid);
                            IsAttachmentDataChange = false;
                            ShouldRefresh.IsShouldRefreshAccountTransfer = true;

                            await Shell.Current.GoToAsync("//AccountTransferListPage");
                        }
                    }
                    else
                    {
                        Functions.DeleteAttachmentFromLocal(AccountTransfer.tranid.ToString(), OldAttachmentFileName);
                        await DataAccess.AccountTransfer.DeleteAsync(AccountTransfer.tranid);
                        IsAttachmentDataChange = false;
                        ShouldRefresh.IsShouldRefreshAccountTransfer = true;

                        await Shell.Current.GoToAsync("//AccountTransferListPage");
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }

        private void InitializeAttachmentLayout()
        {
            attachFrame = new AttachFrame();
            // The frame's image follows the page's ImgSource, which GetData and the Attached
            // handler set.
            attachFrame.SetBinding(AttachFrame.AttachImageSourceProperty, "ImgSource");
            // Stores the picked image under the transfer's local folder, points ImgSource at the
            // local path lookup, and flags the change for ConfirmSave and the back button.
            attachFrame.Attached += (stream) =>
            {
                if (stream == null) return;

                if (stream != null)
                {
                    Functions.SaveAttachmentToLocal(AccountTransfer.tranid.ToString(), Guid.NewGuid().ToString() + ".jpeg", stream);

                }

                ImgSource = Functions.GetAttachmentPathFromLocal(AccountTransfer.tranid.ToString(), OldAttachmentFileName);
                IsAttachmentDataChange = true;
            };

            attachFrame.UnAttached += async (stream) =>
            {
                // When online, the cloud blob is marked for deletion at the next save and the URL
                // is cleared. The local file is removed either way, and the change is marked for
                // the save prompt.
                if (!string.IsNullOrWhiteSpace(AccountTransfer.url_attach) && Functions.IsInternetAvailable())
                {
                    //Delete old attachment if exist
                    PendingDeleteUrl = AccountTransfer.url_attach;
                    // Clearing the URL keeps Save from treating it as an old attachment to delete;
                    // PendingDeleteUrl carries it instead.
                    AccountTransfer.url_attach = "";
                }

                Functions.DeleteAttachmentFromLocal(AccountTransfer.tranid.ToString(), OldAttachmentFileName);
                IsAttachmentDataChange = true;
            };

            // Added only here, so pages without cloud storage never show the attachment frame.
            slAttachLayout.Children.Add(attachFrame);
        }
    }
}
