/*
 * Mediator request taking a list of activity ids and an optimization flag; its handler returns an
 * XmlDocument.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.InBasket.Activities.Aml;

public sealed record PrepareGetActivitiesAml(List<string> ActivitiesIds, bool Optimized) : IAction<XmlDocument>;
