/*
 * Input and output XmlDocument pair as an IAction; record equality compares the two document
 * references.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.LORRELIN;

internal sealed record GetFMGMessagesAction(XmlDocument InDom, XmlDocument OutDom) : IAction;
