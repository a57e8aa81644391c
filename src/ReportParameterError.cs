/*
 * Carries one parameter's validation error: its guid plus short and full message texts.
 */
namespace evrilix.Reporting.Web
{
    public class ReportParameterError
    {
        public string ReportParamGuid { get; set; }

        public string ShortErrorText { get; set; }

        public string FullErrorText { get; set; }
    }
}
