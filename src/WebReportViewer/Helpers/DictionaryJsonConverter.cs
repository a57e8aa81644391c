/*
 * Deserializes JSON into a string-to-string dictionary, accepting either a plain object or an
 * array of Key/Value objects; it only reads and never writes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace evrilix.Reporting.Web.WebReportViewer.Helpers;

/// <summary>
/// Json converter for dictionaries.
/// </summary>
public class DictionaryJsonConverter : JsonConverter
{
    /// <inheritdoc/>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // Keeps date-like strings as raw text instead of letting the reader turn them into
        // DateTime values.
        reader.DateParseHandling = DateParseHandling.None;
        if (reader.TokenType == JsonToken.StartArray)
        {
            // Example: [{"Key":"a","Value":1},{}] yields {a:"1"}. Entries without values are
            // skipped, a missing Value becomes "", and duplicate keys make ToDictionary throw.
            return JToken.ReadFrom(reader).Where(t => t.HasValues).ToDictionary(t => t["Key"]!.ToString(), t => t["Value"]?.ToString() ?? "");
        }

        return JObject.Load(reader).ToObject<Dictionary<string, string>>()!;
    }

    /// <inheritdoc/>
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }

    /// <inheritdoc/>
    public override bool CanConvert(Type objectType)
    {
        return typeof(IDictionary<string, string>).IsAssignableFrom(objectType);
    }

    /// <inheritdoc/>
    public override bool CanWrite => false;
}
