/*
 * Fetches sales and expense chart data from the server for a customer, supplier, item or branch.
 * Each method builds a date range, sends it as a Query2DateParameter body through
 * Shared.HttpClientService.Patch, puts any entity id in the route, and returns the deserialised
 * rows. The per-entity methods take their range from GetDifference2DateByMonth(ChartMonth), so
 * they all share one configured span. The one-week and today methods compute their range from
 * DateTime.Today instead. Weekly line results and the one-week sales bars pass through
 * FillRequireWeeks or FillRequireDays with the same range before returning; every other result is
 * returned as the server sent it.
 */
using Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static APIAccess.Shared.Variables;
using static APIAccess.Shared.Helper;

namespace APIAccess
{
    public class chart
    {
        /// <summary>
        /// The range tuple is computed once and used for both the request body and
        /// FillRequireWeeks, so the fetched rows and the post-processing always refer to the same
        /// start and end.
        /// </summary>
        public static async Task<IEnumerable<line_chart>> GetWeeklySalesLineChartByCustomer(Guid customerid)
        {
            (DateTime startDate, DateTime endDate) = GetDifference2DateByMonth(ChartMonth);
            // The Guid goes into the route through string.Format in its default hyphenated form,
            // while the dates travel only in the body.
            IEnumerable<line_chart> result = await Shared.HttpClientService.Patch<IEnumerable<line_chart>>(string.Format("chart/GetWeeklySalesLineChartByCustomerDate/{0}", customerid),
                new Query2DateParameter { startDate = startDate, endDate = endDate });
            return FillRequireWeeks(result, startDate, endDate);
        }
        /// <summary>
        /// Uses the same range as the weekly chart, but the bar rows are returned as received, with
        /// no FillRequireWeeks step.
        /// </summary>
        public static async Task<IEnumerable<bar_chart>> GetFrequencySalesBarChartByCustomer(Guid customerid)
        {
            (DateTime startDate, DateTime endDate) = GetDifference2DateByMonth(ChartMonth);
            IEnumerable<bar_chart> result = await Shared.HttpClientService.Patch<IEnumerable<bar_chart>>(string.Format("chart/GetFrequencySalesBarChartByCustomerDate/{0}", customerid),
             new Query2DateParameter { startDate = startDate, endDate = endDate });
            return result;
        }
        /// <summary>
        /// The supplier, item and branch methods below repeat the customer pair and differ only in
        /// route name and id.
        /// </summary>
        public static async Task<IEnumerable<line_chart>> GetWeeklySalesLineChartBySupplier(Guid supplierid)
        {
            (DateTime startDate, DateTime endDate) = GetDifference2DateByMonth(ChartMonth);
            IEnumerable<line_chart> result = await Shared.HttpClientService.Patch<IEnumerable<line_chart>>(string.Format("chart/GetWeeklySalesLineChartBySupplierDate/{0}", supplierid),
                 new Query2DateParameter { startDate = startDate, endDate = endDate });
            return FillRequireWeeks(result, startDate, endDate);
        }
        public static async Task<IEnumerable<bar_chart>> GetFrequencySalesBarChartBySupplier(Guid supplierid)
        {
            (DateTime startDate, DateTime endDate) = GetDifference2DateByMonth(ChartMonth);
            IEnumerable<bar_chart> result = await Shared.HttpClientService.Patch<IEnumerable<bar_chart>>(string.Format("chart/GetFrequencySalesBarChartBySupplierDate/{0}", supplierid),
             new Query2DateParameter { startDate = startDate, endDate = endDate });
            return result;
        }
        public static async Task<IEnumerable<line_chart>> GetWeeklySalesLineChartByItem(Guid itemid)
        {
            (DateTime startDate, DateTime endDate) = GetDifference2DateByMonth(ChartMonth);
            IEnumerable<line_chart> result = await Shared.HttpClientService.Patch<IEnumerable<line_chart>>(string.Format("chart/GetWeeklySalesLineChartByItemDate/{0}", itemid),
                  new Query2DateParameter { startDate = startDate, endDate = endDate });
            return FillRequireWeeks(result, startDate, endDate);
        }
        public static async Task<IEnumerable<bar_chart>> GetFrequencySalesBarChartByItem(Guid itemid)
        {
            (DateTime startDate, DateTime endDate) = GetDifference2DateByMonth(ChartMonth);
            IEnumerable<bar_chart> result = await Shared.HttpClientService.Patch<IEnumerable<bar_chart>>(string.Format("chart/GetFrequencySalesBarChartByItemDate/{0}", itemid),
             new Query2DateParameter { startDate = startDate, endDate = endDate });
            return result;
        }
        public static async Task<IEnumerable<line_chart>> GetWeeklySalesLineChartByBranch(Guid branchid)
        {
            (DateTime startDate, DateTime endDate) = GetDifference2DateByMonth(ChartMonth);
            IEnumerable<line_chart> result = await Shared.HttpClientService.Patch<IEnumerable<line_chart>>(string.Format("chart/GetWeeklySalesLineChartByBranchDate/{0}", branchid),
                 new Query2DateParameter { startDate = startDate, endDate = endDate });
            return FillRequireWeeks(result, startDate, endDate);
        }
        public static async Task<IEnumerable<bar_chart>> GetFrequencySalesBarChartByBranch(Guid branchid)
        {
            (DateTime startDate, DateTime endDate) = GetDifference2DateByMonth(ChartMonth);
            IEnumerable<bar_chart> result = await Shared.HttpClientService.Patch<IEnumerable<bar_chart>>(string.Format("chart/GetFrequencySalesBarChartByBranchDate/{0}", branchid),
             new Query2DateParameter { startDate = startDate, endDate = endDate });
            return result;
        }
        //One_Week_Chart -- 
        public static async Task<IEnumerable<bar_chart>> GetOneWeekSalesBarChartByBranch(Guid? branchid = null)
        {
            // The range covers seven days counted inclusively. If today is day 10 of a month,
            // startDate is day 4 and endDate is day 10. Both are at midnight because
            // DateTime.Today has no time part.
            DateTime endDate = DateTime.Today;
            DateTime startDate = endDate.AddDays(-6);
            // A null branchid drops the id segment, giving chart/GetSalesBarChartByBranchDate with
            // no suffix, while a value appends a slash and the Guid. The joined string is passed
            // to string.Format with no arguments and contains no braces, so it comes back
            // unchanged.
            IEnumerable<bar_chart> result = await Shared.HttpClientService.Patch<IEnumerable<bar_chart>>(string.Format($"chart/GetSalesBarChartByBranchDate" + (branchid.HasValue ? $"/{branchid}" : "")),
              new Query2DateParameter { startDate = startDate, endDate = endDate });

            // Unlike the other bar-chart calls, this result goes through FillRequireDays with the
            // seven-day range.
            return FillRequireDays(result, startDate, endDate);
        }
        public static async Task<IEnumerable<pie_chart>> GetTodayBranchSalesPieChart()
        {
            // Start and end hold the same midnight value, so both bounds in the body are
            // identical.
            DateTime startDate = DateTime.Today;
            DateTime endDate = DateTime.Today;

            // There is no id segment and no post-processing here, and the pie rows are returned
            // directly.
            return await Shared.HttpClientService.Patch<IEnumerable<pie_chart>>(string.Format($"chart/GetBranchSalesPieChartByDate"),
              new Query2DateParameter { startDate = startDate, endDate = endDate });
        }


        public static async Task<IEnumerable<line_chart>> GetOneWeekExpenseGroupLineChartByBranch(Guid? branchid = null)
        {
            DateTime endDate = DateTime.Today;
            DateTime startDate = endDate.AddDays(-6);
            // The route is built the same way as for the one-week sales bars, but these line rows
            // skip any fill step and are returned as received.
            return await Shared.HttpClientService.Patch<IEnumerable<line_chart>>(string.Format($"chart/GetExpenseGroupLineChartByBranchDate" + (branchid.HasValue ? $"/{branchid}" : "")),
                 new Query2DateParameter { startDate = startDate, endDate = endDate });
        }
        public static async Task<IEnumerable<pie_chart>> GetTodayExpensePieChart()
        {
            // As with the sales pie, both bounds are today's midnight.
            DateTime startDate = DateTime.Today;
            DateTime endDate = DateTime.Today;
            return await Shared.HttpClientService.Patch<IEnumerable<pie_chart>>(string.Format($"chart/GetExpensePieChartByDate"),
              new Query2DateParameter { startDate = startDate, endDate = endDate });
        }

    }
}
