/*
 * Reacts to each size change of the dashboard page by setting the view model's header height for
 * phone or larger devices, then choosing between two arrangements by page width. Below 530 units,
 * the four flex layouts run as rows, the voucher frames take a bottom-only margin, and
 * fOverdueVoucher spans two grid columns. At 530 or more, the layouts run as columns, the frames
 * take side gaps, and fOverdueVoucher spans one column.
 */
using RalriVio.Views;
using System;

using RalriVio.ViewModels;

using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using RalriVio.Helpers;
using System.Xml.Schema;
using System.Net.NetworkInformation;
using Rg.Plugins.Popup.Extensions;
using System.Threading.Tasks;
using RalriVio.Globals;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    public partial class SaleCustomerDashboardPage : ContentPage
    {
        protected override async void OnSizeAllocated(double width, double height)
        {
            // Base sizing and every adjustment below run only after this 50 ms pause; because the
            // method is async void, the caller does not wait for them.
            await Task.Delay(50);
            base.OnSizeAllocated(width, height);

            // The header height is set on the view model rather than on a control, so anything
            // bound to HeaderHeight gets 135 on phones and 200 otherwise.
            if (Variables.isPhone)
            {
                this.viewModel.HeaderHeight = 135;
            }
            else
            {
                this.viewModel.HeaderHeight = 200;
            }

            // 530 is the breakpoint: a width of 400 takes this branch, and 600 takes the other.
            if (width < 530)
            {
                this.flFirstLayout.Direction =
                this.flSecondLayout.Direction =
                this.flThirdLayout.Direction =
                this.flFourthLayout.Direction = FlexDirection.Row;

                // The chained assignments give all six frames the same margin of 10 below and none
                // on the sides.
                Frame frame = this.fCreditVoucher;
                Frame frame1 = this.fOrderVoucher;
                Frame frame2 = this.fCustomerActivity;
                Frame frame3 = this.fCreditReturnVoucher;
                Thickness thickness4 = this.fCreditNote.Margin =
                                                                this.fWarranty.Margin = new Thickness(0, 0, 0, 10);
                Thickness thickness5 = frame3.Margin = thickness4;
                Thickness thickness6 = frame2.Margin = thickness5;
                Thickness thickness7 = frame1.Margin = thickness6;
                frame.Margin = thickness7;
                // fOverdueVoucher widens to two grid columns here and goes back to one in the
                // other branch.
                Grid.SetColumnSpan(this.fOverdueVoucher, 2);
            }
            else
            {
                this.flFirstLayout.Direction =
                this.flSecondLayout.Direction =
                this.flThirdLayout.Direction =
                this.flFourthLayout.Direction = FlexDirection.Column;


                // In the wide arrangement, these four frames get a gap of 5 on the right and the
                // four below get 5 on the left, each with 10 below.
                Frame frame = this.fNetAmount;
                Frame frame1 = this.fCreditReturnVoucher;
                Frame frame2 = this.fOrderVoucher;
                Frame frame3 = this.fCustomerActivity;
                Thickness thickness3 = frame3.Margin = new Thickness(0, 0, 5, 10);
                Thickness thickness4 = frame2.Margin = thickness3;
                Thickness thickness5 = frame1.Margin = thickness4;
                frame.Margin = thickness5;
                Frame frame4 = this.fCreditVoucher;
                Frame frame5 = this.fOverdueVoucher;
                Frame frame6 = this.fCreditNote;
                Frame frame7 = this.fWarranty;
                Thickness thickness9 = frame7.Margin = new Thickness(5, 0, 0, 10);
                Thickness thickness10 = frame6.Margin = thickness9;
                Thickness thickness11 = frame5.Margin = thickness10;
                frame4.Margin = thickness11;
                Grid.SetColumnSpan(this.fOverdueVoucher, 1);
            }

        }
    }
}
