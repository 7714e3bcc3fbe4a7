/*
 * Wraps supplier operations as static calls that each build a relative route under
 * purchase_supplier/ and hand it to the shared HttpClientService, returning the typed result that
 * service yields. Lookups by a single Guid put the id in the route. Lookups by free text, date or
 * a list of ids wrap the value in a Model query object passed to Patch. Login, password, OTP and
 * write operations go through Post. The class keeps no state, so calls can come in any order;
 * GetSync blocks the caller, while the other calls are awaited.
 */
using Model;
using System.Threading.Tasks;
using System;
using APIAccess.Shared;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Linq;

namespace APIAccess
{
    public class purchase_supplier
    {
        /// <summary>
        /// Blocking twin of GetAsync, and both build the same route. string.Format writes the Guid
        /// in its default hyphenated form, so an id of 3f2504e0-4f89-11d3-9a0c-0305e82c3301 gives
        /// purchase_supplier/get/3f2504e0-4f89-11d3-9a0c-0305e82c3301.
        /// </summary>
        public static Model.purchase_supplier Get(Guid supplierid)
        {
            return APIAccess.Shared.HttpClientService.GetSync<Model.purchase_supplier>(string.Format("purchase_supplier/get/{0}", supplierid));
        }

        public static async Task<Model.purchase_supplier> GetAsync(Guid supplierid)
        {
            return await APIAccess.Shared.HttpClientService.Get<Model.purchase_supplier>(string.Format("purchase_supplier/get/{0}", supplierid));
        }

        /// <summary>
        /// This route has no id segment. GetSync blocks the caller until the collection comes back,
        /// unlike the awaited GetAsync below.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Model.purchase_supplier> Get()
        {
            return APIAccess.Shared.HttpClientService.GetSync<System.Collections.Generic.IEnumerable<Model.purchase_supplier>>("purchase_supplier/get");
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_supplier>> GetAsync()
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_supplier>>("purchase_supplier/get");
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_supplier>> GetByBranch(Guid branchid)
        {
            return await APIAccess.Shared.HttpClientService.Get<System.Collections.Generic.IEnumerable<Model.purchase_supplier>>(string.Format("purchase_supplier/GetByBranch/{0}", branchid));
        }

        public static async Task<string> GetLoginName(Guid supplierid)
        {
            return await APIAccess.Shared.HttpClientService.Get<string>(string.Format("purchase_supplier/GetLoginName/{0}", supplierid));
        }

        /// <summary>
        /// The reference id is not placed in the route. It travels in a QueryStringParameter passed
        /// to Patch, so the route stays fixed whatever text the id holds.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_supplier>> GetByNaturalID(string supplier_ref_id)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.purchase_supplier>>("purchase_supplier/GetByNaturalID", new Model.QueryStringParameter
            {
                value = supplier_ref_id
            }, null);
        }

        /// <summary>
        /// The date is carried the same way, in a Query1DateParameter rather than as a route
        /// segment.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_supplier>> GetByDirtyAt(DateTime dirtyat)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.purchase_supplier>>("purchase_supplier/GetByDirtyAt", new Model.Query1DateParameter
            {
                date = dirtyat
            }, null);
        }

        /// <summary>
        /// ToArray copies the sequence once, before the parameter object is built, so a lazy query
        /// is enumerated here and not later. A null supplierids makes ToArray throw
        /// ArgumentNullException before any call is made.
        /// </summary>
        public static async Task<System.Collections.Generic.IEnumerable<Model.purchase_supplier>> GetBySupplierIds(System.Collections.Generic.IEnumerable<Guid> supplierids)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.purchase_supplier>>("purchase_supplier/GetBySupplierIds", new Model.QueryGuidsParameter
            {
                ids=supplierids.ToArray()
            }, null);
        }

        /// <summary>
        /// The login name, password and language are packed into one SupplierLoginParameter and
        /// posted. The ResponseData that comes back is returned without inspection.
        /// </summary>
        public static async Task<Model.ResponseData> Login(string login_name, string pwd, string lang)
        {
            return await APIAccess.Shared.HttpClientService.Post<Model.ResponseData>("purchase_supplier/login",
                new Model.SupplierLoginParameter
                {
                    login_name = login_name,
                    pwd = pwd,
                    lang = lang
                });
        }

        /// <summary>
        /// Only user_id and pwd are copied into a fresh user_login, so any other field set on
        /// param, such as otp, is not sent. A null param throws NullReferenceException on the first
        /// property read.
        /// </summary>
        public static async Task<int> ChangePassword(Model.user_login param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_supplier/ChangePassword",
                new Model.user_login
                {
                    user_id = param.user_id,
                    pwd = param.pwd

                });
        }

        /// <summary>
        /// Follows the same copying pattern as ChangePassword, but with user_id and otp, so pwd is
        /// left out of the object sent.
        /// </summary>
        public static async Task<Model.ResponseData> Verify(Model.user_login param)
        {
            return await APIAccess.Shared.HttpClientService.Post<Model.ResponseData>("purchase_supplier/Verify",
                new Model.user_login
                {
                    user_id = param.user_id,
                    otp = param.otp

                });
        }

        /// <summary>
        /// Only user_id is forwarded; every other user_login field keeps its default value in the
        /// new object.
        /// </summary>
        public static async Task<Model.ResponseData> SendOtp(Model.user_login param)
        {
            return await APIAccess.Shared.HttpClientService.Post<Model.ResponseData>("purchase_supplier/SendOtp",
                new Model.user_login
                {
                    user_id = param.user_id

                });
        }

        /// <summary>
        /// Save, MultiSave, Insert, Update and Delete post their argument unchanged to the named
        /// route and return the int the service yields. MultiSave posts the whole sequence as one
        /// payload.
        /// </summary>
        public static async Task<int> Save(Model.purchase_supplier param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_supplier/Save", param);
        }
        public static async Task<int> MultiSave(System.Collections.Generic.IEnumerable<Model.purchase_supplier> param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_supplier/MultiSave", param);
        }
        public static async Task<int> Insert(Model.purchase_supplier param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_supplier/Insert", param);
        }

        public static async Task<int> Update(Model.purchase_supplier param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_supplier/Update", param);
        }

        public static async Task<int> Delete(Model.purchase_supplier param)
        {
            return await APIAccess.Shared.HttpClientService.Post<int>("purchase_supplier/Delete", param);
        }
    }
}
