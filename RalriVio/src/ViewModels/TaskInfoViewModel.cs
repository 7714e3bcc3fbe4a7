/*
 * Loads task records from the server when it is reachable and from the local store, filters them
 * by the selected status, date range or voucher reference, and prepares them for display.
 * ExecuteLoadItemsCommand, run through LoadItemsCommand, fills AllDataList. With no parameter it
 * then calls AssignData, which labels each task and places it in DataList for statuses "G" and
 * "H", or in day groups in DataPendingList for other statuses. With a parameter equal to
 * existing_param it instead builds ExistingDataList for VoucherCustomerId. UserDict is rebuilt at
 * the start of every load and is used by both paths to resolve user ids.
 */
using RalriVio.Controls;
using RalriVio.Globals;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Views;
using Model;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace RalriVio.ViewModels
{
    public class TaskInfoViewModel : BaseViewModel
    {
        /// <summary>
        /// Keyed by userid and replaced on every load; ToDictionary throws on a duplicate userid,
        /// which the load's catch block reports in an error dialog.
        /// </summary>
        public Dictionary<string, UserSync> UserDict;

        private IDAndNameString selectedTaskStatus;
        /// <summary>
        /// Working set for one load: server and local results are appended here after the list is
        /// cleared at the start of each load.
        /// </summary>
        public ObservableRangeCollection<TaskInfo> AllDataList { get; set; }
        /// <summary>
        /// Filled by AssignData only when the selected status is "G" or "H", in the order the tasks
        /// were loaded.
        /// </summary>
        public ObservableRangeCollection<TaskInfo> DataList { get; set; }
        /// <summary>
        /// Filled only on the existing_param path, sorted by schedule_date ascending.
        /// </summary>
        public ObservableRangeCollection<TaskInfo> ExistingDataList { get; set; }
        /// <summary>
        /// Filled by AssignData for every status other than "G" and "H", with one group per
        /// date_type label.
        /// </summary>
        public ObservableRangeCollection<TaskInfoGroupBy> DataPendingList { get; set; }

        /// <summary>
        /// A copy of Model.variables._task_status; the constructor selects its first entry.
        /// </summary>
        public ObservableRangeCollection<IDAndNameString> DataStatusList { get; set; }
        public Command LoadItemsCommand { get; set; }

        public IDAndNameString SelectedTaskStatus
        {
            get { return selectedTaskStatus; }
            set { SetProperty(ref selectedTaskStatus, value); }
        }

        private TaskInfo selectedTaskInfo;

        public TaskInfo SelectedTaskInfo
        {
            get { return selectedTaskInfo; }
            set { selectedTaskInfo = value; OnPropertyChanged("SelectedTaskInfo"); }
        }

        /// <summary>
        /// A command parameter whose ToString() equals this value selects the existing-task path of
        /// the load.
        /// </summary>
        public string existing_param { get; set; } = "ex";

        /// <summary>
        /// Both dates default to today at midnight; the load moves the end date to 23:59:59 before
        /// a date-range query.
        /// </summary>
        private DateTime selectedsDate = DateTime.Today, selectedeDate = DateTime.Today;

        public DateTime SelectedsDate
        {
            get { return selectedsDate; }
            set { SetProperty(ref selectedsDate, value); }
        }

        public DateTime SelectedeDate
        {
            get { return selectedeDate; }
            set { SetProperty(ref selectedeDate, value); }
        }

        /// <summary>
        /// When VoucherId and RefType are both non-blank, the load fetches tasks by reference.
        /// VoucherId and VoucherCustomerId must parse as Guids where they are used, or the
        /// resulting FormatException is shown as an error.
        /// </summary>
        private string refType, voucherid, voucherCustomerId;
        public string RefType
        {
            get { return refType; }
            set { refType = value; OnPropertyChanged("RefType"); }
        }
        public string VoucherId
        {
            get { return voucherid; }
            set { voucherid = value; OnPropertyChanged("VoucherId"); }
        }

        public string VoucherCustomerId
        {
            get { return voucherCustomerId; }
            set { voucherCustomerId = value; OnPropertyChanged("VoucherCustomerId"); }
        }

        private bool isVisibleTabletLabel, isVisibleMobileLabel;
        public bool IsVisibleTabletLabel
        {
            get { return isVisibleTabletLabel; }
            set { isVisibleTabletLabel = value; OnPropertyChanged("IsVisibleTabletLabel"); }
        }
        public bool IsVisibleMobileLabel
        {
            get { return isVisibleMobileLabel; }
            set { isVisibleMobileLabel = value; OnPropertyChanged("IsVisibleMobileLabel"); }
        }

        public TaskInfoViewModel()
        {
            Title = AppResources.TaskList;

            AllDataList = new ObservableRangeCollection<TaskInfo>();
            DataPendingList = new ObservableRangeCollection<TaskInfoGroupBy>();

            DataList = new ObservableRangeCollection<TaskInfo>();
            ExistingDataList = new ObservableRangeCollection<TaskInfo>();
            DataStatusList = new ObservableRangeCollection<IDAndNameString>();

            DataStatusList.AddRange(Model.variables._task_status);
            // Requires _task_status to hold at least one entry, because First() throws on an empty
            // sequence.
            SelectedTaskStatus = DataStatusList.First();

            UserDict = new Dictionary<string, UserSync>();

            // The lambda awaits the load, and the load catches its own exceptions and shows them
            // in a dialog.
            LoadItemsCommand = new Command(async (obj) => await ExecuteLoadItemsCommand(obj));
        }

        async Task ExecuteLoadItemsCommand(object obj)
        {
            // Drops a second load request while one is still running, so the lists are never
            // filled by two loads at once.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {

                // Users are fetched before any task query so that assignee and creator names
                // resolve against the current user list.
                var tempUser = await DataManager.GetUsers();
                UserDict = tempUser.ToDictionary(i => i.userid, i => i);

                // Cleared on every path. A non-null parameter that is not existing_param empties
                // AllDataList and leaves DataList and DataPendingList untouched.
                AllDataList.Clear();

                if (obj == null)
                {
                    #region Get Data
                    // A voucher reference takes precedence over the status-based queries below.
                    if (!string.IsNullOrWhiteSpace(VoucherId) && !string.IsNullOrWhiteSpace(RefType))
                    {
                        //Voucher Reference
                        if (await Functions.IsConnectedWithServer())
                        {
                            var refdata = (await APIAccess.task.GetByReferenceAsync(
                                RefType, Guid.Parse(VoucherId)))?.ToDerived<task, TaskInfo>();

                            // Server results are filtered on the client to the selected status and
                            // the voucher's customer.
                            if (refdata != null)
                                AllDataList.AddRange(refdata.Where(d => d.status == SelectedTaskStatus.id && d.customerid == Guid.Parse(VoucherCustomerId)));
                        }

                        var localdata = await DataAccess.TaskInfo.GetLocalDataByReferenceAsync(RefType, Guid.Parse(VoucherId));
                        if (localdata != null)
                            AllDataList.AddRange(localdata.FindAll(d => d.status == SelectedTaskStatus.id && d.customerid == Guid.Parse(VoucherCustomerId)));
                    }
                    else if (SelectedTaskStatus.id == "G" || SelectedTaskStatus.id == "H")
                    {
                        // For example, an end date of 5 March 00:00 becomes 5 March 23:59:59, so
                        // tasks scheduled at any time that day fall inside the inclusive range.
                        SelectedeDate = new DateTime(SelectedeDate.Year, SelectedeDate.Month, SelectedeDate.Day, 23, 59, 59);

                        if (await Functions.IsConnectedWithServer())
                        {
                            Query2DateParameter dp = new Query2DateParameter();
                            dp.startDate = SelectedsDate;
                            dp.endDate = SelectedeDate;

                            // The current user's id is passed both as the user and as the
                            // assignee.
                            var data = (await APIAccess.task.GetByStatusUserAssigneeDateAsync(
                            SelectedTaskStatus.id,
                            Variables.CurrentUser.userid,
                            Variables.CurrentUser.userid,
                            SelectedsDate,
                            SelectedeDate))?.ToDerived<task, TaskInfo>();

                            // If the server returns null, data stays null and nothing is
                            // added.
                            if (data != null)
                                AllDataList.AddRange(data, NotifyCollectionChangedAction.Add);
                        }

                        // Local tasks are filtered to the selected status and to the inclusive
                        // range from SelectedsDate to SelectedeDate.
                        var localdata = await DataAccess.TaskInfo.GetLocalDataAsync();
                        if (localdata != null)
                            AllDataList.AddRange(localdata.FindAll(d => d.status == SelectedTaskStatus.id && d.schedule_date >= SelectedsDate && d.schedule_date <= SelectedeDate));
                    }
                    else
                    {
                        if (await Functions.IsConnectedWithServer())
                        {
                            var data = (await APIAccess.task.GetByStatusUserAssigneeAsync(
                            SelectedTaskStatus.id, Variables.CurrentUser.userid, Variables.CurrentUser.userid))?.ToDerived<task, TaskInfo>();

                            if (data != null)
                                AllDataList.AddRange(data, NotifyCollectionChangedAction.Add);
                        }

                        var localdata = await DataAccess.TaskInfo.GetLocalDataAsync();
                        if (localdata != null)
                            AllDataList.AddRange(localdata.FindAll(d => d.status == SelectedTaskStatus.id));
                    }
                    #endregion

                    // Runs only on the parameterless path; the existing-task path sets labels
                    // itself below.
                    AssignData();
                }
                else
                {
                    if (obj.ToString().Equals(existing_param))
                    {
                        ExistingDataList.Clear();

                        #region Data
                        if (await Functions.IsConnectedWithServer())
                        {
                            var refdata = APIAccess.task.GetUnfinished()?.ToDerived<task, TaskInfo>();

                            // Server tasks are filtered only by customer here, not by status.
                            if (refdata != null)
                                AllDataList.AddRange(refdata.FindAll(d => d.customerid == Guid.Parse(VoucherCustomerId)));
                        }

                        var localdata = await DataAccess.TaskInfo.GetLocalDataAsync();
                        // Local tasks exclude statuses "G" and "H" and keep only the voucher's
                        // customer.
                        if (localdata != null)
                            AllDataList.AddRange(localdata.FindAll(d => d.status != "G" && d.status != "H" && d.customerid == Guid.Parse(VoucherCustomerId)));
                        #endregion

                        #region Assign Data
                        // Sets only assign_user, assign_to and status_name; date_type, create_by
                        // and status_image are not set on this path.
                        foreach (var data in AllDataList)
                        {
                            if (!string.IsNullOrWhiteSpace(data.assign_userid) && UserDict.ContainsKey(data.assign_userid))
                            {
                                data.assign_user = UserDict[data.assign_userid];

                                if (data.assign_user != null)
                                {
                                    data.assign_to = data.assign_userid == Variables.CurrentUser.userid ? "Assigned to me" :
                                                    "Assigned to " + data.assign_user.username;
                                }
                            }

                            // Gets null when the task's status has no entry in _task_status.
                            data.status_name = Model.variables._task_status.FirstOrDefault(d => d.id == data.status)?.name;
                        }
                        #endregion

                        ExistingDataList.AddRange(AllDataList.OrderBy(d => d.schedule_date), NotifyCollectionChangedAction.Add);
                    }
                }
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
            }
            finally
            {
                // Runs even after an error, so a failed load does not block later loads.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Copies the stored filter dates into the date properties and does nothing when no filter
        /// record exists. The new dates are used by the next load.
        /// </summary>
        public async Task SetFilterFieldData()
        {
            var data = await DataAccess.FilterField.GetAsync();
            if (data != null)
            {
                var sdate = data.sdate;
                var edate = data.edate;

                SelectedsDate = data.sdate;
                SelectedeDate = data.edate;
            }
        }

        public void AssignData()
        {
            DataPendingList.Clear();
            DataList.Clear();

            foreach (var data in AllDataList)
            {
                // The time of day is dropped before subtracting, so the result is a whole number
                // of days. If today is the 10th, a task on the 11th at 15:00 gives -1 (Tomorrow),
                // the 14th gives -4 (Next Days), and the 8th gives 2 (Past).
                double epoch_date_diff = (DateTime.Today - data.schedule_date.Date).TotalDays;

                if (epoch_date_diff == -1)
                {
                    data.date_type = "Tomorrow";
                }
                else
                {
                    if (epoch_date_diff == 0)
                    {
                        data.date_type = "Today";
                    }
                    else
                    {
                        if (epoch_date_diff < 0)
                        {
                            data.date_type = "Next Days";
                        }
                        else
                        {
                            if (epoch_date_diff > 0)
                            {
                                data.date_type = "Past";
                            }
                        }
                    }
                }

                // If the assignee is not in UserDict, assign_user becomes null and assign_to keeps
                // its previous value.
                if (!string.IsNullOrWhiteSpace(data.assign_userid))
                {
                    UserDict.TryGetValue(data.assign_userid, out UserSync tempAssignTo);
                    data.assign_user = tempAssignTo;

                    if (data.assign_user != null)
                    {
                        data.assign_to = data.assign_userid == Variables.CurrentUser.userid ? "Assigned to me" :
                                        "Assigned to " + data.assign_user.username;
                    }
                }

                if (!string.IsNullOrWhiteSpace(data.userid))
                {
                    UserDict.TryGetValue(data.userid, out UserSync tempAssignBy);

                    // Reset first, so tasks created by the current user or by an unknown user show
                    // no creator text.
                    data.create_by = "";
                    if (tempAssignBy != null && data.userid != Variables.CurrentUser.userid)
                    {
                        data.create_by = "Created by " + tempAssignBy.username;
                    }
                }

                #region Assign To Delivery Status
                // A status outside "A" to "H" leaves status_image unchanged.
                switch(data.status)
                {
                    case "A":
                    case "B":
                    case "C":
                    case "D":
                        data.status_image = "task_star.png";
                        break;
                    case "E":
                    case "F":
                        data.status_image = "task_done.png";
                        break;
                    case "G":
                        data.status_image = "task_postpone.png";
                        break;
                    case "H":
                        data.status_image = "task_cancel.png";
                        break;
                }
                #endregion
            }

            if (SelectedTaskStatus.id == "G" || SelectedTaskStatus.id == "H")
            {
                DataList.AddRange(AllDataList, NotifyCollectionChangedAction.Add);
            }
            else
            {
                if (AllDataList.Count > 0)
                {
                    // Tasks are sorted before grouping, and GroupBy keeps the order in which each
                    // key first appears. Groups therefore come out as Past, Today, Tomorrow, then
                    // Next Days, and each group is sorted again by schedule_date.
                    var data = AllDataList.OrderBy(d => d.schedule_date).GroupBy(
                        bal => bal.date_type, (key, g) => new { key, values = g.OrderBy(d => d.schedule_date) }).Select(x => new TaskInfoGroupBy(x.key, x.values));
                    DataPendingList.AddRange(data, NotifyCollectionChangedAction.Add);
                }
            }
        }
    }
}
