/*
 * Groups calls to the server's license and app routes as thin static wrappers over
 * Shared.HttpClientService. Besides the usual Get/Post pairs, it reaches an explicitly given host
 * through the GetBusinessName overload that takes a base URL. It also exports data as bytes via
 * SaveFile and sends a file back via PostFormData with a file path.
 */
using System;
using System.Threading.Tasks;
using Model;

namespace APIAccess
{
    public class app
    {
        #region methods
        public static async Task<CloudHostingUserAndLicense> GetLicenseInfo(string apiurl)
        {
            // apiurl is interpolated straight into the path, so it has to be one segment; any
            // slash in it changes the route.
            return await Shared.HttpClientService.Get<CloudHostingUserAndLicense>($"license/get/{apiurl}");
        }

        public static async Task<Device> GetLicenseDetailInfo(string deviceid)
        {
            return await Shared.HttpClientService.Get<Device>($"license/GetByDevice/{deviceid}");
        }

        public static Model.app Get()
        {
            return Shared.HttpClientService.GetSync<Model.app>("app/get");
        }

        public static async Task<Model.app> GetAsync()
        {
            return await Shared.HttpClientService.Get<Model.app>("app/get");
        }

        public static async Task<Model.app> GetBusinessName(System.Threading.CancellationToken? cancellationToken = default)
        {
            // Passes the relative route with false as the second argument, while the overload
            // below passes true with a full address. The optional token is forwarded unchanged.
            return await Shared.HttpClientService.Get<Model.app>("app/GetBusinessName",false, cancellationToken: cancellationToken);
        }
        public static async Task<Model.app> GetBusinessName(string baseUrl, System.Threading.CancellationToken? cancellationToken = default)
        {
            // baseUrl is prefixed to /api/app/GetBusinessName by plain concatenation, so it should
            // be given without a trailing slash.
            return await Shared.HttpClientService.Get<Model.app>(baseUrl +  "/api/app/GetBusinessName", true, cancellationToken: cancellationToken);
        }
        public static async Task<Model.app> GetSmsId()
        {
            return await Shared.HttpClientService.Get<Model.app>("app/GetSmsId");
        }

        /*APP*/
        /// <summary>
        /// Lấy giá trị Retail và Wholesale từ Seller
        /// </summary>
        /// <param name="sellerCode"></param>
        /// <returns></returns>
        public static async Task<Model.distributor_type> GetSellerRetailAndWholesale(string sellerCode)
        {
            return await Shared.HttpClientService.Get<Model.distributor_type>("app/GetRetailAndWholesale/" + sellerCode);
        }

        public static async Task<bool> IsImportingData()
        {
            return await Shared.HttpClientService.Get<bool>("app/IsImportingData");
        }

        public static async Task<string> GetDatabasePath()
        {
            return await Shared.HttpClientService.Get<string>("app/GetDatabasePath");
        }

        /// <summary>
        /// Cập nhật Retail và Wholesale từ Seller
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static async Task<int> UpdateSellerRetailAndWholesale(QueryDistributorTypeParameter param)
        {
            // Posts a new parameter object built from only the SellerCode, Retail and Wholesale of
            // param. A null param throws NullReferenceException here, before any request is made.
            return await Shared.HttpClientService.Post<int>("app/UpdateRetailAndWholesale",
                new QueryDistributorTypeParameter()
                {
                    SellerCode = param.SellerCode,
                    Retail = param.Retail,
                    Wholesale = param.Wholesale
                });
        }
        #endregion

        #region POST METHODS
        /// <summary>
        /// Save app
        /// </summary>
        /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Save(Model.app param)
        {
            return await Shared.HttpClientService.Post<int>("app/Save", param);
        }

        /// <summary>
        /// Insert app
        /// </summary>
        /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Insert(Model.app param)
        {
            return await Shared.HttpClientService.Post<int>("app/Insert", param);
        }

        /// <summary>
        /// Update app
        /// </summary>
        /// <param name="param"></param>
        /// <returns>int (Number of row affected)</returns>
        public static async Task<int> Update(Model.app param)
        {
            return await Shared.HttpClientService.Post<int>("app/Update", param);
        }

        #endregion

        /*Export Data - Import Data */
        public static async Task<byte[]> ExportData()
        {
            // Passes a null param to SaveFile and returns the bytes it yields, leaving it to the
            // caller where they are written.
            return await Shared.HttpClientService.SaveFile("app/ExportData", param: null);
        }

        public static async Task<ResponseData> ImportData(string filePath)
        {
            // The single filePath is wrapped in a one-element array because PostFormData takes a
            // list of file paths; param is null, so no object is sent alongside it.
            return await Shared.HttpClientService.PostFormData<ResponseData>("app/ImportData", param: null, new string[] { filePath });
        }
    }
}
