/*
 * Wraps the warehouse_transfer service routes as static awaitable calls through HttpClientService,
 * each returning the reply as the declared type. Lookups by a single key put that key in the URL
 * and use GET. Date-range and id-list queries send a parameter object as a PATCH body and keep
 * only the branch or warehouse id and sttype in the path. Writes POST the whole transfer and
 * return the service's int reply. Some queries return transfer headers and others return
 * warehouse_transfer_detail rows, so callers choose the method by the shape they need.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using APIAccess.Shared;



namespace APIAccess
{
	public class warehouse_transfer
	{
		/// <summary>
		/// Returns the service's true or false answer for the given reference id, which is added to
		/// the path as given.
		/// </summary>
		public static async Task<bool> IsAnyDeliveryOrder(string voucher_ref_id)
        {
			return await HttpClientService.Get<bool>($"warehouse_transfer/IsAnyDeliveryOrder/" + voucher_ref_id);
		}
		public static async Task<Model.warehouse_transfer> Get(Guid stocktransferid)
		{
			return await HttpClientService.Get<Model.warehouse_transfer>($"warehouse_transfer/Get/{stocktransferid}");
		}
		
		/// <summary>
		/// Looks up by the string reference id instead of the Guid key, and the string goes into
		/// the path as given.
		/// </summary>
		public static async Task<Model.warehouse_transfer> GetByRefId(string stocktransfer_ref_id)
		{
			return await HttpClientService.Get<Model.warehouse_transfer>($"warehouse_transfer/GetByRefId/{stocktransfer_ref_id}");
		}

		public static async Task<IEnumerable<Model.warehouse_transfer>> Get()
		{
			return await HttpClientService.Get<IEnumerable<Model.warehouse_transfer>>($"warehouse_transfer/Get");
		}
        public static async Task<IEnumerable<Model.warehouse_transfer_detail>> GetWarehouseTransferDetail()
        {
            return await HttpClientService.Get<IEnumerable<Model.warehouse_transfer_detail>>($"warehouse_transfer/GetWarehouseTransferDetail");
        }

        public static async Task<IEnumerable<Model.warehouse_transfer>> GetBySttype(string sttype)
		{
            return await HttpClientService.Get<IEnumerable<Model.warehouse_transfer>>($"warehouse_transfer/GetBySttype/{sttype}");
        }

        public static async Task<IEnumerable<Model.warehouse_transfer>> GetProgressBySttype(string sttype)
        {
            return await HttpClientService.Get<IEnumerable<Model.warehouse_transfer>>($"warehouse_transfer/GetProgressBySttype/{sttype}");
        }

        /// <summary>
        /// The warehouse segment is optional. When to_warehouseid is null the route ends at the
        /// branch id. Otherwise "/" and the warehouse id are added, giving
        /// GetProgressByBranch/{branchid}/{to_warehouseid}.
        /// </summary>
        public static async Task<IEnumerable<Model.warehouse_transfer>> GetProgressByBranch(Guid branchid, Guid? to_warehouseid)
        {
            return await HttpClientService.Get<IEnumerable<Model.warehouse_transfer>>($"warehouse_transfer/GetProgressByBranch/{branchid}{(to_warehouseid != null ? $"/{to_warehouseid}" : "")}");
        }

        /// <summary>
        /// startDate and endDate travel in the PATCH body. branchid.ToString() gives the same
        /// hyphenated form that interpolation gives on the other routes, and sttype goes into the
        /// path as given.
        /// </summary>
        public static async Task<IEnumerable<Model.warehouse_transfer>> GetByBranchDate(Guid branchid, string sttype, DateTime startDate, DateTime endDate)
        {
            var q = new Model.Query2DateParameter() { startDate=startDate, endDate = endDate};
            return await HttpClientService.Patch<IEnumerable<Model.warehouse_transfer>>($"warehouse_transfer/GetByBranchDate/{branchid.ToString()}/{sttype}", q);
        }
        public static async Task<IEnumerable<Model.warehouse_transfer>> GetDeliveryOrderByBranchDate(Guid branchid, string sttype, DateTime startDate, DateTime endDate)
        {
            var q = new Model.Query2DateParameter() { startDate = startDate, endDate = endDate };
            return await HttpClientService.Patch<IEnumerable<Model.warehouse_transfer>>($"warehouse_transfer/GetDeliveryOrderByBranchDate/{branchid.ToString()}/{sttype}", q);
        }

        /// <summary>
        /// Built the same way as GetByBranchDate but on the InDate route; GetByBranchOutDate below
        /// uses the OutDate route.
        /// </summary>
        public static async Task<IEnumerable<Model.warehouse_transfer>> GetByBranchInDate(Guid branchid, string sttype, DateTime startDate, DateTime endDate)
        {
            var q = new Model.Query2DateParameter() { startDate = startDate, endDate = endDate };
            return await HttpClientService.Patch<IEnumerable<Model.warehouse_transfer>>($"warehouse_transfer/GetByBranchInDate/{branchid}/{sttype}", q);
        }

        public static async Task<IEnumerable<Model.warehouse_transfer>> GetByBranchOutDate(Guid branchid, string sttype, DateTime startDate, DateTime endDate)
        {
            var q = new Model.Query2DateParameter() { startDate = startDate, endDate = endDate };
            return await HttpClientService.Patch<IEnumerable<Model.warehouse_transfer>>($"warehouse_transfer/GetByBranchOutDate/{branchid}/{sttype}", q);
        }

        public static async Task<IEnumerable<Model.warehouse_transfer_detail>> GetWarehouseTransferDetailByBranchDate(Guid branchid, string sttype, DateTime startDate, DateTime endDate)
        {
            var q = new Model.Query2DateParameter() { startDate = startDate, endDate = endDate };
            return await HttpClientService.Patch<IEnumerable<Model.warehouse_transfer_detail>>($"warehouse_transfer/GetWarehouseTransferDetailByBranchDate/{branchid}/{sttype}", q);
        }

        /// <summary>
        /// ToArray reads the ids once before sending, so a lazy sequence is evaluated here. A null
        /// argument throws ArgumentNullException before any request is made.
        /// </summary>
        public static async Task<IEnumerable<Model.warehouse_transfer_detail>> GetWarehouseTransferDetailByIds(IEnumerable<Guid> stocktransferids)
        {
            var q = new Model.QueryGuidsParameter() { ids = stocktransferids.ToArray() };
            return await HttpClientService.Patch<IEnumerable<Model.warehouse_transfer_detail>>($"warehouse_transfer/GetWarehouseTransferDetailByIds", q);
        }

        /// <summary>
        /// Keyed by warehouse instead of branch; otherwise built like the other date-range queries.
        /// </summary>
        public static async Task<IEnumerable<Model.warehouse_transfer>> GetByWarehouseDate(Guid warehouseid, string sttype, DateTime startDate, DateTime endDate)
        {
            var q = new Model.Query2DateParameter() { startDate = startDate, endDate = endDate };
            return await HttpClientService.Patch<IEnumerable<Model.warehouse_transfer>>($"warehouse_transfer/GetByWarehouseDate/{warehouseid}/{sttype}", q);
        }

        /// <summary>
        /// The caller's QueryWarehouseTransferParameter is sent as the body unchanged, and only the
        /// branch id goes in the path.
        /// </summary>
        public static async Task<IEnumerable<Model.warehouse_transfer>> GetTransferByBranchDate(Guid branchid, QueryWarehouseTransferParameter p)
        {
            return await HttpClientService.Patch<IEnumerable<Model.warehouse_transfer>>($"warehouse_transfer/GetTransferByBranchDate/{branchid}", p);
        }

        public static async Task<int> Save(Model.warehouse_transfer param)
		{
			return await HttpClientService.Post<int>($"warehouse_transfer/Save", param);
		}

		public static async Task<int> Insert(Model.warehouse_transfer param)
		{
			return await HttpClientService.Post<int>($"warehouse_transfer/Insert", param);
		}

		public static async Task<int> Update(Model.warehouse_transfer param)
		{
			return await HttpClientService.Post<int>($"warehouse_transfer/Update", param);
		}

        /// <summary>
        /// Posts the whole transfer object, as Update does, but to the UpdateUrlAttach route.
        /// </summary>
        public static async Task<int> UpdateUrlAttach(Model.warehouse_transfer param)
        {
            return await HttpClientService.Post<int>($"warehouse_transfer/UpdateUrlAttach", param);
        }

        public static async Task<int> Delete(Model.warehouse_transfer param)
		{
			return await HttpClientService.Post<int>($"warehouse_transfer/Delete", param);
		}
	}

	
}
