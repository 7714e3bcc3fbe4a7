// Test helper: starts the server stand-ins (stubs/Servers) and Azurite on free loopback ports and
// points the app's outside addresses (the RALRIVIO_* settings) at them. Meant as one fixture per test
// run (xunit collection fixture), since the app reads its settings once; Start(seed) restarts the
// servers on the same ports with a fresh store holding the seed's rows and replies (stubs/Servers/Store.cs).
// The servers listen on a loopback address of their own (127.0.0.2-20, the first whose port 7300 is free), the ERP
// one on the product's own port 7300, so that the address a user types in BusinessEntry is the plain IP
// (BusinessAddress) that the app turns into https://<address>:7300.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

namespace RalriVio.Tests.Infrastructure
{
    public sealed class ServerFixture : IDisposable
    {
        public readonly string Host = FreeHost();
        public string BusinessAddress => Host;
        public readonly int ErpPort = 7300, MessagingPort = FreePort(), LicensePort = FreePort(), BlobPort = FreePort();
        public string ErpUrl => $"https://{Host}:{ErpPort}";
        readonly string root, work = Path.Combine(Path.GetTempPath(), "ralrivio-servers-" + Guid.NewGuid().ToString("N"));
        Process servers;
        readonly object log = new object();
        /// <summary>What the servers printed (one line a request), for a test's failure message.</summary>
        public string Log => Path.Combine(work, "servers.log");

        public ServerFixture()
        {
            root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "RalriVio.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            // the phone's own storage (app data, licence file, local database) is fresh for each test run
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(work, "device")).FullName);
            Run("stubs/Servers/certs.sh");
            Run($"stubs/Servers/azurite.sh {BlobPort} {work}/azurite");
            var blob = $"http://127.0.0.1:{BlobPort}/devstoreaccount1";
            Environment.SetEnvironmentVariable("RALRIVIO_LICENSE_URL", $"https://{Host}:{LicensePort}");
            Environment.SetEnvironmentVariable("RALRIVIO_MESSAGING_URL", $"https://{Host}:{MessagingPort}");
            Environment.SetEnvironmentVariable("RALRIVIO_NEWSFEED_URL", $"https://{Host}:{MessagingPort}/newsfeed");
            Environment.SetEnvironmentVariable("RALRIVIO_BLOB_CONNECTION_STRING", "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;"
                + $"AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;BlobEndpoint={blob};");
            Environment.SetEnvironmentVariable("RALRIVIO_BLOB_STORAGE_HOST", blob);
            Environment.SetEnvironmentVariable("RALRIVIO_BLOB_CDN_HOST", blob);
            Environment.SetEnvironmentVariable("RALRIVIO_DNS_PROBE_HOST", "localhost");
            Start(null);
        }

        /// <summary>(Re)starts the servers with a fresh store and this seed (JSON text, or null).</summary>
        public void Start(string seed)
        {
            Stop();
            var data = Path.Combine(work, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            var dll = Path.Combine(root, "stubs/Servers/bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0/Servers.dll");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (var arg in new[] { dll, "--Host", Host, "--ErpPort", $"{ErpPort}", "--MessagingPort", $"{MessagingPort}", "--LicensePort", $"{LicensePort}", "--Data", data })
                info.ArgumentList.Add(arg);
            if (seed != null)
            {
                File.WriteAllText(Path.Combine(data, "seed.json"), seed);
                info.ArgumentList.Add("--Seed");
                info.ArgumentList.Add(Path.Combine(data, "seed.json"));
            }
            var ready = new ManualResetEventSlim();
            servers = Process.Start(info);
            servers.OutputDataReceived += (s, e) => { if (e.Data?.StartsWith("Servers ready") == true) ready.Set(); if (e.Data != null) lock (log) File.AppendAllText(Log, e.Data + "\n"); };
            servers.BeginOutputReadLine();
            if (!ready.Wait(TimeSpan.FromSeconds(60))) throw new InvalidOperationException("the server stand-ins did not start: " + dll);
        }

        /// <summary>The rows the ERP stand-in holds in a table now (its store file, written after each write).</summary>
        public List<JsonObject> Rows(string table)
        {
            var store = new DirectoryInfo(work).GetFiles("store.json", SearchOption.AllDirectories).OrderBy(f => f.LastWriteTimeUtc).Last();
            return (JsonNode.Parse(File.ReadAllText(store.FullName))["tables"][table] as JsonArray)?.Select(r => (JsonObject)r).ToList() ?? new List<JsonObject>();
        }

        /// <summary>Stops the servers (the app then finds its server unreachable, as offline); Start brings them back.</summary>
        public void Stop()
        {
            if (servers != null && !servers.HasExited) { servers.Kill(); servers.WaitForExit(); }
        }

        void Run(string script)
        {
            using var bash = Process.Start(new ProcessStartInfo("bash", script) { WorkingDirectory = root });
            bash.WaitForExit();
            if (bash.ExitCode != 0) throw new InvalidOperationException(script + " failed");
        }

        static string FreeHost()
        {
            // from a random one on, so that a run whose servers are restarting keeps its address from other runs
            var first = new Random().Next(19);
            for (int k = 0, i = 2 + first; k < 19; k++, i = 2 + (first + k) % 19)
                try
                {
                    var listener = new TcpListener(IPAddress.Parse("127.0.0." + i), 7300);
                    listener.Start();
                    listener.Stop();
                    return "127.0.0." + i;
                }
                catch (SocketException) { }
            throw new InvalidOperationException("no loopback address with port 7300 free");
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Stop();
            var pid = Path.Combine(work, "azurite/azurite.pid");
            if (File.Exists(pid)) try { Process.GetProcessById(int.Parse(File.ReadAllText(pid).Trim())).Kill(); } catch (ArgumentException) { }
            try { Directory.Delete(work, true); } catch (IOException) { }
        }
    }
}
