/*
 * Looks up relation_value rows for a table name and a value. The table name is appended to
 * relation/get/, and the value, of any type, is wrapped in a QueryObjectParameter.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using Model;
using APIAccess.Shared;
using System.Text.Json.Serialization;

namespace APIAccess
{
    public class relation
    {
        /// <summary>
        /// This version blocks through PatchSync with two arguments, while GetAsync awaits Patch
        /// with null as a third argument.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<Model.relation_value> Get(string tbl_name, object value)
        {
            return APIAccess.Shared.HttpClientService.PatchSync<System.Collections.Generic.IEnumerable<Model.relation_value>>("relation/get/" + tbl_name, new Model.QueryObjectParameter { value = value });
        }

        public static async Task<System.Collections.Generic.IEnumerable<Model.relation_value>> GetAsync(string tbl_name, object value)
        {
            return await APIAccess.Shared.HttpClientService.Patch<System.Collections.Generic.IEnumerable<Model.relation_value>>("relation/get/" + tbl_name, new Model.QueryObjectParameter { value= value },null);
        }
    }
}
