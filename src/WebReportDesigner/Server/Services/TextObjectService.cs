/*
 * Edits text objects and their paragraphs in a designer instance's current project. Each method
 * returns null when the instance is null. Otherwise, the lookup methods walk
 * CurrentProject.Objects, compare InternalId with the given ID and act on the first match. The
 * changed paragraph or text object is returned to the caller, while CreateTextObjectWithParagraphs
 * builds a new text object from a CreateObjectFromDataStructureModel.
 */
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    internal class TextObjectService : ITextObjectService
    {
        public Paragraph AddNewParagraph(IWebReportDesignerInstance instance, string objectID, string paragraphContent)
        {
            if (instance == null)
            {
                return null;
            }

            var objects = instance.CurrentProject.Objects;

            foreach (var item in objects)
            {
                if (item.InternalId == objectID)
                {
                    // The hard cast requires the matched object to be an ObjectText and throws
                    // InvalidCastException for any other object type.
                    var textObject = (ObjectText)item;
                    // The paragraph is added before its contents are set, so it stays in the
                    // object even if the contents are rejected.
                    var paragraph = textObject.Paragraphs.AddNew();
                    if (paragraphContent != null)
                    {
                        // An LL_Expression_Exception from assigning the contents is swallowed, so
                        // an invalid expression still yields the new paragraph with whatever
                        // contents AddNew gave it; a null paragraphContent skips the assignment.
                        try
                        {
                            paragraph.Contents = paragraphContent;
                        }
                        catch (LL_Expression_Exception)
                        {
                        }
                    }

                    return paragraph;
                }
            }

            return null;
        }

        public ObjectText RemoveParagraph(IWebReportDesignerInstance instance, string objectID, string paragraphID)
        {
            if (instance == null)
            {
                return null;
            }

            ObjectText parentObject = null;

            var objects = instance.CurrentProject.Objects;

            foreach (var item in objects)
            {
                if (item.InternalId == objectID)
                {
                    parentObject = (ObjectText)item;
                    break;
                }
            }

            // If the object is found but no paragraph has paragraphID, the unchanged object is
            // still returned; null means only a null instance or an unknown objectID.
            if (parentObject != null)
            {
                for (int i = 0; i < parentObject.Paragraphs.Count; i++)
                {
                    if (parentObject.Paragraphs[i].InternalId == paragraphID)
                    {
                        // Removing by index and returning at once keeps the loop from running over
                        // the shifted list.
                        parentObject.Paragraphs.RemoveAt(i);
                        return parentObject;
                    }
                }
            }

            return parentObject;
        }

        public ObjectText PasteParagraph(IWebReportDesignerInstance instance, string objectID, Paragraph paragraphInClipboard, 
            bool overwriteInternalId, bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return null;
            }

            var objects = instance.CurrentProject.Objects;

            foreach (var item in objects)
            {
                if (item.InternalId == objectID)
                {
                    // The matched object must be an ObjectText; the clipboard paragraph is copied
                    // into a fresh paragraph at the end, with overwriteInternalId and
                    // forceSaveInvalidFormula passed straight to CopyFrom.
                    var newParagraph = (item as ObjectText).Paragraphs.AddNew();
                    newParagraph.CopyFrom(paragraphInClipboard, false, overwriteInternalId, forceSaveInvalidFormula);

                    return item as ObjectText;
                }
            }

            return null;
        }

        public ObjectText ModifyParagraph(IWebReportDesignerInstance instance, string objectID, Paragraph updatedParagraph,
            bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return null;
            }

            var objects = instance.CurrentProject.Objects;
            foreach (var item in objects)
            {
                if (item.InternalId == objectID)
                {
                    var textObject = item as ObjectText;
                    // Only the paragraph whose InternalId equals updatedParagraph's is
                    // overwritten; if none matches, the outer loop goes on and the method returns
                    // null. CopyFrom gets true where PasteParagraph passes overwriteInternalId.
                    foreach (var paragraph in textObject.Paragraphs)
                    {
                        if (paragraph.InternalId == updatedParagraph.InternalId)
                        {
                            paragraph.CopyFrom(updatedParagraph, false, true, forceSaveInvalidFormula);
                            return textObject;
                        }
                    }
                }
            }

            return null;
        }

        public ObjectText CreateTextObjectWithParagraphs(
            IWebReportDesignerInstance instance,
            CreateObjectFromDataStructureModel newObjectInformation)
        {
            if (instance == null)
            {
                return null;
            }

            // The text object joins the project before any paragraph is filled, and
            // newObjectInformation must not be null.
            var addedTextObject = instance.CurrentProject.Objects.AddNewText();
            addedTextObject.Position.Left = newObjectInformation.position.Left;
            addedTextObject.Position.Top = newObjectInformation.position.Top;
            addedTextObject.Position.Width = newObjectInformation.position.Width;
            addedTextObject.Position.Height = newObjectInformation.position.Height;

            // Each contents entry becomes one paragraph, in order: ["A", "B"] gives paragraph A,
            // then paragraph B. Unlike in AddNewParagraph, an expression error from setting
            // Contents is not caught, and the object already added stays in the project.
            foreach (var content in newObjectInformation.contents)
            {
                var addedParagraph = addedTextObject.Paragraphs.AddNew();
                addedParagraph.Contents = content;
            }

            return addedTextObject;
        }
    }
}
