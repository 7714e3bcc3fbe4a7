/*
 * Turns JSON whose rows are arrays of bare values into a List<T>, filling each row's values into
 * T's properties by position. Read first drops the ignored names and any property that
 * functions.IsSimpleType rejects. It then walks the tokens by depth: a depth-1 array opens a new
 * row, its closing bracket adds the row, and each depth-2 value goes into the next property. Write
 * emits the list with the serializer's normal shape instead.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Net.Http;
using System.Reflection;

using Model;
using System.Runtime;

namespace APIAccess.Shared
{
    public class MyJsonConverter<T> : JsonConverter<List<T>> where T: new()
    {
        /// <summary>
        /// Property names to leave out of the column mapping, matched exactly against
        /// PropertyInfo.Name; an empty array keeps every property.
        /// </summary>
        string[] _ignored_columns;
        public MyJsonConverter(params string[] ignored_columns)
        {
            _ignored_columns = ignored_columns;
        }

        public override List<T> Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            List<T> result = new List<T>();
            // The row being filled; null means no row is open, so depth-2 values are skipped until
            // the next StartArray.
            T? t = new T();

            int propertyIndex = 0; 
            PropertyInfo[] arrProperties = typeof(T).GetProperties();
            //remove ignored columns
            if(_ignored_columns.Length != 0) arrProperties = arrProperties.Where(p => !_ignored_columns.Contains(p.Name)).ToArray(); 
            // Columns line up with the properties left after both filters, in the order
            // GetProperties returns them.
            arrProperties = arrProperties.Where(p=> functions.IsSimpleType(p.PropertyType)).ToArray();

            // Maps column position to property so a running index can pick the target property.
            Dictionary<int, PropertyInfo> propertInfos = arrProperties.Select((pinfo, index) => new { pinfo, index }).ToDictionary(p => p.index, p => p.pinfo);

            while (reader.Read())
            {
                // Depth-0 tokens are the outer array's brackets and carry no row data.
                if (reader.CurrentDepth == 0)
                {
                }
                else if (reader.CurrentDepth == 1 && reader.TokenType == JsonTokenType.StartArray)
                {
                    t = new T(); 
                }
                else if (reader.CurrentDepth == 1 && reader.TokenType == JsonTokenType.EndArray)
                {
                    if (t != null)
                    {
                        result.Add(t);
                        // Cleared so depth-2 values arriving before the next row are
                        // skipped.
                        t = default;
                    }
                }
                else if (reader.CurrentDepth == 2)
                {
                    if (t == null)
                    {
                        continue;
                    }
                    // The index is not reset at StartArray; it only wraps here when it reaches the
                    // column count. With 3 columns, values fill indexes 0, 1 and 2, and the next
                    // value wraps to 0.
                    if (propertyIndex == propertInfos.Count) propertyIndex = 0; 

                    object? item = null;
                    // Read values are picked by the declared type, unwrapping Nullable<T>, so a
                    // Guid? column is read with GetGuid.
                    Type? propType = propertInfos[propertyIndex].PropertyType;

                    switch (reader.TokenType)
                    {
                        case JsonTokenType.Null:
                            // A JSON null leaves item null, so the property is set to null.
                            break;
                        case JsonTokenType.String:
                            if (propType == typeof(Guid)|| Nullable.GetUnderlyingType(propType) == typeof(Guid) )
                               item = reader.GetGuid();
                            else
                                if (propType == typeof(DateTime) || Nullable.GetUnderlyingType(propType) == typeof(DateTime))
                                            item = reader.GetDateTime();
                            else
                                item = reader.GetString();

                            break;
                        case JsonTokenType.Number:
                            if (propType == typeof(int)|| Nullable.GetUnderlyingType(propType) == typeof(int))
                                item = reader.GetInt32();
                            else if (propType == typeof(Int64) || Nullable.GetUnderlyingType(propType) == typeof(Int64))
                                item = reader.GetInt64();
                            else if (propType == typeof(decimal) || Nullable.GetUnderlyingType(propType) == typeof(decimal))
                                item = reader.GetDecimal();
                            else if (propType == typeof(double) || Nullable.GetUnderlyingType(propType) == typeof(double))
                                item = reader.GetDouble();

                            // Numbers whose property type is not one of these four leave item
                            // null.
                            break;
                        case JsonTokenType.True:
                        case JsonTokenType.False:
                            item = reader.GetBoolean();
                            break;
                    }
                    // The index advances after every depth-2 token, including nulls, so positions
                    // stay in step with the row's values.
                    propertInfos[propertyIndex].SetValue(t, item);
                    propertyIndex++;

                }
            }
            return result;
        }

        public override void Write(
            Utf8JsonWriter writer,
            List<T> value,
            JsonSerializerOptions options)
        {
            // Writes with the default serializer, not as arrays, so output does not round-trip
            // through Read; the rows go as an array, which this converter does not take again.
            JsonSerializer.Serialize(writer, value.ToArray(), options);
        }
    }
}
