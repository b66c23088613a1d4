/*
 * Action record pairing an item type name with a property name.
 */
namespace Aras.Server.Core.Authenticate;

using Aras.Mediator;

public sealed record DoesItemTypeHaveProperty(string ItemTypeNm, string PropNm) : IAction<bool>;
