/*
 * Discount-on-payment record whose branches array is not mapped to SQLite.
 */
using System;

namespace RalriVio.Models
{
    public class DiscountOnPayment : Model.discount_onpayment
    {
        [SQLite.Ignore]
        public override Guid[] branches { get; set; }
    }
}
