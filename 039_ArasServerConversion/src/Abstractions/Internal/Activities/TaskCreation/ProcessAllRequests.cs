/*
 * Result-less mediator action carrying an id list value, an item element and input XML.
 */
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.Conversion.Abstractions.Internal.Activities.TaskCreation;

public sealed record ProcessAllRequests(
  string IdListValue,
  XmlElement Item,
  XmlDocument InDom): IAction;
