using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Model;

namespace APIAccess
{
    /// <summary>
    /// Banner endpoints. Saving comes in two forms, JSON only and multipart with image files.
    /// </summary>
    public class banner
    {
        #region "GET METHODS"
        /// <summary>
        /// Get all banners
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.banner>> Get()
        {
            return await Shared.HttpClientService.Get<IEnumerable<Model.banner>>($"banner/get");
        }

        /// <summary>
        /// The id is an int here, unlike the Guid keys of other entities.
        /// </summary>
        public static async Task<Model.banner> Get(int id)
        {
            return await Shared.HttpClientService.Get<Model.banner>($"banner/get/{id}");
        }
        #endregion

        #region "POST METHODS"
        /// <summary>
        /// Save banner
        /// </summary>
        /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> SaveData(Model.banner param)
        {
            // Posts only the JSON record, with no files. Use Save when images must be uploaded.
            return await Shared.HttpClientService.Post<int>($"banner/savedata", param);
        }

        /// <summary>
        /// Save banner
        /// </summary>
        /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Save(Model.banner param, IEnumerable<string> files_name)
        {
            // files_name holds local file paths sent as multipart parts together with param. Each
            // file must exist when the call runs.
            return await Shared.HttpClientService.PostFormData<int>("banner/save", param: param, files_name: files_name);
        }

        /// <summary>
        /// Delete banner
        /// </summary>
        /// /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Delete(Model.banner param)
        {
            return await Shared.HttpClientService.Post<int>($"banner/delete", param);
        }
        #endregion

    }
}
