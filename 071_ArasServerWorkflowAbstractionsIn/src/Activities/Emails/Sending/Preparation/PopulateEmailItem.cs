using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Preparation;

/// <summary>Runs Query and adds its item to EmailItem under a NewTagName element.</summary>
public sealed record PopulateEmailItem(string Query, string NewTagName, XmlElement EmailItem) : IAction;
