/*
 * Static wrappers for user records on the shared HttpClientService, keyed by a string userId. Get
 * by id and IsExistUserId are GETs with a fresh random Guid as the last segment. The parameter
 * search POSTs to ByParam/, and Insert, Update and Delete use POST, PUT and DELETE on the bare
 * Users path.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class Users
    {
        public static async Task<LicenseModel.Users> Get(string userId)
            => await Variables.HttpClientService.GetAsync<LicenseModel.Users>($"{nameof(Users)}/{userId}/{Guid.NewGuid()}");

        public static async Task<UsersResult> Get(UsersParam param)
            => await Variables.HttpClientService.PostAsync<UsersResult>($"{nameof(Users)}/ByParam/", param);

        public static async Task<bool> IsExistUserId(string userId)
        {
            // Unlike UserDatabases.IsDbNameDuplicate, this existence check is a GET with the id in
            // the path; only the wrapped Value is returned.
            var result = await Variables.HttpClientService.GetAsync<ActionResult<bool>>($"{nameof(Users)}/{nameof(IsExistUserId)}/{userId}/{Guid.NewGuid()}");
            
            return result.Value;
        }

        public static async Task<ActionResult> Insert(LicenseModel.Users user)
            => await Variables.HttpClientService.PostAsync<ActionResult>(nameof(Users), user);

        public static async Task<ActionResult> Update(LicenseModel.Users user)
            => await Variables.HttpClientService.PutAsync<ActionResult>(nameof(Users), user);

        public static async Task<ActionResult> Delete(string userId)
            => await Variables.HttpClientService.DeleteAsync<ActionResult>($"{nameof(Users)}/{userId}");
    }
}
