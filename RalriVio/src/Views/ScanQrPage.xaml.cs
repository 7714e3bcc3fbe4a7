/*
 * Builds a scan menu whose option frames appear only for users with read permission on each
 * matching feature, packed into a two-column grid in a fixed order. Each tap handler highlights
 * its frame and makes sure camera permission is granted, asking if needed. It then navigates to
 * the voucher scanning page with a scan type letter and restores the frame's neutral background.
 */
using RalriVio.Globals;
using RalriVio.Models;
using SignaturePad.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RalriVio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanQrPage: ContentPage
    {
        public ScanQrPage()
        {
            InitializeComponent();
            // InitializeUI must follow InitializeComponent because it uses the frames and the grid
            // that the XAML creates.
            InitializeUI();
        }


        private void InitializeUI()
        {
            // Collects only the permitted frames, so hidden ones take no grid cell and the visible
            // ones pack without gaps.
            List<Frame> lstFrame = new List<Frame>();

            if (Functions.IsAccessPermission("mobileScanQrToIssueStock", Models.PermissionStatus.Read))
            {
                fSalesStockIssue.IsVisible = true;
                lstFrame.Add(fSalesStockIssue);
            }

            if (Functions.IsAccessPermission("mobileScanQrToDeliver", Models.PermissionStatus.Read))
            {
                fDeliverToGate.IsVisible = true;
                lstFrame.Add(fDeliverToGate);
            }

            if (Functions.IsAccessPermission("mobileScanQrForDeliveryOrder", Models.PermissionStatus.Read))
            {
                fProformaSalesStockIssue.IsVisible = true;
                lstFrame.Add(fProformaSalesStockIssue);
            }

            if (lstFrame.Count > 0)
            { 
                // counter is the column and count the row; with all three frames allowed they land
                // at (0,0), (1,0) and (0,1).
                int counter = 0;
                int count = 0;
                foreach (Frame item in lstFrame)
                {
                    bodyGrid.Children.Add(item, counter, count);
                    counter++;
                    if (counter == 2)
                    {
                        counter = 0;
                        count++;
                    }
                }
            }
            

        }

        async void ScanToTakeOutStock_Tapped(object sender, EventArgs e)
        {
            fSalesStockIssue.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
            // Only asks for camera access when it is not yet granted; a refusal ends the handler
            // before any navigation.
            if (!await Functions.CheckPermissionStatus<Permissions.Camera>())
            {
                if (!await Functions.RequestPermission<Permissions.Camera>())
                {
                    return;
                }
            }

            // ScanType A goes with the stock-issue frame; the other two handlers pass C and B to
            // the same page.
            await Shell.Current.GoToAsync($"ScanVoucherToDeliverPage?ScanType=A");
            // Runs once the navigation call completes, undoing the highlight set at the start of
            // the handler.
            fSalesStockIssue.BackgroundColor = Color.FromHex("#f0f0f0");
        }

        async void ScanToDeliveryOrder_Tapped(object sender, EventArgs e)
        {
            fProformaSalesStockIssue.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
            if (!await Functions.CheckPermissionStatus<Permissions.Camera>())
            {
                if (!await Functions.RequestPermission<Permissions.Camera>())
                {
                    return;
                }
            }

            await Shell.Current.GoToAsync($"ScanVoucherToDeliverPage?ScanType=C");
            fProformaSalesStockIssue.BackgroundColor = Color.FromHex("#f0f0f0");
        }

        async void ScanToDeliverGate_Tapped(object sender, EventArgs e)
        {
            fDeliverToGate.BackgroundColor = (Color)Application.Current.Resources["FrameSelectedColor"];
            if (!await Functions.CheckPermissionStatus<Permissions.Camera>())
            {
                if (!await Functions.RequestPermission<Permissions.Camera>())
                {
                    return;
                }
            }

            await Shell.Current.GoToAsync($"ScanVoucherToDeliverPage?ScanType=B");
            fDeliverToGate.BackgroundColor = Color.FromHex("#f0f0f0");
        }
    }
}
