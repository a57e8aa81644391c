// The source type, source mode and control type that ReportDataParameter sends to the viewer
// front end are the engine's own values of the report parameter: the controller copies them over
// from ReportParameterWithData (SourceType = rp.SourceType, ...) and compares them with the
// engine's names (ReportParameterSourceType.Askfield, ReportParameterControlType.DateWithTime).
// The ReportDataParameter* names are therefore aliases of the engine enums, not separate types.
global using ReportDataParameterSourceType = evrilix.Reporting.ReportParameterSourceType;
global using ReportDataParameterSourceMode = evrilix.Reporting.ReportParameterSourceMode;
global using ReportDataParameterControlType = evrilix.Reporting.ReportParameterControlType;
