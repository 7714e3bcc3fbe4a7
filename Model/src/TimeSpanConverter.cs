/*
 * Lets System.Text.Json read and write TimeSpan values as strings, such as 90 minutes as
 * "01:30:00".
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Model
{
    public class TimeSpanConverter : JsonConverter<TimeSpan>
    {
        public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A JSON null yields null here, which TimeSpan.Parse rejects with an exception.
            return TimeSpan.Parse(reader.GetString());
        }

        public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
