/*
 * Mediator action with a boolean result, carrying a method name plus input and output XML
 * documents.
 */
using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record ExecuteMethodByName(string MethodName, XmlDocument InDom, XmlDocument OutDom) : Mediator.IAction<bool>;
