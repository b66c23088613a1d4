/*
 * Message record carrying one reference string; its handler returns a ReferenceType.
 */
using Aras.Mediator;

namespace Aras.Server.Lorrelin.LorrelinManager.ItemsByReference;

internal sealed record DefineReferenceType(string Reference) : IAction<ReferenceType>;
