// Stand-in for Android.Net, Android.Bluetooth, Android.Print, Android.Media, Android.Telephony and Android.Provider
// of Mono.Android: the members RalriVio.Droid calls. The devices are plain: connectivity is the machine's, unless the device
// stand-in turns the phone's network off (airplane mode); a paired Bluetooth printer is a file that receives the
// bytes; the print manager writes the document to a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string _value;

        Uri(string value)
        {
            _value = value;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => _value.Contains(':') ? _value.Substring(0, _value.IndexOf(':')) : null;

        /// <summary>
        /// Android's LastPathSegment also drops a #fragment and percent-decodes the segment; this
        /// stub only cuts at '?' and returns the raw text.
        /// </summary>
        public string LastPathSegment => _value.Split('?')[0].TrimEnd('/').Split('/').LastOrDefault();

        public override string ToString() => _value;

        public override bool Equals(object obj) => obj is Uri other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();
    }

    public enum NetCapability
    {
        Internet = 12,
    }

    public enum TransportType
    {
        Cellular = 0,
        Wifi = 1,
        Ethernet = 3,
    }

    /// <summary>The machine's network, as the phone's default network; once lost, it resolves no more names.</summary>
    public class Network : Java.Lang.Object
    {
        internal bool Lost;

        public Java.Net.InetAddress GetByName(string host) =>
            Lost ? throw new Java.Net.UnknownHostException("Unable to resolve host \"" + host + "\": the network is gone") : Java.Net.InetAddress.GetByName(host);
    }

    public class NetworkCapabilities : Java.Lang.Object
    {
    }

    public class NetworkRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            public Builder AddCapability(NetCapability capability) => this;

            public Builder AddTransportType(TransportType transportType) => this;

            public NetworkRequest Build() => new NetworkRequest();
        }
    }

    /// <summary>
    /// Connectivity is the machine's: there is an active network while one of the machine's interfaces is up and
    /// airplane mode is off, and registered callbacks hear when that changes (on a background thread, as Android's
    /// ConnectivityThread). In airplane mode no connection leaves the phone: the process's default proxy refuses them.
    /// </summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        static volatile bool _airplaneMode;
        readonly List<NetworkCallback> _callbacks = new List<NetworkCallback>();
        Network _network;

        public ConnectivityManager()
        {
            NetworkChange.NetworkAvailabilityChanged += (s, e) => Update();
            System.Net.Http.HttpClient.DefaultProxy = new PhoneProxy(System.Net.Http.HttpClient.DefaultProxy);
        }

        static bool MachineIsConnected() => !_airplaneMode && NetworkInterface.GetIsNetworkAvailable();

        public Network ActiveNetwork
        {
            get
            {
                lock (_callbacks)
                {
                    if (MachineIsConnected())
                        return _network ??= new Network();
                    if (_network != null)
                        _network.Lost = true;
                    return _network = null;
                }
            }
        }

        /// <summary>The system's airplane-mode switch (the device stand-in's network off|on); the callbacks hear the change on the caller's thread.</summary>
        public void SetAirplaneMode(bool enable)
        {
            _airplaneMode = enable;
            Update();
        }

        /// <summary>The machine's proxy while the phone has a network; in airplane mode every connection goes to a closed port.</summary>
        sealed class PhoneProxy : System.Net.IWebProxy
        {
            static readonly System.Uri Nowhere = new System.Uri("http://127.0.0.1:0");
            readonly System.Net.IWebProxy _machine;

            public PhoneProxy(System.Net.IWebProxy machine) => _machine = machine;

            public System.Net.ICredentials Credentials { get => _machine.Credentials; set => _machine.Credentials = value; }

            public System.Uri GetProxy(System.Uri destination) => _airplaneMode ? Nowhere : _machine.GetProxy(destination);

            public bool IsBypassed(System.Uri host) => !_airplaneMode && _machine.IsBypassed(host);
        }

        public void RegisterDefaultNetworkCallback(NetworkCallback networkCallback) => Register(networkCallback);

        /// <summary>
        /// The request is ignored in this stub, as are the capability and transport its builder was
        /// given, so every registered callback hears the default network, where Android reports
        /// only networks that match the request.
        /// </summary>
        public void RegisterNetworkCallback(NetworkRequest request, NetworkCallback networkCallback) => Register(networkCallback);

        public void UnregisterNetworkCallback(NetworkCallback networkCallback)
        {
            lock (_callbacks)
            {
                // Android throws Java.Lang.IllegalArgumentException for a callback that is not
                // registered; this stub throws System.ArgumentException, which a catch for the
                // Java type does not see.
                if (!_callbacks.Remove(networkCallback))
                    throw new ArgumentException("NetworkCallback was not registered");
            }
        }

        void Register(NetworkCallback callback)
        {
            // Registering the same callback twice adds it twice here, so it hears each change
            // twice; Android throws IllegalArgumentException for a callback that is already
            // registered.
            lock (_callbacks) _callbacks.Add(callback);
            var network = ActiveNetwork;
            if (network != null)
            {
                Task.Run(() =>
                {
                    callback.OnAvailable(network);
                    callback.OnCapabilitiesChanged(network, new NetworkCapabilities());
                });
            }
        }

        void Update()
        {
            Network before, after;
            NetworkCallback[] callbacks;
            lock (_callbacks)
            {
                before = _network;
                callbacks = _callbacks.ToArray();
            }
            after = ActiveNetwork;
            if (before == after)
                return;
            foreach (var callback in callbacks)
            {
                if (after == null)
                {
                    callback.OnLost(before);
                }
                else
                {
                    callback.OnAvailable(after);
                    callback.OnCapabilitiesChanged(after, new NetworkCapabilities());
                }
            }
        }

        public class NetworkCallback : Java.Lang.Object
        {
            public virtual void OnAvailable(Network network) { }

            public virtual void OnLost(Network network) { }

            public virtual void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities) { }
        }
    }
}

namespace Android.Bluetooth
{
    public class BluetoothManager : Java.Lang.Object
    {
        public BluetoothAdapter Adapter => BluetoothAdapter.Default;
    }

    /// <summary>
    /// The phone's Bluetooth: on, with the printers of ANDROID_BLUETOOTH_PAIRED paired ("Name=AA:BB:CC:DD:EE:FF;...";
    /// by default one printer, "Printer" at 00:00:00:00:00:01). Each paired device is a file under the device output
    /// folder (bluetooth/AA-BB-CC-DD-EE-FF.bin) that receives the bytes sent to it.
    /// </summary>
    public class BluetoothAdapter : Java.Lang.Object
    {
        internal static readonly BluetoothAdapter Default = new BluetoothAdapter();

        public bool IsEnabled => true;

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                var setting = System.Environment.GetEnvironmentVariable("ANDROID_BLUETOOTH_PAIRED");
                if (string.IsNullOrWhiteSpace(setting))
                    setting = "Printer=00:00:00:00:00:01";
                return setting.Split(';', StringSplitOptions.RemoveEmptyEntries)
                    .Select(entry => entry.Split('='))
                    .Where(parts => parts.Length == 2)
                    .Select(parts => new BluetoothDevice(parts[0].Trim(), parts[1].Trim().ToUpperInvariant()))
                    .ToList();
            }
        }

        /// <summary>
        /// Android accepts only uppercase hex digits, so an address such as "aa:bb:cc:dd:ee:ff" is
        /// invalid there; this stub accepts either case.
        /// </summary>
        public static bool CheckBluetoothAddress(string address) =>
            address != null && address.Length == 17 && address.Split(':').All(p => p.Length == 2 && p.All(char.IsAsciiHexDigit));

        public BluetoothDevice GetRemoteDevice(string address)
        {
            // For an invalid address Android throws Java.Lang.IllegalArgumentException; this stub
            // throws a plain Java.Lang.Exception.
            if (!CheckBluetoothAddress(address))
                throw new Java.Lang.Exception(address + " is not a valid Bluetooth address");
            address = address.ToUpperInvariant();
            return BondedDevices.FirstOrDefault(d => d.Address == address) ?? new BluetoothDevice(null, address);
        }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }

        public string Address { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this);
    }

    public class BluetoothSocket : Java.Lang.Object
    {
        internal BluetoothSocket(BluetoothDevice device)
        {
            RemoteDevice = device;
        }

        public BluetoothDevice RemoteDevice { get; }

        public bool IsConnected => OutputStream != null;

        public Stream OutputStream { get; private set; }

        /// <summary>Only a paired device in reach answers; the link is its output file.</summary>
        public void Connect()
        {
            if (!BluetoothAdapter.Default.BondedDevices.Any(d => d.Address == RemoteDevice.Address))
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            var dir = Path.Combine(Android.Runtime.DeviceStorage.DeviceOutput, "bluetooth");
            Directory.CreateDirectory(dir);
            OutputStream = new FileStream(Path.Combine(dir, RemoteDevice.Address.Replace(':', '-') + ".bin"), FileMode.Append, FileAccess.Write, FileShare.Read, 1);  // unbuffered: the printer gets each write as it is sent
        }

        public void Close()
        {
            OutputStream?.Dispose();
            OutputStream = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
        }
    }
}

namespace Android.Print
{
    public class PrintAttributes : Java.Lang.Object
    {
    }

    public enum PrintContentType
    {
        Document = 0,
        Photo = 1,
    }

    public class PageRange : Java.Lang.Object
    {
        public static PageRange AllPages { get; } = new PageRange();
    }

    public class PrintDocumentInfo : Java.Lang.Object
    {
        PrintDocumentInfo(string name, PrintContentType contentType)
        {
            Name = name;
            ContentType = contentType;
        }

        public string Name { get; }

        public PrintContentType ContentType { get; }

        public class Builder : Java.Lang.Object
        {
            readonly string _name;
            PrintContentType _contentType;

            public Builder(string name)
            {
                _name = name;
            }

            public Builder SetContentType(PrintContentType type)
            {
                _contentType = type;
                return this;
            }

            public PrintDocumentInfo Build() => new PrintDocumentInfo(_name, _contentType);
        }
    }

    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);

        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);

        public virtual void OnStart() { }

        public virtual void OnFinish() { }

        public class LayoutResultCallback : Java.Lang.Object
        {
            internal Action<PrintDocumentInfo> Finished;
            internal Action Ended;

            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed) => Finished?.Invoke(info);

            public virtual void OnLayoutFailed(Java.Lang.ICharSequence error) => Ended?.Invoke();

            public virtual void OnLayoutCancelled() => Ended?.Invoke();
        }

        public class WriteResultCallback : Java.Lang.Object
        {
            internal Action Finished;

            public virtual void OnWriteFinished(PageRange[] pages) => Finished?.Invoke();

            /// <summary>
            /// A failed or cancelled write does nothing in this stub; the print manager marks the
            /// job failed only because OnWriteFinished was never called.
            /// </summary>
            public virtual void OnWriteFailed(Java.Lang.ICharSequence error) { }

            public void OnWriteFailed(string error) => OnWriteFailed(new Java.Lang.String(error));

            public virtual void OnWriteCancelled() { }
        }
    }

    public class PrintJob : Java.Lang.Object
    {
        internal PrintJob(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsCompleted { get; internal set; }

        public bool IsCancelled { get; internal set; }

        public bool IsFailed { get; internal set; }

        /// <summary>The file the job was printed to.</summary>
        public string OutputPath { get; internal set; }
    }

    /// <summary>
    /// The system print service: the job runs on the main loop after Print returns (layout, write, finish, as
    /// Android drives the adapter) and the written document goes to the device output folder (print/JOBNAME.pdf).
    /// </summary>
    public class PrintManager : Java.Lang.Object
    {
        /// <summary>
        /// Unlike Android, no print dialog is shown and the CancellationSignal is never cancelled:
        /// the job goes straight to layout and write.
        /// </summary>
        public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            var job = new PrintJob(printJobName);
            var dir = Path.Combine(Android.Runtime.DeviceStorage.DeviceOutput, "print");
            MainLoop.Post(() =>
            {
                var signal = new CancellationSignal();
                var layout = new PrintDocumentAdapter.LayoutResultCallback();
                layout.Ended = () =>
                {
                    job.IsCancelled = true;
                    documentAdapter.OnFinish();
                };
                layout.Finished = info =>
                {
                    Directory.CreateDirectory(dir);
                    var path = Path.Combine(dir, printJobName + ".pdf");
                    var write = new PrintDocumentAdapter.WriteResultCallback();
                    write.Finished = () =>
                    {
                        job.OutputPath = path;
                        job.IsCompleted = true;
                        Console.WriteLine("[print] " + printJobName + " -> " + path);
                    };
                    documentAdapter.OnWrite(new[] { PageRange.AllPages }, new ParcelFileDescriptor(path), signal, write);
                    if (!job.IsCompleted)
                        job.IsFailed = true;
                    documentAdapter.OnFinish();
                };
                documentAdapter.OnStart();
                documentAdapter.OnLayout(null, attributes ?? new PrintAttributes(), signal, layout, new Bundle());
            });
            return job;
        }
    }
}

namespace Android.Media
{
    /// <summary>The phone has no speaker here: playing prints what would be heard and completes.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        string _source;
        bool _prepared;

        public event EventHandler Completion;

        public event EventHandler Prepared;

        public void SetDataSource(string path) => _source = path;

        /// <summary>
        /// Offset and length are ignored in this stub, so the whole file is the source, where
        /// Android plays only that byte range of the descriptor.
        /// </summary>
        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => _source = fd.Path;

        public void SetVolume(float leftVolume, float rightVolume) { }

        public void Prepare()
        {
            // Android throws Java.Lang.IllegalStateException here; this stub throws a plain
            // Java.Lang.Exception that only names it in the message.
            if (_source == null)
                throw new Java.Lang.Exception("IllegalStateException: no data source");
            _prepared = true;
        }

        public void PrepareAsync()
        {
            Prepare();
            MainLoop.Post(() => Prepared?.Invoke(this, EventArgs.Empty));
        }

        public void Start()
        {
            // Starting an unprepared player is silently ignored in this stub, where Android moves
            // the player into its error state.
            if (!_prepared)
                return;
            Console.WriteLine("[media] play " + Path.GetFileName(_source));
            MainLoop.Post(() => Completion?.Invoke(this, EventArgs.Empty));
        }

        public void Pause() { }

        public void Stop() => _prepared = false;

        public void Reset()
        {
            _prepared = false;
            _source = null;
        }

        public void Release() => Reset();
    }

    /// <summary>No video decoder on this phone: no frame is found (null), as Android answers for an unreadable source.</summary>
    public class MediaMetadataRetriever : Java.Lang.Object
    {
        string _source;

        public void SetDataSource(string uri, IDictionary<string, string> headers) => _source = uri;

        public Android.Graphics.Bitmap GetFrameAtTime(long timeUs) => null;
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        /// <summary>The phone has no SIM slot: no IMEI.</summary>
        public string GetImei(int slotIndex) => null;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>android_id: 16 hex digits derived from this machine's id and the app's package.</summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                // Only android_id is answered; any other name gives null here, where Android
                // returns the stored value of that setting.
                if (name != AndroidId)
                    return null;
                string machineId = null;
                foreach (var file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                {
                    if (File.Exists(file))
                    {
                        machineId = File.ReadAllText(file).Trim();
                        break;
                    }
                }
                machineId ??= System.Environment.MachineName;
                var hash = SHA256.HashData(Encoding.UTF8.GetBytes(machineId + "/" + Android.App.Application.Context.PackageName));
                return Convert.ToHexString(hash, 0, 8).ToLowerInvariant();
            }
        }
    }

    public static class MediaStore
    {
        public interface IMediaColumns
        {
            public const string DisplayName = "_display_name";
            public const string MimeType = "mime_type";
            public const string RelativePath = "relative_path";
        }

        public static class Files
        {
            public static Android.Net.Uri GetContentUri(string volumeName) => Android.Net.Uri.Parse("content://media/" + volumeName + "/file");
        }

        public static class Downloads
        {
            public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/downloads");
        }
    }
}
