/*
 * Handles region changes for the web report designer by reading and changing the Regions
 * collection of the instance's current project; every method returns null or false for a null
 * instance. The bulk and single-region updates copy incoming values onto the project's own Region
 * objects. Both then run the project's UpdateLayoutWRD custom command and, if it returns text,
 * query and clear an app value.
 */
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Linq;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    internal class RegionService : IRegionService
    {
        public CollectionRegions GetRegions(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }
            return instance.CurrentProject.Regions;
        }

        public Region AddDefaultRegion(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }
            // AddNew both creates and appends the region, so the returned region is already part
            // of the project.
            return instance.CurrentProject.Regions.AddNew();
        }

        public bool RemoveRegion(IWebReportDesignerInstance instance, string regionIDToDelete)
        {
            if (instance == null)
            {
                return false;
            }
            var regions = instance.CurrentProject.Regions;

            // Returning right after Remove ends the loop, so the changed collection is not
            // enumerated again; only the first region with the id is removed.
            foreach (Region region in instance.CurrentProject.Regions)
            {
                if (region.InternalId == regionIDToDelete)
                {
                    regions.Remove(region);
                    return true;
                }
            }
            return false;
        }

        public CollectionRegions MoveRegion(IWebReportDesignerInstance instance, int oldIndex, int newIndex)
        {
            if (instance == null)
            {
                return null;
            }
            // Both indices go straight to Move, so the range rules are those of CollectionRegions.
            instance.CurrentProject.Regions.Move(oldIndex, newIndex);

            return instance.CurrentProject.Regions;
        }

        public RegionObjectModel UpdateRegions(IWebReportDesignerInstance instance, RegionObjectModel updatedRegionObjectModel)
        {
            if (instance == null)
            {
                return null;
            }
            var regions = instance.CurrentProject.Regions;
            // The list is emptied first and refilled in the model's order: a region that already
            // exists is put back and updated, any other one is added as new.
            var currentRegions = regions.ToArray();
            // The array keeps the old Region objects after Clear, so matched regions go back in as
            // the same instances; regions the model does not list are dropped.
            regions.Clear();

            foreach (Region updatedRegion in updatedRegionObjectModel.RegionsList)
            {
                string internalId = updatedRegion.InternalId;

                var currentRegion = ObjectListIterator.FindItemInList(internalId, currentRegions);

                if (currentRegion == null)
                {
                    // New regions are filled with CopyFrom(updatedRegion, false, true, true), a
                    // different set of flags from the one used for existing regions.
                    Region newRegion = regions.AddNew();
                    newRegion.CopyFrom(updatedRegion, false, true, true);
                }
                else
                {
                    regions.Add((Region)currentRegion);
                    currentRegion.CopyFrom(updatedRegion, true);
                }

            }
            ProjectParameter activeProjectParameter = null;

            foreach (ProjectParameter projectParameter in instance.CurrentProject.ProjectParameters)
            {
                // The active-region parameter is matched by internal id and updated in place. If
                // none matches, the method returns null even though the regions have already been
                // replaced.
                if (projectParameter.InternalId == updatedRegionObjectModel.ActiveRegionProjectParameter.InternalId)
                {
                    projectParameter.CopyFrom(updatedRegionObjectModel.ActiveRegionProjectParameter, true);
                    activeProjectParameter = projectParameter;
                    break;
                }
            }

            // If the UpdateLayoutWRD command returns non-empty text, the app value is queried and
            // then set to empty, in that order.
            var isInvokeUpdateFormularyAndFetchObjectsSubItems = instance.CurrentProject.GetPropertyCustomCommand("", "UpdateLayoutWRD").Length > 0;

            if (isInvokeUpdateFormularyAndFetchObjectsSubItems)
            {
                instance.CurrentProject.GetPropertyCustomCommand("", "QueryAppValue:_sUpdateLayoutWRDObjectIDs");
                instance.CurrentProject.GetPropertyCustomCommand("", "SetAppValue:_sUpdateLayoutWRDObjectIDs:");
            }

            if (regions != null && activeProjectParameter != null)
            {
                return new RegionObjectModel(regions, activeProjectParameter);
            }
            else
            {
                return null;
            }
        }

        public Region UpdateCurrentRegion(IWebReportDesignerInstance instance, Region updatedRegion, bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return null;
            }

            foreach (Region region in instance.CurrentProject.Regions)
            {
                if (region.InternalId == updatedRegion.InternalId)
                {
                    // forceSaveInvalidFormula is passed as CopyFrom's last flag. The project's own
                    // region is returned, not the incoming one, or null if no region has the id.
                    region.CopyFrom(updatedRegion,false, true, forceSaveInvalidFormula);
                    var isInvokeUpdateFormularyAndFetchObjectsSubItems = instance.CurrentProject.GetPropertyCustomCommand("", "UpdateLayoutWRD").Length > 0;

                    if (isInvokeUpdateFormularyAndFetchObjectsSubItems)
                    {
                        instance.CurrentProject.GetPropertyCustomCommand("", "QueryAppValue:_sUpdateLayoutWRDObjectIDs");
                        instance.CurrentProject.GetPropertyCustomCommand("", "SetAppValue:_sUpdateLayoutWRDObjectIDs:");
                    }

                    return region;
                }
            }

            return null;
        }

    }
}
