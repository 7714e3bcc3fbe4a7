/*
 * Backs the payment discount list: running LoadItemsCommand clears DataList, awaits
 * DataManager.GetDiscountOnPayments and puts the whole result in DataList, showing any failure in
 * an error dialog. The tablet and mobile label flags are only stored and raised for binding here;
 * nothing in this class sets them.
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
using DiscountOnPayment = RalriVio.Models.DiscountOnPayment;

namespace RalriVio.ViewModels
{
    /// <summary>
    /// Lists payment discounts as returned by DataManager, with no active-flag filter.
    /// </summary>
    public class DiscountOnPaymentViewModel : BaseViewModel
    {
        #region Properties
        public Command LoadItemsCommand { get; set; }
        public ObservableRangeCollection<DiscountOnPayment> DataList { get; set; }

        bool isVisibleTabletLabel;
        public bool IsVisibleTabletLabel
        {
            set
            {
                isVisibleTabletLabel = value;
                // The property name is passed as a literal string, so renaming the property means
                // changing this string too or bindings stop updating.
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

        public DiscountOnPaymentViewModel()
        {
            Title = AppResources.DiscountOnPayment;
            DataList = new ObservableRangeCollection<DiscountOnPayment>();
            // The lambda awaits the load, and ExecuteLoadItemsCommand catches its own errors, so
            // failures end in the dialog rather than in the command.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// The IsBusy guard ignores repeated command runs while a load is in progress; finally
        /// always clears it.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                // Clearing before the fetch means DataList stays empty if GetDiscountOnPayments
                // throws, rather than keeping the previous entries.
                DataList.Clear();
                List<DiscountOnPayment> list = await DataManager.GetDiscountOnPayments();
                // Unlike the quantity discount screens, every returned entry is shown, including
                // inactive ones.
                DataList.ReplaceRange(list);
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
