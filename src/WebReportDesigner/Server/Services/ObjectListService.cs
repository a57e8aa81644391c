/*
 * Lists, looks up, creates, copies, updates and reorders the report objects held in
 * instance.CurrentProject.Objects for the web report designer. GetObjectList turns the object
 * collection into ObjectListItem entries, evaluating each object's Direction value and
 * re-parenting items that carry a LinkUUID; GetProject wraps that list under a single project
 * root, and both move methods hand back this rebuilt tree after reordering. Lookups match
 * InternalId among top-level objects first and only then search inside each object. Update methods
 * never replace the live DOM objects; they copy the incoming object's values onto the matching
 * live one with CopyFrom and return or report that live instance. Most methods return null or
 * false when the instance is null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Keeps no state of its own beyond the two injected services; each call that gets a non-null
    /// instance reads or changes instance.CurrentProject directly, so its result reflects the
    /// project as it stands at that moment.
    /// </summary>
    internal class ObjectListService : IObjectListService
    {
        /// <summary>
        /// Used only by GetObjectList to decide whether an object's Direction value is a constant
        /// that can be shown as is or an expression that must be evaluated first.
        /// </summary>
        private IEvaluationManagerService _evaluationManagerService;
        private IFormulaEditorService _formulaEditorService;

        public ObjectListService(IEvaluationManagerService evaluationManagerService, IFormulaEditorService formulaEditorService)
        {
            _evaluationManagerService = evaluationManagerService;
            _formulaEditorService = formulaEditorService;
        }
        /// <summary>
        /// Builds the flat list of top-level entries plus linked children. Unlike the other methods
        /// here, a null instance yields an empty list rather than null, so GetProject and the move
        /// methods can always call ToList on the result.
        /// </summary>
        public IReadOnlyCollection<ObjectListItem> GetObjectList(IWebReportDesignerInstance instance)
        {
            List<ObjectListItem> objects = new List<ObjectListItem>();

            if (instance != null)
            {
                CollectionObjectBases objectCollection = instance.CurrentProject.Objects;
                // Loop through all objects in the report dom
                foreach (ObjectBase item in objectCollection)
                {
                    // An object with a null or empty Name is listed under its translated object
                    // type, so every entry gets a non-empty display name.
                    string itemName = !string.IsNullOrEmpty(item.Name) ? item.Name : ObjectListIterator.GetTranslatedObjectType(item, instance.Ll);

                    string displayValue = item.GetProperty("Direction", false);

                    // The display value defaults to "0". A non-empty Direction that the evaluation
                    // service reports as constant is used unchanged. Any other Direction is
                    // evaluated, and its FeedbackMessage is used, or "0" when the result is
                    // flagged as an invalid expression.
                    string display = "0";
                    string objectType = item.GetProperty("ObjectType", false);
                    if (!string.IsNullOrEmpty(displayValue))
                    {
                        if (!_evaluationManagerService.ExpressionIsConstant(instance, displayValue))
                        {
                            // Asks for a Double result, so the evaluated Direction is numeric text
                            // rather than the raw formula.
                            var expressionsToEvaluate = new ExpressionToEvaluateModel(displayValue, new LlExprType[] { LlExprType.Double });

                            var returnVal = EvaluationHelper.EvaluateExpressionFormula(instance, expressionsToEvaluate);

                            displayValue = (!returnVal.InvalidExpression) ? returnVal.FeedbackMessage : "0";
                        }
                        display = displayValue;
                    }

                    // Each entry starts with an empty, mutable child list. The linking pass below
                    // adds children to it through obj.Children.
                    var obj = new ObjectListItem(item.InternalId, item.ObjectTypeForPropertyGrid, item.InternalObjectType,
                    objectType, itemName, item.UUID, item.LinkUUID, item.LinkMode, item.Locked, display, new List<ObjectListItem>());

                    // Report containers are passed to
                    // ObjectListIterator.FillReportContainerRecursively together with their DOM
                    // object before they are added. The helper works on the same ObjectListItem
                    // reference, obj, that ends up in the list.
                    switch (item)
                    {
                        case ObjectReportContainer rc:
                            {
                                var reportContainer = obj;
                                ObjectListIterator.FillReportContainerRecursively(reportContainer, item);
                                objects.Add(reportContainer);
                                break;
                            }
                        default:
                            objects.Add(obj);
                            break;
                    }
                }

                // find and link table row/cells with another subsection
                for (int index = objects.Count - 1; index >= 0; --index)
                {
                    // The walk runs from the last entry back to the first, so RemoveAt(index) only
                    // shifts entries that have already been visited. No unvisited item is skipped.
                    ObjectListItem item = objects[index];
                    if (!string.IsNullOrEmpty(item.LinkUUID))
                    {
                        // The target is searched in the current list, which still holds every
                        // entry at a lower index plus whatever has been attached under targets so
                        // far.
                        ObjectListItem obj = ObjectListIterator.FindObjectToLinkToRecursively(objects, item.LinkUUID);
                        if (obj != null)
                        {
                            if (obj.Children.Count > 0)
                            {
                                // The linked item is inserted before the first child that itself
                                // has a LinkUUID, or appended when no child has one. Example: the
                                // target's children are [A (no link)], and top-level items X and
                                // Y, in that order, both link to it. Y is visited first and
                                // appended, giving [A, Y]. X is then inserted at Y's index 1,
                                // giving [A, X, Y]. Linked children therefore keep their original
                                // top-level order after the plain children.
                                int insert = obj.Children.FindIndex((obj) =>
                                {
                                    return !string.IsNullOrEmpty(obj.LinkUUID);
                                });
                                if (insert == -1)
                                {
                                    obj.Children.Add(item);
                                }
                                else
                                {
                                    obj.Children.Insert(insert, item);
                                }
                            }
                            else
                            {
                                obj.Children.Add(item);
                            }
                            // The item is removed from the top level only when its target was
                            // found, so an item with an unresolved LinkUUID stays a top-level
                            // entry.
                            objects.RemoveAt(index);
                        }
                    }
                }
            }
            return objects;
        }

        /// <summary>
        /// Returns a flat snapshot of the top-level objects only: ids, types, position and layer.
        /// It does not evaluate expressions or link items.
        /// </summary>
        public IReadOnlyCollection<PrefetchedObjectModel> PrefetchObjects(IWebReportDesignerInstance instance)
        {
            if (instance == null) return null;

            List<PrefetchedObjectModel> prefetchedObjects = new List<PrefetchedObjectModel>();

            CollectionObjectBases objectCollection = instance.CurrentProject.Objects;

            foreach (ObjectBase item in objectCollection)
            {
                prefetchedObjects.Add(new PrefetchedObjectModel
                {
                    InternalId = item.InternalId,
                    InternalObjectType = item.InternalObjectType,
                    ObjectTypeForPropertyGrid = item.ObjectTypeForPropertyGrid,
                    Position = item.Position,
                    LayerId = item.LayerId
                });
            }
            return prefetchedObjects;
        }

        /// <summary>
        /// Returns the top-level object with the given InternalId if there is one. Otherwise it
        /// returns the first nested item found by FindDomItemInObject, searching objects in
        /// collection order, or null when nothing matches.
        /// </summary>
        public DomItem GetObject(IWebReportDesignerInstance instance, string objectID)
        {
            if (instance == null)
            {
                return null;
            }

            CollectionObjectBases objectCollection = instance.CurrentProject.Objects;

            // Search in top level objects
            foreach (ObjectBase item in objectCollection)
            {
                // This full top-level pass runs before any nested search, so a top-level match
                // wins even if an earlier object contains a nested item with the same id.
                if (item.InternalId == objectID)
                {
                    return item;
                }
            }

            // Now loop through the objects and find it inside (e.g. it could be a cell inside a table)
            foreach (ObjectBase item in objectCollection)
            {
                // find the correct object recursively
                DomItem domItem = ObjectListIterator.FindDomItemInObject(item, objectID, typeof(EnumPropertiesToIterateForSubItem));
                // The first object whose subtree yields a match ends the search. Later objects are
                // not examined.
                if (domItem != null)
                {
                    return domItem;
                }
            }

            return null;
        }

        /// <summary>
        /// objectIDs must not be null, since foreach over it would throw. An id that matches
        /// nothing is skipped, so the result can be shorter than the input. Results follow the
        /// input order, and a repeated id adds the same object twice.
        /// </summary>
        public IReadOnlyCollection<ObjectBase> GetMultipleObjects(IWebReportDesignerInstance instance, string[] objectIDs)
        {
            if (instance == null)
            {
                return null;
            }

            var objectCollection = instance.CurrentProject.Objects;
            List<ObjectBase> objectList = new List<ObjectBase>();

            // now fetch all objects
            foreach (var objId in objectIDs)
            {
                bool found = false;
                // first search in the top-level objects
                foreach (ObjectBase item in objectCollection)
                {
                    if (item.InternalId == objId)
                    {
                        objectList.Add(item);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // Now loop through the objects and find it inside (e.g. it could be a cell inside a table)
                    foreach (ObjectBase item in objectCollection)
                    {
                        // find the correct object recursively
                        DomItem domItem = ObjectListIterator.FindDomItemInObject(item, objId, typeof(EnumPropertiesToIterateForSubItem));
                        if (domItem != null)
                        {
                            // For a nested match, the top-level object that contains it is added,
                            // not the nested domItem itself. The result therefore always holds
                            // ObjectBase instances.
                            objectList.Add(item);
                            break;
                        }
                    }
                }
            }

            return objectList;
        }

        /// <summary>
        /// Returns a one-element list: a synthetic project entry whose children are the full result
        /// of GetObjectList.
        /// </summary>
        public IReadOnlyCollection<ObjectListItem> GetProject(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }

            var objectList = new List<ObjectListItem>();
            // The object list is built before the repository item is looked up and synced, so the
            // children do not depend on that sync.
            List<ObjectListItem> items = GetObjectList(instance).ToList();
            RepositoryItem repoItem = instance.FileRepository.GetItem(instance.CurrentRepositoryItemID);
            RepositoryItemDescriptor.SyncItemFromRepository(repoItem, false);
            // The project root takes its id from the project's InternalId, and its name from the
            // repository item's UIName after SyncItemFromRepository. All three type strings are
            // EnumSpecialObjectTypes.ProjectObjectItem, the link ids are empty, the lock flag is
            // "False" and the display value is "0".
            ObjectListItem project = new ObjectListItem(instance.CurrentProject.InternalId, EnumSpecialObjectTypes.ProjectObjectItem.ToString(), EnumSpecialObjectTypes.ProjectObjectItem.ToString(), EnumSpecialObjectTypes.ProjectObjectItem.ToString(),
                repoItem.UIName, "", "", 0, false.ToString(), "0", items);
            objectList.Add(project);

            return objectList;
        }

        /// <summary>
        /// Adds a new object of the requested type to the project's object collection and places it
        /// at rectValue. A type not handled by the switch, such as ObjectChart, leaves obj null, so
        /// nothing is positioned and null is returned.
        /// </summary>
        public ObjectBase CreateNewObject(IWebReportDesignerInstance instance, EnumObjectType objectType, PropertyRect rectValue)
        {
            if (instance == null)
            {
                return null;
            }

            ObjectBase obj = null;

            switch (objectType)
            {
                case EnumObjectType.ObjectBarcode:
                    obj = instance.CurrentProject.Objects.AddNewBarcode();
                    break;
                case EnumObjectType.ObjectDrawing:
                    obj = instance.CurrentProject.Objects.AddNewDrawing();
                    break;
                case EnumObjectType.ObjectLine:
                    obj = instance.CurrentProject.Objects.AddNewLine();
                    // New lines get a Width of "100". Rectangles and ellipses get the same value
                    // on their Frame instead of on the object itself.
                    obj.SetProperty("Width", "100");
                    break;
                case EnumObjectType.ObjectRectangle:
                    obj = instance.CurrentProject.Objects.AddNewRectangle();
                    (obj as ObjectRectangle).Frame.SetProperty("Width", "100");
                    break;
                case EnumObjectType.ObjectEllipse:
                    obj = instance.CurrentProject.Objects.AddNewEllipse();
                    (obj as ObjectEllipse).Frame.SetProperty("Width", "100");
                    break;
                case EnumObjectType.ObjectReportContainer:
                    obj = instance.CurrentProject.Objects.AddNewReportContainer();
                    break;
                case EnumObjectType.ObjectText:
                    obj = instance.CurrentProject.Objects.AddNewText();
                    break;
                case EnumObjectType.ObjectCheckbox:
                    obj = instance.CurrentProject.Objects.AddNewCheckbox();
                    break;
                case EnumObjectType.ObjectGauge:
                    // Gauges are always created with the default LlDomGaugeType, whatever gauge
                    // the caller has in mind.
                    obj = instance.CurrentProject.Objects.AddNewGauge(default(LlDomGaugeType));
                    break;
                case EnumObjectType.ObjectDataGraphic:
                    obj = instance.CurrentProject.Objects.AddNewDataGraphic();
                    break;
                case EnumObjectType.ObjectPdf:
                    obj = instance.CurrentProject.Objects.AddNewPdf();
                    break;
            }

            if (obj != null)
            {
                // The four edges are copied one by one onto the existing Position object rather
                // than replacing it.
                obj.Position.Left = rectValue.Left;
                obj.Position.Top = rectValue.Top;
                obj.Position.Width = rectValue.Width;
                obj.Position.Height = rectValue.Height;

                // The new object goes on the first layer, in Layers order, whose Visible value is
                // exactly "1". If no layer matches, LayerId keeps whatever value AddNew gave it.
                foreach (Layer layer in instance.CurrentProject.Layers)
                {
                    if (layer.Visible == "1")
                    {
                        // int.Parse throws FormatException when the layer's LayerId is not an
                        // integer string.
                        obj.LayerId = int.Parse(layer.LayerId);
                        break;
                    }

                }
            }

            return obj;
        }

        /// <summary>
        /// Creates an object of objectType and copies copyFromObject into it. copyFromObject must
        /// be of the matching runtime type for the casts in the barcode and chart cases. Types not
        /// in the switch, such as ObjectEllipse, return null.
        /// </summary>
        public ObjectBase CreateCopyFromObject(IWebReportDesignerInstance instance, EnumObjectType objectType,
         bool overwriteInternalIDs, ObjectBase copyFromObject, bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return null;
            }

            ObjectBase obj = null;

            switch (objectType)
            {
                case EnumObjectType.ObjectText:
                    obj = instance.CurrentProject.Objects.AddNewText();
                    // Going by the named arguments used elsewhere in this class, the second
                    // argument is ignoreCollections (false, so collections are copied too) and the
                    // third is overwrite, here driven by overwriteInternalIDs.
                    obj.CopyFrom(copyFromObject, false, overwriteInternalIDs, forceSaveInvalidFormula);
                    break;
                case EnumObjectType.ObjectRectangle:
                    obj = instance.CurrentProject.Objects.AddNewRectangle();
                    obj.CopyFrom(copyFromObject, false, overwriteInternalIDs, forceSaveInvalidFormula);
                    break;
                case EnumObjectType.ObjectLine:
                    obj = instance.CurrentProject.Objects.AddNewLine();
                    obj.CopyFrom(copyFromObject, false, overwriteInternalIDs, forceSaveInvalidFormula);
                    break;
                case EnumObjectType.ObjectBarcode:
                    // The barcode type is copied before CopyFrom, so the copy runs against a
                    // barcode source that already has the target type.
                    obj = instance.CurrentProject.Objects.AddNewBarcode();
                    (obj as ObjectBarcode).Source.BarcodeType = (copyFromObject as ObjectBarcode).Source.BarcodeType;
                    obj.CopyFrom(copyFromObject, false, overwriteInternalIDs, forceSaveInvalidFormula);
                    break;
                case EnumObjectType.ObjectDrawing:
                    obj = instance.CurrentProject.Objects.AddNewDrawing();
                    obj.CopyFrom(copyFromObject, false, overwriteInternalIDs, forceSaveInvalidFormula);
                    break;
                case EnumObjectType.ObjectReportContainer:
                    obj = instance.CurrentProject.Objects.AddNewReportContainer();
                    obj.CopyFrom(copyFromObject, false, overwriteInternalIDs, forceSaveInvalidFormula);
                    break;
                case EnumObjectType.ObjectCheckbox:
                    obj = instance.CurrentProject.Objects.AddNewCheckbox();
                    obj.CopyFrom(copyFromObject, false, overwriteInternalIDs, forceSaveInvalidFormula);
                    break;
                case EnumObjectType.ObjectChart:
                    // Charts are built directly with the constructor, using the chart type derived
                    // from the source's Definition.ChartEngine through SafeChartTypeCast, and not
                    // through an AddNew method.
                    LlChartType chartType = Reporting.Dom.Helper.SafeChartTypeCast(((ObjectChart)copyFromObject).Definition.ChartEngine);
                    obj = new ObjectChart(chartType, instance.CurrentProject.Objects);
                    obj.CopyFrom(copyFromObject, false, overwriteInternalIDs, forceSaveInvalidFormula);
                    break;
                case EnumObjectType.ObjectGauge:
                    obj = instance.CurrentProject.Objects.AddNewGauge(default(LlDomGaugeType));
                    obj.CopyFrom(copyFromObject, false, overwriteInternalIDs, forceSaveInvalidFormula);
                    break;
                case EnumObjectType.ObjectDataGraphic:
                    obj = instance.CurrentProject.Objects.AddNewDataGraphic();
                    obj.CopyFrom(copyFromObject, false, overwriteInternalIDs, forceSaveInvalidFormula);
                    break;
                case EnumObjectType.ObjectPdf:
                    obj = instance.CurrentProject.Objects.AddNewPdf();
                    obj.CopyFrom(copyFromObject, false, overwriteInternalIDs, forceSaveInvalidFormula);
                    break;
            }

            return obj;
        }

        /// <summary>
        /// Only top-level objects are searched. Removes the first object whose InternalId matches
        /// and reports whether one was found.
        /// </summary>
        public bool RemoveObjectFromList(IWebReportDesignerInstance instance, string objectID)
        {
            if (instance == null)
            {
                return false;
            }

            foreach (ObjectBase obj in instance.CurrentProject.Objects)
            {
                if (obj.InternalId == objectID)
                {
                    // we found the object and have to remove it from the list
                    instance.CurrentProject.Objects.Remove(obj);
                    // Returning right after Remove means the foreach never advances over the
                    // collection it has just changed.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies obj onto the live top-level object with the same InternalId, then runs
        /// type-specific follow-up, and returns the live object. Returns null when no top-level
        /// object matches; nested items are not searched.
        /// </summary>
        public ObjectBase UpdateObject(IWebReportDesignerInstance instance, ObjectBase obj, bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return null;
            }

            foreach (ObjectBase item in instance.CurrentProject.Objects)
            {
                if (item.InternalId == obj.InternalId)
                {
                    // select the specific type but not Drawing because there we need to do much more, too
                    if (item.GetType() == typeof(ObjectBarcode))
                    {
                        (item as ObjectBarcode).Source.BarcodeType = (obj as ObjectBarcode).Source.BarcodeType;
                    }

                    // copy only the properties from the dom and its child objects and it must always overwrite all existing values and its layer
                    item.CopyFrom(source: obj, ignoreCollections: false, overwrite: true, forceSaveInvalidFormula: forceSaveInvalidFormula);

                    // For drawings, the file named by the incoming object's FileInfo.FileName is
                    // deleted from disk after the copy, but only when LlCore.IsRepositoryID says
                    // it is not a repository id and the file exists.
                    if (item.GetType() == typeof(ObjectDrawing))
                    {
                        string docId = (obj as ObjectDrawing).Source.FileInfo.FileName;
                        if (!LlCore.IsRepositoryID(docId))
                        {
                            if (File.Exists(docId))
                            {
                                File.Delete(docId);
                            }
                        }
                    }
                    else if (item.GetType() == typeof(ObjectRectangle))
                    {
                        // For rectangles, the file named by the incoming object's fill bitmap is
                        // deleted when it exists, with no repository-id check.
                        string imageId = (obj as ObjectRectangle).Filling.Bitmap.FileInfo.FileName;
                        if (File.Exists(imageId))
                        {
                            File.Delete(imageId);
                        }
                    }
                    else if (item.GetType() == typeof(ObjectGauge))
                    {
                        // Gauges get the "RunPendingActions:ObjectGauge" custom command once their
                        // values have been copied in.
                        item.GetPropertyCustomCommand("", "RunPendingActions:ObjectGauge");
                    }

                    // The live item is returned, not obj, so callers see the instance that stays
                    // in the project.
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Same InternalId match and CopyFrom as UpdateObject, but the caller chooses
        /// ignoreCollections, there are no type-specific steps, and only success or failure is
        /// reported.
        /// </summary>
        public bool UpdateObjectBooleanFeedback(IWebReportDesignerInstance instance, ObjectBase obj, bool ignoreCollections, bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return false;
            }

            foreach (ObjectBase item in instance.CurrentProject.Objects)
            {
                if (item.InternalId == obj.InternalId)
                {
                    item.CopyFrom(source: obj, ignoreCollections: ignoreCollections, overwrite: true, forceSaveInvalidFormula: forceSaveInvalidFormula);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Each incoming object is copied onto the first top-level object with the same InternalId.
        /// Objects with no match are skipped silently, so the result may be shorter than objects
        /// and holds live instances in input order.
        /// </summary>
        public IReadOnlyCollection<ObjectBase> UpdateObjects(IWebReportDesignerInstance instance, ObjectBase[] objects, bool ignoreCollections, bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return null;
            }

            var objectList = new List<ObjectBase>();

            foreach (ObjectBase obj in objects)
            {
                foreach (ObjectBase item in instance.CurrentProject.Objects)
                {
                    if (item.InternalId == obj.InternalId)
                    {
                        // copy only the properties from the dom and its child objects and it must always overwrite all existing values and its layer
                        item.CopyFrom(source: obj, ignoreCollections: ignoreCollections, overwrite: true, forceSaveInvalidFormula: forceSaveInvalidFormula);
                        objectList.Add(item);
                        break;
                    }
                }
            }

            return objectList;
        }

        /// <summary>
        /// Sets the Contents of one item to the new content: a paragraph of a text object, an item
        /// inside a report container (e.g. a table cell) or, for None, a top-level object. The id may
        /// carry a "|SectionType" suffix, which is not part of the InternalId. Without
        /// forceSaveInvalidFormula an invalid formula throws; with it, the formula is stored anyway.
        /// Returns the changed item, or null when no item has that id.
        /// </summary>
        public DomItem ChangeContentOfSubItem(IWebReportDesignerInstance instance, SubItemContentChangeModel contentChangeModel)
        {
            // A null model or a null subItemId returns null at once, before any search.
            if (instance == null || contentChangeModel?.subItemId == null)
            {
                return null;
            }

            // Only the part before the first '|' is the InternalId. For example, "abc|Header"
            // becomes "abc", and an id with no '|' is used whole.
            string internalId = contentChangeModel.subItemId.Split('|')[0];
            DomItem subItem = null;

            // The search stops at the first top-level object that yields a match, so an id shared
            // by several objects resolves to the earliest one.
            foreach (ObjectBase item in instance.CurrentProject.Objects)
            {
                switch (contentChangeModel.subObjType)
                {
                    case EnumPropertyGridSubObjectType.Paragraph:
                        if (item is ObjectText textObject)
                        {
                            // FirstOrDefault gives null when the text object has no such
                            // paragraph, which lets the loop move on to the next object.
                            subItem = textObject.Paragraphs.FirstOrDefault(paragraph => paragraph.InternalId == internalId);
                        }
                        break;
                    case EnumPropertyGridSubObjectType.ReportContainerSubObject:
                        // The exact type comparison means subclasses of ObjectReportContainer are
                        // not searched here.
                        if (item.GetType() == typeof(ObjectReportContainer))
                        {
                            subItem = ObjectListIterator.FindDomItemInObject(item, internalId, typeof(EnumPropertiesToIterateForSubItem));
                        }
                        break;
                    default:
                        if (item.InternalId == internalId)
                        {
                            subItem = item;
                        }
                        break;
                }

                if (subItem != null)
                {
                    break;
                }
            }

            if (subItem == null)
            {
                return null;
            }

            // The match is written through PropertyUpdateHelper.ForceUpdateOfProperty on the
            // "Contents" property, using the project's Ll.Core.
            PropertyUpdateHelper.ForceUpdateOfProperty(subItem, contentChangeModel.newContent, "Contents",
                contentChangeModel.forceSaveInvalidFormula, instance.Ll.Core);

            return subItem;
        }

        /// <summary>
        /// Sets LayerId on the first top-level object with the given id and reports whether one was
        /// found. Nested items are never matched.
        /// </summary>
        public bool AssignLayerToObject(IWebReportDesignerInstance instance, string objId, int layerId)
        {
            if (instance == null)
            {
                return false;
            }

            CollectionObjectBases objectCollection = instance.CurrentProject.Objects;

            // Loop through all objects in the report dom
            foreach (ObjectBase item in objectCollection)
            {
                if (item.InternalId == objId)
                {
                    item.LayerId = layerId;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies the same layer to every top-level object whose id is listed and returns those
        /// objects in input order. Ids with no top-level match add nothing to the result.
        /// </summary>
        public IReadOnlyCollection<ObjectBase> AssignLayerToObjects(IWebReportDesignerInstance instance, string[] objIds, int layerId)
        {
            if (instance == null)
            {
                return null;
            }

            CollectionObjectBases objectCollection = instance.CurrentProject.Objects;
            List<ObjectBase> objectList = new List<ObjectBase>();

            // now fetch all objects
            foreach (var objId in objIds)
            {
                // Loop through all objects in the report dom
                foreach (ObjectBase item in objectCollection)
                {
                    if (item.InternalId == objId)
                    {
                        item.LayerId = layerId;
                        objectList.Add(item);
                        break;
                    }
                }
            }

            return objectList;
        }

        /// <summary>
        /// Moves one top-level object from oldIndex to newIndex, leaving index checks to the
        /// collection's Move. Returns the rebuilt project tree, so the caller gets the new order
        /// with links re-resolved.
        /// </summary>
        public IReadOnlyCollection<ObjectListItem> MoveObject(IWebReportDesignerInstance instance, int oldIndex, int newIndex)
        {
            if (instance == null)
            {
                return null;
            }

            var objectCollection = instance.CurrentProject.Objects;

            objectCollection.Move(oldIndex, newIndex);
            return GetProject(instance);
        }

        /// <summary>
        /// Applies the moves one after another in array order, each against the collection as
        /// earlier moves left it. Example: objects [A, B, C] with moves (C to 0) then (A to 2): the
        /// first move gives [C, A, B], where A is now at 1, and the second gives [C, B, A].
        /// </summary>
        public IReadOnlyCollection<ObjectListItem> MoveObjects(IWebReportDesignerInstance instance, MoveTreeObjectModel[] treeObjects)
        {
            if (instance == null)
            {
                return null;
            }

            var objectCollection = instance.CurrentProject.Objects;
            foreach (MoveTreeObjectModel treeObj in treeObjects)
            {
                // The current position is looked up again on each pass from a fresh list, because
                // earlier moves shift indices. An id that is not a top-level object gives -1 and
                // is skipped.
                int currentIndex = objectCollection.ToList().FindIndex((obj) =>
                {
                    return obj.InternalId == treeObj.ObjectId;
                });
                if (currentIndex != -1)
                {
                    // A move to the index the object already has is skipped.
                    if (currentIndex != treeObj.Index)
                    {
                        objectCollection.Move(currentIndex, treeObj.Index);
                    }
                }
            }
            // Returns the rebuilt project tree, the same as MoveObject.
            return GetProject(instance);
        }
    }
}
