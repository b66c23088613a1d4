/*
 * Result-less mediator action whose only payload is one conversion task.
 */
using Aras.ConversionFramework.Models;
using Aras.Mediator;

namespace Aras.Server.Conversion.Activities;

public sealed record InvokeMethodOnConvert(ConversionTask Ctask): IAction;
