/*
 * Product record that ties a ProductKey to sale, delivery and activation details; the dates and
 * CashReceived are nullable, so each may be unset.
 */
using System;

namespace LicenseModel
{
    public class Product
    {
        public string ProductKey { get; set; }
        public string SalePersonId { get; set; }
        public DateTime? DeliverDate { get; set; }
        public string SerialKey { get; set; }
        public string ActivateCode { get; set; }
        public DateTime? ActivateDate { get; set; }
        public bool? CashReceived { get; set; }
    }
}
