/*
 * Static wrappers for task routes under "task/", mostly in pairs: a blocking form built on GetSync
 * or PatchSync, and an awaited form built on Get or Patch that hits the identical route. Filters
 * without dates are plain route segments. Any filter with a date range adds a Query2DateParameter
 * body and switches to Patch. Writes post a whole Model.task, or a sequence of them, and return an
 * int. Nothing is cached, so calls are independent and may be made in any order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;
using APIAccess.Shared;

namespace APIAccess
{
    /// <summary>
    /// This class shares its name with Model.task, hence the Model prefix on every task return and
    /// parameter type here.
    /// </summary>
    public class task
    {
        /// <summary>
        /// Blocks the caller until the result is back; GetAsync uses the same route without
        /// blocking. String.Format renders the Guid in its default hyphenated form.
        /// </summary>
        public static Model.task Get(Guid taskid)
        {
            return HttpClientService.GetSync<Model.task>(String.Format("task/Get/{0}", taskid));
        }
        public async static Task<Model.task> GetAsync(Guid taskid)
        {
            return await HttpClientService.Get<Model.task>(String.Format("task/Get/{0}", taskid));
        }
        /// <summary>
        /// This parameterless overload returns the list from the bare "task/Get" route rather than
        /// a single task.
        /// </summary>
        public static IEnumerable<Model.task> Get()
        {
            return HttpClientService.GetSync<IEnumerable<Model.task>>("task/Get");
        }
        public async static Task<IEnumerable<Model.task>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<Model.task>>("task/Get");
        }

        public static IEnumerable<Model.task> GetByBranch(Guid branchid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.task>>(String.Format("task/GetByBranch/{0}", branchid));
        }

        /// <summary>
        /// Offered only as a blocking call, with the customer Guid as the single route segment.
        /// </summary>
        public static IEnumerable<Model.task> GetByCustomerIdAndNoRef(Guid customerid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.task>>(String.Format("task/GetByCustomerIdAndNoRef/{0}", customerid));
        }
        public async static Task<IEnumerable<Model.task>> GetByBranchAsync(Guid branchid)
        {
            return await HttpClientService.Get<IEnumerable<Model.task>>(String.Format("task/GetByBranch/{0}", branchid));
        }
        /// <summary>
        /// ref_type goes into the route as given, ahead of the Guid. A null ref_type formats as an
        /// empty segment, giving "task/GetByReference//{ref_id}".
        /// </summary>
        public static IEnumerable<Model.task> GetByReference(string ref_type, Guid ref_id)
        {
            return HttpClientService.GetSync<IEnumerable<Model.task>>(String.Format("task/GetByReference/{0}/{1}", ref_type, ref_id));
        }
        /// <summary>
        /// Blocking only and takes no parameters, so the route name alone selects the result.
        /// </summary>
        public static IEnumerable<Model.task> GetUnfinished()
        {
            return HttpClientService.GetSync<IEnumerable<Model.task>>("task/GetUnfinished");
        }
        public async static Task<IEnumerable<Model.task>> GetByReferenceAsync(string ref_type, Guid ref_id)
        {
            return await HttpClientService.Get<IEnumerable<Model.task>>(String.Format("task/GetByReference/{0}/{1}", ref_type, ref_id));
        }

        /// <summary>
        /// status is concatenated into the route unchanged, so its text becomes the last path
        /// segment exactly as passed.
        /// </summary>
        public static IEnumerable<Model.task> GetByStatus(string status)
        {
            return HttpClientService.GetSync<IEnumerable<Model.task>>("task/GetByStatus/" + status);
        }
        public async static Task<IEnumerable<Model.task>> GetByStatusAsync(string status)
        {
            return await HttpClientService.Get<IEnumerable<Model.task>>("task/GetByStatus/" + status);
        }

        /// <summary>
        /// Segment order is fixed: status "open" with userid "u1" gives
        /// "task/GetByStatusCreator/open/u1", so swapping the arguments swaps the segments.
        /// </summary>
        public static IEnumerable<Model.task> GetByStatusCreator(string status, string userid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.task>>("task/GetByStatusCreator/" + status + "/" + userid);
        }
        public async static Task<IEnumerable<Model.task>> GetByStatusCreatorAsync(string status, string userid)
        {
            return await HttpClientService.Get<IEnumerable<Model.task>>("task/GetByStatusCreator/" + status + "/" + userid);
        }
        /// <summary>
        /// Returns a bare int count rather than a task list; the awaited twin follows.
        /// </summary>
        public static int GetIncompleteCountByUser(string userid)
        {
            return HttpClientService.GetSync<int>("task/GetIncompleteCountByUser/" + userid);
        }
        public async static Task<int> GetIncompleteCountByUserAsync(string userid)
        {
            return await HttpClientService.Get<int>("task/GetIncompleteCountByUser/" + userid);
        }
        /// <summary>
        /// Date-range variant of GetByStatusCreator. Status and userid stay in the route and the
        /// start/end pair moves into the body, which is why PatchSync is used instead of GetSync.
        /// </summary>
        public static IEnumerable<Model.task> GetByStatusCreatorDate(string status, string userid, DateTime startDate, DateTime endDate)
        {
            return HttpClientService.PatchSync<IEnumerable<Model.task>>("task/GetByStatusCreatorDate/" + status + "/" + userid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }
        public async static Task<IEnumerable<Model.task>> GetByStatusCreatorDateAsync(string status, string userid, DateTime startDate, DateTime endDate)
        {
            return await HttpClientService.Patch<IEnumerable<Model.task>>("task/GetByStatusCreatorDate/" + status + "/" + userid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// Same shape as the creator filters, but the second segment is the assignee id.
        /// </summary>
        public static IEnumerable<Model.task> GetByStatusAssignee(string status, string assign_userid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.task>>("task/GetByStatusAssignee/" + status + "/" + assign_userid);
        }
        public async static Task<IEnumerable<Model.task>> GetByStatusAssigneeAsync(string status, string assign_userid)
        {
            return await HttpClientService.Get<IEnumerable<Model.task>>("task/GetByStatusAssignee/" + status + "/" + assign_userid);
        }
        public static IEnumerable<Model.task> GetByStatusAssigneeDate(string status, string assign_userid, DateTime startDate, DateTime endDate)
        {
            return HttpClientService.PatchSync<IEnumerable<Model.task>>("task/GetByStatusAssigneeDate/" + status + "/" + assign_userid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }
        public async static Task<IEnumerable<Model.task>> GetByStatusAssigneeDateAsync(string status, string assign_userid, DateTime startDate, DateTime endDate)
        {
            return await HttpClientService.Patch<IEnumerable<Model.task>>("task/GetByStatusAssigneeDate/" + status + "/" + assign_userid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }
        /// <summary>
        /// No user segment here: only status is in the route, and the date range is in the body.
        /// </summary>
        public static IEnumerable<Model.task> GetByStatusScheduleDate(string status, DateTime startDate, DateTime endDate)
        {
            return HttpClientService.PatchSync<IEnumerable<Model.task>>("task/GetByStatusScheduleDate/" + status, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }
        public async static Task<IEnumerable<Model.task>> GetByStatusScheduleDateAsync(string status, DateTime startDate, DateTime endDate)
        {
            return await HttpClientService.Patch<IEnumerable<Model.task>>("task/GetByStatusScheduleDate/" + status, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// Three segments in fixed order: status, then creator userid, then assign_userid.
        /// </summary>
        public static IEnumerable<Model.task> GetByStatusUserAssignee(string status, string userid, string assign_userid)
        {
            return HttpClientService.GetSync<IEnumerable<Model.task>>("task/GetByStatusUserAssignee/" + status + "/" + userid + "/" + assign_userid);
        }
        public async static Task<IEnumerable<Model.task>> GetByStatusUserAssigneeAsync(string status, string userid, string assign_userid)
        {
            return await HttpClientService.Get<IEnumerable<Model.task>>("task/GetByStatusUserAssignee/" + status + "/" + userid + "/" + assign_userid);
        }
        public static IEnumerable<Model.task> GetByStatusUserAssigneeDate(string status, string userid, string assign_userid, DateTime startDate, DateTime endDate)
        {
            return HttpClientService.PatchSync<IEnumerable<Model.task>>("task/GetByStatusUserAssigneeDate/" + status + "/" + userid + "/" + assign_userid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }
        public async static Task<IEnumerable<Model.task>> GetByStatusUserAssigneeDateAsync(string status, string userid, string assign_userid, DateTime startDate, DateTime endDate)
        {
            return await HttpClientService.Patch<IEnumerable<Model.task>>("task/GetByStatusUserAssigneeDate/" + status + "/" + userid + "/" + assign_userid, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// Offered only as an awaited call. Unlike the other status routes, the branch Guid comes
        /// before the status, as placed by String.Format's {0}/{1}.
        /// </summary>
        public async static Task<IEnumerable<Model.task>> GetByStatusBranchDate(Guid branchid, string status, DateTime startDate, DateTime endDate)
        {
            return await HttpClientService.Patch<IEnumerable<Model.task>>(String.Format("task/GetByStatusBranchDate/{0}/{1}", branchid, status), new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }
        /// <summary>
        /// Awaited-only status and date filter, with no user or branch segment.
        /// </summary>
        public async static Task<IEnumerable<Model.task>> GetByStatusDate(string status, DateTime startDate, DateTime endDate)
        {
            return await HttpClientService.Patch<IEnumerable<Model.task>>("task/GetByStatusDate/" + status, new Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        /// <summary>
        /// Save, Insert, Update, UpdateReference and UpdateCustomerReference all post the whole
        /// task and differ only in route name, each returning the int the call yields.
        /// </summary>
        public async static Task<int> Save(Model.task param)
        {
            return await HttpClientService.Post<int>("task/Save", param);
        }

        /// <summary>
        /// Sends the entire sequence in one post rather than one call per task, so a single int
        /// comes back for the whole batch.
        /// </summary>
        public async static Task<int> MultiSave(IEnumerable<Model.task> param)
        {
            return await HttpClientService.Post<int>("task/MultiSave", param);
        }
        public async static Task<int> Insert(Model.task param)
        {
            return await HttpClientService.Post<int>("task/Insert", param);
        }
        public async static Task<int> Update(Model.task param)
        {
            return await HttpClientService.Post<int>("task/Update", param);
        }
        public async static Task<int> UpdateReference(Model.task param)
        {
            return await HttpClientService.Post<int>("task/UpdateReference", param);
        }
        public async static Task<int> UpdateCustomerReference(Model.task param)
        {
            return await HttpClientService.Post<int>("task/UpdateCustomerReference", param);
        }
        /// <summary>
        /// Delete also posts the full object, rather than putting an id in the route.
        /// </summary>
        public async static Task<int> Delete(Model.task param)
        {
            return await HttpClientService.Post<int>("task/Delete", param);
        }
    }
}
