/*
 * Loads purchase requests, or their item lines, for the current user's branch within a date range
 * and shows them sorted for binding. It takes server results when the server is reachable, adds
 * locally stored records, fills display fields on each record, and publishes a sorted copy.
 * SelectedView decides which pair is filled: AllDataList and DataList for View.list,
 * AllDetailDataList and DataDetailList otherwise. GetData should run before a load, because
 * AssignData resolves requesters and items through the dictionaries it fills; until then lookups
 * find nothing and those fields stay unset. SetFilterFieldData can restore a saved date range
 * before loading.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class PurchaseRequestViewModel : BaseViewModel
    {

        #region Data Binding(Field, Propertie)
        /// <summary>
        /// Raw combined server and local results for the list view; DataList holds the enriched,
        /// date-sorted copy that is shown.
        /// </summary>
        public ObservableRangeCollection<PurchaseRequest> AllDataList { get; set; }

        public ObservableRangeCollection<PurchaseRequest> DataList { get; set; }
        /// <summary>
        /// Raw combined item lines for the item view; DataDetailList holds the enriched copy sorted
        /// by expected date.
        /// </summary>
        public ObservableRangeCollection<PurchaseRequestItem> AllDetailDataList { get; set; }

        public ObservableRangeCollection<PurchaseRequestItem> DataDetailList { get; set; }

        /// <summary>
        /// Keyed by userid and rebuilt by GetData; AssignData uses it to turn requ_by into a
        /// display name.
        /// </summary>
        public Dictionary<string, UserSync> UserDict;

        /// <summary>
        /// Item lookup by itemid, replaced as a whole by GetData; AssignData attaches the matching
        /// item to each line.
        /// </summary>
        public Dictionary<Guid, ItemSync> ItemDict;

        public Dictionary<Guid, string> ItemGroupDict;

        public Dictionary<Guid, string> ItemSubGroupDict;

        public Command LoadItemsCommand { get; set; }

        /// <summary>
        /// Inclusive lower bound of the loaded date range.
        /// </summary>
        private DateTime selectedsDate = DateTime.Today;

        public DateTime SelectedsDate
        {
            get
            {
                return selectedsDate;
            }
            set
            {
                SetProperty(ref selectedsDate, value);
            }
        }

        /// <summary>
        /// Inclusive upper bound; each load moves it to 23:59:59 of its own day.
        /// </summary>
        private DateTime selectedeDate = DateTime.Today;

        public DateTime SelectedeDate
        {
            get
            {
                return selectedeDate;
            }
            set
            {
                SetProperty(ref selectedeDate, value);
            }
        }

        /// <summary>
        /// Chooses which collections a load and AssignData fill; left unset it is View.list, the
        /// first enum member.
        /// </summary>
        public View SelectedView { get; set; }

        public enum View { list, item };

        private bool isShowPlus;

        public bool IsShowPlus
        {
            get
            {
                return isShowPlus;
            }
            set
            {
                isShowPlus = value;
                OnPropertyChanged("IsShowPlus");
            }
        }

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

        private PurchaseRequestItem selectedDetail;

        public PurchaseRequestItem SelectedDetail
        {
            get
            {
                return selectedDetail;
            }
            set
            {
                selectedDetail = value;
                OnPropertyChanged("SelectedDetail");
            }
        }

        #endregion

        #region Method

        public PurchaseRequestViewModel()
        {
            Title = AppResources.PurchaseRequisition;

            AllDataList = new ObservableRangeCollection<PurchaseRequest>();
            DataList = new ObservableRangeCollection<PurchaseRequest>();

            AllDetailDataList = new ObservableRangeCollection<PurchaseRequestItem>();
            DataDetailList = new ObservableRangeCollection<PurchaseRequestItem>();

            ItemGroupDict = new Dictionary<Guid, string>();
            ItemDict = new Dictionary<Guid, ItemSync>();
            ItemSubGroupDict = new Dictionary<Guid, string>();
            UserDict = new Dictionary<string, UserSync>();

            // The async lambda runs ExecuteLoadItemsCommand, which catches its own exceptions and
            // shows them in a dialog.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        private async Task ExecuteLoadItemsCommand()
        {
            // Skipping while busy stops two loads from clearing and appending to the same lists at
            // the same time.
            if (IsBusy)
                return;

            IsBusy = true;
            try
            {
                AllDataList.Clear();
                AllDetailDataList.Clear();

                var eDate = this.SelectedeDate;
                // Keeping only year, month and day before adding the time means a day at midnight
                // becomes 23:59:59 of that day. Records later that day then pass the <= check, and
                // repeated loads do not push the date forward.
                this.SelectedeDate = new DateTime(eDate.Year, eDate.Month, eDate.Day) + new TimeSpan(23, 59, 59);

                // Server data is added only when the server answers; local records below are added
                // either way, so an offline load still shows stored data.
                if (await Functions.IsConnectedWithServer())
                {
                    if (SelectedView == View.list)
                    {
                        // A null API result skips the conversion through ?. and adds nothing.
                        var requestList = (await APIAccess.purchase_request.GetByBranchDate(Globals.Variables.CurrentUser.branchid, SelectedsDate, SelectedeDate))?.ToDerived<Model.purchase_request, PurchaseRequest>();
                        if (requestList != null)
                            AllDataList.AddRange(requestList);
                    }
                    else
                    {
                        var requestDetailList = (await APIAccess.purchase_request.GetPurchaseRequestItems(Variables.CurrentUser.branchid, SelectedsDate, SelectedeDate))?.ToDerived<Model.purchase_request_item, PurchaseRequestItem>();
                        if (requestDetailList != null)
                            AllDetailDataList.AddRange(requestDetailList);
                    }
                }

                if (SelectedView == View.list)
                {
                    // Local requests are filtered in memory with both date bounds inclusive.
                    var list = await DataAccess.PurchaseRequest.GetLocalDataAsync();
                    if (list != null)
                        AllDataList.AddRange(list.FindAll(d => d.prdate >= SelectedsDate && d.prdate <= SelectedeDate));
                }
                else
                {
                    var requestDetailList = await DataAccess.PurchaseRequestDetail.GetByDateAsync(SelectedsDate, SelectedeDate);

                    if (requestDetailList != null)
                        AllDetailDataList.AddRange(requestDetailList);
                }

                AssignData();
            }
            catch (Exception ex)
            {
                // On failure AssignData is skipped, so DataList and DataDetailList keep what they
                // showed before the load.
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// ToDictionary throws on a repeated userid, groupid or subgroupid. Nothing is caught here,
        /// so such failures reach the caller.
        /// </summary>
        public async Task GetData()
        {
            var userList = await DataManager.GetUsers();
            UserDict = userList.ToDictionary(i => i.userid, i => i);

            ItemDict = await DataManager.GetItemDictionary();

            var groupList = await DataManager.GetItemGroups();
            ItemGroupDict = groupList.ToDictionary(g => g.groupid, g => g.group_name);

            var subGroupList = await DataManager.GetItemSubGroups();
            ItemSubGroupDict = subGroupList.ToDictionary(s => s.subgroupid, s => s.subgroupname);
        }

        /// <summary>
        /// Recomputes display fields on every raw record, then rebuilds the visible list from
        /// scratch in ascending date order.
        /// </summary>
        private void AssignData()
        {
            if (SelectedView == View.list)
            {
                DataList.Clear();
                foreach (var pr in AllDataList)
                {
                    // pr_no is rebuilt from refid each time, so running this again does not add
                    // the lock icon twice.
                    pr.pr_no = pr.@lock ? Variables.LockIcon + pr.refid : pr.refid;
                    // The approval text is filled only when the request is approved and has an
                    // approval date; otherwise it is an empty string.
                    pr.adate = pr.approved && pr.appr_date != null ? string.Format(Variables.DateTimeFormat + " (" + AppResources.Approved + ")", pr.appr_date) : "";

                    if (!string.IsNullOrWhiteSpace(pr.requ_by))
                    {
                        // The requester name is set only when the requester is found in UserDict.
                        if (UserDict.TryGetValue(pr.requ_by, out var user) && user != null)
                            pr.requestby_name = user.userid + "," + user.username;
                    }

                }
                DataList.AddRange(AllDataList.OrderBy(d => d.prdate));
            }
            else
            {
                DataDetailList.Clear();
                foreach (var prItem in AllDetailDataList)
                {
                    if (!string.IsNullOrWhiteSpace(prItem.requ_by))
                    {
                        if (UserDict.TryGetValue(prItem.requ_by, out var user) && user != null)
                            prItem.requestby_name = user.userid + "," + user.username;
                    }

                    // A null itemid leaves item unchanged. An id missing from ItemDict sets item
                    // to null, because TryGetValue outputs the default.
                    if (prItem.itemid != null)
                    {
                        ItemDict.TryGetValue((Guid)prItem.itemid, out var item);
                        prItem.item = item;
                    }
                }
                DataDetailList.AddRange(AllDetailDataList.OrderBy(d => d.expecteddate));
            }
        }

        /// <summary>
        /// When no saved filter exists, both dates keep their current values.
        /// </summary>
        public async Task SetFilterFieldData()
        {
            var item = await DataAccess.FilterField.GetAsync();
            if (item != null)
            {
                SelectedsDate = item.sdate;
                SelectedeDate = item.edate;

            }
        }

        #endregion
    }
}
