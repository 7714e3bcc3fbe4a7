/*
 * Drives a network printer over a stream socket, using the same commands as the Bluetooth driver
 * but sending asynchronously. Connect resets two byte counters and opens the socket. Every write
 * goes through BT_Write, which adds the buffer length to totalBytesSent and starts a SendAsync;
 * each completed send adds the bytes actually transferred to totalBytesCompleted. When a write
 * flagged as last completes and the counters match, the driver waits one second and disconnects.
 * Connect reports errors as toasts through DependencyService instead of throwing.
 */
using System;
using Android.Graphics;
using RalriVio.Droid.Extensions;
using RalriVio.Globals;
using RalriVio.Services;
using Java.Util;
using Plugin.CurrentActivity;
using System.Net.Sockets;
using System.Text;
using Xamarin.Forms;

namespace RalriVio.Droid.Helpers
{
    public class WifiPrintDriver
    {
        public static WifiPrintDriver mWifiPrintDriver;

        /// <summary>
        /// Replaced by a new socket on each Connect attempt and set to null by Disconnect.
        /// </summary>
        public Socket wifiSocket;
        /// <summary>
        /// Running totals used to tell when all queued sends have finished; Connect and Disconnect
        /// both reset them.
        /// </summary>
        public int totalBytesSent = 0;
        public int totalBytesCompleted = 0;

        public bool IsConnected => wifiSocket?.Connected ?? false;

        public string Address => GetAddress();


        public WifiPrintDriver()
        {            
        }

        public static WifiPrintDriver GetInstance()
        {
            if (mWifiPrintDriver == null)
            {
                mWifiPrintDriver = new WifiPrintDriver();
            }

            return mWifiPrintDriver;
        }

        /// <summary>
        /// Returns the remote IP as text, or null when the endpoint is not an IPEndPoint.
        /// </summary>
        public string GetAddress() 
        {
            var endpoint = wifiSocket.RemoteEndPoint as System.Net.IPEndPoint;

            return endpoint?.Address?.ToString();
        }

        /// <summary>
        /// Returns whether the socket ended up connected. No exception leaves this method; each
        /// failure shows a toast with a code prefix.
        /// </summary>
        public bool Connect(string ipaddress, int port)
        {
            
            try
            {
                totalBytesCompleted = 0;
                totalBytesSent = 0;

                this.wifiSocket = new Socket(SocketType.Stream, ProtocolType.IP);
                this.wifiSocket.SendTimeout = 1500;
                this.wifiSocket.Connect(ipaddress, port);
                
                return this.wifiSocket.Connected;
            } catch (SocketException e)
            {                
                // On WouldBlock the whole method runs again, which resets the counters and creates
                // a fresh socket.
                if (e.SocketErrorCode == SocketError.WouldBlock)
                {                    
                    DependencyService.Get<IToast>().LongAlert($"PP01: {e.ErrorCode}: {e.Message}");                    
                    return Connect(ipaddress, port);
                }
                else
                {
                    DependencyService.Get<IToast>().LongAlert($"PP02: {e.ErrorCode}: {e.Message}");
                    return false;
                }
                    

            } catch(System.Exception e)
            {
                DependencyService.Get<IToast>().LongAlert($"PP03:{e.Message}");
                return false;
            }
        }

        public void Disconnect()
        {
            if (IsConnected)
            {
                // Send is shut down before closing so the peer sees the end of the stream; the
                // counters are then reset for the next connection.
                wifiSocket.Shutdown(SocketShutdown.Send);                
                wifiSocket.Close();
                wifiSocket.Dispose();
                wifiSocket = null;
                totalBytesCompleted = 0;
                totalBytesSent = 0;
            }
        }

        //设置排版模式
        public void SetAlignMode(byte AlignMode)
        {
            byte[] result = new byte[3] { 0X1b, 0X61, AlignMode };
            BT_Write(result);
        }

        /// <summary>
        /// Returns without counting anything when not connected. Otherwise the length is counted as
        /// sent before SendAsync starts, so the completed total cannot overtake the sent total for
        /// that buffer.
        /// </summary>
        public void BT_Write(byte[] bytes, bool islast = false)
        { 
            if (!IsConnected)
                return;


            var args = new System.Net.Sockets.SocketAsyncEventArgs();
            args.SetBuffer(bytes, 0, bytes.Length);
            args.Completed += (sd, er) => SendArgs_Completed(sd, er, islast);

            totalBytesSent += bytes.Length;


            // SendAsync returns false when the send finished synchronously. In that case Completed
            // is not raised, so the handler is called directly to keep the counters in step.
            var io = this.wifiSocket.SendAsync(args);
            if (!io)
            {
                this.SendArgs_Completed(null, args, islast);

            }
        }
        
                
        /// <summary>
        /// Only successful send completions are counted. For example, writes of 8, 80 and 1 bytes
        /// with the last one flagged disconnect once 89 bytes have completed. No call in this class
        /// sets the flag.
        /// </summary>
        private void SendArgs_Completed(object sender, System.Net.Sockets.SocketAsyncEventArgs e, bool last)
        {
            
            if (e.LastOperation == SocketAsyncOperation.Send && e.SocketError == SocketError.Success)
            {
                totalBytesCompleted += e.BytesTransferred;

                if(totalBytesSent == totalBytesCompleted && last)
                {
                    // The one-second pause blocks the thread that delivered the completion before
                    // the socket is closed.
                    System.Threading.Thread.Sleep(1000);
                    Disconnect();
                }

            }
        }

        //打印字符串
        public void PrintString(string str)
        {
            // UTF-8 text with no terminator, sent as one async write.
            BT_Write(Encoding.UTF8.GetBytes(str));
        }

        //打印图片
        public bool PrintImage(Android.Graphics.Bitmap bitmap)
        {
            // Same paper-size widths as the Bluetooth driver; unknown or missing settings give
            // 640.
            int width = Variables.PrinterSettings?.paper_size switch
            {
                "A5" => 1000,
                "100 mm" => 800,
                "80 mm" => 640,
                "58 mm" => 384,
                _ => 640
            };

            var resultbmp = BitmapConvertUtil.decodeSampledBitmapFromBitmap(bitmap, width, 4000);
            byte nL = (byte)(((resultbmp.Width + 7) / 8) % 256);
            byte nH = (byte)(((resultbmp.Width + 7) / 8) / 256);

            int nbmpHight = 30;
            // 30-row bands with the count rounded up: 95 rows give 4 bands, the last with 5 rows.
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

                    // Each band issues three separate async writes: the 8-byte header, the band's
                    // pixel bytes and a newline byte, none flagged as last.
                    byte[] data = { 0x1d, 0x76, 0x30, 0x00, nL, nH, mheight, mheight2 };

                    BT_Write(data);                    
                    byte[] temp = Java.Util.Arrays.CopyOfRange(mbyteBuffer, widthBytes * k * nbmpHight, widthBytes * nbmpHight * (k + 1));
                    BT_Write(temp);                    
                    byte[] data2 = { 0x0a };
                    BT_Write(data2);
                }
                else
                {
                    // Leftover rows for the final band; its data runs from the band's start offset
                    // to the end of the converted buffer.
                    byte mheight1 = (byte)(resultbmp.Height - k * nbmpHight);
                    byte mheight21 = 0;

                    byte[] data = { 0x1d, 0x76, 0x30, 0x00, nL, nH, mheight1, mheight21 };

                    BT_Write(data);                    
                    byte[] temp = Java.Util.Arrays.CopyOfRange(mbyteBuffer, widthBytes * k * nbmpHight, mbyteBuffer.Length);
                    BT_Write(temp);                    
                    byte[] data2 = { 0x0a };
                    BT_Write(data2);
                }
            }

            return true;
        }

    }
}
