/*
 * Requests two spreadsheet exports as raw bytes for one branch and date range. Each method wraps
 * the caller's branch id and the range's start and end dates into a single Query2DateGuidParameter
 * and hands it to HttpClientService.SaveFile.
 */
using System;
using Model;
using APIAccess.Shared;
using System.Threading.Tasks;

namespace APIAccess
{
    public class meltero
    {
        public static async Task<byte[]> GetExcelData(Guid? branchid, Query2DateParameter param)
        {
            // param is dereferenced here, so a null param throws before any request is made, while
            // a null branchid is passed on unchanged.
            return await HttpClientService.SaveFile("meltero/GetExcelData", new Query2DateGuidParameter()
            {
                id = branchid,
                startDate = param.startDate,
                endDate = param.endDate
            });
        }

        public static async Task<byte[]> GetSaleExcelData(Guid? branchid, Query2DateParameter param)
        {
            return await HttpClientService.SaveFile("meltero/GetSaleExcelData", new Query2DateGuidParameter()
            {
                id = branchid,
                startDate = param.startDate,
                endDate = param.endDate
            });
        }
    }
}
