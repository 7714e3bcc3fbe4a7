/*
 * Shapes the results for a customer's purchases: a summary total, a sale list, a single invoice
 * with its lines, profile data and a stock balance. The list, detail, summary and stock results
 * extend Response, while CustomerInfoResult and the raw SaleInvoice do not. SaleInvoiceDetail is
 * shared: SaleInvoice holds it as an array, and CustomerShopDetailResult exposes the same type as
 * SaleItemList. Dates and times in the result types are strings, so any formatting happens before
 * these objects are filled.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    public class CustomerShopSummaryResult : Response
    {
        public decimal TotalPurchasedAmount { get; set; }
    }
    public class CustomerShopListResult : Response
    {
        /// <summary>
        /// No constructor sets this, so it is null until assigned.
        /// </summary>
        public IEnumerable<SaleList> SaleList { get; set; }
        public decimal TotalPurchasedAmount { get; set; }
        public decimal SubTotalPurchasedAmount { get; set; }
    }
        
    public class SaleList
    {
        public int No { get; set; }
        public string Date { get; set; }
        public string InvoiceNumber { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Amount { get; set; }
    }
    public class SaleInvoice
    {
        public SaleInvoice()
        {
            // Starts as an empty array, so callers can read Length or enumerate SaleInvoiceDetails
            // before any lines are added.
            SaleInvoiceDetails = new SaleInvoiceDetail[] { };
        }
        public string voucher_ref_id { get; set; }
        public DateTime invdate { get; set; }
        public decimal total { get; set; }
        public string branchname{ get; set; }
        public string address { get; set; }        
        public string ph { get; set; }
        public string name { get; set; }
        public SaleInvoiceDetail[] SaleInvoiceDetails { get; set; }
    }
    public class SaleInvoiceDetail
    {
        public int No { get; set; }
        public string Particular { get; set; }
        public decimal Quantity { get; set; }
        public decimal PricePerUnit { get; set; }
        public decimal Amount { get; set; }
    }
    public class CustomerShopDetailResult : Response
    {
        /// <summary>
        /// Reuses SaleInvoiceDetail, so invoice lines can be passed through from SaleInvoice
        /// without mapping.
        /// </summary>
        public IEnumerable<SaleInvoiceDetail> SaleItemList { get; set; }
        public string InvoiceNumber { get; set; }
        public string PurchasedDate { get; set; }
        public string PurchasedTime { get; set; }
        public string SalesPerson { get; set; }
        public decimal TotalAmount { get; set; }
        public string BranchName { get; set; }
        public string BranchAddress { get; set; }
        public string BranchPhoneNumber { get; set; }
    }

    public class CustomerInfoResult
    {
        public string Name { get; set; }
        public string PhoneNumber { get; set; }        
        public string ProfileImageUrl { get; set; }
        public string Nrc { get; set; }        
        public string Dob { get; set; }
        public string CompanyName { get; set; }
        public string RegistrationDate { get; set; }
        public string Address { get; set; }
        public string AddressTownship { get; set; }
        public string AddressCity { get; set; }
    }

    public class StockBalanceResult : Response
    {
        public decimal ItemQty { get; set; }
    }
}
