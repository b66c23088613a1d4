/*
 * Declares a validator whose Validate takes no arguments, so what it checks comes from the context
 * given to SetValidationStrategy.
 */
using System;
using Aras.Server.ConfigurableWebServices.Models.ProcessingContexts;
using Aras.Server.Core;
using Microsoft.Extensions.Logging;

namespace Aras.Server.ConfigurableWebServices;

internal interface ICwsRequestValidator
{
    void Validate();
    void SetValidationStrategy(CwsProcessingContextBase processingContext);
}
