using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.Helper;
using Newtonsoft.Json;
using Xunit;

namespace evrilix.Reporting.Web.Tests;

/// <summary>
/// The designer's JSON input accepts "$type" only for the reporting engine's own types.
/// </summary>
public class JsonBinderTests
{
    private static readonly JsonSerializerSettings Settings = new()
    {
        TypeNameHandling = TypeNameHandling.Auto,
        SerializationBinder = new ShouldSerializationBinder()
    };

    [Fact]
    public void EngineTypeIsBoundAndForeignTypeIsRefused()
    {
        string engineJson = JsonConvert.SerializeObject(new Layer(), typeof(DomItem), Settings);
        Assert.IsType<Layer>(JsonConvert.DeserializeObject<DomItem>(engineJson, Settings));

        string foreignJson = "{\"$type\":\"System.IO.FileInfo, System.IO.FileSystem\",\"fileName\":\"x\"}";
        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<object>(foreignJson, Settings));
    }
}
