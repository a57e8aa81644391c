using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using System;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Every method looks up the object by InternalId in the project's top-level Objects only, and
    /// returns null or false when the instance is null or no ID matches.
    /// </summary>
    internal class BarcodeService : IBarcodeService
    {
        /// <summary>
        /// Changes the identified barcode's "BarcodeType" property and returns a reference to the modified "Source" property with the new barcode type.
        /// </summary>
        /// <param name="instance">Designer instance object</param>
        /// <param name="internalId">Barcode object's internal ID</param>
        /// <param name="newBarcodeType">New barcode type</param>
        /// <returns></returns>
        public PropertyBarcodeSource UpdateBarcodeType(IWebReportDesignerInstance instance, string internalId, LlBarcodeType newBarcodeType)
        {
            if (instance == null)
            {
                return null;
            }

            var objects = instance.CurrentProject.Objects;
            foreach (var obj in objects)
            {
                // The matched object is assumed to be a barcode. Any other type makes the cast
                // null and throws NullReferenceException.
                if (obj.InternalId == internalId)
                {
                    // Update the barcode object reference in the selected objects collection.
                    (obj as ObjectBarcode).Source.Mode = "0";
                    (obj as ObjectBarcode).Source.Formula = "";
                    (obj as ObjectBarcode).Source.BarcodeType = newBarcodeType;
                    // This returns the live Source object, not a copy, so callers' edits change
                    // the project directly.
                    return (obj as ObjectBarcode).Source;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates a new barcode object based on the incoming barcode data sent by the client drag and drop operation. The created object is
        /// automatically added by the instance.CurrentProject.Objects.Add() method call and the function returns the newly added barcode object.
        /// </summary>
        /// <param name="instance">Designer instance object</param>
        /// <param name="newBarcodeObjectInfo">DTO containing information about the incoming drag and drop operation</param>
        /// <returns>Newly created barcode object</returns>
        public ObjectBarcode CreateNewBarcodeObjectFromDataStructure(IWebReportDesignerInstance instance, CreateObjectFromDataStructureModel newBarcodeObjectInfo)
        {
            if (instance == null)
            {
                return null;
            }

            // AddNewBarcode already inserts the object into the project. A failure after this line
            // leaves a partly set up barcode behind.
            var newBarcode = instance.CurrentProject.Objects.AddNewBarcode();
            newBarcode.Position.Left = newBarcodeObjectInfo.position.Left;
            newBarcode.Position.Top = newBarcodeObjectInfo.position.Top;
            newBarcode.Position.Width = newBarcodeObjectInfo.position.Width;
            newBarcode.Position.Height = newBarcodeObjectInfo.position.Height;
            newBarcode.Source.Mode = "1";
            // Only the first dragged content entry becomes the formula, and an empty contents
            // array throws.
            newBarcode.Source.Formula = newBarcodeObjectInfo.contents[0];
            return newBarcode;
        }

        /// <summary>
        /// Copies the passed barcode source into the barcode source of the object with the specified Id. Pass "true" for forceSaveInvalidFormula to override throwing an exception when internal formula parsing fails.
        /// </summary>
        /// <param name="instance">Designer instance object</param>
        /// <param name="internalId">Internal Barcode Object ID</param>
        /// <param name="initialBarcodeSource">Barcode source to use for replacement</param>
        /// <param name="forceSaveInvalidFormula">Overrides throwing an exception when internal formula parsing fails</param>
        /// <returns></returns>
        public bool RevertBarcodeSource(IWebReportDesignerInstance instance, string internalId, PropertyBarcodeSource initialBarcodeSource, bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return false;
            }

            var objects = instance.CurrentProject.Objects;
            foreach (var obj in objects)
            {
                // BarcodeType is set before CopyFrom so that the copy is applied against the
                // restored type.
                if (obj.InternalId == internalId)
                {
                    // Update the barcode object reference in the selected objects collection.
                    (obj as ObjectBarcode).Source.BarcodeType = initialBarcodeSource.BarcodeType;
                    (obj as ObjectBarcode).Source.CopyFrom(initialBarcodeSource, forceSaveInvalidFormula);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Modifies the "Formula" property of the specified "Barcode" field reference object and returns a reference to the "Source" object.
        /// </summary>
        /// <param name="instance">Designer instance object</param>
        /// <param name="internalId">Barcode Object internal Id</param>
        /// <param name="newBarcodeFormula">New formula for the barcode source</param>
        /// <param name="forceSaveInvalidFormula">Overrides throwing an exception when internal formula parsing fails</param>
        /// <returns></returns>
        public PropertyBarcodeSource UpdateBarcodeFormula(IWebReportDesignerInstance instance, string internalId, string newBarcodeFormula, bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return null;
            }

            var objects = instance.CurrentProject.Objects;
            foreach (var obj in objects)
            {
                if (obj.InternalId == internalId)
                {
                    // Update the barcode object reference in the selected objects collection.
                    (obj as ObjectBarcode).Source.Mode = "1";
                    PropertyUpdateHelper.ForceUpdateOfProperty((obj as ObjectBarcode).Source, newBarcodeFormula, nameof(PropertyBarcodeSource.Formula), forceSaveInvalidFormula, instance.Ll.Core);
                    return (obj as ObjectBarcode).Source;
                }
            }

            return null;
        }

    }
}
