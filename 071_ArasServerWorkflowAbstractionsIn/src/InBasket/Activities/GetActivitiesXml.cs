/*
 * Mediator action that takes a list of activity ids and a flag, and returns XmlNode values keyed
 * by string.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities;

public sealed record GetActivitiesXml(List<string> ActivitiesIds, bool Optimized)
    : IAction<Dictionary<string, XmlNode>>;
