/*
 * Result-less mediator action whose only payload is the input XML document.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.Conversion.Activities;

public sealed record CreateConversionTask(XmlDocument InDom) : IAction;
