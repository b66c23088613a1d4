using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending;

/// <summary>Queues an e-mail to one identity.</summary>
public sealed record ProcessEmailForIdentity(WorkflowEmailInfo Email, string IdentityName, XmlElement EmailItem) : IAction;
