using System.Xml;
using Aras.Mediator;

namespace Aras.Server.Workflow.Abstractions.Internal.Activities.Emails.Sending.Transformation;

/// <summary>Fills the query string in from the e-mail item, runs it and loads its items into EmailDom.</summary>
public sealed record TransformAndApplyQueryString(string OriginalQueryString, XmlElement EmailItem, XmlDocument EmailDom, XmlDocument OutDom) : IAction<string>;
