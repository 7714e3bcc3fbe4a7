/*
 * Loads the sale targets for the current user's branch from the server and lists them in DataList.
 * Each target gets a readable type_string from its ttype code before the list is filled. IsBusy
 * keeps two loads from overlapping, and errors appear in a dialog.
 */
using APIAccess;
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class SaleTargetViewModel : BaseViewModel
    {
        public ObservableRangeCollection<SaleTarget> DataList { get; set; }
        public Command LoadItemsCommand { get; set; }

        bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }

        bool isVisibleMobileLabel;
        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }

        public SaleTargetViewModel()
        {
            Title = AppResources.AccountTransferList;
            DataList = new ObservableRangeCollection<SaleTarget>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// Returns at once while a load is running; finally always clears IsBusy, even after an
        /// error dialog.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // The list is cleared before the request, so a failed or empty response leaves it
                // empty.
                DataList.Clear();

                var response = await sale_target.GetByBranch(Variables.CurrentUser.branchid);
                var responseNew = response?.ToDerived<SaleTarget>();
                // A null response leaves DataList empty without raising an error.
                if (responseNew != null)
                {
                    foreach (var item in responseNew)
                    {
                        // Only 'I' and 'E' are mapped; any other ttype leaves type_string as it
                        // came.
                        if(item.ttype == 'I')
                        {
                            item.type_string = "Inclusive";
                        }
                        else if (item.ttype == 'E')
                        {
                            item.type_string = "Exclusive";
                        }
                    }

                    DataList.AddRange(responseNew, NotifyCollectionChangedAction.Add);
                }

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
