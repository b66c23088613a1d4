/*
 * Carries input and output XmlDocuments; the positional properties are init-only, though the
 * documents themselves stay mutable.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record GetFilesForViewingAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
