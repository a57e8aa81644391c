/*
 * Adds and removes signal-range and label items on a gauge object of the designer's current
 * project. Each method scans instance.CurrentProject.Objects for the first object whose InternalId
 * equals gaugeId and that is an ObjectGauge, then works on that gauge's SignalRanges or Labels
 * list. All four return that gauge on a match, and null when the instance is null or no gauge
 * matches.
 */
using System.Collections.Generic;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services.Interfaces;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    public class GaugeService : IGaugeService
    {
        public ObjectGauge AddSignalItem(IWebReportDesignerInstance instance, string gaugeId)
        {
            if (instance == null)
                return null;

            SignalItem newSignalItem = null;

            CollectionObjectBases objects = instance.CurrentProject.Objects;
            foreach (ObjectBase obj in objects)
            {
                if (obj.InternalId == gaugeId && obj is ObjectGauge gauge)
                {
                    // The new SignalItem is constructed with the gauge's signal-range list; this
                    // method makes no Add call and returns the gauge rather than the new item.
                    newSignalItem = new SignalItem(gauge.Definition.SignalRanges.List);

                    if (newSignalItem != null)
                    {
                        return gauge;
                    }
                }
            }

            return null;
        }

        public ObjectGauge RemoveSignalItem(IWebReportDesignerInstance instance, string gaugeId, string signalItemId)
        {
            if (instance == null)
                return null;

            SignalItem foundSignalItem = null;
            CollectionObjectBases objects = instance.CurrentProject.Objects;
            foreach (ObjectBase obj in objects)
            {
                if (obj.InternalId == gaugeId && obj is ObjectGauge gauge)
                {
                    // The whole list is scanned and the last item with a matching id wins, so with
                    // duplicate ids only the last one is removed. Removal waits until after the
                    // loop, so the list is not changed while it is being enumerated.
                    foreach(SignalItem signalItem in gauge.Definition.SignalRanges.List)
                    {
                        if(signalItem.InternalId == signalItemId)
                        {
                            foundSignalItem = signalItem;
                        }
                    }

                    if (foundSignalItem != null)
                    {
                        gauge.Definition.SignalRanges.List.RemoveDomItem(foundSignalItem);
                    }

                    // The gauge is returned even when no item matched, so a non-null result does
                    // not mean anything was removed.
                    return gauge;
                }
            }

            return null;
        }

        public ObjectGauge AddLabelItem(IWebReportDesignerInstance instance, string gaugeId)
        {
            if (instance == null)
                return null;

            TextItem newTextItem = null;

            CollectionObjectBases objects = instance.CurrentProject.Objects;
            foreach (ObjectBase obj in objects)
            {
                if (obj.InternalId == gaugeId && obj is ObjectGauge gauge)
                {
                    // Works like AddSignalItem, but the new TextItem is given the gauge's label
                    // list.
                    newTextItem = new TextItem(gauge.Definition.Labels.List);

                    if (newTextItem != null)
                    {
                        return gauge;
                    }
                }
            }

            return null;
        }

        public ObjectGauge RemoveLabelItem(IWebReportDesignerInstance instance, string gaugeId, string labelItemId)
        {
            if (instance == null)
                return null;

            TextItem foundTextItem = null;
            CollectionObjectBases objects = instance.CurrentProject.Objects;
            foreach (ObjectBase obj in objects)
            {
                if (obj.InternalId == gaugeId && obj is ObjectGauge gauge)
                {
                    // Uses the same last-match-wins scan as RemoveSignalItem, here over the
                    // labels.
                    foreach (TextItem textItem in gauge.Definition.Labels.List)
                    {
                        if (textItem.InternalId == labelItemId)
                        {
                            foundTextItem = textItem;
                        }
                    }

                    if (foundTextItem != null)
                    {
                        gauge.Definition.Labels.List.RemoveDomItem(foundTextItem);
                    }

                    return gauge;
                }
            }

            return null;
        }
    }
}
