/*
 * Calls the example host's browser viewer endpoints over HTTP and reads their answers. Start calls
 * InitWRV and keeps the returned InstanceId, which Page and TriggerPrint send, so Start must come
 * first. Calling Start again replaces the id. Text and Json issue GET requests, while TriggerPrint
 * posts and returns the raw response. Cells and DrillDowns pull values out of the returned page
 * HTML with regular expressions.
 */
using System.Text;
using evrilix.Reporting.Web.Example.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace evrilix.Reporting.Web.Tests.Support;

/// <summary>
/// HTTP calls of the browser viewer (route prefix "WebReportViewer" of the example host).
/// </summary>
public class ViewerClient
{
    /// <summary>
    /// Keys under which the tests address the city and customer parameters, in TriggerPrint's
    /// parameter JSON and in RefreshReportParameter.
    /// </summary>
    public const string CityGuid = "2FD113CF-E0B5-48CA-B235-86BE59A1B29B";
    public const string CustomerGuid = "0CE4A7F9-523E-4840-8081-BB61B4D5E650";

    public ViewerClient(HttpClient http)
    {
        Http = http;
    }

    public HttpClient Http { get; }

    public string InstanceId { get; private set; }

    /// <summary>
    /// "?" is appended even with no pairs, e.g. Url("ResourcesWRV") gives
    /// "/WebReportViewer/ResourcesWRV?". Values go through Convert.ToString, so ("pageNum", 1),
    /// ("isBack", false) gives "pageNum=1&amp;isBack=False".
    /// </summary>
    public static string Url(string action, params (string Name, object Value)[] query) =>
        "/WebReportViewer/" + action + "?" + string.Join("&", query.Select(q => q.Name + "=" + Uri.EscapeDataString(Convert.ToString(q.Value) ?? "")));

    /// <summary>
    /// GetStringAsync throws on a non-success status, so tests that need the status code use Http
    /// directly.
    /// </summary>
    public async Task<string> Text(string action, params (string, object)[] query) => await Http.GetStringAsync(Url(action, query));

    public async Task<JToken> Json(string action, params (string, object)[] query) => JToken.Parse(await Text(action, query));

    public async Task<string> Start(string project = ExampleSetup.CustomersReport)
    {
        InstanceId = (string)(await Json("InitWRV", ("projectName", project)))["InstanceID"];
        return InstanceId;
    }

    /// <summary>
    /// The page's HTML from the answer's PageHtml; pageNum counts from 1.
    /// </summary>
    public async Task<string> Page(int page, bool isBack = false) =>
        (string)(await Json("Page", ("instanceId", InstanceId), ("pageNum", page), ("isBack", isBack)))["PageHtml"];

    /// <summary>
    /// POST TriggerPrint; the answer's JSON (a page model, or the error model with Message).
    /// </summary>
    public async Task<(HttpResponseMessage Response, JToken Body)> TriggerPrint(string data, bool isDrillDown, string parameters = null)
    {
        // Parameters is serialized even when null, so the body is then {"Parameters":null}.
        var body = new StringContent(JsonConvert.SerializeObject(new { Parameters = parameters }), Encoding.UTF8, "application/json");
        var response = await Http.PostAsync(Url("TriggerPrint", ("instanceId", InstanceId), ("data", data), ("pageNum", 1), ("isDrillDown", isDrillDown)), body);
        // The status is not checked, so the error model of a failed print can be read as well.
        return (response, JToken.Parse(await response.Content.ReadAsStringAsync()));
    }

    /// <summary>
    /// Only cells without nested tags match, and they come back in document order, trimmed, e.g.
    /// "&lt;td&gt; Berlin &lt;/td&gt;" gives "Berlin". A null page gives an empty array.
    /// </summary>
    public static string[] Cells(string pageHtml) =>
        System.Text.RegularExpressions.Regex.Matches(pageHtml ?? "", "<td[^>]*>([^<]*)</td>").Select(m => m.Groups[1].Value.Trim()).ToArray();

    /// <summary>
    /// Raw attribute values of each data-drilldown in document order; they are not HTML-decoded.
    /// </summary>
    public static string[] DrillDowns(string pageHtml) =>
        System.Text.RegularExpressions.Regex.Matches(pageHtml ?? "", "data-drilldown=\"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
}
