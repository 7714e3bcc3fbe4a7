/*
 * Runs the licence models through data-annotation validation and drives the static licence API
 * client against a local HTTP listener, to see how refusals and expired tokens reach the caller.
 * Validate collects the error messages of a model, and NewDevice builds a device in which only
 * phone and email vary. LoopbackServer answers every request through a handler lambda and logs
 * each one. Each client test first calls Initialize with the listener's URL. The client's settings
 * and tokens are static, so what one call sets still holds for the calls after it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace RalriVio.Tests
{
    /// <summary>
    /// Validation rules of the licence models and how the licence client surfaces a refusal.
    /// </summary>
    public class LicenseModelTests
    {
        static List<string> Validate(object model)
        {
            var results = new List<ValidationResult>();
            // Passing true for validateAllProperties runs every attribute, not just Required, so
            // format and length rules report too; an empty list means the model is valid.
            Validator.TryValidateObject(model, new ValidationContext(model), results, true);
            return results.Select(r => r.ErrorMessage).ToList();
        }

        /// <summary>
        /// The other fields get fixed, filled values, so the phone and email in a row alone decide
        /// whether validation passes.
        /// </summary>
        static LicenseModel.Device NewDevice(string phone, string email) => new LicenseModel.Device
        {
            deviceId = "dev-1",
            deviceType = "VALNOTEC Enterprise Mobile",
            businessName = "Shop",
            phone = phone,
            email = email
        };

        /// <summary>
        /// Empty and null rows both expect no error, so each field is checked only when it holds
        /// text.
        /// </summary>
        [Theory]
        [InlineData("", "", true)]                              // both optional
        [InlineData(null, null, true)]
        [InlineData("+95 9 123-4567", "a.b@shop.com.mm", true)]
        [InlineData("09-12345abc", "", false)]                  // letters in a phone number
        [InlineData("123", "", false)]                          // too few digits
        [InlineData("", "shop.com", false)]                     // no @
        [InlineData("", "a@shop", false)]                       // no dot in the domain
        [InlineData("", "a b@shop.com", false)]
        public void DevicePhoneAndEmail_OptionalButChecked(string phone, string email, bool valid)
        {
            List<string> errors = Validate(NewDevice(phone, email));
            Assert.Equal(valid, errors.Count == 0);
            // Ties the "Email invalid." message to the shared IsEmailValid check: the message must
            // be absent exactly when the email is empty or passes that check. In the "shop.com"
            // row both the check and the expected validity say invalid, so the message must be
            // present.
            Assert.Equal(LicenseModel.Shared.Functions.IsEmailValid(email) || string.IsNullOrEmpty(email), !errors.Contains("Email invalid."));
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("secret12", true)]
        [InlineData("abc12", false)]      // too short
        [InlineData("secretpw", false)]   // no digit
        [InlineData("12345678", false)]   // no letter
        [InlineData("secret 12", false)]  // white space
        public void LoginUserPassword_Strength(string pwd, bool valid)
        {
            // Only pwd varies; loginId and name are filled so that their rules add no errors.
            var user = new LicenseModel.LoginUser { loginId = "admin", name = "Admin", pwd = pwd };
            Assert.Equal(valid, Validate(user).Count == 0);
        }

        /// <summary>
        /// Serves every request with the given handler on a free loopback port.
        /// </summary>
        sealed class LoopbackServer : IDisposable
        {
            readonly HttpListener listener = new HttpListener();
            public string Url { get; }
            public List<string> Requests { get; } = new List<string>();

            public LoopbackServer(Func<HttpListenerRequest, (int status, string body)> handle)
            {
                // Binding a TcpListener to port 0 lets the OS pick a free port; it is read and
                // released at once so HttpListener can take it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://127.0.0.1:{port}";
                // HttpListener prefixes must end with "/", while Url is kept without it so the
                // client can append its paths.
                listener.Prefixes.Add(Url + "/");
                listener.Start();
                // The background loop serves one request at a time, in arrival order, until the
                // listener stops.
                Task.Run(async () =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        // GetContextAsync throws once Dispose has closed the listener, and the
                        // catch ends the loop.
                        try { ctx = await listener.GetContextAsync(); } catch { return; }
                        // Each log entry reads "METHOD path Authorization", with an empty last
                        // part when no header was sent. The lock is there because the test thread
                        // reads Requests while this loop adds to it.
                        lock (Requests) Requests.Add($"{ctx.Request.HttpMethod} {ctx.Request.Url.AbsolutePath} {ctx.Request.Headers["Authorization"]}");
                        var (status, body) = handle(ctx.Request);
                        // A null body from the handler is sent as an empty body.
                        byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                        ctx.Response.StatusCode = status;
                        ctx.Response.ContentType = "application/json";
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose() => listener.Close();
        }

        [Fact]
        public async Task LicenceClient_RefusalGivesNullOrTheServersMessage()
        {
            // Every request gets 403 with a JSON body that carries Status 0 and the message
            // "Licence refused".
            using var server = new LoopbackServer(_ => (403, "{\"Status\":0,\"Msg\":\"Licence refused\"}"));

            // As App.xaml.cs starts it: invalid status codes are not reported, a refusal reads as "no licence".
            LicenseAPIAccess.Shared.Functions.Initialize(server.Url, false, null, false, false);
            // With the fourth Initialize argument false, the 403 is not raised, and both GetById
            // and AddLicense come back null.
            Assert.Null(await LicenseAPIAccess.Device.Original.GetById("dev-1", "VALNOTEC Enterprise Mobile"));
            Assert.Null(await LicenseAPIAccess.Device.Original.AddLicense(new LicenseModel.AddLicense { deviceId = "dev-1", deviceType = "x", licenseKey = "AAAA-BBBB-CCCC-DDDD" }));
            // The device id and the type become path segments; the space in the type is escaped as
            // %20 and the path ends with a slash.
            Assert.Contains("GET /api/Device/dev-1/VALNOTEC%20Enterprise%20Mobile/", server.Requests[0]);

            // With checkInvalidStatusCode the caller's catch gets the server's message to show.
            LicenseAPIAccess.Shared.Functions.Initialize(server.Url, false, null, true, false);
            // With the fourth argument true, the same 403 becomes an HttpRequestException that
            // carries the status code and the server's Msg.
            var ex = await Assert.ThrowsAsync<HttpRequestException>(() => LicenseAPIAccess.Device.Original.DeviceUnInstall(new LicenseModel.Device()));
            Assert.Equal(HttpStatusCode.Forbidden, ex.StatusCode);
            Assert.Contains("Licence refused", ex.Message);
        }

        [Fact]
        public async Task LicenceClient_RefreshesAnExpiredTokenOnceAndRetries()
        {
            using var server = new LoopbackServer(req =>
            {
                // The refresh endpoint accepts only the refresh header "r1" and then returns the
                // token pair t2/r2; any other value gets 401.
                if (req.Url.AbsolutePath == "/api/LoginUser/refreshToken")
                    return req.Headers["Refresh-Token"] == "r1" ? (200, "{\"Token\":\"t2\",\"RefreshToken\":\"r2\"}") : (401, "");
                // Every other path accepts only "Bearer t2", so a call made with t1 gets 401
                // first.
                return req.Headers["Authorization"] == "Bearer t2" ? (200, "\"note\"") : (401, "");
            });

            LicenseAPIAccess.Shared.Functions.Initialize(server.Url, false, null, true, false);
            LicenseAPIAccess.Shared.Functions.SetBearerToken("t1");
            LicenseAPIAccess.Shared.Functions.SetRefreshToken("r1");

            Assert.Equal("note", await LicenseAPIAccess.Version.GetReleaseNote("app", "1.0"));
            // Three requests: the first call with t1 (401), the refresh with r1, and the retry
            // with t2; Requests[2] is the retry.
            Assert.Equal(3, server.Requests.Count);
            Assert.EndsWith("Bearer t2", server.Requests[2]);

            // A refresh token the server no longer takes: the 401 itself is reported.
            LicenseAPIAccess.Shared.Functions.SetBearerToken("t1");
            // The bearer is set back to t1 so the first call fails again. The refresh endpoint
            // rejects "old", so there is no retry and the call throws with 401.
            LicenseAPIAccess.Shared.Functions.SetRefreshToken("old");
            var ex = await Assert.ThrowsAsync<HttpRequestException>(() => LicenseAPIAccess.Version.GetReleaseNote("app", "1.0"));
            Assert.Equal(HttpStatusCode.Unauthorized, ex.StatusCode);
        }
    }
}
