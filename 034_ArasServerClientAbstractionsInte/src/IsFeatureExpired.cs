using Aras.Mediator;

namespace Aras.Server.Client.Abstractions.Internal;

/// <summary>
/// Asks whether the licensed feature tree has expired; the answer is the text the client shows.
/// </summary>
internal sealed record IsFeatureExpired : IAction<string>;
