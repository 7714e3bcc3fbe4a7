/*
 * Holds a set of process-wide boolean flags as static properties of one class, so any code can set
 * or read them without passing an instance around. The class has no logic of its own: nothing here
 * raises a flag, clears it or notifies anyone when it changes, so the code that sets a flag and
 * the code that reads it must agree on when it is reset. Every value starts false when the type is
 * first used and keeps its last assignment for the life of the process.
 */
namespace RalriVio.Globals
{
    public class ShouldRefresh
    {
        /// <summary>
        /// The constructor does nothing and every member is static, so an instance reaches exactly
        /// the same values as the type name does.
        /// </summary>
        public ShouldRefresh()
        {
        }

        /// <summary>
        /// Each flag is a plain auto-property, so reading it never resets it; a reader that wants a
        /// one-time signal has to set the flag back to false itself.
        /// </summary>
        public static bool IsShouldRefreshExpense { get; set; }
        public static bool IsShouldRefreshPurchaseExpense { get; set; }
        public static bool IsShouldRefreshPurchaseRequest { get; set; }
        public static bool IsShouldRefreshStockAdjustment { get; set; }
        public static bool IsShouldRefreshTaskInfo { get; set; }
        public static bool IsShouldRefreshSaleTaskInfo { get; set; }
        public static bool IsShouldRefreshWarehouseTransfer { get; set; }
        public static bool IsShouldRefreshOrderConfirmation { get; set; }
        public static bool IsShouldRefreshWarranty { get; set; }
        public static bool IsShouldRefreshAccountTransfer { get; set; }
        public static bool IsShouldRefreshDemandAmount { get; set; }
        public static bool IsShouldRefreshDemandDiscount { get; set; }
        public static bool IsShouldRefreshDiscountOnPayment { get; set; }
        public static bool IsShouldRefreshPromotion { get; set; }
        /// <summary>
        /// This is a separate flag from IsShouldRefreshPromotion, so setting one leaves the other
        /// unchanged.
        /// </summary>
        public static bool IsShouldRefreshPromotion2 { get; set; }
        public static bool IsShouldRefreshCustomerActivity { get; set; }
        public static bool IsShouldRefreshCustomer { get; set; }
        public static bool IsShouldRefreshSupplier { get; set; }
        /// <summary>
        /// This flag and IsShouldRefreshOfflineCreditPayment are two independent values, and
        /// setting one leaves the other unchanged.
        /// </summary>
        public static bool IsShouldRefreshDataInOfflineCreditPayment { get; set; }
        public static bool IsShouldRefreshDataInOfflinePurchasePayment { get; set; }
        public static bool IsShouldRefreshCustomerInActivity { get; set; }
        public static bool IsShouldRefreshBirthdayCustomer { get; set; }
        public static bool IsShouldRefreshOfflineCreditPayment { get; set; }
        public static bool IsShouldRefreshOfflinePurchasePayment { get; set; }
        public static bool IsShouldRefreshTownshipDelivery { get; set; }
        public static bool IsShouldRefreshDataInItem { get; set; }
        public static bool IsShouldRefreshDataInSaleVoucher { get; set; }
        public static bool IsShouldRefreshDataInPurchaseVoucher { get; set; }
        public static bool IsShouldRefreshDataInCustomerDashboard { get; set; }
        public static bool IsShouldRefreshDataInSupplierDashboard { get; set; }
        public static bool IsShouldRefreshDataInOrderConfirmation { get; set; }
        public static bool IsShouldRefreshDataInSaleVoucherList { get; set; }
        public static bool IsShouldRefreshDataInPurchaseVoucherList { get; set; }
        public static bool IsShouldRefreshDataInWarrantyList { get; set; }
        public static bool IsShouldRefreshDataInCustomerList { get; set; }
        public static bool IsShouldRefreshDataInSupplierList { get; set; }
        public static bool IsShouldRefreshDataInBirthdayCustomerList { get; set; }
        public static bool IsShouldRefreshDataInPurchaseRequestList { get; set; }
        public static bool IsShouldRefreshDataInStockBalance { get; set; }
        public static bool IsShouldRefreshDataInStockLedger { get; set; }
        public static bool IsShouldRefreshDataInStockAdjustment { get; set; }
        public static bool IsShouldRefreshDataInWarehouseTransfer { get; set; }
        public static bool IsShouldRefreshDataInSettings { get; set; }
        public static bool IsShouldRefreshDataInTaskInfo { get; set; }
    }
}
