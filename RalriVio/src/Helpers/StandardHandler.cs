/*
 * HttpClient handler that asks for gzip-compressed responses, decompresses them automatically, and
 * marks every outgoing request as HTTP/2 before passing it on.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace RalriVio.Helpers
{
    public class StandardHandler : HttpClientHandler
    {
        public StandardHandler()
        {
            AutomaticDecompression = DecompressionMethods.GZip;
        }
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // The version is set on each request, replacing whatever the caller chose.
            request.Version = new Version(2, 0);
            request.Headers.AcceptEncoding.Add(new System.Net.Http.Headers.StringWithQualityHeaderValue("gzip"));
            return base.SendAsync(request, cancellationToken);
        }
    }

}
