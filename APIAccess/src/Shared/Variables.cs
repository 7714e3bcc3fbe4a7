/*
 * Holds shared static settings: row limits, a distance in meters, chart months, and time spans.
 */
using System;
namespace APIAccess.Shared
{
    public class Variables
    {
        public static int _default_max_row = 300000;
        public const int NearestCustomerMeters = 25;

        public static int ChartMonth = 3;
        /// <summary>
        /// Integer division gives the number of whole partitions, rounded down. For example, 650000
        /// / 300000 = 2, and any total under 300000 gives 0.
        /// </summary>
        public static int _get_partation(int totalRows)
        {
            return (totalRows / _default_max_row);
        }
        public static string ComputerName = "A";
        public static TimeSpan DistanceTime = new TimeSpan(0, 1, 0);
        
        public static TimeSpan RemoveUnknownLocationTime = new TimeSpan(0, 3, 0);

    }
}
