/*
 * Mediator request passing a data set, an XmlDocument and an XmlElement together, declaring no
 * result.
 */
using Aras.Mediator;
using Aras.Server.Core.Abstractions.Internal;

using System.Xml;

namespace Aras.Server.Client.Abstractions.Internal;

internal sealed record ReadMetadataDates(
	IInnovatorDataSet DataSet,
	XmlDocument OutDom,
	XmlElement RootElement
) : IAction;
