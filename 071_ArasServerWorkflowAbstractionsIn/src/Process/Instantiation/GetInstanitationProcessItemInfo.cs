/*
 * Immutable action record carrying one XmlDocument and declaring an InstantiateWorkflowItemInfo as
 * its result.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Process.Instantiation;
public sealed record GetInstanitationProcessItemInfo(XmlDocument ItemDom) : IAction<InstantiateWorkflowItemInfo>;
