/*
 * An IAction request that turns an item XmlDocument into EvaluateActivityArgs.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Evaluation;

public sealed record ParseItemDom(
    XmlDocument ItemDom
) : IAction<EvaluateActivityArgs>;
