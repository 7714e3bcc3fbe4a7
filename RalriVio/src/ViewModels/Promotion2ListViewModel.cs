/*
 * Fetches Promotion2 records through DataManager and shows only those whose active flag is true.
 * LoadItemsCommand runs ExecuteLoadItemsCommand, which IsBusy guards against overlapping runs.
 * Failures appear as an error dialog.
 */
namespace RalriVio.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using System.Text.Json;
    using RalriVio.Models;
    using RalriVio.Helpers;
    using RalriVio.Controls;
    using RalriVio.Resources;
    using RalriVio.Globals;

    public class Promotion2ListViewModel : BaseViewModel
    {
        public ObservableRangeCollection<Promotion2> AllDataList { get; set; }
        public ObservableRangeCollection<Promotion2> DataList { get; set; }

        public Command LoadItemsCommand { get; set; }

        private bool isVisibleTabletLabel;

        public bool IsVisibleTabletLabel
        {
            get
            {
                return isVisibleTabletLabel;
            }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged("IsVisibleTabletLabel");
            }
        }

        private bool isVisibleMobileLabel;

        public bool IsVisibleMobileLabel
        {
            get
            {
                return isVisibleMobileLabel;
            }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged("IsVisibleMobileLabel");
            }
        }

        public Promotion2ListViewModel()
        {
            Title = AppResources.Promotion2Plan;

            AllDataList = new ObservableRangeCollection<Promotion2>();
            DataList = new ObservableRangeCollection<Promotion2>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            // Repeated triggers while a fetch is still running are ignored.
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // Cleared before the fetch, so the list stays empty if the fetch throws.
                DataList.Clear();

                var newDataList1 = await DataManager.GetPromotion2s();
                // FindAll returns a new list that holds only the entries whose active is true.
                var newDataList = newDataList1.FindAll(d => d.active == true);
                DataList.ReplaceRange(newDataList);
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Reset in finally so a failed load does not block later ones.
                IsBusy = false;
            }
        }

       
    }
}
