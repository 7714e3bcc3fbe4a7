/*
 * Static wrappers for user-database records, addressed by database name rather than Guid, on the
 * shared HttpClientService. Single-record reads and the paid-for lookup are GETs ending in a fresh
 * random Guid. Searches, the duplicate check, renames and hosting-fee updates POST a parameter
 * object to a named action, while Insert, Update and Delete use POST, PUT and DELETE on the bare
 * path. dbName and userId are interpolated into the URL as they are, so a value containing a slash
 * adds path segments.
 */
using LicenseAPIAccess.Shared;
using LicenseModel;
using System;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class UserDatabases
    {
        public static async Task<UserDatabaseDetail> Get(string dbName)
            => await Variables.HttpClientService.GetAsync<UserDatabaseDetail>($"{nameof(UserDatabases)}/{dbName}/{Guid.NewGuid()}");

        /// <summary>
        /// The user and the database are both path segments, in that order, before the random Guid.
        /// </summary>
        public static async Task<DateTime?> GetPaidFor(string userId, string dbName)
            => await Variables.HttpClientService.GetAsync<DateTime?>($"{nameof(UserDatabases)}/{nameof(GetPaidFor)}/{userId}/{dbName}/{Guid.NewGuid()}");

        public static async Task<UserDatabasesResult> Get(UserDatabasesParam param)
            => await Variables.HttpClientService.PostAsync<UserDatabasesResult>($"{nameof(UserDatabases)}/ByParam", param);

        public static async Task<bool> IsDbNameDuplicate(string oldDbName, string changeDbName)
        {
            // The answer arrives wrapped in ActionResult<bool>; only Value is returned, and
            // everything else in the wrapper is dropped.
            var result = await Variables.HttpClientService.PostAsync<ActionResult<bool>>($"{nameof(UserDatabases)}/{nameof(IsDbNameDuplicate)}", new DbNameParam
            {
                OldDbName = oldDbName,
                ChangeDbName = changeDbName
            });

            return result.Value;
        }

        public static async Task<ActionResult> ChangeDbName(string oldDbName, string changeDbName, string userId)
            => await Variables.HttpClientService.PostAsync<ActionResult>($"{nameof(UserDatabases)}/{nameof(ChangeDbName)}", new ChangeDbNameParam
            {
                OldDbName = oldDbName,
                ChangeDbName = changeDbName,
                UserId = userId
            });

        /// <summary>
        /// Month is sent as an int in the body, and nothing here checks its range.
        /// </summary>
        public static async Task<ActionResult> UpdateHostingFee(string dbName, string userId, int month)
            => await Variables.HttpClientService.PostAsync<ActionResult>($"{nameof(UserDatabases)}/UpdateHostingFee", new UpdateHostingFeeParm
            {
                DbName = dbName,
                UserId = userId,
                Month = month
            });

        public static async Task<ActionResult> Insert(LicenseModel.UserDatabases userDb)
            => await Variables.HttpClientService.PostAsync<ActionResult>(nameof(UserDatabases), userDb);

        public static async Task<ActionResult> Update(LicenseModel.UserDatabases userDb)
            => await Variables.HttpClientService.PutAsync<ActionResult>(nameof(UserDatabases), userDb);

        /// <summary>
        /// Deletes by name with no trailing Guid, like the other writes.
        /// </summary>
        public static async Task<ActionResult> Delete(string dbName)
            => await Variables.HttpClientService.DeleteAsync<ActionResult>($"{nameof(UserDatabases)}/{dbName}");
    }
}
