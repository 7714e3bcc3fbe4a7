/*
 * Static helpers for a sales and purchasing model. The core is voucher pricing:
 * Calculate_Line_Amount prices one sale line, and Calculate_Foc_Promotion rebuilds a sale
 * voucher's detail list in place. That method adds free-of-charge lines from item-level and
 * voucher-level promotions, uses CopyObject to clone the line that earned them, and writes the
 * voucher's discount amount and percent. Purchase cost and tax helpers sit beside it, with JSON,
 * date, random-string, formatting and lookup helpers. The lookups read static tables on
 * `variables`; nothing else is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Globalization;


namespace Model
{
    public class functions
    {


        /// <summary>
        /// Converts the price by the exchange rate, applies the promotion and line discount, then
        /// subtracts the flat discount_amount; the result is not rounded. With qty 2, price 10,
        /// rate 1 and discount 10: "P" with pro_value 5 gives 20 - 15% = 17, "P+" gives 20 → 18 →
        /// 17.1, and "A" with pro_value 3 gives 2*(10-3)=14 → 12.6. Any other pro_type, or
        /// pro_value &lt;= 0, applies the discount only.
        /// </summary>
        public static decimal Calculate_Line_Amount(decimal qty, decimal price, decimal discount, string pro_type, decimal pro_value, decimal discount_amount,decimal exchangeRateOnPriceCurrency)
        {
            decimal amount = 0;
            // Conversion happens first, so an "A" pro_value is subtracted from the converted
            // price, in the converted currency.
            price *= exchangeRateOnPriceCurrency;
            amount = qty * price;
            if (!string.IsNullOrWhiteSpace(pro_type) & pro_value > 0)
            {
                // "P" adds both percentages and takes them once off the gross; "P+" below takes
                // them in turn, so the second acts on the already reduced amount.
                if (pro_type == "P") amount -= amount / 100.0m * (discount + pro_value);
                else if(pro_type == "P+"){
                    amount-= amount / 100.0m * discount;
                    amount-= amount / 100.0m * pro_value;
                }
                else if (pro_type == "A")
                {
                    amount = qty * (price - pro_value);
                    amount -= amount / 100.0m * discount;
                }
                else amount -= amount / 100.0m * discount;
            }
            else amount -= amount / 100 * discount;

            // The flat amount is applied after every percentage, so it is never scaled by a
            // discount.
            amount = amount - discount_amount;

            return amount;
        }

        /// <summary>
        /// Mutates the voucher: replaces its details and sets discount_amount and discount_percent.
        /// nopromotion only drops voucher-level promotions; item-level free-quantity lines are
        /// skipped when noipromotion or focManualInput is set. With focManualInput the FOC lines
        /// already entered are kept and no voucher-level FQ lines are generated.
        /// </summary>
        public static void Calculate_Foc_Promotion(sale_voucher voucher, item[] items, promotion[] activePromotion, promotion2_item[] activePromotion2Items, bool nopromotion, bool noipromotion, bool focManualInput)
        {
            // Vouchers with invtype "r" are left completely untouched, discounts included.
            if (voucher.invtype == "r") return;
            if (nopromotion) activePromotion = null; //not apply promotions even if promotion happens

            // ToDictionary throws on a repeated itemid, so items must be unique by itemid.
            Dictionary<Guid, item> itemLookup = items.ToDictionary(i => i.itemid, i => i);

            if (activePromotion != null)
            {
                if (activePromotion.Length > 0)
                {
                    // Keeps promotions for this branch, highest pro_limit first, so the "P" branch
                    // below settles on the highest threshold the voucher reaches.
                    activePromotion = activePromotion.Where(ap => ap.promotion_branches.Contains(voucher.branchid)).OrderByDescending(ap => ap.pro_limit).ToArray();
                }
            }
            if (activePromotion2Items != null)
            {
                // Largest buyqty first, so the first rule the quantity reaches is the one used
                // (see the break below).
                if (activePromotion2Items.Length > 0) activePromotion2Items = activePromotion2Items.OrderByDescending(ap => ap.buyqty).ToArray();
            }

            //posted_expiry
            var expireTags = voucher.sale_vouchers_details
                                    .Where(d => d.foc && !d.servicefocid.HasValue && d.sale_vouchers_detail_expires.Length > 0)
                                    .Select(d => new { d.itemid, d.sale_vouchers_detail_expires })
                                    .ToList();

            // FOC lines tied to a service are set aside and re-appended unchanged at the end, so
            // they are never regenerated or counted by promotions.
            var servicefocs = voucher.sale_vouchers_details.Where(d => d.foc && d.servicefocid.HasValue);
            List<sale_voucher_detail> det = new List<sale_voucher_detail>();
            // In manual mode existing FOC lines stay; otherwise they are dropped and regenerated,
            // with their expiry tags captured above for re-attaching later.
            if (focManualInput) det.AddRange(voucher.sale_vouchers_details.Except(servicefocs));
            else det.AddRange(voucher.sale_vouchers_details.Where(d => !d.foc).ToArray().Except(servicefocs));

            // Numbers the working list from 1 and clears the flags that stop a line being used
            // twice by promotions.
            foreach (sale_voucher_detail d in det) { d.detailno = det.IndexOf(d) + 1; d.pro_calculated = false; } //reset pro_calculated based on personal setting promotion

            int index = 0;
            bool recalculate = true;
            // Each inserted FOC line changes the list, so the scan breaks out and restarts from
            // the same position; the loop ends after a pass that inserts nothing.
            while (recalculate)
            {
                recalculate = false;
                //reset detailno
                for (int i = 0; i <= det.Count - 1; i++) det[i].detailno = i + 1;
                //2.1) not including foc calculate **
                if (!noipromotion && !focManualInput) // No individual promotion case only calculates amount promotion 
                {
                    for (int i = index; i <= det.Count - 1; i++)
                    {
                        sale_voucher_detail detail = det[i];

                        // Lines already claimed are skipped; inserting a FOC line claims every
                        // line of its item, which ends the repeat.
                        if ((detail.itemid == null) || detail.pro_calculated || detail.foc) continue;

                        // Quantity is summed over every paying line of the item, so split lines
                        // count together: 3 + 4 with buyqty 5 gives floor(7/5) = 1.
                        var qty = det.FindAll(w => w.itemid == detail.itemid && !w.foc).Sum(s => s.qty);
                        item fqItem = null;
                        decimal fqRule = 0;
                        decimal fq_give_qty = 0;

                        if (activePromotion2Items != null)
                        {
                            // Only "FQ" rules with a give item present in items are used. With
                            // rules buyqty 10/giveqty 3 and buyqty 5/giveqty 1, a qty of 12 hits
                            // the first: floor(12/10)=1, so 3 free.
                            var sp_Item = activePromotion2Items.Where(itm => itm.buyitemid == detail.itemid && itm.pro_type == "FQ"); //only allow FQ promotion & (QTY >= buyqty)
                            foreach (var spItem in sp_Item)
                            {
                                if (spItem.giveitemid != null && spItem.buyqty > 0 && spItem.giveqty > 0)
                                {
                                    if (itemLookup.TryGetValue(spItem.giveitemid.Value, out fqItem)) //check same foc item 
                                    {
                                        fqRule = Math.Floor(qty / spItem.buyqty);
                                        if (fqRule > 0)
                                        {
                                            fq_give_qty = spItem.giveqty;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Falls back to the item's own FQ setting: pro_value is the buy count and
                        // one unit of fqitemid is given per full multiple, so pro_value 3 and qty
                        // 7 give 2.
                        if (fqRule == 0)
                        {
                            //check item has FQ promotion
                            if (!itemLookup.TryGetValue(detail.itemid.Value, out item item)) continue;
                            if (item.pro_type == null) continue;
                            if (!item.has_pro || item.pro_type == null || item.pro_value <= 0 || !item.pro_type.Equals("FQ") || !item.fqitemid.HasValue) continue;
                            if (!itemLookup.TryGetValue(item.fqitemid.Value, out fqItem)) continue;
                           
                            fqRule = Math.Floor(qty / item.pro_value);
                            fq_give_qty = 1;
                        }

                        //add new foc item
                        if (fqRule > 0 && fqItem != null)
                        {
                            sale_voucher_detail new_detail = new sale_voucher_detail();
                            // The clone keeps the paying line's other matching properties; the
                            // fields below replace its identity and zero its money.
                            CopyObject(detail, new_detail);

                            // CopyObject copies array references, so fresh arrays keep the FOC
                            // line from sharing the source line's expiry and product-code arrays.
                            new_detail.sale_vouchers_detail_expires = new sale_voucher_detail_expire[] { };
                            new_detail.sale_vouchers_detail_product_codess = new sale_voucher_detail_product_code[] { };
                            new_detail.itemid = fqItem.itemid;
                            new_detail.item_name = fqItem.item_name;
                            new_detail.item_code = fqItem.item_code;
                            new_detail.barcode = fqItem.barcode;
                            new_detail.color = fqItem.color;
                            new_detail.size = fqItem.size;

                            new_detail.tax = 0;
                            new_detail.price = 0;
                            new_detail.discount = 0;
                            new_detail.dis_plus = 0;
                            new_detail.lineamount = 0;
                            new_detail.pro_type = "";
                            new_detail.qty = fqRule * fq_give_qty;
                            new_detail.foc = true;
                            int max_index = -1;

                            // Every line of the item is claimed here, including ones the scan has
                            // not reached, and max_index becomes the highest detailno among them.
                            foreach (var w in det.FindAll(w => w.itemid == detail.itemid))
                            {
                                w.pro_calculated = true;
                                if (w.detailno > max_index) max_index = w.detailno;
                            }
                            new_detail.detailno = max_index + 1;

                            // detailno is 1-based, so list position max_index sits right after the
                            // item's last line: lines numbered 2 and 4 put the new line at
                            // position 4, after the line numbered 4.
                            det.Insert(max_index, new_detail);
                            // Resumes at the same position; that line is now claimed and is
                            // skipped.
                            index = i;
                            recalculate = true;
                            break;
                        }


                    }
                }
            }
            // Final 1-based renumbering after all item-level insertions.
            for (int i = 0; i <= det.Count - 1; i++) det[i].detailno = i + 1;
            //3) calculate promotion by sale_voucher self.pro detects multiply or not, Select member to apply promotion member 
            decimal total_amt = voucher.sale_vouchers_details.Sum(d => d.lineamount);
            // Flat discount total from "A" promotions, plus percourt_per at the end.
            decimal discount_amt = 0;
            // Voucher percentage, set only by the first qualifying "P" promotion with multiply
            // off.
            decimal discount_per = 0;
            // Money value from a qualifying "P" promotion with multiply on, added to discount_amt
            // once after the loop.
            decimal percourt_per = 0;

            // Voucher-level FQ promotions that qualified, paired with the line total that
            // qualified them; they become FOC lines after the loop.
            List<(promotion, decimal)> fq_has_promotions = new(); //FQ PROMOTION ONLY .....


            if (activePromotion != null)
            {
                //check promotion item count and total_amt
                foreach (promotion promotion in activePromotion)
                {
                    // "P" sums the incoming voucher lines, not det, since the voucher array is
                    // only replaced at the end. Once either value is non-zero, later "P"
                    // promotions are ignored. With multiply on, a total of 50000 at 5 gives
                    // percourt_per 2500.
                    if (promotion.pro_type == "P")
                    {
                        if (discount_per == 0 && percourt_per == 0)
                        {
                            if (promotion.promotion_items.Length != 0)
                            {
                                total_amt = voucher.sale_vouchers_details
                                .Where(vd => vd.itemid.HasValue && promotion.promotion_items.Contains(Guid.Parse(vd.itemid?.ToString()))) //multiple items
                                .Sum(d => d.lineamount);
                            }
                            else total_amt = voucher.sale_vouchers_details.Sum(d => d.lineamount);

                            // The threshold is inclusive.
                            if (total_amt >= promotion.pro_limit)
                            {
                                if (!promotion.multiply)
                                {
                                    discount_per = promotion.discount; //if multiple = false
                                    percourt_per = 0;
                                }
                                else if (percourt_per == 0)
                                {
                                    percourt_per = total_amt / 100.0m * promotion.discount;  //(%) 
                                }
                            }
                        }

                    }
                    else
                    {
                        // Other types count only unclaimed det lines of the listed items, so a
                        // line claimed earlier (including by an item-level FQ line) is not counted
                        // again.
                        decimal pro_total = det.FindAll(d1 => !d1.pro_calculated && d1.itemid.HasValue && promotion.promotion_items.Contains(d1.itemid.Value))
                                                    .Sum(d2 => d2.lineamount);

                        if (pro_total > 0 && pro_total >= promotion.pro_limit)
                        {
                            if (promotion.pro_type == "A")
                            {
                                if (promotion.multiply)
                                {
                                    total_amt = voucher.sale_vouchers_details
                                    .Where(vd => vd.itemid.HasValue && promotion.promotion_items.Contains(Guid.Parse(vd.itemid?.ToString()))) //multiple items
                                    .Sum(d => d.lineamount);

                                    // Counts whole multiples by integer division over all voucher
                                    // lines of the items: 25000 with limit 10000 and discount 500
                                    // gives 2, so 1000 is added.
                                    int pro_count = (int)total_amt / (int)promotion.pro_limit;    //multiple ok then count 
                                    discount_amt += promotion.discount * pro_count;
                                }
                                else discount_amt += promotion.discount;
                            }
                            else if (promotion.pro_type == "FQ")
                            {
                                if (promotion.fqitemid.HasValue && !focManualInput)
                                {
                                    // Queued only when the promotion names a free item and FOC is
                                    // not entered manually.
                                    fq_has_promotions.Add((promotion, pro_total));
                                }
                            }
                            // Qualifying lines are claimed so lower-threshold promotions after
                            // this one skip them; in manual mode nothing is claimed.
                            if (!focManualInput)
                            {
                                foreach (sale_voucher_detail d3 in det.FindAll(d1 => !d1.pro_calculated && d1.itemid.HasValue && promotion.promotion_items.Contains(d1.itemid.Value))) d3.pro_calculated = true;
                            }
                        }
                    }
                }
                // The multiply "P" value is added once, after all promotions.
                discount_amt += percourt_per;
            }

            //3.2) add FQ item
            if (fq_has_promotions.Count > 0)
            {
                foreach (var fq in fq_has_promotions)
                {
                    if (!fq.Item1.fqitemid.HasValue) continue;
                    if (itemLookup.TryGetValue(fq.Item1.fqitemid.Value, out item item))
                    {
                        sale_voucher_detail detailitem = new sale_voucher_detail();
                        // Voucher-level FOC lines go after the highest current detailno.
                        if (det.Count > 0) detailitem.detailno = det.Max(d => d.detailno) + 1;
                        else detailitem.detailno = 1;
                        detailitem.foc = true;
                        detailitem.itemid = item.itemid;
                        detailitem.item_code = item.item_code;
                        detailitem.item_name = item.item_name;
                        detailitem.barcode = item.barcode;
                        detailitem.color = item.color;
                        detailitem.size = item.size;
                        // A missing fq_qty is set to 0 on the caller's promotion object itself,
                        // which makes the generated quantity 0.
                        if (!fq.Item1.fq_qty.HasValue) fq.Item1.fq_qty = 0;
                        // pro_total 35000, pro_limit 10000 and fq_qty 2 give floor(3.5)*2 = 6 free
                        // units.
                        decimal pro_count = Math.Floor(fq.Item2 / fq.Item1.pro_limit);   //if the sum of each item is greater than pro_limit.
                        detailitem.qty = pro_count * fq.Item1.fq_qty.Value;
                        detailitem.warehouseid = voucher.warehouseid;
                        det.Add(detailitem);
                    }
                }
            }
            // Service FOC lines keep their old detailno, so ordering by detailno places them among
            // the rest before everything is renumbered from 1.
            if (servicefocs.Any())
            {
                det.AddRange(servicefocs);
                int tmpIdx = 0;
                foreach(var item in det.OrderBy(d => d.detailno))
                {
                    item.detailno = ++tmpIdx;
                }
            }
            //posted_expiry
            if (expireTags.Any())
            {
                // Each captured expiry set goes to one regenerated FOC line of the same item whose
                // qty equals the set's total qty; used sets are removed so none is attached twice.
                foreach(var detail in det.Where(d => d.foc))
                {
                    if (detail.sale_vouchers_detail_expires?.Length > 0) continue;
                    var tag = expireTags.Find(i => i.itemid == detail.itemid && detail.qty == i.sale_vouchers_detail_expires.Sum(e => e.qty));
                    if (tag == null) continue;
                    detail.sale_vouchers_detail_expires = tag.sale_vouchers_detail_expires;
                    expireTags.Remove(tag);
                }
            }

            //4) assign newly added promotion to sale_voucher details
            voucher.sale_vouchers_details = det.ToArray();
            // Always overwritten; with no qualifying promotions both become 0.
            voucher.discount_amount = discount_amt;
            voucher.discount_percent = discount_per;
        }

        /// <summary>
        /// Successive percentages, then the flat amount, then Math.Round's default to-even
        /// rounding: qty 10 at 100 with 10% and 5% gives 1000 → 900 → 855.
        /// </summary>
        public static decimal Calculate_Line_Amount_Purchase(decimal p_qty, decimal p_price, decimal p_discount, decimal p_discountPlus, decimal p_discount_amount, int decimalPlaces)
        {
            decimal amount = p_qty * p_price;
            if (p_discount > 0) amount -= amount / 100 * p_discount;
            if (p_discountPlus > 0) amount -= amount / 100 * p_discountPlus;
            amount -= p_discount_amount;
            return Math.Round(amount, decimalPlaces);
        }

        public static decimal GetTotalCostOfPurchaseDetail(purchase_voucher_detail detail, decimal curr_rate)
        {
            // totalcharges is added as-is, while lineamount and transport_cost1 are converted by
            // curr_rate.
            return detail.totalcharges + (detail.lineamount + detail.transport_cost1) * curr_rate;
        }

        public static decimal Calculate_MMKCost_Purchase(purchase_voucher_detail detail, decimal curr_rate)
        {
            // A zero qty returns 0 before the division by qty below.
            if (detail.qty == 0) return 0;
            // These charges are added as-is, without curr_rate.
            decimal cost = detail.transport_cost2 + detail.duty_cost + detail.other_cost + detail.license + detail.bank + detail.clearing + detail.labour + detail.loading + detail.commercial + detail.income;

            //Include Foc Qty
            cost += (detail.lineamount / detail.qty + detail.transport_cost1) * curr_rate;

            // Rounded to 4 places with midpoint values going away from zero.
            return Math.Round(cost, 4, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Inclusive extracts the tax already in the total: 1100 at 10 gives 1100 - 1000 = 100.
        /// Exclusive adds on top: 1000 at 10 gives 100.
        /// </summary>
        public static decimal Calculate_SaleTaxAmount(bool tax_inclusive, decimal total_amt, decimal tax_per)
        {
            decimal tax_percent = tax_per / 100;

            if (tax_inclusive)
                return total_amt - ((total_amt) / (1 + tax_percent));
            else
                return (total_amt * tax_percent);
        }

        //--------copy source to destinaion --- all properties must be same name and same type
        public static void CopyObject(object source, object destination)
        {
            // Public instance properties only; reference-type values such as arrays are shared,
            // not duplicated.
            if (source == null || destination == null)
                return;

            PropertyInfo[] sourceProperties = source.GetType().GetProperties();
            PropertyInfo[] destinationProperties = destination.GetType().GetProperties();

            foreach (PropertyInfo sourceProperty in sourceProperties)
            {
                if (!sourceProperty.CanRead)
                {
                    continue;
                }

                // A property is copied only if the destination has one with the same name and
                // exactly the same type; otherwise it is silently skipped.
                PropertyInfo destinationProperty = destinationProperties
                    .FirstOrDefault(p => p.Name == sourceProperty.Name && p.PropertyType == sourceProperty.PropertyType);

                if (destinationProperty != null)
                {
                    if (!destinationProperty.CanWrite)
                    {
                        continue;
                    }
                    destinationProperty.SetValue(destination, sourceProperty.GetValue(source));
                }
            }
        }
        /// <summary>
        /// Lazy and inclusive of both end dates with times dropped; yields nothing when from is
        /// after to.
        /// </summary>
        public static IEnumerable<DateTime> EachDay(DateTime from, DateTime to)
        {
            for (var day = from.Date; day.Date <= to.Date; day = day.AddDays(1).Date)
                yield return day;
        }

        public static object Deserialize(object value, Type type) {
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };
            // The value's ToString() must yield JSON, such as a string or a JsonElement; property
            // names match case-insensitively.
            return JsonSerializer.Deserialize(value.ToString(), type, options);
        }


        public static T Deserialize<T>(object value)
        {
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };
            return JsonSerializer.Deserialize<T>(value.ToString(), options);
        }

        public static string Serialize(object value)
        {
            return JsonSerializer.Serialize(value, new JsonSerializerOptions
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, //Using this to not encode jsonstring like +
                WriteIndented = false //To unindent(minify) JSON string
            });
        }


        /// <summary>
        /// Only checks the outer brackets, not that the JSON is valid; input must not be null.
        /// </summary>
        public static bool IsJsonString(string input)
        {

            input = input.Trim();

            return (input.StartsWith("{") && input.EndsWith("}")) || (input.StartsWith("[") && input.EndsWith("]"));
        }


        public static T CloneObj<T>(T obj)
        {
            // Deep copy by a JSON round trip, so only members System.Text.Json serializes survive.
            return Deserialize<T>(JsonSerializer.Serialize(obj));
        }


        public static string GenerateOTP()
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                var bytes = new byte[4];
                rng.GetBytes(bytes);
                // Four random bytes as an unsigned integer, reduced modulo 999999 and left-padded
                // to six digits.
                return (BitConverter.ToUInt32(bytes, 0) % 999999).ToString("000000");
            }

        }

        public static string GenerateRandomString(int length)
        {
            // Each character is drawn from the 62 letters and digits below.
            var random = new Random();
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var sb = new StringBuilder(length);

            for (int i = 0; i < length; i++)
            {
                sb.Append(chars[random.Next(chars.Length)]);
            }
            return sb.ToString();
        }

        public static DateTime GetEndOfDay(DateTime date)
        {
            // Same date at 23:59:59 with zero milliseconds; the Kind is Unspecified.
            return new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
        }

        public static string GetCustomerRefIdFromMobile(string mobile)
        {
            //slice up to 20 characters.
            string customerId = mobile;
            // Keeps at most the first 20 characters; shorter input comes back whole.
            return new String(customerId.Take(20).ToArray());
        }

        /// <summary>
        /// Optional decimal digits: 2 gives "#,##0.##", so trailing zeros are not shown; 0 gives
        /// "#,##0".
        /// </summary>
        public static string GetCurrencyFormat(int decimal_places)
        {
            string currencyFormat = "#,##0";

            string Places = "";
            for (int c = 0; c < decimal_places; c++)
                Places += "#";
            if (Places.Length > 0) currencyFormat += "." + Places;

            return currencyFormat;
        }


        /// <summary>
        /// Whole hours plus the fraction as truncated minutes on today's date: 1.5 becomes "1:30",
        /// so today at 01:30.
        /// </summary>
        public static DateTime HoursToDateTime(decimal hours)
        {
            long h = (long)hours;
            decimal m = hours - h;
            var time = TimeSpan.Parse(h.ToString() + ":" + ((long)(m * 60)).ToString());

            var dt = DateTime.Now;
            return new DateTime(dt.Year, dt.Month, dt.Day, time.Hours, time.Minutes, time.Seconds);
        }


        public static DateTime? ParseDateTimeExact(string dateString, string format)
        {
            DateTime? dateTime = null;
            try
            {
                // Needs an exact match to format in the invariant culture; any mismatch gives
                // null.
                if (DateTime.TryParseExact(dateString, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                {
                    dateTime = dt;
                }
            }
            catch
            {
            }
            return dateTime;
        }

        public static Guid GetVocherIdFromUrl(string url)
        {
            // Decodes, drops the query string and parses the file name without its extension as a
            // Guid: ".../<guid>.pdf?x=1" gives that Guid; anything else gives Guid.Empty.
            string decodedUrl = System.Web.HttpUtility.UrlDecode(url);
            string splitFirst = decodedUrl.Split(new char[] { '?' }).FirstOrDefault();
            string fileName = System.IO.Path.GetFileNameWithoutExtension(splitFirst);
            Guid id;
            if (Guid.TryParse(fileName, out id)) return id; else return Guid.Empty;
        }



        //--expense_journal_master
        public static string[] GetJournalTypeByExpenseType(string type)
        {
            // Expense type name → matching ids → journal types whose typeofgroup is one of those
            // ids.
            string[] _ids = variables._default_expense_type.Where(et=> et.name == type).Select(s=>s.id).ToArray();
            return variables._default_expense_journal_type.Where(ejt=>_ids.Contains(ejt.typeofgroup)).Select(ejt=>ejt.journaltype).ToArray();
        }

        public static string[] GetJournalType(string account_type)
        {
            // Maps the account type id to its name, then matches that name against typeofgroup.
            string[] _type = variables._default_account_type.Where(at=>at.id == account_type).Select(at => at.name).ToArray();
            return variables._default_expense_journal_type.Where(ejt => _type.Contains(ejt.typeofgroup)).Select(ejt => ejt.journaltype).ToArray();
        }

        public static string GetExpenseType(string[] journal_types)
        {
            // Joins journal types to expense types by group id and returns the first expense type
            // name with any given journal type, or null if none matches.
            return variables._default_expense_journal_type.Join(variables._default_expense_type, ejt=>ejt.typeofgroup, et=>et.id, (ejt, et)=> new { ejt, et })
                        .Where(d=>journal_types.Any(typ => typ == d.ejt.journaltype)).Select(d => d.et.name).FirstOrDefault();
        }

        public static int GetObraLinCurrencyCode(string currid)
        {
            // "USD" → 2, "MMK" → 1; any other id throws.
            if (currid == "USD") return 2;
            else if (currid == "MMK") return 1;
            else throw new Exception("Can't find related currency code.");
        }

        /// <summary>
        /// Haversine great-circle distance using the mean Earth radius in metres, so the result is
        /// metres rounded to decimalPlaces (one by default).
        /// </summary>
        public static double CalculateDistance(double originLatitude, double originLongitude, double destinationLatitude, double destinationLongitude, int decimalPlaces=1)
        {
            const double R = 6371e3; // metres
            double radOriginLatitude = originLatitude * Math.PI / 180d;
            double radOriginLongitude = originLongitude * Math.PI / 180d;
            double radDestinationLatitude = destinationLatitude * Math.PI / 180d;
            double radDeltaLongitude = destinationLongitude * Math.PI / 180d - radOriginLongitude;

            double s = Math.Pow(Math.Sin((radDestinationLatitude - radOriginLatitude) / 2d), 2d) +
                Math.Cos(radOriginLatitude) * Math.Cos(radDestinationLatitude) * Math.Pow(Math.Sin(radDeltaLongitude / 2d),2d);
            return Math.Round(R * (2d * Math.Atan2(Math.Sqrt(s), Math.Sqrt(1d - s))),decimalPlaces);
        }

        public static bool IsSimpleType(Type type)
        {
            // A Nullable<T> is judged by its underlying T.
            var underlyingType = Nullable.GetUnderlyingType(type) ?? type;
            return underlyingType.IsPrimitive
              || underlyingType.IsEnum
              || underlyingType.Equals(typeof(String))
              || underlyingType.Equals(typeof(decimal))
              || underlyingType.Equals(typeof(Guid))
              || underlyingType.Equals(typeof(DateTime));
        }

        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // UTF-8 bytes to Base64; Base64Decode reverses it and throws on malformed Base64.
            return Convert.ToBase64String(plainTextBytes);
        }
        public static string Base64Decode(string base64EncodedData)
        {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }
        
        public static string AddOrdinal(int num)
        {
            // Zero and negatives get no suffix.
            if (num <= 0) return num.ToString();

            // 11, 12 and 13 (also 111, 212, …) take "th" before the last digit is checked, so 21
            // gives "21st" but 112 gives "112th".
            switch (num % 100)
            {
                case 11:
                case 12:
                case 13:
                    return num + "th";
            }

            switch (num % 10)
            {
                case 1:
                    return num + "st";
                case 2:
                    return num + "nd";
                case 3:
                    return num + "rd";
                default:
                    return num + "th";
            }
        }

        public static bool IsPaymentDuplicated(sale_voucher param)
        {
            // Rows without a cash_receive_id are ignored; a duplicate is two or more rows with the
            // same voucherid and cash_receive_id.
            if(param.sale_vouchers_cashreceives == null || param.sale_vouchers_cashreceives.Any() == false) return false;
            return param.sale_vouchers_cashreceives
                .Where(r=>r.cash_receive_id.HasValue) //only if pay with CR
                .GroupBy(r => new { r.voucherid, r.cash_receive_id })
                .Any(g => g.Count() > 1);
        }

        /// <summary>
        /// Builds the line's discount label: discount 5, dis_plus 2, pro_type "P" gives "5.00% +
        /// 2.00 " plus the type's name; "A" shows dis_plus as a plain amount. FOC replaces both
        /// parts, but discount_amount is still appended after a comma.
        /// </summary>
        public static string GetSaleVoucherDiscountType(bool isFoc, decimal discount,decimal dis_plus, string pro_type, decimal discount_amount=0, bool isShowDisDecimal=true)
        {
            var lineDiscount = "";
            string decimalDisplay = "N2";
            if (!isShowDisDecimal) decimalDisplay = "N0";

            if (isFoc)
                lineDiscount = "FOC";
            else
            {
                if (discount > 0) lineDiscount = discount.ToString(decimalDisplay) + "%";
                if (dis_plus > 0)
                {
                    // The name comes from the promotion type table; an unknown pro_type leaves it
                    // empty.
                    var promoType = variables._default_item_promotion_type.Where(id => id.id == pro_type).FirstOrDefault()?.name ?? "";
                    if (pro_type == "A")
                        promoType = dis_plus.ToString("N0");
                    else if (pro_type == "P" || pro_type == "P+")
                        promoType = dis_plus.ToString(decimalDisplay) + " " + promoType;
                    lineDiscount = string.IsNullOrEmpty(lineDiscount) ? promoType : lineDiscount + " + " + promoType;
                }

            }

            if (discount_amount > 0) lineDiscount = string.IsNullOrEmpty(lineDiscount) ? discount_amount.ToString("N0") : lineDiscount + ", " + discount_amount.ToString("N0");
            return lineDiscount;
        }

        public static bool IsGreaterThanNewDirtyat(DateTime new_dirtyat, DateTime old_dirtyat)
        {
            // True only when old_dirtyat is more than one second later than new_dirtyat.
            if ((old_dirtyat - new_dirtyat).TotalSeconds > 1) return true;
            else return false;
        }
    }
}
