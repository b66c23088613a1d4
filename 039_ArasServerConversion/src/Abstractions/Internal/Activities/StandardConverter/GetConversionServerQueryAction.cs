using Aras.Mediator;

namespace Aras.Server.Conversion.Abstractions.Internal.Activities.StandardConverter;

/// <summary>
/// Mediator action for creating the GetConversionServer IOM query.
/// </summary>
/// <param name="IsFileConversion">Is the conversion triggered because a file item update</param>
/// <param name="AsCreator">Gets a value indicating whether the query should be run as creator.</param>
public sealed record GetConversionServerQueryAction(
      bool IsFileConversion,
      bool AsCreator = false): IAction<string>;
