/*
 * Three explicitly numbered title placement choices; None, with value 0, is the default.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
public enum EnumCreateTitleInListProject
{
  None = 0,
  OnlyOnFirstPage = 1,
  OnAllPages = 2,
};
