/*
 * Holds a single decimal balance value and has no behavior.
 */
using RalriVio.Globals;

namespace RalriVio.DataAccess
{
    public class VoucherBalance
    {
        public decimal balance { get; set; }
    }
}
