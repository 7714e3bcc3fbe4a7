using Newtonsoft.Json;

namespace RalriVio.Helpers
{
    /// <summary>
    /// JSON text of the app's objects: what goes into the local files, the data store and the
    /// copies that Functions.CloneObj makes. Property names match case-insensitively on reading.
    /// </summary>
    public static class JsonHelper
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            // Records that point back at their parent (a detail and its voucher) are written once.
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj, settings);
        }

        /// <summary>
        /// A null or blank text gives the type's default.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return default;
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        /// <summary>
        /// For a value read from an untyped result (a JSON string or an already parsed object).
        /// </summary>
        public static T Deserialize<T>(object value)
        {
            if (value == null)
                return default;
            if (value is string json)
                return Deserialize<T>(json);
            // a value received through System.Text.Json (a SignalR message's untyped payload)
            if (value is System.Text.Json.JsonElement element)
                return element.ValueKind == System.Text.Json.JsonValueKind.String ? Deserialize<T>(element.GetString()) : Deserialize<T>(element.GetRawText());
            return Deserialize<T>(Serialize(value));
        }
    }
}
