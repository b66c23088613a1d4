/*
 * Result-less mediator action carrying input XML, a conversion task, and flags for running as
 * creator and in non-blocking mode.
 */
using Aras.ConversionFramework.Models;
using Aras.Mediator;
using System.Xml;

namespace Aras.Server.Conversion.Activities;

public sealed record InvokeStandardConverter(
    XmlDocument InDom,
    ConversionTask Ctask,
    bool AsCreator,
    bool EnableNonblockingMode): IAction;
