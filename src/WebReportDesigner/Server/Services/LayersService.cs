using System.Collections.Generic;
using System.Linq;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Lists, adds, pastes, updates and removes the layers of the open project. Layers are matched
    /// by InternalId. Every method returns null or false when no designer instance is given.
    /// </summary>
    internal class LayersService : ILayersService
    {
        /// <summary>
        /// Returns the project's live collection, not a copy.
        /// </summary>
        public CollectionLayers GetLayers(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }

            return instance.CurrentProject.Layers;
        }

        /// <summary>
        /// Each incoming layer overwrites the project layer with the same InternalId; a layer the
        /// project does not have yet is added and filled from the incoming one. Project layers that
        /// are not in the list stay; removing them is RemoveLocalLayers' job.
        /// </summary>
        public CollectionLayers UpdateLayers(IWebReportDesignerInstance instance, CollectionLayers updatedLayers,
            bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return null;
            }

            var layers = instance.CurrentProject.Layers;

            foreach (Layer updatedLayer in updatedLayers)
            {
                var currentLayer = ObjectListIterator.FindItemInList(updatedLayer.InternalId, layers.ToArray());

                if (currentLayer == null)
                {
                    Layer newLayer = layers.AddNew();
                    newLayer.CopyFrom(updatedLayer, false, true, forceSaveInvalidFormula);
                }
                else
                {
                    currentLayer.CopyFrom(updatedLayer, false, true, forceSaveInvalidFormula);
                }
            }

            return layers;
        }

        public Layer AddDefaultLayer(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }

            return instance.CurrentProject.Layers.AddNew();
        }

        /// <summary>
        /// The pasted layer is a new project layer filled from the given one. It keeps the ids that
        /// AddNew gave it, so it does not clash with the layer it was copied from.
        /// </summary>
        public Layer PasteNewLayer(IWebReportDesignerInstance instance, Layer layer, bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return null;
            }

            Layer pastedLayer = instance.CurrentProject.Layers.AddNew();
            pastedLayer.CopyFrom(layer, false, false, forceSaveInvalidFormula);

            return pastedLayer;
        }

        /// <summary>
        /// Removes the project layers whose InternalId matches one of the given layers, for example
        /// layers added while the client's layer dialog was open and then discarded. Ids that match
        /// no project layer are skipped.
        /// </summary>
        public bool RemoveLocalLayers(IWebReportDesignerInstance instance, IReadOnlyCollection<Layer> localLayers)
        {
            if (instance == null)
            {
                return false;
            }

            var layers = instance.CurrentProject.Layers;

            foreach (Layer localLayer in localLayers)
            {
                // A copy of the list is searched, so the collection is not changed while it is
                // being enumerated.
                var projectLayer = layers.ToList().Find(layer => layer.InternalId == localLayer.InternalId);
                if (projectLayer != null)
                {
                    layers.Remove(projectLayer);
                }
            }

            return true;
        }
    }
}
