/*
 * Cloud hosting user shapes: CloudHostingUserInfo adds UserCount and a nullable Limitation to
 * CloudHostingUser, and the paged result returns those rows.
 */
using LicenseModel.Shared;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LicenseModel
{
    public class CloudHostingUserInfo: CloudHostingUser
    {
        public int UserCount { set; get; }
        /// <summary>
        /// Nullable, unlike UserCount, so a row can carry no limitation value at all.
        /// </summary>
        public int? Limitation { set; get; }
    }

    public class CloudHostingUserResult: PageInfo
    {
        public IEnumerable<CloudHostingUserInfo> CloudHostingUsers { set; get; }
    }
    public class DbNameParam
    {
        public string OldDbName { set; get; }
        public string ChangeDbName { set; get; }
    }
    /// <summary>
    /// Inherits OldDbName and ChangeDbName and adds the UserId.
    /// </summary>
    public class ChangeDbNameParam: DbNameParam
    {        
        public string UserId { set; get; }
    }
    public class UpdateHostingFeeParm
    {
        public string DbName { get; set; }
        public string UserId { get; set; }
        public int Month { get; set; }
    }
}
