/*
 * Wraps the server's LoginUser endpoints as static async calls. Each method builds a relative
 * path, packs any loose arguments into a parameter object, and awaits HttpClientService with the
 * matching verb. Reads are GETs whose last segment is a new Guid, so their URLs never repeat.
 * Writes use fixed paths. No state is kept between calls, so they can run in any order.
 */
using static LicenseAPIAccess.Shared.Variables;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LicenseAPIAccess
{
    public class LoginUser
    {
        /// <summary>
        /// Posts the login parameters as the body and returns the server's ResponseData as
        /// received; nothing here checks success or failure.
        /// </summary>
        public static async Task<LicenseModel.ResponseData> Login(LicenseModel.LoginParam param)
        {
            var url = "LoginUser/login";
            return await HttpClientService.PostAsync<LicenseModel.ResponseData>(url, param);
        }

        public static async Task<IEnumerable<LicenseModel.LoginUser>> Get()
        {
            // Appending Guid.NewGuid() gives each call a distinct URL, so no URL-keyed HTTP cache
            // can answer with an earlier list.
            var url = "LoginUser/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<IEnumerable<LicenseModel.LoginUser>>(url);
        }

        public static async Task<LicenseModel.LoginUser> Get(string loginId)
        {
            // loginId is concatenated without encoding. A null id becomes an empty segment
            // (LoginUser//<guid>) because string concatenation treats null as empty, and a '/'
            // inside the id adds extra segments.
            var url = "LoginUser/" + loginId + "/" + Guid.NewGuid().ToString();
            return await HttpClientService.GetAsync<LicenseModel.LoginUser>(url);            
        }

        public static async Task<bool> IsLoginIdDuplicate(string loginId)
        {
            var url = "LoginUser/IsLoginIdDuplicate/" + loginId + "/" + Guid.NewGuid().ToString();
            // The reply arrives wrapped in ActionResult<bool>. Only Value is returned, so the
            // wrapper's other fields are dropped, and a null reply throws when Value is read.
            var result = await HttpClientService.GetAsync<LicenseModel.ActionResult<bool>>(url);

            return result.Value;
        }

        public static async Task<LicenseModel.ActionResult> ChangePassword(string loginId, string pwd)
        {
            var url = "LoginUser/ChangePassword";
            // Login id and password go in the POST body rather than the path, unlike the GET
            // lookups above.
            var param = new LicenseModel.ChangePwdParam()
            {
                LoginId = loginId,
                Pwd = pwd
            };
            return await HttpClientService.PostAsync<LicenseModel.ActionResult>(url, param);
        }

        public static async Task<LicenseModel.ActionResult> ChangeUserName(LicenseModel.ChangeNameParam param)
        {
            var url = "LoginUser/ChangeUserName";
            return await HttpClientService.PostAsync<LicenseModel.ActionResult>(url, param);
        }

        public static async Task<LicenseModel.ActionResult> VerifyUser(string loginId, string verifyCode)
        {
            var url = "LoginUser/VerifyUser";
            var param = new LicenseModel.VerifyUserParam()
            {
                LoginId = loginId,
                VerifyCode = verifyCode
            };
            return await HttpClientService.PostAsync<LicenseModel.ActionResult>(url, param);
        }

        /// <summary>
        /// The caller supplies the code to send, together with the mobile and a reference value;
        /// ReSentVerifyCode below sends only mobile and reference.
        /// </summary>
        public static async Task<LicenseModel.ActionResult> SentVerifyCode(string mobile, string verifyCode, string refValue)
        {
            var url = "LoginUser/SentVerifyCode";
            var param = new LicenseModel.SentVerifyCodeParam()
            {
                Mobile = mobile,
                VerifyCode = verifyCode,
                Ref = refValue
            };
            return await HttpClientService.PostAsync<LicenseModel.ActionResult>(url, param);
        }

        public static async Task<LicenseModel.ActionResult> ReSentVerifyCode(string mobile, string refValue)
        {
            var url = "LoginUser/ReSentVerifyCode";
            var param = new LicenseModel.MobileParam()
            {
                Mobile = mobile,
                Ref = refValue
            };
            return await HttpClientService.PostAsync<LicenseModel.ActionResult>(url, param);
        }

        /// <summary>
        /// Insert and Update send the same LoginUser object to the same path; only the verb
        /// differs, POST here and PUT in Update.
        /// </summary>
        public static async Task<LicenseModel.ActionResult> Insert(LicenseModel.LoginUser loginUser)
        {
            var url = "LoginUser";
            return await HttpClientService.PostAsync<LicenseModel.ActionResult>(url, loginUser);
        }

        public static async Task<LicenseModel.ActionResult> Update(LicenseModel.LoginUser loginUser)
        {
            var url = "LoginUser";
            return await HttpClientService.PutAsync<LicenseModel.ActionResult>(url, loginUser);
        }

        public static async Task<LicenseModel.ActionResult> Delete(string loginId)
        {
            // The login id goes straight into the DELETE path with no Guid suffix.
            var uri = "LoginUser/" + loginId;
            return await HttpClientService.DeleteAsync<LicenseModel.ActionResult>(uri);
        }
    }
}
