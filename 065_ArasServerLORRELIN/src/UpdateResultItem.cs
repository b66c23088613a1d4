/*
 * Immutable record implementing the non-generic IAction that carries an output XmlDocument and a
 * task id.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record UpdateResultItem(XmlDocument OutDom, string TaskId) : IAction;
