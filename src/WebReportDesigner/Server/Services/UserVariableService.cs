/*
 * Reads and changes the user variables of a designer instance's current project; each method
 * returns null or false for a null instance and otherwise works on the live
 * CurrentProject.UserVariables collection, which GetUserVariables hands out directly.
 */
using System.Collections.Generic;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    internal class UserVariableService : IUserVariableService
    {
        public CollectionUserVariables GetUserVariables(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }

            return instance.CurrentProject.UserVariables;
        }

        public CollectionUserVariables UpdateUserVariables(IWebReportDesignerInstance instance,
            IReadOnlyCollection<UserVariable> updatedUserVariables)
        {
            if (instance == null)
            {
                return null;
            }

            // Replaces the whole set: the collection is cleared first, then each incoming variable
            // is recreated from its Name and Contents only, so an empty input leaves no variables.
            instance.CurrentProject.UserVariables.Clear();

            foreach (var updatedUserVariable in updatedUserVariables)
            {
                instance.CurrentProject.UserVariables.AddNew(
                    updatedUserVariable.Name,
                    updatedUserVariable.Contents);
            }

            return instance.CurrentProject.UserVariables;
        }

        public UserVariable AddDefaultUserVariable(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }

            return instance.CurrentProject.UserVariables.AddNew();
        }

        public bool RemoveUserVariable(IWebReportDesignerInstance instance, UserVariable variableToRemove)
        {
            if (instance == null)
            {
                return false;
            }

            // The match is by InternalId, so a different object carrying the same ID removes the
            // stored one; the immediate return after Remove ends the enumeration.
            foreach (var userVariable in instance.CurrentProject.UserVariables)
            {
                if (userVariable.InternalId == variableToRemove.InternalId)
                {
                    instance.CurrentProject.UserVariables.Remove(userVariable);
                    return true;
                }
            }

            return false;
        }

        public UserVariable PasteNewUserVariable(IWebReportDesignerInstance instance,
            UserVariable userVarToPaste, bool cutFlag)
        {
            if (instance == null)
            {
                return null;
            }

            var pastedUserVariable = instance.CurrentProject.UserVariables.AddNew();
            // On copy (cutFlag false), userVarToPaste's Name is overwritten with the name AddNew
            // generated, so the pasted variable keeps that fresh name and the passed object
            // changes as well; on cut, the source name is copied over.
            if (!cutFlag)
            {
                userVarToPaste.Name = pastedUserVariable.Name;
            }

            pastedUserVariable.CopyFrom(userVarToPaste, false);
            return pastedUserVariable;
        }
    }
}
