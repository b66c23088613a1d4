/*
 * Mediator action carrying an updated scheduled job item as an XML element.
 */
using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Jobs.InternalMethods.Validation.LifecycleStatesValidation;

internal sealed record ValidateActivatedScheduledJobUpdate(XmlElement UpdatedScheduledJobItem) : IAction;
