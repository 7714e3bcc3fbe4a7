// The device stand-in (stubs/Device): plays the phone for RalriVio.Droid. It starts MainActivity as Android
// does on a phone's 411 x 731 screen, shows the screen as text and takes commands from stdin (one a line) until
// quit or the app closes:
//   show | tap N|name|text | type N|name text | pick N|name item | answer button|text | back | home | open |
//   network off|on | scan text|FILE.png | sign N | camera FILE | file FILE | location LAT LON | quit
//   (the scanner, signature pad, camera, file picker and position fix; see DeviceScreen)
using System;
using Android.Runtime;

namespace DeviceStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("[device] storage " + DeviceStorage.ExternalStorage + ", device output " + DeviceStorage.DeviceOutput);
            // a phone held upright: pages are laid out at its size from the start (their OnSizeAllocated runs)
            Xamarin.Forms.Platform.Android.Platform.ScreenBounds = new Xamarin.Forms.Rectangle(0, 0, 411, 731);
            var host = DeviceHost.Launch(() => new RalriVio.Droid.MainActivity());
            Console.Write(host.Screen.Show());
            string line;
            while (!host.IsFinished && (line = Console.ReadLine()) != null)
            {
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
                    break;
                Console.Write(host.Screen.Execute(line));
            }
            host.Dispose();
            return 0;
        }
    }
}
