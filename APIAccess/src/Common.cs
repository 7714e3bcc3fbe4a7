/*
 * Posts a Model.batch_lock to common/batchlock and returns the int the server answers with.
 */
using System;
using System.Threading.Tasks;

namespace APIAccess
{
    public class Common
    {
        public static async Task<int> BatchLock(Model.batch_lock param)
        {
            return await Shared.HttpClientService.Post<int>("common/batchlock", param);
        }
    }
}
