/*
 * Each test that calls APIAccess first calls Start. Start brings up a loopback HTTP server whose
 * reply function answers every request, and points the static HttpClientService at it. The test
 * then calls APIAccess routes and Helper methods and checks both what the server recorded and what
 * the calls returned. Start also sets shared static state: the base URL, a token of "old" with
 * refresh token "r1", and a TokenChanged hook that records each new token. Dispose clears the
 * token and the hook so the next test begins from the same state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using APIAccess.Shared;
using Model;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>
    /// APIAccess's HttpClientService and Helper against a loopback HttpListener the test starts.
    /// HttpClientService is static, so these tests share one collection and run one at a time.
    /// </summary>
    [Collection("HttpClientService")]
    public class APIAccessTests : IDisposable
    {
        /// <summary>What a request brought: method, path, Authorization, Refresh-Token and body.</summary>
        public record Received(string Method, string Path, string Authorization, string RefreshToken, string Body);

        /// <summary>HTTP server on a free loopback port; reply(request, response) answers each request.</summary>
        sealed class LoopbackServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public readonly ConcurrentQueue<Received> Requests = new ConcurrentQueue<Received>();
            public readonly string BaseUrl;

            /// <summary>
            /// reply gets the recorded request and the live response, so it can set the status code
            /// or headers before returning the body text; a null return is sent as an empty body.
            /// </summary>
            public LoopbackServer(Func<Received, HttpListenerResponse, string> reply)
            {
                // Binding a TcpListener to port 0 makes the OS pick a free port; the listener is
                // stopped at once and only the number is kept for the HttpListener.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                BaseUrl = "http://127.0.0.1:" + port;
                // HttpListener prefixes must end with a slash, so BaseUrl + "/" catches every path
                // under the port.
                listener.Prefixes.Add(BaseUrl + "/");
                listener.Start();
                // A single background loop serves requests one at a time until Dispose closes the
                // listener; GetContextAsync then throws and the catch ends the loop.
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = await listener.GetContextAsync(); } catch { return; }
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        Received received = new Received(context.Request.HttpMethod, context.Request.Url.AbsolutePath,
                            context.Request.Headers["Authorization"], context.Request.Headers["Refresh-Token"], body);
                        // The request is queued before reply runs, so tests can count requests
                        // even when reply answers with an error status.
                        Requests.Enqueue(received);
                        // JSON is the default content type; reply runs afterwards and may override
                        // it, as the failure test does with text/plain.
                        context.Response.ContentType = "application/json";
                        string text = reply(received, context.Response) ?? "";
                        byte[] bytes = Encoding.UTF8.GetBytes(text);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
            }

            public void Dispose() => listener.Close();
        }

        LoopbackServer server;
        /// <summary>
        /// Locked on each add because concurrent requests in the refresh test may report a new
        /// token at the same time.
        /// </summary>
        readonly List<string> tokensChanged = new List<string>();

        LoopbackServer Start(Func<Received, HttpListenerResponse, string> reply)
        {
            server = new LoopbackServer(reply);
            HttpClientService.Initialize(new HttpClientHandler());
            HttpClientService.AbsoluteUrl = server.BaseUrl;
            // These values are what the other tests check against: the login request must carry
            // "Bearer old", and the refresh endpoint only accepts refresh token "r1".
            HttpClientService._token = new LoginResult { Token = "old", RefreshToken = "r1" };
            HttpClientService.TokenChanged = t => { lock (tokensChanged) tokensChanged.Add(t); return Task.CompletedTask; };
            return server;
        }

        public void Dispose()
        {
            server?.Dispose();
            HttpClientService._token = null;
            HttpClientService.TokenChanged = null;
        }

        [Fact]
        public async Task RoutesGoUnderApiWithBearerTokenAndDeclaredNames()
        {
            // Only login and the getdate routes get a body; any other path would get an empty
            // reply.
            Start((r, resp) => r.Path switch
            {
                "/api/login" => "{\"isSuccess\":true,\"token\":\"abc\",\"refreshToken\":\"r2\"}",
                _ when r.Path.StartsWith("/api/version/getdate/") => "\"2026-01-02T03:04:05\"",
                _ => null
            });

            LoginResult login = await APIAccess.token.LoginAsync(new LoginCredential { UserID = "u1", Pwd = "hash" });
            // The date route is called three ways: relative to the configured URL, with an
            // explicit base URL, and synchronously; all three must reach the same path and return
            // the same date.
            DateTime relative = await APIAccess.version.GetDateAsync();
            DateTime absolute = await APIAccess.version.GetDateAsync(server.BaseUrl);
            DateTime sync = APIAccess.version.GetDate();

            Received[] requests = server.Requests.ToArray();
            Assert.Equal(("POST", "/api/login"), (requests[0].Method, requests[0].Path));
            Assert.Contains("\"UserID\":\"u1\"", requests[0].Body);
            Assert.Equal("Bearer old", requests[0].Authorization);
            Assert.True(login.IsSuccess);
            Assert.Equal("abc", login.Token.ToString());
            Assert.Equal("r2", login.RefreshToken);
            // fullURL: true takes the caller's "{baseUrl}/api/..." as it is, without a second "/api/"
            Assert.All(requests.Skip(1), r => Assert.StartsWith("/api/version/getdate/", r.Path));
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), relative);
            Assert.Equal(relative, absolute);
            Assert.Equal(relative, sync);
        }

        [Fact]
        public async Task OptimizedDiscountRowsAreReadByPosition()
        {
            Guid customer = Guid.NewGuid(), item = Guid.NewGuid();
            // Each row comes back as a positional array of customer id, item id, discount and
            // amount, so the test swaps the two ids in the second row to prove the fields are
            // taken by position and not by type.
            Start((r, resp) => $"[[\"{customer}\",\"{item}\",1.5,20],[\"{item}\",\"{customer}\",3,0]]");

            List<Model.sale_customer_item_discount> rows = await APIAccess.sale_customer_item_discount.GetOptimizedByCacheKey(Guid.NewGuid());

            Assert.Equal(2, rows.Count);
            Assert.Equal((customer, item, 1.5m, 20m), (rows[0].customerid, rows[0].itemid, rows[0].discount, rows[0].discount_amount));
            Assert.Equal((item, customer, 3m, 0m), (rows[1].customerid, rows[1].itemid, rows[1].discount, rows[1].discount_amount));
        }

        [Fact]
        public void ConverterWritesTheRowsWithoutCallingItselfAgain()
        {
            Guid customer = Guid.NewGuid(), item = Guid.NewGuid();
            var options = new System.Text.Json.JsonSerializerOptions();
            // The converter is registered globally, so it is also consulted for the rows it writes
            // itself. The test passes only if Serialize returns and the row comes out as an object
            // with a named itemid.
            options.Converters.Add(new ItemDiscountConverter());

            string json = System.Text.Json.JsonSerializer.Serialize(new List<Model.sale_customer_item_discount> { new Model.sale_customer_item_discount { customerid = customer, itemid = item, discount = 1.5m, discount_amount = 20 } }, options);

            Assert.Contains($"\"itemid\":\"{item}\"", json);
        }

        [Fact]
        public async Task UnauthorizedRequestsRefreshTheTokenOnceAndAreSentAgain()
        {
            // The refresh endpoint accepts only refresh token "r1" and hands back "Bearer new" in
            // a header. Every other route answers 401 until a request carries that new bearer
            // token.
            Start((r, resp) =>
            {
                if (r.Path == "/api/login/refreshtoken")
                {
                    if (r.RefreshToken != "r1") { resp.StatusCode = 401; return null; }
                    resp.Headers["Authorization"] = "Bearer new";
                    return "1";
                }
                if (r.Authorization != "Bearer new") { resp.StatusCode = 401; return null; }
                return "[{\"routeid\":\"" + Guid.Empty + "\"}]";
            });

            // All three calls start with "Bearer old" and get 401. The asserts require a single
            // refresh request, a single TokenChanged call with "new", and then three resent
            // requests with the new token.
            IEnumerable<Model.route>[] results = await Task.WhenAll(Enumerable.Range(0, 3).Select(_ => APIAccess.route.GetAsync()));

            Assert.All(results, r => Assert.Single(r));
            Assert.Single(server.Requests, r => r.Path == "/api/login/refreshtoken");
            Assert.Equal(new[] { "new" }, tokensChanged);
            Assert.Equal("new", HttpClientService._token.Token);
            Assert.Equal(3, server.Requests.Count(r => r.Path == "/api/route/Get" && r.Authorization == "Bearer new"));
        }

        [Fact]
        public async Task FailuresThrowWithTheServersTextAndEmptyRepliesGiveDefault()
        {
            Guid voucher = Guid.NewGuid();
            // Each path exercises one outcome: a 500 with text, a refused refresh, a 401 on a
            // route, a 204 with no body, and an unquoted plain-text reply.
            Start((r, resp) =>
            {
                switch (r.Path)
                {
                    case "/api/route/Get": resp.StatusCode = 500; return "route table is locked";
                    case "/api/login/refreshtoken": resp.StatusCode = 401; return null;
                    case "/api/task/GetUnfinished": resp.StatusCode = 401; return null;
                    case "/api/route/Save": resp.StatusCode = 204; return null;
                    default: resp.ContentType = "text/plain"; return "SV1-00007";
                }
            });

            HttpRequestException failed = await Assert.ThrowsAsync<HttpRequestException>(() => APIAccess.route.GetAsync());
            Assert.Equal("route table is locked", failed.Message);
            Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
            // a refused refresh leaves the 401 to the caller and the token as it was
            HttpRequestException refused = await Assert.ThrowsAsync<HttpRequestException>(() => Task.Run(() => APIAccess.task.GetUnfinished()));
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.Empty(tokensChanged);
            Assert.Equal("old", HttpClientService._token.Token);
            // The 204 with an empty body gives Save's default result of 0 instead of an error.
            Assert.Equal(0, await APIAccess.route.Save(new Model.route()));
            // The default branch answers text/plain without JSON quotes, and the ref id comes back
            // exactly as sent.
            Assert.Equal("SV1-00007", await APIAccess.sale_voucher.GetVoucherRefIDAsync(voucher));
        }

        [Fact]
        public void HelperWindowsFillMissingWeeksAndDaysAndAskTheServerForRefIds()
        {
            // Only the exact GenerateNewStringId path answers, and it returns the id as a quoted
            // JSON string.
            Start((r, resp) => r.Path == "/api/common/GenerateNewStringId/AJ1/stock_adjustment/stock_adjust_ref_id" ? "\"AJ1-26011400001\"" : null);

            (DateTime start, DateTime end) = Helper.GetDifference2DateByMonth(3);
            Assert.Equal((DateTime.Today.AddMonths(-3), DateTime.Today), (start, end));

            // 5 Jan 2026 is a Monday: three weeks, the middle one holds the server's row
            line_chart wednesday = new line_chart { x = "2026-01-14", y = 5 };
            // The window from 6 Jan (Tuesday) to 25 Jan (Sunday) spans the weeks starting 5, 12
            // and 19 Jan. The server row for 14 Jan fills the middle week and keeps its own date.
            // The missing weeks get their Monday date and y = 0.
            List<line_chart> weeks = Helper.FillRequireWeeks(new[] { wednesday }, new DateTime(2026, 1, 6), new DateTime(2026, 1, 25)).ToList();
            Assert.Equal(new[] { "2026-01-05", "2026-01-14", "2026-01-19" }, weeks.Select(w => w.x));
            Assert.Equal(new[] { 0m, 5m, 0m }, weeks.Select(w => w.y));

            // Each day from 1 to 3 Jan appears once: 2 Jan takes the server's 7, and the other two
            // days are filled with 0.
            List<bar_chart> days = Helper.FillRequireDays(new[] { new bar_chart { x = new DateTime(2026, 1, 2), y = 7 } }, new DateTime(2026, 1, 1), new DateTime(2026, 1, 3)).ToList();
            Assert.Equal(new[] { 1, 2, 3 }, days.Select(d => d.x.Day));
            Assert.Equal(new[] { 0m, 7m, 0m }, days.Select(d => d.y));

            Assert.Equal("AJ1-26011400001", Helper.GenerateNewStringId("AJ1", "stock_adjustment", "stock_adjust_ref_id"));
        }
    }
}
