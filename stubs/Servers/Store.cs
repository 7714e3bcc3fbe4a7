// Part of the server stand-in (see Program.cs): the JSON store behind the ERP and messaging stand-ins.
// Rows are kept per table, keyed by the table's id field; what is stored is written to
// <data dir>/store.json and read back at the next start. A seed file adds rows ("tables") and the
// replies for named routes ("replies") that a test or try supplies:
//   { "tables": { "user_tbl": [ { "rowid": "...", "userid": "u1", "pwd1": "..." } ] },
//     "replies": { "sale_voucher/GetMobileDashboard": { ... } } }
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servers
{
    public class Store
    {
        public static readonly JsonNodeOptions Options = new JsonNodeOptions { PropertyNameCaseInsensitive = true };
        public static readonly JsonSerializerOptions Output = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly object gate = new object();
        readonly string file;
        readonly Schema schema;
        readonly Dictionary<string, Dictionary<string, JsonObject>> tables = new Dictionary<string, Dictionary<string, JsonObject>>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, JsonNode> Replies = new Dictionary<string, JsonNode>(StringComparer.OrdinalIgnoreCase);

        public Store(string dataDir, string seedFile, Schema schema)
        {
            this.schema = schema;
            Directory.CreateDirectory(dataDir);
            file = Path.Combine(dataDir, "store.json");
            if (File.Exists(file)) Load(JsonNode.Parse(File.ReadAllText(file), Options), false);
            if (!string.IsNullOrEmpty(seedFile)) Load(JsonNode.Parse(File.ReadAllText(seedFile), Options), true);
            Save();
        }

        void Load(JsonNode root, bool seed)
        {
            foreach (var table in root?["tables"]?.AsObject() ?? new JsonObject())
                foreach (var row in table.Value.AsArray())
                    Put(table.Key, (JsonObject)JsonNode.Parse(row.ToJsonString(), Options));
            if (seed)
                foreach (var reply in root?["replies"]?.AsObject() ?? new JsonObject())
                    Replies[reply.Key.Trim('/')] = reply.Value == null ? null : JsonNode.Parse(reply.Value.ToJsonString(), Options);
        }

        public void Save()
        {
            lock (gate)
            {
                var root = new JsonObject { ["tables"] = new JsonObject(tables.Select(t => new KeyValuePair<string, JsonNode>(t.Key, new JsonArray(t.Value.Values.Select(r => r.DeepClone()).ToArray())))) };
                File.WriteAllText(file + ".new", root.ToJsonString(Output));
                File.Move(file + ".new", file, true);
            }
        }

        /// <summary>The table's id field(s) as Model declares them with [PrimaryKey]; else the first
        /// field whose name ends in "id".</summary>
        public string[] KeyFields(string table, JsonObject row)
        {
            if (schema.Keys.TryGetValue(table, out var keys) && keys.All(k => row.ContainsKey(k))) return keys;
            var first = row.FirstOrDefault(p => p.Key.EndsWith("id", StringComparison.OrdinalIgnoreCase) && p.Value is JsonValue).Key;
            return first == null ? new string[0] : new[] { first };
        }

        public string KeyOf(string table, JsonObject row)
        {
            var fields = KeyFields(table, row);
            return fields.Length == 0 ? null : string.Join("|", fields.Select(f => Text(row[f])));
        }

        public static string Text(JsonNode node) => node is JsonValue v ? (v.TryGetValue<string>(out var s) ? s : v.ToJsonString()) : node?.ToJsonString();

        public List<JsonObject> Rows(string table)
        {
            lock (gate) return tables.TryGetValue(table, out var rows) ? rows.Values.Select(r => (JsonObject)r.DeepClone()).ToList() : new List<JsonObject>();
        }

        public JsonObject Get(string table, string key)
        {
            lock (gate) return tables.TryGetValue(table, out var rows) && key != null && rows.TryGetValue(key, out var row) ? (JsonObject)row.DeepClone() : null;
        }

        public void Put(string table, JsonObject row)
        {
            lock (gate)
            {
                if (!tables.TryGetValue(table, out var rows)) tables[table] = rows = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
                rows[KeyOf(table, row) ?? Guid.NewGuid().ToString()] = row;
            }
        }

        public bool Remove(string table, string key)
        {
            lock (gate) return key != null && tables.TryGetValue(table, out var rows) && rows.Remove(key);
        }

        /// <summary>Whether any stored row holds this value in any field.</summary>
        public bool Holds(string value)
        {
            lock (gate) return tables.Values.SelectMany(t => t.Values).Any(r => Matches(r, value));
        }

        /// <summary>A row matches a value that one of its fields holds, or that one of its array fields
        /// contains.</summary>
        public static bool Matches(JsonObject row, string value)
        {
            return row.Any(p => p.Value is JsonArray a ? a.Any(e => e is JsonValue && Same(Text(e), value)) : p.Value is JsonValue && Same(Text(p.Value), value));
        }

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        /// <summary>The field a name points at, ignoring case and underscores ("VoucherRefID" finds
        /// voucher_ref_id).</summary>
        public static string Field(JsonObject row, string name)
        {
            string Flat(string s) => s.Replace("_", "").ToLowerInvariant();
            return row?.Select(p => p.Key).FirstOrDefault(k => Flat(k) == Flat(name));
        }
    }
}
