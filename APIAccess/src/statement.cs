/*
 * Wraps the statement routes, mostly as pairs: a synchronous form through GetSync or PatchSync and
 * an awaited form through Get or Patch, both hitting the same path. Reads cover all statements, a
 * single statement by id or by example record, and lists filtered by branch, by year or by year
 * and branch. Currency rates for a statement are read by its id and saved as a batch.
 * CreateStatement and GenerateStatement return the service's int or ResponseData result.
 */
using Model;
using System;
using System.Threading.Tasks;
using static APIAccess.Shared.HttpClientService;

namespace APIAccess
{
    public class statement
    {
        #region Get
        public static System.Collections.Generic.IEnumerable<Model.statement> Get()
        {
            return GetSync<System.Collections.Generic.IEnumerable<Model.statement>>($"statement/get");
        }
        public static async Task<System.Collections.Generic.IEnumerable<Model.statement>> GetAsync()
        {
            return await Get<System.Collections.Generic.IEnumerable<Model.statement>>($"statement/get");
        }
        public static Model.statement Get(Guid statementid)
        {
            return GetSync<Model.statement>($"statement/get/{statementid}");
        }
        public static async Task<Model.statement> GetAsync(Guid statementid)
        {
            return await Get<Model.statement>($"statement/get/{statementid}");
        }
        public static Model.statement Get(Model.statement param)
        {
            // The record is sent as the body to the same statement/get route that the
            // parameterless Get reads with GetSync, so the helper used decides which request is
            // made.
            return PatchSync<Model.statement>($"statement/get", param);
        }
        public static async Task<Model.statement> GetAsync(Model.statement param)
        {
            return await Patch<Model.statement>($"statement/get",param);
        }
       
        #endregion
       
        #region For New SQL Method
        public static System.Collections.Generic.IEnumerable<Model.statement> GetByBranch(Guid? branchid)
        {
            // A null branchid drops the segment: null gives statement/GetByBranch, and a value
            // gives statement/GetByBranch/<branchid>.
            return GetSync<System.Collections.Generic.IEnumerable<Model.statement>>($"statement/GetByBranch" + (branchid.HasValue ? $"/{branchid}" : ""));
        }
        public static async Task<System.Collections.Generic.IEnumerable<Model.statement>> GetByBranchAsync(Guid? branchid)
        {
            // Builds the same optional-segment path as GetByBranch, awaited instead of
            // synchronous.
            return await Get<System.Collections.Generic.IEnumerable<Model.statement>>($"statement/GetByBranch" + (branchid.HasValue ? $"/{branchid}" : ""));
        }
        public static System.Collections.Generic.IEnumerable<Model.statement> GetByYear(int year)
        {
            return GetSync<System.Collections.Generic.IEnumerable<Model.statement>>($"statement/GetByYear/{year}");
        }
        public static async Task<System.Collections.Generic.IEnumerable<Model.statement>> GetByYearAsync(int year)
        {
            return await Get<System.Collections.Generic.IEnumerable<Model.statement>>($"statement/GetByYear/{year}");
        }
       public static System.Collections.Generic.IEnumerable<Model.statement> GetByYear(int year, Guid branchid)
        {
            // Both filters go into the path as statement/GetByYear/{year}/{branchid}; the
            // year-only overload stops after {year}.
            return GetSync<System.Collections.Generic.IEnumerable<Model.statement>>($"statement/GetByYear/{year}/{branchid}");
        }
        public static async Task<System.Collections.Generic.IEnumerable<Model.statement>> GetByYearAsync(int year,Guid branchid)
        {
            return await Get<System.Collections.Generic.IEnumerable<Model.statement>>($"statement/GetByYear/{year}/{branchid}");
        }
        public static System.Collections.Generic.IEnumerable<statement_curr_rate> GetCurrencyRate(Guid statementid)
        {
            return GetSync<System.Collections.Generic.IEnumerable<statement_curr_rate>>($"statement/GetCurrencyRate/{statementid}");
        }
        public static async Task<System.Collections.Generic.IEnumerable<statement_curr_rate>> GetCurrencyRateAsync(Guid statementid)
        {
            return await Get<System.Collections.Generic.IEnumerable<statement_curr_rate>>($"statement/GetCurrencyRate/{statementid}");
        }
        public static async Task<int> CreateStatement(Model.statement param)
        {
            // Creation goes through Patch rather than Post, sending the statement as the body and
            // returning an int.
            return await Patch<int>($"statement/CreateStatement", param);
        }
        public static async Task<ResponseData> GenerateStatement(Guid statementid)
        {
            // A null body is posted, so the statement id in the path is the only input.
            return await Post<ResponseData>($"statement/GenerateStatement/{statementid}",null);
        }
        public static async Task<int> SaveCurrencyRate(System.Collections.Generic.IEnumerable<statement_curr_rate> param)
        {
            // All rates are posted together in one call, and the int from the service is returned.
            return await Post<int>($"statement/SaveCurrencyRate", param);
        }
        #endregion 
        public static async Task<int> Delete(Model.statement param)
        {
            // Sends the whole statement record, not just its id, as the body of the delete
            // request.
            return await Post<int>($"statement/Delete", param);
        }

    }
}
