/*
 * Prints receipt images to Bluetooth or Wi-Fi printers, chosen by the shared printer_type setting,
 * and sends PDFs to the Android print framework. Each printer path decodes the image at full size,
 * gets the shared driver instance, connects to the given address, and sends either the image or a
 * short test page, always ending with the shared cut command. When a write fails with a broken
 * connection, the path reconnects once and resends; other failures either return false or
 * propagate to the caller. PrintPdf completes its task when the print adapter reports it has
 * finished.
 */
using Android.Bluetooth;
using Android.Graphics;
using Android.Net;
using Android.Print;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using RalriVio.Droid.Helpers;
using RalriVio.Globals;
using RalriVio.Models;
using RalriVio.Resources;
using RalriVio.Services;
using Java.IO;
using Java.Net;
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.PrintService))]
namespace RalriVio.Droid.Services
{
    public class PrintService : IPrintService
    {
        public IList<BDevice> GetPairedDeviceList()
        {
            BluetoothManager bluetoothManager = Android.App.Application.Context.GetSystemService(Android.App.Application.BluetoothService) as BluetoothManager;

            // If the adapter is null, the null-conditional select leaves ls null, so the caller
            // gets null instead of an empty list.
            using (BluetoothAdapter mBluetoothAdapter = bluetoothManager.Adapter)
            {
                List<BDevice> ls = mBluetoothAdapter?.BondedDevices.Select(d =>
                new BDevice
                {
                    Name = d.Name,
                    Address = d.Address
                }).ToList();
                return ls;
            }
        }

        public bool Print(string address, string imagePath, bool isPrintTest = false)
        {
            // Only "Bluetooth" and "Wifi" are handled; any other printer type prints nothing and
            // returns false.
            if (Variables.PrinterSettings.printer_type == "Bluetooth")
            {
                return BluetoothPrint(address, imagePath, isPrintTest);
            }
            else if (Variables.PrinterSettings.printer_type == "Wifi")
            {
                return WifiPrint(address, imagePath, isPrintTest);
            }
            return false;
        }

        public bool BluetoothPrint(string address, string imagePath, bool isPrintTest = false)
        {
            BluetoothManager bluetoothManager = Android.App.Application.Context.GetSystemService(Android.App.Application.BluetoothService) as BluetoothManager;

            BluetoothAdapter bluetoothAdapter = bluetoothManager.Adapter;

            // Both adapter checks throw rather than return false, so callers must be ready to
            // handle exceptions.
            if (bluetoothAdapter == null)
            {
                throw new Exception("No Bluetooth Adapter found.");
            }

            if (!bluetoothAdapter.IsEnabled)
            {
                throw new Exception("Bluetooth Adapter is disabled");
            }

            // The driver is a shared instance, so a connection made by one print is reused by the
            // next when the address is the same.
            BluetoothPrintDriver bluetoothPrintDriver = BluetoothPrintDriver.GetInstance();

            if (bluetoothPrintDriver.IsConnected)
            {
                // A connection to another printer is dropped and replaced; a live connection to
                // the same address is kept.
                if (bluetoothPrintDriver.Address != address)
                {
                    bluetoothPrintDriver.Disconnect();
                    BluetoothConnectAndThrowIfFailed(bluetoothPrintDriver, bluetoothAdapter, address);
                }
            }
            else
            {
                BluetoothConnectAndThrowIfFailed(bluetoothPrintDriver, bluetoothAdapter, address);
            }

            // The image is decoded unscaled and in 32-bit colour so the printer gets it at full
            // resolution; the Sunmi path reads the file again on its own.
            Bitmap bitmap = BitmapFactory.DecodeFile(imagePath,
                new BitmapFactory.Options
                {
                    // bitmap have original size
                    InScaled = false,
                    // the hightest quality bitmap
                    InPreferredConfig = Bitmap.Config.Argb8888
                });

            try
            {
                // The "ESC/POS Sunmi" command set sends bytes built from the file; every other
                // setting sends the decoded bitmap.
                if (Variables.PrinterSettings.printer_command == "ESC/POS Sunmi")
                {
                    return DoSumiPrint(bluetoothPrintDriver, imagePath, isPrintTest);
                }
                else
                {
                    return DoBluetoothPrint(bluetoothPrintDriver, bitmap, isPrintTest);
                }
            }
            catch (Java.IO.IOException ex)
            {
                // Only a "Broken pipe" message leads to one reconnect and resend; any other
                // IOException ends in false, and errors during the resend propagate.
                if (ex.Message == "Broken pipe")
                {
                    bluetoothPrintDriver.Disconnect();
                    BluetoothConnectAndThrowIfFailed(bluetoothPrintDriver, bluetoothAdapter, address);
                    if (Variables.PrinterSettings.printer_command == "ESC/POS Sunmi")
                    {
                        return DoSumiPrint(bluetoothPrintDriver, imagePath, isPrintTest);
                    }
                    else
                    {
                        return DoBluetoothPrint(bluetoothPrintDriver, bitmap, isPrintTest);
                    }
                }
            }
            return false;
        }

        private void BluetoothConnectAndThrowIfFailed(BluetoothPrintDriver bluetoothPrintDriver, BluetoothAdapter bluetoothAdapter, string address)
        {
            // Disconnecting first means each call begins from a closed connection, even when the
            // caller has already disconnected.
            bluetoothPrintDriver.Disconnect();
            var result = bluetoothPrintDriver.Connect(bluetoothAdapter, address);

            if (!result)
            {
                throw new Exception("Cannot connect with Bluetooth Printer " + address);
            }
        }

        public bool DoSumiPrint(BluetoothPrintDriver bluetoothPrintDriver, string imagePath, bool isPrintTest)
        {
            if (isPrintTest)
            {
                bluetoothPrintDriver.PrintString("Print Test");
                // 0x0A is a line feed, so the two writes push the test text out before the cut.
                bluetoothPrintDriver.BT_Write(new byte[] { 0x0A });
                bluetoothPrintDriver.BT_Write(new byte[] { 0x0A });
                bluetoothPrintDriver.BT_Write(Variables.CutCommand);
                return true;
            }

            byte[] bytes = ImageHelper.DecodeBitmapForSunmi(imagePath);
            bluetoothPrintDriver.BT_Write(bytes);

            // This path returns true whenever no write throws.
            bluetoothPrintDriver.BT_Write(Variables.CutCommand);
            return true;
        }

        public bool DoBluetoothPrint(BluetoothPrintDriver bluetoothPrintDriver, Bitmap bitmap, bool isPrintTest)
        {
            if (isPrintTest)
            {
                bluetoothPrintDriver.PrintString("Print Test");
                bluetoothPrintDriver.BT_Write(new byte[] { 0x0A });
                bluetoothPrintDriver.BT_Write(new byte[] { 0x0A });
                bluetoothPrintDriver.BT_Write(Variables.CutCommand);
                return true;
            }

            bluetoothPrintDriver.SetAlignMode(1);
            // Print image
            if (bluetoothPrintDriver.PrintImage(bitmap))
            {
                // The copy label is a one-shot flag: it is printed on the next successful image
                // print and then cleared.
                if (Variables.IsShowCopyInPrint == true)
                {
                    bluetoothPrintDriver.PrintString("copy");
                    bluetoothPrintDriver.BT_Write(new byte[] { 0x0A });
                    Variables.IsShowCopyInPrint = false;
                }
                // The cut is sent only after a successful image print; if PrintImage fails,
                // nothing more is sent and false is returned.
                bluetoothPrintDriver.BT_Write(Variables.CutCommand);
                return true;
            }
            return false;
        }

        public bool WifiPrint(string address, string imagePath, bool isPrintTest = false)
        {
            WifiPrintDriver wifiPrintDriver = WifiPrintDriver.GetInstance();
            Bitmap bitmap = BitmapFactory.DecodeFile(imagePath,
                new BitmapFactory.Options
                {
                    // bitmap have original size
                    InScaled = false,
                    // the hightest quality bitmap
                    InPreferredConfig = Bitmap.Config.Argb8888
                });

            try
            {
                // Unlike Bluetooth, the Wi-Fi path always disconnects and connects again before
                // every print, using the shared Variables.Port.
                WifiConnectAndThrowIfFailed(wifiPrintDriver, address);

                return DoWifiPrint(wifiPrintDriver, bitmap, isPrintTest);
            }
            catch (Java.IO.IOException ex)
            {
                // One reconnect and resend on "Broken pipe"; any other message falls through to
                // false.
                if (ex.Message == "Broken pipe")
                {
                    wifiPrintDriver.Disconnect();
                    WifiConnectAndThrowIfFailed(wifiPrintDriver, address);
                    return DoWifiPrint(wifiPrintDriver, bitmap, isPrintTest);
                }
            }
            catch (SocketException ex)
            {
                // Messages are lowercased before comparison; these two socket states lead to a
                // single reconnect and resend.
                if (ex.Message.ToLower() == "the socket is not connected"
                    || ex.Message.ToLower() == "the socket has been shut down")
                {
                    WifiConnectAndThrowIfFailed(wifiPrintDriver, address);
                    return DoWifiPrint(wifiPrintDriver, bitmap, isPrintTest);
                }
            }
            return false;
        }

        private void WifiConnectAndThrowIfFailed(WifiPrintDriver wifiPrintDriver, string ip_address)
        {
            wifiPrintDriver.Disconnect();
            var result = wifiPrintDriver.Connect(ip_address, Variables.Port);

            if (!result)
            {
                throw new Exception("Cannot connect with Wifi Printer " + ip_address);
            }
        }

        /// <summary>
        /// Follows the same sequence as DoBluetoothPrint, but with the Wi-Fi driver.
        /// </summary>
        public bool DoWifiPrint(WifiPrintDriver wifiPrintDriver, Bitmap bitmap, bool isPrintTest)
        {
            if (isPrintTest)
            {
                wifiPrintDriver.PrintString("Print Test");
                wifiPrintDriver.BT_Write(new byte[] { 0x0A }, false);
                wifiPrintDriver.BT_Write(new byte[] { 0x0A }, false);
                wifiPrintDriver.BT_Write(Variables.CutCommand);
                return true;
            }

            wifiPrintDriver.SetAlignMode(1);
            // Print image
            if (wifiPrintDriver.PrintImage(bitmap))
            {
                if (Variables.IsShowCopyInPrint == true)
                {
                    wifiPrintDriver.PrintString("copy");
                    wifiPrintDriver.BT_Write(new byte[] { 0x0A }, false);
                    // Cleared once used, so only the next successful print shows the copy label.
                    Variables.IsShowCopyInPrint = false;
                }

                wifiPrintDriver.BT_Write(Variables.CutCommand);

                return true;
            }
            return false;
        }

        public Task<bool> PrintPdf(string filePath)
        {
            // The result is delivered through this source, so the returned task stays pending
            // until the adapter raises finished or setup fails.
            var tcs = new TaskCompletionSource<bool>();
            try
            {
                PrintManager printManager = (PrintManager)CrossCurrentActivity.Current.Activity.GetSystemService(Android.Content.Context.PrintService);
                CustomPrintDocumentAdapter customPrintDocument = new CustomPrintDocumentAdapter(filePath);
                // A new GUID in the job name gives every job a different name.
                PrintJob printJob = printManager.Print("VALNOTECPrintJob_" + Guid.NewGuid().ToString(), customPrintDocument, null);

                // Clearing first leaves this handler as the only subscriber on the adapter.
                customPrintDocument.finished = null;
                customPrintDocument.finished += (res) =>
                {
                    // The task completes when the adapter reports finished; a cancelled job gives
                    // false, and any other state gives true unless the job has failed.
                    if (printJob.IsCancelled)
                    {
                        tcs.TrySetResult(false);
                    }
                    else if (printJob.IsCompleted)
                    {
                        tcs.TrySetResult(true);
                    }
                    else
                    {
                        tcs.TrySetResult(!printJob.IsFailed);
                    }
                };
            }
            catch
            {
                // Any setup failure shows a toast and completes the task with false, so the caller
                // never sees the exception.
                DependencyService.Get<IToast>().LongAlert(AppResources.NotPrintTest);
                tcs.TrySetResult(false);
            }

            return tcs.Task;
        }
    }
}
