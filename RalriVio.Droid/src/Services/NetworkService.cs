/*
 * Tracks Android network changes and keeps two shared flags current: whether the internet is
 * reachable (a DNS lookup on the active network) and whether the app's server is reachable.
 * StartListenNetwork registers a NetworkCallback whose capability-change handler stores the
 * reported network, starts the internet probe, and then awaits the server probe; losing the
 * network clears both flags. The server probe is chosen by the ValnotecHM option and reports
 * changes through IsConnectedServer, which raises ConnectionWithServerChanged. StopListenNetwork
 * is meant to follow StartListenNetwork, since it does nothing until a manager and callback exist.
 */
using Android.Net;
using Android.Runtime;
using APIAccess;
using RalriVio.Services;
using Java.Net;
using Model;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Android.Provider.MediaStore;

[assembly: Xamarin.Forms.Dependency(typeof(RalriVio.Droid.Services.NetworkService))]
namespace RalriVio.Droid.Services
{
    public class NetworkService : INetworkService
    {
        /// <summary>
        /// Last network reported by the callback; both probes read it and fall back to the system's
        /// active network when it is null.
        /// </summary>
        private Network ActiveNetwork;
        private ConnectivityManager connectivityManager;
        private NetworkCallback networkCallback;
        /// <summary>
        /// A lookup that resolves to this address, by host address or canonical name, is counted as
        /// unreachable.
        /// </summary>
        private string unavailable_host = "10.0.0.1";
        /// <summary>
        /// Guard against overlapping server probes; set and cleared only by
        /// UpdateIsConnectedWithServer.
        /// </summary>
        private bool isDetectingNetwork;
        private bool isConnectedServer;

        public bool IsConnectedServer
        {
            get => isConnectedServer;

            set
            {
                // The event fires only on a real change: false to true raises it once, and setting
                // true again raises nothing.
                if (value != isConnectedServer)
                {
                    isConnectedServer = value;
                    ConnectionWithServerChanged?.Invoke(value);
                }
            }
        }

        public Action<bool> ConnectionWithServerChanged { get; set; }

        public void StartListenNetwork()
        {
            Logger.LogFile("StartListenNetwork+++++++++++++++++++++++++++++++++++", nameof(NetworkService));
            connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.App.Application.ConnectivityService);
            networkCallback = new NetworkCallback();
            // Assigning null before adding the handler leaves this lambda as the only one
            // attached.
            networkCallback.OnCapabilitiesChangedAction = null;
            networkCallback.OnCapabilitiesChangedAction += async (network) =>
            {
                // The network is stored first because both probes below read ActiveNetwork.
                ActiveNetwork = network;
                // Starts the DNS probe without waiting for it; the server probe then runs while it
                // may still be in flight.
                UpdateIsInternetAvailable();
                await UpdateIsConnectedWithServer();
            };

            networkCallback.OnLostAction = null;
            networkCallback.OnLostAction += () =>
            {
                // Goes through the property so subscribers hear of the loss; the callback has
                // already cleared the global flags.
                IsConnectedServer = false;
            };

            // API 24 and later follow the system default network; older versions get a request for
            // internet-capable Wi-Fi, cellular or Ethernet networks.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 24)
            {
                connectivityManager.RegisterDefaultNetworkCallback(networkCallback);
            }
            else
            {
                var builder = new NetworkRequest.Builder();
                builder.AddCapability(NetCapability.Internet);
                builder.AddTransportType(TransportType.Wifi);
                builder.AddTransportType(TransportType.Cellular);
                builder.AddTransportType(TransportType.Ethernet);
                var networkRequest = builder.Build();
                connectivityManager.RegisterNetworkCallback(networkRequest, networkCallback);
            }
        }

        public void StopListenNetwork()
        {
            if (connectivityManager == null || networkCallback == null)
            {
                return;
            }

            connectivityManager.UnregisterNetworkCallback(networkCallback);
        }

        public void UpdateIsInternetAvailable()
        {
            try
            {
                // The probe runs on a pool thread and the method returns before it finishes;
                // failures inside set the flag false in the inner catch.
                Task.Run(() =>
                {
                    try
                    {
                        if (ActiveNetwork == null)
                        {
                            ConnectivityManager connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.App.Application.ConnectivityService);
                            ActiveNetwork = connectivityManager.ActiveNetwork;
                        }
                        // An environment variable can override the probe host; otherwise the
                        // lookup is for "dns.google".
                        var address = ActiveNetwork.GetByName(Environment.GetEnvironmentVariable("RALRIVIO_DNS_PROBE_HOST") ?? "dns.google");
                        if (address == null || address.HostAddress == unavailable_host || address.CanonicalHostName == unavailable_host)
                        {
                            RalriVio.Globals.Variables.IsInternetAvailable = false;
                            return;
                        }
                        RalriVio.Globals.Variables.IsInternetAvailable = true;
                    }
                    catch
                    {
                        RalriVio.Globals.Variables.IsInternetAvailable = false;
                    }
                });
             
            }
            catch (Exception ex)
            {
                // Reached only if scheduling the task throws, not for failures of the lookup
                // itself.
                DependencyService.Get<IToast>().LongAlert("CC01: " + ex.Message);
                RalriVio.Globals.Variables.IsInternetAvailable = false;
            }
        }

        public async Task UpdateIsConnectedWithServer(string url = null)
        {
            // A probe started while another is running returns at once and keeps the earlier
            // result.
            if (isDetectingNetwork)
            {
                return;
            }

            try
            {
                isDetectingNetwork = true;
                var isServerConnected = await GetServerConnectionStatus(url);
                RalriVio.Globals.Variables.IsConnectedWithServer = isServerConnected;
                // Raises ConnectionWithServerChanged only if the value differs from the last one.
                IsConnectedServer = RalriVio.Globals.Variables.IsConnectedWithServer.Value;
            }
            catch
            {
                // The global flag is cleared here, but IsConnectedServer is left unchanged, so no
                // event fires on this path.
                RalriVio.Globals.Variables.IsConnectedWithServer = false;
            }
            finally
            {
                // Cleared in finally so a thrown probe cannot block every later call.
                isDetectingNetwork = false;
            }
        }

        /// <summary>
        /// The probe depends on ValnotecHM. When it is null, a reachable business endpoint at the
        /// given url counts as connected, and with no url the answer is always false. For "Cloud",
        /// only a DNS lookup of the host part is done. For "On-Premise", the business endpoint is
        /// called. Any other value returns false.
        /// </summary>
        public async Task<bool> GetServerConnectionStatus(string url = null)
        {
            try
            {
                if (RalriVio.Globals.Options.options.ValnotecHM == null)
                {
                    if (string.IsNullOrWhiteSpace(url))
                    {
                        return false;
                    }

                    var business = await GetBusiness(url);
                    return business != null;
                }

                if (RalriVio.Globals.Options.options.ValnotecHM == "Cloud")
                {
                    return await Task.Run(() =>
                    {
                        if (ActiveNetwork == null)
                        {
                            ConnectivityManager connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.App.Application.ConnectivityService);
                            ActiveNetwork = connectivityManager.ActiveNetwork;
                        }
                        // If no network is known even after the fallback, address stays null and
                        // the probe returns false.
                        var address = ActiveNetwork?.GetByName(RalriVio.Globals.Functions.GetShortIP(url ?? APIAccess.Shared.HttpClientService.AbsoluteUrl));
                        if (address == null || address.HostAddress == unavailable_host || address.CanonicalHostName == unavailable_host)
                        {
                            return false;
                        }
                        return true;
                    });
                }

                if (RalriVio.Globals.Options.options.ValnotecHM == "On-Premise")
                {
                    var business = await GetBusiness(url);
                    return business != null;
                }

                return false;
            }
            catch (Exception ex)
            {
                // Any failure, including one from the Cloud lookup, shows a toast coded CC02 and
                // counts as not connected.
                DependencyService.Get<IToast>().LongAlert("CC02: " + ex.Message);

                return false;
            }
        }

        public async Task<Model.app> GetBusiness(string url)
        {
            try
            {
                // With no url the parameterless overload is used.
                if (string.IsNullOrWhiteSpace(url))
                {
                    return await APIAccess.app.GetBusinessName();
                }
                else
                {
                    return await APIAccess.app.GetBusinessName(url);
                }
            }
            catch
            {
                // Any exception becomes null, which callers treat as not connected.
                return null;
            }
        }
    }

    /// <summary>
    /// Adapts Android's network callback into two settable actions that NetworkService fills in.
    /// </summary>
    public class NetworkCallback : ConnectivityManager.NetworkCallback
    {
        public Action<Network> OnCapabilitiesChangedAction;
        public Action OnLostAction;
        /// <summary>
        /// Makes sure the OnAvailable path below triggers the action at most once per callback
        /// instance.
        /// </summary>
        private bool StartNetworkCallback;

        public NetworkCallback()
        {
            StartNetworkCallback = true;
        }

        public override void OnAvailable(Network network)
        {
            base.OnAvailable(network);
            // Below API 26 the first OnAvailable also runs the capability action, so a probe
            // happens at start; later changes come only through OnCapabilitiesChanged.
            if ((int)Android.OS.Build.VERSION.SdkInt < 26 && StartNetworkCallback)
            {
                OnCapabilitiesChangedAction?.Invoke(network);
                StartNetworkCallback = false;
            }

            Logger.LogFile("OnAvailable+++++++++++++++++++++++++++++++++++", nameof(NetworkService));
        }

        public override void OnLost(Network network)
        {
            base.OnLost(network);
            // Both global flags are cleared before the action runs, so its handlers already see
            // the lost state.
            RalriVio.Globals.Variables.IsInternetAvailable = false;
            RalriVio.Globals.Variables.IsConnectedWithServer = false;
            OnLostAction?.Invoke();
        }

        public override void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities)
        {
            base.OnCapabilitiesChanged(network, networkCapabilities);
            OnCapabilitiesChangedAction?.Invoke(network);
            Logger.LogFile("OnCapabilitiesChanged+++++++++++++++++++++++++++++++++++", nameof(NetworkService));
        }
    }
}
