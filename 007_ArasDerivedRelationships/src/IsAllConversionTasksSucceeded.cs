/*
 * Blocks promoting a relationship family from Persisting to Active until its conversion tasks are
 * done. Before the promote, it looks up the conversion tasks of every such family. Each task must
 * be Succeeded, or In Progress with its OnConvert handler Succeeded; otherwise an exception stops
 * the promotion.
 */
using System.Xml;
using Aras.ConversionFramework.Models;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.IOM;
using Aras.Server.Core;

namespace Aras.DerivedRelationships;

internal sealed class IsAllConversionTasksSucceeded : IInternalMethod
{
    private readonly IQuery<FindConversionTasksForRelationshipFamilyContext, IReadOnlyCollection<ConversionTask>> _query;

    /// <summary>
    /// Builds the default query from an IOM connection; the other constructor accepts any query.
    /// </summary>
    public IsAllConversionTasksSucceeded(IServerConnection iomConnection)
        : this(new FindConversionTasksForRelationshipFamilyQuery(IomFactory.CreateInnovator(iomConnection)))
    {
    }

    public IsAllConversionTasksSucceeded(IQuery<FindConversionTasksForRelationshipFamilyContext, IReadOnlyCollection<ConversionTask>> query)
    {
        _query = query;
    }

    public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
    {
        // All returns true on an empty sequence, so a promotion with no such families, or with
        // families that have no conversion tasks, passes.
        var areAllSucceeded = ((OnBeforePromoteEventArgs)eventData).ItemTransitions
            .Select(x => new
            {
                Id = x.Key,
                Transition = x.Value
            })
            .Where(x => IsPromotedFromPersistingToActive(x.Transition))
            .Select(x => x.Id)
            .SelectMany(id => _query.Ask(new FindConversionTasksForRelationshipFamilyContext(id)))
            .All(t => IsSucceeded(t) || (IsInProgress(t) && IsOnConvertHandlerSucceeded(t)));
        if (areAllSucceeded)
        {
            return;
        }

        throw new InnovatorServerException("All Conversion Tasks which generate Universal Derived Relationships should be Succeeded.");
    }

    private static bool IsPromotedFromPersistingToActive(LifeCycleTransitionInfo transition)
    {
        return transition.FromState.Name == RelationshipFamilyLifeCycleState.Persisting
               && transition.ToState.Name == RelationshipFamilyLifeCycleState.Active;
    }

    private static bool IsSucceeded(ConversionTask task)
    {
        return task.Status == ConversionTaskStatusType.Succeeded;
    }

    private static bool IsInProgress(ConversionTask task)
    {
        return task.Status == ConversionTaskStatusType.InProgress;
    }

    private static bool IsOnConvertHandlerSucceeded(ConversionTask task)
    {
        // First throws if the task has no OnConvert handler; it is reached only for InProgress
        // tasks, because || and && short-circuit.
        return task.ConversionTaskEventHandlers.First(h => h.EventType == ConversionTaskEventType.OnConvert).Status
               == ConversionTaskHandlerStatusType.Succeeded;
    }
}
