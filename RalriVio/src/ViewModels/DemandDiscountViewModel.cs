/*
 * Lists the active entries for discount on quantity by percent. The load command clears DataList,
 * fetches every entry through DataManager.GetDemandDiscounts and keeps only those marked active.
 * IsBusy prevents overlapping loads, exceptions are reported in an error dialog, and finally
 * always clears IsBusy. The tablet and mobile label flags are plain bindable state.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class DemandDiscountViewModel : BaseViewModel
    {
        #region Properties
        public Command LoadItemsCommand { get; set; }
        public ObservableRangeCollection<DemandDiscount> DataList { get; set; }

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

        public DemandDiscountViewModel()
        {
            Title = AppResources.DiscountOnQtyPercent;
            DataList = new ObservableRangeCollection<DemandDiscount>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            // A run started while another is in progress returns at once without touching the
            // list.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                DataList.Clear();
                List<DemandDiscount> list = await DataManager.GetDemandDiscounts();
                // Inactive entries are filtered out here. A null fetch result makes FindAll throw,
                // and the catch block reports it.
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
