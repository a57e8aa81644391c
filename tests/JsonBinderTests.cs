/*
 * Two tests over the designer's JSON handling. The first round-trips a Dom object through the
 * shared settings and then feeds a foreign "$type" to the same settings. The second writes an
 * object with DomArrayBaseConverter straight into a string and parses the text back to see which
 * properties appear.
 */
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace evrilix.Reporting.Web.Tests;

/// <summary>
/// The designer's JSON input accepts "$type" only for the reporting engine's own types; the Dom array
/// converter writes empty list and object properties as null.
/// </summary>
public class JsonBinderTests
{
    /// <summary>
    /// TypeNameHandling.Auto writes "$type" only where the runtime type differs from the declared
    /// one, and reads any "$type" it meets. On reading, the binder decides which type names
    /// resolve.
    /// </summary>
    private static readonly JsonSerializerSettings Settings = new()
    {
        TypeNameHandling = TypeNameHandling.Auto,
        SerializationBinder = new ShouldSerializationBinder()
    };

    [Fact]
    public void EngineTypeIsBoundAndForeignTypeIsRefused()
    {
        // The declared type is DomItem but the object is a Layer, so Auto writes "$type", and
        // reading it back yields a Layer again.
        string engineJson = JsonConvert.SerializeObject(new Layer(), typeof(DomItem), Settings);
        Assert.IsType<Layer>(JsonConvert.DeserializeObject<DomItem>(engineJson, Settings));

        string foreignJson = "{\"$type\":\"System.IO.FileInfo, System.IO.FileSystem\",\"fileName\":\"x\"}";
        // Deserializing into object makes "$type" the only source of the type, so this read is
        // expected to fail with JsonSerializationException.
        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<object>(foreignJson, Settings));
    }

    [Fact]
    public void EmptyListAndObjectPropertiesAreWrittenAsNull()
    {
        var json = new StringWriter();
        new DomArrayBaseConverter().WriteObject(new JsonTextWriter(json), new Range { Name = "Low" });
        var written = JObject.Parse(json.ToString());
        Assert.Equal("Low", (string)written["Name"]);
        // Colors and Next are never set, so they are null. The assertions require them to be
        // present as explicit null tokens; an omitted property would make written["Colors"] null
        // and .Type would throw.
        Assert.Equal(JTokenType.Null, written["Colors"].Type);
        Assert.Equal(JTokenType.Null, written["Next"].Type);
    }

    /// <summary>
    /// A plain class with one string, one list and one object property, so that each kind of
    /// property the converter handles is covered.
    /// </summary>
    public class Range
    {
        public string Name { get; set; }
        public List<string> Colors { get; set; }
        public Range Next { get; set; }
    }
}
