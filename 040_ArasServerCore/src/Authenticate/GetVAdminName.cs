/*
 * Parameterless action record implementing IAction<string>; carries no input data.
 */
namespace Aras.Server.Core.Authenticate;

using Aras.Mediator;

public sealed record GetVAdminName() : IAction<string>;
