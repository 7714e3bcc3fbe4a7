/*
 * Wraps the ItemTag endpoints, which pair items with tags, through the shared
 * Variables.HttpClientService. Lookups from either side of the pair are GETs ending in a fresh
 * Guid, and all writes return the server's ResponseData.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class ItemTag
    {
        public static async Task<IEnumerable<LicenseModel.ItemTag>> Get()
             => await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.ItemTag>>("ItemTag/" + Guid.NewGuid().ToString());

        public static async Task<IEnumerable<LicenseModel.ItemTag>> GetByItem(Guid itemId) =>
            await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.ItemTag>>($"{LicenseModel.EndPoints.ItemTag}/GetByItem/{ itemId }/" + Guid.NewGuid().ToString());

        public static async Task<IEnumerable<LicenseModel.ItemTag>> GetByTag(Guid tagId) =>
            await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.ItemTag>>($"{LicenseModel.EndPoints.ItemTag}/GetByTag/{tagId}/" + Guid.NewGuid().ToString());

        public static async Task<ResponseData> Insert(LicenseModel.ItemTag tag)
               => await Variables.HttpClientService.PostAsync<ResponseData>($"{LicenseModel.EndPoints.ItemTag}", tag);

        public static async Task<ResponseData> Update(LicenseModel.ItemTag tag) =>
              await Variables.HttpClientService.PutAsync<ResponseData>($"{LicenseModel.EndPoints.ItemTag}", tag);

        /// <summary>
        /// A link is identified by its pair of ids, so deletion puts both in the path with the item
        /// id first and the tag id second; swapping them addresses a different pair.
        /// </summary>
        public static async Task<ResponseData> Delete(Guid itemId, Guid tagId) =>
               await Variables.HttpClientService.DeleteAsync<ResponseData>($"{LicenseModel.EndPoints.ItemTag}/{ itemId }/{ tagId }");
    }
}
