/*
 * Feeds an existing file to the Android print framework. OnLayout reports one document named by
 * the file path, OnWrite copies the file's bytes unchanged into the descriptor the framework
 * supplies, and OnFinish signals an optional callback. The framework calls layout before write and
 * calls OnFinish when it is done with the adapter.
 */
using System;
using Android.Print;
using Android.OS;
using System.IO;
using Java.Lang;
using Java.IO;

namespace RalriVio.Droid.Helpers
{
    public class CustomPrintDocumentAdapter : PrintDocumentAdapter
    {
        /// <summary>
        /// Path of the file copied in OnWrite; it also serves as the document name in OnLayout.
        /// </summary>
        internal string FileToPrint { get; set; }        
        internal CustomPrintDocumentAdapter(string fileDesc)
        {
            FileToPrint = fileDesc;
        }

        /// <summary>
        /// Optional callback that OnFinish invokes with true, whatever the write's outcome.
        /// </summary>
        public Action<bool> finished;

        public override void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras)
        {
            if (cancellationSignal.IsCanceled)
            {
                callback.OnLayoutCancelled();
            }
            else
            {
                PrintDocumentInfo info = new PrintDocumentInfo.Builder(FileToPrint)
               .SetContentType(PrintContentType.Document)
               .Build();

                // The second argument tells the framework the layout changed whenever the new
                // attributes differ from the old ones.
                callback.OnLayoutFinished(info, !newAttributes.Equals(oldAttributes));
            }
        }

        /// <summary>
        /// Ignores the requested page ranges and the cancellation signal: the whole file is copied
        /// in 1 KB chunks and reported as all pages.
        /// </summary>
        public override void OnWrite(
            Android.Print.PageRange[] pages, 
            ParcelFileDescriptor destination, 
            CancellationSignal cancellationSignal,
            PrintDocumentAdapter.WriteResultCallback callback)
        {
            Java.IO.InputStream input = null;
            Java.IO.OutputStream output = null;

            try
            {
                input = new Java.IO.FileInputStream(FileToPrint);
                output = new Java.IO.FileOutputStream(destination.FileDescriptor);

                byte[] buf = new byte[1024];
                int bytesRead;

                // Read returns -1 at end of stream, which ends the loop.
                while ((bytesRead = input.Read(buf)) > 0)
                {
                    output.Write(buf, 0, bytesRead);
                }

                callback.OnWriteFinished(new Android.Print.PageRange[] { Android.Print.PageRange.AllPages });
                
            }
            catch (Java.IO.FileNotFoundException e)
            {
                // A missing file is reported to the framework through OnWriteFailed with the
                // exception's message, the same way as any other failure.
                callback.OnWriteFailed(e.Message);
            }
            catch (System.Exception e)
            {
                callback.OnWriteFailed(e.Message);
            }
            finally
            {
                // Both streams are closed after success or failure; an IOException during closing
                // is only logged.
                try
                {
                    input?.Close();
                    output?.Close();
                }
                catch (Java.IO.IOException e)
                {
                    e.PrintStackTrace();
                }
            }


        }

        public override void OnFinish()
        {
            base.OnFinish();
            this.finished?.Invoke(true);
        }       
    }

}
