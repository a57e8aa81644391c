/*
 * Renders report objects of the current project to SVG markup for the design space and returns it
 * as ObjectSVGModel entries. Each render writes to a GUID-named file in the instance's temp
 * directory, reads the file back as UTF-8, deletes it and strips the XML declaration. The methods
 * share one piece of state: the LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER option on the instance,
 * which controls which sub item of a report container is drawn. Methods set it to a sub item's
 * index, clear it, or save and restore it around a render. GetMultipleSVGs calls GetSVGForObject
 * once for each requested entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Service for the design space.
    /// </summary>
    public class DesignSpaceService : IDesignSpaceService
    {
        /// <summary>
        /// Stores the layer number which layer should be rendered.
        /// </summary>
        internal const int LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER = 89;

        #region Helper

        /// <summary>
        /// Creates a <see cref="ObjectSVGModel"/> object from a <see cref="ObjectBase"/> item.
        /// </summary>
        /// <param name="objectBaseItem">The dom item the object should be generated from.</param>
        /// <param name="renderIndex">The layer which should be rendered. Only for tables needed. If no layer is set the first layer will be rendered.</param>
        /// <param name="tempDirectory">The temp directory are the svgs should be generated to.</param>
        private static ObjectSVGModel GetSVGByObject(ObjectBase objectBaseItem, string renderIndex, string tempDirectory)
        {
            var directoryPath = tempDirectory;
            // The directory is created on demand, so rendering still works if the temp directory
            // was never made or was removed; CreateDirectory also creates any missing parent
            // folders.
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            // A new GUID gives each render its own file name, so two renders into the same
            // directory never write to the same file.
            var filePath = Path.Combine(directoryPath, Guid.NewGuid()+".svg");

            // RenderAsSvg only writes to disk, so the file is the only way to get the markup back
            // as a string.
            objectBaseItem.RenderAsSvg(filePath);
            var svgImage = File.ReadAllText(filePath, Encoding.UTF8);
            File.Delete(filePath);
            // Only this exact declaration text is removed, which lets the SVG be embedded inline.
            // A declaration written with other quoting or attributes stays in the markup.
            svgImage = svgImage.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");

            // RenderIndex only echoes the caller's value. The layer that was actually drawn comes
            // from the render-layer option.
            var objectSvgModel = new ObjectSVGModel
            {
                InternalID = objectBaseItem.InternalId,
                InternalObjectType = objectBaseItem.ObjectTypeForPropertyGrid,
                RenderIndex = renderIndex,
                SVG = svgImage
            };

            return objectSvgModel;
        }

        /// <summary>
        /// Creates a <see cref="ObjectSVGModel"/> object from a <see cref="ObjectBase"/> and <see cref="SubItemBase"/> item.
        /// </summary>
        /// <param name="objectBaseItem">The dom item the object should be generated from.</param>
        /// <param name="subItem">The subitem the object should be generated from.</param>
        /// <param name="renderIndex">The layer which should be rendered. Only for tables needed. If no layer is set the first layer will be rendered.</param>
        /// <param name="tempDirectory">The temp directory are the svgs should be generated to.</param>
        private static ObjectSVGModel GetSubItemSVGByObject(ObjectBase objectBaseItem, SubItemBase subItem, string renderIndex, string tempDirectory)
        {
            var directoryPath = tempDirectory;
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            var filePath = Path.Combine(directoryPath, Guid.NewGuid() + ".svg");

            // The whole container is rendered, not the sub item alone. Which sub item appears
            // depends on the render-layer option the caller set before this call; GetSVGForObject
            // sets it to the sub item's index.
            objectBaseItem.RenderAsSvg(filePath);
            var svgImage = File.ReadAllText(filePath, Encoding.UTF8);
            File.Delete(filePath);
            svgImage = svgImage.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");

            // The ids and type come from the sub item, so the client treats the container drawing
            // as the sub item's picture.
            var objectSvgModel = new ObjectSVGModel
            {
                InternalID = subItem.InternalId,
                InternalObjectType = subItem.ObjectTypeForPropertyGrid,
                RenderIndex = renderIndex,
                SVG = svgImage
            };

            return objectSvgModel;
        }

        #endregion

        #region Interface Implementation

        /// <inheritdoc />
        public IReadOnlyCollection<ObjectSVGModel> GetSVGsForProject(IWebReportDesignerInstance instance)
        {
            // A null instance gives null, not an empty collection.
            if (instance == null)
            {
                return null;
            }

            var svgs = new List<ObjectSVGModel>();

            // Reset the Support option for subtable rendering.
            instance.Ll.Core.LlSetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER, "");

            var objects = instance.CurrentProject.Objects;
            var layers = instance.CurrentProject.Layers;

            foreach (var objectBaseItem in objects)
            {
                // The match compares the layer's string id with the object's LayerId after
                // ToString. The layer list is rebuilt for each object, and Find returns null if no
                // layer matches.
                var objectLayer = layers.ToList().Find(layer => layer.LayerId == objectBaseItem.LayerId.ToString());
                // Only objects whose layer has Visible equal to exactly "1" are rendered. Results
                // keep the project's object order.
                if (objectLayer.Visible == "1")
                {
                    // The option was cleared above, so every object here renders with an empty
                    // render index.
                    svgs.Add(GetSVGByObject(objectBaseItem, "", instance.Options.TempDirectory));
                }
            }

            return svgs;
        }

        /// <inheritdoc />
        public bool SetSVGRenderLayer(IWebReportDesignerInstance instance, bool objectIsSubItem, string objectID)
        {
            if (instance == null)
            {
                return false;
            }

            // A top-level object needs no layer, so the option is cleared and the call reports
            // success.
            if (!objectIsSubItem)
            {
                instance.Ll.Core.LlSetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER, "");
                return true;
            }

            var objects = instance.CurrentProject.Objects;

            // Every report container's SubItems are searched for objectID. The zero-based position
            // of the first match becomes the option value; for example, the third sub item gives
            // "2".
            foreach (var objectBaseItem in objects)
            {
                if (objectBaseItem is ObjectReportContainer reportContainerItem)
                {
                    for (int i = 0; i < reportContainerItem.SubItems.Count; i++)
                    {
                        if (reportContainerItem.SubItems[i].InternalId == objectID)
                        {
                            instance.Ll.Core.LlSetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER, i.ToString());
                            return true;
                        }
                    }
                }
                
            }

            // No container held a sub item with that id, so the option is left unchanged.
            return false;
        }

        /// <inheritdoc />
        public ObjectSVGModel GetSVGForObject(IWebReportDesignerInstance instance, string objectID, bool objectIsSubItem, bool resetSVGLayer)
        {
            if (instance == null) 
            {
                return null;
            }

            var objects = instance.CurrentProject.Objects;

            // In sub item mode only report containers are searched. Other objects are skipped, and
            // the first match wins.
            foreach (var objectBaseItem in objects)
            {
                if (objectIsSubItem && objectBaseItem is ObjectReportContainer reportContainerItem)
                {
                    for (int i = 0; i < reportContainerItem.SubItems.Count; i++)
                    {
                        if (reportContainerItem.SubItems[i].InternalId == objectID)
                        {
                            var subItem = reportContainerItem.SubItems[i] as SubItemBase;
                            // The option is set to the sub item's index before rendering, so the
                            // container draws that sub item. The option is not restored
                            // afterwards, so later renders of the container also show this sub
                            // item.
                            instance.Ll.Core.LlSetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER, i.ToString());
                            return GetSubItemSVGByObject(objectBaseItem, subItem, i.ToString(), instance.Options.TempDirectory);
                        }
                    }
                }
                else if (!objectIsSubItem)
                {
                    if (objectBaseItem.InternalId == objectID)
                    {
                        string renderIndex;
                        // A top-level match takes one of three paths. With resetSVGLayer, the
                        // option is cleared and the object is rendered below. A non-container is
                        // rendered with the option cleared and then restored. A container without
                        // reset is rendered with whatever layer is currently selected.
                        if (resetSVGLayer)
                        {
                            instance.Ll.Core.LlSetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER, "");
                        }
                        else if (!(objectBaseItem is ObjectReportContainer))
                        {
                            // For subtables the layer setting does no effect and should not be changed.
                            var currentPrintLayer = instance.Ll.Core.LlGetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER);
                            // Clearing and then restoring the option means rendering a plain
                            // object never changes the layer chosen for containers.
                            instance.Ll.Core.LlSetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER, "");
                            var svgObject = GetSVGByObject(objectBaseItem, "", instance.Options.TempDirectory);
                            // Restore the original value.
                            instance.Ll.Core.LlSetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER, currentPrintLayer);
                            return svgObject;
                        }

                        // The option value read here is returned as RenderIndex, so the client
                        // learns which layer the container was drawn with.
                        renderIndex = instance.Ll.Core.LlGetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER);
                        return GetSVGByObject(objectBaseItem, renderIndex, instance.Options.TempDirectory);
                    }
                }
            }

            // Null means no matching object was found; GetMultipleSVGs leaves such an id out.
            return null;
        }

        /// <inheritdoc/>
        public PropertyLayoutBase GetDesignSpaceLayout(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }

            // The layout object is returned as the project holds it; nothing is rendered.
            return instance.CurrentProject.Layout;
        }

        /// <inheritdoc />
        public IReadOnlyCollection<ObjectSVGModel> GetMultipleSVGs(IWebReportDesignerInstance instance, ObjectSVGModel[] svgObjects)
        {
            if (instance == null)
            {
                return null;
            }

            var svgs = new List<ObjectSVGModel>();

            // The option is cleared once here. Inside the loop, top-level entries clear it again,
            // while sub item entries set it to their index and leave it set.
            instance.Ll.Core.LlSetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER, ""); //Reset the Support option for subtable rendering.

            foreach (var svg in svgObjects)
            {
                // A non-empty SubId marks a sub item request and is the id searched for; otherwise
                // InternalID is used.
                var objectIsSubItem = !string.IsNullOrEmpty(svg.SubId);
                var objectId = objectIsSubItem ? svg.SubId : svg.InternalID;
                var newSvg = GetSVGForObject(instance, objectId, objectIsSubItem, true);
                // An id that no longer matches an object (e.g. a deleted one) is left out.
                if (newSvg == null)
                {
                    continue;
                }
                // SubId is copied onto the result so the client can match it to its request. The
                // result's InternalID is already the sub item's id.
                newSvg.SubId = svg.SubId;
                svgs.Add(newSvg);
            }          

            return svgs;
        }

        /// <inheritdoc/>
        public IReadOnlyCollection<ObjectSVGModel> GetTableFieldSVGsFromReportContainer(IWebReportDesignerInstance instance, string reportContainerId, string subContainerId)
        {
            if (instance == null)
            {
                return null;
            }

            var svgs = new List<ObjectSVGModel>();
            var objects = instance.CurrentProject.Objects;
            DomItem containerItem = null;

            // The loop does not stop at a match, so if several objects share the id, the last
            // matching container is used.
            foreach (var objectBaseItem in objects)
            {
                if (objectBaseItem.InternalId == reportContainerId)
                {
                    if (objectBaseItem is ObjectReportContainer objectReportContainer)
                    {
                        if (string.IsNullOrEmpty(subContainerId)) // If no subcontainer Id, use the report container.
                        {
                            containerItem = objectBaseItem;
                        }
                        else //If subContainerId is set use it for getting the svg color for the header/footer band.
                        {
                            // Searches inside the container for the item with subContainerId,
                            // following the properties listed in
                            // EnumPropertiesToIterateForSubItem. A null result means nothing is
                            // generated.
                            containerItem = ObjectListIterator.FindDomItemInObject(objectReportContainer, subContainerId, typeof(EnumPropertiesToIterateForSubItem)); 
                        }
                    }
                }                   
            }

            if (containerItem != null)
            {
                // The current layer is saved and cleared so field rendering ignores it. It is
                // restored after the fields are generated.
                var currentPrintLayer = instance.Ll.Core.LlGetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER);
                instance.Ll.Core.LlSetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER, "");

                // The helper appends its results directly into svgs.
                ObjectListIterator.GenerateReportContainerFieldSVGsRecursively(svgs, instance.Options.TempDirectory, containerItem);
                
                instance.Ll.Core.LlSetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER, currentPrintLayer);
            }

            // An empty list means the container or the sub container was not found.
            return svgs;
        }

        /// <inheritdoc/>
        public ObjectSVGModel GetTableFieldSVG(IWebReportDesignerInstance instance, string reportContainerId, string tableFieldId)
        {
            if (instance == null)
            {
                return null;
            }

            // If nothing matches, this empty model is returned instead of null.
            var svg = new ObjectSVGModel();
            var objects = instance.CurrentProject.Objects;
            DomItem containerItem = null;

            foreach (var objectBaseItem in objects)
            {
                if (objectBaseItem.InternalId == reportContainerId)
                {
                    if (objectBaseItem is ObjectReportContainer objectReportContainer)
                    {
                        if (string.IsNullOrEmpty(reportContainerId))
                        {
                            containerItem = objectBaseItem;
                        }
                        else
                        {
                            containerItem = ObjectListIterator.FindDomItemInObject(objectReportContainer, reportContainerId, typeof(EnumPropertiesToIterateForSubItem));
                        }
                    }
                }
            }

            if (containerItem != null)
            {
                var currentPrintLayer = instance.Ll.Core.LlGetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER);
                instance.Ll.Core.LlSetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER, "");

                // The table field is searched for inside the item found above, using the same
                // property set.
                var domItem = ObjectListIterator.FindDomItemInObject(containerItem, tableFieldId, typeof(EnumPropertiesToIterateForSubItem));

                // Only a table field is rendered; any other item leaves the empty model in place.
                if (domItem is TableFieldBase tableFieldBase)
                {
                    var directoryPath = instance.Options.TempDirectory;
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    var filePath = Path.Combine(directoryPath, Guid.NewGuid() + ".svg");

                    ((TableField)tableFieldBase).RenderAsSvg(filePath);
                    // Uses the same file round trip as GetSVGByObject: read as UTF-8, delete, then
                    // strip the declaration.
                    var svgImage = File.ReadAllText(filePath, Encoding.UTF8);
                    File.Delete(filePath);
                    svgImage = svgImage.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");

                    svg = new ObjectSVGModel
                    {
                        InternalID = tableFieldBase.InternalId,
                        InternalObjectType = tableFieldBase.ObjectTypeForPropertyGrid,
                        RenderIndex = "",
                        SVG = svgImage
                    };
                }

                // The saved layer is restored whether or not a table field was found.
                instance.Ll.Core.LlSetOptionString(LL_OPTIONSTR_WEBDESIGNER_TABLERENDERLAYER, currentPrintLayer);
            }

            return svg;
        }
        #endregion
    }
}
