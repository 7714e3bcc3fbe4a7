/*
 * Lists user_form entries and the available form type strings, each in a blocking and an awaitable
 * version. The class is named users_form, while its paths and model use user_form.
 */
using System;
using Model;
using APIAccess.Shared;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace APIAccess
{
    public class users_form
    {
        public static IEnumerable<user_form> Get()
        {
            return HttpClientService.GetSync<IEnumerable<user_form>>("user_form/Get");
        }

        public static async Task<IEnumerable<user_form>> GetAsync()
        {
            return await HttpClientService.Get<IEnumerable<user_form>>("user_form/Get");
        }

        /// <summary>
        /// Yields plain strings rather than model records.
        /// </summary>
        public static IEnumerable<string> GetFormType()
        {
            return HttpClientService.GetSync<IEnumerable<string>>("user_form/GetFormType");
        }

        public static async Task<IEnumerable<string>> GetFormTypeAsync()
        {
            return await HttpClientService.Get<IEnumerable<string>>("user_form/GetFormType");
        }

    }
}
