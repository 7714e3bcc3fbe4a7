/*
 * Lays out the sale customer detail page's grid whenever the page is resized, choosing a phone or
 * tablet arrangement by setting row heights, column widths and the bound label visibility flags.
 * The Type code decides which amount and balance columns stay visible. On tablets the allocated
 * width also decides where the date is shown.
 */
using RalriVio.Models;
using RalriVio.Services;
using RalriVio.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardDetailPage : ContentPage
    {
        enum StockRemainingType
        {
            Receivable,
            Payable,
        }
        protected override async void OnSizeAllocated(double width, double height)
        {
            // Being async void, the override hands control back to the layout system at this
            // await, so the base sizing and every change below run only after the 50 ms delay.
            await Task.Delay(50);
            base.OnSizeAllocated(width, height);
            if (Globals.Variables.isPhone)
            {
                // A row height of zero hides that row.
                item_rowd.Height = barcode_rowd.Height = 0;
                daterow.Height = 0;
                rowd.Height = GridLength.Auto;

                // Star widths split the remaining space proportionally, so each 2* column gets
                // twice the width of a 1* column.
                nocold.Width = cn_multicold.Width = ld_multicold_mobile.Width  = new GridLength(2, GridUnitType.Star);
                datecold.Width = new GridLength(1, GridUnitType.Star);
                multi_cold.Width =new GridLength(1, GridUnitType.Star);
                cold.Width = cn_vnocold.Width = ld_multicold_tablet.Width =  0;

                // A Type that matches none of these three checks leaves amt_cold, bal_cold and the
                // amount and balance flags as they were before this call.
                if (Type == "s" || Type == "r" || Type == "os" || Type == "rd" || Type == "bds")
                {
                    amt_cold.Width = new GridLength(1, GridUnitType.Star);
                    bal_cold.Width = new GridLength(1, GridUnitType.Star);
                    IsVisibleAmtLabel = true;
                    IsVisibleBalanceLabel = true;
                }
                if (Type == "sd" || Type == "o" || Type == "od")
                {
                    amt_cold.Width = new GridLength(1, GridUnitType.Star);
                    bal_cold.Width = 0;
                    IsVisibleAmtLabel = true;
                    IsVisibleBalanceLabel = false;
                }
                if (Type == "csd")
                {
                    amt_cold.Width = 0;
                    bal_cold.Width = new GridLength(1, GridUnitType.Star);
                    IsVisibleAmtLabel = false;
                    IsVisibleBalanceLabel = true;
                }

                IsVisibleTabletLabel = false;
                IsVisibleMobileLabel = true;

            }
            else
            {
                rowd.Height =  0;
                item_rowd.Height = barcode_rowd.Height = GridLength.Auto;
                nocold.Width = new GridLength(1, GridUnitType.Star);
                cn_vnocold.Width = ld_multicold_tablet.Width  = new GridLength(2, GridUnitType.Star);
                cn_multicold.Width = ld_multicold_mobile.Width =  multi_cold.Width = 0;
                // The tablet layout first shows every amount and balance column, and the check
                // below narrows it afterwards.
                amt_cold.Width = bal_cold.Width = cold.Width = new GridLength(1, GridUnitType.Star);

                IsVisibleAmtLabel = true;
                IsVisibleBalanceLabel = true;
                IsVisibleTabletLabel = true;
                IsVisibleMobileLabel = false;

                if (Type == "o" || Type == "od")
                {
                    cold.Width = 0;
                    bal_cold.Width = 0;
                    IsVisibleTabletLabel = false;
                    IsVisibleBalanceLabel = false;
                }
              
                // For example, at width 768 the date moves to its own row and the date column
                // collapses, while at 1024 that row is hidden and the column is fixed at 130
                // units.
                if (width <= 768)
                {
                    daterow.Height = GridLength.Auto;
                    datecold.Width = 0;
                }
                else
                {
                    daterow.Height = 0;
                    datecold.Width = 130;
                }
            }

        }
    }
}
