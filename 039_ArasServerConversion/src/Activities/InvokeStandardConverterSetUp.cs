/*
 * Mediator action taking input and output XML, answered with a conversion task paired with an XML
 * element.
 */
using Aras.ConversionFramework.Models;
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.Conversion.Activities;

public sealed record InvokeStandardConverterSetUp(XmlDocument InDom, XmlDocument OutDom) : IAction<(ConversionTask, XmlElement)>;
