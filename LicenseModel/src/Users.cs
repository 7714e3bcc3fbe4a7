/*
 * User and account shapes: paged filters for cloud hosting users, user databases and users, with
 * their results, plus small requests for a password change, verification and sending a code to a
 * mobile.
 */
using LicenseModel.Shared;
using System.Collections.Generic;
using static LicenseModel.Helpers.Utils;

namespace LicenseModel
{
    public class CloudHostingUserParam: SortInfo
    {
        public string ServiceType { set; get; }
        public string LicenseType { set; get; }
        public bool? Active { set; get; }
        public bool? IsExpired { set; get; }        
        public QueryInfo QueryInfo { get; set; }
        public int PgNo { get; set; }
    }

    public class UserDatabasesParam: SortInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// A plain bool here, while CloudHostingUserParam.IsExpired is nullable, so this filter
        /// cannot be left unset.
        /// </summary>
        public bool IsExpired { get; set; }
        public int WithinExpireDays { get; set; }
        public int PgNo { get; set; }
    }
    public class UserDatabasesResult: PageInfo
    {        
        public IEnumerable<UserDatabaseDetail> UserDatabaseDetails { get; set; }        
    }

    public class UsersParam : SortInfo
    {
        public string Name { get; set; }
        public int PgNo { get; set; }        
    }
    public class UsersResult : PageInfo
    {
        public IEnumerable<Users> Users { get; set; }
    }

    public class ChangePwdParam 
    {
        public string LoginId { get; set; }
        public string Pwd { get; set; }
    }
    public class VerifyUserParam
    {
        public string LoginId { get; set; }
        public string VerifyCode { get; set; }
    }
    /// <summary>
    /// Carries a Mobile and a VerifyCode with a Ref; MobileParam below has the same Mobile and Ref
    /// without the code.
    /// </summary>
    public class SentVerifyCodeParam
    {
        public string Mobile { get; set; }
        public string VerifyCode { get; set; }
        public string Ref { get; set; }
    }
    public class MobileParam
    {
        public string Mobile { get; set; }
        public string Ref { get; set; }
    }
}
