/*
 * Mediator action returning an IInnovatorDataSet, built from an item type and a single item XML
 * element.
 */
using System.Xml;
using Aras.Mediator;
using Aras.Server.Core;
using Aras.Server.Core.Abstractions.Internal;

namespace Aras.Server.Lifecycle.Abstractions.Internal.Reseting.DataAccess;

public sealed record QueryItemCurrentStateAndClassificationFromDb(
    ItemTypeInfo ItemType,
    XmlElement Item) : IAction<IInnovatorDataSet>;
