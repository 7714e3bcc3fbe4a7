using APIAccess.Shared;
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace APIAccess
{
    /// <summary>
    /// Wraps the program_option endpoints, including reading and writing the sync date.
    /// </summary>
    public class program_option
    {
        /// <summary>
        /// Get Record by uniqueidentifier
        /// </summary>
        /// <param name="rowid">program_option rowid</param>
        /// <returns></returns>
        public static async Task<Model.program_option> Get(Guid rowid)
        {
            // Lookup by row Guid. GetByNaturalID looks up by the string option id instead.
            return (await HttpClientService.Get<Model.program_option>($"program_option/get/{rowid}", false));
        }
        /// <summary>
        /// Get Record by NaturalID
        /// </summary>
        /// <param name="optionid">unspecified</param>
        /// <returns></returns>
        public static async Task<Model.program_option> GetByNaturalID(String optionid)
        {
            // optionid is appended unencoded, so it must be one path segment.
            return (await HttpClientService.Get<Model.program_option>($"program_option/GetByNaturalID/" + optionid, false));
        }
        /// <summary>
        /// Get Record by program_option
        /// </summary>
        /// <returns></returns>
        public static async Task<Model.program_option> GetByServerHostingModel()
        {
            // This takes no argument, so the route alone picks the single record.
            return (await HttpClientService.Get<Model.program_option>($"program_option/GetByServerHostingModel", false));
        }
        /// <summary>
        /// Get Records program_option
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<Model.program_option> Get()
        {
            // Blocking variant that returns all options.
            return (HttpClientService.GetSync<IEnumerable<Model.program_option>>($"program_option/Get"));
        }
        /// <summary>
        /// Get Date to Datasync from SyncDate program_option
        /// </summary>
        /// <returns></returns>
        public static async Task<DateTime?> GetPleaseSync()
        {
            // The result is nullable, so a null reply reaches the caller as null rather than a
            // default date.
            return (await HttpClientService.Get<DateTime?>($"program_option/GetPleaseSync", false));
        }
        /// <summary>
        /// Get Records program_option
        /// </summary>
        /// <returns></returns>
        public static async Task<IEnumerable<Model.program_option>> GetAsync()
        {
            // Async twin of Get(); same route.
            return (await HttpClientService.Get<IEnumerable<Model.program_option>>($"program_option/Get", false));
        }
        /// <summary>
        /// Save Date to Datasync program_option
        /// </summary>
        /// <param name="date">SyncDate for database</param>
        /// <returns></returns>
        public static async Task<int> SavePleaseSync(DateTime? date)
        {
            // The date is wrapped in QueryNullable1Date so that null can be posted too. Passing
            // null sends a null date.
            return (await HttpClientService.Post<int>("program_option/SavePleaseSync", new Model.QueryNullable1Date() { date = date }));
        }
        /// <summary>
        /// Insert program_option
        /// </summary>
        /// <param name = "param">program_option record</param>
        /// <returns></returns>
        public static async Task<int> Insert(Model.program_option param)
        {
            // Insert, Update and Save post the same record to different routes.
            return (await HttpClientService.Post<int>("program_option/Insert", param));
        }
        /// <summary>
        /// Update program_option
        /// </summary>
        /// <param name = "param">program_option record</param>
        /// <returns></returns>
        public static async Task<int> Update(Model.program_option param)
        {
            return (await HttpClientService.Post<int>("program_option/Update", param));
        }
        /// <summary>
        /// Save program_option
        /// </summary>
        /// <param name = "param">program_option record</param>
        /// <returns></returns>
        public static async Task<int> Save(Model.program_option param)
        {
            return (await HttpClientService.Post<int>("program_option/Save", param));
        }
        /// <summary>
        /// Multi Save program_option
        /// </summary>
        /// <param name = "param">program_option record</param>
        /// <returns></returns>
        public static async Task<int> MultiSave(IEnumerable<Model.program_option> param)
        {
            // MultiSave takes any sequence; SaveArray takes an array and posts it to a different
            // route.
            return (await HttpClientService.Post<int>("program_option/MultiSave", param));
        }
        /// <summary>
        /// Save program_option
        /// </summary>
        /// <param name = "param">program_option record</param>
        /// <returns></returns>
        public static async Task<int> SaveArray(Model.program_option[] param)
        {
            return (await HttpClientService.Post<int>("program_option/SaveArray", param));
        }
        /// <summary>
        /// Delete program_option
        /// </summary>
        /// <param name = "param">program_option record</param>
        /// <returns></returns>
        public static async Task<int> Delete(Model.program_option param)
        {
            // Delete posts the full record.
            return (await HttpClientService.Post<int>("program_option/Delete", param));
        }
    }
}
