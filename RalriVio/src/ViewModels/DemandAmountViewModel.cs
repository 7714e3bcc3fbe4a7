/*
 * Lists the active entries for discount on quantity by amount. The load command clears DataList,
 * fetches every entry through DataManager.GetDemandAmounts and keeps only those marked active.
 * IsBusy prevents overlapping loads. Any exception is shown in an error dialog, and IsBusy is
 * reset in finally. The tablet and mobile label flags are only stored and announced for binding.
 */
using RalriVio.Controls;
using RalriVio.DataAccess;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using DemandAmount = RalriVio.Models.DemandAmount;

namespace RalriVio.ViewModels
{
    public class DemandAmountViewModel : BaseViewModel
    {
        #region Properties
        public Command LoadItemsCommand { get; set; }
        public ObservableRangeCollection<DemandAmount> DataList { get; set; }

        bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged("IsVisibleTabletLabel");
            }
            get
            {
                return isVisibleTabletLabel;
            }
        }

        bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged("IsVisibleMobileLabel");
            }
            get
            {
                return isVisibleMobileLabel;
            }
        }
        #endregion

        public DemandAmountViewModel()
        {
            Title = AppResources.DiscountOnQtyAmount;
            DataList = new ObservableRangeCollection<DemandAmount>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // DataList is cleared first, so after a failed fetch the list is empty rather than
                // stale.
                DataList.Clear();
                List<DemandAmount> list = await DataManager.GetDemandAmounts();
                // Entries whose active flag is false are dropped before the list is shown. A null
                // list from the data manager throws here, and the message appears through the
                // catch block below.
                DataList.ReplaceRange(list.FindAll(d => d.active == true));
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
