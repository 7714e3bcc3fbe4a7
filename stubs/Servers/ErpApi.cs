// Part of the server stand-in (see Program.cs): the ERP web API at /api/{controller}/{action}/{values}.
// A generic JSON store: a POST write keeps its body in the table named by the controller, keyed by the
// body's id field, and answers the rows affected (a voucher's write whose dirtyat is older than the
// stored one answers -2: only the voucher and order callers handle that refusal);
// a delete removes the row (a purchase attachment is kept in, and taken out of, its voucher); reads
// answer from the stored rows, in the form the APIAccess wrapper of the route expects. login, login/refreshtoken,
// version/getdate and common/GenerateNewStringId do what their names say.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public class ErpApi
    {
        readonly Store store;
        readonly Schema schema;
        readonly int tokenSeconds;

        public ErpApi(Store store, Schema schema, int tokenSeconds)
        {
            this.store = store;
            this.schema = schema;
            this.tokenSeconds = tokenSeconds;
            schema.Keys["_token"] = new[] { "token" };
        }

        public static string Now() => DateTime.Now.ToString("o");

        // the tables whose callers read the stored dirtyat back after a save and handle a refusal (-2)
        static readonly string[] Guarded = { "sale_voucher", "purchase_voucher" };

        public async Task Handle(HttpContext ctx)
        {
            var segments = ((string)ctx.Request.RouteValues["path"] ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            var body = await ReadBody(ctx.Request);
            var route = string.Join("/", segments).ToLowerInvariant();

            if (route != "login" && route != "login/refreshtoken" && !Authorized(ctx.Request))
            {
                ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            if (segments.Length == 3 && route.StartsWith("version/getdate/"))
            {
                await Write(ctx, JsonValue.Create(DateTime.Now));
                return;
            }
            // a seeded reply answers its route and every longer path under it (e.g. "version" for version/{guid})
            for (int n = segments.Length; n > 0; n--)
                if (store.Replies.TryGetValue(string.Join("/", segments.Take(n)), out var reply))
                {
                    await Write(ctx, reply);
                    return;
                }
            if (route == "login") await Write(ctx, Login(body as JsonObject));
            else if (route == "login/refreshtoken") await Write(ctx, Refresh(ctx));
            else if (segments.Length == 5 && route.StartsWith("common/generatenewstringid/")) await Write(ctx, NewStringId(segments[2], segments[3], segments[4]));
            else
            {
                var template = schema.Find(ctx.Request.Method, segments);
                if (template == null || segments.Length == 0)
                {
                    ctx.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }
                if (template.CacheBuster) segments = segments.Take(segments.Length - 1).ToArray();
                var table = segments[0];
                var action = segments.Length > 1 ? segments[1] : "";
                var values = segments.Skip(2).Where(v => v != "null").ToArray();
                JsonNode answer;
                if (template.Kind == Kind.Bytes) return;  // exports (SaveFile): nothing stored makes a file
                if (ctx.Request.Method == "DELETE")
                    answer = store.Rows(table).Count(r => values.All(v => Store.Matches(r, v)) && store.Remove(table, store.KeyOf(table, r)));
                else if (ctx.Request.Method == "POST" && !action.StartsWith("Get", StringComparison.OrdinalIgnoreCase))
                    answer = Save(table, action, body, template.Kind);
                else
                    answer = Read(table, action, values, body, template.Kind);
                if (ctx.Request.Method != "GET" && ctx.Request.Method != "PATCH") store.Save();
                await Write(ctx, answer);
            }
        }

        static async Task<JsonNode> ReadBody(HttpRequest request)
        {
            if (request.HasFormContentType)
            {
                // the client's multipart form: the body as the JSON part "param", then files (not kept)
                var form = await request.ReadFormAsync();
                return form.TryGetValue("param", out var param) ? JsonNode.Parse((string)param, Store.Options) : null;
            }
            var text = await new System.IO.StreamReader(request.Body).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text, Store.Options);
        }

        static Task Write(HttpContext ctx, JsonNode answer)
        {
            ctx.Response.ContentType = "application/json; charset=utf-8";
            return ctx.Response.WriteAsync(answer?.ToJsonString(Store.Output) ?? "null");
        }

        /// <summary>A write: rows are stored, merged into the stored row of the same key; a Delete*
        /// action removes them; a body of ids (QueryLockUnlock) updates those rows.</summary>
        JsonNode Save(string table, string action, JsonNode body, Kind kind)
        {
            var rows = body is JsonArray array ? array.OfType<JsonObject>().ToList() : body is JsonObject one ? new List<JsonObject> { one } : new List<JsonObject>();
            if (kind != Kind.Number)
            {
                // sends and requests (email/send, payment/RequestClaimPayment...) are recorded; a send
                // answers as a message that was sent (ResponseData), a request the answer a test seeds
                rows.ForEach(r => store.Put(table, r));
                return action.Equals("send", StringComparison.OrdinalIgnoreCase) ? new JsonObject { ["ResponseCode"] = 1, ["ResponseMessage"] = "Sent" } : null;
            }
            if (action.Equals("SaveMobile", StringComparison.OrdinalIgnoreCase) && body is JsonObject post)
                rows = Payments(table, post);
            if (action.Equals("SaveVoucherAndPayment", StringComparison.OrdinalIgnoreCase) && body is JsonObject both)
            {
                // post_sale_voucher_payment: the voucher is saved as sale_voucher/SaveFromDesktop saves it, then its payment
                var saved = Save("sale_voucher", "SaveFromDesktop", both["voucher"], kind);
                if ((int)saved <= 0) return saved;
                rows = both["payment"] is JsonObject payment ? Payments(table, payment) : new List<JsonObject>();
            }
            if (action.EndsWith("PurchaseAttachment", StringComparison.OrdinalIgnoreCase) && body is JsonObject attachment)
            {
                // Save/DeletePurchaseAttachment: the attachment is kept in its voucher's purchase_attachments (the same aid
                // replaced), where the app reads it back; a delete takes out only that one. The voucher is then written back.
                var voucher = store.Get(table, Store.Text(attachment["voucherid"]));
                var stored = voucher?["purchase_attachments"] as JsonArray ?? new JsonArray();
                var kept = stored.Where(a => Store.Text(a?["aid"]) != Store.Text(attachment["aid"])).Select(a => a.DeepClone()).ToList();
                var delete = action.StartsWith("Delete", StringComparison.OrdinalIgnoreCase);
                if (voucher == null || (delete && kept.Count == stored.Count)) return 0;
                if (!delete) kept.Add(attachment.DeepClone());
                voucher["purchase_attachments"] = new JsonArray(kept.ToArray());
                rows = new List<JsonObject> { voucher };
                action = "Save";
            }
            int count = 0;
            foreach (var row in rows)
            {
                if (action.StartsWith("Delete", StringComparison.OrdinalIgnoreCase))
                {
                    count += store.Remove(table, store.KeyOf(table, row)) ? 1 : 0;
                    continue;
                }
                var ids = store.KeyFields(table, row).Length == 0 ? row["ids"] as JsonArray : null;
                var targets = ids != null ? ids.Select(id => store.Get(table, Store.Text(id))).Where(r => r != null).ToList() : new List<JsonObject> { store.Get(table, store.KeyOf(table, row)) };
                var sentDirtyAt = ids != null ? row["date"] : row[Store.Field(row, "dirtyat") ?? "dirtyat"];
                if (Guarded.Contains(table, StringComparer.OrdinalIgnoreCase) && targets.Any(t => Older(sentDirtyAt, t?[Store.Field(t, "dirtyat") ?? "dirtyat"]))) return -2;
                foreach (var target in targets)
                {
                    var stored = target ?? new JsonObject(Store.Options);
                    foreach (var field in row.Where(f => ids == null || (f.Key != "ids" && f.Key != "date")).ToList())
                        stored[field.Key] = field.Value?.DeepClone();
                    var dirtyAt = Store.Field(stored, "dirtyat");
                    if (dirtyAt != null) stored[dirtyAt] = Now();
                    store.Put(table, stored);
                    count++;
                }
            }
            return count;
        }

        /// <summary>A mobile payment (post_sale_payment, post_purchase_payment): each payment (payments,
        /// or the one payment) is a row of its own, with the voucher payments that name it beside it.</summary>
        List<JsonObject> Payments(string table, JsonObject post)
        {
            var payments = post["payments"] as JsonArray ?? new JsonArray(post["payment"]?.DeepClone());
            var lines = (post["voucher_payments"] as JsonArray)?.OfType<JsonObject>().ToList() ?? new List<JsonObject>();
            return payments.OfType<JsonObject>().Select(p =>
            {
                var row = (JsonObject)p.DeepClone();
                var key = store.KeyFields(table, row).FirstOrDefault();
                row["voucher_payments"] = new JsonArray(lines.Where(l => key != null && Store.Text(l[key]) == Store.Text(row[key])).Select(l => l.DeepClone()).ToArray());
                return row;
            }).ToList();
        }

        /// <summary>GET common/GenerateNewStringId/{prefix}/{table}/{column}: the next reference id of the day,
        /// prefix-yyMMdd and a five-digit number after the highest stored one (a leading '@' is ignored).</summary>
        JsonNode NewStringId(string prefix, string table, string column)
        {
            var stem = prefix + "-" + DateTime.Now.ToString("yyMMdd");
            var last = store.Rows(table).Select(r => Store.Text(r[Store.Field(r, column) ?? column])?.TrimStart('@'))
                .Where(v => v != null && v.StartsWith(stem, StringComparison.OrdinalIgnoreCase) && int.TryParse(v.Substring(stem.Length), out _))
                .Select(v => int.Parse(v.Substring(stem.Length))).DefaultIfEmpty(0).Max();
            return stem + (last + 1).ToString("D5");
        }

        static bool Older(JsonNode sent, JsonNode stored)
        {
            return DateTime.TryParse(Store.Text(sent), out var s) && DateTime.TryParse(Store.Text(stored), out var t) && s < t;
        }

        /// <summary>A read answers the rows whose fields hold every value of the path (a body of ids
        /// picks rows by key), in the form the route's wrapper expects.</summary>
        JsonNode Read(string table, string action, string[] values, JsonNode body, Kind kind)
        {
            var rows = store.Rows(table).Where(r => values.All(v => Store.Matches(r, v))).ToList();
            if (body is JsonArray ids)
                rows = rows.Where(r => ids.Any(id => Store.Text(id) == store.KeyOf(table, r))).ToList();
            if (action.Equals("GetPurchaseRequestItems", StringComparison.OrdinalIgnoreCase))
                // purchase_request_item: each request's detail lines with the request's branch, date, ref and requester
                rows = rows.SelectMany(r => (r["detail"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(d =>
                {
                    var line = (JsonObject)d.DeepClone();
                    foreach (var name in new[] { "branchid", "prdate", "refid", "requ_by" }) line[name] = r[Store.Field(r, name) ?? name]?.DeepClone();
                    return line;
                })).ToList();
            if (action.Equals("GetUnfinished", StringComparison.OrdinalIgnoreCase))
                // task: the tasks whose status is not an end status of the app's (variables._task_end_status: E, F, H)
                rows = rows.Where(r => !new[] { "E", "F", "H" }.Contains(Store.Text(r["status"]))).ToList();
            if (kind == Kind.List) return new JsonArray(rows.ToArray());
            if (kind == Kind.Row) return (values.Length > 0 ? store.Get(table, values[0]) : null) ?? rows.FirstOrDefault();
            var name = action.StartsWith("Get", StringComparison.OrdinalIgnoreCase) ? action.Substring(3) : action;
            var first = rows.FirstOrDefault();
            var field = Store.Field(first, name);
            if (field != null) return first[field]?.DeepClone();
            if (kind == Kind.Number) return action.Contains("count", StringComparison.OrdinalIgnoreCase) ? rows.Count : 0;
            if (kind == Kind.Bool) return rows.Count > 0;
            return null;
        }

        // Tokens are rows of the table "_token": { token, refreshtoken, userid, expire_at }.
        bool Authorized(HttpRequest request)
        {
            var token = request.Headers.Authorization.ToString().Replace("Bearer", "").Trim();
            if (token == "" || token == "null") return true;
            var row = store.Get("_token", token);
            return row != null && (row["expire_at"] == null || DateTime.Parse(Store.Text(row["expire_at"])) > DateTime.Now);
        }

        JsonObject Issue(string userid)
        {
            var row = new JsonObject(Store.Options)
            {
                ["token"] = Guid.NewGuid().ToString("N"),
                ["refreshtoken"] = Guid.NewGuid().ToString("N"),
                ["userid"] = userid,
                ["expire_at"] = tokenSeconds > 0 ? DateTime.Now.AddSeconds(tokenSeconds).ToString("o") : null
            };
            store.Put("_token", row);
            store.Save();
            return row;
        }

        /// <summary>POST login: the user_tbl row of UserID whose pwd1 is the hash sent as Pwd gets a
        /// token (LoginResult).</summary>
        JsonNode Login(JsonObject credential)
        {
            var userid = Store.Text(credential?["UserID"]);
            var user = store.Rows("user_tbl").FirstOrDefault(u => string.Equals(Store.Text(u["userid"]), userid, StringComparison.OrdinalIgnoreCase)
                                                                   && Store.Text(u["pwd1"]) == Store.Text(credential?["Pwd"]));
            if (user == null) return new JsonObject { ["IsSuccess"] = false, ["Message"] = "Invalid user id or password.", ["Token"] = null };
            if (user["userLevel"] == null && user["userlevelid"] != null)
                user["userLevel"] = store.Get("user_level", Store.Text(user["userlevelid"]));
            var token = Issue(Store.Text(user["userid"]));
            return new JsonObject
            {
                ["IsSuccess"] = true,
                ["Message"] = "",
                ["Token"] = Store.Text(token["token"]),
                ["RefreshToken"] = Store.Text(token["refreshtoken"]),
                ["VALNOTEC_User"] = user,
                ["user_tbl_accounts"] = new JsonArray(store.Rows("user_tbl_account").Where(a => Store.Text(a["rowid"]) == Store.Text(user["rowid"])).ToArray())
            };
        }

        /// <summary>GET login/refreshtoken: the refresh token (header Refresh-Token, or the bearer token)
        /// is swapped for a new pair, sent back in the headers Authorization and Refresh-Token; answers 1,
        /// or 0 when neither is known.</summary>
        JsonNode Refresh(HttpContext ctx)
        {
            var refresh = ctx.Request.Headers["Refresh-Token"].ToString();
            var bearer = ctx.Request.Headers.Authorization.ToString().Replace("Bearer ", "").Trim();
            var old = store.Rows("_token").FirstOrDefault(t => (refresh != "" && Store.Text(t["refreshtoken"]) == refresh) || Store.Text(t["token"]) == bearer);
            if (old == null) return 0;
            store.Remove("_token", Store.Text(old["token"]));
            var token = Issue(Store.Text(old["userid"]));
            ctx.Response.Headers.Authorization = "Bearer " + Store.Text(token["token"]);
            ctx.Response.Headers["Refresh-Token"] = Store.Text(token["refreshtoken"]);
            return 1;
        }
    }
}
