/*
 * Manages subcategories through the server. Reads fetch everything, a single subcategory by Guid,
 * or those under a category, each as a GET ending in a fresh Guid. Writes return the server's
 * ResponseData as received. Insert and Update post the same object to the bare SubCategory path
 * and differ only in verb.
 */
using static LicenseAPIAccess.Shared.Variables;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class SubCategory
    {
        public static async Task<IEnumerable<LicenseModel.SubCategory>> Get()
        {
            var url = "SubCategory/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<IEnumerable<LicenseModel.SubCategory>>(url);
        }

        public static async Task<LicenseModel.SubCategory> Get(Guid subCategoryId)
        {
            // The interpolated literal only inserts SubCategory, so the path is
            // SubCategory/<subCategoryId>/<new Guid>.
            var url = $"{"SubCategory"}/{subCategoryId}/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<LicenseModel.SubCategory>(url);
        }

        public static async Task<IEnumerable<LicenseModel.SubCategory>> GetByCategory(Guid categoryId)
        {
            var url = $"{"SubCategory"}/getByCategory/{categoryId}/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<IEnumerable<LicenseModel.SubCategory>>(url);
        }

        public static async Task<LicenseModel.ResponseData> Insert(LicenseModel.SubCategory subCategory)
        {
            var url = $"{"SubCategory"}";
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>(url, subCategory);
        }

        public static async Task<LicenseModel.ResponseData> Update(LicenseModel.SubCategory subCategory)
        {
            var url = $"{"SubCategory"}";
            return await HttpClientService.PutAsync<LicenseModel.ResponseData>(url, subCategory);
        }

        public static async Task<LicenseModel.ResponseData> DeleteImage(Guid subCategoryId)
        {
            var url = $"{"SubCategory"}/deleteImage";
            // DeleteImage posts the id inside a QueryGuidParam body, whereas Delete below puts the
            // id in the path of a DELETE.
            var param = new LicenseModel.QueryGuidParam()
            {
                Id = subCategoryId
            };
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>(url, param);
        }

        public static async Task<LicenseModel.ResponseData> Delete(Guid subCategoryId)
        {
            var url = $"{"SubCategory"}/{subCategoryId}";
            return await HttpClientService.DeleteAsync<LicenseModel.ResponseData>(url);
        }
    }
}
