using System;
using Model;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>
    /// Model.functions rules that RalriVio's sale, purchase and user managers rest on.
    /// </summary>
    public class ModelTests
    {
        [Theory]
        // qty 2 × price 50 = 100, discount 10 %, promotion 5
        [InlineData("P", 5, 0, 1, 85)]      // both percentages at once
        [InlineData("P+", 5, 0, 1, 85.5)]   // one after the other
        [InlineData("A", 5, 0, 1, 81)]      // amount off each unit, then the percentage
        [InlineData("FQ", 5, 0, 1, 90)]     // other types: discount only
        [InlineData("P", 0, 0, 1, 90)]      // no promotion value: discount only
        [InlineData("P", 5, 4, 1, 81)]      // fixed amount taken off last
        [InlineData(null, 0, 0, 2, 180)]    // price converted by the currency rate first
        public void SaleLineAmount_AppliesPromotionTypeThenFixedDiscount(string proType, double proValue, double discountAmount, double rate, double expected)
        {
            decimal amount = functions.Calculate_Line_Amount(2, 50, 10, proType, (decimal)proValue, (decimal)discountAmount, (decimal)rate);
            Assert.Equal((decimal)expected, amount);
        }

        [Fact]
        public void PurchaseLineAndTax_CompoundDiscountsAndSplitTax()
        {
            Assert.Equal(170m, functions.Calculate_Line_Amount_Purchase(10, 20, 10, 5, 1, 2));
            Assert.Equal(33.33m, functions.Calculate_Line_Amount_Purchase(1, 100, 0, 0, 66.666m, 2));
            Assert.Equal(10m, Math.Round(functions.Calculate_SaleTaxAmount(true, 110, 10), 10));
            Assert.Equal(10m, functions.Calculate_SaleTaxAmount(false, 100, 10));
        }

        [Fact]
        public void FocPromotion_KeepsMultipliedPercentAndSkipsLineWithoutItem()
        {
            Guid branch = Guid.NewGuid(), widget = Guid.NewGuid();
            var voucher = new sale_voucher { branchid = branch, invtype = "c" };
            voucher.sale_vouchers_details = new[] { new sale_voucher_detail { itemid = widget, qty = 2, lineamount = 200 }, new sale_voucher_detail { remark = "note" } };
            var promotions = new[]
            {
                new promotion { pro_type = "P", pro_limit = 100, discount = 10, multiply = true, promotion_branches = new[] { branch } },
                new promotion { pro_type = "P", pro_limit = 50, discount = 5, promotion_branches = new[] { branch } },
                new promotion { pro_type = "A", pro_limit = 1000, discount = 1, promotion_items = new[] { widget }, promotion_branches = new[] { branch } },
            };

            functions.Calculate_Foc_Promotion(voucher, new item[0], promotions, null, false, false, false);

            // 10 % of 200 from the highest promotion met; the lower one does not replace it.
            Assert.Equal(20m, voucher.discount_amount);
            Assert.Equal(0m, voucher.discount_percent);
        }

        [Fact]
        public void FormatsAndAccessHours()
        {
            Assert.Equal("#,##0", functions.GetCurrencyFormat(0));
            Assert.Equal("#,##0.##", functions.GetCurrencyFormat(2));
            Assert.Equal("1,234.5", string.Format("{0:" + functions.GetCurrencyFormat(2) + "}", 1234.5m));

            DateTime from = functions.HoursToDateTime(8.5m);
            Assert.Equal(DateTime.Today.AddHours(8).AddMinutes(30), from);
            Assert.Equal(DateTime.Today.AddHours(17).AddMinutes(45), functions.HoursToDateTime(17.75m));
        }
    }
}
