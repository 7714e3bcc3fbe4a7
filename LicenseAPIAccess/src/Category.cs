/*
 * Wraps category reads and writes on the shared Variables.HttpClientService. Parameterless and
 * Guid-keyed reads are GETs ending in a newly generated Guid, so every request URL differs.
 * Filtered and paged reads POST a parameter object and receive a ResponseData wrapper whose Result
 * the method unwraps before returning. Inserts, updates and deletes hand back the ResponseData
 * itself, so callers can inspect it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LicenseModel;
using LicenseAPIAccess.Shared;

namespace LicenseAPIAccess
{
    public class Category
    {
        public static async Task<IEnumerable<LicenseModel.Category>> Get()
        {
            return await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Category>>($"Category/{Guid.NewGuid().ToString()}" );
        }

        public static async Task<LicenseModel.Category> Get(Guid categoryId)
        {
            return await Variables.HttpClientService.GetAsync<LicenseModel.Category>($"Category/{categoryId}/" + Guid.NewGuid().ToString() );
        }

        public static async Task<IEnumerable<LicenseModel.Category>> GetBySeller()
        {
            return await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Category>>("Category/GetBySeller/" + Guid.NewGuid().ToString() );
        }

        public static async Task<IEnumerable<CategoryWithSellerCount>> GetCategoryWithSellerCount()
        {
            return await Variables.HttpClientService.GetAsync<IEnumerable<CategoryWithSellerCount>>("Category/GetCategoryWithSellerCount/" + Guid.NewGuid().ToString() );
        }

        public static async Task<IEnumerable<CategoryWithSubCategory>> GetCategoryWithSubCategories()
        {
            return await Variables.HttpClientService.GetAsync<IEnumerable<CategoryWithSubCategory>>("Category/GetCategoryWithSubCategories/" + Guid.NewGuid().ToString() );
        }

        /// <summary>
        /// Reads the reply as ResponseData&lt;CategoryResult&gt; and returns only its Result,
        /// dropping the wrapper; if the call yields null instead of a wrapper, reading Result
        /// throws NullReferenceException.
        /// </summary>
        public static async Task<CategoryResult> Get(CategoryParam param)
        {
            ResponseData<CategoryResult> result = await Variables.HttpClientService.PostAsync<ResponseData<CategoryResult>>("Category/paging", param);
            return result.Result;
        }

        /// <summary>
        /// This method and GetCategorySellers post the same SellerParam and unwrap the same result
        /// type, differing only in route.
        /// </summary>
        public static async Task<CategoryWithSellerResult> GetCategoryWithSellers(SellerParam param)
        {
            ResponseData<CategoryWithSellerResult> result = await Variables.HttpClientService.PostAsync<ResponseData<CategoryWithSellerResult>>("Category/CategoryWithSellers", param);
            return result.Result;
        }

        public static async Task<CategoryWithSellerResult> GetCategorySellers(SellerParam param)
        {
            ResponseData<CategoryWithSellerResult> result = await Variables.HttpClientService.PostAsync<ResponseData<CategoryWithSellerResult>>("Category/GetCategorySellers", param);
            return result.Result;
        }

        public static async Task<ResponseData> Insert(LicenseModel.Category category)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Category", category);
        }

        public static async Task<ResponseData> Update(LicenseModel.Category category)
        {
            return await Variables.HttpClientService.PutAsync<ResponseData>("Category", category);
        }

        public static async Task<ResponseData> DeleteImage(Guid categoryId)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Category/deleteImage", new QueryGuidParam { Id = categoryId });
        }

        /// <summary>
        /// Same request shape as DeleteImage, but posted to the Category/deleteImage2 route.
        /// </summary>
        public static async Task<ResponseData> DeleteImage2(Guid categoryId)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>("Category/deleteImage2", new QueryGuidParam { Id = categoryId });
        }

        /// <summary>
        /// Interpolating the literal "Category" yields plain Category/&lt;id&gt;; with Guid's
        /// default format the id renders as 32 hex digits in five hyphen-separated groups, and the
        /// request goes out as an HTTP DELETE.
        /// </summary>
        public static async Task<ResponseData> Delete(Guid categoryId)
        {
            return await Variables.HttpClientService.DeleteAsync<ResponseData>($"{"Category"}/{categoryId}");
        }
    }
}
