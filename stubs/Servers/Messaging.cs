// Part of the server stand-in (see Program.cs): the messaging (chat) web API, its hub, the chat and
// news-feed web pages, and the ERP hub /ebshub. Routes are taken with or without an "api/" prefix,
// and their argument as a last path segment or as a query value.
using System;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;

namespace Servers
{
    /// <summary>The ERP hub: what one client sends (SendMessage) reaches the others (ReceiveMessage).</summary>
    public class EbsHub : Hub
    {
        public Task SendMessage(JsonElement message) => Clients.Others.SendAsync("ReceiveMessage", message);
    }

    /// <summary>The messaging hub, relaying in the same way.</summary>
    public class ChatHub : Hub
    {
        public Task SendMessage(JsonElement message) => Clients.Others.SendAsync("ReceiveMessage", message);
    }

    public class Messaging
    {
        readonly Store store;

        public Messaging(Store store, Schema schema)
        {
            this.store = store;
            schema.Keys["chatuseraccount"] = new[] { "userId" };
        }

        public async Task Handle(HttpContext ctx)
        {
            var segments = ((string)ctx.Request.RouteValues["path"] ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).SkipWhile(s => s == "api").ToArray();
            var route = string.Join("/", segments.Take(2)).ToLowerInvariant();
            var arg = segments.Length > 2 ? segments[2] : ctx.Request.Query.Select(q => q.Value.ToString()).FirstOrDefault();
            JsonNode answer;
            switch (route)
            {
                case "":
                    await Page(ctx, "Chat");
                    return;
                case "newsfeed":
                    await Page(ctx, "News feed");
                    return;
                case "chatuseraccount/login":
                    answer = Login(await JsonNode.ParseAsync(ctx.Request.Body, Store.Options) as JsonObject);
                    break;
                case "chatuseraccount/byuserid":
                    answer = store.Rows("chatuseraccount").FirstOrDefault(a => string.Equals(Store.Text(a["userId"]), arg, StringComparison.OrdinalIgnoreCase));
                    break;
                case "chatgroupmember/unseengroupcount":
                    answer = new JsonObject { ["unSeenCount"] = store.Rows("chatgroupmember").Count(m => Store.Matches(m, arg) && (decimal.TryParse(Store.Text(m["unSeenCount"]), out var n) ? n : 0) > 0) };
                    break;
                default:
                    ctx.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
            }
            ctx.Response.ContentType = "application/json; charset=utf-8";
            await ctx.Response.WriteAsync(answer?.ToJsonString(Store.Output) ?? "null");
        }

        /// <summary>chatuseraccount/login (ChatRequestInfo): the app user whose ERP user_tbl row has this
        /// rowid and pwd1 gets its chat account (made at first login) and a token (ResponseData).</summary>
        JsonNode Login(JsonObject request)
        {
            var appUserId = Store.Text(request?["AppUserId"]);
            var user = store.Rows("user_tbl").FirstOrDefault(u => string.Equals(Store.Text(u["rowid"]), appUserId, StringComparison.OrdinalIgnoreCase) && Store.Text(u["pwd1"]) == Store.Text(request?["Pwd"]));
            if (user == null) return new JsonObject { ["ResponseCode"] = 0, ["ResponseMessage"] = "Invalid user.", ["Result"] = null };
            var account = store.Rows("chatuseraccount").FirstOrDefault(a => Store.Text(a["appUserId"]) == appUserId && Store.Text(a["appId"]) == Store.Text(request["AppId"]));
            account ??= new JsonObject(Store.Options) { ["appId"] = Store.Text(request["AppId"]), ["appUserId"] = appUserId, ["userId"] = Guid.NewGuid().ToString(), ["name"] = Store.Text(user["username"]) };
            account["token1"] = Guid.NewGuid().ToString("N");
            account["token2"] = Guid.NewGuid().ToString("N");
            store.Put("chatuseraccount", (JsonObject)account.DeepClone());
            store.Save();
            return new JsonObject
            {
                ["ResponseCode"] = 1,
                ["ResponseMessage"] = "",
                ["Result"] = new JsonObject { ["userid"] = Store.Text(account["userId"]), ["name"] = Store.Text(account["name"]), ["appUserId"] = appUserId, ["token"] = Store.Text(account["token1"]), ["refreshtoken"] = Store.Text(account["token2"]) }
            };
        }

        /// <summary>A plain page naming who asked: the query (the news feed) or the #/exlogin/?... part
        /// of the address (the chat), without the tokens and password.</summary>
        static Task Page(HttpContext ctx, string title)
        {
            var asked = string.Join(", ", ctx.Request.Query.Where(q => !q.Key.Contains("token") && q.Key != "pwd").Select(q => q.Key + "=" + q.Value));
            ctx.Response.ContentType = "text/html; charset=utf-8";
            return ctx.Response.WriteAsync($@"<!DOCTYPE html><html><head><title>{title}</title></head><body><h1>{title}</h1><p id=""who"">Asked by: {WebUtility.HtmlEncode(asked)}</p>
<script>var q = new URLSearchParams(location.hash.split('?')[1] || ''); var who = [];
q.forEach(function (v, k) {{ if (k.indexOf('token') < 0 && k != 'pwd') who.push(k + '=' + v); }});
if (who.length) document.getElementById('who').textContent = 'Asked by: ' + who.join(', ');</script></body></html>");
        }
    }
}
