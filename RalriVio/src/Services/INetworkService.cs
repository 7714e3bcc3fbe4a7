/*
 * Network monitoring contract, run between StartListenNetwork and StopListenNetwork, with async
 * server checks taking an optional url and a ConnectionWithServerChanged callback carrying the
 * bool result.
 */
using System;
using System.Threading.Tasks;

namespace RalriVio.Services
{
    public interface INetworkService
    {
        Action<bool> ConnectionWithServerChanged { get; set; }

        void StartListenNetwork();
        void StopListenNetwork();
        void UpdateIsInternetAvailable();
        Task UpdateIsConnectedWithServer(string url = null);
        Task<bool> GetServerConnectionStatus(string url = null);
    }
}
