/*
 * Declares a mediator action that carries an XmlNodeList of items and whose result type is
 * XmlDocument.
 */
using System.Xml;
using Aras.Mediator;

#pragma warning disable CA1050

namespace Aras.Server.Lorrelin.LorrelinManager.FilesForViewing;

internal sealed record CollectFilesForViewing(XmlNodeList Items) : IAction<XmlDocument>;

#pragma warning restore CA1050
