/*
 * Declares fetching a license by name, project type and language, returned as a string.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

internal interface ILicensesService
{
  string FetchLicense(string licenseName, LicenseProjectType project, LlLanguage language);
}
