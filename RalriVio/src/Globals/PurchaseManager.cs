/*
 * Holds the purchase voucher logic behind the voucher pages: it maps voucher type codes to
 * permission ids, number prefixes and page routes, recomputes a voucher's totals, checks it before
 * saving, then saves it and prints it. SaveVoucher runs the whole save under the shared
 * Variables.semaphore. It recalculates and validates first. When the server answers with its date
 * and time, it uploads attachments and the signature, gives the voucher a reference id and posts
 * it. Otherwise it keeps the voucher in the local store. Print saves first, prints the copies,
 * marks the voucher printed and locked, and saves it again.
 */
using APIAccess.Shared;
using AzureBlobHelper;
using RalriVio.Controls;
using RalriVio.Helpers;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Model;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using static AzureBlobHelper.BlobStorage;

namespace RalriVio.Globals
{
    public class PurchaseManager
    {

        #region Getter

        /// <summary>
        /// Codes "p", "r" and "o" pick purchase, purchase return and purchase order; any other
        /// code, null included, falls back to the purchase permission.
        /// </summary>
        public static string GetPermissionIdByType(string vtype)
        {
            switch (vtype)
            {
                case "p":
                    return "MnuPurchaseToolStripMenuItem";
                case "r":
                    return "MnuPurchaseReturnToolStripMenuItem";
                case "o":
                    return "MnuPurchaseOrderToolStripMenuItem";
                default:
                    return "MnuPurchaseToolStripMenuItem";
            }
        }

        /// <summary>
        /// The remaining-stock flag only matters for "p", giving "PP" instead of "PV"; an unknown
        /// code gives "PV" whatever the flag is. The prefix becomes the start of the voucher
        /// reference id in DoProcessWithInternetAccess.
        /// </summary>
        public static string GetVoucherPrefixByType(string vtype, bool is_remainingstock)
        {
            switch (vtype)
            {
                case "p":
                    if (is_remainingstock)
                    {
                        return "PP";
                    }
                    else
                    {
                        return "PV";
                    }
                case "r":
                    return "PR";
                case "o":
                    return "PO";
                default:
                    return "PV";
            }
        }

        /// <summary>
        /// The cases are "s", "r" and "o", so "p" and any other code reach the default entry page;
        /// for "s" both values of the flag also give the entry page.
        /// </summary>
        public static string GetVoucherRouteNameByType(string invtype, bool is_remainingstock = false)
        {
            string route;
            switch (invtype)
            {
                case "s":
                    if (is_remainingstock)
                    {
                        route = "PurchaseVoucherEntryPage";
                    }
                    else
                    {
                        route = "PurchaseVoucherEntryPage";
                    }
                    break;
                case "r":
                    route = "PurchaseReturnVoucherPage";
                    break;
                case "o":
                    route = "PurchaseOrderVoucherPage";
                    break;
                default:
                    route = "PurchaseVoucherEntryPage";
                    break;
            }

            return route;
        }

        /// <summary>
        /// Returns one more than the highest detail number, so gaps are never refilled: numbers 1
        /// and 3 give 4, and an empty array gives 1.
        /// </summary>
        public static int GetDetailNo(purchase_voucher_detail[] svdetails)
        {
            if (svdetails.Length == 0)
            {
                return 1;
            }
            return svdetails.Max(v => v.detailno) + 1;
        }

        /// <summary>
        /// Numbers attachments the same way as GetDetailNo: the highest detailno plus one, or 1
        /// when there are none.
        /// </summary>
        public static int GetAttachmentDetailNo(purchase_attachment[] attachments)
        {
            if (attachments.Length == 0)
            {
                return 1;
            }
            return attachments.Max(v => v.detailno) + 1;
        }

        /// <summary>
        /// The stored name comes from aid and not from avalue, and every image gets a .jpeg ending:
        /// an avalue ending in "PNG" gives Image with "{aid}.jpeg".
        /// </summary>
        public static (MediaType mediaType, string fileName) GetAttachmentMediaTypeAndFileName(purchase_attachment purchase_attachment)
        {
            var mediaType = MediaType.Image;
            var fileName = "";

            // The match is on the ending of avalue, ignoring case, so "JPG" counts as an image.
            // An unmatched type keeps Image with an empty file name.
            if (purchase_attachment.avalue.EndsWith("jpg", StringComparison.OrdinalIgnoreCase) || purchase_attachment.avalue.EndsWith("jpeg", StringComparison.OrdinalIgnoreCase) || purchase_attachment.avalue.EndsWith("png", StringComparison.OrdinalIgnoreCase))
            {
                mediaType = MediaType.Image;
                fileName = purchase_attachment.aid.ToString() + ".jpeg";
            }
            else if (purchase_attachment.avalue.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
            {
                mediaType = MediaType.PDF;
                fileName = purchase_attachment.aid.ToString() + ".pdf";
            }
            else if (purchase_attachment.avalue.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase))
            {
                mediaType = MediaType.Excel;
                fileName = purchase_attachment.aid.ToString() + ".xlsx";
            }

            return (mediaType, fileName);
        }

        #endregion

        #region Calculation

        /// <summary>
        /// The percent is divided by 100 first: a line total of 200 at 5 percent gives 10. The
        /// result is not rounded here.
        /// </summary>
        public static decimal CalculateVoucherDisAmount(decimal totalLineAmount, decimal dis_per)
        {
            return totalLineAmount * (dis_per / 100);
        }

        /// <summary>
        /// Tax is charged on the line total after the discount already stored on the voucher, so
        /// the discount must be set before this runs.
        /// </summary>
        public static decimal CalculateVoucherTaxAmount(PurchaseVoucher voucher, decimal tax_per)
        {
            return (voucher.total_lineamount - voucher.discount_amount) * (tax_per / 100);
        }

        /// <summary>
        /// Adds tax and transport to the discounted line total and rounds to the currency's decimal
        /// places, with halves rounded away from zero: 2.345 becomes 2.35 at two places.
        /// </summary>
        public static decimal CalculateTotal(PurchaseVoucher purchaseVoucher)
        {
            return Math.Round(purchaseVoucher.total_lineamount - purchaseVoucher.discount_amount + (purchaseVoucher.tax_amount + purchaseVoucher.transport_fee),
                Functions.GetDecimalPlace(purchaseVoucher.currid), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Recomputes every derived total in the order each step needs: line total, discount, tax,
        /// total, payments, balance. Worked case at two places: lines of 100 and 50 give 150; a 10
        /// percent discount gives 15; 5 percent tax on 135 gives 6.75; a transport fee of 5 gives a
        /// total of 146.75; one payment of 100 with no discount or change leaves a balance of
        /// 46.75.
        /// </summary>
        public static void CalculateVoucher(PurchaseVoucher purchaseVoucher)
        {
            if (purchaseVoucher == null)
            {
                return;
            }
            var decimal_place = Functions.GetDecimalPlace(purchaseVoucher.currid);
            if (purchaseVoucher.purchase_vouchers_details != null && purchaseVoucher.purchase_vouchers_details.Length > 0)
            {
                purchaseVoucher.total_lineamount = Math.Round(purchaseVoucher.purchase_vouchers_details.Sum(vd => vd.lineamount),
                    decimal_place, MidpointRounding.AwayFromZero);
            }
            else
            {
                purchaseVoucher.total_lineamount = decimal.Zero;
            }

            // With a zero or negative percent the discount amount already on the voucher is kept
            // unchanged and not recalculated.
            if (purchaseVoucher.discount_percent > decimal.Zero)
            {
                purchaseVoucher.discount_amount = Math.Round(CalculateVoucherDisAmount(purchaseVoucher.total_lineamount, purchaseVoucher.discount_percent),
                    decimal_place, MidpointRounding.AwayFromZero);
            }

            purchaseVoucher.tax_amount = Math.Round(CalculateVoucherTaxAmount(purchaseVoucher, purchaseVoucher.tax_per),
                decimal_place, MidpointRounding.AwayFromZero);

            purchaseVoucher.total = CalculateTotal(purchaseVoucher);

            if (purchaseVoucher.purchase_vouchers_cashreceives != null && purchaseVoucher.purchase_vouchers_cashreceives.Length > 0)
            {
                // Paid amount counts the receive and discount columns of every payment row and
                // subtracts the change given.
                purchaseVoucher.total_payment = Math.Round(purchaseVoucher.purchase_vouchers_cashreceives.Sum(v => v.receive) +
                    purchaseVoucher.purchase_vouchers_cashreceives.Sum(v => v.discount) -
                    purchaseVoucher.purchase_vouchers_cashreceives.Sum(v => v.change_given),
                    decimal_place, MidpointRounding.AwayFromZero);
            }
            else
            {
                purchaseVoucher.total_payment = decimal.Zero;
            }

            // The balance is rebuilt from the unrounded sum and rounded once, instead of being
            // taken from the total.
            var total_balance = purchaseVoucher.total_lineamount - purchaseVoucher.discount_amount + (purchaseVoucher.tax_amount + purchaseVoucher.transport_fee) - purchaseVoucher.total_payment;
            purchaseVoucher.total_balance = Math.Round(total_balance, decimal_place, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// The line formula and its rounding live in functions.Calculate_Line_Amount_Purchase; this
        /// passes the detail's price, quantity, discount fields and its currency's decimal places.
        /// </summary>
        public static decimal CalculateLineAmount(PurchaseVoucherDetail detail)
        {
            return functions.Calculate_Line_Amount_Purchase(detail.qty, detail.price, detail.discount, detail.dis_plus,
                detail.discount_amount, Functions.GetDecimalPlace(detail.currid));
        }

        /// <summary>
        /// A zero quantity short-circuits to zero, so the cost helper is never called for an empty
        /// line.
        /// </summary>
        public static decimal CalculateMMkCostPerQty(PurchaseVoucherDetail detail, decimal curr_rate)
        {
            if (detail.qty == decimal.Zero)
            {
                return decimal.Zero;
            }
            return functions.Calculate_MMKCost_Purchase(detail, curr_rate);
        }

        /// <summary>
        /// Also returns zero for a zero quantity; any other quantity is passed to
        /// functions.GetTotalCostOfPurchaseDetail with the rate given.
        /// </summary>
        public static decimal CalculateTotalCost(PurchaseVoucherDetail detail, decimal curr_rate)
        {
            if (detail.qty == decimal.Zero)
            {
                return decimal.Zero;
            }
            return functions.GetTotalCostOfPurchaseDetail(detail, curr_rate);
        }

        /// <summary>
        /// tt is the line amount less lc, so a line of 120 with lc 20 gets 100. Both cost fields
        /// use the rate looked up for the currency passed in, and both are zero when the quantity
        /// is zero.
        /// </summary>
        public static void CalculateLandedCost(PurchaseVoucherDetail detail, string currid)
        {
            detail.tt = detail.lineamount - detail.lc;
            detail.mmk_costperqty = CalculateMMkCostPerQty(detail, Functions.GetCurrencyRate(currid));
            detail.lc_total_amount = CalculateTotalCost(detail, Functions.GetCurrencyRate(currid));
        }

        #endregion

        #region Validation

        /// <summary>
        /// Blocks the save only when there are no detail rows and the line total is also zero; it
        /// shows a warning before returning false.
        /// </summary>
        public static async Task<bool> IsValidToSaveVoucher(PurchaseVoucher purchaseVoucher)
        {
            if (purchaseVoucher.purchase_vouchers_details.Length == 0 && purchaseVoucher.total_lineamount == 0)
            {
                await AlertDialog.ShowWarningDialog($"Please select at least one item to save.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every code must be non-blank and the code count must equal the quantity: three codes for
        /// a quantity of 3 pass, while a fractional quantity such as 2.5 can never match. A null
        /// array fails.
        /// </summary>
        public static bool IsValidProductCode(purchase_voucher_detail_product_code[] product_codes, decimal qty)
        {
            if (product_codes != null)
            {
                if (!product_codes.Any(pc => string.IsNullOrWhiteSpace(pc.product_code)))
                {
                    return product_codes.Length == qty;
                }
            }

            return false;
        }

        /// <summary>
        /// The expiry rows must split the whole quantity: rows of 2 and 3 pass for a quantity of 5.
        /// A null array fails.
        /// </summary>
        public static bool IsValidExpiryDate(purchase_voucher_detail_expire[] expires, decimal qty)
        {
            if (expires != null)
            {
                return expires.Sum(d => d.qty) == qty;
            }

            return false;
        }

        /// <summary>
        /// The first failing item starts the message and later ones are added after a comma: ""
        /// then item A gives "Please fill product code for A", and then item B gives that text
        /// followed by ", B".
        /// </summary>
        public static string GenerateErrorStringForPcAndEx(ItemSync item, string error_string, string type)
        {
            return error_string + (string.IsNullOrWhiteSpace(error_string) ? $"Please fill {type} for " : ", ")
                    + Functions.GenerateItemName(item.item_name, item.unit, item.color, item.size);
        }

        /// <summary>
        /// Skips the check for remaining-stock vouchers, vouchers with no details and purchase
        /// orders ("o"). Only rows whose item is in the local item dictionary and is marked serial
        /// or expire are checked.
        /// </summary>
        public static async Task<bool> IsValidDetailProductCodesAndExpire(PurchaseVoucher purchaseVoucher)
        {
            if (purchaseVoucher.is_remainingstock || purchaseVoucher.purchase_vouchers_details == null || purchaseVoucher.purchase_vouchers_details.Length < 1 || purchaseVoucher.invtype == "o")
            {
                return true;
            }

            var dict = await DataManager.GetItemDictionary();
            var pc_ex_error = "";
            var pure_ex_error = "";
            foreach (var vd in purchaseVoucher.purchase_vouchers_details)
            {
                if (vd.itemid == null) { continue; }
                if (!dict.ContainsKey((Guid)vd.itemid)) { continue; }

                var item = dict[(Guid)vd.itemid];
                if (item == null) { continue; }

                if (!item.serial && !item.expire) { continue; }

                // A serial item is checked only for product codes, even when it is also marked
                // expire.
                if (item.serial)
                {
                    if (!IsValidProductCode(vd.purchase_vouchers_detail_product_codess, vd.qty))
                    {
                        pc_ex_error = GenerateErrorStringForPcAndEx(item, pc_ex_error, "product code");
                    }
                }
                else if (item.expire)
                {
                    if (!IsValidExpiryDate(vd.purchase_vouchers_detail_expires, vd.qty))
                    {
                        pure_ex_error = GenerateErrorStringForPcAndEx(item, pure_ex_error, "expire date");
                    }
                }
            }

            // Product code problems are reported first; when both kinds fail, only the product
            // code dialog appears for this attempt.
            if (!string.IsNullOrWhiteSpace(pc_ex_error))
            {
                await AlertDialog.ShowWarningDialog(pc_ex_error + ".");
                return false;
            }
            if (!string.IsNullOrWhiteSpace(pure_ex_error))
            {
                await AlertDialog.ShowWarningDialog(pure_ex_error + ".");
                return false;
            }

            return true;
        }

        #endregion

        #region SaveAndPrintProcess


        /// <summary>
        /// Prepares the voucher without touching the network. It stamps the current user and marks
        /// it dirty for syncing. It points the signature at its local file, recalculates, then
        /// validates.
        /// </summary>
        public static async Task<bool> DoProcessWithoutInternetAccess(PurchaseVoucher purchaseVoucher)
        {
            purchaseVoucher.userid = Variables.CurrentUser.userid;

            if (!purchaseVoucher.dirty)
            {
                purchaseVoucher.dirty = true;
            }
            // This local path remains the signature reference unless DoProcessWithInternetAccess
            // uploads the file and replaces it.
            purchaseVoucher.url_sign = Functions.GetFilePathFromLocal($"{purchaseVoucher.voucherid.ToString()}.png");

            CalculateVoucher(purchaseVoucher);

            if (!await IsValidToSaveVoucher(purchaseVoucher) || !await IsValidDetailProductCodesAndExpire(purchaseVoucher))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs only after the server has answered; any exception is shown as an error dialog and
        /// turns into false, which stops SaveVoucher.
        /// </summary>
        public static async Task<bool> DoProcessWithInternetAccess(PurchaseVoucher purchaseVoucher)
        {
            try
            {
                if (Variables.IsCloudStorageUse)
                {
                    // Attachment file upload
                    if (purchaseVoucher.purchase_attachments != null && purchaseVoucher.purchase_attachments.Length > 0)
                    {
                        foreach (var pa in purchaseVoucher.purchase_attachments)
                        {
                            // The local file is always looked up as "{aid}.jpeg", while the upload
                            // name and the local delete use the name chosen by
                            // GetAttachmentMediaTypeAndFileName. Attachments with no local file
                            // are skipped.
                            var tLocalStream = Functions.GetAttachmentFromLocal(pa.aid.ToString(), $"{pa.aid}.jpeg");
                            if (tLocalStream is null) { continue; }

                            if (!string.IsNullOrWhiteSpace(pa.url_att))
                            {
                                // An attachment that already has a blob is deleted from storage
                                // before the new upload replaces its url_att.
                                await BlobStorage.DeleteFileAsync(pa.url_att);
                            }

                            var (mediaType, fileName) = GetAttachmentMediaTypeAndFileName(pa);

                            pa.url_att = await Functions.UploadToBlob(tLocalStream, Variables.AppId, mediaType, "p", fileName);

                            // The local copy is removed only when the upload returned a url, so a
                            // failed upload leaves the file in place for a later try.
                            if (!string.IsNullOrWhiteSpace(pa.url_att))
                            {
                                Functions.DeleteAttachmentFromLocal(pa.aid.ToString(), fileName);
                            }
                        }
                    }

                    // Signature file upload
                    var signatureFileName = $"{purchaseVoucher.voucherid}.png";
                    // The signature is read from the folder chosen for a .png file and uploaded
                    // under a .jpeg name; if no signature file exists, url_sign is left as it was.
                    var LocalStream = Functions.GetFileFromLocal(Functions.GetFolderNameByFileExtension(signatureFileName), signatureFileName);

                    if (LocalStream != null)
                    {
                        purchaseVoucher.url_sign = await Functions.UploadToBlob(LocalStream, Variables.AppId, MediaType.Image, "po", $"{purchaseVoucher.voucherid.ToString()}.jpeg");
                    }
                }

                // Vouchers already on the server keep their reference id; new ones get a fresh id
                // built from the type prefix and the counter id, passing the table and column
                // names to Helper.GenerateNewStringId.
                if (!purchaseVoucher.is_serverdata)
                {
                    var voucher_ref_id_prefix = GetVoucherPrefixByType(purchaseVoucher.invtype, purchaseVoucher.is_remainingstock) + Variables.CounterId;
                    purchaseVoucher.voucher_ref_id = Helper.GenerateNewStringId(voucher_ref_id_prefix, "purchase_voucher", nameof(purchaseVoucher.voucher_ref_id));
                }

                return true;
            }
            catch (Exception ex)
            {
                await AlertDialog.ShowErrorDialog(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// After a server save, copies back the server's dirtyat and reference id when present and
        /// marks the voucher clean and server-owned. Errors are shown but not rethrown, so
        /// SaveVoucher still goes on.
        /// </summary>
        public static async Task SuccessVoucherSave(PurchaseVoucher purchaseVoucher)
        {
            try
            {
                var dirtyat = APIAccess.purchase_voucher.GetDirtyAt(purchaseVoucher.voucherid);
                if (dirtyat != null)
                {
                    purchaseVoucher.dirtyat = (DateTime)dirtyat;
                }

                var voucher_ref_id = await APIAccess.purchase_voucher.GetVoucherRefId(purchaseVoucher.voucherid);
                if (!string.IsNullOrWhiteSpace(voucher_ref_id))
                {
                    purchaseVoucher.voucher_ref_id = voucher_ref_id;
                }

                purchaseVoucher.dirty = false;
                purchaseVoucher.is_serverdata = true;
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
            }
        }

        /// <summary>
        /// Warns the user that the invoice data is stale and raises the global conflict flag for
        /// other code to read.
        /// </summary>
        public static async Task ConflictVoucherSave()
        {
            await AlertDialog.ShowWarningDialog($"Current invoice data is not updated.",
                    AppResources.UpdateInvoice);
            Variables.IsConflictPurchaseVoucher = true;
        }

        /// <summary>
        /// A null voucher returns false before the semaphore is taken. Every later return,
        /// including failures inside the try, goes through the finally that releases it.
        /// </summary>
        public static async Task<bool> SaveVoucher(PurchaseVoucher purchaseVoucher)
        {
            if (purchaseVoucher == null)
            {
                return false;
            }
            try
            {
                await Variables.semaphore.WaitAsync();

                if (!await DoProcessWithoutInternetAccess(purchaseVoucher))
                {
                    return false;
                }

                // The local copy is read before the network check so it can be removed after a
                // server save or a conflict, or else updated in place when offline.
                var resultVoucher = await DataAccess.PurchaseVoucher.GetAsync(purchaseVoucher.voucherid);

                // A null server time means the server could not be reached, and the voucher is
                // then stored locally instead of posted.
                DateTime? serverDateTime = await Functions.CheckNetworkAvailableByServerDateTime();
                if (serverDateTime != null)
                {
                    if (!await Functions.CheckDiffOfServerAndDeviceDateTime((DateTime)serverDateTime)) { return false; } // chekc if server and device outofsync ..

                    if (!await DoProcessWithInternetAccess(purchaseVoucher))
                    {
                        return false;
                    }

                    // A positive result means saved; -2 means a conflict with newer server data;
                    // any other value shows the save toast and returns false.
                    int saveResult = await APIAccess.purchase_voucher.SaveFromDesktop(purchaseVoucher);
                    if (saveResult > 0)
                    {
                        await SuccessVoucherSave(purchaseVoucher);
                        if (resultVoucher != null)
                        {
                            await DataAccess.PurchaseVoucher.DeleteAsync(purchaseVoucher.voucherid);
                        }
                    }
                    else
                    {
                        if (saveResult == -2)
                        {
                            // On a conflict the local copy is also deleted, so the server version
                            // is the only one left.
                            await ConflictVoucherSave();
                            if (resultVoucher != null)
                            {
                                await DataAccess.PurchaseVoucher.DeleteAsync(purchaseVoucher.voucherid);
                            }
                            return false;
                        }
                        else
                        {
                            DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);
                            return false;
                        }
                    }
                }
                else
                {
                    // Offline save: insert or update depending on whether a local copy exists,
                    // then flag the purchase voucher list to reload.
                    if (resultVoucher == null)
                    {
                        await DataAccess.PurchaseVoucher.InsertAsync(purchaseVoucher);
                    }
                    else
                    {
                        await DataAccess.PurchaseVoucher.UpdateAsync(purchaseVoucher);
                    }

                    ShouldRefresh.IsShouldRefreshDataInPurchaseVoucherList = true;
                }

                DependencyService.Get<IToast>().LongAlert(AppResources.SaveSuccess);
                return true;
            }
            catch (Exception e)
            {
                await AlertDialog.ShowErrorDialog(e.Message);
                return false;
            }
            finally
            {
                Variables.semaphore.Release();
            }
        }

        /// <summary>
        /// Print runs SaveVoucher again before printing, so this path saves the voucher twice.
        /// </summary>
        public static async Task<bool> SaveAndPrint(PurchaseVoucher purchaseVoucher)
        {
            try
            {
                if (!await SaveVoucher(purchaseVoucher))
                {
                    return false;
                }

                if (!await Print(purchaseVoucher))
                {
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                DependencyService.Get<IToast>().LongAlert(e.Message);
                return false;
            }
        }

        /// <summary>
        /// The save and printer option checks happen before the loading overlay, so failing them
        /// shows no overlay. The finally hides the overlay on every path after it is shown.
        /// </summary>
        public static async Task<bool> Print(PurchaseVoucher purchaseVoucher, string printImagePath = null)
        {
            if (!await SaveVoucher(purchaseVoucher))
            {
                return false;
            }

            if (!await Functions.CheckPrinterOption())
            {
                return false;
            }

            try
            {
                await AlertDialog.ShowLoading("Printing...");

                if (await DoPrintProcess(purchaseVoucher, printImagePath))
                {
                    // A successful print raises the printed count and locks the voucher; the
                    // change is then saved to the server when connected, or to the local store
                    // when not.
                    purchaseVoucher.printed_count += 1;
                    purchaseVoucher.@lock = true;
                    AlertDialog.UpadateLoadingText("Saving voucher...");

                    if (await Functions.IsConnectedWithServer())
                    {
                        // The result only decides whether dirtyat is refreshed; a failed save here
                        // still lets Print return true.
                        int saveResult = await APIAccess.purchase_voucher.SaveFromDesktop(purchaseVoucher);
                        if (saveResult > 0)
                        {
                            var dirtyat = APIAccess.purchase_voucher.GetDirtyAt(purchaseVoucher.voucherid);
                            if (dirtyat != null)
                            {
                                purchaseVoucher.dirtyat = (DateTime)dirtyat;
                            }
                        }
                    }
                    else
                    {
                        var resultVoucher = await DataAccess.PurchaseVoucher.GetAsync(purchaseVoucher.voucherid);
                        if (resultVoucher == null)
                        {
                            await DataAccess.PurchaseVoucher.InsertAsync(purchaseVoucher);
                        }
                        else
                        {
                            await DataAccess.PurchaseVoucher.UpdateAsync(purchaseVoucher);
                        }
                    }

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                DependencyService.Get<IToast>().LongAlert(e.Message);
                return false;
            }
            finally
            {
                await AlertDialog.HideLoading();
            }
        }

        /// <summary>
        /// Uses the image path given, or builds a print image from the voucher. A blank path fails
        /// without printing.
        /// </summary>
        private static async Task<bool> DoPrintProcess(PurchaseVoucher purchaseVoucher, string printImagePath = null)
        {
            try
            {
                var path = printImagePath ?? await PdfHelper.InitPrintImageForPurchaseVoucher(purchaseVoucher);
                if (string.IsNullOrWhiteSpace(path)) { return false; }
                var printSuccess = false;
                for (int i = 0; i < Variables.PrinterSettings.copy_count; i++)
                {
                    // Functions.Print is called before the OR, so every copy is attempted even
                    // after one succeeds, and the result is true if any copy printed. A copy count
                    // of zero prints nothing and fails.
                    printSuccess = await Functions.Print(path) || printSuccess;
                }

                if (!printSuccess)
                {
                    Functions.ShowToastForAndroidNotPrint(AppResources.NotPrintVoucher);
                    return false;
                }

                return true;
            }
            catch
            {
                DependencyService.Get<IToast>().LongAlert(AppResources.NotPrintVoucher);
                return false;
            }
        }

        /// <summary>
        /// Turns stored detail rows into PurchaseVoucherDetail objects for the entry page; null
        /// input gives an empty array.
        /// </summary>
        public static async Task<purchase_voucher_detail[]> ConvertModelToMobilePurchaseVoucherDetail(purchase_voucher_detail[] model_PurchaseVoucher_Details, string voucher_currid)
        {
            purchase_voucher_detail[] mobile_PurchaseVoucherDetails = new purchase_voucher_detail[0];

            if (model_PurchaseVoucher_Details == null)
            {
                return mobile_PurchaseVoucherDetails;
            }

            var item_dict = await DataManager.GetItemDictionary();
            var warehouse_dict = await DataManager.GetWarehouseDictionary();

            foreach (var model_PurchaseVoucher_Detail in model_PurchaseVoucher_Details)
            {
                PurchaseVoucherDetail mobile_PurchaseVoucher_Detail = new PurchaseVoucherDetail();
                // Fields are copied onto a fresh object, and then the item and warehouse are
                // attached only when their ids are found in the local dictionaries.
                functions.CopyObject(model_PurchaseVoucher_Detail, mobile_PurchaseVoucher_Detail);

                if (mobile_PurchaseVoucher_Detail.itemid != null)
                {
                    if (item_dict.ContainsKey((Guid)mobile_PurchaseVoucher_Detail.itemid))
                    {
                        mobile_PurchaseVoucher_Detail.item = item_dict[(Guid)mobile_PurchaseVoucher_Detail.itemid];
                    }
                }
                if (warehouse_dict.ContainsKey(mobile_PurchaseVoucher_Detail.warehouseid))
                {
                    mobile_PurchaseVoucher_Detail.warehouse = warehouse_dict[mobile_PurchaseVoucher_Detail.warehouseid];
                }

                // Each row takes the voucher's currency, and its ordered quantity starts equal to
                // its quantity with nothing available. The total cost is then worked out at that
                // currency's rate, and it is zero for a zero quantity.
                mobile_PurchaseVoucher_Detail.currid = voucher_currid;
                mobile_PurchaseVoucher_Detail.order_qty = mobile_PurchaseVoucher_Detail.qty;
                mobile_PurchaseVoucher_Detail.available_qty = decimal.Zero;

                mobile_PurchaseVoucher_Detail.lc_total_amount = CalculateTotalCost(mobile_PurchaseVoucher_Detail,
                    Functions.GetCurrencyRate(voucher_currid));

                mobile_PurchaseVoucherDetails = mobile_PurchaseVoucherDetails.Add(mobile_PurchaseVoucher_Detail);
            }

            return mobile_PurchaseVoucherDetails;
        }

        #endregion

    }
}
