// Part of the server stand-in (see Program.cs). Reads the wire contract from the clients' own sources,
// embedded at build time: each APIAccess route template with its verb and the reply its wrapper
// expects (a row, a list, a number, ...), and each Model table's [PrimaryKey] fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Servers
{
    public enum Kind { Row, List, Number, Bool, Text, Date, Bytes }

    public class Route
    {
        public string Verb;        // GET, PATCH, POST, DELETE, or * (SaveFile)
        public string[] Segments;  // null for a path parameter
        public Kind Kind;
        public bool CacheBuster;   // the last segment is a fresh Guid.NewGuid()
    }

    public class Schema
    {
        public readonly List<Route> Routes = new List<Route>();
        public readonly Dictionary<string, string[]> Keys = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        const string Generic = @"(?:<(?:[^<>]|<(?:[^<>]|<[^<>]*>)*>)*>)?";
        static readonly Regex Method = new Regex(@"public\s+(?:async\s+)?static\s+(?:async\s+)?(?<ret>[\w.]+" + Generic + @"(?:\[\])?\??)\s+\w+\s*\(");
        static readonly Regex Call = new Regex(@"\b(?<verb>GetSyncFullURL|GetSync|Get|PatchSync|Patch|PostFormData|Post|Delete|SaveFile)\s*(?:<|\()");
        static readonly Regex Literal = new Regex(@"\$?""(?<route>(?:\{0\}/api/)?[A-Za-z_]\w*/[^""]*)""");
        static readonly Regex Class = new Regex(@"\bclass\s+(?<name>\w+)");
        static readonly Regex Key = new Regex(@"\[PrimaryKey\][^;{}]*?public\s+(?:virtual\s+|override\s+)?[\w.<>\[\]?,]+\s+(?<name>\w+)\s*\{");

        public Schema()
        {
            var assembly = Assembly.GetExecutingAssembly();
            foreach (var name in assembly.GetManifestResourceNames())
            {
                using var reader = new StreamReader(assembly.GetManifestResourceStream(name));
                var text = reader.ReadToEnd();
                if (name.StartsWith("api/")) ReadRoutes(text);
                else if (name.StartsWith("model/")) ReadKeys(text);
            }
        }

        void ReadRoutes(string text)
        {
            text = Regex.Replace(text, @"(?m)^\s*//.*$", "");  // a route named in a comment is not a call
            var methods = Method.Matches(text);
            for (int i = 0; i < methods.Count; i++)
            {
                int end = i + 1 < methods.Count ? methods[i + 1].Index : text.Length;
                var body = text.Substring(methods[i].Index + methods[i].Length, end - methods[i].Index - methods[i].Length);
                var call = Call.Match(body);
                if (!call.Success) continue;
                var verb = call.Groups["verb"].Value;
                verb = verb.StartsWith("Get") ? "GET" : verb.StartsWith("Patch") ? "PATCH" : verb.StartsWith("Post") ? "POST" : verb == "Delete" ? "DELETE" : "*";
                var kind = KindOf(methods[i].Groups["ret"].Value);
                foreach (Match literal in Literal.Matches(body))
                {
                    var route = literal.Groups["route"].Value;
                    if (route.StartsWith("{0}/api/")) route = route.Substring(8);
                    var segments = route.Split('/').Select(s => s.Length == 0 || s.StartsWith("{") ? null : s).ToArray();
                    if (route.EndsWith("/"))
                    {
                        // "task/GetBy/" + a + "/" + b: one path parameter per value joined on
                        var rest = body.Substring(literal.Index + literal.Length);
                        rest = rest.Substring(0, Math.Max(0, rest.IndexOfAny(new[] { ';', '\n' })));
                        segments = segments.Take(segments.Length - 1).Concat(Enumerable.Repeat<string>(null, Regex.Matches(rest, "\"/\"").Count + 1)).ToArray();
                    }
                    Routes.Add(new Route { Verb = verb, Segments = segments, Kind = kind, CacheBuster = body.Contains("Guid.NewGuid()") });
                }
            }
        }

        static Kind KindOf(string type)
        {
            if (type.StartsWith("Task<")) type = type.Substring(5, type.Length - 6);
            type = type.TrimEnd('?');
            if (type == "byte[]") return Kind.Bytes;
            if (type.EndsWith("[]") || Regex.IsMatch(type, @"^(System\.Collections\.Generic\.)?(IEnumerable|List|IList|ICollection)<")) return Kind.List;
            switch (type)
            {
                case "int": case "long": case "decimal": case "double": case "float": case "short": return Kind.Number;
                case "bool": return Kind.Bool;
                case "string": case "Guid": return Kind.Text;
                case "DateTime": return Kind.Date;
                default: return Kind.Row;
            }
        }

        void ReadKeys(string text)
        {
            var classes = Class.Matches(text);
            for (int i = 0; i < classes.Count; i++)
            {
                int end = i + 1 < classes.Count ? classes[i + 1].Index : text.Length;
                var keys = Key.Matches(text.Substring(classes[i].Index, end - classes[i].Index)).Select(m => m.Groups["name"].Value).ToArray();
                if (keys.Length > 0) Keys[classes[i].Groups["name"].Value] = keys;
            }
        }

        /// <summary>The route template of APIAccess that a request takes: same verb and segment count, the
        /// most literal segments matching.</summary>
        public Route Find(string verb, string[] segments)
        {
            return Routes.Where(r => (r.Verb == verb || r.Verb == "*") && r.Segments.Length == segments.Length
                    && r.Segments.Select((s, i) => s == null || string.Equals(s, segments[i], StringComparison.OrdinalIgnoreCase)).All(b => b))
                .OrderByDescending(r => r.Segments.Count(s => s != null))
                .FirstOrDefault();
        }
    }
}
