using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Transformation.Query;

/// <summary>Applies the filled-in query string, the result going to OutDom.</summary>
public sealed record ApplyQueryString(string QueryString, XmlDocument OutDom, string OriginalQueryString) : IAction;
