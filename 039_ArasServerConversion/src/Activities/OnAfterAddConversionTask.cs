/*
 * Sealed record implementing IAction that carries an input and an output XmlDocument together as
 * one value.
 */
using System.Xml;

using Aras.Mediator;

namespace Aras.Server.Conversion.Activities;

public sealed record OnAfterAddConversionTask(XmlDocument InDom, XmlDocument OutDom) : IAction;
