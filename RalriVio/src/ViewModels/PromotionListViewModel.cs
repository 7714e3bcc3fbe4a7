/*
 * Fetches promotions, keeps those whose active flag is true, and builds a promo_value display text
 * for each before showing them. The text depends on pro_type: a percentage off, a fixed amount
 * off, or a free item that is looked up by id. LoadItemsCommand runs the load under an IsBusy
 * guard, and failures appear as an error dialog.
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

    public class PromotionListViewModel : BaseViewModel
    {
        public ObservableRangeCollection<Promotion> AllDataList { get; set; }
        public ObservableRangeCollection<Promotion> DataList { get; set; }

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

        public PromotionListViewModel()
        {
            Title = AppResources.PromotionPlan;

            AllDataList = new ObservableRangeCollection<Promotion>();
            DataList = new ObservableRangeCollection<Promotion>();

            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                // Cleared first, so a failed fetch leaves the list empty rather than stale.
                DataList.Clear();

                var newDataList1 = await DataManager.GetPromotions();
                var newDataList = newDataList1.FindAll(d => d.active == true);

                foreach (var data in newDataList)
                {
                    // Only "P", "A" and "FQ" are handled; any other pro_type leaves promo_value as
                    // fetched.
                    switch (data.pro_type)
                    {
                        case "P":
                            // Percentage text: discount formatted with DcPercentDecFormat,
                            // followed by "% off". A "(limit currency buying)" suffix is added
                            // only when pro_limit is above zero.
                            data.promo_value = string.Format(Options.options.DcPercentDecFormat, data.discount) + " % off " + (data.pro_limit > 0 ? " (" + string.Format(Options.options.QtDecFormat, data.pro_limit) + " " + Variables.DefaultCurrencyId + " buying)" : "");
                            break;
                        case "A":
                            // Fixed-amount text: discount formatted with DcDecFormat and the
                            // default currency id, followed by the same optional limit suffix.
                            data.promo_value = string.Format(Options.options.DcDecFormat, data.discount) + " " + Variables.DefaultCurrencyId + " discount" + (data.pro_limit > 0 ? " (" + string.Format(Options.options.QtDecFormat, data.pro_limit) + " " + Variables.DefaultCurrencyId + " buying)" : "");
                            break;
                        case "FQ":
                            // Free-item text is built only when fqitemid is set and the item
                            // lookup returns an item; otherwise promo_value is left as it was.
                            if (data.fqitemid != null)
                            {
                                // Awaited inside the loop, so item lookups run one after another,
                                // one per free-item promotion.
                                var fqitem = await Globals.ObjectDataManager.GetItem(data.fqitemid.Value);
                                if (fqitem != null)
                                {
                                    data.promo_value = "Get " + fqitem.item_name + "/" + fqitem.unit + (data.pro_limit > 0 ? " (" + string.Format(Options.options.QtDecFormat, data.pro_limit) + " " + Variables.DefaultCurrencyId + " buying)" : "");
                                }
                            }
                            break;
                    }
                }
                // The list is replaced only after all display texts are set, so the view receives
                // the finished values in one update.
                DataList.ReplaceRange(newDataList);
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
