using Aras.Mediator;

namespace Aras.Server.Client.Abstractions.Internal;

/// <summary>
/// Represents a request to retrieve the theme colors.
/// </summary>
internal sealed record GetThemeColors : IAction<string>;
