/*
 * Static wrappers that map sub-category group operations onto REST paths of the shared
 * HttpClientService. Reads are sent as GET with a new random Guid as the last path segment, so
 * every call goes to a distinct URL; writes use POST, PUT or DELETE without it. Nothing here
 * checks that Functions.Initialize has run, so any method called before it fails on the null
 * service field.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class SubCategoryGroup
    {
        public static async Task<IEnumerable<LicenseModel.SubCategoryGroup>> Get()
        {
            // The literal prefix equals nameof(SubCategoryGroup), so this path matches the others.
            return await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.SubCategoryGroup>>($"SubCategoryGroup/{Guid.NewGuid()}");
        }

        public static async Task<LicenseModel.SubCategoryGroup> Get(Guid groupId)
        {
            return await Variables.HttpClientService.GetAsync<LicenseModel.SubCategoryGroup>($"{nameof(SubCategoryGroup)}/{groupId}/{Guid.NewGuid()}");
        }

        public static async Task<IEnumerable<LicenseModel.SubCategoryGroup>> GetBySubCategory(Guid subCategoryId)
        {
            return await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.SubCategoryGroup>>($"{nameof(SubCategoryGroup)}/getBySubCategory/{subCategoryId}/{Guid.NewGuid()}");
        }

        public static async Task<IEnumerable<LicenseModel.SubCategoryGroup>> GetBySubCategories(IEnumerable<Guid> subCategoryIds)
        {
            // The ids travel in the POST body rather than the path, so the list length does not
            // change the URL; the server wraps the list in ResponseData and only its Result is
            // returned.
            var result = await Variables.HttpClientService
                .PostAsync<ResponseData<IEnumerable<LicenseModel.SubCategoryGroup>>>($"{nameof(SubCategoryGroup)}/getBySubCategories", new QueryGuidsParam()
                {
                    Ids = subCategoryIds
                });

            return result.Result;
        }

        public static async Task<ResponseData> Insert(LicenseModel.SubCategoryGroup group)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>(nameof(SubCategoryGroup), group);
        }

        public static async Task<ResponseData> Update(LicenseModel.SubCategoryGroup group)
        {
            return await Variables.HttpClientService.PutAsync<ResponseData>(nameof(SubCategoryGroup), group);
        }

        public static async Task<ResponseData> DeleteImage(Guid groupId)
        {
            // Image removal is a POST that carries the id in a QueryGuidParam body, not a DELETE,
            // and the server's ResponseData is returned as is.
            return await Variables.HttpClientService.PostAsync<ResponseData>($"{nameof(SubCategoryGroup)}/deleteImage", new QueryGuidParam()
            {
                Id = groupId
            });
        }

        public static async Task<ResponseData> Delete(Guid groupId)
        {
            return await Variables.HttpClientService.DeleteAsync<ResponseData>($"{nameof(SubCategoryGroup)}/{groupId}");
        }
    }
}
