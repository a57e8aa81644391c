using evrilix.Reporting.Dom;

using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Service for handling business logic based on the project parameters
    /// </summary>
    /// <see cref="IProjectParametersService"/>
    internal class ProjectParametersService : IProjectParametersService
    {
        /// <summary>
        /// Get project object (so its project parameters)
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        public ProjectObjectItem GetProjectObject(IWebReportDesignerInstance instance)
        {
            // A null instance gives null. Otherwise the item wraps the live parameter collection,
            // not a copy.
            if (instance == null) return null;
            return new ProjectObjectItem(instance.CurrentProject.InternalId, EnumSpecialObjectTypes.ProjectObjectItem.ToString(), instance.CurrentProject.ProjectParameters);
        }

        /// <summary>
        /// Update all project parameters
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="updatedProjectParameters"></param>
        /// <returns></returns>
        public bool UpdateProjectObject(IWebReportDesignerInstance instance, CollectionProjectParameters updatedProjectParameters)
        {
            if (instance == null) return false;
            // Each current parameter takes the first update with the same id. Parameters without a
            // match are left unchanged, and updates whose id is unknown are ignored. The result is
            // always true for a non-null instance.
            foreach (var param in instance.CurrentProject.ProjectParameters)
            {
                foreach (var updatedParam in updatedProjectParameters)
                {
                    if (param.InternalId == updatedParam.InternalId)
                    {
                        param.CopyFrom(updatedParam);
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Update a single project parameter
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="updatedParameter"></param>
        /// <returns></returns>
        public bool UpdateProjectParameter(IWebReportDesignerInstance instance, ProjectParameter updatedParameter)
        {
            if (instance == null) return false;
            foreach (var par in instance.CurrentProject.ProjectParameters)
            {
                // Only the first parameter with a matching id is updated. False means no parameter
                // has this id.
                if (par.InternalId == updatedParameter.InternalId)
                {
                    par.CopyFrom(updatedParameter);
                    return true;
                }
            }

            return false;
        }
    }
}
