/*
 * Declares layer operations on a designer instance: read, bulk update, add a default, paste, and
 * remove local layers.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.Collections.Generic;
using evrilix.Reporting.Dom;

internal interface ILayersService
{
  CollectionLayers GetLayers(IWebReportDesignerInstance instance);
  /// <summary>
  /// The update and paste methods take forceSaveInvalidFormula. The update returns the full
  /// CollectionLayers, not just the changed entries.
  /// </summary>
  CollectionLayers UpdateLayers(IWebReportDesignerInstance instance, CollectionLayers updatedLayers, bool forceSaveInvalidFormula);
  Layer AddDefaultLayer(IWebReportDesignerInstance instance);
  Layer PasteNewLayer(IWebReportDesignerInstance instance, Layer layer, bool forceSaveInvalidFormula);
  bool RemoveLocalLayers(IWebReportDesignerInstance instance, IReadOnlyCollection<Layer> localLayers);
}
