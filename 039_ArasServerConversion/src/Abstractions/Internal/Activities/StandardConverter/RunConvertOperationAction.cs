using System;
using Aras.Mediator;
using Aras.IOM.OAuth;

namespace Aras.Server.Conversion.Abstractions.Internal.Activities.StandardConverter;

/// <summary>
/// Action that actually runs the conversion operation
/// </summary>
/// <param name="OperationContext">the description of the conversion task to be processed</param>
/// <param name="ConversionServerUrl">the URL of the conversion server the conversion request must be sent to</param>
/// <param name="ProtocolInfo">IOM protocol object that can be passed to a Web service</param>
/// <param name="IsFirstTry">
/// A value indicating whether it is the first attempt to run the conversion task. The conversion will
/// be attempted at most two times if one of these conditions is met:
/// <list type="bullet">
///     <item>The first conversion attempt fails and the document has a file extension.</item>
///     <item>
///         The first conversion attempt fails, there is no error message, and the document does NOT have a file
///         extension.
///     </item>
/// </list>
/// </param>
/// <param name="EnableNonblockingMode">A value indicating whether the conversion should occur non-blocking mode.</param>
public sealed record RunConvertOperationAction(
      Models.ConversionOperationContext OperationContext, 
      Uri ConversionServerUrl, 
      ProtocolInfo ProtocolInfo, 
      bool IsFirstTry,
      bool EnableNonblockingMode): IAction;
