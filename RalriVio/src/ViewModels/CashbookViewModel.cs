/*
 * Loads the cash book entries for the current user's default account between a start and an end
 * date through the report API and builds a display description for each entry. When the command
 * parameter is null, the saved filter dates are read first; otherwise the dates already set are
 * kept. DecFormatByAccountCurr exposes a number format chosen from the account's currency for
 * binding.
 */
using System;
using System.Threading.Tasks;

using RalriVio.Controls;
using RalriVio.Helpers;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;

namespace RalriVio.ViewModels
{
    public class CashbookViewModel : BaseViewModel
    {
        #region Interface Members
        /// <summary>
        /// Format string chosen from the default account's currency in GetData.
        /// </summary>
        string decFormatByAccountCurr;

        public ObservableRangeCollection<Cashbook> AllDataList { get; set; }

        public Command LoadItemsCommand { get; set; }

        #endregion

        #region Properties
        DateTime selectedsDate = DateTime.Today;
        public DateTime SelectedsDate
        {
            get => selectedsDate;
            set => SetProperty(ref selectedsDate, value);
        }
        DateTime selectedeDate = DateTime.Today;
        public DateTime SelectedeDate
        {
            get => selectedeDate;
            set => SetProperty(ref selectedeDate, value);
        }

        public string DecFormatByAccountCurr
        {
            get => decFormatByAccountCurr;
            set
            {
                decFormatByAccountCurr = value;
                OnPropertyChanged(nameof(DecFormatByAccountCurr));
            }
        }

        #endregion

        public CashbookViewModel()
        {
            Title = AppResources.CashBook;
            AllDataList = new ObservableRangeCollection<Cashbook>();
            // The command parameter is passed through so a caller can skip restoring the saved
            // filter dates.
            LoadItemsCommand = new Command(async (object obj) => await ExecuteLoadItemsCommand(obj));
        }

        async Task ExecuteLoadItemsCommand(object param)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // A null parameter restores the saved dates; any other value keeps the current
                // ones.
                if (param == null)
                    await SetFilterFieldData();
                await GetData();
            }
            catch (Exception ex)
            {
                // Hides any loading indicator before the error dialog is shown.
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }
        
        async Task SetFilterFieldData()
        {
            var data = await DataAccess.FilterField.GetAsync();

            if (data != null)
            {
                // Assigned through the properties so bound date controls update.
                SelectedsDate = data.sdate;
                SelectedeDate = data.edate;
            }
        }
        
        public async Task GetData()
        {
            try
            {
                // With no default account, the format is left unchanged and the call to .Value
                // below throws InvalidOperationException, which the catch in this method reports.
                if (Variables.CurrentUser.default_accid != null)
                {
                    var account = await Globals.ObjectDataManager.GetAccount((Guid)Variables.CurrentUser.default_accid);
                    DecFormatByAccountCurr = Functions.GetDecFormat(account?.currid);
                }
                
                AllDataList.Clear();

                // Extends the end date to 23:59:59 so entries from the last day are included.
                SelectedeDate = new DateTime(SelectedeDate.Year, SelectedeDate.Month, SelectedeDate.Day, 23, 59, 59);
                var dataList = (await APIAccess.report.Get_CashBook(Variables.CurrentUser.default_accid.Value, SelectedsDate, SelectedeDate))?.ToDerived<Model.report.cashbook, Cashbook>();
                // A null response leaves dataList null, and Select then throws
                // ArgumentNullException, which the catch below reports. The projection is lazy and
                // runs when AddRange enumerates it. Example: type "Sale", refid "S1" and
                // description "x" give "Sale S1 x", while Opening and Closing rows show only their
                // type.
                var data = dataList.Select(cashbook =>
                {
                    if (cashbook.type == "Opening" || cashbook.type == "Closing")
                        cashbook.custom_description = cashbook.type;
                    else
                        cashbook.custom_description = cashbook.type + " " + cashbook.refid + " " + cashbook.description;

                    return cashbook;
                });

                AllDataList.AddRange(data);
            }
            catch (Exception ex)
            {
                // GetData handles its own errors here, so the catch in ExecuteLoadItemsCommand
                // only receives failures from SetFilterFieldData.
                await AlertDialog.HideLoading();
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
        }
    }
}
