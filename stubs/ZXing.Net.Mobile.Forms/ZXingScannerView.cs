// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView (package ZXing.Net.Mobile.Forms, not served).
// There is no camera here: the device stand-in delivers what the camera would see, either the text
// of a code or a picture file that ZXing.Net decodes, through Scan / ScanImage. The scan goes to the
// scanner that is scanning on screen (the one started last), which raises OnScanResult.
using System;
using System.Collections.Generic;
using SkiaSharp;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : View
    {
        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
                propertyChanged: (b, o, n) => ((ZXingScannerView)b).ScanningChanged((bool)n));

        // Scanners that are scanning, in the order they started.
        private static readonly List<WeakReference<ZXingScannerView>> scanning = new List<WeakReference<ZXingScannerView>>();

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        /// <summary>Hands a scan result to this scanner's listeners when it is scanning.</summary>
        public void RaiseScanResult(Result result)
        {
            if (IsScanning)
                OnScanResult?.Invoke(result);
        }

        /// <summary>
        /// The camera sees a code with this text (the device stand-in calls this). Returns false
        /// when no scanner is scanning.
        /// </summary>
        public static bool Scan(string text, BarcodeFormat format = BarcodeFormat.QR_CODE)
        {
            return Deliver(new Result(text, null, null, format));
        }

        /// <summary>
        /// The camera sees the picture in this file; ZXing.Net decodes the code in it. Returns false
        /// when the picture holds no readable code or no scanner is scanning.
        /// </summary>
        public static bool ScanImage(string imagePath)
        {
            var result = Decode(imagePath);
            return result != null && Deliver(result);
        }

        /// <summary>Decodes the barcode or QR code in a picture file; null when none is found.</summary>
        public static Result Decode(string imagePath)
        {
            using (var decoded = SKBitmap.Decode(imagePath))
            {
                if (decoded == null)
                    return null;
                using (var bitmap = decoded.Copy(SKColorType.Bgra8888))
                {
                    var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
                    var reader = new BarcodeReaderGeneric { AutoRotate = true };
                    reader.Options.TryHarder = true;
                    return reader.Decode(source);
                }
            }
        }

        private static bool Deliver(Result result)
        {
            var target = CurrentScanner();
            if (target == null)
                return false;
            target.RaiseScanResult(result);
            return true;
        }

        // The scanner on screen: the last started one whose page is shown (its parents reach the
        // application), else the last started one.
        private static ZXingScannerView CurrentScanner()
        {
            ZXingScannerView last = null;
            lock (scanning)
            {
                for (int i = scanning.Count - 1; i >= 0; i--)
                {
                    if (!scanning[i].TryGetTarget(out var view))
                        continue;
                    if (last == null)
                        last = view;
                    if (view.IsShown())
                        return view;
                }
            }
            return last;
        }

        private bool IsShown()
        {
            Element e = this;
            while (e.Parent != null)
                e = e.Parent;
            return e is Application;
        }

        private void ScanningChanged(bool on)
        {
            lock (scanning)
            {
                scanning.RemoveAll(w => !w.TryGetTarget(out var v) || v == this);
                if (on)
                    scanning.Add(new WeakReference<ZXingScannerView>(this));
            }
        }
    }
}
