/*
 * Static wrappers for tag operations on the shared HttpClientService. GETs end in a fresh random
 * Guid segment, Insert posts and Update puts the whole Tag to the bare Tag path, and Delete sends
 * the id in the path. Results come back deserialized as given, with no unwrapping.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class Tag
    {
        public static async Task<IEnumerable<LicenseModel.Tag>> Get()
        {
            return await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Tag>>($"Tag/{Guid.NewGuid()}");
        }

        public static async Task<LicenseModel.Tag> Get(Guid tagId)
        {
            return await Variables.HttpClientService.GetAsync<LicenseModel.Tag>($"{nameof(Tag)}/{tagId}/{Guid.NewGuid()}");
        }

        public static async Task<IEnumerable<LicenseModel.Tag>> GetByGroup(Guid groupId)
        {
            // Lists the tags of one group; as with the other reads, the trailing Guid makes each
            // call's URL unique.
            return await Variables.HttpClientService.GetAsync<IEnumerable<LicenseModel.Tag>>($"{nameof(Tag)}/GetByGroup/{groupId}/{Guid.NewGuid()}");
        }

        public static async Task<ResponseData> Insert(LicenseModel.Tag tag)
        {
            return await Variables.HttpClientService.PostAsync<ResponseData>(nameof(Tag), tag);
        }

        public static async Task<ResponseData> Update(LicenseModel.Tag tag)
        {
            return await Variables.HttpClientService.PutAsync<ResponseData>(nameof(Tag), tag);
        }

        public static async Task<ResponseData> Delete(Guid tagId)
        {
            return await Variables.HttpClientService.DeleteAsync<ResponseData>($"{nameof(Tag)}/{tagId}");
        }
    }
}
