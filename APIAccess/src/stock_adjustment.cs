/*
 * Reads and writes stock_adjustment records through the awaited Get, Patch and Post helpers.
 * Lookups by id, by transfer and item, or by transfer put their keys in the path. Date-range
 * queries send a Query2DateParameter body through Patch. Several transfers are looked up at once
 * through a QueryGuidsParameter. Save, Insert, Update and Delete post the full record and return
 * an int.
 */
using Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using static APIAccess.Shared.HttpClientService;

namespace APIAccess
{
    public class stock_adjustment
    {
        #region Get
        public static async Task<Model.stock_adjustment> Get(Guid stock_adjust_id)
        {
            return await Get<Model.stock_adjustment>($"stock_adjustment/Get/{stock_adjust_id}");
        }
        public static async Task<Model.stock_adjustment> Get(Guid stocktransferid, Guid itemid)
        {
            // The transfer id and the item id form two path segments, for example
            // stock_adjustment/Get/<transferid>/<itemid>.
            return await Get<Model.stock_adjustment>($"stock_adjustment/Get/{stocktransferid}/{itemid}");
        }
        public static async Task<System.Collections.Generic.IEnumerable<Model.stock_adjustment>> GetByStockTransferID(Guid stocktransferid)
        {
            return await Get<System.Collections.Generic.IEnumerable<Model.stock_adjustment>>($"stock_adjustment/GetByStockTransferID/{stocktransferid}");
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.stock_adjustment>> Get()
        {
            return await Get<System.Collections.Generic.IEnumerable<Model.stock_adjustment>>($"stock_adjustment/Get");
        }
        #endregion

        #region New SQL Method
        public static async Task<System.Collections.Generic.IEnumerable<Model.stock_adjustment>> GetByWarehouseTransfer(Guid stocktransferid)
        {
            // Takes a stocktransferid like GetByStockTransferID but calls the separate
            // GetByWarehouseTransfer route.
            return await Get<System.Collections.Generic.IEnumerable<Model.stock_adjustment>>($"stock_adjustment/GetByWarehouseTransfer/{stocktransferid}");
        }
        public static async Task<System.Collections.Generic.IEnumerable<Model.stock_adjustment>> GetByWarehouseDate(Guid warehouseid, DateTime startDate, DateTime endDate)
        {
            // The warehouse id goes into the path, and the start and end of the range go into the
            // body.
            return await Patch<System.Collections.Generic.IEnumerable<Model.stock_adjustment>>($"stock_adjustment/GetByWarehouseDate/{warehouseid}",new Query2DateParameter { startDate = startDate, endDate = endDate });
        }
        public static async Task<System.Collections.Generic.IEnumerable<item_quantity>> GetItemQuantityByStockTransferids(System.Collections.Generic.IEnumerable<Guid> stocktransferids)
        {
            // ToArray runs a lazily built sequence at call time so that a fixed array is sent; a
            // null stocktransferids makes ToArray throw ArgumentNullException before any request
            // is made.
            return await Patch<System.Collections.Generic.IEnumerable<item_quantity>>($"stock_adjustment/GetItemQuantityByStockTransferids", new QueryGuidsParameter { ids = stocktransferids.ToArray() });
        }
        public static async Task<System.Collections.Generic.IEnumerable<Model.stock_adjustment>> GetByBranchDate(Guid? branchid, DateTime startDate, DateTime endDate)
        {
            // A null branchid leaves out the branch segment, giving
            // stock_adjustment/GetByBranchDate with only the date range in the body.
            return await Patch<System.Collections.Generic.IEnumerable<Model.stock_adjustment>>($"stock_adjustment/GetByBranchDate" + (branchid.HasValue ? $"/{branchid}" : ""), new Query2DateParameter { startDate = startDate, endDate = endDate });
        }
        public static async Task<System.Collections.Generic.IEnumerable<Model.stock_adjustment>> GetByDate(DateTime startDate, DateTime endDate)
        {
            // There is no path filter here; the date range in the body is the only constraint
            // sent.
            return await Patch<System.Collections.Generic.IEnumerable<Model.stock_adjustment>>($"stock_adjustment/GetByDate", new Query2DateParameter { startDate = startDate, endDate = endDate });
        }
        #endregion 
        public static async Task<int> Save(Model.stock_adjustment param)
        {
            // Save, Insert and Update each post the full record to their own route, and the caller
            // chooses which one to use.
            return await Post<int>($"stock_adjustment/Save", param);
        }
        public static async Task<int> Insert(Model.stock_adjustment param)
        {
            return await Post<int>($"stock_adjustment/Insert", param);
        }

        public static async Task<int> Update(Model.stock_adjustment param)
        {
            return await Post<int>($"stock_adjustment/Update", param);
        }

        public static async Task<int> Delete(Model.stock_adjustment param)
        {
            return await Post<int>($"stock_adjustment/Delete", param);
        }

    }
}
