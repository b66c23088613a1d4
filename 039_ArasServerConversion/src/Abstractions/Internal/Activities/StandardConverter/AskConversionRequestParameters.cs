using Aras.ConversionFramework.Models;
using Aras.Mediator;
using Aras.Server.Conversion.Models;

namespace Aras.Server.Conversion.Abstractions.Internal.Activities.StandardConverter;

/// <summary>
/// Mediator action that gathers conversion request arameters used for conversion
/// </summary> 
/// <param name="CTask">Conversion task</param>
/// <param name="GetConversionServerQuery">Query used to get the conversion server</param>
public sealed record AskConversionRequestParameters(ConversionTask CTask, string GetConversionServerQuery): IAction<ConversionRequestParameters>;
