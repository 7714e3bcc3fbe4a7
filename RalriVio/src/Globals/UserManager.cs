/*
 * Manages the user session: checking login against cached users, getting and restoring the API
 * token, enforcing off days and allowed hours, offering and installing app updates, registering
 * the app id, signing in to messaging, and deciding whether logout may proceed. Shared state lives
 * in Variables (CurrentUser, CurrentUserInfo, CounterId, AppId) and in HttpClientService._token,
 * and static flags stop overlapping version checks, downloads and popups. IsUserValidAsync takes a
 * LoginResult such as the one GenerateUserAccessToken returns, and it ends by calling
 * CheckAppUseTimeLimit. CheckLoggedInAndInit instead rebuilds the session from stored data. An
 * update download starts in DoDownloadProcess and finishes in the two downloader event handlers.
 * Logout goes from IsValidToLogout to CheckLogoutPermisson and then to OpenUserPwdPopup.
 */
using APIAccess;
using APIAccess.Shared;
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Model;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using OffDay = RalriVio.Models.OffDay;

namespace RalriVio.Globals
{
    /// <summary>
    /// Every member is static, so the flags, UI references and task source below are shared by
    /// every caller for the life of the process.
    /// </summary>
    public class UserManager
    {
        /// <summary>
        /// Set while CheckAppVersionUpdated runs and cleared in its finally block. A check that
        /// starts while it is set returns true at once and does no work.
        /// </summary>
        public static bool IsCheckingAppVersion = false;
        /// <summary>
        /// True from the start of DoDownloadProcess until the download is cancelled, fails to
        /// start, or FileDownloader_OnDataDownloaded finishes. While it is set, version checks and
        /// new downloads return early.
        /// </summary>
        public static bool IsDownloadingUpdate = false;
        /// <summary>
        /// IsOpenedUserPwdPopup makes OpenUserPwdPopup return false if it is still set.
        /// IsTappedOkButton blocks a second OK tap while the credential check is still being
        /// awaited.
        /// </summary>
        public static bool IsOpenedUserPwdPopup = false, IsTappedOkButton = false;
        /// <summary>
        /// Each OpenUserPwdPopup call replaces this with a new instance. The close tap sets it to
        /// false and a successful OK sets it to true, and the caller awaits its Task.
        /// </summary>
        public static TaskCompletionSource<bool> tcs;
        /// <summary>
        /// Raised when the user opens a chat notification; the shell then shows the chat.
        /// </summary>
        public static event EventHandler NotificationReceived;

        /// <summary>
        /// Finds the user in the locally cached list whose userid matches and whose pwd1 equals the
        /// hash of pwd, then requires a default warehouse and a default account. With a server
        /// login result it builds UserInfo and persists it; without one it falls back to the
        /// UserInfo stored for that rowid. Every failure shows a dialog and returns false. On
        /// success the current user is filled in and the result depends on CheckAppUseTimeLimit.
        /// </summary>
        public static async Task<bool> IsUserValidAsync(string userId, string pwd,LoginResult loginInfo)
        {
            var userList = await DataManager.GetUsers();
            // A null password is hashed as an empty string, so the lookup still compares against a
            // hash.
            var hashPwd = Functions.GenerateHash(pwd ?? "");
            // Both the id and the hashed password must match exactly. Find returns null when no
            // entry does, and the method then stops with the invalid credentials warning.
            var user = userList.Find(d => d.userid == userId && d.pwd1 == hashPwd);
            if (user == null)
            {
                await AlertDialog.ShowWarningDialog(AppResources.InValidUserandPass);
                return false;
            }

            if (user.default_warehouseid == null)
            {
                await AlertDialog.ShowWarningDialog(AppResources.InvalidWarehouse);
                return false;
            }
            if (user.default_accid == null)
            {
                await AlertDialog.ShowWarningDialog(AppResources.InvalidAccount);
                return false;
            }
            // When loginInfo carries no user object or no token, the session can only be rebuilt
            // from what an earlier online login stored on the device.
            if(loginInfo.VALNOTEC_User == null || loginInfo.Token == null)
            {
                // Returns null when nothing was stored for this rowid, for example when a
                // different user logged in online last time. Login is then refused.
                Variables.CurrentUserInfo = await DataAccess.UserInfo.GetWithChildAsync(user.rowid);
                if (Variables.CurrentUserInfo == null)
                {
                    await AlertDialog.ShowInformationDialog("Previous and current login users are different.Please login with internet connection.");
                    return false;
                }
            }
            else{
                // Joins the local user's rowid, userid and username with the token, refresh token,
                // user level, accounts, warehouses, routes and branches from the login result.
                Variables.CurrentUserInfo = new Models.UserInfo
                {
                    rowid = user.rowid,
                    userid = user.userid,
                    username = user.username,
                    token = loginInfo.Token.ToString(),
                    refresh_token = loginInfo.RefreshToken,
                    userlevelid = loginInfo.VALNOTEC_User.userlevelid,
                    userLevel = loginInfo?.VALNOTEC_User.userLevel,
                    accounts = loginInfo?.VALNOTEC_User.accounts,
                    warehouses = loginInfo?.VALNOTEC_User.warehouses,
                    routes = loginInfo?.VALNOTEC_User.routes,
                    branches = loginInfo?.VALNOTEC_User.branches
                };
                // Stored so that a later offline login, or CheckLoggedInAndInit, can load this
                // user again through GetWithChildAsync.
                await DataAccess.UserInfo.InsertAsync(Variables.CurrentUserInfo);
                // Converts the server permission records into the local model. The result is null
                // when CurrentUserInfo or its userLevel is null, and then the stored permissions
                // are left as they were.
                var permissions = Variables.CurrentUserInfo?.userLevel?.permissions.ToDerived<user_level_permission, Models.UserPermission>();
                if (permissions != null)
                {
                    // The table is emptied first, so afterwards it holds only this user's
                    // permissions and none left from a previous login.
                    await Variables.SQLiteConn.DeleteAllAsync<Models.UserPermission>();
                    await DataAccess.UserPermission.InsertAsync(permissions);
                }
                // Each non-null list is serialized to JSON and saved under a fixed key:
                // CurrentUserAccounts, CurrentUserWarehouses, CurrentUserRoutes or
                // CurrentUserBranches. A null list skips its save, and any value stored earlier
                // under that key stays.
                if (Variables.CurrentUserInfo?.accounts != null)
                {
                    var data = JsonHelper.Serialize(Variables.CurrentUserInfo?.accounts);
                    await DataAccess.DataStore.SaveAsync(new Models.DataStore
                    {
                        dataId = "CurrentUserAccounts",
                        data = data
                    });
                }
                if (Variables.CurrentUserInfo?.warehouses != null)
                {
                    var data = JsonHelper.Serialize(Variables.CurrentUserInfo?.warehouses);
                    await DataAccess.DataStore.SaveAsync(new Models.DataStore
                    {
                        dataId = "CurrentUserWarehouses",
                        data = data
                    });
                }
                if (Variables.CurrentUserInfo?.routes != null)
                {
                    var data = JsonHelper.Serialize(Variables.CurrentUserInfo?.routes);
                    await DataAccess.DataStore.SaveAsync(new Models.DataStore
                    {
                        dataId = "CurrentUserRoutes",
                        data = data
                    });
                }
                if (Variables.CurrentUserInfo?.branches != null)
                {
                    var data = JsonHelper.Serialize(Variables.CurrentUserInfo?.branches);
                    await DataAccess.DataStore.SaveAsync(new Models.DataStore
                    {
                        dataId = "CurrentUserBranches",
                        data = data
                    });
                }
            }

            // The cached user row becomes the current user. Its level and assignment lists are
            // copied from CurrentUserInfo, so the online and offline paths end with the same
            // shape.
            Variables.CurrentUser = user;
            Variables.CurrentUser.userLevel = Variables.CurrentUserInfo?.userLevel;
            Variables.CurrentUser.accounts = Variables.CurrentUserInfo?.accounts;
            Variables.CurrentUser.warehouses = Variables.CurrentUserInfo?.warehouses;
            Variables.CurrentUser.routes = Variables.CurrentUserInfo?.routes;
            Variables.CurrentUser.branches = Variables.CurrentUserInfo?.branches;

            // A null counterid is stored as an empty string, so readers of CounterId never see
            // null from this path.
            Variables.CounterId = Variables.CurrentUser.counterid ?? "";
            // Refuses login on an off day or outside the allowed hours. In those cases
            // CheckAppUseTimeLimit has already shown the alert and asked the app to close.
            var isTimeLimit = await CheckAppUseTimeLimit();
            if (!isTimeLimit) return false;

            return true;
        }
        //For Login
        public static async Task<LoginResult> GenerateUserAccessToken(string userid, string pwd)
        {
            try
            {
                //create a new token_request object
                var token_request = new LoginCredential();
                //set some of the properties of the new token_request object
                token_request.UserID = userid;
                token_request.Pwd = pwd;
                token_request.DeviceId = Variables.DeviceId;
                //call the async method token.request and save the result in the variable named token_response
                var token_response = await token.LoginAsync(token_request);
                if(token_response == null || token_response.Token == null)
                {
                    await AlertDialog.ShowWarningDialog(AppResources.InValidUserandPass);
                    await DataAccess.DataStore.DeleteAsync("UserId"); //set UserId to "" => using for auto login
                    await DbAccess.ResetTransDataAsync();
                    Variables.CurrentUser = null;
                   
                    // Shell.Current is null before the shell exists, so navigation is skipped in
                    // that case while the cleanup above still happens.
                    if(Shell.Current != null)
                    {
                        await Shell.Current.GoToAsync("//LoginPage");
                    }
                    return null;
                }
                //assign properties of token_response to the global variables(store the access token in a global variable(most important part of this code))
                HttpClientService._token = token_response;
                return token_response;
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                return null;
            }
            catch(Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return null;
            }
        }
        //For Logined
        public static async Task<Boolean> CheckLoggedInAndInit()
        {
            var userId = await DataAccess.DataStore.GetDataAsync("UserId");
            if (string.IsNullOrWhiteSpace(userId))
            {
                return false;
            }

            var user = await ObjectDataManager.GetUser(userId);
            if (user == null)
            {
                return false;
            }

            // This is null when no UserInfo was stored for this user. The level, lists and both
            // tokens set below are then null too.
            Variables.CurrentUserInfo = await DataAccess.UserInfo.GetWithChildAsync(user.rowid);
            Variables.CurrentUser = user;
            Variables.CurrentUser.userLevel = Variables.CurrentUserInfo?.userLevel;
            Variables.CurrentUser.accounts = Variables.CurrentUserInfo?.accounts;
            Variables.CurrentUser.warehouses = Variables.CurrentUserInfo?.warehouses;
            Variables.CurrentUser.routes = Variables.CurrentUserInfo?.routes;
            Variables.CurrentUser.branches = Variables.CurrentUserInfo?.branches;
            Variables.CounterId = Variables.CurrentUser.counterid ?? "";

            // Recreates the token object that GenerateUserAccessToken would have set, using the
            // stored token and refresh token, so API calls can run without a new login.
            HttpClientService._token = new LoginResult
            {
                VALNOTEC_User = Variables.CurrentUser,
                RefreshToken = Variables.CurrentUserInfo?.refresh_token,
                Token = Variables.CurrentUserInfo?.token
            };
            return true;
        }

        //For Get AccessToken and Time Limit
        public static async Task<bool> CheckAppUseTimeLimit(CancellationToken? cancellationToken = null)
        {
            if (Variables.CurrentUser == null || Variables.CurrentUser.userLevel == null) return true;
            try
            {
                DateTime current_datetime = DateTime.Now;
                // A null result means the server time could not be read, and the device clock
                // stays in use.
                var serverDateTime = await Functions.CheckNetworkAvailableByServerDateTime(cancellationToken);
                if (serverDateTime != null)
                {
                    // Fails at once when CheckDiffOfServerAndDeviceDateTime rejects the gap
                    // between the server clock and the device clock.
                    if (!await Functions.CheckDiffOfServerAndDeviceDateTime(serverDateTime.Value)) return false;

                    // From here on, server time replaces device time for both the off-day check
                    // and the time-window check.
                    current_datetime = Functions.CloneObj(serverDateTime.Value);
                }

                // Off days are checked only when fta is false. When it is true, the method goes
                // straight to the time window.
                if (!Variables.CurrentUser.userLevel.fta)
                {
                    var allOffDays = await DataManager.GetOffDays();
                    // A null or empty off-day list skips the branch check entirely.
                    if (allOffDays != null && allOffDays.Count > 0 &&
                        IsOffdaysExistByBranch(allOffDays, Variables.CurrentUser.branchid, current_datetime.Date))
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.OffDay, "You don't have access permission in day off or outside working hours.", AppResources.ErrorDialogOk);
                        DependencyService.Get<ICloseApplicationService>().CloseApplication();
                        return false;
                    }
                }

                // When both bounds are 0, no window applies and any time passes.
                if (Variables.CurrentUser.userLevel.a_from == 0 && Variables.CurrentUser.userLevel.a_to == 0)
                    return true;
                var now = current_datetime;

                // Both bounds are inclusive, so a time exactly equal to either converted bound is
                // allowed.
                if (now >= functions.HoursToDateTime(Variables.CurrentUser.userLevel.a_from) && now <= functions.HoursToDateTime(Variables.CurrentUser.userLevel.a_to))
                {
                    return true;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TimeLimit, "You've reached your time limit on app.", AppResources.ErrorDialogOk);
                    DependencyService.Get<ICloseApplicationService>().CloseApplication();
                    return false;
                }
            }
            catch (TaskCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// True when any off day falls on the date of currentDate and either has an empty branchid
        /// or matches the given branch. An empty branchid therefore applies to every branch. For
        /// example, an entry with Guid.Empty dated today blocks users of all branches, while an
        /// entry for branch B blocks only users whose branchid is B.
        /// </summary>
        private static bool IsOffdaysExistByBranch(List<OffDay> offDays, Guid branchid, DateTime currentDate)
        {
            return offDays.Any(d => (d.branchid == Guid.Empty && d.o_day.EqualDate(currentDate)) || (d.branchid == branchid && d.o_day.EqualDate(currentDate)));
        }
        /// <summary>
        /// Compares the installed version with the server's app_mobile version, both as decimals.
        /// Returns false when no update is needed or no check can be made: no connection, a local
        /// version that won't parse or is 0, or a server version of 0. Returns true when another
        /// check or download is running, when an update was offered, and on errors. For example,
        /// local 1.5 against server 1.6 shows the update prompt, while 1.6 against 1.6 returns
        /// false.
        /// </summary>
        public static async Task<bool> CheckAppVersionUpdated(CancellationToken? cancellationToken = null)
        {
            if (IsCheckingAppVersion || IsDownloadingUpdate) return true;
            IsCheckingAppVersion = true;
            try
            {
                if (!Functions.LookupConnection()) return false;
                //Check App Update
                var csVersion = DependencyService.Get<IAppVersion>().GetAppVersion();
                // The version reported by the platform service must parse as a decimal other than
                // 0, or the check stops with false.
                if (!decimal.TryParse(csVersion, out decimal currentVersion) || currentVersion == 0) return false; //CS Error
                var appVersion = await APIAccess.version.GetVersionObjectAsync();
                var versionOnServer = appVersion.Version.app_mobile;
                if (versionOnServer == 0) return false; //API Error
                if (currentVersion < versionOnServer)
                {
                    // The release note is fetched for the server version and added to the prompt
                    // only when it is not blank.
                    var releaseNote = await LicenseAPIAccess.Version.GetReleaseNote("VALNOTEC_Enterprise_Mobile", versionOnServer.ToString(), cancellationToken);
                    if (!await AlertDialog.ShowCustomDialog($"New version {versionOnServer.ToString()} is available." +
                        $"\nDo you want to update {Variables.AppName} ?" +
                        (string.IsNullOrWhiteSpace(releaseNote) ? "" :
                        "\n" + releaseNote), AppResources.Update, AppResources.Cancel))
                    {
                        // Declining the update asks the platform to close the app and returns
                        // true.
                        DependencyService.Get<ICloseApplicationService>().CloseApplication();
                        return true;//Not Update So can login.
                    }
                    var uri = appVersion.Version.app_mobile_url;
                    // A missing download url shows a warning, asks the app to close and still
                    // returns true.
                    if (uri == null)
                    {
                        await AlertDialog.ShowWarningDialog("Invalid url.");
                        DependencyService.Get<ICloseApplicationService>().CloseApplication();
                        return true;
                    }
                    // Starts the download. Saving and installing happen later in
                    // FileDownloader_OnDataDownloaded, raised by the downloader.
                    await DoDownloadProcess(uri, versionOnServer);
                    return true;
                }
                return false;
            }
            catch (TaskCanceledException)
            {
                return true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(Logger.GetInnerMessage(ex));
                return true;
            }
            finally
            {
                // Runs on every exit path, including early returns and caught exceptions, so the
                // next check is not blocked.
                IsCheckingAppVersion = false;
            }
        }
        /// <summary>
        /// These statics connect DoDownloadProcess with its event handlers. The downloader and url
        /// are reused for a retry, and the label and progress bar are updated as progress arrives.
        /// </summary>
        public static IDownloader fileDownloader;
        public static Label lblPercent;
        public static ProgressBar progressBar;
        public static string downloadUri = null;
        /// <summary>
        /// Shows a popup with a title, a progress bar, a percentage label and a cancel link, then
        /// starts downloading uri through the platform IDownloader. Returns at once when a download
        /// is already in progress. If starting the download throws, it shows the error and clears
        /// IsDownloadingUpdate.
        /// </summary>
        public static async Task DoDownloadProcess(string uri, decimal versionOnServer)
        {
            if (IsDownloadingUpdate) return;
            IsDownloadingUpdate = true;
            fileDownloader = DependencyService.Get<IDownloader>();
            downloadUri = uri;
            var pbProgress = new ProgressBar
            {
                ScaleY = 2,
                ProgressColor = (Color)Application.Current.Resources["Primary"]
            };
            progressBar = pbProgress;
            var frmPB = new Frame
            {
                Padding = 0,
                HasShadow = false,
                CornerRadius = 15,
                Content = progressBar
            };
            var lblInformation = new Label
            {
                Text = "Downloading VALNOTEC Enterprise Mobile v" + versionOnServer.ToString(),
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            lblPercent = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            Label lblCancel = new Label
            {
                TextColor = (Color)Application.Current.Resources["Primary"],
                HorizontalOptions = LayoutOptions.End,
                Text = AppResources.Cancel,
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.Uppercase
            };
            var tapGestureRecognizerClose = new TapGestureRecognizer();
            // A local guard, so repeated taps on cancel do not stack several confirmation dialogs.
            var isCancelProcessing = false;
            tapGestureRecognizerClose.Tapped += async (sd, er) =>
            {
                if (isCancelProcessing) return;
                isCancelProcessing = true;
                try
                {
                    if (!await AlertDialog.ShowConfirmationDialog("Are you sure to cancel the download process ?"))
                        return;
                    // A confirmed cancel clears the flag, stops the downloader, closes the popup
                    // and then asks the app to close.
                    IsDownloadingUpdate = false;
                    //Cancel Download process
                    fileDownloader.CancelOperation();
                    await PopupNavigation.Instance.PopAsync();
                    DependencyService.Get<ICloseApplicationService>().CloseApplication();

                }
                catch (Exception ex)
                {
                    await AlertDialog.ShowErrorDialog(ex.Message);
                }
                finally
                {
                    // Reset in finally, so after declining the confirmation the user can tap
                    // cancel again.
                    isCancelProcessing = false;
                }
            };
            lblCancel.GestureRecognizers.Add(tapGestureRecognizerClose);
            StackLayout slMain = new StackLayout
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children = {
                     lblInformation, frmPB, lblPercent,lblCancel
                }
            };
            Frame mainFrame = new Frame
            {
                Content = new StackLayout
                {
                    Children = {
                        slMain
                    }
                },
                BackgroundColor = Color.White,
                Padding = 0,
                CornerRadius = 5,
                WidthRequest = 400,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            var popup = new Rg.Plugins.Popup.Pages.PopupPage()
            {
                Content = mainFrame,
                Padding = new Thickness(20),
                CloseWhenBackgroundIsClicked = false
            };

            await PopupNavigation.Instance.PushAsync(popup);

            try
            {
                // Each handler is removed before it is added. Repeated downloads on the same
                // downloader instance then still have one subscription, not one per call.
                fileDownloader.OnProgressChanged -= FileDownloader_OnProgressChanged;
                fileDownloader.OnProgressChanged += FileDownloader_OnProgressChanged;

                fileDownloader.OnDataDownloaded -= FileDownloader_OnDataDownloaded;
                fileDownloader.OnDataDownloaded += FileDownloader_OnDataDownloaded;

                fileDownloader.DownloadFile(downloadUri);//will invoke OnDataDownloaded
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                IsDownloadingUpdate = false;
            }
        }

        /// <summary>
        /// Receives a whole percentage. For example, e = 37 shows 37 % and animates the bar to 0.37
        /// over 500 ms with linear easing.
        /// </summary>
        private static async void FileDownloader_OnProgressChanged(object sender, int e)
        {
            lblPercent.Text = e.ToString() + " %";
            await progressBar.ProgressTo(Math.Round((double)e / 100, 2), 500, Easing.Linear);
        }

        /// <summary>
        /// Handles the finished download. A null array counts as a failure: after a warning it
        /// starts the same url again and returns. Otherwise it makes sure storage write permission
        /// is granted, saves the bytes as an apk in the Download location and installs it. The
        /// finally block runs on every exit, including the retry return and a refused permission,
        /// so each call asks the app to close and clears IsDownloadingUpdate.
        /// </summary>
        private static async void FileDownloader_OnDataDownloaded(object sender, byte[] bytes)
        {
            try
            {
                if (bytes == null)
                {
                    await AlertDialog.ShowWarningDialog("Error occur while downloading.", "Retry");
                    fileDownloader.DownloadFile(downloadUri);//will invoke OnDataDownloaded again
                    return;
                }

                var byteArray = new byte[bytes.Length];
                byteArray = bytes;

                //Save Apk File and Install
                string normalizedFileName = string.Format($"ebsenterprise{DateTime.Now:yyMdHms}.apk");
                // If the permission is missing and the request is refused, the method returns
                // without saving. The finally block still closes the app.
                if (!await Functions.CheckPermissionStatus<Permissions.StorageWrite>())
                {
                    if (!await Functions.RequestPermission<Permissions.StorageWrite>())
                    {
                        return;
                    }
                }
                var path = DependencyService.Get<IStorageService>().SaveFile(byteArray, StorageLocation.Download, normalizedFileName);

                // A null path from the storage service means the file was not saved, and only a
                // warning is shown.
                if (path != null)
                {

                    // On OS major version 10 and above the platform install service is used. Older
                    // versions open the file through the Essentials launcher.
                    if (DeviceInfo.Version.Major >= 10)
                    {
                        DependencyService.Get<IDeviceService>().InstallPackage(path);
                    }
                    else
                    {
                        await Launcher.OpenAsync(new OpenFileRequest
                        {
                            File = new ReadOnlyFile(path.ToString())
                        });
                    }
                }
                else
                {
                    await AlertDialog.ShowWarningDialog("File can't save.");
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                DependencyService.Get<ICloseApplicationService>().CloseApplication();
                IsDownloadingUpdate = false;
            }
        }

        /// <summary>
        /// Loads the version object from the default server, or from url when one is given. It then
        /// saves the app id, the cloud storage flag and a resync flag. When url differs from
        /// HttpClientService.AbsoluteUrl, the server's app id must equal the current
        /// Variables.AppId; otherwise both ids are shown and false is returned. Exceptions show a
        /// toast and return false.
        /// </summary>
        public static async Task<bool> GetAndAssignAppId(string url=null)
        {
            try
            {
                appVersion appVersion;
                if (string.IsNullOrWhiteSpace(url))
                {
                    appVersion = await APIAccess.version.GetVersionObjectAsync();
                }else
                {
                    appVersion = await APIAccess.version.GetVersionObjectAsync(url);
                }
                if (appVersion == null)
                {
                    await AlertDialog.ShowErrorDialog(AppResources.DatabaseError);
                    return false;
                }
                // The id check runs only for a non-blank url that differs from the current base
                // url. A call with no url skips it.
                if(!string.IsNullOrWhiteSpace(url) && url != HttpClientService.AbsoluteUrl)
                {
                    if (appVersion.App?.appid != Variables.AppId)
                    {
                        await AlertDialog.ShowInformationDialog(AppResources.SyncError + "\n" + AppResources.PreviousAppId + " : " + Variables.AppId + "\n" + AppResources.CurrentAppId + " : " + appVersion.App?.appid);
                        return false;
                    }
                }
                
                // This must be computed before Variables.AppId is overwritten below, or it would
                // always be False. For example, a previous id A and a fetched id B save True, and
                // AppId then becomes B.
                var shouldResyncInLogin = appVersion.App?.appid != Variables.AppId;
                await DataAccess.DataStore.SaveAsync(new Models.DataStore
                {
                    dataId = "ShouldResyncInLogin",
                    data = shouldResyncInLogin.ToString()
                });
                // Missing App data, or a missing flag, falls back to false.
                Variables.IsCloudStorageUse = appVersion?.App?.cloudstorage_use ?? false;
                await DataAccess.DataStore.SaveAsync(new Models.DataStore
                {
                    dataId = "CloudStorageUse",
                    data = Variables.IsCloudStorageUse.ToString()
                });

                // When App is null, AppId becomes null and that null is saved too.
                Variables.AppId = appVersion?.App?.appid;
                await DataAccess.DataStore.SaveAsync(new Models.DataStore
                {
                    dataId = "AppId",
                    data = Variables.AppId
                });
                return true;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message);
                return false;
            }
        }

        #region Messaging
        /// <summary>
        /// Signs the current user in to the messaging service when the ValnotecHM option is Cloud
        /// and a connection exists. Variables.CurrentUser must be set. It posts the app id, the
        /// user rowid and the stored hash pwd1. A success code with a result is deserialized and
        /// kept in memory, stored, and followed by opening the SignalR hub. Any other non-null
        /// response shows a warning naming the messaging URL, and a null response does nothing.
        /// </summary>
        public static async Task GenerateMessagingUserInfomation()
        {
            try
            {
                if (Options.options.ValnotecHM != "Cloud") return;//For Cloud Use

                if (!Functions.LookupConnection()) return;

                //POST CALLING
                var chatRequestInfo = new ChatRequestInfo
                {
                    AppId = Variables.AppId,
                    AppUserId = Variables.CurrentUser.rowid.ToString(),
                    Pwd = Variables.CurrentUser.pwd1
                };

                var response = await MessagingWebAPI.PostDataAsync<Model.ResponseData>("chatuseraccount/login", chatRequestInfo);
                if (response != null)
                {
                    if (response.ResponseCode == Model.ResponseCode.Success && response.Result != null)
                    {
                        var responseResult = JsonHelper.Deserialize<Models.ChatResponseResult>(response.Result);
                        // A result that does not deserialize ends the method quietly, and the
                        // earlier stored session stays.
                        if (responseResult == null) return;
                        Variables.CurrentChatResponseResult = Functions.CloneObj(responseResult);
                        // Old rows are removed first, so the table holds only the latest chat
                        // session.
                        await Variables.SQLiteConn.DeleteAllAsync<Models.ChatResponseResult>();
                        await DataAccess.ChatResponseResult.InsertAsync(Variables.CurrentChatResponseResult);

                        //signalr
                        await MessagingSignalr.CreateHubConnection();
                    }
                    else
                    {
                        await AlertDialog.ShowWarningDialog("Error occur while authenticating with " + Variables.MessagingURL);
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
        #endregion

        #region Logout
        /// <summary>
        /// Blocks logout while unsynced offline data exists. When IsLogoutFromBroadcastWorking is
        /// set, the user only acknowledges a dialog and is always taken to the sync page. Otherwise
        /// the user may go to the sync page or cancel, and both choices return false. With no
        /// unsynced data it returns the result of CheckLogoutPermisson, and errors show a dialog
        /// and return false.
        /// </summary>
        public static async Task<bool> IsValidToLogout()
        {
            try
            {
                if ((await Functions.IsUnsyncDataExist()))
                {
                    if (Variables.IsLogoutFromBroadcastWorking)
                    {
                        await AlertDialog.ShowCustomDialog(AppResources.SyncOfflineDataLogout, AppResources.GoToOfflineData);
                        // The flyout is closed before navigating to the sync page.
                        Shell.Current.FlyoutIsPresented = false;
                        await Shell.Current.GoToAsync("//SyncPage");
                        return false;
                    }
                    else
                    {
                        if (await Application.Current.MainPage.DisplayAlert(AppResources.OfflineData, AppResources.SyncOfflineDataLogout, AppResources.GoToOfflineData, AppResources.Cancel))
                        {
                            Shell.Current.FlyoutIsPresented = false;
                            await Shell.Current.GoToAsync("//SyncPage");
                            return false;
                        }
                        else
                        {
                            return false;
                        }
                    }


                }
                return await CheckLogoutPermisson();
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// A user with read access to mobileLogout may log out directly. Without it, a device
        /// connected to the server opens the credential popup, where a user whose level has that
        /// permission can authorize the logout. Offline, logout is refused with an information
        /// dialog.
        /// </summary>
        public static async Task<bool> CheckLogoutPermisson()
        {
            if (!Functions.IsAccessPermission("mobileLogout", Models.PermissionStatus.Read))
            {
                if (await Functions.IsConnectedWithServer())
                {
                    if (!await OpenUserPwdPopup()) return false;
                }
                else
                {
                    await AlertDialog.ShowInformationDialog("Couldn't logout because this user account doesn't have a permission to logout.");
                    return false;
                }

            }
            return true;
        }
        /// <summary>
        /// Shows a popup asking for a login id and password. It returns a task that completes false
        /// when the close image is tapped, and true when the OK handler finds a user whose
        /// server-side level allows reading mobileLogout. Returns false at once while
        /// IsOpenedUserPwdPopup is set. Exceptions while building or showing the popup return false
        /// after an error dialog.
        /// </summary>
        public static async Task<bool> OpenUserPwdPopup()
        {
            try
            {
                if (IsOpenedUserPwdPopup) return false;
                IsOpenedUserPwdPopup = true;
                tcs = new TaskCompletionSource<bool>();
                // The entries' TextChanged handlers update these locals. The validation rules and
                // the OK handler read them, so they see the current text.
                string LoginId = string.Empty, Password = string.Empty;
                var line1 = new BoxView
                {
                    Style = (Style)Application.Current.Resources["Line"]
                };
                var line2 = new BoxView
                {
                    Style = (Style)Application.Current.Resources["Line"]
                };
                var closeImage = new Image
                {
                    Style = (Style)Application.Current.Resources["ModalCloseImage"]
                };
                var tapGestureRecognizerClose = new TapGestureRecognizer();
                tapGestureRecognizerClose.Tapped += async (sd, er) =>
                {
                    await PopupNavigation.Instance.PopAsync();
                    tcs.TrySetResult(false);
                    return;
                };
                closeImage.GestureRecognizers.Add(tapGestureRecognizerClose);
                StackLayout slTitle = new StackLayout
                {
                    Padding = 10,
                    Orientation = StackOrientation.Horizontal,
                    Children = {
                         new Label
                            {
                                Text = Variables.AppName,
                                Style=(Style)Application.Current.Resources["BoldTextStyle"],
                                FontSize=18
                            }
                    }
                };
                // During a broadcast-triggered logout the close image is left out, so the popup
                // can end only through a successful OK.
                if (!Variables.IsLogoutFromBroadcastWorking)
                    slTitle.Children.Add(closeImage);
                Label lblUserEntry = new Label
                {
                    Text = AppResources.LoginId,
                    Style = (Style)Application.Current.Resources["TextStyle"],

                };
                var user_entry = new ValidationEntry
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ErrorText = AppResources.LoginIdWarning
                };
                user_entry.SetBinding(ValidationEntry.TextProperty, "LoginId");
                user_entry.TextChanged += (sd, er) =>
                {
                    if (er == null) return;
                    LoginId = er.NewTextValue;
                };
                // The rule checks the captured LoginId, not its argument t. Empty or
                // whitespace-only input fails.
                user_entry.Rules.Add(new ValidationRule
                {
                    Rule = (t) => !string.IsNullOrWhiteSpace(LoginId)
                });

                StackLayout slUser = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        lblUserEntry,
                        user_entry
                    }
                };

                Label lblPasswordEntry = new Label
                {
                    Text = AppResources.Password,
                    Style = (Style)Application.Current.Resources["TextStyle"]
                };
                var pwd_entry = new ValidationEntry
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsPassword = true,
                    ErrorText = AppResources.PasswordWarning
                };
                pwd_entry.SetBinding(ValidationEntry.TextProperty, "Password");
                pwd_entry.TextChanged += (sd, er) =>
                {
                    if (er == null) return;
                    Password = er.NewTextValue;
                };
                pwd_entry.Rules.Add(new ValidationRule
                {
                    Rule = (t) => !string.IsNullOrWhiteSpace(Password)
                });
                StackLayout slPwd = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        lblPasswordEntry,
                        pwd_entry
                    }
                };
                StackLayout slEntries = new StackLayout
                {
                    Padding = 10,
                    Children = {
                         slUser,
                         slPwd
                    }
                };

                var okBtn = new MyButton
                {
                    Text = AppResources.OK,
                    Style = (Style)Application.Current.Resources["OkButton"],
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                //Login Button Clicked
                okBtn.Clicked += async (sd, er) =>
                {
                    // The flag is set only after both entries validate. Every failure path below
                    // clears it, so the user can correct the input and tap again.
                    if (IsTappedOkButton) return; //Prevent Double Tap by User
                    if (!user_entry.Validate() || !pwd_entry.Validate()) return;
                    IsTappedOkButton = true;

                    var pwdHashCode = Functions.GenerateHash(Password ?? "");
                    // Credentials are checked against the locally cached users, using the hashed
                    // password.
                    var user = await ObjectDataManager.GetUser(LoginId, pwdHashCode);
                    if (user == null)
                    {
                        await AlertDialog.ShowWarningDialog(AppResources.InValidUserandPass);
                        IsTappedOkButton = false;
                        return;
                    }
                    Model.user_level model;
                    try
                    {
                        // The user level is fetched through APIAccess, so the permission check
                        // uses the server's record for that level. If the fetch fails, the error
                        // is shown and the user can retry.
                        model = await APIAccess.user_level.GetAsync(user.userlevelid);
                    }
                    catch (Exception ex)
                    {
                        IsTappedOkButton = false;
                        await AlertDialog.ShowErrorDialog(ex.Message);
                        return;
                    }
                    var userLevel = model?.ToDerived<Model.user_level, Models.UserLevel>();
                    // Only a mobileLogout entry with allow_to_read set authorizes the logout. A
                    // missing level, a missing entry or read turned off all refuse it and keep the
                    // popup open.
                    user_level_permission desiredPermission = userLevel?.permissions.FirstOrDefault(p => p.formid == "mobileLogout");
                    if (desiredPermission == null || !desiredPermission.allow_to_read)
                    {
                        await AlertDialog.ShowInformationDialog("Couldn't logout because this user account doesn't have a permission to logout.");
                        IsTappedOkButton = false;
                        return;
                    }

                    // The popup is closed before tcs completes, so the caller resumes after the
                    // popup has gone.
                    await PopupNavigation.Instance.PopAsync();
                    IsTappedOkButton = false;
                    tcs.TrySetResult(true);
                };

                StackLayout slBtns = new StackLayout
                {
                    Padding = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Orientation = StackOrientation.Horizontal,
                    Children = { okBtn }
                };

                Frame mainFrame = new Frame
                {
                    Content = new StackLayout
                    {
                        Children = {
                            slTitle,
                            line1,
                            slEntries,
                            line2,
                            slBtns
                        }
                    },
                    BackgroundColor = Color.White,
                    Padding = 0,
                    CornerRadius = 5,
                    WidthRequest = 350,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                var popup = new Popup(false)
                {
                    Content = mainFrame,
                    CloseWhenBackgroundIsClicked = false
                };

                await PopupNavigation.Instance.PushAsync(popup);
                // PushAsync completes once the popup is shown, not when it closes. The flag is
                // cleared here and the caller then waits on tcs.Task for the user's choice.
                IsOpenedUserPwdPopup = false;
                return await tcs.Task;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
        }
        #endregion
    }
}
