/*
 * Declares the operations on the paragraphs of a text object, which is addressed by objectID, and
 * the creation of a text object from data structure information.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

/// <summary>
/// Paragraphs of text objects.
/// </summary>
internal interface ITextObjectService
{
  Paragraph AddNewParagraph(IWebReportDesignerInstance instance, string objectID, string paragraphContent);
  /// <summary>
  /// Adding returns only the new Paragraph, while removing, pasting and modifying return the text
  /// object that holds the paragraphs.
  /// </summary>
  ObjectText RemoveParagraph(IWebReportDesignerInstance instance, string objectID, string paragraphID);
  /// <summary>
  /// overwriteInternalId gives the pasted paragraph the clipboard paragraph's id.
  /// </summary>
  ObjectText PasteParagraph(IWebReportDesignerInstance instance, string objectID, Paragraph paragraphInClipboard, bool overwriteInternalId, bool forceSaveInvalidFormula);
  ObjectText ModifyParagraph(IWebReportDesignerInstance instance, string objectID, Paragraph updatedParagraph, bool forceSaveInvalidFormula);
  ObjectText CreateTextObjectWithParagraphs(IWebReportDesignerInstance instance, CreateObjectFromDataStructureModel newObjectInformation);
}
