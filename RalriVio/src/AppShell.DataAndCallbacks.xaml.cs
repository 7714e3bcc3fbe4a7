/*
 * Prepares the shell after startup: it loads the data store and menu data, registers routes, then
 * fetches messaging info, unseen and task counts, birthday customers and item prices in turn. It
 * starts the foreground service when the flag says it isn't running and hooks notification,
 * user-message and SignalR events. The SignalR callbacks re-run the same count and menu loaders to
 * keep the shell current.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Services;
using RalriVio.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio
{
    public partial class AppShell : Shell
    {
        public async Task InitlaizeData()
        {
            // Each step is awaited, so each one finishes before the next begins.
            await InitializeDataStoreAsync();
            await InitializeUIData();
            RegisterRoutes();

            await UserManager.GenerateMessagingUserInfomation();
            await GetUserUnseenCount();
            await GetTaskCount();
            await GetBirthdayCustomers();
            await DataManager.RefreshItemPriceDictionary();

            if (!Variables.IsStartedForegroundService)
            {
                DependencyService.Get<IBackgroundService>().StartForegroundServiceCompat();

                // Removing the handler before adding it keeps repeated calls from attaching it
                // twice.
                DependencyService.Get<IBackgroundService>().NotificationReceived -= this.UserManager_NotificationReceived;
                DependencyService.Get<IBackgroundService>().NotificationReceived += this.UserManager_NotificationReceived;
            }

            // The stock balance menu shows only when there is a current user who has a default
            // warehouse.
            IsVisibleStockBalanceMenu = Variables.CurrentUser != null && Variables.CurrentUser.default_warehouseid != null;

            // Bindings resolve against this shell's own properties.
            this.BindingContext = this;
            MessagingCenter.Subscribe<string, MessageInfo>("User", "CurrentUser", (actiontype, obj) =>
            {
                OnUserMessageReceived(actiontype, obj);

            });

            SignalrManager.SrConnectionChanged += OnConnectionChanged;

            SignalrManager.MessageSeenUpdated += OnMessageSeenUpdated;
            SignalrManager.BranchChanged += OnBranchChanged;
            SignalrManager.TaskChanged += OnTaskChanged;

        }

        #region Properties

        #endregion
        #region Callback Events

        private void OnUserMessageReceived(string type, MessageInfo obj)
        {
            var userinfo = obj.Obj as UserSync;
            // Messages whose payload is not a UserSync are ignored.
            if (userinfo == null) return;

            if (obj.MsgType == "ChangeUserInfo")
            {
                UserName = userinfo.username;

            }
        }
        private async void OnConnectionChanged(bool isconnected)
        {
            // Each connection change swaps the status icon and re-fetches the task count.
            ImgSource = isconnected ? "online.png" : "offline.png";

            await GetTaskCount();

        }
        private async void OnMessageSeenUpdated()
        {
            await GetUserUnseenCount();
        }
        private async void OnBranchChanged()
        {
            //update hamburger menu item list
            await InitializeUIDataByUser();
        }
        private async void OnTaskChanged()
        {
            await GetTaskCount();
        }
        #endregion
    }
}
