/*
 * Saves an edited server address from the settings page. It validates the entry, then checks that
 * the server is reachable, fetches an app id and checks the device clock against that server. Only
 * then does it make the business current, persist it, replace its entry in the saved list, upload
 * the config and open a sync popup. A flag plus the disabled button block overlapping saves, and
 * any exception shows as a long toast.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RalriVio.Controls;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using RalriVio.Models;
using RalriVio.Globals;
using RalriVio.Services;
using RalriVio.DataAccess;
using RalriVio.Helpers;

namespace RalriVio.Views
{
	public partial class SettingsPage : ContentPage
	{
        /// <summary>
        /// Holds the business as it was when the page was built; its url, the address before
        /// editing, finds the list entry to replace.
        /// </summary>
        private BusinessInfo tempObj = Functions.CloneObj(Variables.CurrentBusiness);
        async void SaveToolClicked(object sender, EventArgs e)
        {
            // Ignores taps while an earlier save is still awaiting.
            if (IsTappedSave)
            {
                return;
            }
            IsTappedSave = true;
            try
            {
                btnSave.IsEnabled = false;
                if (!veIpaddress.Validate())
                {
                    return;
                }
                // Each failed check below returns early without saving anything.
                var validUrl = Functions.GetValidUrl(BusinessInfo.url);
                if (!await Functions.IsConnectedWithServerAndShowAlert(validUrl))
                {
                    return;
                }
                if (!await UserManager.GetAndAssignAppId(validUrl))
                {
                    return;
                }
                if (!await Functions.IsValidSystemDateTimeAndShowAlert(validUrl))
                {
                    return;
                }
                //save Ip address
                Variables.CurrentBusiness = BusinessInfo;
                // Points the shared HTTP client at the new server so later API calls use it.
                APIAccess.Shared.HttpClientService.AbsoluteUrl = Functions.GetValidUrl(Variables.CurrentBusiness.url);
                var currentBusiness = new Models.DataStore()
                {
                    dataId = "CurrentBusiness",
                    data = JsonHelper.Serialize(Variables.CurrentBusiness)
                };
                
                await DataAccess.DataStore.SaveAsync(currentBusiness);
                //save Ip address list to local
                Variables.CurrentBusinessInfoList = Functions.GetBusinessFromLocal();
                var index = Variables.CurrentBusinessInfoList.FindIndex(d => d.url == tempObj.url);
                // When no saved entry matched the old url, FindIndex gives -1 and the list is
                // saved unchanged.
                if (index >= 0)
                {
                    Variables.CurrentBusinessInfoList[index] = BusinessInfo;
                }
                Functions.SaveBusinessToLocal(Variables.CurrentBusinessInfoList);

                await Functions.SaveConfigFileToBlob();
                CurrentIpAddress = Variables.CurrentBusiness.url;
                
                
                // The address popup has already closed itself, so the sync popup opens on the page.
                await PopupNavigation.Instance.PushAsync(new DataSyncPage(), true);
            }
            catch (Exception ex)
            {
                DependencyService.Get<IToast>().LongAlert(ex.Message);
            }
            finally
            {
                // Runs on early returns too, so a failed check never leaves saving locked.
                btnSave.IsEnabled = true;
                IsTappedSave = false;
            }
           
        }
        void OnIpClick(object sender, EventArgs e)
        {
            veIpaddress.FocusEntry();
        }
    }
 
}
