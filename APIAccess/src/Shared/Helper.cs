using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Model;

namespace APIAccess.Shared
{
    /// <summary>
    /// Date windows and gap filling for the charts, and new reference ids from the server.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The window of the given number of months that ends today, e.g. 3 on 15 May gives
        /// 15 Feb to 15 May.
        /// </summary>
        public static (DateTime startDate, DateTime endDate) GetDifference2DateByMonth(int months)
        {
            DateTime endDate = DateTime.Today;
            return (endDate.AddMonths(-months), endDate);
        }

        /// <summary>
        /// One entry per week from startDate to endDate, weeks starting on Monday. The rows whose x is
        /// a date in a week are kept for it; a week without rows gets x = its Monday ("yyyy-MM-dd")
        /// and y = 0. Rows whose x is not a date follow at the end.
        /// </summary>
        public static IEnumerable<line_chart> FillRequireWeeks(IEnumerable<line_chart> data, DateTime startDate, DateTime endDate)
        {
            List<line_chart> rows = (data ?? Enumerable.Empty<line_chart>()).ToList();
            List<line_chart> result = new List<line_chart>();
            for (DateTime week = StartOfWeek(startDate); week <= endDate.Date; week = week.AddDays(7))
            {
                List<line_chart> weekRows = rows.Where(r => TryParseDate(r.x, out DateTime x) && StartOfWeek(x) == week).ToList();
                if (weekRows.Count == 0)
                    weekRows.Add(new line_chart { x = week.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), y = 0 });
                result.AddRange(weekRows);
            }
            result.AddRange(rows.Where(r => !TryParseDate(r.x, out DateTime x)));
            return result;
        }

        /// <summary>
        /// One entry per day from startDate to endDate: the server's row for the day, or y = 0.
        /// </summary>
        public static IEnumerable<bar_chart> FillRequireDays(IEnumerable<bar_chart> data, DateTime startDate, DateTime endDate)
        {
            List<bar_chart> rows = (data ?? Enumerable.Empty<bar_chart>()).ToList();
            List<bar_chart> result = new List<bar_chart>();
            for (DateTime day = startDate.Date; day <= endDate.Date; day = day.AddDays(1))
            {
                List<bar_chart> dayRows = rows.Where(r => r.x.Date == day).ToList();
                if (dayRows.Count == 0)
                    dayRows.Add(new bar_chart { x = day, y = 0 });
                result.AddRange(dayRows);
            }
            return result;
        }

        /// <summary>
        /// The next reference id of a server table's column for the prefix (e.g. "AJ" + counter
        /// id for stock_adjustment.stock_adjust_ref_id). The server holds the numbering of every
        /// device, so the id is asked of it; callers call this only while the server answers.
        /// </summary>
        public static string GenerateNewStringId(string prefix, string table, string column)
        {
            return HttpClientService.GetSync<string>(string.Format("common/GenerateNewStringId/{0}/{1}/{2}", prefix, table, column));
        }

        static DateTime StartOfWeek(DateTime date)
        {
            // Monday is the first day, as in Model.Period's "this week".
            return date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
        }

        static bool TryParseDate(string value, out DateTime date)
        {
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }
    }
}
