/*
 * Static wrappers for the DataSync routes: one fetch returns a string, one uploads a byte array as
 * form data, and two post collections, all awaiting HttpClientService and handing back its
 * deserialized result.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using APIAccess.Shared;

namespace APIAccess
{
    public class DataSync
    {
        public static async Task<string> GetTransactionData()
        {
            return await HttpClientService.Get<string>("DataSync/GetTransactionData");
        }

        /// <summary>
        /// Hands the bytes, content name and file name to PostFormData unchanged; the response is
        /// read as a tran_result sequence.
        /// </summary>
        public static async Task<IEnumerable<tran_result>> SaveTransactionData(byte[] data, string contentName, string fileName)
        {
            return await HttpClientService.PostFormData<IEnumerable<tran_result>>("DataSync/SaveTransactionData", data, contentName, fileName);
        }

        public static async Task<IEnumerable<master_result>> DeleteMasterData(IEnumerable<log> param)
        {
            return await HttpClientService.Post<IEnumerable<master_result>>("DataSync/DeleteMasterData", param);
        }

        public static async Task<int> UpdateDirty(IEnumerable<tran_success_data> param)
        {
            return await HttpClientService.Post<int>("DataSync/UpdateDirty", param);
        }
    }
}
