/*
 * Declares the operations on the project's object list: listing and prefetching, fetching one or
 * several objects by id, creating, copying, updating, removing, assigning layers and reordering.
 * Every member takes the designer instance first. Objects are named by string id and kinds by
 * EnumObjectType.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.Collections.Generic;
using JsonModels;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;

internal interface IObjectListService
{
  IReadOnlyCollection<ObjectListItem> GetObjectList(IWebReportDesignerInstance instance);
  IReadOnlyCollection<PrefetchedObjectModel> PrefetchObjects(IWebReportDesignerInstance instance);
  DomItem GetObject(IWebReportDesignerInstance instance, string objectID);
  IReadOnlyCollection<ObjectBase> GetMultipleObjects(IWebReportDesignerInstance instance, string[] objectIDs);
  IReadOnlyCollection<ObjectListItem> GetProject(IWebReportDesignerInstance instance);
  ObjectBase CreateNewObject(IWebReportDesignerInstance instance, EnumObjectType objectType, PropertyRect rectValue);
  /// <summary>
  /// Copies from a given ObjectBase. The flags overwriteInternalIDs and forceSaveInvalidFormula are
  /// passed alongside the source.
  /// </summary>
  ObjectBase CreateCopyFromObject(IWebReportDesignerInstance instance, EnumObjectType objectType, bool overwriteInternalIDs, ObjectBase copyFromObject, bool forceSaveInvalidFormula);
  bool RemoveObjectFromList(IWebReportDesignerInstance instance, string objectID);
  ObjectBase UpdateObject(IWebReportDesignerInstance instance, ObjectBase obj, bool forceSaveInvalidFormula);
  /// <summary>
  /// Takes the same inputs as UpdateObject plus ignoreCollections, but returns only a bool instead
  /// of the updated object.
  /// </summary>
  bool UpdateObjectBooleanFeedback(IWebReportDesignerInstance instance, ObjectBase obj, bool ignoreCollections, bool forceSaveInvalidFormula);
  /// <summary>
  /// Batch counterpart of the boolean variant: it also takes ignoreCollections, yet returns the
  /// updated objects rather than a bool.
  /// </summary>
  IReadOnlyCollection<ObjectBase> UpdateObjects(IWebReportDesignerInstance instance, ObjectBase[] objects, bool ignoreCollections, bool forceSaveInvalidFormula);
  DomItem ChangeContentOfSubItem(IWebReportDesignerInstance instance, SubItemContentChangeModel contentChangeModel);
  bool AssignLayerToObject(IWebReportDesignerInstance instance, string objId, int layerId);
  /// <summary>
  /// The batch form applies one layerId to every id in objIds and returns the objects, while the
  /// single form returns only a bool.
  /// </summary>
  IReadOnlyCollection<ObjectBase> AssignLayerToObjects(IWebReportDesignerInstance instance, string[] objIds, int layerId);
  /// <summary>
  /// Moves by old and new list index and returns the resulting list items. MoveObjects instead
  /// takes MoveTreeObjectModel entries for several objects.
  /// </summary>
  IReadOnlyCollection<ObjectListItem> MoveObject(IWebReportDesignerInstance instance, int oldIndex, int newIndex);
  IReadOnlyCollection<ObjectListItem> MoveObjects(IWebReportDesignerInstance instance, MoveTreeObjectModel[] treeObjects);
}
