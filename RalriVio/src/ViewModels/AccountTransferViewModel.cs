/*
 * Shows the locally stored account transfers and the sum of their out_amount values, and shows the
 * footer only when there is at least one transfer. LoadItemsCommand reloads the list, and the
 * IsBusy check stops a second load from starting while one is running. The visibility flags raise
 * PropertyChanged on every assignment, even when the value does not change.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class AccountTransferViewModel : BaseViewModel
    {
        /// <summary>
        /// Total of out_amount over DataList, set by CalculateTotal.
        /// </summary>
        decimal totalAmount = 0;

        bool isShowPlus;
        bool isVisibleTabletLabel;
        bool isVisibleMobileLabel;
        bool isVisibleFooter;
        
        public ObservableRangeCollection<AccountTransfer> DataList { get; set; }

        public Command LoadItemsCommand { get; set; }

        public decimal TotalAmount { get => totalAmount; set => SetProperty(ref totalAmount, value); }

        /// <summary>
        /// Unlike SetProperty, this setter always notifies, including when the value is the same as
        /// before.
        /// </summary>
        public bool IsShowPlus
        {
            get => isShowPlus;
            set
            {
                isShowPlus = value;
                OnPropertyChanged(nameof(IsShowPlus));
            }
        }

        public bool IsVisibleTabletLabel
        {
            get => isVisibleTabletLabel;
            set
            {
                isVisibleTabletLabel = value;
                OnPropertyChanged(nameof(IsVisibleTabletLabel));
            }
        }

        public bool IsVisibleMobileLabel
        {
            get => isVisibleMobileLabel;
            set
            {
                isVisibleMobileLabel = value;
                OnPropertyChanged(nameof(IsVisibleMobileLabel));
            }
        }

        public bool IsVisibleFooter
        {
            get => isVisibleFooter;
            set
            {
                isVisibleFooter = value;
                OnPropertyChanged(nameof(IsVisibleFooter));
            }
        }

        public AccountTransferViewModel()
        {
            Title = AppResources.AccountTransferList;
            DataList = new ObservableRangeCollection<AccountTransfer>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                DataList.Clear();
                var dataList = await DataAccess.AccountTransfer.GetWithChildAsync();
                // A locked transfer gets the lock icon in front of its reference in the displayed
                // number; an unlocked one shows the plain reference.
                dataList.ForEach(d => d.acctransfer_no = d.@lock ? Globals.Variables.LockIcon + d.tran_ref_id : d.tran_ref_id);
                DataList.ReplaceRange(dataList);

                // Runs after the list is replaced so the total matches it; an empty list gives a
                // total of 0.
                CalculateTotal();
                IsVisibleFooter = DataList.Count > 0;
            }
            catch (Exception ex)
            {
                await Controls.AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Public so callers can recompute the total after changing DataList outside a load.
        /// </summary>
        public void CalculateTotal()
        {
            TotalAmount = this.DataList.Sum(e => e.out_amount);
        }
    }
}
