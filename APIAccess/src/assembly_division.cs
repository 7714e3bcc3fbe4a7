/*
 * Wraps the server's assembly_division routes as static calls to Shared.HttpClientService. Reads
 * return header records (Model.assembly_division), their detail lines (assembly_division_detail)
 * or a summary shape (assembly_division_info), and many come as blocking and awaitable twins on
 * the same route. Date-range queries pass startDate and endDate in a Query2DateParameter to Patch,
 * with ids in the path. Several drop the branch segment entirely when the branch id is null.
 * Writes post a single object and return an int, and DeleteByVoucher is keyed by a sale_voucher
 * rather than a division.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class assembly_division
    {
        #region "GET METHODS"
        /// <summary>
        /// Get Assembly Division by Assembly Division id(guid)
        /// </summary>
        /// <param name="assembly_division_id"></param>
        /// <returns>Model.assembly_division</returns>
        public static Model.assembly_division Get(Guid assembly_division_id)
        {
            // The Guid appears in the path in its default hyphenated form, and GetSync blocks
            // until the result arrives.
            return Shared.HttpClientService.GetSync<Model.assembly_division>($"assembly_division/get/{assembly_division_id}");
        }

        public static async Task<Model.assembly_division> GetAsync(Guid assembly_division_id)
        {
            return await Shared.HttpClientService.Get<Model.assembly_division>($"assembly_division/get/{assembly_division_id}");
        }

        public static IEnumerable<Model.assembly_division_detail> GetByBranchItemType(Guid branchid, Guid itemid, string assembly_division_type)
        {
            // Returns detail lines, not headers, for one branch, item and type.
            // assembly_division_type is a raw string segment, so it must not contain a slash.
            return Shared.HttpClientService.GetSync<IEnumerable<Model.assembly_division_detail>>($"assembly_division/GetByBranchItemType/{branchid}/{itemid}/{assembly_division_type}");
        }

        public static IEnumerable<Model.assembly_division> Get()
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.assembly_division>>("assembly_division/get");
        }

        public static async Task<IEnumerable<Model.assembly_division>> GetAll()
        {
            // Uses a GetAll route distinct from the get route behind Get() and GetAsync(), so they
            // are separate server endpoints.
            return await Shared.HttpClientService.Get<IEnumerable<Model.assembly_division>>("assembly_division/GetAll");
        }

        public static async Task<IEnumerable<Model.assembly_division>> GetAsync()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.assembly_division>>("assembly_division/get");
        }

        public static IEnumerable<Model.assembly_division> GetByVoucher(Guid voucherid)
        {
            // Selects by voucher id in the path, whereas DeleteByVoucher below works from a whole
            // sale_voucher object.
            return Shared.HttpClientService.GetSync<IEnumerable<Model.assembly_division>>($"assembly_division/GetByVoucher/{voucherid}");
        }
        public static async Task<IEnumerable<Model.assembly_division>> GetByVoucherAsync(Guid voucherid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.assembly_division>>($"assembly_division/GetByVoucher/{voucherid}");
        }

        public static IEnumerable<Model.assembly_division> GetByWarehouseDate(Guid warehouseid, DateTime startDate, DateTime endDate)
        {
            // warehouseid is required here, unlike in GetByBranchDate, where the branch segment is
            // optional.
            return Shared.HttpClientService.PatchSync<IEnumerable<Model.assembly_division>>($"assembly_division/GetByWarehouseDate/{warehouseid}",
                new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }
        public static async Task<IEnumerable<Model.assembly_division>> GetByWarehouseDateAsync(Guid warehouseid, DateTime startDate, DateTime endDate)
        {
            // Awaitable twin of GetByWarehouseDate, using the same route and the same body.
            return await Shared.HttpClientService.Patch<IEnumerable<Model.assembly_division>>($"assembly_division/GetByWarehouseDate/{warehouseid}",
                new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        public static IEnumerable<Model.assembly_division> GetByBranchDate(Guid? branchid, DateTime startDate, DateTime endDate)
        {
            // A null branchid drops the segment. With no branch the route is
            // assembly_division/GetByBranchDate, and with one it is
            // assembly_division/GetByBranchDate/3f2504e0-4f89-11d3-9a0c-0305e82c3301. The dates
            // never appear in the URL.
            return Shared.HttpClientService.PatchSync<IEnumerable<Model.assembly_division>>("assembly_division/GetByBranchDate" + (branchid != null ? $"/{branchid}" : ""),
                new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }
        public static async Task<IEnumerable<Model.assembly_division>> GetByBranchDateAsync(Guid? branchid, DateTime startDate, DateTime endDate)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.assembly_division>>("assembly_division/GetByBranchDate" + (branchid != null ? $"/{branchid}" : ""),
                new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        public static IEnumerable<Model.assembly_division_detail> GetDetailByBranchDate(Guid branchid, DateTime startDate, DateTime endDate)
        {
            // Uses the same date-range shape as GetByBranchDate, but the branch is mandatory and
            // the reply is read as detail lines rather than headers.
            return Shared.HttpClientService.PatchSync<IEnumerable<Model.assembly_division_detail>>($"assembly_division/GetDetailByBranchDate/{branchid}",
                new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        public static async Task<IEnumerable<Model.assembly_division_detail>> GetDetailByBranchDateAsync(Guid branchid, DateTime startDate, DateTime endDate)
        {
            return await Shared.HttpClientService.Patch<IEnumerable<Model.assembly_division_detail>>($"assembly_division/GetDetailByBranchDate/{branchid}",
                new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        public static async Task<IEnumerable<Model.assembly_division_info>> GetByBranch(Guid? branchid, DateTime startDate, DateTime endDate)
        {
            // Despite the name, it also takes the date range and deserializes into
            // assembly_division_info. The optional branch segment follows the same null rule as
            // GetByBranchDate.
            return await Shared.HttpClientService.Patch<IEnumerable<Model.assembly_division_info>>("assembly_division/GetByBranch" + (branchid != null ? $"/{branchid}" : ""),
                new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        public static async Task<int> Update_Assembly_Division_Item_Cost(DateTime startDate, DateTime endDate, Guid? branchid)
        {
            // Uses Patch like the reads but returns an int rather than records. The parameter
            // order puts branchid last, after the two dates, while the path still gets it as its
            // only optional segment, following the same null rule.
            return await Shared.HttpClientService.Patch<int>("assembly_division/Update_Assembly_Division_Item_Cost" + (branchid != null ? $"/{branchid}" : ""),
                new Model.Query2DateParameter() { startDate = startDate, endDate = endDate });
        }

        #endregion

        #region "POST METHODS"
        /// <summary>
        /// Save assembly_division
        /// </summary>
        /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Save(Model.assembly_division param)
        {
            // Posts the whole header object and returns the int the server reports for the save.
            return await Shared.HttpClientService.Post<int>("assembly_division/Save", param);
        }

        /// <summary>
        /// Insert assembly_division
        /// </summary>
        /// /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Insert(Model.assembly_division param)
        {
            return await Shared.HttpClientService.Post<int>("assembly_division/Insert", param);
        }

        /// <summary>
        /// Update assembly_division
        /// </summary>
        /// /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Update(Model.assembly_division param)
        {
            return await Shared.HttpClientService.Post<int>("assembly_division/Update", param);
        }

        /// <summary>
        /// Delete assembly_division
        /// </summary>
        /// /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Delete(Model.assembly_division param)
        {
            return await Shared.HttpClientService.Post<int>("assembly_division/Delete", param);
        }

        /// <summary>
        /// Delete assembly_division
        /// </summary>
        /// /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> DeleteByVoucher(Model.sale_voucher param)
        {
            // Takes a Model.sale_voucher, not an assembly_division, so the route receives the
            // voucher object as its body.
            return await Shared.HttpClientService.Post<int>("assembly_division/DeleteByVoucher", param);
        }
        #endregion
    }
}
