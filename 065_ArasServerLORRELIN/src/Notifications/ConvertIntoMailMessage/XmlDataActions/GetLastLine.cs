/*
 * Bundles an XmlDocument, an integer starting child index and a current line string as an IAction
 * whose result is a string.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Lorrelin.Notifications.ConvertIntoMailMessage.XmlDataActions;

internal sealed record GetLastLine(
    XmlDocument Document,
    int StartChildIndex,
    string CurrentLine) : IAction<string>;
