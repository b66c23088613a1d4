/*
 * Immutable action record holding a template string and a params list of arguments.
 */
using Aras.Mediator;

namespace Aras.Server.Client.Abstractions.Internal;

/// <summary>
/// Because Args is params, a caller may pass no arguments and get an empty array.
/// </summary>
internal sealed record ApplyAmlExtension(
  string Template,
  params string[] Args)
  : IAction;
