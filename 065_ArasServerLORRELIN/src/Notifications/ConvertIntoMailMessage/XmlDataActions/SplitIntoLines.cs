/*
 * Packs an XML document and line-length limit into an action returning a string list.
 */
using System.Collections.Generic;
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions;

internal sealed record SplitIntoLines(XmlDocument Document, int MaxLineLength) : IAction<List<string>>;
