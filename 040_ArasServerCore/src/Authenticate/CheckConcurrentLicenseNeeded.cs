/*
 * Parameterless action record implementing IAction<bool>; carries no input data.
 */
namespace Aras.Server.Core.Authenticate;

using Aras.Mediator;
using Aras.Server.Core.Authentication;

internal sealed record CheckConcurrentLicenseNeeded() : IAction<bool>;
