/*
 * Drives a printer over a Bluetooth RFCOMM socket. Connect opens the socket to a device address,
 * every output method sends its bytes through BT_Write, and Disconnect closes the socket and
 * clears it. GetInstance hands out one shared instance, and the socket sits in a public field, so
 * all callers share the connection state. Images are resized and converted by BitmapConvertUtil,
 * then sent in bands of 30 rows; each band has an 8-byte header before it and a newline byte after
 * it. Writes made while disconnected are dropped without error.
 */
using System;
using System.IO;
using System.Text;
using Android.Bluetooth;
using RalriVio.Droid.Extensions;
using RalriVio.Droid.Helpers;
using RalriVio.Globals;
using Java.Util;
using Plugin.CurrentActivity;


namespace RalriVio.Droid.Helpers
{
    public class BluetoothPrintDriver
    {
        /// <summary>
        /// Backing field for GetInstance; it is public, so other code can read or replace the
        /// shared instance directly.
        /// </summary>
        public static BluetoothPrintDriver mBluetoothPrintDriver;

        /// <summary>
        /// Null until Connect creates a socket and again after Disconnect. IsConnected and Address
        /// read it with null-conditionals, so they report false and null in those states.
        /// </summary>
        public BluetoothSocket bluetoothSocket;

        public bool IsConnected => bluetoothSocket?.IsConnected ?? false;

        public string Address => bluetoothSocket?.RemoteDevice?.Address;
        
        public BluetoothPrintDriver()
        {            
        }

        /// <summary>
        /// Creates the shared driver on the first call and returns that same object afterwards.
        /// </summary>
        public static BluetoothPrintDriver GetInstance()
        {
            if (mBluetoothPrintDriver == null)
            {
                mBluetoothPrintDriver = new BluetoothPrintDriver();
            }

            return mBluetoothPrintDriver;
        }

        /// <summary>
        /// Creates an RFCOMM socket to the device for a fixed service UUID and blocks in Connect
        /// until the link is up or the call throws. Returns the resulting IsConnected value, and
        /// throws when no device or socket is obtained.
        /// </summary>
        public bool Connect(BluetoothAdapter adapter, string address)
        {
            var device = adapter.GetRemoteDevice(address);

            if (device == null)
                throw new Exception($"Bluetooth Printer ({address}) not found.");


            var socket = device?
                .CreateRfcommSocketToServiceRecord(
                    UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));


            if (socket == null)
            {
                throw new Exception("Cannot create bluetooth socket.");

            }

            // The socket is stored before connecting, so if Connect throws, the field keeps the
            // unconnected socket and IsConnected reports false.
            bluetoothSocket = socket;
            bluetoothSocket.Connect();

            return bluetoothSocket.IsConnected;
        }

        /// <summary>
        /// The socket is closed, disposed and nulled only when IsConnected is true; otherwise the
        /// field is left as it is.
        /// </summary>
        public void Disconnect()
        {
            if (IsConnected)
            {
                bluetoothSocket.Close();
                bluetoothSocket.Dispose();
                bluetoothSocket = null;
            }
        }

        //设置排版模式
        public void SetAlignMode(byte AlignMode)
        {
            // Three-byte command: two fixed bytes, then the caller's alignment value passed
            // through unchecked.
            byte[] result = new byte[3] { 0X1b, 0X61, AlignMode };
            BT_Write(result);
        }

        /// <summary>
        /// Common sink for all output. It returns silently when not connected; otherwise it writes
        /// synchronously to the socket's output stream, so a write failure surfaces as an
        /// exception.
        /// </summary>
        public void BT_Write(byte[] bytes)
        {
            if (!IsConnected)
                return;

            bluetoothSocket?.OutputStream?.Write(bytes);
        }

        //打印字符串
        public void PrintString(string str)
        {
            // Text is sent as UTF-8 bytes with no terminator; any line break must already be in
            // str.
            BT_Write(Encoding.UTF8.GetBytes(str));
        }

        //打印图片
        public bool PrintImage(Android.Graphics.Bitmap bitmap)
        {
            // Target dot width per configured paper size. Missing settings or an unlisted size
            // fall back to 640.
            int width = Variables.PrinterSettings?.paper_size switch
            {
                "A5" => 1000,
                "100 mm" => 800,
                "80 mm" => 640,
                "58 mm" => 384,
                _ => 640
            };

            // The slicing below uses the returned bitmap's actual Width and Height, not the limits
            // passed in here.
            var resultbmp = BitmapConvertUtil.decodeSampledBitmapFromBitmap(bitmap, width, 4000);
            // Row width in bytes, rounded up and split into low and high bytes. For example, width
            // 640 gives 80 bytes (nL 80, nH 0), and width 1000 gives 125 (nL 125, nH 0).
            byte nL = (byte)(((resultbmp.Width + 7) / 8) % 256);
            byte nH = (byte)(((resultbmp.Width + 7) / 8) / 256);

            // Band height in rows. n1 is the band count rounded up, so a height of 95 gives (95 +
            // 29) / 30 = 4 bands.
            int nbmpHight = 30;
            int n1 = (resultbmp.Height + nbmpHight - 1) / nbmpHight;
            int widthBytes = (resultbmp.Width + 7) / 8;

            byte[] mbyteBuffer;
            // The slicing assumes this buffer holds Height rows of widthBytes bytes each, top row
            // first.
            mbyteBuffer = BitmapConvertUtil.convert(resultbmp);

            for (int k = 0; k < n1; k++)
            {
                // Every band but the last carries exactly 30 rows, copied from byte offset
                // widthBytes * 30 * k up to widthBytes * 30 * (k + 1).
                if (k != n1 - 1)
                {

                    byte mheight = (byte)nbmpHight;
                    byte mheight2 = 0;

                    // Header: four fixed command bytes, width in bytes as low/high, then band
                    // height as low/high. The height high byte is 0 because no band exceeds 30
                    // rows.
                    byte[] data = { 0x1d, 0x76, 0x30, 0x00, nL, nH, mheight, mheight2 };

                    BT_Write(data);
                    byte[] temp = Arrays.CopyOfRange(mbyteBuffer, widthBytes * k * nbmpHight, widthBytes * nbmpHight * (k + 1));
                    BT_Write(temp);
                    // A single newline byte follows each band's pixel data.
                    byte[] data2 = { 0x0a };
                    BT_Write(data2);
                }
                else
                {
                    // The last band takes the leftover rows, e.g. 95 - 3 * 30 = 5, and its data
                    // runs from its start offset to the end of the buffer.
                    byte mheight1 = (byte)(resultbmp.Height - nbmpHight * k);
                    byte mheight21 = 0;

                    byte[] data = { 0x1d, 0x76, 0x30, 0x00, nL, nH, mheight1, mheight21 };

                    BT_Write(data);
                    byte[] temp = Arrays.CopyOfRange(mbyteBuffer, widthBytes * k * nbmpHight, mbyteBuffer.Length);
                    BT_Write(temp);
                    byte[] data2 = { 0x0a };
                    BT_Write(data2);
                }
            }

            return true;
        }
        
        /// <summary>
        /// Same banding as the Bitmap overload, but the image is decoded from the stream. type 0
        /// selects a width limit of 384 and any other value selects 640. Returns true even when
        /// nothing is written because the socket is closed.
        /// </summary>
        public bool PrintImage(Stream stream, int type)
        {
            bool res = false;
            var resultbmp = BitmapConvertUtil.decodeSampledBitmapFromStream(stream, type == 0 ? 384 : 640, 4000);
            byte nL = (byte)(((resultbmp.Width + 7) / 8) % 256);
            byte nH = (byte)(((resultbmp.Width + 7) / 8) / 256);

            int nbmpHight = 30;
            int n1 = (resultbmp.Height + nbmpHight - 1) / nbmpHight;
            int widthBytes = (resultbmp.Width + 7) / 8;

            byte[] mbyteBuffer;
            mbyteBuffer = BitmapConvertUtil.convert(resultbmp);

            for (int k = 0; k < n1; k++)
            {
                if (k != n1 - 1)
                {

                    byte mheight = (byte)nbmpHight;
                    byte mheight2 = 0;

                    byte[] data = { 0x1d, 0x76, 0x30, 0x00, nL, nH, mheight, mheight2 };

                    BT_Write(data);
                    byte[] temp = Arrays.CopyOfRange(mbyteBuffer, widthBytes * k * nbmpHight, widthBytes * nbmpHight * (k + 1));
                    BT_Write(temp);
                    byte[] data2 = { 0x0a };
                    mBluetoothPrintDriver.BT_Write(data2);
                }
                else
                {
                    byte mheight1 = (byte)(resultbmp.Height - nbmpHight * k);
                    byte mheight21 = 0;

                    byte[] data = { 0x1d, 0x76, 0x30, 0x00, nL, nH, mheight1, mheight21 };

                    BT_Write(data);
                    byte[] temp = Arrays.CopyOfRange(mbyteBuffer, widthBytes * k * nbmpHight, mbyteBuffer.Length);
                    BT_Write(temp);
                    byte[] data2 = { 0x0a };
                    BT_Write(data2);
                }
            }
            res = true;

            return res;
        }
    }
}
