/*
 * Maps fixed asset service routes onto static calls through Shared.HttpClientService. Besides
 * asset reads and writes, it reaches per-asset data keyed by the asset id in the path. That data
 * is depreciation rows, plus purchase, maintenance and disposal records returned as expense
 * objects. Attachments are saved one at a time or as an array Posted under the asset id.
 * Depreciation generation is requested with a Get call that returns an int. Only the asset list
 * and the single asset have synchronous forms.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    public class fixed_asset
    {
        /// <summary>
        /// Uses the get route; GetAll below calls the separate GetAll route and returns a task
        /// instead.
        /// </summary>
        public static IEnumerable<Model.fixed_asset> Get()
        {
            return Shared.HttpClientService.GetSync<IEnumerable<Model.fixed_asset>>("fixed_asset/get");
        }
        public static async Task<IEnumerable<Model.fixed_asset>> GetAll()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.fixed_asset>>($"fixed_asset/GetAll");
        }
        public static Model.fixed_asset Get(Guid faid)
        {
            return Shared.HttpClientService.GetSync<Model.fixed_asset>($"fixed_asset/get/{faid}");
        }
        public static async Task<IEnumerable<Model.fixed_asset>> GetByBranch(Guid branchid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.fixed_asset>>($"fixed_asset/getbybranch/{branchid}");
        }
        /// <summary>
        /// Returns fixed_asset_depreciation rows for the asset id placed in the path.
        /// </summary>
        public static async Task<IEnumerable<Model.fixed_asset_depreciation>> GetDepreciation(Guid faid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.fixed_asset_depreciation>>($"fixed_asset/GetDepreciation/{faid}");
        }
        /// <summary>
        /// Purchase, maintenance and disposal each use their own route, but all three return
        /// Model.expense lists for the asset id.
        /// </summary>
        public static async Task<IEnumerable<Model.expense>> GetFixedAssetPurchase(Guid faid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense>>($"fixed_asset/GetFixedAssetPurchase/{faid}");
        }
        public static async Task<IEnumerable<Model.expense>> GetFixedAssetMaintenance(Guid faid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense>>($"fixed_asset/GetFixedAssetMaintenance/{faid}");
        }
        public static async Task<IEnumerable<Model.expense>> GetFixedAssetDisposal(Guid faid)
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.expense>>($"fixed_asset/GetFixedAssetDisposal/{faid}");
        }

        /// <summary>
        /// Asks the service to generate depreciation through a Get request and returns the int it
        /// sends back.
        /// </summary>
        public static async Task<int> GenerateFixedAssetDepreciation(Guid faid)
        {
            return await Shared.HttpClientService.Get<int>($"fixed_asset/GenerateFixedAssetDepreciation/{faid}");
        }
        public static async Task<int> Save(Model.fixed_asset param)
        {
            return await Shared.HttpClientService.Post<int>($"fixed_asset/save", param);
        }
        /// <summary>
        /// The asset id goes in the path and the attachment array is the body, so every attachment
        /// is sent in one request.
        /// </summary>
        public static async Task<int> SaveAllAttachments(Guid faid, Model.fixed_asset_attachment[] param)
        {
            return await Shared.HttpClientService.Post<int>($"fixed_asset/SaveAllAttachments/{faid}", param);
        }
        /// <summary>
        /// Saves a single attachment; the asset it belongs to is not in the route, only in whatever
        /// the attachment object carries.
        /// </summary>
        public static async Task<int> SaveFixedAssetAttachment(Model.fixed_asset_attachment param)
        {
            return await Shared.HttpClientService.Post<int>($"fixed_asset/SaveFixedAssetAttachment", param);
        }
        public static async Task<int> Insert(Model.fixed_asset param)
        {
            return await Shared.HttpClientService.Post<int>($"fixed_asset/insert", param);
        }
        public static async Task<int> Update(Model.fixed_asset param)
        {
            return await Shared.HttpClientService.Post<int>($"fixed_asset/update", param);
        }
        public static async Task<int> Delete(Model.fixed_asset param)
        {
            return await Shared.HttpClientService.Post<int>($"fixed_asset/delete", param);
        }
        /// <summary>
        /// Removes one attachment by Posting it to its own route, separate from the asset Delete
        /// above.
        /// </summary>
        public static async Task<int> DeleteFixedAssetAttachment(Model.fixed_asset_attachment param)
        {
            return await Shared.HttpClientService.Post<int>($"fixed_asset/DeleteFixedAssetAttachment", param);
        }
    }

}
