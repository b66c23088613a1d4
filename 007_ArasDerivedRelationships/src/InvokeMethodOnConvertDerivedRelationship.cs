/*
 * Defines an action record whose only data is one conversion task.
 */
using Aras.ConversionFramework.Models;
using Aras.Mediator;

namespace Aras.DerivedRelationships;

/// <summary>
/// Being a record, two instances are equal when their Ctask values are equal.
/// </summary>
internal sealed record InvokeMethodOnConvertDerivedRelationship(ConversionTask Ctask) : IAction
{
}
